/*
 * Exercises the Parameter tool's view models on a drive found by a scan on the simulated link, or
 * on an offline drive made by D4CTDVISN. Each test builds a ParameterTableView over the drive,
 * edits the first range parameter through FirstRangeView and then checks either the shown text or
 * what the drive kept. Where a value must come from the drive, it is read back through a fresh
 * table or view. The constructor installs a do-nothing progress stub as the static
 * ProgressIndicator before every test.
 */
using System;
using System.IO;
using System.Linq;
using DriveSupport;
using Elrivia.Parameters;
using Xunit;

namespace Tests.Parameters
{
    /// <summary>
    /// The Parameter tool's jobs below its WPF windows: the table view and parameter views on a drive
    /// that a scan finds on the simulated link. (Their Value getter and Save ask MainWindow and so do
    /// not load without WPF.)
    /// </summary>
    public class ParameterToolTests
    {
        /// <summary>
        /// Stub for the static progress indicator: it keeps the numeric settings and discards
        /// message and title text.
        /// </summary>
        private class Progress : IProgressFeedback
        {
            public bool IsEnabled { get; set; }
            public bool IsVisible { get; set; }
            public int Minimum { get; set; }
            public int Maximum { get; set; }
            public int Current { get; set; }
            public string Message { set { } }
            public string Title { set { } }
        }

        public ParameterToolTests()
        {
            // xUnit creates a new instance of the class for each test, so every test starts with
            // this stub in the static field.
            ParameterTableView.ProgressIndicator = new Progress();
        }

        /// <summary>
        /// Returns the first RangeParameterView in the table's current selection, and First throws
        /// if there is none. The tests call it again on the same table to read an edited value
        /// back.
        /// </summary>
        private static RangeParameterView FirstRangeView(ParameterTableView table)
        {
            return table.SelectedParameters.OfType<RangeParameterView>().First();
        }

        // As ParameterValueEditControl.EndEdit sets a typed value and shows the view's value after.
        [Fact]
        public void RangeParameterRefusesAValueOutOfRangeAndTakesOneInRange()
        {
            var view = FirstRangeView(new ParameterTableView(Tests.Drive.DriveModelTests.ScanDrive()));

            view.UserParamEditing = true;
            // An out-of-range value throws and leaves the shown value at its default of 50.0 Hz.
            Assert.Throws<ApplicationException>(() => view.Value = "500.1");
            Assert.Equal("50.0 Hz", view.ValueWithUnits);
            Assert.True(view.IsDefaultValue);

            // Values show one decimal and the unit, so 25.5 reads as 25.5 Hz and a later 20 as
            // 20.0 Hz.
            view.Value = "25.5";
            Assert.Equal("25.5 Hz", view.ValueWithUnits);
            Assert.False(view.IsDefaultValue);
            view.RestoreDefaultValue();
            Assert.True(view.IsDefaultValue);
        }

        [Fact]
        public void BrowsingGroupsListsTheGroupAndAnEditMarksTheTableChanged()
        {
            var drive = Tests.Drive.DriveModelTests.ScanDrive();
            var table = new ParameterTableView(drive);
            int? announced = null;
            table.SelectedGroupChanged += (sender, group) => announced = group;

            Assert.False(table.ParameterHasChanged);
            // Any accepted edit is enough to raise ParameterHasChanged on the table.
            FirstRangeView(table).Value = "10";
            Assert.True(table.ParameterHasChanged);

            // Setting SelectedGroup raises SelectedGroupChanged with the group's number, 0 for the
            // first group, and the selection then lists exactly that group's parameters.
            table.SelectedGroup = table.Groups.First();
            Assert.Equal(0, announced);
            Assert.Equal(drive.GetGroupParameters(table.SelectedGroup).Length, table.SelectedParameters.Count());
        }

        // The automatic read on drive selection (DriveView.IsSelected) and after a scan.
        [Fact]
        public void AnOnlineDriveIsReadOnceOnSelection()
        {
            var table = new ParameterTableView(Tests.Drive.DriveModelTests.ScanDrive());

            // The first full upload happens once: afterwards both checks report nothing to do,
            // while an explicit UploadFromDrive still reads.
            Assert.True(table.UploadAllParametersNeeded());
            // Communication must be set up before the upload, and the error text is shown if that
            // fails.
            Assert.True(table.SetupCommunication(out string error), error);
            Assert.True(table.UploadGroups1To9IfRequired());
            Assert.False(table.UploadAllParametersNeeded());
            Assert.False(table.UploadGroups1To9IfRequired());
            Assert.True(table.UploadFromDrive());
        }

        [Fact]
        public void SavedParameterFileLoadsBack()
        {
            var drive = Tests.Drive.DriveModelTests.ScanDrive();
            var table = new ParameterTableView(drive);
            FirstRangeView(table).Value = "25.5";
            var file = Path.GetTempFileName();
            try
            {
                // What ParameterTableView.Save writes once it has asked about group 0.
                Assert.True(drive.B0SAPASET(file, out string error), error);

                // The value is changed before Load, so the 25.5 Hz read afterwards must come from
                // the file.
                FirstRangeView(table).Value = "1";
                table.Load(file);
                Assert.Equal("25.5 Hz", FirstRangeView(table).ValueWithUnits);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FactoryAndUserDefaultsAreRestoredInTheDrive()
        {
            var drive = Tests.Drive.DriveModelTests.ScanDrive();
            var table = new ParameterTableView(drive);
            var view = FirstRangeView(table);
            // 20 becomes the user default and 30 is set afterwards, so each restore below can be
            // told apart.
            view.Value = "20";
            // The call ParameterTableView.ControlUserDefaultParameter(0) makes: set user defaults.
            Assert.True(drive.B0UEUDTCL(drive.Address, 0, out string error), error);
            view.Value = "30";

            table.RestoreDefaults(ParameterTableView.DriveDefault.UserDefaultOnline, true);
            Assert.Equal("20.0 Hz", view.ValueWithUnits);
            Assert.True(view.IsUserDefaultValue);

            // A factory reset brings back the factory value and must leave the drive at address 1.
            table.RestoreDefaults(ParameterTableView.DriveDefault.FactoryDefaultOnline, true);
            Assert.True(view.IsDefaultValue);
            Assert.Equal(1, drive.Address);
        }

        // Reset to user defaults of a drive that is not online (the offline branch of both callers),
        // at an address where no drive answers.
        [Fact]
        public void AnOfflineDriveIsResetToItsUserDefaults()
        {
            var driveSupport = new global::DriveSupport.DriveSupport();
            // Built from the first definition with D4CTDVISN and never scanned; the offline
            // restore still brings back the value stored by B0UEUDTCL.
            var drive = driveSupport.D4CTDVISN(driveSupport.GetDriveDefinitions().First(), 0x0202, PowerType.KW, DriveDataSource.Offline, 2, 0);
            var table = new ParameterTableView(drive);
            var view = FirstRangeView(table);
            view.Value = "20";
            Assert.True(drive.B0UEUDTCL(drive.Address, 0, out string error), error);
            view.Value = "30";

            table.RestoreDefaults(ParameterTableView.DriveDefault.UserDefaultOffline, true);
            Assert.Equal("20.0 Hz", view.ValueWithUnits);
        }

        // Download to drive from an offline drive, with no scan before: the drive answers on the link.
        [Fact]
        public void AnOfflineDriveIsWrittenToTheDriveAtTheChosenAddressOnly()
        {
            var driveSupport = new global::DriveSupport.DriveSupport();
            var definition = driveSupport.GetDriveDefinitions().First();
            var drive = driveSupport.D4CTDVISN(definition, 0x0202, PowerType.KW, DriveDataSource.Offline, 1, 0);
            var table = new ParameterTableView(drive);
            FirstRangeView(table).Value = "12.5";

            // The download is accepted only at the drive's own address: 2 fails and 1 succeeds.
            Assert.False(table.DownloadToDrive(2));
            Assert.True(table.DownloadToDrive(1));

            // The value is then read back from the one online drive found on the link, through a
            // fresh table, so it comes from the drive and not from the offline model.
            Assert.True(driveSupport.SetupCommunication(null, out string error), error);
            driveSupport.B1STTRLTMMD(null, 1);
            var device = driveSupport.LD3GTDVISLT().Single(other => other.IsOnline);
            Assert.Equal("12.5 Hz", FirstRangeView(new ParameterTableView(device)).ValueWithUnits);
        }

        // Download to the stick by NFC, then its upload (DriveSystemView.CreateDriveFromNfcUpload).
        [Fact]
        public void AParameterSetWrittenToTheStickComesBackAsANewDrive()
        {
            var drive = Tests.Drive.DriveModelTests.ScanDrive();
            // Before any download the read returns false and reports NoPayloadData.
            Assert.False(drive.DriveSupport.B9RAFMOTSCBN(null, out _, out NFC.NfcErrors empty));
            Assert.Equal(NFC.NfcErrors.NoPayloadData, empty);
            var table = new ParameterTableView(drive);
            FirstRangeView(table).Value = "33.3";

            Assert.True(table.DownloadToOptiStickbyNFC(out string message), message);
            // The view is overwritten before the read, so 33.3 Hz must come from the copy that
            // B9RAFMOTSCBN adds.
            FirstRangeView(table).Value = "1";
            Assert.True(drive.DriveSupport.B9RAFMOTSCBN(null, out _, out NFC.NfcErrors error));

            // Single fails unless the read added exactly one drive besides the scanned one.
            var copy = drive.DriveSupport.LD3GTDVISLT().Single(other => other != drive);
            Assert.Equal("33.3 Hz", FirstRangeView(new ParameterTableView(copy)).ValueWithUnits);
        }

        // The editor's control-mode rule (ParameterValueEditControl.OnComboSelectionChanged).
        [Fact]
        public void ControlModeIsGuardedOnlyWhileTheConnectedDriveRuns()
        {
            var drive = Tests.Drive.DriveModelTests.ScanDrive();
            // The list parameter numbered 12 in the default group is the one checked here; Single
            // fails unless exactly one has that number.
            var controlMode = new ListParameterView(drive.GetGroupParameters(drive.DefaultGroupName).OfType<ListParameter>().Single(parameter => parameter.ParamNum == 12), drive);
            var panel = new Elrivia.Monitor.DriveControlPanelView(new Elrivia.Monitor.Drive(drive));
            drive.IsMonitorEnable = true;
            panel.IsLocalControlSelected = true;

            panel.StartSelected();
            // The guard needs both conditions: a running drive without IsConnect does not set it,
            // and neither does a connected drive after stop.
            Assert.False(controlMode.NoCtrlModeChangedWhenConnected);
            drive.DriveSupport.IsConnect = true;
            Assert.True(controlMode.NoCtrlModeChangedWhenConnected);
            panel.StopSelected();
            Assert.False(controlMode.NoCtrlModeChangedWhenConnected);
        }
    }
}

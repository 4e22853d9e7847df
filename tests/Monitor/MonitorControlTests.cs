using System.Linq;
using DriveSupport;
using Elrivia.Monitor;
using Elrivia.OptiToolsStudio.Properties;
using Xunit;

namespace Tests.Monitor
{
    /// <summary>
    /// Local control of a scanned drive through the monitor's control panel view (the table and the
    /// pop-up panel are WPF; they call these members).
    /// </summary>
    public class MonitorControlTests
    {
        [Fact]
        public void LocalControlIsOfferedOnlyWhileMonitoredAndNotRunning()
        {
            var actualDrive = Tests.Drive.DriveModelTests.ScanDrive();
            var panel = new DriveControlPanelView(new Elrivia.Monitor.Drive(actualDrive));

            Assert.False(panel.CanSelectLocalControl);
            actualDrive.IsMonitorEnable = true;
            // The monitor table enables its local-control box on both.
            Assert.True(panel.CanSelectLocalControl);
            Assert.True(panel.CanSetLocalControl);

            panel.IsLocalControlSelected = true;
            panel.StartSelected();
            Assert.False(panel.CanSelectLocalControl);
            Assert.Throws<System.InvalidOperationException>(() => panel.IsLocalControlSelected = true);
        }

        [Fact]
        public void StartReversesARunningBipolarDriveAndStopResetsATrip()
        {
            var actualDrive = Tests.Drive.DriveModelTests.ScanDrive();
            var drive = new Elrivia.Monitor.Drive(actualDrive);
            var panel = new DriveControlPanelView(drive);
            actualDrive.IsMonitorEnable = true;
            panel.IsLocalControlSelected = true;
            panel.StartSelected();
            panel.EnterTargetMotorSpeed(20);

            Assert.True(panel.StartButtonReversesMotor);
            panel.StartSelected();
            Assert.Equal(-20, panel.TargetMotorSpeed);

            // The drive trips (raw status 2).
            actualDrive.MonitorDriveControl.DriveCurrentStatus = MonitorDriveControl.RawTripped;
            Assert.Equal(Elrivia.Monitor.Drive.Status.Tripped, drive.CurrentStatus);
            Assert.True(panel.StopButtonResetsTrip);
            panel.StopSelected();
            Assert.Equal(Elrivia.Monitor.Drive.Status.Standby, drive.CurrentStatus);
            Assert.False(panel.DriveIsStopping);
        }

        [Fact]
        public void TargetSpeedIsRefusedOnceTheMonitorIsDisabled()
        {
            var actualDrive = Tests.Drive.DriveModelTests.ScanDrive();
            var panel = new DriveControlPanelView(new Elrivia.Monitor.Drive(actualDrive));
            actualDrive.IsMonitorEnable = true;
            panel.IsLocalControlSelected = true;
            panel.StartSelected();
            panel.EnterTargetMotorSpeed(20);

            actualDrive.IsMonitorEnable = false;
            Assert.False(panel.CanEnterTargetMotorSpeed);
            Assert.Throws<System.InvalidOperationException>(() => panel.EnterTargetMotorSpeed(30));
            Assert.Equal(20, panel.TargetMotorSpeed);
        }

        // The user table is made anew on each change of the choice: the cells it drops no longer
        // hear the drive, the new ones do.
        [Fact]
        public void CellsDroppedFromTheUserTableNoLongerFollowTheDrive()
        {
            var actualDrive = Tests.Drive.DriveModelTests.ScanDrive();
            var drive = new Elrivia.Monitor.Drive(actualDrive);
            var table = new UserVariablesTableView(drive);
            int droppedUpdates = 0, keptUpdates = 0;
            table.GetCells().Last().ValueUpdated += () => droppedUpdates++;
            var chosen = table.GetUserValidVariables;
            chosen.Add(drive.Definition.GetOptionalVariables().First(variable => !chosen.GetSelected().Contains(variable)));
            table.GetCells().Last().ValueUpdated += () => keptUpdates++;

            actualDrive.RaiseMonitorDataChanged();
            Assert.Equal(0, droppedUpdates);
            Assert.Equal(1, keptUpdates);
        }

        // The monitor's optional columns: each change of the user's choice is saved with the
        // settings (a new Settings reads what the next start reads) and comes back for the next
        // online drive of the type.
        [Fact]
        public void ChosenUserVariablesAreSavedAndRestored()
        {
            var drive = new Elrivia.Monitor.Drive(Tests.Drive.DriveModelTests.ScanDrive());
            var optional = drive.Definition.GetOptionalVariables().ToList();
            var chosen = new UserVariables(drive.Definition, drive.ActualDrive);
            foreach (var variable in chosen.GetSelected().ToList())
            {
                chosen.Remove(variable);
            }
            Assert.Equal(0, new Settings().MonitorP2User1);

            chosen.Add(optional[2]);
            chosen.Add(optional[0]);
            var saved = new Settings();
            Assert.Equal(new[] { optional[2].Address, optional[0].Address, 0 }, new[] { saved.MonitorP2User1, saved.MonitorP2User2, saved.MonitorP2User3 });
            Assert.Equal(new[] { optional[2].Name, optional[0].Name },
                new UserVariables(drive.Definition, drive.ActualDrive).GetSelected().Select(variable => variable.Name));
        }
    }
}

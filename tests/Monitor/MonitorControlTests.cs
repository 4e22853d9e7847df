using System.Linq;
using DriveSupport;
using Elrivia.Monitor;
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
        public void UserConfigurableVariablesAreTheUsersChoices()
        {
            var drive = new Elrivia.Monitor.Drive(Tests.Drive.DriveModelTests.ScanDrive());

            Assert.Equal(new[] { "Speed", "Status" }, drive.Definition.GetMandatoryVariables().Select(variable => variable.Name));
            Assert.Equal(new[] { "Motor current", "DC bus voltage", "Output power" }, drive.Definition.GetOptionalVariables().Select(variable => variable.Name));
            Assert.Equal(4, drive.MaxUserVariablesCount);
        }
    }
}

/*
 * Each test either scans the simulated link for the drive at address 1 through ScanDrive or builds
 * a stepper model on its own. It then checks which inputs the model accepts or refuses, judging by
 * the exception type thrown and by the state left afterwards.
 */
using System;
using System.Linq;
using DriveSupport;
using Elrivia.Monitor;
using Elrivia.Parameters;
using Elrivia.Scope;
using Xunit;

namespace Tests.Drive
{
    /// <summary>
    /// The Monitor, Parameter and Scope models on the drive that a scan finds on the simulated link.
    /// </summary>
    public class DriveModelTests
    {
        /// <summary>The drive a scan finds on the simulated link (shared by the model tests).</summary>
        internal static global::DriveSupport.Drive ScanDrive()
        {
            var driveSupport = new global::DriveSupport.DriveSupport();
            // SetupCommunication must succeed with a null argument; its error text becomes the
            // assertion message, so a failed setup shows why.
            Assert.True(driveSupport.SetupCommunication(null, out string error), error);
            // Called before LD3GTDVISLT so that the list of drives is filled.
            driveSupport.B1STTRLTMMD(null, 247);
            // Single throws when no drive, or more than one, answers at address 1.
            return driveSupport.LD3GTDVISLT().Single(drive => drive.Address == 1);
        }

        [Fact]
        public void ListParameterViewMapsOptionTextToValueAndRefusesOtherText()
        {
            var drive = ScanDrive();
            var parameter = drive.GetGroupParameters(drive.DefaultGroupName).OfType<ListParameter>().First();
            var view = new ListParameterView(parameter, drive);

            // The second option text has to store internal value 1, so in this list an option's
            // position matches its stored value.
            view.Value = view.ValueOptions.ElementAt(1);

            Assert.Equal(1, parameter.InternalValue);
            Assert.False(view.IsDefaultValue);
            Assert.Throws<ApplicationException>(() => view.Value = "no such option");
            view.RestoreDefaultValue();
            Assert.True(view.IsDefaultValue);
        }

        [Fact]
        public void ControlPanelStartsStopsAndSetsSpeedWithinTheDrivesLimits()
        {
            var actualDrive = ScanDrive();
            var drive = new Elrivia.Monitor.Drive(actualDrive);
            var panel = new DriveControlPanelView(drive);
            // Set on the scanned drive after the panel is built; the model reads it through the
            // wrapped drive.
            actualDrive.IsMonitorEnable = true;

            // Start can't be selected until local control is selected.
            Assert.False(panel.CanSelectStart);
            panel.IsLocalControlSelected = true;
            panel.StartSelected();
            Assert.Equal(Elrivia.Monitor.Drive.Status.Running, drive.CurrentStatus);

            panel.EnterTargetMotorSpeed(panel.MaximumTargetMotorSpeed / 2);
            Assert.Equal(panel.MaximumTargetMotorSpeed / 2, panel.TargetMotorSpeed);
            Assert.Throws<ArgumentOutOfRangeException>(() => panel.EnterTargetMotorSpeed(panel.MaximumTargetMotorSpeed + 1));
            // A refused speed leaves the earlier target in place.
            Assert.Equal(panel.MaximumTargetMotorSpeed / 2, panel.TargetMotorSpeed);

            panel.StopSelected();
            Assert.Equal(Elrivia.Monitor.Drive.Status.Standby, drive.CurrentStatus);
            Assert.True(panel.DriveIsStopping);
            // Once the drive is stopping, a second stop is refused.
            Assert.Throws<InvalidOperationException>(() => panel.StopSelected());
        }

        [Fact]
        public void MonitorDriveNeedsLocalControlAndMonitoredVariables()
        {
            var drive = new Elrivia.Monitor.Drive(ScanDrive());
            var address = drive.Definition.GetMandatoryVariables().First().Address;

            // Start is refused without local control, and reading a variable is refused until it
            // is monitored.
            Assert.Throws<InvalidOperationException>(() => drive.Start());
            Assert.Throws<InvalidOperationException>(() => drive.GetVariableValue(address));
            // Address 200 lies outside the drive's variables.
            Assert.Throws<ArgumentOutOfRangeException>(() => drive.StartMonitoringVariable(200));

            drive.StartMonitoringVariable(address);
            // A variable just put under monitoring reads "0.0" on the simulated drive.
            Assert.Equal("0.0", drive.GetVariableValue(address));
        }

        [Fact]
        public void DoubleStepperStepsOnItsIncrementAndIgnoresALoneMinus()
        {
            var stepper = new DoubleStepperControlModel(1.3, 0.5, false, -2, 2, 1);

            // Stepping goes to the next multiple of the 0.5 increment, not to value plus
            // increment: 1.3 gives 1.5, then 2.0, and a further step stays at the upper bound 2.
            stepper.GoToNextValue();
            Assert.Equal(1.5, stepper.Value);
            stepper.GoToNextValue();
            stepper.GoToNextValue();
            Assert.Equal(2, stepper.Value);

            // A lone minus counts as valid partial input, but setting it leaves the value
            // unchanged.
            Assert.True(stepper.IsValidStringValue("-"));
            stepper.SetStringValue("-");
            Assert.Equal(2, stepper.Value);
            Assert.False(stepper.IsValidStringValue("x"));
            stepper.SetStringValue("-1");
            Assert.Equal(-1, stepper.Value);
        }

        [Fact]
        public void NonLinearStepperStepsThroughItsValues()
        {
            var stepper = new NonLinearDoubleStepperControlModel(1, new[] { 1.0, 2.0, 5.0, 10.0 });

            // From 1, two steps give 2 and then 5; a step back gives 2.
            stepper.GoToNextValue();
            stepper.GoToNextValue();
            Assert.Equal(5, stepper.Value);
            stepper.GoToPreviousValue();
            Assert.Equal(2, stepper.Value);

            // 4 is not in the list, and setting it gives 5.
            stepper.SetStringValue("4");
            Assert.Equal(5, stepper.Value);
            stepper.SetStringValue("-");
            Assert.Equal(5, stepper.Value);
        }

        [Fact]
        public void NonLinearStepperStepsOnIntoTheWiderRangeBeyondItsValues()
        {
            var stepper = new NonLinearDoubleStepperControlModel(1, 10, false, -100, 100, new[] { 1.0, 2.0, 5.0 }, 1);

            // Outside the listed values the stepper moves in steps of 10 within -100 to 100: back
            // from 1 gives -10, and forward from the last value 5 gives 10.
            stepper.GoToPreviousValue();
            Assert.Equal(-10, stepper.Value);
            stepper.Value = 5;
            stepper.GoToNextValue();
            Assert.Equal(10, stepper.Value);
        }
    }
}

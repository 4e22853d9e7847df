using System.Linq;
using DriveSupport;
using Elrivia.Plc;
using Xunit;

namespace Tests.Plc
{
    /// <summary>The simulation panel of a mapped program (needs SimulationView in the build).</summary>
    public partial class PlcContainerMappingTests
    {
        [Fact]
        public void SimulationViewDrivesTheProgram()
        {
            BlockInstantiation logicIn = Place(Library(1), "DI1");
            BlockInstantiation not = Place(Library(23));
            Connect(logicIn, not, 0);
            Connect(not, Place(Library(10), "DO1"), 0);
            Connect(Place(Library(4), "AI1"), Place(Library(11), "AO1"), 0);
            BlockInstantiation status = Place(Library(40));
            Connect(status, Place(Library(10), "DO2"), 0);
            status.ConnectionPoints.Last().IsIntentionallyUnconnected = true;
            Place(Library(44)).ConnectionPoints.Single().IsIntentionallyUnconnected = true;
            Assert.True(Map());

            var view = new SimulationView(container);
            Assert.Equal(new[] { "AI1", "DI1", "Parameter 1" }, view.SimulationInputs.Select(input => input.Name));
            Assert.Equal(new[] { "AO1", "DO1", "DO2" }, view.SimulationOutputs.Select(output => output.Name));
            Assert.True(view.ShowDriveStatus);
            // The status block's Run and Trip outputs give the running/stopped and tripped/healthy switches.
            Assert.Equal(2, view.SimulationDriveStatusFunctions.Count());
            SimulationDriveStatusView running = view.SimulationDriveStatusFunctions.First();
            var outputs = view.SimulationOutputs.ToList();

            container.Simulate(true);
            Assert.True(((SimulationLogicOutputView)outputs[1]).Value);
            ((SimulationLogicInputView)view.SimulationInputs.ElementAt(1)).Value = true;
            Assert.False(((SimulationLogicOutputView)outputs[1]).Value);
            // Data values carry the register's decimal places.
            ((SimulationDataInputView)view.SimulationInputs.First()).Value = 12.5;
            Assert.Equal(125, Register("AO1").getValue());
            Assert.Equal(12.5, ((SimulationDataOutputView)outputs[0]).Value);
            // 0.29 x 100 is 28.999... in binary: a register of two decimals still takes 29.
            var hundredths = new PlcRegisterEntryWrapper(new plcRegister { name = "AI2", data = true, resolution = 2, maximum = 100 });
            new SimulationDataInputView(hundredths).Value = 0.29;
            Assert.Equal(29, hundredths.getValue());
            running.State = true;
            Assert.True(((SimulationLogicOutputView)outputs[2]).Value);
            // A read-parameter box takes the whole range it accepts, 32768..65535 included.
            var parameter = view.SimulationInputs.OfType<SimulationReadParameterBlockValueView>().Single();
            parameter.Value = "40000";
            Assert.Equal("40000", parameter.Value);
        }
    }
}

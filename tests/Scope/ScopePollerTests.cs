using System;
using System.Linq;
using DriveSupport;
using Elrivia.Scope;
using Xunit;

namespace Tests.Scope
{
    /// <summary>
    /// The scope's polling of a scanned drive. LoggingController (which drives the poller and fills
    /// LoggedDataTable) and ReadTriggeredData build or call WPF types (a WindowsBase DispatcherTimer,
    /// MainWindow) that do not load on Linux, so the poller is driven here as LoggingController drives it.
    /// </summary>
    public class ScopePollerTests
    {
        /// <summary>The scanned drive running under local control at the speed given.</summary>
        private static Elrivia.Monitor.Drive Run(global::DriveSupport.Drive drive, double speed)
        {
            var monitor = new Elrivia.Monitor.Drive(drive) { IsUnderLocalControl = true };
            monitor.Start();
            monitor.TargetMotorSpeed = speed;
            return monitor;
        }

        [Fact]
        public void LoggedDataTableStoresSamplesInTheOrderTheScopeReadsThem()
        {
            var drive = Tests.Drive.DriveModelTests.ScanDrive();
            var monitor = Run(drive, 0);
            LoggableItemDefinition[] items = drive.ScopeItemList.Take(2).ToArray();
            var poller = new DriveDataPollerController(5, 4, drive);
            for (var i = 0; i < items.Length; i++)
            {
                poller.ChannelIndex[i] = items[i].Address;
                poller.ChannelIsEnabled[i] = true;
                poller.ChannelIsSigned[i] = true;
            }
            var table = new LoggedDataTable(items, 0.1, 1000);
            poller.StartUpdateComms();

            foreach (var speed in new[] { 10.0, 20.0, 30.0 })
            {
                monitor.TargetMotorSpeed = speed;
                var row = table.Data.NewRow();
                for (var i = 0; i < items.Length; i++)
                {
                    // The first frame after the start is dropped, and GetData reads again once its queue is empty.
                    Assert.True(poller.GetData(i, out double value, out uint timeTag) || poller.GetData(i, out value, out timeTag));
                    // A value and its time tag per item, as LoggingController.AddDataTableRow adds them.
                    row[2 * i] = value / Math.Pow(10, items[i].Resolution);
                    row[2 * i + 1] = timeTag;
                }
                table.Data.Rows.Add(row);
            }

            Assert.Equal(4, table.Data.Columns.Count);
            Assert.Equal(new[] { 10.0, 20.0, 30.0 }, table.Data.Rows.Cast<System.Data.DataRow>().Select(row => (double)row[0]));
            Assert.Equal(new[] { 0.8, 1.6, 2.4 }, table.Data.Rows.Cast<System.Data.DataRow>().Select(row => (double)row[2]));
        }

        [Fact]
        public void LevelTriggerFiresOnceTheFirstChannelCrossesTheLevel()
        {
            var drive = Tests.Drive.DriveModelTests.ScanDrive();
            var monitor = Run(drive, 10);
            LoggableItemDefinition speedItem = drive.ScopeItemList.First();
            var poller = new DriveDataPollerController(5, 4, drive);
            poller.ChannelIndex[0] = speedItem.Address;
            poller.ChannelIsEnabled[0] = true;

            // The single-shot start as LoggingController's Idle state makes it.
            Assert.True(poller.SetupCommunicationChannel());
            Assert.True(poller.ResetDriveScope());
            poller.SetTriggerValues(LoggingTriggerEvents.Level, LoggingEdge.RisingEdge, 25, 0.25, speedItem);
            Assert.True(poller.SetDriveEvent());
            Assert.True(poller.PreTriggerDataReady(out bool armed));
            Assert.True(armed);

            Assert.True(poller.Triggered(out int triggered));
            Assert.Equal(0, triggered);
            Assert.False(poller.DataReady);

            monitor.TargetMotorSpeed = 30;
            Assert.True(poller.Triggered(out triggered));
            Assert.Equal(1, triggered);
            Assert.True(poller.DataReady);
        }

        [Fact]
        public void PolledSamplesAreConvertedByEachChannelsRule()
        {
            var drive = Tests.Drive.DriveModelTests.ScanDrive();
            var monitor = Run(drive, 20);
            monitor.Reverse();
            var poller = new DriveDataPollerController(5, 4, drive);
            for (var i = 0; i < 4; i++)
            {
                poller.ChannelIndex[i] = drive.ScopeItemList.First().Address;
                poller.ChannelIsEnabled[i] = true;
            }
            poller.ChannelIsSigned[0] = true;
            poller.ChannelDisplayInPercent[2] = true;
            poller.ChannelShiftBits[3] = 2;
            poller.StartUpdateComms();
            poller.Update();
            poller.Update();

            // -20.0 Hz is the raw sample -200.
            var values = Enumerable.Range(0, 4).Select(channel =>
            {
                Assert.True(poller.GetData(channel, out double value, out uint timeTag));
                return value;
            }).ToArray();
            Assert.Equal(new[] { -200.0, 65336.0, -48.0, 16334.0 }, values);
        }
    }
}

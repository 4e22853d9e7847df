/*
 * Shows a window with one control item for each drive view whose drive has monitoring enabled. The
 * constructor stores the caller's list, builds the XAML elements, then fills drivesStackPanel with
 * one MonitorDriveControlItem per qualifying drive.
 */
using System.Collections.Generic;
using System.Windows;
using DriveSupport;

namespace Elrivia.Monitor
{
    /// <summary>
    /// Interaction logic for MonitorDriveControlPanel.xaml
    /// </summary>
    public partial class MonitorDriveControlPanel : Window
    {
        /// <summary>
        /// The caller's list itself, not a copy; the panel is filled only once, so later changes to
        /// the list add no items.
        /// </summary>
        private List<DriveView> driveViews;

        private delegate void DisablePanelDelegate(object[] arguments);
        private delegate void SetButtonEnableDelegate(object[] arguments);
        private delegate void SetButtonTooltipsDelegate(object[] arguments);
        private delegate void SetLabelContentDelegate(object[] arguments);
        private delegate void SetLabelForegroundDelegate(object[] arguments);
        private delegate void SetSliderPropertyDelegate(object[] arguments);
        private delegate void SetTextBoxTextDelegate(object[] arguments);

        #region contructor
        public MonitorDriveControlPanel(List<DriveView> driveViews)
        {
            this.driveViews = driveViews;

            // Must run before the loop, because drivesStackPanel is created here.
            InitializeComponent();

            foreach (DriveView drive in driveViews)
            {
                // Null entries are skipped, so an empty or fully disabled list leaves the panel
                // empty.
                if (drive != null && drive.Drive.ActualDrive.IsMonitorEnable)
                {
                    MonitorDriveControlItem driveControlItem = new MonitorDriveControlItem(drive);

                    drivesStackPanel.Children.Add(driveControlItem);
                }
            }
        }
        #endregion
    }
}

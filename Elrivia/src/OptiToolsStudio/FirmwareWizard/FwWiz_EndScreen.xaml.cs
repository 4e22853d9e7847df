using System.Windows;
using Elrivia.OptiToolsStudio.Firmware_ENET;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FwWiz_EndScreen.xaml
    /// </summary>
    public partial class FwWiz_EndScreen
    {
        /// <summary>
        /// This controll is used at the end of the firmware transmission process gives feedback on the process
        /// </summary>
        /// <param name="feedBack">from the process itseld</param>
        public FwWiz_EndScreen(DriveSystemView driveSystem, Firmware_ENET.Firmware_ENET.DeviceTypeSelection selectedDeviceType, string feedBack,ENET.Enet_Transfer_Progress.EnTransferStatus transferStatus)
        {
            InitializeComponent();
            // Only Success gets the fixed success text; every other status shows the
            // feedback string as given, which may be empty.
            if (transferStatus == ENET.Enet_Transfer_Progress.EnTransferStatus.Success)
            {
                this.FeedBackText.Text = "Firmware upgrade was successful";
            }
            else
            {
                this.FeedBackText.Text = feedBack;
            }
        }
    }
}

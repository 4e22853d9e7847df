/*
 * Shows the wizard's last page: a fixed success message when the transfer status is
 * TRANSFER_COMPLETED, otherwise the feedback text the caller passes in.
 */
using System.Windows.Controls;
using ENET;
using Elrivia.OptiToolsStudio.Firmware_ENET;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FwWiz_EndScreen.xaml
    /// </summary>
    public partial class FwWiz_EndScreen : UserControl
    {
        public FwWiz_EndScreen(DriveSystemView driveSystem, 
                               Firmware_ENET.Firmware_ENET.DeviceTypeSelection selectedDeviceType, string feedBack, Enet_Transfer_Progress.EnTransferStatus transferStatus)
        {
            InitializeComponent();
            //Check if the transfer was completed or not 
            if (transferStatus == Enet_Transfer_Progress.EnTransferStatus.TRANSFER_COMPLETED)
            {
                FeedBackText.Text = string.Format("Firmware upgrade was successful");
            }
            else
            {
                // Every other status shows feedBack exactly as given.
                FeedBackText.Text = feedBack;
            }

        }
    }
}

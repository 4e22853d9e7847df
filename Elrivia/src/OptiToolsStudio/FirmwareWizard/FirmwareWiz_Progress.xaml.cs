/*
 * Runs a firmware transfer to an Ethernet device and shows its progress. The constructor shows the
 * device and file, picks TFTP or FTP from the device's protocol version, subscribes to progress
 * reports and then starts the transfer itself. Each report is moved to the UI thread and stored in
 * Result. It is then routed by file number to one of two progress bars or to the overall outcome.
 * Errors, and successes other than on file 0, are passed on through FwWiz_ProgressComplete.
 */
using Elrivia.OptiToolsStudio.Firmware_ENET;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ENET;
using static ENET.Enet_Transfer_Progress;
using DriveSupport;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    public partial class FwWiz_ProgressTab
    {
        /// <summary>
        /// Raised with the Enet_Transfer_Progress as sender and null arguments: on Error for file
        /// numbers -1, 0 and 1, and on Success for -1 and 1 only.
        /// </summary>
        public event EventHandler FwWiz_ProgressComplete;
        /// <summary>
        /// Holds the status of the latest report handled on the UI thread; it keeps its default
        /// value until the first report is processed.
        /// </summary>
        public EnTransferStatus Result;

        public FwWiz_ProgressTab(Firmware_ENET.Firmware_ENET.DeviceTypeSelection selectedDeviceType, object selectedDevice, object selectedFile, string userName, string password)
        {
            InitializeComponent();
            // Any other device type, a device that is not an EnetModuleInfo, or a file that is not
            // an EnetFile leaves only the initial layout and starts no transfer.
            if (selectedDeviceType == Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet)
            {
                EnetModuleInfo currentDevice = selectedDevice as EnetModuleInfo;
                if (currentDevice != null)
                {
                    EnetFile file = selectedFile as EnetFile;
                    if (file != null)
                    {
                        EnetDeviceDisplay deviceToDisplay = new EnetDeviceDisplay(currentDevice, true);
                        deviceToDisplay.deviceCheckBox.Visibility = Visibility.Hidden;
                        DeviceDisplay.Content = deviceToDisplay;

                        EnetFileDisplay fileToDisplay = new EnetFileDisplay(file);
                        fileToDisplay.fileCheckBox.Visibility = Visibility.Hidden;
                        FileDisplay.Content = fileToDisplay;

                        bar_Progress2.Visibility = bar_Progress1.Visibility = Label_Progress2.Visibility = Label_Progress1.Visibility = Visibility.Visible;
                        txtBlock_Status.Visibility = Visibility.Visible;

                        // Progress values are assigned to the bars directly, so they are read as a
                        // percentage on this 0 to 100 scale.
                        bar_Progress1.Minimum = bar_Progress2.Minimum = 0;
                        bar_Progress1.Maximum = bar_Progress2.Maximum = 100;

                        ENET_Program driveProgramming;

                        // Protocol versions 0 and 1 use TFTP. Any other value,
                        // including a negative one, uses FTP with the login.
                        switch (currentDevice.ProtocolVersion)
                        {
                            case 0:
                            case 1:
                                driveProgramming = new ENET_Program(currentDevice.IpAddress, userName, password, EnTransferProtocol.TFTP);
                                break;
                            default:
                                driveProgramming = new ENET_Program(currentDevice.IpAddress, userName, password, EnTransferProtocol.FTP);
                                break;
                        }
                        // Subscribed before the transfer starts so that its earliest reports are
                        // not missed.
                        driveProgramming.ProgressUpdate += OnProgressUpdate;
                        // A null or empty filename starts nothing, so FwWiz_ProgressComplete is
                        // never raised and Result stays at its default.
                        if (!String.IsNullOrEmpty(file.filename))
                        {
                            driveProgramming.Programming_Transfer(file.filename, false);
                        }
                    }
                }
            }
        }

        private void OnProgressUpdate(object sender, EventArgs e)
        {
            Enet_Transfer_Progress progress = sender as Enet_Transfer_Progress;
            if(progress != null)
            {
                // Moves the update onto the UI thread; if Application.Current.Dispatcher is null,
                // the report is dropped.
                Application.Current.Dispatcher?.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    this.Result = progress.TransferStatus;
                    EnetFileNumberHandler(progress);
                    txtBlock_Status.Text = (progress.Feedback != null) ? progress.Feedback : "";
                }));
            }
        }

        /// <summary>
        /// File number -1 updates no bar and reacts only to Error or Success; 0 and 1 drive the
        /// first and second bar; any other number is ignored. For example, FileNumber 1 with
        /// Progress 40 and a status that is neither Error nor Success sets bar 2 to 40 and raises
        /// nothing.
        /// </summary>
        private void EnetFileNumberHandler(Enet_Transfer_Progress progress)
        {
            switch (progress.FileNumber)
            {
                case -1:
                    switch (progress.TransferStatus)
                    {
                        case EnTransferStatus.Error:
                            this.txtBlock_Status.Foreground = new SolidColorBrush(Colors.DarkRed);
                            this.FwWiz_ProgressComplete?.Invoke(progress, null);
                            break;
                        case EnTransferStatus.Success:
                            this.FwWiz_ProgressComplete?.Invoke(progress, null);
                            break;
                    }
                    break;
                case 0:
                    Label_Progress1.Content = progress.TransferDescription;
                    // A negative Progress shows as an empty bar (for example, -1 gives 0); every
                    // branch here clears IsIndeterminate.
                    if (progress.Progress < 0)
                    {
                        bar_Progress1.IsIndeterminate = false;
                        bar_Progress1.Value = 0;
                    }
                    else
                    {
                        bar_Progress1.IsIndeterminate = false;
                        bar_Progress1.Value = progress.Progress;
                    }
                    // For file 0 only Error completes the step; a Success report updates the bar
                    // but is not forwarded, unlike for file 1 and -1.
                    if (progress.TransferStatus == EnTransferStatus.Error)
                    {
                        this.txtBlock_Status.Foreground = new SolidColorBrush(Colors.DarkRed);
                        this.FwWiz_ProgressComplete?.Invoke(progress, null);
                    }
                    else
                        bar_Progress1.IsIndeterminate = false;
                    break;
                case 1:
                    Label_Progress2.Content = progress.TransferDescription;
                    if (progress.Progress < 0)
                    {
                        bar_Progress2.IsIndeterminate = false;
                        bar_Progress2.Value = 0;
                    }
                    else
                    {
                        bar_Progress2.IsIndeterminate = false;
                        bar_Progress2.Value = progress.Progress;
                    }
                    switch (progress.TransferStatus)
                    {
                        case EnTransferStatus.Error:
                            this.txtBlock_Status.Foreground = new SolidColorBrush(Colors.DarkRed);
                            this.FwWiz_ProgressComplete?.Invoke(progress, null);
                            break;
                        case EnTransferStatus.Success:
                            this.FwWiz_ProgressComplete?.Invoke(progress, null);
                            break;
                    }
                    break;
            }
        }
    }
}

/*
 * Shows the chosen device and firmware file, then calls the Ethernet transfer while the tab is
 * built. It mirrors each progress report on two bars and a status line. The constructor picks the
 * transfer protocol from the device's ProtocolVersion and subscribes OnProgressUpdate before
 * starting. Each report is moved to the UI thread, stored in Result and routed by its FileNumber.
 * FwWiz_ProgressComplete fires, with the progress object as sender, on ERROR at stages -1, 0 and
 * 1, and on DONE at stages -1 and 1.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DriveSupport;
using ENET;
using Elrivia.OptiToolsStudio.Firmware_ENET;
using Forms = System.Windows.Forms;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <inheritdoc cref="UserControl"/>
    /// <summary>
    /// Interaction logic for FwWiz_Progress.xaml
    /// </summary>
    public partial class FwWiz_ProgressTab : UserControl
    {
        /// <summary>
        /// Passed unchanged to ENET_Program together with the device address.
        /// </summary>
        private readonly string Password;
        private readonly string UserName;
        private DriveSystemView DriveSystem;
        /// <summary>
        /// Last TransferStatus reported, written on the UI thread before each report is handled, so
        /// it already holds the final status when FwWiz_ProgressComplete fires.
        /// </summary>
        public Enet_Transfer_Progress.EnTransferStatus Result;
        private readonly object SelectedDevice;
        private readonly Firmware_ENET.Firmware_ENET.DeviceTypeSelection SelectedDeviceType;
        /// <summary>
        /// Must be an EnetFile for the Ethernet path; anything else makes the constructor return
        /// without a transfer.
        /// </summary>
        private readonly object SelectedFile;

        public FwWiz_ProgressTab(DriveSystemView driveSystem, Firmware_ENET.Firmware_ENET.DeviceTypeSelection selectedDeviceType, object selectedDevice, object selectedFile, string userName, string password)
        {
            this.DriveSystem = driveSystem;
            this.SelectedDeviceType = selectedDeviceType;
            this.SelectedDevice = selectedDevice;
            this.SelectedFile = selectedFile;
            this.UserName = userName;
            this.Password = password;

            this.InitializeComponent();

            switch (this.SelectedDeviceType)
            {
                case Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet:
                    // If either cast fails, the constructor returns early with empty displays and
                    // no transfer started.
                    if (!(this.SelectedDevice is EnetModuleInfo selectedEnetDevice)) return;
                    if (!(this.SelectedFile is EnetFile selectedEnetFile)) return;

                    EnetDeviceDisplay selectedDevice = new EnetDeviceDisplay(selectedEnetDevice, true);

                    // Disable control; 
                    selectedDevice.deviceCheckBox.Visibility = Visibility.Collapsed;
                    this.DeviceDisplay.Content = selectedDevice;

                    EnetFileDisplay selectedFile = new EnetFileDisplay(selectedEnetFile);

                    // Disable control; 
                    selectedFile.fileCheckBox.Visibility = Visibility.Collapsed;
                    this.FileDisplay.Content = selectedFile;

                    // Two bars and labels are shown because reports arrive for two stages,
                    // FileNumber 0 and 1.
                    this.bar_Progress1.Visibility = this.bar_Progress2.Visibility = Visibility.Visible;
                    this.Label_Progress1.Visibility = this.Label_Progress2.Visibility = Visibility.Visible;
                    this.txtBlock_Status.Visibility = Visibility.Visible;

                    //progress bar values and colour: 
                    this.bar_Progress1.Minimum = this.bar_Progress2.Minimum = 0;
                    // Progress values are shown on a 0 to 100 scale.
                    this.bar_Progress1.Maximum = this.bar_Progress2.Maximum = 100;

                    ENET_Program programme;
                    // ProtocolVersion 0 or 1 selects the V01 send-and-activate protocol; any other
                    // value, for example 2, selects V10.
                    switch (selectedEnetDevice.ProtocolVersion)
                    {
                        case 0:
                        case 1:
                            programme = new ENET_Program(
                                selectedEnetDevice.IpAddress,
                                this.UserName,
                                this.Password,
                                Enet_Transfer_Progress.EnTransferProtocol.EnetV01SendAndActivate
                            );
                            break;
                        default:
                            programme = new ENET_Program(
                                selectedEnetDevice.IpAddress,
                                this.UserName,
                                this.Password,
                                Enet_Transfer_Progress.EnTransferProtocol.EnetV10SendAndActivate
                            );
                            break;
                    }

                    // OnProgressUpdate queues its work with BeginInvoke. A report raised while
                    // this constructor runs on the UI thread is handled only after the current UI
                    // work ends.
                    programme.ProgressUpdate += this.OnProgressUpdate;

                    // Programming_Transfer is called only when the file has a non-empty name.
                    if (selectedEnetFile != null && !string.IsNullOrEmpty(selectedEnetFile.filename))
                    {
                        programme.Programming_Transfer(selectedEnetFile.filename, false);
                    }

                    break;
            }
        }

        // Fire when the progress is complete
        public event EventHandler FwWiz_ProgressComplete;

        /// <summary>
        /// Ignores senders that are not Enet_Transfer_Progress and queues the rest on the UI
        /// thread, since the controls it touches belong to that thread.
        /// </summary>
        private void OnProgressUpdate(object sender, EventArgs e)
        {
            if (!(sender is Enet_Transfer_Progress progress)) return;

            Application.Current.Dispatcher?.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.Result = progress.TransferStatus;
                this.EnetFileNumberHandler(progress);

                // A null Feedback clears the status line.
                this.txtBlock_Status.Text = progress.Feedback ?? "";
            }));
        }

        /// <summary>
        /// FileNumber -1 updates no bar and only reacts to ERROR and DONE; 0 and 1 drive the first
        /// and second bar; any other number is ignored.
        /// </summary>
        private void EnetFileNumberHandler(Enet_Transfer_Progress progress)
        {
            switch (progress.FileNumber)
            {
                case -1:
                    switch (progress.TransferStatus)
                    {
                        case Enet_Transfer_Progress.EnTransferStatus.ERROR:
                            // The status text turns dark red before the completion event, so the
                            // colour is already set when listeners react.
                            this.txtBlock_Status.Foreground = new SolidColorBrush(Colors.DarkRed);
                            this.FwWiz_ProgressComplete?.Invoke(progress, null);
                            break;
                        case Enet_Transfer_Progress.EnTransferStatus.DONE:
                            this.FwWiz_ProgressComplete?.Invoke(progress, null);
                            break;
                    }

                    break;
                case 0:
                    this.Label_Progress1.Content = progress.TransferDescription;
                    // A negative Progress shows as an empty bar; WPF's ProgressBar clamps other
                    // values to its 0 to 100 range, so 150 shows as 100.
                    if (progress.Progress < 0)
                    {
                        this.bar_Progress1.IsIndeterminate = false;
                        this.bar_Progress1.Value = 0;
                    }
                    else
                    {
                        this.bar_Progress1.IsIndeterminate = false;
                        this.bar_Progress1.Value = progress.Progress;
                    }

                    // Stage 0 raises completion only on ERROR; a DONE here is not treated as the
                    // end.
                    switch (progress.TransferStatus)
                    {
                        case Enet_Transfer_Progress.EnTransferStatus.ERROR:
                            this.txtBlock_Status.Foreground = new SolidColorBrush(Colors.DarkRed);
                            this.FwWiz_ProgressComplete?.Invoke(progress, null);
                            break;
                    }

                    break;
                case 1:
                    this.Label_Progress2.Content = progress.TransferDescription;
                    if (progress.Progress < 0)
                    {
                        this.bar_Progress2.IsIndeterminate = false;
                        this.bar_Progress2.Value = 0;
                    }
                    else
                    {
                        this.bar_Progress2.IsIndeterminate = false;
                        this.bar_Progress2.Value = progress.Progress;
                    }

                    // Stage 1 raises completion on both ERROR and DONE, like the -1 stage.
                    switch (progress.TransferStatus)
                    {
                        case Enet_Transfer_Progress.EnTransferStatus.ERROR:
                            this.txtBlock_Status.Foreground = new SolidColorBrush(Colors.DarkRed);
                            this.FwWiz_ProgressComplete?.Invoke(progress, null);
                            break;
                        case Enet_Transfer_Progress.EnTransferStatus.DONE:
                            this.FwWiz_ProgressComplete?.Invoke(progress, null);
                            break;
                        default:
                            break;
                    }

                    break;
                default:
                    break;
            }
        }
    }
}

/*
 * Lets the user pick, with radio buttons, which kind of device to upgrade, and reports the choice
 * through FwWiz_SelectedDeviceTypeChanged with the DeviceTypeSelection value as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using DriveSupport;
using Elrivia.OptiToolsStudio.Firmware_ENET;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FwWiz_DeviceTypeSelect.xaml
    /// </summary>
    public partial class FwWiz_DeviceTypeSelect : UserControl
    {
        public event EventHandler FwWiz_SelectedDeviceTypeChanged;

        public FwWiz_DeviceTypeSelect()
        {
            InitializeComponent();
        }

        #region Radio Buttons

        private void DeviceRadioBtn_OnChecked(object sender, RoutedEventArgs e)
        {
            GetSelected();

        }

        #endregion

        /// <summary>
        /// Checks the buttons in the order Drive, Optistick, Ethernet and takes the first one that
        /// is checked; if none is, Nothing is reported. IsChecked is a nullable bool, so null
        /// counts as unchecked. Because the method is public, a caller can also invoke it to report
        /// the current choice again.
        /// </summary>
        public void GetSelected()
        {
            var selectedType = Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Nothing;

            if (DriveRadioBtn.IsChecked != null && DriveRadioBtn.IsChecked.Value)
                selectedType = Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Drive;

            else if (OptistickRadioBtn.IsChecked != null && OptistickRadioBtn.IsChecked.Value)
                selectedType = Firmware_ENET.Firmware_ENET.DeviceTypeSelection.OptistickSmart;

            else if (EthernetRadioBtn.IsChecked != null && EthernetRadioBtn.IsChecked.Value)
                selectedType = Firmware_ENET.Firmware_ENET.DeviceTypeSelection.Ethernet;

            if (FwWiz_SelectedDeviceTypeChanged != null)
                FwWiz_SelectedDeviceTypeChanged(selectedType, null);
        }

    }
}

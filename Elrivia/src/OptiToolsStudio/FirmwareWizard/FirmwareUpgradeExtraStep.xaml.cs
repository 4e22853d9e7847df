/*
 * Modal dialog that copies the chosen serial port into a text block and enables OK only once a
 * port is chosen. OK returns true from ShowDialog and Cancel returns false.
 */
using DriveSupport;
using Elrivia.Plc;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FirmwareUpgradeExtraStep.xaml
    /// </summary>
    public partial class FirmwareUpgradeExtraStep : Window
    {
        #region - Constructors -
        public FirmwareUpgradeExtraStep()
        {
            InitializeComponent();
        }
        #endregion

        #region - Events -

        private void OnSerialPortSelected(object sender, EventArgs eventArgs)
        {
            // A cleared selection gives empty text, and so does an item whose ToString is empty;
            // either one leaves OK disabled.
            SerialPortTextBlock.Text = (FirmwareWizardSerialPortComboBox.SelectedItem == null) ? "" :
                FirmwareWizardSerialPortComboBox.SelectedItem.ToString();

            OKButton.IsEnabled = (SerialPortTextBlock.Text.Length > 0) ? true : false;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            this.DialogResult = false;
        }

        private void Ok_Click(object sender, RoutedEventArgs eventArguments)
        {
            this.DialogResult = true;
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Elrivia.OptiToolsStudio
{
    public partial class DriveAddressSelectionDialog : Window
    {
        public DriveAddressSelectionDialog(List<int> availableAddresses, int initialAddress)
        {
            InitializeComponent();
            this.okButton.Click += this.OnOkButtonClick;

            // Ensure that the initialAddress is valid.
            if (!availableAddresses.Contains(initialAddress))
            {
                throw new ApplicationException("Initial address invalid");
            }

            // Add the drive addresses to the drop down list
            foreach (int address in availableAddresses)
            {
                // Items are boxed ints, so setting SelectedItem to an equal int selects the
                // matching entry.
                this.addressComboBox.Items.Add(address);
            }

            // Select the current drive address
            this.addressComboBox.SelectedItem = initialAddress;
        }

        /// <summary>
        /// This property gets the selected address.
        /// </summary>
        public int Address
        {
            get
            {
                object selectedItem = this.addressComboBox.SelectedItem;
                // With no selection SelectedItem is null, and the getter then falls back to
                // address 1.
                if (selectedItem is int)
                {
                    return (int) selectedItem;
                }
                // This should never happen in practice, but return device address 1 if no address is selected
                return 1;
            }
        }

        /// <summary>
        /// Handles a click of the OK button.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // Setting DialogResult to true makes ShowDialog return true, which tells the caller to
            // read Address.
            this.DialogResult = true;
            this.Close();
        }
    }
}

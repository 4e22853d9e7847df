/*
 * Shows a modal window that collects a serial number and a protect-program choice before a data
 * file is saved. The save button stays enabled only while the disclaimer box is checked. Clicking
 * it closes the dialog with DialogResult true only when the serial number text is exactly 11
 * characters. The serial number box shows a light-gray placeholder when empty, and the
 * SerialNumber property keeps the real value apart from that placeholder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;

namespace Elrivia.Plc
{
	public partial class DataFileSaveDialog : Window
	{
		/// <summary>
		/// An empty string means no serial number has been entered; the text box then shows the
		/// placeholder.
		/// </summary>
		private string serialNumber = "";
		public delegate void RequestSNChangeEventHandler(string SN);
		public event RequestSNChangeEventHandler RequestSNChange;

		public DataFileSaveDialog(int licenseType)
		{
			this.InitializeComponent();

			disclaimerLink.Text = Strings.plcSaveDisclaimerLink;
			saveButton.IsEnabled = checkDisclaimer.IsChecked == true;
			// License type 0 forces protection on and locks the checkbox; any other value leaves
			// the choice to the user.
			if (licenseType == 0)
			{
				checkProtectProgram.IsChecked = true;
				checkProtectProgram.IsEnabled = false;
			}

			saveButton.Click += this.OnDownloadButtonClick;
			disclaimer.MouseLeftButtonUp += DisclaimerClick;
			checkDisclaimer.Checked += DisclaimerChecked;
			checkDisclaimer.Unchecked += DisclaimerChecked;
			serialNumberText.GotFocus += this.OnTextBoxGotFocus;
			serialNumberText.LostFocus += this.OnTextBoxLostFocus;
		}

		public bool ProtectProgram
		{
			get { return checkProtectProgram.IsChecked == true; }
		}

		public string SerialNumber
		{
			get { return serialNumber; }
			private set
			{
				// Raises RequestSNChange only on an actual change, so committing the same text
				// twice fires it once.
				if (serialNumber != value)
				{
					serialNumber = value;
					RequestSNChange?.Invoke(serialNumber);
				}
			}
		}

		private void OnTextBoxGotFocus(object sender, RoutedEventArgs eventArguments)
		{
			serialNumberText.Foreground = Brushes.Black;
			// Replaces the placeholder with the stored value, which is empty if nothing was
			// entered yet, when editing starts.
			serialNumberText.Text = this.SerialNumber;
		}

		private void OnTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
		{
			this.SerialNumber = serialNumberText.Text;
			// An empty entry restores the gray placeholder text inside the text box itself.
			if (this.SerialNumber == "")
			{
				serialNumberText.Foreground = Brushes.LightGray;
				serialNumberText.Text = Strings.plcSerialNumber;
			}
			else
			{
				serialNumberText.Foreground = Brushes.Black;
			}
		}

		private void DisclaimerClick(object sender, RoutedEventArgs eventArguments)
		{
			MainWindow.ShowInformationMessage( 
				String.Format(Strings.Disclaimer,
					BrandingStrings.disclaimerCompanyName,
					BrandingStrings.disclaimerApplicationName,
					BrandingStrings.disclaimerDriveName),
				Strings.plcSaveDisclaimerLink);
		}
		private void DisclaimerChecked(object sender, RoutedEventArgs eventArguments)
		{
			saveButton.IsEnabled = checkDisclaimer.IsChecked == true;
		}

		private void OnDownloadButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			// Checks the raw text box contents, which hold the placeholder when empty. Exactly 11
			// characters closes the dialog; any other length shows an error and leaves it open.
			if (serialNumberText.Text.Length != 11)
			{
				MainWindow.ShowErrorMessage(Strings.SNLengthWrong);
			}
			else
			{
				this.DialogResult = true;
				this.Close();
			}
		}
	}
}

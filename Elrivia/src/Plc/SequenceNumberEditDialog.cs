using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System;
using System.Windows;

namespace Elrivia.Plc
{
	/// <summary>
	/// Dialog for editing the PLC sequence number.
	/// </summary>
	public partial class SequenceNumberEditDialog : Window
	{
		#region constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public SequenceNumberEditDialog(int initialSequenceNumber, int maxSequenceNumber)
		{
			// set initial number
			this.SequenceNumber = initialSequenceNumber;

			// take maximum sequence number from edit controller instead of constant value
			this.maxSequenceNumber = maxSequenceNumber;

			// initialize UI elements
			this.InitializeComponent();

			// set desrciption
			this.sequenceLabel.Text = string.Format(Strings.plcSequenceNumberSelectionLabel,
				1, maxSequenceNumber);

			// set sequence number
			this.sequenceTextBox.Text = initialSequenceNumber.ToString();
			// Runs after InitializeComponent, because the named controls are not there before it.
			this.sequenceTextBox.SelectAll();
			this.sequenceTextBox.Focus();

			this.okButton.Click += this.OnOkButtonClick;
			this.sequenceTextBox.LostFocus += this.OnLostFocus;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// The sequence number.
		/// </summary>
		public int SequenceNumber { get; private set; }

		#endregion properties

		#region methods

		/// <summary>
		/// Called when the text box is unfocused.
		/// </summary>
		private void OnLostFocus(object sender, RoutedEventArgs eventArguments)
		{
			// check for error
			bool inputError;
			try
			{
				int newValue = Convert.ToInt32(sequenceTextBox.Text);
				// Accepts 1 to maxSequenceNumber inclusive, matching the range shown in the label.
				inputError = (newValue < 1 || newValue > this.maxSequenceNumber) ? true : false;

				// update value on success
				if (!inputError)
				{
					SequenceNumber = newValue;
				}
			}
			catch
			{
				inputError = true;
			}

			if (!inputError) 
				return;

			// error in input, thus display message the revert the input
			MainWindow.ShowErrorMessage(Strings.incorrectSequenceError,
				Strings.incorrectSequenceErrorHeader);
			// Reverts to the last valid number. Since SequenceNumber changes only on valid input,
			// OK returns the last accepted value even if the box was never left.
			sequenceTextBox.Text = SequenceNumber.ToString();
		}

		/// <summary>
		/// Called when the OK button is clicked.
		/// </summary>
		private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			// the dialog result is true as the sequence number is correctly set
			this.DialogResult = true;

			// close the dialog
			this.Close();
		}

		#endregion methods

		#region private fields

		/// <summary>
		/// The maximum sequence number.
		/// </summary>
		private readonly int maxSequenceNumber;

		#endregion private fields
	}
}

/*
 * Shows a modal dialog prefilled with a connector name. OK closes it with DialogResult true, and
 * ConnectorName then returns the edited text.
 */
using System.Windows;

namespace Elrivia.Plc
{
	public partial class InternalConnectorNameSelectionDialog : Window
	{
		public InternalConnectorNameSelectionDialog(string name)
		{
			this.InitializeComponent();
			nameTextBox.Text = name;
			okButton.Click += this.OnOkButtonClick;
		}

		public string ConnectorName
		{
			get { return nameTextBox.Text; }
		}

		private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			this.DialogResult = true;
			this.Close();
		}
	}
}

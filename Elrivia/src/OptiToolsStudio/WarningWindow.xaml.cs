using System.Windows;

namespace Elrivia.OptiToolsStudio
{
	/// <summary>
	/// Interaction logic for WarningWindow.xaml
	/// </summary>
	public partial class WarningWindow
	{
		public WarningWindow(string message, bool isShownCheckbox)
		{
			InitializeComponent();

			// With the checkbox hidden it is forced unchecked, so ShowMessageAgain is always true
			// in that case.
			if (!isShownCheckbox)
			{
				noShownAgain.IsChecked = false;
				noShownAgain.Visibility = Visibility.Collapsed;
			}
			else
			{
				noShownAgain.Visibility = Visibility.Visible;
			}

			warningMessage.Text = message;

			okButton.Click += OnOkButtonClick;
			cancelButton.Click += OnCancelButtonClick;
		}

		public bool ShowMessageAgain
		{
			// IsChecked is nullable; .Value assumes the checkbox is never put into its
			// indeterminate state.
			get { return !noShownAgain.IsChecked.Value; }
		}


		/// <summary>
		/// OK Button Click Event Handler - closes the dialog window.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			// Setting DialogResult on a window shown with ShowDialog already closes it; Close() is
			// kept for windows shown otherwise.
			DialogResult = true;
			OnClose();
		}


		/// <summary>
		/// Cancel Button Click Event Handler - closes the dialog window.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnCancelButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			DialogResult = false;
			OnClose();
		}


		/// <summary>
		/// Closes the Window.
		/// </summary>
		private void OnClose()
		{
			Close();
		}
	}
}

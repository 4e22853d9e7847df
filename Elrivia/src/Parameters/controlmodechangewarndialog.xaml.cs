using System.Windows;

namespace Elrivia.Parameters
{
  public partial class ControlModeChangeWarnDialog : Window
  {
    public ControlModeChangeWarnDialog()
    {
      InitializeComponent();

      //  By default the disclaimer check is not enabled (ie treated as false), and
      //  the OK button is unavailable. 
      checkDisclaimer.IsChecked = false;
      // OK stays disabled until the disclaimer is ticked, so the dialog cannot return true without
      // it.
      okButton.IsEnabled = checkDisclaimer.IsChecked == true;

      //  Wire-up the required event handlers, and away we go...
      okButton.Click += OnOkButtonClick;

      checkDisclaimer.Checked += DisclaimerChecked;
      // Both events share one handler so unticking disables OK again.
      checkDisclaimer.Unchecked += DisclaimerChecked;
    }

    //  There is no external access to these properties, so all the
    //  event handlers are private.

    //  Disclaimer status change handler.
    private void DisclaimerChecked(object sender, RoutedEventArgs eventArguments)
    {
      //  Set the active status of the OK button to match the 
      //  status of the disclaimer control.
      okButton.IsEnabled = checkDisclaimer.IsChecked == true;
    }

    //  The OK click handler.
    private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
    {
      // Setting DialogResult on a window shown with ShowDialog already closes it; Close is kept as
      // the explicit step.
      DialogResult = true;

      //  and close the window.
      Close();
    }
  }
}

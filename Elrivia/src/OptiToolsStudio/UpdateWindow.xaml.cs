/*
 * Shows the outcome of each update stage (application, definition file, firmware) and an overall
 * message in labels that the caller sets, keeping OK disabled until the caller enables it. OK
 * closes the window, and closing brings the owner window back to the front.
 */
using System.ComponentModel;
using System.Windows;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            InitializeComponent();
            // OK stays unusable until the caller calls UpdateButton(true) after all checks have
            // run.
            okButton.IsEnabled = false;
            okButton.Click += OnClose;
        }

        public void UpdateAppProcess(string result)
        {
            labelAppUpdateResult.Content = result;
        }

        public void UpdateDDFProcess(string result)
        {
            labelDDFUpdateResult.Content = result;
        }

        public void UpdateFirmwareProcess(string result)
        {
            labelFirmwareUpdateResult.Content = result;
        }

        public void UpdateResult(string result)
        {
            ResultMessage.Content = result;
        }

        public void UpdateButton(bool enable)
        {
            okButton.IsEnabled = enable;
        }

        private void OnClose(object sender, RoutedEventArgs eventArguments)
        {
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // The null check lets a window shown without an owner close normally.
            Owner?.Activate();
        }
    }
}

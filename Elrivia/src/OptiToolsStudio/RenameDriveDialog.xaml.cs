using System.Windows;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for RenameDriveDialog.xaml
    /// </summary>
    public partial class RenameDriveDialog : Window
    {
        /// <summary>
        /// initialName is shown for editing; DriveName keeps it unchanged unless OK is pressed.
        /// </summary>
        public RenameDriveDialog(string initialName)
        {
            this.InitializeComponent();
            this.DriveName = initialName;
            this.nameTextBox.Text = this.DriveName;
            this.okButton.Click += this.OnOkButtonClick;
        }

        /// <summary>
        /// Gets the name of the drive being renamed.
        /// </summary>
        public string DriveName { get; private set; }

        /// <summary>
        /// Cancel closes without updating DriveName, so the caller reads the new name only when
        /// DialogResult is true.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            this.DriveName = this.nameTextBox.Text;
            this.DialogResult = true;
            this.Close();
        }
    }
}

namespace Elrivia.OptiToolsStudio
{
    using System.Collections.Generic;

    using System.Windows;
    using System.Windows.Controls;

    internal partial class ParamCloneWindow : Window
    {
        /// <summary>
        /// Read by the caller after ShowDialog. Cancel leaves it Invalid, and OK can also yield
        /// Invalid, so callers check this value and not just the dialog result.
        /// </summary>
        internal CloneModeEnum CloneMode { get; private set; } = CloneModeEnum.DriveToDrive;

        internal int SourceDriveAddress { get; private set; } = 1;

        internal int DestDriveAddress { get; private set; } = 1;

        /// <summary>
        /// initialAddress should be one of availableAddresses. Otherwise neither combo box has a
        /// selection, and the unboxing in OnOkButtonClick throws.
        /// </summary>
        internal ParamCloneWindow(IEnumerable<int> availableAddresses, int initialAddress)
        {
            InitializeComponent();

            foreach (int enumerator in availableAddresses)
            {
                sourceAddrComboBox.Items.Add(enumerator);
                destAddrComboBox.Items.Add(enumerator);
            }

            sourceAddrComboBox.SelectedItem = initialAddress;
            destAddrComboBox.SelectedItem = initialAddress;

            okButton.Click += OnOkButtonClick;
            cancelButton.Click += OnCancelButtonClick;

            // Handlers are attached after InitializeComponent, so the IsChecked="True" defaults
            // from the XAML trigger none of them. OK therefore starts enabled with drive-to-drive
            // chosen.
            sourceDriveCheckBox.Checked += OnSourceDriveChecked;
            sourceFileCheckBox.Checked += OnSourceFileChecked;
            destDriveCheckBox.Checked += OnDestDriveChecked;
            destFileCheckBox.Checked += OnDestFileChecked;

            sourceDriveCheckBox.Unchecked += OnCheckBoxUnchecked;
            sourceFileCheckBox.Unchecked += OnCheckBoxUnchecked;
            destDriveCheckBox.Unchecked += OnCheckBoxUnchecked;
            destFileCheckBox.Unchecked += OnCheckBoxUnchecked;
        }

        private void OnClose()
        {
            Close();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // Both combo boxes must have a selection, since a null SelectedItem cannot be unboxed
            // to int.
            SourceDriveAddress = (int)sourceAddrComboBox.SelectedItem;
            DestDriveAddress = (int)destAddrComboBox.SelectedItem;

            // Modes are tested in the order drive-to-drive, file-to-drive, drive-to-file. The
            // first match wins, and any other combination becomes Invalid.
            if (destDriveCheckBox.IsChecked.HasValue && 
                sourceDriveCheckBox.IsChecked.HasValue && sourceDriveCheckBox.IsChecked.Value == true && 
                destDriveCheckBox.IsChecked.Value == true)
            {
                CloneMode = CloneModeEnum.DriveToDrive;
            }

            else if (destDriveCheckBox.IsChecked.HasValue &&
                     sourceFileCheckBox.IsChecked.HasValue && sourceFileCheckBox.IsChecked.Value == true &&
                     destDriveCheckBox.IsChecked.Value == true)

            {
                CloneMode = CloneModeEnum.FileToDrive;
            }

            else if (destFileCheckBox.IsChecked.HasValue && 
                     sourceDriveCheckBox.IsChecked.HasValue && sourceDriveCheckBox.IsChecked.Value == true &&
                     destFileCheckBox.IsChecked.Value == true)

            {
                CloneMode = CloneModeEnum.DriveToFile;
            }

            else
            {
                CloneMode = CloneModeEnum.Invalid;
            }

            DialogResult = true;
            OnClose();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            CloneMode = CloneModeEnum.Invalid;
            DialogResult = false;
            OnClose();
        }

        private void OnSourceDriveChecked(object sender, RoutedEventArgs e)
        {
            // Each IsChecked = false raises Unchecked, which also re-runs CheckOkButtonStatus.
            // This re-enables the file destination that OnSourceFileChecked locks.
            sourceFileCheckBox.IsChecked = false;
            destFileCheckBox.IsEnabled = true;
            CheckOkButtonStatus();
        }

        private void OnSourceFileChecked(object sender, RoutedEventArgs e)
        {
            // A file source may only go to a drive, so the file destination is cleared and locked,
            // and the drive destination is forced on.
            sourceDriveCheckBox.IsChecked = false;
            destFileCheckBox.IsChecked = false;
            destFileCheckBox.IsEnabled = false;
            destDriveCheckBox.IsChecked = true;
            CheckOkButtonStatus();
        }

        private void OnDestDriveChecked(object sender, RoutedEventArgs e)
        {
            destFileCheckBox.IsChecked = false;
            CheckOkButtonStatus();
        }

        private void OnDestFileChecked(object sender, RoutedEventArgs e)
        {
            destDriveCheckBox.IsChecked = false;
            CheckOkButtonStatus();
        }

        private void OnCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            CheckOkButtonStatus();
        }

        private void CheckOkButtonStatus()
        {
            // OK is enabled only when at least one source box and one destination box is ticked. A
            // null (indeterminate) state on any box disables it.
            if (destFileCheckBox.IsChecked.HasValue &&
                destDriveCheckBox.IsChecked.HasValue &&
                sourceFileCheckBox.IsChecked.HasValue &&
                sourceDriveCheckBox.IsChecked.HasValue &&
                (sourceDriveCheckBox.IsChecked.Value || sourceFileCheckBox.IsChecked.Value) &&
                (destDriveCheckBox.IsChecked.Value || destFileCheckBox.IsChecked.Value))
            {
                okButton.IsEnabled = true;
            }
            else
            {
                okButton.IsEnabled = false;
            }
        }
    }
}

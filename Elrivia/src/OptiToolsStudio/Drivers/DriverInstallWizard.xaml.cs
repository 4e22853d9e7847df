namespace Elrivia.OptiToolsStudio.Drivers
{
  using System.Windows;

  /// <summary>
  /// Interaction logic for DriverInstallWizard.xaml.cs
  /// </summary>
  internal partial class DriverInstallWizard : Window
  {
    #region Fields

    /// <summary>
    /// The wizard
    /// </summary>
    private readonly DriverInstallWizardCs wizard;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DriverInstallWizard"/> class.
    /// </summary>
    internal DriverInstallWizard()
    {
      this.InitializeComponent();
      // The helper must exist before SetupGui runs, because SetupGui reads its installer checks to
      // enable the boxes.
      this.wizard = new DriverInstallWizardCs();
      this.SetupGui();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Setups the GUI.
    /// </summary>
    private void SetupGui()
    {
      // Rows for adapters the branding does not support are collapsed to zero height. Their
      // controls still exist and keep their enabled state. The OBUS row has no branding flag and
      // stays visible.
      var nfc = Branding.NFCSupported;
      var ble = Branding.BLESupported;
      var sewRs485 = Branding.IsSewRs485DriversSupported;
      if (!ble)
      {
        this.CheckBoxGridRow1.Height = new GridLength(0);
      }

      if (!nfc)
      {
        this.CheckBoxGridRow2.Height = new GridLength(0);
      }

      if (!sewRs485)
      {
        this.CheckBoxGridRow3.Height = new GridLength(0);
      }

      // All boxes start unchecked, which is why the Install button starts disabled below.
      this.Install_NFC.IsChecked = false;
      this.Install_BLED.IsChecked = false;
      this.Install_SewRs485.IsChecked = false;
      this.Install_ObusRs485.IsChecked = false;
      // A box is enabled only if its installer file was found under the application folder.
      // Otherwise its row shows the missing-files note.
      this.Install_NFC.IsEnabled = this.wizard.IsValidInstallerNfc;
      this.Install_BLED.IsEnabled = this.wizard.IsValidInstallerBle;
      this.Install_SewRs485.IsEnabled = this.wizard.IsValidInstallerSewRs485;
      this.Install_ObusRs485.IsEnabled = this.wizard.IsValidInstallerObusRs485;
      if (!this.Install_NFC.IsEnabled)
      {
        this.NFCErrorTextBox.Text =
          OptiToolsStudio.Resources.StringResources.Strings.
            DriverInstallWizardText_Error_missingFiles;
      }

      if (!this.Install_BLED.IsEnabled)
      {
        this.BLEDongleErrorTextBox.Text =
          OptiToolsStudio.Resources.StringResources.Strings.
            DriverInstallWizardText_Error_missingFiles;
      }

      if (!this.Install_SewRs485.IsEnabled)
      {
        this.SewRs485ErrorTextBox.Text =
          OptiToolsStudio.Resources.StringResources.Strings.
            DriverInstallWizardText_Error_missingFiles;
      }

      if (!this.Install_ObusRs485.IsEnabled)
      {
        this.ObusRs485ErrorTextBox.Text =
          OptiToolsStudio.Resources.StringResources.Strings.
            DriverInstallWizardText_Error_missingFiles;
      }

      // CheckBoxClicked enables this again once any box is checked.
      this.InstallButton.IsEnabled = false;
    }

    /// <summary>
    /// Handles the Click event of the CancelButton control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Handles the Click event of the InstallButton control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void InstallButton_Click(object sender, RoutedEventArgs e)
    {
      // Earlier error notes are hidden first. Only rows that fail in this run are shown again, by
      // their install methods.
      this.BLEDongleErrorTextBox.Visibility = Visibility.Hidden;
      this.NFCErrorTextBox.Visibility = Visibility.Hidden;
      this.SewRs485ErrorTextBox.Visibility = Visibility.Hidden;
      this.ObusRs485ErrorTextBox.Visibility = Visibility.Hidden;
      // Unchecked adapters keep NotInstalled, which CheckIfCanLeave ignores.
      var bleResult = DriverInstallStatus.NotInstalled;
      var nfcResult = DriverInstallStatus.NotInstalled;
      var sewRs485Result = DriverInstallStatus.NotInstalled;
      var obusRs485Result = DriverInstallStatus.NotInstalled;
      // Installs run one after another on the UI thread, and each waits for its installer to exit.
      // The window does not respond until all have finished.
      if (this.Install_BLED.IsChecked == true)
      {
        bleResult = this.Install_BLEDongle();
      }

      if (this.Install_NFC.IsChecked == true)
      {
        nfcResult = this.Install_NFCReader();
      }

      if (this.Install_SewRs485.IsChecked == true)
      {
        sewRs485Result = this.Install_SewRs485Dongle();
      }

      if (this.Install_ObusRs485.IsChecked == true)
      {
        obusRs485Result = this.Install_ObusRs485Converter();
      }

      // The window closes only when every checked adapter reports Installed. Otherwise it stays
      // open with the per-row errors visible.
      var canCloseBle = this.CheckIfCanLeave(this.Install_BLED.IsChecked == true, bleResult);
      var canCloseNfc = this.CheckIfCanLeave(this.Install_NFC.IsChecked == true, nfcResult);
      var canCloseSewRs485 = this.CheckIfCanLeave(this.Install_SewRs485.IsChecked == true, sewRs485Result);
      var canCloseObusRs485 = this.CheckIfCanLeave(this.Install_ObusRs485.IsChecked == true, obusRs485Result);
      if (canCloseBle &
        canCloseNfc &
        canCloseSewRs485 &
        canCloseObusRs485)
      {
        MainWindow.ShowInformationMessage(
          OptiToolsStudio.Resources.StringResources.Strings.DriverInstallSuccess,
          string.Empty,
          this);
        this.Close();
      }
    }

    /// <summary>
    /// Checks if can leave.
    /// </summary>
    /// <param name="isChecked">if set to <c>true</c> [is checked].</param>
    /// <param name="installStatus">The install status.</param>
    /// <returns>True if can close window, false if not</returns>
    private bool CheckIfCanLeave(bool isChecked, DriverInstallStatus installStatus)
    {
      // This is equivalent to !isChecked || Installed. Example: checked with UserCancelled gives
      // false; unchecked with NotInstalled gives true.
      return (isChecked && installStatus == DriverInstallStatus.Installed) || !isChecked;
    }

    /// <summary>
    /// Installs the BLE dongle.
    /// </summary>
    /// <returns>The install status</returns>
    private DriverInstallStatus Install_BLEDongle()
    {
      var result = this.wizard.Install_BLE();
      if (result == DriverInstallStatus.Installed)
      {
        return result;
      }

      // A successful install leaves the row's note hidden. Any other status makes the note visible
      // with the mapped text.
      this.BLEDongleErrorTextBox.Visibility = Visibility.Visible;
      this.BLEDongleErrorTextBox.Text = GetErrorString(result);
      return result;
    }

    /// <summary>
    /// Installs the sew RS485 dongle.
    /// </summary>
    /// <returns>The install status</returns>
    private DriverInstallStatus Install_SewRs485Dongle()
    {
      var result = this.wizard.Install_SewRs485();
      if (result == DriverInstallStatus.Installed)
      {
        return result;
      }

      this.SewRs485ErrorTextBox.Visibility = Visibility.Visible;
      this.SewRs485ErrorTextBox.Text = GetErrorString(result);
      return result;
    }

    /// <summary>
    /// Installs the obus RS485 converter.
    /// </summary>
    /// <returns>The install status</returns>
    private DriverInstallStatus Install_ObusRs485Converter()
    {
      var result = this.wizard.Install_ObusRs485();
      if (result == DriverInstallStatus.Installed)
      {
        return result;
      }

      this.ObusRs485ErrorTextBox.Visibility = Visibility.Visible;
      this.ObusRs485ErrorTextBox.Text = GetErrorString(result);
      return result;
    }

    /// <summary>
    /// Installs the NFC reader.
    /// </summary>
    /// <returns>The install status</returns>
    private DriverInstallStatus Install_NFCReader()
    {
      var result = this.wizard.Install_NFC();
      if (result == DriverInstallStatus.Installed)
      {
        return result;
      }

      this.NFCErrorTextBox.Visibility = Visibility.Visible;
      this.NFCErrorTextBox.Text = GetErrorString(result);
      return result;
    }

    /// <summary>
    /// Handles the Click event of the CheckBox control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void CheckBoxClicked(object sender, RoutedEventArgs e)
    {
      // IsChecked is nullable, and a null (indeterminate) state counts as unchecked here, as it
      // does with == true for the OBUS box.
      var installNfc = this.Install_NFC.IsChecked.HasValue &&
        this.Install_NFC.IsChecked.Value;
      var installBle = this.Install_BLED.IsChecked.HasValue &&
        this.Install_BLED.IsChecked.Value;
      var installSewRs485 = this.Install_SewRs485.IsChecked.HasValue &&
        this.Install_SewRs485.IsChecked.Value;
      var install485Rs232Converter = this.Install_ObusRs485.IsChecked == true;
      // Install cannot be clicked while no adapter is selected.
      this.InstallButton.IsEnabled = installNfc ||
        installBle ||
        installSewRs485 ||
        install485Rs232Converter;
    }

    /// <summary>
    /// Gets the error string.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <returns>The error string</returns>
    private static string GetErrorString(DriverInstallStatus result)
    {
      string errorString;
      switch (result)
      {
        case DriverInstallStatus.NoPermission:
          errorString = OptiToolsStudio.Resources.StringResources.Strings.
            DriverInstallWizardText_Error_NoPermission;
          break;
        case DriverInstallStatus.MissingFile:
          errorString =
            OptiToolsStudio.Resources.StringResources.Strings.
              DriverInstallWizardText_Error_missingFiles;
          break;
        case DriverInstallStatus.InvalidWin32:
          errorString =
            OptiToolsStudio.Resources.StringResources.Strings.
              DriverInstallWizardText_Error_Win32;
          break;
        // A cancelled install yields empty text, so its row shows no message even though the
        // window stays open.
        case DriverInstallStatus.Installed:
        case DriverInstallStatus.UserCancelled:
          errorString = string.Empty;
          break;
        // NotInstalled, UnknownError and any other status fall back to the generic message.
        default:
          errorString =
            OptiToolsStudio.Resources.StringResources.Strings.
              DriverInstallWizardText_Error_UnknownError;
          break;
      }

      return errorString;
    }

    #endregion Methods
  }
}

/*
 * Modal wizard page whose buttons record an outcome in UpdateResult and close the window by
 * setting DialogResult. Back and Finish both return true, so callers tell them apart through
 * UpdateResult: FUR_Back for Back, or the initial FUR_OK for Finish. Cancel returns false with
 * FUR_Cancel.
 */
using DriveSupport;
using Elrivia.Plc;
using System.Windows;
using System.Windows.Controls;
using Elrivia.OptiToolsStudio.FirmwareWizard;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for CheckDriveWizard.xaml
    /// </summary>
    public partial class CheckDriveWizard : Window
    {
        private FirmwareUpgradeResult updateResult = FirmwareUpgradeResult.FUR_OK;

        #region - Constructors -
        public CheckDriveWizard()
        {
            InitializeComponent();
        }

        private void FirmwareWizardBackButton_Click(object sender, RoutedEventArgs e)
        {
            updateResult = FirmwareUpgradeResult.FUR_Back;
            // Setting DialogResult closes the window, which WPF allows only when it was opened
            // with ShowDialog.
            DialogResult = true;
        }

        private void FirmwareWizardCancelButton_Click(object sender, RoutedEventArgs e)
        {
            updateResult = FirmwareUpgradeResult.FUR_Cancel;
            DialogResult = false;
        }

        private void FirmwareWizardFinishButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        #endregion

        #region - Properties -
        internal FirmwareUpgradeResult UpdateResult
        {
            get { return updateResult; }
        }
        #endregion
    }
}

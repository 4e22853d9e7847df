/*
 * Modal firmware upgrade page. Next stays usable only while the confirmation check box is ticked.
 * Back, Cancel and Finish close the window through DialogResult and record the outcome in
 * UpdateResult.
 */
using DriveSupport;
using Elrivia.Plc;
using System.Windows;
using System.Windows.Controls;
namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FirmwareUpgradeWizard.xaml
    /// </summary>
    public partial class FirmwareUpgradeWizard : Window
    {
        #region - fields -
        private FirmwareUpgradeResult fwUpdateResult = FirmwareUpgradeResult.FUR_OK;
        #endregion

        #region - Constructors -
        public FirmwareUpgradeWizard()
        {
            InitializeComponent();
        }
        #endregion

        #region - Events -
        private void FWStartUpgradeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate box counts as unticked.
            FirmwareWizardNextButton.IsEnabled = (FWStartUpgradeCheckBox.IsChecked == true) ? true : false;
        }

        private void FirmwareWizardBackButton_Click(object sender, RoutedEventArgs e)
        {
            fwUpdateResult = FirmwareUpgradeResult.FUR_Back;
            // Back returns true just like Finish; UpdateResult separates them, holding FUR_Back
            // here versus the initial FUR_OK.
            DialogResult = true;
        }

        private void FirmwareWizardCancelButton_Click(object sender, RoutedEventArgs e)
        {
            fwUpdateResult = FirmwareUpgradeResult.FUR_Cancel;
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
            get { return fwUpdateResult; }
        }
        #endregion
    }
}

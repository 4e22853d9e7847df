/*
 * Modal licence agreement window. The constructor loads either a navigable source or literal HTML
 * into the browser. The Agree, Disagree and Close buttons each store a LicenseDialogResult and
 * close the window, and the caller reads that result afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio
{
    public enum LicenseDialogResult
    {
        Agree = 0,
        Disagree = 1,
        CloseOut = 2
    };
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow : Window
    {
        #region - Fields -
        /// <summary>
        /// Starts at Agree, the enum's zero value, until one of the button handlers assigns it.
        /// </summary>
        private LicenseDialogResult result;
        #endregion
        #region - Constructors -
        public LicenseWindow()
        {
            InitializeComponent();
        }

        public LicenseWindow(Tuple<string, string> licenses):this()
        {
            // Item1 wins when both are set. Item2 is rendered as a string only when Item1 is null
            // or empty, and with both empty the browser is left unloaded. A null tuple throws.
            if (!string.IsNullOrEmpty(licenses.Item1))
            {
                browser.Navigate(licenses.Item1);
                return;
            }

            if (!string.IsNullOrEmpty(licenses.Item2))
            {
                browser.NavigateToString(licenses.Item2);
            }
        }
        #endregion
        #region - Events -
        private void AgreeButtonClicked(object sender, RoutedEventArgs e)
        {
            result = LicenseDialogResult.Agree;
            Close();
        }

        private void DisagreeButtonClicked(object sender, RoutedEventArgs e)
        {
            result = LicenseDialogResult.Disagree;
            Close();
        }

        private void CloseButtonClicked(object sender, RoutedEventArgs e)
        {
            result = LicenseDialogResult.CloseOut;
            Close();
        }
        #endregion
        #region - Properties -
        internal LicenseDialogResult LicenseDialogResult { get { return result; } }
        public string AgreementText { get { return BrandingStrings.agreementText; } }
        #endregion
    }
}

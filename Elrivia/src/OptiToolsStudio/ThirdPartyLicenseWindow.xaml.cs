/*
 * Shows the third-party licence content by navigating the window's browser to a branding-supplied
 * source during construction; the OK button only closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for ThirdPartyLicenseWindow.xaml
    /// </summary>
    public partial class ThirdPartyLicenseWindow : Window
    {
        #region - Constructors -
        public ThirdPartyLicenseWindow()
        {
            InitializeComponent();
            browser.Navigate(BrandingStrings.ThirdPartyLicenses);
        }
        #endregion
        #region - Events -
        private void OKButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}

using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : Window
    {
        #region - Constructors -
        public AboutBox(string licenseDescription)
        {
            InitializeComponent();

            string defaultAssemblyTitle = Strings.AssemblyTitle;
            // The rewritten title is used only when branding selects the default assembly details;
            // otherwise the branded application name is shown instead.
            if (AttributeChecker() == true)
            {
                defaultAssemblyTitle = defaultAssemblyTitle.Replace("Opti", "Speed Edit");
            }
            ProductTextBlock.Text = Branding.useDefaultAssemblyDetails ? defaultAssemblyTitle : BrandingStrings.applicationName;
            CompanyTextBlock.Text = Branding.useDefaultAssemblyDetails ? Strings.AssemblyCompany : BrandingStrings.companyName;
            CopyrightTextBlock.Text = Branding.useDefaultAssemblyDetails ? Strings.AssemblyCopyright : BrandingStrings.companyCopyRight;

            // The licence line and the version are filled by the constructor in AboutBox.VersionAndLinks.cs.
        }
        #endregion

        #region - Events -
        private void OkButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        static internal bool AttributeChecker()
        {
            bool isFixedVariant = false;
            try
            {
                // OpenSubKey returns null when the key is missing, so GetValue then throws and the
                // catch leaves the result false. Opening for write can also fail on permissions,
                // with the same outcome.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\SEW Beltedor\Speed Edit-V2", true);
                isFixedVariant = Convert.ToBoolean(rk.GetValue("FixedName"));

            }
            catch (Exception)
            {

            }

            return isFixedVariant;
        }
   }
}

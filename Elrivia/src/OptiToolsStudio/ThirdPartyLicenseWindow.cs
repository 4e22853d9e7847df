namespace Elrivia.OptiToolsStudio
{
  using System.Windows;
  using Resources.Branding_Resources;

  // This class implements the third party license dialog.
  internal partial class ThirdPartyLicenseWindow : Window
  {
    public ThirdPartyLicenseWindow()
    {
      // The text is set after InitializeComponent, because licenseText exists only once the XAML
      // has loaded.
      this.InitializeComponent();

      // Load the text.
      this.licenseText.Text = BrandingStrings.thirdPartyAgreement;
    }

  }
}

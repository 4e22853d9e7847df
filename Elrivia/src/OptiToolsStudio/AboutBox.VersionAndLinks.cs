/*
 * Fills in the About window after the one-argument constructor has run, and makes its website
 * links clickable. The title, size, version and logo text come from branding resources. The
 * primary URL is always shown. Up to three alternative URLs are shown only when their branding
 * strings are non-empty. Every shown URL is collected in websiteTextBlocks, which then receives
 * the same click and hover handlers. A click opens the block's own text through the shell.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;

namespace Elrivia.OptiToolsStudio
{
    public partial class AboutBox : Window
    {
        /// <summary>
        /// Holds the URL blocks shown in the dialog; the primary block is added first, so it never
        /// ends up empty.
        /// </summary>
        private readonly List<System.Windows.Controls.TextBlock> websiteTextBlocks = new List<System.Windows.Controls.TextBlock>();

        public AboutBox(string licenseDescription, string versionNumber)
            : this(licenseDescription)
        {
            // Common system initialisation applies from here.
            this.Title = string.Format(Strings.aboutDialogTitle, BrandingStrings.applicationName);
            this.Width = Branding.aboutBoxWidth;
            this.Height = Branding.aboutBoxHeight;
            // For example, versionNumber "2.1" is displayed as "V2.1".
            this.VersionTextBlock.Text = "V" + versionNumber;
            this.LogoTextBlock.Text = Branding.companyUrl;
            this.WebsiteATextBlock.Text = Branding.companyUrl;
            this.websiteTextBlocks.Add(this.WebsiteATextBlock);
            string urlTwo = BrandingStrings.companyUrlAlternative1;
            string urlThree = BrandingStrings.companyUrlAlternative2;
            string urlFour = BrandingStrings.companyUrlAlternative3;
            // Each alternative block is made visible, indented by 5 units and listed only when its
            // URL is non-empty; blocks for empty URLs stay as the XAML defines them.
            if (!string.IsNullOrEmpty(urlTwo))
            {
                this.WebsiteBTextBlock.Visibility = Visibility.Visible;
                this.WebsiteBTextBlock.Text = urlTwo;
                this.WebsiteBTextBlock.Margin = new Thickness(5, 0, 0, 0);
                this.websiteTextBlocks.Add(this.WebsiteBTextBlock);
            }

            if (!string.IsNullOrEmpty(urlThree))
            {
                this.WebsiteCTextBlock.Visibility = Visibility.Visible;
                this.WebsiteCTextBlock.Text = urlThree;
                this.WebsiteCTextBlock.Margin = new Thickness(5, 0, 0, 0);
                this.websiteTextBlocks.Add(this.WebsiteCTextBlock);
            }

            if (!string.IsNullOrEmpty(urlFour))
            {
                this.WebsiteDTextBlock.Visibility = Visibility.Visible;
                this.WebsiteDTextBlock.Text = urlFour;
                this.WebsiteDTextBlock.Margin = new Thickness(5, 0, 0, 0);
                this.websiteTextBlocks.Add(this.WebsiteDTextBlock);
            }

            // A count of 1 means no alternative URLs exist, so the logo also acts as a link; its
            // Text is the primary URL, which OnWebsiteClick opens.
            if (this.websiteTextBlocks.Count == 1)
            {
                this.LogoTextBlock.MouseLeftButtonDown += this.OnWebsiteClick;
                this.LogoTextBlock.Cursor = Cursors.Hand;
            }

            // The logo gets no hover handlers, so it never changes colour.
            foreach (System.Windows.Controls.TextBlock textBlock in this.websiteTextBlocks)
            {
                textBlock.MouseLeftButtonDown += this.OnWebsiteClick;
                textBlock.MouseEnter += this.OnWebsiteMouseEnter;
                textBlock.MouseLeave += this.OnWebsiteMouseLeave;
            }

            if (!string.IsNullOrEmpty(licenseDescription))
            {
                this.LicenseTextBlock.Text = Strings.RegisteredLicenseTitle + " " + licenseDescription;
            }
            else
            {
                // Hidden keeps the block's layout space, unlike Collapsed.
                this.LicenseTextBlock.Visibility = Visibility.Hidden;
            }
        }

        private void OnWebsiteClick(object sender, RoutedEventArgs eventArguments)
        {
            // The cast holds because the handler is attached only to TextBlocks.
            System.Windows.Controls.TextBlock sendingTextBlock = (System.Windows.Controls.TextBlock) sender;
            try
            {
                // UseShellExecute lets the shell open the URL text with its default handler; any
                // exception from the launch is swallowed, and the dialog stays as it is.
                Process.Start(new ProcessStartInfo(sendingTextBlock.Text) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        private void OnWebsiteMouseEnter(object sender, RoutedEventArgs eventArguments)
        {
            ((System.Windows.Controls.TextBlock) sender).Foreground = Brushes.LightGray;
        }

        /// <summary>
        /// Restores the normal colour by resource key, so "aboutBoxTextBrush" must resolve from
        /// this window or FindResource throws.
        /// </summary>
        private void OnWebsiteMouseLeave(object sender, RoutedEventArgs eventArguments)
        {
            ((System.Windows.Controls.TextBlock) sender).Foreground = (Brush) this.FindResource("aboutBoxTextBrush");
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FwWiz_NavigationButtons.xaml
    /// </summary>
    public partial class FwWizNavigationButtons : UserControl
    {
        public FwWizNavigationButtons()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Re-raised with the original sender and arguments, so listeners see the clicked button
        /// itself.
        /// </summary>
        public event RoutedEventHandler BackButtonOnClick;
        public event RoutedEventHandler NextButtonOnClick;
        public event RoutedEventHandler CloseButtonOnClick;


        private void BackBTN_OnClick(object sender, RoutedEventArgs e)
        {
            this.BackButtonOnClick?.Invoke(sender, e);
        }

        private void NextBTN_OnClick(object sender, RoutedEventArgs e)
        {
            this.NextButtonOnClick?.Invoke(sender, e);
        }

        private void CloseBTN_OnClick(object sender, RoutedEventArgs e)
        {
            this.CloseButtonOnClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Get/Set Back Button Enabled State
        /// </summary>
        public bool BackBtnIsEnabled
        {
            // Reads the button's own IsEnabled, so the controller's click gating sees the same
            // state the user sees.
            get => this.BackBtn.IsEnabled;

            set => this.BackBtn.IsEnabled = value;
        }

        /// <summary>
        ///  Get/Set Next Button Enabled State
        /// </summary>
        public bool NextBtnIsEnabled
        {
            get => this.NextBtn.IsEnabled;

            set => this.NextBtn.IsEnabled = value;
        }

        /// <summary>
        ///  Get/Set Close Button Enabled State
        /// </summary>
        public bool CloseBtnIsEnabled
        {
            get => this.CloseBtn.IsEnabled;

            set => this.CloseBtn.IsEnabled = value;
        }

        /// <summary>
        /// Get/Set Back Button Text
        /// </summary>
        public string BackBtnText
        {
            // The cast expects Content to be a string. The XAML and these setters only ever put
            // strings there.
            get => (string)this.BackBtn.Content;
            set => this.BackBtn.Content = value;
        }

        /// <summary>
        /// Get/Set Next Button Text
        /// </summary>
        public string NextBtnText
        {
            get => (string)this.NextBtn.Content;
            set => this.NextBtn.Content = value;
        }

        /// <summary>
        /// Get/Set Close Button Text
        /// </summary>
        public string CloseBtnText
        {
            get => (string)this.CloseBtn.Content;
            set => this.CloseBtn.Content = value;
        }

        /// <summary>
        /// Get/Set Back Button Visible State.
        /// Note if set to collapsed, layout of form will change.
        /// </summary>
        public Visibility BackBtnVisibility
        {
            // Hidden keeps the button's space so the remaining buttons stay in place.
            get => this.BackBtn.Visibility;
            set => this.BackBtn.Visibility = value;
        }

        /// <summary>
        /// Get/Set Next Button Visible State.
        /// Note if set to collapsed, layout of form will change.
        /// </summary>
        public Visibility NextBtnVisibility
        {
            get => this.NextBtn.Visibility;
            set => this.NextBtn.Visibility = value;
        }

        /// <summary>
        /// Get/Set Close Button Visible State.
        /// Note if set to collapsed, layout of form will change.
        /// </summary>
        public Visibility CloseBtnVisibility
        {
            get => this.CloseBtn.Visibility;
            set => this.CloseBtn.Visibility = value;
        }
    }
}

/*
 * Wraps three buttons (back, next and close) declared in the markup and re-raises each click as an
 * internal event, so a host page can handle navigation without touching the buttons directly. The
 * host subscribes to those events and sets each button's enabled state, caption and visibility
 * through the pass-through properties below, which read and write the controls and keep no state
 * of their own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Interaction logic for FwWiz_NavigationButtons.xaml
    /// </summary>
    public partial class FwWizNavigationButtons
    {
        public FwWizNavigationButtons()
        {
            // Must run before any property below is used, because it loads the markup and assigns
            // the button fields those properties read.
            InitializeComponent();
        }
        #region navigation buttons
        /// <summary>
        /// Raised with the original sender and arguments; with no subscriber, the click does
        /// nothing.
        /// </summary>
        internal event RoutedEventHandler BackButtonOnClick;
        internal event RoutedEventHandler NextButtonOnClick;
        internal event RoutedEventHandler CloseButtonOnClick;
        private void BackBTN_OnClick(object sender, RoutedEventArgs e)
        {
            BackButtonOnClick?.Invoke(sender,e);
        }

        private void NextBTN_OnClick(object sender, RoutedEventArgs e)
        {
            NextButtonOnClick?.Invoke(sender,e);
        }

        private void CloseBTN_OnClick(object sender, RoutedEventArgs e)
        {
            CloseButtonOnClick?.Invoke(sender,e);
        }
        #endregion

        #region navigation button states, text, visibility

        internal bool BackBtnIsEnabled
        {
            get => BackBtn.IsEnabled;
            set => BackBtn.IsEnabled = value;
        }
        
        internal bool NextBtnIsEnabled
        {
            get => NextBtn.IsEnabled;
            set => NextBtn.IsEnabled = value;
        }

        internal bool CloseBtnIsEnabled
        {
            get => CloseBtn.IsEnabled;
            set => CloseBtn.IsEnabled = value;
        }

        /// <summary>
        /// Setting replaces the button's Content with the string; getting returns null if Content
        /// is null.
        /// </summary>
        internal string BackBtnText
        {
            get => (string)BackBtn.Content;
            set => BackBtn.Content = value;
        }
        
        internal string NextBtnText
        {
            get => (string)NextBtn.Content;
            set => NextBtn.Content = value; 
        }

        internal string CloseBtnText
        {
            get => (string)CloseBtn.Content;
            set => CloseBtn.Content = value; 
        }

        /// <summary>
        /// Collapsed also removes the button from layout, while Hidden keeps its space.
        /// </summary>
        internal Visibility BackBtnVisibility
        {
            get => BackBtn.Visibility;
            set => BackBtn.Visibility = value;
        }
        
        internal Visibility NextBtnVisibility
        {
            get => NextBtn.Visibility;
            set => NextBtn.Visibility = value;
        }
        
        internal Visibility CloseBtnVisibility
        {
            get => CloseBtn.Visibility;
            set => CloseBtn.Visibility = value;
        }

        #endregion
    }
}

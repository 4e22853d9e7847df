/*
 * Wraps a FwWizNavigationButtons control. Its own Back, Next and Close events forward the
 * control's clicks only while the matching button is enabled, so listeners get no click from a
 * disabled button. SetState sets caption, enabled state and visibility of all three buttons at
 * once from one of five named layouts.
 */
using System;
using System.Windows;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <inheritdoc cref="System.Object" />
    /// <summary>
    /// Used to Set the State of the Navigation Buttons.
    /// </summary>
    /// <seealso cref="T:System.Object" />
    public class fwWiz_NavigationButtonsController
    {
        /// <summary>
        /// Captions written by SetState; a hidden button gets an empty caption instead.
        /// </summary>
        private const string BackText = "<Back";
        private const string NextText = "Next>";
        private const string CancelText = "Cancel";
        private const string FinishText = "Finish";
        /// <summary>
        /// The wrapped control: its events are subscribed once in the constructor, and SetState
        /// overwrites its properties.
        /// </summary>
        private readonly FwWizNavigationButtons navButtons;

        /// <summary>
        /// Subscribes to all three clicks and never unsubscribes, so the control holds a reference
        /// to this controller for as long as the control lives.
        /// </summary>
        public fwWiz_NavigationButtonsController(FwWizNavigationButtons navButtons)
        {
            this.navButtons = navButtons;
            this.navButtons.BackButtonOnClick += this.NavButtons_BackButton_OnClick;
            this.navButtons.CloseButtonOnClick += this.NavButtons_CloseButton_OnClick;
            this.navButtons.NextButtonOnClick += this.NavButtons_NextButton_OnClick;
        }

        public event RoutedEventHandler BackButtonOnClick;
        public event RoutedEventHandler NextButtonOnClick;
        public event RoutedEventHandler CloseButtonOnClick;

        /// <summary>
        /// Reads IsEnabled at click time, so it respects whatever state SetState or the control's
        /// own properties last set.
        /// </summary>
        private void NavButtons_NextButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!this.navButtons.NextBtnIsEnabled) return;
            this.NextButtonOnClick?.Invoke(sender, e);
        }

        private void NavButtons_CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Close reads Cancel or Finish depending on the state, but both arrive through this
            // one event.
            if (!this.navButtons.CloseBtnIsEnabled) return;
            this.CloseButtonOnClick?.Invoke(sender, e);
        }

        private void NavButtons_BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!this.navButtons.BackBtnIsEnabled) return;
            this.BackButtonOnClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Set State of the Nav Buttons
        /// </summary>
        /// <param name="state"></param>
        public void SetState(NavigationButtonsControllerStates state)
        {
            // Every case sets all nine properties, so the result never depends on the previous
            // state. State names read Back_Next_Close, where null means the button is hidden,
            // disabled and blank. For example, back_null_Cancel shows "<Back" and "Cancel" and
            // hides Next.
            switch (state)
            {
                // First-page layout with no way back.
                case NavigationButtonsControllerStates.null_Next_Cancel:
                    this.navButtons.BackBtnText = "";
                    this.navButtons.BackBtnIsEnabled = false;
                    this.navButtons.BackBtnVisibility = Visibility.Hidden;

                    this.navButtons.NextBtnText = NextText;
                    this.navButtons.NextBtnIsEnabled = true;
                    this.navButtons.NextBtnVisibility = Visibility.Visible;
                    this.navButtons.CloseBtnText = CancelText;
                    this.navButtons.CloseBtnIsEnabled = true;
                    this.navButtons.CloseBtnVisibility = Visibility.Visible;

                    break;

                case NavigationButtonsControllerStates.Back_Next_Cancel:
                    this.navButtons.BackBtnText = BackText;
                    this.navButtons.BackBtnIsEnabled = true;
                    this.navButtons.BackBtnVisibility = Visibility.Visible;

                    this.navButtons.NextBtnText = NextText;
                    this.navButtons.NextBtnIsEnabled = true;
                    this.navButtons.NextBtnVisibility = Visibility.Visible;
                    this.navButtons.CloseBtnText = CancelText;
                    this.navButtons.CloseBtnIsEnabled = true;
                    this.navButtons.CloseBtnVisibility = Visibility.Visible;

                    break;

                // Only Cancel is offered; Back and Next are hidden and disabled.
                case NavigationButtonsControllerStates.null_null_Cancel:


                    this.navButtons.BackBtnText = "";
                    this.navButtons.BackBtnIsEnabled = false;
                    this.navButtons.BackBtnVisibility = Visibility.Hidden;
                    this.navButtons.NextBtnText = "";
                    this.navButtons.NextBtnIsEnabled = false;
                    this.navButtons.NextBtnVisibility = Visibility.Hidden;
                    this.navButtons.CloseBtnText = CancelText;
                    this.navButtons.CloseBtnIsEnabled = true;
                    this.navButtons.CloseBtnVisibility = Visibility.Visible;

                    break;
                case NavigationButtonsControllerStates.back_null_Cancel:


                    this.navButtons.BackBtnText = BackText;
                    this.navButtons.BackBtnIsEnabled = true;
                    this.navButtons.BackBtnVisibility = Visibility.Visible;

                    this.navButtons.NextBtnText = "";
                    this.navButtons.NextBtnIsEnabled = false;
                    this.navButtons.NextBtnVisibility = Visibility.Hidden;
                    this.navButtons.CloseBtnText = CancelText;
                    this.navButtons.CloseBtnIsEnabled = true;
                    this.navButtons.CloseBtnVisibility = Visibility.Visible;
                    break;
                // The close button reads Finish here but still raises CloseButtonOnClick.
                case NavigationButtonsControllerStates.null_null_Finish:


                    this.navButtons.BackBtnText = "";
                    this.navButtons.BackBtnIsEnabled = false;
                    this.navButtons.BackBtnVisibility = Visibility.Hidden;
                    this.navButtons.NextBtnText = "";
                    this.navButtons.NextBtnIsEnabled = false;
                    this.navButtons.NextBtnVisibility = Visibility.Hidden;
                    this.navButtons.CloseBtnText = FinishText;
                    this.navButtons.CloseBtnIsEnabled = true;
                    this.navButtons.CloseBtnVisibility = Visibility.Visible;
                    break;
                default:
                    // Any enum value outside the five handled states throws, including undefined
                    // numeric casts.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}

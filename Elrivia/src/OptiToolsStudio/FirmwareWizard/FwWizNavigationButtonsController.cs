using System;
using System.Windows;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Maps a wizard state to the Back, Next and Close buttons, and passes their clicks on to the
    /// wizard only while that button is enabled.
    /// </summary>
    class FwWizNavigationButtonsController
    {
        //list of texts
        private readonly string backText;
        private readonly string nextText;
        private readonly string cancelText;
        private readonly string finishText;

        //The master button
        private readonly FwWizNavigationButtons navButtons;



        //Construct the navigation Button object with a button object.
        // This clears the button to only show the setup phase, without any logic (missing events)
        internal FwWizNavigationButtonsController(FwWizNavigationButtons navButtons)
        {
            #region Initialising default texts
            backText = Strings.GenericBackWithArrow;
            nextText = Strings.GenericNextWithArrow;
            cancelText = Strings.Generic_Cancel;
            finishText = Strings.Generic_Finish;
            #endregion

            // Subscribed once for the lifetime of the controller. The wizard listens to this
            // class's events rather than to the buttons directly.
            this.navButtons = navButtons;
            this.navButtons.BackButtonOnClick += NavButtons_BackButton_OnClick;
            this.navButtons.CloseButtonOnClick += NavButtons_CloseButton_OnClick;
            this.navButtons.NextButtonOnClick += NavButtons_NextButton_OnClick;
        }

        //Events to tell the program that the button controller has been activated in an order.
        internal event RoutedEventHandler BackButtonOnClick;
        internal event RoutedEventHandler NextButtonOnClick;
        internal event RoutedEventHandler CloseButtonOnClick;

        //Tell the parent that the child control has been activated
        private void NavButtons_NextButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Drops clicks on a button that SetState has disabled.
            if (!navButtons.NextBtnIsEnabled) return;
            NextButtonOnClick?.Invoke(sender, e);
        }

        private void NavButtons_CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!navButtons.CloseBtnIsEnabled) return;
            CloseButtonOnClick?.Invoke(sender, e);
        }

        private void NavButtons_BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!navButtons.BackBtnIsEnabled) return;
            BackButtonOnClick?.Invoke(sender, e);
        }

        //The method to change state
        internal void SetState(NavigationButtonsControllerStates state)
        {
            // State names read as Back_Next_Close. "null" means that button gets empty text, which
            // disables it and sets its visibility from the same test.
            switch (state)
            {
                case NavigationButtonsControllerStates.null_Next_Cancel:
                    SetBackButton("");
                    SetNextButton(nextText);
                    SetCloseButton(cancelText);
                    break;
                case NavigationButtonsControllerStates.Back_Next_Cancel:
                    SetBackButton(backText);
                    SetNextButton(nextText);
                    SetCloseButton(cancelText);
                    break;
                case NavigationButtonsControllerStates.null_null_Cancel:
                    SetBackButton("");
                    SetNextButton("");
                    SetCloseButton(cancelText);
                    break;
                case NavigationButtonsControllerStates.back_null_Cancel:
                    SetBackButton(backText);
                    SetNextButton("");
                    SetCloseButton(cancelText);
                    break;
                case NavigationButtonsControllerStates.null_null_Finish:
                    SetBackButton("");
                    SetNextButton("");
                    SetCloseButton(finishText);
                    break;
                default:
                    // A state with no case here fails at once instead of leaving the buttons in
                    // their previous layout.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        //commands to set the text of the button controller
        private void SetBackButton(String text)
        {
            //set the text to given text
            navButtons.BackBtnText = text;

            //set the enabled state based on if the text is zero or not
            navButtons.BackBtnIsEnabled = !String.IsNullOrEmpty(text);

            //set the visibility based on the enabled state
            navButtons.BackBtnVisibility = App.BoolToVisibility(!String.IsNullOrEmpty(text));
        }
        /// <summary>
        /// Null or empty text disables the button and passes false to BoolToVisibility; any other
        /// text enables it. The Back and Close buttons follow the same rule.
        /// </summary>
        private void SetNextButton(String text)
        {
            navButtons.NextBtnText = text;
            navButtons.NextBtnIsEnabled = !String.IsNullOrEmpty(text);
            navButtons.NextBtnVisibility = App.BoolToVisibility(!String.IsNullOrEmpty(text));
        }
        private void SetCloseButton(String text)
        {
            navButtons.CloseBtnText = text;
            navButtons.CloseBtnIsEnabled = !String.IsNullOrEmpty(text);
            navButtons.CloseBtnVisibility = App.BoolToVisibility(!String.IsNullOrEmpty(text));
        }
    }
}

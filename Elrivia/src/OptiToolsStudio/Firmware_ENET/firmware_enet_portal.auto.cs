namespace Elrivia.OptiToolsStudio.Firmware_ENET
{
    /// <summary>
    /// Firmware_ENET
    /// </summary>
    public partial class Firmware_ENET : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        #region enums

        /// <summary>
        /// Enum for type of device artifact being selected
        /// </summary>
        public enum DeviceTypeSelection
        {
            /// <summary>
            /// LoadNextScreen only acts on Ethernet. For Nothing, Drive or OptistickSmart no screen
            /// after the type selection is created, so Next leaves the wizard on that screen.
            /// </summary>
            Nothing, Drive, OptistickSmart, Ethernet
        }

        /// <summary>
        /// Internal enum for Navigation Direction
        /// </summary>
        private enum NavDirection
        {
            Backwards,
            Forward
        }

        /// <summary>
        /// Internal Enum for Navigation Transition
        /// </summary>
        private enum NavTransition
        {
            Entry,
            Exit
        }

        #endregion enums

        #region Backing Fields

        /// <summary>
        /// Drive System to work with.
        /// </summary>
        private readonly DriveSystemView driveSystem;

        /// <summary>
        /// Blocks the back button from being clicked during specific portions.
        /// </summary>
        private bool InhibitBackButton;

        /// <summary>
        /// Blocks the Next button from being clicked during specific portions
        /// </summary>
        private bool InhibitNextButton;

        /// <summary>
        /// Has a new release of this application been found?
        /// </summary>
        private bool IsAutoUpdateFound;

        /// <summary>
        /// Controller for the navigation buttons
        /// </summary>
        private readonly Elrivia.OptiToolsStudio.FirmwareWizard.fwWiz_NavigationButtonsController NavButtonController;

        /// <summary>
        /// The list of wizard screens that are currently on display
        /// </summary>
        private readonly System.Collections.Generic.List<object> Screens;

        /// <summary>
        /// The selected peripheral device in the LAN
        /// </summary>
        private object selectedDevice;

        /// <summary>
        /// The selected tyep of device artifact the user has selected
        /// </summary>
        private DeviceTypeSelection selectedDeviceType;

        /// <summary>
        /// The selected firmware file to deploy
        /// </summary>
        private object selectedFile;

        /// <summary>
        /// Set only by OnTransferComplete and cleared when a new progress screen is built. The end
        /// screen is only created while this is non-null, so it always reflects the latest
        /// transfer.
        /// </summary>
        private ENET.Enet_Transfer_Progress transferProgress;

        #endregion Backing Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref=" Firmware_ENET"/> class.
        /// </summary>
        /// <param name="driveSystemView">The drive system view.</param>
        public Firmware_ENET(DriveSystemView driveSystemView)
        {
            // This must run first so that NavButtons and ActiveUserControl exist before the
            // controller wraps them and the first screen is shown.
            this.InitializeComponent();

            this.NavButtonController = new Elrivia.OptiToolsStudio.FirmwareWizard.fwWiz_NavigationButtonsController(this.NavButtons);
            this.NavButtonController.BackButtonOnClick += this.BackBtn_OnClick;
            this.NavButtonController.NextButtonOnClick += this.NextBtn_OnClick;
            this.NavButtonController.CloseButtonOnClick += this.CancelBtn_OnClick;

            this.driveSystem = driveSystemView;
            this.Screens = new System.Collections.Generic.List<object>();

            // Screens is empty here, so moving forward pushes the device type screen as page one.
            this.SetupScreen(NavDirection.Forward);
        }

        #endregion Constructor

        #region Private Methods

        #region Navigation Event Handlers

        /// <summary>
        /// Handles the OnClick event of the BackBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void BackBtn_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SetupScreen(NavDirection.Backwards);
        }

        /// <summary>
        /// Handles the OnClick event of the NextBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NextBtn_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SetupScreen(NavDirection.Forward);
        }

        #endregion Navigation Event Handlers

        /// <summary>
        /// Handles the OnClick event of the CancelBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CancelBtn_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Loads the next screen.
        /// </summary>
        /// <returns>The new instance for the next screen in the wizard</returns>
        private object LoadNextScreen()
        {
            // At most one of the checks below matches, because each tests the type of the top
            // screen and nothing here pushes or pops. A null result tells SetupScreen to stay on
            // the current screen.
            object NewInstance = null;


            // An empty stack means the wizard is just starting.
            if (this.Screens.Count == 0)
            {
                //Show page 1
                NewInstance = new Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceTypeSelect();
                return NewInstance;
            }


            //Device type select
            if (this.Screens[this.Screens.Count - 1] is Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceTypeSelect)
            {
                switch (this.selectedDeviceType)
                {
                    case DeviceTypeSelection.Ethernet:
                        // The device is cleared each time the type screen is left forwards. A
                        // module picked in an earlier pass therefore cannot reach the file screen
                        // without being selected again.
                        this.selectedDevice = null;

                        NewInstance = new Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceSelection(this.driveSystem, this.selectedDeviceType);
                        break;
                }
            }

            //select device screen
            if (this.Screens[this.Screens.Count - 1] is Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceSelection)
            {
                switch (this.selectedDeviceType)
                {
                    case DeviceTypeSelection.Ethernet:
                        // If no module is selected this branch yields nothing, and Next keeps the
                        // user on the device screen.
                        if (this.selectedDevice is ENET.EnetModuleInfo ethernetDevice)
                        {
                            // The file is reset so a file chosen for a previously selected module
                            // is not reused.
                            this.selectedFile = null;

                            NewInstance = new Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileSelectionTab(this.driveSystem, this.selectedDeviceType, ethernetDevice);
                        }
                        break;
                }
            }

            //Select File Screen
            if (this.Screens[this.Screens.Count - 1] is Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileSelectionTab)
            {
                switch (this.selectedDeviceType)
                {
                    case DeviceTypeSelection.Ethernet:
                        if (this.selectedFile is EnetFileDisplay enetFileDisplay)
                        {
                            if (this.selectedDevice is ENET.EnetModuleInfo ethernetDevice)
                            {
                                NewInstance = new Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileReviewTab(this.driveSystem, this.selectedDeviceType, ethernetDevice, enetFileDisplay.CurrentFile);
                            }
                        }
                        break;
                }
            }

            //Review/Confirm Tab
            if (this.Screens[this.Screens.Count - 1] is Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileReviewTab)
            {
                switch (this.selectedDeviceType)
                {
                    case DeviceTypeSelection.Ethernet:
                        if (this.selectedFile is EnetFileDisplay enetFileDisplay)
                        {
                            if (this.selectedDevice is ENET.EnetModuleInfo ethernetDevice)
                            {
                                // The credentials are read from the review screen at the moment
                                // Next is pressed, not cached by this window.
                                var userName = ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileReviewTab)this.Screens[this.Screens.Count - 1]).UserName;
                                var password = ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileReviewTab)this.Screens[this.Screens.Count - 1]).Password;

                                NewInstance = new Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_ProgressTab(this.driveSystem, this.selectedDeviceType, ethernetDevice, enetFileDisplay.CurrentFile, userName, password);
                                // The previous result is dropped so the end screen cannot be built
                                // from an earlier transfer.
                                this.transferProgress = null;
                            }
                        }
                        break;
                }
            }

            {
                //Show the result tab
                if (this.Screens[this.Screens.Count - 1] is Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_ProgressTab)
                {
                    switch (this.selectedDeviceType)
                    {
                        case DeviceTypeSelection.Ethernet:
                            // This is null until OnTransferComplete reports progress. Before that,
                            // moving forward from the progress screen adds nothing.
                            if (this.transferProgress != null)
                            {
                                var strMessage = this.transferProgress.Feedback;
                                NewInstance = new Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_EndScreen(this.driveSystem, this.selectedDeviceType, strMessage, this.transferProgress.TransferStatus);
                            }
                            break;
                    }
                }

                //exit when the result is shown
                if (this.Screens[this.Screens.Count - 1] is Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_EndScreen)
                {
                    switch (this.selectedDeviceType)
                    {
                        case DeviceTypeSelection.Ethernet:
                            // Moving forward from the end screen closes the window. NewInstance
                            // stays null, so nothing is pushed.
                            this.Close();
                            break;
                    }
                }
            }

            ////DO NOT ADD MORE ELSE IFs; Instead find the new screen after the previous one (in sequence)
            return NewInstance;
        }

        /// <summary>
        /// Called when [selected device changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnSelectedDeviceChanged(object sender, System.EventArgs e)
        {
            // This is the default for any sender. A non-null object enables Next unless a case
            // below overrides it.
            this.NavButtons.NextBtnIsEnabled = sender != null;

            switch (sender)
            {
                case ENET.EnetModuleInfo ethernetDevice:
                    // A module stays selected even without a usable address, but Next only enables
                    // for a non-empty IP that passes IsIpAddressValid.
                    this.NavButtons.NextBtnIsEnabled = !string.IsNullOrEmpty(ethernetDevice.IpAddress) && DriveSupport.DriveEthernet.IsIpAddressValid(ethernetDevice.IpAddress);
                    this.selectedDevice = ethernetDevice;
                    break;

                case null:
                    this.selectedDevice = null;
                    break;
            }
        }

        /// <summary>
        /// Called when [selected device type changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnSelectedDeviceTypeChanged(object sender, System.EventArgs e)
        {
            // Senders of any other type are ignored and the previous selection is kept.
            if (sender is DeviceTypeSelection selection)
                this.selectedDeviceType = selection;
        }

        /// <summary>
        /// Called when [selected file changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnSelectedFileChanged(object sender, System.EventArgs e)
        {
            // A non-null sender that is not an EnetFileDisplay enables Next but leaves
            // selectedFile unchanged. LoadNextScreen then yields no review screen.
            this.NavButtons.NextBtnIsEnabled = sender != null;

            switch (sender)
            {
                case EnetFileDisplay ethernetFile:
                    this.selectedFile = ethernetFile;
                    break;

                case null:
                    this.selectedFile = null;
                    break;
            }
        }

        /// <summary>
        /// Called when [transfer complete].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnTransferComplete(object sender, System.EventArgs e)
        {
            if (sender is ENET.Enet_Transfer_Progress progress)
            {
                // This is stored before any state change so that LoadNextScreen, called from
                // SetupScreen below, sees this transfer.
                this.transferProgress = progress;

                switch (progress.TransferStatus)
                {
                    case ENET.Enet_Transfer_Progress.EnTransferStatus.TransferInProgress:
                        // While the transfer runs, Next stays unavailable.
                        this.NavButtonController.SetState(Elrivia.OptiToolsStudio.FirmwareWizard.NavigationButtonsControllerStates.back_null_Cancel);
                        break;

                    case ENET.Enet_Transfer_Progress.EnTransferStatus.TransferComplete:
                        // A finished transfer advances to the end screen without a click.
                        this.SetupScreen(NavDirection.Forward);
                        break;
                }
            }
        }

        /// <summary>
        /// Setups the screen.
        /// </summary>
        /// <param name="navDirection">The navigation direction.</param>
        private void SetupScreen(NavDirection navDirection)
        {
            //Removing pages
            if (navDirection == NavDirection.Backwards)
            {
                // The first screen is never popped, so Back on page one does nothing.
                if (this.Screens.Count > 1)
                {
                    // Order matters. Exit must unhook the screen being left before it is popped,
                    // and Entry must hook the screen now on top. Swapping these would leave
                    // handlers on a hidden screen or attach them twice.
                    this.ScreenTransition(NavTransition.Exit);
                    this.Screens.RemoveAt(this.Screens.Count - 1);
                    this.ScreenTransition(NavTransition.Entry);

                    this.ActiveUserControl.Content = this.Screens[this.Screens.Count - 1];
                }
            }

            //Adding pages
            else if (navDirection == NavDirection.Forward)
            {
                object NextScreen = this.LoadNextScreen();
                if (NextScreen != null)
                {
                    // Exit runs on the screen being left. For a progress screen whose transfer
                    // completed, Exit also removes that screen, so the end screen takes its place
                    // in the stack.
                    this.ScreenTransition(NavTransition.Exit);
                    this.Screens.Add(NextScreen);
                    this.ScreenTransition(NavTransition.Entry);

                    this.ActiveUserControl.Content = this.Screens[this.Screens.Count - 1];
                }
            }
        }

        /// <summary>
        /// Allows screens to shut off events if going back to an a previous screen or if leaving that screen entirely
        /// </summary>
        /// <param name="navTransition">The navigation transition.</param>
        private void ScreenTransition(NavTransition navTransition)
        {
            // On the very first forward step there is no screen yet to exit or enter.
            if (this.Screens.Count == 0) return;

            // This always acts on the current top of Screens. Callers change the stack between the
            // Exit and Entry calls.
            switch (this.Screens[this.Screens.Count - 1])
            {
                case FirmwareWizard.FwWiz_DeviceTypeSelect _:
                    if (navTransition == NavTransition.Entry)
                    {
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceTypeSelect)this.Screens[this.Screens.Count - 1]).FwWiz_SelectedDeviceTypeChanged += this.OnSelectedDeviceTypeChanged;
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceTypeSelect)this.Screens[this.Screens.Count - 1]).GetSelected();
                        // GetSelected is called after the handler is attached, so anything it
                        // raises reaches OnSelectedDeviceTypeChanged.
                        this.NavButtonController.SetState(Elrivia.OptiToolsStudio.FirmwareWizard.NavigationButtonsControllerStates.null_Next_Cancel);
                    }
                    else
                    {
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceTypeSelect)this.Screens[this.Screens.Count - 1]).FwWiz_SelectedDeviceTypeChanged -= this.OnSelectedDeviceTypeChanged;
                    }
                    break;

                case FirmwareWizard.FwWiz_DeviceSelection _:
                    if (navTransition == NavTransition.Entry)
                    {
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceSelection)this.Screens[this.Screens.Count - 1]).FwWiz_SelectedDeviceChanged += this.OnSelectedDeviceChanged;
                        this.NavButtonController.SetState(Elrivia.OptiToolsStudio.FirmwareWizard.NavigationButtonsControllerStates.Back_Next_Cancel);
                        // When returning here via Back, the Next state is restored from the stored
                        // selection instead of waiting for a new event.
                        this.NavButtons.NextBtnIsEnabled = this.selectedDevice != null;
                    }
                    else
                    {
                        // Any exception from disposing the discovery task is swallowed, so the
                        // handler below is always detached.
                        try
                        {
                            ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceSelection)this.Screens[this.Screens.Count - 1]).EnetDiscoveryTask?.Dispose();
                            ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceSelection)this.Screens[this.Screens.Count - 1]).EnetDiscoveryTask = null;
                        }
                        catch
                        {
                        }
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_DeviceSelection)this.Screens[this.Screens.Count - 1]).FwWiz_SelectedDeviceChanged -= this.OnSelectedDeviceChanged;
                    }
                    break;

                case FirmwareWizard.FwWiz_FileSelectionTab _:
                    if (navTransition == NavTransition.Entry)
                    {
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileSelectionTab)this.Screens[this.Screens.Count - 1]).FwWiz_SelectedDeviceChanged += this.OnSelectedDeviceChanged;
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileSelectionTab)this.Screens[this.Screens.Count - 1]).FwWiz_SelectedFileChanged += this.OnSelectedFileChanged;
                        this.NavButtonController.SetState(Elrivia.OptiToolsStudio.FirmwareWizard.NavigationButtonsControllerStates.Back_Next_Cancel);
                        // When coming back to this screen, Next reflects the file already chosen.
                        this.NavButtons.NextBtnIsEnabled = this.selectedFile != null;
                    }
                    else
                    {
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileSelectionTab)this.Screens[this.Screens.Count - 1]).FwWiz_SelectedDeviceChanged -= this.OnSelectedDeviceChanged;
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_FileSelectionTab)this.Screens[this.Screens.Count - 1]).FwWiz_SelectedFileChanged -= this.OnSelectedFileChanged;
                    }
                    break;

                case FirmwareWizard.FwWiz_FileReviewTab _:
                    if (navTransition == NavTransition.Entry)
                    {
                        // The review screen raises no events. Its user name and password are read
                        // directly by LoadNextScreen.
                        this.NavButtonController.SetState(Elrivia.OptiToolsStudio.FirmwareWizard.NavigationButtonsControllerStates.Back_Next_Cancel);
                    }
                    break;

                case Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_ProgressTab _:
                    if (navTransition == NavTransition.Entry)
                    {
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_ProgressTab)this.Screens[this.Screens.Count - 1]).FwWiz_ProgressComplete += this.OnTransferComplete;
                        // During the transfer only Cancel is offered, until OnTransferComplete
                        // changes the state.
                        this.NavButtonController.SetState(Elrivia.OptiToolsStudio.FirmwareWizard.NavigationButtonsControllerStates.null_null_Cancel);
                    }
                    else
                    {
                        ((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_ProgressTab)this.Screens[this.Screens.Count - 1]).FwWiz_ProgressComplete -= this.OnTransferComplete;

                        // A completed progress screen is taken off the stack while leaving it, so
                        // it cannot be revisited and the transfer started again.
                        if (((Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_ProgressTab)this.Screens[this.Screens.Count - 1]).Result == ENET.Enet_Transfer_Progress.EnTransferStatus.TransferComplete)
                        {
                            this.Screens.RemoveAt(this.Screens.Count - 1);
                        }
                    }

                    break;

                case Elrivia.OptiToolsStudio.FirmwareWizard.FwWiz_EndScreen _:
                    if (navTransition == NavTransition.Entry)
                    {
                        // Finish is the only button left on the end screen.
                        this.NavButtonController.SetState(Elrivia.OptiToolsStudio.FirmwareWizard.NavigationButtonsControllerStates.null_null_Finish);
                    }
                    break;
            }
        }

        #endregion Private Methods
    }
}

/*
 * Runs a firmware update wizard for Ethernet modules as a stack of screen objects, where the last
 * entry is the one shown. Next asks LoadNextScreen for a screen chosen from the top screen's type
 * and the selections gathered so far, then pushes it. Back pops one screen. Around each push or
 * pop, ScreenTransition runs Exit on the outgoing top and Entry on the new top, attaching or
 * detaching that screen's events and setting the navigation buttons. The event handlers store the
 * device type, device, file and transfer result in fields that LoadNextScreen reads, and a
 * successful transfer advances by itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DriveSupport;
using ENET;
using Elrivia.OptiToolsStudio.FirmwareWizard;

namespace Elrivia.OptiToolsStudio.Firmware_ENET
{
	public partial class Firmware_ENET
	{
		/// <summary>
		/// Only Ethernet leads anywhere in LoadNextScreen, and the field starts as Nothing, so Next
		/// on the first screen does nothing until a type has been reported.
		/// </summary>
		public enum DeviceTypeSelection
		{
			Nothing,
		    Drive,
            OptistickSmart,
            Ethernet
		}

		private enum NavDirection
		{
			Backwards,
			Forward
		}

		private enum NavTransition
		{
			Entry,
			Exit
		}

		private readonly DriveSystemView driveSystem;
		private bool InhibitBackButton;
		private bool InhibitNextButton;
		private bool IsAutoUpdateFound;
		private readonly FwWizNavigationButtonsController NavButtonController;
		/// <summary>
		/// Screen history in visiting order, and the last element is always the content of
		/// ActiveUserControl.
		/// </summary>
		private readonly List<object> Screens;
		/// <summary>
		/// Filled by the device events and cleared whenever a fresh device selection screen is
		/// built.
		/// </summary>
		private object selectedDevice;
		private DeviceTypeSelection selectedDeviceType;
		private object selectedFile;
		/// <summary>
		/// Cleared when a progress screen is built and set by OnTransferComplete; the end screen is
		/// built only once it is set.
		/// </summary>
		private Enet_Transfer_Progress transferProgress;

		/// <summary>
		/// The button handlers are wired before the first SetupScreen call, which with an empty
		/// stack loads the device type screen.
		/// </summary>
		public Firmware_ENET(DriveSystemView driveSystemView)
		{
			this.InitializeComponent();
			NavButtonController = new FwWizNavigationButtonsController(NavButtons);
			NavButtonController.BackButtonOnClick += this.BackBtn_OnClick;
			NavButtonController.NextButtonOnClick += this.NextBtn_OnClick;
			NavButtonController.CloseButtonOnClick += this.CancelBtn_OnClick;
			driveSystem = driveSystemView;
			Screens = new List<object>();
			this.SetupScreen(NavDirection.Forward);
		}

		/// <summary>
		/// The order Exit, change, Entry matters: Exit must see the outgoing screen on top and
		/// Entry the new one. Back needs at least two screens, so the first screen cannot be
		/// popped. A null from LoadNextScreen leaves everything unchanged.
		/// </summary>
		private void SetupScreen(NavDirection navDirection)
		{
			switch (navDirection)
			{
				case NavDirection.Backwards:
					if (Screens.Count > 1)
					{
						this.ScreenTransition(NavTransition.Exit);
						Screens.RemoveAt(Screens.Count - 1);
						this.ScreenTransition(NavTransition.Entry);
						ActiveUserControl.Content = Screens[Screens.Count - 1];
					}
					break;
				case NavDirection.Forward:
					var thisScreen = this.LoadNextScreen();
					if (thisScreen != null)
					{
						this.ScreenTransition(NavTransition.Exit);
						Screens.Add(thisScreen);
						this.ScreenTransition(NavTransition.Entry);
						ActiveUserControl.Content = Screens[Screens.Count - 1];
					}
					break;
			}
		}

		private void ScreenTransition(NavTransition navTransition)
		{
			// On the very first call there is no outgoing screen to exit.
			if (Screens.Count == 0) return;
			object currentScreen = Screens[Screens.Count - 1];
			if (currentScreen is FwWiz_DeviceTypeSelect)
			{
				switch (navTransition)
				{
					// The handler is attached before GetSelected is called, so any event raised by
					// that call already reaches OnSelectedDeviceTypeChanged.
					case NavTransition.Entry:
						((FwWiz_DeviceTypeSelect)Screens[Screens.Count - 1]).FwWiz_SelectedDeviceTypeChanged += this.OnSelectedDeviceTypeChanged;
						((FwWiz_DeviceTypeSelect)Screens[Screens.Count - 1]).GetSelected();
						NavButtonController.SetState(NavigationButtonsControllerStates.null_Next_Cancel);
						break;
					case NavTransition.Exit:
						((FwWiz_DeviceTypeSelect)Screens[Screens.Count - 1]).FwWiz_SelectedDeviceTypeChanged -= this.OnSelectedDeviceTypeChanged;
						break;
				}
			}
			else if (currentScreen is FwWiz_DeviceSelection)
			{
				switch (navTransition)
				{
					case NavTransition.Entry:
                        ((FwWiz_DeviceSelection)Screens[Screens.Count - 1]).FwWiz_SelectedDeviceChanged += this.OnSelectedDeviceChanged;
						// When returning here via Back, Next is enabled at once if a device is
						// still stored.
						NavButtonController.SetState(NavigationButtonsControllerStates.Back_Next_Cancel);
						NavButtons.NextBtnIsEnabled = selectedDevice != null;
						break;
					case NavTransition.Exit:
                        // Any exception from disposing the discovery task is swallowed so that the
                        // unsubscribe below still runs.
                        try
						{
						    ((FwWiz_DeviceSelection) Screens[Screens.Count - 1]).EnetDiscoveryTask?.Dispose();
						    ((FwWiz_DeviceSelection)Screens[Screens.Count - 1]).EnetDiscoveryTask = null;
						}
						catch
						{
						}
					    ((FwWiz_DeviceSelection)Screens[Screens.Count - 1]).FwWiz_SelectedDeviceChanged -= this.OnSelectedDeviceChanged;
						break;
				}
			}
			else if (currentScreen is FwWiz_FileSelectionTab)
			{
				switch (navTransition)
				{
					case NavTransition.Entry:
                        ((FwWiz_FileSelectionTab)Screens[Screens.Count - 1]).FwWiz_SelectedDeviceChanged += this.OnSelectedDeviceChanged;
						((FwWiz_FileSelectionTab)Screens[Screens.Count - 1]).FwWiz_SelectedFileChanged += OnSelectedFileChanged;
						NavButtonController.SetState(NavigationButtonsControllerStates.Back_Next_Cancel);
						// Next starts enabled only if a file was already chosen, for example after
						// returning via Back.
						NavButtons.NextBtnIsEnabled = selectedFile != null;
						break;
                    case NavTransition.Exit:
                        ((FwWiz_FileSelectionTab)Screens[Screens.Count - 1]).FwWiz_SelectedDeviceChanged -= this.OnSelectedDeviceChanged;
                        ((FwWiz_FileSelectionTab)Screens[Screens.Count - 1]).FwWiz_SelectedFileChanged -= OnSelectedFileChanged;
                        break;
				}
			}
			else if (currentScreen is FwWiz_FileReviewTab)
			{
				switch (navTransition)
				{
					case NavTransition.Entry:
						NavButtonController.SetState(NavigationButtonsControllerStates.Back_Next_Cancel);
						break;
				}
			}
			else if (currentScreen is FwWiz_ProgressTab)
			{
				switch (navTransition)
				{
					case NavTransition.Entry:
						((FwWiz_ProgressTab)Screens[Screens.Count - 1]).FwWiz_ProgressComplete += this.OnTransferComplete;
						// While the transfer runs, only Cancel is offered.
						NavButtonController.SetState(NavigationButtonsControllerStates.null_null_Cancel);
						break;
					case NavTransition.Exit:
						((FwWiz_ProgressTab)Screens[Screens.Count - 1]).FwWiz_ProgressComplete -= OnTransferComplete;
						// After a successful transfer the progress screen is dropped here, so the
						// end screen is pushed directly above the review screen.
						if (((FwWiz_ProgressTab)Screens[Screens.Count - 1]).Result == Enet_Transfer_Progress.EnTransferStatus.Success)
                        {
                            Screens.RemoveAt(Screens.Count - 1);
                        }
						break;
				}
			}
			else if (currentScreen is FwWiz_EndScreen)
			{
				switch (navTransition)
				{
					case NavTransition.Entry:
						NavButtonController.SetState(NavigationButtonsControllerStates.null_null_Finish);
						break;
				}
			}
		}

		/// <summary>
		/// Chooses the next screen from the top screen's type and returns null when the needed
		/// selection is missing or the type is not Ethernet. The blocks are separate ifs, but none
		/// of them changes the stack, so at most one matches.
		/// </summary>
		private object LoadNextScreen()
		{
			object newScreen = null;

			if (Screens.Count == 0)
			{
				newScreen = new FwWiz_DeviceTypeSelect();
			}
			else
			{
				if (Screens[Screens.Count - 1] is FwWiz_DeviceTypeSelect)
				{
					switch (selectedDeviceType)
					{
						case DeviceTypeSelection.Ethernet:
							// Clears the device so a new device screen never starts with one left
							// over from an earlier pass.
							selectedDevice = null;
							newScreen = new FwWiz_DeviceSelection(driveSystem, selectedDeviceType);
							break;
					}
				}

				if (Screens[Screens.Count - 1] is FwWiz_DeviceSelection)
				{
					switch (selectedDeviceType)
					{
						case DeviceTypeSelection.Ethernet:
							var selectedEthernetDevice = selectedDevice as EnetModuleInfo;
							if (selectedEthernetDevice != null)
                            {
								// Clears the file for the same reason when a new file selection
								// screen is built.
								selectedFile = null;
								newScreen = new FwWiz_FileSelectionTab(driveSystem, selectedDeviceType, selectedEthernetDevice);
								((FwWiz_FileSelectionTab)newScreen).FwWiz_SelectedDeviceChanged += this.Firmware_ENET_FwWiz_SelectedDeviceChanged;
							}
							break;
					}
				}

                if (Screens[Screens.Count - 1] is FwWiz_FileSelectionTab)
                {
                    switch (selectedDeviceType)
                    {
                        case DeviceTypeSelection.Ethernet:
                            var selectedOsFile = selectedFile as EnetFileDisplay;
                            if (selectedOsFile != null)
                            {
                                var selectedInverterModuleInfo = selectedDevice as EnetModuleInfo;
                                if (selectedInverterModuleInfo != null)
                                {
                                    newScreen = new FwWiz_FileReviewTab(driveSystem, selectedDeviceType, selectedInverterModuleInfo, selectedOsFile.CurrentFile);
                                }
                            }
                            break;
                    }
                }

				if (Screens[Screens.Count - 1] is FwWiz_FileReviewTab)
				{
					switch (selectedDeviceType)
					{
						case DeviceTypeSelection.Ethernet:
							var selectedOsFile = selectedFile as EnetFileDisplay;
							if (selectedOsFile != null)
							{
								var selectedInverterModuleInfo = selectedDevice as EnetModuleInfo;
								if (selectedInverterModuleInfo != null)
								{
									// The credentials are read from the review screen when Next is
									// pressed and handed to the progress screen.
									var username = ((FwWiz_FileReviewTab)Screens[Screens.Count - 1]).UserName;
									var password = ((FwWiz_FileReviewTab)Screens[Screens.Count - 1]).Password;
									newScreen = new FwWiz_ProgressTab(
										selectedDeviceType,
										selectedInverterModuleInfo,
										selectedOsFile.CurrentFile,
										username,
										password
									);
									// Clears the previous result so the end screen cannot be built
									// from an earlier transfer.
									transferProgress = null;
								}
							}
							break;
					}
				}

				if (Screens[Screens.Count - 1] is FwWiz_ProgressTab)
				{
					switch (selectedDeviceType)
					{
						case DeviceTypeSelection.Ethernet:
							// Until OnTransferComplete has stored a result, going forward from the
							// progress screen yields nothing.
							if (transferProgress != null)
							{
								var feedback = transferProgress.Feedback;
								newScreen = new FwWiz_EndScreen(
									driveSystem,
									selectedDeviceType,
									feedback,
									transferProgress.TransferStatus
								);
							}
							break;
					}
				}
                
				if (Screens[Screens.Count - 1] is FwWiz_EndScreen)
				{
					switch (selectedDeviceType)
					{
						case DeviceTypeSelection.Ethernet:
							// Leaving the end screen closes the window, and the method still
							// returns null.
							Close();
							break;
					}
				}
			}
			return newScreen;
		}

        /// <summary>
        /// The bool argument is ignored.
        /// </summary>
        void Firmware_ENET_FwWiz_SelectedDeviceChanged(object sender, bool e)
        {
            selectedDevice = sender;
        }

		private void BackBtn_OnClick(object sender, RoutedEventArgs e)
		{
			this.SetupScreen(NavDirection.Backwards);
		}

		private void NextBtn_OnClick(object sender, RoutedEventArgs e)
		{
			this.SetupScreen(NavDirection.Forward);
		}

		/// <summary>
		/// Closes the window directly, so no exit transition runs for the current screen.
		/// </summary>
		private void CancelBtn_OnClick(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

        private void OnSelectedDeviceTypeChanged(object sender, EventArgs e)
        {
            // Senders that are not a DeviceTypeSelection value are ignored.
            if (sender is DeviceTypeSelection)
            {
                selectedDeviceType = (DeviceTypeSelection)sender;
            }
        }

		/// <summary>
		/// Any non-null sender first enables Next. For an EnetModuleInfo, Next also needs a
		/// non-empty IP address that DriveEthernet accepts, plus enableNext. A module with an empty
		/// IP is still stored but leaves Next disabled. A non-null sender of another type enables
		/// Next without changing selectedDevice, so LoadNextScreen may still return null.
		/// </summary>
		private void OnSelectedDeviceChanged(object sender, bool enableNext)
        {
            NavButtons.NextBtnIsEnabled = sender != null;
            var enetDevice = sender as EnetModuleInfo;
            if (enetDevice != null)
            {
                NavButtons.NextBtnIsEnabled = !String.IsNullOrEmpty(enetDevice.IpAddress) && DriveEthernet.IsIpAddressValid(enetDevice.IpAddress,out _)&&enableNext;
                selectedDevice = sender;
            }
            else if (sender == null)
                selectedDevice = null;
        }

        /// <summary>
        /// Follows the same pattern as device selection, but with no extra validation: any
        /// EnetFileDisplay is stored, and null clears the file.
        /// </summary>
        private void OnSelectedFileChanged(object sender, EventArgs e)
        {
            NavButtons.NextBtnIsEnabled = sender != null;
            var fileDisplay = sender as EnetFileDisplay;
            if(fileDisplay != null)
                selectedFile = fileDisplay;
            else if (sender == null)
                selectedFile = null;
        }

        /// <summary>
        /// Stores the result for LoadNextScreen. An error offers Back and Cancel, and Back pops the
        /// progress screen because its exit keeps it only on failure. Success advances at once to
        /// the end screen. Other statuses are only recorded.
        /// </summary>
        private void OnTransferComplete(object sender, EventArgs e)
        {
            var progress = sender as Enet_Transfer_Progress;
            if (progress != null)
            {
                transferProgress = progress;
                switch (progress.TransferStatus)
                {
                    case Enet_Transfer_Progress.EnTransferStatus.Error:
                        NavButtonController.SetState(NavigationButtonsControllerStates.back_null_Cancel);
                        break;
                    case Enet_Transfer_Progress.EnTransferStatus.Success:
	                    SetupScreen(NavDirection.Forward);
                        break;
                }
            }
        }
    }
}

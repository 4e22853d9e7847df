using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio
{
	/// <summary>
	/// The main screen used to pick between tools.
	/// </summary>
	public partial class SplashScreen
	{
		/// <summary>
		/// Seconds the splash stays up in non-selection mode before defaulting to the parameter
		/// tool.
		/// </summary>
		private const double DisplayInterval = 5;
		private const double StatusUpdateInterval = 0.5;
		private readonly Stopwatch displayStopWatch;
		private readonly DispatcherTimer shutDownTimer;
		private readonly DispatcherTimer statusTimer;
		private Button monitorToolButton;
		private Button parameterToolButton;
		private Button plcToolButton;
		private Button scopeToolButton;

		private int statusDotCount = 1;

		private string statusMessage = "";


		/// <summary>
		/// Constructor - initialises window components.
		/// </summary>
		internal SplashScreen(string versionNumber)
		{
			InitializeComponent();

			displayStopWatch = new Stopwatch();
			displayStopWatch.Start();

			Title = BrandingStrings.applicationName;

			// Stays None if the window closes by any path other than a selection handler or timer.
			SelectedTool = Tools.None;

			// Set window size and button positions from the branding class at runtime.
			Width = Branding.splashScreenWidth;
			Height = Branding.splashScreenHeight;
			// Clips the content to the branded window size so the background image does not draw
			// beyond it.
			contentClipRectangle.Rect = new Rect(0, 0, Width, Height);
			double closeButtonX = Branding.splashScreenCloseButtonX;
			double closeButtonY = Branding.splashScreenCloseButtonY;

			closeButton.SetValue(Canvas.LeftProperty, closeButtonX);
			closeButton.SetValue(Canvas.TopProperty, closeButtonY);
			closeButton.Click += OnCloseButtonClick;

			if (Branding.splashScreenDisplayVersionNO)
			{
				if (Branding.IsSplashScreenVersionNumberBottom)
				{
					versionNumberLabel.Content = "V" + versionNumber;
					VersionNumberLabelTop.Content = "";
				}
				else
				{
					//Add the version number based on the user selection.
					VersionNumberLabelTop.Content = "ver." + versionNumber;
					versionNumberLabel.Content = "";
				}
			}
			else
			{
				VersionNumberLabelTop.Content = "";
				versionNumberLabel.Content = "";
			}

			if (Branding.splashScreenAllowSelections)
			{
				SetupSelection();
			}
			else
			{
				// In non-selection mode the timer is created here but only started by
				// EnableSelection, so the countdown begins once loading is done.
				shutDownTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(DisplayInterval)};
				shutDownTimer.Tick += OnShutDownTimerTick;
				// Clicking the background is the only way to pick in this mode, and it always
				// picks the parameter tool.
				background.MouseLeftButtonUp += OnBackgroundMouseLeftButtonUp;
			}

			statusTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(StatusUpdateInterval)};
			statusTimer.Tick += OnStatusTimerTick;
			statusTimer.Start();

			// The close button stays disabled until EnableSelection, so the user cannot exit
			// mid-load.
			closeButton.IsEnabled = false;
		}

		internal string StatusMessage
		{
			get { return statusMessage; }
			set
			{
				statusMessage = value;
				// Restarting the timer gives a newly set message a full half-second before its
				// first dot change.
				statusTimer.Stop();
				statusTimer.Start();
				statusDotCount = 1;
				UpdateStatusMessage();
			}
		}

		/// <summary>
		/// The tool selected by the user.
		/// </summary>
		internal Tools SelectedTool { get; private set; }

		private void SetupSelection()
		{
			// Set window size and button positions from the branding class at runtime.
			double buttonsX = Branding.splashScreenSelectionButtonsX;
			double buttonsY = Branding.splashScreenSelectionButtonsY;

			selectionButtonStackPanel.SetValue(Canvas.LeftProperty, buttonsX);
			selectionButtonStackPanel.SetValue(Canvas.TopProperty, buttonsY);

			double labelsX = Branding.splashScreenBackgroundLabelsX;
			double labelsY = Branding.splashScreenBackgroundLabelsY;

			backgroundLabelStackPanel.SetValue(Canvas.LeftProperty, labelsX);
			backgroundLabelStackPanel.SetValue(Canvas.TopProperty, labelsY);

			// Use Frutiger LT Std font if available.
			FontFamily fontFamily;

			// Constructing a FontFamily does not check the font is installed, so this catch seldom
			// runs; WPF falls back at render time instead.
			try
			{
				// Try to use Frutiger LT Std font.
				fontFamily = new FontFamily("Frutiger LT St");
			}
			catch
			{
				// Use Arial font.
				fontFamily = new FontFamily("Arial");
			}

			if (Branding.enableParameterTool)
			{
				// Add Parameter Editor selection button
				parameterToolButton = new Button
									{
										IsEnabled = false,
										Width = Branding.splashScreenSelectionButtonWidth,
										Height = Branding.splashScreenSelectionButtonHeight,
										Style = (Style) FindResource("selectableAreaButtonStyle")
									};

				parameterToolButton.Click += OnParameterToolButtonClick;
				selectionButtonStackPanel.Children.Add(parameterToolButton);

				// Add Parameter Editor label
				var parameterToolLabel = new Label
										{
											Width = Branding.splashScreenBackgroundLabelWidth,
											Height = Branding.splashScreenBackgroundLabelHeight,
											Content = Strings.splashScreenParameterEditorMenuItem,
											Foreground = (Brush) FindResource("splashBackgroundLabelBrush"),
											FontFamily = fontFamily,
											FontSize = Branding.splashScreenLabelFontSize,
											FontWeight = FontWeights.DemiBold
										};

				backgroundLabelStackPanel.Children.Add(parameterToolLabel);
			}

			if (Branding.enableMonitorTool)
			{
				// Add Monitor selection button
				monitorToolButton = new Button
				{
					IsEnabled = false,
					Width = Branding.splashScreenSelectionButtonWidth,
					Height = Branding.splashScreenSelectionButtonHeight,
					Style = (Style)FindResource("selectableAreaButtonStyle")
				};

				monitorToolButton.Click += OnMonitorToolButtonClick;
				selectionButtonStackPanel.Children.Add(monitorToolButton);

				// Add Monitor label
				var monitorToolLabel = new Label
				{
					Width = Branding.splashScreenBackgroundLabelWidth,
					Height = Branding.splashScreenBackgroundLabelHeight,
					Content = Strings.splashScreenMonitorMenuItem,
					Foreground = (Brush)FindResource("splashBackgroundLabelBrush"),
					FontFamily = fontFamily,
					FontSize = Branding.splashScreenLabelFontSize,
					FontWeight = FontWeights.DemiBold
				};

				backgroundLabelStackPanel.Children.Add(monitorToolLabel);
			}

			if (Branding.enablePlcTool)
			{
				// Add Plc Tool selection button
				plcToolButton = new Button
								{
									IsEnabled = false,
									Width = Branding.splashScreenSelectionButtonWidth,
									Height = Branding.splashScreenSelectionButtonHeight,
									Style = (Style) FindResource("selectableAreaButtonStyle")
								};

				plcToolButton.Click += OnPlcToolButtonClick;
				selectionButtonStackPanel.Children.Add(plcToolButton);

				// Add Plc Tool label
				var plcToolLabel = new Label
									{
										Width = Branding.splashScreenBackgroundLabelWidth,
										Height = Branding.splashScreenBackgroundLabelHeight,
										Content = Strings.splashScreenPlcProgrammingMenuItem,
										Foreground = (Brush) FindResource("splashBackgroundLabelBrush"),
										FontFamily = fontFamily,
										FontSize = Branding.splashScreenLabelFontSize,
										FontWeight = FontWeights.DemiBold
									};

				backgroundLabelStackPanel.Children.Add(plcToolLabel);
			}

			if (Branding.enableScopeTool)
			{
				// Add Scope Tool selection button
				scopeToolButton = new Button
								{
									IsEnabled = false,
									Width = Branding.splashScreenSelectionButtonWidth,
									Height = Branding.splashScreenSelectionButtonHeight,
									Style = (Style) FindResource("selectableAreaButtonStyle")
								};

				scopeToolButton.Click += OnScopeToolButtonClick;
				selectionButtonStackPanel.Children.Add(scopeToolButton);

				// Add Scope Tool label
				var scopeToolLabel = new Label
									{
										Width = Branding.splashScreenBackgroundLabelWidth,
										Height = Branding.splashScreenBackgroundLabelHeight,
										Content = Strings.splashScreenScopeMenuItem,
										Foreground = (Brush) FindResource("splashBackgroundLabelBrush"),
										FontFamily = fontFamily,
										FontSize = Branding.splashScreenLabelFontSize,
										FontWeight = FontWeights.DemiBold
									};

				backgroundLabelStackPanel.Children.Add(scopeToolLabel);
			}
		}


		internal void EnableSelection()
		{
			statusLabel.Content = Strings.splashScreenReadyText;
			statusTimer.Stop();
			// The stopwatch is stopped before reading it so the remaining time is fixed at this
			// moment.
			displayStopWatch.Stop();

			// Check if shutdown time is currently in progress - restart display with extra time.
			if (shutDownTimer != null)
			{
				// Default of 150 ms keeps the screen briefly visible when loading already took
				// longer than the display interval.
				double timeRemaining = 150;
				double displayIntervalMilliseconds = DisplayInterval * 1000;

				if (displayStopWatch.ElapsedMilliseconds < displayIntervalMilliseconds)
				{
					// e.g. loading took 3200 ms: 5000 − 3200 = 1800 ms remain, so the splash
					// totals the full 5 seconds.
					timeRemaining = displayIntervalMilliseconds - displayStopWatch.ElapsedMilliseconds;
				}

				shutDownTimer.Interval = TimeSpan.FromMilliseconds(timeRemaining);
				shutDownTimer.Start();
			}

			if (parameterToolButton != null)
			{
				parameterToolButton.IsEnabled = true;
			}

			if (plcToolButton != null)
			{
				plcToolButton.IsEnabled = true;
			}

			if (scopeToolButton != null)
			{
				scopeToolButton.IsEnabled = true;
			}

			if (monitorToolButton != null)
			{
				monitorToolButton.IsEnabled = true;
			}

			closeButton.IsEnabled = true;
		}


		/// <summary>
		/// Close button Click event handler - exits the application.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnCloseButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			// Exits the whole process with code 1 instead of closing the window, so no tool is
			// started.
			Environment.Exit(1);
		}


		/// <summary>
		/// The Parameter Tool Selection Button has been pressed - close this window and return Parameter Tool enum value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnParameterToolButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			SelectedTool = Tools.Parameter;
			Close();
		}


		/// <summary>
		/// The PLC Button has been pressed - close this window and return PLC Tool enum value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnPlcToolButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			SelectedTool = Tools.Plc;
			Close();
		}


		/// <summary>
		/// The Scope Tool Button has been pressed - close this window and return Scope Tool enum value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnScopeToolButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			SelectedTool = Tools.Scope;
			Close();
		}

		/// <summary>
		/// The Monitor Tool Button has been pressed - close this window and return Monitor Tool enum value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnMonitorToolButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			SelectedTool = Tools.Monitor;
			Close();
		}


		/// <summary>
		/// Click on the ParameterEditor background - close the splash screen and go to parameter editor.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnBackgroundMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
		{
			SelectedTool = Tools.Parameter;
			// Stops the pending timer so it cannot fire Close again on the already closed window.
			shutDownTimer.Stop();
			Close();
		}


		/// <summary>
		/// Timeout defaults to Parameter Editor.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnShutDownTimerTick(object sender, EventArgs eventArguments)
		{
			shutDownTimer.Stop();
			SelectedTool = Tools.Parameter;
			Close();
		}


		/// <summary>
		/// Updates the status message with dots to give a pulsing effect.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArguments"></param>
		private void OnStatusTimerTick(object sender, EventArgs eventArguments)
		{
			statusDotCount++;

			// Cycles the trailing dots 1, 2, 3, 1 … on each half-second tick.
			if (statusDotCount > 3)
			{
				statusDotCount = 1;
			}

			UpdateStatusMessage();
		}


		private void UpdateStatusMessage()
		{
			// An empty message shows nothing, with no dots.
			if (statusMessage == "")
			{
				statusLabel.Content = "";
				return;
			}

			string message = statusMessage;

			for (var index = 0; index < statusDotCount; index++)
			{
				message += ".";
			}

			statusLabel.Content = message;
			// Pumps the message loop so the label repaints while startup work runs on the UI
			// thread.
			System.Windows.Forms.Application.DoEvents();
		}
	}
}

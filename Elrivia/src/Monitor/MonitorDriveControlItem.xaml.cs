/*
 * Shows one drive's local-control panel in the monitor. The panel has start and stop buttons, a
 * target-speed text box and slider, a local-control check box, a warning row, a comms-loss
 * highlight and up to six live readings. The constructor fills every control once through
 * UpdatePanel, then hooks user input and three drive events. User commands go out through
 * driveView.DriveControlPanelView (StartSelected, StopSelected, EnterTargetMotorSpeed,
 * IsLocalControlSelected). Drive changes come back through OnMonitorValueChanged,
 * OnMonitorErrMsgChanged and OnCommsLost, which pass each control change to Dispatcher.Invoke and
 * small object-array helpers. Focus and capture flags on the panel view, plus the
 * sliderPropertyUpdating field, keep incoming updates from overwriting a value the user is editing
 * or from echoing a programmatic slider change back to the drive.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Elrivia.OptiToolsStudio;
using StringResources = Elrivia.OptiToolsStudio.Resources.StringResources.Strings;
using DriveSupport;
using static DriveSupport.Notification;

namespace Elrivia.Monitor
{
    /// <summary>
    /// Interaction logic for MonitorDriveControlItem.xaml
    /// </summary>
    public partial class MonitorDriveControlItem : UserControl
    {
        /// <summary>
        /// Supplies every value shown and receives every user command. It is set once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly DriveView driveView;
        /// <summary>
        /// Read once at construction from ShowVariablesInPanel, so a later change to that setting
        /// does not add or remove this instance's extra reading rows. When false, only the status
        /// reading is filled in.
        /// </summary>
        private readonly bool showMoreVariables;
        /// <summary>
        /// True only while SliderPropertyUpdate is writing the slider's range and value.
        /// OnSliderValueChanged uses it to tell a drive-driven change from a user move, and does
        /// not send the drive-driven one through EnterTargetMotorSpeed.
        /// </summary>
        private bool sliderPropertyUpdating;

        /// <summary>
        /// These delegate types wrap the object-array helper methods at the end of the class so
        /// they can be passed to Dispatcher.Invoke. Each helper checks the array's length and
        /// element types before it touches a control.
        /// </summary>
        private delegate void DisablePanelDelegate(object[] arguments);
        private delegate void SetButtonEnableDelegate(object[] arguments);
        private delegate void SetButtonTooltipsDelegate(object[] arguments);
        private delegate void SetLabelContentDelegate(object[] arguments);
        private delegate void SetLabelVisibilityDelegate(object[] arguments);
        private delegate void SetLabelForegroundDelegate(object[] arguments);
        private delegate void SetTextBoxTextDelegate(object[] arguments);
        private delegate void SetTextBoxEnableDelegate(object[] arguments);
        private delegate void SetSliderEnableDelegate(object[] arguments);
        private delegate void SetCheckBoxEnableDelegate(object[] arguments);
        private delegate void SetCheckBoxCheckedDelegate(object[] arguments);
        private delegate void SetCheckBoxTooltipsDelegate(object[] arguments);
        private delegate void SetGridVisibilityDelegate(object[] arguments);
        private delegate void SetErrorLabelDelegate(object[] arguments);
        private delegate void SetExpandButtonDelegate(object[] arguments);
        private delegate void SetGridRowDefinitionEnableDelegate(object[] arguments);
        private delegate void SetSliderPropertyDelegate(object[] arguments);

        /// <summary>
        /// Builds the panel for the given drive view: loads the button images, fills every control,
        /// then attaches the input handlers and the drive event handlers.
        /// </summary>
        public MonitorDriveControlItem(DriveView driveView)
        {
            this.driveView = driveView;
            this.InitializeComponent();
            showMoreVariables = driveView.DriveControlPanelView.ShowVariablesInPanel;

            //set image for 2 buttons
            Image startButtonImg = new Image();
            // Each button gets an Image built in code from a relative resource path. Stretch.Fill
            // makes the picture fill the button, and SetResourceReference looks up the
            // "imageStyle" style by key as a dynamic resource reference.
            startButtonImg.Source = new BitmapImage(new Uri("/Resources/Internal Resources/StartDriveIcon.png", UriKind.Relative));
            startButtonImg.Stretch = Stretch.Fill;
            startButtonImg.SetResourceReference(StyleProperty, "imageStyle");
            startDriveButton.Content = startButtonImg;
            Image StopButtonImg = new Image();
            StopButtonImg.Source = new BitmapImage(new Uri("/Resources/Internal Resources/StopDriveIcon.png", UriKind.Relative));
            StopButtonImg.Stretch = Stretch.Fill;
            StopButtonImg.SetResourceReference(StyleProperty, "imageStyle");
            stopDriveButton.Content = StopButtonImg;

            // UpdatePanel runs before any handler is attached. That way, setting the slider Value
            // and the check box state there raises no ValueChanged or Checked work that would send
            // the initial values back to the drive.
            UpdatePanel();

            startDriveButton.Click += OnStartButtonClick;
            stopDriveButton.Click += OnStopButtonClick;
            // Losing focus and pressing Enter both commit the typed speed. Gaining focus and any
            // other key set DriveCtrlPanelTargetSpeedGetFocus, so OnMonitorValueChanged leaves the
            // text alone while the user types.
            targetSpeedTextBox.LostFocus += TextBoxLostFocus;
            targetSpeedTextBox.GotFocus += TextBoxGotFocus;
            targetSpeedTextBox.PreviewKeyDown += OnTextBoxKeyDown;
            // Mouse capture marks a slider drag. While captured, SpeedSliderGetFocus blocks
            // incoming slider property updates, and on release the final value is sent again.
            targetSpeedSlider.GotMouseCapture += OnSliderGotCapture;
            targetSpeedSlider.LostMouseCapture += OnSliderLostCapture;
            targetSpeedSlider.ValueChanged += OnSliderValueChanged;
            localCtrlCheckBox.Checked += LocalCheckBoxChecked;
            localCtrlCheckBox.Unchecked += LocalCheckBoxUnChecked;
            warningLabel.PreviewMouseLeftButtonUp += OnWarningLabelMouseUp;
            expandButton.Click += OnExpandButtonClick;

            //Add an event handler to be called whenever there is a change to the drive's state
            driveView.DriveControlPanelView.DriveStateUpdated += OnMonitorValueChanged;
            // These two events come from the drive object rather than the panel view. Their
            // handlers, like OnMonitorValueChanged, apply each change through the controls'
            // Dispatcher.
            driveView.Drive.ActualDrive.ErrorMsgChanged += OnMonitorErrMsgChanged;
            driveView.Drive.ActualDrive.DriveCommsLossChanged += OnCommsLost;
        }

        /// <summary>
        /// Fills every control directly from the current panel view state, without the Dispatcher,
        /// so it must run on the thread that owns the controls. Later refreshes go through
        /// OnMonitorValueChanged, which repeats most of these settings but not the reading titles.
        /// </summary>
        private void UpdatePanel()
        {
            driveAddressLabel.Content = string.Format(StringResources.monitorDriveAddress, driveView.Drive.ActualDrive.Address);
            // The box is enabled only when local control may be both selected and set. Its tick
            // mirrors IsLocalControlSelected.
            localCtrlCheckBox.IsEnabled = driveView.DriveControlPanelView.CanSelectLocalControl && driveView.DriveControlPanelView.CanSetLocalControl;
            localCtrlCheckBox.IsChecked = driveView.DriveControlPanelView.IsLocalControlSelected;
            // Without local control, the start and stop rows shrink to zero height and their
            // canvases are hidden, so the buttons take no space.
            driveControlStartRow.Height = driveView.DriveControlPanelView.IsLocalControlSelected ? GridLength.Auto : new GridLength(0);
            driveControlStopRow.Height = driveView.DriveControlPanelView.IsLocalControlSelected ? GridLength.Auto : new GridLength(0);
            startButtonCanvas.Visibility = driveView.DriveControlPanelView.IsLocalControlSelected ? Visibility.Visible : Visibility.Hidden;
            stopButtonCanvas.Visibility = driveView.DriveControlPanelView.IsLocalControlSelected ? Visibility.Visible : Visibility.Hidden;
            // Each button's tooltip and caption follow its current role: the start button may
            // reverse the motor, and the stop button may reset a trip.
            startButtonCanvas.ToolTip = driveView.DriveControlPanelView.StartButtonReversesMotor ? StringResources.monitorReverseButtonTooltip : StringResources.monitorStartButtonTooltip;
            startDriveButton.ToolTip = driveView.DriveControlPanelView.StartButtonReversesMotor ? StringResources.monitorReverseButtonTooltip : StringResources.monitorStartButtonTooltip;
            startDriveButton.IsEnabled = driveView.DriveControlPanelView.CanSelectStart;
            stopButtonCanvas.ToolTip = driveView.DriveControlPanelView.StopButtonResetsTrip ? StringResources.monitorResetButtonTooltip : StringResources.monitorStopButtonTooltip;
            stopDriveButton.ToolTip = driveView.DriveControlPanelView.StopButtonResetsTrip ? StringResources.monitorResetButtonTooltip : StringResources.monitorStopButtonTooltip;
            stopDriveButton.IsEnabled = driveView.DriveControlPanelView.CanSelectStop;
            startButtonText.Content = driveView.DriveControlPanelView.StartButtonReversesMotor ? StringResources.monitorReverseButtonText : StringResources.monitorStartButtonText;
            stopButtonText.Content = driveView.DriveControlPanelView.StopButtonResetsTrip ? StringResources.monitorResetButtonText : StringResources.monitorStopButtonText;
            
            targetSpeedUnitLabel.Content = driveView.DriveControlPanelView.MotorSpeedUnits;
            targetSpeedTextBox.IsEnabled = driveView.DriveControlPanelView.CanEnterTargetMotorSpeed;

            // Builds a composite format such as "{0:F2}" when MotorSpeedDecimalPlaces is 2, so a
            // TargetMotorSpeed of 12.5 shows as "12.50". This string.Format call uses the current
            // culture for the decimal separator.
            string decimalFormatString = "{0:F" + driveView.DriveControlPanelView.MotorSpeedDecimalPlaces + "}";
            targetSpeedTextBox.Text = string.Format(decimalFormatString, driveView.DriveControlPanelView.TargetMotorSpeed);

            targetSpeedSlider.Maximum = driveView.DriveControlPanelView.MaximumTargetMotorSpeed;
            // With bipolar speed, the slider runs symmetrically from minus the maximum to the
            // maximum (for example -50 to 50 when the maximum is 50), and MinimumTargetMotorSpeed
            // is not a bound. Otherwise it runs from the minimum to the maximum.
            targetSpeedSlider.Minimum = driveView.DriveControlPanelView.SupportBiPolarSpeed ? -driveView.DriveControlPanelView.MaximumTargetMotorSpeed : 
                driveView.DriveControlPanelView.MinimumTargetMotorSpeed;
            targetSpeedSlider.Value = driveView.DriveControlPanelView.TargetMotorSpeed;
            // One small step is one unit in the last shown decimal place: 2 decimal places give 1
            // / 10^2 = 0.01, and 0 places give 1.
            targetSpeedSlider.SmallChange = 1 / (Math.Pow(10, driveView.DriveControlPanelView.MotorSpeedDecimalPlaces));
            targetSpeedSlider.IsEnabled = driveView.DriveControlPanelView.CanEnterTargetMotorSpeed;
            // The end labels repeat the slider's bounds in the same format, with the units
            // appended. The zero label is shown only for bipolar speed, where zero sits at the
            // centre of the range.
            speedSliderMinLabel.Content = string.Format(decimalFormatString, (driveView.DriveControlPanelView.SupportBiPolarSpeed ? -driveView.DriveControlPanelView.MaximumTargetMotorSpeed : 
                driveView.DriveControlPanelView.MinimumTargetMotorSpeed)) + " " + driveView.DriveControlPanelView.MotorSpeedUnits;
            speedSliderMiddleLabel.Content = string.Format(decimalFormatString, 0) + " " + driveView.DriveControlPanelView.MotorSpeedUnits;
            speedSliderMiddleLabel.Visibility = driveView.DriveControlPanelView.SupportBiPolarSpeed ? Visibility.Visible : Visibility.Collapsed;
            speedSliderMaxLabel.Content = string.Format(decimalFormatString, driveView.DriveControlPanelView.MaximumTargetMotorSpeed) + " " + driveView.DriveControlPanelView.MotorSpeedUnits;

            // The five optional reading rows are sized by height. All collapse when extra
            // variables are off. Otherwise, current, DC voltage and digital inputs are always
            // shown, while power and voltage depend on the drive type code.
            if (!showMoreVariables)
            {
                driveCurrentRow.Height = new GridLength(0);
                driveDCVoltRow.Height = new GridLength(0);
                driveDigInRow.Height = new GridLength(0);
                drivePowerRow.Height = new GridLength(0);
                driveVoltRow.Height = new GridLength(0);
            } 
            else if ((driveView.Drive.ActualDrive.DriveTypeCode & 0xF000) != 0) //Check type code
            {
                driveCurrentRow.Height = GridLength.Auto;
                driveDCVoltRow.Height = GridLength.Auto;
                driveDigInRow.Height = GridLength.Auto;
                drivePowerRow.Height = GridLength.Auto;
                driveVoltRow.Height = new GridLength(0);
            }
            else
            {
                driveCurrentRow.Height = GridLength.Auto;
                driveDCVoltRow.Height = GridLength.Auto;
                driveDigInRow.Height = GridLength.Auto;
                drivePowerRow.Height = new GridLength(0);
                driveVoltRow.Height = GridLength.Auto;
            }

            //assign values to 6 variables line
            foreach(VariableCellView variableCell in driveView.FixedVariablesTableView.GetCells())
            {
                // Cells are matched by VariableID, and each ID fills one title and value pair.
                // Cells whose ID matches none of these are ignored.
                if (variableCell.VariableID == 1)
                {
                    driveStatusTitle.Content = variableCell.Label;
                    driveStatusLabel.Content = variableCell.Value;
                    driveStatusLabel.Foreground = variableCell.ValueColour;
                    // With extra variables off, only the status reading matters, so the method
                    // returns as soon as it is filled. Cells earlier in GetCells order have
                    // already been written into rows of zero height.
                    if (!showMoreVariables)
                        return;
                }
                else if (variableCell.VariableID == 3)
                {
                    driveDigInTitle.Content = variableCell.Label;
                    driveDigInputLabel.Content = variableCell.Value;
                }
                else if (variableCell.VariableID == 15)
                {
                    driveCurrentTitle.Content = variableCell.Label;
                    driveCurrentLabel.Content = variableCell.Value;
                }
                else if (variableCell.VariableID == 17)
                {
                    drivePowerTitle.Content = variableCell.Label;
                    drivePowerLabel.Content = variableCell.Value;
                }
                else if (variableCell.VariableID == 20)
                {
                    driveVoltageTitle.Content = variableCell.Label;
                    driveVoltageLabel.Content = variableCell.Value;
                }
                else if (variableCell.VariableID == 18)       //For 0.2kW drives
                {
                    // IDs 18 and 56 both feed the DC voltage row and make its title and value
                    // visible. If both cells exist, whichever comes later in GetCells order is
                    // shown.
                    driveDCVoltTitle.Content = variableCell.Label;
                    driveDCVoltTitle.Visibility = Visibility.Visible;
                    driveDCVoltLabel.Visibility = Visibility.Visible;
                    driveDCVoltLabel.Content = variableCell.Value;
                }
                else if (variableCell.VariableID == 56)        //For 0.2kW-single-phase parameter simulation only
                {
                    driveDCVoltTitle.Content = variableCell.Label;
                    driveDCVoltTitle.Visibility = Visibility.Visible;
                    driveDCVoltLabel.Visibility = Visibility.Visible;
                    driveDCVoltLabel.Content = variableCell.Value;
                }
            }
        }

        /// <summary>
        /// When local control cannot be set, no command is sent; instead a warning names the
        /// digital-input parameter index taken from Branding. Otherwise any earlier warning is
        /// cleared before the start request.
        /// </summary>
        private void OnStartButtonClick(object sender, RoutedEventArgs e)
        {
            if (!driveView.DriveControlPanelView.CanSetLocalControl)
            {
                string digInParam = Branding.DriveMonitorDigitalParamIndex.ToString();
                ShowWarningMsgRow(string.Format(StringResources.DriveMonitorDigitalInputIsZero, digInParam));
            }
            else
            {
                HideWarningMsgRow();
                driveView.DriveControlPanelView.StartSelected();
            }
        }
        
        /// <summary>
        /// Mirrors OnStartButtonClick but calls StopSelected, and shows the same warning when local
        /// control cannot be set.
        /// </summary>
        private void OnStopButtonClick(object sender, RoutedEventArgs e)
        {
            if (!driveView.DriveControlPanelView.CanSetLocalControl)
            {
                string digInParam = Branding.DriveMonitorDigitalParamIndex.ToString();
                ShowWarningMsgRow(string.Format(StringResources.DriveMonitorDigitalInputIsZero, digInParam));
            }
            else
            {
                HideWarningMsgRow();
                driveView.DriveControlPanelView.StopSelected();
            }
        }

        /// <summary>
        /// Commits the typed speed when the box loses focus. A non-empty result is the accepted
        /// value reformatted to the configured decimal places. An empty result means rejection, so
        /// the user's text stays next to the warning. Clearing the focus flag lets
        /// OnMonitorValueChanged resume writing the drive's target speed into the box.
        /// </summary>
        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox targetSpeedBox = sender as TextBox;
            string foreText = CheckAndSetTargetSpeed(targetSpeedBox.Text);
            if (foreText != "") targetSpeedBox.Text = foreText;
            driveView.DriveControlPanelView.DriveCtrlPanelTargetSpeedGetFocus = false;
        }

        /// <summary>
        /// Entering the box sets RequestMinSpeed on the panel view. It also sets the focus flag
        /// that keeps drive updates from replacing the text.
        /// </summary>
        private void TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            RequestMinPresetSpeed();
            driveView.DriveControlPanelView.DriveCtrlPanelTargetSpeedGetFocus = true;
        }

        /// <summary>
        /// Handled as PreviewKeyDown. Enter commits exactly as losing focus would. Any other key,
        /// navigation keys included, keeps the focus flag set so incoming updates cannot replace
        /// half-typed text.
        /// </summary>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            TextBox targetSpeedBox = sender as TextBox;
            if (eventArguments.Key == Key.Enter || eventArguments.Key == Key.Return)
            {
                string foreText = CheckAndSetTargetSpeed(targetSpeedBox.Text);
                if (foreText != "") targetSpeedBox.Text = foreText;
                driveView.DriveControlPanelView.DriveCtrlPanelTargetSpeedGetFocus = false;
            }
            else driveView.DriveControlPanelView.DriveCtrlPanelTargetSpeedGetFocus = true;
        }

        /// <summary>
        /// Parses, range-checks and sends a typed speed, then returns the text to show, or "" when
        /// the box should keep what it has. Only a null input skips straight to hiding the warning
        /// and returning "". An empty or malformed string throws inside the try and ends in the
        /// invalid-value warning.
        /// </summary>
        private string CheckAndSetTargetSpeed(string targetSpeed)
        {
            string foreText = "";

            if (targetSpeed != null)
            {
                try
                {
                    // Only a leading sign and a decimal point are allowed, read with
                    // DriveSupport's UI culture. So "12.5" and "-3" parse where the culture uses a
                    // point, while leading or trailing spaces, thousands separators or exponents
                    // throw and are reported as invalid.
                    double motorSpeed = double.Parse(targetSpeed, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, DriveSupport.DriveSupport.CurrentUiCulture);
                    double tmpMotorSpeed = motorSpeed;
                    // For bipolar speed the sign only sets direction, so the magnitude is checked.
                    // With minimum 5 and maximum 50, -30 passes, while -2 and 2 both fail because
                    // 2 is below 5. Without bipolar support, a negative value fails against any
                    // positive minimum.
                    if (driveView.DriveControlPanelView.SupportBiPolarSpeed) tmpMotorSpeed = Math.Abs(motorSpeed);
                    if (tmpMotorSpeed > driveView.DriveControlPanelView.MaximumTargetMotorSpeed || tmpMotorSpeed < driveView.DriveControlPanelView.MinimumTargetMotorSpeed)
                    {
                        // The message gives the same range the slider spans: minus the maximum to
                        // the maximum for bipolar speed, otherwise minimum to maximum. With 1
                        // decimal place, minimum 0 and maximum 50, the out-of-range text is
                        // followed by "0.0 - 50.0" and the units.
                        string message = StringResources.targetMotorSpeedOutOfRangeMessage + " " + string.Format("{0:F" + driveView.DriveControlPanelView.MotorSpeedDecimalPlaces + "}",
                            driveView.DriveControlPanelView.SupportBiPolarSpeed ? -driveView.DriveControlPanelView.MaximumTargetMotorSpeed : driveView.DriveControlPanelView.MinimumTargetMotorSpeed) +
                            " - " + string.Format("{0:F" + driveView.DriveControlPanelView.MotorSpeedDecimalPlaces + "}", driveView.DriveControlPanelView.MaximumTargetMotorSpeed)
                            + " " + driveView.DriveControlPanelView.MotorSpeedUnits;
                        ShowWarningMsgRow(message);
                        return "";
                    }

                    // The unrounded parsed value goes to the drive, while the returned text is
                    // rounded by the F format: 12.345 with 1 decimal place is sent as 12.345 but
                    // shown as "12.3". An exception thrown by EnterTargetMotorSpeed is also caught
                    // below and reported as an invalid value.
                    driveView.DriveControlPanelView.EnterTargetMotorSpeed(motorSpeed);
                    foreText = string.Format("{0:F" + driveView.DriveControlPanelView.MotorSpeedDecimalPlaces + "}", motorSpeed);
                }
                catch (Exception)
                {
                    ShowWarningMsgRow(StringResources.targetMotorSpeedInvalidMessage);
                    return "";
                }
            }

            // Reached after a successful send or a null input; in both cases the warning row is
            // hidden.
            HideWarningMsgRow();
            return foreText;
        }

        /// <summary>
        /// While the thumb is held, SpeedSliderGetFocus stops OnMonitorValueChanged from resetting
        /// the slider's range and value under the mouse.
        /// </summary>
        private void OnSliderGotCapture(object sender, RoutedEventArgs e)
        {
            driveView.DriveControlPanelView.SpeedSliderGetFocus = true;
        }

        /// <summary>
        /// On release the final position is sent once more, and drive updates to the slider resume.
        /// </summary>
        private void OnSliderLostCapture(object sender, RoutedEventArgs e)
        {
            Slider targetSpeedSlider = sender as Slider;
            UpdateSliderValue(targetSpeedSlider.Value);
            driveView.DriveControlPanelView.SpeedSliderGetFocus = false;
        }

        /// <summary>
        /// Every user move, each intermediate step of a drag included, is sent immediately through
        /// UpdateSliderValue.
        /// </summary>
        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> eventArguments)
        {
            Slider targetSpeedSlider = sender as Slider;
            // ValueChanged also fires when Value is set in code, such as by SliderPropertyUpdate
            // during a drive update. Those changes are not sent back through EnterTargetMotorSpeed.
            if (sliderPropertyUpdating) return;
            UpdateSliderValue(targetSpeedSlider.Value);
        }

        /// <summary>
        /// Applies the same range rule as CheckAndSetTargetSpeed to a number, with no text to
        /// return. For bipolar speed the slider spans minus the maximum to the maximum, so
        /// positions whose magnitude is below the minimum (for example 3 when the minimum is 5)
        /// show the warning and are not sent. Any exception, including one from
        /// EnterTargetMotorSpeed, shows the invalid-value warning instead.
        /// </summary>
        private void UpdateSliderValue(double value)
        {
            try
            {
                double tmpMotorSpeed = value;
                if (driveView.DriveControlPanelView.SupportBiPolarSpeed) tmpMotorSpeed = Math.Abs(value);
                if (tmpMotorSpeed > driveView.DriveControlPanelView.MaximumTargetMotorSpeed || tmpMotorSpeed < driveView.DriveControlPanelView.MinimumTargetMotorSpeed)
                {
                    string message = StringResources.targetMotorSpeedOutOfRangeMessage + " " + string.Format("{0:F" + driveView.DriveControlPanelView.MotorSpeedDecimalPlaces + "}", 
                        driveView.DriveControlPanelView.SupportBiPolarSpeed ? -driveView.DriveControlPanelView.MaximumTargetMotorSpeed : driveView.DriveControlPanelView.MinimumTargetMotorSpeed) +
                        " - " + string.Format("{0:F" + driveView.DriveControlPanelView.MotorSpeedDecimalPlaces + "}", driveView.DriveControlPanelView.MaximumTargetMotorSpeed) 
                        + " " + driveView.DriveControlPanelView.MotorSpeedUnits;
                    ShowWarningMsgRow(message);
                    return;
                }
                else
                {
                    driveView.DriveControlPanelView.EnterTargetMotorSpeed(value);
                }
            }
            catch (Exception)
            {
                ShowWarningMsgRow(StringResources.targetMotorSpeedInvalidMessage);
                return;
            }

            HideWarningMsgRow();
        }

        /// <summary>
        /// Runs whenever the box is cleared, by the user or by CheckBoxCheckedUpdate. It acts only
        /// if local control is selected and settable; otherwise the model is left as it is, and the
        /// next drive update resets the tick from IsLocalControlSelected. A clear caused by that
        /// reset finds IsLocalControlSelected already false and does nothing, so no loop arises.
        /// </summary>
        private void LocalCheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            CheckBox localCtrlCheckBox = sender as CheckBox;
            bool showWarning = false;
            if (driveView.DriveControlPanelView.IsLocalControlSelected && driveView.DriveControlPanelView.CanSetLocalControl)
            {
                // Two cases call for confirmation before giving up local control. With
                // DigitalInputParam from 11 to 20, either of the two lowest status bits counts, so
                // status 0b10 with parameter 15 warns. With any other non-zero parameter only bit
                // 0 counts, so status 0b10 with parameter 5 does not warn. A parameter of 0 never
                // warns.
                if (driveView.DriveControlPanelView.DigitalInputParam >= 11 &&
                    driveView.DriveControlPanelView.DigitalInputParam <= 20 &&
                    (driveView.DriveControlPanelView.ActualDigitalInputStatus & 0x3) != 0)    //Check if Run1(forward)/Run2(reverse) is selected in low speed digital input
                {
                    showWarning = true;
                }
                else if (driveView.DriveControlPanelView.DigitalInputParam != 0 &&
                    ((driveView.DriveControlPanelView.ActualDigitalInputStatus & 0x1) != 0))
                {
                    showWarning = true;
                }

                if (showWarning)
                {
                    // Only Yes gives up local control. No and Cancel put the tick back and leave
                    // the model unchanged. Re-checking raises Checked, but LocalCheckBoxChecked
                    // writes nothing because local control is still selected.
                    if (MainWindow.ShowQuestionMessage(StringResources.DriveMayRunBeforeDisableLocalCtrl, "",
                                                        NotificationButtons.YesNoCancel)
                        == MessageBoxResult.Yes)
                    {
                        driveView.DriveControlPanelView.IsLocalControlSelected = false;
                    }
                    else
                    {
                        localCtrlCheckBox.IsChecked = true;
                        return;
                    }
                } 
                else
                {
                    driveView.DriveControlPanelView.IsLocalControlSelected = false;
                }
            }
        }

        /// <summary>
        /// Writes to the model only on a real change, so a tick restored by CheckBoxCheckedUpdate
        /// or by the refused uncheck above is not written back.
        /// </summary>
        private void LocalCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (!driveView.DriveControlPanelView.IsLocalControlSelected)
            {
                driveView.DriveControlPanelView.IsLocalControlSelected = true;
            }
        }

        /// <summary>
        /// Clicking the warning text dismisses the warning row. The text itself stays until the
        /// next ShowWarningMsgRow or ErrorLabelUpdate replaces it.
        /// </summary>
        private void OnWarningLabelMouseUp(object sender, MouseButtonEventArgs eventArguments)
        {
            HideWarningMsgRow();
        }

        /// <summary>
        /// The expand button dismisses the warning row in the same way as clicking the text.
        /// </summary>
        private void OnExpandButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            HideWarningMsgRow();
        }

        /// <summary>
        /// Uses Hidden, so both controls keep their layout space. ErrorLabelUpdate and
        /// ExpandButtonUpdate instead collapse the same controls when the drive's message is empty.
        /// </summary>
        private void HideWarningMsgRow()
        {
            warningLabel.Visibility = Visibility.Hidden;
            expandButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// warningLabel is shared with drive error messages. A local warning replaces any drive
        /// message on show, and a later ErrorMsgChanged event replaces the local warning.
        /// </summary>
        private void ShowWarningMsgRow(string text)
        {
            warningLabel.Visibility = Visibility.Visible;
            warningLabel.Text = text;
            expandButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// This class only ever sets RequestMinSpeed to true; it never clears it.
        /// </summary>
        private void RequestMinPresetSpeed()
        {
            driveView.DriveControlPanelView.RequestMinSpeed = true;
        }

        /// <summary>
        /// Handler for DriveStateUpdated. Panel values are read on the raising thread, and each
        /// control change goes through Dispatcher.Invoke, which runs the helper on the control's
        /// thread and waits for it, so updates land in the order written. Each helper receives the
        /// object array as its single argument and ignores it unless the element types match.
        /// </summary>
        private void OnMonitorValueChanged()
        {
            // Read once before any UI work. Later steps read the property again, but this copy is
            // the one given to DisableControlPanelUpdate.
            bool isLocalControlSelected = driveView.DriveControlPanelView.IsLocalControlSelected;
            localCtrlCheckBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetCheckBoxEnableDelegate(CheckBoxEnableUpdate), new object[] { localCtrlCheckBox, driveView.DriveControlPanelView.CanSelectLocalControl && driveView.DriveControlPanelView.CanSetLocalControl });
            localCtrlCheckBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetCheckBoxCheckedDelegate(CheckBoxCheckedUpdate), new object[] { localCtrlCheckBox, driveView.DriveControlPanelView.IsLocalControlSelected });
            // The tooltip is aimed at the check box's parent, which CheckBoxTooltipsUpdate accepts
            // only when it is a Canvas. When local control cannot be set, the tooltip names the
            // digital-input parameter index.
            localCtrlCheckBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetCheckBoxTooltipsDelegate(CheckBoxTooltipsUpdate), new object[] { localCtrlCheckBox.Parent, driveView.DriveControlPanelView.CanSetLocalControl 
                                                                                                                    ? StringResources.monitorSetLocalControlCanvasTooltip : string.Format(StringResources.monitorSetLocalCtrlCanvasDisableTooltip, Branding.DriveMonitorDigitalParamIndex) });
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new DisablePanelDelegate(DisableControlPanelUpdate), new object[] { this, isLocalControlSelected });

            startDriveButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetButtonEnableDelegate(ButtonEnableUpdate), new object[] { startDriveButton, driveView.DriveControlPanelView.CanSelectStart });
            stopDriveButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetButtonEnableDelegate(ButtonEnableUpdate), new object[] { stopDriveButton, driveView.DriveControlPanelView.CanSelectStop });
            startDriveButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetButtonTooltipsDelegate(ButtonTooltipsUpdate), new object[] { startDriveButton, driveView.DriveControlPanelView.StartButtonReversesMotor ? StringResources.monitorReverseButtonTooltip : StringResources.monitorStartButtonTooltip });
            stopDriveButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetButtonTooltipsDelegate(ButtonTooltipsUpdate), new object[] { stopDriveButton, driveView.DriveControlPanelView.StopButtonResetsTrip ? StringResources.monitorResetButtonTooltip : StringResources.monitorStopButtonTooltip });

            targetSpeedTextBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetTextBoxEnableDelegate(TextBoxEnableUpdate), new object[] { targetSpeedTextBox, driveView.DriveControlPanelView.CanEnterTargetMotorSpeed });

            // if driveCtrlPanelTargetSpeed not selected and target speed is updated to some other the one from text box and has been confirmed by a Net event from the drive,
            // meaning the drive has already got the new ref speed, then the text box can be updated to the latest target speed
            if (!driveView.DriveControlPanelView.DriveCtrlPanelTargetSpeedGetFocus && !driveView.Drive.ActualDrive.MonitorDriveControl.NewRefSpeedSetting)
            {
                // Uses the same "{0:F…}" format as UpdatePanel; with 2 places, a target of 30 is
                // written as "30.00".
                targetSpeedTextBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetTextBoxTextDelegate(TextBoxContentUpdate), new object[] { targetSpeedTextBox, string.Format("{0:F" + driveView.DriveControlPanelView.MotorSpeedDecimalPlaces + "}", driveView.DriveControlPanelView.TargetMotorSpeed) });
            }

            targetSpeedUnitLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { targetSpeedUnitLabel, driveView.DriveControlPanelView.MotorSpeedUnits });

            targetSpeedSlider.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetSliderEnableDelegate(SliderEnableUpdate), new object[] { targetSpeedSlider, driveView.DriveControlPanelView.CanEnterTargetMotorSpeed });
            // Skipped while the user holds the thumb, so incoming values do not fight the drag.
            // Otherwise range, value and step are set together by SliderPropertyUpdate.
            if (!driveView.DriveControlPanelView.SpeedSliderGetFocus)
            {
                targetSpeedSlider.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetSliderPropertyDelegate(SliderPropertyUpdate), new object[] { targetSpeedSlider, driveView.DriveControlPanelView.MaximumTargetMotorSpeed, driveView.DriveControlPanelView.SupportBiPolarSpeed ? -driveView.DriveControlPanelView.MaximumTargetMotorSpeed : driveView.DriveControlPanelView.MinimumTargetMotorSpeed, driveView.DriveControlPanelView.TargetMotorSpeed, 1 / Math.Pow(10, driveView.DriveControlPanelView.MotorSpeedDecimalPlaces) });
            }
            // The end and centre labels are refreshed every time, even during a drag, because only
            // the slider's own properties are held back.
            string decimalFormatString = "{0:F" + driveView.DriveControlPanelView.MotorSpeedDecimalPlaces + "}";
            speedSliderMinLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { speedSliderMinLabel, string.Format(decimalFormatString, (driveView.DriveControlPanelView.SupportBiPolarSpeed ? -driveView.DriveControlPanelView.MaximumTargetMotorSpeed : driveView.DriveControlPanelView.MinimumTargetMotorSpeed)) + " " + driveView.DriveControlPanelView.MotorSpeedUnits });
            speedSliderMiddleLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelVisibilityDelegate(LabelVisibilityUpdate), new object[] { speedSliderMiddleLabel, driveView.DriveControlPanelView.SupportBiPolarSpeed ? Visibility.Visible : Visibility.Collapsed });
            speedSliderMiddleLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { speedSliderMiddleLabel, string.Format(decimalFormatString, 0) + " " + driveView.DriveControlPanelView.MotorSpeedUnits });
            speedSliderMaxLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { speedSliderMaxLabel, string.Format(decimalFormatString, driveView.DriveControlPanelView.MaximumTargetMotorSpeed) + " " + driveView.DriveControlPanelView.MotorSpeedUnits });

            //Update start button text as the function of the start button can change
            startButtonText.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { startButtonText, driveView.DriveControlPanelView.StartButtonReversesMotor ? StringResources.monitorReverseButtonText : StringResources.monitorStartButtonText });

            //Update stop button text as the function of the stop button can change
            stopButtonText.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { stopButtonText, driveView.DriveControlPanelView.StopButtonResetsTrip ? StringResources.monitorResetButtonText : StringResources.monitorStopButtonText});

            //Update 6 variables
            string driveStatus = "";
            string driveDigInput = "";
            string driveCurrent = "";
            string drivePower = "";
            string driveVoltage = "";
            string driveDCVolt = "";
            // These defaults, "" and black, stay in place when a cell is missing, so a reading
            // absent from GetCells is blanked rather than left stale.
            Brush driveStatusColour = Brushes.Black;
            // Uses the same ID mapping as UpdatePanel, but values are collected first on the
            // raising thread and applied afterwards through the Dispatcher. With extra variables
            // off, the loop stops after the status cell.
            foreach (VariableCellView variableCell in driveView.FixedVariablesTableView.GetCells())
            {
                if (variableCell.VariableID == 1)
                {
                    driveStatus = variableCell.Value;
                    driveStatusColour = variableCell.ValueColour;
                    if (!showMoreVariables)
                        break;
                }
                else if (variableCell.VariableID == 3)
                    driveDigInput = variableCell.Value;
                else if (variableCell.VariableID == 15)
                    driveCurrent = variableCell.Value;
                else if (variableCell.VariableID == 17)
                    drivePower = variableCell.Value;
                else if (variableCell.VariableID == 20)
                    driveVoltage = variableCell.Value;
                else if (variableCell.VariableID == 18)       //For 0.2kW drives
                    driveDCVolt = variableCell.Value;
                else if (variableCell.VariableID == 56)       //For 0.2kW-single-phase parameter simulation only
                    driveDCVolt = variableCell.Value;
            }

            // Called once per row. Each call also sets both button canvases, so after the pair,
            // rows and canvases all agree with IsLocalControlSelected.
            driveControlStartRow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetGridVisibilityDelegate(GridVisibilityUpdate), new object[] { driveControlStartRow, startButtonCanvas, stopButtonCanvas, driveView.DriveControlPanelView.IsLocalControlSelected });
            driveControlStopRow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetGridVisibilityDelegate(GridVisibilityUpdate), new object[] { driveControlStopRow, startButtonCanvas, stopButtonCanvas, driveView.DriveControlPanelView.IsLocalControlSelected });

            // The status value and its colour are always refreshed. The other five values are
            // refreshed only when extra variables are shown, matching the rows sized in
            // UpdatePanel; titles are not touched here.
            driveStatusLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { driveStatusLabel, driveStatus });
            driveStatusLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelForegroundDelegate(LabelForegroundUpdate), new object[] { driveStatusLabel, driveStatusColour });

            if (showMoreVariables)
            {
                driveCurrentLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { driveCurrentLabel, driveCurrent });
                driveDigInputLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { driveDigInputLabel, driveDigInput });
                driveDCVoltLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { driveDCVoltLabel, driveDCVolt });
                drivePowerLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { drivePowerLabel, drivePower });
                driveVoltageLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelContentDelegate(LabelContentUpdate), new object[] { driveVoltageLabel, driveVoltage });
            }
        }

        /// <summary>
        /// Handler for the drive's ErrorMsgChanged. It shows the message in the shared warning
        /// label, or collapses the label and the expand button when the message is empty. A null
        /// message fails the string check in ErrorLabelUpdate and leaves the label as it was, while
        /// the expand button is made visible because null differs from "".
        /// </summary>
        private void OnMonitorErrMsgChanged(string message)
        {
            warningLabel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetErrorLabelDelegate(ErrorLabelUpdate), new object[] { warningLabel, message });
            expandButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetExpandButtonDelegate(ExpandButtonUpdate), new object[] { expandButton, message != "" });
        }

        /// <summary>
        /// Handler for DriveCommsLossChanged. The highlight canvas is shown while CommsDown is true
        /// and collapsed otherwise; CommsDown is read when the event is handled, and isOngoing is
        /// not used. The highlight label is sized to the rectangle's current ActualHeight.
        /// </summary>
        private void OnCommsLost(bool isOngoing)
        {
            errorHighlightCanvas.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetGridRowDefinitionEnableDelegate(HighlightGrayoutUpdate), new object[] { errorHighlightCanvas, driveView.Drive.ActualDrive.CommsDown, errorHighlightLabel, highlightRectangle.ActualHeight });
        }

        /// <summary>
        /// Applies the bool to IsEnabled only when the array holds exactly a Window and a bool. Any
        /// other array is ignored without error.
        /// </summary>
        private void DisableControlPanelUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is Window && arguments[1] is bool)
            {
                Window control = arguments[0] as Window;
                control.IsEnabled = (bool)arguments[1];
            }
        }

        /// <summary>
        /// This and the single-property helpers below share one pattern: check the array length and
        /// each element's type, then cast and assign. A mismatched array, including a null where a
        /// string is expected, changes nothing.
        /// </summary>
        private void ButtonEnableUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is Button && arguments[1] is bool)
            {
                Button button = arguments[0] as Button;
                button.IsEnabled = (bool) arguments[1];
            }
        }

        private void ButtonTooltipsUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is Button && arguments[1] is string)
            {
                Button button = arguments[0] as Button;
                button.ToolTip = (string)arguments[1];
            }
        }

        /// <summary>
        /// Content is assigned only from a string, so a value of any other type, or null, leaves
        /// the label unchanged.
        /// </summary>
        private void LabelContentUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is Label && arguments[1] is string)
            {
                Label label = arguments[0] as Label;
                label.Content = (string) arguments[1];
            }
        }

        /// <summary>
        /// Expects a boxed Visibility; OnMonitorValueChanged uses it to collapse the centre zero
        /// label when speed is not bipolar.
        /// </summary>
        private void LabelVisibilityUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is Label && arguments[1] is Visibility)
            {
                Label label = arguments[0] as Label;
                label.Visibility = (Visibility) arguments[1];
            }
        }

        /// <summary>
        /// Gives the status value the colour supplied by its variable cell, or black when the
        /// status cell was missing.
        /// </summary>
        private void LabelForegroundUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is Label && arguments[1] is Brush)
            {
                Label label = arguments[0] as Label;
                label.Foreground = (Brush) arguments[1];
            }
        }

        /// <summary>
        /// Writes the reformatted target speed into the text box; OnMonitorValueChanged calls it
        /// only while the user is not editing.
        /// </summary>
        private void TextBoxContentUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is TextBox && arguments[1] is string)
            {
                TextBox textBox = arguments[0] as TextBox;
                textBox.Text = (string) arguments[1];
            }
        }

        private void TextBoxEnableUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is TextBox && arguments[1] is bool)
            {
                TextBox textBox = arguments[0] as TextBox;
                textBox.IsEnabled = (bool) arguments[1];
            }
        }

        private void SliderEnableUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is Slider && arguments[1] is bool)
            {
                Slider slider = arguments[0] as Slider;
                slider.IsEnabled = (bool) arguments[1];
            }
        }

        private void CheckBoxEnableUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is CheckBox && arguments[1] is bool)
            {
                CheckBox checkBox = arguments[0] as CheckBox;
                checkBox.IsEnabled = (bool) arguments[1];
            }
        }

        /// <summary>
        /// Setting IsChecked here raises Checked or Unchecked. LocalCheckBoxChecked and
        /// LocalCheckBoxUnChecked handle that without writing the same value back to the model.
        /// </summary>
        private void CheckBoxCheckedUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is CheckBox && arguments[1] is bool)
            {
                CheckBox checkBox = arguments[0] as CheckBox;
                checkBox.IsChecked = (bool) arguments[1];
            }
        }

        /// <summary>
        /// Receives the check box's parent, so the tooltip is set on that Canvas rather than on the
        /// check box itself.
        /// </summary>
        private void CheckBoxTooltipsUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is Canvas && arguments[1] is string)
            {
                Canvas control = arguments[0] as Canvas;
                control.ToolTip = (string) arguments[1];
            }
        }

        /// <summary>
        /// Expects a row, two canvases and a visibility flag, in that order. True gives the row
        /// Auto height and shows both canvases; false gives zero height and hides them.
        /// </summary>
        private void GridVisibilityUpdate(object[] arguments)
        {
            if (arguments.Length == 4 && arguments[0] is RowDefinition && arguments[1] is Canvas && arguments[2] is Canvas && arguments[3] is bool)
            {
                RowDefinition rowDef = arguments[0] as RowDefinition;
                rowDef.Height = (bool)arguments[3] ? GridLength.Auto : new GridLength(0);
                Canvas canvas1 = arguments[1] as Canvas;
                canvas1.Visibility = (bool)arguments[3] ? Visibility.Visible : Visibility.Hidden;
                Canvas canvas2 = arguments[2] as Canvas;
                canvas2.Visibility = (bool)arguments[3] ? Visibility.Visible : Visibility.Hidden;
            }
        }

        //For warning_row*********************************
        private void ErrorLabelUpdate(object[] arguments)
        {
            // An empty message collapses the label entirely, unlike HideWarningMsgRow, which only
            // hides it. Any other string is shown.
            if (arguments.Length == 2 && arguments[0] is TextBlock && arguments[1] is string)
            {
                TextBlock errorLabel = arguments[0] as TextBlock;
                errorLabel.Text = (string)arguments[1];
                errorLabel.Visibility = (string)arguments[1] == "" ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Visible for true, collapsed for false. OnMonitorErrMsgChanged passes true whenever the
        /// message is not "".
        /// </summary>
        private void ExpandButtonUpdate(object[] arguments)
        {
            if (arguments.Length == 2 && arguments[0] is Button && arguments[1] is bool)
            {
                Button expandButton = arguments[0] as Button;
                expandButton.Visibility = (bool)arguments[1] ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Makes two independent checks on a four-element array: canvas visibility follows the
        /// bool, and label height follows the double. Either half is applied even when the other
        /// has the wrong type.
        /// </summary>
        private void HighlightGrayoutUpdate(object[] arguments)
        {
            if (arguments.Length == 4)
            {
                if (arguments[0] is Canvas && arguments[1] is bool)
                {
                    Canvas canvas = arguments[0] as Canvas;
                    canvas.Visibility = (bool)arguments[1] ? Visibility.Visible : Visibility.Collapsed;
                }
                if (arguments[2] is Label && arguments[3] is double)
                {
                    Label label = arguments[2] as Label;
                    label.Height = (double)arguments[3];
                }
            }
        }

        //For warning_row*********************************end

        private void SliderPropertyUpdate(object[] arguments)
        {
            // Expects the slider followed by maximum, minimum, value and small change, each boxed
            // as a double. A boxed value of any other numeric type fails the check, and nothing
            // changes.
            if (arguments.Length == 5 && arguments[0] is Slider && arguments[1] is double && arguments[2] is double && arguments[3] is double && arguments[4] is double)
            {
                Slider slider = arguments[0] as Slider;
                // The flag goes up before any property changes, because setting Maximum, Minimum
                // or Value can raise ValueChanged when the value is moved or coerced. For example,
                // lowering Maximum from 50 to 40 while Value is 45 moves the value to 40. The
                // finally block lowers the flag even if an assignment throws, so user moves are
                // never left blocked.
                sliderPropertyUpdating = true;
                try
                {
                    slider.Maximum = (double)arguments[1];
                    slider.Minimum = (double)arguments[2];
                    slider.Value = (double)arguments[3];
                    slider.SmallChange = (double)arguments[4];
                }
                finally
                {
                    sliderPropertyUpdating = false;
                }
            }
        }
    }
}

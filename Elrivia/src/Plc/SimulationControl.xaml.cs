/*
 * Builds a WPF panel that shows a simulation's parameters, drive statuses, inputs and outputs as
 * rows of grids, and carries values both ways between those rows and the simulation's view items.
 * Assigning SimulationView enables the control and calls CleanSimulatorBuffer, which resets values
 * and then rebuilds every grid. Each rebuild fills dictionaries that pair the generated controls
 * with their items, in one or both directions. User edits reach the items through handlers that
 * look the sender up in those dictionaries. Output change events update labels through the
 * control's Dispatcher and copy the new value into same-named inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    /// <summary>
    /// Interaction logic for SimulationControl.xaml
    /// </summary>
    internal partial class SimulationControl : UserControl
    {
        #region Fields

        /// <summary>
        /// The background brush for an even row of the table
        /// </summary>
        private readonly Brush evenRowBackgroundBrush;

        /// <summary>
        /// Map between data input controls and simulation data input items
        /// </summary>
        private readonly Dictionary<SimulationDataInputView, LabeledSliderControl> dataInputMap = 
            new Dictionary<SimulationDataInputView, LabeledSliderControl>();

        /// <summary>
        /// Map between data output control and simulation data output items
        /// </summary>
        private readonly Dictionary<SimulationDataOutputView, Label> dataOutputMap = 
            new Dictionary<SimulationDataOutputView, Label>();

        /// <summary>
        /// Map for labels that display the custom display descriptions
        /// </summary>
        private readonly Dictionary<SimulationDisplayValueOutputView, Label> displayDescriptionOutputMap = 
            new Dictionary<SimulationDisplayValueOutputView, Label>();

        /// <summary>
        /// Map for labels that display custom display values
        /// </summary>
        private readonly Dictionary<SimulationDisplayValueOutputView, Label> displayValueOutputMap = 
            new Dictionary<SimulationDisplayValueOutputView, Label>();

        /// <summary>
        /// Map between logic input control and simulation logic input items
        /// </summary>
        private readonly Dictionary<SimulationLogicInputView, RadioButton> logicInputMap = 
            new Dictionary<SimulationLogicInputView, RadioButton>();

        /// <summary>
        /// Map between logic output control and simulation logic output items
        /// </summary>
        private readonly Dictionary<SimulationLogicOutputView, Label> logicOutputMap = 
            new Dictionary<SimulationLogicOutputView, Label>();

        /// <summary>
        /// The colour for an odd row of the table
        /// </summary>
        private readonly Brush oddRowBackgroundBrush;

        /// <summary>
        /// Finds the button-status item behind the "true" radio button of a button-status input
        /// row. LoadInputTable fills it and OnButtonStatusRadioButtonCheckChanged reads it. Only
        /// the true button is a key, because its Checked and Unchecked events between them cover
        /// both states of the pair.
        /// </summary>
        private readonly Dictionary<RadioButton, SimulationButtonStatusView> radioButtonButtonStatusMap =
            new Dictionary<RadioButton, SimulationButtonStatusView>();

        /// <summary>
        /// Finds the drive-status item behind the "true" radio button of a drive-status row. It is
        /// cleared at the start of each LoadDriveStatusTable run and read by
        /// OnDriveStatusRadioButtonCheckChanged.
        /// </summary>
        private readonly Dictionary<RadioButton, SimulationDriveStatusView> radioButtonDriveStatusMap =
            new Dictionary<RadioButton, SimulationDriveStatusView>();

        /// <summary>
        /// Holds the opposite direction to logicInputMap: from the "true" radio button of a logic
        /// input row to its item, so OnInputRadioButtonCheckChanged can find the item from the
        /// event sender.
        /// </summary>
        private readonly Dictionary<RadioButton, SimulationLogicInputView> radioButtonInputMap = 
            new Dictionary<RadioButton, SimulationLogicInputView>();

        /// <summary>
        /// From a read block input item to its text box. OnWriteUserParamOutputChanged uses it to
        /// push a same-named output's value into the box; textBoxReadBlockMap holds the opposite
        /// direction.
        /// </summary>
        private readonly Dictionary<SimulationReadBlockValueView, TextBox> readBlockMap = new Dictionary<SimulationReadBlockValueView, TextBox>();
        /// <summary>
        /// From a read parameter block input item to its text box. OnWriteParamOutputChanged uses
        /// it to copy a same-named write parameter output into the input row.
        /// </summary>
        private readonly Dictionary<SimulationReadParameterBlockValueView, TextBox> readParameterBlockMap = 
            new Dictionary<SimulationReadParameterBlockValueView, TextBox>();

        /// <summary>
        /// Map between simulation logic input items and the radio buttons which are used to display the opposite state
        /// </summary>
        private readonly Dictionary<SimulationLogicInputView, RadioButton> reverseLogicInputMap = 
            new Dictionary<SimulationLogicInputView, RadioButton>();

        /// <summary>
        /// Map between slider control and simulation data input where input max value has been scaled to the actual max speed value
        /// </summary>
        private readonly Dictionary<LabeledSliderControl, SimulationDataInputView> sliderInputMap = 
            new Dictionary<LabeledSliderControl, SimulationDataInputView>();

        /// <summary>
        /// Map between text box control and simulation parameter item
        /// </summary>
        private readonly Dictionary<TextBox, SimulationParameterView> textBoxParameterEditMap = new Dictionary<TextBox, SimulationParameterView>();
        /// <summary>
        /// Finds the read block item behind a text box for the lost-focus and Return key handlers,
        /// which validate the typed text before storing it.
        /// </summary>
        private readonly Dictionary<TextBox, SimulationReadBlockValueView> textBoxReadBlockMap = new Dictionary<TextBox, SimulationReadBlockValueView>();
        /// <summary>
        /// Finds the read parameter block item behind a text box for its lost-focus and Return key
        /// handlers.
        /// </summary>
        private readonly Dictionary<TextBox, SimulationReadParameterBlockValueView> textBoxReadParameterBlockMap = 
            new Dictionary<TextBox, SimulationReadParameterBlockValueView>();

        /// <summary>
        /// Map between text box control and simulation trip code item
        /// </summary>
        private readonly Dictionary<TextBox, SimulationTripCodeView> textBoxTripCodeMap = new Dictionary<TextBox, SimulationTripCodeView>();
        /// <summary>
        /// From a trip code item to its text box. LoadInputTable clears and refills it together
        /// with textBoxTripCodeMap, which holds the opposite direction.
        /// </summary>
        private readonly Dictionary<SimulationTripCodeView, TextBox> tripCodeBlockMap = new Dictionary<SimulationTripCodeView, TextBox>();

        /// <summary>
        /// Map between write parameter block value outputs and their display labels
        /// </summary>
        private readonly Dictionary<SimulationWriteParameterBlockValueView, Label> writeParamOutputMap = 
            new Dictionary<SimulationWriteParameterBlockValueView, Label>();

        /// <summary>
        /// Map between write user parameter block value outputs and their display labels
        /// </summary>
        private readonly Dictionary<SimulationWriteUserParameterBlockValueView, Label> writeUserParamOutputMap = 
            new Dictionary<SimulationWriteUserParameterBlockValueView, Label>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Needs the application resources to define the two table row brushes, because
        /// FindResource throws when a key is missing. No view is set yet, so the grids stay empty
        /// until SimulationView is assigned.
        /// </summary>
        public SimulationControl()
        {
            // InitializeComponent must run first. It creates the named XAML elements
            // (expandButton, the checkboxes and the grids) that the lines below dereference.
            this.InitializeComponent();

            // Both row brushes are looked up once here and reused for every row of every table on
            // each later rebuild.
            this.oddRowBackgroundBrush = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");
            
            this.evenRowBackgroundBrush = null;
            // Rows with an even index get this brush. Data rows start at index 1, so each table's
            // first data row uses the odd brush.
            this.evenRowBackgroundBrush = (Brush)Application.Current.FindResource("tableEvenEntryBackgroundBrush");

            // These handlers are wired once for the life of the control, unlike the per-row
            // handlers that each table rebuild attaches to new controls.
            this.expandButton.Click += this.OnExpandButtonClick;
            // The hex checkbox handlers write straight into SimulationView. They therefore also
            // run when the SimulationView setter syncs the checkbox from a newly assigned view.
            this.hexDisplayCheckBox.Checked += this.OnHexCheckBoxChecked;
            this.hexDisplayCheckBox.Unchecked += this.OnHexCheckBoxUnChecked;

            // The reserve setting flag is read by CleanSimulatorBuffer. When true, input values
            // survive the reset and only outputs are zeroed.
            this.reserveSettingCheckBox.Checked += this.OnReserveSettingCheckBoxChecked;
            this.reserveSettingCheckBox.Unchecked += this.OnReserveSettingCheckBoxUnChecked;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Assigning the view is what populates the control. A null value disables the control and
        /// returns, leaving the grids and maps as they were. A non-null value enables the control,
        /// syncs the hex checkbox and rebuilds every table through CleanSimulatorBuffer.
        /// </summary>
        public SimulationView SimulationView
        {
            get
            {
                return this.simulationView;
            }

            set
            {
                // The field is stored before the null test, so the getter returns null after a
                // null assignment.
                this.simulationView = value;

                if (this.simulationView == null)
                {
                    // A disabled control ignores clicks on its checkboxes. Their handlers write
                    // through SimulationView and would fail with no view set.
                    this.IsEnabled = false;

                    return;
                }

                this.IsEnabled = true;

                // Changing IsChecked raises Checked or Unchecked, whose handlers write the same
                // value back into ShowHexValue. No event is raised when the checkbox already
                // matches.
                this.hexDisplayCheckBox.IsChecked = this.SimulationView.ShowHexValue;
                // Resets values and rebuilds all grids for the new view. Maps left over from a
                // previous view are cleared inside the table loaders.
                this.CleanSimulatorBuffer();
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Sets the simulator status name according to the pause/run state
        /// </summary>
        public void SimulatorStatusName(SimulationStatusEnum status)
        {
            // Paused gives the pause text in orange and Stopped gives the stop text in red.
            // Running, and any other enum value through default, gives the run text in green.
            switch (status)
            {
                case SimulationStatusEnum.Paused:
                    this.simulatorStatus.Content = Strings.plcSimulatorStatusPauseHeaderName;
                    this.simulatorStatus.Foreground = Brushes.Orange;
                    break;
                case SimulationStatusEnum.Stopped:
                    this.simulatorStatus.Content = Strings.plcSimulatorStatusStopHeaderName;
                    this.simulatorStatus.Foreground = Brushes.Red;
                    break;
                case SimulationStatusEnum.Running:
                default:
                    this.simulatorStatus.Content = Strings.plcSimulatorStatusRunHeaderName;
                    this.simulatorStatus.Foreground = Brushes.Green;
                    break;
            }
        }

        /// <summary>
        /// Resets all input and output boxes to their "empty" state
        /// </summary>
        public void CleanSimulatorBuffer()
        {

            // Needs a non-null view: this method, and the loaders it calls, dereference it. When
            // ReserveInputSetting is true the loop is skipped and inputs keep their current
            // values.
            if (!this.SimulationView.ReserveInputSetting)
            {
                // Each input is tested against the view types in turn, and the first match is
                // reset; continue skips the remaining tests. An input of none of these types is
                // left as it is.
                foreach (SimulationInputView simulationInput in this.simulationView.SimulationInputs)
                {
                    var inputItem = simulationInput as SimulationLogicInputView;

                    if (inputItem != null)
                    {
                        inputItem.Value = false;

                        continue;
                    }

                    var numberItem = simulationInput as SimulationDataInputView;

                    if (numberItem != null)
                    {
                        // Data inputs go to their minimum rather than to zero. For example, a
                        // range of -100 to 100 resets to -100, which is also where the rebuilt
                        // slider will start.
                        numberItem.Value = numberItem.MinimumValue;

                        continue;
                    }

                    var buttonStatusItem = simulationInput as SimulationButtonStatusView;

                    if (buttonStatusItem != null)
                    {
                        buttonStatusItem.State = false;

                        continue;
                    }

                    var readBlockItem = simulationInput as SimulationReadBlockValueView;

                    if (readBlockItem != null)
                    {
                        // Convert.ToString(0) gives "0". Read block, read parameter block and trip
                        // code values are strings, so they all reset to that text.
                        readBlockItem.Value = Convert.ToString(0);

                        continue;
                    }
                    
                    var readParameterBlockItem = simulationInput as SimulationReadParameterBlockValueView;

                    if (readParameterBlockItem != null)
                    {
                        readParameterBlockItem.Value = Convert.ToString(0);

                        continue;
                    }

                    var tripCodeItem = simulationInput as SimulationTripCodeView;

                    if (tripCodeItem != null)
                    {
                        tripCodeItem.Value = Convert.ToString(0);
                    }
                }
            }

            // Outputs are zeroed whatever the reserve setting is. Display, write user parameter
            // and write parameter outputs hold strings and get "0"; logic outputs get false and
            // data outputs get 0.
            foreach (SimulationOutputView simulationOutput in this.simulationView.SimulationOutputs)
            {
                var displayValueItem = simulationOutput as SimulationDisplayValueOutputView;

                if (displayValueItem != null)
                {
                    displayValueItem.Value = "0";

                    continue;
                }

                var logicItem = simulationOutput as SimulationLogicOutputView;

                if (logicItem != null)
                {
                    logicItem.Value = false;

                    continue;
                }

                var numberItem = simulationOutput as SimulationDataOutputView;

                if (numberItem != null)
                {
                    numberItem.Value = 0;

                    continue;
                }

                var readUserParamOutputItem = simulationOutput as SimulationWriteUserParameterBlockValueView;

                if (readUserParamOutputItem != null)
                {
                    readUserParamOutputItem.Value = "0";

                    continue;
                }
                
                var readParamOutputItem = simulationOutput as SimulationWriteParameterBlockValueView;

                if (readParamOutputItem != null)
                {
                    readParamOutputItem.Value = "0";
                }
            }

            // The tables are rebuilt after the reset so the new controls take their initial state
            // from the reset values. Rebuilding first would show the old values.
            this.LoadParameterEditTable();
            this.LoadDriveStatusTable();
            this.LoadInputTable();
            this.LoadOutputTable();

            // Reapplies the expand or collapse state, because the parameter grid and its
            // visibility were just rebuilt.
            this.UpdateParameterPanelState();
        }

        /// <summary>
        /// Updates the parameter edit tree to reflect the current parameter values
        /// </summary>
        private void LoadParameterEditTable()
        {
            // The number of children to keep is taken from the grid's column count. The first that
            // many children survive and every later child is removed. RemoveRange needs the grid
            // to hold at least that many children, or the negative count it receives throws.
            int headerColumnCount = this.paramGrid.ColumnDefinitions.Count;

            this.paramGrid.Children.RemoveRange(headerColumnCount, this.paramGrid.Children.Count - headerColumnCount);
            // Every row definition goes, including row 0. A fresh Auto-height row 0 is added below
            // for the header labels.
            this.paramGrid.RowDefinitions.Clear();

            // Cleared so the text box handlers only find boxes from this build.
            this.textBoxParameterEditMap.Clear();

            //Create Header
            var parameterHeaderLabel = new Label { Content = Strings.plcParamNameHeaderName };

            // Three header labels fill row 0, in columns 0 to 2. Each uses the theme's header text
            // and fill brushes, looked up again on every rebuild.
            parameterHeaderLabel.SetValue(Grid.ColumnProperty, 0);
            parameterHeaderLabel.SetValue(Grid.RowProperty, 0);
            parameterHeaderLabel.VerticalAlignment = VerticalAlignment.Center;
            parameterHeaderLabel.Foreground = (Brush)Application.Current.FindResource("tableHeaderTextBrush");
            parameterHeaderLabel.Background = (Brush)Application.Current.FindResource("tableHeaderFillBrush");
            this.paramGrid.Children.Add(parameterHeaderLabel);

            var parameterValueHeaderLabel = new Label { Content = Strings.plcParamValueHeaderName };

            parameterValueHeaderLabel.SetValue(Grid.ColumnProperty, 1);
            parameterValueHeaderLabel.SetValue(Grid.RowProperty, 0);
            parameterValueHeaderLabel.VerticalAlignment = VerticalAlignment.Center;
            parameterValueHeaderLabel.Foreground = (Brush)Application.Current.FindResource("tableHeaderTextBrush");
            parameterValueHeaderLabel.Background = (Brush)Application.Current.FindResource("tableHeaderFillBrush");
            this.paramGrid.Children.Add(parameterValueHeaderLabel);

            var parameterUnitHeaderLabel = new Label { Content = Strings.plcParamUnitHeaderName };

            parameterUnitHeaderLabel.SetValue(Grid.ColumnProperty, 2);
            parameterUnitHeaderLabel.SetValue(Grid.RowProperty, 0);
            parameterUnitHeaderLabel.VerticalAlignment = VerticalAlignment.Center;
            parameterUnitHeaderLabel.Foreground = (Brush)Application.Current.FindResource("tableHeaderTextBrush");
            parameterUnitHeaderLabel.Background = (Brush)Application.Current.FindResource("tableHeaderFillBrush");
            this.paramGrid.Children.Add(parameterUnitHeaderLabel);

            // Row 0 holds the headers, so the data rows that follow start at index 1.
            var rowDefinition = new RowDefinition { Height = GridLength.Auto };
            this.paramGrid.RowDefinitions.Add(rowDefinition);

            int rowIndex = 1;

            foreach (SimulationParameterView simulationParameter in this.simulationView.SimulationParameters)
            {
                // Backgrounds alternate: row 1 gets the odd brush, row 2 the even brush, row 3 the
                // odd brush again, and so on.
                Brush rowBackground = rowIndex % 2 == 0 ? this.evenRowBackgroundBrush : this.oddRowBackgroundBrush;

                rowDefinition = new RowDefinition { Height = GridLength.Auto };
                this.paramGrid.RowDefinitions.Add(rowDefinition);

                // The rectangle spans all three columns and paints the row background. It is added
                // before the label and text box, so it draws beneath them.
                var rectangle = new Rectangle { Fill = rowBackground };
                rectangle.SetValue(Grid.ColumnSpanProperty, 3);
                rectangle.SetValue(Grid.RowProperty, rowIndex);
                this.paramGrid.Children.Add(rectangle);

                var parameterLabel = new Label { Content = simulationParameter.Name };
                parameterLabel.SetValue(Grid.ColumnProperty, 0);
                parameterLabel.SetValue(Grid.RowProperty, rowIndex);
                parameterLabel.VerticalAlignment = VerticalAlignment.Center;
                this.paramGrid.Children.Add(parameterLabel);

                var parameterTextBox = new TextBox { VerticalAlignment = VerticalAlignment.Center };
                parameterTextBox.SetValue(Grid.ColumnProperty, 1);
                parameterTextBox.SetValue(Grid.RowProperty, rowIndex);
                this.paramGrid.Children.Add(parameterTextBox);

                // Binds the box text to the parameter's Value using the current culture, so 2.5
                // shows as "2,5" in a culture with a comma decimal separator. The LostFocus and
                // KeyDown handlers attached below also write Value directly.
                var binding = new Binding("Value") { Source = simulationParameter, ConverterCulture = CultureInfo.CurrentCulture };
                parameterTextBox.SetBinding(TextBox.TextProperty, binding);

                parameterTextBox.LostFocus += this.OnParamValueTextBoxLostFocus;
                parameterTextBox.KeyDown += this.OnParamValueTextBoxKeyDown;

                // Registers the box so the two handlers can find their parameter from the event
                // sender.
                this.textBoxParameterEditMap.Add(parameterTextBox, simulationParameter);

                var unitLabel = new Label();
                unitLabel.SetValue(Grid.ColumnProperty, 2);
                unitLabel.SetValue(Grid.RowProperty, rowIndex);
                unitLabel.VerticalAlignment = VerticalAlignment.Center;
                // The unit is bound rather than copied. The label therefore follows later changes
                // to Unit if the item raises property change notifications.
                var unitbinding = new Binding("Unit") { Source = simulationParameter };
                unitLabel.SetBinding(Label.ContentProperty, unitbinding);

                this.paramGrid.Children.Add(unitLabel);

                // After the loop, rowIndex is one past the last row used.
                rowIndex++;
            }
        }

        /// <summary>
        /// Updates the drive status table to reflect the current simulation drive status values
        /// </summary>
        private void LoadDriveStatusTable()
        {
            // With a view that turns drive statuses off, the grid is collapsed and left untouched.
            // With no view at all, the grid is shown with only its header row and splitters.
            if (this.simulationView != null && !this.simulationView.ShowDriveStatus)
            {
                this.driveStatusGrid.Visibility = Visibility.Collapsed;

                return;
            }

            this.driveStatusGrid.Visibility = Visibility.Visible;

            // Same clearing rule as the other grids: as many leading children as there are columns
            // are kept.
            int headerColumnCount = this.driveStatusGrid.ColumnDefinitions.Count;

            this.driveStatusGrid.Children.RemoveRange(
                headerColumnCount, 
                this.driveStatusGrid.Children.Count - headerColumnCount);
            
            this.driveStatusGrid.RowDefinitions.Clear();

            var rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            this.driveStatusGrid.RowDefinitions.Add(rowDefinition);

            int rowIndex = 1;

            // Cleared before the null test so that a rebuild with no view also drops the old
            // buttons.
            this.radioButtonDriveStatusMap.Clear();

            if (this.simulationView != null)
            {
                foreach (SimulationDriveStatusView simulationDriveStatus in this.simulationView.SimulationDriveStatusFunctions)
                {
                    Brush rowBackground = rowIndex % 2 == 0 ? this.evenRowBackgroundBrush : this.oddRowBackgroundBrush;

                    rowDefinition = new RowDefinition();
                    rowDefinition.Height = GridLength.Auto;
                    this.driveStatusGrid.RowDefinitions.Add(rowDefinition);

                    var rectangle = new Rectangle();
                    rectangle.Fill = rowBackground;
                    rectangle.SetValue(Grid.ColumnSpanProperty, 3);
                    rectangle.SetValue(Grid.RowProperty, rowIndex);
                    this.driveStatusGrid.Children.Add(rectangle);

                    var parameterLabel = new Label();
                    parameterLabel.Content = simulationDriveStatus.Name;
                    parameterLabel.SetValue(Grid.ColumnProperty, 0);
                    parameterLabel.SetValue(Grid.RowProperty, rowIndex);
                    parameterLabel.VerticalAlignment = VerticalAlignment.Center;
                    this.driveStatusGrid.Children.Add(parameterLabel);

                    // Despite its name, this is a two-column Grid. The true button stays in column
                    // 0 and the false button goes to column 1. Both have the same parent, so WPF
                    // groups them, and checking one unchecks the other.
                    var stackPanel = new Grid();

                    stackPanel.ColumnDefinitions.Add(new ColumnDefinition());
                    stackPanel.ColumnDefinitions.Add(new ColumnDefinition());

                    stackPanel.SetValue(Grid.ColumnProperty, 1);
                    stackPanel.SetValue(Grid.RowProperty, rowIndex);
                    stackPanel.VerticalAlignment = VerticalAlignment.Center;

                    var trueRadioButton = new RadioButton();
                    trueRadioButton.Content = simulationDriveStatus.ValueTrueLabel;
                    // The checked states are set before the handlers are attached further down, so
                    // building the row does not write to the item.
                    trueRadioButton.IsChecked = simulationDriveStatus.State;
                    trueRadioButton.Margin = new Thickness(0, 0, 10, 0);
                    stackPanel.Children.Add(trueRadioButton);

                    var falseRadioButton = new RadioButton();
                    falseRadioButton.Content = simulationDriveStatus.ValueFalseLabel;
                    falseRadioButton.IsChecked = !simulationDriveStatus.State;
                    falseRadioButton.SetValue(Grid.ColumnProperty, 1);
                    stackPanel.Children.Add(falseRadioButton);

                    this.driveStatusGrid.Children.Add(stackPanel);
                    this.radioButtonDriveStatusMap.Add(trueRadioButton, simulationDriveStatus);
                    // Writes the true button's checked state back into State. The button was just
                    // set from State, so the item and the row agree when the row first shows.
                    this.radioButtonDriveStatusMap[trueRadioButton].State = trueRadioButton.IsChecked == true;

                    // Only the true button is watched. Because the pair is grouped, clicking the
                    // false button unchecks the true one, which raises Unchecked and stores false.
                    trueRadioButton.Checked += this.OnDriveStatusRadioButtonCheckChanged;
                    trueRadioButton.Unchecked += this.OnDriveStatusRadioButtonCheckChanged;

                    rowIndex++;
                }
            }

            // Adds one splitter per column except the last, each spanning every row built. With
            // three columns and four statuses, rowIndex ends at 5, so two splitters in columns 0
            // and 1 span rows 0 to 4.
            for (int i = 0; i < headerColumnCount - 1; i++)
            {
                var gridSplitter = new GridSplitter();
                gridSplitter.SetValue(Grid.RowSpanProperty, rowIndex);
                gridSplitter.SetValue(Grid.ColumnProperty, i);
                gridSplitter.Width = 5;
                gridSplitter.Opacity = 0.2;
                this.driveStatusGrid.Children.Add(gridSplitter);
            }
        }

        /// <summary>
        /// Updates the input tree to reflect the current input values
        /// </summary>
        private void LoadInputTable()
        {
            // Same clearing rule: the leading children, as many as there are columns, stay and all
            // rows are dropped.
            int headerColumnCount = this.inputGrid.ColumnDefinitions.Count;

            this.inputGrid.Children.RemoveRange(headerColumnCount, this.inputGrid.Children.Count - headerColumnCount);
            this.inputGrid.RowDefinitions.Clear();

            var rowDefinition = new RowDefinition { Height = GridLength.Auto };
            this.inputGrid.RowDefinitions.Add(rowDefinition);

            int rowIndex = 1;

            // All input maps are cleared together because the rebuild creates new controls.
            // Entries for the old controls would point at elements no longer in the grid.
            this.radioButtonInputMap.Clear();
            this.logicInputMap.Clear();
            this.reverseLogicInputMap.Clear();
            this.sliderInputMap.Clear();
            this.dataInputMap.Clear();
            this.radioButtonButtonStatusMap.Clear();
            this.textBoxReadBlockMap.Clear();
            this.textBoxReadParameterBlockMap.Clear();
            this.readParameterBlockMap.Clear();
            this.readBlockMap.Clear();
            this.textBoxTripCodeMap.Clear();
            this.tripCodeBlockMap.Clear();

            foreach (SimulationInputView simulationInput in this.simulationView.SimulationInputs)
            {
                Brush rowBackground = rowIndex % 2 == 0 ? this.evenRowBackgroundBrush : this.oddRowBackgroundBrush;

                rowDefinition = new RowDefinition { Height = GridLength.Auto };
                this.inputGrid.RowDefinitions.Add(rowDefinition);

                var rectangle = new Rectangle { Fill = rowBackground };
                rectangle.SetValue(Grid.ColumnSpanProperty, 3);
                rectangle.SetValue(Grid.RowProperty, rowIndex);
                this.inputGrid.Children.Add(rectangle);

                var inputNameLabel = new Label { Content = simulationInput.Name };
                inputNameLabel.SetValue(Grid.ColumnProperty, 0);
                inputNameLabel.SetValue(Grid.RowProperty, rowIndex);
                inputNameLabel.VerticalAlignment = VerticalAlignment.Center;
                this.inputGrid.Children.Add(inputNameLabel);

                // All six casts are taken up front, and the if chain below uses the first non-null
                // one in this order. An input matching none of them gets a background and name
                // label but no editor.
                var logicInput = simulationInput as SimulationLogicInputView;
                var dataInput = simulationInput as SimulationDataInputView;
                var buttonStatusInput = simulationInput as SimulationButtonStatusView;
                var readBlock = simulationInput as SimulationReadBlockValueView;
                var readParameterBlock = simulationInput as SimulationReadParameterBlockValueView;
                var tripCodeInput = simulationInput as SimulationTripCodeView;

                if (logicInput != null)
                {
                    // Each logic input pair sits in its own StackPanel. WPF groups radio buttons
                    // by parent, so each pair stays independent of the others.
                    var stackPanel = new StackPanel();
                    stackPanel.Orientation = Orientation.Horizontal;
                    stackPanel.SetValue(Grid.ColumnProperty, 1);
                    stackPanel.SetValue(Grid.RowProperty, rowIndex);
                    stackPanel.VerticalAlignment = VerticalAlignment.Center;

                    var trueRadioButton = new RadioButton();
                    trueRadioButton.Content = Strings.plcValueTrue;
                    trueRadioButton.IsChecked = logicInput.Value;
                    trueRadioButton.Margin = new Thickness(0, 0, 10, 0);
                    stackPanel.Children.Add(trueRadioButton);

                    var falseRadioButton = new RadioButton();
                    falseRadioButton.Content = Strings.plcValueFalse;
                    falseRadioButton.IsChecked = !logicInput.Value;
                    stackPanel.Children.Add(falseRadioButton);

                    this.inputGrid.Children.Add(stackPanel);
                    // A logic input is recorded three ways. The true button maps to the item for
                    // user clicks. The item maps to its true button and to its false button, so
                    // OnLogicOutputValueChanged can set both buttons of a same-named input.
                    this.radioButtonInputMap.Add(trueRadioButton, logicInput);
                    this.logicInputMap.Add(logicInput, trueRadioButton);
                    this.reverseLogicInputMap.Add(logicInput, falseRadioButton);

                    // Attached after IsChecked is set, so the initial state does not fire the
                    // handler.
                    trueRadioButton.Checked += this.OnInputRadioButtonCheckChanged;
                    trueRadioButton.Unchecked += this.OnInputRadioButtonCheckChanged;
                }
                else if (dataInput != null)
                {
                    var stackPanel = new StackPanel();
                    stackPanel.SetValue(Grid.ColumnProperty, 1);
                    stackPanel.SetValue(Grid.RowProperty, rowIndex);
                    stackPanel.Orientation = Orientation.Vertical;

                    // In either branch the slider takes its minimum, maximum, decimal places and
                    // starting value from the data input.
                    var slider = new LabeledSliderControl();

                    if (dataInput.ShowAsSpeed)
                    {
                        slider.Minimum = dataInput.MinimumValue;
                        slider.Maximum = dataInput.MaximumValue;
                        slider.DecimalPlaces = dataInput.DecimalPlaces;
                        slider.Value = dataInput.Value;
                    }
                    else
                    {
                        slider.Minimum = dataInput.MinimumValue;
                        slider.Maximum = dataInput.MaximumValue;
                        slider.DecimalPlaces = dataInput.DecimalPlaces;
                        slider.Value = dataInput.Value;
                    }

                    stackPanel.Children.Add(slider);
                    this.inputGrid.Children.Add(stackPanel);
                    // The slider is mapped both ways. Slider to item serves user moves; item to
                    // slider lets OnDataOutputValueChanged move the slider of a same-named input.
                    this.sliderInputMap.Add(slider, dataInput);
                    this.dataInputMap.Add(dataInput, slider);

                    // LabeledSliderControl's ValueChanged passes the control and the new double
                    // value, which OnSliderValueChanged stores into the item.
                    slider.ValueChanged += this.OnSliderValueChanged;
                }
                else if (buttonStatusInput != null)
                {
                    var stackPanel = new StackPanel();
                    stackPanel.Orientation = Orientation.Horizontal;
                    stackPanel.SetValue(Grid.ColumnProperty, 1);
                    stackPanel.SetValue(Grid.RowProperty, rowIndex);
                    stackPanel.VerticalAlignment = VerticalAlignment.Center;

                    var trueRadioButton = new RadioButton();
                    trueRadioButton.Content = Strings.plcValueTrue;
                    // Button status rows follow the logic input pattern. Only the
                    // true-button-to-item direction is recorded, as no output handler here updates
                    // these rows.
                    trueRadioButton.IsChecked = buttonStatusInput.State;
                    trueRadioButton.Margin = new Thickness(0, 0, 10, 0);
                    stackPanel.Children.Add(trueRadioButton);

                    var falseRadioButton = new RadioButton();
                    falseRadioButton.Content = Strings.plcValueFalse;
                    falseRadioButton.IsChecked = !buttonStatusInput.State;
                    stackPanel.Children.Add(falseRadioButton);

                    this.inputGrid.Children.Add(stackPanel);
                    this.radioButtonButtonStatusMap.Add(trueRadioButton, buttonStatusInput);

                    trueRadioButton.Checked += this.OnButtonStatusRadioButtonCheckChanged;
                    trueRadioButton.Unchecked += this.OnButtonStatusRadioButtonCheckChanged;
                }
                else if (readBlock != null)
                {
                    var textBox = new TextBox();
                    // The read block box starts with the item's string and is mapped both ways.
                    // Typed text reaches the item only after the lost-focus or Return handler
                    // validates it.
                    textBox.Text = readBlock.Value;
                    textBox.VerticalAlignment = VerticalAlignment.Center;
                    textBox.SetValue(Grid.ColumnProperty, 1);
                    textBox.SetValue(Grid.RowProperty, rowIndex);
                    this.inputGrid.Children.Add(textBox);
                    this.textBoxReadBlockMap.Add(textBox, readBlock);
                    this.readBlockMap.Add(readBlock, textBox);

                    textBox.LostFocus += this.OnReadBlockTextBoxLostFocus;
                    textBox.KeyDown += this.OnReadBlockTextBoxKeyDown;
                }
                else if (readParameterBlock != null)
                {
                    var textBox = new TextBox();
                    // Read parameter block boxes follow the same pattern.
                    // OnWriteParamOutputChanged later finds them through readParameterBlockMap.
                    textBox.Text = readParameterBlock.Value;
                    textBox.VerticalAlignment = VerticalAlignment.Center;
                    textBox.SetValue(Grid.ColumnProperty, 1);
                    textBox.SetValue(Grid.RowProperty, rowIndex);
                    this.inputGrid.Children.Add(textBox);
                    this.textBoxReadParameterBlockMap.Add(textBox, readParameterBlock);
                    this.readParameterBlockMap.Add(readParameterBlock, textBox);

                    textBox.LostFocus += this.OnReadParameterBlockTextBoxLostFocus;
                    textBox.KeyDown += this.OnReadParameterBlockTextBoxKeyDown;
                }
                else if (tripCodeInput != null)
                {
                    var textBox = new TextBox();
                    // Trip code rows use the same text box pattern, mapped both ways, and are
                    // validated by their own lost-focus and Return handlers.
                    textBox.Text = tripCodeInput.Value;
                    textBox.VerticalAlignment = VerticalAlignment.Center;
                    textBox.SetValue(Grid.ColumnProperty, 1);
                    textBox.SetValue(Grid.RowProperty, rowIndex);
                    this.inputGrid.Children.Add(textBox);
                    this.textBoxTripCodeMap.Add(textBox, tripCodeInput);
                    this.tripCodeBlockMap.Add(tripCodeInput, textBox);

                    textBox.LostFocus += this.OnTripCodeTextBoxLostFocus;
                    textBox.KeyDown += this.OnTripCodeTextBoxKeyDown;
                }

                // Incremented for every input, including ones with no editor, so row positions and
                // alternating colours stay aligned.
                rowIndex++;
            }

            // One splitter per column except the last, each spanning the header row and all input
            // rows.
            for (int i = 0; i < headerColumnCount - 1; i++)
            {
                var gridSplitter = new GridSplitter();
                gridSplitter.SetValue(Grid.RowSpanProperty, rowIndex);
                gridSplitter.SetValue(Grid.ColumnProperty, i);
                gridSplitter.Width = 5;
                gridSplitter.Opacity = 0.2;
                this.inputGrid.Children.Add(gridSplitter);
            }
        }

        /// <summary>
        /// Updates the output tree to reflect the current output values
        /// </summary>
        private void LoadOutputTable()
        {
            // Same clearing rule as the other grids: leading header children kept, everything
            // after them and all rows removed.
            int headerColumnCount = this.outputGrid.ColumnDefinitions.Count;
            this.outputGrid.Children.RemoveRange(headerColumnCount, this.outputGrid.Children.Count - headerColumnCount);
            this.outputGrid.RowDefinitions.Clear();

            var rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            this.outputGrid.RowDefinitions.Add(rowDefinition);

            int rowIndex = 1;

            // Handlers are detached from the previous build's output items before the maps are
            // cleared. Without this, items from an earlier build or an earlier view would keep
            // raising events into this control.
            foreach (SimulationLogicOutputView item in this.logicOutputMap.Keys)
            {
                item.ValueChanged -= this.OnLogicOutputValueChanged;
            }

            foreach (SimulationDataOutputView item in this.dataOutputMap.Keys)
            {
                item.ValueChanged -= this.OnDataOutputValueChanged;
            }

            foreach (SimulationWriteParameterBlockValueView item in this.writeParamOutputMap.Keys)
            {
                item.ValueChanged -= this.OnWriteParamOutputChanged;
            }

            foreach (SimulationWriteUserParameterBlockValueView item in this.writeUserParamOutputMap.Keys)
            {
                item.ValueChanged -= this.OnWriteUserParamOutputChanged;
            }

            foreach (SimulationDisplayValueOutputView item in this.displayValueOutputMap.Keys)
            {
                item.ValueChanged -= this.OnDisplayValueOutputChanged;
            }

            // Description handlers are tracked in their own map, because every display value
            // output is subscribed to DescriptionChanged as well as ValueChanged.
            foreach (SimulationDisplayValueOutputView item in this.displayDescriptionOutputMap.Keys)
            {
                item.DescriptionChanged -= this.OnDisplayDescriptionChanged;
            }

            this.logicOutputMap.Clear();
            this.dataOutputMap.Clear();
            this.writeParamOutputMap.Clear();
            this.writeUserParamOutputMap.Clear();
            this.displayValueOutputMap.Clear();
            this.displayDescriptionOutputMap.Clear();

            // Output rows have no rectangle. Instead, each row's background brush is set directly
            // on its two labels.
            foreach (SimulationOutputView simulationOutput in this.simulationView.SimulationOutputs)
            {
                Brush rowBackground = rowIndex % 2 == 0 ? this.evenRowBackgroundBrush : this.oddRowBackgroundBrush;

                rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
                this.outputGrid.RowDefinitions.Add(rowDefinition);

                var outputNameLabel = new Label();

                // Display value outputs show their Description in the first column instead of
                // Name. They subscribe to DescriptionChanged so later changes reach the label.
                var displayTypeOutput = simulationOutput as SimulationDisplayValueOutputView;

                if (displayTypeOutput != null)
                {
                    outputNameLabel.Content = displayTypeOutput.Description;
                    this.displayDescriptionOutputMap.Add(displayTypeOutput, outputNameLabel);
                    displayTypeOutput.DescriptionChanged += this.OnDisplayDescriptionChanged;
                }
                else
                {
                    outputNameLabel.Content = simulationOutput.Name;
                }

                outputNameLabel.SetValue(Grid.ColumnProperty, 0);
                outputNameLabel.SetValue(Grid.RowProperty, rowIndex);
                outputNameLabel.Background = rowBackground;
                outputNameLabel.VerticalAlignment = VerticalAlignment.Center;
                this.outputGrid.Children.Add(outputNameLabel);

                // One value label per output. The first matching type in the chain below sets its
                // content and map entry; an output of none of these types gets an empty label.
                var outputValue = new Label();

                var logicOutputItem = simulationOutput as SimulationLogicOutputView;
                var numberOutputItem = simulationOutput as SimulationDataOutputView;
                var displayValueItem = simulationOutput as SimulationDisplayValueOutputView;
                var readUserParamOutputItem = simulationOutput as SimulationWriteUserParameterBlockValueView;
                var readParamOutputItem = simulationOutput as SimulationWriteParameterBlockValueView;

                if (logicOutputItem != null)
                {
                    // Content gets the bool itself, which WPF renders as True or False. This
                    // matches the value.ToString() text used by later updates.
                    outputValue.Content = logicOutputItem.Value;
                    this.logicOutputMap.Add(logicOutputItem, outputValue);
                    logicOutputItem.ValueChanged += this.OnLogicOutputValueChanged;
                }
                else if (numberOutputItem != null)
                {
                    string percent = string.Empty;

                    if (numberOutputItem.ShowAsPercent)
                    {
                        // With ShowAsPercent, the raw value is divided by 4096, rounded to three
                        // decimals and multiplied by 100. For example, 2048 gives 0.5 and "
                        // (50%)", and 1000 gives 0.244, about " (24.4%)".
                        percent = " ("
                            + Convert.ToString(
                                Math.Round(numberOutputItem.Value / 4096, 3) * 100, 
                                CultureInfo.InvariantCulture)
                            + "%)";
                    }
                    else if (numberOutputItem.ShowAsSpeed)
                    {
                        // ShowAsSpeed is used only when ShowAsPercent is false, and divides by the
                        // view's InternalMaxSpeedValue instead. For example, 750 against 1500
                        // gives 0.5 and " (50%)".
                        if (this.simulationView != null)
                        {
                            percent = " ("
                                + Convert.ToString(
                                    Math.Round(numberOutputItem.Value / this.simulationView.InternalMaxSpeedValue, 3) * 100, 
                                    CultureInfo.InvariantCulture)
                                + "%)";
                        }
                    }

                    // The initial text is the number followed by any suffix; for example, 2048
                    // with ShowAsPercent shows "2048 (50%)".
                    outputValue.Content = numberOutputItem.Value + percent;
                    this.dataOutputMap.Add(numberOutputItem, outputValue);
                    numberOutputItem.ValueChanged += this.OnDataOutputValueChanged;
                }
                else if (displayValueItem != null)
                {
                    outputValue.Content = displayValueItem.Value;
                    this.displayValueOutputMap.Add(displayValueItem, outputValue);
                    displayValueItem.ValueChanged += this.OnDisplayValueOutputChanged;
                }
                else if (readUserParamOutputItem != null)
                {
                    // Write user parameter and write parameter outputs each get their own label
                    // map. Their change handlers also copy values into same-named read inputs.
                    outputValue.Content = readUserParamOutputItem.Value;
                    this.writeUserParamOutputMap.Add(readUserParamOutputItem, outputValue);
                    readUserParamOutputItem.ValueChanged += this.OnWriteUserParamOutputChanged;
                }
                else if (readParamOutputItem != null)
                {
                    outputValue.Content = readParamOutputItem.Value;
                    this.writeParamOutputMap.Add(readParamOutputItem, outputValue);
                    readParamOutputItem.ValueChanged += this.OnWriteParamOutputChanged;
                }

                outputValue.SetValue(Grid.ColumnProperty, 1);
                outputValue.SetValue(Grid.RowProperty, rowIndex);
                outputValue.Background = rowBackground;
                outputValue.VerticalAlignment = VerticalAlignment.Center;
                this.outputGrid.Children.Add(outputValue);

                rowIndex++;
            }

            // Splitters for the output grid, one per column except the last, spanning the header
            // row and every output row.
            for (int i = 0; i < headerColumnCount - 1; i++)
            {
                var gridSplitter = new GridSplitter();
                gridSplitter.SetValue(Grid.RowSpanProperty, rowIndex);
                gridSplitter.SetValue(Grid.ColumnProperty, i);
                gridSplitter.Width = 5;
                gridSplitter.Opacity = 0.2;
                this.outputGrid.Children.Add(gridSplitter);
            }
        }

        /// <summary>
        /// Called when the expand button state changes
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnExpandButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // isExpanded starts false, so the first click expands the parameter panel and the next
            // click collapses it.
            this.isExpanded = !this.isExpanded;

            this.UpdateParameterPanelState();
        }

        /// <summary>
        /// Called when the hex value display checkbox is checked
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnHexCheckBoxChecked(object sender, RoutedEventArgs eventArguments)
        {
            // Writes the flag straight to the view. This runs on user clicks and also when the
            // SimulationView setter syncs the checkbox.
            this.SimulationView.ShowHexValue = true;
        }

        /// <summary>
        /// Called when the hex value display checkbox is unchecked
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnHexCheckBoxUnChecked(object sender, RoutedEventArgs eventArguments)
        {
            this.SimulationView.ShowHexValue = false;
        }

        /// <summary>
        /// Called when the reserve input setting checkbox is checked
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnReserveSettingCheckBoxChecked(object sender, RoutedEventArgs eventArguments)
        {
            // In this class the flag matters in CleanSimulatorBuffer, where true keeps input
            // values through the next reset.
            this.SimulationView.ReserveInputSetting = true;
        }

        /// <summary>
        /// Called when the reserve input setting checkbox is unchecked
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnReserveSettingCheckBoxUnChecked(object sender, RoutedEventArgs eventArguments)
        {
            this.SimulationView.ReserveInputSetting = false;
        }

        /// <summary>
        /// Updates the visibility of the parameter panel
        /// </summary>
        private void UpdateParameterPanelState()
        {
            // Expanded shows the parameter grid and hides its header grid; collapsed does the
            // reverse. The button text reads "Down" when expanded and "Up" when collapsed.
            if (this.isExpanded)
            {
                this.paramGrid.Visibility = Visibility.Visible;
                this.paramHeaderGrid.Visibility = Visibility.Collapsed;
                this.expandButton.Content = "Down";
            }
            else
            {
                this.paramGrid.Visibility = Visibility.Collapsed;
                this.paramHeaderGrid.Visibility = Visibility.Visible;
                this.expandButton.Content = "Up";
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Called when the state of a radio button input with a checkbox display changes
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnInputRadioButtonCheckChanged(object sender, RoutedEventArgs eventArguments)
        {
            // The sender is a true button, the only kind given this handler. Checked stores true;
            // Unchecked, which comes from selecting the false button of the pair, stores false.
            var radioButton = (RadioButton)sender;
            this.radioButtonInputMap[radioButton].Value = radioButton.IsChecked == true;
        }

        /// <summary>
        /// Called when the value of a slider input changes
        /// </summary>
        /// <param name="control">The control which raised the event</param>
        /// <param name="value">The new value for the input</param>
        private void OnSliderValueChanged(LabeledSliderControl control, double value)
        {
            // Writes the user's slider value into the mapped data input. A slider missing from the
            // map makes the indexer throw KeyNotFoundException.
            this.sliderInputMap[control].Value = value;
        }

        /// <summary>
        /// Called when the state of a radio button for a drive status input changes
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnDriveStatusRadioButtonCheckChanged(object sender, RoutedEventArgs eventArguments)
        {
            var radioButton = (RadioButton)sender;
            // Stores the true button's checked state into the drive-status item. Selecting the
            // false button arrives here as Unchecked.
            this.radioButtonDriveStatusMap[radioButton].State = radioButton.IsChecked == true;
        }

        /// <summary>
        /// Called when the state of a radio button for a button status changes
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnButtonStatusRadioButtonCheckChanged(object sender, RoutedEventArgs eventArguments)
        {
            var radioButton = (RadioButton)sender;
            // Stores the true button's checked state into the button-status item, just as the
            // drive-status handler does.
            this.radioButtonButtonStatusMap[radioButton].State = radioButton.IsChecked == true;
        }

        /// <summary>
        /// Called when the user tabs or switches out of a read block value text box
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnReadBlockTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
        {
            // Any exception inside, including a map lookup miss, is caught and ignored. Depending
            // on where it happens, the typed text may stay in the box.
            try
            {
                var textbox = (TextBox)sender;

                int errorType;
                double[] validValues;

                // IsValueValid decides. Error type 1 shows a general invalid message and type 2
                // shows the range from validValues[0] and validValues[1]; any other error type
                // rejects silently.
                if (this.textBoxReadBlockMap[textbox].IsValueValid(textbox.Text, out errorType, out validValues))
                {
                    this.textBoxReadBlockMap[textbox].Value = textbox.Text;
                }
                else
                {
                    if (errorType == 1)
                    {
                        MainWindow.ShowErrorMessage(
                            Strings.parameterInvalidError,
                            Strings.parameterRangeErrorHeader);
                    }
                    else if (errorType == 2)
                    {
                        // For example, a valid range of 0 to 100 fills the two placeholders of the
                        // range message with 0 and 100.
                        MainWindow.ShowErrorMessage(
                            string.Format(Strings.parameterValidRangeError, validValues[0], validValues[1]),
                            Strings.parameterRangeErrorHeader);
                    }
                }

                // Runs whether or not the value was accepted. After a valid entry the box shows
                // the stored value; after an invalid one the typed text is replaced by the
                // previous value.
                textbox.Text = this.textBoxReadBlockMap[textbox].Value;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called when the user presses a key in a read block value text box
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnReadBlockTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            // Applies the same validation and messages as the lost-focus handler when the user
            // presses Return. This path has no try/catch, so exceptions reach the caller.
            var textbox = (TextBox)sender;

            // Only Return triggers validation; every other key is left to normal text editing.
            if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
            {
                int errorType;
                double[] validValues;

                if (this.textBoxReadBlockMap[textbox].IsValueValid(textbox.Text, out errorType, out validValues))
                {
                    this.textBoxReadBlockMap[textbox].Value = textbox.Text;
                }
                else
                {
                    if (errorType == 1)
                    {
                        MainWindow.ShowErrorMessage(
                            Strings.parameterInvalidError,
                            Strings.parameterRangeErrorHeader);
                    }
                    else if (errorType == 2)
                    {
                        MainWindow.ShowErrorMessage(
                            string.Format(Strings.parameterValidRangeError, validValues[0], validValues[1]),
                            Strings.parameterRangeErrorHeader);
                    }
                }

                // Refreshes the box from the item, showing the accepted value or restoring the
                // previous one.
                textbox.Text = this.textBoxReadBlockMap[textbox].Value;
            }
        }

        /// <summary>
        /// Called when the user tabs or switches out of a text box for parameter value entry
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnParamValueTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
        {
            var textbox = (TextBox)sender;

            try
            {
                double newValue = Convert.ToDouble(textbox.Text);

                // Out-of-range entries are not stored. The text is replaced with the limit in
                // invariant culture; for example, with MaxValue 100, an entry of 150 becomes
                // "100".
                if (newValue > this.textBoxParameterEditMap[textbox].MaxValue)
                {
                    textbox.Text = Convert.ToString(
                        this.textBoxParameterEditMap[textbox].MaxValue, 
                        CultureInfo.InvariantCulture);
                }
                else if (newValue < this.textBoxParameterEditMap[textbox].MinValue)
                {
                    textbox.Text = Convert.ToString(
                        this.textBoxParameterEditMap[textbox].MinValue, 
                        CultureInfo.InvariantCulture);
                }
                else
                {
                    // Only an in-range value reaches Value on this path, stored as parsed and not
                    // rounded.
                    this.textBoxParameterEditMap[textbox].Value = newValue;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called when the user presses a key in a text box for parameter value entry
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnParamValueTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            // Applies Return key entry, which rounds to one decimal. This path does not compare
            // the value with MinValue or MaxValue.
            var textbox = (TextBox)sender;

            // Only Return triggers parsing; other keys are ignored by this handler.
            if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
            {
                try
                {
                    double parameterValue = Convert.ToDouble(textbox.Text);

                    // Fix minor issue with entering values with infinite precision, i.e. 3.3
                    parameterValue = Math.Round(parameterValue, 1);
                    // Writes the rounded number back in the current culture so the box shows what
                    // is stored. For example, "3.14159" becomes 3.1 in a culture that uses a
                    // point.
                    textbox.Text = parameterValue.ToString(CultureInfo.CurrentCulture);
                    this.textBoxParameterEditMap[textbox].Value = parameterValue;
                }
                catch
                {
                    // A parse failure, or any other exception in the try block, shows an error.
                    // The box is then restored from the parameter's current value.
                    MainWindow.ShowErrorMessage(
                        Strings.incorrectValueError,
                        Strings.incorrectValueErrorHeader);
                    textbox.Text = this.textBoxParameterEditMap[textbox].Value.ToString(CultureInfo.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Called when the user tabs or switches out of a read parameter block value text box
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnReadParameterBlockTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
        {
            // Like the read block handler, but the valid range comes back as int[]. The text is
            // restored only for error types 1 and 2, and a valid entry leaves the typed text in
            // place.
            var textbox = (TextBox)sender;

            try
            {
                int errorType;
                int[] validValues;

                // Stores the text unchanged when valid. Otherwise the error type picks the
                // message, and the text is reset only in those two branches.
                if (this.textBoxReadParameterBlockMap[textbox].IsValueValid(textbox.Text, out errorType, out validValues))
                {
                    this.textBoxReadParameterBlockMap[textbox].Value = textbox.Text;
                }
                else
                {
                    if (errorType == 1)
                    {
                        MainWindow.ShowErrorMessage(
                            Strings.parameterInvalidError,
                            Strings.parameterRangeErrorHeader);
                        // Reverts the box to the last accepted value after the general invalid
                        // message.
                        textbox.Text = this.textBoxReadParameterBlockMap[textbox].Value;
                    }
                    else if (errorType == 2)
                    {
                        MainWindow.ShowErrorMessage(
                            string.Format(Strings.parameterValidRangeError, validValues[0], validValues[1]),
                            Strings.parameterRangeErrorHeader);
                        textbox.Text = this.textBoxReadParameterBlockMap[textbox].Value;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called when the user presses a key in a read parameter block value text box
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="eventArguments">Details of the event</param>
        private void OnReadParameterBlockTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            // Applies the read parameter block rules when Return is pressed: the same messages and
            // the same reset only on error types 1 and 2, without a try/catch.
            var textbox = (TextBox)sender;

            if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
            {
                int errorType;
                int[] validValues;

                if (this.textBoxReadParameterBlockMap[textbox].IsValueValid(textbox.Text, out errorType, out validValues))
                {
                    this.textBoxReadParameterBlockMap[textbox].Value = textbox.Text;
                }
                else
                {
                    if (errorType == 1)
                    {
                        MainWindow.ShowErrorMessage(
                            Strings.parameterInvalidError,
                            Strings.parameterRangeErrorHeader);
                        textbox.Text = this.textBoxReadParameterBlockMap[textbox].Value;
                    }
                    else if (errorType == 2)
                    {
                        MainWindow.ShowErrorMessage(
                            string.Format(Strings.parameterValidRangeError, validValues[0], validValues[1]),
                            Strings.parameterRangeErrorHeader);
                        textbox.Text = this.textBoxReadParameterBlockMap[textbox].Value;
                    }
                }
            }
        }

        /// <summary>
        /// Validates a trip code entry when the box loses focus. Valid text is stored, error type 1
        /// or 2 shows a message, and the box is then refreshed from the item either way. Exceptions
        /// are caught and ignored.
        /// </summary>
        private void OnTripCodeTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
        {
            try
            {
                var textbox = (TextBox)sender;

                int errorType;
                int[] validValues;

                if (this.textBoxTripCodeMap[textbox].IsValueValid(textbox.Text, out errorType, out validValues))
                {
                    this.textBoxTripCodeMap[textbox].Value = textbox.Text;
                }
                else
                {
                    if (errorType == 1)
                    {
                        MainWindow.ShowErrorMessage(
                            Strings.parameterInvalidError,
                            Strings.parameterRangeErrorHeader);
                    }
                    else if (errorType == 2)
                    {
                        MainWindow.ShowErrorMessage(
                            string.Format(Strings.parameterValidRangeError, validValues[0], validValues[1]),
                            Strings.parameterRangeErrorHeader);
                    }
                }

                // Shows the accepted value after a valid entry, or the previous value after a
                // rejected one.
                textbox.Text = this.textBoxTripCodeMap[textbox].Value;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the trip code rules when Return is pressed, then refreshes the box from the
        /// item. Exceptions are not caught here.
        /// </summary>
        private void OnTripCodeTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            var textbox = (TextBox)sender;

            if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
            {
                int errorType;
                int[] validValues;

                if (this.textBoxTripCodeMap[textbox].IsValueValid(textbox.Text, out errorType, out validValues))
                {
                    this.textBoxTripCodeMap[textbox].Value = textbox.Text;
                }
                else
                {
                    if (errorType == 1)
                    {
                        MainWindow.ShowErrorMessage(
                            Strings.parameterInvalidError,
                            Strings.parameterRangeErrorHeader);
                    }
                    else if (errorType == 2)
                    {
                        MainWindow.ShowErrorMessage(
                            string.Format(Strings.parameterValidRangeError, validValues[0], validValues[1]),
                            Strings.parameterRangeErrorHeader);
                    }
                }

                textbox.Text = this.textBoxTripCodeMap[textbox].Value;
            }
        }

        /// <summary>
        /// Called when the value of a logic output changes
        /// </summary>
        /// <param name="simulationOutput">The output whose value changed</param>
        /// <param name="value">The new value for the output</param>
        private void OnLogicOutputValueChanged(SimulationLogicOutputView simulationOutput, bool value)
        {
            // Ignores events from items that are not in the current map, such as items from an
            // earlier build.
            if (!this.logicOutputMap.ContainsKey(simulationOutput))
            {
                return;
            }

            Label textBox = this.logicOutputMap[simulationOutput];

            // Dispatcher.Invoke runs LabelUpdate on the thread that owns the label and waits for
            // it to finish. The object array travels as the single delegate argument, and
            // value.ToString() gives "True" or "False".
            textBox.Dispatcher?.Invoke(
                DispatcherPriority.Normal, 
                new SetLabelDelegate(this.LabelUpdate), 
                new object[] { textBox, value.ToString() });

            // Feeds the output back into every logic input with the same Name. The item is set
            // first, then its true button. Setting IsChecked raises that row's Checked or
            // Unchecked handler, which stores the same value again.
            foreach (SimulationLogicInputView simulationInput in this.logicInputMap.Keys)
            {
                if (simulationInput.Name != simulationOutput.Name)
                {
                    continue;
                }

                simulationInput.Value = value;
                RadioButton inputTextBox = this.logicInputMap[simulationInput];

                inputTextBox.Dispatcher?.Invoke(
                    DispatcherPriority.Normal, 
                    new SetLabelDelegate(this.RadioButtonUpdate), 
                    new object[] { inputTextBox, value });
            }

            // Each false button gets the opposite state so the pair shows value. For example,
            // value false checks the false button, and grouping then unchecks the true one.
            foreach (SimulationLogicInputView simulationInput in this.reverseLogicInputMap.Keys)
            {
                if (simulationInput.Name != simulationOutput.Name)
                {
                    continue;
                }

                RadioButton inputTextBox = this.reverseLogicInputMap[simulationInput];

                inputTextBox.Dispatcher?.Invoke(
                    DispatcherPriority.Normal, 
                    new SetLabelDelegate(this.RadioButtonUpdate), 
                    new object[] { inputTextBox, !value });
            }
        }

        /// <summary>
        /// Called when the value of a data output changes
        /// </summary>
        /// <param name="simulationOutput">The output whose value changed</param>
        /// <param name="value">The new value for the output</param>
        private void OnDataOutputValueChanged(SimulationDataOutputView simulationOutput, double value)
        {
            if (!this.dataOutputMap.ContainsKey(simulationOutput))
            {
                return;
            }

            // Builds the percent or speed suffix by the same rules as LoadOutputTable, for example
            // 1024 with ShowAsPercent gives " (25%)".
            string percent = string.Empty;

            if (simulationOutput.ShowAsPercent)
            {
                percent = " ("
                    + Convert.ToString(Math.Round(value / 4096, 3) * 100, CultureInfo.InvariantCulture)
                    + "%)";
            }
            else if (simulationOutput.ShowAsSpeed)
            {
                if (this.simulationView != null)
                {
                    percent = " ("
                        + Convert.ToString(
                            Math.Round(value / this.simulationView.InternalMaxSpeedValue, 3) * 100, 
                            CultureInfo.InvariantCulture)
                        + "%)";
                }
            }

            Label textBox = this.dataOutputMap[simulationOutput];

            // The number is formatted in invariant culture. For example, 2048.5 with ShowAsPercent
            // divides to about 0.50012, rounds to 0.5 and shows "2048.5 (50%)".
            textBox.Dispatcher?.Invoke(
                DispatcherPriority.Normal, 
                new SetLabelDelegate(this.LabelUpdate), 
                new object[] { textBox, value.ToString(CultureInfo.InvariantCulture) + percent });

            // Copies the value into every data input with the same Name: first the item, then its
            // slider through SliderUpdate on the slider's dispatcher.
            foreach (SimulationDataInputView simulationInput in this.dataInputMap.Keys)
            {
                if (simulationInput.Name != simulationOutput.Name)
                {
                    continue;
                }

                simulationInput.Value = value;
                LabeledSliderControl inputTextBox = this.dataInputMap[simulationInput];

                inputTextBox.Dispatcher?.Invoke(
                    DispatcherPriority.Normal, 
                    new SetLabelDelegate(this.SliderUpdate), 
                    new object[] { inputTextBox, value });
            }
        }

        /// <summary>
        /// Called when the value of a write parameter output changes
        /// </summary>
        /// <param name="writeParamOutput">The output whose value changed</param>
        /// <param name="value">The new value for the output</param>
        private void OnWriteParamOutputChanged(SimulationWriteParameterBlockValueView writeParamOutput, string value)
        {
            // Ignores outputs that are not part of the current output grid.
            if (!this.writeParamOutputMap.ContainsKey(writeParamOutput))
            {
                return;
            }

            Label textBox = this.writeParamOutputMap[writeParamOutput];

            textBox.Dispatcher?.Invoke(
                DispatcherPriority.Normal, 
                new SetLabelDelegate(this.LabelUpdate), 
                new object[] { textBox, value });

            // Copies the written value into each read parameter block input with the same Name,
            // first the item and then its text box. This path does not go through IsValueValid.
            foreach (SimulationReadParameterBlockValueView simulationInput in this.readParameterBlockMap.Keys)
            {
                if (simulationInput.Name != writeParamOutput.Name)
                {
                    continue;
                }

                simulationInput.Value = value;
                TextBox inputTextBox = this.readParameterBlockMap[simulationInput];

                inputTextBox.Dispatcher?.Invoke(
                    DispatcherPriority.Normal, 
                    new SetLabelDelegate(this.TextBoxUpdate), 
                    new object[] { inputTextBox, value });
            }
        }

        /// <summary>
        /// Called when the value of a write user parameter output changes
        /// </summary>
        /// <param name="writeUserParamOutput">The output whose value changed</param>
        /// <param name="value">The new value for the output</param>
        private void OnWriteUserParamOutputChanged(SimulationWriteUserParameterBlockValueView writeUserParamOutput, string value)
        {
            // Ignores write user parameter outputs that are not part of the current output grid.
            if (!this.writeUserParamOutputMap.ContainsKey(writeUserParamOutput))
            {
                return;
            }

            Label textBox = this.writeUserParamOutputMap[writeUserParamOutput];

            textBox.Dispatcher?.Invoke(
                DispatcherPriority.Normal,
                new SetLabelDelegate(this.LabelUpdate),
                new object[] { textBox, value });

            // Copies the written value into each read block input with the same Name, first the
            // item and then its text box.
            foreach (SimulationReadBlockValueView simulationInput in this.readBlockMap.Keys)
            {
                if (simulationInput.Name != writeUserParamOutput.Name)
                {
                    continue;
                }

                simulationInput.Value = value;
                TextBox inputTextBox = this.readBlockMap[simulationInput];

                inputTextBox.Dispatcher?.Invoke(
                    DispatcherPriority.Normal,
                    new SetLabelDelegate(this.TextBoxUpdate),
                    new object[] { inputTextBox, value });
            }
        }

        /// <summary>
        /// Called when the value of a custom values output changes in order to update the simulation control
        /// </summary>
        /// <param name="simulationOutput">The output whose value changed</param>
        /// <param name="value">The new value for the output</param>
        private void OnDisplayValueOutputChanged(SimulationDisplayValueOutputView simulationOutput, string value)
        {
            // Display value outputs only update their label; no input is fed from them.
            if (!this.displayValueOutputMap.ContainsKey(simulationOutput))
            {
                return;
            }

            Label textBox = this.displayValueOutputMap[simulationOutput];

            textBox.Dispatcher?.Invoke(
                DispatcherPriority.Normal, 
                new SetLabelDelegate(this.LabelUpdate), 
                new object[] { textBox, value });
        }

        /// <summary>
        /// Called when the display description of a custom values output changes in order to update the simulation control
        /// </summary>
        /// <param name="simulationOutput">The output whose value changed</param>
        /// <param name="value">The new value for the output</param>
        private void OnDisplayDescriptionChanged(
            SimulationDisplayValueOutputView simulationOutput, 
            string value)
        {
            // The guard tests displayValueOutputMap, and the label is then read from
            // displayDescriptionOutputMap, where LoadOutputTable recorded the description label.
            if (!this.displayValueOutputMap.ContainsKey(simulationOutput))
            {
                return;
            }

            Label textBox = this.displayDescriptionOutputMap[simulationOutput];

            textBox.Dispatcher?.Invoke(
                DispatcherPriority.Normal, 
                new SetLabelDelegate(this.LabelUpdate), 
                new object[] { textBox, value });
        }

        /// <summary>
        /// Updates the content of a label control
        /// </summary>
        /// <param name="arguments">The arguments for the operation</param>
        private void LabelUpdate(object[] arguments)
        {
            // Each of the four update helpers takes the array packed by Dispatcher.Invoke. It does
            // nothing unless the array has exactly two elements of the expected types, so a
            // mismatched call is dropped without error.
            if (arguments.Length != 2)
            {
                return;
            }

            // Requires a Label and a string; the string becomes the label's content.
            if (arguments[0] is Label && arguments[1] is string)
            {
                ((Label)arguments[0]).Content = arguments[1] as string;
            }
        }

        /// <summary>
        /// Updates the text displayed by a text box control
        /// </summary>
        /// <param name="arguments">The arguments for the operation</param>
        private void TextBoxUpdate(object[] arguments)
        {
            if (arguments.Length != 2)
            {
                return;
            }

            // Requires a TextBox and a string. Setting Text here does not pass through the box's
            // validation handlers, which run only on lost focus or Return.
            if (arguments[0] is TextBox && arguments[1] is string)
            {
                ((TextBox)arguments[0]).Text = arguments[1] as string;
            }
        }

        /// <summary>
        /// Updates the IsChecked value of a radio button control
        /// </summary>
        /// <param name="arguments">The arguments for the operation</param>
        private void RadioButtonUpdate(object[] arguments)
        {
            if (arguments.Length != 2)
            {
                return;
            }

            // Requires a bool. Setting IsChecked to it raises Checked or Unchecked when the state
            // changes, which runs the row's check-changed handler.
            if (arguments[0] is RadioButton && arguments[1] is bool)
            {
                ((RadioButton)arguments[0]).IsChecked = (bool)arguments[1];
            }
        }

        /// <summary>
        /// Updates the value of a slider control
        /// </summary>
        /// <param name="arguments">The arguments for the operation</param>
        private void SliderUpdate(object[] arguments)
        {
            if (arguments.Length != 2)
            {
                return;
            }

            // Requires a double. A boxed int would fail the "is double" test and leave the slider
            // unchanged; the callers here pass doubles.
            if (arguments[0] is LabeledSliderControl && arguments[1] is double)
            {
                ((LabeledSliderControl)arguments[0]).Value = (double)arguments[1];
            }
        }

        #endregion Private methods

        /// <summary>
        /// Delegate for dispatching control update requests to the control's GUI thread
        /// </summary>
        /// <param name="arguments">The arguments for the operation</param>
        private delegate void SetLabelDelegate(object[] arguments);

        /// <summary>
        /// Starts false. The expand button toggles it, and UpdateParameterPanelState reads it to
        /// choose which parameter grid to show.
        /// </summary>
        private bool isExpanded;

        /// <summary>
        /// Backing field for SimulationView, null until a view is assigned. The table loaders and
        /// output handlers read it directly.
        /// </summary>
        private SimulationView simulationView;
    }
}

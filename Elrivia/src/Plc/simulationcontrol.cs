/*
 * Builds and runs a WPF panel that shows a PLC simulation. When a SimulationView is assigned,
 * CleanSimulatorBuffer resets its values and rebuilds four grids: parameters, drive status, inputs
 * and outputs, with one row of controls per view object. Each rebuild refills dictionaries that
 * pair the generated controls with their view objects in both directions. User edits flow through
 * those maps into the view objects, with validation or clamping for text entries. Output views
 * raise change events that update labels through the control's Dispatcher and copy the new value
 * into any input with the same Name.
 */
namespace Elrivia.Plc
{
	using System;
	using System.Globalization;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Shapes;

	using Elrivia.OptiToolsStudio;
	using Elrivia.OptiToolsStudio.Resources.StringResources;

	/// <summary>
	/// Interaction logic for SimulationControl.xaml
	/// </summary>
	internal partial class SimulationControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Lookup tables that tie the generated controls to the view objects they edit or show.
		/// Control-keyed maps route user events to the right view, and view-keyed maps let a view's
		/// change event find its control. Each Load...Table method clears and refills its own maps,
		/// so entries refer to the rows that method last built.
		/// </summary>
		private readonly Dictionary<TextBox, SimulationTripCodeView> textBoxTripCodeMap = new Dictionary<TextBox, SimulationTripCodeView>();
		private readonly Dictionary<SimulationTripCodeView, TextBox> tripCodeBlockMap = new Dictionary<SimulationTripCodeView, TextBox>();
		private readonly Dictionary<SimulationDataInputView, LabeledSliderControl> dataInputMap = new Dictionary<SimulationDataInputView, LabeledSliderControl>();
		private readonly Dictionary<SimulationDataOutputView, Label> dataOutputMap = new Dictionary<SimulationDataOutputView, Label>();
		/// <summary>
		/// Both maps are keyed by the same display outputs: this one holds the left-hand label
		/// showing the Description, and the next holds the label showing the Value. LoadOutputTable
		/// adds to both in the same pass.
		/// </summary>
		private readonly Dictionary<SimulationDisplayValueOutputView, Label> displayDescriptionOutputMap = new Dictionary<SimulationDisplayValueOutputView, Label>();
		private readonly Dictionary<SimulationDisplayValueOutputView, Label> displayValueOutputMap = new Dictionary<SimulationDisplayValueOutputView, Label>();
		private readonly Dictionary<SimulationLogicInputView, RadioButton> logicInputMap = new Dictionary<SimulationLogicInputView, RadioButton>();
		private readonly Dictionary<SimulationLogicOutputView, Label> logicOutputMap = new Dictionary<SimulationLogicOutputView, Label>();
		/// <summary>
		/// Only the "true" radio button of each pair is a key here and in radioButtonInputMap. The
		/// "false" button is not hooked; picking it reaches the handlers as the true button's
		/// Unchecked event.
		/// </summary>
		private readonly Dictionary<RadioButton, SimulationButtonStatusView> radioButtonButtonStatusMap = new Dictionary<RadioButton, SimulationButtonStatusView>();
		private readonly Dictionary<RadioButton, SimulationDriveStatusView> radioButtonDriveStatusMap = new Dictionary<RadioButton, SimulationDriveStatusView>();
		private readonly Dictionary<RadioButton, SimulationLogicInputView> radioButtonInputMap = new Dictionary<RadioButton, SimulationLogicInputView>();
		private readonly Dictionary<SimulationReadBlockValueView, TextBox> readBlockMap = new Dictionary<SimulationReadBlockValueView, TextBox>();
		private readonly Dictionary<SimulationReadParameterBlockValueView, TextBox> readParameterBlockMap = new Dictionary<SimulationReadParameterBlockValueView, TextBox>();
		/// <summary>
		/// Maps each logic input to its "false" radio button, used only to set that button when a
		/// logic output with the same Name changes.
		/// </summary>
		private readonly Dictionary<SimulationLogicInputView, RadioButton> reverseLogicInputMap = new Dictionary<SimulationLogicInputView, RadioButton>();
		private readonly Dictionary<LabeledSliderControl, SimulationDataInputView> sliderInputMap = new Dictionary<LabeledSliderControl, SimulationDataInputView>();
		private readonly Dictionary<TextBox, SimulationParameterView> textBoxParameterEditMap = new Dictionary<TextBox, SimulationParameterView>();
		private readonly Dictionary<TextBox, SimulationReadBlockValueView> textBoxReadBlockMap = new Dictionary<TextBox, SimulationReadBlockValueView>();
		private readonly Dictionary<TextBox, SimulationReadParameterBlockValueView> textBoxReadParameterBlockMap = new Dictionary<TextBox, SimulationReadParameterBlockValueView>();
		private readonly Dictionary<SimulationWriteParameterBlockValueView, Label> writeParamOutputMap = new Dictionary<SimulationWriteParameterBlockValueView, Label>();
		private readonly Dictionary<SimulationWriteUserParameterBlockValueView, Label> writeUserParamOutputMap = new Dictionary<SimulationWriteUserParameterBlockValueView, Label>();

		/// <summary>
		/// Row fills looked up from application resources in the constructor. Rows with an even
		/// index get evenRowBackgroundBrush and odd ones get oddRowBackgroundBrush.
		/// </summary>
		private readonly Brush evenRowBackgroundBrush;
		private readonly Brush oddRowBackgroundBrush;

		/// <summary>
		/// Signature shared by LabelUpdate, TextBoxUpdate, RadioButtonUpdate and SliderUpdate, so
		/// each can be passed to Dispatcher.Invoke with one object[] holding the control and its
		/// new value.
		/// </summary>
		private delegate void SetLabelDelegate(object[] arguments);

		/// <summary>
		/// Starts false, so the parameter grid stays collapsed until the expand button is first
		/// clicked.
		/// </summary>
		private bool isExpanded;

		private SimulationView simulationView;

		/// <summary>
		/// Constructor
		/// </summary>
		public SimulationControl()
		{
			// InitializeComponent must run first because it creates the named elements, such as
			// expandButton, the check boxes and the grids, that the lines below use. FindResource
			// throws if either brush key is missing from the application resources.
			InitializeComponent();

			this.oddRowBackgroundBrush = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");

			this.evenRowBackgroundBrush = null;
			this.evenRowBackgroundBrush = (Brush)Application.Current.FindResource("tableEvenEntryBackgroundBrush");

			// The hex and reserve-setting handlers write straight into SimulationView, so they
			// rely on a view being assigned before those boxes are toggled.
			this.expandButton.Click += this.OnExpandButtonClick;
			this.hexDisplayCheckBox.Checked += this.OnHexCheckBoxChecked;
			this.hexDisplayCheckBox.Unchecked += this.OnHexCheckBoxUnChecked;
			this.reserveSettingCheckBox.Checked += this.OnReserveSettingCheckBoxChecked;
			this.reserveSettingCheckBox.Unchecked += this.OnReserveSettingCheckBoxUnChecked;
		}

		/// <summary>
		/// Assigning a view reloads the panel. A null view disables the whole control and leaves
		/// the grids as they were. A non-null view enables it, syncs the hex check box and rebuilds
		/// every table through CleanSimulatorBuffer.
		/// </summary>
		public SimulationView SimulationView
		{
			get
			{
				return this.simulationView;
			}
			set
			{
				this.simulationView = value;

				if (this.simulationView == null)
				{
					this.IsEnabled = false;
					return;
				}

				this.IsEnabled = true;
				// Changing IsChecked here raises OnHexCheckBoxChecked or OnHexCheckBoxUnChecked,
				// which write the same value back to the view. The field is already set by this
				// point, so those handlers find the new view.
				this.hexDisplayCheckBox.IsChecked = this.SimulationView.ShowHexValue;

				this.CleanSimulatorBuffer();
			}
		}

		/// <summary>
		/// Paused and Stopped get their own text and colour; every other status value is shown with
		/// the run text in green.
		/// </summary>
		public void SimulatorStatusName(SimulationStatusEnum status)
		{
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
				default:
					this.simulatorStatus.Content = Strings.plcSimulatorStatusRunHeaderName;
					this.simulatorStatus.Foreground = Brushes.Green;
					break;
			}
		}

		/// <summary>
		/// Resets the view's values, then rebuilds all tables from it. It reads SimulationView
		/// without a null check, so it must only be called while a view is assigned; the property
		/// setter only calls it in that case. When ReserveInputSetting is true, inputs keep their
		/// current values across the reset, while outputs are always reset.
		/// </summary>
		public void CleanSimulatorBuffer()
		{
			if (this.SimulationView.ReserveInputSetting == false)
			{
				// Each input is reset according to its concrete type, and null entries are
				// skipped. Input types not listed in the switch keep their values.
				foreach (var input in this.simulationView.SimulationInputs)
				{
					if (input == null)
					{
						continue;
					}

					switch (input)
					{
						case SimulationLogicInputView logicInput:
							logicInput.Value = false;
							break;
						case SimulationDataInputView dataInput:
							// Data inputs go to their minimum rather than zero, so the slider
							// built later starts at the low end of its range.
							dataInput.Value = dataInput.MinimumValue;
							break;
						case SimulationButtonStatusView buttonView:
							buttonView.State = false;
							break;
						case SimulationReadBlockValueView readView:
							readView.Value = Convert.ToString(0);
							break;
						case SimulationReadParameterBlockValueView readView2:
							readView2.Value = Convert.ToString(0);
							break;
						case SimulationTripCodeView tripCode:
							tripCode.Value = Convert.ToString(0);
							break;
					}
				}
			}

			// Outputs are reset unconditionally: string-valued outputs to "0", logic outputs to
			// false and data outputs to 0.0.
			foreach (var output in this.simulationView.SimulationOutputs)
			{
				if (output == null)
				{
					continue;
				}

				switch (output)
				{
					case SimulationDisplayValueOutputView stringOutput:
						stringOutput.Value = "0";
						break;
					case SimulationLogicOutputView logicOutput:
						logicOutput.Value = false;
						break;
					case SimulationDataOutputView dataOutput:
						dataOutput.Value = 0.0;
						break;
					case SimulationWriteUserParameterBlockValueView writeOutput:
						writeOutput.Value = "0";
						break;
					case SimulationWriteParameterBlockValueView writeOutput2:
						writeOutput2.Value = "0";
						break;
				}
			}

			// The tables are rebuilt after the reset so the new controls start from the reset
			// values. UpdateParameterPanelState runs last to reapply the collapsed or expanded
			// state.
			LoadParameterEditTable();
			LoadDriveStatusTable();
			LoadInputTable();
			LoadOutputTable();
			UpdateParameterPanelState();
		}

		/// <summary>
		/// Rebuilds the parameter grid: a header row with three column titles, then one row per
		/// parameter holding its name, an editable value box and its unit.
		/// </summary>
		private void LoadParameterEditTable()
		{
			// The first children, as many as there are column definitions, are kept and every
			// child after them is removed. Row definitions are cleared and added back, one for the
			// header and one per parameter.
			int fixedColumns = this.paramGrid.ColumnDefinitions.Count;

			this.paramGrid.Children.RemoveRange(fixedColumns, this.paramGrid.Children.Count - fixedColumns);
			this.paramGrid.RowDefinitions.Clear();

			this.textBoxParameterEditMap.Clear();

            Label tableLabel = new Label()
            {
                Content = Strings.plcParamNameHeaderName
            };
			// Header labels go in row 0, and data rows start at 1.
			tableLabel.SetValue(Grid.ColumnProperty, 0);
			tableLabel.SetValue(Grid.RowProperty, 0);
			tableLabel.VerticalAlignment = VerticalAlignment.Center;
			tableLabel.Foreground = (Brush)Application.Current.FindResource("tableHeaderTextBrush");
			tableLabel.Background = (Brush)Application.Current.FindResource("tableHeaderFillBrush");
			this.paramGrid.Children.Add(tableLabel);

            Label tableLabel2 = new Label()
            {
                Content = Strings.plcParamValueHeaderName
            };
			tableLabel2.SetValue(Grid.ColumnProperty, 1);
			tableLabel2.SetValue(Grid.RowProperty, 0);
			tableLabel2.VerticalAlignment = VerticalAlignment.Center;
			tableLabel2.Foreground = (Brush)Application.Current.FindResource("tableHeaderTextBrush");
			tableLabel2.Background = (Brush)Application.Current.FindResource("tableHeaderFillBrush");
			this.paramGrid.Children.Add(tableLabel2);

            Label tableLabel3 = new Label()
            {
                Content = Strings.plcParamUnitHeaderName
            };
			tableLabel3.SetValue(Grid.ColumnProperty, 2);
			tableLabel3.SetValue(Grid.RowProperty, 0);
			tableLabel3.VerticalAlignment = VerticalAlignment.Center;
			tableLabel3.Foreground = (Brush)Application.Current.FindResource("tableHeaderTextBrush");
			tableLabel3.Background = (Brush)Application.Current.FindResource("tableHeaderFillBrush");
			this.paramGrid.Children.Add(tableLabel3);

            RowDefinition newRowDef = new RowDefinition
            {
                Height = GridLength.Auto
            };
			// This definition is header row 0. This table places its own titles there, while the
			// drive-status, input and output tables add nothing to row 0 themselves.
			this.paramGrid.RowDefinitions.Add(newRowDef);

			int currentRow = 1;
			foreach (var parameter in simulationView.SimulationParameters)
			{
				// Row 1 is odd, so the first parameter row gets the odd brush, row 2 the even one,
				// and so on.
				Brush rowBackgroundBrush = (currentRow % 2 == 0) ? this.evenRowBackgroundBrush : this.oddRowBackgroundBrush;

                RowDefinition rowDef = new RowDefinition
                {
                    Height = GridLength.Auto
                };
				this.paramGrid.RowDefinitions.Add(rowDef);

                // A rectangle spanning all three columns paints the row background. The name,
                // value and unit cells are added after it, so they are drawn on top.
                Rectangle newRecangle = new Rectangle
                {
                    Fill = rowBackgroundBrush
                };
				newRecangle.SetValue(Grid.ColumnSpanProperty, 3);
				newRecangle.SetValue(Grid.RowProperty, currentRow);
				this.paramGrid.Children.Add(newRecangle);

                Label newLabel = new Label()
                {
                    Content = parameter.Name
                };
				newLabel.SetValue(Grid.ColumnProperty, 0);
				newLabel.SetValue(Grid.RowProperty, currentRow);
				newLabel.VerticalAlignment = VerticalAlignment.Center;
				this.paramGrid.Children.Add(newLabel);

                TextBox newTextBox = new TextBox
                {
                    VerticalAlignment = VerticalAlignment.Center
                };
				newTextBox.SetValue(Grid.ColumnProperty, 1);
				newTextBox.SetValue(Grid.RowProperty, currentRow);
				this.paramGrid.Children.Add(newTextBox);

                // The box is bound to the parameter's Value using the current culture, so decimal
                // separators follow the user's locale. The LostFocus and KeyDown handlers add
                // clamping and rounding on top of this binding.
                Binding bind = new Binding("Value")
                {
                    Source = parameter,
                    ConverterCulture = CultureInfo.CurrentCulture
                };
				newTextBox.SetBinding(TextBox.TextProperty, bind);

				newTextBox.LostFocus += this.OnParamValueTextBoxLostFocus;
				newTextBox.KeyDown += this.OnParamValueTextBoxKeyDown;

				// Registering the box lets both handlers find the parameter from the sender. Every
				// box is newly created on each rebuild, so Add never meets a duplicate key.
				this.textBoxParameterEditMap.Add(newTextBox, parameter);

                Label newUnitLabel = new Label
                {
					VerticalAlignment = VerticalAlignment.Center
				};
				newUnitLabel.SetValue(Grid.ColumnProperty, 2);
				newUnitLabel.SetValue(Grid.RowProperty, currentRow);

                // Unit is bound rather than copied, so the label reads it from the parameter
                // through the binding.
                Binding bind2 = new Binding("Unit")
                {
                    Source = parameter
                };
				newUnitLabel.SetBinding(ContentProperty, bind2);
				this.paramGrid.Children.Add(newUnitLabel);

				currentRow++;
			}
		}

		/// <summary>
		/// Rebuilds the drive-status grid with one row per drive status function, each offering a
		/// true/false radio pair. When a view is set and says not to show drive status, the grid is
		/// collapsed and the method returns before clearing anything. Its old rows and map entries
		/// then stay until the next visible rebuild.
		/// </summary>
		private void LoadDriveStatusTable()
		{
			if (this.simulationView != null && this.simulationView.ShowDriveStatus == false)
			{
				this.driveStatusGrid.Visibility = Visibility.Collapsed;
				return;
			}

			this.driveStatusGrid.Visibility = Visibility.Visible;

			int fixedColumns = this.driveStatusGrid.ColumnDefinitions.Count;

			this.driveStatusGrid.Children.RemoveRange(fixedColumns, this.driveStatusGrid.Children.Count - fixedColumns);
			this.driveStatusGrid.RowDefinitions.Clear();

            RowDefinition rowDef = new RowDefinition
            {
                Height = GridLength.Auto
            };
			this.driveStatusGrid.RowDefinitions.Add(rowDef);

			// The map is cleared even when no view is assigned; in that case only the header row
			// and the splitters are built.
			int currentRow = 1;
			this.radioButtonDriveStatusMap.Clear();
			if (this.simulationView != null)
			{
				foreach (var status in this.simulationView.SimulationDriveStatusFunctions)
				{
					Brush rowBackgroundBrush = (currentRow % 2 == 0) ? this.evenRowBackgroundBrush : this.oddRowBackgroundBrush;

                    RowDefinition rowDef3 = new RowDefinition
                    {
                        Height = GridLength.Auto
                    };
					this.driveStatusGrid.RowDefinitions.Add(rowDef3);

                    Rectangle newRecangle = new Rectangle
                    {
                        Fill = rowBackgroundBrush
                    };
					newRecangle.SetValue(Grid.ColumnSpanProperty, 3);
					newRecangle.SetValue(Grid.RowProperty, currentRow);
					this.driveStatusGrid.Children.Add(newRecangle);

					Label newLabel = new Label();
					newLabel.Content = status.Name;
					newLabel.SetValue(Grid.ColumnProperty, 0);
					newLabel.SetValue(Grid.RowProperty, currentRow);
					newLabel.VerticalAlignment = VerticalAlignment.Center;
					this.driveStatusGrid.Children.Add(newLabel);

                    // Two equal columns hold the radio pair. Neither button has a GroupName, so
                    // WPF groups them by their shared parent grid, and checking one unchecks the
                    // other.
                    Grid dualColumnGrid = new Grid();
					dualColumnGrid.ColumnDefinitions.Add(new ColumnDefinition());
					dualColumnGrid.ColumnDefinitions.Add(new ColumnDefinition());
					dualColumnGrid.SetValue(Grid.ColumnProperty, 1);
					dualColumnGrid.SetValue(Grid.RowProperty, currentRow);
					dualColumnGrid.VerticalAlignment = VerticalAlignment.Center;

                    RadioButton newRadioButton = new RadioButton
                    {
                        Content = status.ValueTrueLabel,
                        IsChecked = status.State,
                        Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
                    };
					dualColumnGrid.Children.Add(newRadioButton);

                    RadioButton newRadioButton2 = new RadioButton
                    {
                        Content = status.ValueFalseLabel,
                        IsChecked = !status.State
                    };
					newRadioButton.SetValue(Grid.ColumnProperty, 1);
					dualColumnGrid.Children.Add(newRadioButton2);

					this.driveStatusGrid.Children.Add(dualColumnGrid);

					this.radioButtonDriveStatusMap.Add(newRadioButton, status);
                    // The status is set from the button that was just initialised from it, so both
                    // start equal. Only the true button is mapped and hooked; its Unchecked event
                    // covers the user picking the false button.
                    this.radioButtonDriveStatusMap[newRadioButton].State = newRadioButton.IsChecked == true;
					newRadioButton.Checked += this.OnDriveStatusRadioButtonCheckChanged;
					newRadioButton.Unchecked += this.OnDriveStatusRadioButtonCheckChanged;

					currentRow++;
				}
			}

			// Add grid splitter between columns (To parameters and status bits)
			for (int i = 0; i < fixedColumns - 1; i++)
			{
                // One splitter is placed per column boundary; with three columns they sit in
                // columns 0 and 1. RowSpan is currentRow, which after the loop equals the header
                // row plus one per status, so each splitter runs the full table height.
                GridSplitter newSplitter = new GridSplitter();
				newSplitter.SetValue(Grid.RowSpanProperty, currentRow);
				newSplitter.SetValue(Grid.ColumnProperty, i);
				newSplitter.Width = 5.0;
				newSplitter.Opacity = 0.2;
				this.driveStatusGrid.Children.Add(newSplitter);
			}
		}

		/// <summary>
		/// Rebuilds the input grid with one row per simulation input, choosing the editor by the
		/// input's concrete type. All twelve input-related maps are cleared first, so they hold
		/// only the new rows.
		/// </summary>
		private void LoadInputTable()
		{
			int fixedColumns = this.inputGrid.ColumnDefinitions.Count;

			this.inputGrid.Children.RemoveRange(fixedColumns, this.inputGrid.Children.Count - fixedColumns);
			this.inputGrid.RowDefinitions.Clear();

            RowDefinition newRowDef = new RowDefinition
            {
                Height = GridLength.Auto
            };
			this.inputGrid.RowDefinitions.Add(newRowDef);

			int currentRow = 1;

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

			foreach (var input in simulationView.SimulationInputs)
			{
				Brush rowBackgroundBrush = (currentRow % 2 == 0) ? this.evenRowBackgroundBrush : this.oddRowBackgroundBrush;

                RowDefinition rowDef = new RowDefinition
                {
                    Height = GridLength.Auto
                };
				this.inputGrid.RowDefinitions.Add(rowDef);

                Rectangle newRectangle = new Rectangle
                {
                    Fill = rowBackgroundBrush
                };
				newRectangle.SetValue(Grid.ColumnSpanProperty, 3);
				newRectangle.SetValue(Grid.RowProperty, currentRow);
				this.inputGrid.Children.Add(newRectangle);

				Label newLabel = new Label();
				newLabel.Content = input.Name;
				newLabel.SetValue(Grid.ColumnProperty, 0);
				newLabel.SetValue(Grid.RowProperty, currentRow);
				newLabel.VerticalAlignment = VerticalAlignment.Center;
				this.inputGrid.Children.Add(newLabel);

				// Cases are tested in order and the first matching type wins. An input of any
				// other type still gets a background and a name label, but no editor in column 1.
				switch (input)
				{
					case SimulationLogicInputView simInput:
					{
                        StackPanel newStackPanel = new StackPanel
                        {
                            Orientation = System.Windows.Controls.Orientation.Horizontal
                        };
						newStackPanel.SetValue(Grid.ColumnProperty, 1);
						newStackPanel.SetValue(Grid.RowProperty, currentRow);
						newStackPanel.VerticalAlignment = VerticalAlignment.Center;

                        RadioButton newRadioButton = new RadioButton
                        {
                            Content = Strings.plcValueTrue,
                            IsChecked = simInput.Value,
                            Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
                        };
						newStackPanel.Children.Add(newRadioButton);

                        RadioButton newRadioButton2 = new RadioButton
                        {
                            Content = Strings.plcValueFalse,
                            IsChecked = simInput.Value == false
                        };
						newStackPanel.Children.Add(newRadioButton2);

						this.inputGrid.Children.Add(newStackPanel);

						// The true button is registered twice: in radioButtonInputMap for user
						// clicks and in logicInputMap for output mirroring. The false button goes
						// only into reverseLogicInputMap. Handlers are attached to the true button
						// only, because grouping by the shared stack panel turns a click on false
						// into an Unchecked event on true.
						this.radioButtonInputMap.Add(newRadioButton, simInput);
						this.logicInputMap.Add(simInput, newRadioButton);
						this.reverseLogicInputMap.Add(simInput, newRadioButton2);
						newRadioButton.Checked += this.OnInputRadioButtonCheckChanged;
						newRadioButton.Unchecked += this.OnInputRadioButtonCheckChanged;
						break;
					}
					case SimulationDataInputView simInput:
					{
                        StackPanel newStackPanel = new StackPanel();
						newStackPanel.SetValue(Grid.ColumnProperty, 1);
						newStackPanel.SetValue(Grid.RowProperty, currentRow);
						newStackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;

                        // The slider copies the input's range, decimal places and current value.
                        // After a CleanSimulatorBuffer without reserved inputs, that value is
                        // MinimumValue.
                        LabeledSliderControl newSlider = new LabeledSliderControl();
						if (simInput.ShowAsSpeed == true)
						{
							newSlider.Minimum = simInput.MinimumValue;
							newSlider.Maximum = simInput.MaximumValue;
							newSlider.DecimalPlaces = simInput.DecimalPlaces;
							newSlider.Value = simInput.Value;
						}
						else
						{
							newSlider.Minimum = simInput.MinimumValue;
							newSlider.Maximum = simInput.MaximumValue;
							newSlider.DecimalPlaces = simInput.DecimalPlaces;
							newSlider.Value = simInput.Value;
						}
						newStackPanel.Children.Add(newSlider);

						this.inputGrid.Children.Add(newStackPanel);

						// The slider-to-input map routes user moves to OnSliderValueChanged. The
						// input-to-slider map lets OnDataOutputValueChanged move the slider when
						// an output with the same Name changes.
						this.sliderInputMap.Add(newSlider, simInput);
						this.dataInputMap.Add(simInput, newSlider);
						newSlider.ValueChanged += this.OnSliderValueChanged;
						break;
					}
					case SimulationButtonStatusView simInput:
					{
                        StackPanel newStackPanel = new StackPanel
                        {
                            Orientation = System.Windows.Controls.Orientation.Horizontal
                        };
						newStackPanel.SetValue(Grid.ColumnProperty, 1);
						newStackPanel.SetValue(Grid.RowProperty, currentRow);
						newStackPanel.VerticalAlignment = VerticalAlignment.Center;

                        RadioButton newRadioButton = new RadioButton
                        {
                            Content = Strings.plcValueTrue,
                            IsChecked = simInput.State,
                            Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
                        };
						newStackPanel.Children.Add(newRadioButton);

                        RadioButton newRadioButton2 = new RadioButton
                        {
                            Content = Strings.plcValueFalse,
                            IsChecked = simInput.State == false
                        };
						newStackPanel.Children.Add(newRadioButton2);

						this.inputGrid.Children.Add(newStackPanel);
						// Only the true button is mapped. Button-status inputs have no
						// view-to-control map, so outputs never update them.
						this.radioButtonButtonStatusMap.Add(newRadioButton, simInput);

						newRadioButton.Checked += this.OnButtonStatusRadioButtonCheckChanged;
						newRadioButton.Unchecked += this.OnButtonStatusRadioButtonCheckChanged;
						break;
					}
					case SimulationReadBlockValueView simInput:
					{
                        // The box starts with the input's string Value and is not bound. The view
                        // changes only when the LostFocus or Return handler accepts the text.
                        TextBox newTextBox = new TextBox
                        {
                            Text = simInput.Value,
                            VerticalAlignment = VerticalAlignment.Center
                        };
						newTextBox.SetValue(Grid.ColumnProperty, 1);
						newTextBox.SetValue(Grid.RowProperty, currentRow);
						this.inputGrid.Children.Add(newTextBox);

						// OnWriteUserParamOutputChanged searches readBlockMap to copy a
						// user-parameter write into the read box with the same Name.
						this.textBoxReadBlockMap.Add(newTextBox, simInput);
						this.readBlockMap.Add(simInput, newTextBox);

						newTextBox.LostFocus += this.OnReadBlockTextBoxLostFocus;
						newTextBox.KeyDown += this.OnReadBlockTextBoxKeyDown;
						break;
					}
					case SimulationReadParameterBlockValueView simInput:
					{
                        TextBox newTextBox = new TextBox
                        {
                            Text = simInput.Value,
                            VerticalAlignment = VerticalAlignment.Center
                        };
						newTextBox.SetValue(Grid.ColumnProperty, 1);
						newTextBox.SetValue(Grid.RowProperty, currentRow);
						this.inputGrid.Children.Add(newTextBox);

						// OnWriteParamOutputChanged searches readParameterBlockMap to copy a
						// parameter write into the matching read box.
						this.textBoxReadParameterBlockMap.Add(newTextBox, simInput);
						this.readParameterBlockMap.Add(simInput, newTextBox);

						newTextBox.LostFocus += this.OnReadParameterBlockTextBoxLostFocus;
						newTextBox.KeyDown += this.OnReadParameterBlockTextBoxKeyDown;
						break;
					}
					case SimulationTripCodeView simInput:
					{
                        TextBox newTextBox = new TextBox
                        {
                            Text = simInput.Value,
                            VerticalAlignment = VerticalAlignment.Center
                        };
						newTextBox.SetValue(Grid.ColumnProperty, 1);
						newTextBox.SetValue(Grid.RowProperty, currentRow);
						this.inputGrid.Children.Add(newTextBox);

						// Trip-code boxes are validated like read-block boxes, but no output
						// handler writes into them.
						this.textBoxTripCodeMap.Add(newTextBox, simInput);
						this.tripCodeBlockMap.Add(simInput, newTextBox);

						newTextBox.LostFocus += this.OnTripCodeTextBoxLostFocus;
						newTextBox.KeyDown += this.OnTripCodeTextBoxKeyDown;
						break;
					}
				}
				currentRow++;
			}

			// Add grid splitter between columns
			for (int i = 0; i < fixedColumns - 1; i++)
			{
                GridSplitter newSplitter = new GridSplitter();
				newSplitter.SetValue(Grid.RowSpanProperty, currentRow);
				newSplitter.SetValue(Grid.ColumnProperty, i);
				newSplitter.Width = 5.0;
				newSplitter.Opacity = 0.2;
				this.inputGrid.Children.Add(newSplitter);
			}
		}

		/// <summary>
		/// Rebuilds the output grid. Column 0 names each output, or shows its Description for
		/// display outputs, and column 1 shows its value. Each row also subscribes this control to
		/// that output's change events.
		/// </summary>
		private void LoadOutputTable()
		{
			int fixedColumns = this.outputGrid.ColumnDefinitions.Count;

			this.outputGrid.Children.RemoveRange(fixedColumns, this.outputGrid.Children.Count - fixedColumns);
			this.outputGrid.RowDefinitions.Clear();

            RowDefinition rowDef = new RowDefinition
            {
                Height = GridLength.Auto
            };
			this.outputGrid.RowDefinitions.Add(rowDef);

			int currentRow = 1;
			this.logicOutputMap.Clear();
			this.dataOutputMap.Clear();
			this.writeParamOutputMap.Clear();
			this.writeUserParamOutputMap.Clear();
			this.displayValueOutputMap.Clear();
			this.displayDescriptionOutputMap.Clear();

			foreach (var output in simulationView.SimulationOutputs)
			{
				Brush rowBackgroundBrush = (currentRow % 2 == 0) ? this.evenRowBackgroundBrush : this.oddRowBackgroundBrush;

                RowDefinition rowDef2 = new RowDefinition
                {
                    Height = GridLength.Auto
                };
				this.outputGrid.RowDefinitions.Add(rowDef2);

                Label newLabel = new Label();

                // Display outputs show their Description instead of their Name. The description
                // label is stored so OnDisplayDescriptionChanged can replace its text later.
                if (output is SimulationDisplayValueOutputView SimOutput)
				{
					newLabel.Content = SimOutput.Description;
					this.displayDescriptionOutputMap.Add(SimOutput, newLabel);
					// Unsubscribing before subscribing keeps a single handler per output even
					// though the same view objects are visited on every rebuild. Without it, one
					// change would update the labels several times.
					SimOutput.DescriptionChanged -= this.OnDisplayDescriptionChanged;
					SimOutput.DescriptionChanged += this.OnDisplayDescriptionChanged;
				}
				else
				{
					newLabel.Content = output.Name;
				}
				
				newLabel.SetValue(Grid.ColumnProperty, 0);
				newLabel.SetValue(Grid.RowProperty, currentRow);
				// In this table the labels carry the row brush themselves; no background rectangle
				// is added.
				newLabel.Background = rowBackgroundBrush;
				newLabel.VerticalAlignment = VerticalAlignment.Center;
				this.outputGrid.Children.Add(newLabel);

                Label newLabel2 = new Label();
				// Cases are tested in order. An output of an unlisted type gets an empty value
				// label.
				switch (output)
				{
					case SimulationLogicOutputView simOutput:
					{
						newLabel2.Content = simOutput.Value;
						this.logicOutputMap.Add(simOutput, newLabel2);
						simOutput.ValueChanged -= this.OnLogicOutputValueChanged;
						simOutput.ValueChanged += this.OnLogicOutputValueChanged;
						break;
					}
					case SimulationDataOutputView simOutput:
					{
						// Percent outputs are shown as a ratio to 4096, and speed outputs as a
						// ratio to the view's InternalMaxSpeedValue, rounded to three decimals
						// before scaling to percent. For example, a value of 2048 with
						// ShowAsPercent gives 2048 / 4096 = 0.5, so the label reads "2048 (50%)".
						// Speed is used only when ShowAsPercent is false.
						string extraOutputString = "";

						if (simOutput.ShowAsPercent == true)
						{
							extraOutputString = " (" + Convert.ToString(Math.Round(simOutput.Value / 4096, 3) * 100.0, CultureInfo.InvariantCulture) + "%)";
						}
						else if (simOutput.ShowAsSpeed == true && this.simulationView != null)
						{
							extraOutputString = " (" + Convert.ToString(Math.Round(simOutput.Value / this.simulationView.InternalMaxSpeedValue, 3) * 100.0, CultureInfo.InvariantCulture) + "%)";
						}
						newLabel2.Content = simOutput.Value + extraOutputString;
						this.dataOutputMap.Add(simOutput, newLabel2);
						simOutput.ValueChanged -= this.OnDataOutputValueChanged;
						simOutput.ValueChanged += this.OnDataOutputValueChanged;
						break;
					}
					case SimulationDisplayValueOutputView simOutput:
					{
						newLabel2.Content = simOutput.Value;
						this.displayValueOutputMap.Add(simOutput, newLabel2);
						simOutput.ValueChanged -= this.OnDisplayValueOutputChanged;
						simOutput.ValueChanged += this.OnDisplayValueOutputChanged;
						break;
					}
					case SimulationWriteUserParameterBlockValueView simOutput:
					{
						newLabel2.Content = simOutput.Value;
						this.writeUserParamOutputMap.Add(simOutput, newLabel2);
						simOutput.ValueChanged -= this.OnWriteUserParamOutputChanged;
						simOutput.ValueChanged += this.OnWriteUserParamOutputChanged;
						break;
					}
					case SimulationWriteParameterBlockValueView simOutput:
					{
						newLabel2.Content = simOutput.Value;
						this.writeParamOutputMap.Add(simOutput, newLabel2);
						simOutput.ValueChanged -= this.OnWriteParamOutputChanged;
						simOutput.ValueChanged += this.OnWriteParamOutputChanged;
						break;
					}
				}
				newLabel2.SetValue(Grid.ColumnProperty, 1);
				newLabel2.SetValue(Grid.RowProperty, currentRow);
				newLabel2.Background = rowBackgroundBrush;
				newLabel2.VerticalAlignment = VerticalAlignment.Center;
				this.outputGrid.Children.Add(newLabel2);

				currentRow++;
			}

			// Add grid splitter between columns
			for (int i = 0; i < fixedColumns - 1; i++)
			{
                GridSplitter newSplitter = new GridSplitter();
				newSplitter.SetValue(Grid.RowSpanProperty, currentRow);
				newSplitter.SetValue(Grid.ColumnProperty, i);
				newSplitter.Width = 5.0;
				newSplitter.Opacity = 0.2;
				this.outputGrid.Children.Add(newSplitter);
			}
		}

		/// <summary>
		/// Flips the parameter panel between collapsed and expanded. The state is held only in
		/// isExpanded, not in the view.
		/// </summary>
		private void OnExpandButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			this.isExpanded = !this.isExpanded;
			this.UpdateParameterPanelState();
		}

		private void OnHexCheckBoxChecked(object sender, RoutedEventArgs eventArguments)
		{
			this.SimulationView.ShowHexValue = true;
		}

		private void OnHexCheckBoxUnChecked(object sender, RoutedEventArgs eventArguments)
		{
			this.SimulationView.ShowHexValue = false;
		}

		/// <summary>
		/// This only stores the flag in the view. It takes effect the next time
		/// CleanSimulatorBuffer runs, which then leaves the inputs untouched.
		/// </summary>
		private void OnReserveSettingCheckBoxChecked(object sender, RoutedEventArgs eventArguments)
		{
			this.SimulationView.ReserveInputSetting = true;
		}

		private void OnReserveSettingCheckBoxUnChecked(object sender, RoutedEventArgs eventArguments)
		{
            this.SimulationView.ReserveInputSetting = false;
        }

		/// <summary>
		/// When collapsed, the compact header grid is shown in place of the parameter table; when
		/// expanded, the two swap. The button caption switches between the fixed strings "Up" and
		/// "Down", which are not taken from the string resources.
		/// </summary>
		private void UpdateParameterPanelState()
		{
			if (this.isExpanded == false)
			{
				this.paramGrid.Visibility = Visibility.Collapsed;
				this.paramHeaderGrid.Visibility = Visibility.Visible;
				this.expandButton.Content = "Up";
			}
			else
			{
				this.paramGrid.Visibility = Visibility.Visible;
				this.paramHeaderGrid.Visibility = Visibility.Collapsed;
				this.expandButton.Content = "Down";
			}
		}

		/// <summary>
		/// Hooked only on the true button of a logic pair. The input becomes true when that button
		/// is checked, and false when the user picks the grouped false button and this one
		/// unchecks.
		/// </summary>
		private void OnInputRadioButtonCheckChanged(object sender, RoutedEventArgs eventArguments)
		{
			RadioButton control = (RadioButton)sender;
			SimulationLogicInputView input = this.radioButtonInputMap[control];

			input.Value = control.IsChecked == true;
		}

		/// <summary>
		/// The slider itself is the key, so this relies on the slider still being in sliderInputMap
		/// from the current input table.
		/// </summary>
		private void OnSliderValueChanged(LabeledSliderControl control, double value)
		{
			SimulationDataInputView input = this.sliderInputMap[control];
			input.Value = value;
		}

		/// <summary>
		/// Same pattern as the logic inputs: only the true button is hooked, and its checked state
		/// becomes the status.
		/// </summary>
		private void OnDriveStatusRadioButtonCheckChanged(object sender, RoutedEventArgs eventArguments)
		{
			RadioButton control = (RadioButton)sender;
			SimulationDriveStatusView status = this.radioButtonDriveStatusMap[control];
            status.State = control.IsChecked == true;
        }

		private void OnButtonStatusRadioButtonCheckChanged(object sender, RoutedEventArgs eventArguments)
		{
			RadioButton control = (RadioButton)sender;
			SimulationButtonStatusView status = this.radioButtonButtonStatusMap[control];
            status.State = control.IsChecked == true;
        }

		/// <summary>
		/// Validates the typed text through the view's IsValueValid. Error code 1 shows a general
		/// invalid-value message, and code 2 shows the allowed range from ValidValues[0] and
		/// ValidValues[1]. Either way, the box is then reloaded from the view's Value, so a
		/// rejected entry reverts and an accepted one shows the value as the view stores it. Any
		/// exception, such as a box missing from the map, is swallowed.
		/// </summary>
		private void OnReadBlockTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
		{
			try
			{
				TextBox textBox = (TextBox)sender;

				if (this.textBoxReadBlockMap[textBox].IsValueValid(textBox.Text, out int ErrorValue, out double[] ValidValues) == true)
				{
					this.textBoxReadBlockMap[textBox].Value = textBox.Text;
				}
				else
				if (ErrorValue == 1)
				{
					MainWindow.ShowErrorMessage(Strings.parameterInvalidError, Strings.parameterRangeErrorHeader);
				}
				else
					if (ErrorValue == 2)
				{
					MainWindow.ShowErrorMessage(String.Format(Strings.parameterValidRangeError, ValidValues[0], ValidValues[1]), Strings.parameterRangeErrorHeader);
				}
				textBox.Text = this.textBoxReadBlockMap[textBox].Value;
			}
			catch
			{
			}
		}

		/// <summary>
		/// The Return-key version of the read-block commit, with the same validation, messages and
		/// reload. It is outside a try block, so exceptions propagate out of the handler.
		/// </summary>
		private void OnReadBlockTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
		{
			TextBox textBox = (TextBox)sender;

			if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
			{
				if (this.textBoxReadBlockMap[textBox].IsValueValid(textBox.Text, out int ErrorValue, out double[] ValidValues) == true)
				{
					this.textBoxReadBlockMap[textBox].Value = textBox.Text;
				}
				else
				if (ErrorValue == 1)
				{
					MainWindow.ShowErrorMessage(Strings.parameterInvalidError, Strings.parameterRangeErrorHeader);
				}
				else
					if (ErrorValue == 2)
				{
					MainWindow.ShowErrorMessage(String.Format(Strings.parameterValidRangeError, ValidValues[0], ValidValues[1]), Strings.parameterRangeErrorHeader);
				}
				textBox.Text = this.textBoxReadBlockMap[textBox].Value;
			}
		}

		private void OnParamValueTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
		{
			TextBox textBox = (TextBox)sender;

			try
			{
				double newValue = Convert.ToDouble(textBox.Text);
				if (newValue > this.textBoxParameterEditMap[textBox].MaxValue)
				{
					textBox.Text = Convert.ToString(this.textBoxParameterEditMap[textBox].MaxValue, CultureInfo.InvariantCulture);
				}
				else
				if (newValue < this.textBoxParameterEditMap[textBox].MinValue)
				{
					textBox.Text = Convert.ToString(this.textBoxParameterEditMap[textBox].MinValue, CultureInfo.InvariantCulture);
				}
				else
				{
					this.textBoxParameterEditMap[textBox].Value = newValue;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Return commits the value rounded to one decimal; for example, 12.34 becomes 12.3. Unlike
		/// the LostFocus path, no range check is made here. Unparsable text shows an error and
		/// restores the box from the parameter's current Value.
		/// </summary>
		private void OnParamValueTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
		{
			TextBox textBox = (TextBox)sender;

			if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
			{
				try
				{
					double newValue = Convert.ToDouble(textBox.Text);
					newValue = Math.Round(newValue, 1);

					// The box is rewritten in current-culture form, so its text matches the
					// rounded value.
					textBox.Text = newValue.ToString(CultureInfo.CurrentCulture);
					this.textBoxParameterEditMap[textBox].Value = newValue;
				}
				catch
				{
					MainWindow.ShowErrorMessage(Strings.incorrectValueError, Strings.incorrectValueErrorHeader);
					textBox.Text = this.textBoxParameterEditMap[textBox].Value.ToString(CultureInfo.CurrentCulture);
				}
			}
		}

		/// <summary>
		/// Unlike the read-block handler, the box is reloaded from Value only when validation fails
		/// with code 1 or 2. Accepted text is left as typed, and other failure codes leave both the
		/// box and the view unchanged. ValidValues is an int[] here.
		/// </summary>
		private void OnReadParameterBlockTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
		{
			TextBox textBox = (TextBox)sender;

			try
			{
				if (this.textBoxReadParameterBlockMap[textBox].IsValueValid(textBox.Text, out int ErrorValue, out int[] ValidValues) == true)
				{
					this.textBoxReadParameterBlockMap[textBox].Value = textBox.Text;
				}
				else
				if (ErrorValue == 1)
				{
					MainWindow.ShowErrorMessage(Strings.parameterInvalidError, Strings.parameterRangeErrorHeader);
					textBox.Text = this.textBoxReadParameterBlockMap[textBox].Value;
				}
				else
					if (ErrorValue == 2)
				{
					MainWindow.ShowErrorMessage(String.Format(Strings.parameterValidRangeError, ValidValues[0], ValidValues[1]), Strings.parameterRangeErrorHeader);
					textBox.Text = this.textBoxReadParameterBlockMap[textBox].Value;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Return-key counterpart using early returns. It behaves like the LostFocus path, except
		/// that exceptions are not caught.
		/// </summary>
		private void OnReadParameterBlockTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
		{
			TextBox textBox = (TextBox)sender;

			if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
			{
				if (this.textBoxReadParameterBlockMap[textBox].IsValueValid(textBox.Text, out int ErrorValue, out int[] ValidValues) == true)
				{
					this.textBoxReadParameterBlockMap[textBox].Value = textBox.Text;
					return;
				}

				if (ErrorValue == 1)
				{
					MainWindow.ShowErrorMessage(Strings.parameterInvalidError, Strings.parameterRangeErrorHeader);
					textBox.Text = this.textBoxReadParameterBlockMap[textBox].Value;
					return;
				}

				if (ErrorValue == 2)
				{
					MainWindow.ShowErrorMessage(String.Format(Strings.parameterValidRangeError, ValidValues[0], ValidValues[1]), Strings.parameterRangeErrorHeader);
					textBox.Text = this.textBoxReadParameterBlockMap[textBox].Value;
				}
			}
		}

		/// <summary>
		/// Same flow as the read-block LostFocus handler: validate, report code 1 or 2, then always
		/// reload the box from the trip code's Value. Exceptions are swallowed.
		/// </summary>
		private void OnTripCodeTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
		{
			try
			{
				TextBox textBox = (TextBox)sender;

				if (this.textBoxTripCodeMap[textBox].IsValueValid(textBox.Text, out int ErrorValue, out int[] ValidValues) == true)
				{
					this.textBoxTripCodeMap[textBox].Value = textBox.Text;
				}
				else
				if (ErrorValue == 1)
				{
					MainWindow.ShowErrorMessage(Strings.parameterInvalidError, Strings.parameterRangeErrorHeader);
				}
				else
					if (ErrorValue == 2)
				{
					MainWindow.ShowErrorMessage(String.Format(Strings.parameterValidRangeError, ValidValues[0], ValidValues[1]), Strings.parameterRangeErrorHeader);
				}
				textBox.Text = this.textBoxTripCodeMap[textBox].Value;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Return-key commit for trip codes. The box is reloaded from Value after every attempt,
		/// accepted or not.
		/// </summary>
		private void OnTripCodeTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
		{
			TextBox textBox = (TextBox)sender;

			if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
			{
				if (this.textBoxTripCodeMap[textBox].IsValueValid(textBox.Text, out int ErrorValue, out int[] ValidValues) == true)
				{
					this.textBoxTripCodeMap[textBox].Value = textBox.Text;
				}
				else
				if (ErrorValue == 1)
				{
					MainWindow.ShowErrorMessage(Strings.parameterInvalidError, Strings.parameterRangeErrorHeader);
				}
				else
					if (ErrorValue == 2)
				{
					MainWindow.ShowErrorMessage(String.Format(Strings.parameterValidRangeError, ValidValues[0], ValidValues[1]), Strings.parameterRangeErrorHeader);
				}
				textBox.Text = this.textBoxTripCodeMap[textBox].Value;
			}
		}

		/// <summary>
		/// Shows a logic output's new value and mirrors it into every logic input with the same
		/// Name; events from outputs not in the current map are ignored. The label text is the
		/// bool's ToString, "True" or "False". Dispatcher.Invoke runs the label update on the
		/// control's UI thread and waits for it, but the input view's Value is set on the thread
		/// that raised the event.
		/// </summary>
		private void OnLogicOutputValueChanged(SimulationLogicOutputView simulationOutput, bool value)
		{
			if (this.logicOutputMap.ContainsKey(simulationOutput) == false)
			{
				return;
			}

			Label control = this.logicOutputMap[simulationOutput];
            // The object[] is passed as Invoke's single argument, so LabelUpdate receives it whole
            // as its arguments parameter.
            _ = control.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(LabelUpdate), new object[]
            {
                    control,
                    value.ToString()
            });

            // For an output "X" turning true, input "X" gets Value true and its true button is
            // checked; the loop below sets its false button unchecked. Checking the true button
            // also runs OnInputRadioButtonCheckChanged, which stores the same value again.
            foreach (var input in this.logicInputMap.Keys)
			{
				if (input.Name == simulationOutput.Name)
				{
					input.Value = value;

					RadioButton control2 = this.logicInputMap[input];
                    control2.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(RadioButtonUpdate), new object[]
                    {
                            control2,
                            value
                    });
                }
			}

			foreach (var input in this.reverseLogicInputMap.Keys)
			{
				if (input.Name == simulationOutput.Name)
				{
					// Logic input is inverse of the output for this input
					RadioButton control2 = this.reverseLogicInputMap[input];
                    control2.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(RadioButtonUpdate), new object[]
                    {
                            control2,
                            value == false
                    });
                }
			}
		}

		/// <summary>
		/// Formats a data output with the same percent rules as LoadOutputTable, but writes the
		/// value in invariant culture. It then copies the raw value into every data input with the
		/// same Name and moves that input's slider. With speed, a value of 750 and an
		/// InternalMaxSpeedValue of 1500 give 0.5, so the label reads "750 (50%)".
		/// </summary>
		private void OnDataOutputValueChanged(SimulationDataOutputView simulationOutput, double value)
		{
			if (this.dataOutputMap.ContainsKey(simulationOutput) == false)
			{
				return;
			}

			string extraOutputString = "";
			
			if (simulationOutput.ShowAsPercent == true)
			{
				extraOutputString = " (" + Convert.ToString(Math.Round(value / 4096, 3) * 100.0, CultureInfo.InvariantCulture) + "%)";
			}
			else if (simulationOutput.ShowAsSpeed == true && this.simulationView != null)
			{
				extraOutputString = " (" + Convert.ToString(Math.Round(value / this.simulationView.InternalMaxSpeedValue, 3) * 100.0, CultureInfo.InvariantCulture) + "%)";
			}

			Label control = this.dataOutputMap[simulationOutput];
            _ = control.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(LabelUpdate), new object[]
            {
                    control,
                    value.ToString(CultureInfo.InvariantCulture) + extraOutputString
            });

            foreach (var input in this.dataInputMap.Keys)
			{
				if (input.Name == simulationOutput.Name)
				{
					input.Value = value;

					LabeledSliderControl control2 = this.dataInputMap[input];
                    control2.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(SliderUpdate), new object[]
                    {
                            control2,
                            value
                    });
                }
			}
		}

		/// <summary>
		/// Shows a parameter write and copies it into each read-parameter input with the same Name,
		/// updating both the view's Value and its text box. The box's Text is set directly, so none
		/// of its validation handlers run for mirrored values.
		/// </summary>
		private void OnWriteParamOutputChanged(SimulationWriteParameterBlockValueView writeParamOutput, string value)
		{
			if (this.writeParamOutputMap.ContainsKey(writeParamOutput) == false)
			{
				return;
			}

			Label control = this.writeParamOutputMap[writeParamOutput];
            _ = control.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(LabelUpdate), new object[]
            {
                    control,
                    value
            });

            foreach (var param in this.readParameterBlockMap.Keys)
			{
				if (param.Name == writeParamOutput.Name)
				{
					param.Value = value;

					TextBox control2 = this.readParameterBlockMap[param];
                    control2.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(TextBoxUpdate), new object[]
                    {
                            control2,
                            value
                    });
                }
			}
		}

		/// <summary>
		/// Same as the parameter-write handler, but user-parameter writes feed the read-block
		/// inputs held in readBlockMap.
		/// </summary>
		private void OnWriteUserParamOutputChanged(SimulationWriteUserParameterBlockValueView writeUserParamOutput, string value)
		{
			if (this.writeUserParamOutputMap.ContainsKey(writeUserParamOutput) == false)
			{
				return;
			}

			Label control = this.writeUserParamOutputMap[writeUserParamOutput];
            _ = control.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(LabelUpdate), new object[]
            {
                    control,
                    value
            });

            foreach (var param in this.readBlockMap.Keys)
			{
				if (param.Name == writeUserParamOutput.Name)
				{
					param.Value = value;

					TextBox control2 = this.readBlockMap[param];
                    control2.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(TextBoxUpdate), new object[]
                    {
                            control2,
                            value
                    });
                }
			}
		}

		/// <summary>
		/// Only the value label is updated; display outputs have no inputs to mirror into.
		/// </summary>
		private void OnDisplayValueOutputChanged(SimulationDisplayValueOutputView simulationOutput, string value)
		{
			if (this.displayValueOutputMap.ContainsKey(simulationOutput) == false)
			{
				return;
			}

			Label control = this.displayValueOutputMap[simulationOutput];
            _ = control.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(LabelUpdate), new object[]
            {
                    control,
                    value
            });
        }

		/// <summary>
		/// The guard checks displayValueOutputMap, but the label is read from
		/// displayDescriptionOutputMap. LoadOutputTable adds each display output to both maps in
		/// the same pass, so a key found in one is present in the other.
		/// </summary>
		private void OnDisplayDescriptionChanged(SimulationDisplayValueOutputView simulationOutput, string value)
		{
			if (this.displayValueOutputMap.ContainsKey(simulationOutput) == false)
			{
				return;
			}

			Label control = this.displayDescriptionOutputMap[simulationOutput];
            _ = control.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetLabelDelegate(LabelUpdate), new object[]
            {
                    control,
                    value
            });
        }

		/// <summary>
		/// Called through the dispatcher with [control, text]. Arguments of the wrong count or type
		/// are ignored without error, so callers must pass a string, as the handlers do with
		/// ToString.
		/// </summary>
		private void LabelUpdate(object[] arguments)
		{
			if (arguments.Length == 2 && arguments[0] is Label && arguments[1] is string)
			{
				((Label)arguments[0]).Content = arguments[1] as string;
			}
		}

		/// <summary>
		/// Sets a text box from [TextBox, string]; mismatched arguments do nothing.
		/// </summary>
		private void TextBoxUpdate(object[] arguments)
		{
			if (arguments.Length == 2 && arguments[0] is TextBox && arguments[1] is string)
			{
				((TextBox)arguments[0]).Text = arguments[1] as string;
			}
		}

		/// <summary>
		/// Expects the bool boxed as the second element. Assigning IsChecked raises the button's
		/// Checked or Unchecked event, which reaches the input handlers when a true button is
		/// changed.
		/// </summary>
		private void RadioButtonUpdate(object[] arguments)
		{
			if (arguments.Length == 2 && arguments[0] is RadioButton && arguments[1] is bool)
			{
				((RadioButton)arguments[0]).IsChecked = (bool)arguments[1];
			}
		}

		/// <summary>
		/// Needs a boxed double. Any other numeric type, such as an int, fails the "is double"
		/// check and leaves the slider unchanged.
		/// </summary>
		private void SliderUpdate(object[] arguments)
		{
			if (arguments.Length == 2 && arguments[0] is LabeledSliderControl && arguments[1] is double)
			{
				((LabeledSliderControl)arguments[0]).Value = (double)arguments[1];
			}
		}
	}
}

/*
 * Builds and keeps up to date a WPF grid that shows, for each monitored drive, a header row of
 * variable names and a data row of live values, plus optional start/stop, target speed and local
 * control cells. RebuildTable drives each rebuild: it can save column widths first, clears all
 * per-drive state in Cleanup, collects drive views and their columns through AddDriveView, and
 * then RefreshTable recreates rows, columns, splitters and filler bands before FreshValues fills
 * in the values. Column widths survive rebuilds in dictionaries keyed by each ColumnDefinition's
 * Tag. Drive-state and error events update controls through small object[] helpers run with
 * Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Monitor
{
	// Table showing live monitor values and local drive controls for each drive
	public partial class MonitorToolControl
	{
		#region Private fields
		/// <summary>
		/// Height in pixels of each header and data row. Each drive uses four grid rows (header,
		/// 2-pixel line, data, 2-pixel line), so one drive takes 2 × (28 + 2) = 60 pixels, and the
		/// filler-band arithmetic in RefreshTable depends on that.
		/// </summary>
		private static readonly int rowHeight = 28;
		private static readonly int horizontalSplitterLineWidth = 2;
		/// <summary>
		/// Width of the thin line columns between content columns. Grid column 0 and every even
		/// column from 2 on use it, and the GridSplitters are made the same width.
		/// </summary>
		private static readonly int gridLineWidth = 3;
		/// <summary>
		/// Pixels allowed per character when a cell's DefaultNumberOfCharacters sets a default
		/// width, so a cell expecting 8 characters starts at least 96 pixels wide.
		/// </summary>
		private static readonly int widthPerCharacter = 12;
		/// <summary>
		/// Smallest width a resizable column may take. A column at exactly this width counts as
		/// hidden for the double-click toggle in OnCanvasMouseDown.
		/// </summary>
		private static readonly double minColumnWidth = 6d;
		/// <summary>
		/// Extra pixels added to fixed-variable columns after measuring, and to columns widened for
		/// later drives in CreateColumn.
		/// </summary>
		private static readonly uint widthAdjustment = 14u;
		/// <summary>
		/// Minimum width of the trailing arrow column (tag -1), and also its pinned width when the
		/// grid is too narrow to give it more room.
		/// </summary>
		private static readonly uint widthBlankColumn = 30u;

		/// <summary>
		/// The status bar, menu and button controls below belong to the main window and are taken
		/// from it in the constructor; they stay null if the main window is not a MainWindow.
		/// </summary>
		private readonly LedControl commsLedControl;
		private readonly TextBlock commsTextBlock;
		private readonly MenuItem firmwareP2toPMMenuItem;
		private readonly MenuItem firmwareP2toSolarMenuItem;
		private readonly MenuItem firmwarePMtoP2MenuItem;
		private readonly MenuItem firmwareSolartoP2MenuItem;
		private readonly MenuItem firmwareUpgradeMenuItem;
		private readonly MenuItem OptistickFirmwareUpgradeMenuItem;
		private readonly MenuItem EthernetFirmwareUpgradeMenuItem;
		private readonly MenuItem languageChangeMenuItem;
		private readonly Button monitorDriveCtrlPanelButton;
		private readonly Separator separator2;
		private readonly Separator separator3;
		private readonly TextBlock statusTextBlock;
		/// <summary>
		/// Source of drives, connection state, comms type and settings; assigned through the
		/// DriveSystem setter, which also subscribes to its events.
		/// </summary>
		private DriveSystemView driveSystem;
		/// <summary>
		/// Grid column index of the header whose combo box selection last changed. CreateColumn
		/// recomputes the width of that column instead of reusing a saved width, so a newly chosen
		/// variable gets a fitting width.
		/// </summary>
		private int indexOfColumnWithChangedVariable;
		/// <summary>
		/// Last known size of the scroll viewer, written in OnMonitorScollerSizeChanged. Both stay
		/// zero until the first size change, so RefreshTable then adds no filler bands and the
		/// arrow column takes its pinned width.
		/// </summary>
		private double mainGridHeight;
		private double mainGridWidth;
		private bool showDriveControlPanel;
		/// <summary>
		/// Resource brush for header canvases and splitters. It is looked up in the DriveSystem
		/// setter before the first RebuildTable needs it.
		/// </summary>
		private Brush tableHeaderFillBrush;
		/// <summary>
		/// Culture used to format target speeds in OnMonitorValueChanged. It is null until
		/// UpdateSystemInfo runs, and string.Format then falls back to the current culture.
		/// </summary>
		private IFormatProvider theCultureInfo;

		private readonly List<Menu> addUserVarMenus = new List<Menu>();
		private readonly Dictionary<ComboBox, UserVariableSelectorView> comboBoxesToSelectors = new Dictionary<ComboBox, UserVariableSelectorView>();
		/// <summary>
		/// Per-drive dictionaries, all keyed by the same DriveView instances, hold the data-row
		/// text blocks and canvases, a one-row DataTable of values, and the fixed and user
		/// DataColumn lists. AddDriveView and BuildColumnList fill them with Dictionary.Add and
		/// Cleanup empties them, so a DriveView can be added only once between cleanups.
		/// </summary>
		private readonly Dictionary<DriveView, List<Canvas>> driveDataCanvasesDictionary = new Dictionary<DriveView, List<Canvas>>();
		private readonly Dictionary<DriveView, DataTable> driveDataTableDictionary = new Dictionary<DriveView, DataTable>();
		private readonly Dictionary<DriveView, List<TextBlock>> driveDataTextBlocksDictionary = new Dictionary<DriveView, List<TextBlock>>();
		private readonly Dictionary<DriveView, List<DataColumn>> driveFixedColumnsDictionary = new Dictionary<DriveView, List<DataColumn>>();
		private readonly Dictionary<DriveView, List<DataColumn>> driveUserColumnsDictionary = new Dictionary<DriveView, List<DataColumn>>();
		/// <summary>
		/// Monitor views in display order, possibly including null entries. Its index is the
		/// driveIndex used by every per-drive list and by the grid row 4 × driveIndex.
		/// </summary>
		private readonly List<DriveView> driveViews = new List<DriveView>();
		/// <summary>
		/// Grey overlays, one per driveViews entry, shown over a drive's four rows while its comms
		/// are down.
		/// </summary>
		private readonly List<Canvas> highlightCanvas = new List<Canvas>();
		private readonly List<Label> highlightLabel = new List<Label>();
		/// <summary>
		/// RefreshTable appends to these control lists for every driveViews entry, nulls included,
		/// so positions match driveViews and the handlers can find a drive with IndexOf(sender).
		/// </summary>
		private readonly List<CheckBox> localCheckboxes = new List<CheckBox>();
		private readonly Dictionary<MenuItem, DriveView> menuItemsToDriveViews = new Dictionary<MenuItem, DriveView>();
		private readonly TextBlock monitorWarningTextBlock = new TextBlock();
		/// <summary>
		/// Widths carried across rebuilds, keyed by ColumnDefinition tag: a variable ID for data
		/// columns, 254 for target speed, 255 for local control, -1 for the arrow column and 256
		/// upward for spacer columns. setDataColumns also reads it by enumeration position.
		/// </summary>
		private readonly Dictionary<int, GridLength> savedColumnWidths = new Dictionary<int, GridLength>();
		/// <summary>
		/// First computed width for each tag, kept across rebuilds and not cleared here. The
		/// double-click toggle restores widths from it, and the control-column updates read its
		/// entries 254 and 255.
		/// </summary>
		private readonly Dictionary<int, double> savedDefaultColumnWidths = new Dictionary<int, double>();
		private readonly List<Button> startButtons = new List<Button>();
		private readonly List<Button> stopButtons = new List<Button>();
		private readonly List<TextBox> targetTextBoxes = new List<TextBox>();
		private readonly List<TextBlock> targetUnitsTextBlocks = new List<TextBlock>();

		/// <summary>
		/// All setter delegates share the signature void(object[]), so each one wraps a helper that
		/// unpacks the array; the delegate type name does not limit which helper it can wrap.
		/// </summary>
		private delegate void SetButtonDelegate(object[] arguments);
		private delegate void SetButtonToolTipDelegate(object[] arguments);
		private delegate void SetButtonVisibilityDelegate(object[] arguments);
		private delegate void SetCanvasVisibilityDelegate(object[] arguments);
		private delegate void SetCheckBoxCheckedDelegate(object[] arguments);
		private delegate void SetCheckBoxEnableDelegate(object[] arguments);
		private delegate void SetCheckBoxTooltipsDelegate(object[] arguments);
		private delegate void SetColumnWidthDelegate(object[] arguments);
		private delegate void SetGridRowDefinitionEnableDelegate(object[] arguments);
		private delegate void SetLabelContentDelegate(object[] arguments);
		private delegate void SetLedControlDelegate(object[] arguments);
		private delegate void SetLedTextDelegate(object[] arguments);
		private delegate void SetTextBlockForegroundDelegate(object[] arguments);
		private delegate void SetTextBlockPropertyDelegate(object[] arguments);
		private delegate void SetTextBoxEnableDelegate(object[] arguments);
		private delegate void SetTextBoxTextDelegate(object[] arguments);
		private delegate void SetTextBoxTooltipsDelegate(object[] arguments);
		#endregion

		#region Constructors
		/// <summary>
		/// Takes the drive system to display and a text block, owned by the caller, that shows
		/// warning messages.
		/// </summary>
		public MonitorToolControl(DriveSystemView driveSystem, TextBlock warningMsgTextBlock)
		{
			this.InitializeComponent();

			// Most controls used later belong to the main window. If it is missing or of another
			// type, the constructor stops here, leaving those fields null and no drive system
			// attached.
			var mainWindow = Application.Current.MainWindow as MainWindow;
			if (mainWindow == null)
				return;

			monitorWarningTextBlock = warningMsgTextBlock;

			// The panel button must be captured before DriveSystem is assigned, because that
			// setter rebuilds the table, and an online rebuild sets this button's IsEnabled.
			this.monitorDriveCtrlPanelButton = mainWindow.monitorPopupCtrlButton;

			DriveSystem = driveSystem;
			// The arrow column and the filler bands depend on the viewer size, so each size change
			// stores the new size and rebuilds the table.
			this.monitorToolScrollViewer.SizeChanged += OnMonitorScollerSizeChanged;

			this.firmwareUpgradeMenuItem = mainWindow.updateFirmwareMenuItem;
			this.OptistickFirmwareUpgradeMenuItem = mainWindow.optistickUpgradeMenuItem;
			this.EthernetFirmwareUpgradeMenuItem = mainWindow.EthernetModuleUpgradeMenuItem;
			this.firmwareP2toPMMenuItem = mainWindow.ChangeP2ToPmMenuItem;
			this.firmwarePMtoP2MenuItem = mainWindow.changePMtoP2MenuItem;
			this.firmwareP2toSolarMenuItem = mainWindow.changeP2toSolarMenuItem;
			this.firmwareSolartoP2MenuItem = mainWindow.changeSolartoP2MenuItem;
			this.languageChangeMenuItem = mainWindow.languageMenuItem;
			this.separator2 = mainWindow.separator2;
			this.separator3 = mainWindow.separator3;
			this.commsLedControl = mainWindow.commsLedControl;
			this.commsTextBlock = mainWindow.commsTextBlock;
			this.statusTextBlock = mainWindow.statusTextBlock;

			// Opens the modal drive control panel; its dialog result decides
			// ShowDriveControlPanel.
			this.monitorDriveCtrlPanelButton.Click += OnShowDriveCtrlPanel;

			// Any left click in the grid hides the warning text.
			this.monitorDrivesGrid.MouseLeftButtonDown += OnMainGridButtonDown;

			this.separator2.Visibility = Visibility.Hidden;
			this.separator3.Visibility = Visibility.Hidden;
		}
		#endregion

		#region Private properties
		// The system of drives
		private DriveSystemView DriveSystem
		{
			// Subscribes to drive-list and connection changes, loads the header brush, then builds
			// the table right away from the drives currently known.
			set
			{
				this.driveSystem = value;
				this.driveSystem.DrivesChanged += OnDrivesChanged;
				this.driveSystem.ConnectionStateChanged += new DriveSystemView.ConnectedStateChangedEventHandler(this.DriveSystem_ConnectionStateChanged);

				// Loaded before RebuildTable, because CreateColumn, setDataColumns and
				// RefreshTable paint headers and splitters with it.
				this.tableHeaderFillBrush = (Brush)Application.Current.FindResource("tableHeaderFillBrush");

				RebuildTable(true);
			}
		}

		// True if the arrow column has a fixed width
		private bool fixedArrowColumnWidth = true;

		// Control showing Monitor drive controls
		private bool ShowDriveControlPanel
		{
			get { return showDriveControlPanel; }
			set
			{
				// Only a real change calls OnDriveControlDisplayChanged, which resizes the control
				// columns; assigning the current value does nothing.
				if (showDriveControlPanel != value)
				{
					showDriveControlPanel = value;
					OnDriveControlDisplayChanged();
				}
			}
		}
		#endregion

		#region Private functions
		// Rebuild the monitor table using the latest drive properties values
		private void RebuildTable(bool saveColumnWidths)
		{
			// Pass true to capture the widths currently on screen before the grid is torn down.
			// Pass false to keep whatever savedColumnWidths already holds, as after a double-click
			// reset or a viewer resize.
			if (saveColumnWidths)
			{
				SaveColumnWidths();
			}

			Cleanup();
			// Offline, only the drive system's MonitorDrive is shown. If there is none, the method
			// returns after Cleanup without calling RefreshTable, so the grid keeps its previous
			// children while every tracking list is empty.
			if (!this.driveSystem.IsOnline)
			{
				if (this.driveSystem.MonitorDrive != null)
				{
					AddDriveView(this.driveSystem.MonitorDrive.Monitor);
				}
				else
				{
					return;
				}
			}
			else
			{
				bool monitorMode = false;
				// Online, every drive is added even when its Monitor is null, so driveViews
				// positions match the drive list. The panel button is enabled if any added monitor
				// has monitoring enabled.
				foreach (OptiToolsStudio.DriveView driveView in this.driveSystem.Drives)
				{
					AddDriveView(driveView.Monitor);
					if (driveView.Monitor != null)
					{
						monitorMode |= driveView.Monitor.Drive.IsMonitorEnabled;
					}
				}
				this.monitorDriveCtrlPanelButton.IsEnabled = monitorMode;
			}

			RefreshTable();
		}

		// Remove all drive views and associated data
		private void Cleanup()
		{
			// Detaches the handlers that AddDriveView attached, so a view that is added again in
			// the same rebuild is not subscribed twice.
			foreach (DriveView driveView in this.driveViews)
			{
				if (driveView != null)
				{
					driveView.UserVariablesTableView.CellAdded -= OnDriveVariablesChanged;
					driveView.UserVariablesTableView.CellRemoved -= OnDriveVariablesChanged;
					driveView.DriveControlPanelView.DriveStateUpdated -= OnDriveStateChanged;
					driveView.Drive.ActualDrive.ErrorMsgChanged -= OnMonitorErrMsgChanged;
					driveView.Drive.StateEnableUpdated -= OnDriveMonitorEnableUpdate;
				}
			}

			// Emptying the dictionaries lets AddDriveView call Dictionary.Add again for the same
			// DriveView instances without a duplicate-key exception.
			this.driveViews.Clear();

			this.driveFixedColumnsDictionary.Clear();
			this.driveUserColumnsDictionary.Clear();

			this.driveDataTextBlocksDictionary.Clear();
			this.driveDataCanvasesDictionary.Clear();
			this.driveDataTableDictionary.Clear();

			this.localCheckboxes.Clear();
			this.targetTextBoxes.Clear();
			this.targetUnitsTextBlocks.Clear();
			this.startButtons.Clear();
			this.stopButtons.Clear();
			this.addUserVarMenus.Clear();

			this.highlightCanvas.Clear();
			this.highlightLabel.Clear();

			this.menuItemsToDriveViews.Clear();
			this.comboBoxesToSelectors.Clear();
		}

		// Record existing width of each column with a tag of the variable ID
		private void SaveColumnWidths()
		{
			// Widths will be zero if the window has not been drawn yet
			if (monitorDrivesGrid.ColumnDefinitions.Count == 0)
				return;
			// Only the first column's width is tested as the sign of a finished layout; returning
			// here leaves the earlier saved widths in place.
			if (monitorDrivesGrid.ColumnDefinitions[0].ActualWidth == 0)
				return;

			// Reset column widths list
			savedColumnWidths.Clear();

			// Save all columns widths, using tag information from definitions list
			foreach (var columnDef in monitorDrivesGrid.ColumnDefinitions)
			{
				double width = columnDef.ActualWidth;
				// Untagged definitions (line columns, and the start/stop button column) are
				// skipped. Tagged ones are stored by tag, so a data column's width follows its
				// variable ID.
				if (columnDef.Tag != null)
					UpdateSavedColumnWidth((int)columnDef.Tag, new GridLength(width));
			}
		}

		// Collect the variable property data together
		private void AddDriveView(DriveView driveView)
		{
			// A null view is still appended to driveViews to hold its position, but gets no
			// dictionaries, columns or event subscriptions.
			if (driveView != null)
			{
				driveDataTextBlocksDictionary.Add(driveView, new List<TextBlock>());
				driveDataCanvasesDictionary.Add(driveView, new List<Canvas>());
				driveDataTableDictionary.Add(driveView, new DataTable());
				// Adding or removing a user variable cell rebuilds the table. A drive state update
				// refreshes values through OnMonitorValueChanged.
				driveView.UserVariablesTableView.CellAdded += OnDriveVariablesChanged;
				driveView.UserVariablesTableView.CellRemoved += OnDriveVariablesChanged;
				driveView.DriveControlPanelView.DriveStateUpdated += OnDriveStateChanged;
			}

			this.driveViews.Add(driveView);

			if (driveView == null)
				return;

			BuildColumnList(driveView);

			driveView.Drive.StateEnableUpdated += OnDriveMonitorEnableUpdate;
			driveView.Drive.ActualDrive.ErrorMsgChanged += OnMonitorErrMsgChanged;
		}

		/// <summary>
		/// Creates one DataColumn per variable cell, fixed cells first and then user cells, named
		/// by the cell label; setDataColumns later lays them out in the same order. CreateColumn
		/// adds them to a DataTable, whose Columns.Add rejects duplicate names, so labels within
		/// one drive must be distinct.
		/// </summary>
		private void BuildColumnList(DriveView driveView)
		{
			// Assemble columns from data
			var fixedColumns = new List<DataColumn>();
			var userColumns = new List<DataColumn>();
			foreach (VariableCellView view in driveView.FixedVariablesTableView.GetCells())
			{
				// Create column object
				DataColumn column = new DataColumn
				{
					ColumnName = view.Label,
					Caption = view.Hint
				};
				fixedColumns.Add(column);
			}
			// User cells follow. One without a hint gets a caption formatted with the drive's
			// maximum number of user variables, and that caption becomes the header tooltip of a
			// blank-named column.
			foreach (VariableCellView view in driveView.UserVariablesTableView.GetCells())
			{
				// Create column object
				DataColumn column = new DataColumn
				{
					ColumnName = view.Label,
					Caption = view.Hint ?? string.Format(Strings.monitorSelectUserVariableTooltip, driveView.UserVariablesTableView.MaximumUserVariable)
				};
				userColumns.Add(column);
			}

			this.driveFixedColumnsDictionary.Add(driveView, fixedColumns);
			this.driveUserColumnsDictionary.Add(driveView, userColumns);
		}

		/// <summary>
		/// Matches by label, checking fixed cells before user cells, and returns null when no cell
		/// has that label. CreateColumn reads VariableID from the result without a null check, so
		/// every column passed in must come from the same drive's cells.
		/// </summary>
		private VariableCellView FindCellViewForColumn(DriveView driveView, DataColumn column)
		{
			VariableCellView cellView = null;
			foreach (VariableCellView view in driveView.FixedVariablesTableView.GetCells())
			{
				if (view.Label == column.ColumnName)
				{
					cellView = view;
					break; // Leave for loop
				}
			}
			if (cellView != null)
				return cellView;
			foreach (VariableCellView view in driveView.UserVariablesTableView.GetCells())
			{
				if (view.Label == column.ColumnName)
				{
					cellView = view;
					break; // Leave for loop
				}
			}
			return cellView;
		}

		// Creat a single column
		private void CreateColumn(DriveView driveView, int driveIndex, DataColumn column, int colCounter, bool arrowColumn, bool disableArrowColumn)
		{
			// Create column header
			var headerCanvas = new Canvas
			{
				Background = this.tableHeaderFillBrush
			};

			// We will create a combo box for user variables and a text block for fixed variables
			FrameworkElement valueControl;

			// Creates the header canvas and the data cell for one column of one drive. For the
			// first drive it also appends the definition pair (content plus 3-pixel line) at grid
			// column colCounter × 2 + 7. For later drives the definition already exists and can
			// only be widened.
			uint headerItemLeftOffset = widthAdjustment, headerItemTopOffset = 0, dataItemLeftOffset = 0;

			var cellView = FindCellViewForColumn(driveView, column);
			var userVariableColumnCellView = cellView as UserVariableCellView;
			// User-variable columns get a combo box that lists the selector's identifiers, with
			// the current one preselected. Other columns get a white text block showing the label.
			if (userVariableColumnCellView != null)
			{
				var comboBox = new ComboBox();
				// The arrow column (named a single space) uses a blank style and is disabled when
				// the drive's DisableArrowColumn is set.
				if (arrowColumn)
				{
					comboBox.Style = (Style)FindResource("monitorBlankComboBoxStyle");
					comboBox.IsEnabled = !disableArrowColumn;
				}
				else
				{
					comboBox.Style = (Style)FindResource("monitorComboBoxStyle");
				}

				// Add a combo box item for each property of the drive
				foreach (string property in userVariableColumnCellView.Selector.AvailableIdentifiers)
				{
					var comboBoxItem = new ComboBoxItem
					{
						Content = property,
						Style = (Style)this.FindResource("userVariablesComboBoxItem")
					};
					comboBox.Items.Add(comboBoxItem);

					// SelectedItem is set before SelectionChanged is hooked below, so this initial
					// choice does not run ComboBoxSelectionChanged.
					if (property == userVariableColumnCellView.Selector.SelectedIdentifier)
						comboBox.SelectedItem = comboBoxItem;
				}
				comboBox.Background = Brushes.Transparent;

				// Lets ComboBoxSelectionChanged find, from the sender combo box, which selector to
				// update.
				this.comboBoxesToSelectors[comboBox] = userVariableColumnCellView.Selector;

				comboBox.SelectionChanged += ComboBoxSelectionChanged;

				valueControl = comboBox;

				// Not very elegant but.......
				headerItemLeftOffset = widthAdjustment;
				if (arrowColumn)
				{
					comboBox.Width = widthBlankColumn - 5;
					headerItemTopOffset = 2;
					dataItemLeftOffset = 0;
				}
				else
				{
					headerItemTopOffset = 2;
					dataItemLeftOffset = 5;
				}
			}
			else
			{
				// Fixed display item
				valueControl = new TextBlock
				{
					Text = column.ColumnName,
					Background = Brushes.Transparent,
					Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255))
				};
				headerItemLeftOffset = widthAdjustment;
				headerItemTopOffset = 5;
				dataItemLeftOffset = 10;
			}
			// Header controls are 6 pixels shorter than the 28-pixel row.
			valueControl.Height = rowHeight - 6;
			// A column whose name is a single space shows its caption as tooltip instead of the
			// blank name.
			headerCanvas.ToolTip = column.ColumnName != " " ? column.ColumnName : column.Caption;
			// The variable ID tag is how OnCanvasSizeChanged finds this column's saved width and
			// definition.
			headerCanvas.Tag = cellView.VariableID;

			// Assign consistent left offset to allow GridSplitters to work properly
			// 'Fixed column' width adjustment - values similar to the adjustment for the previous to the last header column 
			// header column contents are centralised.
			int actualMaxColumnCount = (monitorDrivesGrid.ColumnDefinitions.Count - 1) / 2 - 3;
			// actualMaxColumnCount counts the data columns already defined: column 0, six control
			// columns, then two definitions per data column. For example, 13 definitions give (13
			// - 1) / 2 - 3 = 3, so colCounter 3 needs a new pair and colCounter 2 already has one.
			// savedColCount, saved widths minus two, is compared with colCounter + 1 to decide
			// whether saved widths reach this position.
			int savedColCount = savedColumnWidths.Count - 2;
			// Grid index of this column's content definition (colCounter × 2 + 7), compared with
			// indexOfColumnWithChangedVariable.
			int columnDefIndex = (colCounter + 3) * 2 + 1;

			bool isSavedColumn = false;
			// True when a width has been saved under this column's variable ID.
			foreach (int tag in savedColumnWidths.Keys)
			{
				if (tag == cellView.VariableID)
				{
					isSavedColumn = true;
					break;
				}
			}

			// New definition: a saved width is reused only when enough widths were saved, this
			// column's variable was not just changed in its combo box, and its variable ID has a
			// saved entry; otherwise the width is computed.
			if (actualMaxColumnCount < colCounter + 1)
			{
				// Check if column width was saved before otherwise autosize it
				double columnWidth = MonitorToolControl.minColumnWidth;
				if (savedColCount >= colCounter + 1 && indexOfColumnWithChangedVariable != columnDefIndex && isSavedColumn)
				{
					// Use saved column width from the existing column
					GridLength columnGridWidth = this.savedColumnWidths[cellView.VariableID];
					columnWidth = columnGridWidth.Value;
				}
				else
				{
					// Use the maximum of the default column width and the size of the column title 
					double textWidth = MonitorToolControl.minColumnWidth;
					// The computed width is the larger of DefaultNumberOfCharacters × 12 and the
					// measured header control plus 6, and fixed columns then get 14 more. For
					// example, 8 characters give 96 and a measured 50 gives 56, so a fixed column
					// ends at 96 + 14 = 110.
					if (userVariableColumnCellView is UserVariableCellView)
					{
						foreach (VariableCellView view in driveView.UserVariablesTableView.GetCells())
						{
							if (view.Label == column.ColumnName)
							{
								textWidth = (long)view.DefaultNumberOfCharacters * MonitorToolControl.widthPerCharacter;
								break; // Leave foreach (VariableCellView view in driveView.UserVariablesTableView.GetCells())
							}
						}
					}
					else
					{
						foreach (VariableCellView view in driveView.FixedVariablesTableView.GetCells())
						{
							if (view.Label == column.ColumnName)
							{
								textWidth = (long)view.DefaultNumberOfCharacters * MonitorToolControl.widthPerCharacter;
								break; // Leave foreach (VariableCellView view in driveView.FixedVariablesTableView.GetCells())
							}
						}
					}

					// Measuring against infinite space gives the control's natural width in
					// DesiredSize without a layout pass.
					valueControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
					double desiredWidth = valueControl.DesiredSize.Width + 6;
					columnWidth = desiredWidth > textWidth ? desiredWidth : textWidth;
					if (!(userVariableColumnCellView is UserVariableCellView))
						columnWidth += widthAdjustment;
				}

				// Ensure saved default columns dictionary has a complete list of defaults
				if (!savedDefaultColumnWidths.Keys.ToList().Contains(cellView.VariableID))
					savedDefaultColumnWidths.Add(cellView.VariableID, columnWidth);

				// The arrow column takes the space left over. fixedWidthColumns sums the Width
				// values of all definitions so far. When the grid is narrower than that sum plus
				// 30 plus 3, the column is pinned to 30 pixels. Otherwise it starts at the
				// remainder, for example 800 - 600 - 3 = 197, with 30 as minimum.
				// fixedArrowColumnWidth records the case for OnCanvasSizeChanged.
				if (arrowColumn)
				{
					// New method provides a fixed width gap between variable columns
					double fixedWidthColumns = this.monitorDrivesGrid.ColumnDefinitions.Sum(columnDef => columnDef.Width.Value);

					if (mainGridWidth < fixedWidthColumns + MonitorToolControl.widthBlankColumn + MonitorToolControl.gridLineWidth)
					{
						fixedArrowColumnWidth = true;
						monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition()
						{
							Width = new GridLength(MonitorToolControl.widthBlankColumn, GridUnitType.Star),
							MinWidth = MonitorToolControl.widthBlankColumn,
							MaxWidth = MonitorToolControl.widthBlankColumn,
							Tag = -1
						});
					}
					else
					{
						fixedArrowColumnWidth = false;
						monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition()
						{
							Width = new GridLength(mainGridWidth - fixedWidthColumns - MonitorToolControl.gridLineWidth, GridUnitType.Star),
							MinWidth = MonitorToolControl.widthBlankColumn,
							Tag = -1
						});
					}
				}
				else
				{
					// A regular data column starts at the chosen width, can be dragged down to 6
					// pixels, and carries its variable ID as tag for SaveColumnWidths and the
					// resize handlers.
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(columnWidth),
						MinWidth = MonitorToolControl.minColumnWidth,
						Tag = cellView.VariableID
					});
				}
				// Every content column is followed by a fixed 3-pixel line column; RefreshTable
				// puts its GridSplitters on these line columns.
				monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(MonitorToolControl.gridLineWidth),
					MaxWidth = MonitorToolControl.gridLineWidth,
					MinWidth = MonitorToolControl.gridLineWidth
				});
			}
			else
			{
				// When new column enable only changes width of its column

				if (savedColCount < colCounter + 1 || indexOfColumnWithChangedVariable == columnDefIndex)
				{
					// Measure text width
					double textWidth = MonitorToolControl.minColumnWidth;
					// Existing definition, reached by later drives: the width is recomputed only
					// if too few widths were saved or this column's variable was just changed. The
					// label is searched in both cell lists, and the last match found sets
					// textWidth.
					foreach (VariableCellView view in driveView.FixedVariablesTableView.GetCells())
					{
						if (view.Label == column.ColumnName)
						{
							textWidth = (long)view.DefaultNumberOfCharacters * MonitorToolControl.widthPerCharacter;
						}
					}
					foreach (VariableCellView view in driveView.UserVariablesTableView.GetCells())
					{
						if (view.Label == column.ColumnName)
						{
							textWidth = (long)view.DefaultNumberOfCharacters * MonitorToolControl.widthPerCharacter;
						}
					}

					valueControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
					double desiredWidth = valueControl.DesiredSize.Width + 6;
					double maxWidth = desiredWidth > textWidth ? desiredWidth : textWidth;

					// If column not found update its width with maximum of the following:
					// 1) Default column width
					// 2) Title width
					if (this.monitorDrivesGrid.ColumnDefinitions[columnDefIndex].ActualWidth < maxWidth)
					{
						// Update default column width to make sure
						// previously saved column width are compared
						// against the latest values
						
						if (!arrowColumn)
						{
							// Widening only: a definition narrower than the needed width grows to
							// it plus 14, and the stored default follows, so a later double-click
							// restores the new width. The arrow column is left as it is here.
							if (savedDefaultColumnWidths.Keys.ToList().Contains(cellView.VariableID))
								savedDefaultColumnWidths[cellView.VariableID] = maxWidth + widthAdjustment;
							this.monitorDrivesGrid.ColumnDefinitions[columnDefIndex].Width = new GridLength(maxWidth + widthAdjustment);
						}
					}
				}
			}

			// The DataColumn joins the drive's DataTable, and a text block inside a clipped canvas
			// becomes the data cell in row 4 × driveIndex + 2, under the header. Indexing by
			// colCounter works because setDataColumns cleared these lists and keeps their count
			// equal to colCounter before each call.
			driveDataTableDictionary[driveViews[driveIndex]].Columns.Add(column);
			driveDataTextBlocksDictionary[driveViews[driveIndex]].Add(new TextBlock());
			driveDataCanvasesDictionary[driveViews[driveIndex]].Add(new Canvas());
			driveDataCanvasesDictionary[driveViews[driveIndex]][colCounter].Background = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");
			// Double-clicking a data cell resets widths the same way as double-clicking a header.
			driveDataCanvasesDictionary[driveViews[driveIndex]][colCounter].MouseLeftButtonDown += OnCanvasMouseDown;
			driveDataCanvasesDictionary[driveViews[driveIndex]][colCounter].SetValue(Canvas.ClipToBoundsProperty, true);
			driveDataCanvasesDictionary[driveViews[driveIndex]][colCounter].Children.Add(driveDataTextBlocksDictionary[driveViews[driveIndex]][colCounter]);
			Canvas.SetLeft(driveDataTextBlocksDictionary[driveViews[driveIndex]][colCounter], 10);
			Canvas.SetTop(driveDataTextBlocksDictionary[driveViews[driveIndex]][colCounter], 5);
			this.monitorDrivesGrid.Children.Add(driveDataCanvasesDictionary[driveViews[driveIndex]][colCounter]);
			Grid.SetColumn(driveDataCanvasesDictionary[driveViews[driveIndex]][colCounter], colCounter * 2 + 7);
			Grid.SetRow(driveDataCanvasesDictionary[driveViews[driveIndex]][colCounter], 4 * driveIndex + 2);

			// Let users start resizing column
			// Only add resize handler to first drive column header
			headerCanvas.MouseLeftButtonDown += OnCanvasMouseDown;
			// Only the first drive's header reports size changes, so a drag on the shared column
			// definition is handled once instead of once per drive.
			if (driveIndex == 0)
				headerCanvas.SizeChanged += OnCanvasSizeChanged;
			headerCanvas.Margin = new Thickness(0, 2, 0, 0);
			headerCanvas.Children.Add(valueControl);
			Canvas.SetLeft(valueControl, dataItemLeftOffset);
			Canvas.SetTop(valueControl, headerItemTopOffset);
			this.monitorDrivesGrid.Children.Add(headerCanvas);
			Grid.SetColumn(headerCanvas, colCounter * 2 + 7);
			Grid.SetRow(headerCanvas, 4 * driveIndex);
		}

		// Populate table with grid controls that replace the described in 'ListFixedColumns' and 'ListUserColumns'
		private void RefreshTable()
		{
			// Data for each row
			foreach (DataTable driveTable in this.driveDataTableDictionary.Values)
			{
				// Old rows are removed from each drive's DataTable here; FreshValues adds the
				// single new row at the end of the rebuild.
				driveTable.Clear();
			}

			// Update rows
			monitorDrivesGrid.Children.Clear();
			monitorDrivesGrid.RowDefinitions.Clear();
			monitorDrivesGrid.ColumnDefinitions.Clear();
			// Each entry, null or not, gets four consecutive rows (header, line, data, line), so
			// drive i starts at row 4 × i.
			foreach (DriveView drive in this.driveViews)
			{
				monitorDrivesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowHeight) });
				monitorDrivesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(horizontalSplitterLineWidth) });
				monitorDrivesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowHeight) });
				monitorDrivesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(horizontalSplitterLineWidth) });
			}

			// Update columns

			// Add one column for user controls
			monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(gridLineWidth)
			});

			// Count maximum number of columns
			int maxColumnCount = 0;
			foreach (DriveView driveView in this.driveViews)
			{
				if (driveView != null)
				{
					// maxColumnCount is the largest total of fixed plus user columns over all
					// drives. setDataColumns pads narrower drives with spacer positions so that
					// each drive's arrow column lands on the last position.
					int colCount = this.driveFixedColumnsDictionary[driveView].Count + this.driveUserColumnsDictionary[driveView].Count;
					if (colCount > maxColumnCount)
						maxColumnCount = colCount;
				}
			}

			// When any drive is under local control, the start/stop and speed columns are built
			// with real widths. Otherwise they are created at zero width, and
			// OnMonitorValueChanged or OnDriveControlDisplayChanged can open them later.
			bool driveMode = false;
			foreach (DriveView view in this.driveViews)
			{
				if (view != null)
					driveMode |= view.Drive.IsUnderLocalControl;
			}

			// Assign controls for each row, saving them in data tables
			int driveIndex = 0;
			foreach (DriveView driveView in this.driveViews)
			{
				// User controls
				startButtons.Add(new Button());
				stopButtons.Add(new Button());
				targetTextBoxes.Add(new TextBox());
				targetUnitsTextBlocks.Add(new TextBlock());
				localCheckboxes.Add(new CheckBox());
				highlightCanvas.Add(new Canvas());
				highlightLabel.Add(new Label());
				if (driveView != null)
				{
					// SetUserControl must run before setDataColumns: for the first drive it
					// appends definitions 1 to 6, which the data-column index colCounter × 2 + 7
					// assumes are already there.
					SetUserControl(driveView, driveIndex, driveMode);
					setDataColumns(driveIndex, maxColumnCount, driveView);
					highlightCanvas[driveIndex].Opacity = 0.6;
					highlightCanvas[driveIndex].Background = Brushes.LightGray;
					// The overlay starts hidden unless the drive already reports comms down, and
					// OnCommsLost toggles it later. It spans four rows, and from column 1 across
					// the number of definitions present at this point.
					highlightCanvas[driveIndex].Visibility = driveView.Drive.ActualDrive.CommsDown ? Visibility.Visible : Visibility.Collapsed;
					highlightCanvas[driveIndex].Tag = 1000 + driveIndex;
					highlightLabel[driveIndex].Content = Strings.statusBarLostCommsLabel;
					highlightLabel[driveIndex].VerticalContentAlignment = VerticalAlignment.Center;
					highlightLabel[driveIndex].HorizontalContentAlignment = HorizontalAlignment.Center;
					// The label is two rows high and as wide as the whole control, so the red
					// lost-comms text lies across the drive's rows.
					highlightLabel[driveIndex].Height = rowHeight * 2;
					highlightLabel[driveIndex].Width = ActualWidth;
					highlightLabel[driveIndex].Foreground = Brushes.Red;
					highlightLabel[driveIndex].FontSize = 30;
					highlightLabel[driveIndex].VerticalAlignment = VerticalAlignment.Stretch;
					highlightLabel[driveIndex].HorizontalAlignment = HorizontalAlignment.Left;
					highlightCanvas[driveIndex].Children.Add(highlightLabel[driveIndex]);
					this.monitorDrivesGrid.Children.Add(highlightCanvas[driveIndex]);
					Grid.SetColumn(highlightCanvas[driveIndex], 1);
					Grid.SetRow(highlightCanvas[driveIndex], 4 * driveIndex);
					Grid.SetColumnSpan(highlightCanvas[driveIndex], monitorDrivesGrid.ColumnDefinitions.Count);
					Grid.SetRowSpan(highlightCanvas[driveIndex], 4);
				}
				driveIndex++;
			}

			// Restore column lines
			driveIndex = 0;
			foreach (DriveView driveView in this.driveViews)
			{
				if (driveView != null)
				{
					// Draws a black line on top of each header row and under each data row,
					// spanning all column definitions.
					var borderTop = new Border
					{
						BorderThickness = new Thickness(0, 1, 0, 0),
						BorderBrush = Brushes.Black
					};
					monitorDrivesGrid.Children.Add(borderTop);
					Grid.SetRow(borderTop, driveIndex * 4);
					Grid.SetColumnSpan(borderTop, monitorDrivesGrid.ColumnDefinitions.Count);

					var borderBottom = new Border
					{
						BorderThickness = new Thickness(0, 0, 0, 1),
						BorderBrush = Brushes.Black
					};
					monitorDrivesGrid.Children.Add(borderBottom);
					Grid.SetRow(borderBottom, driveIndex * 4 + 2);
					Grid.SetColumnSpan(borderBottom, monitorDrivesGrid.ColumnDefinitions.Count);
				}
				driveIndex++;
			}

			// Insert column splitters after first splitter
			int splitterCount = (monitorDrivesGrid.ColumnDefinitions.Count - 1) / 2 - 1;
			// Splitters go on line columns 4, 6, 8 and so on, in each drive's header row, and
			// resize the columns on both sides. With 3 data columns there are 13 definitions, so
			// splitterCount = (13 - 1) / 2 - 1 = 5 and j = 1 to 4 places splitters at 4, 6, 8 and
			// 10. i steps by four and i / 4 is the drive index.
			for (int i = 0; i < this.driveViews.Count * 4; i = i + 4)
			{
				for (int j = 1; j < splitterCount; j++)
				{
					if (this.driveViews[i / 4] != null)
					{
						GridSplitter splitter = new GridSplitter
						{
							Margin = new Thickness(0, 2, 0, 0),
							Background = this.tableHeaderFillBrush,
							Opacity = 0.4,
							ResizeBehavior = GridResizeBehavior.PreviousAndNext,
							Width = gridLineWidth
						};
						monitorDrivesGrid.Children.Add(splitter);
						Grid.SetColumn(splitter, j * 2 + 2);
						Grid.SetRow(splitter, i);
					}
				}
			}

			// Finish with empty rows to add background colour changes
			if (this.driveViews.Count < 8)
			{
				// Define number of empty rows leaving room for one rows after the last row
				int drawingAreaHeight = (int)Math.Floor(mainGridHeight);
				int numberOfRows = 16;          // Some large number 
				int remainingPx = 0;
				numberOfRows = Math.DivRem(drawingAreaHeight, rowHeight + horizontalSplitterLineWidth, out remainingPx);
				numberOfRows = numberOfRows - (this.driveViews.Count * 2) - 1;
				bool dontFitRow = remainingPx != 0 || !(mainGridHeight - drawingAreaHeight == 0.0);
				double rowSize = remainingPx + this.mainGridHeight - drawingAreaHeight;
				// Add extra row for the case where row does not fit in remining drawing surface
				if (dontFitRow) numberOfRows++;

				// Insert empty  rows 
				for (int row = 0; row < numberOfRows; row++)
				{
					// Counter for the columns in a single row
					int colCounter = 0;

					// Add rows for the backgrounds
					if (row % 2 == 0)
					{
						// Even bands use the odd-entry brush and odd bands the even-entry brush;
						// both branches size the row the same way. Filler rows start at row
						// driveViews.Count × 4, just after the drives.
						if (dontFitRow && row == numberOfRows - 1)
						{
							monitorDrivesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowSize) });
						}
						else
						{
							monitorDrivesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowHeight + horizontalSplitterLineWidth) });
						}

						// One rectangle per column definition paints the band across the full
						// width.
						foreach (ColumnDefinition columnDef in monitorDrivesGrid.ColumnDefinitions)
						{
							Rectangle rect = new Rectangle();
							rect.Fill = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");
							monitorDrivesGrid.Children.Add(rect);
							Grid.SetRow(rect, this.driveViews.Count * 4 + row);
							Grid.SetColumn(rect, colCounter);
							colCounter++;
						}
					}
					else
					{
						if (dontFitRow && row == numberOfRows - 1)
						{
							monitorDrivesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowSize) });
						}
						else
						{
							monitorDrivesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowHeight + horizontalSplitterLineWidth) });
						}

						foreach (ColumnDefinition columnDef in monitorDrivesGrid.ColumnDefinitions)
						{
							Rectangle rect = new Rectangle
							{
								Fill = (Brush)Application.Current.FindResource("tableEvenEntryBackgroundBrush")
							};
							monitorDrivesGrid.Children.Add(rect);
							Grid.SetRow(rect, this.driveViews.Count * 4 + row);
							Grid.SetColumn(rect, colCounter);
							colCounter++;
						}
					}
				}
			}

			// FreshValues writes the current values into the cells just created.
			this.FreshValues();
		}

		// Add all columns in 'userVariablesList', 'fixedVariablesList' to list of the data columns 
		private void SetUserControl(DriveView driveView, int driveIndex, bool isLocalControl)
		{
			// Controls
			// Start button
			var canvas = new Canvas
			{
				ToolTip = driveView.DriveControlPanelView.StartButtonReversesMotor ? Strings.monitorReverseButtonTooltip : Strings.monitorStartButtonTooltip
			};
			// Builds the first three cells of a drive: start and stop buttons in column 1, target
			// speed in column 3 and local control in column 5, each with a header-row and a
			// data-row canvas. Only the first drive adds definitions 1 to 6; later drives place
			// their canvases into the existing ones.
			startButtons[driveIndex].Width = rowHeight - 4;
			startButtons[driveIndex].Height = rowHeight - 4;
			startButtons[driveIndex].HorizontalContentAlignment = HorizontalAlignment.Stretch;
			startButtons[driveIndex].VerticalContentAlignment = VerticalAlignment.Stretch;
			startButtons[driveIndex].VerticalAlignment = VerticalAlignment.Bottom;
			// The click handler finds the drive again from this button's position in startButtons.
			startButtons[driveIndex].Click += OnStartButtonClick;
			var startImage = new Image
			{
				Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Internal Resources/StartDriveIcon.png", UriKind.Relative)),
				Stretch = Stretch.Fill
			};
			startImage.SetResourceReference(StyleProperty, "toolbarImageStyle");
			startButtons[driveIndex].Content = startImage;
			canvas.Children.Add(startButtons[driveIndex]);
			monitorDrivesGrid.Children.Add(canvas);
			Canvas.SetTop(startButtons[driveIndex], 4);
			Grid.SetColumn(canvas, 1);
			Grid.SetRow(canvas, driveIndex * 4);

			// Save column width for start/stop buttons
			if (driveIndex == 0)
			{
				// Set column widths
				startButtons[driveIndex].Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				// The button column is as wide as the measured start button under local control,
				// and collapsed to zero otherwise. The zero-width definitions still exist, so the
				// fixed indexes 1 to 6 do not shift.
				if (isLocalControl)
				{
					// Start/stop button column width
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(startButtons[driveIndex].DesiredSize.Width),
						MaxWidth = startButtons[driveIndex].DesiredSize.Width,
						MinWidth = startButtons[driveIndex].DesiredSize.Width
					});
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(gridLineWidth),
						MaxWidth = gridLineWidth,
						MinWidth = gridLineWidth
					});
				}
				else
				{
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(0),
						MaxWidth = 0,
						MinWidth = 0
					});
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(0),
						MaxWidth = 0,
						MinWidth = 0
					});
				}
			}

			// Stop button
			canvas = new Canvas
			{
				ToolTip = driveView.DriveControlPanelView.StopButtonResetsTrip ? Strings.monitorResetButtonTooltip : Strings.monitorStopButtonTooltip
			};
			// The stop button starts hidden unless local control is on; the start button's
			// visibility is left to the later updates.
			stopButtons[driveIndex].Visibility = isLocalControl ? Visibility.Visible : Visibility.Hidden;
			stopButtons[driveIndex].Width = rowHeight - 4;
			stopButtons[driveIndex].Height = rowHeight - 4;
			stopButtons[driveIndex].HorizontalContentAlignment = HorizontalAlignment.Stretch;
			stopButtons[driveIndex].VerticalContentAlignment = VerticalAlignment.Stretch;
			var stopImage = new Image
			{
				Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Internal Resources/StopDriveIcon.png", UriKind.Relative)),
				Stretch = Stretch.Fill
			};
			stopImage.SetResourceReference(StyleProperty, "toolbarImageStyle");
			stopButtons[driveIndex].Content = stopImage;
			stopButtons[driveIndex].Click += OnStopButtonClick;
			canvas.Children.Add(stopButtons[driveIndex]);
			monitorDrivesGrid.Children.Add(canvas);
			Canvas.SetBottom(stopButtons[driveIndex], 4);
			Grid.SetColumn(canvas, 1);
			Grid.SetRow(canvas, driveIndex * 4 + 2);

			// Target motor speed column
			var speedLabel = new TextBlock
			{
				Height = rowHeight - 6,
				Text = Strings.setMotorSpeedColumnHeaderName,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				Background = Brushes.Transparent,
				Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255))
			};
			// Tag 254 identifies the target speed column in savedColumnWidths,
			// savedDefaultColumnWidths and GetSelectedColumn.
			canvas = new Canvas
			{
				Tag = 254,
				Background = this.tableHeaderFillBrush,
				Margin = new Thickness(0, 2, 0, 0),
				ToolTip = Strings.monitorSetTargetMotorSpeedCanvasTooltip
			};
			canvas.MouseLeftButtonDown += OnCanvasMouseDown;
			canvas.Children.Add(speedLabel);
			Canvas.SetLeft(speedLabel, 10);
			Canvas.SetTop(speedLabel, 5);
			if (driveIndex == 0)
			{
				// Speed column width
				double speedColumnWidth = minColumnWidth;
				// A saved width of at least 6 pixels is reused. A smaller saved entry, or no entry
				// at all, means measuring the header label and adding 20 pixels. Only the no-entry
				// case records a default, and the smaller-entry case overwrites the saved width.
				if (savedColumnWidths.Keys.ToList().Contains(254))
				{
					if (savedColumnWidths[254].Value >= minColumnWidth)
					{
						// Use saved column width from the existing column
						speedColumnWidth = savedColumnWidths[254].Value;
					}
					else
					{
						// Update its width with maximum of the following:
						// 1) Default column width
						// 2) Title width
						speedLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
						speedColumnWidth = speedLabel.DesiredSize.Width + 20;
						if (savedColumnWidths[254].Value < MonitorToolControl.minColumnWidth)
							UpdateSavedColumnWidth(254, new GridLength(speedColumnWidth));
					}
				}
				else
				{
					// Update its width with maximum of the following:
					// 1) Default column width
					// 2) Title width
					speedLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
					speedColumnWidth = speedLabel.DesiredSize.Width + 20;
					if (!savedDefaultColumnWidths.Keys.ToList().Contains(254))
						savedDefaultColumnWidths.Add(254, speedColumnWidth);
				}
			
				// Motor speed speed width
				if (isLocalControl)
				{
					// MaxWidth is the computed width, so the speed column cannot be dragged wider.
					// Without local control it is a zero-width definition that still carries tag
					// 254.
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(speedColumnWidth),
						MaxWidth = speedColumnWidth,
						MinWidth = minColumnWidth,
						Tag = 254
					});
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(gridLineWidth),
						MaxWidth = gridLineWidth,
						MinWidth = gridLineWidth
					});
				}
				else
				{
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(0),
						MaxWidth = 0,
						MinWidth = 0,
						Tag = 254
					});
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(0),
						MaxWidth = 0,
						MinWidth = 0
					});
				}

			}

			// The header canvas goes into column 3 for every drive, whatever width that definition
			// has.
			monitorDrivesGrid.Children.Add(canvas);
			Grid.SetColumn(canvas, 3);
			Grid.SetRow(canvas, driveIndex * 4);

			// Target motor speed
			targetTextBoxes[driveIndex].LostFocus += TextBoxLostFocus;
			targetTextBoxes[driveIndex].GotFocus += TextBoxGotFocus;
			targetTextBoxes[driveIndex].PreviewKeyDown += OnTextBoxKeyDown;
			targetTextBoxes[driveIndex].Height = 21;
			targetTextBoxes[driveIndex].Width = 60;
			targetTextBoxes[driveIndex].SetValue(Canvas.ClipToBoundsProperty, true);
			targetTextBoxes[driveIndex].HorizontalAlignment = HorizontalAlignment.Left;
			// The unit text sits right of the 60-pixel box, which starts 20 pixels in, so it
			// begins 5 pixels after the box at 85.
			targetUnitsTextBlocks[driveIndex].Text = driveView.DriveControlPanelView.MotorSpeedUnits;
			targetUnitsTextBlocks[driveIndex].Background = Brushes.Transparent;
			targetUnitsTextBlocks[driveIndex].SetValue(Canvas.ClipToBoundsProperty, true);
			targetUnitsTextBlocks[driveIndex].HorizontalAlignment = HorizontalAlignment.Left;
			canvas = new Canvas
			{
				Background = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush")
			};
			canvas.MouseLeftButtonDown += OnCanvasMouseDown;
			canvas.SetValue(Canvas.ClipToBoundsProperty, true);
			canvas.ToolTip = Strings.monitorSetTargetMotorSpeedCanvasTooltip;
			canvas.HorizontalAlignment = HorizontalAlignment.Stretch;
			canvas.Children.Add(targetTextBoxes[driveIndex]);
			canvas.Children.Add(targetUnitsTextBlocks[driveIndex]);
			Canvas.SetLeft(targetTextBoxes[driveIndex], 20);
			Canvas.SetTop(targetTextBoxes[driveIndex], 3);
			Canvas.SetLeft(targetUnitsTextBlocks[driveIndex], 85);
			Canvas.SetTop(targetUnitsTextBlocks[driveIndex], 5);
			monitorDrivesGrid.Children.Add(canvas);
			Grid.SetColumn(canvas, 3);
			Grid.SetRow(canvas, driveIndex * 4 + 2);

			// Set local control column
			canvas = new Canvas
			{
				Tag = 255,
				Margin = new Thickness(0, 2, 0, 0),
				ToolTip = Strings.monitorSetLocalControlCanvasTooltip,
				Background = this.tableHeaderFillBrush
			};
			canvas.MouseLeftButtonDown += OnCanvasMouseDown;
			var setLocalControlLabel = new TextBlock
			{
				Height = rowHeight - 6,
				Text = Strings.isLocalColumnHeaderName,
				Background = Brushes.Transparent,
				Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Center
			};
			// Local-control width: a saved entry for tag 255 is reused as it is; otherwise the
			// measured label plus 20 pixels is used and also recorded as default. While the drive
			// control panel is shown, the column and its line are zero-width and untagged.
			if (driveIndex == 0)
			{
				// Column width 
				double localControlWidth = minColumnWidth;
				if (savedColumnWidths.Keys.ToList().Contains(255))
				{
					// Use saved column width from the existing column
					localControlWidth = savedColumnWidths[255].Value;
				}
				else
				{
					// Update its width with maximum of the following:
					// 1) Default column width
					// 2) Title width
					setLocalControlLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
					localControlWidth = setLocalControlLabel.DesiredSize.Width + 20;
					if (!savedDefaultColumnWidths.Keys.ToList().Contains(255))
						savedDefaultColumnWidths.Add(255, localControlWidth);
				}
				if (ShowDriveControlPanel)
				{
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(0),
						MaxWidth = 0,
						MinWidth = 0
					});
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(0),
						MaxWidth = 0,
						MinWidth = 0
					});
				}
				else
				{
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(localControlWidth),
						MaxWidth = localControlWidth,
						MinWidth = MonitorToolControl.minColumnWidth,
						Tag = 255
					});
					monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(gridLineWidth),
						MaxWidth = gridLineWidth,
						MinWidth = gridLineWidth
					});
				}
			}
			canvas.Children.Add(setLocalControlLabel);
			Canvas.SetTop(setLocalControlLabel, 5);
			Canvas.SetLeft(setLocalControlLabel, 10);
			monitorDrivesGrid.Children.Add(canvas);
			Grid.SetColumn(canvas, 5);
			Grid.SetRow(canvas, driveIndex * 4);

			// Set local control
			localCheckboxes[driveIndex].Checked += LocalCheckBoxChecked;
			localCheckboxes[driveIndex].Unchecked += LocalCheckBoxUnchecked;
			localCheckboxes[driveIndex].VerticalAlignment = VerticalAlignment.Center;
			localCheckboxes[driveIndex].HorizontalAlignment = HorizontalAlignment.Center;
			localCheckboxes[driveIndex].SetValue(Canvas.ClipToBoundsProperty, true);
			var setLocalControlBackCanvas = new Canvas();
			setLocalControlBackCanvas.Background = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");
			setLocalControlBackCanvas.MouseLeftButtonDown += OnCanvasMouseDown;
			setLocalControlBackCanvas.SetValue(Canvas.ClipToBoundsProperty, true);
			setLocalControlBackCanvas.ToolTip = Strings.monitorSetLocalControlCanvasTooltip;
			setLocalControlBackCanvas.Children.Add(localCheckboxes[driveIndex]);
			Canvas.SetLeft(localCheckboxes[driveIndex], 17);
			Canvas.SetTop(localCheckboxes[driveIndex], 7);
			monitorDrivesGrid.Children.Add(setLocalControlBackCanvas);
			Grid.SetColumn(setLocalControlBackCanvas, 5);
			Grid.SetRow(setLocalControlBackCanvas, driveIndex * 4 + 2);
		}

		// Add all columns in 'userVariablesList', 'fixedVariablesList' to list of the data columns 
		private void setDataColumns(int driveIndex, int maxColumnCount, DriveView driveView)
		{
			// Lays out one drive's columns from colCounter 0, fixed columns then user columns,
			// each through CreateColumn. On reaching the blank arrow column (named a single
			// space), spacer positions are inserted up to maxColumnCount - 1, so the arrow column
			// lands in the last position for every drive.
			int colCounter = 0;

			List<DataColumn> columnsList = this.driveFixedColumnsDictionary[this.driveViews[driveIndex]].ToList();
			columnsList.AddRange(this.driveUserColumnsDictionary[this.driveViews[driveIndex]]);

			// Clearing here keeps each list's count equal to colCounter, which CreateColumn relies
			// on when it indexes the entry it just added.
			this.driveDataTextBlocksDictionary[this.driveViews[driveIndex]].Clear();
			this.driveDataCanvasesDictionary[this.driveViews[driveIndex]].Clear();

			foreach (DataColumn column in columnsList)
			{
				// Check if column is a blank to avoid filling drag filter
				bool arrowColumn = false;
				bool disableArrowColumn = false;
				if (column.ColumnName == " ")
				{
					arrowColumn = true;
					disableArrowColumn = driveViews[driveIndex].UserVariablesTableView.DisableArrowColumn;

					int tag = 0;
					// For example, with maxColumnCount 6 and the arrow column reached at
					// colCounter 3, spacers fill positions 3 and 4, and the arrow column is
					// created at position 5, grid column 17.
					for (; colCounter < maxColumnCount - 1; colCounter++)
					{
						// Add column for the single blank space, if it's a first drive a new column will be made,
						// other drives will use saved column width
						if (driveIndex == 0)
						{
							// Add empty columns to allow arrow column resize to work properly
							if (savedColumnWidths.Count - 2 <= colCounter + 1)
							{
								// Only the first drive defines spacer columns, tagged 256 upward.
								// When too few widths are saved, a spacer starts at 6 pixels;
								// otherwise it takes the saved width found at enumeration position
								// colCounter + 2 of savedColumnWidths.
								monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
								{
									Width = new GridLength(minColumnWidth),
									MinWidth = minColumnWidth,
									Tag = tag + 256
								});
							}
							else
							{
								int keyPosition = 0, key = 0;
								foreach (int i in savedColumnWidths.Keys)
								{
									if (keyPosition == colCounter + 2)
									{
										key = i;
										break; // Leave foreach (int i in savedColumnWidths.Keys)
									}
									keyPosition++;
								}
								monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
								{
									Width = new GridLength(savedColumnWidths[key].Value),
									MinWidth = minColumnWidth,
									Tag = tag + 256
								});
							}
							// Each spacer is followed by a 3-pixel line column, like any data
							// column.
							monitorDrivesGrid.ColumnDefinitions.Add(new ColumnDefinition
							{
								Width = new GridLength(gridLineWidth),
								MaxWidth = gridLineWidth,
								MinWidth = gridLineWidth
							});
							tag++;
						}
						// Every drive gets a header canvas over each spacer, plus a text block and
						// a canvas entry that are not added to the grid. These entries keep the
						// per-drive lists in step with colCounter.
						var canvas = new Canvas
						{
							Margin = new Thickness(0, 2, 0, 0),
							Background = this.tableHeaderFillBrush
						};
						monitorDrivesGrid.Children.Add(canvas);
						Grid.SetColumn(canvas, colCounter * 2 + 7);
						Grid.SetRow(canvas, driveIndex * 4);
						driveDataTextBlocksDictionary[driveViews[driveIndex]].Add(new TextBlock());
						driveDataCanvasesDictionary[driveViews[driveIndex]].Add(new Canvas());
						driveDataCanvasesDictionary[driveViews[driveIndex]][colCounter].Background = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");
						driveDataCanvasesDictionary[driveViews[driveIndex]][colCounter].SetValue(Canvas.ClipToBoundsProperty, true);
					}
				}

				// Create column
				CreateColumn(driveView, driveIndex, column, colCounter++, arrowColumn, disableArrowColumn);
			}
		}

		// To update the column values
		private void OnMonitorValueChanged()
		{
			// Refreshes controls from the drive views after each drive state update. Every change
			// goes through a helper run by Dispatcher.Invoke on the control's dispatcher, which
			// returns only after the helper has run.
			bool driveMode = false;
			bool monitorMode = false;
			foreach (DriveView drive in driveViews)
			{
				if (drive != null)
				{
					driveMode |= drive.DriveControlPanelView.IsLocalControlSelected;
					monitorMode |= drive.Drive.IsMonitorEnabled;
				}
			}
			// driveMode is true when any drive has local control selected, and is forced false
			// while ShowDriveControlPanel is true, which collapses the inline start/stop and speed
			// columns.
			driveMode &= !ShowDriveControlPanel;
			object[] buttonUpdateParameters =
			{
					this.monitorDriveCtrlPanelButton,
					monitorMode
				};
			this.monitorDriveCtrlPanelButton.Dispatcher?.Invoke(DispatcherPriority.Normal, new SetButtonDelegate(ButtonUpdate), buttonUpdateParameters);

			int driveIndex = 0;
			foreach (DriveView drive in driveViews)
			{
				if (drive == null)
				{
					driveIndex++;
					continue;
				}
				// Definitions 1 to 6 are shared by all drives, so they are resized once, on the
				// first entry; when that entry is null the loop skips past index 0 and no column
				// is resized.
				if (driveIndex == 0)
				{
					// The speed column is set to the default recorded for tag 254 on every update
					// while driveMode holds, rather than to the saved width.
					double actualWidth = savedDefaultColumnWidths[254];
					// Each array holds the definition followed by MaxWidth, MinWidth and Width.
					// ColumnWidthUpdate acts only if all three are boxed doubles, which is why the
					// gridLineWidth choices below pair the int constant with 0d.
					object[] speedControlParameters =
					{
						monitorDrivesGrid.ColumnDefinitions[3],
						driveMode ? actualWidth : 0,
						driveMode ? actualWidth : 0,
						driveMode ? actualWidth : 0
					};
					monitorDrivesGrid.ColumnDefinitions[3].Dispatcher?.Invoke(DispatcherPriority.Normal, new SetColumnWidthDelegate(ColumnWidthUpdate), speedControlParameters);
					object[] speedControlLineParameters =
					{
						monitorDrivesGrid.ColumnDefinitions[4],
						driveMode ? MonitorToolControl.gridLineWidth : 0d,
						driveMode ? MonitorToolControl.gridLineWidth : 0d,
						driveMode ? MonitorToolControl.gridLineWidth : 0d
					};
					monitorDrivesGrid.ColumnDefinitions[4].Dispatcher?.Invoke(DispatcherPriority.Normal, new SetColumnWidthDelegate(ColumnWidthUpdate), speedControlLineParameters);
					object[] controlButtonParameters =
					{
						monitorDrivesGrid.ColumnDefinitions[1],
						driveMode ? startButtons[driveIndex].DesiredSize.Width : 0,
						driveMode ? startButtons[driveIndex].DesiredSize.Width : 0,
						driveMode ? startButtons[driveIndex].DesiredSize.Width : 0
					};
					monitorDrivesGrid.ColumnDefinitions[1].Dispatcher?.Invoke(DispatcherPriority.Normal, new SetColumnWidthDelegate(ColumnWidthUpdate), controlButtonParameters);
					object[] controlButtonLineParameters =
					{
						monitorDrivesGrid.ColumnDefinitions[2],
						driveMode ? MonitorToolControl.gridLineWidth : 0d,
						driveMode ? MonitorToolControl.gridLineWidth : 0d,
						driveMode ? MonitorToolControl.gridLineWidth : 0d
					};
					monitorDrivesGrid.ColumnDefinitions[2].Dispatcher?.Invoke(DispatcherPriority.Normal, new SetColumnWidthDelegate(ColumnWidthUpdate), controlButtonLineParameters);

					// The local-control column closes while the drive control panel is shown, and
					// otherwise returns to its default for tag 255 with a 6-pixel minimum.
					actualWidth = savedDefaultColumnWidths[255];
					object[] controlButtonWidthParameters =
					{
						monitorDrivesGrid.ColumnDefinitions[5],
						ShowDriveControlPanel ? 0 : actualWidth,
						ShowDriveControlPanel ? 0 : MonitorToolControl.minColumnWidth,
						ShowDriveControlPanel ? 0 : actualWidth
					};
					monitorDrivesGrid.ColumnDefinitions[5].Dispatcher?.Invoke(DispatcherPriority.Normal, new SetColumnWidthDelegate(ColumnWidthUpdate), controlButtonWidthParameters);
					object[] fullSizeControlButtonParameters =
					{
						monitorDrivesGrid.ColumnDefinitions[6],
						ShowDriveControlPanel ? 0d : gridLineWidth,
						ShowDriveControlPanel ? 0d : gridLineWidth,
						ShowDriveControlPanel ? 0d : gridLineWidth
					};
					monitorDrivesGrid.ColumnDefinitions[6].Dispatcher?.Invoke(DispatcherPriority.Normal, new SetColumnWidthDelegate(ColumnWidthUpdate), fullSizeControlButtonParameters);

				}

				// Start and stop buttons share the driveMode visibility; their enabled states and
				// tooltips follow the drive control panel view.
				object[] stopButtonVisibilityParameters =
				{
						stopButtons[driveIndex],
						driveMode ? Visibility.Visible : Visibility.Hidden
					};
				stopButtons[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetButtonVisibilityDelegate(ButtonVisibilityUpdate), stopButtonVisibilityParameters);

				object[] startButtonVisibilityParameters =
				{
						startButtons[driveIndex],
						driveMode ? Visibility.Visible : Visibility.Hidden
					};
				startButtons[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetButtonVisibilityDelegate(ButtonVisibilityUpdate), startButtonVisibilityParameters);

				object[] startButtonParameters =
				{
						startButtons[driveIndex],
						drive.DriveControlPanelView.CanSelectStart
					};
				startButtons[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetButtonDelegate(ButtonUpdate), startButtonParameters);

				object[] stopButtonParameters =
				{
						stopButtons[driveIndex],
						drive.DriveControlPanelView.CanSelectStop
					};
				stopButtons[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetButtonDelegate(ButtonUpdate), stopButtonParameters);

				object[] startButtonTooltipParameters =
				{
						startButtons[driveIndex],
						drive.DriveControlPanelView.StartButtonReversesMotor ? Strings.monitorReverseButtonTooltip : Strings.monitorStartButtonTooltip
					};
				startButtons[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetButtonToolTipDelegate(ButtonTooltipUpdate), startButtonTooltipParameters);

				object[] stopButtonTooltipParameters =
				{
						stopButtons[driveIndex],
						drive.DriveControlPanelView.StopButtonResetsTrip ? Strings.monitorResetButtonTooltip : Strings.monitorStopButtonTooltip
					};
				stopButtons[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetButtonToolTipDelegate(ButtonTooltipUpdate), stopButtonTooltipParameters);

				object[] targetTextBoxEnableParams =
				{
						targetTextBoxes[driveIndex],
						drive.DriveControlPanelView.CanEnterTargetMotorSpeed
					};
				targetTextBoxes[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetTextBoxEnableDelegate(TextBoxEnableUpdate), targetTextBoxEnableParams);

				// The target box is rewritten only when the user is not editing it and no new
				// reference speed is pending, so typed text is not replaced. The format uses the
				// drive's decimal places: with one place, 1500 becomes 1500.0, with the decimal
				// separator of theCultureInfo.
				if (!drive.DriveControlPanelView.TargetSpeedGetFocus && !drive.Drive.ActualDrive.MonitorDriveControl.NewRefSpeedSetting)
				{
					object[] targetTextBoxParams =
					{
							targetTextBoxes[driveIndex],
							string.Format(theCultureInfo, "{0:F" + drive.DriveControlPanelView.MotorSpeedDecimalPlaces.ToString() + "}", drive.DriveControlPanelView.TargetMotorSpeed)
						};
					targetTextBoxes[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetTextBoxTextDelegate(TextBoxTextUpdate), targetTextBoxParams);
				}

				object[] unitsTextBlockParams =
				{
						targetUnitsTextBlocks[driveIndex],
						drive.DriveControlPanelView.MotorSpeedUnits
					};
				targetUnitsTextBlocks[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetLabelContentDelegate(TextBlockTextUpdate), unitsTextBlockParams);

				object[] localControlCheckBoxEnableParams =
				{
						localCheckboxes[driveIndex],
						drive.DriveControlPanelView.CanSelectLocalControl && drive.DriveControlPanelView.CanSetLocalControl
					};
				localCheckboxes[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetCheckBoxEnableDelegate(CheckBoxEnableUpdate), localControlCheckBoxEnableParams);

				object[] localControlCheckBoxCheckedParams =
				{
						localCheckboxes[driveIndex],
						drive.DriveControlPanelView.IsLocalControlSelected
					};
				localCheckboxes[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetCheckBoxCheckedDelegate(CheckBoxCheckedUpdate), localControlCheckBoxCheckedParams);

				// The tooltip goes on the checkbox's parent canvas, which is the type
				// CheckBoxTooltipsUpdate accepts. When local control cannot be set, the text is
				// formatted with Branding.DriveMonitorDigitalParamIndex.
				object[] localControlCheckBoxTooltipParams =
				{
						localCheckboxes[driveIndex].Parent,
						drive.DriveControlPanelView.CanSetLocalControl ? Strings.monitorSetLocalControlCanvasTooltip : string.Format(Strings.monitorSetLocalCtrlCanvasDisableTooltip, Branding.DriveMonitorDigitalParamIndex)
					};
				localCheckboxes[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetCheckBoxTooltipsDelegate(CheckBoxTooltipsUpdate), localControlCheckBoxTooltipParams);

				// Values are written by list position, fixed cells then user cells, the same order
				// BuildColumnList used for the columns.
				var variableList = new List<VariableCellView>();
				foreach (VariableCellView view in drive.FixedVariablesTableView.GetCells())
				{
					variableList.Add(view);
				}
				foreach (VariableCellView view in drive.UserVariablesTableView.GetCells())
				{
					variableList.Add(view);
				}
				int listIndex = 0;
				foreach (VariableCellView variableData in variableList)
				{
					object[] textBlockUpdateParams =
					{
							this.driveDataTextBlocksDictionary[drive][listIndex],
							variableData.Value
						};
					this.driveDataTextBlocksDictionary[drive][listIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetTextBoxTextDelegate(TextBlockTextUpdate), textBlockUpdateParams);
					// Colour is updated only while monitoring is enabled; otherwise the grey set
					// by FreshValues stays.
					if (drive.Drive.IsMonitorEnabled)
					{
						object[] foreGroundUpdateParams =
						{
								this.driveDataTextBlocksDictionary[drive][listIndex],
								variableData.ValueColour
							};
						this.driveDataTextBlocksDictionary[drive][listIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetTextBlockForegroundDelegate(TextBlockForegroundUpdate), foreGroundUpdateParams);
					}
					object[] tooltipUpdateParams =
					{
							this.driveDataTextBlocksDictionary[drive][listIndex],
							variableData.Hint
						};
					this.driveDataTextBlocksDictionary[drive][listIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetTextBoxTooltipsDelegate(TextBlockTooltipsUpdate), tooltipUpdateParams);
					listIndex++;
				}
				driveIndex++;
			}
		}

		// When local control selected add the 'set motor speed' and 'set local control'
		private void OnDriveControlDisplayChanged()
		{
			// Runs on the calling thread when ShowDriveControlPanel changes and applies the same
			// column sizing as OnMonitorValueChanged, without the dispatcher. It reads
			// startButtons[0] and the default widths for tags 254 and 255, which the first table
			// build records when the first drive entry is present.
			bool monitorMode = false;
			bool driveMode = false;
			foreach (DriveView drive in this.driveViews)
			{
				if (drive != null)
				{
					driveMode |= drive.DriveControlPanelView.IsLocalControlSelected;
					monitorMode |= drive.Drive.IsMonitorEnabled;
				}
			}
			driveMode &= !ShowDriveControlPanel;
			this.monitorDriveCtrlPanelButton.IsEnabled = monitorMode;

			int driveIndex = 0;
			foreach (DriveView drive in this.driveViews)
			{
				if (driveIndex == 0)
				{
					double actualWidth = savedDefaultColumnWidths[254];
					this.monitorDrivesGrid.ColumnDefinitions[3].MaxWidth = !driveMode ? 0 : actualWidth;
					this.monitorDrivesGrid.ColumnDefinitions[3].MinWidth = !driveMode ? 0 : actualWidth;
					this.monitorDrivesGrid.ColumnDefinitions[3].Width = !driveMode ? new GridLength(0) : new GridLength(actualWidth);
					this.monitorDrivesGrid.ColumnDefinitions[4].MaxWidth = !driveMode ? 0 : MonitorToolControl.gridLineWidth;
					this.monitorDrivesGrid.ColumnDefinitions[4].MinWidth = !driveMode ? 0 : MonitorToolControl.gridLineWidth;
					this.monitorDrivesGrid.ColumnDefinitions[4].Width = !driveMode ? new GridLength(0) : new GridLength(MonitorToolControl.gridLineWidth);
					this.monitorDrivesGrid.ColumnDefinitions[1].MaxWidth = !driveMode ? 0 : this.startButtons[0].DesiredSize.Width;
					this.monitorDrivesGrid.ColumnDefinitions[1].MinWidth = !driveMode ? 0 : this.startButtons[0].DesiredSize.Width;
					this.monitorDrivesGrid.ColumnDefinitions[1].Width = !driveMode ? new GridLength(0) : new GridLength(this.startButtons[0].DesiredSize.Width);
					this.monitorDrivesGrid.ColumnDefinitions[2].MaxWidth = !driveMode ? 0 : MonitorToolControl.gridLineWidth;
					this.monitorDrivesGrid.ColumnDefinitions[2].MinWidth = !driveMode ? 0 : MonitorToolControl.gridLineWidth;
					this.monitorDrivesGrid.ColumnDefinitions[2].Width = !driveMode ? new GridLength(0) : new GridLength(MonitorToolControl.gridLineWidth);

					actualWidth = savedDefaultColumnWidths[255];
					this.monitorDrivesGrid.ColumnDefinitions[5].MaxWidth = !this.ShowDriveControlPanel ? actualWidth : 0;
					this.monitorDrivesGrid.ColumnDefinitions[5].MinWidth = !this.ShowDriveControlPanel ? MonitorToolControl.minColumnWidth : 0;
					this.monitorDrivesGrid.ColumnDefinitions[5].Width = !this.ShowDriveControlPanel ? new GridLength(actualWidth) : new GridLength(0);
					this.monitorDrivesGrid.ColumnDefinitions[6].MaxWidth = !this.ShowDriveControlPanel ? MonitorToolControl.gridLineWidth : 0;
					this.monitorDrivesGrid.ColumnDefinitions[6].MinWidth = !this.ShowDriveControlPanel ? MonitorToolControl.gridLineWidth : 0;
					this.monitorDrivesGrid.ColumnDefinitions[6].Width = !this.ShowDriveControlPanel ? new GridLength(MonitorToolControl.gridLineWidth) : new GridLength(0);
				}
				// Buttons of every entry follow driveMode, including entries for null drives.
				this.stopButtons[driveIndex].Visibility = !driveMode ? Visibility.Hidden : Visibility.Visible;
				this.startButtons[driveIndex].Visibility = !driveMode ? Visibility.Hidden : Visibility.Visible;
				driveIndex++;
			}
		}

		// Render all values using tables
		private void FreshValues()
		{
			// Copies each drive's cell values into its one-row DataTable, then from that row into
			// the text blocks, and sets the local checkbox, target box and button states. Drives
			// with monitoring off show their values in grey (128, 128, 128).
			int driveIndex = 0;
			foreach (DriveView drive in this.driveViews)
			{
				if (drive != null)
				{
					DataRow row = this.driveDataTableDictionary[drive].NewRow();
					foreach (VariableCellView view in drive.FixedVariablesTableView.GetCells())
					{
						// The row is indexed by cell label, so each value lands in the column
						// named after its cell.
						foreach (DataColumn column in this.driveFixedColumnsDictionary[drive])
						{
							row[view.Label] = view.Value;
						}
					}

					foreach (VariableCellView view in drive.UserVariablesTableView.GetCells())
					{
						foreach (DataColumn column in this.driveUserColumnsDictionary[drive])
						{
							row[view.Label] = view.Value;
						}
					}

					// The table keeps a single row: the old row is removed before the new one is
					// added.
					this.driveDataTableDictionary[drive].Rows.Clear();
					this.driveDataTableDictionary[drive].Rows.Add(row);

					this.localCheckboxes[driveIndex].IsEnabled = drive.DriveControlPanelView.CanSelectLocalControl && drive.DriveControlPanelView.CanSetLocalControl;
					this.localCheckboxes[driveIndex].IsChecked = drive.DriveControlPanelView.IsLocalControlSelected;
					this.targetTextBoxes[driveIndex].IsEnabled = drive.DriveControlPanelView.CanEnterTargetMotorSpeed;
					// string.Format without a provider uses the current culture here, while
					// OnMonitorValueChanged formats with theCultureInfo.
					string decimalFormat = "{0:F" + drive.DriveControlPanelView.MotorSpeedDecimalPlaces.ToString() + "}";
					this.targetTextBoxes[driveIndex].Text = string.Format(decimalFormat, drive.DriveControlPanelView.TargetMotorSpeed);
					this.startButtons[driveIndex].IsEnabled = drive.DriveControlPanelView.CanSelectStart;
					this.stopButtons[driveIndex].IsEnabled = drive.DriveControlPanelView.CanSelectStop;

					var variableList = new List<VariableCellView>();
					foreach (VariableCellView view in drive.FixedVariablesTableView.GetCells())
						variableList.Add(view);
					foreach (VariableCellView view in drive.UserVariablesTableView.GetCells())
						variableList.Add(view);

					int rowColumn = 0;
					// rowColumn indexes the text block list and variableList together, in the
					// DataTable's column order.
					foreach (string rowVal in row.ItemArray)
					{
						this.driveDataTextBlocksDictionary[drive][rowColumn].Text = rowVal;
						if (drive.Drive.IsMonitorEnabled)
						{
							this.driveDataTextBlocksDictionary[drive][rowColumn].Foreground = variableList[rowColumn].ValueColour;
						}
						else
						{
							this.driveDataTextBlocksDictionary[drive][rowColumn].Foreground = new SolidColorBrush(Color.FromRgb(128, 128, 128));
						}

						var toolTip = new ToolTip
						{
							Content = variableList[rowColumn].Hint
						};
						this.driveDataTextBlocksDictionary[drive][rowColumn].ToolTip = toolTip;

						rowColumn++;
					}
				}
				driveIndex++;
			}
		}

		// Update controls on changed monitor enable states
		private void OnDriveMonitorEnableUpdate(bool isEnable)
		{
			// While any monitoring is ongoing, firmware upgrade and conversion items and the
			// language menu are disabled, and the status bar shows the comms description with a
			// flashing green LED. Otherwise those items are re-enabled according to the comms
			// type, and the normal status text returns.
			if (this.driveSystem.IsMonitorOngoing)
			{
				// Disable firmware updates when monitoring
				this.firmwareUpgradeMenuItem.IsEnabled = false;
				this.OptistickFirmwareUpgradeMenuItem.IsEnabled = false;
				this.EthernetFirmwareUpgradeMenuItem.IsEnabled = false;
				this.firmwareP2toPMMenuItem.IsEnabled = false;
				this.firmwarePMtoP2MenuItem.IsEnabled = false;
				this.firmwareP2toSolarMenuItem.IsEnabled = false;
				this.firmwareSolartoP2MenuItem.IsEnabled = false;
				this.languageChangeMenuItem.IsEnabled = false;
				this.commsTextBlock.Visibility = Visibility.Visible;
				this.commsTextBlock.Text =
					Strings.statusBarCommsLabel + " - " + this.driveSystem.CommsSettingDescription(false);
				this.statusTextBlock.Visibility = Visibility.Hidden;
				this.commsLedControl.Visibility = Visibility.Visible;
				this.commsLedControl.State = LedControl.States.FlashingGreen;
			}
			else
			{
				// Enable firmware updates when not monitoring
				// If connection type is Optistick, Ethernet, RBT etc do not allow 'update drive firmware'.
				this.EthernetFirmwareUpgradeMenuItem.IsEnabled = this.driveSystem.CommsType == DriveSupport.CommsType.Ethernet;
				// EthernetFirmwareUpgradeMenuItem and OptistickFirmwareUpgradeMenuItem are enabled
				// only for their own comms type; the remaining firmware items follow
				// ParameterToolControl.IsDriveFirmwareUpdateAllowed.
				this.OptistickFirmwareUpgradeMenuItem.IsEnabled = this.driveSystem.CommsType == DriveSupport.CommsType.Wired;
				this.firmwareUpgradeMenuItem.IsEnabled = Parameters.ParameterToolControl.IsDriveFirmwareUpdateAllowed(this.driveSystem.CommsType);
				this.firmwareP2toPMMenuItem.IsEnabled = Parameters.ParameterToolControl.IsDriveFirmwareUpdateAllowed(this.driveSystem.CommsType);
				this.firmwarePMtoP2MenuItem.IsEnabled = Parameters.ParameterToolControl.IsDriveFirmwareUpdateAllowed(this.driveSystem.CommsType);
				this.firmwareP2toSolarMenuItem.IsEnabled = Parameters.ParameterToolControl.IsDriveFirmwareUpdateAllowed(this.driveSystem.CommsType);
				this.firmwareSolartoP2MenuItem.IsEnabled = Parameters.ParameterToolControl.IsDriveFirmwareUpdateAllowed(this.driveSystem.CommsType);
				this.languageChangeMenuItem.IsEnabled = true;
				this.commsTextBlock.Visibility = Visibility.Hidden;
				this.statusTextBlock.Visibility = Visibility.Visible;
				this.commsLedControl.Visibility = Visibility.Hidden;
				this.commsLedControl.State = LedControl.States.Off;
			}

			bool monitorMode = false;
			// The panel button is enabled as soon as one drive has monitoring enabled, and the
			// loop stops at the first such drive.
			foreach (OptiToolsStudio.DriveView drive in this.driveSystem.Drives)
			{
				monitorMode |= drive.MonitorEnabled;
				if (monitorMode) break;
			}
			this.monitorDriveCtrlPanelButton.IsEnabled = monitorMode;

			// Values are redrawn so their colour reflects the new enable state.
			FreshValues();
		}

		// Updates the warning text every time it changes
		private void OnMonitorErrMsgChanged(string message)
		{
			if (ShowDriveControlPanel) return; // Don't overwrite error message in popup
			// The text is set through WarnTextBlockUpdate on the warning block's dispatcher; an
			// empty message collapses the block.
			object[] warnMsgUpdateParams =
			{
				this.monitorWarningTextBlock,
				message
			};
			this.monitorWarningTextBlock.Dispatcher?.Invoke(DispatcherPriority.Normal, new SetTextBlockPropertyDelegate(WarnTextBlockUpdate), warnMsgUpdateParams);
		}

		/// <summary>
		/// Handles a monitor visibility change: each drive with monitoring off has its comms-down
		/// flag cleared and real-time comms marked ongoing, and its grey overlay and the warning
		/// text are hidden.
		/// </summary>
		private void OnDriveMonitorStatusChanged()
		{
			int driveIndex = 0;
			foreach (DriveView drive in this.driveViews)
			{
				if (drive != null && !drive.Drive.ActualDrive.IsMonitorEnable)
				{
					drive.Drive.ActualDrive.CommsDown = false; //To recover the highlight canvas that disappear by changing to params
					drive.Drive.ActualDrive.IsRealtimeCommsOngoing = true;
					this.highlightCanvas[driveIndex].Visibility = Visibility.Hidden;
					DisableWarningMsg();

				}
				driveIndex++;
			}
		}

		/// <summary>
		/// Opens the drive control panel as a modal dialog owned by the main window. A true result
		/// sets ShowDriveControlPanel and false or null clears it; a change then resizes the
		/// control columns through the property setter.
		/// </summary>
		private void OnShowDriveCtrlPanel(object sender, RoutedEventArgs eventArgs)
		{
			var driveCtrlPanel = new MonitorDriveControlPanel(this.driveViews)
			{
				Owner = Application.Current.MainWindow
			};

			ShowDriveControlPanel = driveCtrlPanel.ShowDialog().GetValueOrDefault();

			// Warnings will be irrelevant after exiting monitoring tool panel
			DisableWarningMsg();
		}

		private void OnMainGridButtonDown(object sender, MouseButtonEventArgs eventArgs)
		{
			// Warnings will be irrelevant after any mouse button down event
			DisableWarningMsg();
		}

		// Switch off warning by hiding its text block
		private void DisableWarningMsg()
		{
			// Hidden rather than collapsed, so the text block keeps its layout space.
			this.monitorWarningTextBlock.Visibility = Visibility.Hidden;
		}
		#endregion

		#region Draw spanning coloured background and text block
		/// <summary>
		/// The drive is found from the button's position in startButtons. When the drive cannot be
		/// put under local control, an information message formatted with the digital input
		/// parameter index from Branding is shown and no start request is sent.
		/// </summary>
		private void OnStartButtonClick(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			int driveIndex = this.startButtons.IndexOf(btn);
			if (!this.driveViews[driveIndex].DriveControlPanelView.CanSetLocalControl)
			{
				string digInParam = Branding.DriveMonitorDigitalParamIndex.ToString();
				MainWindow.ShowInformationMessage(
				  string.Format(Strings.DriveMonitorDigitalInputIsZero, digInParam), "");
				return;
			}

			this.driveViews[driveIndex].DriveControlPanelView.StartSelected();
			DisableWarningMsg();
		}

		/// <summary>
		/// Same local-control check as the start button, then StopSelected for the drive at the
		/// button's position in stopButtons.
		/// </summary>
		private void OnStopButtonClick(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			int driveIndex = this.stopButtons.IndexOf(btn);
			if (!this.driveViews[driveIndex].DriveControlPanelView.CanSetLocalControl)
			{
				string digInParam = Branding.DriveMonitorDigitalParamIndex.ToString();
				MainWindow.ShowInformationMessage(
				  string.Format(Strings.DriveMonitorDigitalInputIsZero, digInParam), "");
				return;
			}

			this.driveViews[driveIndex].DriveControlPanelView.StopSelected();
			DisableWarningMsg();
		}

		// Update drive speed with value from 'targetSpeedTextBox'
		private void TextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			// An accepted speed replaces the text with its formatted form, and a rejected one
			// leaves the typed text. Either way the focus flag is cleared, so
			// OnMonitorValueChanged can update the box again.
			var tb = sender as TextBox;
			int driveIndex = this.targetTextBoxes.IndexOf(tb);
			if (driveIndex >= 0 && driveIndex < this.driveViews.Count)
			{
				if (tb != null)
				{
					string correctText = CheckAndSetTargetSpeed(tb.Text, driveIndex);
					if (correctText != "")
					{
						tb.Text = correctText;
					}
				}
				this.driveViews[driveIndex].DriveControlPanelView.TargetSpeedGetFocus = false;
			}
		}

		/// <summary>
		/// Gaining focus requests the minimum preset speed and sets TargetSpeedGetFocus, which
		/// stops OnMonitorValueChanged from rewriting the box.
		/// </summary>
		private void TextBoxGotFocus(object sender, RoutedEventArgs e)
		{
			var tb = sender as TextBox;
			int driveIndex = this.targetTextBoxes.IndexOf(tb);

			RequestMinPresetSpeed(driveIndex);

			// Disable timer update if PC keyboard is used to change the value of target speed textbox
			this.driveViews[driveIndex].DriveControlPanelView.TargetSpeedGetFocus = true;
			DisableWarningMsg();
		}

		/// <summary>
		/// Enter commits the value the same way as losing focus; any other key marks the box as
		/// being edited.
		/// </summary>
		private void OnTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
		{
			var tb = sender as TextBox;
			int driveIndex = this.targetTextBoxes.IndexOf(tb);
			if ((eventArguments.Key == Key.Return) || (eventArguments.Key == Key.Return))
			{
				if (tb != null)
				{
					string correctText = CheckAndSetTargetSpeed(tb.Text, driveIndex);
					if (correctText != "")
					{
						tb.Text = correctText;
					}
				}

				this.driveViews[driveIndex].DriveControlPanelView.TargetSpeedGetFocus = false;
			}
			else
			{
				// Disable timer update if PC keyboard is used to change the value of target speed textbox
				this.driveViews[driveIndex].DriveControlPanelView.TargetSpeedGetFocus = true;
			}
		}

		// Save new column width and update others to total width of grid when one column size changes
		private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Reacts to a drag on a first-drive header: records the new width, applies it to the
			// tagged definition and shifts the arrow column by the opposite amount so the table
			// keeps its width. For example, widening a column from 100 to 120 pixels with a
			// 200-pixel arrow column sets the arrow column to 180.
			var headerCanvas = sender as Canvas;

			if (headerCanvas != null)
			{

				if (e.PreviousSize.Width == 0)
				{
					return;       // Ignore automatic resizing until columns manually changed
				}

				if (!e.WidthChanged)
				{
					return;       // We can ignore the rest of it if the width did not change
				}

				if ((int)headerCanvas.Tag == -1)
				{
					return;       // Skip blank columns
				}

				if (headerCanvas.Tag == null)
				{
					return;       // Colummns skip if they don't have an assigned tag
				}

				// Save the new width
				if (savedColumnWidths.Keys.ToList().Contains((int)headerCanvas.Tag))
				{
					// Only tags already in savedColumnWidths are updated; a new tag is not added
					// here.
					this.savedColumnWidths[(int)headerCanvas.Tag] = new GridLength(headerCanvas.ActualWidth);
				}

				if (GetSelectedColumn((int)headerCanvas.Tag) != null)
				{
					double columnWidth = headerCanvas.ActualWidth;
					GetSelectedColumn((int)headerCanvas.Tag).Width = new GridLength(columnWidth);
				}

				// A positive difference means the column grew.
				double widthDifference = e.NewSize.Width - e.PreviousSize.Width;

				ColumnDefinition arrowColumn = GetSelectedColumn(-1);

				double totalWidth = 0.0;
				double currArrowWidth = 0.0;

				if (arrowColumn != null)
				{
					currArrowWidth = arrowColumn.ActualWidth;
				}

				// totalWidth sums the actual widths of all definitions, line columns included, and
				// is compared with the viewer width.
				foreach (ColumnDefinition colDef in monitorDrivesGrid.ColumnDefinitions)
				{
					totalWidth += colDef.ActualWidth;
				}

				// Treat blank column properly when the main window changes size
				if (totalWidth >= mainGridWidth)
				{
					// Reduce the width of the arrow column if it is greater than it's min size
					if (currArrowWidth > widthBlankColumn)
					{
						arrowColumn = GetSelectedColumn(-1);
						// When the table already fills the viewer, the arrow column shrinks only
						// while it is wider than 30 pixels.
						if (arrowColumn != null) arrowColumn.Width = new GridLength(currArrowWidth - widthDifference, GridUnitType.Star);
					}
				}
				else
				{
					// Increase the width of the blank column to fit the table properly
					arrowColumn = GetSelectedColumn(-1);
					if (arrowColumn != null)
					{
						{
							arrowColumn.Width = new GridLength(currArrowWidth - widthDifference, GridUnitType.Star);
							// When the arrow column was pinned, its MaxWidth follows the new
							// width; otherwise the 30-pixel MaxWidth set at creation would hold it
							// at 30.
							if (fixedArrowColumnWidth) arrowColumn.MaxWidth = currArrowWidth - widthDifference;
						}
					}
				}
			}
		}

		// Rebuild the table when the scroller size changes
		private void OnMonitorScollerSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Stores the viewer size used for the arrow column and filler bands, then rebuilds
			// without re-reading the current widths, so the widths saved before the resize are
			// applied.
			var scroller = sender as ScrollViewer;

			if (scroller != null)
			{
				// Update size members so that the blank column can be sized correctly
				mainGridWidth = scroller.ActualWidth;
				mainGridHeight = scroller.ActualHeight;

				RebuildTable(false);
			}
		}

		// Get a collumn of a specified tag
		private ColumnDefinition GetSelectedColumn(int tag)
		{
			// Returns the first definition whose tag equals the given value, or null if none does.
			// Untagged line columns are skipped, and tag -1 finds the arrow column.
			ColumnDefinition selectedColumn = null;

			foreach (ColumnDefinition columnDef in monitorDrivesGrid.ColumnDefinitions)
			{
				if (columnDef.Tag != null)
				{
					if ((int)columnDef.Tag == tag)
					{
						selectedColumn = columnDef;
						break; // Leave foreach (ColumnDefinition columnDef in monitorDrivesGrid.ColumnDefinitions)
					}
				}
			}
			return selectedColumn;
		}

		// If within range sent command otherwise warn
		private string CheckAndSetTargetSpeed(string targetSpeed, int driveIndex)
		{
			// Returns the accepted speed formatted with the drive's decimal places, or an empty
			// string after showing an error. A null input returns empty without a message.
			string val = "";

			try
			{
				if (targetSpeed != null)
				{
					double driveSpeedKnobPosition;
					// Only a leading sign, digits and one decimal separator of the UI culture are
					// accepted. Group separators or surrounding spaces fail the parse and show the
					// invalid-value message.
					if (!double.TryParse(targetSpeed, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, DriveSupport.DriveSupport.CurrentUiCulture,
							out driveSpeedKnobPosition))
					{
						MainWindow.ShowErrorMessage(Strings.targetMotorSpeedInvalidMessage, "");
						return "";
					}

					double absoluteDriveSpeedKnobPosition = driveSpeedKnobPosition;
					// A bipolar drive checks the magnitude against the range, and the signed value
					// is what gets sent. For example, with a range of 0 to 1500, -1200 passes on a
					// bipolar drive and fails on another, since -1200 is below the minimum.
					if (driveViews[driveIndex].DriveControlPanelView.SupportBiPolarSpeed)
					{
						absoluteDriveSpeedKnobPosition = Math.Abs(driveSpeedKnobPosition);
					}

					var decimalFormat = "{0:F" + driveViews[driveIndex].DriveControlPanelView.MotorSpeedDecimalPlaces.ToString() + "}";

					// Check that value is within range of Motor Speed Knob. 
					// If yes send the value to the drive. 
					// Otherwise display the error highlighting the speed range.
					if (absoluteDriveSpeedKnobPosition > this.driveViews[driveIndex].DriveControlPanelView.MaximumTargetMotorSpeed || absoluteDriveSpeedKnobPosition < this.driveViews[driveIndex].DriveControlPanelView.MinimumTargetMotorSpeed)
					{
						string minimumTargetSpeedString = string.Format(decimalFormat, this.driveViews[driveIndex].DriveControlPanelView.MinimumTargetMotorSpeed);
						string maximumTargetSpeedString = string.Format(decimalFormat, this.driveViews[driveIndex].DriveControlPanelView.MaximumTargetMotorSpeed);

						MainWindow.ShowErrorMessage(Strings.targetMotorSpeedOutOfRangeMessage + " " + minimumTargetSpeedString + " - " + maximumTargetSpeedString + " " + this.driveViews[driveIndex].DriveControlPanelView.MotorSpeedUnits, "");
						return "";
					}

					// The drive receives the parsed value only after both the parse and the range
					// check pass.
					this.driveViews[driveIndex].DriveControlPanelView.EnterTargetMotorSpeed(driveSpeedKnobPosition);
					val = string.Format(decimalFormat, driveSpeedKnobPosition);
				}
			}
			catch
			{
				// Any exception from the drive view calls is reported with the same invalid-value
				// message.
				MainWindow.ShowErrorMessage(Strings.targetMotorSpeedInvalidMessage, "");
				return "";
			}
			return val;
		}

		// Minimum preset speed request for wireless drive
		private void RequestMinPresetSpeed(int driveIndex)
		{
			// Sets the flag on the drive's control panel view; TextBoxGotFocus calls this each
			// time the target box gains focus.
			this.driveViews[driveIndex].DriveControlPanelView.RequestMinSpeed = true;
		}

		private void OnCanvasMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Double click triggers a reset colum width action
			if (e.ClickCount != 2)
				return;

			// A double-click rebuilds savedColumnWidths from the current definitions. The clicked
			// tagged column switches between its default width and an Auto-typed length built from
			// its MinWidth. Columns at exactly 6 pixels keep an Auto-typed length, and the rest
			// keep their actual widths. RebuildTable(false) then applies these entries.
			int gridColumn = Grid.GetColumn(sender as Canvas);

			// Reset column widths
			savedColumnWidths.Clear();
			int columnCounter = 0;
			foreach (ColumnDefinition columnDef in monitorDrivesGrid.ColumnDefinitions)
			{
				// Untagged definitions still advance columnCounter, so it stays equal to the grid
				// column index compared with gridColumn.
				if (columnDef.Tag == null)
				{
					columnCounter++;
					continue; // Omit margin columns
				}
				if (columnCounter == gridColumn)
				{
					// Clicked over the canvas above the column that needs to be resized

					// Toggle column width between minimum and default width
					if (this.monitorDrivesGrid.ColumnDefinitions[columnCounter].ActualWidth == minColumnWidth)
						UpdateSavedColumnWidth((int)columnDef.Tag, new GridLength(savedDefaultColumnWidths[(int)columnDef.Tag]));
					else
						UpdateSavedColumnWidth((int)columnDef.Tag, new GridLength(this.monitorDrivesGrid.ColumnDefinitions[columnCounter].MinWidth, GridUnitType.Auto));
				}
				else
				{
					// Preserve columns other than the one above which double clicking has occurred
					if (this.monitorDrivesGrid.ColumnDefinitions[columnCounter].ActualWidth == minColumnWidth)
						// Preserve all hidden columns
						UpdateSavedColumnWidth((int)columnDef.Tag, new GridLength(this.monitorDrivesGrid.ColumnDefinitions[columnCounter].ActualWidth, GridUnitType.Auto));
					else
						// Preserve the rest of visible columns
						UpdateSavedColumnWidth((int)columnDef.Tag, new GridLength(this.monitorDrivesGrid.ColumnDefinitions[columnCounter].ActualWidth));
				}
				columnCounter++;
			}
			// Update monitor tool view
			RebuildTable(false);
		}

		// Respond to new drives becoming available
		private void OnDrivesChanged()
		{
			// Ignored while offline. Online, comms-loss and monitor-visibility handlers are
			// attached, then the table is rebuilt keeping the current widths.
			if (this.driveSystem.IsOnline)
			{
				foreach (DriveView drive in this.driveViews)
				{
					if (drive != null)
						drive.Drive.ActualDrive.DriveCommsLossChanged += OnCommsLost;
				}

				foreach (OptiToolsStudio.DriveView driveView in this.driveSystem.Drives)
				{
					driveView.MonitorVisibilityChanged += OnDriveMonitorStatusChanged;
				}

				RebuildTable(true);
			}
		}

		// Respond to connection state changes
		private void DriveSystem_ConnectionStateChanged(bool isConnected)
		{
			// Only a disconnect is handled; OnCommsLost gets the system's online flag as
			// isOngoing.
			if (!isConnected)
				OnCommsLost(this.driveSystem.IsOnline);
		}

		// Highlight if communications is lost
		private void OnCommsLost(bool isOngoing)
		{
			try
			{
				// atLeastOneDriveConnected is set when a drive reports CommsDown, and
				// driveConnected is cleared when a drive does not, so driveConnected stays true
				// only if every non-null drive reports CommsDown.
				bool driveConnected = true, atLeastOneDriveConnected = false;
				int driveIndex = 0;
				// One argument array is reused for every drive; Dispatcher.Invoke returns only
				// after the helper has run, so each call reads its own values before they are
				// overwritten.
				object[] highlightUpdateParams = new object[2];
				foreach (DriveView drive in this.driveViews)
				{
					if (drive == null)
					{
						driveIndex++;
						continue;
					}
					if (drive.Drive.ActualDrive.CommsDown)
					{
						atLeastOneDriveConnected = true;
						highlightUpdateParams[0] = this.highlightCanvas[driveIndex];
						highlightUpdateParams[1] = true;
						this.highlightCanvas[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetGridRowDefinitionEnableDelegate(HighlightGrayoutUpdate), highlightUpdateParams);
					}
					else
					{
						driveConnected = false;
						highlightUpdateParams[0] = this.highlightCanvas[driveIndex];
						highlightUpdateParams[1] = false;
						this.highlightCanvas[driveIndex].Dispatcher.Invoke(DispatcherPriority.Normal, new SetGridRowDefinitionEnableDelegate(HighlightGrayoutUpdate), highlightUpdateParams);
					}
					driveIndex++;
				}

				object[] ledUpdateParams = new object[2];
				ledUpdateParams[0] = this.commsLedControl;
				// LED and status text change only while monitoring is ongoing. With isOngoing and
				// no drive down: flashing green and the comms description. Otherwise, if at least
				// one drive is not down: flashing red and the description. If every drive is down:
				// solid red and the lost-comms label. For example, three drives online with one
				// down give flashing red.
				if (this.driveSystem.IsMonitorOngoing)
				{
					if ((isOngoing && (!atLeastOneDriveConnected)))
					{
						// Flush the monitor tool if the drives are connected by using
						// communication port
						ledUpdateParams[1] = LedControl.States.FlashingGreen;
					}
					else
					{
						// Lost all drives connection even the cable is connected
						if (!driveConnected)
						{
							ledUpdateParams[1] = LedControl.States.FlashingRed;
						}
						// Lost all drives connection but the cable has been disconnected
						else
						{
							ledUpdateParams[1] = LedControl.States.Red;
						}
					}
					this.commsLedControl.Dispatcher.Invoke(DispatcherPriority.Normal, new SetLedControlDelegate(LedControlUpdate), ledUpdateParams);

					// Flush the live status bar if the drives are connected by using
					// communication port
					object[] commsTextBlockUpdateParams = new object[2];
					commsTextBlockUpdateParams[0] = this.commsTextBlock;
					if ((isOngoing && (!atLeastOneDriveConnected)))
					{
						commsTextBlockUpdateParams[1] = (Strings.statusBarCommsLabel + " - " + this.driveSystem.CommsSettingDescription(false));
					}
					else
					{
						// Lost all drives connection even the cable is connected
						if (!driveConnected)
						{
							commsTextBlockUpdateParams[1] = (Strings.statusBarCommsLabel + " - " + this.driveSystem.CommsSettingDescription(false));
						}
						// Lost all drives connection but the cable has been disconnected
						else
						{
							commsTextBlockUpdateParams[1] = Strings.statusBarLostCommsLabel;
						}
					}
					this.commsLedControl.Dispatcher.Invoke(DispatcherPriority.Normal, new SetLedTextDelegate(LedTextUpdate), commsTextBlockUpdateParams);
				}
			}
			catch (Exception)
			{
				// Exceptions are caught here: a debug build raises an assertion, and a release
				// build carries on without updating the remaining controls.
				Debug.Assert(false);
			}
		}

		// Respond to update variable events
		private void OnDriveVariablesChanged(VariableCellView cell)
		{
			// A user cell added or removed changes the column set, so the whole table is rebuilt,
			// keeping the current widths.
			RebuildTable(true);
		}

		// Respond to drive state update events
		private void OnDriveStateChanged()
		{
			// Drive state updates reach the controls through the dispatcher-based path in
			// OnMonitorValueChanged.
			OnMonitorValueChanged();
		}

		// Update widths list
		private void UpdateSavedColumnWidth(int tag, GridLength width)
		{
			// Inserts the entry for the tag, or replaces it if the tag is already present.
			if (this.savedColumnWidths.Keys.ToList().Contains(tag))
			{
				this.savedColumnWidths[tag] = width;
			}
			else
			{
				this.savedColumnWidths.Add(tag, width);
			}
		}

		// Set menu item checks
		private void MenuItemClick(object sender, RoutedEventArgs e)
		{
			// Toggles the check mark of the clicked menu item; a sender that is not a MenuItem is
			// ignored.
			var menuItem = sender as MenuItem;
			if (menuItem != null)
				menuItem.IsChecked = !menuItem.IsChecked;
		}

		// Remove local control
		private void LocalCheckBoxUnchecked(object sender, RoutedEventArgs e)
		{
			var checkBox = sender as CheckBox;
			int driveIndex = this.localCheckboxes.IndexOf(checkBox);
			bool isConfirmationNeeded = false;

			// Acts only if the drive still has local control selected and can change it. This also
			// makes the handler do nothing when an update helper clears IsChecked after the drive
			// has already left local control.
			if (this.driveViews[driveIndex].DriveControlPanelView.IsLocalControlSelected &&
				this.driveViews[driveIndex].DriveControlPanelView.CanSetLocalControl)
			{
				// Leaving local control asks for confirmation when a digital input is active: for
				// DigitalInputParam 11 to 20, bit 0 or 1 of ActualDigitalInputStatus; for any
				// other non-zero DigitalInputParam, bit 0 only. For example, parameter 12 with
				// status 2 asks, and parameter 5 with status 2 does not.
				if ((this.driveViews[driveIndex].DriveControlPanelView.DigitalInputParam >= 11 &&
					this.driveViews[driveIndex].DriveControlPanelView.DigitalInputParam <= 20) &&
					(this.driveViews[driveIndex].DriveControlPanelView.ActualDigitalInputStatus & 3) != 0)
				{
					// Provide a confirmation before disable local ctrl in cases like reverse + run in P2
					isConfirmationNeeded = true;
				}
				else if ((this.driveViews[driveIndex].DriveControlPanelView.DigitalInputParam != 0) &&
				(this.driveViews[driveIndex].DriveControlPanelView.ActualDigitalInputStatus & 1) != 0)
				{
					// Provide a confirmation before disable local ctrl in cases like an active start input
					isConfirmationNeeded = true;
				}
				
				if (isConfirmationNeeded)
				{
					if (MainWindow.ShowQuestionMessage(Strings.DriveMayRunBeforeDisableLocalCtrl, "", DriveSupport.Notification.NotificationButtons.YesNo) == MessageBoxResult.Yes)
					{
						// Disregard warning when the checkbox is pressed
						this.driveViews[driveIndex].DriveControlPanelView.IsLocalControlSelected = false;
					}
					else
					{
						// Answering No checks the box again; the Checked handler then finds local
						// control still selected and changes nothing.
						if (checkBox != null)
							checkBox.IsChecked = true;
					}
				}
				else
				{
					this.driveViews[driveIndex].DriveControlPanelView.IsLocalControlSelected = false;
				}
			}
		}

		// Set local control
		private void LocalCheckBoxChecked(object sender, RoutedEventArgs e)
		{
			var checkBox = sender as CheckBox;
			int driveIndex = this.localCheckboxes.IndexOf(checkBox);
			// Writing only on a real change keeps a programmatic IsChecked update from sending the
			// same selection back to the drive.
			if (!this.driveViews[driveIndex].DriveControlPanelView.IsLocalControlSelected)
			{
				this.driveViews[driveIndex].DriveControlPanelView.IsLocalControlSelected = true;
			}
		}

		// What to do when a new drive state is selected from the combo box
		private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var control = sender as ComboBox;
			if (control == null) return;

			// Save column of changed variable, so that on that column reset state won't be applied (avoiding a width change)
			Canvas canvas = (Canvas)VisualTreeHelper.GetParent(control);
			// The header canvas's grid column is kept, so the next rebuild recomputes that
			// column's width for the newly chosen variable instead of reusing a saved one.
			if (canvas != null)
				indexOfColumnWithChangedVariable = Grid.GetColumn(canvas);

			// The text of the first added item becomes the selector's SelectedIdentifier; a
			// user-cell change then reaches OnDriveVariablesChanged if the table view reports it.
			this.comboBoxesToSelectors[control].SelectedIdentifier = (e.AddedItems[0] as ComboBoxItem)?.Content as string;
		}

		// Find if variable is already selected
		private bool IsAlreadySelected(string itemName, DriveView driveView)
		{
			// True when any user variable cell of the drive carries the given label.
			bool answer = false;

			foreach (VariableCellView view in driveView.UserVariablesTableView.GetCells())
			{
				if (view.Label == itemName)
				{
					answer = true;
				}
			}
			return answer;
		}

		// Update information based upon current culture.
		public void UpdateSystemInfo(string culture)
		{
			// The second argument true lets the culture use the user's overridden settings;
			// OnMonitorValueChanged formats target speeds with it.
			theCultureInfo = new CultureInfo(culture, true);
		}

		// Update enable of single button
		private void ButtonUpdate(object[] arguments)
		{
			// Each helper below checks the argument count and types and silently does nothing on a
			// mismatch, so a wrongly typed value leaves the control unchanged without any error.
			if (arguments.Length != 2)
				return;

			if (arguments[0] is Button && arguments[1] is bool)
				((Button)arguments[0]).IsEnabled = (bool)arguments[1];
		}

		// Update width of single column
		private void ColumnWidthUpdate(object[] arguments)
		{
			// Expects the definition followed by MaxWidth, MinWidth and Width, all boxed doubles;
			// a boxed int such as gridLineWidth on its own fails this check.
			if (arguments.Length != 4)
				return;

			if (!(arguments[0] is ColumnDefinition) || !(arguments[1] is double) ||
				!(arguments[2] is double) || !(arguments[3] is double))
				return;

			// Use object members
			((ColumnDefinition)arguments[0]).MaxWidth = (double)arguments[1];
			((ColumnDefinition)arguments[0]).MinWidth = (double)arguments[2];
			((ColumnDefinition)arguments[0]).Width = new GridLength((double)arguments[3]);
		}

		// Update visibility of a single button
		private void ButtonVisibilityUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is Button && arguments[1] is Visibility)
				((Button)arguments[0]).Visibility = (Visibility)arguments[1];
		}
		// Update tooltip of a single button
		private void ButtonTooltipUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is Button && arguments[1] is string)
				((Button)arguments[0]).ToolTip = (string)arguments[1];
		}

		// Update enables of a single TextBox
		private void TextBoxEnableUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is TextBox && arguments[1] is bool)
				((TextBox)arguments[0]).IsEnabled = (bool)arguments[1];
		}

		// Update enables of a single checkbox
		private void CheckBoxEnableUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is CheckBox && arguments[1] is bool)
				((CheckBox)arguments[0]).IsEnabled = (bool)arguments[1];
		}

		// Update checked state of a single checkbox
		private void CheckBoxCheckedUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is CheckBox && arguments[1] is bool)
				((CheckBox)arguments[0]).IsChecked = (bool)arguments[1];
		}

		// Update tooltip of the canvas holding a single checkbox
		private void CheckBoxTooltipsUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			// Targets the canvas that holds the checkbox, not the checkbox itself.
			if (arguments[0] is Canvas && arguments[1] is string)
				((Canvas)arguments[0]).ToolTip = (string)arguments[1];
		}

		// Update TextBox values
		private void TextBoxTextUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is TextBox && arguments[1] is string)
				((TextBox)arguments[0]).Text = (string)arguments[1];
		}

		// Update foreground colour of a single TextBlock
		private void TextBlockForegroundUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is TextBlock && arguments[1] is Brush)
				((TextBlock)arguments[0]).Foreground = (Brush)arguments[1];
		}

		// Update texts of a single TextBlock
		private void TextBlockTextUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is TextBlock && arguments[1] is string)
				((TextBlock)arguments[0]).Text = (string)arguments[1];
		}

		// Update tooltip of a single TextBlock
		private void TextBlockTooltipsUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is TextBlock && arguments[1] is string)
				((TextBlock)arguments[0]).ToolTip = (string)arguments[1];
		}

		// Update visibility of a single highlight canvas
		private void HighlightGrayoutUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			// False collapses the overlay so it takes no space; OnDriveMonitorStatusChanged uses
			// Hidden instead.
			if (arguments[0] is Canvas && arguments[1] is bool)
				((Canvas)arguments[0]).Visibility = (bool)arguments[1] ? Visibility.Visible : Visibility.Collapsed;
		}

		// Update LED state of a single LedControl
		private void LedControlUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is LedControl && arguments[1] is LedControl.States)
				((LedControl)arguments[0]).State = (LedControl.States)arguments[1];
		}

		// Update text of a single status bar item
		private void LedTextUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			if (arguments[0] is TextBlock && arguments[1] is string)
				((TextBlock)arguments[0]).Text = (string)arguments[1];
		}

		// Update warning message as required
		private void WarnTextBlockUpdate(object[] arguments)
		{
			if (arguments.Length != 2)
				return;

			// The message is shown in red; an empty message collapses the block and any other text
			// makes it visible.
			if (!(arguments[0] is TextBlock) || !(arguments[1] is string))
				return;

			((TextBlock)arguments[0]).Text = (string)arguments[1];
			((TextBlock)arguments[0]).Foreground = Brushes.Red;
			((TextBlock)arguments[0]).Visibility = (string)arguments[1] != "" ? Visibility.Visible : Visibility.Collapsed;
		}
		#endregion
	}
}

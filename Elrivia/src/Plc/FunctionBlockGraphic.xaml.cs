using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;

using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
	/// <summary>
	/// Graphic representation of a function block.
	/// </summary>
	public partial class FunctionBlockGraphic : UserControl
	{
		/// <summary>Height of the title bar area in pixels.</summary>
		private const double TitleBarHeight = 18.0;

		/// <summary>Radius of the block corners.</summary>
		private const double Radius = 5.0d;

		/// <summary>Height of the top border.</summary>
		private const double TopBorderHeight = 10.0;

		/// <summary>Height of the bottom border.</summary>
		private const double BottomBorderHeight = 10.0;

		/// <summary>Length of the connection area.</summary>
		private const double ConnectionLength = 16d;

		/// <summary>Duration in milli seconds to show the tool tip.</summary>
		private const int ToolTipDurationMs = 60000;

		/// <summary>Opacity of the block selection rectangle.</summary>
		private const double SelectionOpacity = 0.2;

		/// <summary>Margin of the found rectangle around the block.</summary>
		private const double FoundRectangleMargin = 5d;

		/// <summary>Object holding the block element data.</summary>
		private readonly BlockView blockView;

		/// <summary>Menu item for changing the block name.</summary>
		private MenuItem changeNameMenuItem;

		/// <summary>Menu item for changing the block sequence number.</summary>
		private MenuItem changeSequenceMenuItem;

		/// <summary>Menu item for editing the properties.</summary>
		private MenuItem editPropertiesMenuItem;

		/// <summary>Menu item for finding the blocks connected to another block.</summary>
		private MenuItem findBlocksMenuItem;

		/// <summary>Menu item for flipping the block.</summary>
		private MenuItem flipMenuItem;

		/// <summary>Menu item for hiding the found blocks.</summary>
		private MenuItem hideFoundBlocksMenuItem;

		/// <summary>Flag that indicates if the block is a functional block.</summary>
		private readonly bool isFunctional;

		/// <summary>Graphic used to display the block symbol.</summary>
		private SymbolGraphic symbolGraphic;

		/// <summary>List with connection point graphics.</summary>
		private readonly List<ConnectionPointGraphic> connectionPointGraphics = new List<ConnectionPointGraphic>();

		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="blockView">Block element data.</param>
		/// <param name="isFunctional">Indicates if the block is a functional or decorative block.</param>
		public FunctionBlockGraphic(BlockView blockView, bool isFunctional)
		{
			// save values
			this.blockView = blockView;
			// Set before the geometry calls below, because DefineBlockGeometry and
			// DefineConnectionGeometry both read isFunctional.
			this.isFunctional = isFunctional;

			// initialize user control
			InitializeComponent();

			// initialize block
			mainBlockRectangle.Fill = (Brush) FindResource("blockBodyBrush");
			// InitializeComponent must run first so the named elements exist. FindResource throws
			// if either brush key cannot be resolved from this control's resources or its
			// ancestors.
			headerPath.Fill = (Brush) FindResource("blockTitleBrush");
			// Block geometry is built before the connectors. Connector graphics are then appended
			// to blockCanvas after the XAML children, so they draw on top of the body, header and
			// symbol.
			DefineBlockGeometry();

			// initialize connectors
			DefineConnectionGeometry();

			// position block
			SetValue(Canvas.LeftProperty, blockView.Position.X);
			// Because of the negative margin set in DefineBlockGeometry, the position is the
			// top-left corner of the block body, not of the wider main canvas.
			SetValue(Canvas.TopProperty, blockView.Position.Y);

			// set a tool tip
			blockCanvas.ToolTip = blockView.Description;
			// Keeps the description visible for 60 s instead of the shorter WPF default.
			ToolTipService.SetShowDuration(blockCanvas, ToolTipDurationMs);

			// Only functional blocks get a cursor, a context menu and view subscriptions.
			// Decorative blocks are never redrawn, moved or renamed by view events after
			// construction.
			if (isFunctional)
			{
				// set mouse cursor
				blockCanvas.Cursor = Cursors.Hand;
				// The sequence circle has its own handler, so it gets the hand cursor too.
				sequenceCircle.Cursor = Cursors.Hand;

				// create context menu with selections
				CreateContextMenu();

				// set event handlers
				blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
				blockCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
				// The sequence circle lies inside blockCanvas, so its mouse-down bubbles up to
				// OnMouseLeftButtonDown. Its handler marks a double click as handled so the
				// block's own double-click dialogs do not also open. Single clicks still bubble up
				// for selection and dragging.
				sequenceCircle.MouseLeftButtonDown += OnSequenceMouseLeftButtonDown;

				// handle block view events
				blockView.SelectionStateChanged += OnSelectionStateChanged;
				blockView.Moved += OnMoved;
				blockView.ConfigurationChanged += OnConfigurationChanged;
				blockView.SequenceNumberChanged += OnSequenceNumberChanged;
				blockView.SignChanged += OnSignChanged;
				blockView.PropertyValueChanged += OnPropertyValueChanged;
				blockView.NameChanged += OnNameChanged;
				blockView.FoundStateChanged += OnFoundStateChanged;
				blockView.SimulationStateChanged += OnSimulationStateChanged;
			}
			else
			{
				// set event handlers
				mainCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;

				// decorative blocks have zero margin
				mainCanvas.Margin = new Thickness(0d);
			}
		}

		/// <summary>
		/// Adapts geometry of the block.
		/// </summary>
		private void DefineBlockGeometry()
		{
			// set size of main canvas
			mainCanvas.Width = blockView.Width + ConnectionLength + ConnectionLength;
			// Adds a connection strip on both sides and a border above and below the body. For
			// example, a 100 x 60 block gives a 132 x 80 canvas.
			mainCanvas.Height = blockView.Height + TopBorderHeight + BottomBorderHeight;

			// adapt position of canvas based on configuration
			mainCanvas.Margin = new Thickness(
				-ConnectionLength,
				-TopBorderHeight,
				0,
				0);

			// set size and position of the selection rectangle
			selectionRectangle.Width = mainCanvas.Width;
			// Covers the whole canvas, including the connection and border areas. Selection is
			// shown by changing opacity only, so the rectangle always stays in the layout.
			selectionRectangle.Height = mainCanvas.Height;

			// set opacity of the selection rectangle
			selectionRectangle.Opacity = blockView.IsSelected ? SelectionOpacity : 0;

			// position and size block canvas
			blockCanvas.Width = blockView.Width;
			blockCanvas.Height = blockView.Height;
			blockCanvas.SetValue(Canvas.LeftProperty, ConnectionLength);
			// The body is offset by (16, 10) inside the main canvas, which is exactly what the
			// negative margin above cancels out.
			blockCanvas.SetValue(Canvas.TopProperty, TopBorderHeight);

			// define geometry of found rectangle
			foundRectangle.Width = blockView.Width + 2 * FoundRectangleMargin;
			// Grows the body by 5 on every side. For example, a 100 x 60 block gives a 110 x 70
			// rectangle at (11, 5).
			foundRectangle.Height = blockView.Height + 2 * FoundRectangleMargin;
			foundRectangle.SetValue(Canvas.LeftProperty, ConnectionLength - FoundRectangleMargin);
			foundRectangle.SetValue(Canvas.TopProperty, TopBorderHeight - FoundRectangleMargin);
			foundRectangle.Visibility = blockView.ShowFound ? Visibility.Visible : Visibility.Hidden;

			// define main block rectangle
			mainBlockRectangle.Width = blockView.Width;
			mainBlockRectangle.Height = blockView.Height;

			// define geometry of title bar
			PathGeometry headerGeometry = new PathGeometry();
			PathFigure headerFigure = new PathFigure();
			// The header is inset by 1 so it sits inside the 1 px stroke of mainBlockRectangle.
			// The arcs use radius 5 to match that rectangle's rounded corners.
			headerFigure.StartPoint = new Point(1, Radius);
			headerFigure.Segments.Add(
				new ArcSegment(
					new Point(Radius, 1),
					new Size(Radius, Radius),
					90d,
					false,
					SweepDirection.Clockwise,
					true));
			// The top edge ends 5 before the right inset, where the right corner arc begins. For
			// width 100 it runs from x = 5 to x = 94.
			headerFigure.Segments.Add(
				new LineSegment(
					new Point(blockView.Width - Radius - 1, 1),
					true));
			headerFigure.Segments.Add(
				new ArcSegment(
					new Point(blockView.Width - 1, Radius),
					new Size(Radius, Radius),
					90d,
					false,
					SweepDirection.Clockwise,
					true));
			// The header's bottom edge is square, at TitleBarHeight (18), where the symbol area
			// starts.
			headerFigure.Segments.Add(
				new LineSegment(
					new Point(blockView.Width - 1, TitleBarHeight),
					true));
			headerFigure.Segments.Add(
				new LineSegment(
					new Point(1, TitleBarHeight),
					true));
			headerFigure.Segments.Add(
				new LineSegment(
					new Point(1, Radius),
					true));
			headerFigure.IsClosed = true;
			headerGeometry.Figures.Add(headerFigure);
			headerPath.Data = headerGeometry;

			// display the title in the title bar
			titleTextBlock.Text = blockView.Name;
			// Matching the block width lets the centered text align over the block body.
			titleTextBlock.Width = blockView.Width;

			// instantiate symbol content if it exists
			symbolCanvas.Children.Clear();
			// Cleared on every rebuild so reconfiguring does not stack symbol graphics.
			if (blockView.Symbol != null)
			{
				// set position and dimension of symbol area
				symbolCanvas.Width = blockView.Width;
				// The symbol area is the body below the title bar. The block height must be at
				// least TitleBarHeight, because WPF rejects negative sizes.
				symbolCanvas.Height = blockView.Height - TitleBarHeight;
				symbolCanvas.SetValue(Canvas.TopProperty, TitleBarHeight);

				// define symbol graphic
				symbolGraphic = new SymbolGraphic(blockView.Symbol);

				// set its position
				symbolGraphic.SetValue(Canvas.TopProperty, 0.5 * (blockView.Height - TitleBarHeight));
				// Places the symbol at the center of the symbol area. For a 100 x 60 block that is
				// (50, 21) within the area.
				symbolGraphic.SetValue(Canvas.LeftProperty, 0.5 * blockView.Width);

				// add symbol graphic to canvas
				symbolCanvas.Children.Add(symbolGraphic);

				// revisit properties for placing them into the symbol
				foreach (PropertyView property in blockView.Properties)
				{
					// handle standard format property values
					if (property is RealPropertyView)
					{
						// This type mapping must match OnPropertyValueChanged, so the symbol shows
						// the same text after a rebuild as after a live update. The first matching
						// type check wins.
						symbolGraphic.UpdatePropertyValue(property.Name, property.LimitedLengthValue);
					}
					// handle read Modbus command poll number
					else if (property is ReadModbusPropertyView)
					{
						// Modbus properties show their current poll number rather than their
						// value.
						symbolGraphic.UpdatePropertyValue(property.Name, (property as ReadModbusPropertyView).CurrentPollNumber.ToString ());
					}
					// handle write Modbus command poll number
					else if (property is WriteModbusPropertyView)
					{
						symbolGraphic.UpdatePropertyValue(property.Name, (property as WriteModbusPropertyView).CurrentPollNumber.ToString());
					}
					// copy other property values
					else
					{
						symbolGraphic.UpdatePropertyValue(property.Name, property.Value);
					}
				}
			}

			// adapt sequence number graphic for blocks that have sequence numbers
			if (blockView.HasSequenceNumber && isFunctional)
			{
				// The sequence canvas is anchored at the body's bottom-right corner. The circle's
				// -8 offsets center it on that corner.
				sequenceCanvas.SetValue(Canvas.TopProperty, blockView.Height);
				sequenceCanvas.SetValue(Canvas.LeftProperty, blockView.Width);
				sequenceTextBlock.Text = blockView.SequenceNumber.ToString();
			}
			else
			{
				// hide sequence number graphic
				sequenceCanvas.Visibility = Visibility.Hidden;
			}

			// adapt sign graphic if it is available
			if (blockView.SupportsSign && isFunctional)
			{
				// set position
				signCanvas.SetValue(Canvas.LeftProperty, blockView.Width);

				// write sign value as text
				signTextBlock.Text = (blockView.Sign == SignState.Signed) ? "S" : "U";
			}
			else
			{
				// hide sign graphic
				signCanvas.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Refreshes connection point graphics optionally using new geometry.
		/// </summary>
		private void DefineConnectionGeometry()
		{
			// remove existing connections
			foreach (ConnectionPointGraphic connectionPointGraphic in connectionPointGraphics)
			{
				// Only the connector graphics created here are removed, which leaves the XAML
				// children of blockCanvas untouched.
				blockCanvas.Children.Remove(connectionPointGraphic);
			}

			// clear list with existing connection point graphics
			connectionPointGraphics.Clear();

			// create new connection graphics
			foreach (ConnectionPointView connectionPointView in blockView.ConnectionPoints)
			{
				// create a graphic
				ConnectionPointGraphic connectionPointGraphic = new ConnectionPointGraphic(connectionPointView, isFunctional);

				// add it to the block canvas
				blockCanvas.Children.Add(connectionPointGraphic);

				// add it to list of active graphics
				connectionPointGraphics.Add(connectionPointGraphic);
			}
		}

		/// <summary>
		/// Creates the context menu displayed for the block.
		/// </summary>
		private void CreateContextMenu()
		{
			// define context menu
			blockCanvas.ContextMenu = new ContextMenu();

			// hide or show menu items if the context menu is opened
			blockCanvas.ContextMenuOpening += OnContextMenuOpening;

			// only offer property editing if there is something to edit
			if ((blockView.MultiPointConnectors.Count > 0) || (blockView.Properties.Count > 0))
			{
				// define menu item
				editPropertiesMenuItem = new MenuItem();
				editPropertiesMenuItem.Header = Strings.plcEditPropertiesMenuItemText;
				// Optional menu items are kept in fields so OnContextMenuOpening can toggle them.
				// These fields stay null when the item was not created.
				editPropertiesMenuItem.Click += OnEditPropertiesMenuItemClick;

				// add menu item to context menu
				blockCanvas.ContextMenu.Items.Add(editPropertiesMenuItem);
			}

			// only offer name change if the block name can be changed
			if (blockView.CanChangeName)
			{
				// define menu item
				changeNameMenuItem = new MenuItem();
				changeNameMenuItem.Header = Strings.plcChangeNameMenuItemText;
				changeNameMenuItem.Click += OnChangeNameMenuItemClick;

				// add menu item to context menu
				blockCanvas.ContextMenu.Items.Add(changeNameMenuItem);
			}

			// only display sequence number menu for blocks that have one
			if (blockView.HasSequenceNumber)
			{
				// define menu item
				changeSequenceMenuItem = new MenuItem();
				changeSequenceMenuItem.Header = Strings.plcChangeSequenceMenuItemText;
				changeSequenceMenuItem.Click += OnChangeSequenceMenuItemClick;

				// add menu item to context menu
				blockCanvas.ContextMenu.Items.Add(changeSequenceMenuItem);
			}

			// define flip context menu item
			flipMenuItem = new MenuItem();
			// Flip, find and hide are always created, so OnContextMenuOpening uses them without
			// null checks.
			flipMenuItem.Header = Strings.plcFlipBlockMenuItemText;
			flipMenuItem.Click += OnFlipMenuItemClick;

			// add flip item to context menu
			blockCanvas.ContextMenu.Items.Add(flipMenuItem);

			// define find blocks context menu item
			findBlocksMenuItem = new MenuItem();
			findBlocksMenuItem.Header = Strings.plcFindBlockMenuItemText;
			findBlocksMenuItem.Click += OnFindBlocksMenuItemClick;

			// add find blocks item to context menu
			blockCanvas.ContextMenu.Items.Add(findBlocksMenuItem);

			// define hide found blocks context menu item
			hideFoundBlocksMenuItem = new MenuItem();
			hideFoundBlocksMenuItem.Header = Strings.plcHideFoundBlocksMenuItemText;
			hideFoundBlocksMenuItem.Click += OnHideFoundBlocksMenuItemClick;

			// add hide found blocks item to context menu
			blockCanvas.ContextMenu.Items.Add(hideFoundBlocksMenuItem);
		}

		/// <summary>
		/// Is called when the simulation state changed.
		/// </summary>
		/// <param name="blockView">Block reporting the change.</param>
		/// <param name="isRunning">Indicates if the simulation is running.</param>
		private void OnSimulationStateChanged(BlockView blockView, bool isRunning)
		{
			// disable sequence number and sign controls
			sequenceCanvas.IsEnabled = !isRunning;
			// Disabling these canvases blocks input to the sequence circle while a simulation
			// runs. The block's own handlers instead check IsSimulationRunning.
			signCanvas.IsEnabled = !isRunning;
		}

		/// <summary>
		/// Is called when the context menu for the block is opened.
		/// </summary>
		/// <param name="sender">Context menu containing all commands of the block.</param>
		/// <param name="eventArguments">Arguments of the opening event.</param>
		private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
		{
			// hide all menu items if a simulation is running
			if (blockView.IsSimulationRunning == true)
			{
				// Only editing items are collapsed. Find and hide stay available during a
				// simulation.
				if (editPropertiesMenuItem != null)
				{
					editPropertiesMenuItem.Visibility = Visibility.Collapsed;
				}

				if(changeNameMenuItem != null)
				{
					changeNameMenuItem.Visibility = Visibility.Collapsed;
				}

				if (changeSequenceMenuItem != null)
				{
					changeSequenceMenuItem.Visibility = Visibility.Collapsed;
				}

				flipMenuItem.Visibility = Visibility.Collapsed;
			}
			else
			{
				// display all menu items if no simulation is running
				if (editPropertiesMenuItem != null)
				{
					editPropertiesMenuItem.Visibility = Visibility.Visible;
				}

				if (changeNameMenuItem != null)
				{
					changeNameMenuItem.Visibility = Visibility.Visible;
				}

				if (changeSequenceMenuItem != null)
				{
					changeSequenceMenuItem.Visibility = Visibility.Visible;
				}

				flipMenuItem.Visibility = Visibility.Visible;
			}

			// Exactly one of find and hide is shown, depending on whether found blocks are
			// currently marked.
			if (blockView.ShowFound)
			{
				findBlocksMenuItem.Visibility = Visibility.Collapsed;
				hideFoundBlocksMenuItem.Visibility = Visibility.Visible;
			}
			else
			{
				findBlocksMenuItem.Visibility = Visibility.Visible;
				hideFoundBlocksMenuItem.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Is called when the change name menu item is clicked.
		/// </summary>
		/// <param name="sender">Context menu containing all commands of the block.</param>
		/// <param name="eventArguments">Arguments of the click event.</param>
		private void OnChangeNameMenuItemClick(object sender, RoutedEventArgs eventArguments)
		{
			OpenChangeNameDialog();
		}

		/// <summary>
		/// Is called when the edit properties menu item is clicked.
		/// </summary>
		/// <param name="sender">Context menu containing all commands of the block.</param>
		/// <param name="eventArguments">Arguments of the click event.</param>
		private void OnEditPropertiesMenuItemClick(object sender, RoutedEventArgs eventArguments)
		{
			OpenPropertyDialog();
		}

		/// <summary>
		/// Is called when the change sequence menu item is clicked.
		/// </summary>
		/// <param name="sender">Context menu containing all commands of the block.</param>
		/// <param name="eventArguments">Arguments of the click event.</param>
		private void OnChangeSequenceMenuItemClick(object sender, RoutedEventArgs eventArguments)
		{
			// instantiate dialog
			SequenceNumberEditDialog sequenceNumberChangeDialog = new SequenceNumberEditDialog(blockView.SequenceNumber,
				blockView.MaxSequenceNumber);

			// open the dialog 
			sequenceNumberChangeDialog.Owner = Application.Current.MainWindow;
			// ShowDialog returns a nullable bool, so only an explicit OK writes the sequence
			// number back. Both false and null count as cancel.
			if (sequenceNumberChangeDialog.ShowDialog() == true)
			{
				// save sequence number
				blockView.SequenceNumber = sequenceNumberChangeDialog.SequenceNumber;
			}
		}

		/// <summary>
		/// Is called when the flip menu item is clicked.
		/// </summary>
		/// <param name="sender">Context menu containing all commands of the block.</param>
		/// <param name="eventArguments">Arguments of the click event.</param>
		private void OnFlipMenuItemClick(object sender, RoutedEventArgs eventArguments)
		{
			// flip block
			blockView.IsFlipped = !blockView.IsFlipped;
		}

		/// <summary>
		/// Is called when the find blocks menu item is clicked.
		/// </summary>
		/// <param name="sender">Context menu containing all commands of the block.</param>
		/// <param name="eventArguments">Arguments of the click event.</param>
		private void OnFindBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
		{
			// find connected blocks
			blockView.FindBlocks();
		}

		/// <summary>
		/// Is called when the hide found blocks menu item is clicked.
		/// </summary>
		/// <param name="sender">Context menu containing all commands of the block.</param>
		/// <param name="eventArguments">Arguments of the click event.</param>
		private void OnHideFoundBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
		{
			// hide found blocks
			blockView.HideFoundBlocks();
		}

		/// <summary>
		/// Is called when the left mouse button is pressed while the mouse is on the block.
		/// </summary>
		/// <param name="sender">Sender of the left mouse button press event.</param>
		/// <param name="eventArguments">Arguments associated with the mouse button press event.</param>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			// ignore mouse events if the simulation is running
			if (blockView.IsSimulationRunning == true)
			{
				// The event is not marked handled here, so a running simulation leaves it to
				// bubble on unchanged.
				return;
			}

			// display the property dialog or change name dialog if this is a double click 
			if (isFunctional && (eventArguments.ClickCount == 2))
			{
				// A double click on a composite block is passed to the view instead of opening
				// dialogs.
				if (blockView.Type == BlockType.Composite)
				{
					// make the view open the composite
					blockView.NotifyMouseDoubleClick();
				}
				else
				{
					// open property and change name dialog
					OpenPropertyDialog();
					// Both dialogs are modal, so the name dialog opens only after the property
					// dialog closes. Each one does nothing when it does not apply.
					OpenChangeNameDialog();
				}
			}
			else
			{
				// extract position in absolute coordinates
				Point position = eventArguments.GetPosition(mainCanvas);

				// subtract border width
				position.X -= ConnectionLength;
				// Converts to body-relative coordinates. For example, a click at (20, 15) on the
				// main canvas is reported as (4, 5).
				position.Y -= TopBorderHeight;

				// notify view object
				blockView.NotifyLeftMouseButtonPressed(position);
			}
		}

		/// <summary>
		/// Is called when the left mouse button is released while the mouse is on the block.
		/// </summary>
		/// <param name="sender">Sender of the left mouse button press event.</param>
		/// <param name="eventArguments">Arguments associated with the mouse button press event.</param>
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
		{
			// ignore mouse events if the simulation is running
			if (blockView.IsSimulationRunning == true)
			{
				return;
			}

			// extract position in absolute coordinates
			Point position = eventArguments.GetPosition(mainCanvas);

			// subtract border width
			position.X -= ConnectionLength;
			// Uses the same body-relative offset as the press, so press and release positions can
			// be compared.
			position.Y -= TopBorderHeight;

			// notify view object
			blockView.NotifyLeftMouseButtonReleased(position);
		}

		/// <summary>
		/// Is called when the left mouse button is pressed while the mouse is on the sequence number symbol.
		/// </summary>
		/// <param name="sender">Sender of the left mouse button press event.</param>
		/// <param name="eventArguments">Arguments associated with the mouse button press event.</param>
		private void OnSequenceMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			// intercept mouse events if the simulation is running
			if (blockView.IsSimulationRunning == true)
			{
				// Returning early without marking the event handled lets it bubble on, and the
				// block handler then ignores it in the same way.
				return;
			}

			// display the sequence number edit dialog if this is a double click 
			if (eventArguments.ClickCount == 2)
			{
				// instantiate dialog
				SequenceNumberEditDialog sequenceNumberChangeDialog = new SequenceNumberEditDialog(blockView.SequenceNumber,
					blockView.MaxSequenceNumber)
				{
					Owner = Application.Current.MainWindow
				};

				// open the dialog
				if (sequenceNumberChangeDialog.ShowDialog() == true)
				{
					// save sequence number
					blockView.SequenceNumber = sequenceNumberChangeDialog.SequenceNumber;
				}

				// mark event as handled
				eventArguments.Handled = true;
			}
		}

		/// <summary>
		/// Is called when the block view changed its found state.
		/// </summary>
		/// <param name="blockView">Block reporting the change.</param>
		/// <param name="isShowingFound">Indicates if the block is displayed with its found connected blocks.</param>
		private void OnFoundStateChanged(BlockView blockView, bool isShowingFound)
		{
			// update the visibility of the found rectangle
			foundRectangle.Visibility = isShowingFound ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// Opens the property dialog.
		/// </summary>
		private void OpenPropertyDialog()
		{
			// handle table property
			if ((blockView.Properties.Count > 0) && (blockView.Properties[0] is TablePropertyView))
			{
				// open lookup table dialog
				new LookupTableDialog((blockView.Properties[0] as TablePropertyView)) { Owner = Application.Current.MainWindow }.ShowDialog();
			}
			// handle interpolation property
			else if ((blockView.Properties.Count > 0) && (blockView.Properties[0] is InterpolationPropertyView))
			{
				// open interpolation dialog
				new InterpolationDialog((blockView.Properties[0] as InterpolationPropertyView),
					(blockView.Properties[1] as SelectionPropertyView)){ Owner = Application.Current.MainWindow }.ShowDialog();
			}
			// handle read Modbus command property
			else if ((blockView.Properties.Count == 1) && (blockView.Properties[0] is ReadModbusPropertyView))
			{
				// open read Modbus command dialog
				new ReadModbusDialog((blockView.Properties[0] as ReadModbusPropertyView)){ Owner = Application.Current.MainWindow }.ShowDialog();
			}
			// handle write Modbus command property
			else if ((blockView.Properties.Count == 1) && (blockView.Properties[0] is WriteModbusPropertyView))
			{
				// open write Modbus command dialog
				new WriteModbusDialog((blockView.Properties[0] as WriteModbusPropertyView)) { Owner = Application.Current.MainWindow }.ShowDialog();
			}
			// handle user parameter block
			else if (blockView.IsUserParameterBlock)
			{
				// open dialog for user parameter block
				new UserParameterEditDialog(blockView.Properties, blockView.Block.Block.HelpInfo)
				{
					// Only the first property's type decides which dialog is used. Modbus dialogs
					// additionally require exactly one property. The user-parameter check comes
					// before the generic fallback.
					Owner = Application.Current.MainWindow
				}.ShowDialog();
			}
			// handle everything else with a potentially empty a property list
			else if ((blockView.Properties.Count > 0) || (blockView.MultiPointConnectors.Count > 0))
			{
				// open standard selection dialog
				new PropertyEditDialog(blockView.Properties, blockView.MultiPointConnectors, blockView.Block.Block.ID, 
					blockView.Block.Block.HelpInfo)
				{
					// This fallback uses the same condition as the edit-properties menu item, so
					// the item never appears when there is nothing to open.
					Owner = Application.Current.MainWindow
				}.ShowDialog();
			}
		}

		/// <summary>
		/// Opens the name change dialog if name can be changed.
		/// </summary>
		private void OpenChangeNameDialog()
		{
			// open change name dialog is name can be changed
			if (blockView.CanChangeName)
			{
				// open change name dialog to gather new name
				InternalConnectorNameSelectionDialog internalConnectorNameSelectionDialog
					= new InternalConnectorNameSelectionDialog(blockView.Name);

				// make the dialog owned by the main window
				internalConnectorNameSelectionDialog.Owner = Application.Current.MainWindow;

				// open the dialog and change name if result is positive
				if (internalConnectorNameSelectionDialog.ShowDialog() == true)
				{
					// save new name
					blockView.Name = internalConnectorNameSelectionDialog.ConnectorName;
				}
			}
		}

		/// <summary>
		/// Is called when the block view object changes its geometry.
		/// </summary>
		/// <param name="block">Block reporting the change.</param>
		private void OnConfigurationChanged(BlockView block)
		{
			// update block geometry
			DefineBlockGeometry();

			// update connection points
			DefineConnectionGeometry();
		}

		/// <summary>
		/// Is called when the block view object changes the sign state.
		/// </summary>
		/// <param name="block">Block reporting the change.</param>
		/// <param name="sign">New sign value.</param>
		private void OnSignChanged(BlockView block, SignState sign)
		{
			// write sign value as text
			signTextBlock.Text = (sign == SignState.Signed) ? "S" : "U";
		}

		/// <summary>
		/// Is called when the sequence number changes.
		/// </summary>
		/// <param name="block">Block reporting the change.</param>
		/// <param name="sequenceNumber">New sequence number.</param>
		private void OnSequenceNumberChanged(BlockView block, int sequenceNumber)
		{
			// write sequence number as text
			sequenceTextBlock.Text = sequenceNumber.ToString();
		}

		/// <summary>
		/// Is called when the block has been moved to a new position.
		/// </summary>
		/// <param name="blockView">Block reporting the change.</param>
		/// <param name="position">New position of the block in absolute value.</param>
		private void OnMoved(BlockView blockView, Point position)
		{
			// change position of this control
			SetValue(Canvas.LeftProperty, position.X);
			// Stays consistent with the constructor, because the position refers to the body
			// origin, not the main canvas.
			SetValue(Canvas.TopProperty, position.Y);
		}

		/// <summary>
		/// Is called when the selection state of the block has been changed.
		/// </summary>
		/// <param name="blockView">Block reporting the change.</param>
		/// <param name="isSelected">Indicates if the block is selected.</param>
		private void OnSelectionStateChanged(BlockView blockView, bool isSelected)
		{
			// Follows the same opacity rule that DefineBlockGeometry applies on rebuild.
			selectionRectangle.Opacity = isSelected ? SelectionOpacity : 0;
		}

		/// <summary>
		/// Is called when the value of a property has been changed. This is used for adapting the
		/// shown symbol.
		/// </summary>
		/// <param name="block">Block that is reporting the change.</param>
		/// <param name="property">Property whose value has been changed.</param>
		void OnPropertyValueChanged(BlockView block, PropertyView property)
		{
			// adapt graphic if available
			if (symbolGraphic != null)
			{
				// update property values displayed in symbol
				if (property is RealPropertyView)
				{
					// Must stay in step with the property mapping in DefineBlockGeometry.
					symbolGraphic.UpdatePropertyValue(property.Name, property.LimitedLengthValue);
				}
				// handle read Modbus command poll number
				else if (property is ReadModbusPropertyView)
				{
					symbolGraphic.UpdatePropertyValue(property.Name, (property as ReadModbusPropertyView).CurrentPollNumber.ToString ());
				}
				// handle write Modbus command poll number
				else if (property is WriteModbusPropertyView)
				{
					symbolGraphic.UpdatePropertyValue(property.Name, (property as WriteModbusPropertyView).CurrentPollNumber.ToString());
				}
				// copy other property values
				else
				{
					symbolGraphic.UpdatePropertyValue(property.Name, property.Value);
				}
			}
		}

		/// <summary>
		/// Is called when the block view is changing its name.
		/// </summary>
		/// <param name="block">Block view that is changing its name.</param>
		/// <param name="name">New name of the block.</param>
		private void OnNameChanged(BlockView block, string name)
		{
			// update text in title area
			titleTextBlock.Text = name;
		}
	}
}

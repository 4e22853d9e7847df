/*
 * Draws one function block as a WPF control from a BlockView and keeps the drawing in step with
 * it. The constructor builds the block and its connection points from the view and places the
 * control at the view's position. When the block is functional, it also adds mouse handlers and a
 * context menu, and subscribes to the view's change events. Display-only blocks just forward
 * left-button presses. A configuration change reruns DefineBlockGeometry and
 * DefineConnectionGeometry, while the smaller events each update a single element. Edits made
 * through menu items and dialogs are written back to the BlockView.
 */
namespace Elrivia.Plc
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Elrivia.OptiToolsStudio.Resources.StringResources;

    // Class to manage the display of a function block
    public partial class FunctionBlockGraphic : UserControl
    {
        /// <summary>
        /// Source of every size, label and state shown by this control; it is read again on each
        /// geometry rebuild.
        /// </summary>
        private readonly BlockView                    blockView;
        private          MenuItem                     changeNameMenuItem;
        private          MenuItem                     changeSequenceMenuItem;
        /// <summary>
        /// Records the connection point graphics added to blockCanvas, so that a rebuild can remove
        /// exactly those children and leave the rest of the canvas alone.
        /// </summary>
        private readonly List<ConnectionPointGraphic> connectionPointGraphics = new List<ConnectionPointGraphic>();
        private          MenuItem                     editPropertiesMenuItem;
        private          MenuItem                     findBlocksMenuItem;
        private          MenuItem                     flipMenuItem;
        private          MenuItem                     hideFoundBlocksMenuItem;
        /// <summary>
        /// True for an interactive block with menu, cursors and event subscriptions; false for a
        /// display-only block, which also hides the sequence and sign markers.
        /// </summary>
        private readonly bool                         isFunctional;
        /// <summary>
        /// Stays null until a geometry pass finds a block Symbol; OnPropertyValueChanged depends on
        /// that null to skip its updates.
        /// </summary>
        private          SymbolGraphic                symbolGraphic;

        // Size of the title bar
        private const double TitleBarHeight = 18.0;

        // Radius of corners of block
        private const double Radius = 5.0;

        // Fixed height of top border - must be at least Radius + 1
        private const double TopBorderHeight = 10.0;

        // Fixed height of bottom border - must be at least Radius + 1
        private const double BottomBorderHeight = 10.0;

        // Length of a connection line
        private const double ConnectionLength = 16.0;

        // Default opacity of the selection background
        private const double SelectionOpacity = 0.2;

        // Fixed width of the border around the found rectangle
        private const double FoundRectangleMargin = 5.0;

        // Time for which the tooltip is shown
        private const int ToolTipDurationMs = 60000;

        // Constructor
        public FunctionBlockGraphic(BlockView blockView, bool isFunctional)
        {
            this.blockView     = blockView;
            this.isFunctional  = isFunctional;
            this.InitializeComponent();
            // The brushes are looked up after InitializeComponent because the named elements and
            // resources only exist from that point on.
            mainBlockRectangle.Fill =  (Brush) this.FindResource("blockBodyBrush");
            headerPath.Fill         =  (Brush) this.FindResource("blockTitleBrush");
            DefineBlockGeometry();
            DefineConnectionGeometry();
            // The control itself sits at the block position. DefineBlockGeometry shifts mainCanvas
            // left and up by the connection and border sizes, so the block body's top-left corner
            // falls on this point.
            SetValue(Canvas.LeftProperty, blockView.Position.X);
            SetValue(Canvas.TopProperty,  blockView.Position.Y);
            this.blockCanvas.ToolTip = blockView.Description;
            // Keeps the description tooltip open for up to one minute (60000 ms) instead of the
            // default short duration.
            ToolTipService.SetShowDuration(this.blockCanvas, ToolTipDurationMs);
            if (isFunctional)
            {
                this.blockCanvas.Cursor   = Cursors.Hand;
                this.sequenceCircle.Cursor = Cursors.Hand;
                this.CreateContextMenu();
                this.blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                this.blockCanvas.MouseLeftButtonUp   += OnMouseLeftButtonUp;
                this.sequenceCircle.MouseLeftButtonDown += OnSequenceMouseLeftButtonDown;
                // From here on, each view event updates only the part of the drawing it concerns,
                // so a full rebuild happens only on ConfigurationChanged.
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
                // This block is only used for display, so no context menu is needed
                this.mainCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                // Clearing the margin undoes the negative offset that DefineBlockGeometry applied.
                // The whole drawing, connection area included, then starts at the control's
                // origin.
                this.mainCanvas.Margin              =  new Thickness();
            }
        }

        // Change the shape of the block based on the block object
        private void DefineBlockGeometry()
        {
            // Define the size of the base canvas
            this.mainCanvas.Width  = blockView.Width + 2 * ConnectionLength;
            // The main canvas adds room for connection lines on both sides and borders above and
            // below. For example, a block 100 wide and 60 high gives a canvas of 132 by 80.
            this.mainCanvas.Height = blockView.Height + TopBorderHeight + BottomBorderHeight;
            // The negative margin moves the canvas so that the block body, not the padded canvas,
            // is aligned with the control's Canvas.Left and Canvas.Top.
            this.mainCanvas.Margin = new Thickness
            {
                Left   = -ConnectionLength,
                Top    = -TopBorderHeight,
                Right  = 0.0,
                Bottom = 0.0
            };
            this.selectionRectangle.Width   = this.mainCanvas.Width;
            this.selectionRectangle.Height  = this.mainCanvas.Height;
            // The selection state is reapplied on every rebuild, so a configuration change does
            // not lose the highlight.
            this.selectionRectangle.Opacity = blockView.IsSelected ? SelectionOpacity : 0.0;

            // Set the position of the block canvas
            // Size of the block canvas
            this.blockCanvas.Width  = blockView.Width;
            this.blockCanvas.Height = blockView.Height;
            // Placing the block at (16, 10) inside mainCanvas cancels the (-16, -10) margin. Block
            // coordinates and control coordinates therefore match.
            this.blockCanvas.SetValue(Canvas.LeftProperty, ConnectionLength);
            this.blockCanvas.SetValue(Canvas.TopProperty, TopBorderHeight);

            // Set the position and size of the found rectangle
            this.foundRectangle.Width  = blockView.Width + 2 * FoundRectangleMargin;
            this.foundRectangle.Height = blockView.Height + 2 * FoundRectangleMargin;
            // The found rectangle extends 5 beyond the block on each side. A 100 by 60 block gives
            // a 110 by 70 rectangle at (11, 5) in mainCanvas.
            this.foundRectangle.SetValue(Canvas.LeftProperty, ConnectionLength - FoundRectangleMargin);
            this.foundRectangle.SetValue(Canvas.TopProperty, TopBorderHeight - FoundRectangleMargin);
            // Hidden rather than Collapsed keeps the rectangle in layout while it is invisible.
            this.foundRectangle.Visibility = blockView.ShowFound ? Visibility.Visible : Visibility.Hidden;

            // Size of the block itself
            this.mainBlockRectangle.Width  = blockView.Width;
            this.mainBlockRectangle.Height = blockView.Height;

            // Size of the header bar
            // Create a path geometry
            var pathGeometry = new PathGeometry();

            // Create a path figure
            var pathFigure = new PathFigure
            {
                StartPoint = new Point(1, Radius)
            };
            // The title outline starts at (1, 5) and rounds the top-left corner to (5, 1). It runs
            // along the top, rounds the top-right corner and comes down the right side to the
            // bottom of the title bar. It is inset by one unit on the top and sides. With a width
            // of 100, the straight top edge runs from x = 5 to x = 94. The bottom corners stay
            // square.
            pathFigure.Segments.Add(new ArcSegment(new Point(Radius, 1.0), new Size(Radius, Radius), 90.0, false, SweepDirection.Clockwise, true));
            pathFigure.Segments.Add(new LineSegment(new Point(blockView.Width - Radius - 1, 1.0), true));
            pathFigure.Segments.Add(new ArcSegment(new Point(blockView.Width - 1, Radius), new Size(Radius, Radius), 90.0, false, SweepDirection.Clockwise, true));
            pathFigure.Segments.Add(new LineSegment(new Point(blockView.Width - 1, TitleBarHeight), true));
            pathFigure.Segments.Add(new LineSegment(new Point(1, TitleBarHeight), true));
            pathFigure.Segments.Add(new LineSegment(new Point(1, Radius), true));
            // Closing the figure joins the last point back to the start, so the fill covers the
            // whole outline.
            pathFigure.IsClosed = true;

            // Add the path figure to the path geometry
            pathGeometry.Figures.Add(pathFigure);

            // Set the header bar geometry
            this.headerPath.Data = pathGeometry;

            // Set the header text
            this.titleTextBlock.Text = blockView.Name;
            // Tying the title width to the block width keeps the text within the block.
            this.titleTextBlock.Width = blockView.Width;

            // Set the center symbol
            this.symbolCanvas.Children.Clear();
            // The symbol canvas is emptied on every pass, so repeated rebuilds do not stack
            // symbols. A block without a Symbol is left with an empty area.
            if (blockView.Symbol != null)
            {
                this.symbolCanvas.Width = blockView.Width;
                // The symbol area covers the body below the title bar. With a height of 60, it is
                // 42 high and starts at y = 18.
                this.symbolCanvas.Height = blockView.Height - TitleBarHeight;
                this.symbolCanvas.SetValue(Canvas.TopProperty, TitleBarHeight);
                symbolGraphic = new SymbolGraphic(blockView.Symbol);
                // The symbol's anchor point is the centre of that area, for example (50, 21) for a
                // 100 by 60 block.
                this.symbolGraphic.SetValue(Canvas.TopProperty, 0.5 * (blockView.Height - TitleBarHeight));
                this.symbolGraphic.SetValue(Canvas.LeftProperty, 0.5 * blockView.Width);
                this.symbolCanvas.Children.Add(symbolGraphic);
                // Pushes the current property values into the new symbol. Real properties show
                // their length-limited text, Modbus properties show their current poll number and
                // all others show Value. OnPropertyValueChanged applies the same mapping, so the
                // two must be kept in step.
                foreach (PropertyView propertyView in blockView.Properties)
                {
                    if (propertyView is RealPropertyView)
                    {
                        this.symbolGraphic.UpdatePropertyValue(propertyView.Name, propertyView.LimitedLengthValue);
                    }
                    else if (propertyView is ReadModbusPropertyView)
                    {
                        this.symbolGraphic.UpdatePropertyValue(propertyView.Name, (propertyView as ReadModbusPropertyView).CurrentPollNumber.ToString());
                    }
                    else if (propertyView is WriteModbusPropertyView)
                    {
                        this.symbolGraphic.UpdatePropertyValue(propertyView.Name, (propertyView as WriteModbusPropertyView).CurrentPollNumber.ToString());
                    }
                    else
                    {
                        this.symbolGraphic.UpdatePropertyValue(propertyView.Name, propertyView.Value);
                    }
                }
            }

            // Set the sequence number
            if (blockView.HasSequenceNumber  &&  isFunctional)
            {
                // The sequence marker is anchored at the block's bottom-right corner.
                this.sequenceCanvas.SetValue(Canvas.TopProperty, blockView.Height);
                this.sequenceCanvas.SetValue(Canvas.LeftProperty, blockView.Width);
                this.sequenceTextBlock.Text = blockView.SequenceNumber.ToString();
            }
            else
            {
                // Display-only blocks never show a sequence number, even when the view has one.
                this.sequenceCanvas.Visibility = Visibility.Hidden;
            }

            // Set the sign
            if (blockView.SupportsSign && isFunctional)
            {
                this.signCanvas.SetValue(Canvas.LeftProperty, blockView.Width);
                // Any sign state other than Signed is shown as "U".
                this.signTextBlock.Text = blockView.Sign == SignState.Signed ? "S" : "U";
            }
            else
            {
                this.signCanvas.Visibility = Visibility.Hidden;
            }
        }

        // Change the shape of the connections based on the block object
        private void DefineConnectionGeometry()
        {
            // Clear the old graphics
            foreach (var connectionPointGraphic in connectionPointGraphics)
            {
                // Old graphics must leave the canvas before the list is cleared. Otherwise they
                // would stay drawn with nothing left to remove them later.
                this.blockCanvas.Children.Remove(connectionPointGraphic);
            }

            connectionPointGraphics.Clear();

            // Create new ones
            foreach (var connectionPointView in blockView.ConnectionPoints)
            {
                // Builds one graphic for each connection point the view reports, using this
                // block's functional mode.
                var connectionPointGraphic = new ConnectionPointGraphic(connectionPointView, isFunctional);
                this.blockCanvas.Children.Add(connectionPointGraphic);
                connectionPointGraphics.Add(connectionPointGraphic);            
            }
        }

        // Create the context menu
        private void CreateContextMenu()
        {
            // The menu is built only once, at construction. Which optional items exist depends on
            // the view's flags at that moment, and missing ones stay null.
            this.blockCanvas.ContextMenu = new ContextMenu();
            this.blockCanvas.ContextMenuOpening += OnContextMenuOpening;
            // Edit Properties appears when the block has either properties or multi-point
            // connectors, which matches the final fallback in OpenPropertyDialog.
            if (blockView.MultiPointConnectors.Count > 0  ||  blockView.Properties.Count > 0)
            {
                this.editPropertiesMenuItem = new MenuItem
                {
                    Header = Strings.plcEditPropertiesMenuItemText
                };
                this.editPropertiesMenuItem.Click += OnEditPropertiesMenuItemClick;
                this.blockCanvas.ContextMenu.Items.Add(editPropertiesMenuItem);
            }
            if (blockView.CanChangeName)
            {
                this.changeNameMenuItem = new MenuItem
                {
                    Header = Strings.plcChangeNameMenuItemText
                };
                this.changeNameMenuItem.Click += OnChangeNameMenuItemClick;
                this.blockCanvas.ContextMenu.Items.Add(changeNameMenuItem);
            }
            if (blockView.HasSequenceNumber)
            {
                this.changeSequenceMenuItem = new MenuItem
                {
                    Header = Strings.plcChangeSequenceMenuItemText
                };
                this.changeSequenceMenuItem.Click += OnChangeSequenceMenuItemClick;
                this.blockCanvas.ContextMenu.Items.Add(changeSequenceMenuItem);
            }
            // Flip, find and hide are always created, so the opening handler can use them without
            // null checks.
            this.flipMenuItem = new MenuItem
            {
                Header = Strings.plcFlipBlockMenuItemText
            };
            this.flipMenuItem.Click += OnFlipMenuItemClick;
            this.blockCanvas.ContextMenu.Items.Add(flipMenuItem);
            this.findBlocksMenuItem = new MenuItem
            {
                Header = Strings.plcFindBlockMenuItemText
            };
            this.findBlocksMenuItem.Click += OnFindBlocksMenuItemClick;
            this.blockCanvas.ContextMenu.Items.Add(findBlocksMenuItem);
            this.hideFoundBlocksMenuItem = new MenuItem
            {
                Header = Strings.plcHideFoundBlocksMenuItemText
            };
            this.hideFoundBlocksMenuItem.Click += OnHideFoundBlocksMenuItemClick;
            this.blockCanvas.ContextMenu.Items.Add(hideFoundBlocksMenuItem);
        }

        // Handler to block simulation changes
        private void OnSimulationStateChanged(BlockView blockView, bool isRunning)
        {
            // While a simulation runs, the sequence and sign markers are disabled, so they cannot
            // be used to edit the block.
            this.sequenceCanvas.IsEnabled = !isRunning;
            this.signCanvas.IsEnabled     = !isRunning;
        }

        // Handler for when the context menu is opening
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
        {
            // If running simulation, don't allow change
            if (blockView.IsSimulationRunning)
            {
                // The optional items may be null, because CreateContextMenu only creates them when
                // the view supports them.
                if (editPropertiesMenuItem != null)
                {
                    this.editPropertiesMenuItem.Visibility = Visibility.Collapsed;
                }
                if (changeNameMenuItem != null)
                {
                    this.changeNameMenuItem.Visibility = Visibility.Collapsed;
                }
                if (changeSequenceMenuItem != null)
                {
                    this.changeSequenceMenuItem.Visibility = Visibility.Collapsed;
                }
                // During a simulation, only the editing items are collapsed; find and hide stay
                // available.
                this.flipMenuItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (editPropertiesMenuItem != null)
                {
                    this.editPropertiesMenuItem.Visibility = Visibility.Visible;
                }
                if (changeNameMenuItem != null)
                {
                    this.changeNameMenuItem.Visibility = Visibility.Visible;
                }
                if (changeSequenceMenuItem != null)
                {
                    this.changeSequenceMenuItem.Visibility = Visibility.Visible;
                }
                this.flipMenuItem.Visibility = Visibility.Visible;
            }
            // Toggle find and hide
            if (blockView.ShowFound)
            {
                // Only one of find and hide is visible at a time, chosen by whether found blocks
                // are currently shown.
                this.findBlocksMenuItem.Visibility     = Visibility.Collapsed;
                this.hideFoundBlocksMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                this.findBlocksMenuItem.Visibility     = Visibility.Visible;
                this.hideFoundBlocksMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        // Handler for changing the name
        private void OnChangeNameMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            OpenChangeNameDialog();
        }

        // Handler for editing the properties
        private void OnEditPropertiesMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            OpenPropertyDialog();
        }

        // Handler for changing the sequence number
        private void OnChangeSequenceMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            // The dialog opens owned by the main window, and the sequence number is written back
            // only when the dialog returns true.
            var dialog = new SequenceNumberEditDialog(blockView.SequenceNumber, blockView.MaxSequenceNumber)
            {
                Owner = Application.Current.MainWindow
            };
            if (dialog.ShowDialog() == true)
            {
                blockView.SequenceNumber = dialog.SequenceNumber;
            }
        }

        // Handler for flipping
        private void OnFlipMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            // Only toggles the view's flag; any redraw has to come from the view's own events.
            blockView.IsFlipped = !blockView.IsFlipped;
        }

        // Handler for finding blocks connected to this one
        private void OnFindBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            blockView.FindBlocks();
        }

        // Handler for hiding the found blocks
        private void OnHideFoundBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            blockView.HideFoundBlocks();
        }

        // Handler for pressing the left mouse button
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            // If running simulation, don't allow change
            if (blockView.IsSimulationRunning)
            {
                // Presses are ignored while a simulation runs, so the block cannot be selected or
                // dragged.
                return;
            }
            // Only functional blocks react to double-clicks. A composite block passes the
            // double-click to the view. Any other block opens the property dialog first and then
            // the name dialog, one after the other.
            if (isFunctional  &&  eventArguments.ClickCount == 2)
            {
                if (blockView.Type == BlockType.Composite)
                {
                    blockView.NotifyMouseDoubleClick();
                }
                else
                {
                    OpenPropertyDialog();
                    OpenChangeNameDialog();
                }
            }
            else
            {
                // Converts the press into block coordinates by removing the connection and border
                // offsets. A click at (26, 15) in mainCanvas becomes (10, 5).
                var position = eventArguments.GetPosition(this.mainCanvas);
                position.X -= ConnectionLength;
                position.Y -= TopBorderHeight;
                blockView.NotifyLeftMouseButtonPressed(position);
            }
        }

        // Handler for releasing the left mouse button
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            // If running simulation, don't allow change
            if (blockView.IsSimulationRunning)
            {
                return;
            }
            // Uses the same offset conversion as the press handler, so the press and release
            // positions can be compared.
            var position = eventArguments.GetPosition(mainCanvas);
            position.X -= ConnectionLength;
            position.Y -= TopBorderHeight;
            blockView.NotifyLeftMouseButtonReleased(position);
        }

        // Handler for pressing the left mouse button on the sequence number
        private void OnSequenceMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            // If running simulation, don't allow change
            if (blockView.IsSimulationRunning)
            {
                return;
            }
            if (eventArguments.ClickCount == 2)
            {
                var dialog = new SequenceNumberEditDialog(blockView.SequenceNumber, blockView.MaxSequenceNumber)
                {
                    Owner = Application.Current.MainWindow
                };
                if (dialog.ShowDialog() == true)
                {
                    blockView.SequenceNumber = dialog.SequenceNumber;
                }
                // Only double-clicks are marked handled, which stops them from bubbling further.
                // Single clicks still reach ancestor handlers.
                eventArguments.Handled = true; 
            }
        }

        // Handler for the found state of the block
        private void OnFoundStateChanged(BlockView blockView, bool isShowingFound)
        {
            // Hidden rather than Collapsed, as in DefineBlockGeometry.
            this.foundRectangle.Visibility = isShowingFound ? Visibility.Visible : Visibility.Hidden;
        }

        // Open the property dialog
        private void OpenPropertyDialog()
        {
            // The dialog is chosen by the first property's type, and the first matching branch
            // wins. When nothing matches, no dialog opens.
            if (blockView.Properties.Count > 0  &&  blockView.Properties[0] is TablePropertyView)
            {
                var tablePropertyView    = blockView.Properties[0] as TablePropertyView;
                var tablePropertyDialog = new LookupTableDialog(tablePropertyView)
                {
                    Owner = Application.Current.MainWindow
                };
                tablePropertyDialog.ShowDialog();
            }
            else if (blockView.Properties.Count > 0  &&  blockView.Properties[0] is InterpolationPropertyView)
            {
                var interpolationPropertyView = blockView.Properties[0] as InterpolationPropertyView;
                // The interpolation dialog also takes the second property, cast with as, so it
                // gets null when that property is of another type.
                var selectionPropertyView    = blockView.Properties[1] as SelectionPropertyView;
                var interpolationDialog       = new InterpolationDialog(interpolationPropertyView, selectionPropertyView)
                {
                    Owner = Application.Current.MainWindow
                };
                interpolationDialog.ShowDialog();
            }
            else if (blockView.Properties.Count == 1  &&  blockView.Properties[0] is ReadModbusPropertyView)
            {
                var properties = blockView.Properties[0] as ReadModbusPropertyView;
                var dialog     = new ReadModbusDialog(properties)
                {
                    Owner = Application.Current.MainWindow
                };
                dialog.ShowDialog();
            }
            else if (blockView.Properties.Count == 1  &&  blockView.Properties[0] is WriteModbusPropertyView)
            {
                var properties = blockView.Properties[0] as WriteModbusPropertyView;
                var dialog     = new WriteModbusDialog(properties)
                {
                    Owner = Application.Current.MainWindow
                };
                dialog.ShowDialog();
            }
            else if (blockView.IsUserParameterBlock)
            {
                // User parameter blocks get their own dialog, which receives the property list and
                // the help information.
                var propertyDialog = new UserParameterEditDialog(blockView.Properties, blockView.Block.Block.HelpInfo)
                {
                    Owner = Application.Current.MainWindow
                };
                propertyDialog.ShowDialog();
            }
            else if (blockView.Properties.Count > 0  ||  blockView.MultiPointConnectors.Count > 0)
            {
                // The general editor is the fallback for any block that has properties or
                // multi-point connectors.
                var propertyDialog = new PropertyEditDialog(blockView.Properties, blockView.MultiPointConnectors, blockView.Block.Block.ID, blockView.Block.Block.HelpInfo)
                {
                    Owner = Application.Current.MainWindow
                };
                propertyDialog.ShowDialog();
            }
        }

        // Open the change name dialog
        private void OpenChangeNameDialog()
        {
            // Does nothing for blocks whose name cannot change. This lets the double-click path
            // call it unconditionally.
            if (blockView.CanChangeName)
            {
                var nameDialog = new InternalConnectorNameSelectionDialog(blockView.Name)
                {
                    Owner = Application.Current.MainWindow
                };
                if (nameDialog.ShowDialog() == true)
                {
                    // The name is written only on a true dialog result. The title text changes
                    // when the view raises NameChanged.
                    blockView.Name = nameDialog.ConnectorName;
                }
            }
        }

        // Code for configuration changed
        private void OnConfigurationChanged(BlockView block)
        {
            // A configuration change rebuilds both the block and its connection points from the
            // current view state.
            DefineBlockGeometry();
            DefineConnectionGeometry();
        }

        // Code for changing the sign
        private void OnSignChanged(BlockView block, SignState sign)
        {
            this.signTextBlock.Text = sign == SignState.Signed ? "S" : "U";
        }

        // Code for changing the sequence number
        private void OnSequenceNumberChanged(BlockView block, int sequenceNumber)
        {
            this.sequenceTextBlock.Text = sequenceNumber.ToString();
        }

        // Code for moving
        private void OnMoved(BlockView blockView, Point position)
        {
            // Repositions the whole control, so the block body follows the new position.
            this.SetValue(Canvas.LeftProperty, position.X);
            this.SetValue(Canvas.TopProperty, position.Y);
        }

        // Code for changing the highlighted state
        private void OnSelectionStateChanged(BlockView blockView, bool isSelected)
        {
            // Uses the same opacity rule as DefineBlockGeometry, so rebuilds and live changes show
            // the same highlight.
            this.selectionRectangle.Opacity = isSelected ? SelectionOpacity : 0.0;
        }

        // Code for changing a property
        private void OnPropertyValueChanged(BlockView block, PropertyView property)
        {
            // Without a symbol there is nothing to update.
            if (this.symbolGraphic == null)
            {
                return;
            }

            // Type patterns match the mapping used when the symbol is first filled, so a live
            // update shows the same text as a rebuild.
            switch (property)
            {
                case RealPropertyView realPropertyView:
                    this.symbolGraphic.UpdatePropertyValue(property.Name, property.LimitedLengthValue);
                    break;

                case ReadModbusPropertyView rmpropertyView:
                    this.symbolGraphic.UpdatePropertyValue(rmpropertyView.Name, rmpropertyView.CurrentPollNumber.ToString());
                    break;

                case WriteModbusPropertyView wmpropertyView:
                    this.symbolGraphic.UpdatePropertyValue(wmpropertyView.Name, wmpropertyView.CurrentPollNumber.ToString());
                    break;

                default:
                    symbolGraphic.UpdatePropertyValue(property.Name, property.Value);
                    break;
            }
        }

        // Code for changing the name
        private void OnNameChanged(BlockView block, string name)
        {
            // Only the title text changes. Its width was fixed by the last geometry pass.
            this.titleTextBlock.Text = name;
        }
    }
}

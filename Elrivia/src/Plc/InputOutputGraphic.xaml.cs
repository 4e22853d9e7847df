/*
 * Draws one PLC input/output block on a Canvas: it shows either a formatted constant value or the
 * name of a selected source, plus the block's first connection point. The constructor builds all
 * visuals from the BlockView. In functional mode it then adds a context menu and mouse handlers,
 * and subscribes to the BlockView's events. In non-functional mode it attaches only a mouse-down
 * handler and drops the margin. Configuration changes rebuild both the block and the connection
 * visuals, while move, selection, error and description events each update one visual. Accepting
 * the property dialog reformats the displayed text the same way the initial build does.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    /// <summary>
    /// Interaction logic for InputOutputGraphic.xaml
    /// </summary>
    public partial class InputOutputGraphic : UserControl
    {
        private const int ToolTipDurationMs = 60000; // 1 minute
        /// <summary>
        /// Opacity of the selection rectangle while the block is selected; it is 0 otherwise.
        /// </summary>
        private const double SelectionOpacity = 0.2;

        private readonly BlockView blockView;
        private ConnectionPointGraphic connectionPointGraphic;
        /// <summary>
        /// Set by DefineBlockGeometry: true when the first property is a RealPropertyView. It
        /// decides which text blocks are blanked and how the property dialog's result is displayed.
        /// </summary>
        private bool isConstantBlock;
        private readonly bool isFunctional;

        public InputOutputGraphic(BlockView blockView, bool isFunctional)
        {
            this.blockView = blockView;
            this.isFunctional = isFunctional;

            // Must run before the geometry methods, which write to the named XAML elements.
            this.InitializeComponent();

            // DefineBlockGeometry sets isConstantBlock, which the functional branch below reads,
            // so it must run first.
            DefineBlockGeometry();
            DefineConnectionGeometry();

            this.SetValue(Canvas.LeftProperty, blockView.Position.X);
            this.SetValue(Canvas.TopProperty, blockView.Position.Y);

            this.blockCanvas.ToolTip = blockView.Description;
            // Keeps the description tooltip open for ToolTipDurationMs instead of the WPF default.
            ToolTipService.SetShowDuration(this.blockCanvas, ToolTipDurationMs);

            if (isFunctional)
            {
                this.blockCanvas.Cursor = Cursors.Hand;

                CreateContextMenu();

                // In functional mode the title is hidden and only the text that fits the block
                // kind is kept: constant blocks blank the source text, and other blocks blank both
                // value texts.
                this.titleTextBlock.Visibility = Visibility.Hidden;
                if (isConstantBlock)
                {
                    this.sourceTextBlock.Text = "";
                }
                else
                {
                    this.leftValueTextBlock.Text = "";
                    this.rightValueTextBlock.Text = "";
                }

                this.blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                this.blockCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;

                // Only functional instances follow the BlockView's events; a non-functional
                // instance keeps the look it was built with.
                blockView.SelectionStateChanged += OnSelectionStateChanged;
                blockView.Moved += OnMoved;
                blockView.ConfigurationChanged += OnConfigurationChanged;
                blockView.ErrorStateChanged += OnErrorStateChanged;
                blockView.DescriptionChanged += OnDescriptionChanged;
            }
            else
            {
                // Non-functional: every value and source text is blanked, so only the title, which
                // stays visible, shows.
                this.sourceTextBlock.Text = "";
                this.leftValueTextBlock.Text = "";
                this.rightValueTextBlock.Text = "";

                // Only presses are forwarded here. With isFunctional false, OnMouseLeftButtonDown
                // never opens the dialog, so every press goes to NotifyLeftMouseButtonPressed.
                this.blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;

                this.mainCanvas.Margin = new Thickness();
            }
        }

        /// <summary>
        /// Rebuilds the block visuals from the BlockView and recomputes isConstantBlock; it is
        /// called from the constructor and on ConfigurationChanged.
        /// </summary>
        private void DefineBlockGeometry()
        {
            // Flipped blocks use the left outline and the left value text, others the right ones;
            // both value texts get the same string, so visibility alone picks the side.
            if (blockView.IsFlipped)
            {
                leftBlockOutline.Visibility = Visibility.Visible;
                rightBlockOutline.Visibility = Visibility.Hidden;
                leftValueTextBlock.Visibility = Visibility.Visible;
                rightValueTextBlock.Visibility = Visibility.Hidden;
            }
            else
            {
                leftBlockOutline.Visibility = Visibility.Hidden;
                rightBlockOutline.Visibility = Visibility.Visible;
                leftValueTextBlock.Visibility = Visibility.Hidden;
                rightValueTextBlock.Visibility = Visibility.Visible;
            }

            titleTextBlock.Text = blockView.Name;

            isConstantBlock = false;
            // A block counts as constant only if it has at least one property and the first one is
            // a RealPropertyView.
            if (blockView.Properties.Count > 0)
            {
                if (blockView.Properties[0] as RealPropertyView != null)
                {
                    isConstantBlock = true;
                }
            }

            if (isConstantBlock)
            {
                sourceTextBlock.Text = "";
                RealPropertyView realPropertyView = blockView.Properties[0] as RealPropertyView;
                bool isHex = realPropertyView.HexValue;

                SelectionPropertyView selectionPropertyView = null;
                // An optional second SelectionPropertyView holds the number of decimal places used
                // to scale the stored value.
                if (blockView.Properties.Count > 1)
                {
                    selectionPropertyView = blockView.Properties[1] as SelectionPropertyView;
                }

                if (realPropertyView != null)
                {
                    double value = 0;
                    string convertedText;
                    if (selectionPropertyView != null)
                    {
                        // Hex display: the value is parsed to double, cast to UInt16 (dropping any
                        // fraction), masked and printed as four uppercase hex digits, e.g. "255"
                        // gives "0x00FF".
                        if (isHex == true)
                        {
                            convertedText = "0x" + ((UInt16)Convert.ToDouble(realPropertyView.Value) & 0xffff).ToString("X4");
                        }
                        else
                        {
                            // The stored value is a scaled integer: Value "1234" with decimals "2"
                            // gives 1234 / 10^2 = 12.34, formatted with "F2" as "12.34".
                            value = Convert.ToDouble(realPropertyView.Value) / Math.Pow(10, Convert.ToInt16(selectionPropertyView.Value));
                            string decimalFormat = "F" + Convert.ToInt16(selectionPropertyView.Value);
                            convertedText = value.ToString(decimalFormat);
                        }
                    }
                    else
                    {
                        // With no decimal-places property the raw value is shown with default
                        // double formatting, e.g. "12.5" stays "12.5".
                        value = Convert.ToDouble(realPropertyView.Value);
                        convertedText = value.ToString();
                    }
                    leftValueTextBlock.Text = convertedText;
                    rightValueTextBlock.Text = convertedText;
                }
            }
            else
            {
                // Non-constant block: the value texts are blanked, and the source name comes from
                // the first property when that is a SelectionPropertyView.
                leftValueTextBlock.Text = "";
                rightValueTextBlock.Text = "";
                SelectionPropertyView selectionPropertyView = blockView.Properties[0] as SelectionPropertyView;
                if (selectionPropertyView != null)
                {
                    SetSourceText(selectionPropertyView.Value);
                }
            }

            // The overlays are re-synced from the BlockView's current state, because this method
            // also runs after configuration changes.
            selectionRectangle.Opacity = blockView.IsSelected ? SelectionOpacity : 0f;
            errorRectangle.Visibility = blockView.IsShowingError ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// The previous connection graphic is removed before a new one is added, so repeated
        /// configuration changes do not stack graphics. Only the first connection point is drawn,
        /// and its label is hidden.
        /// </summary>
        private void DefineConnectionGeometry()
        {
            if (connectionPointGraphic != null)
            {
                this.blockCanvas.Children.Remove(connectionPointGraphic);
                connectionPointGraphic = null;
            }

            if (blockView.ConnectionPoints.Count > 0)
            {
                connectionPointGraphic = new ConnectionPointGraphic(blockView.ConnectionPoints[0], isFunctional);
                connectionPointGraphic.HideLabel = true;

                this.blockCanvas.Children.Add(connectionPointGraphic);
            }
        }

        /// <summary>
        /// Builds the two-entry context menu: edit properties and flip.
        /// </summary>
        private void CreateContextMenu()
        {
            this.blockCanvas.ContextMenu = new ContextMenu();
            this.blockCanvas.ContextMenuOpening += OnContextMenuOpening;

            MenuItem editPropertiesMenuItem = new MenuItem();
            editPropertiesMenuItem.Header = Strings.plcEditPropertiesMenuItemText;
            editPropertiesMenuItem.Click += OnEditPropertiesMenuItemClick;
            this.blockCanvas.ContextMenu.Items.Add(editPropertiesMenuItem);

            MenuItem flipMenuItem = new MenuItem();
            flipMenuItem.Header = Strings.plcFlipBlockMenuItemText;
            flipMenuItem.Click += OnFlipMenuItemClick;
            this.blockCanvas.ContextMenu.Items.Add(flipMenuItem);
        }


        /// <summary>
        /// While a simulation runs, marking the event handled stops the menu from opening at all.
        /// </summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                eventArguments.Handled = true;
            }
        }

        private void OnEditPropertiesMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            OpenPropertyDialog();
        }

        private void OnFlipMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            // Only the BlockView is changed here; the outline swap shows when DefineBlockGeometry
            // runs again, for example on ConfigurationChanged.
            blockView.IsFlipped = !blockView.IsFlipped;
        }


        /// <summary>
        /// During a simulation, presses are ignored entirely and are not forwarded.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                // No further action required here
                return;
            }

            // The first click of a double-click arrives with ClickCount 1 and is already forwarded
            // as a press; the second opens the dialog and is reported as a double-click instead.
            if (isFunctional && eventArguments.ClickCount == 2)
            {
                OpenPropertyDialog();

                // Notify BlockView of event
                blockView.NotifyMouseDoubleClick();
            }
            else
            {
                Point position = eventArguments.GetPosition(this.blockCanvas);
                blockView.NotifyLeftMouseButtonPressed(position);
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                // No further action required here
                return;
            }
            // The position is relative to blockCanvas, the same reference used for presses.
            Point position = eventArguments.GetPosition(this.blockCanvas);
            blockView.NotifyLeftMouseButtonReleased(position);
        }

        private void OnMoved(BlockView blockView, Point position)
        {
            this.SetValue(Canvas.LeftProperty, position.X);
            this.SetValue(Canvas.TopProperty, position.Y);
        }

        /// <summary>
        /// Both rebuild steps run, since a new configuration may change the properties, the flip
        /// state and the connection points.
        /// </summary>
        private void OnConfigurationChanged(BlockView block)
        {
            DefineBlockGeometry();
            DefineConnectionGeometry();
        }

        private void OnSelectionStateChanged(BlockView blockView, bool isSelected)
        {
            selectionRectangle.Opacity = isSelected ? SelectionOpacity : 0.0;
        }

        private void OnErrorStateChanged(BlockView blockView, bool isShowingError)
        {
            errorRectangle.Visibility = isShowingError ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnDescriptionChanged(BlockView block, string description)
        {
            blockCanvas.ToolTip = description;
        }



        /// <summary>
        /// For constant blocks with a second property, the current decimal count is copied into
        /// DecimalValue of the property named "Constant" before the dialog opens.
        /// </summary>
        private void OpenPropertyDialog()
        {
            if (blockView.Properties.Count > 0)
            {
                if (isConstantBlock)
                {
                    if (blockView.Properties.Count > 1)
                    {
                        SelectionPropertyView selectionPropertyView = blockView.Properties[1] as SelectionPropertyView;
                        foreach (PropertyView propertyView in blockView.Properties)
                        {
                            if (propertyView.Name == "Constant")
                            {
                                propertyView.DecimalValue = Convert.ToInt16(selectionPropertyView.Value);
                            }
                        }
                    }
                }

                // The dialog is modal and owned by the main window; ShowDialog returns true only
                // when it is accepted.
                PropertyEditDialog propertyEditDialog = new PropertyEditDialog(blockView.Properties, blockView.MultiPointConnectors, blockView.Block.Block.ID, blockView.Block.Block.HelpInfo);
                propertyEditDialog.Owner = Application.Current.MainWindow;

                if (propertyEditDialog.ShowDialog() == true)
                {
                    // After acceptance only the displayed text is refreshed, using the same
                    // formatting rules as DefineBlockGeometry; isConstantBlock and the overlays
                    // are left as they were.
                    if (isConstantBlock)
                    {
                        RealPropertyView realPropertyView = blockView.Properties[0] as RealPropertyView;
                        bool isHex = false;
                        
                        isHex = realPropertyView.HexValue;

                        SelectionPropertyView selectionPropertyView = null;
                        if (blockView.Properties.Count > 1)
                        {
                            selectionPropertyView = blockView.Properties[1] as SelectionPropertyView;
                        }

                        if (realPropertyView != null)
                        {
                            double value = 0;
                            string convertedText;
                            if (selectionPropertyView != null)
                            {
                                if (isHex == true)
                                {
                                    convertedText = "0x" + ((UInt16)Convert.ToDouble(realPropertyView.Value) & 0xffff).ToString("X4");
                                }
                                else
                                {
                                    value = Convert.ToDouble(realPropertyView.Value) / Math.Pow(10, Convert.ToInt16(selectionPropertyView.Value));
                                    string decimalFormat = "F" + Convert.ToInt16(selectionPropertyView.Value);
                                    convertedText = value.ToString(decimalFormat);
                                }
                            }
                            else
                            {
                                value = Convert.ToDouble(realPropertyView.Value);
                                convertedText = value.ToString();
                            }
                            leftValueTextBlock.Text = convertedText;
                            rightValueTextBlock.Text = convertedText;
                        }
                    }
                    else
                    {
                        // Non-constant blocks refresh only the source name from the first
                        // property.
                        SelectionPropertyView sourceSelectionPropertyView = blockView.Properties[0] as SelectionPropertyView;
                        if (sourceSelectionPropertyView != null)
                        {
                            SetSourceText(sourceSelectionPropertyView.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty string shows the localized undefined text in italics. A null value does not
        /// match the empty check and takes the normal branch.
        /// </summary>
        private void SetSourceText(string text)
        {
            if (text == "")
            {
                sourceTextBlock.FontStyle = FontStyles.Italic;
                sourceTextBlock.Text = Strings.plcUndefinedOption;
            }
            else
            {
                sourceTextBlock.FontStyle = FontStyles.Normal;
                sourceTextBlock.Text = text;
            }
        }
    }
}

/*
 * Draws a PLC link block on a Canvas: a labelled outline, the block's first connection point, and
 * overlays for selection, error and the found state. The constructor builds the visuals from the
 * BlockView, then in functional mode adds a four-entry context menu and mouse handlers, and
 * subscribes to the BlockView's events. In non-functional mode only mouse-down is handled, the
 * label is hidden and the margin is cleared. The label comes from the first property when that is
 * a StringPropertyView, and is edited through a modal link-label dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elrivia.Plc;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    /// <summary>
    /// Interaction logic for LinkBlockGraphic.xaml
    /// </summary>
    public partial class LinkBlockGraphic : UserControl
    {
        private const double SelectionOpacity = 0.2;

        private readonly BlockView blockView;
        /// <summary>
        /// The menu items are kept as fields so that OnContextMenuOpening can show or collapse them
        /// each time the menu opens.
        /// </summary>
        private MenuItem changeNameMenuItem;
        private ConnectionPointGraphic connectionPointGraphic;
        private MenuItem findBlocksMenuItem;
        private MenuItem flipMenuItem;
        private MenuItem hideFoundBlocksMenuItem;
        private readonly bool isFunctional;

        public LinkBlockGraphic(BlockView blockView, bool isFunctional)
        {
            this.blockView = blockView;
            this.isFunctional = isFunctional;

            // Must run before the geometry methods, which write to the named XAML elements.
            this.InitializeComponent();

            DefineBlockGeometry();
            DefineConnectionGeometry();

            this.SetValue(Canvas.LeftProperty, blockView.Position.X);
            this.SetValue(Canvas.TopProperty, blockView.Position.Y);

            if (isFunctional)
            {
                this.blockCanvas.Cursor = Cursors.Hand;

                CreateContextMenu();

                // Functional blocks show the label instead of the title.
                this.titleTextBlock.Visibility = Visibility.Hidden;

                this.blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                this.blockCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;

                // Only functional instances follow the BlockView's events, including the found
                // state, which non-functional instances never show changing.
                blockView.SelectionStateChanged += OnSelectionStateChanged;
                blockView.Moved += OnMoved;
                blockView.ConfigurationChanged += OnConfigurationChanged;
                blockView.ErrorStateChanged += OnErrorStateChanged;
                blockView.FoundStateChanged += OnFoundStateChanged;
            }
            else
            {
                // Non-functional: only presses are forwarded, and with isFunctional false they
                // never open the label dialog.
                this.blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;

                this.labelTextBlock.Visibility = Visibility.Hidden;

                this.mainCanvas.Margin = new Thickness();
            }
        }


        private void DefineBlockGeometry()
        {
            // Flipped blocks draw the left outline, others the right one.
            if (blockView.IsFlipped)
            {
                leftBlockOutline.Visibility = Visibility.Visible;
                rightBlockOutline.Visibility = Visibility.Hidden;
            }
            else
            {
                leftBlockOutline.Visibility = Visibility.Hidden;
                rightBlockOutline.Visibility = Visibility.Visible;
            }

            titleTextBlock.Text = blockView.Name;

            // The label is only set when the first property is a StringPropertyView; otherwise
            // labelTextBlock keeps whatever text it already had.
            if (blockView.Properties.Count > 0)
            {
                StringPropertyView textPropertyView = blockView.Properties[0] as StringPropertyView;
                if (textPropertyView != null)
                {
                    SetLabelText(textPropertyView.Value);
                }
            }

            // All three overlays are re-synced here because this method also runs after
            // configuration changes.
            selectionRectangle.Opacity = blockView.IsSelected ? SelectionOpacity : 0.0;
            errorRectangle.Visibility = blockView.IsShowingError ? Visibility.Visible : Visibility.Hidden;
            foundRectangle.Visibility = blockView.ShowFound ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Replaces any earlier connection graphic so rebuilds do not stack them; only the first
        /// connection point is drawn, without its label.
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

        private void CreateContextMenu()
        {
            this.blockCanvas.ContextMenu = new ContextMenu();
            this.blockCanvas.ContextMenuOpening += OnContextMenuOpening;

            this.changeNameMenuItem = new MenuItem();
            this.changeNameMenuItem.Header = Strings.plcChangeNameMenuItemText;
            this.changeNameMenuItem.Click += OnChangeNameMenuItemClick;
            this.blockCanvas.ContextMenu.Items.Add(this.changeNameMenuItem);

            this.flipMenuItem = new MenuItem();
            this.flipMenuItem.Header = Strings.plcFlipBlockMenuItemText;
            this.flipMenuItem.Click += OnFlipMenuItemClick;
            this.blockCanvas.ContextMenu.Items.Add(this.flipMenuItem);

            this.findBlocksMenuItem = new MenuItem();
            this.findBlocksMenuItem.Header = Strings.plcFindBlockMenuItemText;
            this.findBlocksMenuItem.Click += OnFindBlocksMenuItemClick;
            this.blockCanvas.ContextMenu.Items.Add(this.findBlocksMenuItem);

            this.hideFoundBlocksMenuItem = new MenuItem();
            this.hideFoundBlocksMenuItem.Header = Strings.plcHideFoundBlocksMenuItemText;
            this.hideFoundBlocksMenuItem.Click += OnHideFoundBlocksMenuItemClick;
            this.blockCanvas.ContextMenu.Items.Add(this.hideFoundBlocksMenuItem);
        }


        /// <summary>
        /// Unlike a suppressed menu, this one always opens: during a simulation the rename and flip
        /// entries are collapsed, but find and hide stay available.
        /// </summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                this.changeNameMenuItem.Visibility = Visibility.Collapsed;
                this.flipMenuItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.changeNameMenuItem.Visibility = Visibility.Visible;
                this.flipMenuItem.Visibility = Visibility.Visible;
            }

            // Exactly one of find and hide is shown, chosen by the current ShowFound state.
            if (blockView.ShowFound)
            {
                this.findBlocksMenuItem.Visibility = Visibility.Collapsed;
                this.hideFoundBlocksMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                this.findBlocksMenuItem.Visibility = Visibility.Visible;
                this.hideFoundBlocksMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        private void OnChangeNameMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            OpenChangeLabelDialog();
        }

        private void OnFlipMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            // Only the BlockView is changed; the outline follows when DefineBlockGeometry runs
            // again.
            blockView.IsFlipped = !blockView.IsFlipped;
        }

        private void OnFindBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            blockView.FindBlocks();
        }

        private void OnHideFoundBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            blockView.HideFoundBlocks();
        }

        /// <summary>
        /// Ignores presses during a simulation. A functional double-click opens the label dialog
        /// and is reported as a double-click; any other press is forwarded with a position relative
        /// to blockCanvas.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                // No further action required here
                return;
            }

            if (isFunctional && eventArguments.ClickCount == 2)
            {
                OpenChangeLabelDialog();

                // Notify BlockView of event
                blockView.NotifyMouseDoubleClick();
            }
            else
            {
                Point position = eventArguments.GetPosition(this.blockCanvas);
                blockView.NotifyLeftMouseButtonPressed(position);
            }
        }

        /// <summary>
        /// Releases are ignored during a simulation and otherwise forwarded with a position
        /// relative to blockCanvas.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                // No further action required here
                return;
            }
            Point position = eventArguments.GetPosition(this.blockCanvas);
            blockView.NotifyLeftMouseButtonReleased(position);
        }

        private void OnMoved(BlockView blockView, Point position)
        {
            this.SetValue(Canvas.LeftProperty, position.X);
            this.SetValue(Canvas.TopProperty, position.Y);
        }

        /// <summary>
        /// Rebuilding both parts picks up changed properties, flip state and connection points.
        /// </summary>
        private void OnConfigurationChanged(BlockView block)
        {
            DefineBlockGeometry();
            DefineConnectionGeometry();
        }

        private void OnSelectionStateChanged(BlockView blockView, bool isSelected)
        {
            // The opacity is taken from the sender's IsSelected property, not from the isSelected
            // argument.
            selectionRectangle.Opacity = blockView.IsSelected ? SelectionOpacity : 0.0;
        }

        private void OnErrorStateChanged(BlockView blockView, bool isShowingError)
        {
            errorRectangle.Visibility = isShowingError ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnFoundStateChanged(BlockView blockView, bool isShowingFound)
        {
            foundRectangle.Visibility = isShowingFound ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// The dialog opens only when the first property is a StringPropertyView and at least one
        /// connection point exists. It receives the block type, the first connection point's signal
        /// type and the block's link-label manager.
        /// </summary>
        private void OpenChangeLabelDialog()
        {
            if (blockView.Properties.Count > 0)
            {
                StringPropertyView textPropertyView = blockView.Properties[0] as StringPropertyView;
                if ((textPropertyView != null) && (blockView.ConnectionPoints.Count > 0))
                {
                    SignalType signalType = blockView.ConnectionPoints[0].SignalType;
                    LinkBlockLabelEditDialog linkBlockLabelEditDialog = new LinkBlockLabelEditDialog(textPropertyView, blockView.Type, signalType, blockView.LinkLabelManager);
                    linkBlockLabelEditDialog.Owner = Application.Current.MainWindow;
                    if (linkBlockLabelEditDialog.ShowDialog() == true)
                    {
                        // On acceptance the label is redrawn from the property's Value as read
                        // after the dialog closes.
                        SetLabelText(textPropertyView.Value);
                    }
                }
            }
        }

        /// <summary>
        /// An empty label shows the localized undefined text in italics; any other text, null
        /// included, is shown in normal style.
        /// </summary>
        private void SetLabelText(string text)
        {
            if (text == "")
            {
                labelTextBlock.FontStyle = FontStyles.Italic;
                labelTextBlock.Text = Strings.plcUndefinedOption;
            }
            else
            {
                labelTextBlock.FontStyle = FontStyles.Normal;
                labelTextBlock.Text = text;
            }
        }
    }
}

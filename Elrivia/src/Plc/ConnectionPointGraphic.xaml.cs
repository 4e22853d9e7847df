/*
 * A WPF control that draws one connection point of a block from the state of its
 * ConnectionPointView. It shows an arrow or a disconnected marker, chosen by signal type and
 * drawing direction, plus a name label and highlight or error rectangles. ConfigureGraphic
 * rebuilds the whole look from the view, and it runs again whenever the view raises a connection,
 * unconnected or direction change. Highlight and error changes refresh only the rectangles. Mouse
 * presses are passed to the view unless a simulation is running. A non-functional instance
 * subscribes to none of the view's events, so it keeps the look it had at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Elrivia.Plc
{
    /// <summary>
    /// Interaction logic for ConnectionPointGraphic.xaml
    /// </summary>
    public partial class ConnectionPointGraphic : UserControl
    {
        /// <summary>
        /// View must be assigned before ConfigureGraphic reads it. ConfigureGraphic and the Width
        /// read must come after InitializeComponent, because the named canvases and the XAML-set
        /// Width exist only once the markup is loaded.
        /// </summary>
        public ConnectionPointGraphic(ConnectionPointView connectionPointView, Boolean isFunctional)
        {
            this.View = connectionPointView;
            this.isFunctional = isFunctional;
            this.InitializeComponent();
            connectionPointView.NotifyConnectionPointLength(this.Width);
            this.ConfigureGraphic();
            if (isFunctional)
            {
                this.mainCanvas.Cursor = Cursors.Cross;
                this.mainCanvas.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
                this.mainCanvas.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
                // Preview handlers run on the tunnelling pass, before the bubbling right-button
                // events. Marking them handled stops the bubbling events on the canvas and its
                // ancestors.
                this.mainCanvas.PreviewMouseRightButtonDown += this.OnMouseRightButtonDown;
                this.mainCanvas.PreviewMouseRightButtonUp += this.OnMouseRightButtonUp;
                connectionPointView.ArrowDirectionChanged += this.OnArrowDirectionChanged;
                connectionPointView.ConnectionStateChanged += this.OnConnectionStateChanged;
                connectionPointView.UnconnectedStateChanged += this.OnUnconnectedStateChanged;
                connectionPointView.HighlightStateChanged += this.OnHighlightStateChanged;
                connectionPointView.ErrorStateChanged += this.OnErrorStateChanged;
            }
            else
            {
                // A non-functional graphic only passes left presses to the view. It has no release
                // handler, no cross cursor and no view subscriptions.
                this.mainCanvas.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
            }
        }

        public ConnectionPointView View { get; private set; }

        /// <summary>
        /// The getter checks only the left label, and the setter always changes both labels
        /// together. Hidden keeps each label's layout space, unlike Collapsed.
        /// </summary>
        public Boolean HideLabel
        {
            get
            {
                return this.leftlabelTextBlock.Visibility == Visibility.Hidden;
            }
            set
            {
                if (value)
                {
                    this.leftlabelTextBlock.Visibility = Visibility.Hidden;
                    this.rightlabelTextBlock.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.leftlabelTextBlock.Visibility = Visibility.Visible;
                    this.rightlabelTextBlock.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// All eight marker canvases are collapsed first, so at most one is visible afterwards. A
        /// connected point shows none of them. An unconnected point shows the disconnected marker
        /// only if the view both allows and has the intentional mark; otherwise it shows the arrow.
        /// </summary>
        private void ConfigureGraphic()
        {
            this.leftDataArrowCanvas.Visibility = Visibility.Collapsed;
            this.rightDataArrowCanvas.Visibility = Visibility.Collapsed;
            this.leftLogicArrowCanvas.Visibility = Visibility.Collapsed;
            this.rightLogicArrowCanvas.Visibility = Visibility.Collapsed;
            this.leftDataDisconnectedCanvas.Visibility = Visibility.Collapsed;
            this.rightDataDisconnectedCanvas.Visibility = Visibility.Collapsed;
            this.leftLogicDisconnectedCanvas.Visibility = Visibility.Collapsed;
            this.rightLogicDisconnectedCanvas.Visibility = Visibility.Collapsed;

            if (!this.View.IsConnected)
            {
                if (this.View.CanMarkIntentionallyUnconnected && this.View.IsIntentionallyUnconnected)
                {
                    if (this.View.SignalType == SignalType.Data)
                    {
                        if (this.View.DrawingDirection == ConnectionPointView.ArrowDirection.Right)
                        {
                            this.rightDataDisconnectedCanvas.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.leftDataDisconnectedCanvas.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (this.View.DrawingDirection == ConnectionPointView.ArrowDirection.Right)
                        {
                            this.rightLogicDisconnectedCanvas.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.leftLogicDisconnectedCanvas.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    if (this.View.SignalType == SignalType.Data)
                    {
                        if (this.View.DrawingDirection == ConnectionPointView.ArrowDirection.Right)
                        {
                            this.rightDataArrowCanvas.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.leftDataArrowCanvas.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (this.View.DrawingDirection == ConnectionPointView.ArrowDirection.Right)
                        {
                            this.rightLogicArrowCanvas.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.leftLogicArrowCanvas.Visibility = Visibility.Visible;
                        }
                    }
                }
            }

            // A left-side point is shifted left by the canvas width, so its right edge sits on the
            // anchor. For example, X = 100 with width 20 gives Canvas.Left 80. Right-side points
            // start at the anchor itself.
            Double offsetX = 0.0;
            if (this.View.Side == ConnectionPointView.BlockSide.Left)
            {
                offsetX = this.mainCanvas.Width;
            }

            this.SetValue(Canvas.LeftProperty, this.View.RelativePosition.X - offsetX);
            // The graphic is centred vertically on the anchor. For example, Y = 50 with height 10
            // gives Canvas.Top 45.
            this.SetValue(Canvas.TopProperty, this.View.RelativePosition.Y - 0.5 * this.mainCanvas.Height);

            // Enable inputs draw both logic arrows in gray, including their lines, outlines and
            // fills.
            if (this.View.IsEnableInput)
            {
                this.leftLogicArrowLine.Stroke = Brushes.Gray;
                this.rightLogicArrowLine.Stroke = Brushes.Gray;
                this.leftLogicArrowPath.Stroke = Brushes.Gray;
                this.leftLogicArrowPath.Fill = Brushes.Gray;
                this.rightLogicArrowPath.Stroke = Brushes.Gray;
                this.rightLogicArrowPath.Fill = Brushes.Gray;
            }

            // An empty name clears both labels. Otherwise the name goes in the right text block
            // for left-side points and in the left text block for all others, and the unused block
            // is cleared.
            if (this.View.Name == "")
            {
                this.leftlabelTextBlock.Text = "";
                this.rightlabelTextBlock.Text = "";
            }
            else if (this.View.Side == ConnectionPointView.BlockSide.Left)
            {
                this.leftlabelTextBlock.Text = "";
                this.rightlabelTextBlock.Text = this.View.Name;
            }
            else
            {
                this.leftlabelTextBlock.Text = this.View.Name;
                this.rightlabelTextBlock.Text = "";
            }

            // This runs after every rebuild, so a connection or direction change also re-applies
            // the current highlight and error state.
            this.UpdateErrorAndHighlightRectangles();
        }

        /// <summary>
        /// The flag argument is ignored. Both rectangles are recomputed from the view's current
        /// state.
        /// </summary>
        private void OnHighlightStateChanged(ConnectionPointView connectionPointView, Boolean isHighlighted)
        {
            this.UpdateErrorAndHighlightRectangles();
        }

        private void OnErrorStateChanged(ConnectionPointView connectionPointView, Boolean isShowingError)
        {
            this.UpdateErrorAndHighlightRectangles();
        }

        /// <summary>
        /// Highlight takes priority: while a point is highlighted, the error rectangle stays hidden
        /// even if IsShowingError is true. The error rectangle appears only when the point is not
        /// highlighted.
        /// </summary>
        private void UpdateErrorAndHighlightRectangles()
        {
            if (this.View.IsHighlighted)
            {
                this.highlightRectangle.Visibility = Visibility.Visible;
                this.errorRectangle.Visibility = Visibility.Hidden;
            }
            else
            {
                this.highlightRectangle.Visibility = Visibility.Hidden;
                if (this.View.IsShowingError)
                {
                    this.errorRectangle.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorRectangle.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Any connection change triggers a full rebuild, which re-evaluates the markers, position,
        /// colours and labels.
        /// </summary>
        private void OnConnectionStateChanged(ConnectionPointView connectionPointView,
                                              Boolean isConnected)
        {
            this.ConfigureGraphic();
        }


        private void OnUnconnectedStateChanged(ConnectionPointView connectionPointView,
                                              Boolean isIntentionallyUnconnected)
        {
            this.ConfigureGraphic();
        }

        private void OnArrowDirectionChanged(ConnectionPointView connectionPointView,
                                             ConnectionPointView.ArrowDirection direction)
        {
            this.ConfigureGraphic();
        }

        private Boolean isFunctional;

        // MOUSE EVENTS 
        #region
        private void OnMouseRightButtonDown(Object sender, MouseButtonEventArgs eventArguments)
        {
            // During a simulation the handler returns without setting Handled, so the press keeps
            // routing to other elements.
            if (this.View.IsSimulationRunning)
            {
                return;
            }

            if (this.View.CanMarkIntentionallyUnconnected)
            {
                // This toggles the view's intentional-unconnected flag. Points that cannot carry
                // the mark ignore the click.
                this.View.IsIntentionallyUnconnected = !this.View.IsIntentionallyUnconnected;
            }

            // The press is consumed whether or not the flag changed.
            eventArguments.Handled = true;
        }

        private void OnMouseRightButtonUp(Object sender, MouseButtonEventArgs eventArguments)
        {
            if (this.View.IsSimulationRunning)
            {
                return;
            }

            // The release is consumed to match the press, under the same simulation rule.
            eventArguments.Handled = true;
        }

        private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs eventArguments)
        {
            if (this.View.IsSimulationRunning)
            {
                return;
            }

            // The press is passed to the view, which decides what it starts. Handled stops the
            // bubbling event from reaching the parent elements.
            this.View.NotifyLeftMouseButtonPressed();
            eventArguments.Handled = true;
        }

        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs eventArguments)
        {
            if (this.View.IsSimulationRunning)
            {
                return;
            }

            // The view is told of the release only on functional graphics, because only they
            // subscribe to this handler.
            this.View.NotifyLeftMouseButtonReleased();
            eventArguments.Handled = true;
        }
        #endregion
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using Elrivia.Geometry;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    /// <summary>
    /// Represent a plc comment box, including the display geometry scaling applied.
    /// One instance is present for  CommentBox for each instance of a comment on the layout.
    /// </summary>
    public class CommentBoxView
    {
        #region Construction and destruction
        /// <summary>
        /// Create a view for the given comment box.
        /// </summary>
        public CommentBoxView(CommentBox commentBox)
        {
            this.CommentBox = commentBox;
            IsTextEditInProgress = false;
            // Model events are passed on with this view as sender. Position and size are converted
            // to screen units on the way.
            this.CommentBox.PositionChanged += OnPositionChanged;
            this.CommentBox.SizeChanged += OnSizeChanged;
            this.CommentBox.TextChanged += OnTextChanged;
            this.CommentBox.BorderVisibilityChanged += OnBorderVisibilityChanged;
        }
        #endregion Construction and destruction

        /// <summary>
        /// Expose the model comment box instance
        /// </summary>
        public CommentBox CommentBox { get; private set; }

        /// <summary>
        /// Declaration of a scaling property used in the application.
        /// </summary>
        public static double Scaling { get; set; }

        /// <summary>
        /// Width of the block adjusted for the current scaling
        /// </summary>
        public double Width
        {
            get { return this.CommentBox.Width * Scaling; }
            set
            {
                // The screen size is divided by Scaling and rounded to the nearest model unit,
                // with a midpoint going to the even number. The result is then held at MinWidth or
                // above. At Scaling 2, a value of 25 gives 12.5 and stores 12, 27 gives 13.5 and
                // stores 14, and 8 gives 4, which is raised to 10.
                int width = (int)Math.Round(value / Scaling);
                if (width < MinWidth)
                {
                    width = MinWidth;
                }
                this.CommentBox.Width = width;
            }
        }

        /// <summary>
        /// Height of the block adjusted for the current scaling
        /// </summary>
        public double Height
        {
            get { return this.CommentBox.Height * Scaling; }
            set
            {
                int height = (int)Math.Round(value / Scaling);
                if (height < MinHeight)
                {
                    height = MinHeight;
                }
                this.CommentBox.Height = height;
            }
        }

        /// <summary>
        /// Position of the top left corner of the block, adjusted for the current scaling.
        /// Can be used in a string translation converter if X and Y is required
        /// seperately. e.g.          "X={0}, Y={1}"
        /// </summary>
        public Point Position
        {
            get { return new Point(this.CommentBox.Position.X * Scaling, this.CommentBox.Position.Y * Scaling); }
            // Unlike the size setters, the position truncates toward zero instead of rounding. At
            // Scaling 2, an X of 25 stores 12 and an X of -3 stores -1.
            set { this.CommentBox.Position = new Position((int)(value.X / Scaling), (int)(value.Y / Scaling)); }
        }

        /// <summary>
        /// Comment box text property.
        /// </summary>
        public string Text
        {
            get { return this.CommentBox.Text; }
            set { this.CommentBox.Text = value; }
        }

        /// <summary>
        /// Set when editing of the text property is in progress on a text editor.
        /// </summary>
        public bool IsTextEditInProgress { get; set; }

        /// <summary>
        /// Comment box border visibility property. 
        /// </summary>
        public bool IsBorderVisible
        {
            get { return this.CommentBox.IsBorderVisible; }
            set { this.CommentBox.IsBorderVisible = value; }
        }

        /// <summary>
        /// Returns true if the comment box has a black border when clear, which can be hidden, or
        /// false, if the border is hidden when not selectd, and therefore can always be selected.
        /// </summary>
        public bool CanHideBorder
        {
            get { return this.CommentBox.CanHideBorder; }
        }

        /// <summary>
        /// Selection state of the comment box.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Assigning the current value does nothing, so SelectionStateChanged fires only on
                // a real change.
                if (value != isSelected)
                {
                    isSelected = value;
                    if (this.SelectionStateChanged != null)
                    {
                        this.SelectionStateChanged(this, isSelected);
                    }
                }
            }
        }

        #region Public events
        /// <summary>
        /// Event raised when the comment box position changes.
        /// </summary>
        public delegate void PositionChangedEventHandler(CommentBoxView commentBoxView, Point position);
        public event PositionChangedEventHandler PositionChanged;

        /// <summary>
        /// Event raised when the comment box size changes.
        /// </summary>
        public delegate void SizeChangedEventHandler(CommentBoxView commentBoxView, double width, double height);
        public event SizeChangedEventHandler SizeChanged;

        /// <summary>
        /// Event raised when the comment box text changes.
        /// </summary>
        public delegate void TextChangedEventHandler(CommentBoxView commentBoxView, string text);
        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// Event raised when the left mouse button for this comment box is raised,
        /// including the position of the mouse.
        /// </summary>
        public delegate void MouseLeftButtonPressedEventHandler(CommentBoxView commentBoxView, Point clickPosition);
        public event MouseLeftButtonPressedEventHandler MouseLeftButtonPressed;

        /// <summary>
        /// EVent raised when the left mouse button for this comment box is released,
        /// including the position of the mouse.
        /// </summary>
        public delegate void MouseLeftButtonReleasedEventHandler(CommentBoxView commentBoxView, Point clickPosition);
        public event MouseLeftButtonReleasedEventHandler MouseLeftButtonReleased;

        /// <summary>
        /// Event raised when the selection state change.
        /// This is not the same as IsFocussed, which is the focussed displayed state.
        /// IsSelcted is true when the comment box should be selected when click release occurss.
        /// Multiple comment boxs can be selected at once to allow multiple comment boxs movement.
        /// </summary>
        public delegate void SelectionStateChangedEventHandler(CommentBoxView commentBoxView, bool isSelected);
        public event SelectionStateChangedEventHandler SelectionStateChanged;

        /// <summary>
        /// event raised when the user changes the visibility of the border
        /// </summary>
        public delegate void BorderVisibilityChangedEventHandler(CommentBoxView commentBoxView, bool isVisible);
        public event BorderVisibilityChangedEventHandler BorderVisibilityChanged;
        #endregion

        #region Public methods
        /// <summary>
        /// Notification of the comment box being clicked down.
        /// </summary>
        /// <param name="position">Window position of the mouse</param>
        public void NotifyLeftMouseButtonPressed(Point position)
        {
            if (this.MouseLeftButtonPressed != null)
            {
                this.MouseLeftButtonPressed(this, position);
            }
        }

        /// <summary>
        /// Enum to describe handles for resizing
        /// </summary>
        public enum Handles
        {
            /// <summary>
            /// Each member names the edge or corner being dragged. North and west sides change the
            /// position as well as the size.
            /// </summary>
            North,
            South ,
            East ,
            West,
            NorthWest,
            NorthEast,
            SouthWest ,
            SouthEast
        }
        
        /// <summary>
        /// Event raised when a comment box resizing operation complete
        /// </summary>
        public delegate void ResizeCompleteEventHandler(CommentBoxView commentBoxView);
        public event ResizeCompleteEventHandler ResizeComplete;

        /// <summary>
        /// Notification of the comment box being clicked up.
        /// </summary>
        /// <param name="position">Window position of the mouse</param>
        public void NotifyLeftMouseButtonReleased(Point position)
        {
            if (isResizing)
            {
                // Notify comment box reszied in cas caller wants to snap to grid
                if (this.ResizeComplete != null)
                {
                    // The scaled sizes are compared with those saved at the press, so a press and
                    // release with no net size change raises nothing.
                    if ((this.Height != resizeInitialHeight) || (this.Width != resizeInitialWidth))
                    {
                        this.ResizeComplete(this);
                    }
                }
                // This is cleared whether or not anyone listens, so later mouse moves no longer
                // resize the box.
                isResizing = false;
            }
            // This is raised on every release, after the resize state has been cleared.
            if (this.MouseLeftButtonReleased != null)
            {
                this.MouseLeftButtonReleased(this, position);
            }
        }

        /// <summary>
        /// Notify when the resize handle is pressed.
        /// </summary>
        public void NotifyHandleLeftMouseButtonPressed(Handles handle, Point position)
        {
            // Save state for resizing later
            isResizing = true;
            // These values are saved in screen units, and every later move is measured against
            // them until release.
            resizeHandle = handle;
            resizeInitialMousePosition = position;
            resizeInitialPosition = this.Position;
            resizeInitialWidth = this.Width;
            resizeInitialHeight = this.Height;
        }

        /// <summary>
        /// Notify when the mouse is moved. Required to resize the comment box.
        /// </summary>
        public void NotifyMouseMoved(Point position)
        {
            // Moves made while no handle is pressed are ignored.
            if (isResizing)
            {
                switch (resizeHandle)
                {
                    case Handles.North:
                        // Each case works from the values saved when the handle was pressed, not
                        // from the previous move, so rounding never builds up across moves. At
                        // Scaling 1, dragging up by 20 from a box at Y 100 with height 50 gives
                        // height 70 and Y 80, and the bottom edge stays at 150.
                        Height = resizeInitialHeight + (resizeInitialMousePosition.Y - position.Y);
                        // Move up by same amount as reisze, cus we cant change bottom position
                        this.Position = new Point(resizeInitialPosition.X, resizeInitialPosition.Y - (Height - resizeInitialHeight));
                        break;

                    case Handles.South:
                        Height = resizeInitialHeight + (position.Y - resizeInitialMousePosition.Y);
                        break;

                    case Handles.East:
                        Width = resizeInitialWidth + (position.X - resizeInitialMousePosition.X);
                        break;

                    case Handles.West:
                        // Dragging the west edge right by 15 shrinks the width by 15 and moves X
                        // right by 15, so the right edge stays where it was.
                        Width = resizeInitialWidth - (position.X - resizeInitialMousePosition.X);
                        // Move right by same amount as reisze, cus we cant change right position
                        this.Position = new Point(
                            resizeInitialPosition.X - (Width - resizeInitialWidth), 
                            resizeInitialPosition.Y);
                        break;

                    case Handles.NorthWest:
                        // Corner handles combine the edge rules. The west side moves X against the
                        // width, and the north side moves Y against the height.
                        Width = resizeInitialWidth - (position.X - resizeInitialMousePosition.X);
                        Height = resizeInitialHeight + (resizeInitialMousePosition.Y - position.Y);
                        this.Position = new Point(
                            resizeInitialPosition.X - (Width - resizeInitialWidth),
                            resizeInitialPosition.Y - (Height - resizeInitialHeight));
                        break;

                    case Handles.NorthEast:
                        Width = resizeInitialWidth + (position.X - resizeInitialMousePosition.X);
                        Height = resizeInitialHeight + (resizeInitialMousePosition.Y - position.Y);
                        // Move up by same amount as reisze, cus we cant change up position
                        this.Position = new Point(
                            resizeInitialPosition.X,
                            resizeInitialPosition.Y - (Height - resizeInitialHeight));
                        break;

                    case Handles.SouthWest:
                        Width = resizeInitialWidth - (position.X - resizeInitialMousePosition.X);
                        Height = resizeInitialHeight + (position.Y - resizeInitialMousePosition.Y);
                        // Move right by same amount as reisze, cus we cant change right position
                        this.Position = new Point(
                            resizeInitialPosition.X - (Width - resizeInitialWidth),
                            resizeInitialPosition.Y);
                        break;

                    case Handles.SouthEast:
                        Width = resizeInitialWidth + (position.X - resizeInitialMousePosition.X);
                        Height = resizeInitialHeight + (position.Y - resizeInitialMousePosition.Y);
                        break;
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Event handler for the text change event
        /// </summary>
        private void OnTextChanged(CommentBox commentBox, string text)
        {
            if (this.TextChanged != null)
            {
                this.TextChanged(this, text);
            }
        }

        /// <summary>
        /// Event handler for the comment box size change event
        /// </summary>
        private void OnSizeChanged(CommentBox commentBox, int width, int height)
        {
            if (this.SizeChanged != null)
            {
                // Listeners get the scaled screen size, not the model integers passed in.
                this.SizeChanged(this, this.Width, this.Height);
            }
        }

        /// <summary>
        /// Event handler for the comment box moved event.
        /// </summary>
        private void OnPositionChanged(CommentBox commentBox, Position position)
        {
            if (this.PositionChanged != null)
            {
                // Listeners get the scaled screen position, not the model position passed in.
                this.PositionChanged(this, this.Position);
            }
        }

        /// <summary>
        /// Event handler for the border visible change event.
        /// </summary>
        private void OnBorderVisibilityChanged(CommentBox commentBox, bool isVisible)
        {
            if (this.BorderVisibilityChanged != null)
            {
                this.BorderVisibilityChanged(this, isVisible);
            }
        }
        #endregion Private methods

        #region Private constants and local data
        /// <summary>
        /// Minimum allowed size of a comment box.
        /// </summary>
        private const int MinWidth = 10;
        /// <summary>
        /// These minimums are in model units, not screen units. At Scaling 2, the smallest box is
        /// 20 screen units on each side.
        /// </summary>
        private const int MinHeight = 10;

        /// <summary>
        /// Show the comment box selected.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Set when resize operation is in progress.
        /// </summary>
        private bool isResizing;

        // The following data is used when resizing the comment box.
        private Point resizeInitialPosition;
        private Point resizeInitialMousePosition;
        private Handles resizeHandle;
        private double resizeInitialHeight;
        private double resizeInitialWidth;
        #endregion // Private constants and local data

    }
}

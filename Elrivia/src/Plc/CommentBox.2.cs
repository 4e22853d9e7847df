using System;

namespace Elrivia.Plc
{
    /// <summary>
    /// Positionable, static text box that can be shown on the diagram canvas.
    /// Comment boxes cannot be connected or programmed.
    /// </summary>
    public class CommentBox
    {
        public CommentBox(string text)
        {
            this.text = text;
            // The field initializer has already created the default Position at (0, 0) before this
            // body runs, so it can be subscribed to here.
            position.Changed += OnPositionChanged;
        }

        /// <summary>
        /// Text shown in the comment box.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                if (value != text)
                {
                    text = value;
                    // Emptying the text, or leaving only whitespace, while the border is hidden
                    // turns the border back on. A box is therefore never both blank and
                    // borderless. BorderVisibilityChanged fires before TextChanged.
                    if (!IsBorderVisible && !CanHideBorder)
                    {
                        IsBorderVisible = true;
                    }
                    TextChanged?.Invoke(this, text);
                }
            }
        }
        
        /// <summary>
        /// Width of the comment box
        /// </summary>
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                if (value != width)
                {
                    width = value;
                    // Both dimensions are passed, so a handler gets the full size whichever one
                    // changed.
                    SizeChanged?.Invoke(this, width, height);
                }
            }
        }
        
        /// <summary>
        /// Height of the comment box
        /// </summary>
        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                if (value != height)
                {
                    height = value;
                    SizeChanged?.Invoke(this, width, height);
                }
            }
        }

        /// <summary>
        /// Position of the comment box.
        /// </summary>
        public Position Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
                // Subscribing means that changes made in place to the new Position object also
                // raise PositionChanged, not only replacing the object.
                position.Changed += OnPositionChanged;
                PositionChanged?.Invoke(this, position);
            }
        }
        
        /// <summary>
        /// Is the border of the comment box visible.
        /// </summary>
        public bool IsBorderVisible
        {
            get
            {
                return isBorderVisible;
            }
            set
            {
                if (value != isBorderVisible)
                {
                    // Showing the border is always allowed. Hiding it throws while the text is
                    // blank.
                    if (!value && !CanHideBorder)
                    {
                        throw new ApplicationException ("Cannot hide border");
                    }
                    isBorderVisible = value;
                    BorderVisibilityChanged?.Invoke(this, isBorderVisible);
                }
            }
        }
        
        /// <summary>
        /// Can the border be hidden.
        /// If there is no text it is not allowed to hide the border.
        /// </summary>
        public bool CanHideBorder
        {
            get
            {
                // Whitespace-only text counts as empty. A null text would throw here; the Text
                // setter reaches this check only when the border is hidden.
                return text.Trim().Length != 0;
            }
        }
        
        /// <summary>
        /// Invoked when the position has been changed.
        /// </summary>
        public event PositionChangedEventHandler PositionChanged;
        
        /// <summary>
        /// Invoked when the size has been changed.
        /// </summary>
        public event SizeChangedEventHandler SizeChanged;

        /// <summary>
        /// Invoked when the text has been changed.
        /// </summary>
        public event TextChangedEventHandler TextChanged;
        
        /// <summary>
        /// Invoked when the border visibility has been changed.
        /// </summary>
        public event BorderVisibilityChangedEventHandler BorderVisibilityChanged;

        /// <summary>
        /// Event handler for position changed events.
        /// </summary>
        /// <param name="position"></param>
        private void OnPositionChanged(Position position)
        {
            PositionChanged?.Invoke(this, position);
        }

        // Encapsulated values
        private int height = 15;
        private bool isBorderVisible = true;
        private Position position = new Position(0, 0);
        /// <summary>
        /// With this default text, the border of a new box can be hidden right away.
        /// </summary>
        private string text = "Text";
        private int width = 20;
        
        /// <summary>
        /// Prototype for an event handler invoked when the
        /// position of a comment box has been changed. The comment
        /// box object is given as event argument. Use the Position
        /// attribute of the comment box to obtain the new position.
        /// </summary>
        public delegate void PositionChangedEventHandler(CommentBox commentBox, 
            Position position);
        
        /// <summary>
        /// Prototype for an event handler invoked when the
        /// size of a comment box has been changed. The comment
        /// box object is given as event argument. Use the Width
        /// and Height properties of the comment box to obtain 
        /// the new size.
        /// </summary>
        public delegate void SizeChangedEventHandler(CommentBox commentBox, 
            int width, int height);
        
        /// <summary>
        /// Prototype for an event handler invoked when the
        /// text of a comment box has been changed. The comment
        /// box object is given as event argument.
        /// </summary>
        public delegate void TextChangedEventHandler(CommentBox commentBox, string text);
        
        /// <summary>
        /// Prototype for an event handler invoked when the
        /// border visibility of a comment box has been changed. 
        /// The comment box object is given as event argument. 
        /// </summary>
        public delegate void BorderVisibilityChangedEventHandler(CommentBox commentBox, 
            bool isVisible);
    }
}

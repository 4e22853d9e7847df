/*
 * Holds the text, size, position and border visibility of a comment box, raising a separate event
 * for each kind of change so views can follow. Text, size and border setters compare against the
 * current value and stay silent when nothing changes, while the Position setter always raises.
 * Hiding the border is allowed only while the text has non-whitespace content, and blanking the
 * text forces a hidden border back on.
 */
using System;

namespace Elrivia.Plc
{
   public class CommentBox
   {
      public delegate void PositionChangedEventHandler(CommentBox commentBox, Position position);
      public delegate void SizeChangedEventHandler(CommentBox commentBox, int width, int height);
      public delegate void TextChangedEventHandler(CommentBox commentBox, string text);
      public delegate void BorderVisibilityChangedEventHandler(CommentBox commentBox, bool isVisible);

      public event PositionChangedEventHandler PositionChanged;
      public event SizeChangedEventHandler SizeChanged;
      public event TextChangedEventHandler TextChanged;
      public event BorderVisibilityChangedEventHandler BorderVisibilityChanged;

      public CommentBox(string text)
      {
         this.text = text;
         // Forwards in-place moves of the default position object as PositionChanged events.
         position.Changed += OnPositionChanged;
      }

      public string Text
      {
         get => text;
         set
         {
            if (value != text)
            {
               text = value;
               // CanHideBorder already reflects the new text here. Setting "  " on a box with a
               // hidden border turns the border on, raising BorderVisibilityChanged before
               // TextChanged.
               if (!IsBorderVisible && !CanHideBorder)
               {
                  IsBorderVisible = true;
               }
               TextChanged?.Invoke(this, text);
            }
         }
      }

      public int Width
      {
         get => width;
         set
         {
            if (value != width)
            {
               width = value;
               // Both dimensions are reported even though only the width changed.
               SizeChanged?.Invoke(this, width, height);
            }
         }
      }

      public int Height
      {
         get => height;
         set
         {
            if (value != height)
            {
               height = value;
               SizeChanged?.Invoke(this, width, height);
            }
         }
      }

      public Position Position
      {
         get => position;
         set
         {
            position = value;
            // Subscribing to the new object means later edits to it are re-raised through
            // OnPositionChanged.
            position.Changed += OnPositionChanged;
            PositionChanged?.Invoke(this, position);
         }
      }

      public bool IsBorderVisible
      {
         get => isBorderVisible;
         set
         {
            if (value != isBorderVisible)
            {
               // Hiding is refused while the text trims to empty, keeping a blank comment's
               // outline visible.
               if (!value && !CanHideBorder)
               {
                  throw new ApplicationException("Cannot hide border");
               }
               isBorderVisible = value;
               BorderVisibilityChanged?.Invoke(this, isBorderVisible);
            }
         }
      }

      public bool CanHideBorder => text.Trim().Length != 0;

      private void OnPositionChanged(Position position)
      {
         PositionChanged?.Invoke(this, position);
      }

      /// <summary>
      /// Defaults: a 20 by 15 box with the text "Text" and a visible border.
      /// </summary>
      private int height = 15;
      private bool isBorderVisible = true;
      private Position position = new Position(0, 0);
      private string text = "Text";
      private int width = 20;
   }
}

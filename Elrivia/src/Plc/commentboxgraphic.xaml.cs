/*
 * Hosts a WPF control on a Canvas that draws one comment box and keeps it in step with a
 * CommentBoxView. Changes to the view's size, position, text, selection and border state flow into
 * the control's visual elements. Mouse presses, releases, moves and handle presses flow back out
 * to the view through its Notify calls. A handle press captures the mouse to mainGrid, and the
 * next release frees it, so a resize drag keeps reporting moves. Text typed in the box reaches the
 * view only when the box loses focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrivia.Plc
{
	public partial class CommentBoxGraphic : UserControl
	{
		/// <summary>
		/// Opacity of selectionRectangle while the box is selected; UpdateState sets it to 0
		/// otherwise.
		/// </summary>
		private const double SelectionOpacity = 0.2;
		
		/// <summary>
		/// Source of the box's size, position, text and state; each refresh below reads its current
		/// values rather than event arguments.
		/// </summary>
		private readonly CommentBoxView commentBoxView;
		
		public CommentBoxGraphic(CommentBoxView commentBoxView)
		{
			this.commentBoxView = commentBoxView;
			
			// Must run before DefineGeometry and UpdateState, because they use the named elements
			// that InitializeComponent creates.
			InitializeComponent();
			DefineGeometry();
			UpdateState();
			
			// Copies the text once at construction; later changes arrive through OnTextChanged.
			textBox.Text = commentBoxView.Text;
			
			mainGrid.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
			mainGrid.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
			mainGrid.MouseMove += this.OnMouseMove;
			// Each of the eight handles reports its left-button press under its own Handles value.
			handleNRectangle.MouseLeftButtonDown += this.OnHandleNMouseRightButtonDown;
			handleSRectangle.MouseLeftButtonDown += this.OnHandleSMouseRightButtonDown;
			handleERectangle.MouseLeftButtonDown += this.OnHandleEMouseRightButtonDown;
			handleWRectangle.MouseLeftButtonDown += this.OnHandleWMouseRightButtonDown;
			handleNwRectangle.MouseLeftButtonDown += this.OnHandleNwMouseRightButtonDown;
			handleNeRectangle.MouseLeftButtonDown += this.OnHandleNeMouseRightButtonDown;
			handleSwRectangle.MouseLeftButtonDown += this.OnHandleSwMouseRightButtonDown;
			handleSeRectangle.MouseLeftButtonDown += this.OnHandleSeMouseRightButtonDown;
			showBorderMenuItem.Click += this.OnShowBorderMenuItemClick;
			mainGrid.ContextMenuOpening += this.OnContextMenuOpening;
			textBox.LostFocus += this.OnTextBoxLostFocus;
			textBox.GotFocus += this.OnTextBoxGotFocus;

			// Subscribed after the initial sync above, so later view changes redraw the control.
			commentBoxView.TextChanged += this.OnTextChanged;
			commentBoxView.SizeChanged += this.OnSizeChanged;
			commentBoxView.PositionChanged += this.OnPositionChanged;
			commentBoxView.SelectionStateChanged += this.OnSelectionStateChanged;
			commentBoxView.BorderVisibilityChanged += this.OnBorderVisibilityChanged;
		}
		
		/// <summary>
		/// Copies the view's width and height and sets the Canvas.Left and Top attached properties;
		/// the position takes effect only while the control sits in a Canvas.
		/// </summary>
		private void DefineGeometry()
		{
			this.Width = this.commentBoxView.Width;
			this.Height = this.commentBoxView.Height;
			
			this.SetValue(Canvas.LeftProperty, commentBoxView.Position.X);
			this.SetValue(Canvas.TopProperty, commentBoxView.Position.Y);
		}
		
		/// <summary>
		/// Recomputes every visual flag from the view. A visible border gives the text box a 2-unit
		/// border and hides temporaryBorderRectangle. A hidden border shows that rectangle only
		/// while selected, so an unbordered box still shows an outline when selected. Selection
		/// shows the overlay and all eight handles together.
		/// </summary>
		private void UpdateState()
		{
			if (this.commentBoxView.IsBorderVisible)
			{
				this.textBox.BorderThickness = new Thickness(2);
				this.temporaryBorderRectangle.Visibility = Visibility.Hidden;
			}
			else
			{
				this.textBox.BorderThickness = new Thickness(0);
				
				if (this.commentBoxView.IsSelected)
				{
					this.temporaryBorderRectangle.Visibility = Visibility.Visible;				
				}
				else
				{
					this.temporaryBorderRectangle.Visibility = Visibility.Hidden;					
				}
			}
			
			if (this.commentBoxView.IsSelected)
			{
				this.selectionRectangle.Opacity = SelectionOpacity;
				
				this.handleNwRectangle.Visibility = Visibility.Visible;
				this.handleNeRectangle.Visibility = Visibility.Visible;
				this.handleSwRectangle.Visibility = Visibility.Visible;
				this.handleSeRectangle.Visibility = Visibility.Visible;
				this.handleNRectangle.Visibility = Visibility.Visible;
				this.handleSRectangle.Visibility = Visibility.Visible;
				this.handleERectangle.Visibility = Visibility.Visible;
				this.handleWRectangle.Visibility = Visibility.Visible;
			}
			else
			{
				this.selectionRectangle.Opacity = 0;
				
				this.handleNwRectangle.Visibility = Visibility.Hidden;
				this.handleNeRectangle.Visibility = Visibility.Hidden;
				this.handleSwRectangle.Visibility = Visibility.Hidden;
				this.handleSeRectangle.Visibility = Visibility.Hidden;
				this.handleNRectangle.Visibility = Visibility.Hidden;
				this.handleSRectangle.Visibility = Visibility.Hidden;
				this.handleERectangle.Visibility = Visibility.Hidden;
				this.handleWRectangle.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Reports the pointer in the parent Canvas's coordinates; the cast assumes the parent is a
		/// Canvas.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs eventArguments)
		{
			this.commentBoxView.NotifyMouseMoved(eventArguments.GetPosition((Canvas)this.Parent));
		}
		
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			// Reports the press in mainGrid coordinates, unlike moves and handle presses, which
			// use Canvas coordinates.
			this.commentBoxView.NotifyLeftMouseButtonPressed(eventArguments.GetPosition(this.mainGrid));
		}
		
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
		{
			this.commentBoxView.NotifyLeftMouseButtonReleased(eventArguments.GetPosition(this.mainGrid));
            // Releases the capture taken by a handle press, so after a resize input routes
            // normally again.
            Mouse.Capture(null);
		}
		
		/// <summary>
		/// All eight handle handlers follow one pattern. They report the handle and its Canvas
		/// position, then capture the mouse to mainGrid so OnMouseMove and OnMouseLeftButtonUp
		/// still fire if the pointer leaves the control mid-drag. Finally they mark the event
		/// handled, so ancestor elements do not also see it as an ordinary press.
		/// </summary>
		private void OnHandleNMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			this.commentBoxView.NotifyHandleLeftMouseButtonPressed(CommentBoxView.Handles.North, eventArguments.GetPosition((Canvas)this.Parent));
            Mouse.Capture(this.mainGrid);
			eventArguments.Handled = true;
		}

		private void OnHandleSMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			this.commentBoxView.NotifyHandleLeftMouseButtonPressed(CommentBoxView.Handles.South, eventArguments.GetPosition((Canvas)this.Parent));
            Mouse.Capture(this.mainGrid);
			eventArguments.Handled = true;
		}
		
		private void OnHandleEMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			this.commentBoxView.NotifyHandleLeftMouseButtonPressed(CommentBoxView.Handles.East, eventArguments.GetPosition((Canvas)this.Parent));
            Mouse.Capture(this.mainGrid);
			eventArguments.Handled = true;
		}
		
		private void OnHandleWMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			this.commentBoxView.NotifyHandleLeftMouseButtonPressed(CommentBoxView.Handles.West, eventArguments.GetPosition((Canvas)this.Parent));
            Mouse.Capture(this.mainGrid);
			eventArguments.Handled = true;
		}
		
		private void OnHandleNwMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			this.commentBoxView.NotifyHandleLeftMouseButtonPressed(CommentBoxView.Handles.NorthWest, eventArguments.GetPosition((Canvas)this.Parent));
            Mouse.Capture(this.mainGrid);
			eventArguments.Handled = true;
		}
		
		private void OnHandleNeMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			this.commentBoxView.NotifyHandleLeftMouseButtonPressed(CommentBoxView.Handles.NorthEast, eventArguments.GetPosition((Canvas)this.Parent));
            Mouse.Capture(this.mainGrid);
			eventArguments.Handled = true;
		}
		
		private void OnHandleSwMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			this.commentBoxView.NotifyHandleLeftMouseButtonPressed(CommentBoxView.Handles.SouthWest, eventArguments.GetPosition((Canvas)this.Parent));
            Mouse.Capture(this.mainGrid);
			eventArguments.Handled = true;
		}
		
		private void OnHandleSeMouseRightButtonDown(object sender, MouseButtonEventArgs eventArguments)
		{
			this.commentBoxView.NotifyHandleLeftMouseButtonPressed(CommentBoxView.Handles.SouthEast, eventArguments.GetPosition((Canvas)this.Parent));
            Mouse.Capture(this.mainGrid);
			eventArguments.Handled = true;
		}
		
		/// <summary>
		/// Ignores position updates while the text box has focus, so the box stays put during
		/// editing. A later size change applies the stored position anyway, because DefineGeometry
		/// reads both.
		/// </summary>
		private void OnPositionChanged(CommentBoxView commentBoxView, Point position)
		{
			if (!this.textBox.IsFocused)
			{
				DefineGeometry();
			}
		}
		
		private void OnSizeChanged(CommentBoxView commentBoxView, double width, double height)
		{
			DefineGeometry();
		}
		
		/// <summary>
		/// Replaces the text box contents with the view's current text.
		/// </summary>
		private void OnTextChanged(CommentBoxView commentBoxView, string text)
		{
			this.textBox.Text = commentBoxView.Text;
		}
		
		/// <summary>
		/// Selection and border changes both go through UpdateState, which redraws from the view's
		/// full state.
		/// </summary>
		private void OnSelectionStateChanged(CommentBoxView commentBoxView, bool isSelected)
		{
			UpdateState();
		}

		private void OnBorderVisibilityChanged(CommentBoxView commentBoxView, bool isVisible)
		{
			UpdateState();
		}

		/// <summary>
		/// Flips the view's border flag and sets the menu check mark to match the new value.
		/// </summary>
		private void OnShowBorderMenuItemClick(object sender, RoutedEventArgs eventArguments)
		{
			if (this.commentBoxView.IsBorderVisible)
			{
				this.commentBoxView.IsBorderVisible = false;
				this.showBorderMenuItem.IsChecked = false;
			}
			else
			{
				this.commentBoxView.IsBorderVisible = true;
				this.showBorderMenuItem.IsChecked = true;
			}
		}
		
		/// <summary>
		/// Refreshed each time the menu opens, because the border state can change elsewhere. The
		/// item is enabled only when the view allows hiding the border, and its check mark mirrors
		/// IsBorderVisible.
		/// </summary>
		private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
		{
			if (this.commentBoxView.CanHideBorder)
			{
				this.showBorderMenuItem.IsEnabled = true;
			}
			else
			{
				this.showBorderMenuItem.IsEnabled = false;
			}

			if (this.commentBoxView.IsBorderVisible)
			{
				this.showBorderMenuItem.IsChecked = true;
			}
			else
			{
				this.showBorderMenuItem.IsChecked = false;					
			}
		}
		
		private void OnTextBoxGotFocus(object sender, RoutedEventArgs eventArguments)
		{
			// IsTextEditInProgress stays true while the text box holds focus.
			this.commentBoxView.IsTextEditInProgress = true;
		}
		
		private void OnTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
		{
			// Commits the edited text before clearing the edit flag.
			this.commentBoxView.Text = this.textBox.Text;
			this.commentBoxView.IsTextEditInProgress = false;
		}
	}
}

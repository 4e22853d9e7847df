/*
 * Shows the title block fields of a TitleBlockView (project, sheet, revision, id and author) in
 * editable text boxes, along with its last-saved date and sheet numbering. The control stays
 * hidden until a view is assigned. Assigning one fills the boxes and subscribes to DetailsChanged,
 * so every later change to the view redraws the display through UpdateDetails. An empty field
 * shows a light gray placeholder from the string resources. Focus clears the placeholder in
 * StartEdit, and losing focus or pressing Return commits the text through EndEdit to the view's
 * Change methods. The gray foreground is the shared marker for placeholder text that UpdateDetails
 * sets, StartEdit clears and OnTextBoxLostFocus checks.
 */
namespace Elrivia.Plc
{
	using System;
	using System.Windows.Controls;
	using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using Elrivia.OptiToolsStudio;
    using Elrivia.OptiToolsStudio.Resources.StringResources;
    /// <summary>
    /// Interaction logic for TitleBlockControl.xaml
    /// </summary>
    public partial class TitleBlockControl : UserControl
    {
        public TitleBlockControl()
        {
            this.InitializeComponent();
            // Hidden until TitleBlockView is set, because UpdateDetails and the edit handlers read
            // titleBlockView, which is null before then.
            this.Visibility = System.Windows.Visibility.Hidden;

            // All five boxes share the same three handlers; StartEdit and EndEdit work out which
            // field to touch by comparing the sender with each box.
            this.projectTextBox.GotFocus += this.OnTextBoxGotFocus;
            this.projectTextBox.LostFocus += this.OnTextBoxLostFocus;
            this.projectTextBox.KeyDown += this.OnTextBoxKeyDown;

            this.sheetTextBox.GotFocus += this.OnTextBoxGotFocus;
            this.sheetTextBox.LostFocus += this.OnTextBoxLostFocus;
            this.sheetTextBox.KeyDown += this.OnTextBoxKeyDown;

            this.revisionTextBox.GotFocus += this.OnTextBoxGotFocus;
            this.revisionTextBox.LostFocus += this.OnTextBoxLostFocus;
            this.revisionTextBox.KeyDown += this.OnTextBoxKeyDown;

            this.idTextBox.GotFocus += this.OnTextBoxGotFocus;
            this.idTextBox.LostFocus += this.OnTextBoxLostFocus;
            this.idTextBox.KeyDown += this.OnTextBoxKeyDown;

            this.authorTextBox.GotFocus += this.OnTextBoxGotFocus;
            this.authorTextBox.LostFocus += this.OnTextBoxLostFocus;
            this.authorTextBox.KeyDown += this.OnTextBoxKeyDown;

            // Text starts black; UpdateDetails switches a box to light gray only when its field is
            // empty.
            this.projectTextBox.Foreground = Brushes.Black;
            this.sheetTextBox.Foreground = Brushes.Black;
            this.revisionTextBox.Foreground = Brushes.Black;
            this.idTextBox.Foreground = Brushes.Black;
            this.authorTextBox.Foreground = Brushes.Black;

            this.projectLabel.Foreground = Brushes.Black;
            this.revisionLabel.Foreground = Brushes.Black;
            this.idLabel.Foreground = Brushes.Black;
            this.sheetLabel.Foreground = Brushes.Black;
            this.authorLabel.Foreground = Brushes.Black;
            this.modifiedLabel.Foreground = Brushes.Black;
            this.sheetNumberLabel.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Set the block diagram view for which this control displays the title block.
        /// </summary>
        public TitleBlockView TitleBlockView
        {
            get { return this.titleBlockView; }
            set
            {
                // The view is stored before UpdateDetails runs because UpdateDetails reads it; the
                // DetailsChanged subscription that follows is what keeps the display in step with
                // later changes.
                this.titleBlockView = value;
                this.Visibility = System.Windows.Visibility.Visible;
                UpdateDetails();
                this.titleBlockView.DetailsChanged += this.OnDetailsChanged;
            }
        }

        /// <summary>
        /// Event handler to be called when the details view is modified.
        /// </summary>
        /// <param name="blockDiagramView">The block diagram view that was modified.</param>
        private void OnDetailsChanged(BlockDiagramView blockDiagramView)
        {
            // The argument is not used; the whole display is rebuilt from the stored
            // titleBlockView.
            UpdateDetails();
        }

        /// <summary>
        /// Update the details display.
        /// </summary>
        private void UpdateDetails()
        {
            // An empty field shows the resource label in light gray instead of a value. For
            // example, ProjectName "" puts Strings.plcProjectLabel in the box in gray, and
            // OnTextBoxLostFocus later skips committing it.
            if (this.titleBlockView.ProjectName == "")
            {
                this.projectTextBox.Foreground = Brushes.LightGray;
                this.projectTextBox.Text = Strings.plcProjectLabel;
            }
            else
            {
                this.projectTextBox.Foreground = Brushes.Black;
                this.projectTextBox.Text = this.titleBlockView.ProjectName;
            }
            if (this.titleBlockView.SheetName == "")
            {
                this.sheetTextBox.Foreground = Brushes.LightGray;
                this.sheetTextBox.Text = Strings.plcSheetLabel;
            }
            else
            {
                this.sheetTextBox.Foreground = Brushes.Black;
                this.sheetTextBox.Text = this.titleBlockView.SheetName;
            }
            if (this.titleBlockView.Revision == "")
            {
                this.revisionTextBox.Foreground = Brushes.LightGray;
                this.revisionTextBox.Text = Strings.plcRevisionLabel;
            }
            else
            {
                this.revisionTextBox.Foreground = Brushes.Black;
                this.revisionTextBox.Text = this.titleBlockView.Revision;
            }
            if (this.titleBlockView.Id == "")
            {
                this.idTextBox.Foreground = Brushes.LightGray;
                this.idTextBox.Text = Strings.plcIDLabel;
            }
            else
            {
                this.idTextBox.Foreground = Brushes.Black;
                this.idTextBox.Text = this.titleBlockView.Id;
            }
            if (this.titleBlockView.Author == "")
            {
                this.authorTextBox.Foreground = Brushes.LightGray;
                this.authorTextBox.Text = Strings.plcAuthorLabel;
            }
            else
            {
                this.authorTextBox.Foreground = Brushes.Black;
                this.authorTextBox.Text = this.titleBlockView.Author;
            }
            // The date text is shown exactly as the view supplies it, after the resource label and
            // one space.
            String dateLastSaved = this.titleBlockView.DateLastSaved;
            this.modifiedLabel.Content = Strings.plcModifiedLabel + " " + dateLastSaved;
			// SheetNumber and TotalSheetCount are passed to the resource format string as
			// arguments 0 and 1, in that order.
			String pageNumber = String.Format(Strings.plcSheetNumberLabel, this.titleBlockView.SheetNumber, this.titleBlockView.TotalSheetCount);
			this.sheetNumberLabel.Content = pageNumber;
        }

        /// <summary>
        /// Handle start of editing of text box.
        /// </summary>
        /// <param name="textBox">Text box on which editing is starting.</param>
        private void StartEdit(TextBox textBox)
        {
            // Turning the box black first means typed text is not gray, and LostFocus then treats
            // the box as holding user text even if it is left empty. For example, with an empty
            // ProjectName, focusing the box clears it and turns it black, and leaving it empty
            // commits "" through ChangeProjectName.
            textBox.Foreground = Brushes.Black;
            if (textBox == this.projectTextBox)
            {
                // Only placeholder text is cleared; a stored value stays in the box so it can be
                // edited.
                if (this.titleBlockView.ProjectName == "")
                {
                    this.projectTextBox.Text = "";
                }
            }
            else if (textBox == this.sheetTextBox)
            {
                if (this.titleBlockView.SheetName == "")
                {
                    this.sheetTextBox.Text = "";
                }
            }
            else if (textBox == this.revisionTextBox)
            {
                if (this.titleBlockView.Revision == "")
                {
                    this.revisionTextBox.Text = "";
                }
            }
            else if (textBox == this.idTextBox)
            {
                if (this.titleBlockView.Id == "")
                {
                    this.idTextBox.Text = "";
                }
            }
            else if (textBox == this.authorTextBox)
            {
                if (this.titleBlockView.Author == "")
                {
                    this.authorTextBox.Text = "";
                }
            }
        }

        /// <summary>
        /// Handle end of editing of text box.
        /// </summary>
        /// <param name="textBox">Text box on which editing is finishing.</param>
        private void EndEdit(TextBox textBox)
        {
            // Project, sheet and author text goes to the view unchecked; only revision and id are
            // validated.
            if (textBox == this.projectTextBox)
            {
                this.titleBlockView.ChangeProjectName(textBox.Text);
            }
            else if (textBox == this.sheetTextBox)
            {
                this.titleBlockView.ChangeSheetName(textBox.Text);
            }
            else if (textBox == this.revisionTextBox)
            {
                // Empty text skips the check so the field can be cleared. Any other text must
                // convert to Int16, which allows -32768 to 32767: "12" passes, while "abc" or
                // "40000" throws and is caught. The converted number is discarded, and the text
                // itself is what gets stored.
                if (textBox.Text != "")
                {
                    try
                    {
                        Convert.ToInt16(textBox.Text);
                    }
                    catch
                    {
                        MainWindow.ShowErrorMessage(Strings.plcSheetIDInvalid, "", null);
                        // The box gets back the last stored value, and the early return leaves the
                        // view unchanged.
                        textBox.Text = this.titleBlockView.Revision;
                        return;
                    }
                }
                this.titleBlockView.ChangeRevision(textBox.Text);
            }
            else if (textBox == this.idTextBox)
            {
                // Same rule as the revision: empty text or a value that converts to Int16,
                // otherwise the stored Id is restored and nothing is committed.
                if (textBox.Text != "")
                {
                    try
                    {
                        Convert.ToInt16(textBox.Text);
                    }
                    catch
                    {
                        MainWindow.ShowErrorMessage(Strings.plcSheetIDInvalid, "", null);
                        textBox.Text = this.titleBlockView.Id;
                        return;
                    }
                }
                this.titleBlockView.ChangeId(textBox.Text);
            }
            else if (textBox == this.authorTextBox)
            {
                this.titleBlockView.ChangeAuthor(textBox.Text);
            }
        }

        /// <summary>
        /// Event handler to be called when a text box control gets the focus.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="eventArguments">Event arguments.</param>
        private void OnTextBoxGotFocus(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            // Only text boxes are subscribed to this handler, so the cast yields the box that
            // gained focus.
            this.StartEdit(sender as TextBox);
        }

        /// <summary>
        /// Event handler to be called when a text box control loses the focus.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="eventArguments">Event arguments.</param>
        private void OnTextBoxLostFocus(object sender, System.Windows.RoutedEventArgs eventArguments)
        {
            // A box showing the gray placeholder holds no user text to commit.
            if ((sender as TextBox).Foreground == Brushes.LightGray)
            {
                return;
            }
            this.EndEdit(sender as TextBox);
        }

        /// <summary>
        /// Event handler to be called when a key is pressed in a text box control.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="eventArguments">Event arguments.</param>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            // Return commits at once, without waiting for the box to lose focus.
            if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
            {
                this.EndEdit(sender as TextBox);
                this.projectTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Holds the view for which this control displays the title block.
        /// </summary>
        private TitleBlockView titleBlockView;
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    /// <summary>
    /// Control for editing the title block details for a block diagram
    /// </summary>
    public partial class TitleBlockControl : UserControl
    {
        /// <summary>
        /// Constructs a TitleBlockControl
        /// </summary>
        public TitleBlockControl()
        {
            InitializeComponent();

            // The control stays hidden until a TitleBlockView is assigned, because UpdateDetails
            // and the edit handlers all read titleBlockView. Hidden, unlike Collapsed, keeps the
            // control's layout space reserved.
            Visibility = Visibility.Hidden;

            // All five boxes share the same three handlers, which tell the fields apart by
            // comparing the sender with each box. A new field needs a branch in UpdateDetails,
            // StartEdit and EndEdit.
            projectTextBox.GotFocus  += OnTextBoxGotFocus;
            projectTextBox.LostFocus += OnTextBoxLostFocus;
            projectTextBox.KeyDown   += OnTextBoxKeyDown;

            sheetTextBox.GotFocus    += OnTextBoxGotFocus;
            sheetTextBox.LostFocus   += OnTextBoxLostFocus;
            sheetTextBox.KeyDown     += OnTextBoxKeyDown;

            revisionTextBox.GotFocus  += OnTextBoxGotFocus;
            revisionTextBox.LostFocus += OnTextBoxLostFocus;
            revisionTextBox.KeyDown   += OnTextBoxKeyDown;

            idTextBox.GotFocus  += OnTextBoxGotFocus;
            idTextBox.LostFocus += OnTextBoxLostFocus;
            idTextBox.KeyDown   += OnTextBoxKeyDown;

            authorTextBox.GotFocus  += OnTextBoxGotFocus;
            authorTextBox.LostFocus += OnTextBoxLostFocus;
            authorTextBox.KeyDown   += OnTextBoxKeyDown;
            // set all to black (gray is used for placeholder text) to avoid different WPF version differences.
            projectTextBox.Foreground = Brushes.Black;
            sheetTextBox.Foreground = Brushes.Black;
            revisionTextBox.Foreground = Brushes.Black;
            idTextBox.Foreground = Brushes.Black;
            authorTextBox.Foreground = Brushes.Black;

            projectLabel.Foreground = Brushes.Black;
            revisionLabel.Foreground = Brushes.Black;
            idLabel.Foreground = Brushes.Black;
            sheetLabel.Foreground = Brushes.Black;
            authorLabel.Foreground = Brushes.Black;
            modifiedLabel.Foreground = Brushes.Black;
            sheetNumberLabel.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Get/Set the TitleBlockView for which title block details are shown/edited
        /// </summary>
        public TitleBlockView TitleBlockView
        {
            get { return (titleBlockView); }
            set {
                titleBlockView = value;

                // The control is made visible only here, once there is a view to read from.
                Visibility = Visibility.Visible;

                // The boxes are filled before subscribing, so the first display does not wait for
                // a change notification.
                UpdateDetails();

                // register for details changes
                titleBlockView.DetailsChanged += OnDetailsChanged;
            }
        }

        /// <summary>
        /// Callback invoked when details of a block diagram change
        /// </summary>
        /// <param name="blockDiagramView">BlockDiagramView instance for which the details have changed</param>
        private void OnDetailsChanged(BlockDiagramView blockDiagramView)
        {
            // The argument is not used; the display is always rebuilt from the current
            // titleBlockView, which also replaces the text of a box that is being edited.
            UpdateDetails();
        }

        /// <summary>
        /// Update the details currently displayed
        /// </summary>
        private void UpdateDetails()
        {
            // update project name
            if (titleBlockView.ProjectName == "")
            {
                // An empty field shows its localized label in light gray as a placeholder.
                // StartEdit clears it on focus, and GotFocus always comes before LostFocus, so the
                // label text is not committed by EndEdit.
                projectTextBox.Foreground = Brushes.LightGray;
                projectTextBox.Text = Strings.plcProjectLabel;
            }
            else
            {
                projectTextBox.Foreground = Brushes.Black;
                projectTextBox.Text = titleBlockView.ProjectName;
            }

            // update sheet name
            if (titleBlockView.SheetName == "")
            {
                sheetTextBox.Foreground = Brushes.LightGray;
                sheetTextBox.Text = Strings.plcSheetLabel;
            }
            else
            {
                sheetTextBox.Foreground = Brushes.Black;
                sheetTextBox.Text = titleBlockView.SheetName;
            }

            // update revision
            if (titleBlockView.Revision == "")
            {
                revisionTextBox.Foreground = Brushes.LightGray;
                revisionTextBox.Text = Strings.plcRevisionLabel;
            }
            else
            {
                revisionTextBox.Foreground = Brushes.Black;
                revisionTextBox.Text = titleBlockView.Revision;
            }

            // update id
            if (titleBlockView.Id == "")
            {
                idTextBox.Foreground = Brushes.LightGray;
                idTextBox.Text = Strings.plcIDLabel;
            }
            else
            {
                idTextBox.Foreground = Brushes.Black;
                idTextBox.Text = titleBlockView.Id;
            }

            // update author
            if (titleBlockView.Author == "")
            {
                authorTextBox.Foreground = Brushes.LightGray;
                authorTextBox.Text = Strings.plcAuthorLabel;
            }
            else
            {
                authorTextBox.Foreground = Brushes.Black;
                authorTextBox.Text = titleBlockView.Author;
            }

            // update dates
            string dateString = titleBlockView.DateLastSaved;
            modifiedLabel.Content = Strings.plcModifiedLabel + " " + dateString;

            // update sheet number
            string sheetNumberString = string.Format(Strings.plcSheetNumberLabel, titleBlockView.SheetNumber, titleBlockView.TotalSheetCount);
            // plcSheetNumberLabel is formatted with SheetNumber as argument 0 and TotalSheetCount
            // as argument 1.
            sheetNumberLabel.Content = sheetNumberString;
        }

        /// <summary>
        /// Prepare the indicated textbox to accept title block input
        /// </summary>
        private void StartEdit(TextBox textBox)
        {
            // The box text is cleared only when the stored value is empty, that is, when it shows
            // the placeholder. A real value stays in the box for editing.
            textBox.Foreground = Brushes.Black;

            if (textBox == projectTextBox)
            {
                if (titleBlockView.ProjectName == "")
                {
                    projectTextBox.Text = "";
                }
            }
            else
            {
                if (textBox == sheetTextBox)
                {
                    if (titleBlockView.SheetName == "")
                    {
                        sheetTextBox.Text = "";
                    }
                } else {
                    if (textBox == revisionTextBox)
                    {
                        if (titleBlockView.Revision == "")
                        {
                            revisionTextBox.Text = "";
                        }
                    }
                    else
                    {
                        if (textBox == idTextBox)
                        {
                            if (titleBlockView.Id == "")
                            {
                                idTextBox.Text = "";
                            }
                        }
                        else
                        {
                            if ((textBox == authorTextBox) && (titleBlockView.Author == ""))
                            {
                                authorTextBox.Text = "";
                            }
                        }
                    }
                 }
            }
        }

        /// <summary>
        /// Commit changes in the indicated textbox
        /// </summary>
        private void EndEdit(TextBox textBox)
        {
            // Update the indicated field
            if (textBox == projectTextBox)
            {
                // The text is committed as typed, so an empty box stores an empty project name.
                titleBlockView.ChangeProjectName(textBox.Text);
            }
            else
            {
                if (textBox == sheetTextBox)
                {
                    titleBlockView.ChangeSheetName(textBox.Text);
                }
                else
                {
                    if (textBox == revisionTextBox)
                    {
                        // try to convert into a number. If this fails then an incorrect value has been entered by the user
                        if (textBox.Text != "")
                        {
                            try
                            {
                                // This only checks that the text parses as a 16-bit integer
                                // (-32768 to 32767), so "40000" and "A1" are rejected. The typed
                                // string is what gets stored, so " 12" keeps its space. Empty text
                                // skips the check, which lets the field be cleared.
                                Convert.ToInt16(textBox.Text);
                            }
                            catch
                            {
                                MainWindow.ShowErrorMessage(Strings.plcSheetIDInvalid, "");
                                // On failure the stored value is put back and nothing is
                                // committed. When that value is empty, the box is left blank in
                                // black instead of showing the placeholder.
                                textBox.Text = titleBlockView.Revision;
                                return;
                            }
                        }

                        titleBlockView.ChangeRevision(textBox.Text);
                    }
                    else
                    {
                        if (textBox == idTextBox)
                        {
                            // try to convert into a number. If this fails then an incorrect value has been entered by the user
                            if (textBox.Text != "")
                            {
                                try
                                {
                                    // This is the same 16-bit integer check as the revision field;
                                    // empty text is allowed.
                                    Convert.ToInt16(textBox.Text);
                                }
                                catch
                                {
                                    MainWindow.ShowErrorMessage(Strings.plcSheetIDInvalid, "");
                                    textBox.Text = titleBlockView.Id;
                                    return;
                                }
                            }

                            titleBlockView.ChangeId(textBox.Text);
                        }
                        else
                        {
                            if (textBox == authorTextBox)
                            {
                                titleBlockView.ChangeAuthor(textBox.Text);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback for focus gotten events
        /// </summary>
        /// <param name="sender">The TextBox which got the focus</param>
        /// <param name="eventArguments">The event arguments</param>
        private void OnTextBoxGotFocus(object sender, RoutedEventArgs eventArguments)
        {
            TextBox senderBox = sender as TextBox;

            StartEdit(senderBox);
        }

        /// <summary>
        /// Callback for focus lost events
        /// </summary>
        /// <param name="sender">The TextBox which lost the focus</param>
        /// <param name="eventArguments">The event arguments</param>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
        {
            TextBox senderBox = sender as TextBox;
            
            // A box showing the gray placeholder holds no user text to commit.
            if (senderBox.Foreground == Brushes.LightGray)
            {
                return;
            }

            EndEdit(senderBox);
        }

        /// <summary>
        /// Callback for key down events: used for committing input
        /// </summary>
        /// <param name="sender">The TextBox which received the key event</param>
        /// <param name="eventArguments">The event arguments</param>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            if ((eventArguments.Key == Key.Return) || (eventArguments.Key == Key.Return))
            {
                TextBox senderBox = sender as TextBox;
                EndEdit(senderBox);
                // Moving focus away also raises LostFocus, which calls EndEdit again with the same
                // text.
                projectTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        #region private variables

        private TitleBlockView titleBlockView;

        #endregion
    }
}

/*
 * Hosts the value cell for one parameter. Assigning ParameterView builds the editor inside
 * mainGrid: a ComboBox for editable list parameters, and a TextBox for range parameters and for
 * read-only or locked list parameters. When the control gains focus, StartEdit shows an overlay
 * and puts the bare value in the text box; losing focus, pressing Return or restoring the default
 * calls EndEdit, which writes the text back to the view and recolours the editor. A ComboBox
 * selection goes to the view straight away, after control-mode checks. PropertyChanged events from
 * the view are marshalled onto the editor's dispatcher to refresh its text, brush and weight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Elrivia.Parameters
{
    /// <summary>
    /// Interaction logic for ParameterValueEditControl.xaml
    /// </summary>
    public partial class ParameterValueEditControl : UserControl
    {
        #region Private Fields ///////////////////////////////////////////////////////
        /// <summary>
        /// Set only by the ParameterView setter. Every handler below reads it, so none of them may
        /// run before that setter has been assigned.
        /// </summary>
        private ParameterView view = null;

        #region Controls
        /// <summary>
        /// Shown with Opacity 1 while editing and 0 otherwise. It ignores hit testing, so clicks
        /// pass through to the editor.
        /// </summary>
        private Rectangle backgroundRectangle = null;
        /// <summary>
        /// Only one of textBox and comboBox is created for a given view; the other stays null, and
        /// isTextEditControl says which one is live.
        /// </summary>
        private TextBox textBox = null;
        private ComboBox comboBox = null;
        #endregion

        /// <summary>
        /// True between StartEdit and EndEdit. The lost-focus and key handlers check it so a commit
        /// does not run twice, and a read-only editor, which never calls StartEdit, never commits.
        /// </summary>
        private bool editing;
        /// <summary>
        /// Starts true and is set by each branch of the ParameterView setter. It steers the
        /// restore, value-changed and edit methods to textBox (true) or comboBox (false).
        /// </summary>
        private bool isTextEditControl = true; // Is TextBox or ComboBox
        #endregion


        public ParameterValueEditControl()
        {
            // Loads the XAML that supplies mainGrid. The editor controls are added later, when
            // ParameterView is assigned.
            this.InitializeComponent();
        }

        /// <summary>
        /// The setter does all of the control's construction, so the editor exists only after this
        /// property is assigned.
        /// </summary>
        public ParameterView ParameterView
        {
            get { return this.view; }
            set
            {
                this.view = value;
                // Listen for updates to the parameter value, so we can update the controls appropriately.
                this.view.PropertyChanged += this.OnParameterValueChanged;
                // The restore menu is created only for views that are neither read-only nor
                // locked. Otherwise it stays null, and the editors that are given it get no
                // context menu.
                ContextMenu restoreContextMenu = null;
                if ((!this.view.IsReadOnly) && (!this.view.IsLocked))
                {
                    restoreContextMenu = new ContextMenu();
                    MenuItem restoreMenuItem = new MenuItem();
                    restoreMenuItem.Click += this.OnRestoreDefaultValueMenuItemClick;
                    restoreMenuItem.Header = Strings.restoreDefaultMenuItemName;//"Restore Default";
                    restoreContextMenu.Items.Add(restoreMenuItem);
                    this.mainGrid.ContextMenu = restoreContextMenu;
                }
                // And create the correct control type for the value.
                backgroundRectangle = new Rectangle { Fill = (Brush)Application.Current.FindResource("editingParameterFillBrush"), Stroke = (Brush)Application.Current.FindResource("editingParameterBorderBrush"), StrokeThickness = 1, RadiusX = 3, RadiusY = 3, IsHitTestVisible = false, Opacity = 0 };
                // Added to mainGrid before the editor. When both share a cell, the later child is
                // drawn on top, so the overlay sits behind the editor's text.
                this.mainGrid.Children.Add(backgroundRectangle);
                // A range parameter always gets a TextBox, editable or not, and the method returns
                // once it is built.
                if (this.view is RangeParameterView)
                {
                    this.textBox = new TextBox() { Style = (Style)Application.Current.FindResource("transparenttextbox") };
                    // Highlight precedence, repeated in every colouring block of this class:
                    // highlighting off gives black normal text. Otherwise, when the drive shows
                    // user parameters and the value differs from the user default, the text is
                    // bold in differentFromUserParameterBrush. When the drive does not show user
                    // parameters and the value differs from the default, it is bold in
                    // changedParameterBrush. A copied parameter that meets all five copy
                    // conditions is bold in copiedParameterBrush. Anything else is black normal
                    // text.
                    if (!this.view.UseNonDefaultHighlighting)
                    {
                        textBox.Foreground = Brushes.Black;
                        textBox.FontWeight = FontWeights.Normal;
                    }
                    else if (this.view.CurrentDrive.ShowUserParam
                        && (!this.view.IsUserDefaultValue))
                    {
                        textBox.Foreground = (Brush)Application.Current.FindResource(
                            "differentFromUserParameterBrush");
                        textBox.FontWeight = FontWeights.Bold;
                    }

                    else if ((!this.view.CurrentDrive.ShowUserParam)
                        && (!this.view.IsDefaultValue))
                    {
                        textBox.Foreground = (Brush)Application.Current.FindResource(
                            "changedParameterBrush");
                        textBox.FontWeight = FontWeights.Bold;
                    }
                    else if ((this.view.CurrentDrive.IsCopiedParam)
                        && (!this.view.CanCopyParam)
                        && (!this.view.ParamHasEdited)
                        && (!this.view.ParamSameAsCopied)
                        && (this.view.HighlightParamCopied))
                    {
                        textBox.Foreground = (Brush)Application.Current.FindResource(
                            "copiedParameterBrush");
                        textBox.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        textBox.Foreground = Brushes.Black;
                        textBox.FontWeight = FontWeights.Normal;
                    }

                    textBox.Background = Brushes.Transparent;
                    textBox.BorderThickness = new Thickness(0);
                    textBox.VerticalContentAlignment = VerticalAlignment.Center;
                    // At rest the box shows ValueWithUnits. StartEdit swaps this for the bare
                    // Value, and EndEdit swaps it back.
                    textBox.Text = this.view.ValueWithUnits;

                    // Attached for every range box, but the handler returns unless editing is
                    // true. A read-only box never calls StartEdit, so Return does nothing there.
                    textBox.KeyDown += this.OnTextBoxKeyDown;

                    if (this.view.IsReadOnly
                        || this.view.IsLocked)
                    {
                        // Read-only or locked boxes get no focus handlers, so they never enter
                        // editing and never write to the view.
                        this.textBox.IsReadOnly = true;
                    }
                    else
                    {
                        textBox.ContextMenu = restoreContextMenu;
                        // Attached to the UserControl rather than the TextBox, so focus events
                        // bubbling up from the inner box reach these handlers, and their sender is
                        // this control.
                        this.GotFocus += this.OnTextBoxGotFocus;
                        this.LostFocus += this.OnTextBoxLostFocus;
                    }

                    this.mainGrid.Children.Add(this.textBox);
                    this.isTextEditControl = true;
                    return;
                }

                // A list parameter gets a ComboBox when editable, and a non-interactive TextBox
                // when read-only or locked.
                ListParameterView listView = this.view as ListParameterView;
                if (listView != null)
                {
                    if ((!listView.IsReadOnly)
                        && (!listView.IsLocked))
                    {
                        // The editable list case uses the same highlight precedence as the range
                        // TextBox above.
                        this.comboBox = new ComboBox { Style = (Style)Application.Current.FindResource("transparentComboBoxStyle") };
                        if (!listView.UseNonDefaultHighlighting)
                        {
                            comboBox.Foreground = Brushes.Black;
                            comboBox.FontWeight = FontWeights.Normal;
                        }
                        else if (listView.CurrentDrive.ShowUserParam
                            && (!listView.IsUserDefaultValue))
                        {
                            comboBox.Foreground = (Brush)Application.Current.FindResource(
                                "differentFromUserParameterBrush");
                            comboBox.FontWeight = FontWeights.Bold;
                        }
                        else if ((!listView.CurrentDrive.ShowUserParam)
                            && (!listView.IsDefaultValue))
                        {
                            comboBox.Foreground = (Brush)Application.Current.FindResource(
                                "changedParameterBrush");
                            comboBox.FontWeight = FontWeights.Bold;
                        }
                        else if ((listView.CurrentDrive.IsCopiedParam)
                            && (!listView.CanCopyParam)
                            && (!listView.ParamHasEdited)
                            && (!listView.ParamSameAsCopied)
                            && (listView.HighlightParamCopied))
                        {
                            comboBox.Foreground = (Brush)Application.Current.FindResource(
                                "copiedParameterBrush");
                            comboBox.FontWeight = FontWeights.Bold;
                        }
                        else
                        {
                            comboBox.Foreground = Brushes.Black;
                            comboBox.FontWeight = FontWeights.Normal;
                        }

                        // Each option string becomes a combo item. Later lookups match the view's
                        // Value against these strings by index.
                        foreach (String option in listView.ValueOptions)
                        {
                            this.comboBox.Items.Add(option);
                        }
                        // Set before SelectionChanged is attached, so this initial selection does
                        // not run OnComboSelectionChanged or write back to the view.
                        this.comboBox.SelectedItem = listView.Value;

                        this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                        this.comboBox.ContextMenu = restoreContextMenu;

                        // The GotFocus and LostFocus handlers go on the UserControl so that focus
                        // moving inside the ComboBox and its parts still reaches them.
                        this.GotFocus += this.OnComboBoxGotFocus;
                        this.LostFocus += this.OnComboBoxLostFocus;

                        this.mainGrid.Children.Add(this.comboBox);
                        this.isTextEditControl = false;
                        return;
                    }
                    else
                    {
                        // A locked list parameter is shown as highlighted text with hit testing
                        // off and IsReadOnly set, so the user can neither click nor type into it.
                        if (view.IsLocked)
                        {
                            this.textBox = new TextBox() { Background = Brushes.Transparent };
                            if (!this.view.UseNonDefaultHighlighting)
                            {
                                textBox.Foreground = Brushes.Black;
                                textBox.FontWeight = FontWeights.Normal;
                            }
                            else if (this.view.CurrentDrive.ShowUserParam
                                && (!this.view.IsUserDefaultValue))
                            {
                                textBox.Foreground = (Brush)Application.Current.FindResource(
                                    "differentFromUserParameterBrush");
                                textBox.FontWeight = FontWeights.Bold;
                            }
                            else if ((!this.view.CurrentDrive.ShowUserParam)
                                && (!this.view.IsDefaultValue))
                            {
                                textBox.Foreground = (Brush)Application.Current.FindResource(
                                    "changedParameterBrush");
                                textBox.FontWeight = FontWeights.Bold;
                            }
                            else if ((this.view.CurrentDrive.IsCopiedParam)
                                && (!this.view.CanCopyParam)
                                && (!this.view.ParamHasEdited)
                                && (!this.view.ParamSameAsCopied)
                                && (this.view.HighlightParamCopied))
                            {
                                textBox.Foreground = (Brush)Application.Current.FindResource(
                                    "copiedParameterBrush");
                                textBox.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                textBox.Foreground = Brushes.Black;
                                textBox.FontWeight = FontWeights.Normal;
                            }
                            textBox.BorderThickness = new Thickness(0);
                            textBox.VerticalContentAlignment = VerticalAlignment.Center;
                            textBox.Text = this.view.ValueWithUnits;
                            textBox.IsHitTestVisible = false;
                            textBox.IsReadOnly = true;
                            this.mainGrid.Children.Add(this.textBox);
                            this.isTextEditControl = true;
                            return;
                        }
                        else
                        {
                            // A list parameter that is read-only but not locked is shown in plain
                            // black with no highlight rules. Hit testing is off, so it cannot be
                            // focused by clicking.
                            this.textBox = new TextBox();
                            textBox.Foreground = Brushes.Black;
                            textBox.Background = Brushes.Transparent;
                            textBox.BorderThickness = new Thickness(0);
                            textBox.VerticalContentAlignment = VerticalAlignment.Center;
                            textBox.Text = this.view.ValueWithUnits;
                            textBox.IsHitTestVisible = false;
                            this.mainGrid.Children.Add(this.textBox);
                            this.isTextEditControl = true;
                            return;
                        }
                    }
                }
                else
                {
                    // Reached for any view that is neither RangeParameterView nor
                    // ListParameterView. By this point view has been stored, the PropertyChanged
                    // handler attached and the overlay added.
                    throw new ApplicationException("Unknown parameter type");
                }
            }
        }

        /// <summary>
        /// Restores the default in the view, then shows it in the live editor. Ending any current
        /// edit and starting a new one leaves the control in editing state with the overlay
        /// showing.
        /// </summary>
        private void OnRestoreDefaultValueMenuItemClick(Object sender, RoutedEventArgs eventArguments)
        {
            this.view.RestoreDefaultValue();
            if (this.isTextEditControl)
            {
                // Shows the bare Value here instead of ValueWithUnits, because StartEdit below
                // expects the box to hold the editable form.
                this.textBox.Text = this.view.Value;
            }
            else
            {
                // If the selection changes, the assignment raises SelectionChanged, so
                // OnComboSelectionChanged runs and writes the value back to the view.
                this.comboBox.SelectedItem = (this.view as ListParameterView)?.Value;
            }
            if (this.editing)
            {
                // For a text editor, EndEdit commits textBox.Text, which now holds the default,
                // back to the view.
                this.EndEdit();
            }
            this.StartEdit();
        }

        #region Event Handlers
        /// <summary>
        /// Runs for every PropertyChanged event from the view, not just value changes. Each update
        /// is passed to a helper through Dispatcher.Invoke, which runs it synchronously on the
        /// editor's thread, so the event can be raised from any thread.
        /// </summary>
        private void OnParameterValueChanged(Object sender, EventArgs eventArguments)
        {
            if (this.isTextEditControl)
            {
                // Each helper receives a two-element array of the target control and the new
                // value, and ignores an array that does not have that shape.
                Object[] arguments = { this.textBox, this.view.ValueWithUnits };
                this.textBox.Dispatcher.Invoke(DispatcherPriority.Normal, new SetTextBoxDelegate(this.TextBoxUpdate), arguments);
                // The brush follows the same precedence as the colouring in the ParameterView
                // setter, written as a chained conditional.
                Object[] arguments2 = { this.textBox, this.view.UseNonDefaultHighlighting == false ? Brushes.Black :
                    this.view.CurrentDrive.ShowUserParam && (!this.view.IsUserDefaultValue) ? (Brush)Application.Current.FindResource("differentFromUserParameterBrush") :
                    (!this.view.CurrentDrive.ShowUserParam && (!this.view.IsDefaultValue)) ? (Brush)Application.Current.FindResource("changedParameterBrush") :
                    this.view.CurrentDrive.IsCopiedParam && (!this.view.CanCopyParam) && (!this.view.ParamHasEdited) && (!this.view.ParamSameAsCopied) && this.view.HighlightParamCopied ? (Brush)Application.Current.FindResource("copiedParameterBrush") : Brushes.Black };
                this.textBox.Dispatcher.Invoke(DispatcherPriority.Normal, new SetBrushDelegate(this.BrushUpdate), arguments2);
                Object[] arguments3 = { this.textBox, this.view.UseNonDefaultHighlighting == false ? FontWeights.Normal :
                    this.view.CurrentDrive.ShowUserParam && (!this.view.IsUserDefaultValue) ? FontWeights.Bold :
                    (!this.view.CurrentDrive.ShowUserParam && (!this.view.IsDefaultValue)) ? FontWeights.Bold : FontWeights.Normal };
                this.textBox.Dispatcher.Invoke(DispatcherPriority.Normal, new SetWeightDelegate(this.WeightUpdate), arguments3);
            }
            else
            {
                // Used by the ComboBox path only. Read-only and locked list views have a TextBox
                // and take the branch above.
                Object[] arguments = { this.comboBox, this.view.ValueWithUnits };
                // Any exception from setting the combo text is caught and ignored, so the brush
                // and weight updates below still run.
                try
                {
                    this.comboBox.Dispatcher.Invoke(DispatcherPriority.Normal, new SetComboBoxDelegate(this.ComboBoxUpdate), arguments);
                }
                catch (Exception)
                {
                }
                Object[] arguments2 = { this.comboBox, this.view.UseNonDefaultHighlighting == false ? Brushes.Black :
                    this.view.CurrentDrive.ShowUserParam && (!this.view.IsUserDefaultValue) ? (Brush)Application.Current.FindResource("differentFromUserParameterBrush") :
                    (!this.view.CurrentDrive.ShowUserParam && (!this.view.IsDefaultValue)) ? (Brush)Application.Current.FindResource("changedParameterBrush") :
                    this.view.CurrentDrive.IsCopiedParam && (!this.view.CanCopyParam) && (!this.view.ParamHasEdited) && (!this.view.ParamSameAsCopied) && this.view.HighlightParamCopied ? (Brush)Application.Current.FindResource("copiedParameterBrush") : Brushes.Black };
                this.comboBox.Dispatcher.Invoke(DispatcherPriority.Normal, new SetBrushDelegate(this.BrushUpdate), arguments2);
                Object[] arguments3 = { this.comboBox, this.view.UseNonDefaultHighlighting == false ? FontWeights.Normal :
                    this.view.CurrentDrive.ShowUserParam && (!this.view.IsUserDefaultValue) ? FontWeights.Bold :
                    (!this.view.CurrentDrive.ShowUserParam && (!this.view.IsDefaultValue)) ? FontWeights.Bold : FontWeights.Normal };
                this.comboBox.Dispatcher.Invoke(DispatcherPriority.Normal, new SetWeightDelegate(this.WeightUpdate), arguments3);
            }
        }
        #endregion

        #region Event Handlers
        // A background rectangle is overlaid while editing so that the TextBox looks editable.
        private void OnTextBoxGotFocus(Object sender, RoutedEventArgs eventArguments)
        {
            // Entering the control starts an edit, which shows the overlay and puts the bare Value
            // in the box.
            this.StartEdit();
        }

        private void OnTextBoxLostFocus(Object sender, RoutedEventArgs eventArguments)
        {
            // Return has often already ended the edit. Its focus move then raises this handler
            // again, and this check stops a second commit and a second highlight request.
            if (!this.editing) { return; }
            this.EndEdit();

            // The handler is attached to this control's LostFocus, so the sender is this control
            // and the cast succeeds.
            ParameterValueEditControl veditControl = sender as ParameterValueEditControl;
            if (null != veditControl)
                UpdateHighlightColor(veditControl.ParameterView);
        }

        private void OnTextBoxKeyDown(Object sender, KeyEventArgs eventArguments)
        {
            // Keys are only acted on during an edit. Other keys fall through to the TextBox as
            // normal typing.
            if (!this.editing) { return; }

            // Return commits the text, then moves focus to the next element in tab order, much as
            // Tab would.
            if (((Key.Return == eventArguments.Key)
                || (Key.Return == eventArguments.Key)))
            {
                this.EndEdit();
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                this.textBox.MoveFocus(tRequest);
            }
        }

        private void OnComboBoxGotFocus(Object sender, RoutedEventArgs eventArguments)
        {
            this.StartEdit();
        }

        /// <summary>
        /// Unlike the text path, the highlight request below runs even when no edit was in
        /// progress.
        /// </summary>
        private void OnComboBoxLostFocus(Object sender, RoutedEventArgs eventArguments)
        {
            if (this.editing)
            {
                this.EndEdit();
            }

            ParameterValueEditControl veditControl = sender as ParameterValueEditControl;
            if (null != veditControl)
                UpdateHighlightColor(veditControl.ParameterView);
        }

        /// <summary>
        /// Applies a new ComboBox selection to the view straight away, not when focus is lost. Each
        /// place that resets the selection detaches this handler first and reattaches it
        /// afterwards, so the reset does not run this method again.
        /// </summary>
        private void OnComboSelectionChanged(Object sender,
    SelectionChangedEventArgs eventArguments)
        {
            try
            {
                // An ApplicationException from this setter is shown to the user, and processing of
                // the selection continues.
                this.view.UserParamEditing = true;
            }
            catch (ApplicationException applicationException)
            {
                MainWindow.ShowErrorMessage(applicationException.Message,
                    Strings.GenericError, null);
            }

            // When the view is editable in connect mode, the new index is 1 and the parameter's
            // internal value is 0, the user is asked to confirm. Answering No puts back the option
            // that matches the current Value.
            if (this.view.IsEditableInConnectMode
                && (1 == this.comboBox.SelectedIndex)
                && (0 == this.view.Parameter.InternalValue)
                && (System.Windows.MessageBoxResult.No ==
                    MainWindow.ShowQuestionMessage(Strings.autotuneParameterWarningText, "",
                        DriveSupport.Notification.NotificationButtons.YesNo)))
            {
                //Restore original value
                for (int i = 0; i < this.comboBox.Items.Count; i++)
                {
                    // If no option matches the current Value, the loop ends without returning, and
                    // the new selection goes on to the checks below.
                    if (this.view.Value == (String)this.comboBox.Items[i])
                    {
                        this.comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                        this.comboBox.SelectedIndex = i;
                        this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                        return;
                    }
                }
            }

            // The selected item is read as a string because every item was added from
            // ValueOptions.
            String stringValue = (String)this.comboBox.SelectedItem;

            // The control-mode checks below run only when the selection differs from the view's
            // value and the view sets NoCtrlModeChangedWhenConnected.
            if (this.view.Value != stringValue
                && this.view.NoCtrlModeChangedWhenConnected)
            {
                // Holds the index of the option that matches the current Value, or stays -1 when
                // none matches.
                int oldValue = -1;

                for (int i = 0; i < this.comboBox.Items.Count; i++)
                {
                    if (this.view.Value == (String)this.comboBox.Items[i])
                    {
                        //Got a match with the old value
                        oldValue = i;
                        break;
                    }
                }

                // From index 0 no change is allowed. For options A, B, C with Value "A", choosing
                // "B" shows the warning and puts the selection back to 0.
                if (oldValue == 0)
                {
                    //Reject changing
                    MainWindow.ShowErrorMessage(Strings.parameterToolctrlModeNoChangeWarningMsg, "", null);
                    this.comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                    this.comboBox.SelectedIndex = oldValue;
                    this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                    return;
                }
                else if (this.comboBox.SelectedIndex > 0)
                {
                    //Reject changing
                    MainWindow.ShowErrorMessage(Strings.parameterToolctrlModeNoChangeWarningMsg, "", null);
                    // Any move to a nonzero index is rejected. With Value "B", choosing "C" is put
                    // back to 1. If oldValue is -1, the selection is set to -1, which clears it.
                    this.comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                    this.comboBox.SelectedIndex = oldValue;
                    this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                    return;
                }
                else if (oldValue >= 0)
                {
                    //Ensure change shows warning
                    ControlModeChangeWarnDialog changeWarnDialog = new ControlModeChangeWarnDialog
                    {
                        Owner = Application.Current.MainWindow
                    };
                    // Only a move from a nonzero index back to index 0 gets here, for example
                    // Value "B" and choosing "A". Anything other than a true result from the
                    // dialog puts the selection back to oldValue.
                    bool? result = changeWarnDialog.ShowDialog();

                    if (result != true)
                    {
                        this.comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                        this.comboBox.SelectedIndex = oldValue;
                        this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                        return;
                    }
                }
            }

            // The view may normalise or refuse the string, so the loop below reselects whichever
            // option now matches view.Value.
            this.view.Value = stringValue;

            for (int i = 0; i < this.comboBox.Items.Count; i++)
            {
                if (this.view.Value == (String)this.comboBox.Items[i])
                {
                    this.comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                    this.comboBox.SelectedIndex = i;
                    this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                    return;
                }
            }
        }

        /// <summary>
        /// Carries the group number of the parameter's owning group to RequestUpdateColor
        /// subscribers.
        /// </summary>
        public delegate void RequestUpdateColorEventHandler(int groupNaumber);
        public event RequestUpdateColorEventHandler RequestUpdateColor;
        #endregion


        #region Private Methods
        /// <summary>
        /// Called on focus and after restoring the default. For a combo editor it only shows the
        /// overlay and sets the flag.
        /// </summary>
        private void StartEdit()
        {
            if (this.isTextEditControl)
            {
                // In case we changed the value whilst not editing
                // (e.g. if the user clicked "Restore", but the control was not focused)
                this.textBox.Text = this.view.Value;
            }
            // Showing the overlay is the only visual cue that an edit is in progress.
            this.backgroundRectangle.Opacity = 1;
            this.editing = true;
        }

        /// <summary>
        /// Commits a text edit and recolours the live editor using the highlight precedence, then
        /// hides the overlay. For a combo editor the value has already been written by
        /// OnComboSelectionChanged, so only the edited flag and the colours change here.
        /// </summary>
        private void EndEdit()
        {
            if (this.isTextEditControl)
            {
                try
                {
                    // These flags are set before Value, so the view sees them when the new text is
                    // assigned.
                    this.view.UserParamEditing = true;
                    this.view.ParamHasEdited = true;
                    this.view.Value = this.textBox.Text;
                }
                catch (ApplicationException applicationException)
                {
                    // A rejected value is reported, and the method goes on to restore the view's
                    // current value with units and to reset the overlay and editing flag.
                    MainWindow.ShowErrorMessage(applicationException.Message, String.Empty, null);
                }
                // Shows whatever value the view now holds, whether the text was accepted or not.
                this.textBox.Text = this.view.ValueWithUnits;
                if (!this.view.UseNonDefaultHighlighting)
                {
                    textBox.Foreground = Brushes.Black;
                    textBox.FontWeight = FontWeights.Normal;
                }
                else if (this.view.CurrentDrive.ShowUserParam
                    && (!this.view.IsUserDefaultValue))
                {
                    textBox.Foreground = (Brush)Application.Current.FindResource(
                        "differentFromUserParameterBrush");
                    textBox.FontWeight = FontWeights.Bold;
                }
                else if ((!this.view.CurrentDrive.ShowUserParam)
                    && (!this.view.IsDefaultValue))
                {
                    textBox.Foreground = (Brush)Application.Current.FindResource(
                        "changedParameterBrush");
                    textBox.FontWeight = FontWeights.Bold;
                }
                else if ((this.view.CurrentDrive.IsCopiedParam)
                    && (!this.view.CanCopyParam)
                    && (!this.view.ParamHasEdited)
                    && (!this.view.ParamSameAsCopied)
                    && (this.view.HighlightParamCopied))
                {
                    textBox.Foreground = (Brush)Application.Current.FindResource(
                        "copiedParameterBrush");
                    textBox.FontWeight = FontWeights.Bold;
                }
                else
                {
                    textBox.Foreground = Brushes.Black;
                    textBox.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                // The combo path does not write Value. The selection handler has already done
                // that.
                this.view.ParamHasEdited = true;
                if (!this.view.UseNonDefaultHighlighting)
                {
                    comboBox.Foreground = Brushes.Black;
                    comboBox.FontWeight = FontWeights.Normal;
                }
                else if (this.view.CurrentDrive.ShowUserParam
                    && (!this.view.IsUserDefaultValue))
                {
                    comboBox.Foreground = (Brush)Application.Current.FindResource(
                        "differentFromUserParameterBrush");
                    comboBox.FontWeight = FontWeights.Bold;
                }
                else if ((!this.view.CurrentDrive.ShowUserParam)
                    && (!this.view.IsDefaultValue))
                {
                    comboBox.Foreground = (Brush)Application.Current.FindResource(
                        "changedParameterBrush");
                    comboBox.FontWeight = FontWeights.Bold;
                }
                else if ((this.view.CurrentDrive.IsCopiedParam)
                    && (!this.view.CanCopyParam)
                    && (!this.view.ParamHasEdited)
                    && (!this.view.ParamSameAsCopied)
                    && (this.view.HighlightParamCopied))
                {
                    comboBox.Foreground = (Brush)Application.Current.FindResource(
                        "copiedParameterBrush");
                    comboBox.FontWeight = FontWeights.Bold;
                }
                else
                {
                    comboBox.Foreground = Brushes.Black;
                    comboBox.FontWeight = FontWeights.Normal;
                }
            }
            // Cleared on both paths, so the control leaves editing state even after an error
            // message.
            this.backgroundRectangle.Opacity = 0;
            this.editing = false;
        }

        /// <summary>
        /// Raises RequestUpdateColor only when param is not null, its drive is in copied-parameter
        /// mode and a handler is attached. Otherwise it does nothing.
        /// </summary>
        private void UpdateHighlightColor(ParameterView param)
        {
            if (null == param)
                return;
            if (!param.CurrentDrive.IsCopiedParam)
                return;
            if (null != RequestUpdateColor)
                RequestUpdateColor(param.Parameter.OwningGroup.GroupNumber);
        }

        /// <summary>
        /// The update helpers share this single-array signature so each one can be passed as a
        /// Delegate to Dispatcher.Invoke.
        /// </summary>
        private delegate void SetTextBoxDelegate(Object[] arguments);

        /// <summary>
        /// Sets the text only when it gets exactly a TextBox followed by a string. Any other input
        /// is ignored without error.
        /// </summary>
        private void TextBoxUpdate(Object[] arguments)
        {
            if (arguments.Length == 2)
            {
                if ((arguments[0] is TextBox)
                    && (arguments[1] is String))
                {
                    ((TextBox)arguments[0]).Text = arguments[1] as String;
                }
            }
        }

        private delegate void SetComboBoxDelegate(Object[] arguments);

        /// <summary>
        /// Sets ComboBox.Text, not SelectedItem, so no SelectionChanged is raised from here.
        /// </summary>
        private void ComboBoxUpdate(Object[] arguments)
        {
            if (arguments.Length == 2)
            {
                if ((arguments[0] is ComboBox)
                    && (arguments[1] is String))
                {
                    ((ComboBox)arguments[0]).Text = arguments[1] as String;
                }
            }
        }

        private delegate void SetBrushDelegate(Object[] arguments);

        /// <summary>
        /// Accepts either editor type as the first element, so the text and combo paths of
        /// OnParameterValueChanged can share it.
        /// </summary>
        private void BrushUpdate(Object[] arguments)
        {
            if (arguments.Length == 2)
            {
                if ((arguments[0] is TextBox)
                    && (arguments[1] is Brush))
                {
                    ((TextBox)arguments[0]).Foreground = arguments[1] as Brush;
                }
                else if ((arguments[0] is ComboBox)
                    && (arguments[1] is Brush))
                {
                    ((ComboBox)arguments[0]).Foreground = arguments[1] as Brush;
                }
            }
        }

        private delegate void SetWeightDelegate(Object[] arguments);

        /// <summary>
        /// FontWeight is a struct, so it is checked with is and unboxed with a cast rather than
        /// with as.
        /// </summary>
        private void WeightUpdate(Object[] arguments)
        {
            if (arguments.Length == 2)
            {
                if ((arguments[0] is TextBox)
                    && (arguments[1] is FontWeight))
                {
                    ((TextBox)arguments[0]).FontWeight = (FontWeight)arguments[1];
                }
                else if ((arguments[0] is ComboBox)
                    && (arguments[1] is FontWeight))
                {
                    ((ComboBox)arguments[0]).FontWeight = (FontWeight)arguments[1];
                }
            }
        }
        #endregion
    }
}

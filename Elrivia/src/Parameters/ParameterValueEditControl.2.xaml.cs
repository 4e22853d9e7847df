/*
 * Hosts the editor for one parameter value, picking a text box or a combo box from the kind of
 * ParameterView it is given. The ParameterView setter builds the editor, a hidden rounded
 * highlight rectangle and an optional restore-default menu, and subscribes to the view's
 * PropertyChanged. Focus events call StartEdit and EndEdit: StartEdit shows the raw value and the
 * highlight, and EndEdit writes text input back to the view and recolours. The flags
 * isTextEditControl and editing, shared by every handler, decide which editor is touched and
 * whether an edit is open. Changes raised by the view are marshalled through the controls'
 * dispatchers to refresh text, colour and weight.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Shapes;

using System.Windows.Threading;

using Elrivia.OptiToolsStudio;

namespace Elrivia.Parameters
{
    /// <summary>
    /// A control for editing parameter values.
    /// </summary>
    public partial class ParameterValueEditControl : UserControl
    {
        /// <summary>
        /// Handler for RequestUpdateColor; receives the group number of the parameter's owning
        /// group, raised from UpdateHighlightColor.
        /// </summary>
        public delegate void RequestUpdateColorEventHandler(int groupNaumber);
        #region constructors

        public ParameterValueEditControl()
        {
            // The ParameterView setter adds children to mainGrid, so it must only be assigned
            // after this constructor has run.
            InitializeComponent();
        }

        #endregion constructors

        #region properties
        /// <summary>
        /// Assigning a view builds the whole visual content; the getter just returns the stored
        /// view.
        /// </summary>
        public ParameterView ParameterView
        {
            get
            {
                return view;
            }
            set
            {
                view = value;
                // From here on, every PropertyChanged of the view runs OnParameterValueChanged,
                // which may arrive off the UI thread.
                view.PropertyChanged += OnParameterValueChanged;

                ContextMenu contextMenu = null;
                // The restore-default menu exists only for views that are neither read-only nor
                // locked; otherwise contextMenu stays null and no menu is attached.
                if (!view.IsReadOnly && !view.IsLocked)
                {
                    contextMenu = new ContextMenu();
                    MenuItem restoreDefaultMenuItem = new MenuItem();
                    restoreDefaultMenuItem.Click += OnRestoreDefaultValueMenuItemClick;
                    restoreDefaultMenuItem.Header = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.restoreDefaultMenuItemName;
                    contextMenu.Items.Add(restoreDefaultMenuItem);
                    mainGrid.ContextMenu = contextMenu;
                }

                // The rectangle is added before the editor so the editor draws over it; its
                // opacity is switched between 0 and 1 by StartEdit and EndEdit to mark an open
                // edit.
                backgroundRectangle = new Rectangle();
                backgroundRectangle.Fill = (System.Windows.Media.Brush)Application.Current.FindResource("editingParameterFillBrush");
                backgroundRectangle.Stroke = (System.Windows.Media.Brush)Application.Current.FindResource("editingParameterBorderBrush");
                backgroundRectangle.StrokeThickness = 1;
                backgroundRectangle.RadiusX = 3;
                backgroundRectangle.RadiusY = 3;
                // Not hit-testable, so clicks pass through the rectangle to the editor.
                backgroundRectangle.IsHitTestVisible = false;
                backgroundRectangle.Opacity = 0;
                mainGrid.Children.Add(backgroundRectangle);

                // Range views always get a text box, whether editable or not.
                if (view is RangeParameterView)
                {
                    textBox = new TextBox();
                    textBox.Style = (Style)Application.Current.FindResource ("transparenttextbox");
                    // Highlight precedence, first match wins: highlighting off gives black normal;
                    // showing user parameters and not at user default gives the user-difference
                    // brush bold; otherwise not at default gives the changed brush bold; then the
                    // copied-parameter condition gives the copied brush bold; anything else is
                    // black normal.
                    if (!view.UseNonDefaultHighlighting)
                    {
                        textBox.Foreground = System.Windows.Media.Brushes.Black;
                        textBox.FontWeight = FontWeights.Normal;
                    }
                    else if (view.CurrentDrive.ShowUserParam && !view.IsUserDefaultValue )
                    {
                        textBox.Foreground = (SolidColorBrush)Application.Current.FindResource("differentFromUserParameterBrush");
                        textBox.FontWeight = FontWeights.Bold;
                    }
                    else if (!view.CurrentDrive.ShowUserParam && !view.IsDefaultValue)
                    {
                        textBox.Foreground = (SolidColorBrush)Application.Current.FindResource("changedParameterBrush");
                        textBox.FontWeight = FontWeights.Bold;
                    }
                    else if (view.CurrentDrive.IsCopiedParam && !view.CanCopyParam && !view.ParamHasEdited && !view.ParamSameAsCopied && view.HighlightParamCopied)
                    {
                        textBox.Foreground = (SolidColorBrush)Application.Current.FindResource("copiedParameterBrush");
                        textBox.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        textBox.Foreground = System.Windows.Media.Brushes.Black;
                        textBox.FontWeight = FontWeights.Normal;
                    }
                    textBox.Background = System.Windows.Media.Brushes.Transparent;
                    textBox.BorderThickness = new Thickness(0);
                    textBox.VerticalContentAlignment = VerticalAlignment.Center;
                    // The text box starts by showing the value with units; StartEdit swaps in the
                    // bare value when focus arrives.
                    textBox.Text = view.ValueWithUnits;
                    textBox.KeyDown += OnTextBoxKeyDown;
                    // Read-only or locked range views stay visible and selectable but cannot be
                    // typed into, and no focus handlers are hooked, so no edit is ever started or
                    // committed.
                    if (view.IsReadOnly || view.IsLocked)
                    {
                        textBox.IsReadOnly = true;
                    }
                    else
                    {
                        textBox.ContextMenu = contextMenu;
                        // Focus handlers go on the whole control, so focus entering or leaving the
                        // inner text box reaches them as routed events.
                        this.GotFocus += OnTextBoxGotFocus;
                        this.LostFocus += OnTextBoxLostFocus;
                    }
                    mainGrid.Children.Add(textBox);

                    // Tells every later handler to use textBox rather than comboBox.
                    isTextEditControl = true;

                    return;
                }

                // List views are editable through a combo box only when neither read-only nor
                // locked; otherwise they are shown as a plain text box.
                if (view is ListParameterView)
                {
                    if (!view.IsReadOnly && !view.IsLocked)
                    {
                        comboBox = new ComboBox();
                        comboBox.Style = (Style)Application.Current.FindResource("transparentComboBoxStyle");
                        if (!view.UseNonDefaultHighlighting)
                        {
                            comboBox.Foreground = System.Windows.Media.Brushes.Black;
                            comboBox.FontWeight = FontWeights.Normal;
                        }
                        else if (view.CurrentDrive.ShowUserParam && !view.IsUserDefaultValue)
                        {
                            comboBox.Foreground = (SolidColorBrush)Application.Current.FindResource("differentFromUserParameterBrush");
                            comboBox.FontWeight = FontWeights.Bold;
                        }
                        else if (!view.CurrentDrive.ShowUserParam && !view.IsDefaultValue)
                        {
                            comboBox.Foreground = (SolidColorBrush)Application.Current.FindResource("changedParameterBrush");
                            comboBox.FontWeight = FontWeights.Bold;
                        }
                        else if (view.CurrentDrive.IsCopiedParam && !view.CanCopyParam && !view.ParamHasEdited && !view.ParamSameAsCopied && view.HighlightParamCopied)
                        {
                            comboBox.Foreground = (SolidColorBrush)Application.Current.FindResource("copiedParameterBrush");
                            comboBox.FontWeight = FontWeights.Bold;
                        }
                        else
                        {
                            comboBox.Foreground = System.Windows.Media.Brushes.Black;
                            comboBox.FontWeight = FontWeights.Normal;
                        }
                        
                        // The combo items are the view's option strings in order, and SelectedItem
                        // matches by string equality against the current value.
                        ListParameterView tempView = view as ListParameterView;
                        foreach (String listOption in tempView.ValueOptions)
                        {
                            comboBox.Items.Add(listOption);
                        }
                        comboBox.SelectedItem = tempView.Value;
                        // The selection handler is attached only after the initial SelectedItem is
                        // set, so building the control does not write a value back to the view.
                        comboBox.SelectionChanged += this.OnComboSelectionChanged;
                        comboBox.ContextMenu = contextMenu;
                        this.GotFocus += OnComboBoxGotFocus;
                        this.LostFocus += OnComboBoxLostFocus;
                        mainGrid.Children.Add(comboBox);

                        isTextEditControl = false;
                    }
                    else
                    {
                        // Locked list views keep the highlight colours; read-only ones fall to the
                        // else branch and are always black.
                        if (view.IsLocked)
                        {
                            textBox = new TextBox();
                            textBox.Background = System.Windows.Media.Brushes.Transparent;
                            if (!view.UseNonDefaultHighlighting)
                            {
                                textBox.Foreground = System.Windows.Media.Brushes.Black;
                                textBox.FontWeight = FontWeights.Normal;
                            }
                            else if (view.CurrentDrive.ShowUserParam && !view.IsUserDefaultValue)
                            {
                                textBox.Foreground = (SolidColorBrush)Application.Current.FindResource("differentFromUserParameterBrush");
                                textBox.FontWeight = FontWeights.Bold;
                            }
                            else if (!view.CurrentDrive.ShowUserParam && !view.IsDefaultValue)
                            {
                                textBox.Foreground = (SolidColorBrush)Application.Current.FindResource("changedParameterBrush");
                                textBox.FontWeight = FontWeights.Bold;
                            }
                            else if (view.CurrentDrive.IsCopiedParam && !view.CanCopyParam && !view.ParamHasEdited && !view.ParamSameAsCopied && view.HighlightParamCopied)
                            {
                                textBox.Foreground = (SolidColorBrush)Application.Current.FindResource("copiedParameterBrush");
                                textBox.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                textBox.Foreground = System.Windows.Media.Brushes.Black;
                                textBox.FontWeight = FontWeights.Normal;
                            }
                            textBox.BorderThickness = new Thickness(0);
                            textBox.VerticalContentAlignment = VerticalAlignment.Center;
                            textBox.Text = view.ValueWithUnits;

                            // Neither text box of a non-editable list view takes mouse input, and
                            // no focus handlers are attached, so no edit starts.
                            textBox.IsHitTestVisible = false;
                            textBox.IsReadOnly = true;
                            mainGrid.Children.Add(textBox);
                        }
                        else
                        {
                            textBox = new TextBox();

                            textBox.Foreground = System.Windows.Media.Brushes.Black;
                            textBox.Background = System.Windows.Media.Brushes.Transparent;

                            textBox.BorderThickness = new Thickness(0);
                            textBox.VerticalContentAlignment = VerticalAlignment.Center;
                            textBox.Text = view.ValueWithUnits;

                            textBox.IsHitTestVisible = false;

                            mainGrid.Children.Add(textBox);
                        }
                        // Even though the view is a list, the text box path is used from here on
                        // because no combo box exists.
                        isTextEditControl = true;
                    }

                    return;
                }
                // Reached only for views that are neither range nor list; the rectangle has
                // already been added to mainGrid by then.
                throw new ApplicationException("Unknown parameter type");
            }
        }
        #endregion properties

        #region auxilary methods
        /// <summary>
        /// These four delegates all take a two-element array of target control and new value,
        /// matching TextBoxUpdate, ComboBoxUpdate, BrushUpdate and WeightUpdate.
        /// </summary>
        private delegate void SetTextBoxDelegate(object[] arguments);
        private delegate void SetComboBoxDelegate(object[] arguments);
        private delegate void SetBrushDelegate(object[] arguments);
        private delegate void SetWeightDelegate(object[] arguments);

        public event RequestUpdateColorEventHandler RequestUpdateColor;
        #endregion auxilary methods

        #region event handling

        /// <summary>
        /// Resets the view, shows the new value, closes any open edit and then reopens one, so the
        /// control is left in edit mode after a restore.
        /// </summary>
        private void OnRestoreDefaultValueMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            view.RestoreDefaultValue();

            if (isTextEditControl)
            {
                // The bare value is shown because the control is about to be in edit mode; when
                // EndEdit runs next it commits this text and redisplays it with units.
                textBox.Text = view.Value;
            }
            else
            {
                comboBox.SelectedItem = (view as ListParameterView).Value;
            }
            if (editing)
            {
                EndEdit();
            }
            StartEdit();
        }

        /// <summary>
        /// Pushes the view's current text, colour and weight into whichever editor exists; each
        /// step uses Dispatcher.Invoke so the change runs synchronously on the editor's UI thread
        /// even when the view raises the event on another thread.
        /// </summary>
        private void OnParameterValueChanged(object sender, EventArgs eventArguments)
        {
            if (isTextEditControl)
            {
                // Element 0 is the target control and element 1 the new value; the update methods
                // ignore arrays that don't match this shape.
                Object[] parameters1 = new Object[2];
                parameters1[0] = textBox;
                parameters1[1] = view.ValueWithUnits;
                textBox.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new SetTextBoxDelegate(TextBoxUpdate),
                    parameters1);

                Object[] parameters2 = new Object[2];
                parameters2[0] = textBox;
                if (!view.UseNonDefaultHighlighting)
                {
                    parameters2[1] = System.Windows.Media.Brushes.Black;
                }
                else if (view.CurrentDrive.ShowUserParam && !view.IsUserDefaultValue)
                {
                    parameters2[1] = (SolidColorBrush)Application.Current.FindResource("differentFromUserParameterBrush");
                }
                else if (!view.CurrentDrive.ShowUserParam && !view.IsDefaultValue )
                {
                    parameters2[1] = (SolidColorBrush)Application.Current.FindResource("changedParameterBrush");
                }
                else if (view.CurrentDrive.IsCopiedParam && !view.CanCopyParam && !view.ParamHasEdited && !view.ParamSameAsCopied && view.HighlightParamCopied)
                {
                    parameters2[1] = (SolidColorBrush)Application.Current.FindResource("copiedParameterBrush");
                }
                else
                {
                    parameters2[1] = System.Windows.Media.Brushes.Black;
                }
                textBox.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new SetBrushDelegate(BrushUpdate),
                    parameters2);

                // This weight chain has no copied-parameter branch, so that case gets Normal
                // weight here while its colour comes from the copied brush.
                Object[] parameters3 = new Object[2];
                parameters3[0] = textBox;
                if (!view.UseNonDefaultHighlighting)
                {
                    parameters3[1] = FontWeights.Normal;
                }
                else if (view.CurrentDrive.ShowUserParam && !view.IsUserDefaultValue)
                {
                    parameters3[1] = FontWeights.Bold;
                }
                else if (!view.CurrentDrive.ShowUserParam && !view.IsDefaultValue)
                {
                    parameters3[1] = FontWeights.Bold;
                }
                else
                {
                    parameters3[1] = FontWeights.Normal;
                }
                textBox.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new SetWeightDelegate(WeightUpdate),
                    parameters3);
            }
            else
            {
                // For the combo box the value with units is written into its Text, not its
                // selection.
                Object[] parameters1 = new Object[2];
                parameters1[0] = comboBox;
                parameters1[1] = view.ValueWithUnits;
                // Any exception from the combo text update is swallowed so the colour and weight
                // updates below still run.
                try
                {
                    comboBox.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new SetComboBoxDelegate(ComboBoxUpdate),
                        parameters1);
                }
                catch (Exception) {}

                Object[] parameters2 = new Object[2];
                parameters2[0] = comboBox;
                if (!view.UseNonDefaultHighlighting)
                {
                    parameters2[1] = System.Windows.Media.Brushes.Black;
                }
                else if (view.CurrentDrive.ShowUserParam && !view.IsUserDefaultValue)
                {
                    parameters2[1] = (SolidColorBrush)Application.Current.FindResource("differentFromUserParameterBrush");
                }
                else if (!view.CurrentDrive.ShowUserParam && !view.IsDefaultValue)
                {
                    parameters2[1] = (SolidColorBrush)Application.Current.FindResource("changedParameterBrush");
                }
                else if (view.CurrentDrive.IsCopiedParam && !view.CanCopyParam && !view.ParamHasEdited && !view.ParamSameAsCopied && view.HighlightParamCopied)
                {
                    parameters2[1] = (SolidColorBrush)Application.Current.FindResource("copiedParameterBrush");
                }
                else
                {
                    parameters2[1] = System.Windows.Media.Brushes.Black;
                }
                comboBox.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new SetBrushDelegate(BrushUpdate),
                    parameters2);

                Object[] parameters3 = new Object[2];
                parameters3[0] = comboBox;
                if (!view.UseNonDefaultHighlighting)
                {
                    parameters3[1] = FontWeights.Normal;
                }
                else if (view.CurrentDrive.ShowUserParam && !view.IsUserDefaultValue)
                {
                    parameters3[1] = FontWeights.Bold;
                }
                else if (!view.CurrentDrive.ShowUserParam && !view.IsDefaultValue)
                {
                    parameters3[1] = FontWeights.Bold;
                }
                else
                {
                    parameters3[1] = FontWeights.Normal;
                }
                comboBox.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new SetWeightDelegate(WeightUpdate),
                    parameters3);
            }
        }

        /// <summary>
        /// Opens an edit whenever focus enters the control, including moves between its own
        /// children.
        /// </summary>
        private void OnTextBoxGotFocus(object sender, RoutedEventArgs eventArguments)
        {
            StartEdit();
        }

        /// <summary>
        /// Commits only when an edit is open, then asks for a group colour refresh; sender is the
        /// control itself because the handler is attached to this control's LostFocus.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
        {
            if (editing)
            {
                EndEdit();

                ParameterValueEditControl parameterControl = sender as ParameterValueEditControl;
                if (parameterControl != null)
                {
                    UpdateHighlightColor(parameterControl.ParameterView);
                }
            }
        }

        /// <summary>
        /// While editing, the Return key commits the text and moves focus to the next element,
        /// which then raises LostFocus; editing is already false by then, so nothing is committed
        /// twice.
        /// </summary>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            if (editing)
            {
                if (eventArguments.Key == Key.Return ||
                    eventArguments.Key == Key.Return)
                {
                    EndEdit();
                    TraversalRequest moveToNextFocusRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    textBox.MoveFocus(moveToNextFocusRequest);
                }
            }
        }

        private void OnComboBoxGotFocus(object sender, RoutedEventArgs eventArguments)
        {
            StartEdit();
        }

        /// <summary>
        /// Unlike the text box case, the colour refresh request is sent on every focus loss, open
        /// edit or not.
        /// </summary>
        private void OnComboBoxLostFocus(object sender, RoutedEventArgs eventArguments)
        {
            if (editing)
            {
                EndEdit();
            }

            ParameterValueEditControl parameterControl = sender as ParameterValueEditControl;
            if (parameterControl != null)
            {
                UpdateHighlightColor(parameterControl.ParameterView);
            }
        }

        /// <summary>
        /// Runs on every selection change; each programmatic revert below detaches this handler
        /// around the SelectedIndex change so the revert does not re-enter it.
        /// </summary>
        private void OnComboSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            //drive doing auto-tune -  for some reason the tune doesn't complete sucessfully if changed while tune in progress, so add additional warning for this scenario
            try
            {
                // Setting this flag on the view may throw an ApplicationException; it is shown to
                // the user and processing continues.
                view.UserParamEditing = true;
            }
            catch (ApplicationException exception)
            {
                MainWindow.ShowErrorMessage(exception.Message, Elrivia.OptiToolsStudio.Resources.StringResources.Strings.GenericError);
            }
            // Applies when the view is editable while connected, the second option (index 1) is
            // picked and the parameter's internal value is 0; answering No puts the selection back
            // on the item equal to the current value and stops.
            if (view.IsEditableInConnectMode && comboBox.SelectedIndex == 1 && view.Parameter.InternalValue == 0)
            {
                if (MessageBoxResult.No == MainWindow.ShowQuestionMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.autotuneParameterWarningText, "", DriveSupport.Notification.NotificationButtons.YesNo))
                {
                    // If no item equals the current value, the loop ends without returning and the
                    // new selection goes on to the checks below.
                    for (int i = 0; i < comboBox.Items.Count; i++)
                    {
                        if (view.Value == (String)comboBox.Items[i])
                        {
                            this.comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                            comboBox.SelectedIndex = i;
                            this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                            return;
                        }
                    }
                }
            }

            //send warning that parameter cant be changed while drive running, returns user back to original control mode
            if (view.Value != (String) comboBox.SelectedItem && view.NoCtrlModeChangedWhenConnected)
            {
                // check for "Undefined" option
                int undefinedItemIndex = -1;
                // Despite its name, undefinedItemIndex ends up as the index of the item equal to
                // the view's current value, or -1 if none matches.
                for (int i = 0; i < comboBox.Items.Count; i++)
                {
                    if (view.Value == (string)comboBox.Items[i])
                    {
                        undefinedItemIndex = i;
                        break;
                    }
                }
                // When the current value is the first item, any new choice is refused with a
                // message and the selection returns to index 0.
                if (undefinedItemIndex == 0)
                {
                    //changing to undefined is not permited
                    MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.parameterToolctrlModeNoChangeWarningMsg, "");
                    comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                    comboBox.SelectedIndex = undefinedItemIndex;
                    this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                    return;
                }
                else if (comboBox.SelectedIndex > 0)
                {
                    //select other than undefined so show waring
                    MainWindow.ShowErrorMessage(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.parameterToolctrlModeNoChangeWarningMsg, "");
                    comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                    comboBox.SelectedIndex = undefinedItemIndex;
                    this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                    return;
                }
                else if (undefinedItemIndex >= 0)
                {
                    ControlModeChangeWarnDialog dlg = new ControlModeChangeWarnDialog();
                    // The dialog is owned by the main window so it can be focused and its options
                    // toggled.
                    dlg.Owner = System.Windows.Application.Current.MainWindow; //it is not possible to bring the form in focus or be able to toggle state between options, unless set owner to active window. 
                    var result = dlg.ShowDialog();

                    //do not write to drive new value, revert hmi selection of control mode                    
                    if (!result.Value)
                    {
                        comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                        comboBox.SelectedIndex = undefinedItemIndex;
                        this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                        return;
                    }                    
                }
            }

            // The value is written as the selected string, then the item equal to whatever value
            // the view holds afterwards is reselected, so the combo shows the view's resulting
            // value.
            view.Value = (String)comboBox.SelectedItem;
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                if (view.Value == (String)comboBox.Items[i])
                {
                    this.comboBox.SelectionChanged -= this.OnComboSelectionChanged;
                    comboBox.SelectedIndex = i;
                    this.comboBox.SelectionChanged += this.OnComboSelectionChanged;
                    break;
                }
            }
        }

        #endregion event handling

        #region auxilary methods

        /// <summary>
        /// Text editors show the bare value without units while editing; the combo box is left as
        /// is, and both show the highlight rectangle.
        /// </summary>
        private void StartEdit()
        {
            if (isTextEditControl)
            {
                textBox.Text = view.Value;
            }
            backgroundRectangle.Opacity = 1;
            editing = true;
        }

        /// <summary>
        /// Commits the text box value and recolours; for the combo box the value was already
        /// written by the selection handler, so only the flag and colours change.
        /// </summary>
        private void EndEdit()
        {
            if (isTextEditControl)
            {
                try
                {
                    // The view may reject the text with an ApplicationException; the message is
                    // shown and the text is then reset below to the view's value with units,
                    // replacing the rejected input.
                    view.UserParamEditing = true;
                    // ParamHasEdited is set before the colour chain runs, so the copied-parameter
                    // branch, which needs it false, cannot match after a commit.
                    view.ParamHasEdited = true;
                    view.Value = textBox.Text;
                }
                catch (ApplicationException exception)
                {
                    MainWindow.ShowErrorMessage(exception.Message, "");
                }
                textBox.Text = view.ValueWithUnits;

                if (!view.UseNonDefaultHighlighting)
                {
                    textBox.Foreground = System.Windows.Media.Brushes.Black;
                    textBox.FontWeight = FontWeights.Normal;
                }
                else if (view.CurrentDrive.ShowUserParam && !view.IsUserDefaultValue)
                {
                    textBox.Foreground = (SolidColorBrush)Application.Current.FindResource("differentFromUserParameterBrush");
                    textBox.FontWeight = FontWeights.Bold;
                }
                else if (!view.CurrentDrive.ShowUserParam && !view.IsDefaultValue)
                {
                    textBox.Foreground = (SolidColorBrush)Application.Current.FindResource("changedParameterBrush");
                    textBox.FontWeight = FontWeights.Bold;
                }
                else if (view.CurrentDrive.IsCopiedParam && !view.CanCopyParam && !view.ParamHasEdited && !view.ParamSameAsCopied && view.HighlightParamCopied)
                {
                    textBox.Foreground = (SolidColorBrush)Application.Current.FindResource("copiedParameterBrush");
                    textBox.FontWeight = FontWeights.Bold;
                }
                else
                {
                    textBox.Foreground = System.Windows.Media.Brushes.Black;
                    textBox.FontWeight = FontWeights.Normal;
                }
            }
            else
            {
                view.ParamHasEdited = true;

                if (!view.UseNonDefaultHighlighting)
                {
                    comboBox.Foreground = System.Windows.Media.Brushes.Black;
                    comboBox.FontWeight = FontWeights.Normal;
                }
                else if (view.CurrentDrive.ShowUserParam && !view.IsUserDefaultValue)
                {
                    comboBox.Foreground = (SolidColorBrush)Application.Current.FindResource("differentFromUserParameterBrush");
                    comboBox.FontWeight = FontWeights.Bold;
                }
                else if (!view.CurrentDrive.ShowUserParam && !view.IsDefaultValue)
                {
                    comboBox.Foreground = (SolidColorBrush)Application.Current.FindResource("changedParameterBrush");
                    comboBox.FontWeight = FontWeights.Bold;
                }
                else if (view.CurrentDrive.IsCopiedParam && !view.CanCopyParam && !view.ParamHasEdited && !view.ParamSameAsCopied && view.HighlightParamCopied)
                {
                    comboBox.Foreground = (SolidColorBrush)Application.Current.FindResource("copiedParameterBrush");
                    comboBox.FontWeight = FontWeights.Bold;
                }
                else
                {
                    comboBox.Foreground = System.Windows.Media.Brushes.Black;
                    comboBox.FontWeight = FontWeights.Normal;
                }

            }
            // Hides the highlight and marks the edit closed, whichever editor was used.
            backgroundRectangle.Opacity = 0;
            editing = false;
        }

        /// <summary>
        /// Raises RequestUpdateColor with the owning group's number, only when a parameter is
        /// given, its drive is in copied-parameter mode and a subscriber exists.
        /// </summary>
        private void UpdateHighlightColor(ParameterView param)
        {
            if (param != null && param.CurrentDrive.IsCopiedParam && RequestUpdateColor != null)
            {
                RequestUpdateColor(param.Parameter.OwningGroup.GroupNumber);
            }
        }

        /// <summary>
        /// Sets the text box text; arrays of the wrong length or types are ignored without error.
        /// </summary>
        private void TextBoxUpdate(object[] arguments)
        {
            if (arguments.Length == 2 &&
                arguments[0] is TextBox &&
                arguments[1] is String)
            {
                ((TextBox)arguments[0]).Text = arguments[1] as String;
            }
        }


        /// <summary>
        /// Writes the string into the combo box's Text property, leaving its item list untouched.
        /// </summary>
        private void ComboBoxUpdate(object[] arguments)
        {
            if (arguments.Length == 2 &&
                arguments[0] is ComboBox &&
                arguments[1] is String)
            {
                ((ComboBox)arguments[0]).Text = arguments[1] as String;
            }
        }

        /// <summary>
        /// Applies the brush to a text box or combo box, whichever element 0 is; any other
        /// combination is ignored.
        /// </summary>
        private void BrushUpdate(object[] arguments)
        {
            if (arguments.Length == 2)
            {
                if (arguments[0] is TextBox &&
                arguments[1] is Brush)
                {
                    ((TextBox)arguments[0]).Foreground = arguments[1] as Brush;
                }
                else if (arguments[0] is ComboBox &&
                arguments[1] is Brush)
                {
                    ((ComboBox)arguments[0]).Foreground = arguments[1] as Brush;
                }
            }
        }

        /// <summary>
        /// Applies the font weight to a text box or combo box, whichever element 0 is; a boxed
        /// FontWeight is required in element 1.
        /// </summary>
        private void WeightUpdate(object[] arguments)
        {
            if (arguments.Length == 2)
            {
                if (arguments[0] is TextBox &&
                arguments[1] is FontWeight)
                {
                    ((TextBox)arguments[0]).FontWeight = (FontWeight)arguments[1];
                }
                else if (arguments[0] is ComboBox &&
                arguments[1] is FontWeight)
                {
                    ((ComboBox)arguments[0]).FontWeight = (FontWeight)arguments[1];
                }
            }
        }



        #endregion auxilary methods

        #region fields

        /// <summary>
        /// True between StartEdit and EndEdit; guards EndEdit so focus loss and Return don't commit
        /// when no edit is open.
        /// </summary>
        bool editing;

        TextBox textBox;
        ComboBox comboBox;

        /// <summary>
        /// The view given to the ParameterView setter; every handler reads and writes values
        /// through it, so none of them may run before that setter has assigned it.
        /// </summary>
        ParameterView view;

        /// <summary>
        /// Chooses textBox over comboBox in every handler; it is false only for an editable list
        /// view.
        /// </summary>
        bool isTextEditControl = true;

        /// <summary>
        /// Created in the ParameterView setter and toggled by StartEdit and EndEdit through its
        /// opacity.
        /// </summary>
        Rectangle backgroundRectangle;

        #endregion fields
    }
}

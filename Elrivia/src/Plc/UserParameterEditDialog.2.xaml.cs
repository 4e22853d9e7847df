using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    /// <summary>
    /// Dialog class for editing user parameter properties
    /// </summary>
    public partial class UserParameterEditDialog : Window
    {
        /// <summary>
        /// Constructs a UserParameterEditDialog
        /// </summary>
        /// <param name="propertyViews">The property views which define the properties to be edited</param>
        /// <param name="helpInfo">Help information for the parameter currently selected in the dialog</param>
        public UserParameterEditDialog(IEnumerable<PropertyView> propertyViews, string helpInfo)
        {
            InitializeComponent();

            //Dynamically add controls to the dialog in accordance with the property views provided
            foreach (PropertyView propertyView in propertyViews)
            {
                // Rows are created in the order of propertyViews. The first SelectionPropertyView
                // becomes the parameter-number selector, so the sequence must contain at least
                // one, because the next statement reads its value.
                AddProperty(propertyView);
            }

            // This is captured before any selection can change, so that OnClosed can put it back
            // when the dialog is not confirmed.
            initialParameterNumber = parameterNumberProperty.Value;

            // The handler is subscribed only after all controls exist, so setting the initial
            // selection in AddProperty does not run it and write a value.
            parameterNumberComboBox.SelectionChanged += OnParameterNumberSelectionChanged;
            
            okButton.Click += OnOkButtonClick;

            Closed += OnClosed;

            // set the help indicator to indicate the presence of help information (if any)
            if (helpInfo != "")
            {
                HelpIndicator.Visibility = Visibility.Visible;
                HelpIndicator.ToolTip = helpInfo;
            }
            else
            {
                HelpIndicator.Visibility = Visibility.Collapsed;
                HelpIndicator.ToolTip = "";
            }
        }

        /// <summary>
        /// Dynamically add a control to this dialog
        /// </summary>
        /// <param name="propertyView">The property view which defines the property to be edited</param>
        private void AddProperty(PropertyView propertyView)
        {
            // add a row to this Dialog
            RowDefinition rowDefinition = new RowDefinition();
            // There is one auto-height row per property. Count - 1 below is the index of the row
            // just added, with the description in column 0 and the editor in column 1.
            rowDefinition.Height = GridLength.Auto;
            propertyGrid.RowDefinitions.Add(rowDefinition);
            
            // add text description label to this dialog
            TextBlock description = new TextBlock();
            description.VerticalAlignment = VerticalAlignment.Center;
            description.Margin = new Thickness(5);
            description.Text = propertyView.Description;
            description.SetValue(Grid.RowProperty, propertyGrid.RowDefinitions.Count - 1);            
            propertyGrid.Children.Add(description);
            
            UIElement focusReceiver = null;
            
            if (propertyView is RealPropertyView)
            {
                // control for editing an IEC floating-point constant
                TextBox textBox = new TextBox();
                textBox.Text = propertyView.Value;
                textBox.Margin = new Thickness(5);
                textBox.SetValue(Grid.RowProperty, propertyGrid.RowDefinitions.Count - 1);
                textBox.SetValue(Grid.ColumnProperty, 1);
                textBox.LostFocus += OnTextBoxLostFocus;
                textBox.KeyDown += OnTextBoxKeyDown;

                focusReceiver = textBox;
            }
            else
            {
                if (propertyView is StringPropertyView)
                {
                    // control for editing an IEC string constant
                    TextBox textBox = new TextBox();
                    textBox.Text = propertyView.Value;

                    // A zero or negative MaxStringLength leaves the box without a length limit.
                    if (propertyView.MaxStringLength > 0)
                    {
                        textBox.MaxLength = propertyView.MaxStringLength;
                    }

                    textBox.Margin = new Thickness(5);
                    textBox.SetValue(Grid.RowProperty, propertyGrid.RowDefinitions.Count - 1);
                    textBox.SetValue(Grid.ColumnProperty, 1);
                    textBox.LostFocus += OnTextBoxLostFocus;
                    textBox.KeyDown += OnTextBoxKeyDown;

                    focusReceiver = textBox;
                }
                else
                {
                    if (propertyView is SelectionPropertyView)
                    {
                        // control for selecting from a list of possible values
                        SelectionPropertyView selectionPropertyView = (SelectionPropertyView) propertyView;
                        ComboBox comboBox = new ComboBox();

                        foreach (string possibleValue in selectionPropertyView.PossibleValues)
                        {
                            comboBox.Items.Add(possibleValue);
                        }

                        if (selectionPropertyView.Value == "")
                        {
                            if (comboBox.Items.Count > 0)
                            {
                                // An empty value selects the first possible value. The property
                                // view keeps its empty value until OK commits the selection.
                                comboBox.SelectedIndex = 0;
                            }
                            else
                            {
                                // With no possible values, nothing is selected.
                                comboBox.SelectedItem = "";
                            }
                        }
                        else
                        {
                            comboBox.SelectedItem = selectionPropertyView.Value;
                        }

                        comboBox.Margin = new Thickness(5);
                        comboBox.SetValue(Grid.RowProperty, propertyGrid.RowDefinitions.Count - 1);
                        comboBox.SetValue(Grid.ColumnProperty, 1);

                        focusReceiver = comboBox;

                        // Only the first selection property is treated as the parameter number;
                        // later ones are ordinary selectors.
                        if (parameterNumberComboBox == null)
                        {
                            parameterNumberProperty = selectionPropertyView;
                            parameterNumberComboBox = comboBox;
                        }
                    }
                    else
                    {
                        // This is thrown after the row and its description have already been added
                        // to the grid.
                        throw (new System.ApplicationException("Unknown property type"));
                    }
                }
            }

            // add the control for editing this property
            propertyGrid.Children.Add(focusReceiver);
            // Every handler uses this map to find the property view behind a control, and each
            // control is a key exactly once.
            controlPropertyMap.Add(focusReceiver, propertyView);
        }

        /// <summary>
        /// Callback for parameter number selection events
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArguments">Event arguments</param>
        private void OnParameterNumberSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            // Change the property of this dialog such that it is consistent with the newly selected parameter number

            string newParameterNumber = (string)parameterNumberComboBox.SelectedItem;
            PropertyView propertyView = controlPropertyMap[parameterNumberComboBox];
            string errorTitle;

            // On rejection, the combo box keeps showing the rejected item while the property view
            // keeps its previous value.
            if (!propertyView.IsValueValid(newParameterNumber, out errorTitle))
            {
                MainWindow.ShowErrorMessage(errorTitle, Strings.incorrectValueErrorHeader);
            }
            else
            {
                // The value is written immediately, before OK, and every control is then reloaded.
                // This is the only value written while the dialog is open, which is why OnClosed
                // restores only it.
                propertyView.Value = newParameterNumber;
                ReloadPropertyValues();
            }
        }

        /// <summary>
        /// Callback for the closed events for this window
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArguments">Event arguments</param>
        private void OnClosed(object sender, System.EventArgs eventArguments)
        {
            // reset the parameter number if cancel was pressed so that the fact that the selected parameter number
            // was changed while this dialog was non-modaly opened does not get propagated to the overall diagram
            if (DialogResult != true)
            {
                // DialogResult is true only after OnOkButtonClick has committed every control.
                // Cancel or the close box leave it unset.
                parameterNumberProperty.Value = initialParameterNumber;
            }
        }

        /// <summary>
        /// Update the values of property controls to ensure that they are consistent with the current selected parameter number
        /// </summary>
        private void ReloadPropertyValues()
        {
            // reload the values of all property controls to ensure that they are consistent with the current selected
            // parameter number
            foreach (UIElement control in controlPropertyMap.Keys)
            {
                // Reloading replaces any uncommitted text typed in a text box with the property
                // view's value.
                PropertyView propertyView = controlPropertyMap[control];

                TextBox textBox = control as TextBox;

                if (textBox != null)
                {
                    textBox.Text = propertyView.Value;
                }
                else
                {
                    ComboBox comboBox = control as ComboBox;

                    if (comboBox != null)
                    {
                        comboBox.SelectedItem = propertyView.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Callback for OK button clicks
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArguments">Event arguments</param>
        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // commit all changes
            List<KeyValuePair<PropertyView, string>> newValues = new List<KeyValuePair<PropertyView, string>>();
            foreach (UIElement control in controlPropertyMap.Keys)
            {
                // This stays empty for a control that is neither a TextBox nor a ComboBox, and
                // AddProperty creates no such control.
                string newValue = "";

                TextBox textBox = control as TextBox;

                if (textBox != null)
                {
                    newValue = textBox.Text;
                }
                else
                {
                    ComboBox comboBox = control as ComboBox;

                    if (comboBox != null)
                    {
                        newValue = (string)comboBox.SelectedItem;
                    }
                }

                PropertyView propertyView = controlPropertyMap[control];
                string errorTitle;
                // Every control is validated before any value is written. When a control fails,
                // nothing is written, and the dialog stays open.
                if (!propertyView.IsValueValid(newValue, out errorTitle))
                {
                    MainWindow.ShowErrorMessage(errorTitle, Strings.incorrectValueErrorHeader);
                    return;
                }

                newValues.Add(new KeyValuePair<PropertyView, string>(propertyView, newValue));
            }

            foreach (KeyValuePair<PropertyView, string> entry in newValues)
            {
                entry.Key.Value = entry.Value;
            }

            // Setting DialogResult makes OnClosed keep the newly selected parameter number.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Callback for lost focus events for controls in this dialog
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArguments">Event arguments</param>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
        {
            TextBox textBox = sender as TextBox;
            PropertyView propertyView = controlPropertyMap[textBox];
            string errorTitle;
            // This only validates: an invalid entry is reverted, and a valid one reaches the
            // property view only on OK.
            if (!propertyView.IsValueValid(textBox.Text, out errorTitle))
            {
                MainWindow.ShowErrorMessage(errorTitle, Strings.incorrectValueErrorHeader);
                textBox.Text = propertyView.Value;
            }
        }

        /// <summary>
        /// Callback for key down events for controls in this dialog
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArguments">Event arguments</param>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            if ((eventArguments.Key == Key.Return) || (eventArguments.Key == Key.Return))
            {
                // pass the enter key on to the next control in focus order
                TextBox textBox = sender as TextBox;
                PropertyView propertyView = controlPropertyMap[textBox];
                string errorTitle;
                if (!propertyView.IsValueValid(textBox.Text, out errorTitle))
                {
                    MainWindow.ShowErrorMessage(errorTitle, Strings.incorrectValueErrorHeader);
                    textBox.Text = propertyView.Value;
                }

                // Enter validates first and then moves focus on. Leaving the box raises LostFocus,
                // which validates the same text again.
                TraversalRequest request;
                request = new TraversalRequest(FocusNavigationDirection.Next);
                (sender as TextBox)?.MoveFocus(request);
            }
        }

        #region private variables

        private readonly Dictionary<UIElement, PropertyView> controlPropertyMap = new Dictionary<UIElement, PropertyView>();
        private readonly string initialParameterNumber;
        private PropertyView parameterNumberProperty;
        private ComboBox parameterNumberComboBox;

        #endregion
    }
}

namespace Elrivia.Plc
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Elrivia.OptiToolsStudio;
    using Elrivia.OptiToolsStudio.Resources.StringResources;
    /// <summary>
    /// Interaction logic for UserParameterEditDialog.xaml
    /// </summary>
    public partial class UserParameterEditDialog : Window
    {
        /// <summary>
        /// Construct dialog for editing user parameters.
        /// </summary>
        /// <param name="propertyViews">View objects of user parameter properties to be edited.</param>
        /// <param name="helpInfo">Help displayed as tool tip on help indicator next to "OK" and "Cancel" buttons.</param>
        public UserParameterEditDialog(IEnumerable<PropertyView> propertyViews, string helpInfo)
        {
            this.InitializeComponent();
            // Rows are added in the order of the views. The first selection property becomes the
            // parameter number selector (see AddProperty).
            foreach (PropertyView propertyView in propertyViews)
            {
                this.AddProperty(propertyView);
            }
            // The initial number is remembered so OnClosed can undo the selection, which is
            // written to its view as soon as it changes. This read needs at least one selection
            // property among the views.
            this.initialParameterNumber = this.parameterNumberProperty.Value;
            // The handler is subscribed only after all controls are built, so setting the initial
            // selection in AddProperty does not run it.
            this.parameterNumberComboBox.SelectionChanged += this.OnParameterNumberSelectionChanged;
            this.okButton.Click += this.OnOkButtonClick;
            this.Closed += this.OnClosed;

            if (helpInfo != "")
            {
                this.HelpIndicator.Visibility = Visibility.Visible;
                this.HelpIndicator.ToolTip = helpInfo;
            }
            else
            {
                this.HelpIndicator.Visibility = Visibility.Collapsed;
                this.HelpIndicator.ToolTip = "";
            }
        }

        /// <summary>
        /// Add a user parameter property to the grid.
        /// </summary>
        /// <param name="propertyView">View object of user parameter property to be added.</param>
        private void AddProperty(PropertyView propertyView)
        {
            RowDefinition rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            this.propertyGrid.RowDefinitions.Add(rowDefinition);
            TextBlock textBlock = new TextBlock();
            textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            textBlock.Margin = new Thickness(5);
            textBlock.Text = propertyView.Description;
            // The new row is the last one, at index Count - 1. Its label goes in column 0 and its
            // edit control in column 1.
            textBlock.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
            this.propertyGrid.Children.Add(textBlock);
            UIElement editControl = null;

            if (propertyView is RealPropertyView)
            {
                TextBox editBox = new TextBox();
                editBox.Text = propertyView.Value;
                editBox.Margin = new Thickness(5);
                editBox.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
                editBox.SetValue(Grid.ColumnProperty, 1);
                editBox.LostFocus += this.OnTextBoxLostFocus;
                editBox.KeyDown += this.OnTextBoxKeyDown;
                editControl = editBox;
            }
            else if (propertyView is StringPropertyView)
            {
                TextBox editBox = new TextBox();
                editBox.Text = propertyView.Value;
                // A limit of zero or less leaves the box without a length limit.
                if (propertyView.MaxStringLength > 0)
                {
                    editBox.MaxLength = propertyView.MaxStringLength;
                }
                editBox.Margin = new Thickness(5);
                editBox.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
                editBox.SetValue(Grid.ColumnProperty, 1);
                editBox.LostFocus += this.OnTextBoxLostFocus;
                editBox.KeyDown += this.OnTextBoxKeyDown;
                editControl = editBox;
            }
            else if (propertyView is SelectionPropertyView)
            {
                SelectionPropertyView selectionPropertyView = (SelectionPropertyView)propertyView;
                ComboBox comboBox = new ComboBox();
                foreach (string possibleValue in selectionPropertyView.PossibleValues)
                {
                    comboBox.Items.Add(possibleValue);
                }
                // An empty value selects the first option. With no options, nothing matches and no
                // item is selected.
                if (selectionPropertyView.Value == "")
                {
                    if (comboBox.Items.Count > 0)
                    {
                        comboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        comboBox.SelectedItem = "";
                    }
                }
                else
                {
                    comboBox.SelectedItem = selectionPropertyView.Value;
                }
                comboBox.Margin = new Thickness(5);
                comboBox.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
                comboBox.SetValue(Grid.ColumnProperty, 1);
                editControl = comboBox;
                // Only the first selection property is taken as the parameter number; later ones
                // are ordinary selections.
                if (this.parameterNumberComboBox == null)
                {
                    this.parameterNumberProperty = selectionPropertyView;
                    this.parameterNumberComboBox = comboBox;
                }
            }
            else
            {
                // Only real, string and selection views can be edited here; any other type stops
                // construction of the dialog.
                throw new ApplicationException("Unknown property type");
            }
            this.propertyGrid.Children.Add(editControl);
            // Controls are keys by reference, one per view, so each handler finds its view from
            // the sender.
            controlPropertyMap.Add(editControl, propertyView);
        }

        /// <summary>
        /// Event to be called when the combo box with th parameter number selection changes.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="eventArguments">Event arguments.</param>
        private void OnParameterNumberSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            // Unlike the other fields, the parameter number is written to its view immediately.
            // All controls are then refreshed so they show the views' values after the change.
            string parameterNumber = (string)this.parameterNumberComboBox.SelectedItem;
            PropertyView property = this.controlPropertyMap[this.parameterNumberComboBox];
            string errorText;
            if (!property.IsValueValid(parameterNumber, out errorText))
            {
                MainWindow.ShowErrorMessage(errorText, Strings.incorrectValueErrorHeader, null);
                return;
            }
            property.Value = parameterNumber;
            this.ReloadPropertyValues();
        }

        /// <summary>
        /// Event to be called when the dialog is closed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="eventArguments">Event arguments.</param>
        private void OnClosed(object sender, EventArgs eventArguments)
        {
            // DialogResult is true only after OK; it is null or false after Cancel or closing the
            // window. In those other cases the parameter number chosen during the dialog is put
            // back.
            if (!(this.DialogResult == true))
            {
                this.parameterNumberProperty.Value = this.initialParameterNumber;
            }
        }

        /// <summary>
        /// Reload all property values in dialog.
        /// </summary>
        private void ReloadPropertyValues()
        {
            // Any unconfirmed text in the boxes is replaced with the views' current values.
            foreach (UIElement editControl in this.controlPropertyMap.Keys)
            {
                PropertyView propertyView = this.controlPropertyMap[editControl];
                TextBox textBox = editControl as TextBox;
                if (textBox != null)
                {
                    textBox.Text = propertyView.Value;
                }
                else
                {
                    ComboBox comboBox = editControl as ComboBox;
                    if (comboBox != null)
                    {
                        comboBox.SelectedItem = propertyView.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Event to be called when the ok button is clicked.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="eventArguments">Event arguments.</param>
        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            // Every value is validated before any is stored. On the first invalid one the dialog
            // stays open, and nothing is stored.
            List<KeyValuePair<PropertyView, string>> newValues = new List<KeyValuePair<PropertyView, string>>();
            foreach (UIElement editControl in this.controlPropertyMap.Keys)
            {
                string newValue = "";
                TextBox textBox = editControl as TextBox;
                if (textBox != null)
                {
                    newValue = textBox.Text;
                }
                else
                {
                    ComboBox comboBox = editControl as ComboBox;
                    if (comboBox != null)
                    {
                        newValue = (string)comboBox.SelectedItem;
                    }
                }
                PropertyView property = this.controlPropertyMap[editControl];
                string errorText;
                if (!property.IsValueValid(newValue, out errorText))
                {
                    MainWindow.ShowErrorMessage(errorText, Strings.incorrectValueErrorHeader, null);
                    return;
                }
                newValues.Add(new KeyValuePair<PropertyView, string>(property, newValue));
            }
            foreach (KeyValuePair<PropertyView, string> entry in newValues)
            {
                entry.Key.Value = entry.Value;
            }
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Event to be called when a text box loses the focus.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="eventArguments">Event arguments.</param>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
        {
            // Invalid text is replaced by the stored value. Valid text is only checked here; it is
            // stored when OK is clicked.
            TextBox textBox = sender as TextBox;
            PropertyView property = this.controlPropertyMap[textBox];
            string errorText;
            if (property.IsValueValid(textBox.Text, out errorText))
            {
                return;
            }
            MainWindow.ShowErrorMessage(errorText, Strings.incorrectValueErrorHeader, null);
            textBox.Text = property.Value;
        }

        /// <summary>
        /// Event to be called when a key is pressed in a text box.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="eventArguments">Event arguments.</param>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs eventArguments)
        {
            if (eventArguments.Key == Key.Return || eventArguments.Key == Key.Return)
            {
                TextBox textBox = sender as TextBox;
                PropertyView property = this.controlPropertyMap[textBox];
                string errorText;
                // Enter applies the same check as losing focus, then moves focus on to the next
                // control.
                if (!property.IsValueValid(textBox.Text, out errorText))
                {
                    MainWindow.ShowErrorMessage(errorText, Strings.incorrectValueErrorHeader, null);
                    textBox.Text = property.Value;
                }
                TraversalRequest focusTraversalRequest = new TraversalRequest(FocusNavigationDirection.Next);
                (sender as TextBox)?.MoveFocus(focusTraversalRequest);
            }
        }

        /// <summary>
        /// Parameter number when dialog was constructed.
        /// </summary>
        private readonly string initialParameterNumber;

        /// <summary>
        /// Combo box for selecting parameter number.
        /// </summary>
        private ComboBox parameterNumberComboBox;

        /// <summary>
        /// User parameter number for selecting parameter number.
        /// </summary>
        private PropertyView parameterNumberProperty;

        /// <summary>
        /// Map of editing controls to parameter views.
        /// </summary>
        private readonly Dictionary<UIElement, PropertyView> controlPropertyMap = new Dictionary<UIElement, PropertyView>();
    }
}

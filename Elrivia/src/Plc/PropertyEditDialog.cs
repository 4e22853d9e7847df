using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Elrivia.Plc
{
	/// <summary>
	/// Dialog for editing object properties.
	/// </summary>
	public partial class PropertyEditDialog : System.Windows.Window
	{
		#region constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyEditDialog(IEnumerable<PropertyView> propertyViews, IEnumerable<ConnectorView> connectorViews, int id, string helpInfo)
		{
			// Resolves the named XAML elements (propertyGrid, okButton, HelpIndicator), so it must
			// run before any row is added or any handler is attached.
			InitializeComponent();
			this.blockID = id;

			// Connectors are added before properties, so the connector combo boxes take the top
			// rows of the grid and property rows follow below them.
			foreach (ConnectorView connectorView in connectorViews)
			{
				this.AddConnector(connectorView);
			}

			foreach (PropertyView propertyView in propertyViews)
			{
				this.AddProperty(propertyView);
			}

			//set focus to the first text box
			foreach(UIElement uiElement in this.controlPropertyMap.Keys)
			{
				if(uiElement is TextBox)
				{
					TextBox textBox = (TextBox)uiElement;
					//give the text box focus and select the content
					textBox.Focus();
					textBox.SelectAll();

					break;
				}
			}

			this.okButton.Click += this.OnOkButtonClick;

			// An empty help string hides the indicator with Hidden rather than Collapsed, so its
			// space in the layout stays reserved.
			if (helpInfo != "")
			{
				this.HelpIndicator.Visibility = Visibility.Visible;
				this.HelpIndicator.ToolTip = helpInfo;
			}
			else
			{
				this.HelpIndicator.Visibility = Visibility.Hidden;
				this.HelpIndicator.ToolTip = "";
			}
		}

		#endregion constructors

		#region methods

		/// <summary>
		/// Add an connector view.
		/// </summary>
		private void AddConnector(ConnectorView connectorView)
		{
			//create a new row in the grid
			RowDefinition rowDefinition = new RowDefinition();
			rowDefinition.Height = GridLength.Auto;
			this.propertyGrid.RowDefinitions.Add(rowDefinition);

			//get the correct string from the resource file depending on the direction of the connector
			string label = "";
			if (connectorView.Direction == SignalDirection.Input)
			{
				label = Strings.plcConnectorInputSelectionLabel;
			}
			else
			{
				label = Strings.plcConnectorOutputSelectionLabel;
			}

			//create and add connector direction text box
			TextBlock labelTextBlock = new TextBlock();
			labelTextBlock.VerticalAlignment = VerticalAlignment.Center;
			labelTextBlock.Margin = new Thickness(5);
			labelTextBlock.Text = label;
			// Each new row is the last one in the grid, so Count - 1 is its index; the label sits
			// in column 0 by default.
			labelTextBlock.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
			this.propertyGrid.Children.Add(labelTextBlock);

			//create and add connector value combo box
			ComboBox comboBox = new ComboBox();
			// Lists every count from Min to Max inclusive, e.g. Min 2 and Max 4 give 2, 3 and 4;
			// with Min greater than Max the list stays empty.
			for (int i = connectorView.MinConnectionPoints; i <= connectorView.MaxConnectionPoints; i++)
			{
				comboBox.Items.Add(i);
			}

			// Items are boxed ints, so the selection matches only when ConnectionPointCount equals
			// one of them; otherwise nothing is selected.
			comboBox.SelectedItem = connectorView.ConnectionPointCount;
			comboBox.Margin = new Thickness(5);
			comboBox.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
			comboBox.SetValue(Grid.ColumnProperty, 1);
			this.propertyGrid.Children.Add(comboBox);

			//register the control to connector pair for later edits
			this.controlConnectorMap.Add(comboBox, connectorView);
		}

		/// <summary>
		/// Add a property view.
		/// </summary>
		private void AddProperty(PropertyView propertyView)
		{
			//create a new row in the grid
			RowDefinition rowDefinition = new RowDefinition();
			rowDefinition.Height = GridLength.Auto;
			this.propertyGrid.RowDefinitions.Add(rowDefinition);

			//create and add description text box
			TextBlock descriptionTextBlock = new TextBlock();
			descriptionTextBlock.VerticalAlignment = VerticalAlignment.Center;
			descriptionTextBlock.Margin = new Thickness(5);
			descriptionTextBlock.Text = propertyView.Description;
			descriptionTextBlock.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
			this.propertyGrid.Children.Add(descriptionTextBlock);

			//create and add value control
			if (propertyView is RealPropertyView)
			{
				TextBox textBox = new TextBox();

				// The stored value is an integer scaled by 10^DecimalValue, e.g. "1234" with
				// DecimalValue 2 is shown as 12.34.
				double value = Convert.ToDouble(propertyView.Value)
					/ Math.Pow(10, propertyView.DecimalValue);
				string valueString;

				//only for the constant property
				if (propertyView.Name == "Constant")
				{
					if (propertyView.HexValue)
					{
						// The cast to UInt16 drops any fraction and keeps only 16 bits, so the
						// field always shows exactly four hex digits, e.g. 255 becomes "0x00FF".
						valueString = "0x" + (((UInt16)value) & 0xFFFF).ToString("X4");
					}
					else
					{
						// The number of fixed decimals follows DecimalValue, e.g. "F2" shows 12.3
						// as "12.30".
						string formatDescriptor = "F" + Convert.ToInt16(propertyView.DecimalValue);
						valueString = value.ToString(formatDescriptor);
					}

				}
				else
				{
					valueString = value.ToString();
				}

				textBox.Text = valueString;

				textBox.Margin = new Thickness(5);
				textBox.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
				textBox.SetValue(Grid.ColumnProperty, 1);
				textBox.LostFocus += this.OnTextBoxLostFocus;
				textBox.KeyDown += this.OnTextBoxKeyDown;
				this.propertyGrid.Children.Add(textBox);

				//register the control to property pair for later edits
				this.controlPropertyMap.Add(textBox, propertyView);
			}
			else if (propertyView is StringPropertyView)
			{
				TextBox textBox = new TextBox();
				textBox.Text = propertyView.Value;
				if (propertyView.MaxStringLength > 0)
				{
					textBox.MaxLength = propertyView.MaxStringLength;
				}
				textBox.Margin = new Thickness(5);
				textBox.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
				textBox.SetValue(Grid.ColumnProperty, 1);
				textBox.LostFocus += this.OnTextBoxLostFocus;
				textBox.KeyDown += this.OnTextBoxKeyDown;

				this.propertyGrid.Children.Add(textBox);

				//register the control to property pair for later edits
				this.controlPropertyMap.Add(textBox, propertyView);
			}
			else if (propertyView is SelectionPropertyView)
			{
				ComboBox comboBox = new ComboBox();

				List<String> possibleValues = new List<string>();
				foreach (string possibleValue in (propertyView as SelectionPropertyView).PossibleValues)
				{
					possibleValues.Add(possibleValue);
				}
				// Only blocks 252 to 255 show their choices in sorted order; every other block
				// keeps the order given by PossibleValues.
				if (blockID >= 252 && blockID <= 255)
				{
					possibleValues.Sort();
				}
				foreach (string possibleValue in possibleValues)
				{
					comboBox.Items.Add(possibleValue);
				}
				
				// An empty value selects the first choice, so the combo box never starts blank
				// when it has items.
				if (propertyView.Value == "")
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
					// When Value is not among the items, nothing is selected and the OK handler
					// later reads a null item.
					comboBox.SelectedItem = propertyView.Value;
				}
				comboBox.Margin = new Thickness(5);
				comboBox.SetValue(Grid.RowProperty, this.propertyGrid.RowDefinitions.Count - 1);
				comboBox.SetValue(Grid.ColumnProperty, 1);
				this.propertyGrid.Children.Add(comboBox);

				//register the control to property pair for later edits
				this.controlPropertyMap.Add(comboBox, propertyView);
			}
			else
			{
				throw new ApplicationException("Unknown property type");
			}
		}

		/// <summary>
		/// Called when the OK button is clicked.
		/// </summary>
		private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
		{
			int chosenDecimalPlace = 0;
			bool chosenIsHex = false;
			// Block 91 checks its limit ranges across all fields before any property is written,
			// so a failure leaves every property unchanged.
			if (this.blockID == 91 && !this.IsBlock91PropertyValid(this.controlPropertyMap))
				return;
			//check and update all property members
			foreach (UIElement uiElement in this.controlPropertyMap.Keys)
			{
				string newValue = "";
				if (uiElement is TextBox)
				{
					newValue = (uiElement as TextBox).Text;
				}
				else if (uiElement is ComboBox)
				{
					newValue = (string)(uiElement as ComboBox).SelectedItem;
				}

				PropertyView propertyView = this.controlPropertyMap[uiElement];

				// CheckConstantValue turns the typed text into the stored scaled string and also
				// sets the decimal place and hex flag written back below.
				if (propertyView.Name == "Constant")
				{
					if (!this.CheckConstantValue(newValue, out newValue, out chosenDecimalPlace, out chosenIsHex))
					{
						return;
					}
				}

				string errorString = "";
				if (!propertyView.IsValueValid(newValue, out errorString))
				{
					MainWindow.ShowErrorMessage(errorString, Strings.incorrectValueErrorHeader);
					return;
				}

				// chosenDecimalPlace and chosenIsHex change only while the Constant row is
				// handled, so they are written back only to the Constant property.
				if (propertyView.Name == "Constant")
				{
					propertyView.HexValue = chosenIsHex;
				}
				// For block 251, once the constant is hex the combo box value is stored as "0"
				// instead of the selected item.
				if (chosenIsHex && uiElement is ComboBox && this.blockID == 251)
				{
                    newValue = "0";
				}
				propertyView.Value = newValue;
				if (propertyView.Name == "Constant")
				{
					propertyView.DecimalValue = chosenDecimalPlace;
				}
			}

			//update all connectors
			foreach (ComboBox comboBox in this.controlConnectorMap.Keys)
			{
				// The unboxing cast needs a selected item; an empty connector list leaves
				// SelectedItem null and this line throws.
				this.controlConnectorMap[comboBox].ConnectionPointCount = (int)comboBox.SelectedItem;
			}

			//the dialog result is true as all properties are correctly set
			this.DialogResult = true;

			//close the dialog
			this.Close();
		}

		/// <summary>
		/// Returns false and leaves value empty when parsing fails. Hex input needs the exact
		/// lowercase "0x" prefix and must fit 0 to FFFF.
		/// </summary>
		private bool CheckConstantValue(string input, out string value, out int decimalPlace, out bool isHex)
		{
			// Check whether signal value is decimal or hex constant.
			// assigned data below to output parameters
			//          value      - scaled value as string
			//          decimalPlace-decimal place the value of signal entered
			//          isHex      - true if new value have hex format
			//          result     - true for OK, false in case of value mistake

			value = "";
			decimalPlace = 0;
			isHex = false;
			double shiftedNumber = 0;

			// The decimal place is the SelectedIndex of the last combo box in the map, so this
			// assumes the index of that box equals the number of decimals.
			foreach (System.Windows.UIElement uiElement in this.controlPropertyMap.Keys)
			{
				if (uiElement is ComboBox)
				{
					decimalPlace = (uiElement as ComboBox).SelectedIndex;
				}
			}

			if (input.StartsWith("0x"))
			{
				decimalPlace = 0;

				UInt16 hexValue = 0;
				if (!UInt16.TryParse(input.Remove(0, 2), System.Globalization.NumberStyles.HexNumber, null,
						out hexValue))
				{
					MainWindow.ShowErrorMessage(Strings.plcConstantInputWrong,
						Strings.incorrectValueErrorHeader);
					return false;
				}

				shiftedNumber = hexValue;
				isHex = true;
			}
			else
			{
				double constantValue = 0;
				// A decimal parse failure returns false without showing a message, unlike the hex
				// branch.
				if (!double.TryParse(input, out constantValue))
				{
					return false;
				}

				// The input is rounded and then scaled to an integer, e.g. "3.14159" with 2
				// decimals gives 314.00.
				shiftedNumber = Math.Round(Convert.ToDouble(input), decimalPlace)
						* Math.Pow(10, decimalPlace);
			}

			if (isHex)
			{
				value = shiftedNumber.ToString();
			}
			else
			{
				string formatDescriptor = "F" + Convert.ToInt16(decimalPlace);
				value = shiftedNumber.ToString(formatDescriptor);
			}
			return true;
		}

        /// <summary>
        /// A limit that no field supplies stays 0, so a missing upper/lower pair fails the
        /// upper-greater-than-lower check.
        /// </summary>
        private bool IsBlock91PropertyValid(Dictionary<System.Windows.UIElement, PropertyView> properties)
        {
            bool result = true;

            int inputUpper = 0;
            int inputLower = 0;
            int outputUpper = 0;
            int outputLower = 0;
            bool signed = true;

            foreach (System.Windows.UIElement uiElement in properties.Keys)
            {
                string newValue = "";
                if (uiElement is TextBox)
                {
                    newValue = (uiElement as TextBox).Text;
                }
                else if (uiElement is ComboBox)
                {
                    newValue = (string)(uiElement as ComboBox).SelectedItem;
                }

                PropertyView propertyView = properties[uiElement];
                string errorString = "";
                if (!propertyView.IsValueValid(newValue, out errorString))
                {
                    MainWindow.ShowErrorMessage(errorString, Strings.incorrectValueErrorHeader);
                    return false;
                }

                if (propertyView.Name == "InputUpperLimit")
                {
                    // IsValueValid has already accepted this text, but Convert.ToInt32 still
                    // throws on text that is not a whole number.
                    inputUpper = Convert.ToInt32(newValue);
                }
                else if (propertyView.Name == "InputLowerLimit")
                {
                    inputLower = Convert.ToInt32(newValue);
                }
                else if (propertyView.Name == "OutputUpperLimit")
                {
                    outputUpper = Convert.ToInt32(newValue);
                }
                else if (propertyView.Name == "OutputLowerLimit")
                {
                    outputLower = Convert.ToInt32(newValue);
                }
                else if (propertyView.Name == "Sign")
                {
                    if (newValue == Strings.signedLabel)
                    {
                        signed = true;
                    }
                    else
                    {
                        signed = false;
                    }
                }
            }
            // Both ranges must be strictly ascending; equal limits are rejected.
            if (inputUpper <= inputLower || outputUpper <= outputLower)
            {
                MainWindow.ShowErrorMessage(Strings.plcUpperLessThanLowerLimit, Strings.incorrectValueErrorHeader);
                return false;
            }

            // Unsigned limits must lie in 0..65535 and signed limits in -32768..32767, the 16-bit
            // ranges.
            if (!signed)
            {
                if (inputUpper < 0 || inputLower < 0 || outputUpper < 0 || outputLower < 0 || inputUpper > 65535 || inputLower > 65535 || outputUpper > 65535 || outputLower > 65535)
                {
                    MainWindow.ShowErrorMessage(string.Format(Strings.plcInvalidValueLabel, 0, 65535), Strings.plcInvalidValueHeader);
                    return false;
                }
            }

            if(signed)
            {
                if (inputUpper < -32768 || inputLower < -32768 || outputUpper < -32768 || outputLower < -32768 || inputUpper > 32767 || inputLower > 32767 || outputUpper > 32767 || outputLower > 32767)
                {
                    MainWindow.ShowErrorMessage(string.Format(Strings.plcInvalidValueLabel, -32768, 32767), Strings.plcInvalidValueHeader);
                    return false;
                }

            }

            
            return result;
        }

		/// <summary>
		/// Called when a text box is unfocused.
		/// </summary>
		private void OnTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
		{
			TextBox textBox = sender as TextBox;
			PropertyView propertyView = this.controlPropertyMap[textBox];
			string errorString = "";

			string proposedValue = textBox.Text;

			int numberInfo = 0;
			bool hexInfo = false;

			// Constant text is compared in its stored scaled form, matching what the OK handler
			// writes.
			if (propertyView.Name == "Constant")
			{
				// Check that chosen signal value is correct
				if (!this.CheckConstantValue(proposedValue, out proposedValue, out numberInfo,
					out hexInfo))
				{
					// A failed constant check leaves the invalid text in the box; only the OK
					// handler blocks it.
					return;
				}
			}

			if (!propertyView.IsValueValid(proposedValue, out errorString))
			{
				MainWindow.ShowErrorMessage(errorString, Strings.incorrectValueErrorHeader);
				// Restores the last accepted stored value; a real property is shown scaled by
				// its decimal place.
				textBox.Text = propertyView is RealPropertyView
					? (Convert.ToDouble(propertyView.Value) / Math.Pow(10, propertyView.DecimalValue)).ToString()
					: propertyView.Value;
			}
		}

		/// <summary>
		/// Called when a key is pressed inside a text box.
		/// </summary>
		private void OnTextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs eventArguments)
		{
			// Change to potentially faulty value entered.
			if (eventArguments.Key != System.Windows.Input.Key.Return)
			{
				return;
			}

			TextBox textBox = sender as TextBox;
			PropertyView propertyView = this.controlPropertyMap[textBox];
			string errorString = "";
			string proposedValue = textBox.Text;

			int numberInfo = 0;
			bool hexInfo = false;

			if (propertyView.Name == "Constant")
			{
				// Check that chosen signal value is correct
				if (!this.CheckConstantValue(proposedValue, out proposedValue, out numberInfo,
					out hexInfo))
				{
					return;
				}
			}

			if (!propertyView.IsValueValid(proposedValue, out errorString))
			{
				MainWindow.ShowErrorMessage(errorString, Strings.incorrectValueErrorHeader);
				textBox.Text = propertyView is RealPropertyView
					? (Convert.ToDouble(propertyView.Value) / Math.Pow(10, propertyView.DecimalValue)).ToString()
					: propertyView.Value;
			}

			// Move the focus to the next control after correcting the value.
			var tRequeset =
				new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
			(sender as TextBox)?.MoveFocus(tRequeset);
		}

		#endregion methods

		#region private fields

		/// <summary>
		/// The number of the block this Property Dialog is for
		/// </summary>
		private readonly int blockID;

		/// <summary>
		/// Dictionary that matches one control with one connector.
		/// </summary>
		private readonly Dictionary<ComboBox, ConnectorView> controlConnectorMap =
						 new Dictionary<ComboBox, ConnectorView>();

		/// <summary>
		/// Dictionary that matches one control with one property.
		/// </summary>
		private readonly Dictionary<UIElement, PropertyView> controlPropertyMap =
						 new Dictionary<UIElement, PropertyView>();

		#endregion private fields
	}
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrivia.Plc
{
/// <summary>
/// A control representing a named slider.
/// </summary>
public partial class LabeledSliderControl : UserControl
{
	private double currentValue;
	private int decimalPlaces;
	private double maximum;
	private double minimum;

	/// <summary>
	/// A new LabeledSliderControl. The values of the slider is assumed to range from -100 to 100 initially but may be 
	/// changed after creating the instance.
	/// </summary>
	public LabeledSliderControl()
	{
		InitializeComponent();

		// Minimum, Maximum and Value are set here while DecimalPlaces is still 0, so labels show
		// whole numbers until DecimalPlaces is set.
		Minimum = -100;
		Maximum = 100;
		Value = 0;

		valueTextBlock.MouseLeftButtonUp += new MouseButtonEventHandler(OnValueTextBlockMouseUp);
		valueTextBox.LostFocus += new RoutedEventHandler(OnValueTextBoxLostFocus);
		valueTextBox.GotFocus += new RoutedEventHandler(OnValueTextBoxGotFocus);
		valueTextBox.KeyUp += new KeyEventHandler(OnValueTextBoxKeyUp);
		slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnSliderValueChanged);
	}

	/// <summary>
	/// Gets or sets the minimum value of the slider.
	/// </summary>
	public double Minimum
	{
		set
		{
			minimum = value;
			slider.Minimum = minimum;
			minimumTextBlock.Text = minimum.ToString("F" + DecimalPlaces);
		}
		get
		{
			return minimum;
		}
	}

	/// <summary>
	/// Gets or sets the maximum value of the slider.
	/// </summary>
	public double Maximum
	{
		set
		{
			maximum = value;
			slider.Maximum = maximum;
			maximumTextBlock.Text = maximum.ToString("F" + DecimalPlaces);
		}
		get
		{
			return maximum;
		}
	}

	/// <summary>
	/// Gets or sets the number of decimal places that should be displayed.
	/// </summary>
	public int DecimalPlaces
	{
		set
		{
			decimalPlaces = value;
			// SmallChange is one unit of the last shown digit, for example 2 decimal places give
			// 0.01.
			slider.SmallChange = 1 / Math.Pow(10, decimalPlaces);
			minimumTextBlock.Text = minimum.ToString("F" + DecimalPlaces);
			maximumTextBlock.Text = maximum.ToString("F" + DecimalPlaces);
			valueTextBlock.Text = currentValue.ToString("F" + DecimalPlaces);
		}
		get
		{
			return decimalPlaces;
		}
	}

	/// <summary>
	/// Gets or sets the current value of the slider. On setting the slider position changes accordingly.
	/// </summary>
	public double Value
	{
		set
		{
			// The value is rounded to the displayed precision, so 1.236 with 2 places becomes
			// 1.24.
			currentValue = Math.Round(value, DecimalPlaces);
			// Setting slider.Value raises OnSliderValueChanged, which raises ValueChanged even
			// though the value was set from code.
			slider.Value = currentValue;
			valueTextBlock.Text = currentValue.ToString("F" + DecimalPlaces);
		}
		get
		{
			return currentValue;
		}
	}

	/// <summary>
	/// A delegate for the value changed event.
	/// </summary>
	/// <see cref="ValueChanged"/>
	public delegate void ValueChangedEventHandler(LabeledSliderControl control, double value);
	/// <summary>
	/// An event that is triggered once the value of the slider has changed.
	/// </summary>
	public event ValueChangedEventHandler ValueChanged;

	/// <summary>
	/// Changes the current value and invokes the ValueChanged event.
	/// </summary>
	/// <param name="newValue">The new value.</param>
	private void ChangeCurrentValue(double newValue)
	{
		currentValue = Math.Round(newValue, DecimalPlaces);
		// When slider.Value really changes, this assignment triggers OnSliderValueChanged again,
		// which runs this method a second time; ValueChanged can fire twice for one change.
		slider.Value = currentValue;
		valueTextBlock.Text = currentValue.ToString("F" + DecimalPlaces);
		
		if(ValueChanged != null)
		{
			ValueChanged(this, currentValue);
		}
	}

	private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> eventArguments)
	{
		ChangeCurrentValue(slider.Value);
	}
	
	private void OnValueTextBlockMouseUp(object sender, MouseButtonEventArgs eventArguments)
	{
		// The text box is put in place of the label so the user can type a value.
		valueTextBox.Text = valueTextBlock.Text;
		valueTextBox.Visibility = System.Windows.Visibility.Visible;
		valueTextBox.IsEnabled = true;
		valueTextBlock.Visibility = System.Windows.Visibility.Hidden;
		valueTextBlock.IsEnabled = false;
		valueTextBox.Focus();
	}

	private void OnValueTextBoxGotFocus(object sender, RoutedEventArgs eventArguments)
	{
		valueTextBox.Focus();
		valueTextBox.SelectAll();
	}

	private void OnValueTextBoxLostFocus(object sender, RoutedEventArgs eventArguments)
	{
		double newValue;
		// User input may be anything
		try
		{
			newValue = Convert.ToDouble(valueTextBox.Text);
		}
		catch(Exception)
		{
			// Unparsable text becomes 0 and is then clamped, so with a range of 10 to 100 it ends
			// as 10.
			newValue = 0;
		}

		// The range is clamped by hand because the parsed value has not passed through the slider.
		if(newValue < minimum)
		{
			newValue = minimum;
		}
		if(newValue > maximum)
		{
			newValue = maximum;
		}

		ChangeCurrentValue(newValue);
		valueTextBox.Visibility = System.Windows.Visibility.Hidden;
		valueTextBox.IsEnabled = false;
		valueTextBlock.Visibility = System.Windows.Visibility.Visible;
		valueTextBlock.IsEnabled = true;
	}

	private void OnValueTextBoxKeyUp(object sender, KeyEventArgs eventArguments)
	{
		if(eventArguments.Key == Key.Return)
		{
			// Moving focus to the slider triggers LostFocus on the text box, which commits the
			// typed value.
			slider.Focus();
		}
	}
}
}

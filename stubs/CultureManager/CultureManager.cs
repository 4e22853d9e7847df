// Stand-in for CultureManager, the static holder of a WPF localization library that is not
// served. The program sets its string resources' culture itself; this sets the UI culture of
// the calling thread and re-applies the XAML labels taken with the library's markup extension
// (LocalizedExtension.cs), so the open windows follow a language change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;

public static class CultureManager
{
    private static readonly List<LabelEntry> labels = new List<LabelEntry>();

    public static CultureInfo UICulture
    {
        get
        {
            return Thread.CurrentThread.CurrentUICulture;
        }

        set
        {
            Thread.CurrentThread.CurrentUICulture = value;
            Relabel();
        }
    }

    /// <summary>
    /// Keeps the target of a label taken from the static string property source; the target is
    /// held weakly, so a closed window's labels go with it.
    /// </summary>
    internal static void Register(DependencyObject target, DependencyProperty property, PropertyInfo source, object value)
    {
        labels.Add(new LabelEntry { Target = new WeakReference<DependencyObject>(target), Property = property, Source = source, Value = value });
    }

    /// <summary>
    /// Reads each label's source again, which now answers in the new culture. A label whose
    /// value the code has since replaced is left to the code.
    /// </summary>
    private static void Relabel()
    {
        for (int i = labels.Count - 1; i >= 0; i--)
        {
            LabelEntry label = labels[i];
            if (!label.Target.TryGetTarget(out DependencyObject target))
            {
                labels.RemoveAt(i);
            }
            else if (Equals(target.GetValue(label.Property), label.Value))
            {
                label.Value = label.Source.GetValue(null);
                target.SetValue(label.Property, label.Value);
            }
        }
    }

    private sealed class LabelEntry
    {
        internal WeakReference<DependencyObject> Target;
        internal DependencyProperty Property;
        internal PropertyInfo Source;
        internal object Value;
    }
}

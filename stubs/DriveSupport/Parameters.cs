// Stand-in for the maker's drive-communication library (DriveSupport): drive parameters, kept in
// memory. A value is held as an integer (InternalValue); range parameters scale it by their
// decimal places, list parameters index their option texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DriveSupport
{
   public class ParameterGroup
   {
      public int GroupNumber { get; set; }
      public string GroupName { get; set; }
      public string GroupIndexName { get; set; }
      public bool ShowVisibleColumn { get; set; } = true;
      public List<Parameter> Parameters { get; } = new List<Parameter>();
   }

   public class Parameter
   {
      public event EventHandler ParameterDataChanged;

      public ParameterGroup OwningGroup { get; set; }
      public int ParamNum { get; set; }
      public string AlterParamNumber { get; set; } = "";
      public string ShortDescription { get; set; }
      public string LongDescription { get; set; } = "";
      public bool IsReadOnly { get; set; }
      public bool IsLocked { get; set; }
      public string LockedMessage { get; set; } = "";
      public bool IsEditableInConnectMode { get; set; }
      public bool NoCtrlModeChangeInConnectMode { get; set; }
      public bool IsPLCParam { get; set; }
      public bool ShowPLCParam { get; set; }
      public bool IsHidden { get; set; }
      public bool IsVisible { get; set; } = true;
      public bool IsVisibleControlEnabled { get; set; }
      public bool RealTimeUpdate { get; set; }
      public bool CanCopyParam { get; set; } = true;
      public bool HasEdited { get; set; }
      public bool SameAsSource { get; set; }
      public bool HighlightCopiedParam { get; set; }
      public bool ParamEditing { get; set; }

      internal int DefaultInternalValue { get; set; }
      internal int UserDefaultInternalValue { get; set; }

      private int internalValue;

      public int InternalValue
      {
         get { return internalValue; }
         set
         {
            internalValue = value;
            ParameterDataChanged?.Invoke(this, EventArgs.Empty);
         }
      }

      public void SetToDefault()
      {
         InternalValue = DefaultInternalValue;
      }
   }

   public class RangeParameter : Parameter
   {
      public string Units { get; set; } = "";
      internal int Minimum { get; set; }
      internal int Maximum { get; set; }
      internal int DecimalPlaces { get; set; }
      public bool ShowAuto { get; set; }

      private string Format(int value)
      {
         return (value / Math.Pow(10, DecimalPlaces)).ToString("F" + DecimalPlaces, CultureInfo.InvariantCulture);
      }

      public string GetDisplayCurrent() => Format(InternalValue);

      public string GetDisplayDef() => Format(DefaultInternalValue);

      public string GetDisplayUserDef() => Format(UserDefaultInternalValue);

      public string GetDisplayRange() => Format(Minimum) + " - " + Format(Maximum);

      /// <summary>
      /// Takes a value as the user typed it; a value that is no number or lies out of range is
      /// refused with an ApplicationException, as the program's editors expect.
      /// </summary>
      public void SetDisplayCurrent(string text)
      {
         double value;
         if (!double.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
         {
            throw new ApplicationException("'" + text + "' is not a number.");
         }
         var scaled = (int)Math.Round(value * Math.Pow(10, DecimalPlaces));
         if (scaled < Minimum || scaled > Maximum)
         {
            throw new ApplicationException("The value must lie in the range " + GetDisplayRange() + " " + Units + ".");
         }
         InternalValue = scaled;
      }
   }

   public class ListParameter : Parameter
   {
      internal List<string> Options { get; } = new List<string>();

      private string Text(int value) => value >= 0 && value < Options.Count ? Options[value] : value.ToString(CultureInfo.InvariantCulture);

      public string DisplayValue => Text(InternalValue);

      public string DefaultValue => Text(DefaultInternalValue);

      public string UserDefaultDisplayValue => Text(UserDefaultInternalValue);

      public int UserDefaultValue => UserDefaultInternalValue;

      public IEnumerable<string> GetOptionList() => Options;

      /// <summary>
      /// Maps an option text to its value; an unknown text is refused with an ApplicationException.
      /// </summary>
      public void SetDisplayCurrent(string text)
      {
         var index = Options.IndexOf(text);
         if (index < 0)
         {
            throw new ApplicationException("'" + text + "' is not an option of " + ShortDescription + ".");
         }
         InternalValue = index;
      }
   }

   public class CompositeParameter : Parameter
   {
      public List<Parameter> SubParams { get; } = new List<Parameter>();
   }
}

/*
 * Holds one block's values for a table property: a list of integer rows plus a value range and
 * sign flag, starting from the TableProperty's defaults. RowCount resizes the list, and SetValue
 * writes a row after range checks. TableAsString serializes the state to and from a
 * comma-separated line. Each change calls NotifyValueChanged from the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elrivia.Plc
{
   public class TablePropertyInstantiation : PropertyInstantiation
   {
      public TablePropertyInstantiation(TableProperty property) : base(property)
      {
         // Property must be set before RowCount, whose setter reads Property.MaxRowCount.
         Property = property;
         RowCount = property.DefaultRowCount;
         MaxValue = property.MaxValue;
         MinValue = property.MinValue;
         SignFlag = property.SignFlag;
      }

      public TableProperty Property { get; }

      public string SignFlag
      {
         get => signFlag;
         set
         {
            signFlag = value;
            NotifyValueChanged();
         }
      }

      public int MaxValue
      {
         get => maxValue;
         set
         {
            maxValue = value;
            NotifyValueChanged();
         }
      }

      public int MinValue
      {
         get => minValue;
         set
         {
            minValue = value;
            NotifyValueChanged();
         }
      }

      public int RowCount
      {
         get => values.Count;
         set
         {
            // Valid counts are 0 through Property.MaxRowCount. Shrinking removes rows from the end
            // and growing appends zeros, keeping existing rows.
            if (value < 0 || value > Property.MaxRowCount)
            {
               throw new ApplicationException("Invalid number of rows");
            }
            while (values.Count > value)
            {
               values.RemoveAt(values.Count - 1);
            }
            while (values.Count < value)
            {
               values.Add(0);
            }
            NotifyValueChanged();
         }
      }

      public string TableAsString
      {
         get
         {
            // The layout is count, then each value, then max, min and flag. Values 5,7,9 with
            // range 0..100 and flag s give "3,5,7,9,100,0,s".
            string result = RowCount.ToString();
            for (int row = 0; row < RowCount; ++row)
            {
               result += "," + values[row];
            }
            result += "," + maxValue;
            result += "," + minValue;
            result += "," + signFlag;
            return result;
         }
         set
         {
            try
            {
               var words = value.Split(',');
               // With 3 rows, values come from words 1 to 3 and max, min and flag from words 4, 5
               // and 6; later words are ignored. Any parse or count failure is rethrown as
               // "Invalid table string", leaving rows already resized or written as they are.
               RowCount = Convert.ToInt32(words[0]);
               for (int row = 0; row < RowCount; ++row)
               {
                  values[row] = Convert.ToInt32(words[row + 1]);
               }
               // Fields are set directly, skipping the setters' notifications, and one
               // NotifyValueChanged follows the parse.
               maxValue = Convert.ToInt32(words[RowCount + 1]);
               minValue = Convert.ToInt32(words[RowCount + 2]);
               signFlag = words[RowCount + 3];
            }
            catch (Exception)
            {
               throw new ApplicationException("Invalid table string");
            }
            NotifyValueChanged();
         }
      }

      public void SetValue(int row, int value)
      {
         if (row < 0 || row >= RowCount)
         {
            throw new ApplicationException("Row out of range");
         }
         // Values outside MinValue..MaxValue inclusive are refused. The bounds are this instance's
         // own, which can differ from the property's after they are set or parsed.
         if (value < minValue || value > maxValue)
         {
            throw new ApplicationException("Value out of range");
         }
         values[row] = value;
         NotifyValueChanged();
      }

      public int GetValue(int row)
      {
         if (row < 0 || row >= RowCount)
         {
            throw new ApplicationException("Row out of range");
         }
         return values[row];
      }

      private readonly List<int> values = new List<int>();
      private int maxValue;
      private int minValue;
      private string signFlag;
   }
}

/*
 * Holds one block's values for an interpolation property: parallel lists of row indexes and
 * values, plus a value range and sign flag that start from the property's defaults. RowCount
 * resizes both lists together, and SetValue range-checks a row before writing. TableAsString
 * converts the whole state to and from a comma-separated line. Each change goes through
 * NotifyValueChanged from the base class.
 */
using System;
using System.Collections.Generic;

namespace Elrivia.Plc
{
   public class InterpolationPropertyInstantiation : PropertyInstantiation
   {
      public InterpolationPropertyInstantiation(InterpolationProperty property) : base(property)
      {
         // Property must be assigned first, because the RowCount setter checks against
         // Property.MaxRowCount.
         Property = property;
         RowCount = property.DefaultRowCount;
         MaxValue = property.MaxValue;
         MinValue = property.MinValue;
         SignFlag = property.SignFlag;
      }

      public InterpolationProperty Property { get; }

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
            // Accepts 0 through Property.MaxRowCount. Shrinking drops rows from the end and
            // growing appends rows with index and value 0, so existing rows keep their contents.
            if (value < 0 || value > Property.MaxRowCount)
            {
               throw new ApplicationException("Invalid number of rows");
            }
            while (values.Count > value)
            {
               indexes.RemoveAt(indexes.Count - 1);
               values.RemoveAt(values.Count - 1);
            }
            while (values.Count < value)
            {
               values.Add(0);
               indexes.Add(0);
            }
            NotifyValueChanged();
         }
      }

      public string TableAsString
      {
         get
         {
            // The layout is count, all indexes, all values, max, min, sign flag. Two rows with
            // indexes 1,4 and values 10,20, max 100, min 0 and flag s give "2,1,4,10,20,100,0,s".
            string result = RowCount.ToString();
            for (int row = 0; row < RowCount; ++row)
            {
               result += "," + indexes[row];
            }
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
               // Positions follow from the parsed count: with 2 rows, values start at word 3, max
               // is word 5, min word 6 and the flag word 7; words beyond that are ignored. Any
               // failure, including an invalid count from RowCount, becomes "Invalid table
               // string", and rows already resized or written stay that way.
               RowCount = Convert.ToInt32(words[0]);
               for (int row = 0; row < RowCount; ++row)
               {
                  indexes[row] = Convert.ToInt32(words[row + 1]);
               }
               for (int row = 0; row < RowCount; ++row)
               {
                  values[row] = Convert.ToInt32(words[RowCount + row + 1]);
               }
               // Range and flag are written to the fields without their setters' notifications,
               // and NotifyValueChanged runs once after parsing.
               maxValue = Convert.ToInt32(words[RowCount * 2 + 1]);
               minValue = Convert.ToInt32(words[RowCount * 2 + 2]);
               signFlag = words[RowCount * 2 + 3];
            }
            catch (Exception)
            {
               throw new ApplicationException("Invalid table string");
            }
            NotifyValueChanged();
         }
      }

      public void SetValue(int row, int index, int value)
      {
         if (row < 0 || row >= RowCount)
         {
            throw new ApplicationException("Row out of range");
         }
         // Both the value and its index must lie within MinValue..MaxValue inclusive. With range
         // 0..100, SetValue(0, 5, 101) throws even though the row is valid.
         if (value < minValue || value > maxValue)
         {
            throw new ApplicationException("Value out of range");
         }
         if (index < minValue || index > maxValue)
         {
            throw new ApplicationException("Index out of range");
         }
         values[row] = value;
         indexes[row] = index;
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

      public int GetIndex(int row)
      {
         if (row < 0 || row >= RowCount)
         {
            throw new ApplicationException("Index out of range");
         }
         return indexes[row];
      }

      private readonly List<int> indexes = new List<int>();
      private readonly List<int> values = new List<int>();
      private int maxValue;
      private int minValue;
      private string signFlag;
   }
}

using System;
using System.Collections.Generic;

namespace Elrivia.Plc
{
    /// <summary>
    /// Instantiation of an interpolation property, defining the settings
    /// of the interpolation table.
    /// </summary>
    public class InterpolationPropertyInstantiation : PropertyInstantiation
    {
        /// <summary>
        /// Create an interpolation instantiation.
        /// </summary>
        /// <param name="property">Property that is instantiated.</param>
        public InterpolationPropertyInstantiation(InterpolationProperty property) : base (property)
        {
            Property = property;
            // Property must be assigned before this line because the RowCount setter reads
            // Property.MaxRowCount. A DefaultRowCount above MaxRowCount makes the constructor
            // throw.
            RowCount = property.DefaultRowCount;
            MaxValue = property.MaxValue;
            MinValue = property.MinValue;
            SignFlag = property.SignFlag;
        }

        /// <summary>
        /// The underlying interpolation property.
        /// </summary>
        public InterpolationProperty Property { get; }

        /// <summary>
        /// Flag (either "S" or "U") indicating whether values shall be interpreted
        /// as signed or unsigned (decimal) numbers.
        /// </summary>
        public string SignFlag
        {
            get
            {
                return signFlag;
            }
            set
            {
                signFlag = value;
                NotifyValueChanged();                    
            }
        }
        
        /// <summary>
        /// Maximal value in the table.
        /// </summary>
        public int MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
                NotifyValueChanged();
            }
        }

        /// <summary>
        /// Minimal value in the table.
        /// </summary>
        public int MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
                NotifyValueChanged();
            }
        }
        
        /// <summary>
        /// The number of rows
        /// </summary>
        public int RowCount
        {
            get
            {
                return values.Count;
            }
            set
            {
                // Only the range 0 to MaxRowCount is enforced here.
                if (value < 0 || value > Property.MaxRowCount)
                {
                    throw new ApplicationException("Invalid number of rows");
                }
                // indexes and values always shrink and grow together, so values.Count serves as
                // the row count for both. Rows are removed from the end. New rows start with 0 as
                // both index and value, even if 0 lies outside MinValue..MaxValue.
                while (values.Count > value)
                {
                    indexes.RemoveAt(indexes.Count - 1);
                    values.RemoveAt (values.Count - 1);
                }
                while (values.Count < value)
                {
                    values.Add(0);
                    indexes.Add(0);
                }
                NotifyValueChanged();
            }
        }

        /// <summary>
        /// String representation of the interpolation table.
        /// </summary>
        public string TableAsString
        {
            get
            {
                // The layout is: count, all indexes, all values, max, min, sign flag. Example: 2
                // rows with indexes 1,2 and values 10,20, max 100, min 0 and flag S give
                // "2,1,2,10,20,100,0,S".
                var result = RowCount.ToString();
                for (var i = 0; i < RowCount; ++i)
                {
                    result += "," + indexes[i];
                    
                }
                for (var i = 0; i < RowCount; ++i)
                {
                    result += "," + values[i];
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
                    var tokens = value.Split(',');
                    // This resizes both lists and notifies before the remaining tokens are parsed.
                    // If a later token is missing or not a number, the new row count and the rows
                    // read so far stay in place. The failure is reported only by the wrapped
                    // ApplicationException.
                    RowCount = Convert.ToInt32(tokens[0]);
                    for (var i = 0; i < RowCount; ++i)
                    {
                        indexes[i] = Convert.ToInt32(tokens[i + 1]);
                    }
                    for (var i = 0; i < RowCount; ++i)
                    {
                        values[i] = Convert.ToInt32(tokens[RowCount + i + 1]);
                    }
                    // The trailing fields follow 2 * RowCount data tokens. In the example, max is
                    // token 5, min is token 6 and the flag is token 7. Tokens after the flag are
                    // ignored. These fields are written directly, so they raise no notification of
                    // their own.
                    maxValue = Convert.ToInt32(tokens[2 * RowCount + 1]);
                    minValue = Convert.ToInt32(tokens[2 * RowCount + 2]);
                    signFlag = tokens[2 * RowCount + 3];
                }
                catch (Exception)
                {
                    throw new ApplicationException("Invalid table string");
                }
                NotifyValueChanged();
            }
        }

        /// <summary>
        /// Set the value of a row. Value and index must be defined according
        /// to MinValue and MaxValue.
        /// </summary>
        /// <param name="row">Row index.</param>
        /// <param name="index">Index value.</param>
        /// <param name="value">Corresponding table value.</param>
        public void SetValue (int row, int index, int value)
        {
            if (row < 0 || row >= RowCount)
            {
                throw new ApplicationException("Row out of range");
            }
            if (value < minValue || value > maxValue)
            {
                throw new ApplicationException("Value out of range");
            }
            // The index is bounded by the same inclusive MinValue..MaxValue range as the value.
            // Both checks pass before either list is written, so a rejected call changes nothing.
            if (index < minValue || index > maxValue)
            {
                throw new ApplicationException("Index out of range");
            }
            values[row] = value;
            indexes[row] = index;
            NotifyValueChanged();
        }
        
        /// <summary>
        /// Get the value of a row.
        /// </summary>
        /// <param name="row">Row index.</param>
        public int GetValue(int row)
        {
            if (row < 0 || row >= RowCount)
            {
                throw new ApplicationException("Row out of range");
            }
            return values[row];
        }

        /// <summary>
        /// Get the index at a given row.
        /// </summary>
        /// <param name="row">Row index.</param>
        public int GetIndex(int row)
        {
            if (row < 0 || row >= RowCount)
            {
                throw new ApplicationException("Index out of range");
            }
            return indexes[row];
        }

        // -- Private --
        private int maxValue;
        private int minValue;
        private string signFlag;
        private readonly List<int> indexes = new List<int>();
        private readonly List<int> values = new List<int>();
    }
}

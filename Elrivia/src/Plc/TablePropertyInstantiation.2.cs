using System;
using System.Collections.Generic;

namespace Elrivia.Plc
{
    /// <summary>
    /// Instantiation of a table property, defining the settings
    /// of the table.
    /// </summary>
    public class TablePropertyInstantiation : PropertyInstantiation
    {
        /// <summary>
        /// Create a table property.
        /// </summary>
        /// <param name="property">Property that is instantiated.</param>
        public TablePropertyInstantiation(TableProperty property) : base (property)
        {
            Property = property;
            // Property must be assigned before this line because the RowCount setter reads
            // Property.MaxRowCount. A DefaultRowCount above MaxRowCount makes construction throw.
            RowCount = property.DefaultRowCount;
            MaxValue = property.MaxValue;
            MinValue = property.MinValue;
            SignFlag = property.SignFlag;
        }

        /// <summary>
        /// The underlying table property.
        /// </summary>
        public TableProperty Property { get; }
        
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
                // Only the range 0 to MaxRowCount is enforced here. Rows are removed from the end.
                // New rows start at 0, even if 0 lies outside MinValue..MaxValue.
                if (value < 0 || value > Property.MaxRowCount)
                {
                    throw new ApplicationException("Invalid number of rows");
                }
                while (values.Count > value)
                {
                    values.RemoveAt (values.Count - 1);
                }
                while (values.Count < value)
                {
                    values.Add(0);
                }
                NotifyValueChanged();
            }
        }

        /// <summary>
        /// String representation of the table.
        /// </summary>
        public string TableAsString
        {
            get
            {
                // The layout is: count, all values, max, min, sign flag. Example: 2 rows with
                // values 10,20, max 100, min 0 and flag U give "2,10,20,100,0,U".
                var result = RowCount.ToString();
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
                    // This resizes the list and notifies before the remaining tokens are parsed.
                    // On a bad or missing token, the new row count and the rows parsed so far stay
                    // in place. The failure is reported only by the ApplicationException.
                    RowCount = Convert.ToInt32(tokens[0]);
                    for (var i = 0; i < RowCount; ++i)
                    {
                        values[i] = Convert.ToInt32(tokens[i + 1]);
                    }
                    // The trailing fields follow RowCount value tokens. In the example, max is
                    // token 3, min is token 4 and the flag is token 5. Extra tokens are ignored.
                    // These fields are written directly, so they raise no notification of their
                    // own.
                    maxValue = Convert.ToInt32(tokens[RowCount + 1]);
                    minValue = Convert.ToInt32(tokens[RowCount + 2]);
                    signFlag = tokens[RowCount + 3];
                }
                catch (Exception)
                {
                    throw new ApplicationException("Invalid table string");
                }
                NotifyValueChanged();
            }
        }

        /// <summary>
        /// Set the value of a row. Value must be defined according
        /// to MinValue and MaxValue.
        /// </summary>
        /// <param name="row">Row index.</param>
        /// <param name="value">Table value.</param>
        public void SetValue (int row, int value)
        {
            if (row < 0 || row >= RowCount)
            {
                throw new ApplicationException("Row out of range");
            }
            // The range is inclusive at both ends. A rejected value leaves the row unchanged.
            if (value < minValue || value > maxValue)
            {
                throw new ApplicationException("Value out of range");
            }
            values[row] = value;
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

        // -- Private --
        private int maxValue;
        private int minValue;
        private string signFlag;
        private readonly List<int> values = new List<int>();
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.IO;

using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    /// <summary>
    /// View model for user interface of a table type property block in PLC functions
    /// </summary>
    public class TablePropertyView : PropertyView
    {
        /// <summary>
        /// Staged range, flag and values, loaded by InitiateChanges and written back by
        /// ApplyChanges; edits made in between do not touch the property.
        /// </summary>
        private int maxValue;
        private int minValue;
        private TablePropertyInstantiation property;
        private string signFlag;
        // Values of the array
        private List<int> values = new List<int>();

        /// <summary>
        /// Constructor for the TablePropertyView
        /// </summary>
        /// <param name="property"></param>
        public TablePropertyView(TablePropertyInstantiation property)
            : base(property)
        {
            this.property = property;
        }

        /// <summary>
        /// The number of rows in the list
        /// </summary>
        public int RowCount
        {
            get
            {
                return values.Count;
            }
            set
            {
                // Accepts 1 to MaxRowCount. Shrinking drops rows from the end, and growing appends
                // zeros that are not checked against the staged range.
                if ((value < 1) || (value > property.Property.MaxRowCount))
                    throw new ApplicationException("Invalid number of rows");
                for (; values.Count > value; )
                    values.RemoveAt(values.Count - 1);
                for (; values.Count < value; )
                    values.Add(0);
            }
        }

        /// <summary>
        /// The minimum number of rows in the list
        /// </summary>
        public int MinRowCount
        {
            get
            {
                return property.Property.MinRowCount;
            }
        }

        /// <summary>
        /// The maximum number of rows in the list
        /// </summary>
        public int MaxRowCount
        {
            get
            {
                return property.Property.MaxRowCount;
            }
        }

        /// <summary>
        /// Preparation before making changes to the list.
        /// Works together with ApplyChanges()
        /// </summary>
        public void InitiateChanges()
        {
            // Copy the values in the list over to a temporary
            values.Clear();
            // Must run before any other edit call, since SetValue and LoadCsvFile check against
            // the staged minValue and maxValue, which are both zero until then.
            for (int i = 0; i < property.RowCount; i++)
                values.Add(property.GetValue(i));
            // Preparing other attributes
            minValue = property.MinValue;
            maxValue = property.MaxValue;
            signFlag = property.SignFlag;
        }

        /// <summary>
        /// Accept the changes, including that those held temporarily in
        /// the object are transferred to the real PLC function block list.
        /// Works together with InitiateChanges()
        /// </summary>
        public void ApplyChanges()
        {
            // Row count goes first so the property holds values.Count rows when each index is
            // written below.
            property.RowCount = values.Count;
            property.SignFlag = signFlag;
            property.MaxValue = maxValue;
            property.MinValue = minValue;
            for (int i = 0; i < values.Count; i++)
                property.SetValue(i, values[i]);
            NotifyValueChanged();
        }

        /// <summary>
        /// Get sign flag for the association with a table
        /// </summary>
        /// <returns></returns>
        public string GetSignFlag()
        {
            // Returns the committed flag from the property, not the one staged by SetSignFlag
            // before ApplyChanges.
            return property.SignFlag;
        }

        /// <summary>
        /// Set sign flag for the association with a table
        /// </summary>
        /// <param name="value"></param>
        public void SetSignFlag(string value)
        {
            // Only the two localized labels are accepted, and the label text itself is what gets
            // stored.
            if (value == Strings.unsignedLabel)
            {
                signFlag = Strings.unsignedLabel;
                return;
            }
            if (value == Strings.signedLabel)
            {
                signFlag = Strings.signedLabel;
                return;
            }
            throw new ApplicationException("Invalid flag");
        }

        /// <summary>
        /// Specify max and min values of the entire table
        /// </summary>
        /// <param name="maxValue"></param>
        /// <param name="minValue"></param>
        public void SetMaxAndMinValue(int maxValue, int minValue)
        {
            // There is no ordering check: with maxValue below minValue, every later SetValue and
            // CSV row fails the range test. Values already held are not rechecked.
            this.maxValue = maxValue;
            this.minValue = minValue;
        }

        /// <summary>
        /// Get the maximum value for specification of this table
        /// </summary>
        /// <returns>The maximum value</returns>
        public int GetMaxValue()
        {
            return maxValue;
        }

        /// <summary>
        /// Get the minimum value for specification of this table
        /// </summary>
        /// <returns>The minimum value</returns>
        public int GetMinValue()
        {
            return minValue;
        }

        /// <summary>
        /// Set a specific element in the table
        /// </summary>
        /// <param name="row">The row to be accessed</param>
        /// <param name="value">The value set in the table at that row</param>
        public void SetValue(int row, string value)
        {
            if ((row < 0) || (row >= RowCount))
                throw new ApplicationException("Row out of range");
            int number;
            try
            {
                // Convert.ToInt32 accepts surrounding whitespace and returns 0 for a null string,
                // so null is stored as 0 when 0 is in range.
                number = Convert.ToInt32(value);
            }
            catch
            {
                throw new ApplicationException("Not a valid integer");
            }
            if ((number < minValue) || (number > maxValue)) 
                throw new ApplicationException("Value out of range");
            values[row] = number;
        }

        /// <summary>
        /// Retrieve the value of a specific element in the table
        /// </summary>
        /// <param name="row">The row to be accessed</param>
        /// <returns>The value</returns>
        public string GetValue(int row)
        {
            if ((row < 0) || (row >= values.Count))
                throw new ApplicationException("Row out of range");
            return values[row].ToString();
        }

        /// <summary>
        /// Import list from a CSV file
        /// </summary>
        /// <param name="fileName"></param>
        public void LoadCsvFile(string fileName)
        {
            // The expected format is one "index,value" pair per line with indices 0, 1, 2 in
            // order; "0,10" then "1,-5" gives the values 10 and -5.
            String s;
            try
            {
                StreamReader sr = new StreamReader(fileName);
                s = sr.ReadToEnd();
                sr.Close();
            }
            catch
            {
                // An unreadable file only shows a message and leaves the table unchanged. Format
                // errors below are thrown to the caller instead.
                MainWindow.ShowErrorMessage(Strings.csvCannotOpenFile, "", null);
                return;
            }
            // Normalize CRLF into LF so any CRLF remaining indicate
            // unexpected blank line
            s = s.Replace("\r\n", "\n");
            // Remove unnecessary blank line at the end of the file
            s = s.Trim();
            // An empty file trims to one empty line, which fails the column count check.
            string[] ss = s.Split(new char[] { '\n' });
            int expectedLineCount = 0;
            List<int> tempValues = new List<int>();
            foreach (string l in ss)
            {
                string[] xx = l.Split(new char[] { ',' });
                if (xx.Length != 2)
                {
                    throw new FileFormatException(Strings.csvFileColumnQuantityWrong);
                }
                try
                {
                    int lineCount = Convert.ToInt32(xx[0].Trim());
                    if (lineCount != expectedLineCount)
                    {
                        throw new FileFormatException(Strings.csvFileSequenceOutOfOrder);
                    }
                    int value = Convert.ToInt32(xx[1].Trim());
                    if ((value > maxValue) || (value < minValue))
                    {
                        throw new FileFormatException(Strings.csvValueOutOfRange);
                    }
                    tempValues.Add(value);
                    expectedLineCount++;
                    // The count is checked after the row is added, so the row that takes it past
                    // MaxRowCount raises the error.
                    if (expectedLineCount > property.Property.MaxRowCount)
                    {
                        throw new FileFormatException(Strings.csvFileSequenceOutOfRange);
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    throw new FileFormatException(Strings.fileCSVNumberConvertError);
                }
            }

            // Values are replaced only after every line has passed, so any thrown error leaves the
            // previous rows in place.
            values = new List<int>(tempValues);
        }
    }
}

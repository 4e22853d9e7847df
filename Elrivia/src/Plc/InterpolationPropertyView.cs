/*
 * Acts as an edit buffer for an interpolation table property, made of rows that each pair an index
 * with a value. InitiateChanges copies the rows, the min/max bounds and the sign flag from the
 * property into private fields. The setters and LoadCsvFile then change only those copies,
 * checking each number against the buffered bounds. ApplyChanges writes the buffer back and
 * notifies listeners through the base class. InitiateChanges must run before editing: until then
 * the bounds are both 0 and the row lists are empty.
 */
using System.Collections.Generic;
using System;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    public class InterpolationPropertyView : PropertyView
    {
        /// <summary>
        /// Buffered bounds; both indexes and values must lie within [minValue, maxValue], inclusive
        /// at both ends.
        /// </summary>
        private int maxValue, minValue;
        private readonly InterpolationPropertyInstantiation property;
        /// <summary>
        /// Parallel lists kept the same length, so row i is the pair (indexes[i], values[i]); every
        /// resize or reload changes both together.
        /// </summary>
        private List<int> indexes = new List<int>();
        private List<int> values = new List<int>();
        /// <summary>
        /// Holds only one of the two localized labels accepted by SetSignFlag, or whatever
        /// InitiateChanges copied from the property.
        /// </summary>
        private string signFlag;

        public InterpolationPropertyView(InterpolationPropertyInstantiation property)
            : base(property)
        {
            this.property = property;
        }

        public int RowCount
        {
            get { return values.Count; }
            // Rejects counts outside the property's MinRowCount..MaxRowCount, then trims rows from
            // the end or pads with (0, 0) rows. Example: going from 3 rows to 5 appends two (0, 0)
            // rows; going from 3 to 1 drops the last two rows.
            set
            {
                if (value < property.Property.MinRowCount || value > property.Property.MaxRowCount)
                {
                    throw new System.ApplicationException("Invalid number of rows");
                }
                while(values.Count > value)
                {
                    indexes.RemoveAt(indexes.Count - 1);
                    values.RemoveAt(values.Count - 1);
                }
                while(values.Count < value)
                {
                    values.Add(0);
                    indexes.Add(0);
                }
            }
        }

        public int MinRowCount
        {
            get { return property.Property.MinRowCount; }
        }

        public int MaxRowCount
        {
            get { return property.Property.MaxRowCount; }
        }

        /// <summary>
        /// Clears both lists first, so calling this again discards any unapplied edits and reloads
        /// from the property.
        /// </summary>
        public void InitiateChanges()
        {
            values.Clear();
            indexes.Clear();

            for (int row = 0; row < property.RowCount; ++row)
            {
                indexes.Add(property.GetIndex(row));
            }

            for (int row = 0; row < property.RowCount; ++row)
            {
                values.Add(property.GetValue(row));
            }

            minValue = property.MinValue;
            maxValue = property.MaxValue;
            signFlag = property.SignFlag;
        }

        public void ApplyChanges()
        {
            // The row count, sign flag and bounds are written before the per-row loop, so SetValue
            // is called only for rows 0..values.Count-1 of the new size.
            property.RowCount = values.Count;
            property.SignFlag = signFlag;
            property.MaxValue = maxValue;
            property.MinValue= minValue;

            for (int row = 0; row < values.Count; ++row)
            {
                property.SetValue(row, indexes[row], values[row]);
            }

            NotifyValueChanged();
        }

        public string GetSignFlag()
        {
            return property.SignFlag;
        }

        /// <summary>
        /// Only an exact match with one of the two localized labels is accepted, and anything else
        /// throws. The choice stays in the buffer until ApplyChanges.
        /// </summary>
        public void SetSignFlag(string value)
        {
            if (value == Strings.unsignedLabel)
            {
                signFlag = Strings.unsignedLabel;
            }
            else if (value == Strings.signedLabel)
            {
                signFlag = Strings.signedLabel;
            }
            else
            {
                throw new ApplicationException("Invalid flag");
            }
        }

        /// <summary>
        /// Neither bound is checked against the other, and rows already in the buffer are not
        /// rechecked; only later SetIndex, SetValue and CSV loads use the new bounds.
        /// </summary>
        public void SetMaxAndMinValue(int maxValue, int minValue)
        {
            this.maxValue = maxValue;
            this.minValue = minValue;
        }

        /// <summary>
        /// The text is parsed with Convert.ToInt32, and any parse failure becomes "Not a valid
        /// integer". Example: with bounds 0..10, "12" parses but throws "Index out of range"; "7"
        /// is stored at the row. Index order across rows is not checked here.
        /// </summary>
        public void SetIndex(int row, string index)
        {
            if (row < 0 || row >= RowCount)
            {
                throw new System.ApplicationException("Row out of range");
            }
            int insertIndex;
            try
            {
                insertIndex = System.Convert.ToInt32(index);
            }
            catch
            {
                throw new System.ApplicationException("Not a valid integer");
            }
            if (insertIndex < minValue || insertIndex > maxValue)
            {
                throw new System.ApplicationException("Index out of range");
            }
            indexes[row] = insertIndex;
        }

        /// <summary>
        /// Same rules as SetIndex, applied to the value column: the row must exist, the text must
        /// parse as an int, and the result must lie within the buffered bounds.
        /// </summary>
        public void SetValue(int row, string value)
        {
            if (row < 0 || row >= RowCount)
            {
                throw new System.ApplicationException("Row out of range");
            }
            int insertValue;
            try
            {
                insertValue = System.Convert.ToInt32(value);
            }
            catch
            {
                throw new System.ApplicationException("Not a valid integer");
            }
            if (insertValue < minValue || insertValue > maxValue)
            {
                throw new System.ApplicationException("Value out of range");
            }

            values[row] = insertValue;
        }

        public string GetIndex(int row)
        {
            // values.Count is used as the row count; it always equals indexes.Count.
            if (row < 0 || row >= values.Count)
            {
                throw new System.ApplicationException("Row out of range");
            }
            return indexes[row].ToString();
        }

        /// <summary>
        /// Numeric form of GetIndex, for callers that need the int rather than display text.
        /// </summary>
        public int GetIndexNumber(int row)
        {
            if (row < 0 || row >= values.Count)
            {
                throw new System.ApplicationException("Row out of range");
            }
            return indexes[row];
        }

        public string GetValue(int row)
        {
            if (row < 0 || row >= values.Count)
            {
                throw new System.ApplicationException("Row out of range");
            }
            return values[row].ToString();
        }

        public int GetMaxValue()
        {
            return maxValue;
        }

        public int GetMinValue()
        {
            return minValue;
        }

        /// <summary>
        /// Replaces the buffered rows with the contents of a two-column "index,value" text file. If
        /// the file cannot be read, an error message is shown and the buffer is left unchanged.
        /// Rows are collected in temporary lists and copied in only after every line passes, so a
        /// thrown exception also leaves the buffer as it was. Example: "1,5\n3,7" yields indexes
        /// [1, 3] and values [5, 7].
        /// </summary>
        public void LoadCsvFile(String fileName)
        {
            string allLines;
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(fileName);
                allLines = sr.ReadToEnd();
                sr.Close();
            }
            catch
            {
                MainWindow.ShowErrorMessage(Strings.csvCannotOpenFile, "", null);
                return;
            }
            
            // Normalizes Windows line ends so that splitting on '\n' leaves no trailing '\r' in
            // the value column. Trim then removes blank lines at both ends; an empty file still
            // gives one empty line, which fails the column count check.
            allLines = allLines.Replace("\r\n", "\n");
            allLines = allLines.Trim();
            string[] allLineSplitted = allLines.Split('\n');
            int rowCount = 0;
            List<int> insertValues = new List<int>();
            List<int> insertIndexes = new List<int>();
            // Because of the rowCount != 0 test, the first row's index is never compared with this
            // 0, so it may be zero or negative within the bounds.
            int previousIndex = 0;
            foreach (string line in allLineSplitted)
            {
                string[] columns = line.Split(',');
                if (columns.Length != 2)
                {
                    throw new System.IO.FileFormatException(Strings.csvFileColumnQuantityWrong);
                }
                try
                {
                    int index = System.Convert.ToInt32(columns[0].Trim());
                    // Indexes must rise strictly from row to row: "3,5" followed by "3,1" or "2,1"
                    // is rejected.
                    if (index <= previousIndex && rowCount != 0)
                    {
                        throw new System.IO.FileFormatException(Strings.plcInterpolationIndexNotInOrder);
                    }
                    previousIndex = index;

                    if (index < minValue || index > maxValue)
                    {
                        throw new System.IO.FileFormatException(Strings.csvValueOutOfRange);
                    }
                    insertIndexes.Add(index);
                    int value = System.Convert.ToInt32(columns[1].Trim());
                    if (value < minValue || value > maxValue)
                    {
                        throw new System.IO.FileFormatException(Strings.csvValueOutOfRange);
                    }
                    insertValues.Add(value);
                    rowCount++;
                    // Throws as soon as the row count passes MaxRowCount, so an accepted file has at
                    // most MaxRowCount rows.
                    if (rowCount > property.Property.MaxRowCount)
                    {
                        throw new System.IO.FileFormatException(Strings.csvFileSequenceOutOfRange);
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    throw new System.IO.FileFormatException(Strings.fileCSVNumberConvertError);
                }
            }
            // New lists are built from the temporary ones, so the buffer does not share them with
            // the parsing code.
            indexes = new List<int>(insertIndexes);
            values = new List<int>(insertValues);
        }
    }
}

namespace Elrivia.Plc
{
    /// <summary>
    /// Property that represents a table with n rows.
    /// The parameters that define the value range are the same for all rows.
    /// </summary>
    public class TableProperty : Property
    {
        /// <summary>
        /// Creates a new table property.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        public TableProperty(string name) : base (name)
        {
        }

        /// <summary>
        /// Minimal number of rows for the table.
        /// </summary>
        public int MinRowCount { get; set; }

        /// <summary>
        /// Maximal number of rows for the table.
        /// </summary>
        public int MaxRowCount { get; set; }

        /// <summary>
        /// Default number of rows when the table is initialized or reset.
        /// </summary>
        public int DefaultRowCount { get; set; }
        
        /// <summary>
        /// Flag (either "S" or "U") indicating whether values shall be interpreted
        /// as signed or unsigned (decimal) numbers.
        /// </summary>
        public string SignFlag { get; set; }

        /// <summary>
        /// Maximal value in the table.
        /// </summary>
        public int MaxValue { get; set; }

        /// <summary>
        /// Minimal value in the table.
        /// </summary>
        public int MinValue { get; set; }
    }
}

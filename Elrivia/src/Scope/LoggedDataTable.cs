using System.Collections.Generic;
using System.Data;
using DriveSupport;

namespace Elrivia.Scope
{
    /// <summary>
    /// This class abstracts a DataTable instance to logged data from a drive.
    /// It logs time-value pairs one item per column.
    /// </summary>
    public class LoggedDataTable
    {
        #region This Class' Methods
        /// <summary>
        /// Each item gets two double columns, named by running index: even for time and odd for
        /// value. Item k uses columns "2k" and "2k+1", so the order of itemDefinitions fixes the
        /// column layout.
        /// </summary>
        internal LoggedDataTable(IEnumerable<LoggableItemDefinition> itemDefinitions, double interval, int maxRows)
        {
            // Cache important paramaters
            Interval = interval;
            MaxRows = maxRows;

            // Add two columns - a time column and a value column - for each entry that comes in.
            int i = 0;
            foreach (var x in itemDefinitions)
            {
                Data.Columns.Add(new DataColumn(i.ToString(), typeof(double)));
                i++;
                Data.Columns.Add(new DataColumn(i.ToString(), typeof(double)));
                i++;
            }
        }
        #endregion

        #region This Class' Properties
        /// <summary>
        /// Rows are never added or trimmed here, so MaxRows is not enforced by this class.
        /// </summary>
        internal DataTable Data { get; } = new DataTable();

        internal double Interval { get; }

        internal double CurrentMaxTime { get; set; } = 0;

        internal double TimeDifference { get; set; } = 0;

        internal int MaxRows { get; set; }
        #endregion
    }
}

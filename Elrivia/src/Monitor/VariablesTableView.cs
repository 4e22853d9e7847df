/*
 * Base for the variable tables. It keeps an ordered list of cells for one drive and raises
 * CellAdded and CellRemoved as cells come and go. Subclasses fill it through AddCell, RemoveCell
 * and ClearCells, and removal also detaches the cell from the drive's StateUpdated event.
 */
using System;
using System.Collections.Generic;

namespace Elrivia.Monitor {
    public abstract class VariablesTableView
    {
        #region Delegates

        public delegate void AddedEventHandler(VariableCellView cell);

        public delegate void RemovedEventHandler(VariableCellView cell);

        #endregion

        #region Fields

        private readonly List<VariableCellView> cells = new List<VariableCellView>();

        #endregion

        #region Constructors and Finalizers

        internal VariablesTableView(Drive drive)
        {
            this.Drive = drive ?? throw new ArgumentNullException("Null drive supplied.");
        }

        #endregion

        #region Public Properties

        internal Drive Drive { get; }

        public UInt32 CellCount
        {
            get
            {
                return (UInt32)this.cells.Count;
            }
        }

        #endregion

        #region Events

        public event AddedEventHandler CellAdded;

        public event RemovedEventHandler CellRemoved;

        #endregion

        #region Methods

        private void RaiseCellAdded(VariableCellView cell)
        {
            this.CellAdded?.Invoke(cell);
        }

        /// <summary>
        /// Cells are appended, so the order of AddCell calls becomes the order GetCells returns.
        /// </summary>
        protected void AddCell(VariableCellView cell)
        {
            if (cell == null) {
                throw new ArgumentNullException("Null cell supplied.");
            }

            this.cells.Add(cell);
            this.RaiseCellAdded(cell);
        }

        private void RaiseCellRemoved(VariableCellView cell)
        {
            this.CellRemoved?.Invoke(cell);
        }

        protected void RemoveCell(VariableCellView cell)
        {
            if (cell == null) {
                throw new ArgumentNullException("Null cell supplied.");
            }

            // Removing a cell that is not in the table throws ArgumentException rather than being
            // ignored.
            if (!this.cells.Contains(cell)) {
                throw new ArgumentException("The supplied cell is not present in the table.");
            }

            this.cells.Remove(cell);
            // Undoes the subscription made in the VariableCellView constructor, so a removed cell
            // no longer raises ValueUpdated.
            this.Drive.StateUpdated -= cell.ReactToDriveStateUpdated;
            this.RaiseCellRemoved(cell);
        }

        protected void ClearCells()
        {
            // Iterates over a copy because RemoveCell changes the list; enumerating the list
            // itself while removing would throw InvalidOperationException.
            foreach (var cell in this.cells.ToArray()) {
                this.RemoveCell(cell);
            }
        }

        public IEnumerable<VariableCellView> GetCells()
        {
            // Returns the live list, not a copy, so it reflects later changes and cannot be
            // enumerated while cells are being added or removed.
            return this.cells;
        }

        #endregion
    }
}

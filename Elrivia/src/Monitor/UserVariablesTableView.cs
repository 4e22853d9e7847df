/*
 * Shows a drive's user-chosen variables as table cells. There is one UserVariableCellView per
 * variable selected in UserVariables, plus one empty cell for a new pick while there is room.
 * Every Added, Removed or Replaced event from UserVariables triggers a full rebuild.
 */
using System;
using DriveSupport;

namespace Elrivia.Monitor {
    public class UserVariablesTableView : VariablesTableView
    {
        #region Fields

        private readonly Int32 maximumUserVariablesCount = 2;

        #endregion

        #region Constructors and Finalizers

        internal UserVariablesTableView(Drive drive)
            : base(drive)
        {
            this.GetUserValidVariables = new UserVariables(drive.Definition, drive.ActualDrive);
            // The extra one makes room for the trailing empty cell. This must be set before
            // UpdateCells runs below, or the initial 2 would cap the table. Example:
            // MaxUserVariablesCount 3 gives 4.
            maximumUserVariablesCount = drive.MaxUserVariablesCount + 1;
            this.GetUserValidVariables.Added += this.ReactToUserVariableAdded;
            this.GetUserValidVariables.Removed += this.ReactToUserVariableRemoved;
            this.GetUserValidVariables.Replaced += this.ReactToUserVariableReplaced;

            this.UpdateCells();
        }

        #endregion

        #region Public Properties

        public bool DisableArrowColumn
        {
            get
            {
                // With a limit of 4, three selected variables plus the empty cell make 4 cells, so
                // this becomes true once the user maximum is reached.
                return this.CellCount >= maximumUserVariablesCount;
            }
        }

        public UInt32 MaximumUserVariable
        {
            get
            {
                return (uint)(maximumUserVariablesCount - 1);
            }
        }

        public UserVariables GetUserValidVariables { get; }

        #endregion

        #region Methods

        private void UpdateCells()
        {
            // Rebuilding from scratch keeps cell order equal to GetSelected order. Each old cell
            // is unsubscribed from the drive and CellRemoved is raised for it.
            this.ClearCells();

            foreach (var variable in this.GetUserValidVariables.GetSelected()) {
                var cell = new UserVariableCellView(this.Drive, this.GetUserValidVariables) { Variable = variable };

                this.AddCell(cell);
            }

            if (this.CellCount < this.maximumUserVariablesCount) {
                this.AddCell(new UserVariableCellView(this.Drive, this.GetUserValidVariables));
            }
        }

        private void ReactToUserVariableAdded(DriveVariable variable)
        {
            this.UpdateCells();
        }

        private void ReactToUserVariableRemoved(DriveVariable variable)
        {
            this.UpdateCells();
        }

        private void ReactToUserVariableReplaced(DriveVariable existingVariable, DriveVariable newVariable)
        {
            this.UpdateCells();
        }

        #endregion
    }
}

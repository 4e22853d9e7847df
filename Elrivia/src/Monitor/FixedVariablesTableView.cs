/*
 * Builds one cell per mandatory variable of the drive definition, in definition order, once at
 * construction; no cells are added or removed later here.
 */
using DriveSupport;

namespace Elrivia.Monitor {
    public class FixedVariablesTableView : VariablesTableView
    {
        #region Constructors and Finalizers

        internal FixedVariablesTableView(Drive drive)
            : base(drive)
        {
            foreach (var variable in drive.Definition.GetMandatoryVariables()) {
                var cell = new VariableCellView(drive) { Variable = variable };

                this.AddCell(cell);
            }
        }

        #endregion
    }
}

/*
 * Groups the three views built for one Drive: the fixed variable table, the user variable table
 * and the control panel, all given the same drive instance. UpdateVariableDescription copies names
 * and tooltips from a drive's monitor variables onto matching table cells and selectable user
 * variables, matching by address.
 */
using DriveSupport;

namespace Elrivia.Monitor {
    public class DriveView
    {
        #region Constructors and Finalizers

        internal DriveView(Drive drive)
        {
            this.FixedVariablesTableView = new FixedVariablesTableView(drive);
            this.UserVariablesTableView = new UserVariablesTableView(drive);
            this.DriveControlPanelView = new DriveControlPanelView(drive);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Read through the fixed table because DriveView keeps no drive field of its own. All
        /// three views hold the drive passed to the constructor.
        /// </summary>
        internal Drive Drive
        {
            get
            {
                return this.FixedVariablesTableView.Drive;
            }
        }

        public FixedVariablesTableView FixedVariablesTableView { get; }

        public UserVariablesTableView UserVariablesTableView { get; }

        public DriveControlPanelView DriveControlPanelView { get; }
        #endregion

        /// <summary>
        /// Matching compares VariableIndex against a cell's VariableID or a user variable's
        /// Address. Empty user cells report VariableID -1. In each collection only the first match
        /// is renamed before the loop breaks.
        /// </summary>
        public void UpdateVariableDescription(DriveSupport.Drive drive)
        {
            // The drive argument serves only as the source of descriptions; the cells updated
            // belong to the views built in the constructor.
            foreach (MonitorVariable monitorVariable in drive.MonitorVariables)
            {
                if (monitorVariable.IsUserConfigurable)
                {
                    foreach (VariableCellView cell in UserVariablesTableView.GetCells())
                    {
                        if (cell.VariableID == monitorVariable.VariableIndex)
                        {
                            cell.Variable.Name = monitorVariable.VariableDescription;
                            cell.Variable.Description = monitorVariable.VariableTooltip;
                            break;
                        }
                    }
                    foreach (var userVariable in UserVariablesTableView.GetUserValidVariables.GetAvailable())
                    {
                        if (userVariable.Address == monitorVariable.VariableIndex)
                        {
                            userVariable.Name = monitorVariable.VariableDescription;
                            userVariable.Description = monitorVariable.VariableTooltip;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var mandatoryVariable in FixedVariablesTableView.GetCells())
                    {
                        if (mandatoryVariable.VariableID == monitorVariable.VariableIndex)
                        {
                            mandatoryVariable.Variable.Name = monitorVariable.VariableDescription;
                            mandatoryVariable.Variable.Description = monitorVariable.VariableTooltip;
                            break;
                        }
                    }
                }
            }
        }
    }
}

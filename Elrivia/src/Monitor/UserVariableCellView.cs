/*
 * A user-table cell that pairs base-cell monitoring with its own UserVariableSelectorView over the
 * shared UserVariables. Setting Variable keeps the cell and its selector on the same choice.
 */
using System;

namespace Elrivia.Monitor {
    public class UserVariableCellView : VariableCellView
    {
        #region Constructors and Finalizers

        internal UserVariableCellView(Drive drive, UserVariables userVariables)
            : base(drive)
        {
            // Both must refer to the same definition, because the selector validates choices
            // against userVariables.DriveDefinition.
            if (drive.Definition != userVariables.DriveDefinition) {
                throw new ArgumentException("Supplied drive and user variables not compatible.");
            }

            this.Selector = new UserVariableSelectorView(userVariables);
        }

        #endregion

        #region Public Properties

        public UserVariableSelectorView Selector { get; }

        #endregion

        #region Protected Properties

        protected internal override DriveVariable Variable
        {
            get
            {
                return base.Variable;
            }
            set
            {
                // The base setter runs first and starts monitoring. The selector then checks that
                // the variable is optional and throws otherwise.
                base.Variable = value;
                this.Selector.Variable = value;
            }
        }

        #endregion
    }
}

/*
 * Backs a drop-down that picks one optional variable for a user cell. Variables are identified by
 * Name, and NoItemIdentifier stands for no selection. Choosing through SelectedIdentifier updates
 * the shared UserVariables with Add, Remove or Replace. The internal Variable property only
 * validates and records a choice, without touching that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elrivia.Monitor {
    public class UserVariableSelectorView
    {
        #region Constants

        private const String NoItemIdentifier = "";

        #endregion

        #region Fields

        private readonly UserVariables userVariables;

        private DriveVariable selectedVariable;

        #endregion

        #region Constructors and Finalizers

        internal UserVariableSelectorView(UserVariables userVariables)
        {
            this.userVariables = userVariables ?? throw new ArgumentNullException("Null set of user variables supplied.");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The list starts with the no-item entry, then names each available variable not selected
        /// elsewhere, keeping this selector's own choice. Example: with A, B and C available, A
        /// selected elsewhere and B selected here, the result is no-item, B, C.
        /// </summary>
        public String[] AvailableIdentifiers
        {
            get
            {
                var identifiers = new List<String> { this.ConvertVariableToIdentifer(null) };

                identifiers.AddRange(this.userVariables.GetAvailable()
                    .Where(variable => !this.userVariables.IsSelected(variable) || variable == this.selectedVariable)
                    .Select(variable => this.ConvertVariableToIdentifer(variable)));

                return identifiers.ToArray();
            }
        }

        public String SelectedIdentifier
        {
            get
            {
                return this.ConvertVariableToIdentifer(this.selectedVariable);
            }
            set
            {
                var previousVariable = this.selectedVariable;

                // An unknown name throws from GetVariableWithName before the field is assigned, so
                // the selection stays unchanged.
                this.selectedVariable = this.ConvertIdentiferToVariable(value);

                // Re-selecting the current item returns early, so UserVariables receives no
                // repeated Add or Replace.
                if (this.selectedVariable == previousVariable) {
                    return;
                }

                // Clearing, a first choice and a change map onto Remove, Add and Replace
                // respectively. UserVariablesTableView rebuilds all its cells on the Added,
                // Removed and Replaced events of the same UserVariables.
                if (this.selectedVariable == null) {
                    this.userVariables.Remove(previousVariable);
                } else if (previousVariable == null) {
                    this.userVariables.Add(this.selectedVariable);
                } else {
                    this.userVariables.Replace(previousVariable, this.selectedVariable);
                }
            }
        }

        #endregion

        #region Internal Properties

        internal DriveVariable Variable
        {
            get
            {
                return this.selectedVariable;
            }
            // Accepts null or a member of the definition's optional variables, compared with ==.
            // Anything else throws ArgumentOutOfRangeException and leaves the selection alone.
            set
            {
                if (value != null) {
                    var isOptional = false;

                    foreach (var optionalVariable in this.userVariables.DriveDefinition.GetOptionalVariables()) {
                        if (optionalVariable == value) {
                            isOptional = true;
                            break;
                        }
                    }

                    if (!isOptional) {
                        throw new ArgumentOutOfRangeException("The supplied variable is not in the set of drive optional variables.");
                    }
                }

                this.selectedVariable = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Linear search by Name; if names repeat, the first optional variable wins.
        /// </summary>
        private DriveVariable GetVariableWithName(String name)
        {
            DriveVariable found = null;

            foreach (var optionalVariable in this.userVariables.DriveDefinition.GetOptionalVariables()) {
                if (optionalVariable.Name == name) {
                    found = optionalVariable;
                    break;
                }
            }

            if (found == null) {
                throw new ArgumentOutOfRangeException("The supplied identifier does not identify a variable in the set of drive optional variables.");
            }

            return found;
        }

        private String ConvertVariableToIdentifer(DriveVariable variable)
        {
            if (variable == null) {
                return UserVariableSelectorView.NoItemIdentifier;
            }

            return variable.Name;
        }

        private DriveVariable ConvertIdentiferToVariable(String identifier)
        {
            if (identifier == UserVariableSelectorView.NoItemIdentifier) {
                return null;
            }

            return this.GetVariableWithName(identifier);
        }

        #endregion
    }
}

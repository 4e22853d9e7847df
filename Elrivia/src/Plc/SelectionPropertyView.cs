/*
 * Exposes a choice-list property for editing. A value is accepted only when it is one of the
 * instantiation's possible values, and a successful set stores it and notifies listeners.
 */
namespace Elrivia.Plc
{
    using Elrivia.OptiToolsStudio.Resources.StringResources;
    using System;
    using System.Collections.Generic;

    public class SelectionPropertyView : PropertyView
    {
        public List<string> PossibleValues
        {
            get
            {
                return this.property.PossibleValues;
            }
        }

        public SelectionPropertyView(SelectionPropertyInstantiation property) : base(property)
        {
            this.property = property;
        }

        public override bool IsValueValid(string value, out string errorMsg)
        {
            // The match uses the list's default string equality, so a value that differs only in
            // case or whitespace is rejected.
            if (this.property.PossibleValues.Contains(value))
            {
                errorMsg = "";
                return true;
            }
            errorMsg = Strings.incorrectValueError;
            return false;
        }

        public override int MaxStringLength
        {
            get
            {
                return 255;
            }
        }

        public override string Value
        {
            get
            {
                return this.property.Value;
            }
            set
            {
                string errorMsg;
                if (!this.IsValueValid(value, out errorMsg))
                {
                    // A rejected value throws before the instantiation is changed.
                    throw new ApplicationException("Value is not valid");
                }
                this.property.Value = value;
                this.NotifyValueChanged();
            }
        }

        private readonly SelectionPropertyInstantiation property;
    }
}

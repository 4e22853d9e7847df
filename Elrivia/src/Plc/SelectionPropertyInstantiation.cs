/*
 * Keeps a choice among a list of strings as an index, where -1 means nothing is chosen. Value
 * translates between string and index, and changes to Index raise ValueChanged. The list starts as
 * a copy of the property's default values, and the choice starts from its default value.
 */
using System.Collections.Generic;

namespace Elrivia.Plc
{
    public class SelectionPropertyInstantiation : PropertyInstantiation
    {
        private int index = -1;

        public SelectionPropertyInstantiation(SelectionProperty property) : base(property)
        {
            Property = property;
            PossibleValues = new List<string>(property.DefaultPossibleValues);
            Value = property.DefaultValue;
        }

        public new SelectionProperty Property { get; }

        /// <summary>
        /// Replacing or editing the list leaves Index alone and raises no event, so Value may then
        /// give a different string.
        /// </summary>
        public List<string> PossibleValues { get; set; }   // Can be modified if appropriate

        public int Index
        {
            get
            {
                return index;
            }

            // Not range-checked; an index outside the list makes Value return an empty string.
            set
            {
                if (value != index)
                {
                    index = value;
                    NotifyValueChanged();
                }
            }
        }

        public string Value
        {
            get
            {
                if (index >= 0 && index < PossibleValues.Count)
                {
                    return PossibleValues[index];
                }
                else
                {
                    return "";
                }
            }

            set
            {
                // An unknown string clears the choice; for duplicates IndexOf picks the first.
                if (PossibleValues.Contains(value))
                {
                    Index = PossibleValues.IndexOf(value);
                }
                else
                {
                    Index = -1;
                }
            }
        }
    }
}

/*
 * Describes a property whose value is picked from a list of allowed strings. The DefaultValue
 * setter enforces membership, while the constructor stores its default as given.
 */
using System;
using System.Collections.Generic;

namespace Elrivia.Plc
{
    public class SelectionProperty : Property
    {
        private string defaultValue;

        public SelectionProperty(string name, string defaultValue,IEnumerable<string> defaultPossibleValues)
            : base (name)
        {
            this.defaultValue = defaultValue;
            // Copies the values into a new list, so later changes to the caller's sequence do not
            // affect it.
            DefaultPossibleValues = new List<string> (defaultPossibleValues);
        }

        public string DefaultValue
        {
            get => defaultValue;
            set 
            {
                // The empty string skips the check. Any other value must be in
                // DefaultPossibleValues, otherwise this throws and the old value is kept.
                if (value != "")
                {
                    if (!DefaultPossibleValues.Contains(value))
                    {
                        throw new ApplicationException("Property value is not one of the set of possible values");
                    }
                }
                
                defaultValue = value;
            }
        }
        
        public List<string> DefaultPossibleValues { get; set; }
    }
}

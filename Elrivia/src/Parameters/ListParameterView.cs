using System.Collections.Generic;
using DriveSupport;
using Elrivia.OptiToolsStudio;

namespace Elrivia.Parameters
{
    /// <summary>
    /// View for parameters chosen from a fixed set of options; values are passed as display strings
    /// with no units added.
    /// </summary>
    internal class ListParameterView : ParameterView
    {
        private readonly ListParameter parameter;

        public ListParameterView(ListParameter parameter, Drive drive)
            : base(parameter, drive)
        {
            this.parameter = parameter;
        }

        /// <summary>
        /// The current value of the parameter, as displayed in the parameter description text box.
        /// </summary>
        /// <remarks>
        /// This should return the string showing the value that the parameter
        /// currently has in the view, and the app - but not necessarily on the
        /// drive - the current value can be set to a different
        /// value, and the drive and trip file updates are done separately.
        /// </remarks>
        public override string Value
        {
            get
            {
                // Unlike the range view, no line-break check or error is applied here.
                return parameter.DisplayValue;
            }
            set
            {
                //Value will be checked elsewhere before it is set
                parameter.SetDisplayCurrent(value);
            }
        }



        /// <summary>
        /// Are we in a trip user-defined editing context or not?
        /// </summary>
        public override bool UserParamEditing
        {
            get { return parameter.ParamEditing; }
            set { parameter.ParamEditing = value; }
        }


        /// <summary>
        /// The default value for the parameter, as defined by the currently loaded drive file
        /// - represented as a standard, OptiTools Studio formatted display string.
        /// </summary>
        public override string DefaultValue
        {
            get
            {
                // Returned as-is; no units are appended, unlike the range view.
                return parameter.DefaultValue;
            }
        }

        /// <summary>
        /// The user default value for this parameter, as defined in par 9.00 - 10.15 or
        /// in the settings file. Returned as a standard, OptiToolsStudio formatted
        /// display string with units.
        /// </summary>
        public override string UserDefaultDisplayValue
        {
            get
            {
                return parameter.UserDefaultDisplayValue;
            }
        }

        /// <summary>
        /// Gets an enumerable representing all of the possible values
        /// that this parameter can take, in the right order.
        /// </summary>
        /// <remarks>
        /// This will be a simple list of strings for simple list parameters
        /// (for example Language, where the options are 'English', 'Portugese, 'Turkish' etc)
        /// and will be a display list where the options need to be specially calculated
        /// </remarks>
        public IEnumerable<string> ValueOptions { get { return parameter.GetOptionList(); } }

        /// <summary>
        /// True if the parameter has its default value, false otherwise.
        /// </summary>
        public override bool IsDefaultValue
        {
            get
            {
                // A read-only parameter always reports itself as at its default, so the default
                // indicator never flags it whatever its value.
                if (parameter.IsReadOnly)
                {
                    return true;
                }
                // Plain string equality, so the option text must match the default text exactly,
                // including case.
                return parameter.DisplayValue == parameter.DefaultValue;
            }
        }

        /// <summary>
        /// True if the drive has its user default value, false otherwise.
        /// </summary>
        public override bool IsUserDefaultValue
        {
            get
            {
                // Read-only parameters likewise always count as being at the user default.
                if (parameter.IsReadOnly)
                {
                    return true;
                }

                return parameter.DisplayValue == parameter.UserDefaultDisplayValue;
            }
        }

        /// <summary>
        /// Descriptive text field of the min. and max. values for this parameter
        /// </summary>
        public override string Range
        {
            // List parameters have no numeric range, so an empty string is returned rather than
            // null to keep bound text blank.
            get { return ""; }
        }


        /// <summary>
        /// Restores the default value of the parameter to the view.
        /// </summary>
        public override void RestoreDefaultValue()
        {
            // Resets the underlying parameter, so later reads of Value and the default flags
            // reflect the factory default.
            parameter.SetToDefault();
        }
    }
}

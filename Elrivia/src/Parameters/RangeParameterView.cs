using System;
using System.Linq;
using DriveSupport;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio;

namespace Elrivia.Parameters
{
    // This is the class that the param descriptions is binded to for the text boxes.
    // Right now there isn't much in here, it is just a perfect execution of the "wrapper pattern" for this
    // specific purpose.
    public class RangeParameterView : ParameterView
    {
        readonly RangeParameter parameter;

        public RangeParameterView(RangeParameter parameter, Drive drive)
            : base(parameter, drive)
        {
            this.parameter = parameter;
        }

        /// <summary>
        /// The range (min. to max. value) for a numeric parameter, including units.
        /// </summary>
        public override string Range
        {
            get
            {
                // Units are always appended after a single space, so a range of "0 - 100" with
                // units "Hz" shows as "0 - 100 Hz".
                return parameter.GetDisplayRange() + " " + parameter.Units;
            }
        }

        /// <summary>
        /// The current value of the parameter, as displayed in the parameter description text box.
        /// </summary>
        public override string Value
        {
            get
            {
                // A display value containing a line break is not shown; an error message is raised
                // and the literal "ERROR" is returned instead, so any binding reading Value while
                // the string is multi-line pops the message again.
                var val = parameter.GetDisplayCurrent();

                // this if statment is to solve the error of sending the orphaned Par. 201 when it's showing AUTO.
                if (val.Contains("\r\n"))
                {
                    MainWindow.ShowErrorMessage(Strings.rangeParameterSubErrorText, "");
                    return "ERROR";
                }

                return val;
            }
            // The string is passed through unchecked here; callers must validate it first.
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
        /// The value that the parameter currently has in our internal cache from the loaded drive file
        /// - represented as a standard, OptiTools Studio formatted display string, along with the units.
        /// </summary>
        /// <remarks>
        /// This is not the value that the parameter has on the drive, or in trip files.
        /// This is the value the parameter has in the view, and the app - and will be used
        /// for trip files or list box items.
        /// </remarks>
        public override string ValueWithUnits
        {
            get
            {
                var curVal = parameter.GetDisplayCurrent();

                // add units if it isn't 'AUTO' mode
                if (!parameter.ShowAuto || curVal != "Auto")
                    curVal += " " + parameter.Units;

                // For multi-line values each line gets its own units: "1\r\n2" with units "A"
                // becomes "1 A\r\n2 A".
                curVal = curVal.Replace("\r\n", " " + parameter.Units + "\r\n");
                return curVal;
            }
        }

        /// <summary>
        /// The default value for the parameter, as defined by the currently loaded drive file
        /// - represented as a standard, OptiTools Studio formatted display string.
        /// </summary>
        public override string DefaultValue
        {
            get
            {
                return parameter.GetDisplayDef() + " " + parameter.Units;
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
                return parameter.GetDisplayUserDef() + " " + parameter.Units;
            }
        }

        /// <summary>
        /// True if the parameter has its default value, false otherwise.
        /// </summary>
        public override bool IsDefaultValue
        {
            get
            {
                // Compares display strings without units, so two values that format identically
                // count as equal even if their raw values differ.
                return parameter.GetDisplayCurrent() == parameter.GetDisplayDef();
            }
        }

        /// <summary>
        /// True if the drive has its user default value, false otherwise.
        /// </summary>
        public override bool IsUserDefaultValue
        {
            get
            {
                // Same string comparison as IsDefaultValue, against the user default instead of
                // the factory default.
                return parameter.GetDisplayCurrent() == parameter.GetDisplayUserDef();
            }
        }

        /// <summary>
        /// Restore the view's parameter to its default value.
        /// </summary>
        public override void RestoreDefaultValue()
        {
            // Resets the underlying parameter, so later reads of Value and the default flags
            // reflect the factory default.
            parameter.SetToDefault();
        }
    }
}

/*
 * Wraps a Parameter and its Drive as a bindable row model for the parameter table. Most properties
 * pass straight through to Parameter, the drive supplies connection and copy state, and the
 * value-related members are virtual with placeholder results that subclasses override. The
 * constructor links the parameter's data-change event to PropertyChanged for Range and
 * DefaultValue, which the table's label bindings listen to.
 */
using System;
using System.ComponentModel;
using DriveSupport;

namespace Elrivia.Parameters
{ 
    public class ParameterView : INotifyPropertyChanged
    {
        /// <summary>
        /// The subscription to ParameterDataChanged lets the parameter's event hold a reference to
        /// this view for as long as the parameter keeps the handler.
        /// </summary>
        public ParameterView(Parameter parameter, Drive drive)
        {
            this.Parameter = parameter;
            //For copied parameters
            this.CurrentDrive = drive;
            parameter.ParameterDataChanged += OnValueChange;
        }

        public Parameter Parameter { get; }

        // expose parameter properties
        public bool CanCopyParam
        {
            get
            {
                return Parameter.CanCopyParam;
            }
        }
        //Parameter is edited by the user
        public bool ParamHasEdited
        {
            get
            {
                return Parameter.HasEdited;
            }
            set
            {
                Parameter.HasEdited = value;
            }
        }
        public bool ParamSameAsCopied
        {
            get
            {
                return Parameter.SameAsSource;
            }
            set
            {
                Parameter.SameAsSource = value;
            }
        }

        public bool HighlightParamCopied
        {
            get
            {
                return Parameter.HighlightCopiedParam;
            }
        }
        
        public Drive CurrentDrive { get; }

        // copied parameter does not have a value
        public virtual bool IsDefaultValue
        {
            // The base class reports the default value, so a plain ParameterView never triggers
            // the changed or user-parameter highlight in UpdateTabsFillColor.
            get 
            { 
                return true; 
            }
        }

        // copied parameter does not have a value
        public virtual bool IsUserDefaultValue
        {
            get 
            { 
                return true; 
            }
        }

        public string ShortDescription
        {
            get { return Parameter.ShortDescription; }
        }

        public string LongDescription
        {
            get { return Parameter.LongDescription; }
        }

        public string Units
        {
            get
            {
                RangeParameter rangeParameter = Parameter as RangeParameter;
                if (rangeParameter != null)
                {
                    return rangeParameter.Units;
                }
                return "";
            }
        }

        public bool IsVisible
        {
            set
            {
                
                Parameter.IsVisible = value;
            }
            get
            {
                return Parameter.IsVisible;
            }
            
        }

        public bool IsUpdateRequired
        {
            set
            {
                Parameter.RealTimeUpdate = value;
            }
            get
            {
                return Parameter.RealTimeUpdate;
            }
        }

        public bool IsReadOnly
        {
            get { return Parameter.IsReadOnly; }
        }

        public bool IsEditableInConnectMode
        {
            // Requires both the parameter's own flag and a connected drive.
            get { return Parameter.IsEditableInConnectMode && this.CurrentDrive.IsConnected; }
        }
        public bool NoCtrlModeChangedWhenConnected
        {
            // Also requires bit 0 of TerminalStatus. For example, a status of 5 (binary 101)
            // qualifies and 4 does not.
            get { return Parameter.NoCtrlModeChangeInConnectMode && CurrentDrive.IsConnected && (CurrentDrive.TerminalStatus & 1) == 1; }
        }

        public bool IsLocked
        {
            // A lock is ignored while the parameter is editable in connect mode.
            get { return Parameter.IsLocked && !IsEditableInConnectMode; }
        }

        public string LockedMessage
        {
            get { return Parameter.LockedMessage; }
        }

        public bool IsPLCParam
        {
            get { return Parameter.IsPLCParam; }
        }

        public bool IsHidden
        {
            get { return Parameter.IsHidden; }
        }

        public bool SupportVisiblilitySetting
        {
            get { return Parameter.IsVisibleControlEnabled; }
        }

        public bool ShowPLCParam
        {
            get { return Parameter.ShowPLCParam; }
        }

        // for example "P-09-01"
        public string GroupAndId
        {
            get
            {
                // A non-empty alternate number takes precedence. Otherwise the group's index name
                // is followed by ParamNum padded to two digits, so 1 becomes "01" and 123 stays
                // "123". A negative ParamNum gives an empty id.
                if(Parameter.AlterParamNumber != "")
                { 
                    return Parameter.AlterParamNumber;
                }
                else if (Parameter.ParamNum >= 0)
                {
                    return Parameter.OwningGroup.GroupIndexName + Parameter.ParamNum.ToString("D2");
                }

                return "";
            }
        }
        
        public virtual string Range
        {
            get
            {     
                // The base returns the placeholder "ERROR"; subclasses override it to supply a
                // real range.
                return "ERROR";
            }
        }

        public virtual string Value
        {
            get 
            { 
                return "ERROR"; 
            }
            // The base setter discards the assigned value.
            set { }
        }

        public virtual bool UserParamEditing { get; set; }

        /// <summary>
        /// Defaults to Value with no units appended unless it is overridden.
        /// </summary>
        public virtual string ValueWithUnits { get { return Value; } }
        public virtual string DefaultValue
        {
            get
            {
                return "ERROR";
            }
        }

        public virtual string UserDefaultDisplayValue
        {
            get
            {
                return "ERROR";
            }
        }

        /// <summary>
        /// Set by the owner of the view and read by UpdateTabsFillColor to decide whether this
        /// parameter counts toward tab highlighting.
        /// </summary>
        public bool UseNonDefaultHighlighting
        {
            set; get;
        }


        #region methods/events
        public virtual void RestoreDefaultValue()
        {
            // Delegates to the parameter; any resulting data change reaches bindings through
            // OnValueChange.
            this.Parameter.SetToDefault();
        }

        private void OnValueChange(object sender, EventArgs eventArguments)
        {
            // The null check skips raising the event when nothing is subscribed. Only Range and
            // DefaultValue are announced, not Value.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Range"));
                PropertyChanged(this, new PropertyChangedEventArgs("DefaultValue"));
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }

}

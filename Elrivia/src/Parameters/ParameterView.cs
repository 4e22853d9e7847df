/*
 * Wraps a Parameter and its Drive for data binding, passing most properties straight through to
 * the Parameter and combining a few with the drive's connection state. The constructor subscribes
 * to the parameter's ParameterDataChanged event, and each time it fires, bound views are told that
 * Range and DefaultValue changed. Value, Range, DefaultValue, UserDefaultDisplayValue and the
 * default-value flags are virtual with fixed base results, so a derived view supplies the real
 * values.
 */
using DriveSupport;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Elrivia.Parameters
{
    /**
     * Provides user interface view of the @Parameter class.
     */
    /// <summary> Provides user interface view of the Parameter class in ParameterView To View Convention. </summary>
    public class ParameterView : INotifyPropertyChanged
    {
        /// <summary> Default Constructor for the ParameterView class. </summary>
        public ParameterView(Parameter parameter, Drive drive)
        {
            Parameter = parameter;
            CurrentDrive = drive;
            // From here on the parameter's event holds a reference to this view, so OnValueChange
            // runs on every data change after construction.
            parameter.ParameterDataChanged += OnValueChange;
        }

        public Parameter       Parameter       { get; }
        public bool            CanCopyParam
        {
            get { return Parameter.CanCopyParam;  }
        }

        public bool ParamHasEdited
        {
            get { return Parameter.HasEdited; }
            set { Parameter.HasEdited = value; }
        }

        public bool ParamSameAsCopied
        {
            get { return Parameter.SameAsSource; }
            set { Parameter.SameAsSource = value; }
        }

        public bool HighlightParamCopied
        {
            get { return Parameter.HighlightCopiedParam; }
        }
        public Drive CurrentDrive { get; }
        public virtual bool IsDefaultValue
        {
            get {return true;}
          
        }
       
        public virtual bool IsUserDefaultValue
        {
            get { return true; }
          
        }
        public string          ShortDescription
        {
            get { return Parameter.ShortDescription; }
        }
        public string          LongDescription
        {
            get { return Parameter.LongDescription; }
        }
        public string          Units
        {
            // Only a RangeParameter has units; any other parameter kind gives an empty string.
            get { return Parameter is RangeParameter ? (Parameter as RangeParameter).Units : ""; }
        }
        public bool         IsVisible
        {
            get { return Parameter.IsVisible; }
            set { Parameter.IsVisible = value; }
        }
        public bool         IsUpdateRequired
        {
            get { return Parameter.RealTimeUpdate;  }
            set { Parameter.RealTimeUpdate = value; }
        }

        public bool         IsReadOnly
        {
            get { return Parameter.IsReadOnly; } 
        }

        public bool IsEditableInConnectMode
        {
            // This is false whenever the drive is disconnected, even if the parameter allows edits
            // in connect mode.
            get { return Parameter.IsEditableInConnectMode && CurrentDrive.IsConnected; }
        }
        public bool NoCtrlModeChangedWhenConnected
        {
            // All three must hold: the parameter flag, a connected drive, and the lowest bit of
            // TerminalStatus set. Other bits of TerminalStatus do not affect the result.
            get {return Parameter.NoCtrlModeChangeInConnectMode && CurrentDrive.IsConnected && ((CurrentDrive.TerminalStatus & 0x1 ) == 0x1);}
        }

        public bool         IsLocked
        {
            // A parameter that can be edited on a connected drive reports as unlocked, so the lock
            // only takes effect offline or for parameters without that flag.
            get { return Parameter.IsLocked && !IsEditableInConnectMode; }
        }
        public string       LockedMessage
        {
            get { return Parameter.LockedMessage; }
        }
        public bool         IsPLCParam
        {
            get { return Parameter.IsPLCParam; }
        }
        public bool         IsHidden
        {
            get { return Parameter.IsHidden; }
        }
        public bool      SupportVisiblilitySetting
        {
            get { return Parameter.IsVisibleControlEnabled; }
        }
        public bool         ShowPLCParam
        {
            get { return Parameter.ShowPLCParam; }
        }

        public string       GroupAndId
        {
            // A non-empty AlterParamNumber wins. Otherwise the group index name is joined with
            // ParamNum padded by D2 to at least two digits, so a group named P with ParamNum 5
            // gives P05. A negative ParamNum gives an empty string.
            get { if (Parameter.AlterParamNumber != "") return Parameter.AlterParamNumber; return Parameter.ParamNum >= 0 ? Parameter.OwningGroup.GroupIndexName + Parameter.ParamNum.ToString("D2") : ""; }
         
        }

        public virtual string Range
        {
            get {return "ERROR";}
        }

        /// <summary>
        /// The base getter returns the literal ERROR and the setter discards its input.
        /// ValueWithUnits shows this same text unless it is overridden.
        /// </summary>
        public virtual string Value
        {
             get {return "ERROR";}

            set {}
        }
        public virtual bool UserParamEditing { get; set; }
 

        public virtual string ValueWithUnits
        {
            get { return Value; }

        }
        public virtual string DefaultValue
        {
            get {return "ERROR";}
        }
  
        public virtual string UserDefaultDisplayValue
        {
            get { return "ERROR"; }
        }
        public bool UseNonDefaultHighlighting { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Restore the Parameter Value to the Default Value. </summary>
        public virtual void RestoreDefaultValue()
        {
             Parameter.SetToDefault();
        }

        private void OnValueChange(object sender, EventArgs eventArguments)
        {
            // The event is null when nothing has subscribed, so raising it without this check
            // would throw.
            if (PropertyChanged == null)
                return;
            // Only Range and DefaultValue are announced, so bindings to other properties are not
            // refreshed by this handler.
            PropertyChanged(this, new PropertyChangedEventArgs("Range"));
            PropertyChanged(this, new PropertyChangedEventArgs("DefaultValue"));
        }
    }
}

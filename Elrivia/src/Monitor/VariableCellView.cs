/*
 * Presents one monitored drive variable as a table cell. Label, hint, address, value text, width
 * and colour all come from the assigned DriveVariable and the drive, with fixed fallbacks when no
 * variable is set. Assigning Variable starts or stops monitoring of its address on the drive.
 * Every drive StateUpdated is passed on as ValueUpdated, so a UI can re-read Value and
 * ValueColour, which query the drive on each read.
 */
using System;
using System.Windows.Media;
using DriveSupport;

namespace Elrivia.Monitor {
    public class VariableCellView
    {
        #region Delegates

        public delegate void ValueUpdatedEventHandler();

        #endregion

        #region Constants

        private const String DefaultCellValue = "#";

        #endregion

        #region Static Fields

        /// <summary>
        /// Black, copied component by component from a System.Drawing colour into a WPF brush; used
        /// when the cell has no variable.
        /// </summary>
        private static readonly Brush DefaultValueColour = new SolidColorBrush(Color.FromArgb(System.Drawing.Color.Black.A, System.Drawing.Color.Black.R, System.Drawing.Color.Black.G, System.Drawing.Color.Black.B));

        #endregion

        #region Fields

        private DriveVariable variable = null;

        #endregion

        #region Constructors and Finalizers

        internal VariableCellView(Drive drive)
        {
            this.Drive = drive ?? throw new ArgumentNullException("Null drive supplied.");

            // VariablesTableView.RemoveCell detaches this handler again, which is why
            // ReactToDriveStateUpdated is internal.
            this.Drive.StateUpdated += this.ReactToDriveStateUpdated;
        }

        #endregion

        #region Public Properties

        public String Label
        {
            get
            {
                if (this.Variable == null) {
                    return " ";
                }

                return this.Variable.Name;
            }
        }

        public String Hint
        {
            get
            {
                return this.Variable?.Description;
            }
        }

        public int VariableID
        {
            get
            {
                // -1 marks an empty cell in address comparisons such as those in
                // DriveView.UpdateVariableDescription.
                return this.Variable?.Address ?? (-1);
                
            }
        }

        public String Value
        {
            get
            {
                if (this.Variable == null) {
                    return "";
                }

                return this.Drive.GetVariableValue(this.Variable.Address);
            }
        }

        public UInt32 DefaultNumberOfCharacters
        {
            get
            {

                if (this.Variable == null)
                {
                    // An empty cell is sized for one character, the length of DefaultCellValue.
                    return (UInt32)VariableCellView.DefaultCellValue.Length;
                }

                return this.Drive.GetDefaultNumberOfVariableCharacters(this.Variable.Address);
            }
        
        }

        public Brush ValueColour
        {
            get
            {
                if ( this.Variable == null ) {
                    return VariableCellView.DefaultValueColour;
                }
                
                return this.Drive.MonitorVariableBrush(this.Variable.Address);
            }
        }

        protected Drive Drive { get; }

        #endregion
        #region Protected Properties

        protected internal virtual DriveVariable Variable
        {
            get
            {
                return this.variable;
            }
            set
            {
                // Going from a variable to null stops monitoring the old address. Any other change
                // to a different value starts monitoring the new address. Assigning the same
                // variable again leaves the drive untouched.
                if (this.variable != null && value == null) {
                    this.Drive.StopMonitoringVariable(this.variable.Address);
                } else if (this.variable != value) {
                    this.Drive.StartMonitoringVariable(value.Address);
                }

                this.variable = value;
            }
        }
        #endregion

        #region Events

        public event ValueUpdatedEventHandler ValueUpdated;

        #endregion

        #region Methods

        internal void ReactToDriveStateUpdated()
        {
            this.ValueUpdated?.Invoke();
        }

        #endregion
    }
}

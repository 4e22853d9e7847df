/*
 * Presents one drive status flag of a PLC container as a two-state switch with captions. The
 * chosen Functions member decides, through parallel switch statements, which localized name is
 * shown, which container property State reads and writes, and which captions stand for true and
 * false. No flag value is kept here. Every State access goes straight to the container, so several
 * views over one container share the same state. A new member needs a case in all four switches;
 * otherwise it falls to the defaults.
 */
using System.Windows;

using DriveSupport;

using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc {
    public class SimulationDriveStatusView {
        /// <summary>
        /// Each member pairs with one container property, as the State switches show.
        /// RunningStopped, TrippedHealthy and AutoHand are the only members with their own captions
        /// for both states.
        /// </summary>
        public enum Functions {
            RunningStopped,
            TrippedHealthy,
            AutoHand,
            Inhibit,
            External24V,
            Fire,
            Standby,
            UOTorq,
            PumpStir,
            Mainloss,
            Overload,
            Foldback
        }

        /// <summary>
        /// Read and written only through State; this class keeps just the reference.
        /// </summary>
        private readonly PlcContainer container;
        /// <summary>
        /// Fixed at construction, so a view never changes which flag it stands for.
        /// </summary>
        private readonly Functions function;

        /// <summary>
        /// Stores the two arguments only; nothing is read from the container until State is used.
        /// </summary>
        public SimulationDriveStatusView(Functions function, PlcContainer container) {
            this.container = container;
            this.function = function;
        }

        public string Name {
            get {
                // RunningStopped and TrippedHealthy both return the same general drive status
                // label; they differ only in their true and false captions.
                switch (function) {
                        case Functions.RunningStopped:
                        return Strings.plcDriveStatus;
                        case Functions.TrippedHealthy:
                        return Strings.plcDriveStatus;
                        case Functions.AutoHand:
                        return Strings.plcDriveStatusAutoHand;
                        case Functions.Inhibit:
                        return Strings.plcDriveStatusInhibit;
                        case Functions.External24V:
                        return Strings.plcDriveStatusExt24;
                        case Functions.Fire:
                        return Strings.plcDriveStatusFire;
                        case Functions.Standby:
                        return Strings.plcDriveStatusStandby;
                        case Functions.UOTorq:
                        return Strings.plcDriveStatusUOTorq;
                        case Functions.PumpStir:
                        return Strings.plcDriveStatusPumpstir;
                        case Functions.Mainloss:
                        return Strings.plcDriveStatusMainloss;
                        case Functions.Overload:
                        return Strings.plcDriveStatusOverload;
                        case Functions.Foldback:
                        return Strings.plcDriveStatusFoldback;
                    // Reached only by a value outside the declared members, which then shows the
                    // literal text instead of a localized string.
                    default:
                        return "True";
                }
            }
        }

        /// <summary>
        /// State is the only member that touches the container; Name and the two caption properties
        /// depend on function alone.
        /// </summary>
        public bool State {
            get {
                // Reads the live container property each time, so the result follows any change
                // made by the container or by another view.
                switch (function) {
                        case Functions.RunningStopped:
                        // Running is the true state, so a stopped drive reads false and shows the
                        // ValueFalseLabel caption.
                        return container.IsDriveRunning;
                        case Functions.TrippedHealthy:
                        // Tripped is the true state; a healthy drive reads false.
                        return container.IsDriveTripped;
                        case Functions.AutoHand:
                        return container.IsDriveAutoInMode;
                        case Functions.Inhibit:
                        return container.IsDriveInhibited;
                        case Functions.External24V:
                        return container.IsDriveInExternal24VMode;
                        case Functions.Fire:
                        return container.IsDriveInFireMode;
                        case Functions.Standby:
                        return container.IsDriveStandby;
                        case Functions.UOTorq:
                        return container.IsDriveUOTorq;
                        case Functions.PumpStir:
                        return container.IsDrivePumpStir;
                        case Functions.Mainloss:
                        return container.IsDriveMainloss;
                        case Functions.Overload:
                        return container.IsDriveOverload;
                        case Functions.Foldback:
                        return container.IsDriveFoldback;
                    // An undeclared value reads as false.
                    default:
                        return false;
                }
            }
            set {
                // Writes straight to the container; for example, assigning true for RunningStopped
                // sets container.IsDriveRunning to true. This switch has no default, so a value
                // without a case is ignored and writing it changes nothing.
                switch (function) {
                        case Functions.RunningStopped:
                        container.IsDriveRunning = value;
                        break;
                        case Functions.TrippedHealthy:
                        container.IsDriveTripped = value;
                        break;
                        case Functions.AutoHand:
                        container.IsDriveAutoInMode = value;
                        break;
                        case Functions.Inhibit:
                        container.IsDriveInhibited = value;
                        break;
                        case Functions.External24V:
                        container.IsDriveInExternal24VMode = value;
                        break;
                        case Functions.Fire:
                        container.IsDriveInFireMode = value;
                        break;
                        case Functions.Standby:
                        container.IsDriveStandby = value;
                        break;
                        case Functions.UOTorq:
                        container.IsDriveUOTorq = value;
                        break;
                        case Functions.PumpStir:
                        container.IsDrivePumpStir = value;
                        break;
                        case Functions.Mainloss:
                        container.IsDriveMainloss = value;
                        break;
                        case Functions.Overload:
                        container.IsDriveOverload = value;
                        break;
                        case Functions.Foldback:
                        container.IsDriveFoldback = value;
                        break;
                }
            }
        }

        /// <summary>
        /// The caption shown when State is true.
        /// </summary>
        public string ValueTrueLabel {
            get {
                // Only RunningStopped, TrippedHealthy and AutoHand get specific captions (running,
                // tripped and auto). Every other member, and the default, falls back to the
                // general true caption.
                switch (function) {
                        case Functions.RunningStopped:
                        return Strings.plcDriveStatusRunning;
                        case Functions.TrippedHealthy:
                        return Strings.plcDriveStatusTripped;
                        case Functions.AutoHand:
                        return Strings.plcDriveStatusAuto;
                        case Functions.Inhibit:
                        return Strings.plcValueTrue;
                        case Functions.External24V:
                        return Strings.plcValueTrue;
                        case Functions.Fire:
                        return Strings.plcValueTrue;
                        case Functions.Standby:
                        return Strings.plcValueTrue;
                        case Functions.UOTorq:
                        return Strings.plcValueTrue;
                        case Functions.PumpStir:
                        return Strings.plcValueTrue;
                        case Functions.Mainloss:
                        return Strings.plcValueTrue;
                        case Functions.Overload:
                        return Strings.plcValueTrue;
                        case Functions.Foldback:
                        return Strings.plcValueTrue;
                    default:
                        return Strings.plcValueTrue;
                }
            }
        }

        /// <summary>
        /// The caption shown when State is false.
        /// </summary>
        public string ValueFalseLabel {
            get {
                // Mirrors ValueTrueLabel: stopped, healthy and hand for the first three members,
                // and the general false caption for the rest. Keep the two switches aligned so
                // each flag's pair of captions matches.
                switch (function) {
                        case Functions.RunningStopped:
                        return Strings.plcDriveStatusStopped;
                        case Functions.TrippedHealthy:
                        return Strings.plcDriveStatusHealthy;
                        case Functions.AutoHand:
                        return Strings.plcDriveStatusHand;
                        case Functions.Inhibit:
                        return Strings.plcValueFalse;
                        case Functions.External24V:
                        return Strings.plcValueFalse;
                        case Functions.Fire:
                        return Strings.plcValueFalse;
                        case Functions.Standby:
                        return Strings.plcValueFalse;
                        case Functions.UOTorq:
                        return Strings.plcValueFalse;
                        case Functions.PumpStir:
                        return Strings.plcValueFalse;
                        case Functions.Mainloss:
                        return Strings.plcValueFalse;
                        case Functions.Overload:
                        return Strings.plcValueFalse;
                        case Functions.Foldback:
                        return Strings.plcValueFalse;
                    default:
                        return Strings.plcValueFalse;
                }
            }
        }
    }
}

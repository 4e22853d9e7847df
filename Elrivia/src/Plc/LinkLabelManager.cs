using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Elrivia.Collections;

namespace Elrivia.Plc {
    /// <summary>
    /// Class for performing check on naming of link connection
    /// </summary>
    public class LinkLabelManager {
        // All the used names as source of a label link
        private readonly List<string> usedFromDataLabels = new List<string>();
        /// <summary>
        /// Names are tracked per signal type and per direction. Each name appears at most once in a
        /// list, and the empty name is never recorded.
        /// </summary>
        private readonly List<string> usedFromLogicLabels = new List<string>();

        // All the used names as destination of a label link
        private readonly List<string> usedToDataLabels = new List<string>();
        private readonly List<string> usedToLogicLabels = new List<string>();

        /// <summary>
        /// Clear all the names being held in this object
        /// </summary>
        public void Clear() {
            usedFromLogicLabels.Clear();
            usedFromDataLabels.Clear();
            usedToLogicLabels.Clear();
            usedToDataLabels.Clear();
        }

        /// <summary>
        /// Add a name as the destination of the link
        /// </summary>
        /// <param name="label">The name to be added</param>
        public void AddLinkToLabel(string label, SignalType signalType) {
            // An empty name means no link; it is neither recorded here nor rejected by the
            // validity checks.
            if (label == "") return;
            if (signalType == SignalType.Logic) {
                if (!usedToLogicLabels.Contains(label))
                    usedToLogicLabels.Add(label);
            } else {
                if (!usedToDataLabels.Contains(label))
                    usedToDataLabels.Add(label);
            }
        }

        /// <summary>
        /// Add a name as the source of a link
        /// </summary>
        /// <param name="label">The nmae to be added</param>
        public void AddLinkFromLabel(string label, SignalType signalType) {
            if (label == "") return;
            if (signalType == SignalType.Logic) {
                if (!usedFromLogicLabels.Contains(label))
                    usedFromLogicLabels.Add(label);
            } else {
                if (!usedFromDataLabels.Contains(label))
                    usedFromDataLabels.Add(label);
            }
        }

        /// <summary>
        /// Get collection of names that can be used as destination of a link
        /// </summary>
        /// <returns>Collection of names</returns>
        public IEnumerable<string> GetSuggestedLinkToLabels(SignalType signalType) {
            // A destination can only take a name that already exists as a source of the same
            // signal type.
            if (signalType == SignalType.Logic)
                return new BasicCollection<string>(usedFromLogicLabels);
            return new BasicCollection<string>(usedFromDataLabels);
        }

        /// <summary>
        /// Get collection of names that can be used as source of a link
        /// </summary>
        /// <returns>Collection of names</returns>
        public IEnumerable<string> GetSuggestedLinkFromLabels(SignalType signalType) {
            // Lists destinations of the given type that still have no source, as candidate names
            // for a new source.
            BasicCollection<string> result = new BasicCollection<string>();
            if (signalType == SignalType.Logic) {
                foreach (string label in usedToLogicLabels)
                    if (!usedFromLogicLabels.Contains(label))
                        result.Add(label);
            } else {
                foreach (string label in usedToDataLabels)
                    if (!usedFromDataLabels.Contains(label))
                        result.Add(label);
            }
            return result;
        }

        /// <summary>
        /// Check if a name is valid to be used as a destination of a link
        /// </summary>
        /// <param name="label">The name</param> 
        /// <returns>true for being valid and false for not being valid</returns>
        public bool IsLinkToLabelValid(string label, SignalType signalType) {
            if (label == "") return true;
            // A destination may reuse a name of its own type, since many destinations can share
            // one source. It is rejected only when the other signal type already uses the name.
            if (signalType == SignalType.Logic) {
                if (usedFromDataLabels.Contains(label)) return false;
                if (usedToDataLabels.Contains(label)) return false;
            } else {
                if (usedFromLogicLabels.Contains(label)) return false;
                if (usedToLogicLabels.Contains(label)) return false;
            }
            return true;
        }

        /// <summary>
        /// Check if a name is valid to be used as a source of a link
        /// </summary>
        /// <param name="label">The name</param> 
        /// <returns>true for being valid and false for not being valid</returns>
        public bool IsLinkFromLabelValid(string label, SignalType signalType) {
            if (label == "") return true;
            // A source name must be unique across both types and must not already be a destination
            // of the other type. For example, after AddLinkFromLabel("A", Logic), "A" is rejected
            // here for both types and as a Data destination.
            if (signalType == SignalType.Logic) {
                if (usedFromLogicLabels.Contains(label)) return false;
                if (usedFromDataLabels.Contains(label)) return false;
                if (usedToDataLabels.Contains(label)) return false;
            } else {
                if (usedFromDataLabels.Contains(label)) return false;
                if (usedFromLogicLabels.Contains(label)) return false;
                if (usedToLogicLabels.Contains(label)) return false;
            }
            return true;
        }

        /// <summary>
        /// Check if a name has already been the destination of a link
        /// </summary>
        /// <param name="label">The name to be checked</param>
        /// <returns>true for already been used and false for not yet been used</returns>
        public bool IsLinkToLabelUsed(string label, SignalType signalType) {
            // Unlike the validity checks, the empty name gets no special case here.
            if (signalType == SignalType.Logic) return usedToLogicLabels.Contains(label);
            return usedToDataLabels.Contains(label);
        }

        /// <summary>
        /// Check if a name has already been the source of a link
        /// </summary>
        /// <param name="label">The name to be checked</param>
        /// <returns>true for already been used and false for not yet been used</returns>
        public bool IsLinkFromLabelUsed(string label, SignalType signalType) {
            if (signalType == SignalType.Logic) return usedFromLogicLabels.Contains(label);
            return usedFromDataLabels.Contains(label);
        }
    }
}

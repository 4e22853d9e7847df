/*
 * Tracks which of a drive type's optional variables a user has chosen to monitor and keeps up to
 * four of those choices in application settings, kept separately for each comms type. The
 * constructor indexes the optional variables by name. For online drives it then reads the four
 * saved addresses for the drive's comms type and re-selects the matching variables through Add.
 * Add, Remove and Replace each change the ordered selection, raise their event and then rewrite
 * the saved slots. Position in the selection decides which saved slot a variable goes to.
 */
using System;
using System.Collections.Generic;
using DriveSupport;
using Elrivia.OptiToolsStudio.Properties;

namespace Elrivia.Monitor {
    public class UserVariables
    {
        public delegate void AddedEventHandler(DriveVariable variable);
        public delegate void RemovedEventHandler(DriveVariable variable);
        public delegate void ReplacedEventHandler(DriveVariable existingVariable, DriveVariable newVariable);

        /// <summary>
        /// Sorted by name, so GetAvailable yields variables in name order rather than in definition
        /// order.
        /// </summary>
        private readonly SortedDictionary<string, DriveVariable> availableVariables = new SortedDictionary<string, DriveVariable>();
        /// <summary>
        /// Order matters: entry n is saved to setting slot n+1. Add and Replace keep entries
        /// unique, and both reject null.
        /// </summary>
        private readonly List<DriveVariable> selectedVariables = new List<DriveVariable>();

        internal UserVariables(DriveDefinition driveDefinition, global::DriveSupport.Drive drive)
        {
            DriveDefinition = driveDefinition ?? throw new ArgumentNullException("Null drive definition supplied.");


            // Make a note of all optional user variables defined by this type of drive and ensure that each one is unique.
            foreach (DriveVariable variable in driveDefinition.GetOptionalVariables())
            {
                // A repeated name fails the whole construction, so no instance ever holds two
                // variables under one name.
                if (availableVariables.ContainsKey(variable.Name))
                {
                    throw new ArgumentException("Two optional variables with the same name exist.");
                }
                availableVariables.Add(variable.Name, variable);
            }

            // Saved choices are restored only for online drives; other data sources start
            // with an empty selection.
            if (drive.DriveDataSource == DriveDataSource.Online)
            {
                // The slots are copied into this local array before restoring. Restoring calls
                // Add, which overwrites the settings, so reading the settings directly during the
                // loop would see changed values.
                int[] addresses = new int[4];
                // Comms types other than these three have no saved slots, and their selection
                // starts empty.
                if (driveDefinition.CommsType == "P2")
                {
                    addresses[0] = Settings.Default.MonitorP2User1;
                    addresses[1] = Settings.Default.MonitorP2User2;
                    addresses[2] = Settings.Default.MonitorP2User3;
                    addresses[3] = Settings.Default.MonitorP2User4;
                    // No handler can be subscribed yet, so the Added events raised while restoring
                    // go nowhere. Each restored variable still triggers a save.
                    GetSavedUserVariables(addresses);
                }
                else if(driveDefinition.CommsType == "E2")
                {
                    addresses[0] = Settings.Default.MonitorE2User1;
                    addresses[1] = Settings.Default.MonitorE2User2;
                    addresses[2] = Settings.Default.MonitorE2User3;
                    addresses[3] = Settings.Default.MonitorE2User4;
                    GetSavedUserVariables(addresses);
                }
                else if (driveDefinition.CommsType == "P")
                {
                    addresses[0] = Settings.Default.MonitorPUser1;
                    addresses[1] = Settings.Default.MonitorPUser2;
                    addresses[2] = Settings.Default.MonitorPUser3;
                    addresses[3] = Settings.Default.MonitorPUser4;
                    GetSavedUserVariables(addresses);
                }
            }
        }

        internal DriveDefinition DriveDefinition { get; }

        public uint AvailableCount => (uint)availableVariables.Count;
        public uint SelectedCount => (uint)selectedVariables.Count;

        public event AddedEventHandler Added;
        public event RemovedEventHandler Removed;
        public event ReplacedEventHandler Replaced;

        /// <summary>
        /// A zero address ends the saved list. For example, {12, 0, 30, 0} restores only the
        /// variable at 12. An address that matches no available variable is skipped, but later
        /// slots are still tried.
        /// </summary>
        private void GetSavedUserVariables(int[] address)
        {
            for (int i = 0; i < 4; i++)
            {
                if (address[i] == 0)
                {
                    break;
                }

                // This is a linear search by address; the first variable with a matching address
                // wins.
                foreach (DriveVariable variable in availableVariables.Values)
                {                    
                    if (address[i] == variable.Address)
                    {
                        Add(variable);
                        break;
                    }
                }
            }    
            
        }

        /// <summary>
        /// The loop runs one past the last selected entry, up to four slots. With two selected,
        /// slots 1 and 2 get addresses, slot 3 gets 0 and slot 4 is left as it was. Restoring stops
        /// at slot 3's zero, so slot 4 is never read. With four or more selected, only the first
        /// four are written and no slot is cleared.
        /// </summary>
        private void SaveUserVariable(List<DriveVariable> variables)
        {
            for (int number = 0; number <= variables.Count && number < 4; number++)
            {
                // A null entry ends writing at that slot, leaving it and any later slots
                // unchanged.
                if (number < variables.Count && variables[number] == null)
                {
                    break;
                }

                // The slot after the last selected variable is cleared so that removed variables are not restored.
                int address = number < variables.Count ? variables[number].Address : 0;

                // With any other comms type nothing is written, but Save below still runs.
                if (DriveDefinition.CommsType == "P2")
                {
                    if (number == 0)
                    {
                        Settings.Default.MonitorP2User1 = address;
                    }
                    else if (number == 1)
                    {
                        Settings.Default.MonitorP2User2 = address;
                    }
                    else if (number == 2)
                    {
                        Settings.Default.MonitorP2User3 = address;
                    }
                    else if (number == 3)
                    {
                        Settings.Default.MonitorP2User4 = address;
                    }
                }
                else if (DriveDefinition.CommsType == "E2")
                {
                    if (number == 0)
                    {
                        Settings.Default.MonitorE2User1 = address;
                    }
                    else if (number == 1)
                    {
                        Settings.Default.MonitorE2User2 = address;
                    }
                    else if (number == 2)
                    {
                        Settings.Default.MonitorE2User3 = address;
                    }
                    else if (number == 3)
                    {
                        Settings.Default.MonitorE2User4 = address;
                    }
                }
                else if (DriveDefinition.CommsType == "P")
                {
                    if (number == 0)
                    {
                        Settings.Default.MonitorPUser1 = address;
                    }
                    else if (number == 1)
                    {
                        Settings.Default.MonitorPUser2 = address;
                    }
                    else if (number == 2)
                    {
                        Settings.Default.MonitorPUser3 = address;
                    }
                    else if (number == 3)
                    {
                        Settings.Default.MonitorPUser4 = address;
                    }
                }
            }
            // Settings are saved after every change to the selection, including each Add during
            // restore.
            Settings.Default.Save();
        }

        /// <summary>
        /// Events are raised through these helpers so that an event with no subscribers is simply
        /// skipped.
        /// </summary>
        private void RaiseAdded(DriveVariable variable)
        {
            if (Added != null)
            {
                Added(variable);
            }
        }

        /// <summary>
        /// Adding a variable that is already selected does nothing: no event is raised and nothing
        /// is saved. New variables go to the end, so a fifth or later selection is kept in memory
        /// but never saved.
        /// </summary>
        public void Add(DriveVariable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("Null variable supplied.");
            }
            if (selectedVariables.Contains(variable))
            {
                return;
            }
            selectedVariables.Add(variable);
            RaiseAdded(variable);            

            SaveUserVariable(selectedVariables);
        }

        private void RaiseRemoved(DriveVariable variable)
        {
            if (Removed != null)
            {
                Removed(variable);
            }
        }

        /// <summary>
        /// Unlike Add, removing an unselected variable throws. Later entries move up one slot; for
        /// example, removing A from [A, B, C] saves B, C, 0.
        /// </summary>
        public void Remove(DriveVariable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("Null variable supplied.");
            }
            if (!selectedVariables.Contains(variable))
            {
                throw new ArgumentException("Variable not selected.");
            }
            selectedVariables.Remove(variable);
            RaiseRemoved(variable);

            SaveUserVariable(selectedVariables);
        }

        private void RaiseReplaced(DriveVariable existingVariable, DriveVariable newVariable)
        {
            if (Replaced != null)
            {
                Replaced(existingVariable, newVariable);
            }
        }

        /// <summary>
        /// The existing variable must be selected and the new one must not be. These two checks
        /// throw different exception types.
        /// </summary>
        public void Replace(DriveVariable existingVariable, DriveVariable newVariable)
        {
            if (existingVariable == null || newVariable == null)
            {
                throw new ArgumentNullException("Null variable supplied.");
            }
            if (!selectedVariables.Contains(existingVariable))
            {
                throw new ArgumentOutOfRangeException("Existing variable not selected.");
            }
            if (selectedVariables.Contains(newVariable))
            {
                throw new ArgumentException("New variable already selected.");
            }
            // The swap happens in place, so the new variable takes over the old one's saved slot,
            // unlike Remove followed by Add.
            selectedVariables[selectedVariables.IndexOf(existingVariable)] = newVariable;
            RaiseReplaced(existingVariable, newVariable);

            SaveUserVariable(selectedVariables);
        }

        /// <summary>
        /// Returns the dictionary's live value collection rather than a copy.
        /// </summary>
        public IEnumerable<DriveVariable> GetAvailable()
        {

            return availableVariables.Values;
        }

        public bool IsSelected(DriveVariable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("Null variable supplied.");
            }
            return selectedVariables.Contains(variable);
        }

        /// <summary>
        /// Returns the selection list itself, so callers see later changes as they happen.
        /// </summary>
        public IEnumerable<DriveVariable> GetSelected()
        {
            return selectedVariables;
        }
    }
}

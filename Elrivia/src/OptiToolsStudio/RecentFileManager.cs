namespace Elrivia.OptiToolsStudio
{
    using Elrivia.OptiToolsStudio.Properties;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A repository for features file types
    /// </summary>
    public static  class RecentFileManager
    {
        /// <summary>
        /// The maximum number of recent files to store
        /// </summary>
        private const int MaxRecentFileEntries = 10;

        /// <summary>
        /// Store the recent project file paths
        /// </summary>
        private static readonly List<string> recentProjectFiles;

        /// <summary>
        /// Store the recent parameter file paths
        /// </summary>
        private static readonly List<string> recentParameterFiles;

        /// <summary>
        /// Store the recent PLC file paths
        /// </summary>
        private static readonly List<string> recentPlcFiles;

        /// <summary>
        /// Initializes static members of the <see cref="RecentFileManager" /> class.
        /// </summary>
        static RecentFileManager()
        {
            // The lists are created before LoadRecentFileHistory fills them. The history is loaded
            // once, on first use of any member.
            recentProjectFiles = new List<string>();
            recentParameterFiles = new List<string>();
            recentPlcFiles = new List<string>();

            LoadRecentFileHistory();
        }

        /// <summary>
        /// Gets the recent project file paths.
        /// </summary>
        /// <value>The recent project file paths.</value>
        public static IEnumerable<string> RecentProjectFiles
        {
            get
            {
                // Returns the live list, not a copy. It is ordered most recent first and changes
                // on the next add.
                return recentProjectFiles;
            }
        }

        /// <summary>
        /// Gets the recent Parameter file paths.
        /// </summary>
        /// <value>The recent Parameter file paths.</value>
        public static IEnumerable<string> RecentParameterFiles
        {
            get
            {
                return recentParameterFiles;
            }
        }

        /// <summary>
        /// Gets the recent PLC file paths.
        /// </summary>
        /// <value>The recent PLC file paths.</value>
        public static IEnumerable<string> RecentPlcFiles
        {
            get
            {
                return recentPlcFiles;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are recent project files.
        /// </summary>
        /// <value>
        ///   <c>true</c> if there are recent project files; otherwise, <c>false</c>.
        /// </value>
        public static bool HasRecentProjectFiles
        {
            get
            {
                return recentProjectFiles.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are recent Parameter files.
        /// </summary>
        /// <value>
        ///   <c>true</c> if there are recent parameter files; otherwise, <c>false</c>.
        /// </value>
        public static bool HasRecentParameterFiles
        {
            get
            {
                return recentParameterFiles.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are recent PLC files.
        /// </summary>
        /// <value>
        ///   <c>true</c> if there are recent PLC files; otherwise, <c>false</c>.
        /// </value>
        public static bool HasRecentPlcFiles
        {
            get
            {
                return recentPlcFiles.Count > 0;
            }
        }

        /// <summary>
        /// Stores a project file path to recent projects memory.
        /// </summary>
        /// <param name="filePath">The project file path.</param>
        public static void AddOrPromoteProjectFile(string filePath)
        {
            StoreOrPromoteRecentFilePath(recentProjectFiles, filePath);
        }

        /// <summary>
        /// Stores a Parameter file path to recent projects memory.
        /// </summary>
        /// <param name="filePath">The Parameter file path.</param>
        public static void AddOrPromoteParameterFile(string filePath)
        {
            StoreOrPromoteRecentFilePath(recentParameterFiles, filePath);
        }

        /// <summary>
        /// Stores a PLC file path to recent projects memory.
        /// </summary>
        /// <param name="filePath">The PLC file path.</param>
        public static void AddOrPromotePlcFile(string filePath)
        {
            StoreOrPromoteRecentFilePath(recentPlcFiles, filePath);
        }

        /// <summary>
        /// Stores or promotes a recent file path on the most used file list.
        /// </summary>
        /// <param name="recentFiles">The recent file list.</param>
        /// <param name="filePath">The file path to promote or store.</param>
        private static void StoreOrPromoteRecentFilePath(List<string> recentFiles, string filePath)
        {
            // Paths are compared by exact, case-sensitive string equality, so one file written
            // with different casing or separators takes two slots.
            if (recentFiles.Contains(filePath))
            {
                // Promote to the top most used files list
                recentFiles.Remove(filePath);
                // Promotion keeps the count unchanged, so this branch needs no trimming.
                recentFiles.Insert(0, filePath);
            }
            else
            {
                // Add the new file to the top more used list
                recentFiles.Insert(0, filePath);

                // If the list is now over the maximum size, remove the last item, as this will be the least recently used one
                if (recentFiles.Count > MaxRecentFileEntries)
                {
                    // Example: with 10 entries, inserting a new path makes 11, and the oldest, now
                    // at index 10, is dropped. The cap is enforced only here, so lists loaded from
                    // settings are not trimmed.
                    recentFiles.RemoveAt(recentFiles.Count - 1);
                }
            }

            // Save the changes
            SaveRecentFileHistory();
            
        }

        /// <summary>
        /// Saves the recent file history.
        /// </summary>
        private static void SaveRecentFileHistory()
        {
            // Every change rewrites all three lists and saves the settings, so the stored order
            // matches memory after each add. These settings collections must be non-null here and
            // when loading.
            Settings.Default.RecentProjectFiles.Clear();

            foreach (string recentFile in recentProjectFiles)
            {
                Settings.Default.RecentProjectFiles.Add(recentFile);
            }


            Settings.Default.RecentParameterFiles.Clear();

            foreach (string recentFile in recentParameterFiles)
            {
                Settings.Default.RecentParameterFiles.Add(recentFile);
            }


            Settings.Default.RecentPlcFiles.Clear();

            foreach (string recentFile in recentPlcFiles)
            {
                Settings.Default.RecentPlcFiles.Add(recentFile);
            }

            Settings.Default.Save();
        }

        /// <summary>
        /// Loads the recent file history from settings.
        /// </summary>
        private static void LoadRecentFileHistory()
        {
            // Clearing first makes a reload replace the in-memory lists rather than append to
            // them.
            recentProjectFiles.Clear();

            foreach (string recentFile in Settings.Default.RecentProjectFiles)
            {
                recentProjectFiles.Add(recentFile);
            }

            recentParameterFiles.Clear();

            foreach (string recentFile in Settings.Default.RecentParameterFiles)
            {
                recentParameterFiles.Add(recentFile);
            }

            recentPlcFiles.Clear();

            foreach (string recentFile in Settings.Default.RecentPlcFiles)
            {
                recentPlcFiles.Add(recentFile);
            }
        }
    }
}

namespace Elrivia.OptiToolsStudio
{
    using Elrivia.OptiToolsStudio.Resources.StringResources;

    using Microsoft.Win32;

    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Ekc;

    /// <summary>
    /// Wires the main window's project menu. The menu starts collapsed, and the recent-files
    /// submenu is rebuilt each time the menu opens.
    /// </summary>
    internal class ProjectManager
    {
        private readonly DriveSystemView driveSystem;
        private readonly MenuItem recentFilesMenuItem;

        internal ProjectManager(DriveSystemView driveSystem)
        {
            this.driveSystem = driveSystem;

            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

            // Without a MainWindow, no handlers are attached and recentFilesMenuItem stays null.
            if (mainWindow == null)
            {
                return;
            }

            MenuItem projectMenu = mainWindow.projectMenu;
            MenuItem newProjectMenuItem = mainWindow.newProjectMenuItem;
            MenuItem loadProjectMenuItem = mainWindow.loadProjectMenuItem;
            MenuItem saveProjectMenuItem = mainWindow.saveProjectMenuItem;
            MenuItem saveProjectMenuItemAs = mainWindow.saveProjectAsMenuItem;
            recentFilesMenuItem = mainWindow.recentProjectsMenuItem;

            projectMenu.Visibility = Visibility.Collapsed;
            newProjectMenuItem.Click += OnNewClick;
            loadProjectMenuItem.Click += OnLoadClick;
            saveProjectMenuItem.Click += OnSaveClick;
            saveProjectMenuItemAs.Click += OnSaveAsClick;

            projectMenu.SubmenuOpened += OnProjectMenuOpened;
        }

        private void OnNewClick(object sender, RoutedEventArgs eventArguments)
        {
        }

        private void OnLoadClick(object sender, RoutedEventArgs eventArguments)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                FileName = string.Empty, ////Default file name
                DefaultExt = Strings.projectFileExtension
            };

            // Builds "label (ext)|*ext", so the one extension string serves as both the displayed
            // text and the match pattern.
            openFileDialog.Filter = Strings.projectLoadDialogFilterText + " (" + openFileDialog.DefaultExt + ")|*" + openFileDialog.DefaultExt;

            if (openFileDialog.ShowDialog() == true)
            {
                Load(openFileDialog.FileName);
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs eventArguments)
        {
            Save();
        }

        private void OnSaveAsClick(object sender, RoutedEventArgs eventArguments)
        {
            SaveAs();
        }

        private void OnProjectMenuOpened(object sender, RoutedEventArgs eventArguments)
        {
            if (RecentFileManager.HasRecentProjectFiles)
            {
                // Items are rebuilt from scratch so that a promoted path shows at the top. When
                // the list is empty, the old items are kept but hidden.
                recentFilesMenuItem.Items.Clear();

                foreach (string recentFile in RecentFileManager.RecentProjectFiles)
                {
                    // Tag carries the path for OnRecentFileClick, independent of what Header
                    // displays.
                    MenuItem recentFileMenuItem = new MenuItem()
                    {
                        Header = recentFile,
                        Tag = recentFile
                    };

                    recentFileMenuItem.Click += OnRecentFileClick;
                    recentFilesMenuItem.Items.Add(recentFileMenuItem);
                }

                recentFilesMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                recentFilesMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        private void OnRecentFileClick(object sender, RoutedEventArgs eventArguments)
        {
            MenuItem recentFileMenuItem = (MenuItem)sender;
            string recentFilePath = (string)recentFileMenuItem.Tag;
            Load(recentFilePath);
        }

        private void Load(string filePath)
        {
            RecentFileManager.AddOrPromoteProjectFile(filePath);
        }

        private void Save()
        {
        }

        private void SaveAs()
        {
            // A drive must be selected, because SelectedDrive and its ParameterTable are
            // dereferenced before the dialog opens.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = this.driveSystem.SelectedDrive.ParameterTable.DefaultFilename,
                ValidateNames = false,
                DefaultExt = Strings.projectFileExtension
            };

            saveFileDialog.Filter = Strings.projectLoadDialogFilterText + " (" + saveFileDialog.DefaultExt + ")|*" + saveFileDialog.DefaultExt;

            if (saveFileDialog.ShowDialog() == true)
            {
                string fileName = saveFileDialog.FileName;

                // Ensures the recorded path ends with the project extension, since the dialog is
                // told not to validate names.
                if (!fileName.EndsWith(Strings.projectFileExtension))
                {
                    fileName = fileName + Strings.projectFileExtension;
                }

                RecentFileManager.AddOrPromoteProjectFile(fileName);
            }
        }
    }
}

/*
 * Stores a single command-line argument as the launch file when its extension matches one of the
 * five branded file extensions. It goes into Application.Properties under LaunchFilePath, where
 * the main window's constructor reads it. BoolToVisibility is used across the windows to turn
 * branding flags into Visible or Collapsed.
 */
using System.Windows;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Microsoft.Win32;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private string[] supportedExtensions = { BrandingStrings.parameterFileExtension, BrandingStrings.projectParameterFileExtension, BrandingStrings.plcProgramFileExtension, BrandingStrings.scopeFileExtension, BrandingStrings.scopeSettingFileExtension };

        #region - Private Methods -
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length == 1 && IsValidFile(e.Args[0]))
            {
               this.Properties["LaunchFilePath"] = e.Args[0];
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }

        // Check whether the argument is a pathname to a file with an extension
        // that the drives connection utility might be able to handle.
        private bool IsValidFile(string path)
        {
            bool isValidFile = false;
            // Path.GetExtension keeps the leading dot, and the comparison below is exact and
            // case-sensitive, so an extension that differs only in letter case is rejected.
            string extension = System.IO.Path.GetExtension(path);
            foreach (string supportedExtension in supportedExtensions)
            {
                if (extension == supportedExtension)
                {
                    isValidFile = true;
                    break;
                }
            }
            return isValidFile;
        }

        public static Visibility BoolToVisibility(bool b)
        {
            // Collapsed rather than Hidden, so a hidden element also gives up its layout space.
            return b ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        #endregion
    }
}

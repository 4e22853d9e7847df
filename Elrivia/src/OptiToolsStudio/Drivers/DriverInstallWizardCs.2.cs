/*
 * Finds the BLE and NFC driver installers in fixed subfolders beside the running assembly and
 * prepares elevated launch settings for each. It runs an installer on request and turns the
 * outcome into a DriverInstallStatus. The constructor resolves both installers once, and the
 * validity properties only report whether each was found. Install reuses that flag, so a missing
 * installer yields MissingFile without starting anything. NeedToInstallBleDrivers is a separate
 * static check that queries WMI for the usbser system driver.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;

namespace Elrivia.OptiToolsStudio.Drivers
{
    /// <summary>
    /// Logic behind the driver install wizard.
    /// </summary>
    internal class DriverInstallWizardCs
    {
        private const string BleInstallationFileName = "InstallDrivers.bat";
        private const string NfcInstallationFileName = "Setup.exe";
        private const string BlePath = "\\Drivers\\BLE Drivers";
        private const string NfcPath = "\\Drivers\\NFC Drivers";
        /// <summary>
        /// 1223 is the Win32 code for a cancelled operation, raised when the user declines the
        /// elevation prompt of a runas launch.
        /// </summary>
        private const int ErrorCancelled = 1223; //http://stackoverflow.com/questions/5455250/determine-if-a-started-process-has-been-cancelled-ie-user-declined-elevation
        private readonly ProcessStartInfo bleDrivers;

        private readonly ProcessStartInfo nfcDrivers;

        //  ************************************************************************

        /// <summary>
        /// Locates the driver installers.
        /// </summary>
        internal DriverInstallWizardCs()
        {
            // The result is null when the folder or file is absent. The shell-execute settings go
            // only on a found installer, because the runas verb is honoured only through the
            // shell.
            bleDrivers = GetProcessStartInfo(BlePath, BleInstallationFileName);
            if (bleDrivers != null)
            {
                bleDrivers.UseShellExecute = true;
                bleDrivers.CreateNoWindow = true;
            }
            nfcDrivers = GetProcessStartInfo(NfcPath, NfcInstallationFileName);
        }

        //  ************************************************************************

        /// <summary>
        /// Is BLE installation fine
        /// </summary>
        internal bool IsValidInstallerBle
        {
            get { return bleDrivers != null; }
        }

        //  ************************************************************************

        /// <summary>
        /// is NFC installation fine
        /// </summary>
        internal bool IsValidInstallerNfc
        {
            get { return nfcDrivers != null; }
        }

        //  ************************************************************************

        private static ProcessStartInfo GetProcessStartInfo(string folderPath, string filename)
        {
            ProcessStartInfo processInfo = null;
            // folderPath starts with a backslash and is joined by plain string concatenation: an
            // assembly in <app folder> gives <app folder>\Drivers\BLE Drivers.
            var folderLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + folderPath;
            var nfcInstaller = new DirectoryInfo(folderLocation);
            // A missing folder returns null, which the IsValidInstaller properties report as not
            // found.
            if (!nfcInstaller.Exists) return null;
            foreach (FileInfo fileInfo in nfcInstaller.GetFiles())
            {
                // The match is an exact, case-sensitive comparison, so a file that differs only in
                // letter case is not picked; with no match, processInfo stays null.
                if (fileInfo.Name != filename) continue;
                processInfo = new ProcessStartInfo {FileName = fileInfo.FullName};
                var os = Environment.OSVersion;
                // On Windows major version 6 and later, the runas verb asks for administrator
                // elevation, which brings up the UAC prompt.
                if (os.Version.Major >= 6) // Vista or higher
                    processInfo.Verb = "runas";
            }
            return processInfo;
        }

        //  ************************************************************************

        internal DriverInstallStatus Install_BLE()
        {
            return Install(bleDrivers, true, IsValidInstallerBle);
        }

        //  ************************************************************************

        internal DriverInstallStatus Install_NFC()
        {
            return Install(nfcDrivers, true, IsValidInstallerNfc);
        }

        //  ************************************************************************

        private static DriverInstallStatus Install(ProcessStartInfo processInfo, bool waitForExit, bool validInstaller)
        {
            DriverInstallStatus status;
            if (validInstaller)
            {
                try
                {
                    Process process = Process.Start(processInfo);
                    if (waitForExit)
                    {
                        process?.WaitForExit();
                    }
                    // Installed is set once the launch did not throw and, with waitForExit true,
                    // the wait returned.
                    status = DriverInstallStatus.Installed;
                }
                catch (Win32Exception w32Ex) // We probably could not elevate the process.
                {
                    // Example: declining the elevation prompt gives code 1223 and NoPermission;
                    // any other Win32 error code, such as a file that cannot be launched, maps to
                    // MissingFile.
                    status = w32Ex.NativeErrorCode == ErrorCancelled
                        ? DriverInstallStatus.NoPermission
                        : DriverInstallStatus.MissingFile;
                }
                catch
                {
                    status = DriverInstallStatus.UnknownError;
                }
            }
            else
            {
                status = DriverInstallStatus.MissingFile;
            }
            
            return status;
        }

        //  ************************************************************************

        public static bool NeedToInstallBleDrivers()
        {
            bool needToInstall = true;
            //get device drivers
            ManagementObjectCollection usbSerObjectCollection;
            // The query runs in the root\CIMV2 namespace and returns the system driver entries
            // named usbser; the searcher is disposed once the collection has been fetched.
            using (var searcher = new ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM Win32_SystemDriver WHERE Name=\"usbser\""))
            {
                usbSerObjectCollection = searcher.Get();
            }
            //loop to see if the driver is installed
            foreach (ManagementBaseObject managementBaseObj in usbSerObjectCollection)
            {
                // An entry whose Description contains the fixed marker text means the driver is
                // present, so the answer becomes false and the loop stops; with no usbser entries
                // at all, the result stays true.
                string propVal = (string) managementBaseObj.GetPropertyValue("Description");
                if (!propVal.Contains("Bluegiga")) continue;
                needToInstall = false;
                break;
            }
            usbSerObjectCollection.Dispose();
            return needToInstall;
        }
    }
}

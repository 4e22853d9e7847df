namespace Elrivia.OptiToolsStudio.Drivers
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Management;
  using System.Reflection;

  /// <summary>
  /// Contains functions and return values related to the drivers
  /// </summary>
  internal class DriverInstallWizardCs
  {
    #region Fields

    /// <summary>
    /// The generic setup file name
    /// </summary>
    private const string BleInstallationFileName = "Bluegiga Driver Setup.exe";

    /// <summary>
    /// The installation file name
    /// </summary>
    private const string NfcInstallationFileName = "Setup.exe";

    /// <summary>
    /// The rs485 compatible conveter
    /// </summary>
    private const string CanbusInstallationFileName = "InstallDrivers.bat";

    /// <summary>
    /// The Obus RS485 file name
    /// </summary>
    private const string ObusRs485FileName = "OBUS Driver Setup.exe";

    /// <summary>
    /// The BLE drivers path
    /// </summary>
    private const string BlePath = @"\Drivers\BLE Drivers";

    /// <summary>
    /// The NFC drivers path
    /// </summary>
    private const string NfcPath = @"\Drivers\NFC Drivers";

    /// <summary>
    /// The sew RS485 drivers path
    /// </summary>
    private const string CanbusPath = @"\Drivers\RS485";

    /// <summary>
    /// The obus RS485 drivers path
    /// </summary>
    private const string ObusRs485Path = @"\Drivers\Obus";

    /// <summary>
    /// System error cancelled code
    /// </summary>
    private const int ErrorCancelled = 1223;

    /// <summary>
    /// The ble drivers
    /// </summary>
    private readonly ProcessStartInfo bleDrivers;

    /// <summary>
    /// The nfc drivers
    /// </summary>
    private readonly ProcessStartInfo nfcDrivers;

    /// <summary>
    /// The sew RS485 can bus driver
    /// </summary>
    private readonly ProcessStartInfo CanBusDrivers;

    /// <summary>
    /// The obus RS485 drivers
    /// </summary>
    private readonly ProcessStartInfo ObusRs485Drivers;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DriverInstallWizardCs"/> class.
    /// </summary>
    internal DriverInstallWizardCs()
    {
      // Installer arguments differ per package: the BLE and OBUS setups get /silent, the NFC setup
      // gets /q, and the batch file gets none.
      const string SilentInstall = "/silent";
      this.bleDrivers = GetProcessStartInfo(BlePath,
        BleInstallationFileName,
        SilentInstall);
      this.nfcDrivers = GetProcessStartInfo(NfcPath,
        NfcInstallationFileName,
        "/q");
      // The batch file may be absent, so its start info is adjusted only when it was found.
      this.CanBusDrivers = GetProcessStartInfo(CanbusPath,
        CanbusInstallationFileName);
      if (this.CanBusDrivers != null)
      {
        // Shell execution stays on because the runas verb set in GetProcessStartInfo needs it.
        this.CanBusDrivers.UseShellExecute = true;
        this.CanBusDrivers.CreateNoWindow = true;
      }

      this.ObusRs485Drivers = GetProcessStartInfo(ObusRs485Path,
        ObusRs485FileName,
        SilentInstall);
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets a value indicating whether this instance is valid installer ble.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is valid installer ble; otherwise, <c>false</c>.
    /// </value>
    internal bool IsValidInstallerBle
    {
      get
      {
        // A non-null start info means the file was found when this instance was built. The check
        // is not repeated at install time.
        return this.bleDrivers != null;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is valid installer nfc.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is valid installer nfc; otherwise, <c>false</c>.
    /// </value>
    internal bool IsValidInstallerNfc
    {
      get
      {
        return this.nfcDrivers != null;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is valid installer sew RS485.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is valid installer sew RS485; otherwise, <c>false</c>.
    /// </value>
    internal bool IsValidInstallerSewRs485
    {
      get
      {
        return this.CanBusDrivers != null;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is valid installer obus RS485.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is valid installer obus RS485; otherwise, <c>false</c>.
    /// </value>
    internal bool IsValidInstallerObusRs485
    {
      get
      {
        return this.ObusRs485Drivers != null;
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Gets the process start information.
    /// </summary>
    /// <param name="folderPath">The folder path.</param>
    /// <param name="filename">The filename.</param>
    /// <param name="args">The arguments.</param>
    /// <returns>The start info if exists, null otherwise</returns>
    private static ProcessStartInfo GetProcessStartInfo(
      string folderPath,
      string filename,
      string args = "")
    {
      // Returns null when the folder or the exactly named file is missing. Callers treat null as a
      // missing installer.
      ProcessStartInfo processStartInfo = null;
      // folderPath starts with a backslash and is appended to the assembly's folder. For example,
      // C:\Tool plus \Drivers\NFC Drivers gives C:\Tool\Drivers\NFC Drivers.
      var directoryInfo =
        new DirectoryInfo(
          Path.GetDirectoryName(
            Assembly.GetExecutingAssembly().Location) + folderPath);
      if (!directoryInfo.Exists)
      {
        return null;
      }

      // The name match is exact and case-sensitive, so a differently cased or renamed file makes
      // the installer count as missing.
      foreach (var fileFound in directoryInfo.GetFiles().Where(fileFound =>
        fileFound.Name == filename))
      {
        processStartInfo = new ProcessStartInfo
        {
            FileName = fileFound.FullName, Arguments = args, UseShellExecute = true
        };
        // On OS major version 6 and later the installer is started with the runas verb, which asks
        // for elevation.
        if (Environment.OSVersion.Version.Major >= 6)
        {
          processStartInfo.Verb = "runas";
        }
      }

      return processStartInfo;
    }

    /// <summary>
    /// Installs the ble.
    /// </summary>
    /// <returns>The install status</returns>
    internal DriverInstallStatus Install_BLE()
    {
      return Install(this.bleDrivers, true, this.IsValidInstallerBle);
    }

    /// <summary>
    /// Installs the nfc.
    /// </summary>
    /// <returns>The install status</returns>
    internal DriverInstallStatus Install_NFC()
    {
      return Install(this.nfcDrivers, true, this.IsValidInstallerNfc);
    }

    /// <summary>
    /// Installs the sew RS485.
    /// </summary>
    /// <returns>The install status</returns>
    internal DriverInstallStatus Install_SewRs485()
    {
      return Install(this.CanBusDrivers, true,
        this.IsValidInstallerSewRs485);
    }

    /// <summary>
    /// Installs the obus RS485.
    /// </summary>
    /// <returns>The install status</returns>
    internal DriverInstallStatus Install_ObusRs485()
    {
      return Install(this.ObusRs485Drivers, true,
        this.IsValidInstallerObusRs485);
    }

    /// <summary>
    /// Installs the specified process information.
    /// </summary>
    /// <param name="processInfo">The process information.</param>
    /// <param name="waitForExit">if set to <c>true</c> [wait for exit].</param>
    /// <param name="validInstaller">if set to <c>true</c> [valid installer].</param>
    /// <returns>The install status</returns>
    private static DriverInstallStatus Install(ProcessStartInfo processInfo,
      bool waitForExit, bool validInstaller)
    {
      DriverInstallStatus result;
      // false means no file was found. This is reported as MissingFile without starting anything.
      if (validInstaller)
      {
        try
        {
          // Process.Start can return null when no new process is started. The null then falls to
          // the default case as UnknownError.
          var process = Process.Start(processInfo);
          if (waitForExit)
          {
            // ExitCode is only available after the process has exited. Reading it earlier throws,
            // which the catch below reports as UnknownError.
            process?.WaitForExit();
          }

          // Only exit code 0 counts as installed. Every unlisted code maps to UnknownError.
          switch (process?.ExitCode)
          {
            case 0:
              result = DriverInstallStatus.Installed;
              break;

            case 2:
              result = DriverInstallStatus.UserCancelled;
              break;

            case 9009:
              result = DriverInstallStatus.InvalidWin32;
              break;

            default:
              result = DriverInstallStatus.UnknownError;
              break;
          }
        }
        catch (Win32Exception e)
        {
          // Declining the elevation prompt raises error 1223 and is reported as a cancel. Any
          // other Win32 failure to start is treated as lacking permission.
          result = e.NativeErrorCode == ErrorCancelled
            ? DriverInstallStatus.UserCancelled
            : DriverInstallStatus.NoPermission;
        }
        catch
        {
          result = DriverInstallStatus.UnknownError;
        }
      }
      else
      {
        result = DriverInstallStatus.MissingFile;
      }

      return result;
    }

    /// <summary>
    /// Algorithm to detect old drivers
    /// </summary>
    /// <returns>Whether to install drivers or not</returns>
    public static bool NeedToInstallBleDrivers()
    {
      // Defaults to true, so no usbser driver at all, or none whose description mentions Bluegiga,
      // means installation is needed.
      var result = true;
      ManagementObjectCollection driverCollection;
      using (var mgmtObj = new ManagementObjectSearcher(@"root\CIMV2",
        "SELECT * FROM Win32_SystemDriver WHERE Name=\"usbser\""))
      {
        driverCollection = mgmtObj.Get();
      }

      foreach (var driver in driverCollection)
      {
        // The substring match is case-sensitive.
        if (((string)driver.GetPropertyValue("Description")).Contains("Bluegiga"))
        {
          result = false;
          break;
        }
      }

      // The collection is disposed explicitly because the using block covers only the searcher.
      driverCollection.Dispose();
      return result;
    }

    #endregion Methods
  }
}

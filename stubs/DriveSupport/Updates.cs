// Stand-in for the maker's drive-communication library (DriveSupport): the update server (new
// definition and firmware files) and the firmware updater of drives, option modules and sticks.
// The update server is a local folder named by an environment variable (UpdateServer); the updater
// reads an Intel HEX file and sends it in blocks to the simulated device at the chosen address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace DriveSupport
{
   /// <summary>
   /// The update server: the folder named by the environment variable ELRIVIA_UPDATE_SERVER, laid out
   /// as the program's local folders: definitions/ (definition files DriveDefinition*.xml), firmware/
   /// (drive and display firmware), optionFirmware/&lt;option&gt;/ (option firmware). Not set or
   /// missing: the server cannot be reached.
   /// </summary>
   internal static class UpdateServer
   {
      internal const string Unreachable = "The update server cannot be reached.";
      internal const string Definitions = "definitions";
      internal const string Firmware = "firmware";
      internal const string OptionFirmware = "optionFirmware";

      /// <summary>
      /// The server folder, or null when it cannot be reached.
      /// </summary>
      internal static string Folder
      {
         get
         {
            var folder = Environment.GetEnvironmentVariable("ELRIVIA_UPDATE_SERVER");
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? folder : null;
         }
      }

      /// <summary>
      /// The program's local data folder, which holds firmware/ and optionFirmware/.
      /// </summary>
      internal static string LocalFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DriveSupport.APP_NAME);

      internal static string[] Files(string folder, string pattern = "*") => Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : new string[0];
   }

   public class DefinitionFileUpdateChecker
   {
      private readonly DriveSupport driveSupport;

      public DefinitionFileUpdateChecker(DriveSupport driveSupport)
      {
         this.driveSupport = driveSupport;
      }

      /// <summary>
      /// Copies the server's definition files that hold a drive type of a higher file version than
      /// the installed definitions (or a type not installed) into the definitions folder.
      /// </summary>
      public bool DownLoadNewDefinitionFiles(string companyName, List<DriveDefinition> definitions, IProgressFeedback progress, out string errorMessage, out bool hasNewFiles, out bool isPopupX)
      {
         errorMessage = "";
         hasNewFiles = false;
         isPopupX = false;
         var server = UpdateServer.Folder;
         if (server == null)
         {
            errorMessage = UpdateServer.Unreachable;
            return false;
         }
         try
         {
            foreach (var file in UpdateServer.Files(Path.Combine(server, UpdateServer.Definitions), "DriveDefinition*.xml"))
            {
               if (DriveDefinition.Read(file).Any(offered => !definitions.Any(installed => installed.driveID == offered.driveID && installed.fileVersion >= offered.fileVersion)))
               {
                  File.Copy(file, Path.Combine(DriveDefinition.Folder, Path.GetFileName(file)), true);
                  hasNewFiles = true;
               }
            }
            return true;
         }
         catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is System.Xml.XmlException)
         {
            errorMessage = exception.Message;
            return false;
         }
      }

      /// <summary>
      /// The definition file beside the stand-in is the installed one: nothing to copy.
      /// </summary>
      public bool CopyDDFsFromInstaller(string folder, out bool isPopupX)
      {
         isPopupX = false;
         return true;
      }
   }

   /// <summary>
   /// Copies the server's firmware files that the local folders don't hold yet; the files that came
   /// this way are listed in downloadedFirmware.txt of the local data folder.
   /// </summary>
   public class FileUpDateChecker
   {
      private static readonly string Downloaded = Path.Combine(UpdateServer.LocalFolder, "downloadedFirmware.txt");
      private static readonly string ToDelete = Path.Combine(UpdateServer.LocalFolder, "deleteFirmware.txt");

      private readonly DriveSupport driveSupport;

      public FileUpDateChecker(DriveSupport driveSupport)
      {
         this.driveSupport = driveSupport;
      }

      public bool DownLoadNewFirmwareFiles(string companyName, IProgressFeedback progress, out string errorMessage, out bool hasNewFile)
      {
         return CopyNewFiles(new[] { UpdateServer.Firmware }, out errorMessage, out hasNewFile);
      }

      /// <summary>
      /// The firmware of every option the server holds.
      /// </summary>
      public bool DownLoadNewOptionFirmwareFiles(string companyName, IProgressFeedback progress, out string errorMessage, out bool hasNewFile)
      {
         var folder = Path.Combine(UpdateServer.Folder ?? "", UpdateServer.OptionFirmware);
         var options = Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(Path.GetFileName).ToList() : new List<string>();
         return DownLoadNewOptionFirmwareFiles(companyName, progress, options, out errorMessage, out hasNewFile);
      }

      public bool DownLoadNewOptionFirmwareFiles(string companyName, IProgressFeedback progress, List<string> options, out string errorMessage, out bool hasNewFile)
      {
         return CopyNewFiles(options.Select(option => Path.Combine(UpdateServer.OptionFirmware, option)), out errorMessage, out hasNewFile);
      }

      /// <summary>
      /// Copies the files of the server's folders (given relative to the server) that the same local
      /// folders don't hold yet.
      /// </summary>
      private static bool CopyNewFiles(IEnumerable<string> folders, out string errorMessage, out bool hasNewFile)
      {
         errorMessage = "";
         hasNewFile = false;
         var server = UpdateServer.Folder;
         if (server == null)
         {
            errorMessage = UpdateServer.Unreachable;
            return false;
         }
         try
         {
            foreach (var folder in folders)
            {
               foreach (var file in UpdateServer.Files(Path.Combine(server, folder)))
               {
                  var target = Path.Combine(UpdateServer.LocalFolder, folder, Path.GetFileName(file));
                  if (!File.Exists(target))
                  {
                     Directory.CreateDirectory(Path.GetDirectoryName(target));
                     File.Copy(file, target);
                     File.AppendAllLines(Downloaded, new[] { target });
                     hasNewFile = true;
                  }
               }
            }
            return true;
         }
         catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
         {
            errorMessage = exception.Message;
            return false;
         }
      }

      /// <summary>
      /// Deletes the downloaded firmware files that PrepareDeleteFirmware marked.
      /// </summary>
      public void CleanFirmwareFiles()
      {
         if (File.Exists(ToDelete))
         {
            foreach (var file in File.ReadAllLines(ToDelete))
            {
               File.Delete(file);
            }
            File.Delete(ToDelete);
         }
      }

      /// <summary>
      /// Marks every firmware file downloaded so far for deletion by the next CleanFirmwareFiles.
      /// </summary>
      public void PrepareDeleteFirmware()
      {
         if (File.Exists(Downloaded))
         {
            File.AppendAllLines(ToDelete, File.ReadAllLines(Downloaded));
            File.Delete(Downloaded);
         }
      }
   }

   public class DriveFirmwareUpdater
   {
      public class OptistickSmartInfo
      {
         public ushort AppVersion { get; set; }
         public ushort AppRevision { get; set; }
         public ushort AppSvn { get; set; }
         public ushort PblVersion { get; set; }
         public ushort PblRevision { get; set; }
         public ushort PblSvn { get; set; }
         public string SerialNumber { get; set; }
      }

      internal const string DeviceUnreachable = "The device to upgrade cannot be reached.";
      private const int BlockSize = 256;

      private readonly DriveSupport driveSupport;
      private readonly int driveAddress;

      public DriveFirmwareUpdater(DriveSupport driveSupport, int driveAddress, int minimumVersion, bool convertEnable)
      {
         this.driveSupport = driveSupport;
         this.driveAddress = driveAddress;
      }

      /// <summary>
      /// The newest file (by its time) of the pattern in the folder, or null.
      /// </summary>
      internal static string NewestFile(string folder, string pattern)
      {
         return UpdateServer.Files(folder, pattern).OrderByDescending(file => File.GetLastWriteTimeUtc(file)).FirstOrDefault();
      }

      /// <summary>
      /// Reads the Intel HEX file and sends its data to the device in blocks, asking before each block
      /// whether the device answers, with the progress in bytes. "" when done, else the error.
      /// </summary>
      internal static string Transfer(IProgressFeedback progress, string fileName, Func<bool> deviceAnswers)
      {
         string error;
         var records = IntelHex.Read(fileName, out error);
         if (records == null)
         {
            return error;
         }
         var data = records.SelectMany(record => record.Value).ToArray();
         progress.Message = "Upgrading the firmware from " + Path.GetFileName(fileName);
         progress.Minimum = 0;
         progress.Maximum = data.Length;
         progress.Current = 0;
         var sent = 0;
         do
         {
            if (!deviceAnswers())
            {
               return DeviceUnreachable;
            }
            // The time the link takes for a block.
            Thread.Sleep(10);
            sent = Math.Min(sent + BlockSize, data.Length);
            progress.Current = sent;
         }
         while (sent < data.Length);
         return "";
      }

      /// <summary>
      /// The firmware file (manual: the one the user picks; automatic: the newest one named after the
      /// upgrade mode in the local firmware folder) goes to the simulated drive at the address. An
      /// error is told through the program's notifications and the result says what the user chose.
      /// </summary>
      private FirmwareUpgradeResult Upgrade(IProgressFeedback progress, bool isManual, UpdateMode updateMode, string fileText)
      {
         var fileName = isManual
            ? Notification.ShowOpenFileNotification(".hex", fileText)
            : NewestFile(Path.Combine(UpdateServer.LocalFolder, UpdateServer.Firmware), updateMode + "*.hex");
         if (string.IsNullOrEmpty(fileName))
         {
            return isManual ? FirmwareUpgradeResult.FUR_Cancel : Fail("No " + updateMode + "*.hex firmware file is in the firmware folder.");
         }
         var error = Transfer(progress, fileName, () => driveSupport.IsCommsSetup && driveSupport.DeviceAt(driveAddress) != null);
         if (error != "")
         {
            return Fail(error);
         }
         Notification.ShowDirectMessage("The firmware upgrade is complete.", Notification.NotificationIcons.Information);
         return FirmwareUpgradeResult.FUR_OK;
      }

      private static FirmwareUpgradeResult Fail(string message)
      {
         return Notification.ShowDirectMessage(message, Notification.NotificationIcons.Error)
            ? FirmwareUpgradeResult.FUR_Back
            : FirmwareUpgradeResult.FUR_Cancel;
      }

      public FirmwareUpgradeResult PerformDriveTestsAndUpgradeIfPermitted(IProgressFeedback progress, bool isManual, UpdateMode updateMode, bool supportPlcReserve, bool firmwareVersionCheck, bool silent, string fileName, string text1, string text2)
      {
         return Upgrade(progress, isManual, updateMode, "Drive firmware file");
      }

      public FirmwareUpgradeResult PerformOLEDUpgradeIfPermitted(IProgressFeedback progress, bool isManual, UpdateMode updateMode)
      {
         return Upgrade(progress, isManual, updateMode, updateMode + " firmware file");
      }

      /// <summary>
      /// The stick's firmware folder under the root (the local data folder or the server): the
      /// program's option folder of the stick.
      /// </summary>
      internal static string StickFolder(string root) => Path.Combine(root, UpdateServer.OptionFirmware, "OptistickSmartServerName".GetFormattedString());

      /// <summary>
      /// The version a stick firmware file is named with, in hundredths: Stick_2.60.upgas gives 260; 0 when
      /// none or one it can't hold.
      /// </summary>
      internal static ushort StickVersionOf(string fileName)
      {
         var name = Path.GetFileNameWithoutExtension(fileName);
         decimal version;
         return decimal.TryParse(name.Substring(name.LastIndexOf('_') + 1), NumberStyles.Number, CultureInfo.InvariantCulture, out version)
            && version >= 0 && version * 100 <= ushort.MaxValue ? (ushort)(version * 100) : (ushort)0;
      }

      /// <summary>
      /// The stick firmware file of the highest version in the folder, or null.
      /// </summary>
      internal static string NewestStickFile(string folder) => UpdateServer.Files(folder, "*.upgas").OrderByDescending(StickVersionOf).FirstOrDefault();

      /// <summary>
      /// Sends the file to the simulated stick, which then runs the version the file is named with;
      /// a file named with no version is refused. "" when done, else the error.
      /// </summary>
      private string UpgradeStick(IProgressFeedback progress, string fileName)
      {
         var version = StickVersionOf(fileName);
         if (version == 0)
         {
            return Path.GetFileName(fileName) + " is not named with a valid stick firmware version (e.g. Stick_2.60.upgas).";
         }
         var error = Transfer(progress, fileName, () => driveSupport.StickLinked);
         if (error == "")
         {
            driveSupport.Stick.Version.AppVersion = version;
         }
         return error;
      }

      /// <summary>
      /// The newest stick firmware file of the local stick folder goes to the stick.
      /// </summary>
      public bool OptiStickUpgradeAuto(IProgressFeedback progress, out string errorMessage)
      {
         var fileName = NewestStickFile(StickFolder(UpdateServer.LocalFolder));
         errorMessage = fileName == null ? "No stick firmware file is in the firmware folder." : UpgradeStick(progress, fileName);
         if (errorMessage != "")
         {
            return false;
         }
         errorMessage = "The stick firmware was upgraded from " + Path.GetFileName(fileName) + ".";
         return true;
      }

      /// <summary>
      /// The stick firmware file the user picks goes to the stick; a cancelled choice tells nothing.
      /// </summary>
      public bool OptistickUpgradeManual(IProgressFeedback progress, out string connectionStatus)
      {
         var fileName = Notification.ShowOpenFileNotification(".upgas", "Stick firmware file");
         connectionStatus = string.IsNullOrEmpty(fileName) ? "" : UpgradeStick(progress, fileName);
         if (connectionStatus != "" || string.IsNullOrEmpty(fileName))
         {
            return false;
         }
         connectionStatus = "The stick firmware was upgraded from " + Path.GetFileName(fileName) + ".";
         return true;
      }

      /// <summary>
      /// Without a file (askUser): bit 0 set when no stick answers, else bit 1 (the link is held).
      /// With the file: it goes to the stick; 0 when done, bit 0 set on an error.
      /// </summary>
      public int PerformOptiStickUpgradeIfPermittedViaBluetooth(IProgressFeedback progress, bool isManual, bool askUser, string fileName)
      {
         var error = !driveSupport.StickLinked ? DeviceUnreachable : askUser ? "" : UpgradeStick(progress, fileName);
         if (error != "")
         {
            Notification.ShowDirectMessage(error, Notification.NotificationIcons.Error);
            return 0x01;
         }
         return askUser ? 0x02 : 0;
      }
   }

   public class OptistickInfo_E906
   {
      public bool IsSecurityEnabled { get; set; }
      public bool IsEraseSupported { get; set; }
      public bool IsDriveFirmwareUpgradeSupported { get; set; }
   }

   /// <summary>
   /// The stick and NFC members: they act on the simulated stick (Stick.cs).
   /// </summary>
   public partial class DriveSupport
   {
      internal const string NoStick = "No stick is connected.";

      public bool ReadFromOptiStick(IProgressFeedback progress) => StickLinked && CreateDriveFromStick();

      /// <summary>
      /// The stick's application version while it answers, else 0.
      /// </summary>
      public int ReadOptiStickInfo(IProgressFeedback progress, out bool newFeaturesSupported)
      {
         newFeaturesSupported = StickLinked;
         return StickLinked ? Stick.Version.AppVersion : 0;
      }

      public void ReadOptistickSmartVersionNumbers(out DriveFirmwareUpdater.OptistickSmartInfo information)
      {
         information = StickLinked ? Stick.Version : null;
      }

      /// <summary>
      /// Up to date unless the update server holds a stick firmware file of a higher version; its
      /// name is then the release note.
      /// </summary>
      public bool IsOptistickUpToDate(IProgressFeedback progress, DriveFirmwareUpdater.OptistickSmartInfo information, out string releaseNotes)
      {
         var newest = UpdateServer.Folder == null ? null : DriveFirmwareUpdater.NewestStickFile(DriveFirmwareUpdater.StickFolder(UpdateServer.Folder));
         var upToDate = newest == null || DriveFirmwareUpdater.StickVersionOf(newest) <= information.AppVersion;
         releaseNotes = upToDate ? "" : Path.GetFileName(newest);
         return upToDate;
      }

      public OptistickInfo_E906 CheckOptistickEnabledFeatures() => new OptistickInfo_E906 { IsSecurityEnabled = BLEStickLocked(), IsEraseSupported = StickLinked };

      public bool EraseParametersOrFormatOptistick(UInt16 command) => StickLinked && Stick.Erase(command);

      public ChangeOptistickNameErrorCode ChangeOptistickSmartName(string name) => StickLinked ? Stick.Rename(name) : ChangeOptistickNameErrorCode.ConnectionNotActive;

      /// <summary>
      /// The stick answers with its security on: a PIN is set.
      /// </summary>
      public bool BLEStickLocked() => StickLinked && Stick.Pin != 0;

      public bool EraseOptistickViaNfc(IProgressFeedback progress, bool eraseE, bool eraseP, bool eraseV, bool erasePlc, out NFC.NfcErrors errorCode)
      {
         errorCode = NFC.NfcErrors.None;
         return Stick.Erase((eraseE ? 1 : 0) | (eraseP ? 2 : 0) | (eraseV ? 4 : 0) | (erasePlc ? 8 : 0));
      }

      public bool B9RAFMOTSCBN(IProgressFeedback progress, out string tempFile, out NFC.NfcErrors errorCode)
      {
         tempFile = "";
         errorCode = Stick.Parameters == null ? NFC.NfcErrors.NoPayloadData : NFC.NfcErrors.None;
         return CreateDriveFromStick();
      }
   }
}

namespace DriveSupport
{
   public partial class Drive
   {
      /// <summary>
      /// Sets the stick's PIN (0 erases it); a comms error when the stick does not answer.
      /// </summary>
      public string SetBLEPinCode(int pinCode, bool save, out bool commsError)
      {
         commsError = !DriveSupport.StickLinked;
         if (commsError)
         {
            return DriveSupport.NoStick;
         }
         DriveSupport.Stick.Pin = pinCode;
         return "The PIN code of " + DriveSupport.Stick.Name + (pinCode == 0 ? " was erased." : " was set.");
      }
   }
}

namespace DriveSupport.serviceDownloads
{
   public class DownloadService
   {
      /// <summary>
      /// The names of the update server's definition files; null when it cannot be reached.
      /// </summary>
      public string[] GetDefinitionFileList(string companyName, int keyVersion)
      {
         var server = UpdateServer.Folder;
         return server == null ? null : UpdateServer.Files(Path.Combine(server, UpdateServer.Definitions), "DriveDefinition*.xml").Select(Path.GetFileName).ToArray();
      }
   }
}

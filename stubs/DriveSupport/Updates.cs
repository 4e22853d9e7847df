// Stand-in for the maker's drive-communication library (DriveSupport): the update server (new
// definition and firmware files) and the firmware updater of drives, option modules and sticks.
// Neither the server nor a device to upgrade can be reached here: the checks report the server
// unreachable, the updater tells the user through the program's notifications and reports their answer.
using System;
using System.Collections.Generic;

namespace DriveSupport
{
   public class DefinitionFileUpdateChecker
   {
      internal const string ServerUnreachable = "The update server cannot be reached.";

      private readonly DriveSupport driveSupport;

      public DefinitionFileUpdateChecker(DriveSupport driveSupport)
      {
         this.driveSupport = driveSupport;
      }

      public bool DownLoadNewDefinitionFiles(string companyName, List<DriveDefinition> definitions, IProgressFeedback progress, out string errorMessage, out bool hasNewFiles, out bool isPopupX)
      {
         errorMessage = ServerUnreachable;
         hasNewFiles = false;
         isPopupX = false;
         return false;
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

   public class FileUpDateChecker
   {
      private readonly DriveSupport driveSupport;

      public FileUpDateChecker(DriveSupport driveSupport)
      {
         this.driveSupport = driveSupport;
      }

      public bool DownLoadNewFirmwareFiles(string companyName, IProgressFeedback progress, out string errorMessage, out bool hasNewFile)
      {
         errorMessage = DefinitionFileUpdateChecker.ServerUnreachable;
         hasNewFile = false;
         return false;
      }

      public bool DownLoadNewOptionFirmwareFiles(string companyName, IProgressFeedback progress, out string errorMessage, out bool hasNewFile)
      {
         return DownLoadNewFirmwareFiles(companyName, progress, out errorMessage, out hasNewFile);
      }

      public bool DownLoadNewOptionFirmwareFiles(string companyName, IProgressFeedback progress, List<string> options, out string errorMessage, out bool hasNewFile)
      {
         return DownLoadNewFirmwareFiles(companyName, progress, out errorMessage, out hasNewFile);
      }

      /// <summary>
      /// No firmware files were downloaded, so there are none to clean or delete.
      /// </summary>
      public void CleanFirmwareFiles()
      {
      }

      public void PrepareDeleteFirmware()
      {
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

      private readonly DriveSupport driveSupport;
      private readonly int driveAddress;

      public DriveFirmwareUpdater(DriveSupport driveSupport, int driveAddress, int minimumVersion, bool convertEnable)
      {
         this.driveSupport = driveSupport;
         this.driveAddress = driveAddress;
      }

      /// <summary>
      /// A manual upgrade first asks for the firmware file; then the user is told that the device
      /// cannot be reached. The result says what the user chose.
      /// </summary>
      private FirmwareUpgradeResult Upgrade(bool isManual, string extension, string fileText)
      {
         if (isManual && string.IsNullOrEmpty(Notification.ShowOpenFileNotification(extension, fileText)))
         {
            return FirmwareUpgradeResult.FUR_Cancel;
         }
         return Notification.ShowNotification(DeviceUnreachable, "", Notification.NotificationButtons.OK, Notification.NotificationIcons.Error)
            ? FirmwareUpgradeResult.FUR_Back
            : FirmwareUpgradeResult.FUR_Cancel;
      }

      public FirmwareUpgradeResult PerformDriveTestsAndUpgradeIfPermitted(IProgressFeedback progress, bool isManual, UpdateMode updateMode, bool supportPlcReserve, bool firmwareVersionCheck, bool silent, string fileName, string text1, string text2)
      {
         return Upgrade(isManual, ".hex", "Drive firmware file");
      }

      public FirmwareUpgradeResult PerformOLEDUpgradeIfPermitted(IProgressFeedback progress, bool isManual, UpdateMode updateMode)
      {
         return Upgrade(isManual, ".hex", updateMode + " firmware file");
      }

      public bool OptiStickUpgradeAuto(IProgressFeedback progress, out string errorMessage)
      {
         errorMessage = DeviceUnreachable;
         return false;
      }

      public bool OptistickUpgradeManual(IProgressFeedback progress, out string connectionStatus)
      {
         connectionStatus = DeviceUnreachable;
         return false;
      }

      /// <summary>
      /// Bit 0 set: the upgrade ended here (no stick answers).
      /// </summary>
      public int PerformOptiStickUpgradeIfPermittedViaBluetooth(IProgressFeedback progress, bool isManual, bool askUser, string fileName)
      {
         Notification.ShowNotification(DeviceUnreachable, "", Notification.NotificationButtons.OK, Notification.NotificationIcons.Error);
         return 0x01;
      }
   }

   public class OptistickInfo_E906
   {
      public bool IsSecurityEnabled { get; set; }
      public bool IsEraseSupported { get; set; }
      public bool IsDriveFirmwareUpgradeSupported { get; set; }
   }

   /// <summary>
   /// The stick (OptiStick) and NFC members: they act on the simulated stick (Stick.cs).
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

      public bool IsOptistickUpToDate(IProgressFeedback progress, DriveFirmwareUpdater.OptistickSmartInfo information, out string releaseNotes)
      {
         releaseNotes = "";
         return true;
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
      /// The server cannot be reached: no list.
      /// </summary>
      public string[] GetDefinitionFileList(string companyName, int keyVersion) => null;
   }
}

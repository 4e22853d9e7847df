// Stand-in for the maker's drive-communication library (DriveSupport): its enums.
namespace DriveSupport
{
   public enum CommsType
   {
      Wired,
      Bluetooth,
      Ethernet,
      BLED,
      BLES
   }

   public enum DriveDataSource
   {
      Online,
      Offline,
      OptiStick,
      Clone,
      UNDEFINED_3
   }

   public enum PowerType
   {
      Unknown,
      KW,
      HP
   }

   public enum DriveGeneration
   {
      None
   }

   /// <summary>
   /// Order matters to callers: drive modes come before Ethernet, option modules from Ethernet on,
   /// and the modes from OLEDDisplay on (TFT apart) go to address 1.
   /// </summary>
   public enum UpdateMode
   {
      Normal,
      P2ToP2Eco,
      P2EcoToP2,
      P2ToAir,
      AirToP2,
      Ethernet,
      TFT,
      OLEDDisplay,
      Optipad,
      Optipad_TFT,
      Optiport,
      BLEModule
   }

   public enum FirmwareUpgradeResult
   {
      FUR_OK,
      FUR_Back,
      FUR_Cancel
   }

   public enum ChangeOptistickNameErrorCode
   {
      Success,
      NotConnected,
      ConnectionNotActive,
      OptiStickNameTooLong,
      OptistickSecurityEnabled,
      OptistickRejectedData,
      OptistickResponseTimeOut,
      OptistickTransmissionError
   }
}

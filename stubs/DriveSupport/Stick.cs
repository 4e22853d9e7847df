// Stand-in for the maker's drive-communication library (DriveSupport): the one simulated stick
// and the simulated NFC reader. The stick keeps in memory a name, a PIN, one stored
// parameter set, one PLC program and its firmware version numbers. It answers over BLE while the
// program holds a BLE link, on the wired link while communication is set up, on the stick's serial
// link once its port is chosen, and always on the NFC reader, which is found with the stick on it.
namespace DriveSupport
{
   internal class SimulatedStick
   {
      private const string FactoryName = "Stick";

      internal string Name { get; private set; } = FactoryName;

      /// <summary>
      /// The PIN code; 0: none, security off.
      /// </summary>
      internal int Pin { get; set; }

      /// <summary>
      /// The stored parameter set; null: none.
      /// </summary>
      internal ParamProgram Parameters { get; set; }

      /// <summary>
      /// The stored compiled PLC program; null: none.
      /// </summary>
      internal byte[] PlcProgram { get; set; }

      /// <summary>
      /// Its firmware version numbers (a firmware upgrade sets new ones).
      /// </summary>
      internal DriveFirmwareUpdater.OptistickSmartInfo Version { get; set; } = new DriveFirmwareUpdater.OptistickSmartInfo
      {
         AppVersion = 250,
         AppRevision = 1,
         AppSvn = 240,
         PblVersion = 100,
         PblRevision = 1,
         PblSvn = 100,
         SerialNumber = "S0000001"
      };

      /// <summary>
      /// The erase command: bits 0, 1 and 2 erase the parameter set of an E, P or V drive type,
      /// bit 3 the PLC program; bit 15 formats: no PIN, no set, no program, the factory name.
      /// </summary>
      internal bool Erase(int command)
      {
         if ((command & 0x8000) != 0)
         {
            Name = FactoryName;
            Pin = 0;
            command = 0xF;
         }
         if (Parameters != null && (command & PartOf(Parameters.DriveType)) != 0)
         {
            Parameters = null;
         }
         if ((command & 8) != 0)
         {
            PlcProgram = null;
         }
         return true;
      }

      private static int PartOf(string driveType)
      {
         return driveType.StartsWith("E") ? 1 : driveType.StartsWith("P") ? 2 : 4;
      }

      internal ChangeOptistickNameErrorCode Rename(string name)
      {
         if (name.Length > DriveComms.MaxOptistickSmartNameLength)
         {
            return ChangeOptistickNameErrorCode.OptiStickNameTooLong;
         }
         Name = name;
         return ChangeOptistickNameErrorCode.Success;
      }
   }

   public partial class DriveSupport
   {
      internal SimulatedStick Stick { get; } = new SimulatedStick();

      /// <summary>
      /// A BLE link is held: BLEConnectDevice succeeded and no BLEDisconnectDevice came since.
      /// </summary>
      internal bool BleLinked { get; private set; }

      /// <summary>
      /// The stick answers: over BLE while a BLE link is held, on the wired link while communication
      /// is set up, and on the stick's serial link (Bluetooth) once its port is chosen.
      /// </summary>
      internal bool StickLinked => BleLinked
         || CommunicationType == CommsType.Wired && IsCommsSetup
         || CommunicationType == CommsType.Bluetooth && IsCOMportSet;

      /// <summary>
      /// The stored set comes back as a new drive of the stick on the drive list; false when none is stored.
      /// </summary>
      private bool CreateDriveFromStick()
      {
         if (Stick.Parameters == null)
         {
            return false;
         }
         CreateDrive(Stick.Parameters, DriveDataSource.OptiStick);
         return true;
      }
   }
}

// Stand-in for the maker's drive-communication library (DriveSupport): its Bluetooth LE members.
// The inbuilt BLE link (BLES) hands on to the project's own BLE.DriveBLE, and the simulated stick
// (Stick.cs) answers while it holds a link; no BLE dongle (BLED) is found here.
using System;
using BLE;

namespace DriveSupport
{
   public class BleDeviceInformation
   {
      public enum BleType
      {
         Unknown,
         Unfiltered,
         OptiStick
      }

      public enum AddressTypeEnum
      {
         Public,
         Random
      }

      public BleDeviceInformation(OptiStickProperty device)
      {
         CommunicationObject = device;
         Name = device.Name;
         FullName = device.Name;
         Address = device.BTAddress;
         AddressType = device.AddressType == 0 ? AddressTypeEnum.Public : AddressTypeEnum.Random;
         Rssi = device.Rssi;
         DeviceType = string.IsNullOrEmpty(device.Name) ? BleType.Unfiltered : BleType.OptiStick;
      }

      public BleDeviceInformation(BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t device)
      {
         CommunicationObject = device;
         DeviceType = BleType.Unknown;
      }

      public object CommunicationObject { get; }
      public string Name { get; } = "";
      public string FullName { get; } = "";
      public ulong Address { get; }
      public AddressTypeEnum AddressType { get; }
      public int Rssi { get; }
      public BleType DeviceType { get; }
      public bool IsValid => DeviceType != BleType.Unknown;
   }

   public partial class DriveSupport
   {
      private DriveBLE driveBle;

      public event BleStatusChangedEventHandler BLEStatusChanged;
      public event EventHandler BLEDeviceFound;

      public OptiStickProperty BLESelectedDevice { get; set; }
      public BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t BLEDSelectedDevice { get; set; }

      private DriveBLE DriveBle
      {
         get
         {
            if (driveBle == null)
            {
               driveBle = new DriveBLE();
               driveBle.DeviceFound += (sender, e) => BLEDeviceFound?.Invoke(sender, e);
               driveBle.BleStatusChanged += isLost => BLEStatusChanged?.Invoke(isLost);
            }
            return driveBle;
         }
      }

      public Tuple<bool, bool> BLEScanNetwork() => DriveBle.BLE_Discover_Devices();

      public bool BLEEndScanning() => DriveBle.BLE_Discover_End();

      public DriveBLE.ConnectionStatus BLEConnectDevice(OptiStickProperty device, string pinCode, bool isPairingRequired)
      {
         BLESelectedDevice = device;
         var status = DriveBle.Connect(device, pinCode, isPairingRequired);
         BleLinked = status == DriveBLE.ConnectionStatus.Success;
         return status;
      }

      public void BLEDisconnectDevice(bool unPair)
      {
         BleLinked = false;
         DriveBle.Disconnect(false, unPair);
      }

      public void BLEUnpairDevice(string name)
      {
         DriveBle.UnpairDevice();
      }

      /// <summary>
      /// No BLE dongle is found on the port.
      /// </summary>
      public bool BLEDUpdateComms(string comPort, out string errorMessage)
      {
         errorMessage = "No BLE adapter answers on " + comPort + ".";
         return false;
      }

      public bool BLEDScanNetwork() => false;

      public bool BLEDEndScanning() => true;

      public bool BLEDConnectDevice(BgApiDriver.BgApi.ble_msg_gap_scan_response_evt_t device, string pinCode) => false;

      public void BLEDDisconnectDevice()
      {
      }
   }
}

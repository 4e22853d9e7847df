/*
 * Defines a data holder for a found device's name, address, signal strength, identifier and
 * pairing state, plus delegate signatures for status-change and pairing-key callbacks.
 */
using System;
using System.Collections.Concurrent;
using Windows.Storage.Streams;
using Windows.Devices.Midi;
using Windows.Devices.Enumeration;
using System.Management;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Runtime.InteropServices.WindowsRuntime;

namespace BLE
{
    public class OptiStickProperty
    {
        public String Name = "";
        public UInt16 AddressType;
        public UInt64 BTAddress;
        /// <summary>
        /// Starts at int.MinValue, lower than any real reading, so an unset strength stands apart.
        /// </summary>
        public int Rssi = int.MinValue;
        public String DeviceID = "";
        public Boolean IsPaired = false;
    }
    public delegate void BleStatusChangedEventHandler(bool isLost);
    public delegate String GetPairingKeyDelegate();
}

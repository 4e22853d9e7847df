/*
 * Builds the serial port and network choices for a communications settings window.
 * GetSerialPortInformation reads ports from the DriveSystemView passed to the constructor, puts
 * them in COM-number order where it can, and splits them into three lists by port type. It falls
 * back to an older list of plain port names if that fails. The other methods fill and search combo
 * boxes, test a bit in a device name, check whether the OS offers built-in BLE, and list local
 * IPv4 addresses.
 */
using DriveSupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Controls;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Microsoft.Win32;

namespace Elrivia.OptiToolsStudio.Comms_Setting
{
    class CommsSettingsHelper
    {
        /// <summary>
        /// Set once by the constructor; only GetSerialPortInformation reads it.
        /// </summary>
        private readonly DriveSystemView driveSystem;

        internal CommsSettingsHelper(DriveSystemView driveSystem)
        {
            this.driveSystem = driveSystem;
        }

        /// <summary>
        /// Add all items of passed list to ComboBox
        /// </summary>
        /// <param name="box">ComboBox which items shall be added</param>
        /// <param name="stringList">Items to be added</param>
        internal void AddItemsToComboBox(ComboBox box, string[] stringList)
        {
            // Items are appended after any already in the box, and nothing is cleared first.
            foreach (var s in stringList)
            {
                box.Items.Add(s);
            }
        }

        /// <summary>
        /// Determines the Port index in a combobox
        /// </summary>
        /// <param name="cBox"> The name of Combobox, where the port is searched in. </param>
        /// <param name="selectedPort"> The serial port</param>
        /// <returns> Index of serial port in combobox</returns>
        internal int GetIndexOfSerialPort(ComboBox cBox, string selectedPort)
        {
            // Returns -1 for an empty box, 0 when there are items but none contains selectedPort,
            // and otherwise the first index whose text contains it. For example, with items "COM3
            // (BLE)" and "COM7 (RS485)", "COM7" gives 1. Every item must be a string, or the cast
            // throws.
            if (cBox.Items.Count > 0)
            {
                for (var i = 0; i < cBox.Items.Count; i++)
                {
                    if (((string)cBox.Items[i]).Contains(selectedPort))
                    {
                        return i;
                    }
                }
                return 0;
            }

            return -1;
        }

        internal static bool IsPairingRequired(string name)
        {
            // Takes the fifth character from the end and tests the low bit of its code. For
            // "Dev-12345" that is '1', code 49, which is odd, so the result is true. A name
            // shorter than five characters throws.
            var symbols = name.Substring(name.Length - 5, 1).ToCharArray();
            int intOut = symbols[0];
            return ((intOut) & 1) != 0;
        }
        
        /// <summary>
        /// Get port names for BLE, BtClassic and RS485
        /// </summary>
        /// <param name="bled"> Returns List of BLE ports.</param>
        /// <param name="btClassic"> Returns List of Bluetooth Classic ports.</param>
        /// <param name="rs485"> Returns List of RS485</param>
        /// <param name="applyFilter"> Apply port type filter. Default is to apply the filter if it has one</param>
        internal void GetSerialPortInformation(bool applyFilter, out string[] bled, out string[] btClassic, out string[] rs485)
        {
            var bleList = new List<string>();
            var bltList = new List<string>();
            var rs485List = new List<string>();
            try
            {
                // If this cast or any later step throws, control goes to the fallback catch below.
                var availableComms = (List<ComportDeviceInfo>)driveSystem.AvailableSerialPorts;
                try
                {
                    // Orders by the number after "COM", so COM9 comes before COM10. If any name
                    // fails to convert, ToList throws before the assignment and the original order
                    // is kept.
                    availableComms = availableComms.OrderBy(port => Convert.ToInt32(port.ComPort.Replace("COM", string.Empty).Trim())).ToList();
                }
                catch
                {
                    // this is because sometimes it the port info contains something that cannot be converted to int, hence it is safe to ignore
                }
                foreach (var comm in availableComms)
                {
                    // With the filter, a port goes to the list for its type, an All port goes to
                    // all three, and any other type is dropped. Without the filter, every port
                    // goes to all three.
                    if (applyFilter)
                    {
                        switch (comm.ComportType)
                        {
                            case EnumComportType.Bleds:
                                bleList.Add(comm.FriendlyName);
                                break;
                            case EnumComportType.BTClassic:
                                bltList.Add(comm.FriendlyName);
                                break;
                            case EnumComportType.RS485:
                                rs485List.Add(comm.FriendlyName);
                                break;
                            case EnumComportType.All:
                                bleList.Add(comm.FriendlyName);
                                bltList.Add(comm.FriendlyName);
                                rs485List.Add(comm.FriendlyName);
                                break;
                            default:
                                //Not a compatible com port, not added to the Comms Settings window list
                                break;
                        }
                    }
                    else
                    {
                        bleList.Add(comm.FriendlyName);
                        bltList.Add(comm.FriendlyName);
                        rs485List.Add(comm.FriendlyName);
                    }

                }
            }
            catch
            {
                try
                {
                    // if lots of ports, sort them out..
                    var sortNeeded = false;
                    var available = driveSystem.AvailableSerialPortsOld;
                    // For each number from 1 to 256, adds the first name whose text after a
                    // three-character prefix parses to that number, which gives numeric order.
                    // Names numbered outside that range are not added by this loop.
                    for (var serialPortNo = 1; serialPortNo <= 256; serialPortNo++)
                    {
                        foreach (var s in available)
                        {
                            try
                            {
                                if (Convert.ToInt16(s.Substring(3, s.Length - 3).Trim()) != serialPortNo)
                                {
                                    continue;
                                }

                                bleList.Add(s);
                                bltList.Add(s);
                                rs485List.Add(s);
                                break;

                            }
                            catch
                            {
                                // A name that cannot be parsed, including one shorter than three
                                // characters, stops the ordered scan. Every name is then appended
                                // in the order given.
                                sortNeeded = true;
                                break;
                            }
                        }
                        if (sortNeeded)
                        {
                            break;
                        }
                    }

                    if (sortNeeded)
                    {
                        foreach (var s in available)
                        {
                            bleList.Add(s);
                            bltList.Add(s);
                            rs485List.Add(s);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors in the fallback are shown to the user rather than thrown.
                    MainWindow.ShowErrorMessage(
                        string.Format(Strings.ErrorGettingSerialPortNames, ex.Message), "", null);
                }
            }

            // An empty list gets one placeholder entry, so no output array is ever empty.
            var noValidPortText = Strings.commsSetupNoValidPortText;
            if (bleList.Count == 0)
            {
                bleList.Add(noValidPortText);
            }

            if (bltList.Count == 0)
            {
                bltList.Add(noValidPortText);
            }

            if (rs485List.Count == 0)
            {
                rs485List.Add(noValidPortText);
            }

            bled = bleList.ToArray();
            btClassic = bltList.ToArray();
            rs485 = rs485List.ToArray();

        }

        internal bool IsInternalBleSupported()
        {
            var osVersion = Environment.OSVersion.Version;
            // Versions below 6.2 return false; for example, 6.1 does. Version 6.2 and later,
            // including major version 10, go on to the registry check.
            if (osVersion.Major <= 6)
            {
                if (osVersion.Major != 6 || osVersion.Minor < 2)
                {
                    return false;
                }
            }

            try
            {
                // Only a ReleaseId that parses to an integer of at least 1709, such as "1809",
                // returns true. A missing key or value gives an empty string, which fails to
                // parse. That case, and any exception, ends in false.
                var version = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "") ?? string.Empty).ToString();
                int verInt;
                if (int.TryParse(version, out verInt))
                {
                    if (verInt >= 1709)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        internal List<IPAddress> GetLocalIpAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Keeps only the host's IPv4 addresses. The list can be empty, and DNS errors reach
            // the caller.
            return host.AddressList.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToList();
        }
    }
}

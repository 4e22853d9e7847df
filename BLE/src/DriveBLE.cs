/*
 * Finds advertising Bluetooth LE devices, connects to one (pairing with a PIN when the device
 * asks), and exchanges ASCII commands and replies with it. BLE_Discover_Devices starts the
 * watcher, and OnAdvertisementReceived fills DevicesFound and raises DeviceFound. Connect runs
 * ConnectToDeviceAsync, which calls SetupBtCommsAsync. That call checks the chip version, picks a
 * notifying characteristic and subscribes to it. SendData writes to that characteristic and waits
 * on the static _tcs, which OnCharacteristic_ValueChanged completes when a whole reply has arrived
 * in the static _response buffer. The public methods block their caller on a Task.Run until the
 * async work ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
namespace BLE
{

    /// <summary>
    /// Holds one link at a time in currentBleDevice, selectedService and selectedCharacteristic.
    /// SetupBtCommsAsync sets them and DisconnectAsync sets them back to null.
    /// </summary>
    public class DriveBLE
    {
        /// <summary>
        /// Lowest accepted chip version. A version text of "1.27" parses to 1.27, which is below
        /// 1.28, so the connection ends with PreReleaseChip; "1.30" passes.
        /// </summary>
        public static double ReleaseVersion = 1.28;

        /// <summary>
        /// Written by ConnectToDeviceAsync just before PairAsync, because PairingRequestedHandler
        /// reads it during that ceremony.
        /// </summary>
        private string pinCode;
        /// <summary>
        /// Carriage return ends a reply. OnCharacteristic_ValueChanged needs it after a start
        /// character, BLE_SendDriveData cuts the reply just after it, and SendFirmware appends it
        /// to each command.
        /// </summary>
        private readonly string EndChar = "\r";
        /// <summary>
        /// Any one of these four characters, followed later in the same chunk by EndChar, marks a
        /// notification chunk as a finished reply.
        /// </summary>
        private readonly string DriveStartChar = "%";
        private readonly string OptistickStartChar = ",";
        private readonly string DriveProgStartChar1 = ":";
        private readonly string DriveProgStartChar2 = "S";

        /// <summary>
        /// Active scanning asks devices for scan responses as well, which can carry the local name;
        /// advertisements without a LocalName are ignored by the handler.
        /// </summary>
        private readonly BluetoothLEAdvertisementWatcher watcher =
            new BluetoothLEAdvertisementWatcher { ScanningMode = BluetoothLEScanningMode.Active };

        private BluetoothLEDevice currentBleDevice;

        private GattCharacteristic selectedCharacteristic;
        private GattDeviceService selectedService;

        /// <summary>
        /// Static, so every instance shares one buffer. Notification text is appended here, and it
        /// is emptied before each send.
        /// </summary>
        private static string _response = "";
        /// <summary>
        /// A new one is made for each send once the write has succeeded; the notification handler
        /// completes it, and the sender cancels it on timeout.
        /// </summary>
        private static TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Both timeouts are in milliseconds and go to Task.Delay; LongWait is used when the caller
        /// passes longWait.
        /// </summary>
        private static readonly int LongWait = 5000;
        private static readonly int Wait = 1500;

        public string errorMsg;
        public event EventHandler DeviceFound;
        /// <summary>
        /// Cleared by BLE_Discover_Devices and filled by OnAdvertisementReceived, with at most one
        /// entry checked per Bluetooth address.
        /// </summary>
        public List<OptiStickProperty> DevicesFound { get; } = new List<OptiStickProperty>();

        /// <summary>
        /// Result of Connect. Success means the notifying characteristic is subscribed and SendData
        /// can be used.
        /// </summary>
        public enum ConnectionStatus
        {
            None,
            Success,
            NoDevice,
            CannotPair,
            NoConnection,
            ConnectionException,
            NoServices,
            NoSelectedService,
            NoCharacteristics,
            NotAccessible,
            GetCharacterException,
            NoSelectedCharacter,
            NoDescriptor,
            FailedToSendIndicator,
            SendIndicatorException,
            UnknownException,
            PairingRequired,
            DisconnectedDuringConnection,
            Unreachable,
            ProtocolError,
            IncorrectPinCode,
            PreReleaseChip

        }

        /// <summary>
        /// Set by BLE_SendDriveData from the two hex digits after the first '&lt;' in a reply;
        /// "&lt;3F&gt;" gives 63.
        /// </summary>
        public int StickBleStatus { get; set; }

        /// <summary>
        /// Raised with true when the link drops or no service is listed, and with false when the
        /// link comes back up.
        /// </summary>
        public event BleStatusChangedEventHandler BleStatusChanged;
        public GetPairingKeyDelegate GetPairingKey { get; set; }



        public DriveBLE()
        {
            // Subscribed once here, so every later watcher Start delivers to the same handler.
            watcher.Received += OnAdvertisementReceived;
        }

        /// <summary>
        /// Async void, so nothing awaits it; every exception is caught and dropped, and such an
        /// advertisement simply adds no entry.
        /// </summary>
        private async void OnAdvertisementReceived(
            BluetoothLEAdvertisementWatcher sender,
            BluetoothLEAdvertisementReceivedEventArgs AdvertisementReceivedEventArgs)

        {
            try
            {
                if (!string.IsNullOrEmpty(AdvertisementReceivedEventArgs.Advertisement.LocalName))
                {
                    try
                    {
                        // A device that is already listed is skipped, so repeated advertisements
                        // from it don't add entries or raise DeviceFound again.
                        if (DevicesFound.Any(p => p.BTAddress == AdvertisementReceivedEventArgs.BluetoothAddress))
                            return;
                        // Resolves the address to a device object for its name, id and pairing
                        // state; a null result adds nothing.
                        var currentDevice =
                            await BluetoothLEDevice.FromBluetoothAddressAsync(
                                AdvertisementReceivedEventArgs.BluetoothAddress);
                        if (currentDevice != null)
                        {
                            var device = new OptiStickProperty
                            {
                                BTAddress = currentDevice.BluetoothAddress,
                                Name = currentDevice.Name,
                                Rssi = AdvertisementReceivedEventArgs.RawSignalStrengthInDBm,
                                DeviceID = currentDevice.DeviceId,
                                IsPaired = currentDevice.DeviceInformation.Pairing.IsPaired
                            };
                            DevicesFound.Add(device);
                            // The sender passed is the new OptiStickProperty, not this object, so
                            // handlers read the device from it.
                            DeviceFound?.Invoke(device, EventArgs.Empty);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public OptiStickProperty BleSelectedDeviceProperty { get; set; }



        /// <summary>
        /// Returns (scanning started, Bluetooth LE present). DevicesFound is emptied even when
        /// scanning is not started.
        /// </summary>
        public Tuple<bool, bool> BLE_Discover_Devices()
        {
            var isScanningStarted = false;
            var isOn = false;

            try
            {
                isOn = IsBleTurnedOn();
            }
            catch
            {
                // If the WMI check throws, the adapter is assumed to be on and scanning is tried
                // anyway.
                isOn = true;
            }

            try
            {
                DevicesFound.Clear();
                if (isOn)
                {
                    // Stop before Start, so a second call restarts a watcher that is already
                    // running instead of failing.
                    watcher.Stop();
                    watcher.ScanningMode = BluetoothLEScanningMode.Active;
                    watcher.Start();
                    isScanningStarted = true;
                }
            }
            catch
            {
            }

            return new Tuple<bool, bool>(isScanningStarted, isOn);
        }

        /// <summary>
        /// Asks WMI on the local machine for Plug and Play entities served by BthLEEnum; one or
        /// more matches counts as Bluetooth LE being on.
        /// </summary>
        private static bool IsBleTurnedOn()
        {
            var enumOptions = new EnumerationOptions
            {
                Rewindable = false,
                ReturnImmediately = true
            };

            var mngmntScope = new ManagementScope("\\\\" + Environment.MachineName + "\\root\\CIMV2")
            {
                Options =
                    {
                        Impersonation = ImpersonationLevel.Impersonate
                    }
            };
            mngmntScope.Connect();
            if (!mngmntScope.IsConnected)
            {
                return false;
            }

            var queryString = "SELECT DeviceId FROM Win32_PnPEntity WHERE service='BthLEEnum'";
            var mngmntObjectQuery = new SelectQuery(queryString);
            var mngmntObjectSearcher = new ManagementObjectSearcher(mngmntScope, mngmntObjectQuery, enumOptions);
            var itemCollection = mngmntObjectSearcher.Get();

            // Zero matches, for example with no LE adapter driver loaded, gives false, and
            // BLE_Discover_Devices then does not scan.
            return itemCollection.Count > 0;
        }

        /// <summary>
        /// Stops scanning only; the devices found so far stay in DevicesFound.
        /// </summary>
        public bool BLE_Discover_End()
        {
            watcher?.Stop();
            return true;
        }

        /// <summary>
        /// Blocks until ConnectToDeviceAsync ends. Running it on the thread pool means its awaits
        /// don't need the caller's synchronization context.
        /// </summary>
        public ConnectionStatus Connect(OptiStickProperty selectedDevice, string pin, bool isPairingRequired)
        {
            var ret = ConnectionStatus.None;
            Task.Run(async () => ret = await ConnectToDeviceAsync(selectedDevice, pin)).Wait();
            return ret;
        }

        public bool IsConnected => (currentBleDevice != null) &&
                                   (currentBleDevice.ConnectionStatus == BluetoothConnectionStatus.Connected);

        /// <summary>
        /// Tries a plain setup first. Only a PairingRequired result leads to pairing, and any other
        /// result is returned as it is.
        /// </summary>
        private async Task<ConnectionStatus> ConnectToDeviceAsync(OptiStickProperty selectedDevice, string pin)
        {
            var ret = await SetupBtCommsAsync(selectedDevice);

            if (ret != ConnectionStatus.PairingRequired) return ret;

            PrintMsg("Asked for pin");
            var device = await BluetoothLEDevice.FromIdAsync(selectedDevice.DeviceID);
            var devinfo = device.DeviceInformation;

            // Both PIN kinds are offered when the device can pair or asks for protection;
            // otherwise no kind is offered.
            var pairingKind = DevicePairingKinds.None;
            if (devinfo.Pairing.CanPair)
            {
                pairingKind = DevicePairingKinds.DisplayPin | DevicePairingKinds.ProvidePin;
            }
            else
            {
                if (devinfo.Pairing.ProtectionLevel != DevicePairingProtectionLevel.None)
                {
                    pairingKind = DevicePairingKinds.DisplayPin | DevicePairingKinds.ProvidePin;
                }
            }

            var customPairing = devinfo.Pairing.Custom;
            // Removing before adding keeps the handler registered once, even when an earlier
            // attempt left it attached.
            customPairing.PairingRequested -= PairingRequestedHandler;
            customPairing.PairingRequested += PairingRequestedHandler;
            pinCode = pin;
            var pairingResult = await customPairing.PairAsync(pairingKind, DevicePairingProtectionLevel.None);
            customPairing.PairingRequested -= PairingRequestedHandler;
            PrintMsg("Pairing: " + pairingResult.Status);
            switch (pairingResult.Status)
            {
                case DevicePairingResultStatus.Paired:
                    // After a successful pairing the setup runs once more, and its result becomes
                    // the final result.
                    return await SetupBtCommsAsync(selectedDevice); //try to connect again
                // Failed is read as a wrong PIN; every other status, such as a rejection or a
                // timeout, becomes CannotPair.
                case DevicePairingResultStatus.Failed:
                    return ConnectionStatus.IncorrectPinCode;
                default:
                    return ConnectionStatus.CannotPair;
            }
        }

        /// <summary>
        /// Steps: find the device, check pairing, list services uncached, take the service with the
        /// fixed UUID, check the chip version, open the service, pick the first notifying
        /// characteristic and enable notifications. The Stopwatch only times the log lines.
        /// </summary>
        private async Task<ConnectionStatus> SetupBtCommsAsync(OptiStickProperty selectedDevice, bool extraLog = true)
        {
            try
            {
                // An exception from the check is ignored and setup goes on as though not
                // connected.
                if (IsConnected)
                {
                    return ConnectionStatus.Success;
                }
            }
            catch { }

            var sw = new Stopwatch();
            if (extraLog) PrintMsg("Setup Bluetooth");
            if (extraLog) sw.Start();

            // The device is looked up by its address, not by DeviceID; null means it was not
            // reachable and gives NoDevice.
            currentBleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(selectedDevice.BTAddress);
            if (extraLog) PrintMsg("Ble Device: " + sw.Elapsed.TotalSeconds.ToString("F2"));

            if (currentBleDevice == null)
            {
                PrintMsg("Could not connect to device, trying again...");
                return ConnectionStatus.NoDevice;
            }

            // PairingRequired is returned only when the device is not connected, not paired and
            // able to pair.
            if (!IsConnected && !currentBleDevice.DeviceInformation.Pairing.IsPaired &&
                currentBleDevice.DeviceInformation.Pairing.CanPair)
            {
                return ConnectionStatus.PairingRequired;
            }

            // Only logs state changes; the handler that raises BleStatusChanged is added later,
            // once the version check has passed.
            currentBleDevice.ConnectionStatusChanged += (sender, consts) =>
            {
                var info = sender.DeviceInformation;
                PrintMsg($"Change to: {consts} ({info.Name} - {info.Kind} - {info.Id}");
                switch (consts)
                {
                    case BluetoothConnectionStatus.Disconnected:
                        PrintMsg("Disconnected");
                        break;
                    case BluetoothConnectionStatus.Connected:
                        PrintMsg("Connected");
                        break;
                }
            };
            if (extraLog) PrintMsg("Step 1: " + sw.Elapsed.TotalSeconds.ToString("F2"));
            // Uncached makes the system ask the device itself instead of using its stored service
            // list.
            var servicesResult = await currentBleDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
            if (extraLog) PrintMsg("Step 2: " + sw.Elapsed.TotalSeconds.ToString("F2"));



            if (servicesResult.Status != GattCommunicationStatus.Success)
            {
                return ConnectionStatus.NoServices;
            }

            // A null list and an empty list both raise BleStatusChanged(true) and return
            // NoSelectedService.
            if (servicesResult.Services == null)
            {
                BleStatusChanged?.Invoke(true);
                return ConnectionStatus.NoSelectedService;
            }

            if (servicesResult.Services.Count <= 0)
            {
                BleStatusChanged?.Invoke(true);
                return ConnectionStatus.NoSelectedService;
            }

            PrintMsg(servicesResult.Services.Count + " services found");

            // Listing services without getting a connection is treated as needing pairing, so
            // ConnectToDeviceAsync will pair and retry.
            if (!IsConnected)
                return ConnectionStatus.PairingRequired;

            foreach (var service in servicesResult.Services)
            {
                if (extraLog)
                    PrintMsg("Uid: " + service.Uuid + " Device Id: " + service.DeviceId +
                             " Attribute Handle: " + service.AttributeHandle, false);
                // Only the service with this UUID is used. If none matches, the loop ends and
                // NoDevice is returned.
                if (service.Uuid == new Guid("0000fc1c-0000-1000-8000-00805f9b34fb"))
                {
                    // The version is checked before anything else on the service; PreReleaseChip
                    // stops the setup here.
                    var ret = await ReadBleChipVersionAsync(service);
                    if (extraLog) PrintMsg("Step 3: " + sw.Elapsed.TotalSeconds.ToString("F2"));

                    if (ret != ConnectionStatus.Success) return ret;

                    // Maps connection changes to BleStatusChanged: true on disconnect, false on
                    // connect.
                    currentBleDevice.ConnectionStatusChanged += (sender, consts) =>
                    {
                        PrintMsg(sender.DeviceInformation.Name + ":" + consts);
                        switch (consts)
                        {
                            case BluetoothConnectionStatus.Connected:
                                BleStatusChanged?.Invoke(false);
                                break;
                            case BluetoothConnectionStatus.Disconnected:
                                BleStatusChanged?.Invoke(true);
                                break;
                        }
                    };
                    // selectedCharacteristic is reset, so the loop below picks the first notifying
                    // characteristic of this service.
                    selectedService = service;
                    selectedCharacteristic = null;
                    var openStatus = await service.OpenAsync(GattSharingMode.SharedReadAndWrite);
                    if (extraLog) PrintMsg("Step 4: " + sw.Elapsed.TotalSeconds.ToString("F2"));

                    PrintMsg($"Step4 {openStatus}");

                    var characteristicsResult = await service.GetCharacteristicsAsync();
                    if (extraLog) PrintMsg("Step 5: " + sw.Elapsed.TotalSeconds.ToString("F2"));
                    foreach (var characteristic in characteristicsResult.Characteristics)
                    {
                        if (extraLog)
                            PrintMsg($"Describtion: {characteristic.UserDescription} UUID: {characteristic.Uuid}",
                                false);
                        // The version characteristic is read again here, cached this time; it can
                        // also be the one picked below if it notifies.
                        if (characteristic.Uuid == new Guid("00002a28-0000-1000-8000-00805F9B34FB"))
                        {
                            CryptographicBuffer.CopyToByteArray((await characteristic.ReadValueAsync()).Value,
                                out var bytes);
                            // Parsed as ReadBleChipVersionAsync does, with the invariant
                            // culture. Trace mode skips this version check.
                            if (double.Parse(Encoding.ASCII.GetString(bytes),
                                    NumberStyles.Any, CultureInfo.InvariantCulture) <
                                ReleaseVersion && !StickLogProcess.Trace)
                            {
                                return ConnectionStatus.PreReleaseChip;
                            }
                        }
                        // The data characteristic is the one that notifies; drive and stick
                        // replies arrive through it.
                        if (selectedCharacteristic == null &&
                            characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
                        {
                            selectedCharacteristic = characteristic;
                        }
                        if (extraLog) PrintMsg("Step 7a: " + sw.Elapsed.TotalSeconds.ToString("F2"));

                    }

                    // No notifying characteristic means no replies could arrive, so the setup
                    // stops.
                    if (selectedCharacteristic == null)
                        return ConnectionStatus.NoSelectedCharacter;
                    // Writing Notify to the descriptor makes the device send ValueChanged events;
                    // without it SendData would always time out.
                    var notifyStatus = await selectedCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                        GattClientCharacteristicConfigurationDescriptorValue.Notify);
                    if (notifyStatus != GattCommunicationStatus.Success)
                        return ConnectionStatus.FailedToSendIndicator;
                    // Removing before adding keeps each notification from being delivered twice
                    // after a repeated setup.
                    selectedCharacteristic.ValueChanged -= OnCharacteristic_ValueChanged;
                    selectedCharacteristic.ValueChanged += OnCharacteristic_ValueChanged;

                    return ConnectionStatus.Success;

                }
                if (extraLog) PrintMsg("Step 7b: " + sw.Elapsed.TotalSeconds.ToString("F2"));

            }
            if (extraLog) PrintMsg("Step 8: " + sw.Elapsed.TotalSeconds.ToString("F2"));
            // Reached only when no listed service has the fixed UUID.
            return ConnectionStatus.NoDevice;
        }

        /// <summary>
        /// Opens the service and reads the version characteristic uncached as ASCII text, then
        /// parses it with the invariant culture so "1.27" reads the same under any locale. Text
        /// that isn't a number makes double.Parse throw, and nothing here catches it. No version
        /// characteristic counts as Success.
        /// </summary>
        private async Task<ConnectionStatus> ReadBleChipVersionAsync(GattDeviceService service)
        {
            var openStatus = await service.OpenAsync(GattSharingMode.Exclusive);
            Debug.Print($"Step4 {openStatus}");
            var characteristicsResult = await service.GetCharacteristicsAsync();
            foreach (var characteristic in characteristicsResult.Characteristics)
            {
                Debug.Print(
                    $"Describtion: {characteristic.UserDescription} UUID: {characteristic.Uuid}");
                if (characteristic.Uuid == new Guid("00002a28-0000-1000-8000-00805F9B34FB"))
                {
                    CryptographicBuffer.CopyToByteArray(
                        (await characteristic.ReadValueAsync(BluetoothCacheMode.Uncached)).Value,
                        out var bytes);
                    if (double.Parse(Encoding.ASCII.GetString(bytes),
                            NumberStyles.Any, CultureInfo.InvariantCulture) <
                        ReleaseVersion)
                    {
                        return ConnectionStatus.PreReleaseChip;
                    }
                }

            }
            return ConnectionStatus.Success;
        }

        /// <summary>
        /// Unpairs the current device only if it is paired; the result status is read but changes
        /// nothing.
        /// </summary>
        private async Task UnPairAsync()
        {
            if ((currentBleDevice != null)
                && currentBleDevice.DeviceInformation.Pairing.IsPaired)
            {
                var unpairingResult = await currentBleDevice?.DeviceInformation.Pairing.UnpairAsync();
                switch (unpairingResult.Status)
                {
                    case DeviceUnpairingResultStatus.Unpaired:
                        break;
                    case DeviceUnpairingResultStatus.AlreadyUnpaired:
                        break;
                    case DeviceUnpairingResultStatus.OperationAlreadyInProgress:
                        break;
                    case DeviceUnpairingResultStatus.AccessDenied:
                        break;
                    case DeviceUnpairingResultStatus.Failed:
                        break;
                }
            }
        }

        /// <summary>
        /// Completes the ceremony without asking the user. Confirm and display kinds are accepted
        /// as they are; ProvidePin answers with pinCode.
        /// </summary>
        private void PairingRequestedHandler(DeviceInformationCustomPairing sender,
            DevicePairingRequestedEventArgs args)
        {
            PrintMsg(string.Format("Pairing requested with {0}", args.PairingKind));

            switch (args.PairingKind)
            {
                case DevicePairingKinds.ConfirmOnly:
                case DevicePairingKinds.DisplayPin:
                    // We just show the PIN on this side. The ceremony is actually completed when the user enters the PIN
                    // on the target device. We automatically except here since we can't really "cancel" the operation
                    // from this side.
                    args.Accept();
                    break;
                case DevicePairingKinds.ProvidePin:
                    var def = args.GetDeferral();
                    try
                    {
                        // An empty or null pinCode is sent as "000000". An exception from Accept
                        // is dropped, and the finally block still completes the deferral so the
                        // ceremony is not left waiting.
                        args.Accept(string.IsNullOrEmpty(pinCode) ? "000000" : pinCode);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        def.Complete();
                    }
                    break;
                case DevicePairingKinds.ConfirmPinMatch:
                    args.Accept();
                    break;
                case DevicePairingKinds.None:
                    break;
                default:
                    // Any pairing kind not listed above throws from inside the pairing event.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Unpairs every paired Bluetooth LE device the system knows, not just the current one; a
        /// failure on one device doesn't stop the rest.
        /// </summary>
        public void ClearPairing()
        {
            Task.Run(async () =>
            {
                foreach (var deviceInformation in await DeviceInformation
                    .FindAllAsync(BluetoothLEDevice.GetDeviceSelectorFromPairingState(true)))
                {
                    try
                    {
                        await deviceInformation.Pairing.UnpairAsync();
                    }
                    catch
                    {
                    }
                }
            }).Wait();
        }

        /// <summary>
        /// With no current device the property access throws inside the try and is dropped, so the
        /// call does nothing.
        /// </summary>
        public void UnpairDevice()
        {
            Task.Run(async () =>
            {
                try
                {
                    await currentBleDevice.DeviceInformation.Pairing.UnpairAsync();
                }
                catch
                {
                }
            }).Wait();
        }

        /// <summary>
        /// The token only ends the wait: Wait(ct) then throws OperationCanceledException while
        /// DisconnectAsync keeps running.
        /// </summary>
        public void Disconnect(bool extraLog = false, bool unPair = false,
            CancellationToken ct = default(CancellationToken))
        {
            Task.Run(async () => await DisconnectAsync(extraLog, unPair), ct).Wait(ct);
        }


        /// <summary>
        /// Leaves all three handles null, so IsConnected is false and the next SetupBtCommsAsync
        /// looks the device up again.
        /// </summary>
        private async Task DisconnectAsync(bool extraLog = false, bool unPair = false)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                // The service is released first, so the link can drop; the device is unpaired
                // (when asked) before it is released. The GC pass and the 500 ms delay give the
                // system time to close the handles.
                selectedCharacteristic = null;
                selectedService?.Dispose();
                selectedService = null;
            }
            catch { }

            if (extraLog) PrintMsg("1" + sw.Elapsed.TotalSeconds.ToString("F2"));
            if (unPair)
                await UnPairAsync();
            currentBleDevice?.Dispose();
            currentBleDevice = null;
            if (extraLog) PrintMsg("2" + sw.Elapsed.TotalSeconds.ToString("F2"));

            // A forced collection followed by a fixed 500 ms delay makes each disconnect take at
            // least half a second.
            GC.Collect();
            if (extraLog) PrintMsg("3" + sw.Elapsed.TotalSeconds.ToString("F2"));
            await Task.Delay(500);
            if (extraLog)
                PrintMsg("4" + sw.Elapsed.TotalSeconds.ToString("F2"));

        }

        /// <summary>
        /// Any character outside ASCII becomes '?' in the bytes before the line is formatted.
        /// </summary>
        private static void PrintMsg(string msg, bool isSend)
        {
            PrintMsg(Encoding.ASCII.GetBytes(msg), isSend);
        }

        /// <summary>
        /// Builds one log line: the UTC time as "MM-dd HH:mm:ss.fff", the direction (Send=&gt; or
        /// receive=&gt;), then the text.
        /// </summary>
        private static void PrintMsg(byte[] msg, bool isSend)
        {
            PrintMsg(
                DateTime.UtcNow.ToString("MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + (isSend ? " Send=> " : " receive=> ") +
                Encoding.UTF8.GetString(msg));
        }

        private static void PrintMsg(string msg)
        {
        }

        /// <summary>
        /// Runs for each notification chunk. A chunk that finishes a reply is appended and
        /// completes _tcs, a lone 0xAA byte replaces the buffer, and any other chunk is only
        /// appended.
        /// </summary>
        private void OnCharacteristic_ValueChanged(
            GattCharacteristic sender,
            GattValueChangedEventArgs args)
        {
            CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out var data);
            var str = Encoding.UTF8.GetString(data);
            // Each chunk is tested on its own, using the first place each character appears.
            // "%01A2\r" has '%' at 0 and the CR at 5, so it completes. A reply split as "%01" and
            // "A2\r" is only appended, and the sender returns it after its timeout.
            if (str.Contains(EndChar) && str.Contains(DriveStartChar) && str.IndexOf(EndChar, StringComparison.Ordinal) > str.IndexOf(DriveStartChar, StringComparison.Ordinal) ||
                str.Contains(EndChar) && str.Contains(OptistickStartChar) && str.IndexOf(EndChar, StringComparison.Ordinal) > str.IndexOf(OptistickStartChar, StringComparison.Ordinal) ||
                str.Contains(EndChar) && str.Contains(DriveProgStartChar1) && str.IndexOf(EndChar, StringComparison.Ordinal) > str.IndexOf(DriveProgStartChar1, StringComparison.Ordinal) ||
                str.Contains(EndChar) && str.Contains(DriveProgStartChar2) && str.IndexOf(EndChar, StringComparison.Ordinal) > str.IndexOf(DriveProgStartChar2, StringComparison.Ordinal))
            {
                _response += str;
                _tcs?.TrySetResult(true);
            }
            else if ((data.Length == 1) && (data[0] == 0xAA))
            {
                // The buffer becomes the text "AA", which SendTestMessage parses back to 0xAA.
                _response = data[0].ToString("X2");
            }
            else
            {
                _response += str;
            }
        }

        /// <summary>
        /// Writes one byte without a response and waits up to Wait for a reply. Returns the reply
        /// read as one hex byte, or 0 when the write fails, nothing arrives or the text is not a
        /// single hex byte.
        /// </summary>
        public byte SendTestMessage(byte TestChar = 0x55)
        {
            var returnByte = (byte)0;
            Task.Run(async () =>
            {
                try
                {
                    // The buffer is emptied before writing, so a reply from an earlier exchange
                    // can't be parsed as this one.
                    _response = "";
                    var keepStream = CryptographicBuffer.CreateFromByteArray(new[] { TestChar });
                    var result = await selectedCharacteristic.WriteValueWithResultAsync(keepStream,
                        GattWriteOption.WriteWithoutResponse);
                    if (result.Status != GattCommunicationStatus.Success)
                        return;
                    _tcs = new TaskCompletionSource<bool>();
                    await Task.WhenAny(
                        _tcs.Task,
                        Task.Delay(Wait)
                    );
                    // On timeout the source is cancelled, so a late TrySetResult from the handler
                    // has no effect.
                    if (!_tcs.Task.IsCompleted)
                        _tcs.SetCanceled();
                }
                catch
                {
                }
                if (!string.IsNullOrEmpty(_response))
                {
                    // The buffer is cleared before the test write, so only this exchange's reply
                    // is parsed here. Text that is not one hex byte gives 0, as no reply does.
                    byte.TryParse(_response, NumberStyles.HexNumber, null, out returnByte);
                }
            }).Wait();
            return returnByte;
        }

        /// <summary>
        /// Blocks until the send ends; an empty array means no reply text came back.
        /// </summary>
        public byte[] SendData(byte[] messageBytes, bool longWait = false)
        {
            var ret = new byte[0];

            Task.Run(async () => ret = await BLE_SendDriveData(messageBytes, longWait)).Wait();
            return ret;
        }

        /// <summary>
        /// The string is sent as ASCII, so characters outside it go out as '?'.
        /// </summary>
        public byte[] SendData(string message, bool longWait = false)
        {
            return SendData(Encoding.ASCII.GetBytes(message), longWait);
        }




        /// <summary>
        /// Writes with a response and waits for a finished reply or for 1500 ms (5000 when
        /// longWait). Whatever text arrived, even a partial reply after a timeout, is then cut
        /// after its first CR and returned; no text gives an empty array.
        /// </summary>
        private async Task<byte[]> BLE_SendDriveData(byte[] driveData, bool longWait)
        {
            try
            {
                PrintMsg(driveData, true);

                var stream = CryptographicBuffer.CreateFromByteArray(driveData);
                _response = "";
                // With no characteristic there is no reply: the empty array, as at the end.
                if (selectedCharacteristic == null)
                    return new byte[0];

                // The default write option asks the device to acknowledge; only an acknowledged
                // write waits for the reply.
                var result = await selectedCharacteristic.WriteValueWithResultAsync(stream);
                if (result.Status == GattCommunicationStatus.Success)
                {
                    _tcs = new TaskCompletionSource<bool>();
                    // Whichever ends first, a whole reply or the delay, lets the method go on.
                    await Task.WhenAny(_tcs.Task, Task.Delay(longWait ? LongWait : Wait));
                    // Cancelling keeps a reply that comes after the timeout from completing this
                    // source.
                    if (!_tcs.Task.IsCompleted)
                        _tcs.SetCanceled();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            if (!string.IsNullOrEmpty(_response))
            {
                PrintMsg(_response, false);
                // "%01<3F>\r" sets StickBleStatus to 0x3F, which is 63.
                if (_response.Contains("<") && _response.Contains(">"))
                {
                    string statusByte = _response.Substring(_response.IndexOf("<", StringComparison.Ordinal) + 1, 2);
                    StickBleStatus = byte.Parse(statusByte, NumberStyles.AllowHexSpecifier);
                }
                // IndexOf gives -1 when there is no CR, so endPos becomes 0 and the whole buffer
                // is kept. "%01<3F>\rxx" gives 8 and keeps "%01<3F>\r".
                var endPos = _response.IndexOf(EndChar, StringComparison.Ordinal) + 1;
                if (endPos <= 0)
                    endPos = _response.Length;
                _response = _response.Substring(0, endPos);
                return Encoding.ASCII.GetBytes(_response);
            }

            return new byte[0];
        }

        /// <summary>
        /// Sends one line with CR appended and returns the reply text, or "" when the reply is
        /// empty, shorter than replyLength, or contains "FFFC".
        /// </summary>
        public string SendFirmware(string driveData, int replyLength, bool longWait)
        {
            var response = SendData(driveData + EndChar, longWait);
            var str = Encoding.ASCII.GetString(response);

            if (response.Length == 0)
                return "";
            // With replyLength 6, the 4-character reply "%OK\r" is too short and gives "".
            if (response.Length < replyLength)
                return "";
            if (!str.Contains("FFFC"))
                return str;
            return "";
        }
    }
}

// Stand-in for BgApiDriver.BgApi, the driver library of the Bluetooth LE dongle, which can't be
// had: the scan-response type that the program passes on. No dongle is found (see the drive
// library stand-in), so none is ever made.
namespace BgApiDriver
{
    public class BgApi
    {
        /// <summary>
        /// One scan response of a device seen by the dongle.
        /// </summary>
        public class ble_msg_gap_scan_response_evt_t
        {
        }
    }
}

// Stand-in for BgApiDriver.BgApi, the driver library of the Bluetooth LE dongle, which can't be
// had: the scan-response types and fields that the program reads.
namespace BgApiDriver
{
    public class BgApi
    {
        /// <summary>
        /// A Bluetooth device address, least significant byte first.
        /// </summary>
        public class bd_addr
        {
            public byte[] Address = new byte[6];
        }

        /// <summary>
        /// One scan response of a device seen by the dongle.
        /// </summary>
        public class ble_msg_gap_scan_response_evt_t
        {
            public sbyte rssi;

            public bd_addr sender = new bd_addr();

            public byte address_type;

            public byte bond;

            public byte[] Data = new byte[0];
        }
    }
}

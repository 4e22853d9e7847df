using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using DriveSupport;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Class DriveDescriptionView.
    /// </summary>
    public class DriveDescriptionView
    {
        /// <summary>
        /// Identifies method responsible for chaning the drive address
        /// </summary>
        /// <param name="drive">The drive view associated with the changed drive</param>
        public delegate void ChangedEventHandler(DriveDescriptionView drive);

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveDescriptionView"/> class.
        /// </summary>
        /// <param name="drive">The drive.</param>
        internal DriveDescriptionView(Drive drive)
        {
            Drive = drive;
        }

        /// <summary>
        /// Gets the drive.
        /// </summary>
        /// <value>The drive.</value>
        internal Drive Drive { get; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        internal string Name
        {
            get
            {
                string driveName = Drive.DriveName;
                // A name containing 'ÿ' is shown as empty instead of the raw text.
                if (driveName.IndexOf('ÿ') >= 0)
                {
                    driveName = "";
                }
                return driveName;
            }
            set
            {
                // Writes through only on a real change, so an unchanged name never reaches the
                // drive object.
                if (value != Drive.DriveName)
                {
                    Drive.DriveName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        internal int Address
        {
            get
            {
                return Drive.Address;
            }
            set
            {
                // Same rule as Name: equal values are not written back.
                if (value != Drive.Address)
                {
                    Drive.Address = value;
                }
            }
        }

        /// <summary>
        /// Gets the address as string.
        /// </summary>
        /// <value>The address string.</value>
        internal string AddressAsString
        {
            get
            {
                switch (Drive.DriveDataSource)
                {
                    case DriveDataSource.Online:
                        // Network drives get an "N:" prefix and at least two digits, for example
                        // address 5 gives "N:05".
                        return string.Format("N:{0:D02}", Drive.Address);
                    case DriveDataSource.Offline:
                    case DriveDataSource.Clone:
                    case DriveDataSource.UNDEFINED_3:
                    case DriveDataSource.OptiStick:
                        // Other known sources get at least two digits, for example 5 gives "05";
                        // larger values are not cut.
                        return string.Format("{0:D02}", Drive.Address);
                    default:
                        // Any data source not listed here throws, so a new source must be added to
                        // this switch.
                        throw new ApplicationException("Unknown data source");
                }
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is network drive.
        /// </summary>
        /// <value><c>true</c> if this instance is network drive; otherwise, <c>false</c>.</value>
        internal bool IsNetworkDrive => Drive.DriveDataSource == DriveDataSource.Online;

        /// <summary>
        /// Initiates availbale network drive addresses
        /// </summary>
        internal List<int> AlternativeAddressesNetWork { get; set; }

        /// <summary>
        /// Initiates availbale non network drive addresses
        /// </summary>
        internal List<int> AlternativeAddressesNonNetWork { get; set; }

        /// <summary>
        /// Initiates availbale OptiStick drive addresses
        /// </summary>
        internal List<int> AlternativeAddressesOptiStick { get; set; }

        /// <summary>
        /// Gets the type description.
        /// </summary>
        /// <value>The type description.</value>
        internal string TypeDescription => Drive.DriveTypeText();

        /// <summary>
        /// Gets the rating description.
        /// </summary>
        /// <value>The rating description.</value>
        internal string RatingDescription => Drive.DriveRatingText();
        
        /// <summary>
        /// Gets the PLC status icon.
        /// </summary>
        /// <value>The PLC status icon.</value>
        internal BitmapImage PlcStatusIcon
        {
            get
            {
                string img = "";
                // A locked PLC takes precedence over a plain PLC; with neither, no icon is
                // returned.
                if (Drive.DriveHasLockedPlc) img =  "/Resources/Internal Resources/PLCLock.png";
                else if (Drive.DriveHasPlc) img = "/Resources/Internal Resources/PLC.png";
                if (string.IsNullOrEmpty(img)) return null;
                return new BitmapImage(new Uri(img, UriKind.Relative));
            }
        }

        /// <summary>
        /// Gets the full description.
        /// </summary>
        /// <value>The full description.</value>
        internal string FullDescription => Drive.DriveDescriptionWithVersion();

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <value>The firmware version.</value>
        internal string FirmwareVersion => 
            "V" + Drive.DriveFirmwareVersion.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        internal BitmapImage Icon
        {
            get
            {
                BitmapImage retVal = null;

                // OptiStick drives always use the bundled image and never read the drive's own
                // icon data.
                if (Drive.DriveDataSource == DriveDataSource.OptiStick)
                {
                    retVal = new BitmapImage(new Uri("/Resources/Internal Resources/OptiStick.gif", UriKind.Relative));
                    return retVal;
                }

                var iconData = Drive.DriveIcon();
                // Null or empty icon data gives no image instead of an empty bitmap.
                if (iconData == null || iconData.Length == 0)
                {
                    return null;
                }

                try
                {
                    retVal = new BitmapImage();
                    retVal.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the bitmap does not depend
                    // on the stream later.
                    retVal.CacheOption = BitmapCacheOption.OnLoad;
                    retVal.StreamSource = new MemoryStream(iconData);
                    retVal.EndInit();
                }
                catch (Exception)
                {
                }

                // If decoding threw, the partly built bitmap object is still returned, not null.
                return retVal;
            }
        }

        /// <summary>
        /// Occurs when the drive status is changed.
        /// </summary>
        public event ChangedEventHandler Changed;

        /// <summary>
        /// Raises a Changed event.
        /// </summary>
        internal void NotifyChanged()
        {
            Changed?.Invoke(this);
        }
    }
}

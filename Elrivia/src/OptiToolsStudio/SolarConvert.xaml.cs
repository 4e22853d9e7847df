using System.Windows;
using DriveSupport;
using Elrivia.Plc;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for SolarToP2Conversion.xaml
    /// </summary>
    public partial class SolartoP2Conversion : Window
    {
        #region - fields -
        private DriveSystemView systemView;
        private int driveIndex = -1;
        private DriveView driveView = null;
        private DriveSupport.Drive drive = null;
        #endregion

        #region - Constructor -
        /// <summary>
        /// driveView and drive are captured once here, so later changes to Drives[driveIndex] are
        /// not seen by this window.
        /// </summary>
        public SolartoP2Conversion(DriveSystemView systemView, int driveIndex)
        {
            this.systemView = systemView;
            this.driveIndex = driveIndex;
            driveView = systemView.Drives[driveIndex];
            drive = driveView.Drive;

            InitializeComponent();
        }
        #endregion

        #region - Methods -
        /// <summary>
      /// enable / disable automatic buttons when drive is scanned / selected.
      /// </summary>
        public void EnableAutomaticButtons(bool enable)
        {
            AutoOKCancelStackPanel.IsEnabled = enable;
        }

        /// <summary>
       /// text describing the result of the T150 step
       /// </summary>
       /// <param name="success"></param>
        public string T150Progress(bool success)
        {
            if (success == true)
                return "OK";
            else
                return "T150 Failed";
        }

        /// <summary>
        /// text describing a failed automatic upgrade
        /// </summary>
        public string UpdateFailed()
        {
            return Strings.autoUpgradeFail;
        }

        /// <summary>
        /// Automatic ended OK
        /// </summary>
        public void AutoComplete()
        {
        }

        /// <summary>
        /// convert P2 to Solar / check max current
        /// </summary>
        /// <param name="outsideAmps"></param>
        /// <param name="insideAmps"></param>
        int ConvertP2Solar(out string outsideAmps, out string insideAmps)
        {
            // For callers that need only the two amp strings; maximum output and name are
            // discarded.
            string max, name;
            return ConvertP2Solar(out outsideAmps, out insideAmps, out max, out name);
        }

        /// <summary>
        /// convert P2 to Solar / check max current
        /// </summary>
        /// <param name="outsideAmps"></param>
        /// <param name="insideAmps"></param>
        /// <param name="maxOutput"></param>
        /// <param name="powerUnitName"></param>
        int ConvertP2Solar(out string outsideAmps, out string insideAmps, out string maxOutput, out string powerUnitName)
        {
            outsideAmps = "";
            insideAmps = "";
            maxOutput = "";
            powerUnitName = "";

            string name;
            int outsideA, insideA;
            int current;
            int maxCurrent;

            // A negative result is returned unchanged, with all four out strings left empty.
            int error = drive.GetPowerUnitData(out name, out current, out insideA, out outsideA);
            if (error < 0)
            {
                return error;
            }

            outsideAmps = outsideA.ToString() + "A";
            insideAmps = insideA.ToString() + "A";

            // current is in tenths of an amp: 125 gives 12.5, shown as "12.5A".
            double ratedCurrent = (double)current / 10;
            maxOutput = ratedCurrent.ToString() + "A";
            powerUnitName = name;

            // Below firmware 122 an extra check applies; it uses integer division, so 125 / 10 =
            // 12 is compared with outsideA.
            if (driveView.FirmwareVersion < 122)
            {
                if (current / 10 > outsideA)
                {
                    return D5FormConstants.ConvertP2SolarFailTooSmall;
                }
            }
            int maxCurrentDDF;
            // Integer mean of the two ratings: (20 + 31) / 2 = 25.
            maxCurrent = (insideA + outsideA) / 2;
            // Any non-zero result from the DDF read is returned before the current checks below.
            int error1 = driveView.DriveSupport.ReadParameterFromDDFS(75, 11997, out maxCurrentDDF);
            if (error1 != 0)
            {
                return error1;
            }
            if (ratedCurrent >= maxCurrent)
            {
                // Returned when the rated current alone reaches the mean; for example 25.0 against
                // 25.
                return 0x10008000;
            }
            // maxCurrentDDF is in tenths of an amp: 12.5 + 57 / 10.0 = 12.5 + 5.7 =
            // 18.2.
            if ((ratedCurrent + maxCurrentDDF / 10.0) > maxCurrent)
            {
                return D5FormConstants.ConvertP2SolarFailDDFTooSmall;
            }

            // At this point error is the non-negative value from GetPowerUnitData, not necessarily
            // 0.
            return error;
        }
        #endregion
    }
}

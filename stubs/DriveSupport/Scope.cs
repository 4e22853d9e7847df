// Stand-in for the maker's drive-communication library (DriveSupport): the scope (data logger) of
// a drive. Its items come from the drive type's definition; samples are computed from the
// simulated drive's values (speed, current, DC bus, power): a continuous frame at the time it is
// due, a triggered capture at the time the trigger fired.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DriveSupport
{
   public static class DriveScope
   {
      public enum Power
      {
         power115Volt,
         power230Volt,
         power400Volt
      }

      public enum TriggerType
      {
         off,
         value,
         digitalInput
      }

      public enum TriggerEdge
      {
         fallingEdge,
         risingEdge
      }
   }

   /// <summary>
   /// Trip codes of the scope's trip trigger; 0 is no trip.
   /// </summary>
   public enum TripCode
   {
      NoTrip
   }

   public interface IScopeProgressControl
   {
      bool IsEnabled { get; set; }
      int Minimum { get; set; }
      int Maximum { get; set; }
      int Current { get; set; }
      string Message { set; }
   }

   public class LoggableItemDefinition
   {
      internal string Source { get; set; }

      public int Address { get; set; }
      public string Name { get; set; }
      public string Units { get; set; } = "";
      public string ToolTips { get; set; } = "";
      public double MinValue { get; set; }
      public double MaxValue { get; set; }
      public double DefValue { get; set; }
      public int Resolution { get; set; }
      public decimal ScalingFactor { get; set; } = decimal.One;
      public int BitsShiftRight { get; set; }
      public bool SpeedInRPM { get; set; }
      public bool DisplayPercent { get; set; }
      public bool UseMotorPoles { get; set; }
      public int IndexOfFilteredValue { get; set; }
   }

   public class LoggableItemList : List<LoggableItemDefinition>
   {
      public int MaxCurrent { get; set; }
      public int InternalMaxSpeed { get; set; } = -1;
      public int PolePairs { get; set; }
      public int SpeedScaling { get; set; }
   }

   public class LoggingTripCodeDefinition
   {
      public int Index { get; set; }
      public string Name { get; set; }
   }

   public class LoggingTripCodeList : List<LoggingTripCodeDefinition>
   {
   }

   public class ScopeDefinition
   {
      public bool isScopeLastTwoChannelsLimitedToIo { get; set; }
   }

   /// <summary>
   /// The scope's sizes and the last triggered capture, one list of raw samples per channel.
   /// </summary>
   public class ScopeProperty
   {
      internal List<int>[] TriggerData { get; set; }

      public int NumbersScopeChannel { get; set; }
      public int NumbersTriggerDatas { get; set; }
      public int NumbersGridIntervals { get; set; }
      public int MaxDisplayWidth { get; set; }

      public IEnumerable<int> GetTriggerData(int channel) => TriggerData == null ? Enumerable.Empty<int>() : TriggerData[channel];
   }

   public partial class Drive
   {
      private const int PolePairs = 2;
      private const int BaseSpeed = 50;
      /// <summary>
      /// A continuous frame comes every 100 ms (the acquisition interval the program's continuous mode takes).
      /// </summary>
      private const int FrameInterval = 100;

      private LoggableItemList scopeItemList;
      private LoggingTripCodeList scopeTripCodeList;
      private ScopeDefinition scopeDefinition;
      private ScopeProperty scopeProperty;
      private int[] triggerChannels = new int[0];
      private int[] triggerSettings = new int[17];
      private bool scopeCommsOpen;
      private long nextFrame;
      /// <summary>
      /// The samples of the armed channels taken when the trigger fired.
      /// </summary>
      private int[] capture = new int[0];

      private XElement ScopeElement => Definition.scope;

      public LoggableItemList ScopeItemList
      {
         get
         {
            if (scopeItemList == null && ScopeElement != null)
            {
               scopeItemList = new LoggableItemList();
               scopeItemList.AddRange(ScopeElement.Elements("item").Select(item => new LoggableItemDefinition
               {
                  Source = (string)item.Attribute("source"),
                  Address = (int)item.Attribute("address"),
                  Name = (string)item.Attribute("name"),
                  Units = (string)item.Attribute("units") ?? "",
                  MinValue = (double)item.Attribute("min"),
                  MaxValue = (double)item.Attribute("max"),
                  Resolution = (int)item.Attribute("resolution")
               }));
            }
            return scopeItemList;
         }
      }

      public LoggingTripCodeList ScopeTripCodeList
      {
         get
         {
            if (scopeTripCodeList == null && ScopeElement != null)
            {
               scopeTripCodeList = new LoggingTripCodeList();
               scopeTripCodeList.AddRange(ScopeElement.Elements("trip").Select(trip => new LoggingTripCodeDefinition { Index = (int)trip.Attribute("index"), Name = (string)trip.Attribute("name") }));
            }
            return scopeTripCodeList;
         }
      }

      public ScopeDefinition ScopeDefinition => ScopeElement == null ? null : scopeDefinition ?? (scopeDefinition = new ScopeDefinition { isScopeLastTwoChannelsLimitedToIo = (bool)ScopeElement.Attribute("limitedToIo") });

      public ScopeProperty ScopeProperty => ScopeElement == null ? null : scopeProperty ?? (scopeProperty = new ScopeProperty
      {
         NumbersScopeChannel = (int)ScopeElement.Attribute("channels"),
         NumbersTriggerDatas = (int)ScopeElement.Attribute("triggerDatas"),
         NumbersGridIntervals = (int)ScopeElement.Attribute("gridIntervals"),
         MaxDisplayWidth = (int)ScopeElement.Attribute("maxDisplayWidth")
      });

      public bool SupportsScope => ScopeElement != null;
      public bool SupportsScopeTriggerControl => ScopeElement != null;
      public bool SupportNewScopeProtocol => ScopeElement != null;
      public bool CancelTriggerDataRead { get; set; }
      public bool DriveHasTriggerData { get; private set; }
      public bool DriveHasTriggerSetting { get; private set; }

      /// <summary>
      /// The value of a quantity of the simulated drive, in its units.
      /// </summary>
      internal double SourceValue(string source)
      {
         var control = MonitorDriveControl;
         var speed = control.DriveCurrentStatus == MonitorDriveControl.RawRunning ? control.SpeedSettingValue : 0.0;
         switch (source)
         {
            case "speed": return speed;
            case "status": return control.DriveCurrentStatus;
            case "current": return Math.Abs(speed) * 0.08;
            case "dcbus": return 325.0;
            case "power": return Math.Abs(speed) * 0.015;
            default: return 0.0;
         }
      }

      /// <summary>
      /// The raw sample of the scope item at the address: its value scaled by its resolution (0 for no item).
      /// </summary>
      private int Sample(int itemAddress)
      {
         var item = ScopeItemList?.FirstOrDefault(definition => definition.Address == itemAddress);
         return item == null ? 0 : (int)Math.Round(SourceValue(item.Source) * Math.Pow(10, item.Resolution));
      }

      public void SetScopeComms()
      {
         scopeCommsOpen = true;
      }

      public void StopScopeComms()
      {
         scopeCommsOpen = false;
      }

      public bool SetupScopeCommsChannel()
      {
         scopeCommsOpen = DriveSupport != null && DriveSupport.IsCOMportSet;
         return scopeCommsOpen;
      }

      public void CloseScopeCommsChannel()
      {
         scopeCommsOpen = false;
      }

      /// <summary>
      /// The next frame, once it is due: one sample per channel, in channel order; null while the
      /// scope link is closed.
      /// </summary>
      public int[] IG5PLDVFRDT(float preTrigger, int triggerLevel, int triggerType, int edge, int[] channelIndex, int[] channelIndexForLowRes, ref int polePairs, ref int baseSpeed, ref uint timeTag)
      {
         if (!scopeCommsOpen)
         {
            return null;
         }
         var wait = nextFrame - Environment.TickCount64;
         if (wait > 0)
         {
            System.Threading.Thread.Sleep((int)wait);
         }
         nextFrame = Environment.TickCount64 + FrameInterval;
         polePairs = PolePairs;
         baseSpeed = BaseSpeed;
         timeTag = (uint)(Environment.TickCount & 0xFFFF);
         return channelIndex.Select(Sample).ToArray();
      }

      public bool B8REEDEEE(int[] channelIndex, out int polePairs, out int baseSpeed)
      {
         polePairs = PolePairs;
         baseSpeed = BaseSpeed;
         ScopeProperty.TriggerData = null;
         DriveHasTriggerData = false;
         return scopeCommsOpen;
      }

      public bool B1UESESESE(int command, int maxSpeed, int minSpeed, int ratedSpeed, int unit, int polePairs, int extra, int scaling, int[] motorPolarity, out int drivePolePairs, out int driveBaseSpeed)
      {
         drivePolePairs = PolePairs;
         driveBaseSpeed = BaseSpeed;
         return scopeCommsOpen;
      }

      /// <summary>
      /// Arms the trigger with its settings.
      /// </summary>
      public bool B5STDREET(int interval, float preTrigger, int triggerLevel, int triggerType, int edge, int tripCode, int digitalInput, int[] channelIndex)
      {
         if (!scopeCommsOpen)
         {
            return false;
         }
         triggerChannels = (int[])channelIndex.Clone();
         // The layout the program reads back: [1] trigger type, [2] edge, [3,4] level,
         // [6] digital input, [7,8] interval in ms, [9,10] pre-trigger samples, [11..14] channel items, [15] trip code.
         var preCount = (int)(preTrigger * ScopeProperty.NumbersTriggerDatas);
         triggerSettings = new int[17];
         triggerSettings[1] = triggerType;
         triggerSettings[2] = edge;
         triggerSettings[3] = (triggerLevel >> 8) & 0xFF;
         triggerSettings[4] = triggerLevel & 0xFF;
         triggerSettings[6] = digitalInput;
         triggerSettings[7] = (interval >> 8) & 0xFF;
         triggerSettings[8] = interval & 0xFF;
         triggerSettings[9] = (preCount >> 8) & 0xFF;
         triggerSettings[10] = preCount & 0xFF;
         Array.Copy(channelIndex, 0, triggerSettings, 11, Math.Min(channelIndex.Length, 4));
         triggerSettings[15] = tripCode;
         DriveHasTriggerSetting = true;
         DriveHasTriggerData = false;
         return true;
      }

      public bool B5PETEDTRY(float preTrigger, int triggerLevel, int interval, int triggerType, int edge, int tripCode, int digitalInput, int[] channelIndex, out int polePairs, out int baseSpeed, out bool result)
      {
         polePairs = PolePairs;
         baseSpeed = BaseSpeed;
         result = DriveHasTriggerSetting;
         return scopeCommsOpen;
      }

      /// <summary>
      /// Looks whether the trigger condition holds on the first channel's item (a value trigger
      /// compares with the level by its edge; without a trigger it fires at once). Triggered: 1.
      /// </summary>
      public bool B7TGHPD(float preTrigger, int triggerLevel, int interval, int triggerType, int edge, int tripCode, int digitalInput, int[] channelIndex, out int polePairs, out int baseSpeed, out int triggered)
      {
         polePairs = PolePairs;
         baseSpeed = BaseSpeed;
         triggered = 0;
         if (!scopeCommsOpen)
         {
            return false;
         }
         var value = Sample(channelIndex.FirstOrDefault());
         var fired = triggerType != (int)DriveScope.TriggerType.value
            || (edge == (int)DriveScope.TriggerEdge.risingEdge ? value >= triggerLevel : value <= triggerLevel);
         if (fired)
         {
            triggered = 1;
            DriveHasTriggerData = true;
            capture = triggerChannels.Select(Sample).ToArray();
         }
         return true;
      }

      public bool B4TGDARY(float preTrigger, int triggerLevel, int interval, int triggerType, int edge, int tripCode, int digitalInput, int[] channelIndex, out int polePairs, out int baseSpeed)
      {
         polePairs = PolePairs;
         baseSpeed = BaseSpeed;
         return scopeCommsOpen && DriveHasTriggerData;
      }

      /// <summary>
      /// Reads the stored capture: NumbersTriggerDatas samples of every enabled channel as the trigger
      /// found them, over the scope link or the program's open link. Returns 0 when the link is
      /// lost, 2 when cancelled, 1 otherwise.
      /// </summary>
      public int I2RETEDTFACNS(bool[] channelIsEnabled, IScopeProgressControl progress)
      {
         if (!scopeCommsOpen && DriveSupport?.IsCommsSetup != true)
         {
            return 0;
         }
         var count = ScopeProperty.NumbersTriggerDatas;
         progress.Minimum = 0;
         progress.Maximum = count;
         var data = new List<int>[channelIsEnabled.Length];
         for (var channel = 0; channel < data.Length; channel++)
         {
            data[channel] = new List<int>();
         }
         for (var i = 0; i < count; i++)
         {
            if (CancelTriggerDataRead)
            {
               CancelTriggerDataRead = false;
               return 2;
            }
            for (var channel = 0; channel < data.Length; channel++)
            {
               if (channelIsEnabled[channel])
               {
                  data[channel].Add(channel < capture.Length ? capture[channel] : 0);
               }
            }
            progress.Current = i + 1;
         }
         ScopeProperty.TriggerData = data;
         return 1;
      }

      /// <summary>
      /// The trigger settings as armed; [5] tells 0x02 a setting is held, 0x08 data too.
      /// </summary>
      public bool B9RETRGESTG(out int[] settings)
      {
         settings = (int[])triggerSettings.Clone();
         settings[5] = (DriveHasTriggerSetting ? 0x02 : 0) | (DriveHasTriggerData ? 0x08 : 0);
         return scopeCommsOpen || DriveSupport?.IsCommsSetup == true;
      }

      /// <summary>
      /// The simulated scope never triggers on PLC values.
      /// </summary>
      public bool B0CSIUIPC() => false;

      public void CheckForScopeTriggerData(int driveAddress, DriveComms comms)
      {
         TriggerDataValidChanged?.Invoke(DriveHasTriggerData, DriveHasTriggerSetting);
      }

      public bool B0RDDEMCR(int driveAddress, out int maxCurrent)
      {
         maxCurrent = (int)(MonitorDriveControl.RealMaxSpeed * 0.08 * 10);
         return true;
      }

      public bool B0RDDVMSD(int driveAddress, out int maxSpeed)
      {
         maxSpeed = (int)(MonitorDriveControl.RealMaxSpeed * 10);
         return true;
      }

      /// <summary>
      /// The motor parameters: index 9 the pole pairs, index 10 the speed scaling.
      /// </summary>
      public bool B0RDDEPPAS(int driveAddress, out int[] motorParameters)
      {
         motorParameters = new int[11];
         motorParameters[9] = PolePairs;
         motorParameters[10] = 1;
         return true;
      }

      /// <summary>
      /// Saves a scope capture with its settings in the stand-in's own XML form.
      /// </summary>
      public bool B3SESPDAA(string fileName, double interval, double maxTime, bool isTrigger, string registerNames, string channelSetting, string loggingSetting, string data, out string errorMessage)
      {
         return ScopeFile.Save(fileName, new XElement("scopeFile",
            new XAttribute("driveType", DriveType), new XAttribute("driveCode", DriveCode), new XAttribute("address", Address),
            new XAttribute("interval", interval), new XAttribute("maxTime", maxTime), new XAttribute("isTrigger", isTrigger),
            new XElement("registerNames", registerNames), new XElement("channelSetting", channelSetting),
            new XElement("loggingSetting", loggingSetting), new XElement("data", data)), out errorMessage);
      }

      /// <summary>
      /// Saves the scope settings alone.
      /// </summary>
      public bool B6SESESENG(string fileName, string registerNames, string channelSetting, string loggingSetting, out string errorMessage)
      {
         return ScopeFile.Save(fileName, new XElement("scopeFile",
            new XAttribute("driveType", DriveType), new XAttribute("driveCode", DriveCode), new XAttribute("address", Address),
            new XElement("registerNames", registerNames), new XElement("channelSetting", channelSetting),
            new XElement("loggingSetting", loggingSetting)), out errorMessage);
      }
   }

   internal static class ScopeFile
   {
      internal static bool Save(string fileName, XElement content, out string errorMessage)
      {
         errorMessage = "";
         try
         {
            content.Save(fileName);
            return true;
         }
         catch (Exception exception)
         {
            errorMessage = exception.Message;
            return false;
         }
      }

      internal static XElement Read(string fileName, out string errorMessage)
      {
         errorMessage = "";
         try
         {
            return XElement.Load(fileName);
         }
         catch (Exception exception)
         {
            errorMessage = exception.Message;
            return null;
         }
      }
   }

   public partial class DriveSupport
   {
      public bool BLASPASFFE(string fileName, out string errorMessage, out int address)
      {
         var file = ScopeFile.Read(fileName, out errorMessage);
         address = file == null ? 0 : (int)file.Attribute("address");
         return file != null;
      }

      /// <summary>
      /// Loads a scope capture as a new offline drive of the scope's list.
      /// </summary>
      public bool B85LSPDAFMFE(string fileName, int address, out string errorMessage, out double interval, out double maxTime, out bool isTrigger, out string registerName, out string channelSetting, out string loggingSetting, out string scopeData)
      {
         interval = maxTime = 0;
         isTrigger = false;
         registerName = channelSetting = loggingSetting = scopeData = "";
         var file = ScopeFile.Read(fileName, out errorMessage);
         if (file == null || file.Attribute("interval") == null)
         {
            errorMessage = file == null ? errorMessage : "The file holds no scope data.";
            return false;
         }
         interval = (double)file.Attribute("interval");
         maxTime = (double)file.Attribute("maxTime");
         isTrigger = (bool)file.Attribute("isTrigger");
         registerName = (string)file.Element("registerNames");
         channelSetting = (string)file.Element("channelSetting");
         loggingSetting = (string)file.Element("loggingSetting");
         scopeData = (string)file.Element("data");
         var drive = D9CTSPDRISN(Find((string)file.Attribute("driveType")), (int)file.Attribute("driveCode"), PowerType.KW, DriveDataSource.Offline, 0);
         drive.Address = address;
         return true;
      }

      public bool B26LOSOSTFOFE(string fileName, out string errorMessage, out string registerName, out string channelSetting, out string loggingSetting, out int driveCode)
      {
         registerName = channelSetting = loggingSetting = "";
         driveCode = 0;
         var file = ScopeFile.Read(fileName, out errorMessage);
         if (file == null)
         {
            return false;
         }
         registerName = (string)file.Element("registerNames");
         channelSetting = (string)file.Element("channelSetting");
         loggingSetting = (string)file.Element("loggingSetting");
         driveCode = (int)file.Attribute("driveCode");
         return true;
      }
   }
}

// Stand-in for the maker's drive-communication library (DriveSupport): progress feedback, the comms
// channel, serial-port and Ethernet helpers, and the service-parameter reader.
using System;
using System.Collections.Generic;
using System.Net;

namespace DriveSupport
{
   /// <summary>
   /// What the library reports its progress through; the program implements it.
   /// </summary>
   public interface IProgressFeedback
   {
      bool IsEnabled { get; set; }
      bool IsVisible { get; set; }
      int Minimum { get; set; }
      int Maximum { get; set; }
      int Current { get; set; }
      string Message { set; }
      string Title { set; }
   }

   public enum EnumComportType
   {
      All,
      RS485,
      BTClassic,
      Bleds
   }

   public class ComportDeviceInfo
   {
      public ComportDeviceInfo(string comPort)
      {
         ComPort = comPort;
         FriendlyName = comPort;
      }

      public string ComPort { get; }
      public string FriendlyName { get; }
      public EnumComportType ComportType { get; } = EnumComportType.All;
   }

   /// <summary>
   /// A comms channel to the drives: open while the DriveSupport's communication is set up.
   /// </summary>
   public class DriveComms
   {
      public const int MaxOptistickSmartNameLength = 16;

      public enum TargetDevice
      {
         Drive
      }

      private readonly DriveSupport driveSupport;
      private bool closed;

      public DriveComms(DriveSupport driveSupport)
      {
         this.driveSupport = driveSupport;
      }

      internal bool IsOpen => !closed && driveSupport != null && driveSupport.IsCommsSetup;

      public bool IsOperationAllowed() => IsOpen;

      public void Close()
      {
         closed = true;
      }
   }

   public static class DriveEthernet
   {
      /// <summary>
      /// A dotted IPv4 address of four parts.
      /// </summary>
      public static bool IsIpAddressValid(string text, out IPAddress address)
      {
         address = null;
         return text != null && text.Split('.').Length == 4 && IPAddress.TryParse(text, out address);
      }
   }

   public class ServiceParamItemDefinition
   {
      public int Index { get; set; }
      public string Name { get; set; }
      public string Units { get; set; } = "";
      internal int Value { get; set; }

      public string GetDisplayString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
   }

   /// <summary>
   /// Reads the service parameters (run hours and the like) of a drive.
   /// </summary>
   public class DriveServiceParamControl
   {
      private readonly DriveSupport driveSupport;
      private readonly int driveAddress;

      public DriveServiceParamControl(DriveSupport driveSupport, int driveAddress)
      {
         this.driveSupport = driveSupport;
         this.driveAddress = driveAddress;
      }

      public string DriveDescription { get; private set; } = "";
      public List<ServiceParamItemDefinition> ItemDefinitions { get; } = new List<ServiceParamItemDefinition>();

      /// <summary>
      /// The service values of the simulated drive are its monitor values.
      /// </summary>
      public void ReadServiceParametersFromDrive(int address, IProgressFeedback progress, out string driveErrorCode)
      {
         driveErrorCode = "";
         var device = driveSupport.DeviceAt(address);
         if (device == null || !driveSupport.IsCommsSetup)
         {
            driveErrorCode = "No drive answers at address " + address + ".";
            return;
         }
         DriveDescription = device.DriveDescriptionWithVersionSingleLine();
         ItemDefinitions.Clear();
         foreach (var variable in device.MonitorVariables)
         {
            ItemDefinitions.Add(new ServiceParamItemDefinition { Index = variable.VariableIndex, Name = variable.VariableDescription, Value = (int)variable.Value });
         }
      }

      /// <summary>
      /// The simulated drive keeps no service counters, so there is nothing to reset.
      /// </summary>
      public void ResetControl(int command)
      {
      }
   }
}

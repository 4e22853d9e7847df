// Stand-in for the maker's drive-communication library (DriveSupport): small types the program uses.
using System;

namespace DriveSupport
{
   public interface IProgressFeedback
   {
   }

   public class ParamProgram
   {
   }

   public class XmlUtils
   {
   }

   public class DriveComms
   {
   }

   public class DriveEthernet
   {
   }

   public class BleDeviceInformation
   {
   }

   public class ComportDeviceInfo
   {
   }

   public class OptistickInfo_E906
   {
   }

   public class OptistickSmartInfo
   {
   }

   public class DriveServiceParamControl
   {
   }

   public class ServiceParamItemDefinition
   {
   }
}

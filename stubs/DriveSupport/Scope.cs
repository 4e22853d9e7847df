// Stand-in for the maker's drive-communication library (DriveSupport): scope/logging definitions and capture.
using System;
using System.Collections.Generic;

namespace DriveSupport
{
   public class LoggableItemDefinition
   {
   }

   public class LoggableItemList
   {
   }

   public class LoggingTripCodeList
   {
   }

   public class DriveScope
   {
   }

   public interface IScopeProgressControl
   {
   }
}

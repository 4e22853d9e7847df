// Stand-in for the maker's drive-communication library (DriveSupport): the maker's update server and
// firmware updater. Neither server nor device can be reached here.
using System;

namespace DriveSupport
{
   public class DefinitionFileUpdateChecker
   {
   }

   public class FileUpDateChecker
   {
   }

   public class DriveFirmwareUpdater
   {
   }
}

namespace DriveSupport.serviceDownloads
{
   public class DownloadService
   {
   }
}

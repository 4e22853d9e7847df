// Stand-in for the maker's drive-communication library (DriveSupport): the entry point that sets
// up comms, scans for drives and keeps the drive list. One simulated drive type answers, at address 1.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DriveSupport
{
   public partial class DriveSupport
   {
      public DriveSupport()
      {
         DriveDefinitions = DriveDefinition.LoadAll();
      }

      public List<DriveDefinition> DriveDefinitions { get; }

      /// <summary>
      /// The drive the simulated link finds at address 1.
      /// </summary>
      public Drive CreateSimulatedDrive()
      {
         return new Drive(DriveDefinitions[0], 1, DriveDataSource.Online) { IsConnected = true };
      }
   }
}

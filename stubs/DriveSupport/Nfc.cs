// Stand-in for the maker's drive-communication library (DriveSupport): the NFC reader link. No reader
// is found here (the members that would use one answer NoReaderFound).
namespace DriveSupport
{
   public static class NFC
   {
      public enum NfcErrors
      {
         None,
         Success,
         NoReaderFound,
         NoOptistickPresent,
         CouldNotConnectToTag,
         CouldNotReadData,
         CouldNotWriteData,
         NoPayloadData,
         InvalidData,
         InvalidDriveType,
         IncorrectEraseParam,
         OptistickFormatError,
         ReadFailureError,
         WriteFailureError
      }
   }
}

// Stand-in for the maker's drive-communication library (DriveSupport): the NFC reader link's answers.
// The one simulated reader is always found, with the simulated stick on it (Stick.cs).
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

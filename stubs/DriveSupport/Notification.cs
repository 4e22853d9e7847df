// Stand-in for the maker's drive-communication library (DriveSupport): the hooks through which the
// library asks the program to show messages.
using System;

namespace DriveSupport
{
   public static class Notification
   {
      public enum NotificationButtons
      {
         OK,
         OKCancel,
         YesNo,
         YesNoCancel
      }

      public enum NotificationIcons
      {
         None,
         Error,
         Question,
         Exclamation,
         Asterisk,
         Notice,
         Attention,
         Warning,
         Information
      }
   }
}

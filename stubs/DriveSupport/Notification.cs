// Stand-in for the maker's drive-communication library (DriveSupport): the hooks through which the
// library asks the program to show messages, pick files and read its resources. The program sets
// them at start.
using System;
using System.Collections;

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

      public static Func<string, object[], string> FormatString;
      public static Func<string, int> ResourcedInt;
      public static Func<string, bool> ResourcedBool;
      public static Func<string, string, NotificationButtons, NotificationIcons, bool> ShowNotification;
      public static Func<string, string, string> ShowOpenFileNotification;
      public static Func<string, string, string, bool, bool> ShowWarning;
      public static Action<string> ShowReleaseNotes;
      public static Func<IEnumerable, string> SelectNfcReader;
      public static Func<string, string, string, string, bool> ShowFirmwareUpgradeInfo;

      public static string GetFormattedString(this string resourceKey, params object[] arguments)
      {
         return FormatString(resourceKey, arguments);
      }

      public static bool ShowMessage(string resourceKey, NotificationIcons icon, params object[] arguments)
      {
         return ShowNotification(FormatString(resourceKey, arguments), "", NotificationButtons.OK, icon);
      }

      public static bool ShowDirectMessage(string message, NotificationIcons icon)
      {
         return ShowNotification(message, "", NotificationButtons.OK, icon);
      }
   }
}

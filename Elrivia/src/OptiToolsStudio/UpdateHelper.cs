/*
 * Checks a deployment manifest URL for a newer application version with InPlaceHostingManager and,
 * on request, downloads it, reporting outcomes through events. CheckForApplicationUpdates stores
 * the quiet flag and calls CheckForUpdates, which builds the hosting manager and starts an
 * asynchronous manifest fetch. The completion handler compares the server version with
 * MainWindow.Version and raises NewVersionAvailable or NoUpdateFound. InstallNewVersion must
 * follow a check, since it reuses the hosting manager that the check created, and it forwards
 * progress and completion through Progress and Finished. The private Win32 helpers find top-level
 * windows and child buttons by title prefix, click them, and flash a window.
 */
using System;
using System.Collections;
using System.Deployment.Application;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Elrivia.OptiToolsStudio
{
    internal class UpdateHelper
    {
        private readonly bool isDebug;

        private readonly bool isNet45;

        private readonly bool isWindowsVistaOrHigher;

        /// <summary>
        /// Replaced by each CheckForUpdates call whose constructor succeeds, and reused by
        /// InstallNewVersion; null until the first such call.
        /// </summary>
        private InPlaceHostingManager hostingManager;

        /// <summary>
        /// Set on each CheckForApplicationUpdates call; when true, ShowMessage drops its text while
        /// the events are still raised.
        /// </summary>
        private bool isQuiet;

        /// <summary>
        /// Set to true by the manifest handler and never cleared in this class, so it stays true
        /// for later checks on the same instance.
        /// </summary>
        internal bool IsUpdateAvailable;

        /// <summary>
        /// True only when an update was found on Vista or later while isNet45 is false.
        /// </summary>
        internal bool IsWindows10AndOldNet;

        #region Accessors

        internal string UpdateLocation
        {
            get
            {
                if (!isDebug)
                {
                    // Null-conditional access turns a missing update location into null rather
                    // than throwing.
                    return ApplicationDeployment.CurrentDeployment?.UpdateLocation?.AbsoluteUri;
                }

                return "";
            }
        }

        #endregion //Accessors

        internal UpdateHelper()
        {
            isWindowsVistaOrHigher = IsWinVistaOrHigher();
            // isNet45 is fixed to true here, and both CheckForApplicationUpdates and
            // Iphm_GetManifestCompleted branch on it.
            isNet45 = true;
        }

        internal void CheckForApplicationUpdates(
            bool isQuiet,
            string updateUrl)
        {
            this.isQuiet = isQuiet;

            // If is running under .Net 4.5 then don't change update URL
            if (isNet45)
            {
                // With isNet45 the URL is used unchanged, even when empty; an empty string then
                // fails in the Uri constructor and raises NoUpdateFound.
                CheckForUpdates(updateUrl);
                return;
            }

            // On this path an empty URL returns with no event raised.
            if (updateUrl == "")
            {
                return;
            }

            // If Windows Vista or higher, then ensure we download from the "non" downloads folder; 
            // Otherwise base url.
            if (isWindowsVistaOrHigher)
            {
                // Inserts 10 in front of the last /downloads, so a/downloads/b becomes
                // a10/downloads/b. A URL without /downloads makes LastIndexOf return -1, and
                // Insert then throws ArgumentOutOfRangeException.
                int downloadIndex = updateUrl.LastIndexOf("/downloads");
                updateUrl = updateUrl.Insert(downloadIndex, "10");
                CheckForUpdates(updateUrl);
            }
            else
            {
                CheckForUpdates(updateUrl);
            }
        }

        private static bool IsWinVistaOrHigher()
        {
            OperatingSystem operatingSystem = Environment.OSVersion;

            // OperatingSystem.Version.Major = 6 indicates Vista or higher operating system
            return operatingSystem.Version.Major > 5;
        }

        private void CheckForUpdates(string deployManifestUriStr)
        {
            Uri deployManifestUri;

            try
            {
                deployManifestUri = new Uri(deployManifestUriStr);
                // The false argument is launchInHostProcess, so the application is not launched
                // inside a host process.
                hostingManager = new InPlaceHostingManager(deployManifestUri, false);
            }
            catch (UriFormatException error)
            {
                ShowMessage(
                    "Cannot install the application: The deployment manifest URL supplied is not a valid URL. Error: "
                    + error.Message);
                NoUpdateFound?.Invoke(this, new EventArgs());
                return;
            }
            catch (PlatformNotSupportedException ex)
            {
                ShowMessage(
                    "Cannot install the application: This program requires Windows XP or higher. Error: "
                    + ex.Message);
                NoUpdateFound?.Invoke(this, new EventArgs());
                return;
            }
            catch (ArgumentException argumentException)
            {
                // ArgumentNullException from a null URL is an ArgumentException and ends up here.
                // UriFormatException also derives from ArgumentException, but the first handler
                // catches it.
                ShowMessage(
                    "Cannot install the application: The deployment manifest URL supplied is not a valid URL. Error: "
                    + argumentException.Message);
                NoUpdateFound?.Invoke(this, new EventArgs());
                return;
            }

            // The handler is attached before GetManifestAsync starts, so the completion is not
            // missed; exceptions from these two calls are not caught here.
            hostingManager.GetManifestCompleted += Iphm_GetManifestCompleted;
            hostingManager.GetManifestAsync();
        }

        internal event EventHandler<GetManifestCompletedEventArgs> NewVersionAvailable;

        internal event EventHandler NoUpdateFound;

        private void Iphm_GetManifestCompleted(
            object sender,
            GetManifestCompletedEventArgs e)
        {
            // Check if update run of Http resolved full path to reason cannot get update manifest
            if (e.Error != null)
            {
                // A failed manifest download arrives in e.Error rather than as a thrown exception.
                ShowMessage("Could not download manifest. Error: " + e.Error.Message);
                NoUpdateFound?.Invoke(this, new EventArgs());
                return;
            }

            try
            {
                // AssertApplicationRequirements(true) checks the manifest's requirements and
                // grants the requested trust; a throw here counts as no update.
                hostingManager.AssertApplicationRequirements(true);
            }
            catch (Exception ex)
            {
                ShowMessage("An error occurred while verifying the application. Error: " + ex.Message);
                NoUpdateFound?.Invoke(this, new EventArgs());
                return;
            }

            Version neededVersion = new Version(MainWindow.Version);
            if (neededVersion.CompareTo(e.Version) < 0)
            {
                Properties.Settings.Default.NoOTSUpgrade = false;
                Properties.Settings.Default.AppVersionOnServer = e.Version.ToString();
                Properties.Settings.Default.Save();
                IsUpdateAvailable = true;
            }

            // Won't be subscribed to in .Net4.5 and IsUpdateAvailable 
            // should have been set to true in Click Once
            if (isWindowsVistaOrHigher && !isNet45)
            {
                // Here IsUpdateAvailable becomes true whatever the version comparison gave, since
                // the condition already requires isWindowsVistaOrHigher.
                IsUpdateAvailable = isWindowsVistaOrHigher;
            }

            if (IsUpdateAvailable)
            {
                // IsWindows10AndOldNet ends as isWindowsVistaOrHigher && !isNet45.
                IsWindows10AndOldNet = isWindowsVistaOrHigher;
                IsWindows10AndOldNet &= !isNet45;
                NewVersionAvailable?.Invoke(this, e);
            }
            else
            {
                // NoUpdateFound receives the manifest event args here, whereas the error paths
                // pass a new empty EventArgs.
                NoUpdateFound?.Invoke(this, e);
            }
        }

        internal void InstallNewVersion()
        {
            // Without a prior check there is no hosting manager, and the call returns without
            // raising any event.
            if (hostingManager == null)
            {
                return;
            }

            // Both handlers are added on every call, before the download starts.
            hostingManager.DownloadProgressChanged += Iphm_DownloadProgressChanged;
            hostingManager.DownloadApplicationCompleted += Iphm_DownloadApplicationCompleted;

            try
            {
                hostingManager.DownloadApplicationAsync();
            }
            catch (Exception e)
            {
                // A failed start is reported only through ShowMessage; Finished is not raised.
                ShowMessage("Cannot initiate download of application. Error: " + e.Message);
                return;
            }
        }

        internal event EventHandler<DownloadApplicationCompletedEventArgs> Finished;

        private void Iphm_DownloadApplicationCompleted(
            object sender,
            DownloadApplicationCompletedEventArgs e)
        {
            // Forwards with the hosting manager as sender, not this helper.
            Finished?.Invoke(sender, e);
        }

        internal event EventHandler<DownloadProgressChangedEventArgs> Progress;

        private void Iphm_DownloadProgressChanged(
            object sender,
            DownloadProgressChangedEventArgs e)
        {
            // Forwards progress with the hosting manager as sender, as Finished does.
            Progress?.Invoke(sender, e);
        }

        private void ShowMessage(string message)
        {
            // A quiet check suppresses every message routed through here, while the events are
            // still raised.
            if (isQuiet)
            {
                return;
            }

            MainWindow.ShowErrorMessage(message, "", null);
        }

        #region Windows API

        [DllImport("user32.Dll")]
        private static extern int EnumWindows(EnumWindowsCallbackDelegate callback, IntPtr lParam);

        [DllImport("User32.Dll")]
        private static extern void GetWindowText(int h, StringBuilder s, int nMaxCount);

        [DllImport("User32.Dll")]
        private static extern void GetClassName(int h, StringBuilder s, int nMaxCount);

        private delegate bool EnumWindowsCallbackDelegate(
            IntPtr hwnd,
            IntPtr lParam);

        [DllImport("User32.Dll")]
        private static extern bool EnumChildWindows(
            IntPtr hwndParent,
            EnumWindowsCallbackDelegate lpEnumFunc,
            IntPtr lParam);

        [DllImport("User32.Dll")]
        private static extern IntPtr SendMessage(
            IntPtr hWnd,
            uint Msg,
            IntPtr wParam,
            IntPtr lParam);

        /// The SendMessage function sends the specified message to a window or windows.
        /// It calls the window procedure for the specified window and does not
        /// return until the window procedure has processed the message.
        /// 
        /// HWND - window handle of the window whose window procedure 
        /// will receive the message. 
        /// UINT - specifies the message to be sent. 
        /// WPARAM - specifies additional message-specific information. 
        /// LPARAM - specifies additional message-specific information. 
        private const int BM_CLICK = 0x00F5;

        #endregion //Windows API

        #region Dialog automation

        // Find Windows and send Messages //
        // ============================================================================== //

        // Enumeration of all open/visible Windows //
        // Note: visible refers to windows on current visible virtual desktop NOT to DESKTOP //
        // Note: includes all TOP-LEVEL windows and "Message-Only"-windows //

        private static IntPtr SearchForTopLevelWindow(string WindowTitle)
        {
            // The list is wrapped in a GCHandle so that it can pass through the native lParam to
            // EnumProc. EnumWindows returns only after its last callback, so freeing the handle in
            // finally comes after its last use.
            ArrayList collectionOfWindows = new ArrayList();
            GCHandle listHandle = GCHandle.Alloc(collectionOfWindows);
            try
            {
                EnumWindowsCallbackDelegate windowEnumerationDelegate = EnumProc;
                EnumWindows(windowEnumerationDelegate, (IntPtr) listHandle);
            }
            finally
            {
                if (listHandle.IsAllocated)
                {
                    listHandle.Free();
                }
            }

            // Returns the first window whose title starts with WindowTitle, reading up to 1024
            // characters. Windows with empty titles are skipped, and no match gives IntPtr.Zero.
            foreach (IntPtr windowHandle in collectionOfWindows)
            {
                StringBuilder buffer = new StringBuilder(1024);
                GetWindowText((int) windowHandle, buffer, buffer.Capacity);
                if (buffer.Length > 0 && buffer.ToString().StartsWith(WindowTitle))
                {
                    return windowHandle;
                }
            }

            return IntPtr.Zero;
        }

        // Enumeration of either a TOP-LEVEL window's children //
        // OR //
        // the children of a Message-Only-Window //
        // and searches for, in our case the OK-button, with the Caption in Title //
        private static IntPtr SearchForChildWindow(IntPtr ParentHandle, string Caption)
        {
            ArrayList collectionOfWindows = new ArrayList();

            GCHandle listHandle = GCHandle.Alloc(collectionOfWindows);
            try
            {
                EnumWindowsCallbackDelegate windowEnumerationDelegate = EnumProc;
                // Uses the same collection scheme as SearchForTopLevelWindow, but EnumChildWindows
                // visits the windows below ParentHandle.
                EnumChildWindows(ParentHandle, windowEnumerationDelegate, (IntPtr) listHandle);
            }
            finally
            {
                if (listHandle.IsAllocated)
                {
                    listHandle.Free();
                }
            }

            foreach (IntPtr windowHandle in collectionOfWindows)
            {
                StringBuilder buffer = new StringBuilder(1024);
                GetWindowText((int) windowHandle, buffer, buffer.Capacity);

                if (buffer.Length > 0 && buffer.ToString().StartsWith(Caption))
                {
                    return windowHandle;
                }
            }

            return IntPtr.Zero;
        }

        private static bool EnumProc(
            IntPtr hWnd,
            IntPtr lParam)
        {
            // Turns lParam back into the GCHandle made by the search methods and appends each
            // handle; returning true keeps the enumeration going.
            GCHandle listHandle = (GCHandle) lParam;
            if (listHandle.Target is ArrayList list)
            {
                list.Add(hWnd);
            }

            return true;
        }

        // ============================================================================== //
        // Finally send a message to the OK-Button //
        private static void DoButtonClick(IntPtr ButtonHandle)
        {
            // BM_CLICK makes the button act as if the user clicked it, so it sends its click
            // notification to its parent.
            SendMessage(ButtonHandle, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
        }

        private const int FIND_DLG_SLEEP = 200;
        private const int FIND_DLG_LOOP_CNT = 50;

        private static IntPtr FindDialog(string dialogName)
        {
            IntPtr dialogHwnd = IntPtr.Zero;
            int cnt = 0;

            // The test cnt++ != 50 allows exactly 50 searches. Each is followed by a 200 ms sleep,
            // even after a hit, so the calling thread blocks for up to about 10 s.
            while (dialogHwnd == IntPtr.Zero && cnt++ != FIND_DLG_LOOP_CNT)
            {
                dialogHwnd = SearchForTopLevelWindow(dialogName);
                Thread.Sleep(FIND_DLG_SLEEP);
            }

            // Unlike FindDialogButton, a dialog that is never found throws.
            if (dialogHwnd == IntPtr.Zero)
            {
                throw new Exception($"Installation Dialog \"{dialogName}\" not found.");
            }

            return dialogHwnd;
        }

        private static IntPtr FindDialogButton(
            IntPtr hWnd,
            string buttonText)
        {
            IntPtr buttonHwnd = IntPtr.Zero;
            int cnt = 0;

            while (buttonHwnd == IntPtr.Zero && cnt++ != FIND_DLG_LOOP_CNT)
            {
                buttonHwnd = SearchForChildWindow(hWnd, buttonText);
                Thread.Sleep(FIND_DLG_SLEEP);
            }

            // Returns IntPtr.Zero after the 50 attempts if no child caption matches.
            return buttonHwnd;
        }

        /// <summary>
        /// Field order and types follow the Win32 FLASHWINFO layout that FlashWindowEx reads, with
        /// cbSize holding the struct size.
        /// </summary>
        private struct FLASHWINFO
        {
            public uint cbSize;

            public IntPtr hwnd;

            public uint dwFlags;

            public uint uCount;

            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        private static extern short FlashWindowEx(ref FLASHWINFO pwfi);

#pragma warning disable SA1310 // Field names should not contain underscore

        private const uint FLASHW_CAPTION = 0x01;

        private const uint FLASHW_TRAY = 0x02;

        private const uint FLASHW_ALL = 0x03;

        private const uint FLASHW_TIMER = 0x04;

        private const uint FLASHW_TIMERNOFG = 0x0C;

        private const uint FLASHW_STOP = 0;

#pragma warning restore SA1310 // Field names should not contain underscore

        private static bool FlashWindowAPI(IntPtr handleToWindow)
        {
            FLASHWINFO fwi = new FLASHWINFO();

            fwi.cbSize = (uint) Marshal.SizeOf(fwi);
            fwi.hwnd = handleToWindow;
            // FLASHW_ALL flashes the caption and the taskbar button, and FLASHW_TIMERNOFG keeps
            // flashing until the window comes to the foreground. A count of uint.MaxValue and a
            // timeout of 0 leave the default blink rate.
            fwi.dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG;
            fwi.uCount = uint.MaxValue;
            fwi.dwTimeout = 0;

            // FlashWindowEx returns nonzero if the window was drawn as active before the call, so
            // this returns true when it was not.
            return FlashWindowEx(ref fwi) == 0;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        private static void PushUninstallOKButton(string DisplayName)
        {
            // Looks for a top-level window whose title starts with DisplayName followed by
            // Maintenance, then for its child captioned &OK, where & marks the accelerator letter.
            // FindDialog throws if the window never appears.
            IntPtr h_Dialog = FindDialog($"{DisplayName} Maintenance");
            IntPtr OKHandle = FindDialogButton(h_Dialog, "&OK");
            DoButtonClick(OKHandle);
        }

        #endregion
    }
}

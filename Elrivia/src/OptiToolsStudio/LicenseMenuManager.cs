/*
 * Connects the main window's register, service-license, activation and destroy-license menu items
 * to a KeyCheck object, and exposes its license state to the rest of the application. The
 * constructor opens the key service, loads and updates the license, then enables the destroy item
 * only for a valid non-evaluation license; the finalizer closes the key service. Most accessors
 * wrap KeyCheck reads in try/catch, so a failure reads as unlicensed, zero or an empty string. The
 * click handlers open RegisterWindow or ActivationWindow as modal dialogs owned by the main
 * window, or destroy the license after a confirmation and a web service call.
 */
using static DriveSupport.Notification;
using System;
using System.Deployment.Application;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Ekc;

namespace Elrivia.OptiToolsStudio
{
    public class LicenseMenuManager
    {

        #region Fields
        private const uint ProductEleckeyKeyId = 1841697282;
        private readonly string companyName;

        private readonly MenuItem destroyLicenseMenuItem;

        private readonly KeyCheck elecKeyCheck;

        /// <summary>
        /// The initial key and the program id come from Branding and are passed to the KeyCheck
        /// constructor together with ProductEleckeyKeyId.
        /// </summary>
        private readonly string productEleckeyInitialLicenseKey = Branding.initialLicenseKey;

        private readonly int productEleckeyKeyProgramId = Branding.licenseProgramID;

        #endregion //Fields

        #region Accessors
        /// <summary>
        /// True only when the key check reports NO_ERROR. Any exception, including one from a null
        /// elecKeyCheck when the constructor returned early, reads as unlicensed.
        /// </summary>
        internal bool Licensed
        {
            get
            {
                try
                {
                    return elecKeyCheck.ErrType == KeyCheck.TErrType.NO_ERROR;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// As with LicenseStatus and LicenseLeftDays, an exception from the key check is turned
        /// into 0.
        /// </summary>
        internal uint UserId
        {
            get
            {
                try
                {
                    return elecKeyCheck.UserID;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        internal int LicenseStatus
        {
            get
            {
                try
                {
                   // This is the same LicenseMode that LicenseDescription switches on and that the
                   // constructor compares with 0 to enable the destroy item.
                   return elecKeyCheck.LicenseMode;
                }
                catch (Exception)
                {
                   return 0;
                }
            }
        }

        internal int LicenseLeftDays
        {
            get
            {
                try
                {
                    return elecKeyCheck.DayLeft;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Builds the text from LicenseMode. Mode 0 gives evaluation-registered or not registered
        /// depending on ErrType, mode 1 gives registered without limit, mode 2 depends on MaxDay
        /// and MaxExec, and any other mode yields an empty string. Unlike the other accessors it
        /// has no try/catch.
        /// </summary>
        internal string LicenseDescription
        {
            get
            {
                string licenseDescription = "";

                switch (elecKeyCheck.LicenseMode)
                {
                    case 0: // evaluation mode
                        if (elecKeyCheck.ErrType == KeyCheck.TErrType.NO_ERROR)
                        {
                            licenseDescription = Resources.StringResources.Strings.EvaluationRegisteredTag;
                        }
                        else
                        {
                            licenseDescription = Resources.StringResources.Strings.NotRegisteredTag;
                        }

                        break;
                    case 1: // license..
                        licenseDescription = Resources.StringResources.Strings.RegisteredWithNoLimitTag;
                        break;
                    case 2: // limit..
                        // Mode 2 with MaxDay exactly 999 and MaxExec below 9999 shows the launches
                        // left. For example, MaxExec 20 with ExecLeft 5 formats
                        // RegisteredWithLaunchLimitTag with 5, while ExecLeft 1 uses the singular
                        // text.
                        if (elecKeyCheck.MaxDay == 999 &&
                            elecKeyCheck.MaxExec < 9999)
                        {
                            if (elecKeyCheck.ExecLeft == 1)
                            {
                                licenseDescription = string.Format(Resources.StringResources.Strings
                                    .RegisteredWithOneLaunchLimitTag);
                            }
                            else
                            {
                                licenseDescription = string.Format(Resources.StringResources.Strings
                                    .RegisteredWithLaunchLimitTag, elecKeyCheck.ExecLeft);
                            }
                        }
                        else if (elecKeyCheck.MaxDay < 999 &&
                                 elecKeyCheck.MaxExec == 9999)
                        {
                            // Reached with MaxDay below 999 and MaxExec exactly 9999; for example,
                            // DayLeft 12 formats RegisteredWithDayLimitTag with 12, and DayLeft 1
                            // uses the singular text.
                            if (elecKeyCheck.DayLeft == 1)
                            {
                                licenseDescription = string.Format(Resources.StringResources.Strings
                                    .RegisteredWithOneDayLimitTag);
                            }
                            else
                            {
                                licenseDescription = string.Format(Resources.StringResources.Strings
                                    .RegisteredWithDayLimitTag, elecKeyCheck.DayLeft);
                            }
                        }
                        else
                        {
                            // Any other MaxDay and MaxExec pair, such as both below their limits,
                            // gets the generic limited text without counts.
                            licenseDescription =
                                string.Format(Resources.StringResources.Strings.RegisteredWithLimitTag);
                        }

                        break;
                }
                return licenseDescription;
            }
        }
        
        /// <summary>
        /// Maps ErrCode to a user message. Codes 37 and 42 are formatted with the application and
        /// company names, 38 with the application name, and 63 is used as is. Code 74 and every
        /// unlisted code share the evaluation-mode text, and an exception gives an empty string.
        /// </summary>
        public string LicenceErrorMessage
        {
            get
            {
                try
                {
                   int errCode = elecKeyCheck.ErrCode;
                   string errMessage = "";
                    switch (errCode)
                    {
                        case 37: //0x0025
                            errMessage = string.Format(Resources.StringResources.Strings.LicenseErrorCode37,
                               Resources.Branding_Resources.BrandingStrings.applicationName, Resources.Branding_Resources.BrandingStrings.companyName);
                            break;
                        case 38: //0x0026
                            errMessage = string.Format(Resources.StringResources.Strings.LicenseErrorCode38,
                                Resources.Branding_Resources.BrandingStrings.applicationName);
                            break;
                        case 42: //0x002a
                            errMessage = string.Format(Resources.StringResources.Strings.LicenseErrorCode42,
                                Resources.Branding_Resources.BrandingStrings.applicationName, Resources.Branding_Resources.BrandingStrings.companyName);
                            break;
                        case 63: //0x003F
                            errMessage = Resources.StringResources.Strings.LicenseErrorCode63;
                            break;
                        case 74: //0x004A
                            errMessage = string.Format(Resources.StringResources.Strings.EvaluationModeText,
                                Resources.Branding_Resources.BrandingStrings.applicationName);
                            break;
                        default:
                            errMessage = string.Format(Resources.StringResources.Strings.EvaluationModeText,
                                Resources.Branding_Resources.BrandingStrings.applicationName);
                            break;
                    }

                    return errMessage;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
        #endregion //Accessors

        public LicenseMenuManager(string companyName)
        {
            this.companyName = companyName;
            // If the main window is not a MainWindow, the constructor returns before creating
            // elecKeyCheck or hooking any menu item, and the try/catch accessors fall back to
            // their catch values.
            if (!(Application.Current.MainWindow is MainWindow mainWindow))
            {
                return;
            }

            mainWindow.registerMenuItem.Click += OnRegisterClick;
            mainWindow.registerServiceLicenseMenuItem.Click += OnRegisterServiceLicenseClick;
            mainWindow.activationMenuItem.Click += OnAcitvationClick;

            // OTS-55 : Use the OptiTools Product Key instead of the product Key.
            string appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);

            // Initialise ELECKEY licensing:
            elecKeyCheck = new KeyCheck(ProductEleckeyKeyId, productEleckeyKeyProgramId, 0, 0, productEleckeyInitialLicenseKey, appPath);
            // The key service is opened here and closed only in the finalizer, so it stays open
            // for the lifetime of this object.
            elecKeyCheck.OpenKeySrv((System.IntPtr) 0);

            // InitLicKey and UpdateLimitKey run after the service is opened and before Licensed
            // and LicenseMode are read for the destroy item below.
            elecKeyCheck.InitLicKey();
            elecKeyCheck.UpdateLimitKey();

            destroyLicenseMenuItem = mainWindow.destroyLicenceMenuItem;
            // The destroy item is enabled only for a license that checks without error and is not
            // in evaluation mode 0.
            destroyLicenseMenuItem.IsEnabled = Licensed && elecKeyCheck.LicenseMode != 0;
            destroyLicenseMenuItem.Click += OnDestroyLicenseMenuItemClick;
        }

        ~LicenseMenuManager()
        {
            // The null-conditional call covers the early return in the constructor, where
            // elecKeyCheck was never created.
            elecKeyCheck?.CloseKeySrv((System.IntPtr) 0);
        }

        #region Callbacks

        /// <summary>
        /// When already licensed, first asks whether to register again and stops on No; otherwise,
        /// or after Yes, opens RegisterWindow modally with false as its second argument. Any
        /// exception is shown in full through ShowErrorMessage.
        /// </summary>
        private void OnRegisterClick(
            object sender,
            RoutedEventArgs eventArguments)
        {
            try
            {
                if (Licensed)
                {
                    MessageBoxResult result = MainWindow.ShowQuestionMessage(
                        Resources.StringResources.Strings.AlreadyRegistered,
                        "",
                        NotificationButtons.YesNo);

                    if (result == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                RegisterWindow registerWindow = new RegisterWindow(elecKeyCheck, false)
                {
                    Owner = Application.Current.MainWindow
                };

                registerWindow.ShowDialog();
            }
            catch (Exception messageException)
            {
                MainWindow.ShowErrorMessage(messageException.ToString(), "", null);
            }
        }

        /// <summary>
        /// Refuses with an error message while unlicensed; otherwise opens the same RegisterWindow
        /// with true as its second argument.
        /// </summary>
        private void OnRegisterServiceLicenseClick(
            object sender,
            RoutedEventArgs eventArguments)
        {
            try
            {
                if (!Licensed)
                {
                    MainWindow.ShowErrorMessage(Resources.StringResources.Strings.NotValidToRegisterServiceLicense, "", null);
                    return;
                }

                RegisterWindow registerWindow = new RegisterWindow(elecKeyCheck, true)
                {
                    Owner = Application.Current.MainWindow
                };
                registerWindow.ShowDialog();
            }
            catch (Exception messageException)
            {
                MainWindow.ShowErrorMessage(messageException.ToString(), "", null);
            }
        }

        /// <summary>
        /// Opens ActivationWindow with the Licensed value read once, at the moment the window is
        /// created.
        /// </summary>
        private void OnAcitvationClick(
            object sender,
            RoutedEventArgs eventArguments)
        {
            try
            {
                ActivationWindow activationWindow = new ActivationWindow(elecKeyCheck, Licensed)
                {
                    Owner = Application.Current.MainWindow
                };
                activationWindow.ShowDialog();
            }
            catch (Exception messageException)
            {
                MainWindow.ShowErrorMessage(messageException.ToString(), "", null);
            }
        }

        private void OnDestroyLicenseMenuItemClick(
            object sender,
            RoutedEventArgs eventArguments)
        {
            string message = string.Format(Resources.StringResources.Strings.DestroyLicense, Resources.Branding_Resources.BrandingStrings.applicationName);
            // The confirmation defaults to No, so anything other than an explicit Yes leaves the
            // license untouched.
            if (MessageBox.Show(
                    Application.Current.MainWindow,
                    message,
                    Resources.StringResources.Strings.DestroyLicenseTitle,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No) !=
                MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                // Turns off the HTTP Expect: 100-continue handshake for ServicePointManager
                // requests from here on, before the web service call.
                ServicePointManager.Expect100Continue = false;
                DriveSupport.serviceDownloads.DownloadService downloadService = new DriveSupport.serviceDownloads.DownloadService();
                // The license is destroyed only when this call returns a non-null list. A null
                // result, and any exception from this call or the steps below, show the same
                // failure tip.
                string[] products = downloadService.GetDefinitionFileList(companyName, Branding.KeyVersion);

                if (products != null)
                {
                    elecKeyCheck.DestroyLicense();
                    // DestroyLicense leaves a DestroyCode. A non-empty code is appended to
                    // Branding.destroyLicenseUrl and opened through the shell, then RemakeLicense
                    // runs and the destroy item is disabled. An empty code shows a separate
                    // failure message and keeps the item enabled.
                    if (elecKeyCheck.DestroyCode !="")
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Branding.destroyLicenseUrl + elecKeyCheck.DestroyCode) { UseShellExecute = true });
                        elecKeyCheck.RemakeLicense();
                        destroyLicenseMenuItem.IsEnabled = false;
                    }
                    else
                    {
                        MainWindow.ShowErrorMessage(Resources.StringResources.Strings.DestroyLicenseFailWhenDestroy,"",null);
                    }
                }
                else
                {
                    string tip = Resources.StringResources.Strings.DestroyLicenseFailTip;
                    string title = Resources.StringResources.Strings.DestroyLicenseFailTitle;           
                    MainWindow.ShowErrorMessage(tip, title, null);
                }
            }
            catch
            {
                string tip = Resources.StringResources.Strings.DestroyLicenseFailTip;
                string title = Resources.StringResources.Strings.DestroyLicenseFailTitle;
                MainWindow.ShowErrorMessage(tip, title, null);
            }
        }

        #endregion //Callbacks
    }
}

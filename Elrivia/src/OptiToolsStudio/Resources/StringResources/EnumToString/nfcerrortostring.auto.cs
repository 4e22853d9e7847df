/*
 * Maps each NfcErrors value to a localized, user-facing message from the string resources. Most
 * messages are format strings that get the optiStick BLE menu name from the branding resources
 * inserted as their argument. The no-error and no-reader messages are returned unchanged. Values
 * without a case go to the default branch, which behaves differently depending on whether a
 * debugger is attached.
 */
namespace Elrivia.OptiToolsStudio.Resources.StringResources.EnumToString
{
    /// <summary>
    /// This is a static class that contains functions to convert <see cref="DriveSupport.NFC.NfcErrors"/> enum to string
    /// </summary>
    internal static class NfcErrorToString
    {
        /// <summary>
        /// Gets the description for an error code.
        /// </summary>
        /// <param name="errorCode">The value.</param>
        /// <returns>The error description.</returns>
        internal static string ParseErrorCode(DriveSupport.NFC.NfcErrors errorCode)
        {
            // Every branch returns, so nothing after the switch runs. An NfcErrors member added
            // later without its own case lands in the default branch.
            switch (errorCode)
            {
                // This message and the no-reader message below are returned verbatim, without
                // string.Format, so they never receive the branding name.
                case DriveSupport.NFC.NfcErrors.noErrors:
                    {
                        return Resources.StringResources.Strings.NfcError_noErrors;
                    }
                case DriveSupport.NFC.NfcErrors.noReaderFound:
                    {
                        return Resources.StringResources.Strings.NfcError_NoReaderFound;
                    }
                // From here on each message goes through string.Format with the menu name as
                // argument {0}. A resource text that refers to any higher placeholder, such as
                // {1}, makes string.Format throw a FormatException.
                case DriveSupport.NFC.NfcErrors.couldNotReadData:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_CouldNotReadData, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.invalidData:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_InvalidData, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.couldNotWriteData:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_CouldNotWriteData, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.noPayloadData:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_NoPayloadData, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.incorrectEraseParameter:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_IncorrectEraseParameter, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.noOptistickPresent:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_NoOptistickPresent, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.couldNotConnectToTag:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_CouldNotConnectToTag, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.readFailureError:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_ReadFailureError, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.writeFailureError:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_WriteFailureError, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.optistickFormatError:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_OptistickFormatError, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }
                case DriveSupport.NFC.NfcErrors.invalidDriveType:
                    {
                        return string.Format(Resources.StringResources.Strings.NfcError_InvalidDriveType, Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.optiStickBLEMenuName);
                    }

                default:
                    // With a debugger attached, an unknown value throws
                    // ArgumentOutOfRangeException carrying that value, so a missing case shows up
                    // at once during development. Without a debugger, the user gets the generic
                    // message below instead.
                    if (System.Diagnostics.Debugger.IsAttached)
                        throw new System.ArgumentOutOfRangeException("errorCode", errorCode, null);
                    // The raw enum value is printed as at least two upper-case hex digits, for
                    // example 10 becomes "0A" and 300 becomes "12C". A negative value prints as
                    // its full 32-bit two's complement form, so -1 becomes "FFFFFFFF".
                    return string.Format(Resources.StringResources.Strings.NfcError_Unknown, ((int)errorCode).ToString("X2"));
            }
        }
    }
}

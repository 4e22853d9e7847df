/*
 * Turns an NFC error enum value into a localized message for display, mostly by filling a resource
 * format string with the branded device name from the branding resources. An enum value with no
 * case of its own throws when a debugger is attached, and otherwise yields a generic message
 * carrying the value's numeric code.
 */
using System;

using Elrivia.OptiToolsStudio.Resources.Branding_Resources;

using static DriveSupport.NFC;

namespace Elrivia.OptiToolsStudio.Resources.StringResources.EnumToString
{
    /// <summary>
    /// A class which contains methods to convert NfcErrors' enumerated states into text
    /// </summary>
    static class NfcErrorToString
    {
        /// <summary>
        /// A method which converts NfcErrors' enumerated states into text
        /// </summary>
        /// <param name="errorCode">The error code to convert</param>
        /// <returns>A string describing the error state</returns>
        static internal string ParseErrorCode(NfcErrors errorCode)
        {
            // Read once before the switch and passed as argument {0} to every format string below
            // except the first two cases, which return their resource text unchanged.
            string optistickName = BrandingStrings.optiStickBLEMenuName;
            
            switch (errorCode)
            {
                // These two messages take no device name, so they are returned as stored rather
                // than passed through String.Format.
                case NfcErrors.None:
                    return Strings.NfcError_noErrors;

                case NfcErrors.NoReaderFound:
                    return Strings.NfcError_NoReaderFound;

                case NfcErrors.CouldNotReadData:
                    return String.Format(Strings.NfcError_CouldNotReadData, optistickName);

                case NfcErrors.InvalidData:
                    return String.Format(Strings.NfcError_InvalidData, optistickName);

                case NfcErrors.CouldNotWriteData:
                    return String.Format(Strings.NfcError_CouldNotWriteData, optistickName);

                case NfcErrors.NoPayloadData:
                    return String.Format(Strings.NfcError_NoPayloadData, optistickName);

                case NfcErrors.IncorrectEraseParam:
                    return String.Format(Strings.NfcError_IncorrectEraseParameter, optistickName);

                case NfcErrors.NoOptistickPresent:
                    return String.Format(Strings.NfcError_NoOptistickPresent, optistickName);

                case NfcErrors.CouldNotConnectToTag:
                    return String.Format(Strings.NfcError_CouldNotConnectToTag, optistickName);

                case NfcErrors.ReadFailureError:
                    return String.Format(Strings.NfcError_ReadFailureError, optistickName);

                case NfcErrors.WriteFailureError:
                    return String.Format(Strings.NfcError_WriteFailureError, optistickName);

                case NfcErrors.OptistickFormatError:
                    return String.Format(Strings.NfcError_OptistickFormatError, optistickName);

                case NfcErrors.InvalidDriveType:
                    return String.Format(Strings.NfcError_InvalidDriveType, optistickName);

                default:
                    // The result depends on the debugging session: with a debugger attached, any
                    // unmapped value raises ArgumentOutOfRangeException holding that value, and
                    // without one the caller always gets a string.
                    if(System.Diagnostics.Debugger.IsAttached)
                    {
                        throw new ArgumentOutOfRangeException("errorCode", errorCode, null);
                    }
                    else
                    {
                        // "X2" gives uppercase hex padded to at least two digits, e.g. 5 becomes
                        // "05", 26 becomes "1A" and 300 becomes "12C".
                        return String.Format(Strings.NfcError_Unknown, ((int)errorCode).ToString("X2"));
                    }
            }
        }
    }
}

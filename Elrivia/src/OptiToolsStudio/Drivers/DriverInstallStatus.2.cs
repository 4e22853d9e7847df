/*
 * Outcomes a driver installation check can report; NotInstalled is the default value.
 */
using DriveSupport;
using System.Management;
using System.IO.Ports;

namespace Elrivia.OptiToolsStudio.Drivers
{
    internal enum DriverInstallStatus
    {
        NotInstalled,
        NoPermission,
        Installed,
        MissingFile,
        UnknownError
    }
}

/*
 * Lists the outcomes a driver installation can report: success, permission, missing-file,
 * cancellation and other failures.
 */
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio.Drivers
{
    internal enum DriverInstallStatus
    {
        NotInstalled,
        NoPermission,
        Installed,
        MissingFile,
        UnknownError,
        UserCancelled,
        InvalidWin32
    }
}

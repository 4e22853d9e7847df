/*
 * Enumerations for interface language and clone direction; each defaults to its first member.
 */
using System.Management;
using System.Drawing.Printing;

namespace Elrivia.OptiToolsStudio
{
    internal enum LanguageEnum
    {
        Auto,
        English,
        German
    }

    internal enum CloneModeEnum
    {
        Invalid,
        DriveToDrive,
        DriveToFile,
        FileToDrive
    }
}

/*
 * Declares callback signatures for drive, resource and parameter events. It also declares enums
 * for language, clone direction, PIN entry mode, the active tool and the view mode.
 */
namespace Elrivia.OptiToolsStudio
{
    public delegate void DriveEx24VModeChangedHandler(DriveView drive);

    public delegate void DriveTriggerDataValidChangeHandler(bool hasData, bool hasSetting);

    public delegate object GetResourceHandler(string resxName, string key, System.Globalization.CultureInfo culture);

    public delegate void OnUserParamStateChangedEventHandler(DriveView drive, bool isFinished);

    /// <summary>
    /// Values are fixed at 0 to 2, and Auto is the type's default value.
    /// </summary>
    internal enum LanguageEnum
    {
        Auto = 0,
        English = 1,
        German = 2
    }

    internal enum CloneModeEnum
    {
        Invalid,
        DriveToDrive,
        DriveToFile,
        FileToDrive
    }

    public enum PinConfig
    {
        Entering,
        Changing,
        Creating
    }

    /// <summary>
    /// Unlike ViewMode, Tools includes a None value.
    /// </summary>
    public enum Tools
    {
        Parameter,
        Monitor,
        Scope,
        Plc,
        None
    }

    public enum ViewMode
    {
        Parameter,
        Monitor,
        Scope,
        PLC
    }

    public delegate void DriveCommsLossHandler(bool isOngoing);
}

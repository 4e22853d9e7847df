/*
 * Delegate signatures for drive events: trigger data validity, communications loss, 24V mode
 * changes and user parameter state.
 */
using DriveSupport;

namespace Elrivia.OptiToolsStudio
{
    public delegate void DriveTriggerDataValidChangeHandler(bool hasData, bool hasSetting);

    public delegate void DriveCommsLossHandler(bool isOngoing);

    public delegate void DriveEx24VModeChangedHandler(DriveView drive);

    public delegate void OnUserParamStateChangedEventHandler(DriveView drive, bool isFinished);
}

/*
 * Declares a callback that reports a device change together with whether the next step may be
 * enabled.
 */
namespace Elrivia.OptiToolsStudio.Firmware_ENET
{
    public delegate void DeviceChangedEventHandler(object sender, bool enableNext);
}

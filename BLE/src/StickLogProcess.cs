namespace BLE
{
    /// <summary>
    /// Logging mode of the stick link. With Trace on, the stick's firmware version check in the
    /// shared-mode setup is skipped.
    /// </summary>
    public static class StickLogProcess
    {
        public static bool Trace;
    }
}

namespace Elrivia.Scope
{
    /// <summary>
    /// Possible states of the Logging system.
    /// </summary>
    public enum LoggingState
    {
        /// <summary>
        /// States run from recording pre-trigger data through waiting and logging to uploading the
        /// data.
        /// </summary>
        Idle,
        RecordingPreTrigger,
        WaitingForTrigger,
        Logging,
        UploadingData,
        PauseWaitingTrigger
    }
}

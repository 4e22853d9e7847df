namespace Elrivia.Scope
{

    /// <summary>
    /// uasable launch edges
    /// </summary>
    public enum LoggingEdge
    {
        /// <summary>
        /// rising edge
        /// </summary>
        RisingEdge,


        /// <summary>
        /// falling edge
        /// </summary>
        FallingEdge
    }


    /// <summary>
    /// all logging states 
    /// </summary>
    public enum LoggingState
    {
        /// <summary>
        /// nothing is happening
        /// </summary>
        Idle,


        /// <summary>
        /// recording a pretrigger before trigger starts to detect
        /// </summary>
        RecordingPreTrigger,


        /// <summary>
        /// waiting for trigger points, means trigger is detecting
        /// </summary>
        WaitingForTrigger,


        /// <summary>
        /// a trigger is detected, Now is logging stuff
        /// </summary>
        Logging,


        /// <summary>
        /// finishes recording, is uploading stuff to protocol bridge protocol
        /// </summary>
        UploadingData,


        /// <summary>
        /// pauses regardless the time, pretriggers continue to be recorded, but trigger is not being detected to start recording
        /// </summary>
        PauseWaitingTrigger
    }


    /// <summary>
    /// all logging trigger modes
    /// </summary>
    public enum LoggingTriggerModes
    {

        /// <summary>
        /// scope record continuous way and will not be stopped until the stop button is pushed
        /// </summary>
        Continuous,


        /// <summary>
        /// scope record only one time, and then goes to idle. 
        /// if trigger mode is Single Shot, pause, sampling, and resume 
        /// shoud be removed in the toolbar and the main menu
        /// </summary>
        SingleShot
    }


    /// <summary>
    /// types of trigger events
    /// </summary>
    public enum LoggingTriggerEvents
    {
        /// <summary>
        /// trigger logging when a trip occurs
        /// </summary>
        Trip,


        /// <summary>
        /// trigger logging when a certain threshold is reached
        /// </summary>
        Level,


        /// <summary>
        /// register an edge trigger on a logical signal
        /// </summary>
        DigitalInput
    }
}

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    /// <summary>
    /// Used to remember the button states between showing/hiding them.
    /// </summary>
    public enum NavigationButtonsControllerStates
    {
        /// <summary>
        /// Each name lists the Back, Next and final buttons in order; null means that button is
        /// hidden.
        /// </summary>
        null_Next_Cancel
        ,Back_Next_Cancel
        ,null_null_Finish
        ,null_null_Cancel
        ,back_null_Cancel
    }
}

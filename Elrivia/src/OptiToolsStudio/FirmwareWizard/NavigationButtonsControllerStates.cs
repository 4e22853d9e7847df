/*
 * Names five navigation-button states with explicit values from 0 to 4, so stored integers map
 * back to the same state.
 */
namespace Elrivia.OptiToolsStudio.FirmwareWizard
{

    internal enum NavigationButtonsControllerStates
    {
        null_Next_Cancel = 0,
        Back_Next_Cancel = 1,
        null_null_Finish = 2,
        null_null_Cancel = 3,
        back_null_Cancel = 4

    }
}

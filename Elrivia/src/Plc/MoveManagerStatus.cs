/*
 * Move operation states; Idle is zero and so the default.
 */
namespace Elrivia.Plc
{
    public enum MoveManagerStatus
    {
        Idle,
        MovePending,
        MoveInProgress
    }
}

/*
 * Net move states, matching MoveManagerStatus member for member; Idle is the default.
 */
namespace Elrivia.Plc
{
    public enum NetManagerStatus
    {
        Idle,
        MovePending,
        MoveInProgress
    }
}

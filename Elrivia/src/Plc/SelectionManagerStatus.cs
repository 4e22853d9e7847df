namespace Elrivia.Plc
{
    /// <summary>
    /// Possibile states for the selection manager
    /// </summary>
    public enum SelectionManagerStatus
    {
        /// <summary>
        /// BoxSelectionInProgress lasts while a rubber-band box is being dragged.
        /// </summary>
        Idle,
        ItemsSelected,
        BoxSelectionInProgress
    }
}

namespace Elrivia.Collections
{
    /// <summary>
    /// Method signature for the event handlers that are attached to the
    /// ReadCollection.Removed event.
    /// </summary>
    public delegate void RemovedEventHandler<ItemType>(ItemType item);
}

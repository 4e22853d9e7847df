namespace Elrivia.Collections
{
    /// <summary>
    /// Method signature for the event handlers that are attached to the
    /// ReadCollection.Added event.
    /// </summary>
    public delegate void AddedEventHandler<ItemType>(ItemType item);
}

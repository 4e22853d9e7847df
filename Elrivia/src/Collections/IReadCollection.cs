using System.Collections.Generic;

namespace Elrivia.Collections
{
    /// <summary>
    /// Read-only view of a collection that also raises events when items are added or removed.
    /// </summary>
    public interface IReadCollection<ItemType> : System.Collections.Generic.IEnumerable<ItemType>
    {
        #region Properties

        /// <summary>
        /// Access item by index.
        /// </summary>
        /// <param name="index">The index to the item required.</param>
        /// <returns>A copy of the item.</returns>
        ItemType this[int index] { get; }

        /// <summary>
        /// The number of items in the collection.
        /// </summary>
        int Count { get; }

        #endregion Properties

        #region Events
        /// <summary>
        /// An item has been added to the collection.
        /// </summary>
        event AddedEventHandler<ItemType> Added;

        /// <summary>
        /// An item has been removed from the collection.
        /// </summary>
        event RemovedEventHandler<ItemType> Removed;

        #endregion Events

        #region Methods
        /// <summary>
        /// Returns the position of the item; the value for an absent item is up to the
        /// implementation.
        /// </summary>
        int IndexOf(ItemType item);
        /// <summary>
        /// True when the collection holds the item.
        /// </summary>
        bool Includes(ItemType item);
        #endregion 
    }
}

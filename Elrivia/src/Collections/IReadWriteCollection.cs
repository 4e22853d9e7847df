using System.Collections.Generic;
using System.Collections;

namespace Elrivia.Collections
{
    /// <summary>
    /// An interface that fully describes a dynamic collection that has events to indicate when items
    /// are about to be added or removed and when items have been added or removed.
    /// </summary>
    public interface IReadWriteCollection<ItemType>:IEnumerable<ItemType>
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
        /// An item is about to be added to the collection.
        /// </summary>
        event AddedEventHandler<ItemType> BeforeAdded;

        /// <summary>
        /// An item is about to be removed from the collection.
        /// </summary>
        event RemovedEventHandler<ItemType> BeforeRemoved;

        /// <summary>
        /// An item has been added to the collection.
        /// </summary>
        event AddedEventHandler<ItemType> Added;

        /// <summary>
        /// An item has been removed from the collection.
        /// </summary>
        event RemovedEventHandler<ItemType> Removed;

        #endregion Events

        #region Query Methods

        /// <summary>
        /// Returns the position of the item; the value for an absent item is up to the
        /// implementation.
        /// </summary>
        int IndexOf(ItemType item);
        /// <summary>
        /// True when the collection holds the item, so a caller can test membership before calling
        /// Remove.
        /// </summary>
        bool Includes(ItemType item);

        #endregion Query Methods

        #region Update Methods

        /// <summary>
        /// Add an item to the end of the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        void Add(ItemType item);

        /// <summary>
        /// Remove the specified item from the collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        void Remove(ItemType item);

        /// <summary>
        /// Remove all items from the collection.
        /// </summary>
        void Clear();

        #endregion Update Methods
    }
}

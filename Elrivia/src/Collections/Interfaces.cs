namespace Elrivia.Collections
{
    using System.Collections.Generic;


    /// <summary>
    /// Handler called when an item was added to a collection
    /// </summary>
    public delegate void AddedEventHandler<ItemType>(ItemType item);

    /// <summary>
    /// Handler called when an item was removed from a collection
    /// </summary>
    public delegate void RemovedEventHandler<ItemType>(ItemType item);


    /// <summary>
    /// read only collection
    /// </summary>
    public interface IReadCollection<ItemType> : IEnumerable<ItemType>
    {
        /// <summary>
        /// number of item is the collection
        /// </summary>
        int Count { get; }


        /// <summary>
        /// get an item
        /// </summary>
        /// <param name="index">index of the item</param>
        ItemType this[int index] { get; }


        /// <summary>
        /// called immediatelly after an item was added to the collection
        /// </summary>
        event AddedEventHandler<ItemType> Added;


        /// <summary>
        /// called immediatelly after an item was removed from collection
        /// </summary>
        event RemovedEventHandler<ItemType> Removed;


        /// <summary>
        /// check if this item is a member of the collection
        /// </summary>
        /// <returns>true if it is a member</returns>
        bool Includes(ItemType item);


        /// <summary>
        /// find the position of an item in the collection
        /// </summary>
        /// <param name="item">item to look for</param>
        /// <returns>index of the item</returns>
        int IndexOf(ItemType item);
    }


    /// <summary>
    /// a collection of items
    /// </summary>
    public interface IReadWriteCollection<ItemType> : IEnumerable<ItemType>
    {
        /// <summary>
        /// number of controls is the collection
        /// </summary>
        int Count { get; }


        /// <summary>
        /// get an item
        /// </summary>
        /// <param name="index">index of the item</param>
        ItemType this[int index] { get; }


        /// <summary>
        /// The before events share their handler types with Added and Removed. A handler receives
        /// only the item, and its void signature gives it no way to cancel the change.
        /// </summary>
        event AddedEventHandler<ItemType> BeforeAdded;

        event RemovedEventHandler<ItemType> BeforeRemoved;

        /// <summary>
        /// Added and Removed are declared again here because this interface does not extend
        /// IReadCollection. A class implementing both interfaces can satisfy both declarations with
        /// one event each. Without that, an instance cannot be passed where IReadCollection is
        /// expected.
        /// </summary>
        event AddedEventHandler<ItemType> Added;

        event RemovedEventHandler<ItemType> Removed;


        /// <summary>
        /// check if this item is a member of the collection
        /// </summary>
        /// <returns>true if it is a member</returns>
        bool Includes(ItemType item);


        /// <summary>
        /// find the position of an item in the collection
        /// </summary>
        /// <param name="item">item to look for</param>
        /// <returns>index of the item</returns>
        int IndexOf(ItemType item);


        /// <summary>
        /// add the item to the collection
        /// </summary>
        /// <param name="item">item to add</param>
        void Add(ItemType item);


        /// <summary>
        /// remove the item from the collection
        /// </summary>
        /// <param name="item">item to remove</param>
        void Remove(ItemType item);


        /// <summary>
        /// clear the whole collection
        /// </summary>
        void Clear();
    }
}

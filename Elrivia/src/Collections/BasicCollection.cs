using System;
using System.Collections.Generic;

namespace Elrivia.Collections
	{
	/// <summary>
	/// A simple collection that raises events before and after an item is added or removed.
	/// The 'Before' events are provided the item as a parameter, giving handlers an opportunity
	/// to perform validation tasks.  An exception thrown by a handler propagates back to the caller;
	/// the designer is responsible for maintaining data integrity.
	/// </summary>
	public class BasicCollection<ItemType> : IReadCollection<ItemType>, IReadWriteCollection<ItemType>
		{
		/// <summary>
		/// The list is owned by this collection; the constructors copy the supplied items and never
		/// keep the source.
		/// </summary>
		readonly System.Collections.Generic.List<ItemType>
			items;

		// Constructors
		public BasicCollection()
			{
			this.items = new List<ItemType>();
			}
		/// <summary>
		/// Items copied in the constructors raise no Added events.
		/// </summary>
		public BasicCollection(IReadCollection<ItemType> initialItems)
			{
			items = new List<ItemType>();
			foreach (ItemType item in initialItems)
				{
				items.Add(item);
				}
			}
		public BasicCollection(IReadWriteCollection<ItemType> initialItems)
			{
			items = new List<ItemType>();
			foreach (ItemType item in initialItems)
				{
				items.Add(item);
				}
			}
		public BasicCollection(IEnumerable<ItemType> initialItems)
			{
			items = new List<ItemType>(initialItems);
			}

		#region IReadCollection implementation

		/// <summary>
		/// Returns the number of items within this collection
		/// </summary>
		public int Count
			{
			get { return this.items.Count; }
			}

		/// <summary>
		/// Returns an enumerator for this collection.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
			{
			return this.items.GetEnumerator();
			}

		System.Collections.Generic.IEnumerator<ItemType> System.Collections.Generic.IEnumerable<ItemType>.GetEnumerator()
			{
			return this.items.GetEnumerator();
			}

		/// <summary>
		/// Determines whether the specified item is contained within this collection.
		/// </summary>
		public bool Includes(ItemType item)
			{
			return this.items.Contains(item);
			}

		/// <summary>
		/// Searches for a specific entry within this collection.
		/// </summary>
		public int IndexOf(ItemType item)
			{
			return this.items.IndexOf(item);
			}

		// Used to index the collection
		public ItemType this[int index]
			{
			get { return this.items[index]; }
			}

		#endregion

		#region IReadWriteCollection implementation

		/// <summary>
		/// Raised before an item is added to the collection, providing an opportunity to perform validations.
		/// The event handlers are provideded the item to be added.
		/// </summary>
		public event AddedEventHandler<ItemType> BeforeAdded;

		/// <summary>
		/// Raised before an item is removed from the collection, providing an opportunity to perform validations.
		/// The event handlers are provideded the item to be removed.
		/// </summary>
		public event RemovedEventHandler<ItemType> BeforeRemoved;

		/// <summary>
		/// Adds an item to the collection
		/// </summary>
		public void Add(ItemType item)
			{
			// A throwing BeforeAdded handler stops the add, so the item is not stored and Added is
			// not raised.
			if (BeforeAdded != null) BeforeAdded(item);
			this.items.Add(item);
			if (Added != null) Added(item);
			}

		/// <summary>
		/// Removes an entry from the collection
		/// </summary>
		public void Remove(ItemType item)
			{
			if (BeforeRemoved != null) BeforeRemoved(item);
			// Removed is raised even when the item was not present, since List.Remove's result is
			// ignored.
			this.items.Remove(item);
			if (Removed != null) Removed(item);
			}

		/// <summary>
		/// Removes all entries from within the collection.
		/// </summary>
		public void Clear()
			{
			// Every BeforeRemoved handler runs before anything is cleared, so one throw leaves the
			// collection untouched.
			foreach (ItemType item in items)
				{
				if (BeforeRemoved != null) BeforeRemoved(item);
				}

			// A copy is taken so the Removed handlers can still see each item after the list is
			// emptied.
			List<ItemType> itemsBeingRemoved = new List<ItemType>(this.items);
			this.items.Clear();
			foreach (ItemType item in itemsBeingRemoved)
				{
				if (Removed != null) Removed(item);
				}
			}
		#endregion
		#region INotifyCollection implementation

		/// <summary>
		/// Raised after an item has been added
		/// </summary>
		public event AddedEventHandler<ItemType> Added;

		/// <summary>
		/// Raised after an item has been removed
		/// </summary>
		public event RemovedEventHandler<ItemType> Removed;

		#endregion
		}
	}

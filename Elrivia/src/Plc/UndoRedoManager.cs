/*
 * Keeps undo and redo history as stacks of stored snapshots of a block system, where the top of
 * the undo stack is the current state. SaveState pushes a new snapshot and drops the redo history;
 * Undo moves the top snapshot to the redo stack and rebuilds the one below it, and Redo moves a
 * snapshot back and rebuilds it.
 */
namespace Elrivia.Plc
{
	using System.Collections.Generic;


	/// <summary>	UndoRedoManager maintains a list of undoable actions.</summary>
    public class UndoRedoManager
    {
    	public delegate void UndoRedoAvailabilityChangedEventHandler(bool undoAvailable, bool redoAvailable);

    	private bool redoAvailable;
    	private readonly FindSimpleBlockDelegate simpleBlockFinder;
    	private bool undoAvailable;
    	private readonly Stack<StorableBlockSystem> redoStack = new Stack<StorableBlockSystem>();
    	private readonly Stack<StorableBlockSystem> undoStack = new Stack<StorableBlockSystem>();

    	public UndoRedoManager(	BlockDiagramSystem blockSystem,
								FindSimpleBlockDelegate simpleBlockFinder)
		{
			this.simpleBlockFinder = simpleBlockFinder;
			SaveState(blockSystem);
		}

		public bool UndoAvailable
		{
			// More than one because the top entry is the current state; after the constructor
			// alone the count is 1, so nothing can be undone.
			get { return (undoStack.Count > 1); }
		}

		public bool RedoAvailable
		{
			get { return (redoStack.Count > 0); }
		}

		public event UndoRedoAvailabilityChangedEventHandler UndoRedoAvailabilityChanged;

		public void Reset(BlockDiagramSystem blockSystem)
		{
			undoStack.Clear();
			redoStack.Clear();
			SaveState(blockSystem);
		}

		public void SaveState(BlockDiagramSystem blockSystem)
		{
			var state = new StorableBlockSystem();
			state.Store(blockSystem);
			redoStack.Clear();
			undoStack.Push(state);
			CheckUndoRedoAvailability();
		}

		public BlockDiagramSystem Undo()
		{
			if (undoStack.Count > 1)
			{
				var state = undoStack.Pop();
				redoStack.Push(state);
				CheckUndoRedoAvailability();
				return undoStack.Peek().Create(simpleBlockFinder);
			}
			return null;
		}

		public BlockDiagramSystem Redo()
		{
			if (redoStack.Count > 0)
			{
				var state = redoStack.Pop();
				undoStack.Push(state);
				CheckUndoRedoAvailability();
				return state.Create(simpleBlockFinder);
			}
			return null;
		}

		private void CheckUndoRedoAvailability()
		{
			// The cached flags start false, so the event fires only when either availability
			// really changes.
			if (undoAvailable != UndoAvailable || redoAvailable != RedoAvailable)
			{
				if (UndoRedoAvailabilityChanged != null)
					UndoRedoAvailabilityChanged(UndoAvailable, RedoAvailable);
			}
			undoAvailable = UndoAvailable;
			redoAvailable = RedoAvailable;
		}
	}
}

namespace Elrivia.Plc
{
	/// <summary>	SelectionManager maintains a collections of all currently selected items in a
	/// 			diagram. It supports multiple selections with both rectangular area selection
	///				and individual selection.
	///				It provides a List of selected Items which can easily be used to provide some
	///				consistency to a user interface by decorating selected items.
	///				It will also fire an event when the isSelected status of any element has changed
	///				to indicate that the diagram may need to be updated.</summary>

	using System.Collections.Generic;
	using Elrivia.Collections;

	public class SelectionManager
	{
		/// <summary> Definition of event handler for the change of edit options availability. </summary>
		public delegate void EditOptionsAvailabilityChangedEventHandler(bool cutCopyAvailable, bool pasteAvailable);

		/// <summary> Definition of event handler for a change of the selection state. </summary>
		public delegate void ChangedEventHandler();

		/// <summary> Definition of event handler to show the user selection box. </summary>
		public delegate void ShowSelectionBoxEventHandler(System.Windows.Point startPoint);

		/// <summary> Definition of event handler to hide the user selection box. </summary>
		public delegate void HideSelectionBoxEventHandler();

		private const int PasteOffset = 3;
		private System.Windows.Point boxSelectionStartPoint;
		private readonly BlockDiagramView diagramView;
		private int pasteCount;
		private readonly FindSimpleBlockDelegate simpleBlockFinder;
		private readonly BasicCollection<BlockView> selectedBlocks = new BasicCollection<BlockView>();
		private readonly BasicCollection<CommentBoxView> selectedCommentBoxes = new BasicCollection<CommentBoxView>();
		private readonly BasicCollection<InternalConnectorView> selectedConnectors = new BasicCollection<InternalConnectorView>();
		private readonly BasicCollection<NetView> selectedNets = new BasicCollection<NetView>();
		private SelectionManagerStatus status;

		public SelectionManager(BlockDiagramView diagramView, FindSimpleBlockDelegate simpleBlockFinder)
		{
			this.diagramView = diagramView;
			this.simpleBlockFinder = simpleBlockFinder;
			// Publishes the initial cut/copy and paste availability; no handlers can be attached
			// yet inside the constructor, so listeners attached later learn it only on the next
			// change.
			UpdateEditOptions();
		}

		/// <summary> Property to get a list of all currently selected blocks. </summary>
		public IReadCollection<BlockView> SelectedBlocks
		{
			get { return selectedBlocks; }
		}

		/// <summary> Property to get a list of all currently selected internal connector. </summary>
		public IReadCollection<InternalConnectorView> SelectedConnectors
		{
			get { return selectedConnectors; }
		}

		/// <summary> Property to get a list of all currently selected nets. </summary>
		public IReadCollection<NetView> SelectedNets
		{
			get { return selectedNets; }
		}

		/// <summary> Property to get a list of all currently selected comment boxes. </summary>
		public IReadCollection<CommentBoxView> SelectedCommentBoxes
		{
			get { return selectedCommentBoxes; }
		}

		/// <summary> Property to set the current scaling factor of the WorkBench. </summary>
		public static double Scaling { get; set; }

		/// <summary> Property to indicate if the current status of this manager. </summary>
		public SelectionManagerStatus Status
		{
			get
			{
				return status;
			}
			private set
			{
				// Edit option listeners are told only on a real status change, not on every
				// assignment.
				if (value != status)
				{
					status = value;
					UpdateEditOptions();
				}
			}
		}

		/// <summary> Property to check if the edit option Cut/Copy are available,
		/// that is if there are selected parts in this manager. </summary>
		public bool IsCutCopyAvailable
		{
			get { return status == SelectionManagerStatus.ItemsSelected; }
		}

		/// <summary>	Property to check if the edit option Paste is available,
		///				that is if there are blocks from previous cut/copy operation
		///				in the clipboard. </summary>
		public bool IsPasteAvailable
		{
			// Paste is offered only when the clipboard holds data under the full type name of
			// StorableBlockNetSelection, the same key StoreSelectionToClipboard writes.
			get { return System.Windows.Forms.Clipboard.GetDataObject().GetDataPresent(typeof (StorableBlockNetSelection).FullName); }
		}

		/// <summary> Event indicates a change of the edit options availability. </summary>
		public event EditOptionsAvailabilityChangedEventHandler EditOptionsAvailabilityChanged;

		/// <summary> Event indicates a change in the selection state. </summary>
		public event ChangedEventHandler Changed;

		/// <summary> Event indicates the begin of a user selection. </summary>
		public event ShowSelectionBoxEventHandler ShowSelectionBox;

		/// <summary> Event indicates the end of a user selection. </summary>
		public event HideSelectionBoxEventHandler HideSelectionBox;

		/// <summary> Method to initiate a box selection from a given position. </summary>
		///
		/// <param name="startPoint">	The start point in unscaled coordinates. </param>
		public void InitiateBoxSelection(System.Windows.Point startPoint)
		{
			Status = SelectionManagerStatus.BoxSelectionInProgress;
			boxSelectionStartPoint = startPoint;
			if (ShowSelectionBox != null)
				ShowSelectionBox(startPoint);
		}

		/// <summary> Method to complete a box selection with the given position.
		/// It effectively selects all items in the rectangle box spanned with the last
		/// initiate box selection. </summary>
		///
		/// <param name="endPoint">	The end point in unscaled coordinates. </param>
		public void CompleteBoxSelection(System.Windows.Point endPoint)
		{
			// Both corners are divided by the static Scaling before lookup, so Scaling must be set
			// and non-zero; with Scaling 2.0 a point at (100, 50) becomes position (50, 25).
			var startPosition = new Position((int) (boxSelectionStartPoint.X/Scaling),
			                                 (int) (boxSelectionStartPoint.Y/Scaling));
			var endPosition = new Position((int) (endPoint.X/Scaling), (int) (endPoint.Y/Scaling));

			// Normalising the corners lets the box be dragged in any direction; the lookups always
			// receive min before max.
			int minX = System.Math.Min(startPosition.X, endPosition.X);
			int minY = System.Math.Min(startPosition.Y, endPosition.Y);
			int maxX = System.Math.Max(startPosition.X, endPosition.X);
			int maxY = System.Math.Max(startPosition.Y, endPosition.Y);

			List<BlockInstantiation> blocksInBox = diagramView.CompositeBlock.FindBlocksWithinRectangle(minX, minY, maxX, maxY);
			// Box selection replaces the previous selection of each kind rather than adding to it.
			selectedBlocks.Clear();
			foreach (BlockView view in diagramView.BlockViews)
			{
				if (blocksInBox.Contains(view.Block))
				{
					selectedBlocks.Add(view);
					view.IsSelected = true;
				}
			}

			List<InternalConnector> internalConnectorsInBox =
				diagramView.CompositeBlock.FindInternalConnectorsWithinRectangle(minX, minY, maxX, maxY);
			selectedConnectors.Clear();
			foreach (InternalConnectorView view in diagramView.InternalConnectorViews)
			{
				if (internalConnectorsInBox.Contains(view.Connector))
				{
					selectedConnectors.Add(view);
					view.IsSelected = true;
				}
			}

			List<Net> netList = diagramView.CompositeBlock.FindNetsWithinRectangle(minX, minY, maxX, maxY);
			selectedNets.Clear();
			foreach (NetView view in diagramView.NetViews)
			{
				if (netList.Contains(view.Net))
				{
					selectedNets.Add(view);
					// Nets are marked selected through all their lines, not through an IsSelected
					// flag.
					view.SelectAllLines();
				}
			}

			List<CommentBox> commentBoxesInBox =
				diagramView.CompositeBlock.FindCommentBoxesWithinRectangle(minX, minY, maxX, maxY);
			selectedCommentBoxes.Clear();
			foreach (CommentBoxView view in diagramView.CommentBoxViews)
			{
				if (commentBoxesInBox.Contains(view.CommentBox))
				{
					selectedCommentBoxes.Add(view);
					view.IsSelected = true;
				}
			}

			// Status becomes ItemsSelected if any of the four kinds has at least one member; the
			// same rule follows every toggle.
			if (selectedBlocks.Count > 0 || selectedNets.Count > 0 || selectedConnectors.Count > 0 || selectedCommentBoxes.Count > 0)
				Status = SelectionManagerStatus.ItemsSelected;
			else
				Status = SelectionManagerStatus.Idle;

			if (HideSelectionBox != null)
				HideSelectionBox();
		}

		/// <summary> Toggle the block selection state with notification
		/// when the state has changed. </summary>
		///
		/// <param name="block">	The block. </param>
		public void Toggle(BlockView block)
		{
			// Clicks are ignored while a box selection is in progress, so a toggle cannot
			// interleave with the box result.
			if (Status != SelectionManagerStatus.BoxSelectionInProgress)
			{
				if (selectedBlocks.Includes(block))
				{
					selectedBlocks.Remove(block);
					block.IsSelected = false;
				}
				else
				{
					selectedBlocks.Add(block);
					block.IsSelected = true;
				}

				if (selectedBlocks.Count > 0 || selectedNets.Count > 0 || selectedConnectors.Count > 0 || selectedCommentBoxes.Count > 0)
					Status = SelectionManagerStatus.ItemsSelected;
				else
					Status = SelectionManagerStatus.Idle;
			}
			return;
		}

		/// <summary> Toggle the internal connector selection state with notification
		/// when the state has changed. </summary>
		///
		/// <param name="connector">	The connector. </param>
		public void Toggle(InternalConnectorView connector)
		{
			if (Status != SelectionManagerStatus.BoxSelectionInProgress)
			{
				if (selectedConnectors.Includes(connector))
				{
					selectedConnectors.Remove(connector);
					connector.IsSelected = false;
				}
				else
				{
					selectedConnectors.Add(connector);
					connector.IsSelected = true;
				}

				if (selectedBlocks.Count > 0 || selectedNets.Count > 0 || selectedConnectors.Count > 0 || selectedCommentBoxes.Count > 0)
					Status = SelectionManagerStatus.ItemsSelected;
				else
					Status = SelectionManagerStatus.Idle;
			}
			return;
		}

		/// <summary> Toggle the selection state of the particular line in the net
		/// with notification when the state has changed. </summary>
		///
		/// <param name="net">	The net. </param>
		/// <param name="line">	The line in the net. </param>
		public void Toggle(NetView net, NetView.LineView line)
		{
			if (Status != SelectionManagerStatus.BoxSelectionInProgress)
			{
				// If the net is already selected, clicking any of its lines deselects the whole
				// net; otherwise only the clicked line is marked.
				if (selectedNets.Includes(net))
				{
					selectedNets.Remove(net);
					net.DeselectAllLines();
				}
				else
				{
					selectedNets.Add(net);
					net.SelectLine(line);
				}

				if (selectedBlocks.Count > 0 || selectedNets.Count > 0 || selectedConnectors.Count > 0 || selectedCommentBoxes.Count > 0)
					Status = SelectionManagerStatus.ItemsSelected;
				else
					Status = SelectionManagerStatus.Idle;
			}
			return;
		}

		/// <summary> Toggle the selection state of the whole net with notification
		/// when the state has changed. </summary>
		///
		/// <param name="net">	The net. </param>
		public void Toggle(NetView net)
		{
			if (Status != SelectionManagerStatus.BoxSelectionInProgress)
			{
				if (selectedNets.Includes(net))
				{
					selectedNets.Remove(net);
					net.DeselectAllLines();
				}
				else
				{
					selectedNets.Add(net);
					net.SelectAllLines();
				}

				if (selectedBlocks.Count > 0 || selectedNets.Count > 0 || selectedConnectors.Count > 0 || selectedCommentBoxes.Count > 0)
					Status = SelectionManagerStatus.ItemsSelected;
				else
					Status = SelectionManagerStatus.Idle;
			}
			return;
		}

		/// <summary> Toggle the comment box selection state with notification
		/// when the state has changed. </summary>
		///
		/// <param name="commentBox">	The comment box. </param>
		public void Toggle(CommentBoxView commentBox)
		{
			if (Status != SelectionManagerStatus.BoxSelectionInProgress)
			{
				if (selectedCommentBoxes.Includes(commentBox))
				{
					selectedCommentBoxes.Remove(commentBox);
					commentBox.IsSelected = false;
				}
				else
				{
					selectedCommentBoxes.Add(commentBox);
					commentBox.IsSelected = true;
				}

				if (selectedBlocks.Count > 0 || selectedNets.Count > 0 || selectedConnectors.Count > 0 || selectedCommentBoxes.Count > 0)
					Status = SelectionManagerStatus.ItemsSelected;
				else
					Status = SelectionManagerStatus.Idle;
			}
			return;
		}

		/// <summary> Cancel the current selection. </summary>
		public void Cancel()
		{
			foreach (BlockView block in selectedBlocks)
				block.IsSelected = false;
			foreach (InternalConnectorView connector in selectedConnectors)
				connector.IsSelected = false;
			foreach (NetView net in selectedNets)
				net.DeselectAllLines();
			foreach (CommentBoxView commentBox in selectedCommentBoxes)
				commentBox.IsSelected = false;

			selectedBlocks.Clear();
			selectedConnectors.Clear();
			selectedNets.Clear();
			selectedCommentBoxes.Clear();

			// The selection box is hidden before the status returns to Idle, which also ends an
			// unfinished box selection.
			if (HideSelectionBox != null)
				HideSelectionBox();
			Status = SelectionManagerStatus.Idle;
		}

		/// <summary> Delete the current selection on the WorkBench. </summary>
		public void Delete()
		{
			if (Status == SelectionManagerStatus.ItemsSelected)
			{
				foreach (NetView net in selectedNets)
				{
					// The selected inputs are copied to a list first because disconnecting alters
					// the net's input collection while it is being iterated.
					var list = new List<ConnectionPoint>(net.SelectedInputs);
					foreach (ConnectionPoint input in list)
						diagramView.CompositeBlock.Disconnect(net.Net, input);
				}

				// Nets are disconnected before blocks are removed from the composite block.
				foreach (BlockView block in selectedBlocks)
					diagramView.CompositeBlock.SubBlocks.Remove(block.Block);

				foreach (InternalConnectorView connector in selectedConnectors)
					diagramView.CompositeBlock.Connectors.Remove(connector.Connector.ExternalConnector);

				foreach (CommentBoxView commentBox in selectedCommentBoxes)
					diagramView.CompositeBlock.CommentBoxes.Remove(commentBox.CommentBox);

				selectedBlocks.Clear();
				selectedConnectors.Clear();
				selectedNets.Clear();
				selectedCommentBoxes.Clear();
				Status = SelectionManagerStatus.Idle;

				if (Changed != null)
					Changed();
			}
		}

		/// <summary> Copy the current selection on the WorkBench. </summary>
		public void Copy()
		{
			if (Status == SelectionManagerStatus.ItemsSelected)
			{
				var blockInstantiations = new List<BlockInstantiation>();
				foreach (BlockView view in selectedBlocks)
					blockInstantiations.Add(view.Block);

				var nets = new List<Net>();
				foreach (NetView view in selectedNets)
					nets.Add(view.Net);

				var commentBoxes = new List<CommentBox>();
				foreach (CommentBoxView view in selectedCommentBoxes)
					commentBoxes.Add(view.CommentBox);

				var storedBlockNetSelection = new StorableBlockNetSelection();
				storedBlockNetSelection.Store(blockInstantiations, nets, commentBoxes);
				StoreSelectionToClipboard(storedBlockNetSelection);
				// A fresh copy restarts the stepped offset used by the parameterless Paste.
				pasteCount = 0;
				UpdateEditOptions();
			}
		}

		/// <summary> Cut (=copy and delete) the current selection on the WorkBench. </summary>
		public void Cut()
		{
			if (Status == SelectionManagerStatus.ItemsSelected)
			{
				// Copy must run before Delete, because Delete clears the selection that Copy
				// reads.
				Copy();
				Delete();
				// Delete leaves pasteCount unchanged, so it is reset here as well.
				pasteCount = 0;
			}
		}

		/// <summary> Paste the current selection in the given position. </summary>
		///
		///	<param name="mousePosition">	The (unscaled) position where to paste.
		///									(Only x and y are considered /scaling</param>
		public void Paste(System.Windows.Point mousePosition)
		{
			if (Status != SelectionManagerStatus.BoxSelectionInProgress)
			{
				StorableBlockNetSelection selection = RetrieveSelectionFromClipboard();
				if (selection == null)
					return;

				// Nothing is pasted when the stored selection has neither blocks nor comment
				// boxes, even if it holds nets.
				if (selection.Blocks.Count == 0 && selection.CommentBoxes.Count == 0)
					return;

				// The current selection is cleared so that afterwards only the pasted items are
				// selected.
				Cancel();

				// Find coordinate minima in blocks and comment boxes
				int minXBlocks = 0;
				int minYBlocks = 0;
				if (selection.Blocks.Count > 0)
				{
					minXBlocks = selection.Blocks[0].Position.X;
					minYBlocks = selection.Blocks[0].Position.Y;
					for(int i = 1; i<selection.Blocks.Count; i++)
					{
						var block = selection.Blocks[i];
						minXBlocks = System.Math.Min(minXBlocks, block.Position.X);
						minYBlocks = System.Math.Min(minYBlocks, block.Position.Y);
					}
				}
				int minXCommentBoxes = 0;
				int minYCommentBoxes = 0;
				if (selection.CommentBoxes.Count > 0)
				{
					minXCommentBoxes = selection.CommentBoxes[0].Position.X;
					minYCommentBoxes = selection.CommentBoxes[0].Position.Y;
					for(int i = 1; i<selection.CommentBoxes.Count; i++)
					{
						var commentBox = selection.CommentBoxes[i];
						minXCommentBoxes = System.Math.Min(minXCommentBoxes, commentBox.Position.X);
						minYCommentBoxes = System.Math.Min(minYCommentBoxes, commentBox.Position.Y);
					}
				}
				// Only blocks and comment boxes set the top-left corner; nets are moved with the
				// same offset. Blocks at (10, 20) and (4, 30) with a box at (6, 2) give a corner
				// of (4, 2).
				int minXOverall;
				int minYOverall;
				if (selection.Blocks.Count > 0)
				{
					minXOverall = minXBlocks;
					minYOverall = minYBlocks;
					if (selection.CommentBoxes.Count > 0)
					{
						minXOverall = System.Math.Min(minXOverall, minXCommentBoxes);
						minYOverall = System.Math.Min(minYOverall, minYCommentBoxes);
					}
				}
				else
				{
					minXOverall = minXCommentBoxes;
					minYOverall = minYCommentBoxes;
				}

				// Perform paste by recreating and adding it to the current composite block
				int xOffset = (int) (mousePosition.X/Scaling) - minXOverall;
				int yOffset = (int) (mousePosition.Y/Scaling) - minYOverall;
				// Views are captured before recreating, so anything absent from these snapshots
				// afterwards is what the paste created.
				var oldBlockViews = new List<BlockView>(diagramView.BlockViews);
				var oldNetViews = new List<NetView>(diagramView.NetViews);
				var oldCommentBoxViews = new List<CommentBoxView>(diagramView.CommentBoxViews);
				selection.ReCreate(diagramView.CompositeBlock, xOffset, yOffset, simpleBlockFinder);

				// Add newly pasted blocks and nets to current selection
				foreach (BlockView blockView in diagramView.BlockViews)
				{
					if (!oldBlockViews.Contains(blockView))
					{
						selectedBlocks.Add(blockView);
						blockView.IsSelected = true;
					}
				}
                foreach (NetView netView in diagramView.NetViews)
				{
					if (!oldNetViews.Contains(netView))
					{
						selectedNets.Add(netView);
						netView.SelectAllLines();
					}
				}
                foreach (CommentBoxView commentBoxView in diagramView.CommentBoxViews)
				{
					if (!oldCommentBoxViews.Contains(commentBoxView))
					{
						selectedCommentBoxes.Add(commentBoxView);
						commentBoxView.IsSelected = true;
					}
				}
                // Status is set to ItemsSelected without checking that anything new was found.
                Status = SelectionManagerStatus.ItemsSelected;

				if (Changed != null)
				Changed();
			}
		}

		/// <summary> Paste the current selection in a default position with offset each time. </summary>
		public void Paste()
		{
			if (Status != SelectionManagerStatus.BoxSelectionInProgress)
			{
				StorableBlockNetSelection selection = RetrieveSelectionFromClipboard();
				if (selection == null)
					return;

				Cancel();

				// Unlike the positioned paste, comment box views are not snapshotted here, so
				// pasted comment boxes are not added to the selection.
				var oldBlockViews = new List<BlockView>(diagramView.BlockViews);
				var oldNetViews = new List<NetView>(diagramView.NetViews);
				// Each repeated paste moves further by PasteOffset in both directions: the first
				// by 3, the second by 6, and so on.
				pasteCount++;
				selection.ReCreate(diagramView.CompositeBlock, pasteCount*PasteOffset, pasteCount*PasteOffset, simpleBlockFinder);

				// Add newly pasted blocks and nets to current selection
				foreach (BlockView blockView in diagramView.BlockViews)
				{
					if (!oldBlockViews.Contains(blockView))
					{
						selectedBlocks.Add(blockView);
						blockView.IsSelected = true;
					}
				}
				foreach (NetView netView in diagramView.NetViews)
				{
					if (!oldNetViews.Contains(netView))
					{
						selectedNets.Add(netView);
						netView.SelectAllLines();
					}
				}
				Status = SelectionManagerStatus.ItemsSelected;
				if (Changed != null)
					Changed();
			}
		}

		private void StoreSelectionToClipboard(StorableBlockNetSelection selection)
		{
			var format = System.Windows.Forms.DataFormats.GetFormat(typeof (StorableBlockNetSelection).FullName);
			var dataObject = new System.Windows.Forms.DataObject();
			// The selection goes on the clipboard as its XML text, which needs no binary
			// serialization. The false argument stores it without automatic format conversion.
			var writer = new System.IO.StringWriter();
			new System.Xml.Serialization.XmlSerializer(typeof (StorableBlockNetSelection)).Serialize(writer, selection);
			dataObject.SetData(format.Name, false, writer.ToString());
			// The true argument keeps the data on the clipboard after the application exits.
			System.Windows.Forms.Clipboard.SetDataObject(dataObject, true);
		}

		private StorableBlockNetSelection RetrieveSelectionFromClipboard()
		{
			System.Windows.Forms.IDataObject dataObject = System.Windows.Forms.Clipboard.GetDataObject();
			string typeId = typeof (StorableBlockNetSelection).FullName;
			if (dataObject.GetDataPresent(typeId))
			{
				// The cast yields null if the clipboard holds something else under this name, and
				// callers then return without pasting.
				var xml = dataObject.GetData(typeId) as string;
				if (xml == null)
					return null;
				return new System.Xml.Serialization.XmlSerializer(typeof (StorableBlockNetSelection)).Deserialize(new System.IO.StringReader(xml)) as StorableBlockNetSelection;
			}
			return null;
		}

		private void UpdateEditOptions()
		{
			if (EditOptionsAvailabilityChanged != null)
			{
				EditOptionsAvailabilityChanged(IsCutCopyAvailable, IsPasteAvailable);
			}
		}

	}
}

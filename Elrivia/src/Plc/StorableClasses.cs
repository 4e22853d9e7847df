/*
 * Converts block diagrams between live objects (blocks, nets, comment boxes) and XML-serializable
 * mirror objects, in both directions. Store methods flatten a diagram into index-based records:
 * each connection point becomes a block index, connector index and point index, gathered in a
 * dictionary before any net is written so that nets can refer to points by those numbers. Create
 * and ReCreate run the same steps in reverse: they build sub-blocks in stored order, then resolve
 * nets, intentional non-connections and comment boxes against those rebuilt lists by index. Simple
 * blocks are fetched by Id through a FindSimpleBlockDelegate, while nested composite blocks are
 * stored and rebuilt recursively.
 */
using Elrivia.Plc;

namespace Elrivia.Plc
{
	/// <summary>
	/// 
	/// The classes that handle the storing and converting of objects to/from XML
	/// 
	/// </summary>

	#region StorableBlockNetSelection

	[System.Serializable, System.Xml.Serialization.XmlRoot("CompositeBlock")]
	public class StorableBlockNetSelection
	{
		/// <summary>
		/// Starts every list empty, so Store can add to them at once and a selection whose XML
		/// lacks some element kind still has empty lists rather than null.
		/// </summary>
		public StorableBlockNetSelection()
		{
			Blocks = new System.Collections.Generic.List<StorableBlockInstantiation>();
			Nets = new System.Collections.Generic.List<StorableNet>();
			IntentionalNonConnections = new System.Collections.Generic.List<StorableConnectionPoint>();
			CommentBoxes = new System.Collections.Generic.List<StorableCommentBox>();
		}

		/// <summary>
		/// XmlElement on a list writes each item as a repeated sibling element with no wrapper
		/// element around the list.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Block")]
		public System.Collections.Generic.List<StorableBlockInstantiation> Blocks { get; set; }

		[System.Xml.Serialization.XmlElement("Net")]
		public System.Collections.Generic.List<StorableNet> Nets { get; set; }

		[System.Xml.Serialization.XmlElement("CommentBox")]
		public System.Collections.Generic.List<StorableCommentBox> CommentBoxes { get; set; }

		[System.Xml.Serialization.XmlElement("IntentionalNonConnection")]
		public System.Collections.Generic.List<StorableConnectionPoint> IntentionalNonConnections { get; set; }


		/// <summary>
		/// Captures a selection of blocks for pasting. Block indexes in the stored records are
		/// positions in the blocks sequence, so ReCreate can shift them to wherever the selection
		/// is inserted.
		/// </summary>
		public void Store(System.Collections.Generic.IEnumerable<BlockInstantiation> blocks,
											System.Collections.Generic.IEnumerable<Net> nets,
											System.Collections.Generic.IEnumerable<CommentBox> commentBoxes)
		{
			// Copied to a list so that each block's position i can serve as its stored BlockId and
			// the sequence is enumerated only once.
			System.Collections.Generic.List<BlockInstantiation> blockList = new System.Collections.Generic.List<BlockInstantiation>(blocks);
			// Filtered first so that every net kept has all its endpoints among the selected
			// blocks; the later connectionPointMap lookups would throw KeyNotFoundException for a
			// net reaching outside the selection.
			System.Collections.Generic.List<Net> validNetList = CreateValidatedNetList(blockList, nets);
			// Maps each live connection point to its index record; it is filled in the block loop
			// and read by the net and non-connection loops, so those loops must come after it.
			System.Collections.Generic.Dictionary<ConnectionPoint, StorableConnectionPoint> connectionPointMap = new System.Collections.Generic.Dictionary<ConnectionPoint, StorableConnectionPoint>();

			for (int i = 0; i < blockList.Count; i++)
			{
				BlockInstantiation instance = blockList[i];

				StorableBlockInstantiation storedInstance = new StorableBlockInstantiation();
				Blocks.Add(storedInstance);

				// A composite block is stored in full, recursively, while a simple block is stored
				// only by Id; the other kind's field gets null or -1, which tells ReCreate which
				// way to rebuild.
				if (instance.Block is CompositeBlock)
				{
					storedInstance.CompositeBlock = new StorableCompositeBlock();
					storedInstance.CompositeBlock.Store(instance.Block as CompositeBlock);
				}
				else
				{
					storedInstance.CompositeBlock = null;
				}

				if (instance.Block is SimpleBlock)
				{
					storedInstance.Id = (instance.Block as SimpleBlock).Id;
				}
				else
				{
					storedInstance.Id = -1;
				}
				storedInstance.SequenceNumber = instance.SequenceNumber;

				storedInstance.Position = new Position(instance.Position);
				storedInstance.Flipped = instance.IsFlipped;

				// One count per connector, in the block's connector order; ReCreate reads them
				// back by that same position.
				for (int j = 0; j < instance.Block.Connectors.Count; j++)
				{
					Connector connector = instance.Block.Connectors[j];
					storedInstance.ConnectionPointCounts.Add(instance.GetConnectionPointCount(connector));
				}

				// Each property's value is turned into a string according to its concrete type;
				// the Selection case stores the numeric index rather than a label.
				foreach (PropertyInstantiation property in instance.Properties)
				{
					StorablePropertyInstantiation storedProperty = new StorablePropertyInstantiation();
					storedProperty.Name = property.Property.Name;
					if (property is RealPropertyInstantiation)
					{
						storedProperty.Value = (property as RealPropertyInstantiation).Value.ToString();
						storedProperty.HexFormat = (property as RealPropertyInstantiation).HexValue;
					}
					else if (property is StringPropertyInstantiation)
					{
						storedProperty.Value = (property as StringPropertyInstantiation).Value;
					}
					else if (property is SelectionPropertyInstantiation)
					{
						storedProperty.Value = (property as SelectionPropertyInstantiation).Index.ToString();
					}
					else if (property is TablePropertyInstantiation)
					{
						storedProperty.Value = (property as TablePropertyInstantiation).TableAsString;
					}
					else if (property is InterpolationPropertyInstantiation)
					{
						storedProperty.Value = (property as InterpolationPropertyInstantiation).TableAsString;
					}
					else if (property is ReadModbusPropertyInstantiation)
					{
						storedProperty.Value = (property as ReadModbusPropertyInstantiation).ListAsString;
					}
					else if (property is WriteModbusPropertyInstantiation)
					{
						storedProperty.Value = (property as WriteModbusPropertyInstantiation).ListAsString;
					}
					else
					{
						// Any property type not listed above stops the whole Store, so a new
						// property kind must be added here and in the matching read-back code.
						throw new System.ApplicationException("Unknown property type");
					}

					storedInstance.Properties.Add(storedProperty);
				}

				// Records where each point lives: BlockId is the block's position i in the
				// selection, ConnectorId its connector's position in the block's connector list.
				foreach (ConnectionPoint cp in instance.ConnectionPoints)
				{
					StorableConnectionPoint storedCp = new StorableConnectionPoint();
					storedCp.BlockId = i;
					Connector connector = cp.Connector;
					storedCp.ConnectorId = instance.Block.Connectors.IndexOf(connector);
					storedCp.Index = cp.Index;
					connectionPointMap.Add(cp, storedCp);
				}
			}

			// One StorableSegment is written per net segment, paired with the input connection
			// point of the same index, so segment j always ends at InputConnectionPoints[j].
			foreach (Net net in validNetList)
			{
				StorableNet storedNet = new StorableNet();

				Nets.Add(storedNet);
				storedNet.OutputConnectionPoint = connectionPointMap[net.OutputConnectionPoint];

				for (int j = 0; j < net.Segments.Count; j++)
				{
					Segment segment = net.Segments[j];
					StorableSegment storedSegment = new StorableSegment();
					storedNet.Segments.Add(storedSegment);

					// A segment with no links still needs an orientation, so it falls back to
					// Horizontal.
					if (segment.Links.Count > 0)
					{
						storedSegment.InitialOrientation = segment.Links[0].Orientation;
					}
					else
					{
						storedSegment.InitialOrientation = Orientation.Horizontal;
					}
					foreach (Segment.Link link in segment.Links)
					{
						storedSegment.LinkLengths.Add(link.Length);
					}
					storedSegment.InputConnectionPoint = connectionPointMap[net.InputConnectionPoints[j]];
				}
			}

			// Only points already in the map are checked, so just points on the selected blocks
			// can be stored as intentionally unconnected.
			foreach (ConnectionPoint cp in connectionPointMap.Keys)
			{
				if (cp.IsIntentionallyUnconnected)
				{
					IntentionalNonConnections.Add(connectionPointMap[cp]);
				}
			}

			foreach (CommentBox commentBox in commentBoxes)
			{
				StorableCommentBox storedCommentBox = new StorableCommentBox();
				storedCommentBox.Width = commentBox.Width;
				storedCommentBox.Height = commentBox.Height;
				storedCommentBox.Position = new Position(commentBox.Position);
				storedCommentBox.Text = commentBox.Text;
				storedCommentBox.BorderVisible = commentBox.IsBorderVisible;
				CommentBoxes.Add(storedCommentBox);
			}
		}

		/// <summary>
		/// Pastes the stored selection into an existing composite block. Stored BlockIds count from
		/// 0 within the selection, so each is shifted by insertionPoint; block and comment
		/// positions are moved by offsetX and offsetY.
		/// </summary>
		public void ReCreate(CompositeBlock compositeBlock, int offsetX, int offsetY, FindSimpleBlockDelegate blockFinder)
		{
			// Taken before any block is added; with 5 existing sub-blocks, stored BlockId 2
			// resolves to SubBlocks[7].
			int insertionPoint = compositeBlock.SubBlocks.Count;

			foreach (StorableBlockInstantiation storedBlockInstantiation in Blocks)
			{
				Block block = null;
				// A null CompositeBlock marks a simple block, which blockFinder must supply from
				// its stored Id.
				if (storedBlockInstantiation.CompositeBlock == null)
				{
					block = blockFinder(storedBlockInstantiation.Id);
				}
				else
				{
					block = storedBlockInstantiation.CompositeBlock.Create(blockFinder);
				}

				Position position = new Position(storedBlockInstantiation.Position.X + offsetX, storedBlockInstantiation.Position.Y + offsetY);
				BlockInstantiation blockInstance = new BlockInstantiation(block, position);

				blockInstance.IsFlipped = storedBlockInstantiation.Flipped;
				blockInstance.SequenceNumber = storedBlockInstantiation.SequenceNumber;

				// ConnectionPointCounts is indexed by connector position, so the rebuilt block
				// must have its connectors in the same order as when it was stored.
				for (int i = 0; i < block.Connectors.Count; i++)
				{
					Connector connector = block.Connectors[i];
					blockInstance.SetConnectionPointCount(connector, storedBlockInstantiation.ConnectionPointCounts[i]);
				}

				// Values are matched to live properties by position, not name; a property type
				// with no branch here keeps its default value.
				for (int i = 0; i < blockInstance.Properties.Count; i++)
				{
					PropertyInstantiation propertyInstance = blockInstance.Properties[i];
					if (propertyInstance is RealPropertyInstantiation)
					{
						(propertyInstance as RealPropertyInstantiation).Value
							= System.Convert.ToDouble(storedBlockInstantiation.Properties[i].Value);
						(propertyInstance as RealPropertyInstantiation).HexValue
							= storedBlockInstantiation.Properties[i].HexFormat;
					}
					else if (propertyInstance is StringPropertyInstantiation)
					{
						(propertyInstance as StringPropertyInstantiation).Value
							= storedBlockInstantiation.Properties[i].Value;
					}
					else if (propertyInstance is SelectionPropertyInstantiation)
					{
						(propertyInstance as SelectionPropertyInstantiation).Index
							= System.Convert.ToInt32(storedBlockInstantiation.Properties[i].Value);
					}
					else if (propertyInstance is TablePropertyInstantiation)
					{
						(propertyInstance as TablePropertyInstantiation).TableAsString
							= storedBlockInstantiation.Properties[i].Value;
					}
					else if (propertyInstance is InterpolationPropertyInstantiation)
					{
						(propertyInstance as InterpolationPropertyInstantiation).TableAsString
							= storedBlockInstantiation.Properties[i].Value;
					}
					else if (propertyInstance is ReadModbusPropertyInstantiation)
					{
						(propertyInstance as ReadModbusPropertyInstantiation).ListAsString
							= storedBlockInstantiation.Properties[i].Value;
					}
					else if (propertyInstance is WriteModbusPropertyInstantiation)
					{
						(propertyInstance as WriteModbusPropertyInstantiation).ListAsString
							= storedBlockInstantiation.Properties[i].Value;
					}
				}

				// Shifts this block's sequence number, and those of all its nested sub-blocks,
				// above the target's current maximum; if MaxSequenceNumber is 10, a stored 3
				// becomes 14. The maximum is read again for each block, before that block is
				// added.
				OffsetSequenceNumbers(blockInstance, compositeBlock.MaxSequenceNumber + 1);

				compositeBlock.SubBlocks.Add(blockInstance);
			}

			// Nets are rebuilt only after all blocks are added, because their endpoints index into
			// SubBlocks.
			foreach (StorableNet storedNet in Nets)
			{
				// Stored BlockIds refer to the selection only, hence the shift by insertionPoint
				// on every lookup here and below.
				BlockInstantiation outputBlockInstance = compositeBlock.SubBlocks[storedNet.OutputConnectionPoint.BlockId + insertionPoint];
				Connector outputConnector = outputBlockInstance.Block.Connectors[storedNet.OutputConnectionPoint.ConnectorId];
				ConnectionPoint outputConnectionPoint = outputBlockInstance.GetConnectionPoint(outputConnector, storedNet.OutputConnectionPoint.Index);

				for (int i = 0; i < storedNet.Segments.Count; i++)
				{
					StorableSegment storedSegment = storedNet.Segments[i];
					BlockInstantiation inputBlockInstance = compositeBlock.SubBlocks[storedSegment.InputConnectionPoint.BlockId + insertionPoint];
					Connector inputConnector = inputBlockInstance.Block.Connectors[storedSegment.InputConnectionPoint.ConnectorId];
					ConnectionPoint inputConnectionPoint = inputBlockInstance.GetConnectionPoint(inputConnector, storedSegment.InputConnectionPoint.Index);
					// Each stored segment becomes one Connect call from the net's single output to
					// that segment's input, with the stored route shape.
					compositeBlock.Connect(outputConnectionPoint, inputConnectionPoint, storedSegment.InitialOrientation, storedSegment.LinkLengths);
				}
			}

			// Restored after nets are connected, again resolving BlockId through insertionPoint.
			foreach (StorableConnectionPoint storedConnectionPoint in IntentionalNonConnections)
			{
				BlockInstantiation blockInstance = compositeBlock.SubBlocks[storedConnectionPoint.BlockId + insertionPoint];
				Connector connector = blockInstance.Block.Connectors[storedConnectionPoint.ConnectorId];
				blockInstance.GetConnectionPoint(connector, storedConnectionPoint.Index).IsIntentionallyUnconnected = true;
			}

			// Comment boxes are moved by the same offset as the blocks, so the pasted layout keeps
			// its relative positions.
			foreach (StorableCommentBox storedCommentBox in CommentBoxes)
			{
				CommentBox commentBox = new CommentBox(storedCommentBox.Text);
				commentBox.Width = storedCommentBox.Width;
				commentBox.Height = storedCommentBox.Height;
				commentBox.IsBorderVisible = storedCommentBox.BorderVisible;
				commentBox.Position = new Position(storedCommentBox.Position.X + offsetX, storedCommentBox.Position.Y + offsetY);
				compositeBlock.CommentBoxes.Add(commentBox);
			}
		}

		/// <summary>
		/// Gathers every connection point of the given blocks, then keeps a net only if its output
		/// point and each of its input points are among them; a net touching any block outside the
		/// list is dropped. An empty nets sequence gives an empty list. Contains is a linear
		/// search, so cost grows with points times net endpoints.
		/// </summary>
		private System.Collections.Generic.List<Net> CreateValidatedNetList(System.Collections.Generic.List<BlockInstantiation> blockList,
																  System.Collections.Generic.IEnumerable<Net> nets)
		{
			System.Collections.Generic.List<ConnectionPoint> connectionPointList = new System.Collections.Generic.List<ConnectionPoint>();
			foreach (BlockInstantiation instance in blockList)
			{
				foreach (ConnectionPoint cp in instance.ConnectionPoints)
				{
					connectionPointList.Add(cp);
				}
			}

			System.Collections.Generic.List<Net> validNetList = new System.Collections.Generic.List<Net>();
			foreach (Net net in nets)
			{
				if (connectionPointList.Contains(net.OutputConnectionPoint))
				{
					bool invalid = false;
					foreach (ConnectionPoint inputConnectionPoint in net.InputConnectionPoints)
					{
						if (!connectionPointList.Contains(inputConnectionPoint))
						{
							invalid = true;
							break;
						}
					}

					if (!invalid)
					{
						validNetList.Add(net);
					}
				}
			}

			return validNetList;
		}

		/// <summary>
		/// Searches sub-blocks depth first and returns the first positive value found: a nested
		/// composite's own result, or the MaxSequenceNumber of the first simple instance that has a
		/// sequence number. Returns 0 when no block has one.
		/// </summary>
		private int FindMaxSequenceNumber(CompositeBlock compositeBlock)
		{
			foreach (BlockInstantiation blockInstance in compositeBlock.SubBlocks)
			{
				if (blockInstance.Block is CompositeBlock)
				{
					int maxSequenceNumber = FindMaxSequenceNumber(blockInstance.Block as CompositeBlock);
					if (maxSequenceNumber > 0)
					{
						return maxSequenceNumber;
					}
				}
				else if (blockInstance.HasSequenceNumber)
				{
					return blockInstance.MaxSequenceNumber;
				}
			}

			return 0;
		}

		/// <summary>
		/// Adds offset to this block's sequence number when it has one, then recurses into a
		/// composite block's sub-blocks, so the whole nested tree moves by the same amount.
		/// </summary>
		private void OffsetSequenceNumbers(BlockInstantiation block, int offset)
		{
			if (block.HasSequenceNumber)
			{
				block.SequenceNumber += offset;
			}

			if (block.Block is CompositeBlock)
			{
				foreach (BlockInstantiation blockInstance in (block.Block as CompositeBlock).SubBlocks)
				{
					OffsetSequenceNumbers(blockInstance, offset);
				}
			}
		}

	}
	#endregion


	#region StorableBlockSystem

	/// <summary>
	/// Top-level file record: a set of system attributes plus one StorableCompositeBlock per
	/// diagram block, in the system's own order.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlRoot("BlockSystem")]
	public class StorableBlockSystem
	{
		/// <summary>
		/// The format version this code writes; Store copies it into FileVersion.
		/// </summary>
		private int fileVersion;

		public StorableBlockSystem()
		{
			fileVersion = 1;

			Blocks = new System.Collections.Generic.List<StorableCompositeBlock>();
		}

		[System.Xml.Serialization.XmlAttribute("Name")]
		public string Name { get; set; }

		[System.Xml.Serialization.XmlAttribute("FileVersion")]
		public int FileVersion { get; set; }

		[System.Xml.Serialization.XmlAttribute("Revision")]
		public string Revision { get; set; }

		[System.Xml.Serialization.XmlAttribute("ID")]
		public string ID { get; set; }

		[System.Xml.Serialization.XmlAttribute("Author")]
		public string Author { get; set; }

		[System.Xml.Serialization.XmlAttribute("DateLastSaved")]
		public string DateLastSaved { get; set; }

		[System.Xml.Serialization.XmlAttribute("FirmwareVersion")]
		public decimal FirmwareVersion { get; set; }

		[System.Xml.Serialization.XmlAttribute("PLCBadgeName")]
		public string PLCBadgeName { get; set; }

		[System.Xml.Serialization.XmlAttribute("DriveType")]
		public string DriveType { get; set; }

		[System.Xml.Serialization.XmlElement("Block")]
		public System.Collections.Generic.List<StorableCompositeBlock> Blocks { get; set; }

		/// <summary>
		/// Copies the system attributes, then stores each composite block recursively; the order of
		/// Blocks matches blockSystem.Blocks.
		/// </summary>
		public void Store(BlockDiagramSystem blockSystem)
		{
			Name = blockSystem.Name;
			DriveType = blockSystem.DriveType;
			FirmwareVersion = blockSystem.FirmwareVersion;
			Author = blockSystem.Author;
			Revision = blockSystem.Revision;
			ID = blockSystem.Id;
			DateLastSaved = blockSystem.DateLastModified;
			FileVersion = fileVersion;
			PLCBadgeName = blockSystem.BadgeName;

			foreach (CompositeBlock block in blockSystem.Blocks)
			{
				StorableCompositeBlock storedBlock = new StorableCompositeBlock();
				storedBlock.Store(block);
				Blocks.Add(storedBlock);
			}
		}

		/// <summary>
		/// Rebuilds all composite blocks before building the system, since BlockDiagramSystem needs
		/// its first block in the constructor.
		/// </summary>
		public BlockDiagramSystem Create(FindSimpleBlockDelegate blockFinder)
		{
			System.Collections.Generic.List<CompositeBlock> blocks = new System.Collections.Generic.List<CompositeBlock>();
			foreach (StorableCompositeBlock storedBlock in Blocks)
			{
				blocks.Add(storedBlock.Create(blockFinder));
			}

			// A file with no Block element cannot form a system, so loading fails here instead of
			// building an empty one.
			if (blocks.Count < 1)
			{
				throw new System.ApplicationException("Block system must have at least one block");
			}

			// blocks[0] goes to the constructor and the rest are added in order, keeping the
			// stored order.
			BlockDiagramSystem blockSystem = new BlockDiagramSystem(Name, blocks[0], DriveType, FirmwareVersion);
			for (int i = 1; i < blocks.Count; i++)
			{
				blockSystem.AddBlock(blocks[i]);
			}
			blockSystem.Author = Author;
			blockSystem.Revision = Revision;
			blockSystem.Id = ID;
			blockSystem.DateLastModified = DateLastSaved;

			return blockSystem;
		}

	}
	#endregion
	#region StorableCompositeBlock

	/// <summary>
	/// Full record of a composite block: its own connectors, its sub-block instances, and the nets
	/// and comments among them. Connection points use BlockId -1 for the block's own internal
	/// connectors and a sub-block index otherwise.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlRoot("CompositeBlock")]
	public class StorableCompositeBlock
	{
		public StorableCompositeBlock()
		{
			Connectors = new System.Collections.Generic.List<StorableConnector>();
			SubBlocks = new System.Collections.Generic.List<StorableBlockInstantiation>();
			Nets = new System.Collections.Generic.List<StorableNet>();
			IntentionalNonConnections = new System.Collections.Generic.List<StorableConnectionPoint>();
			CommentBoxes = new System.Collections.Generic.List<StorableCommentBox>();
		}

		[System.Xml.Serialization.XmlAttribute("Name")]
		public string Name { get; set; }

		[System.Xml.Serialization.XmlAttribute("SheetName")]
		public string SheetName { get; set; }

		[System.Xml.Serialization.XmlAttribute("PaperSize")]
		public PaperSizes PaperSize { get; set; }

		[System.Xml.Serialization.XmlElement("Connector")]
		public System.Collections.Generic.List<StorableConnector> Connectors { get; set; }

		[System.Xml.Serialization.XmlElement("SubBlock")]
		public System.Collections.Generic.List<StorableBlockInstantiation> SubBlocks { get; set; }

		[System.Xml.Serialization.XmlElement("Net")]
		public System.Collections.Generic.List<StorableNet> Nets { get; set; }

		[System.Xml.Serialization.XmlElement("CommentBox")]
		public System.Collections.Generic.List<StorableCommentBox> CommentBoxes { get; set; }

		[System.Xml.Serialization.XmlElement("IntentionalNonConnection")]
		public System.Collections.Generic.List<StorableConnectionPoint> IntentionalNonConnections { get; set; }

		/// <summary>
		/// Writes connectors first, then registers internal connectors and sub-block points in one
		/// map before writing nets, since a net may join any of them.
		/// </summary>
		public void Store(CompositeBlock block)
		{
			Name = block.Name;
			// The block's Description is kept in the SheetName attribute, and Create reads it back
			// there.
			SheetName = block.Description;
			PaperSize = block.PaperSize;

			for (int i = 0; i < block.Connectors.Count; i++)
			{
				Connector connector = block.Connectors[i];

				StorableConnector storedConnector = new StorableConnector();
				storedConnector.Name = connector.Name;
				// Id is the connector's list position; Create rebuilds connectors by list order
				// and does not read this value back.
				storedConnector.Id = i;
				storedConnector.Direction = connector.Direction;
				storedConnector.Type = connector.Type;
				storedConnector.MinConnectionPoints = connector.MinConnectionPoints;
				storedConnector.MaxConnectionPoints = connector.MaxConnectionPoints;
				storedConnector.DefaultConnectionPoints = connector.DefaultConnectionPoints;
				// Takes the layout position from InternalConnectors at the same index, so both
				// lists are expected to line up one to one.
				storedConnector.Position = new Position(block.InternalConnectors[i].Position);

				Connectors.Add(storedConnector);
			}

			System.Collections.Generic.Dictionary<ConnectionPoint, StorableConnectionPoint> connectionPointMap = new System.Collections.Generic.Dictionary<ConnectionPoint, StorableConnectionPoint>();
			// Internal connectors get BlockId -1 and point index 0, so nets touching the block's
			// own boundary can be stored alongside sub-block points; Create turns -1 back into
			// InternalConnectors[ConnectorId].
			for (int i = 0; i < block.InternalConnectors.Count; i++)
			{
				StorableConnectionPoint storedConnectionPoint = new StorableConnectionPoint();
				storedConnectionPoint.BlockId = -1;
				storedConnectionPoint.ConnectorId = i;
				storedConnectionPoint.Index = 0;
				connectionPointMap.Add(block.InternalConnectors[i].ConnectionPoint, storedConnectionPoint);
			}

			// Same per-instance record as in the selection's Store, except that real values are
			// written with a fixed culture; BlockId is the position in SubBlocks.
			for (int i = 0; i < block.SubBlocks.Count; i++)
			{
				BlockInstantiation instance = block.SubBlocks[i];

				StorableBlockInstantiation storedInstance = new StorableBlockInstantiation();
				SubBlocks.Add(storedInstance);

				if (instance.Block is CompositeBlock)
				{
					storedInstance.CompositeBlock = new StorableCompositeBlock();
					storedInstance.CompositeBlock.Store(instance.Block as CompositeBlock);
				}
				else
				{
					storedInstance.CompositeBlock = null;
				}

				if (instance.Block is SimpleBlock)
				{
					storedInstance.Id = (instance.Block as SimpleBlock).Id;
				}
				else
				{
					storedInstance.Id = -1;
				}
				storedInstance.SequenceNumber = instance.SequenceNumber;

				storedInstance.Position = new Position(instance.Position);
				storedInstance.Flipped = instance.IsFlipped;

				for (int j = 0; j < instance.Block.Connectors.Count; j++)
				{
					Connector connector = instance.Block.Connectors[j];
					storedInstance.ConnectionPointCounts.Add(instance.GetConnectionPointCount(connector));
				}

				// Property values are written with a fixed culture so that a local decimal symbol
				// other than . is not stored in the xml

				System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

				foreach (PropertyInstantiation property in instance.Properties)
				{
					StorablePropertyInstantiation storedProperty = new StorablePropertyInstantiation();
					storedProperty.Name = property.Property.Name;
					if (property is RealPropertyInstantiation)
					{
						storedProperty.Value = (property as RealPropertyInstantiation).Value.ToString(ci);
						storedProperty.HexFormat = (property as RealPropertyInstantiation).HexValue;
					}
					else if (property is StringPropertyInstantiation)
					{
						storedProperty.Value = (property as StringPropertyInstantiation).Value;
					}
					else if (property is SelectionPropertyInstantiation)
					{
						storedProperty.Value = (property as SelectionPropertyInstantiation).Index.ToString();
					}
					else if (property is TablePropertyInstantiation)
					{
						storedProperty.Value = (property as TablePropertyInstantiation).TableAsString;
					}
					else if (property is InterpolationPropertyInstantiation)
					{
						storedProperty.Value = (property as InterpolationPropertyInstantiation).TableAsString;
					}
					else if (property is ReadModbusPropertyInstantiation)
					{
						storedProperty.Value = (property as ReadModbusPropertyInstantiation).ListAsString;
					}
					else if (property is WriteModbusPropertyInstantiation)
					{
						storedProperty.Value = (property as WriteModbusPropertyInstantiation).ListAsString;
					}
					else
					{
						throw new System.ApplicationException("Unknown property type");
					}

					storedInstance.Properties.Add(storedProperty);
				}

				foreach (ConnectionPoint cp in instance.ConnectionPoints)
				{
					StorableConnectionPoint storedCp = new StorableConnectionPoint();
					storedCp.BlockId = i;
					Connector connector = cp.Connector;
					storedCp.ConnectorId = instance.Block.Connectors.IndexOf(connector);
					storedCp.Index = cp.Index;
					connectionPointMap.Add(cp, storedCp);
				}
			}


			// Every net of the block is stored without filtering, because all its endpoints are
			// internal connectors or sub-block points already in the map.
			foreach (Net net in block.Nets)
			{
				StorableNet storedNet = new StorableNet();

				Nets.Add(storedNet);
				storedNet.OutputConnectionPoint = connectionPointMap[net.OutputConnectionPoint];

				for (int j = 0; j < net.Segments.Count; j++)
				{
					Segment segment = net.Segments[j];
					StorableSegment storedSegment = new StorableSegment();
					storedNet.Segments.Add(storedSegment);

					if (segment.Links.Count > 0)
					{
						storedSegment.InitialOrientation = segment.Links[0].Orientation;
					}
					else
					{
						storedSegment.InitialOrientation = Orientation.Horizontal;
					}
					foreach (Segment.Link link in segment.Links)
					{
						storedSegment.LinkLengths.Add(link.Length);
					}
					storedSegment.InputConnectionPoint = connectionPointMap[net.InputConnectionPoints[j]];
				}
			}

			// Internal connector points are in the map too, so they can also be recorded as
			// intentionally unconnected here.
			foreach (ConnectionPoint cp in connectionPointMap.Keys)
			{
				if (cp.IsIntentionallyUnconnected)
				{
					IntentionalNonConnections.Add(connectionPointMap[cp]);
				}
			}

			foreach (CommentBox commentBox in block.CommentBoxes)
			{
				StorableCommentBox storedCommentBox = new StorableCommentBox();
				storedCommentBox.Width = commentBox.Width;
				storedCommentBox.Height = commentBox.Height;
				storedCommentBox.Position = new Position(commentBox.Position);
				storedCommentBox.Text = commentBox.Text;
				storedCommentBox.BorderVisible = commentBox.IsBorderVisible;
				CommentBoxes.Add(storedCommentBox);
			}

		}

		/// <summary>
		/// Rebuilds a composite block in dependency order: connectors, then sub-blocks, then nets,
		/// non-connections and comment boxes, each resolving stored indexes against the lists built
		/// before it.
		/// </summary>
		public CompositeBlock Create(FindSimpleBlockDelegate simpleBlockFinder)
		{
			CompositeBlock compositeBlock = new CompositeBlock(Name);
			compositeBlock.Description = SheetName;
			compositeBlock.PaperSize = PaperSize;

			for (int i = 0; i < Connectors.Count; i++)
			{
				StorableConnector storedConnector = Connectors[i];
				Connector connector = new Connector(storedConnector.Name, storedConnector.Direction, storedConnector.Type, storedConnector.MinConnectionPoints, storedConnector.MaxConnectionPoints, storedConnector.DefaultConnectionPoints);
				compositeBlock.Connectors.Add(connector);
				// InternalConnectors[i] is indexed right after connector i is added, so the code
				// relies on that list growing together with Connectors.
				compositeBlock.InternalConnectors[i].Position = new Position(storedConnector.Position);
			}

			// Nested composite sub-blocks are rebuilt recursively before their instance is
			// created; simple ones come from simpleBlockFinder by Id.
			foreach (StorableBlockInstantiation storedInstance in SubBlocks)
			{
				Block block = null;
				if (storedInstance.CompositeBlock == null)
				{
					block = simpleBlockFinder(storedInstance.Id);
				}
				else
				{
					block = storedInstance.CompositeBlock.Create(simpleBlockFinder);
				}

				BlockInstantiation instance = new BlockInstantiation(block, new Position(storedInstance.Position));
				instance.IsFlipped = storedInstance.Flipped;
				instance.SequenceNumber = storedInstance.SequenceNumber;

				for (int i = 0; i < block.Connectors.Count; i++)
				{
					Connector connector = block.Connectors[i];
					instance.SetConnectionPointCount(connector, storedInstance.ConnectionPointCounts[i]);
				}

				// Old XML files have only one property (formatted input / output ranges), the rest should be ignored

				int missingPropertyCount = 0;

				// Reads stored values into the live properties, allowing for files that hold fewer
				// properties than the block now defines.
				for (int i = 0; i < instance.Properties.Count; i++)
				{
					// For stored Id 251, live properties at or beyond the stored count are
					// skipped; for every other Id, all live properties are visited.
					if ((storedInstance.Id != 251) || storedInstance.Properties.Count > i)
					{
						PropertyInstantiation propertyInstance = instance.Properties[i];

						// The name search only runs when the file holds fewer properties than the
						// block; with equal or more, values are taken purely by position.
						if (storedInstance.Properties.Count < instance.Properties.Count)
						{
							bool foundProperty = false;
							foreach (StorablePropertyInstantiation storedProperty in storedInstance.Properties)
							{
								if (storedProperty.Name == propertyInstance.Property.Name)
								{
									foundProperty = true;
									break;
								}
							}

							// A live property with no stored counterpart keeps its default, and
							// each one skipped shifts later reads back by one. With live A, B, C
							// and stored A, C: B is missing, so C at i = 2 reads stored[1].
							if (!foundProperty)
							{
								missingPropertyCount++; // Missing properties are added at the end, so removing one doesn't move any that are present
								continue;
							}
						}

						// Parsing with a fixed culture matches how Store writes real values, so
						// "1.5" reads as one and a half on any machine locale.
						System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");

						if (propertyInstance is RealPropertyInstantiation)
						{

							(propertyInstance as RealPropertyInstantiation).Value
								= System.Convert.ToDouble(storedInstance.Properties[i - missingPropertyCount].Value, culture);
							(propertyInstance as RealPropertyInstantiation).HexValue
								= storedInstance.Properties[i - missingPropertyCount].HexFormat;
						}
						else if (propertyInstance is StringPropertyInstantiation)
						{
							(propertyInstance as StringPropertyInstantiation).Value
								= storedInstance.Properties[i - missingPropertyCount].Value;
						}
						else if (propertyInstance is SelectionPropertyInstantiation)
						{
							(propertyInstance as SelectionPropertyInstantiation).Index
								= System.Convert.ToInt32(storedInstance.Properties[i - missingPropertyCount].Value);
						}
						else if (propertyInstance is TablePropertyInstantiation)
						{
							(propertyInstance as TablePropertyInstantiation).TableAsString
								= storedInstance.Properties[i - missingPropertyCount].Value;
						}
						else if (propertyInstance is InterpolationPropertyInstantiation)
						{
							(propertyInstance as InterpolationPropertyInstantiation).TableAsString
								= storedInstance.Properties[i - missingPropertyCount].Value;
						}
						else if (propertyInstance is ReadModbusPropertyInstantiation)
						{
							(propertyInstance as ReadModbusPropertyInstantiation).ListAsString
								= storedInstance.Properties[i - missingPropertyCount].Value;
						}
						else if (propertyInstance is WriteModbusPropertyInstantiation)
						{
							(propertyInstance as WriteModbusPropertyInstantiation).ListAsString
								= storedInstance.Properties[i - missingPropertyCount].Value;
						}
					}
				}

				compositeBlock.SubBlocks.Add(instance);
			}

			// Nets are resolved after all sub-blocks exist, since their endpoints index into
			// SubBlocks or InternalConnectors.
			foreach (StorableNet storedNet in Nets)
			{
				ConnectionPoint outputConnectionPoint;
				// BlockId -1 marks one of this block's own internal connectors, which has a single
				// connection point; any other value is a sub-block index.
				if (storedNet.OutputConnectionPoint.BlockId == -1)
				{
					outputConnectionPoint = compositeBlock.InternalConnectors[storedNet.OutputConnectionPoint.ConnectorId].ConnectionPoint;
				}
				else
				{
					BlockInstantiation outputBlockInstance = compositeBlock.SubBlocks[storedNet.OutputConnectionPoint.BlockId];
					Connector outputConnector = outputBlockInstance.Block.Connectors[storedNet.OutputConnectionPoint.ConnectorId];
					outputConnectionPoint = outputBlockInstance.GetConnectionPoint(outputConnector, storedNet.OutputConnectionPoint.Index);
				}

				for (int i = 0; i < storedNet.Segments.Count; i++)
				{
					StorableSegment storedSegment = storedNet.Segments[i];
					ConnectionPoint inputConnectionPoint;
					if (storedSegment.InputConnectionPoint.BlockId == -1)
					{
						inputConnectionPoint = compositeBlock.InternalConnectors[storedSegment.InputConnectionPoint.ConnectorId].ConnectionPoint;
					}
					else
					{
						BlockInstantiation inputBlockInstance = compositeBlock.SubBlocks[storedSegment.InputConnectionPoint.BlockId];
						Connector inputConnector = inputBlockInstance.Block.Connectors[storedSegment.InputConnectionPoint.ConnectorId];
						inputConnectionPoint = inputBlockInstance.GetConnectionPoint(inputConnector, storedSegment.InputConnectionPoint.Index);
					}
					// One Connect per stored segment, all starting from the same output point,
					// which rebuilds the net's fan-out.
					compositeBlock.Connect(outputConnectionPoint, inputConnectionPoint, storedSegment.InitialOrientation, storedSegment.LinkLengths);
				}
			}

			// Applied after nets are connected; each record is looked up as a sub-block index.
			foreach (StorableConnectionPoint storedConnectionPoint in IntentionalNonConnections)
			{
				BlockInstantiation blockInstance = compositeBlock.SubBlocks[storedConnectionPoint.BlockId];
				Connector connector = blockInstance.Block.Connectors[storedConnectionPoint.ConnectorId];
				blockInstance.GetConnectionPoint(connector, storedConnectionPoint.Index).IsIntentionallyUnconnected = true;
			}

			foreach (StorableCommentBox storedCommentBox in CommentBoxes)
			{
				CommentBox commentBox = new CommentBox(storedCommentBox.Text);
				commentBox.Width = storedCommentBox.Width;
				commentBox.Height = storedCommentBox.Height;
				commentBox.IsBorderVisible = storedCommentBox.BorderVisible;
				commentBox.Position = new Position(storedCommentBox.Position);
				compositeBlock.CommentBoxes.Add(commentBox);
			}

			return compositeBlock;
		}
	}
	#endregion

	#region StorableConnectionPoint

	/// <summary>
	/// Position-based reference to one connection point: BlockId picks the block by list index (-1
	/// for a composite's internal connector), ConnectorId the connector by its list index, and
	/// Index the point on that connector.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlRoot("ConnectionPoint")]
	public class StorableConnectionPoint
	{
		[System.Xml.Serialization.XmlAttribute("BlockId")]
		public int BlockId { get; set; }

		[System.Xml.Serialization.XmlAttribute("ConnectorId")]
		public int ConnectorId { get; set; }

		[System.Xml.Serialization.XmlAttribute("Index")]
		public int Index { get; set; }
	}

	#endregion


	#region StorableConnector

	/// <summary>
	/// Definition of a composite block's connector, written by StorableCompositeBlock.Store and
	/// turned back into a Connector by Create in list order.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlRoot("Connector")]
	public class StorableConnector
	{
		[System.Xml.Serialization.XmlAttribute("Name")]
		public string Name { get; set; }

		[System.Xml.Serialization.XmlAttribute("Id")]
		public int Id { get; set; }

		[System.Xml.Serialization.XmlAttribute("Type")]
		public SignalType Type { get; set; }

		[System.Xml.Serialization.XmlAttribute("Direction")]
		public SignalDirection Direction { get; set; }

		[System.Xml.Serialization.XmlAttribute("MinConnectionPoints")]
		public int MinConnectionPoints { get; set; }

		[System.Xml.Serialization.XmlAttribute("MaxConnectionPoints")]
		public int MaxConnectionPoints { get; set; }

		[System.Xml.Serialization.XmlAttribute("DefaultConnectionPoints")]
		public int DefaultConnectionPoints { get; set; }

		[System.Xml.Serialization.XmlElement("Position")]
		public Position Position { get; set; }
	}
	#endregion


	#region StorableNet

	/// <summary>
	/// One stored net: a single output point plus one segment per input point it drives.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlRoot("Net")]
	public class StorableNet
	{
		public StorableNet()
		{
			// Starts empty so Store can add segments at once and a net read from XML without
			// Segment elements still has a non-null list.
			Segments = new System.Collections.Generic.List<StorableSegment>();
		}

		[System.Xml.Serialization.XmlElement("Segment")]
		public System.Collections.Generic.List<StorableSegment> Segments { get; set; }

		[System.Xml.Serialization.XmlElement("OutputConnectionPoint")]
		public StorableConnectionPoint OutputConnectionPoint { get; set; }
	}
	#endregion

	#region StorableSegment

	/// <summary>
	/// Route of one net branch: its first link's orientation plus the length of each link in order,
	/// ending at InputConnectionPoint.
	/// </summary>
	[System.Serializable, System.Xml.Serialization.XmlRoot("Segment")]
	public class StorableSegment
	{
		public StorableSegment()
		{
			LinkLengths = new System.Collections.Generic.List<int>();
		}

		/// <summary>
		/// Taken from the first link, with Horizontal used when the segment has no links; Connect
		/// receives it with the lengths to lay the route out again.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("InitialOrientation")]
		public Orientation InitialOrientation { get; set; }

		/// <summary>
		/// Each length becomes its own repeated LinkLengths element, in link order.
		/// </summary>
		[System.Xml.Serialization.XmlElement("LinkLengths")]
		public System.Collections.Generic.List<int> LinkLengths { get; set; }

		[System.Xml.Serialization.XmlElement("InputConnectionPoint")]
		public StorableConnectionPoint InputConnectionPoint { get; set; }
	}
	#endregion
}

using System;
using System.Collections.Generic;
using Elrivia.Collections;

namespace Elrivia.Plc
{
    /// <summary>
    /// Represents an instantiation of a block in a block diagram.
    /// </summary>
    public class BlockInstantiation
    {
        #region Members

        /// <summary>
        /// Delegate called when the block is to request a shuffle of sequence numbers elsewhere in the diagram.
        /// </summary>
        /// <param name="block">The block for which shuffling is requested.</param>
        /// <param name="sequenceNumber">The new sequence number.</param>
        public delegate void RequestSequenceShuffleEventHandler(BlockInstantiation block, int sequenceNumber);
        /// <summary>
        /// Event raised when the block wants to shuffle sequence numbers of blocks elsewhere in the diagram.
        /// </summary>
        public event RequestSequenceShuffleEventHandler RequestSequenceShuffle;

        /// <summary>
        /// Delegate called when the configuration of the block changes.
        /// </summary>
        /// <param name="block">The block whose configuration changed.</param>
        public delegate void ConfigurationChangedEventHandler(BlockInstantiation block);

        /// <summary>
        /// Event raised when the configuration of the block changes.
        /// </summary>
        public event ConfigurationChangedEventHandler ConfigurationChanged;

        /// <summary>
        /// Delegate called when the sequence number of the block changes.
        /// </summary>
        /// <param name="block">Block whose sequence number changed.</param>
        /// <param name="sequenceNumber">The new sequence number.</param>
        public delegate void SequenceNumberChangedEventHandler(BlockInstantiation block, int sequenceNumber);

        /// <summary>
        /// Event raised when the sequence number of the block changes.
        /// </summary>
        public event SequenceNumberChangedEventHandler SequenceNumberChanged;

        /// <summary>
        /// Delegate called when the sequence number of any blocks in the diagram changes.
        /// </summary>
        public delegate void AllSequenceNumberChangedEventHandler();

        /// <summary>
        /// Event raised when the sequence number of any block in the diagram changes.
        /// </summary>
        public event AllSequenceNumberChangedEventHandler AllSequenceNumberChanged;

        /// <summary>
        /// Delegate called when the block moves.
        /// </summary>
        /// <param name="block">The block that moved.</param>
        /// <param name="position">The new position of the block.</param>
        public delegate void MovedEventHandler(BlockInstantiation block, Position position);
        
        /// <summary>
        /// Event raised when the block moves.
        /// </summary>
        public event MovedEventHandler Moved;


        /// <summary>
        /// Delegate called when the value of a property changes.
        /// </summary>
        /// <param name="block">The block to which the property belongs.</param>
        /// <param name="property">The property.</param>
        public delegate void PropertValueChangedEventHandler(BlockInstantiation block, PropertyInstantiation property);

        /// <summary>
        /// Event raised when the value of a property changes.
        /// </summary>
        public event PropertValueChangedEventHandler PropertyValueChanged;

        /// <summary>
        /// Sizes are in diagram grid units. Input, output and constant blocks are 8 wide and 4
        /// high, with their single connection point at mid-height (y = 2).
        /// </summary>
        private const int InputOutputBlockWidth = 8;
        private const int InputOutputBlockHeight = 4;

        private const int LinkBlockWidth = 4;
        private const int LinkBlockHeight = 4;

        /// <summary>
        /// Function and composite blocks are 18 wide and at least 12 high. The title takes 3 rows,
        /// each connection row takes 4, and the enable input takes 2.
        /// </summary>
        private const int FunctionBlockMinHeight = 12;
        private const int FunctionBlockWidth = 18;

        private const int FunctionBlockTitleHeight = 3;
        private const int FunctionBlockConnectionSpacing = 4;

        private const int FunctionEnableInputHeight = 2;

        private const int Padding = 1;

        private bool flipped;

        private readonly Block block;

        private bool isSequenceNumberChanged;

        /// <summary>
        /// Holds, for each connector, how many of its points exist. Index checks and layout read
        /// this map, so every connector of the block must be a key here before UpdateGeometry runs.
        /// </summary>
        private readonly Dictionary<Connector, int> connectionCountMap = new Dictionary<Connector, int>();

        private readonly BasicCollection<ConnectionPoint> connectionPoints = new BasicCollection<ConnectionPoint>();

        private Position position = new Position();

        private readonly BasicCollection<PropertyInstantiation> properties = new BasicCollection<PropertyInstantiation>();

        /// <summary>
        /// Starts at 1. BlockDiagramSystem renumbers blocks across the whole diagram.
        /// </summary>
        private int sequenceNumber = 1;

        #endregion

        #region Properties

        /// <summary>
        /// Provides access to the block which this block represents.
        /// </summary>
        public Block Block
        {
            get { return block; }
        }

        /// <summary>
        /// Gets/Sets the position of the block in the block diagram.
        /// </summary>
        public Position Position
        {
            get { return position;}
            set
            {
                // Assigning a Position with the same X and Y is ignored, even if it is a different
                // object. The old object is kept and keeps its Changed subscription.
                if (position.X != value.X || position.Y != value.Y)
                {
                    position = value;
                    // Later edits to the assigned object arrive through its Changed event, which
                    // moves the connection points again.
                    position.Changed += OnPositionChanged;
                    // Connection points hold absolute positions, so they must be recomputed
                    // whenever the block moves.
                    UpdateConnectionPointPositions();
                    if (Moved != null)
                    {
                        Moved(this, position);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the width of the block, in units of the block diagram coordinate system.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Gets the height of the block, in units of the block diagram coordinate system.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Gets whether the underlying block has a sequence number (i.e. is a function block)
        /// </summary>
        public bool HasSequenceNumber { get { return block.HasSequenceNumber; } }
        
        /// <summary>
        /// Gets/Sets the sequence number of this block in the block diagram.
        /// </summary>
        public int SequenceNumber
        {
            get { return sequenceNumber; }
            set
            {
                // Only this block's number changes and SequenceNumberChanged is raised. Other
                // blocks are not reordered; ShuffleSequenceNumber does that.
                sequenceNumber = value;
                if (SequenceNumberChanged != null)
                {
                    SequenceNumberChanged(this, sequenceNumber);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the sequence number of this block has changed by the user.
        /// </summary>
        public bool IsSequenceNumberChanged
        {
            get { return isSequenceNumberChanged; }

            set
            {
                // Raises the diagram-wide AllSequenceNumberChanged. After a shuffle,
                // BlockDiagramSystem sets this on the last block only.
                isSequenceNumberChanged = value;
                if (AllSequenceNumberChanged != null)
                {
                    AllSequenceNumberChanged();
                }
            }
        }

        /// <summary>
        /// Gets/Sets whether the block is flipped (i.e. rotated 180 degrees).
        /// </summary>
        public bool IsFlipped
        {
            get { return flipped; }

            set
            {
                // Flipping moves connection points to the opposite edges, so relative and absolute
                // positions are both recomputed.
                flipped = value;
                UpdateGeometry();
            }
        }

        /// <summary>
        /// Gets the collection of connection points which have been instantiated on this block.
        /// </summary>
        public IReadCollection<ConnectionPoint> ConnectionPoints { get { return connectionPoints; } }

        /// <summary>
        /// Gets the collection of configurable properties associated with this block.
        /// </summary>
        public IReadCollection<PropertyInstantiation> Properties { get { return properties; } }

        /// <summary>
        /// Upper bound checked by ShuffleSequenceNumber. BlockDiagramSystem.UpdateSequenceNumbers
        /// sets it to the number of sequenced blocks.
        /// </summary>
        public int MaxSequenceNumber { get; set; } = 1;

        #endregion

        #region Construction

        /// <summary>
        /// Instantiates a new block with the specified block description and position.
        /// </summary>
        /// <param name="block">The block being instantiated.</param>
        /// <param name="position">The position of the block instantiation.</param>
        public BlockInstantiation(Block block, Position position)
        {
            this.block = block;
            // Copied, so later changes to the caller's object do not move this block.
            this.position = new Position(position);
            this.position.Changed += OnPositionChanged;

            // Create all the connection points.
            foreach (Connector connector in block.Connectors)
            {
                // Each connector starts with DefaultConnectionPoints points, indexed from 0.
                for (int i = 0; i < connector.DefaultConnectionPoints; i++)
                {
                    AddConnectionPoint(connector, i);
                }
                // Must be filled before UpdateGeometry runs, because the layout methods look up
                // counts through this map.
                connectionCountMap.Add(connector, connector.DefaultConnectionPoints);
            }

            // Create all property instantiations.
            foreach (Property property in block.Properties)
            {
                AddPropertyInstantiation(property);
            }

            // Attach event handles to monitor changes on the block configuration.
            block.Connectors.Added += OnConnectorAdded;
            block.Connectors.Removed += OnConnectorRemoved;
            block.Properties.Added += OnPropertyAdded;
            block.Properties.Removed += OnPropertyRemoved;

            // Runs last because it needs every connection point and count in place.
            UpdateGeometry();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Numbers outside 0..MaxSequenceNumber throw. Otherwise the request goes to
        /// RequestSequenceShuffle subscribers, and this block's number is not changed here. With no
        /// subscriber, nothing happens.
        /// </summary>
        public void ShuffleSequenceNumber(int newSequenceNumber)
        {
            if (newSequenceNumber < 0 || newSequenceNumber > MaxSequenceNumber)
            {
                throw new ApplicationException("Invalid sequence number");
            }
            if (RequestSequenceShuffle != null)
            {
                RequestSequenceShuffle(this, newSequenceNumber);
            }
        }

        /// <summary>
        /// Gets the number of connection points associated with the specified connector.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <returns>The number of connection points instantiated on the connector.</returns>
        public int GetConnectionPointCount(Connector connector)
        {
            if (!connectionCountMap.ContainsKey(connector))
            {
                throw new UnknownConnectorException();
            }
            return connectionCountMap[connector];
        }

        /// <summary>
        /// Gets an instantiated connection point on the specified connector.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="index">The index of the connection point within the connector.</param>
        /// <returns>The connection point with the specified index on the specified connector.</returns>
        /// <exception cref="UnknownConnectorException">The connector is invalid for this block.</exception>
        /// <exception cref="UnknownConnectionPointException">The connection point index in invalid.</exception>
        public ConnectionPoint GetConnectionPoint(Connector connector, int index)
        {
            if (!connectionCountMap.ContainsKey(connector))
            {
                throw new UnknownConnectorException();
            }

            // Valid indices run from 0 to count - 1 for the connector.
            if (index < 0 || index >= connectionCountMap[connector])
            {
                throw new UnknownConnectionPointException();
            }

            foreach (ConnectionPoint connectionPoint in connectionPoints)
            {
                if (connectionPoint.Connector == connector && connectionPoint.Index == index)
                {
                    return connectionPoint;
                }
            }

            // Returns null if no point with that connector and index is in the list.
            return null;
        }

        /// <summary>
        /// Sets the number of connection points instantiated on the specified connector.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="count">The number of connection points to instantiate.</param>
        /// <exception cref="UnknownConnectorException">The specified connector is not part of the instantiated block.</exception>
        /// <exception cref="InvalidConnectionPointCountException">The count is outside the permissible range for the specificed connector.</exception>
        public void SetConnectionPointCount(Connector connector, int count)
        {
            if (!connectionCountMap.ContainsKey(connector))
            {
                throw new UnknownConnectorException();
            }

            // Both bounds are inclusive.
            if (count < connector.MinConnectionPoints || count > connector.MaxConnectionPoints)
            {
                throw new InvalidConnectionPointCountException();
            }

            int currentConnectionPointCount = connectionCountMap[connector];

            // Growing appends indices from the old count upward. For example, going from 2 to 4
            // adds indices 2 and 3.
            for (int i = currentConnectionPointCount; i < count; i++)
            {
                AddConnectionPoint(connector, i);
            }

            // Shrinking removes the highest index first. Going from 4 to 2 removes 3 and then 2,
            // so the remaining indices stay contiguous from 0.
            for (int i = currentConnectionPointCount; i > count; i--)
            {
                RemoveConnectionPoint(connector, i - 1);
            }

            // Updated before UpdateGeometry, which reads the count through this map.
            connectionCountMap[connector] = count;

            UpdateGeometry();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the geometry of the block based on its type and configuraiton.
        /// </summary>
        private void UpdateGeometry()
        {
            // Function and composite blocks share one layout. Any other type value throws before
            // positions are updated.
            switch (block.Type)
            {
                case BlockType.Function:
                case BlockType.Composite:
                    UpdateFunctionBlockGeometry();
                    break;

                case BlockType.Input:
                case BlockType.Output:
                case BlockType.Constant:
                    UpdateInputOutputBlockGeometry();
                    break;

                case BlockType.LinkTo:
                case BlockType.LinkFrom:
                    UpdateLinkBlockGeometry();
                    break;

                default:
                    throw new ApplicationException("Unknown block type");
            }

            // The layout step sets relative positions only. Absolute positions follow, then
            // listeners are notified.
            UpdateConnectionPointPositions();
            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Updates the geometry of the link block instantiation.
        /// </summary>
        private void UpdateLinkBlockGeometry()
        {
            // Only point 0 of the first connector is placed. Any other points keep their previous
            // relative position.
            if (block.Connectors.Count > 0)
            {
                ConnectionPoint connectionPoint = GetConnectionPoint(block.Connectors[0], 0);

                int x = 0;

                // An input sits on the left edge and an output on the right, and flipping swaps
                // the sides. An unflipped output is at (4, 2); a flipped one is at (0, 2).
                if (connectionPoint.Direction == SignalDirection.Input)
                {
                    if (IsFlipped)
                    {
                        x = LinkBlockWidth;
                    }
                }
                else
                {
                    if (!IsFlipped)
                    {
                        x = LinkBlockWidth;
                    }
                }

                connectionPoint.RelativePosition = new Position(x, LinkBlockHeight / 2);
            }

            Width = LinkBlockWidth;
            Height = LinkBlockHeight;
        }

        /// <summary>
        /// Updates the geometry of the input/output/constant block instantiation.
        /// </summary>
        private void UpdateInputOutputBlockGeometry()
        {
            // Same rule on an 8-wide block. An unflipped output or a flipped input sits at (8, 2);
            // the other two cases sit at (0, 2).
            if (block.Connectors.Count > 0)
            {
                ConnectionPoint connectionPoint = GetConnectionPoint(block.Connectors[0], 0);

                int x = 0;

                if (connectionPoint.Direction == SignalDirection.Input)
                {
                    if (IsFlipped)
                    {
                        x = InputOutputBlockWidth;
                    }
                }
                else
                {
                    if (!IsFlipped)
                    {
                        x = InputOutputBlockWidth;
                    }
                }

                connectionPoint.RelativePosition = new Position(x, InputOutputBlockHeight / 2);
            }

            Width = InputOutputBlockWidth;
            Height = InputOutputBlockHeight;
        }

        /// <summary>
        /// Updates the geometry of the function block instantiation.
        /// </summary>
        private void UpdateFunctionBlockGeometry()
        {
            List<ConnectionPoint> inputConnections = new List<ConnectionPoint>();
            List<ConnectionPoint> outputConnections = new List<ConnectionPoint>();

            ConnectionPoint enableInput = null;

            foreach (Connector connector in block.Connectors)
            {
                // The enable input uses its point 0 only and does not count towards the height.
                if (connector.IsEnableInput)
                {
                    enableInput = GetConnectionPoint(connector, 0);
                }
                else
                {
                    for (int i = 0; i < GetConnectionPointCount(connector); i++)
                    {
                        if (connector.Direction == SignalDirection.Input)
                        {
                            inputConnections.Add(GetConnectionPoint(connector, i));
                        }
                        else
                        {
                            outputConnections.Add(GetConnectionPoint(connector, i));
                        }
                    }
                }
            }

            // Height follows the taller side. With 3 inputs and 1 output: 3 + 3*4 + 2 = 17, above
            // the minimum of 12, and anchor = (17 + 3) / 2 = 10. With 1 point: 3 + 4 + 2 = 9,
            // raised to 12, and anchor = 7.
            int connectionPointCount = Math.Max(inputConnections.Count, outputConnections.Count);
            int idealHeight = FunctionBlockTitleHeight + (connectionPointCount * FunctionBlockConnectionSpacing) + FunctionEnableInputHeight;
            int actualHeight = Math.Max(idealHeight, FunctionBlockMinHeight);
            int anchor = (actualHeight + 3) / 2;

            if (enableInput != null)
            {
                // The enable input is always at y = 2 on the input edge, above the centred inputs.
                enableInput.RelativePosition = new Position(flipped ? FunctionBlockWidth : 0, FunctionEnableInputHeight);
            }

            if (inputConnections.Count > 0)
            {
                // Points are centred on the anchor, 4 units apart. Three inputs with anchor 10
                // start at 10 - 2*4/2 = 6, giving 6, 10 and 14. Two inputs start at 10 - 4/2 = 8,
                // giving 8 and 12.
                int y = anchor - (inputConnections.Count - 1) * FunctionBlockConnectionSpacing / 2;
                foreach (ConnectionPoint connectionPoint in inputConnections)
                {
                    connectionPoint.RelativePosition = new Position(flipped ? FunctionBlockWidth : 0, y);
                    y += FunctionBlockConnectionSpacing;
                }
            }

            if (outputConnections.Count > 0)
            {
                int y = anchor - (outputConnections.Count - 1) * FunctionBlockConnectionSpacing / 2;
                foreach (ConnectionPoint connectionPoint in outputConnections)
                {
                    // Outputs use the edge opposite the inputs and follow the same centring.
                    connectionPoint.RelativePosition = new Position(flipped ? 0 : FunctionBlockWidth, y);
                    y += FunctionBlockConnectionSpacing;
                }
            }

            Width = FunctionBlockWidth;
            Height = actualHeight;
        }

        /// <summary>
        /// Updates the position of all connection points.
        /// </summary>
        private void UpdateConnectionPointPositions()
        {
            foreach (ConnectionPoint connectionPoint in connectionPoints)
            {
                // Absolute position = block position + relative position. For example, a block at
                // (20, 30) with a point at (18, 10) puts the point at (38, 40).
                connectionPoint.Position = new Position(position.X + connectionPoint.RelativePosition.X,
                                                        position.Y + connectionPoint.RelativePosition.Y);
                // The block's flip state is copied to every point.
                connectionPoint.IsFlipped = flipped;
            }
        }

        /// <summary>
        /// Event handler for addtion of a connector to the underlying block.
        /// Adds connection points corresponding to the newly added connector.
        /// </summary>
        /// <param name="connector">The connector that has been added.</param>
        private void OnConnectorAdded(Connector connector)
        {
            for (int i = 0; i < connector.DefaultConnectionPoints; i++)
            {
                AddConnectionPoint(connector, i);
            }

            // Dictionary.Add throws if this connector is already a key.
            connectionCountMap.Add(connector, connector.DefaultConnectionPoints);

            UpdateGeometry();
        }

        /// <summary>
        /// Event handler for removal of a connector from the underlying block.
        /// Removes connection points corresponding to the removed connector.
        /// </summary>
        /// <param name="connector">The connector that has been removed.</param>
        private void OnConnectorRemoved(Connector connector)
        {
            // Both the points and the count entry are removed before UpdateGeometry, so the layout
            // sees neither.
            RemoveAllConnectionPoints(connector);
            connectionCountMap.Remove(connector);

            UpdateGeometry();
        }

        /// <summary>
        /// Event handler for addition of a property to the underlying block.
        /// Creates a corresponding property instantiation, and allows its value to be monitored.
        /// </summary>
        /// <param name="property">The property which has been added.</param>
        private void OnPropertyAdded(Property property)
        {
            AddPropertyInstantiation(property);
        }

        /// <summary>
        /// Event handler for removal of a property from the underlying block.
        /// Removes the corresponding property instantiation and detachs any event handlers for value monitoring.
        /// </summary>
        /// <param name="property">The property which has been removed.</param>
        private void OnPropertyRemoved(Property property)
        {
            RemovePropertyInstantiation(property);
        }

        /// <summary>
        /// Event handler for changes in the block instantiation position.
        /// If the position has changed, update the position of all connection points, and
        /// propagate that notification to parent blocks which may monitor this block.
        /// </summary>
        /// <param name="position">The new position of the block.</param>
        private void OnPositionChanged(Position position)
        {
            // Fired by the Changed event of the Position object currently held, so connection
            // points follow in-place edits.
            UpdateConnectionPointPositions();

            if (Moved != null)
            {
                Moved(this, position);
            }
        }

        private void AddConnectionPoint(Connector connector, int index)
        {
            connectionPoints.Add(new ConnectionPoint(connector, index));
        }

        private void RemoveConnectionPoint(Connector connector, int index)
        {
            // Removes the first match only. It returns right after Remove, so enumeration does not
            // continue once the collection has changed.
            foreach (ConnectionPoint connectionPoint in connectionPoints)
            {
                if (connectionPoint.Connector == connector && connectionPoint.Index == index)
                {
                    connectionPoints.Remove(connectionPoint);
                    return;
                }
            }
        }

        private void RemoveAllConnectionPoints(Connector connector)
        {
            // Matches are gathered first and removed in a second pass, so the collection is not
            // changed while it is being enumerated.
            List<ConnectionPoint> connectionPointsForRemoval = new List<ConnectionPoint>();

            foreach (ConnectionPoint connectionPoint in connectionPoints)
            {
                if (connectionPoint.Connector == connector)
                {
                    connectionPointsForRemoval.Add(connectionPoint);
                }
            }

            foreach (ConnectionPoint connectionPoint in connectionPointsForRemoval)
            {
                connectionPoints.Remove(connectionPoint);
            }
        }

        /// <summary>
        /// Adds a property instantiation corresponding to the specified property, on this block instantiation.
        /// </summary>
        /// <param name="property">The property which is instantiated.</param>
        /// <exception cref="ApplicationException">The property type is unknown.</exception>
        private void AddPropertyInstantiation(Property property)
        {
            PropertyInstantiation propertyInstantiation;

            // The first matching type wins. An unknown type throws, and no instantiation is added.
            if (property is RealProperty)
            {
                propertyInstantiation = new RealPropertyInstantiation(property as RealProperty);
            }
            else if (property is StringProperty)
            {
                propertyInstantiation = new StringPropertyInstantiation(property as StringProperty);
            }
            else if (property is SelectionProperty)
            {
                propertyInstantiation = new SelectionPropertyInstantiation(property as SelectionProperty);
            }
            else if (property is TableProperty)
            {
                propertyInstantiation = new TablePropertyInstantiation(property as TableProperty);
            }
            else if (property is InterpolationProperty)
            {
                propertyInstantiation = new InterpolationPropertyInstantiation(property as InterpolationProperty);
            }
            else if (property is ReadModbusProperty)
            {
                propertyInstantiation = new ReadModbusPropertyInstantiation(property as ReadModbusProperty);
            }
            else if (property is WriteModbusProperty)
            {
                propertyInstantiation = new WriteModbusPropertyInstantiation(property as WriteModbusProperty);
            }
            else
            {
                throw new ApplicationException("Unknown property type");
            }

            properties.Add(propertyInstantiation);
            // Subscribed so value edits are forwarded as PropertyValueChanged.
            propertyInstantiation.ValueChanged += OnPropertyValueChanged;
        }

        /// <summary>
        /// Removes the property instantiation corresponding to the specified property.
        /// </summary>
        /// <param name="property">The property to be removed.</param>
        private void RemovePropertyInstantiation(Property property)
        {
            foreach (PropertyInstantiation propertyInstantiation in properties)
            {
                if (propertyInstantiation.Property == property)
                {
                    properties.Remove(propertyInstantiation);
                    // Detached so the removed instantiation no longer forwards value changes.
                    propertyInstantiation.ValueChanged -= OnPropertyValueChanged;
                    return;
                }
            }
        }

        /// <summary>
        /// Propagates value change events from properties to parent diagram(s).
        /// </summary>
        /// <param name="property">The property which has changed.</param>
        private void OnPropertyValueChanged(PropertyInstantiation property)
        {
            if (PropertyValueChanged != null)
            {
                PropertyValueChanged(this, property);
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Elrivia.Collections;
using Elrivia.Geometry;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
    /// <summary>
    /// Represent a plc block, including the display geometry scaling applied.
    /// One instance is present for  BlockInstantiation for each instance of a block on the layout.
    /// </summary>
    public class BlockView
    {
        #region Constructors and destructor
        /// <summary>
        /// Create a view for the given block instantiation.
        /// </summary>
        public BlockView(BlockInstantiation block, FindSourceDescriptionDelegate sourceDescriptionFinder)
        {
            // The finder may be null. In that case input and output blocks always show the
            // undefined text.
            this.Block = block;
            this.sourceDescriptionFinder = sourceDescriptionFinder;

            foreach (Connector connector in block.Block.Connectors)
            {
                // Only connectors whose point count can vary get a ConnectorView. Fixed-count
                // connectors have none.
                if (connector.MinConnectionPoints != connector.MaxConnectionPoints)
                {
                    ConnectorView connectorView = new ConnectorView(block, connector);
                    connectorView.Changed +=
                        new ConnectorView.ChangedEventHandler(OnConnectorViewChanged);
                    multiPointConnectorViews.Add(connectorView);
                }
            }

            foreach (ConnectionPoint connectionPoint in block.ConnectionPoints)
            {
                AddConnectionPointView(connectionPoint);
            }

            foreach (PropertyInstantiation property in block.Properties)
            {
                AddPropertyView(property);

                // If the property is the sign property, then store reference for quick access
                if (property.Property.Name == "Sign")
                {
                    signProperty = property as SelectionPropertyInstantiation;
                    if (signProperty != null)
                    {
                        signProperty.ValueChanged += OnSignPropertyValueChanged;
                    }
                }
            }

            // We must handle adding and removing of connection points and property notifications
            block.ConnectionPoints.Added +=
                new Elrivia.Collections.AddedEventHandler<ConnectionPoint>(OnConnectionPointAdded);
            block.ConnectionPoints.Removed +=
                new Elrivia.Collections.RemovedEventHandler<ConnectionPoint>(OnConnectionPointRemoved);
            block.Moved += new BlockInstantiation.MovedEventHandler(OnBlockMoved);
            block.ConfigurationChanged +=
                new BlockInstantiation.ConfigurationChangedEventHandler(OnConfigurationChanged);
            block.SequenceNumberChanged +=
                new BlockInstantiation.SequenceNumberChangedEventHandler(OnSequenceNumberChanged);
            block.AllSequenceNumberChanged +=
                new BlockInstantiation.AllSequenceNumberChangedEventHandler(OnAllSequenceNumberChanged);
            block.Block.NameChanged +=
                new Block.NameChangedEventHandler(OnNameChanged);

            // This runs after the property loop, so propertyViews already holds the block's
            // properties in model order.
            if ((Type == BlockType.Input) || (Type == BlockType.Output))
            {
                // Input and output blocks must carry exactly one property, which is the source.
                // Its view drives DescriptionChanged, and any other count throws during
                // construction.
                if (propertyViews.Count != 1)
                {
                    throw new System.ApplicationException("Unexpected number of properties");
                }
                propertyViews[0].ValueChanged +=
                    new PropertyView.ValueChangedEventHandler(OnInputOutputBlockSourceChanged);
            }
        }
        #endregion // Constructors and destructor

        #region Public properties
        /// <summary>
        /// Expose the model block instantiation.
        /// </summary>
        public BlockInstantiation Block { get; private set; }

        /// <summary>
        /// Views of the connection points of the block.
        /// </summary>
        public IReadCollection<ConnectionPointView> ConnectionPoints
        {
            get { return connectionPointViews; }
        }

        /// <summary>
        /// Views of the properties of the block.
        /// </summary>
        public IReadCollection<PropertyView> Properties
        {
            get { return propertyViews; }
        }

        /// <summary>
        /// Views of the connectors that allow a variable number of connection points.
        /// </summary>
        public IReadCollection<ConnectorView> MultiPointConnectors
        {
            get { return multiPointConnectorViews; }
        }

        /// <summary>
        /// Declaration of a scaling property used in the application.
        /// </summary>
        public static double Scaling { get; set; }

        /// <summary>
        /// Returns true if the name of the block can be changed, which is not the case for functions.
        /// </summary>
        public bool CanChangeName
        {
            get { return !(this.Block.Block.Type == BlockType.Function); }
        }

        /// <summary>
        /// Name of the block.
        /// </summary>
        public string Name
        {
            get { return this.Block.Block.Name; }
            set
            {
                // Function blocks are refused with an exception rather than the change being
                // silently ignored.
                if (!CanChangeName)
                {
                    throw new System.ApplicationException("Cannot change the name of a simple block");
                }
                this.Block.Block.Name = value;
            }
        }

        /// <summary>
        /// Type of the block.
        /// </summary>
        public BlockType Type
        {
            get { return this.Block.Block.Type; }
        }

        /// <summary>
        /// Display description of the block. Input and output blocks describe their source.
        /// </summary>
        public string Description
        {
            get
            {
                string description = "";
                if ((Type == BlockType.Input) || (Type == BlockType.Output))
                {
                    // For input and output blocks, reading the description throws unless there is
                    // exactly one connection point and at most two properties. The first property
                    // is the source, and the single connection point supplies the signal type.
                    if ((propertyViews.Count > 2) || (connectionPointViews.Count != 1))
                    {
                        throw new System.ApplicationException("Unexpected block configuration");
                    }
                    if (sourceDescriptionFinder != null)
                    {
                        SignalType signalType = connectionPointViews[0].SignalType;
                        SignalDirection direction = (Type == BlockType.Input) ? SignalDirection.Input : SignalDirection.Output;
                        description = sourceDescriptionFinder(direction, signalType, propertyViews[0].Value);
                    }
                    // Only an empty string from the finder, or having no finder, falls back to the
                    // undefined input or output text.
                    if (description != "")
                    {
                        return description;
                    }
                    switch (Type)
                    {
                        case BlockType.Input:
                            description = Strings.plcUndefinedInput;
                            break;

                        case BlockType.Output:
                            description = Strings.plcUndefinedOutput;
                            break;
                    }
                }
                else
                {
                    description = this.Block.Block.Description;
                }
                return description;
            }
        }

        /// <summary>
        /// Height of the block adjusted for the current scaling
        /// </summary>
        public double Height
        {
            // This is the model size times the static Scaling, which every block view shares. For
            // example, a height of 40 at Scaling 1.5 is 60. Scaling is 0 until it is assigned, so
            // before then every scaled size and position reads 0.
            get { return this.Block.Height * Scaling; }
        }

        /// <summary>
        /// Width of the block adjusted for the current scaling
        /// </summary>
        public double Width
        {
            get { return this.Block.Width * Scaling; }
        }

        /// <summary>
        /// Symbol of the block, taking flipping into account.
        /// </summary>
        public SymbolGeometry Symbol
        {
            get
            {
                if (!IsFlipped)
                {
                    return this.Block.Block.Symbol;
                }
                return this.Block.Block.FlippedSymbol;
            }
        }

        /// <summary>
        /// Returns true if the block has a sequence number.
        /// </summary>
        public bool HasSequenceNumber
        {
            get { return this.Block.Block.HasSequenceNumber; }
        }

        /// <summary>
        /// Sequence number of the block. Setting it shuffles the other sequence numbers.
        /// </summary>
        public int SequenceNumber
        {
            get { return this.Block.SequenceNumber; }
            // The value is not stored directly; ShuffleSequenceNumber decides the resulting
            // numbers.
            set { this.Block.ShuffleSequenceNumber(value); }
        }

        /// <summary>
        /// Maximum sequence number.
        /// </summary>
        public int MaxSequenceNumber
        {
            get { return this.Block.MaxSequenceNumber; }
            set { this.Block.MaxSequenceNumber = value; }
        }

        /// <summary>
        /// Returns true if the block has a sign property.
        /// </summary>
        public bool SupportsSign
        {
            get { return signProperty != null; }
        }

        /// <summary>
        /// Sign state of the block. Blocks without a sign property are signed.
        /// </summary>
        public SignState Sign
        {
            get
            {
                if (signProperty != null)
                {
                    // Only the first possible value counts as signed. Every other selection value
                    // reads as unsigned.
                    if (signProperty.Value != signProperty.PossibleValues[0])
                    {
                        return SignState.Unsigned;
                    }
                    return SignState.Signed;
                }
                // Blocks with no selection property named "Sign" are always reported as signed and
                // never raise SignChanged.
                return SignState.Signed;
            }
        }

        /// <summary>
        /// Returns true if the block has an enable input.
        /// </summary>
        public bool HasEnableInput
        {
            get { return this.Block.Block.HasEnableInput; }
        }

        /// <summary>
        /// Set when the block is displayed flipped.
        /// </summary>
        public bool IsFlipped
        {
            get { return this.Block.IsFlipped; }
            set { this.Block.IsFlipped = value; }
        }

        /// <summary>
        /// Position of the top left corner of the block, adjusted for the current scaling.
        /// </summary>
        public Point Position
        {
            get { return new Point(this.Block.Position.X * Scaling, this.Block.Position.Y * Scaling); }
            // The screen point is divided by the shared Scaling and truncated toward zero into
            // whole model units, so a small drag can be lost. With Scaling 1.5, a screen X of 151
            // gives 100.67 and stores 100, which then reads back as 150.
            set { this.Block.Position = new Position((int)(value.X / Scaling), (int)(value.Y / Scaling)); }
        }

        /// <summary>
        /// Selection state of the block.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Assigning the current value returns here, so SelectionStateChanged fires only on
                // a real change.
                if (value == isSelected)
                {
                    return;
                }
                isSelected = value;
                if (SelectionStateChanged != null)
                {
                    SelectionStateChanged(this, isSelected);
                }
            }
        }

        /// <summary>
        /// Returns true if the block reads or saves user parameters.
        /// </summary>
        public bool IsUserParameterBlock
        {
            get
            {
                SimpleBlock simpleBlock = this.Block.Block as SimpleBlock;
                // Only simple blocks can match, by their identifier against the two constants. No
                // other block kind ever counts as a user parameter block.
                return (simpleBlock != null) &&
                    ((simpleBlock.Id == UserParameterReadBlockId) || (simpleBlock.Id == UserParameterSaveBlockId));
            }
        }

        /// <summary>
        /// Manager of the link labels used on the layout.
        /// </summary>
        public LinkLabelManager LinkLabelManager { get; set; }

        /// <summary>
        /// Manager of the user parameters.
        /// </summary>
        public UserParameterManager UserParameterManager { get; set; }

        /// <summary>
        /// Set when the simulation is running.
        /// </summary>
        public bool IsSimulationRunning
        {
            get { return isSimulationRunning; }
            set
            {
                // This is propagated and raised on every assignment, including repeats of the
                // current value. Only the connection point views present at this moment take the
                // new state.
                isSimulationRunning = value;
                foreach (ConnectionPointView connectionPointView in connectionPointViews)
                {
                    connectionPointView.IsSimulationRunning = isSimulationRunning;
                }
                if (SimulationStateChanged != null)
                {
                    SimulationStateChanged(this, isSimulationRunning);
                }
            }
        }

        /// <summary>
        /// Set when compilation found an error in this block.
        /// </summary>
        public bool HasCompilationError
        {
            get { return hasCompilationError; }
            set
            {
                hasCompilationError = value;
                if (ErrorStateChanged != null)
                {
                    // This is raised on every assignment, even when the value is unchanged. It
                    // carries IsShowingError rather than the flag, so it reports false whenever
                    // errors are hidden.
                    ErrorStateChanged(this, IsShowingError);
                }
            }
        }

        /// <summary>
        /// Returns true if the block should be displayed with an error.
        /// </summary>
        public bool IsShowingError
        {
            get
            {
                // While errors are hidden, nothing reports an error, not even a compilation error.
                if (!showErrors)
                {
                    return false;
                }
                if (HasCompilationError)
                {
                    return true;
                }
                switch (Type)
                {
                    case BlockType.Input:
                    case BlockType.Output:
                        // An input or output block is in error while its source property is empty.
                        return Properties[0].Value == "";

                    case BlockType.LinkFrom:
                        {
                            string label = Properties[0].Value;
                            if (label == "")
                            {
                                return true;
                            }
                            SignalType signalType = ConnectionPoints[0].SignalType;
                            // A link-from block is in error when no link-to block uses the same
                            // label with the same signal type. LinkLabelManager must be assigned
                            // before this is read for a link block with a non-empty label.
                            return !this.LinkLabelManager.IsLinkToLabelUsed(label, signalType);
                        }

                    case BlockType.LinkTo:
                        {
                            string label = Properties[0].Value;
                            if (label == "")
                            {
                                return true;
                            }
                            SignalType signalType = ConnectionPoints[0].SignalType;
                            // This mirrors the link-from rule: the label needs a matching
                            // link-from block of the same signal type.
                            return !this.LinkLabelManager.IsLinkFromLabelUsed(label, signalType);
                        }

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Set when errors should be shown.
        /// </summary>
        public bool ShowErrors
        {
            get { return showErrors; }
            set
            {
                showErrors = value;
                foreach (ConnectionPointView connectionPointView in ConnectionPoints)
                {
                    // Connection point views are updated before listeners are told, so a listener
                    // already sees them in the new state.
                    connectionPointView.ShowError = showErrors;
                }
                if (ErrorStateChanged != null)
                {
                    ErrorStateChanged(this, IsShowingError);
                }
            }
        }

        /// <summary>
        /// Set when the block has been found and should be highlighted.
        /// </summary>
        public bool ShowFound
        {
            get { return showFound; }
            set
            {
                showFound = value;
                if (FoundStateChanged != null)
                {
                    FoundStateChanged(this, showFound);
                }
            }
        }
        #endregion // Public properties

        #region Public events
        /// <summary>
        /// The error state has changed
        /// </summary>
        public delegate void ErrorStateChangedEventHandler(BlockView blockView, bool isShowingError);
        public event ErrorStateChangedEventHandler ErrorStateChanged;

        /// <summary>
        /// The block has been found (and should be highlighted) or hidden
        /// </summary>
        public delegate void FoundStateChangedEventHandler(BlockView blockView, bool isShowingFound);
        public event FoundStateChangedEventHandler FoundStateChanged;

        /// <summary>
        /// The user has requested the other occurences of this block to be found
        /// </summary>
        public delegate void RequestFindBlocksEventHandler(BlockView blockView);
        public event RequestFindBlocksEventHandler RequestFindBlocks;

        /// <summary>
        /// The user has requested the other occurences of this block to be hidden from sight.
        /// </summary>
        public delegate void RequestHideFoundBlocksEventHandler(BlockView blockView);
        public event RequestHideFoundBlocksEventHandler RequestHideFoundBlocks;

        /// <summary>
        /// Event raised when the name of the block is change.
        /// This does not apply to simple blocks.
        /// </summary>
        public delegate void NameChangedEventHandler(BlockView block, string name);
        public event NameChangedEventHandler NameChanged;

        /// <summary>
        /// Event raised when the configuration of the block has changed
        /// </summary>
        public delegate void ConfigurationChangedEventHandler(BlockView block);
        public event ConfigurationChangedEventHandler ConfigurationChanged;

        /// <summary>
        /// Event raised when the sequence number of the block is changed.
        /// </summary>
        public delegate void SequenceNumberChangedEventHandler(BlockView block, int sequenceNumber);
        public event SequenceNumberChangedEventHandler SequenceNumberChanged;

        /// <summary>
        /// Event raised when the sign of the block changes
        /// </summary>
        public delegate void SignChangedEventHandler(BlockView block, SignState sign);
        public event SignChangedEventHandler SignChanged;

        /// <summary>
        /// Event raised when a  user configruable property changes. 
        /// </summary>
        public delegate void PropertyValueChangedEventHandler(BlockView block, PropertyView property);
        public event PropertyValueChangedEventHandler PropertyValueChanged;

        /// <summary>
        /// Event raised when this block is double clicked
        /// </summary>
        public delegate void MouseDoubleClickedEventHandler(BlockView blockView);
        public event MouseDoubleClickedEventHandler MouseDoubleClicked;

        /// <summary>
        /// Double click handler signature for the sequence number.
        /// </summary>
        public delegate void SequenceMouseDoubleClickedEventHandler(BlockView blockView);

        /// <summary>
        /// Event raised when the left mouse button for this block is raised,
        /// including the position of the mouse.
        /// </summary>
        public delegate void MouseLeftButtonPressedEventHandler(BlockView blockView, Point clickPosition);
        public event MouseLeftButtonPressedEventHandler MouseLeftButtonPressed;

        /// <summary>
        /// EVent raised when the left mouse button for this block is released,
        /// including the position of the mouse.
        /// </summary>
        public delegate void MouseLeftButtonReleasedEventHandler(BlockView blockView, Point clickPosition);
        public event MouseLeftButtonReleasedEventHandler MouseLeftButtonReleased;

        /// <summary>
        /// Event raised when the selection state change.
        /// This is not the same as IsFocussed, which is the focussed displayed state.
        /// IsSelcted is true when the block should be selected when click release occurss.
        /// Multiple block can be selected at once to allow multiple blocks movement.
        /// </summary>
        public delegate void SelectionStateChangedEventHandler(BlockView blockView, bool isSelected);
        public event SelectionStateChangedEventHandler SelectionStateChanged;

        /// <summary>
        /// Event raised when the left mouse button for this block is raised,
        /// including the position of the mouse.
        /// </summary>
        public delegate void ConnectionMouseLeftButtonPressedEventHandler(BlockView blockView, ConnectionPointView connectionPointView);
        public event ConnectionMouseLeftButtonPressedEventHandler ConnectionMouseLeftButtonPressed;

        /// <summary>
        /// EVent raised when the left mouse button for this block is released,
        /// including the position of the mouse.
        /// </summary>
        public delegate void ConnectionMouseLeftButtonReleasedEventHandler(BlockView blockView, ConnectionPointView connectionPointView);
        public event ConnectionMouseLeftButtonReleasedEventHandler ConnectionMouseLeftButtonReleased;

        /// <summary>
        /// Event raised when the instantiation is moved.
        /// </summary>
        public delegate void MovedEventHandler(BlockView blockView, Point position);
        public event MovedEventHandler Moved;

        /// <summary>
        /// Event raised when the display description of the block changes.
        /// </summary>
        public delegate void DescriptionChangedEventHandler(BlockView block, string description);
        public event DescriptionChangedEventHandler DescriptionChanged;

        /// <summary>
        /// Event raised when something about the block changes, including nested changes in the 
        /// block and the position and size of the block.
        /// </summary>
        public delegate void ChangedEventHandler();
        public event ChangedEventHandler Changed;

        /// <summary>
        /// Event raised when any sequence number changes
        /// </summary>
        public delegate void SequenceChangedEventHandler();
        public event SequenceChangedEventHandler SequenceChanged;

        /// <summary>
        /// Event raised when the simulation active state change.
        /// </summary>
        public delegate void SimulationStateChangedEventHandler(BlockView blockView, bool isRunning);
        public event SimulationStateChangedEventHandler SimulationStateChanged;

        
        /// <summary>
        /// Event raised when the user requests the block this instance should be 
        /// in front of all other blocks because something is being moved over it.
        /// The view (ultimately listening to this event) can simply do view.BringToFront();
        /// To move this block to the front of other blocks in the canvas.
        /// </summary>
        public delegate void RequestBringToFrontEventHandler(BlockView blockView);
        public event RequestBringToFrontEventHandler RequestBringToFront;
        #endregion // Public events

        #region Public methods
        /// <summary>
        /// Bring this blcok to the front of all other blocks. 
        /// This occurs when a block is moved over another.
        /// </summary>
        public void BringToFront()
        {
            if (RequestBringToFront != null)
            {
                RequestBringToFront(this);
            }
        }

        /// <summary>
        /// Notification of a recived message indicating a double click.
        /// </summary>
        public void NotifyMouseDoubleClick()
        {
            if (MouseDoubleClicked != null)
            {
                MouseDoubleClicked(this);
            }
        }

        /// <summary>
        /// Notification of a recived message indicating a left mouse button
        /// press, including the
        /// position of the mouse at the time.
        /// </summary>
        public void NotifyLeftMouseButtonPressed(Point clickPosition)
        {
            if (MouseLeftButtonPressed != null)
            {
                MouseLeftButtonPressed(this, clickPosition);
            }
        }

        /// <summary>
        /// Notification of a recived message indicating a left mouse button
        /// release, including the
        /// position of the mouse at the time.
        /// </summary>
        public void NotifyLeftMouseButtonReleased(Point clickPosition)
        {
            if (MouseLeftButtonReleased != null)
            {
                MouseLeftButtonReleased(this, clickPosition);
            }
        }

        /// <summary>
        /// Caled to findout what other occurences of this block (if any) represent the same block definition
        /// </summary>
        public void FindBlocks()
        {
            if (RequestFindBlocks != null)
            {
                RequestFindBlocks(this);
            }
        }

        /// <summary>
        /// Callled to ask for any found blocks to be hidden from sight because the
        /// info bubble is no longer showing.
        /// </summary>
        public void HideFoundBlocks()
        {
            if (RequestHideFoundBlocks != null)
            {
                RequestHideFoundBlocks(this);
            }
        }

        /// <summary>
        /// Called when another block view needs to decide it this block view is similar.
        /// </summary>
        public bool IsBlockSimilar(BlockView blockView)
        {
            // The argument's type picks the case. A function matches only a function of the same
            // name. A link-from or link-to block matches any link block of either direction that
            // has the same label.
            switch (blockView.Type)
            {
                case BlockType.Function:
                    if (this.Type == BlockType.Function)
                    {
                        if (blockView.Block.Block.Name == this.Block.Block.Name)
                        {
                            // Functions must have same name,
                            return true;
                        }
                    }
                    break;

                case BlockType.LinkFrom:
                case BlockType.LinkTo:
                    if ((this.Type == BlockType.LinkTo) || (this.Type == BlockType.LinkFrom))
                    {
                        // Links must have the same label
                        if (blockView.Properties.Count > 0)
                        {
                            if (this.Properties.Count > 0)
                            {
                                StringPropertyView otherLabel = blockView.Properties[0] as StringPropertyView;
                                StringPropertyView thisLabel = this.Properties[0] as StringPropertyView;
                                // Labels are compared with ordinal string equality, so case
                                // matters. A first property that is not a StringPropertyView
                                // counts as a null label, and two null labels compare equal.
                                if (((otherLabel != null) ? otherLabel.Value : null) ==
                                    ((thisLabel != null) ? thisLabel.Value : null))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    break;
            }
            return false;
        }
        #endregion // Public methods

        #region Private event handlers
        /// <summary>
        /// Event handler for the block name change event
        /// </summary>
        private void OnNameChanged(Block block, string name)
        {
            if (NameChanged != null)
            {
                NameChanged(this, name);
            }
        }

        /// <summary>
        /// Event handler for the block moved event.
        /// </summary>
        private void OnBlockMoved(BlockInstantiation block, Position position)
        {
            if (Moved != null)
            {
                // The model position passed in is not forwarded. Listeners get the scaled screen
                // position instead.
                Moved(this, this.Position);
            }
        }

        /// <summary>
        /// Event handler for the block configuration  changed event.
        /// </summary>
        private void OnConfigurationChanged(BlockInstantiation block)
        {
            if (this.ConfigurationChanged != null)
            {
                this.ConfigurationChanged(this);
            }
        }

        /// <summary>
        /// Event handler for the block sequence number changed event.
        /// </summary>
        private void OnSequenceNumberChanged(BlockInstantiation block, int sequenceNumber)
        {
            if (SequenceNumberChanged != null)
            {
                SequenceNumberChanged(this, sequenceNumber);
            }
        }

        /// <summary>
        /// Event handler for the all sequence numbers changed event.
        /// </summary>
        private void OnAllSequenceNumberChanged()
        {
            if (SequenceChanged != null)
            {
                SequenceChanged();
            }
        }

        /// <summary>
        /// Event handler for the sign property value changed event.
        /// </summary>
        private void OnSignPropertyValueChanged(PropertyInstantiation property)
        {
            if (SignChanged != null)
            {
                SignChanged(this, Sign);
            }
        }
        #endregion  // Private event handlers

        #region Connection point management

        /// <summary>
        /// Event handler for the connection added 
        /// </summary>
        private void OnConnectionPointAdded(ConnectionPoint connectionPoint)
        {
            AddConnectionPointView(connectionPoint);
        }

        /// <summary>
        /// Event handler for the connection removed
        /// </summary>
        private void OnConnectionPointRemoved(ConnectionPoint connectionPoint)
        {
            RemoveConnectionPointView(connectionPoint);
        }

        /// <summary>
        /// Event handler for the mouse left button pressed event on a connector
        /// </summary>
        private void OnConnectionMouseLeftButtonPressed(ConnectionPointView connectionPointView)
        {
            if (ConnectionMouseLeftButtonPressed != null)
            {
                ConnectionMouseLeftButtonPressed(this, connectionPointView);
            }
        }

        /// <summary>
        /// Event handler forthe mouse left button released event on a connector.
        /// </summary>
        private void OnConnectionMouseLeftButtonReleased(ConnectionPointView connectionPointView)
        {
            if (ConnectionMouseLeftButtonReleased != null)
            {
                ConnectionMouseLeftButtonReleased(this, connectionPointView);
            }
        }

        /// <summary>
        /// Create a connection point view for the given model and add it to the connection point views list.
        /// Doesn't affect the model list since this adds to the view list only.
        /// </summary>
        private void AddConnectionPointView(ConnectionPoint connectionPoint)
        {
            ConnectionPointView connectionPointView = new ConnectionPointView(connectionPoint);
            connectionPointViews.Add(connectionPointView);
            connectionPointView.MouseLeftButtonPressed += OnConnectionMouseLeftButtonPressed;
            connectionPointView.MouseLeftButtonReleased += OnConnectionMouseLeftButtonReleased;
            // This is subscribed once per connection point, so a connector with several points
            // runs the rename handling once for each of them.
            connectionPoint.Connector.NameChanged += OnConnectorNameChanged;
            connectionPoint.UnconnectedStateChanged += OnUnconnectedStateChanged;
        }

        /// <summary>
        /// Remove the connection point view for the given connection point model.
        /// </summary>
        private void RemoveConnectionPointView(ConnectionPoint connectionPoint)
        {
            // No remove from ICollection feature, so do it the hard way.
            foreach (ConnectionPointView connectionPointView in connectionPointViews)
            {
                if (connectionPointView.ConnectionPoint == connectionPoint)
                {
                    // The loop stops right after the removal, so it never continues over the
                    // changed collection. Only the first view for the point is removed.
                    connectionPointViews.Remove(connectionPointView);
                    break;
                }
            }
        }
        #endregion //Connection point management

        #region Property point management
        /// <summary>
        /// All property instantiations for all blocks are monitored and collected into a neat list of views.
        /// </summary>
        private void AddPropertyView(PropertyInstantiation property)
        {
            PropertyView propertyView;
            // The first matching type wins, so a type must be tested before any type it derives
            // from. An unhandled property type throws and stops construction of the block view.
            if (property is ReadModbusPropertyInstantiation)
            {
                propertyView = new ReadModbusPropertyView(property as ReadModbusPropertyInstantiation);
            }
            else if (property is WriteModbusPropertyInstantiation)
            {
                propertyView = new WriteModbusPropertyView(property as WriteModbusPropertyInstantiation);
            }
            else if (property is RealPropertyInstantiation)
            {
                propertyView = new RealPropertyView(property as RealPropertyInstantiation);
            }
            else if (property is StringPropertyInstantiation)
            {
                propertyView = new StringPropertyView(property as StringPropertyInstantiation);
            }
            else if (property is SelectionPropertyInstantiation)
            {
                propertyView = new SelectionPropertyView(property as SelectionPropertyInstantiation);
            }
            else if (property is TablePropertyInstantiation)
            {
                propertyView = new TablePropertyView(property as TablePropertyInstantiation);
            }
            else if (property is InterpolationPropertyInstantiation)
            {
                propertyView = new InterpolationPropertyView(property as InterpolationPropertyInstantiation);
            }
            else
            {
                throw new ApplicationException("Unknown property type");
            }
            propertyViews.Add(propertyView);
            // Views are appended in model order, so index 0 is always the block's first property.
            propertyView.ValueChanged += OnPropertyValueChanged;
        }

        /// <summary>
        /// Raised a property changed event for listners, including
        /// the changed property view.
        /// </summary>
        private void OnPropertyValueChanged(PropertyView propertyView)
        {
            if (PropertyValueChanged != null)
            {
                // Listeners get the property-specific event before the general Changed event.
                PropertyValueChanged(this, propertyView);
            }
            if (Changed != null)
            {
                Changed();
            }
        }
        #endregion //Property point management

        #region Descriptions and naming

        /// <summary>
        /// Called when one of these connectors name changes.
        /// </summary>
        private void OnConnectorNameChanged(Connector connector, string name)
        {
            // A connector rename counts both as a configuration change and as a general change.
            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this);
            }
            if (Changed != null)
            {
                Changed();
            }
        }

        /// <summary>
        /// Called when one of the blocks connectors changes.
        /// </summary>
        private void OnConnectorViewChanged()
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        /// <summary>
        /// Some function block connections are allowed to be intentionally unconnected.
        /// So they don't show up as users problems at seiches with compilation or unconnected
        /// displays. When something like this changes, we need to notify the whole world
        /// that something in this instantiation has chnaged.
        /// </summary>
        private void OnUnconnectedStateChanged(ConnectionPoint connectionPoint, bool isIntentionallyUnconnected)
        {
            // The new state is not forwarded. Listeners only learn that something in the block
            // changed.
            if (Changed != null)
            {
                Changed();
            }
        }

        /// <summary>
        /// Called when the intput output property of the block changes so we can change the 
        /// decription while noone is looking.
        /// </summary>
        private void OnInputOutputBlockSourceChanged(PropertyView view)
        {
            if (DescriptionChanged != null)
            {
                // The description is recomputed when the event is raised, so it reflects the new
                // source value. It can throw for an unexpected configuration, just as the getter
                // does.
                DescriptionChanged(this, Description);
            }
        }
        #endregion // Descriptions and naming

        #region Private constants and local data
        /// <summary>
        /// Identifiers of the simple blocks that read and save user parameters.
        /// </summary>
        private const int UserParameterReadBlockId = 3;
        private const int UserParameterSaveBlockId = 2;

        private readonly SelectionPropertyInstantiation signProperty;
        private readonly FindSourceDescriptionDelegate sourceDescriptionFinder;
        private bool hasCompilationError;
        private bool isSelected;
        private bool isSimulationRunning;
        private bool showErrors;
        private bool showFound;
        private readonly BasicCollection<ConnectionPointView> connectionPointViews = new BasicCollection<ConnectionPointView>();
        private readonly BasicCollection<ConnectorView> multiPointConnectorViews = new BasicCollection<ConnectorView>();
        private readonly BasicCollection<PropertyView> propertyViews = new BasicCollection<PropertyView>();
        #endregion // Private constants and local data
    }
}

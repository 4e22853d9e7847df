/*
 * Presents a CompositeBlock as an editable diagram: it keeps one view object for each sub-block,
 * net, internal connector and comment box. Views are built in the constructor and whenever the
 * model collections report an addition, and dropped on removal. Each composite sub-block also gets
 * a nested diagram of the same kind. Mouse and keyboard input arrives through the Notify methods
 * and the per-view handlers, which route it to four managers (selection, move, net, connection)
 * that share this diagram and are chosen by their Status values. Zoom, paper size, simulation
 * state, error display and block search live here and are reported through events, while the
 * static Scaling value converts screen points to model positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Elrivia.Collections;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Key = System.Windows.Input.Key;

namespace Elrivia.Plc
{
    /// <summary>
    /// The diagram owns the view lists and the four interaction managers. It forwards change
    /// notifications from views, managers and the model to its own events. Nested diagrams for
    /// composite sub-blocks are held in subDiagrams, and some of their events are re-raised here so
    /// that a listener on the outer diagram also hears about inner ones.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class BlockDiagramView
    {
        /// <summary>
        /// Signatures for the events declared below. Handlers that carry a BlockDiagramView receive
        /// the diagram raising the event, except FoundBlockStatusChanged, which is forwarded with
        /// the nested diagram that reported it.
        /// </summary>
        public delegate void BlockCompositionChangedEventHandler();
        public delegate void BlockOrderChangedEventHandler();
        public delegate void ChangedEventHandler();
        public delegate void ErrorStatusChangedEventHandler(BlockDiagramView diagram, bool containsErrors);
        public delegate void FoundBlockStatusChangedEventHandler(BlockDiagramView diagram, bool containsFoundBlocks);
        public delegate void NameChangedEventHandler(BlockDiagramView blockDiagram, string name);
        public delegate void PaperChangedEventHandler(BlockDiagramView blockDiagram);
        public delegate void RequestDiagramChangeEventHandler(CompositeBlock compositeBlock);
        public delegate void RequestFindBlocksEventHandler(BlockView blockView);
        public delegate void RequestHideFoundBlocksEventHandler(BlockView blockView);
        public delegate void RequestPanEventHandler(double distanceX, double distanceY);
        public delegate void SequenceChangedEventHandler();
        public delegate void SimulationStateChangedEventHandler(BlockDiagramView diagramView, bool isRunning);
        public delegate void SubDiagramViewAddedEventHandler(BlockDiagramView diagramView, BlockDiagramView subDiagramView);
        public delegate void SubDiagramViewRemovedEventHandler(BlockDiagramView diagramView, BlockDiagramView subDiagramView);
        public delegate void ZoomChangedEventHandler(BlockDiagramView blockDiagram);
        /// <summary>
        /// Zoom stays between 0.3 and 2. Each zoom step divides or multiplies by 0.9, so from 1 it
        /// takes 7 steps in (1.11, 1.23, 1.37, 1.52, 1.69, 1.88, 2.09 clamped to 2) and 12 steps
        /// out to reach the limits.
        /// </summary>
        private const double MinZoomFactor = 0.3;
        private const double MaxZoomFactor = 2;
        private const double ZoomScale = 0.9;
        /// <summary>
        /// Paper dimensions are given in millimetres and multiplied by this factor. An A4 portrait
        /// sheet of 210 by 297 becomes 840 by 1188 diagram units.
        /// </summary>
        private const double PaperScale = 4;
        private const double PaperMargin = 20;
        /// <summary>
        /// Distance each arrow key moves the current selection, in the same coordinates
        /// MoveManager.MoveOnce receives.
        /// </summary>
        private const double KeyboardMoveDistance = 5;
        /// <summary>
        /// The view lists mirror the model collections of CompositeBlock. Each entry is added by a
        /// Create method and removed by the matching Remove method when the model raises Added or
        /// Removed.
        /// </summary>
        private readonly BasicCollection<BlockView> blockViews = new BasicCollection<BlockView>();
        private readonly BasicCollection<CommentBoxView> commentBoxViews = new BasicCollection<CommentBoxView>();
        private readonly BasicCollection<InternalConnectorView> internalConnectorViews = new BasicCollection<InternalConnectorView>();
        private readonly BasicCollection<NetView> netViews = new BasicCollection<NetView>();
        /// <summary>
        /// One nested diagram for each sub-block whose Block is a CompositeBlock, matched back to
        /// its block through its CompositeBlock property when that block is removed.
        /// </summary>
        private readonly BasicCollection<BlockDiagramView> subDiagrams = new BasicCollection<BlockDiagramView>();
        private readonly FindSimpleBlockDelegate simpleBlockFinder;
        private readonly FindSourceDescriptionDelegate sourceDescriptionFinder;
        private bool containsFoundBlocks;
        private bool isShowingError;
        private bool isSimulationRunning;
        private LinkLabelManager linkLabelManager = new LinkLabelManager();
        /// <summary>
        /// Set by NotifyMouseEntered and NotifyMouseLeft. Together with mousePosition, it decides
        /// whether a paste lands under the cursor or where SelectionManager places it by default.
        /// </summary>
        private bool mouseInDiagram;
        private Point mousePosition;
        /// <summary>
        /// Set by the preview press handler and cleared by every element press or double-click
        /// handler. It is still true in NotifyLeftMouseButtonPressed only when no block, connector,
        /// net or comment box took the press.
        /// </summary>
        private bool mousePressedOnBlankArea;
        /// <summary>
        /// Set by a double-click on a net and reset on the next press. On release it chooses
        /// between selecting the whole net and selecting only the clicked line segment.
        /// </summary>
        private bool netDoubleClicked;
        private bool showErrors;
        private UserParameterManager userParameterManager = new UserParameterManager();
        private double zoomFactor = 1;
        /// <summary>
        /// Static, so one value is shared by every diagram in the process.
        /// </summary>
        private static double scaling;

        /// <summary>
        /// Builds views for everything already in the block before creating the managers, so the
        /// managers start with complete view lists. It then subscribes to the model's collection
        /// and property events so later additions and removals keep the views in step.
        /// </summary>
        public BlockDiagramView(CompositeBlock compositeBlock, DiagramType diagramType, FindSimpleBlockDelegate simpleBlockFinder, FindSourceDescriptionDelegate sourceDescriptionFinder)
        {
            this.CompositeBlock = compositeBlock;
            this.simpleBlockFinder = simpleBlockFinder;
            this.DiagramType = diagramType;
            this.sourceDescriptionFinder = sourceDescriptionFinder;
            TitleBlockView = new TitleBlockView(this);
            foreach (BlockInstantiation block in compositeBlock.SubBlocks)
            {
                CreateBlockView(block);
            }
            foreach (Net net in compositeBlock.Nets)
            {
                CreateNetView(net);
            }
            foreach (InternalConnector connector in compositeBlock.InternalConnectors)
            {
                CreateInternalConnectorView(connector);
            }
            foreach (CommentBox commentBox in compositeBlock.CommentBoxes)
            {
                CreateCommentBoxView(commentBox);
            }
            // Paper size must be known before the managers are created. For a PaperSize outside
            // the four A-sizes, PaperWidth and PaperHeight stay at 0.
            CalculatePaperSize();
            ConnectionManager = new ConnectionManager(this);
            MoveManager = new MoveManager(this);
            NetManager = new NetManager(this);
            SelectionManager = new SelectionManager(this, simpleBlockFinder);
            // Any manager change is reported as a general Changed. A selection change is also
            // reported as BlockCompositionChanged, because delete, cut and paste go through
            // SelectionManager.
            ConnectionManager.Changed += OnChanged;
            MoveManager.Changed += OnChanged;
            NetManager.Changed += OnChanged;
            SelectionManager.Changed += OnChanged;
            SelectionManager.Changed += OnBlockCompositionChanged;
            // These subscriptions are what keep blockViews, netViews, internalConnectorViews and
            // commentBoxViews in step with the model after construction.
            compositeBlock.SubBlocks.Added += OnSubBlockAdded;
            compositeBlock.SubBlocks.Removed += OnSubBlockRemoved;
            compositeBlock.Nets.Added += OnNetsAdded;
            compositeBlock.Nets.Removed += OnNetsRemoved;
            compositeBlock.InternalConnectors.Added += OnInternalConnectorAdded;
            compositeBlock.InternalConnectors.Removed += OnInternalConnectorRemoved;
            compositeBlock.CommentBoxes.Added += OnCommentBoxAdded;
            compositeBlock.CommentBoxes.Removed += OnCommentBoxRemoved;
            compositeBlock.NameChanged += OnNameChanged;
            compositeBlock.DescriptionChanged += OnDescriptionChanged;
            compositeBlock.PaperChanged += OnPaperChanged;
        }

        public CompositeBlock CompositeBlock { get; private set; }
        public TitleBlockView TitleBlockView { get; private set; }
        public IReadCollection<BlockView> BlockViews { get { return blockViews; } }
        public IReadCollection<InternalConnectorView> InternalConnectorViews { get { return internalConnectorViews; } }
        public IReadCollection<NetView> NetViews { get { return netViews; } }
        public IReadCollection<BlockDiagramView> SubDiagrams { get { return subDiagrams; } }
        public IReadCollection<CommentBoxView> CommentBoxViews { get { return commentBoxViews; } }
        public string Name { get { return CompositeBlock.Name; } set { CompositeBlock.Name = value; } }
        public DiagramType DiagramType { get; set; }
        /// <summary>
        /// Acts only on a real change: it cancels any selection, pushes the new state to every net,
        /// block and internal connector view (comment boxes are left alone), then raises
        /// SimulationStateChanged.
        /// </summary>
        public bool IsSimulationRunning { get { return isSimulationRunning; } set { if (value != isSimulationRunning) { isSimulationRunning = value; SelectionManager.Cancel(); foreach (NetView netView in netViews) { netView.IsSimulationRunning = isSimulationRunning; } foreach (BlockView blockView in blockViews) { blockView.IsSimulationRunning = isSimulationRunning; } foreach (InternalConnectorView connectorView in internalConnectorViews) { connectorView.IsSimulationRunning = isSimulationRunning; } if (SimulationStateChanged != null) { SimulationStateChanged(this, isSimulationRunning); } } } }
        public event SubDiagramViewAddedEventHandler SubDiagramViewAdded;
        public event SubDiagramViewRemovedEventHandler SubDiagramViewRemoved;
        public event SimulationStateChangedEventHandler SimulationStateChanged;
        public event RequestDiagramChangeEventHandler RequestDiagramChange;
        public event RequestPanEventHandler RequestPan;
        public event NameChangedEventHandler NameChanged;
        public event ZoomChangedEventHandler ZoomChanged;
        public event PaperChangedEventHandler PaperChanged;
        public event BlockCompositionChangedEventHandler BlockCompositionChanged;

        public event ChangedEventHandler Changed;
        public event SequenceChangedEventHandler SequenceChanged;
        public event RequestFindBlocksEventHandler RequestFindBlocks;
        public event RequestHideFoundBlocksEventHandler RequestHideFoundBlocks;
        public event FoundBlockStatusChangedEventHandler FoundBlockStatusChanged;
        public event ErrorStatusChangedEventHandler ErrorStatusChanged;
        public event BlockOrderChangedEventHandler BlockOrderChanged;
        public ConnectionManager ConnectionManager { get; private set; }
        public MoveManager MoveManager { get; private set; }
        public NetManager NetManager { get; private set; }
        public SelectionManager SelectionManager { get; private set; }
        public CreatePrintablePageDelegate CreatePrintablePage { get; set; }

        /// <summary>
        /// Converts between screen points and model positions (model = screen / Scaling). The
        /// setter copies the value to the static Scaling member of each manager and view type named
        /// here, so they all share the same factor.
        /// </summary>
        public static double Scaling
        {
            get { return scaling; }
            set
            {
                scaling = value;
                ConnectionManager.Scaling = scaling;
                MoveManager.Scaling = scaling;
                NetManager.Scaling = scaling;
                SelectionManager.Scaling = scaling;
                BlockView.Scaling = scaling;
                CommentBoxView.Scaling = scaling;
                InternalConnectorView.Scaling = scaling;
                NetView.Scaling = scaling;
                ConnectionPointView.Scaling = scaling;
            }
        }

        /// <summary>
        /// Reads and writes the model's paper size. Assigning it lets the model raise PaperChanged,
        /// which recalculates PaperWidth and PaperHeight through OnPaperChanged.
        /// </summary>
        public PaperSizes PaperSize { get { return CompositeBlock.PaperSize; } set { CompositeBlock.PaperSize = value; } }

        public double PaperWidth { get; private set; }

        public double PaperHeight { get; private set; }

        /// <summary>
        /// Raises ZoomChanged only when the value differs. ZoomIn and ZoomOut change the backing
        /// field directly and always raise the event, even when clamped.
        /// </summary>
        public double ZoomFactor
        {
            get { return zoomFactor; }
            private set
            {
                if (value != zoomFactor)
                {
                    zoomFactor = value;

                    if (ZoomChanged != null)
                    {
                        ZoomChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// The setter pushes the new manager to block views present at the time of assignment.
        /// </summary>
        public LinkLabelManager LinkLabelManager { get { return linkLabelManager; } set { linkLabelManager = value; foreach (BlockView blockView in blockViews) { blockView.LinkLabelManager = linkLabelManager; } } }

        /// <summary>
        /// The setter pushes the new manager to block views present at the time of assignment.
        /// </summary>
        public UserParameterManager UserParameterManager { get { return userParameterManager; } set { userParameterManager = value; foreach (BlockView blockView in blockViews) { blockView.UserParameterManager = userParameterManager; } } }

        /// <summary>
        /// Pushes the flag to every block view and to the connection point of every internal
        /// connector, then recomputes IsShowingError from the updated views.
        /// </summary>
        public bool ShowErrors
        {
            get { return showErrors; }
            set
            {
                showErrors = value;

                foreach (BlockView blockView in blockViews)
                {
                    blockView.ShowErrors = showErrors;
                }

                foreach (InternalConnectorView connectorView in internalConnectorViews)
                {
                    connectorView.ConnectionPoint.ShowError = showErrors;
                }

                CheckForErrorsInDiagram();
            }
        }

        /// <summary>
        /// The setter raises FoundBlockStatusChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool ContainsFoundBlocks { 
            get { return containsFoundBlocks; }
            set
            {
                containsFoundBlocks = value;
                if (FoundBlockStatusChanged != null)
                {
                    FoundBlockStatusChanged(this, containsFoundBlocks);
                }
            }
        }

        /// <summary>
        /// Written only by CheckForErrorsInDiagram. Each assignment raises ErrorStatusChanged, even
        /// when the status is the same as before.
        /// </summary>
        public bool IsShowingError
        {
            get { return isShowingError; }
            private set
            {
                isShowingError = value;
                if (ErrorStatusChanged != null)
                {
                    ErrorStatusChanged(this, isShowingError);
                }
            }
        }

        /// <summary>
        /// Refreshed on each key press in NotifyKeyPressed: true when a selected comment box is in
        /// the middle of a text edit.
        /// </summary>
        public bool IsCommentBoxEdited { get; private set; }
        /// <summary>
        /// Bitwise tests, so they are true whenever the key is held, even with other modifiers
        /// down.
        /// </summary>
        private bool IsShiftKeyPressed { get { return (Keyboard.Modifiers & ModifierKeys.Shift) > 0; } }
        private bool IsControlKeyPressed { get { return (Keyboard.Modifiers & ModifierKeys.Control) > 0; } }

        /// <summary>
        /// Resets the compilation error flag on every block view, then recomputes the diagram's
        /// error status, which can remain true if other errors are still shown.
        /// </summary>
        public void ClearCompilationErrors()
        {
            foreach (BlockView blockView in blockViews)
            {
                blockView.HasCompilationError = false;
            }

            CheckForErrorsInDiagram();
        }

        /// <summary>
        /// Each block view is flagged exactly when its BlockInstantiation is in the list, so blocks
        /// absent from the list are cleared. An empty list clears all flags. The diagram status is
        /// then recomputed.
        /// </summary>
        public void NotifyCompilationErrors(List<BlockInstantiation> invalidBlocks)
        {
            foreach (BlockView blockView in blockViews)
            {
                blockView.HasCompilationError = invalidBlocks.Contains(blockView.Block);
            }

            CheckForErrorsInDiagram();
        }

        /// <summary>
        /// Turns a dropped library entry into model objects; the views follow through the
        /// collection events. The block's top-left is the drop point minus the grab offset, divided
        /// by Scaling and truncated: dropping at (250,130) with a grab at (10,10) and Scaling 2
        /// gives position (120,60).
        /// </summary>
        public void CreateBlockFromDragData(BlockDragData blockDragData, Point dropPosition)
        {
            Point dropOffset = new Point(dropPosition.X - blockDragData.GrabPosition.X, dropPosition.Y - blockDragData.GrabPosition.Y);
            Position position = new Position((int)(dropOffset.X / Scaling), (int)(dropOffset.Y / Scaling));
            
            // Simple blocks get a poll index (for the Modbus register blocks) and, if they carry a
            // sequence number, the next one after the highest in the block.
            SimpleBlockLibraryEntry simpleBlockLibraryEntry = blockDragData.Entry as SimpleBlockLibraryEntry;
            if (simpleBlockLibraryEntry != null)
            {
                SimpleBlock simpleBlock = simpleBlockLibraryEntry.Block;
                // The index is written onto the library block's property before the
                // BlockInstantiation is built from it.
                CalculatePollIndex(simpleBlock);
                
                BlockInstantiation block = new BlockInstantiation(simpleBlock, position);
                if (block.HasSequenceNumber)
                {
                    // Numbers are appended: with a highest sequence number of 7, the new block
                    // gets 8.
                    block.SequenceNumber = CompositeBlock.MaxSequenceNumber + 1;
                }

                CompositeBlock.SubBlocks.Add(block);
            }
            else
            {
                // Composite entries create a fresh block through the entry, and adding it makes
                // CreateBlockView build a nested diagram for it.
                CompositeBlockLibraryEntry compositeBlockLibraryEntry = blockDragData.Entry as CompositeBlockLibraryEntry;
                if (compositeBlockLibraryEntry != null)
                {
                    BlockInstantiation block = new BlockInstantiation(compositeBlockLibraryEntry.CreateBlock(), position);
                    CompositeBlock.SubBlocks.Add(block);
                }
                else
                {
                    // Connector entries add an external connector named after its direction, "In
                    // n" or "Out n", with n the lowest value from 1 to 99 not already used by an
                    // internal connector. With "In 1" and "In 2" taken, the name is "In 3". If all
                    // 99 are taken, the name stays the bare "In" or "Out".
                    InternalConnectorLibraryEntry internalConnectorLibraryEntry = blockDragData.Entry as InternalConnectorLibraryEntry;
                    if (internalConnectorLibraryEntry != null)
                    {
                        SignalType type = internalConnectorLibraryEntry.Type;
                        SignalDirection direction = internalConnectorLibraryEntry.Direction;
                        string nameBase;
                        if (direction == SignalDirection.Input)
                        {
                            nameBase = "In";
                        }
                        else
                        {
                            nameBase = "Out";
                        }

                        for (int i = 1; i < 100; i++)
                        {
                            string newName = nameBase + " " + i;
                            bool isUnique = true;

                            foreach (InternalConnector internalConnector in CompositeBlock.InternalConnectors)
                            {
                                if (internalConnector.Name == newName)
                                {
                                    isUnique = false;
                                    break;
                                }
                            }

                            if (isUnique)
                            {
                                nameBase = newName;
                                break;
                            }
                        }

                        Connector connector = new Connector(nameBase, direction, type);
                        CompositeBlock.Connectors.Add(connector);

                        // Looks for the internal connector that refers to the new external
                        // connector and places it at the drop point. If none is found, the
                        // position is not set.
                        foreach (InternalConnector internalConnector in CompositeBlock.InternalConnectors)
                        {
                            if (internalConnector.ExternalConnector == connector)
                            {
                                internalConnector.Position = position;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Any other entry type stops here with an exception, and no change event
                        // is raised.
                        throw new ApplicationException("Unknown library entry type");
                    }
                }
            }

            // Both events fire for every successful drop, after the model has been updated.
            if (Changed != null)
            {
                Changed();
            }

            if (BlockCompositionChanged != null)
            {
                BlockCompositionChanged();
            }
        }

        /// <summary>
        /// Adds an empty comment box at the given screen point converted to model units, like a
        /// dropped block. Only Changed is raised, not BlockCompositionChanged.
        /// </summary>
        public void CreateCommentBox(Point position)
        {
            CommentBox commentBox = new CommentBox("");
            commentBox.Position = new Position((int)(position.X / Scaling), (int)(position.Y / Scaling));
            CompositeBlock.CommentBoxes.Add(commentBox);

            if (Changed != null)
            {
                Changed();
            }
        }

        /// <summary>
        /// Delete acts on the selection whatever modifiers are held. Cut, copy and paste require
        /// Control and nothing else, so Ctrl+Shift+V does nothing. Paste goes to the last mouse
        /// position while the pointer is inside the diagram.
        /// </summary>
        public void NotifyKeyPressed(Key key)
        {
            if (key == Key.Delete)
            {
                SelectionManager.Delete();
            }
            if (key == Key.X && Keyboard.Modifiers == ModifierKeys.Control)
            {
                SelectionManager.Cut();
            }
            if (key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                SelectionManager.Copy();
            }
            if (key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (mouseInDiagram)
                {
                    SelectionManager.Paste(mousePosition);
                }
                else
                {
                    SelectionManager.Paste();
                }
            }

            // Recomputed on each key so IsCommentBoxEdited reflects whether a selected comment box
            // is currently being typed in.
            bool textEditInProgress = false;
            foreach (CommentBoxView commentBoxView in SelectionManager.SelectedCommentBoxes)
            {
                if (commentBoxView.IsTextEditInProgress)
                {
                    textEditInProgress = true;
                    break;
                }
            }
            IsCommentBoxEdited = textEditInProgress;

            // Arrow keys build a single-axis offset of 5 units. It is applied only while items are
            // selected, moving all selected blocks, connectors, nets and comment boxes together in
            // one step.
            Point offset = new Point();
            if (key == Key.Left)
            {
                offset.X = -KeyboardMoveDistance;
            }
            if (key == Key.Right)
            {
                offset.X = KeyboardMoveDistance;
            }
            if (key == Key.Up)
            {
                offset.Y = -KeyboardMoveDistance;
            }
            if (key == Key.Down)
            {
                offset.Y = KeyboardMoveDistance;
            }
            if (offset.X != 0 || offset.Y != 0)
            {
                if (SelectionManager.Status == SelectionManagerStatus.ItemsSelected)
                {
                    MoveManager.MoveOnce(SelectionManager.SelectedBlocks, SelectionManager.SelectedConnectors, SelectionManager.SelectedNets, SelectionManager.SelectedCommentBoxes, offset);
                }
            }
        }

        public void Cut()
        {
            SelectionManager.Cut();
        }

        public void Copy()
        {
            SelectionManager.Copy();
        }

        public void Paste()
        {
            if (mouseInDiagram)
            {
                SelectionManager.Paste(mousePosition);
            }
            else
            {
                SelectionManager.Paste();
            }
        }

        /// <summary>
        /// Delegates page building to CreatePrintablePage and returns null when no delegate has
        /// been assigned.
        /// </summary>
        public FixedPage CreatePrintPage(Size pageSize, Point pageOrigin)
        {
            return CreatePrintablePage != null ? CreatePrintablePage(pageSize, pageOrigin) : null;
        }

        /// <summary>
        /// Drags advance only while the left button is held, so moving the pointer with the button
        /// up does not update a move or net edit left open. The position is stored in every case
        /// for use by paste.
        /// </summary>
        public void NotifyMouseMoved(Point position, bool leftButtonPressed)
        {
            if (MoveManager.Status != MoveManagerStatus.Idle)
            {
                if (leftButtonPressed)
                {
                    MoveManager.Update(position);
                }
            }
            if (NetManager.Status != NetManagerStatus.Idle)
            {
                if (leftButtonPressed)
                {
                    NetManager.Update(position);
                }
            }

            mousePosition = position;
        }

        /// <summary>
        /// Zooms one step, then asks the host to pan so that the point under the cursor stays put.
        /// The pan is position × (old − new zoom): at zoom 1 zooming in to 1.11, a cursor at X=100
        /// gives 100 × (1 − 1.11) ≈ −11.1. When the zoom is already at a limit, old equals new and
        /// the pan is 0.
        /// </summary>
        public void NotifyMouseWheel(int delta, Point position)
        {
            double currentFactor = zoomFactor;

            if (delta > 0)
            {
                ZoomIn();
            }
            else
            {
                ZoomOut();
            }

            double mousePointX;
            double mousePointY;
            mousePointX = position.X * zoomFactor / currentFactor;
            mousePointY = position.Y * zoomFactor / currentFactor;
            double offSetX = currentFactor * (position.X - mousePointX);
            double offSetY = currentFactor * (position.Y - mousePointY);

            if (RequestPan != null)
            {
                RequestPan(offSetX, offSetY);
            }
        }

        /// <summary>
        /// First stage of a press. The flag is set here and cleared by any element handler that
        /// takes the press, so NotifyLeftMouseButtonPressed can tell a press on empty paper.
        /// </summary>
        public void NotifyPreviewLeftMouseButtonPressed(Point clickPosition)
        {
            mousePressedOnBlankArea = true;
        }

        /// <summary>
        /// A press on empty paper drops the current selection and, unless a move is under way,
        /// starts a rubber-band selection at the press point.
        /// </summary>
        public void NotifyLeftMouseButtonPressed(Point clickPosition)
        {
            if (mousePressedOnBlankArea)
            {
                SelectionManager.Cancel();

                if (MoveManager.Status == MoveManagerStatus.Idle)
                {
                    SelectionManager.InitiateBoxSelection(clickPosition);
                }
            }
        }

        /// <summary>
        /// A release outside the paper would not reach NotifyLeftMouseButtonReleased through the
        /// paper, so an open box selection is finished here instead.
        /// </summary>
        public void NotifyPreviewLeftMouseButtonReleased(Point clickPosition, bool mouseWithinPaper)
        {
            if (!mouseWithinPaper && SelectionManager.Status == SelectionManagerStatus.BoxSelectionInProgress)
            {
                SelectionManager.CompleteBoxSelection(clickPosition);
            }
        }

        /// <summary>
        /// Ends whatever is open when the button is released over the diagram itself. Moves and net
        /// edits are committed, while a connection drag is aborted because it was not released on a
        /// connection point or net. A box selection is completed at the release point.
        /// </summary>
        public void NotifyLeftMouseButtonReleased(Point clickPosition)
        {
            if (MoveManager.Status != MoveManagerStatus.Idle)
            {
                MoveManager.Complete();
            }

            if (NetManager.Status != NetManagerStatus.Idle)
            {
                NetManager.Complete();
            }

            if (ConnectionManager.Status != ConnectionManagerStatus.Idle)
            {
                ConnectionManager.Abort();
            }

            if (SelectionManager.Status == SelectionManagerStatus.BoxSelectionInProgress)
            {
                SelectionManager.CompleteBoxSelection(clickPosition);
            }
        }

        public void NotifyMouseEntered()
        {
            mouseInDiagram = true;
        }

        public void NotifyMouseLeft()
        {
            mouseInDiagram = false;
        }

        /// <summary>
        /// Divides by 0.9 and clamps at 2. ZoomChanged is raised even when the factor was already
        /// at the limit.
        /// </summary>
        public void ZoomIn()
        {
            zoomFactor /= ZoomScale;
            if (zoomFactor > MaxZoomFactor)
            {
                zoomFactor = MaxZoomFactor;
            }
            if (ZoomChanged != null)
            {
                ZoomChanged(this);
            }
        }

        /// <summary>
        /// Multiplies by 0.9 and clamps at 0.3. ZoomChanged is raised even when the factor was
        /// already at the limit.
        /// </summary>
        public void ZoomOut()
        {
            zoomFactor *= ZoomScale;
            if (zoomFactor < MinZoomFactor)
            {
                zoomFactor = MinZoomFactor;
            }
            if (ZoomChanged != null)
            {
                ZoomChanged(this);
            }
        }

        /// <summary>
        /// Marks every block view similar to the given one and clears the mark on the rest. A null
        /// argument clears all marks. The search then recurses into each nested diagram, so the
        /// result covers the whole hierarchy below this diagram.
        /// </summary>
        public void FindBlocks(BlockView comparisonBlockView)
        {
            bool blocksFound = false;
            foreach (BlockView blockView in blockViews)
            {
                if (comparisonBlockView != null && blockView.IsBlockSimilar(comparisonBlockView))
                {
                    blockView.ShowFound = true;
                    blocksFound = true;
                }
                else
                {
                    blockView.ShowFound = false;
                }
            }

            // Nested results are merged: one match anywhere below makes this diagram report found
            // blocks too.
            foreach (BlockDiagramView diagram in subDiagrams)
            {
                diagram.FindBlocks(comparisonBlockView);
                if (diagram.ContainsFoundBlocks)
                {
                    blocksFound = true;
                }
            }

            ContainsFoundBlocks = blocksFound;
        }

        /// <summary>
        /// Press positions from views are relative to the view, so the view position is added to
        /// get diagram coordinates: a block at (100,40) clicked at (5,8) gives (105,48). Pressing a
        /// block that is part of the selection drags the whole selection. Pressing another block
        /// without Control replaces the selection and drags that block alone, and with Control
        /// nothing starts until release.
        /// </summary>
        private void OnBlockMouseLeftButtonPressed(BlockView blockView, Point clickPosition)
        {
            Point mousePosition = new Point(blockView.Position.X + clickPosition.X, blockView.Position.Y + clickPosition.Y);

            if (SelectionManager.Status == SelectionManagerStatus.ItemsSelected && blockView.IsSelected)
            {
                MoveManager.Initiate(SelectionManager.SelectedBlocks, SelectionManager.SelectedConnectors, SelectionManager.SelectedNets, SelectionManager.SelectedCommentBoxes, mousePosition);
            }
            else
            {
                if (!IsControlKeyPressed)
                {
                    SelectionManager.Cancel();
                    MoveManager.Initiate(blockView, mousePosition);
                }
            }

            mousePressedOnBlankArea = false;
        }

        /// <summary>
        /// Control toggles the block in or out of the selection. Without Control, a plain click (no
        /// drag, no box selection in progress) makes the block the only selected item. Any open
        /// move is completed afterwards in every case.
        /// </summary>
        private void OnBlockMouseLeftButtonReleased(BlockView blockView, Point clickPosition)
        {
            if (IsControlKeyPressed)
            {
                SelectionManager.Toggle(blockView);
            }
            else if (MoveManager.Status != MoveManagerStatus.MoveInProgress && SelectionManager.Status != SelectionManagerStatus.BoxSelectionInProgress)
            {
                SelectionManager.Cancel();
                SelectionManager.Toggle(blockView);
            }

            MoveManager.Complete();
        }

        /// <summary>
        /// Double-clicking a composite block asks the host to switch to its diagram. Other blocks
        /// only clear the blank-area flag.
        /// </summary>
        private void OnBlockMouseDoubleClicked(BlockView blockView)
        {
            CompositeBlock compositeBlock = blockView.Block.Block as CompositeBlock;
            if (compositeBlock != null)
            {
                if (RequestDiagramChange != null)
                {
                    RequestDiagramChange(compositeBlock);
                }
            }

            mousePressedOnBlankArea = false;
        }

        /// <summary>
        /// Same press rules as for blocks: drag the selection if the comment box belongs to it,
        /// otherwise replace the selection and drag this box unless Control is held.
        /// </summary>
        private void OnCommentBoxMouseLeftButtonPressed(CommentBoxView commentBoxView, Point clickPosition)
        {
            Point mousePosition = new Point(commentBoxView.Position.X + clickPosition.X, commentBoxView.Position.Y + clickPosition.Y);

            if (SelectionManager.Status == SelectionManagerStatus.ItemsSelected && commentBoxView.IsSelected)
            {
                MoveManager.Initiate(SelectionManager.SelectedBlocks, SelectionManager.SelectedConnectors, SelectionManager.SelectedNets, SelectionManager.SelectedCommentBoxes, mousePosition);
            }
            else
            {
                if (!IsControlKeyPressed)
                {
                    SelectionManager.Cancel();
                    MoveManager.Initiate(commentBoxView, mousePosition);
                }
            }

            mousePressedOnBlankArea = false;
        }

        /// <summary>
        /// Same release rules as for blocks: Control toggles membership, a plain click selects only
        /// this comment box, and the move is then completed.
        /// </summary>
        private void OnCommentBoxMouseLeftButtonReleased(CommentBoxView commentBoxView, Point clickPosition)
        {
            if (IsControlKeyPressed)
            {
                SelectionManager.Toggle(commentBoxView);
            }
            else if (MoveManager.Status != MoveManagerStatus.MoveInProgress && SelectionManager.Status != SelectionManagerStatus.BoxSelectionInProgress)
            {
                SelectionManager.Cancel();
                SelectionManager.Toggle(commentBoxView);
            }

            MoveManager.Complete();
        }

        /// <summary>
        /// A press on a block's connection point starts a connection drag from it, completed when
        /// the button is released on another point or on a net.
        /// </summary>
        private void OnConnectionMouseLeftButtonPressed(BlockView blockView, ConnectionPointView connectionPointView)
        {
            ConnectionManager.Initiate(connectionPointView);
            mousePressedOnBlankArea = false;
        }

        /// <summary>
        /// Completes a pending connection at this point. A release here with no connection under
        /// way is ignored.
        /// </summary>
        private void OnConnectionMouseLeftButtonReleased(BlockView blockView, ConnectionPointView connectionPointView)
        {
            if (ConnectionManager.Status != ConnectionManagerStatus.Idle)
            {
                ConnectionManager.Complete(connectionPointView);
            }
        }

        /// <summary>
        /// Same press rules as for blocks, with positions taken relative to the connector view.
        /// </summary>
        private void OnInternalConnectorMouseLeftButtonPressed(InternalConnectorView connectorView, Point clickPosition)
        {
            Point mousePosition = new Point(connectorView.Position.X + clickPosition.X, connectorView.Position.Y + clickPosition.Y);

            if (SelectionManager.Status == SelectionManagerStatus.ItemsSelected && connectorView.IsSelected)
            {
                MoveManager.Initiate(SelectionManager.SelectedBlocks, SelectionManager.SelectedConnectors, SelectionManager.SelectedNets, SelectionManager.SelectedCommentBoxes, mousePosition);
            }
            else
            {
                if (!IsControlKeyPressed)
                {
                    SelectionManager.Cancel();
                    MoveManager.Initiate(connectorView, mousePosition);
                }
            }

            mousePressedOnBlankArea = false;
        }

        /// <summary>
        /// Same release rules as for blocks: Control toggles, a plain click selects only this
        /// connector, and the move is then completed.
        /// </summary>
        private void OnInternalConnectorMouseLeftButtonReleased(InternalConnectorView connectorView, Point clickPosition)
        {
            if (IsControlKeyPressed)
            {
                SelectionManager.Toggle(connectorView);
            }
            else if (MoveManager.Status != MoveManagerStatus.MoveInProgress && SelectionManager.Status != SelectionManagerStatus.BoxSelectionInProgress)
            {
                SelectionManager.Cancel();
                SelectionManager.Toggle(connectorView);
            }

            MoveManager.Complete();
        }

        /// <summary>
        /// Only marks the press as taken so no box selection starts.
        /// </summary>
        private void OnInternalConnectorMouseDoubleClicked(InternalConnectorView connectorView)
        {
            mousePressedOnBlankArea = false;
        }

        /// <summary>
        /// Connection points of internal connectors start connection drags the same way as block
        /// connection points.
        /// </summary>
        private void OnInternalConnectionMouseLeftButtonPressed(InternalConnectorView connectorView, ConnectionPointView connectionPointView)
        {
            ConnectionManager.Initiate(connectionPointView);
            mousePressedOnBlankArea = false;
        }

        /// <summary>
        /// Completes a pending connection at this internal connector's point. A release with
        /// nothing under way is ignored.
        /// </summary>
        private void OnInternalConnectionMouseLeftButtonReleased(InternalConnectorView connectorView, ConnectionPointView connectionPointView)
        {
            if (ConnectionManager.Status != ConnectionManagerStatus.Idle)
            {
                ConnectionManager.Complete(connectionPointView);
            }
        }

        /// <summary>
        /// Shift on a net starts a new connection from the pressed point on the line; otherwise the
        /// net manager takes the press to edit the net. Pressing resets the double-click flag so a
        /// later single click selects a segment again.
        /// </summary>
        private void OnNetMouseLeftButtonPressed(NetView netView, NetView.LineView line, Point position)
        {
            if (IsShiftKeyPressed)
            {
                ConnectionManager.Initiate(netView, line, position);
            }
            else
            {
                NetManager.Initiate(netView, line, position);
            }

            netDoubleClicked = false;
            mousePressedOnBlankArea = false;
        }

        /// <summary>
        /// Records the double-click for the release that follows, which then selects the whole net.
        /// </summary>
        private void OnNetMouseDoubleClicked(NetView netView, NetView.LineView line, Point position)
        {
            netDoubleClicked = true;
            mousePressedOnBlankArea = false;
        }

        /// <summary>
        /// The first active operation wins: a move is committed, else a connection is completed on
        /// this net, else a net edit is committed. Only when none is active is the release a click
        /// that changes the selection, with Control adding or removing, and otherwise replacing the
        /// selection.
        /// </summary>
        private void OnNetMouseLeftButtonReleased(NetView netView, NetView.LineView line, Point position)
        {
            if (MoveManager.Status != MoveManagerStatus.Idle)
            {
                MoveManager.Complete();
            }
            else if (ConnectionManager.Status != ConnectionManagerStatus.Idle)
            {
                ConnectionManager.Complete(netView, line, position);
            }
            else if (NetManager.Status == NetManagerStatus.MoveInProgress)
            {
                NetManager.Complete();
            }
            else
            {
                if (IsControlKeyPressed)
                {
                    if (netDoubleClicked)
                    {
                        SelectionManager.Toggle(netView);
                    }
                    else
                    {
                        SelectionManager.Toggle(netView, line);
                    }
                }
                else
                {
                    SelectionManager.Cancel();
                    if (netDoubleClicked)
                    {
                        SelectionManager.Toggle(netView);
                    }
                    else
                    {
                        SelectionManager.Toggle(netView, line);
                    }
                }
                // Reset so the next click on a net goes back to selecting a single line segment.
                netDoubleClicked = false;
            }
        }

        /// <summary>
        /// Model collection handlers: each addition or removal in CompositeBlock is mirrored by
        /// creating or dropping the matching view.
        /// </summary>
        private void OnSubBlockAdded(BlockInstantiation block)
        {
            CreateBlockView(block);
        }

        private void OnSubBlockRemoved(BlockInstantiation block)
        {
            RemoveBlockView(block);
        }

        private void OnNetsAdded(Net net)
        {
            CreateNetView(net);
        }

        private void OnNetsRemoved(Net net)
        {
            RemoveNetView(net);
        }

        private void OnInternalConnectorAdded(InternalConnector connector)
        {
            CreateInternalConnectorView(connector);
        }

        private void OnInternalConnectorRemoved(InternalConnector connector)
        {
            RemoveInternalConnectorView(connector);
        }

        private void OnCommentBoxAdded(CommentBox commentBox)
        {
            CreateCommentBoxView(commentBox);
        }

        private void OnCommentBoxRemoved(CommentBox commentBox)
        {
            RemoveCommentBoxView(commentBox);
        }

        /// <summary>
        /// Builds the view and wires its events to this diagram. For a composite block it also
        /// builds a nested diagram, which in turn builds its own nested diagrams. Its search and
        /// add/remove events are relayed, and SubDiagramViewAdded is raised with this diagram as
        /// sender.
        /// </summary>
        private void CreateBlockView(BlockInstantiation block)
        {
            BlockView blockView = new BlockView(block, this.sourceDescriptionFinder);
            this.blockViews.Add(blockView);

            CompositeBlock compositeBlock = block.Block as CompositeBlock;
            if (compositeBlock != null)
            {
                BlockDiagramView diagram = new BlockDiagramView(compositeBlock, DiagramType.CompositeBlock, this.simpleBlockFinder, this.sourceDescriptionFinder);
                subDiagrams.Add(diagram);
                diagram.SubDiagramViewAdded += OnSubDiagramViewAdded;
                diagram.SubDiagramViewRemoved += OnSubDiagramViewRemoved;
                diagram.RequestFindBlocks += OnRequestFindBlocks;
                diagram.RequestHideFoundBlocks += OnRequestHideFoundBlocks;
                diagram.FoundBlockStatusChanged += OnFoundBlockStatusChanged;
                if (SubDiagramViewAdded != null)
                {
                    SubDiagramViewAdded(this, diagram);
                }
            }

            blockView.MouseDoubleClicked += OnBlockMouseDoubleClicked;
            blockView.MouseLeftButtonPressed += OnBlockMouseLeftButtonPressed;
            blockView.MouseLeftButtonReleased += OnBlockMouseLeftButtonReleased;
            blockView.ConnectionMouseLeftButtonPressed += OnConnectionMouseLeftButtonPressed;
            blockView.ConnectionMouseLeftButtonReleased += OnConnectionMouseLeftButtonReleased;
            blockView.Changed += OnChanged;
            blockView.SequenceChanged += OnSequenceChanged;
            blockView.RequestFindBlocks += OnRequestFindBlocks;
            blockView.RequestHideFoundBlocks += OnRequestHideFoundBlocks;
            blockView.RequestBringToFront += OnRequestBringBlockToFront;
        }

        /// <summary>
        /// Drops the nested diagram of a composite block first, raising SubDiagramViewRemoved, then
        /// the block view. Each loop stops after the first match, so removing from the list while
        /// enumerating ends at once.
        /// </summary>
        private void RemoveBlockView(BlockInstantiation block)
        {
            if (block.Block is CompositeBlock)
            {
                foreach (BlockDiagramView diagram in subDiagrams)
                {
                    if (diagram.CompositeBlock == block.Block)
                    {
                        subDiagrams.Remove(diagram);

                        if (SubDiagramViewRemoved != null)
                        {
                            SubDiagramViewRemoved(this, diagram);
                        }
                        break;
                    }
                }
            }

            foreach (BlockView blockView in blockViews)
            {
                if (blockView.Block == block)
                {
                    blockViews.Remove(blockView);
                    break;
                }
            }
        }

        /// <summary>
        /// Re-raises a nested diagram's notification with this diagram as sender, so deeper
        /// diagrams are reported up through each level.
        /// </summary>
        private void OnSubDiagramViewAdded(BlockDiagramView diagramView, BlockDiagramView subDiagramView)
        {
            if (SubDiagramViewAdded != null)
            {
                SubDiagramViewAdded(this, subDiagramView);
            }
        }

        /// <summary>
        /// Re-raises a nested diagram's removal with this diagram as sender.
        /// </summary>
        private void OnSubDiagramViewRemoved(BlockDiagramView diagramView, BlockDiagramView subDiagramView)
        {
            if (SubDiagramViewRemoved != null)
            {
                SubDiagramViewRemoved(this, subDiagramView);
            }
        }

        /// <summary>
        /// Builds the view and routes its body and connection-point mouse events to the handlers
        /// above.
        /// </summary>
        private void CreateInternalConnectorView(InternalConnector connector)
        {
            InternalConnectorView connectorView = new InternalConnectorView(connector);
            internalConnectorViews.Add(connectorView);

            connectorView.MouseDoubleClicked += OnInternalConnectorMouseDoubleClicked;
            connectorView.MouseLeftButtonPressed += OnInternalConnectorMouseLeftButtonPressed;
            connectorView.MouseLeftButtonReleased += OnInternalConnectorMouseLeftButtonReleased;
            connectorView.ConnectionMouseLeftButtonPressed += OnInternalConnectionMouseLeftButtonPressed;
            connectorView.ConnectionMouseLeftButtonReleased += OnInternalConnectionMouseLeftButtonReleased;
        }

        /// <summary>
        /// Removes the first view whose Connector is the removed model object and stops there.
        /// </summary>
        private void RemoveInternalConnectorView(InternalConnector connector)
        {
            foreach (InternalConnectorView connectorView in internalConnectorViews)
            {
                if (connectorView.Connector == connector)
                {
                    internalConnectorViews.Remove(connectorView);
                    break;
                }
            }
        }

        /// <summary>
        /// Each net is wrapped in a NetRepresentation before its view is built.
        /// </summary>
        private void CreateNetView(Net net)
        {
            NetView netView = new NetView(new NetRepresentation(net));
            netViews.Add(netView);

            netView.MouseLeftButtonPressed += OnNetMouseLeftButtonPressed;
            netView.MouseLeftButtonReleased += OnNetMouseLeftButtonReleased;
            netView.MouseDoubleClicked += OnNetMouseDoubleClicked;
        }

        /// <summary>
        /// Removes the first view whose Net is the removed model object and stops there.
        /// </summary>
        private void RemoveNetView(Net net)
        {
            foreach (NetView netView in netViews)
            {
                if (netView.Net == net)
                {
                    netViews.Remove(netView);
                    break;
                }
            }
        }

        /// <summary>
        /// Text edits, finished resizes and border toggles are all reported as a general Changed.
        /// </summary>
        private void CreateCommentBoxView(CommentBox commentBox)
        {
            CommentBoxView commentBoxView = new CommentBoxView(commentBox);
            commentBoxViews.Add(commentBoxView);

            commentBoxView.MouseLeftButtonPressed += OnCommentBoxMouseLeftButtonPressed;
            commentBoxView.MouseLeftButtonReleased += OnCommentBoxMouseLeftButtonReleased;
            commentBoxView.TextChanged += OnCommentBoxTextChanged;
            commentBoxView.ResizeComplete += OnCommentBoxResizeComplete;
            commentBoxView.BorderVisibilityChanged += OnCommentBoxBorderVisibilityChanged;
        }

        /// <summary>
        /// Removes the first view whose CommentBox is the removed model object and stops there.
        /// </summary>
        private void RemoveCommentBoxView(CommentBox commentBox)
        {
            foreach (CommentBoxView commentBoxView in commentBoxViews)
            {
                if (commentBoxView.CommentBox == commentBox)
                {
                    commentBoxViews.Remove(commentBoxView);
                    break;
                }
            }
        }

        /// <summary>
        /// Shared relay for the managers and block views into this diagram's Changed event.
        /// </summary>
        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        private void OnSequenceChanged()
        {
            if (SequenceChanged != null)
            {
                SequenceChanged();
            }
        }

        private void OnBlockCompositionChanged()
        {
            if (BlockCompositionChanged != null)
            {
                BlockCompositionChanged();
            }
        }

        /// <summary>
        /// Renames in the model are reported with this diagram as sender.
        /// </summary>
        private void OnNameChanged(Block block, string name)
        {
            if (NameChanged != null)
            {
                NameChanged(this, name);
            }
        }

        /// <summary>
        /// On sheet diagrams, the description replaces the name. Writing Name goes into the model,
        /// which raises its own name change and so NameChanged here.
        /// </summary>
        private void OnDescriptionChanged(Block block, string description)
        {
            if (DiagramType == DiagramType.Sheet)
            {
                Name = description;
            }
        }

        /// <summary>
        /// Recalculates the paper before notifying, so PaperChanged listeners read the new
        /// PaperWidth and PaperHeight.
        /// </summary>
        private void OnPaperChanged(CompositeBlock block)
        {
            CalculatePaperSize();
            
            if (PaperChanged != null)
            {
                PaperChanged(this);
            }
        }

        private void OnCommentBoxBorderVisibilityChanged(CommentBoxView commentBoxView, bool isVisible)
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        private void OnCommentBoxResizeComplete(CommentBoxView commentBoxView)
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        private void OnCommentBoxTextChanged(CommentBoxView commentBoxView, string text)
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        /// <summary>
        /// Requests from block views and nested diagrams are passed up unchanged, with the original
        /// block view.
        /// </summary>
        private void OnRequestFindBlocks(BlockView blockView)
        {
            if (RequestFindBlocks != null)
            {
                RequestFindBlocks(blockView);
            }
        }

        private void OnRequestHideFoundBlocks(BlockView blockView)
        {
            if (RequestHideFoundBlocks != null)
            {
                RequestHideFoundBlocks(blockView);
            }
        }

        /// <summary>
        /// Forwarded with the nested diagram that reported it, not this one, so the listener learns
        /// which diagram changed.
        /// </summary>
        private void OnFoundBlockStatusChanged(BlockDiagramView diagram, bool containsFoundBlocks)
        {
            if (FoundBlockStatusChanged != null)
            {
                FoundBlockStatusChanged(diagram, containsFoundBlocks);
            }
        }

        /// <summary>
        /// Removing and re-adding moves the view to the end of BlockViews, the last position in its
        /// enumeration order. BlockOrderChanged lets listeners pick up the new order.
        /// </summary>
        private void OnRequestBringBlockToFront(BlockView blockView)
        {
            blockViews.Remove(blockView);
            blockViews.Add(blockView);
            if (BlockOrderChanged != null)
            {
                BlockOrderChanged();
            }
        }

        /// <summary>
        /// Stops at the first error found, so the status is true as soon as one block, block
        /// connection point or internal connector connection point shows an error. It is false only
        /// when none do.
        /// </summary>
        private void CheckForErrorsInDiagram()
        {
            // Check each Block for the error display status.
            foreach (BlockView blockView in blockViews)
            {
                // if the block has an error the whole diagram should be marked as containing an error.
                if (blockView.IsShowingError)
                {
                    IsShowingError = true;
                    return;
                }

                // If any of the block's connection points have an error, the diagram should be marked as containing an error.
                foreach (ConnectionPointView connectionPoint in blockView.ConnectionPoints)
                {
                    if (connectionPoint.IsShowingError)
                    {
                        IsShowingError = true;
                        return;
                    }
                }
            }

            // If any of the internal connectors have an error, the diagram should be marked as containing an error.
            foreach (InternalConnectorView connector in internalConnectorViews)
            {
                if (connector.ConnectionPoint.IsShowingError)
                {
                    IsShowingError = true;
                    return;
                }
            }

            IsShowingError = false;
        }

        /// <summary>
        /// Gives a new Modbus read or write block the lowest free poll index from 1 to 8. Indices
        /// already used by the same kind of block in this diagram are marked in a table of 9
        /// entries, where index 0 is never offered. Values above 8 are skipped. Any other block ID
        /// leaves the block untouched.
        /// </summary>
        private void CalculatePollIndex(SimpleBlock block)
        {
            const int MaxModbusRegisterCount = 8;
            const int ReadModbusRegisterBlockId = 112;
            const int WriteModbusRegisterBlockId = 113;
            const int PollPropertyIndex = 0;
            const int FallbackPollIndex = 1;

            bool[] pollIndexInUse = new bool[MaxModbusRegisterCount + 1];
            int registerAddress = 0;
            int regLength = 1;
            bool memoryAvailable = false;

            // Read blocks can occupy several consecutive indices: a block at 1 with length 2 marks
            // 1 and 2, and another at 4 with length 1 marks 4, so the new block gets 3.
            if (block.ID == ReadModbusRegisterBlockId)
            {
                foreach (BlockView blockView in this.BlockViews)
                {
                    if (blockView != null)
                    {
                        if (blockView.Block.Block.ID == ReadModbusRegisterBlockId)
                        {
                            registerAddress = ((ReadModbusPropertyInstantiation)blockView.Block.Properties[PollPropertyIndex]).CurrentPollCount;
                            regLength = ((ReadModbusPropertyInstantiation)blockView.Block.Properties[PollPropertyIndex]).RegisterLengths;
                        }

                        for (int regLengthIndex = 0; regLengthIndex < regLength; regLengthIndex++)
                        {
                            if ((registerAddress + regLengthIndex) <= MaxModbusRegisterCount)
                            {
                                pollIndexInUse[registerAddress + regLengthIndex] = true;
                            }                            
                        }
                    }
                }

                for (int pollIndex = 1; pollIndex <= MaxModbusRegisterCount; pollIndex++)
                {
                    if (!pollIndexInUse[pollIndex])
                    {
                        memoryAvailable = true;
                        ((ReadModbusProperty)(block.Properties[PollPropertyIndex])).CurrentPollIndex = pollIndex;
                        break;
                    }
                }

                // When all eight are taken, an error message is shown and the block falls back to
                // index 1.
                if (!memoryAvailable)
                {
                    MainWindow.ShowErrorMessage(Strings.plcReadModbusRegisterMemoryOverflow, "", null);
                    ((ReadModbusProperty)(block.Properties[PollPropertyIndex])).CurrentPollIndex = FallbackPollIndex;
                }
            }
            else if (block.ID == WriteModbusRegisterBlockId)
            {
                // Write blocks use a single index each: with blocks at 1, 2 and 3, the new block
                // gets 4.
                foreach (BlockView blockView in this.BlockViews)
                {
                    if (blockView != null)
                    {
                        if (blockView.Block.Block.ID == WriteModbusRegisterBlockId)
                        {
                            registerAddress = ((WriteModbusPropertyInstantiation)blockView.Block.Properties[PollPropertyIndex]).CurrentPollCount;
                        }

                        if (registerAddress <= MaxModbusRegisterCount)
                        {
                            pollIndexInUse[registerAddress] = true;
                        }
                    }
                }

                for (int pollIndex = 1; pollIndex <= MaxModbusRegisterCount; pollIndex++)
                {
                    if (!pollIndexInUse[pollIndex])
                    {
                        memoryAvailable = true;
                        ((WriteModbusProperty)(block.Properties[PollPropertyIndex])).CurrentPollIndex = pollIndex;
                        break;
                    }
                }

                // When all eight are taken, an error message is shown and the block falls back to
                // index 1.
                if (!memoryAvailable)
                {
                    MainWindow.ShowErrorMessage(Strings.plcWriteModbusRegisterMemoryOverflow, "", null);
                    ((WriteModbusProperty)(block.Properties[PollPropertyIndex])).CurrentPollIndex = FallbackPollIndex;
                }
            }
        }

        /// <summary>
        /// Sets PaperWidth and PaperHeight from the paper size, in millimetres times PaperScale: A3
        /// landscape, 420 by 297, becomes 1680 by 1188. For any other value, the method returns
        /// before assigning, so the previous size is kept.
        /// </summary>
        private void CalculatePaperSize()
        {
            double width;
            double height;
            switch (this.CompositeBlock.PaperSize)
            {
                case PaperSizes.A4Portrait:
                    width = 210;
                    height = 297;
                    break;
                case PaperSizes.A4Landscape:
                    width = 297;
                    height = 210;
                    break;
                case PaperSizes.A3Portrait:
                    width = 297;
                    height = 420;
                    break;
                case PaperSizes.A3Landscape:
                    width = 420;
                    height = 297;
                    break;
                default:
                    return;
            }

            PaperWidth = width * PaperScale;
            PaperHeight = height * PaperScale;
        }
    }
}

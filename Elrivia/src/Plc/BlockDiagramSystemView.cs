using System;
using System.Collections.Generic;
using Elrivia.Collections;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{

/// <summary>
/// Presents a BlockDiagramSystem as one view per composite block, main sheet first, with
/// sub-diagrams flattened after their parents. The flat list decides sheet numbers, event wiring
/// and which shared managers the views receive.
/// </summary>
public class BlockDiagramSystemView
{

/// <summary>
/// Initializes a new instance of the <see cref="BlockDiagramSystemView"/> class.
/// </summary>
/// <param name="defaultName">Default name for new blocks.</param>
/// <param name="driveType">Drive Type Number.</param>
/// <param name="firmwareVersion">Firmware Version of drive</param>
/// <param name="simpleBlockFinder">Object which finds simple blocks (defined in other files) .</param>
/// <param name="sourceDescriptionFinder">Object which finds labels for source blocks.</param>
public BlockDiagramSystemView(string defaultName,
                              string driveType,
                              decimal firmwareVersion,
                              FindSimpleBlockDelegate simpleBlockFinder,
                              FindSourceDescriptionDelegate sourceDescriptionFinder)
{
    this.simpleBlockFinder = simpleBlockFinder;
    this.sourceDescriptionFinder = sourceDescriptionFinder;
    this.defaultName = defaultName;
    // CreateDiagrams must run before the undo manager is built, and before the link label and user
    // parameter managers are filled, because all of them read the views or the system that it
    // prepares.
    DiagramSystem = new BlockDiagramSystem(defaultName, driveType, firmwareVersion);
    CreateDiagrams();
    // The undo manager is given the initial system, so this starting state is the first one that
    // Undo can return to.
    undoRedoManager = new UndoRedoManager(DiagramSystem, simpleBlockFinder);
    undoRedoManager.UndoRedoAvailabilityChanged +=
        new UndoRedoManager.UndoRedoAvailabilityChangedEventHandler(OnUndoRedoAvailabilityChanged);
    UpdateLinkLabelManager();
    UpdateUserParameterManager();
    // Building the views and managers here goes through no MarkAsModified path, yet it is still
    // reset so that a new instance starts unmodified.
    IsModified = false;
}

/// <summary>
///  Occurs when Undo or Redo availability has changed
/// </summary>
public event UndoRedoAvailabilityChangedEventHandler UndoRedoAvailabilityChanged;

/// <summary>
///   Occurs when simulation state has changed
/// </summary>
public event SimulationStateChangedEventHandler SimulationStateChanged;

/// <summary>
///   Occurs when hte number of diagram views has changed.
/// </summary>
public event DiagramListChangedEventHandler DiagramListChanged;

/// <summary>
/// Event raised when system has been changed.
/// </summary>
public event ChangedEventHandler Changed;

/// <summary>
/// Event raised when selection has changed.
/// </summary>
public event SelectionChangedEventHandler SelectionChanged;

/// <summary>
/// Gets the diagram system.
/// </summary>
public BlockDiagramSystem DiagramSystem { get; private set; }

/// <summary>
///   Gets the diagram views.
/// </summary>
public IReadCollection<BlockDiagramView> Diagrams => flatDiagramList;

/// <summary>
///   Gets or sets the selected Diagram View.
/// </summary>
public BlockDiagramView SelectedDiagram
{
    get { return selectedDiagram; }
    set
    {
        // A value that is not in the flat list, including null, is ignored without raising
        // SelectionChanged, so the selection always refers to a view that is shown.
        if (!flatDiagramList.Includes(value))
            return;
        selectedDiagram = value;
        SelectionChanged?.Invoke(selectedDiagram);
    }
}

/// <summary>
/// Gets or sets a value indicating whether this instance has been modified.
/// </summary>
public bool IsModified { get; set; }

/// <summary>
/// Gets or sets a value indicating whether the simulation is running.
/// </summary>
public bool IsSimulationRunning
{
    get { return isSimulationRunning; }
    set
    {
        // Setting the same state again returns early, so listeners only hear of real transitions.
        if (value == isSimulationRunning)
            return;
        isSimulationRunning = value;
        foreach (BlockDiagramView diagramView in flatDiagramList)
            diagramView.IsSimulationRunning = isSimulationRunning;
        SimulationStateChanged?.Invoke(this, isSimulationRunning);
    }
}

/// <summary>
/// Gets a value indicating if "Undo" is available
/// </summary>
public bool UndoAvailable => undoRedoManager.UndoAvailable;

/// <summary>
/// Gets a value indicating if "Redo" is available
/// </summary>
public bool RedoAvailable => undoRedoManager.RedoAvailable;

/// <summary>
/// Gets or sets a value indicating whether errors are shown.
/// </summary>
public bool ShowErrors
{
    get { return showErrors; }
    set
    {
        // This is stored so the value survives. Views rebuilt later by CreateDiagrams are not
        // given it here.
        showErrors = value;
        foreach (BlockDiagramView diagram in Diagrams)
            diagram.ShowErrors = showErrors;
    }
}

/// <summary>
/// Gets a value indicating whether this system contains found blocks.
/// </summary>
public bool ContainsFoundBlocks
{
    get
    {
        foreach (BlockDiagramView diagram in Diagrams)
        {
            if (diagram.ContainsFoundBlocks)
                return true;
        }
        return false;
    }
}

/// <summary>
/// Update blocks so that they are displayed correctly (useful after file open, where
/// some changes required by new program version are required to blocks, but don't
/// notify a change). 
/// </summary>
public void UpdateBlockTexts()
{   
    // Bringing each block to the front forces it to redraw with its current text. Nothing is saved
    // for undo and nothing is marked modified.
    foreach (BlockDiagramView diagramView in Diagrams)
    {
        foreach (BlockView block in diagramView.BlockViews)
            block.BringToFront();
    }
}

/// <summary>
/// Clears the compilation errors.
/// </summary>
public void ClearCompilationErrors()
{
    foreach (BlockDiagramView diagramView in flatDiagramList)
        diagramView.ClearCompilationErrors();
}

/// <summary>
/// Notifies the compilation errors.
/// </summary>
/// <param name="invalidBlocks">The invalid blocks.</param>
public void NotifyCompilationErrors(List<BlockInstantiation> invalidBlocks)
{
    foreach (BlockDiagramView diagramView in flatDiagramList)
        diagramView.NotifyCompilationErrors(invalidBlocks);
}

/// <summary>
/// Undoes the last change.
/// </summary>
public void Undo()
{
    // If the manager has nothing to undo, the method returns here and does not rebuild anything.
    if (!undoRedoManager.UndoAvailable)
        return;
    // Undo returns a different system object, so all views and shared managers are rebuilt from
    // it. The undo manager itself does not save a new state here.
    DiagramSystem = undoRedoManager.Undo();
    CreateDiagrams();
    UpdateLinkLabelManager();
    UpdateUserParameterManager();
    DiagramSystem.UpdateSequenceNumbers();
    MarkAsModified();
    Changed?.Invoke();
}

/// <summary>
/// Redoes the last undo.
/// </summary>
public void Redo()
{
    if (!undoRedoManager.RedoAvailable)
        return;
    // Redo follows the same rebuild order as Undo so that both leave the view in the same
    // condition.
    DiagramSystem = undoRedoManager.Redo();
    CreateDiagrams();
    UpdateLinkLabelManager();
    UpdateUserParameterManager();
    DiagramSystem.UpdateSequenceNumbers();
    MarkAsModified();
    Changed?.Invoke();
}

/// <summary>
/// Cuts this instance.
/// </summary>
public void Cut() => SelectedDiagram.Cut();

/// <summary>
/// Copies this instance.
/// </summary>
public void Copy() => SelectedDiagram.Copy();

/// <summary>
/// Pastes this instance.
/// </summary>
public void Paste() => SelectedDiagram.Paste();

/// <summary>
/// Resets the current block diagram view.
/// </summary>
public void New(string driveType, decimal firmwareVersion)
{
    // Unlike Undo and Redo, this resets the undo history and clears the modified flag instead of
    // setting it.
    DiagramSystem = new BlockDiagramSystem(defaultName, driveType, firmwareVersion);
    CreateDiagrams();
    UpdateLinkLabelManager();
    UpdateUserParameterManager();
    undoRedoManager.Reset(DiagramSystem);
    IsModified = false;
    Changed?.Invoke();
}

/// <summary>
/// Loads the specified diagram system.
/// </summary>
/// <param name="newDiagramSystem">The new diagram system.</param>
public void Load(BlockDiagramSystem newDiagramSystem)
{
    DiagramSystem = newDiagramSystem;
    CreateDiagrams();
    UpdateLinkLabelManager();
    UpdateUserParameterManager();
    // Sequence numbers are recomputed before the undo manager is reset, so the reset state already
    // holds the renumbered blocks.
    DiagramSystem.UpdateSequenceNumbers();
    undoRedoManager.Reset(DiagramSystem);
    IsModified = false;
    Changed?.Invoke();
}

/// <summary>
/// Adds the diagram.
/// </summary>
public void AddDiagram()
{
    // Default name will be the base name followed by the first available letter from A
    string name = Strings.plcBlockDiagramNewDiagramName;
    // Tries the suffixes A to Z in order and picks the first one no sheet already uses. For
    // example, with "X A" and "X B" taken, the result is "X C". If all 26 are taken, the bare base
    // name is used, even if a sheet already has it.
    for (int i = 0; i < 26; ++i)
    {
        // 65 is the character code of 'A', so i from 0 to 25 gives the letters 'A' to 'Z'.
        char c = (char) (65 + i);  // A, B...
        string attempt = name + " " + c;
        bool isValid = true;
        foreach (var diagram in DiagramSystem.Blocks)
        {
            if (diagram.Name != attempt)
                continue;
            isValid = false;
            break;
        }
        if (!isValid)
            continue;
        name = attempt;
        break;
    }
    // AddBlock raises Blocks.Added, which builds and selects the new view through
    // OnTopLevelBlockAdded. The undo state is saved only after that has run.
    DiagramSystem.AddBlock(name);
    HideFoundBlocks();
    undoRedoManager.SaveState(DiagramSystem);
}

/// <summary>
/// Removes the diagram.
/// </summary>
/// <param name="diagram">The diagram.</param>
/// <exception cref="System.ApplicationException">Can only remove sheet diagrams</exception>
public void RemoveDiagram(BlockDiagramView diagram)
{
    // Only a Sheet may be removed. This keeps the Main diagram, which CreateDiagrams requires to
    // exist.
    if (diagram.DiagramType != DiagramType.Sheet)
        throw new ApplicationException("Can only remove sheet diagrams");
    // OnTopLevelBlockRemoved does the view cleanup through the Removed event. The undo state is
    // saved after that has run, as AddDiagram does.
    DiagramSystem.RemoveBlock(diagram.CompositeBlock);
    undoRedoManager.SaveState(DiagramSystem);
}

/// <summary>
/// Notifies the key pressed.
/// </summary>
/// <param name="key">The key.</param>
public void NotifyKeyPressed(System.Windows.Input.Key key)
{
    // Keys are ignored while the simulation runs, so the diagrams cannot be edited and undo and
    // redo do not change the system.
    if (IsSimulationRunning)
        return;
    // The selected diagram sees the key before undo or redo replace the system and rebuild the
    // views.
    SelectedDiagram.NotifyKeyPressed(key);
    // The modifier must be exactly Control. Ctrl+Shift+Z and similar combinations do nothing here.
    if ((key == System.Windows.Input.Key.Z) && (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control))
        Undo();
    if ((key == System.Windows.Input.Key.Y) && (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control))
        Redo();
}

/// <summary>
/// Make all the found blocks "hidden" again.
/// </summary>
public void HideFoundBlocks()
{
    foreach (BlockDiagramView diagramView in flatDiagramList)
        diagramView.FindBlocks(null);
}

/// <summary>
/// Add a diagram view for each composite block in the diagram system.
/// </summary>
private void CreateDiagrams()
{
    // At least one block is required, because block 0 becomes the Main diagram and
    // flatDiagramList[0] becomes the default selection.
    if (DiagramSystem.Blocks.Count < 1)
        throw new ApplicationException("System must have at least one block");
    // The selection is matched by name, because every view object is replaced. If no name matches,
    // the first view is selected.
    string savedDiagramName = "";
    if (selectedDiagram != null)
        savedDiagramName = selectedDiagram.Name;
    topLevelDiagrams.Clear();
    for (int i = 0; i < DiagramSystem.Blocks.Count; ++i)
    {
        BlockDiagramView blockDiagramView = CreateTopLevelDiagram(DiagramSystem.Blocks[i], i == 0);
        topLevelDiagrams.Add(blockDiagramView);
    }
    // The handlers are attached to the current system's Blocks. Each new system needs its own
    // subscription.
    DiagramSystem.Blocks.Added += OnTopLevelBlockAdded;
    DiagramSystem.Blocks.Removed += OnTopLevelBlockRemoved;
    CreateFlatDiagramList();
    // Restore view to the same diagram as before, if it still exists:
    selectedDiagram = flatDiagramList[0];
    foreach (BlockDiagramView blockDiagramView in flatDiagramList)
    {
        if (blockDiagramView.Name == savedDiagramName)
            selectedDiagram = blockDiagramView;
    }
    DiagramListChanged?.Invoke(this);
}

/// <summary>
/// Creates a top-level diagram view for the specified composite block.
/// </summary>
/// <param name="block">The composite block.</param>
/// <param name="isMainBlock">True if the block is the main block.</param>
/// <returns>Corresponding new diagram view object.</returns>
private BlockDiagramView CreateTopLevelDiagram(CompositeBlock block, bool isMainBlock)
{
    // Only the first top-level block gets the Main type, and RemoveDiagram refuses to remove that
    // type.
    DiagramType diagramType = isMainBlock ? DiagramType.Main : DiagramType.Sheet;
    BlockDiagramView blockDiagramView = new BlockDiagramView(block, diagramType, simpleBlockFinder, sourceDescriptionFinder);
    blockDiagramView.SubDiagramViewAdded += OnSubDiagramAdded;
    blockDiagramView.SubDiagramViewRemoved += OnSubDiagramRemoved;
    blockDiagramView.RequestFindBlocks += OnRequestFindBlocks;
    blockDiagramView.RequestHideFoundBlocks += OnRequestHideFoundBlocks;

    return blockDiagramView;
}

/// <summary>
/// Updates all the blocks' shared UserParameterDescriber objects.
/// </summary>
private void UpdateUserParameterManager()
{
    // The manager is rebuilt from scratch because blocks may have been removed or replaced. One
    // shared instance is then given to every view.
    userParameterManager.Clear();
    foreach (BlockDiagramView diagram in flatDiagramList)
    {
        foreach (BlockView blockView in diagram.BlockViews)
        {
            if (userParameterManager.IsUserParameterBlock(blockView.Block))
                userParameterManager.AddBlock(blockView.Block);
        }
    }
    foreach (BlockDiagramView diagram in flatDiagramList)
        diagram.UserParameterManager = userParameterManager;
}

/// <summary>
/// Updates all the blocks' shared LinkLabelManager objects.
/// </summary>
private void UpdateLinkLabelManager()
{
    linkLabelManager.Clear();
    foreach (BlockDiagramView diagram in flatDiagramList)
    {
        foreach (BlockView blockView in diagram.BlockViews)
        {
            // LinkFrom and LinkTo blocks register their labels under separate calls. A block
            // without a string first property or a connection point is skipped.
            if (blockView.Type == BlockType.LinkFrom)
            {
                // Get label from first property, and type from first connection point
                if ((blockView.Properties.Count > 0) && (blockView.Properties[0] is StringPropertyView) &&
                   (blockView.ConnectionPoints.Count > 0))
                {
                    string labelName = (blockView.Properties[0] as StringPropertyView)?.Value;
                    SignalType labelType = blockView.ConnectionPoints[0].SignalType;
                    linkLabelManager.AddLinkFromLabel(labelName, labelType);
                }
                continue;
            }
            if (blockView.Type != BlockType.LinkTo)
                continue;
            // Get label from first property, and type from first connection point
            if ((blockView.Properties.Count <= 0) || !(blockView.Properties[0] is StringPropertyView) ||
                (blockView.ConnectionPoints.Count <= 0)) 
                continue;
            string labelName2 = (blockView.Properties[0] as StringPropertyView)?.Value;
            SignalType labelType2 = blockView.ConnectionPoints[0].SignalType;
            linkLabelManager.AddLinkToLabel(labelName2, labelType2);
        }
    }
    foreach (BlockDiagramView diagram in flatDiagramList)
        diagram.LinkLabelManager = linkLabelManager;
}

/// <summary>
/// Marks as modified.
/// </summary>
private void MarkAsModified()
{
    // The date is stored as a short date string in the current culture and copied to every title
    // block.
    DiagramSystem.DateLastModified = DateTime.Now.ToShortDateString();
    foreach (BlockDiagramView diagramView in flatDiagramList)
        diagramView.TitleBlockView.DateLastSaved = DiagramSystem.DateLastModified;
    IsModified = true;
}

/// <summary>
/// Called when a top level block is added (when a sheet is added).
/// </summary>
/// <param name="block">The block.</param>
private void OnTopLevelBlockAdded(CompositeBlock block)
{
    BlockDiagramView blockDiagramView = CreateTopLevelDiagram(block, false);
    topLevelDiagrams.Add(blockDiagramView);
    CreateFlatDiagramList();
    DiagramListChanged?.Invoke(this);
    // The setter checks the flat list, so the new sheet is selected once the list and tabs are
    // rebuilt.
    SelectedDiagram = blockDiagramView;
    UpdateLinkLabelManager();
    UpdateUserParameterManager();
    DiagramSystem.UpdateSequenceNumbers();
    MarkAsModified();
    Changed?.Invoke();
}

/// <summary>
/// Called when a top level block is removed (when a sheet is removed).
/// </summary>
/// <param name="block">The block.</param>
private void OnTopLevelBlockRemoved(CompositeBlock block)
{
    // The selection moves to the Main diagram before the view is removed, so the removed view
    // never stays selected.
    SelectedDiagram = topLevelDiagrams[0];
    foreach (BlockDiagramView blockDiagramView in topLevelDiagrams)
    {
        if (blockDiagramView.CompositeBlock != block)
            continue;
        // Removing inside the foreach is allowed only because the loop breaks straight after.
        topLevelDiagrams.Remove(blockDiagramView);
        break;
    }
    CreateFlatDiagramList();
    DiagramListChanged?.Invoke(this);
    UpdateLinkLabelManager();
    UpdateUserParameterManager();
    DiagramSystem.UpdateSequenceNumbers();
    MarkAsModified();
    Changed?.Invoke();
}


/// <summary>
/// Called when sub diagram added.
/// </summary>
/// <param name="diagramView">The diagram view.</param>
/// <param name="subDiagramView">The sub diagram view.</param>
private void OnSubDiagramAdded(BlockDiagramView diagramView, BlockDiagramView subDiagramView)
{
    CreateFlatDiagramList();
    DiagramListChanged?.Invoke(this);
}


/// <summary>
/// Called when sub diagram removed.
/// </summary>
/// <param name="diagramView">The diagram view.</param>
/// <param name="subDiagramView">The sub diagram view.</param>
private void OnSubDiagramRemoved(BlockDiagramView diagramView, BlockDiagramView subDiagramView)
{
    CreateFlatDiagramList();
    DiagramListChanged?.Invoke(this);
}

/// <summary>
/// Recreates the flat diagram list based on the top level diagrams.
/// </summary>
private void CreateFlatDiagramList()
{
    // Handlers are detached from the old entries before the list is cleared. Without this, views
    // that are kept would receive each event twice.
    foreach (BlockDiagramView diagram in flatDiagramList)
    {
        diagram.Changed -= OnDiagramChanged;
        diagram.SequenceChanged -= OnDiagramSequenceChanged;
        diagram.BlockCompositionChanged -= OnDiagramBlockCompositionChanged;
        diagram.RequestDiagramChange -= OnRequestDiagramChange;
        diagram.TitleBlockView.RequestAuthorChange -= OnRequestAuthorChange;
        diagram.TitleBlockView.RequestProjectNameChange -= OnRequestProjectNameChange;
        diagram.TitleBlockView.RequestRevisionChange -= OnRequestRevisionChange;
        diagram.TitleBlockView.RequestIdChange -= OnRequestIDChange;
    }
    flatDiagramList.Clear();
    foreach (BlockDiagramView diagram in topLevelDiagrams)
        AddDiagramToFlatList(diagram);
    // Update title block properties:
    for (int i = 0; i < flatDiagramList.Count; ++i)
    {
        var diagram = flatDiagramList[i];
        diagram.TitleBlockView.Revision = DiagramSystem.Revision;
        diagram.TitleBlockView.Id = DiagramSystem.Id;
        diagram.TitleBlockView.ProjectName = DiagramSystem.Name;
        diagram.TitleBlockView.Author = DiagramSystem.Author;
        diagram.TitleBlockView.DateLastSaved = DiagramSystem.DateLastModified;
        diagram.TitleBlockView.SheetNumber = i + 1;
        diagram.TitleBlockView.TotalSheetCount = flatDiagramList.Count;
    }
    foreach (BlockDiagramView diagram in flatDiagramList)
    {
        diagram.Changed += OnDiagramChanged;
        diagram.SequenceChanged += OnDiagramSequenceChanged;
        diagram.RequestDiagramChange += OnRequestDiagramChange;
        diagram.BlockCompositionChanged += OnDiagramBlockCompositionChanged;
        diagram.TitleBlockView.RequestAuthorChange += OnRequestAuthorChange;
        diagram.TitleBlockView.RequestProjectNameChange += OnRequestProjectNameChange;
        diagram.TitleBlockView.RequestRevisionChange += OnRequestRevisionChange;
        diagram.TitleBlockView.RequestIdChange += OnRequestIDChange;
    }
}

/// <summary>
/// Adds the diagram to the flat list.
/// </summary>
/// <param name="diagram">The diagram.</param>
private void AddDiagramToFlatList(BlockDiagramView diagram)
{
    // Each parent comes before its sub-diagrams, depth first, and this order sets the sheet
    // numbering.
    flatDiagramList.Add(diagram);
    foreach (BlockDiagramView subDiagram in diagram.SubDiagrams)
        AddDiagramToFlatList(subDiagram);
}

/// <summary>
/// Called when diagram change requested.
/// </summary>
/// <param name="compositeBlock">The block to display in the diagram.</param>
private void OnRequestDiagramChange(CompositeBlock compositeBlock)
{
    foreach (BlockDiagramView diagramView in flatDiagramList)
    {
        if (diagramView.CompositeBlock != compositeBlock)
            continue;
        SelectedDiagram = diagramView;
        return;
    }
}

/// <summary>
/// Called when diagram changed.
/// </summary>
private void OnDiagramBlockCompositionChanged()
{
    // Only the user parameters are refreshed here. No undo state is saved and nothing is marked
    // modified.
    UpdateUserParameterManager();
}

/// <summary>
/// Called when diagram changed.
/// </summary>
private void OnDiagramChanged()
{
    // The state is saved first, so undo snapshots follow each diagram change in order.
    undoRedoManager.SaveState(DiagramSystem);
    UpdateLinkLabelManager();
    DiagramSystem.UpdateSequenceNumbers();
    MarkAsModified();
    HideFoundBlocks();
    Changed?.Invoke();
}


/// <summary>
/// Called when diagram sequence changed.
/// </summary>
private void OnDiagramSequenceChanged()
{
    undoRedoManager.SaveState(DiagramSystem);
    MarkAsModified();
    HideFoundBlocks();
    Changed?.Invoke();
}


/// <summary>
/// Invoked when undo redo availability is changed.
/// </summary>
/// <param name="undoAvailable">if set to <c>true</c> [undo available].</param>
/// <param name="redoAvailable">if set to <c>true</c> [redo available].</param>
private void OnUndoRedoAvailabilityChanged(bool undoAvailable, bool redoAvailable) => 
    UndoRedoAvailabilityChanged?.Invoke(this, undoAvailable, redoAvailable);

/// <summary>
/// Called when revision change requested.
/// </summary>
/// <param name="blockDiagramView">The block diagram view that requested the change.</param>
/// <param name="revision">The new revision.</param>
private void OnRequestRevisionChange(BlockDiagramView blockDiagramView, string revision)
{
    // Revision and Id changes raise Changed but do not mark the system modified or save an undo
    // state.
    DiagramSystem.Revision = revision;
    foreach (BlockDiagramView diagramView in flatDiagramList)
        diagramView.TitleBlockView.Revision = revision;
    Changed?.Invoke();
}

/// <summary>
/// Called when ID change requested.
/// </summary>
/// <param name="blockDiagramView">The block diagram view that requested the change.</param>
/// <param name="ID">The ID.</param>
private void OnRequestIDChange(BlockDiagramView blockDiagramView, string ID)
{
    DiagramSystem.Id = ID;
    foreach (BlockDiagramView diagramView in flatDiagramList)
        diagramView.TitleBlockView.Id = ID;
    Changed?.Invoke();
}

/// <summary>
/// Called when the project name change is requested.
/// </summary>
/// <param name="blockDiagramView">The block diagram view.</param>
/// <param name="name">The new name for the project.</param>
private void OnRequestProjectNameChange(BlockDiagramView blockDiagramView, string name)
{
    // Name and Author changes update the views only and raise no Changed event.
    DiagramSystem.Name = name;
    foreach (BlockDiagramView diagramView in flatDiagramList)
        diagramView.TitleBlockView.ProjectName = name;
}

/// <summary>
/// Called when author change is requested.
/// </summary>
/// <param name="blockDiagramView">The block diagram view that requested the change.</param>
/// <param name="name">The new name for the author</param>
private void OnRequestAuthorChange(BlockDiagramView blockDiagramView, string name)
{
    DiagramSystem.Author = name;
    foreach (BlockDiagramView diagramView in flatDiagramList)
        diagramView.TitleBlockView.Author = name;
}

/// <summary>
/// Called when find blocks requested.
/// </summary>
/// <param name="blockView">The block view.</param>
private void OnRequestFindBlocks(BlockView blockView)
{
    foreach (BlockDiagramView diagramView in flatDiagramList)
    {
        // Any active selection in every view is cancelled before the search results are
        // highlighted.
        diagramView.SelectionManager.Cancel();
        diagramView.FindBlocks(blockView);
    }
}


/// <summary>
/// Called when find block hiding requested.
/// </summary>
/// <param name="blockView">The block that triggered it.</param>
private void OnRequestHideFoundBlocks(BlockView blockView)
{
    HideFoundBlocks();
}


public delegate void ChangedEventHandler();
public delegate void DiagramListChangedEventHandler(BlockDiagramSystemView diagramSystem);

/// <summary>
///   Event occuring when the selected diagram changes.
/// </summary>
/// <param name="selectedDiagram">The selected diagram.</param>
public delegate void SelectionChangedEventHandler(BlockDiagramView selectedDiagram);
public delegate void SimulationStateChangedEventHandler(BlockDiagramSystemView diagramSystem, bool isRunning);
public delegate void UndoRedoAvailabilityChangedEventHandler(BlockDiagramSystemView diagramSystem, bool undoAvailable, bool redoAvailable);

private readonly string defaultName;
private readonly FindSimpleBlockDelegate simpleBlockFinder;
private readonly FindSourceDescriptionDelegate sourceDescriptionFinder;
private readonly BasicCollection<BlockDiagramView> flatDiagramList =
   new BasicCollection<BlockDiagramView>();
private readonly LinkLabelManager linkLabelManager = new LinkLabelManager();
private readonly List<BlockDiagramView> topLevelDiagrams = new List<BlockDiagramView>();
private readonly UserParameterManager userParameterManager = new UserParameterManager();

private readonly UndoRedoManager undoRedoManager;
private bool isSimulationRunning;
private BlockDiagramView selectedDiagram;
private bool showErrors;
}
}

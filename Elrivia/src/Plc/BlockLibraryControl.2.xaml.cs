/*
 * Shows a block library as a tree of groups and lists the entries of the selected group as block,
 * composite or connector graphics that can be dragged out. Assigning Library rebuilds the tree,
 * selects the first group and fills the entry panel. Each created tree item and view is stored in
 * a dictionary, so event handlers get the group or library entry from the sender. A left mouse
 * press on a graphic starts a copy drag that carries the entry and the click point.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Elrivia.Plc
{
    /// <summary>
    /// Control that displays a block library, organized into block groups.
    /// </summary>
    public partial class BlockLibraryControl : UserControl
    {
        /// <summary>
        /// Create a block library control.
        /// </summary>
        public BlockLibraryControl()
        {
            InitializeComponent();
            // The control stays disabled until a non-null Library is assigned.
            IsEnabled = false;
        }

        /// <summary>
        /// The block library to be edited.
        /// </summary>
        public BlockLibrary Library
        {
            get
            {
                return library;
            }
            set
            {
                library = value;
                // A null library empties the tree and disables the control, but the entry panel
                // keeps its last contents.
                if (library == null)
                {
                    IsEnabled = false;
                    blockGroupsTreeViewItem.Items.Clear();
                    return;
                }
                IsEnabled = true;
                CreateSelectionTree();
                if (blockGroupsTreeViewItem.Items.Count > 0)
                {
                    // selectedGroup is set before SelectItem, and LoadSelectedGroup is called
                    // directly afterwards, so the first group's entries are shown whether or not
                    // the selection raises Selected.
                    selectedGroup = treeItemGroupMap [blockGroupsTreeViewItem.Items[0] as TreeViewItem];
                    SelectItem(blockGroupsTreeViewItem.Items [0] as TreeViewItem);
                    LoadSelectedGroup();
                }
            }
        }

        private void CreateSelectionTree()
        {
            blockGroupsTreeViewItem.Items.Clear();
            foreach (var group in library.Groups)
            {
                // The header places the group icon beside its name; the negative side margins pull
                // the panel past the tree item's indentation.
                var headerPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(-20, 0, -20, 0),
                    Width = 140
                };
                Image image = new Image
                {
                    Source = group.Icon
                };
                headerPanel.Children.Add(image);
                Label label = new Label
                {
                    Content = group.Name,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                };
                headerPanel.Children.Add(label);
                
                var item = new TreeViewItem
                {
                    Header = headerPanel
                };
                // Each item is mapped to its group so OnGroupSelected can look the group up from
                // the sender.
                item.Selected += OnGroupSelected;
                blockGroupsTreeViewItem.Items.Add(item);
                treeItemGroupMap.Add(item, group);
            }
        }

        private void OnGroupSelected(object sender, RoutedEventArgs arguments)
        {
            // The sender must be one of the items added in CreateSelectionTree, or the dictionary
            // lookup throws.
            selectedGroup = treeItemGroupMap [sender as TreeViewItem];
            LoadSelectedGroup();
        }

        private void LoadSelectedGroup()
        {
            // The panel is cleared first, so switching groups replaces the graphics rather than
            // appending to them.
            blockSelectionStackPanel.Children.Clear();
            if (selectedGroup != null)
            {
                foreach (BlockLibraryEntry entry in selectedGroup.Entries)
                {
                    // Null entries are skipped, and entry types without a case add nothing.
                    if (entry != null)
                    {
                        switch (entry)
                        {
                            case SimpleBlockLibraryEntry simpleEntry:
                                blockSelectionStackPanel.Children.Add(CreateSimpleBlockGraphic(simpleEntry));
                                break;
                            case CompositeBlockLibraryEntry compositeEntry:
                                blockSelectionStackPanel.Children.
                                    Add(CreateCompositeBlockGraphic(compositeEntry));
                                break;
                            case InternalConnectorLibraryEntry connectorEntry:
                                blockSelectionStackPanel.Children.Add(CreateInternalConnectorGraphic(connectorEntry));
                                break;
                        }
                    }
                }
            }
        }

        private UserControl CreateSimpleBlockGraphic(SimpleBlockLibraryEntry entry)
        {
            // The entry's block is wrapped in an instantiation at a default Position, only for
            // display in the library.
            var blockView = new BlockView(new BlockInstantiation(entry.Block, new Position()), null);
            // Registering the view lets OnBlockMouseLeftButtonPressed find the library entry when
            // a drag starts.
            blockViewEntryMap.Add(blockView, entry);
            blockView.MouseLeftButtonPressed += OnBlockMouseLeftButtonPressed;
            
            switch (blockView.Type)
            {
                case BlockType.Function:
                    return new FunctionBlockGraphic(blockView, false);
                case BlockType.Input:
                case BlockType.Output:
                case BlockType.Constant:
                    return new InputOutputGraphic(blockView, false);
                case BlockType.LinkTo:
                case BlockType.LinkFrom:
                    return new LinkBlockGraphic(blockView, false);
                default:
                    // Any block type not matched above makes the whole group load fail with this
                    // exception.
                    throw new ApplicationException("Unknown block type");
            }
        }

        private UserControl CreateCompositeBlockGraphic(CompositeBlockLibraryEntry entry)
        {
            var blockView = new BlockView(new BlockInstantiation(entry.TemplateBlock, new Position()), null);
            blockViewEntryMap.Add(blockView, entry);
            blockView.MouseLeftButtonPressed += OnBlockMouseLeftButtonPressed;

            // Composite entries always use the function block graphic, built from the entry's
            // template block.
            return new FunctionBlockGraphic(blockView, false);
        }

        private UserControl CreateInternalConnectorGraphic(InternalConnectorLibraryEntry entry)
        {
            var signalType = entry.Type;
            var direction = entry.Direction;
            // The connector is named "In" for input direction and "Out" for every other direction.
            var connectorInstantiation = new InternalConnector(new Connector(
                direction == SignalDirection.Input ? "In" : "Out", direction,
                signalType));
            var connectorView = new InternalConnectorView(connectorInstantiation);
            connectorViewEntryMap.Add(connectorView, entry);
            connectorView.MouseLeftButtonPressed += OnConnectorMouseLeftButtonPressed;
            return new InternalConnectorGraphic(connectorView, false);
        }

        private void OnBlockMouseLeftButtonPressed(BlockView blockView, Point clickPosition)
        {
            // The drag carries the library entry and the click position, not the view, so the drop
            // target can create its own instance.
            var dragData = new BlockDragData(blockViewEntryMap[blockView], clickPosition);
            // DoDragDrop blocks until the drop finishes; a drop target must ask for the
            // BlockDataObjectFormat key to read the data.
            DragDrop.DoDragDrop(this, new DataObject(BlockDataObjectFormat, dragData), DragDropEffects.Copy);
        }

        private void OnConnectorMouseLeftButtonPressed(InternalConnectorView connectorView, Point clickPosition)
        {
            // Connector entries are carried by the same BlockDragData type and format as blocks.
            var dragData = new BlockDragData(connectorViewEntryMap[connectorView], clickPosition);
            DragDrop.DoDragDrop(this, new DataObject(BlockDataObjectFormat, dragData), DragDropEffects.Copy);
        }

        private void SelectItem (TreeViewItem item)
        {
            try
            {
                // The non-public TreeViewItem.Select(bool) is called through reflection; if the
                // method is not found, the null-conditional call does nothing.
                typeof(TreeViewItem)
                    .GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic)
                    ?.Invoke(item, new object[] {true});
            }
            catch
            {
                // for some reason the above line throws an exception, but
                // it seems to work despite that
            }
        }

        // -- Private --
        private const string BlockDataObjectFormat = "Block";
        /// <summary>
        /// Maps each block view created by LoadSelectedGroup to its library entry for the drag
        /// handler.
        /// </summary>
        private readonly Dictionary<BlockView, BlockLibraryEntry> blockViewEntryMap =
            new Dictionary<BlockView, BlockLibraryEntry>();
        /// <summary>
        /// Maps each connector view to its library entry, like blockViewEntryMap.
        /// </summary>
        private readonly Dictionary<InternalConnectorView, BlockLibraryEntry> connectorViewEntryMap =
            new Dictionary<InternalConnectorView, BlockLibraryEntry>();
        private BlockLibrary library;
        /// <summary>
        /// Group whose entries are shown; set by the Library setter and by OnGroupSelected.
        /// </summary>
        private BlockLibraryGroup selectedGroup;
        /// <summary>
        /// Maps tree items to their groups, filled by CreateSelectionTree.
        /// </summary>
        private readonly Dictionary<TreeViewItem, BlockLibraryGroup> treeItemGroupMap =
            new Dictionary<TreeViewItem, BlockLibraryGroup>();
    }
}

/*
 * Presents a block library as a tree of groups and, for the selected group, a stack of preview
 * graphics that can be dragged onto another surface. Assigning Library enables the control,
 * rebuilds one tree item per group, and loads the first group's entries. Selecting a tree item
 * reloads the stack. Each preview is built around a view object. Dictionaries map tree items back
 * to groups and views back to library entries, so a left-button press can start a copy drag whose
 * payload is the originating entry plus the click point.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Windows;
using System.Windows.Controls;
using Elrivia.Plc;
using Point = System.Windows.Point;

namespace Elrivia.Plc
{
   public partial class BlockLibraryControl
   {
      public BlockLibraryControl()
      {
         InitializeComponent();
         // Stays disabled until a library is assigned, since there is nothing to show or drag yet.
         IsEnabled = false;
      }

      public BlockLibrary Library
      {
         get => library;
         set
         {
            library = value;
            // A null library disables the control and removes the group items from the tree.
            if (library == null)
            {
               IsEnabled = false;
               blockGroupsTreeViewItem.Items.Clear();
            }
            else
            {
               IsEnabled = true;
               CreateSelectionTree();
               // An empty library leaves selectedGroup and the block stack as they were, because
               // there is no first item to select.
               if (blockGroupsTreeViewItem.Items.Count > 0)
               {
                  // The first group is recorded and loaded directly, so its blocks appear even
                  // when the reflective selection in SelectItem has no effect.
                  selectedGroup = treeItemGroupMap[blockGroupsTreeViewItem.Items[0] as TreeViewItem];
                  SelectItem(blockGroupsTreeViewItem.Items[0] as TreeViewItem);
                  LoadSelectedGroup();
               }
            }
         }
      }

      private void CreateSelectionTree()
      {
         blockGroupsTreeViewItem.Items.Clear();
         // Each group becomes a tree item whose header shows its icon and name. The item is
         // registered in treeItemGroupMap so OnGroupSelected can find the group again from the
         // event sender.
         foreach (var blockLibraryGroup in library.Groups)
         {
            var stackPanel = new StackPanel()
            {
               Orientation = System.Windows.Controls.Orientation.Horizontal,
               Margin = new Thickness(-20, 0, -20, 0),
               Width = 140
            };
            var image = new Image {Source = blockLibraryGroup.Icon};
            stackPanel.Children.Add(image);
            var label = new Label
            {
               Content = blockLibraryGroup.Name,
               VerticalContentAlignment = VerticalAlignment.Center
            };
            stackPanel.Children.Add(label);
            var item = new TreeViewItem() { Header = stackPanel };
            item.Selected += OnGroupSelected;
            blockGroupsTreeViewItem.Items.Add(item);
            treeItemGroupMap.Add(item, blockLibraryGroup);
         }
      }

      private void OnGroupSelected(object sender, RoutedEventArgs arguments)
      {
         // sender is the tree item the handler was attached to in CreateSelectionTree, so the
         // lookup finds its group.
         selectedGroup = treeItemGroupMap[sender as TreeViewItem];
         LoadSelectedGroup();
      }

      private void LoadSelectedGroup()
      {
         // The stack is rebuilt from scratch on each selection, and entries of any type not
         // matched below get no graphic.
         blockSelectionStackPanel.Children.Clear();
         if (selectedGroup != null)
         {
            foreach (var entry in selectedGroup.Entries)
            {
               switch (entry)
               {
                  case SimpleBlockLibraryEntry simpleBlockLibraryEntry:
                     blockSelectionStackPanel.Children.Add(CreateSimpleBlockGraphic(simpleBlockLibraryEntry));
                     break;
                  case CompositeBlockLibraryEntry compositeBlockLibraryEntry:
                     blockSelectionStackPanel.Children.Add(CreateCompositeBlockGraphic(compositeBlockLibraryEntry));
                     break;
                  case InternalConnectorLibraryEntry internalConnectorLibraryEntry:
                     blockSelectionStackPanel.Children.Add(CreateInternalConnectorGraphic(internalConnectorLibraryEntry));
                     break;
               }
            }
         }
      }

      private UserControl CreateSimpleBlockGraphic(SimpleBlockLibraryEntry entry)
      {
         // The block is instantiated at a default Position only to render a preview. The view is
         // mapped to its entry so a later press can report which library entry is being dragged.
         var blockView = new BlockView(new BlockInstantiation(entry.Block, new Position()), null);
         blockViewEntryMap.Add(blockView, entry);
         blockView.MouseLeftButtonPressed += OnBlockMouseLeftButtonPressed;
         // The graphic class follows the block's type, and a type outside these cases throws
         // rather than leaving an empty slot.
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
               throw new ApplicationException("Unknown block type");
         }
      }

      private UserControl CreateCompositeBlockGraphic(CompositeBlockLibraryEntry entry)
      {
         // Composite entries preview their template block and use the function-block graphic
         // whatever its type.
         var blockView = new BlockView(new BlockInstantiation(entry.TemplateBlock, new Position()), null);
         blockViewEntryMap.Add(blockView, entry);
         blockView.MouseLeftButtonPressed += OnBlockMouseLeftButtonPressed;
         return new FunctionBlockGraphic(blockView, false);
      }

      private UserControl CreateInternalConnectorGraphic(InternalConnectorLibraryEntry entry)
      {
         var signalType = entry.Type;
         var signalDirection = entry.Direction;
         // The preview connector is named "In" for the input direction and "Out" for any other
         // direction, and carries the entry's signal type.
         var connectorView = new InternalConnectorView(new InternalConnector(new Connector(signalDirection == SignalDirection.Input ? "In" : "Out", signalDirection, signalType)));
         connectorViewEntryMap.Add(connectorView, entry);
         connectorView.MouseLeftButtonPressed += OnConnectorMouseLeftButtonPressed;
         return new InternalConnectorGraphic(connectorView, false);
      }

      private void OnBlockMouseLeftButtonPressed(BlockView blockView, Point clickPosition)
      {
         var dragData = new BlockDragData(blockViewEntryMap[blockView], clickPosition);
         // Blocks and connectors share the "Block" data format, so a drop target reads one format
         // and gets a BlockDragData either way. DragDrop.DoDragDrop returns only when the drag
         // ends.
         DragDrop.DoDragDrop(this, new DataObject(BlockDataObjectFormat, dragData), DragDropEffects.Copy);
      }

      private void OnConnectorMouseLeftButtonPressed(InternalConnectorView connectorView, Point clickPosition)
      {
         var dragData = new BlockDragData(connectorViewEntryMap[connectorView], clickPosition);
         DragDrop.DoDragDrop(this, new DataObject(BlockDataObjectFormat, dragData), DragDropEffects.Copy);
      }

      private void SelectItem(TreeViewItem item)
      {
         try
         {
            // Calls TreeViewItem's non-public Select(bool) through reflection. If the method is
            // not found, the null-conditional call does nothing, and any exception it throws is
            // swallowed, so selection is best effort.
            typeof(TreeViewItem).GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(item, new object[] {true});
         }
         catch
         {
            // ignored
         }
      }

      private BlockLibrary library;
      private BlockLibraryGroup selectedGroup;
      /// <summary>
      /// Maps each preview view back to the library entry it was built from, for use in the drag
      /// handlers.
      /// </summary>
      private readonly Dictionary<BlockView, BlockLibraryEntry> blockViewEntryMap = new Dictionary<BlockView, BlockLibraryEntry>();
      private readonly Dictionary<InternalConnectorView, BlockLibraryEntry> connectorViewEntryMap = new Dictionary<InternalConnectorView, BlockLibraryEntry>();
      private readonly Dictionary<TreeViewItem, BlockLibraryGroup> treeItemGroupMap = new Dictionary<TreeViewItem, BlockLibraryGroup>();

      /// <summary>
      /// Data format key placed on every drag this control starts; drop targets must ask for the
      /// same string.
      /// </summary>
      private const string BlockDataObjectFormat = "Block";
   }
}

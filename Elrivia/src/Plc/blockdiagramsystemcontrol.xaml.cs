/*
 * Shows each diagram of a block diagram system as a tab and keeps the selected tab and the
 * system's selected diagram in step in both directions. Setting DiagramSystem builds the tabs,
 * then subscribes to the system's list and selection events. A list change rebuilds every tab, and
 * per-diagram events recolor or rename one header. Each header is a Grid holding a Rectangle at
 * child 0 and a TextBlock at child 1, an order that UpdateTabHeader and OnNameChanged rely on.
 * Tabs are found through diagramTabMap, keyed by diagram view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace Elrivia.Plc
{
    /// <summary>
    /// Code behind for BlockDiagramSystemControl.xaml
    /// </summary>
    public partial class BlockDiagramSystemControl : UserControl
    {
        /// <summary>
        /// Maps each diagram view to its tab. It is rebuilt by CreateTabs and emptied when the
        /// system is set to null.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<BlockDiagramView, TabItem> diagramTabMap = new System.Collections.Generic.Dictionary<BlockDiagramView, TabItem>();
        /// <summary>
        /// One blur instance is shared by every header rectangle to soften its color strip.
        /// </summary>
        private readonly BlurEffect blurEffect;
        private BlockDiagramSystemView diagramSystem;


        public BlockDiagramSystemControl()
        {
            InitializeComponent();

            blurEffect = new BlurEffect
                         {
                             Radius = 10
                         };

            // CreateTabs removes and re-adds this handler around each rebuild.
            mainTabControl.SelectionChanged += this.OnTabSelectionChanged;
        }


        public BlockDiagramSystemView DiagramSystem
        {
            get
            {
                return diagramSystem;
            }
            set
            {
                // Assigning the current system again does nothing, so the tabs are not rebuilt.
                if(value != diagramSystem)
                {
                    // Clearing to null detaches the previous system's list and selection handlers.
                    if(null == value)
                    {
                        diagramSystem.DiagramListChanged -= this.OnDiagramListChanged;
                        diagramSystem.SelectionChanged -= this.OnSelectedDiagramChanged;
                        mainTabControl.Items.Clear();
                        diagramTabMap.Clear();
                        diagramSystem = null;
                    }
                    else
                    {
                        if(null != diagramSystem)
                        {
                            diagramSystem.DiagramListChanged -= this.OnDiagramListChanged;
                            diagramSystem.SelectionChanged -= this.OnSelectedDiagramChanged;
                        }
                        // Assigned before CreateTabs because CreateTabs reads Diagrams and
                        // SelectedDiagram from this field.
                        diagramSystem = value;
                        this.CreateTabs();
                        diagramSystem.DiagramListChanged += this.OnDiagramListChanged;
                        diagramSystem.SelectionChanged += this.OnSelectedDiagramChanged;
                    }
                }
            }
        }


        private void CreateTabs()
        {
            // Detached so that clearing and refilling the items does not write a changing
            // selection back into the system.
            mainTabControl.SelectionChanged -= this.OnTabSelectionChanged;

            mainTabControl.Items.Clear();
            diagramTabMap.Clear();

            foreach(BlockDiagramView diagramView in diagramSystem.Diagrams)
            {
                BlockDiagramGraphic blockDiagram = new BlockDiagramGraphic();
                blockDiagram.DiagramView = diagramView;

                System.Windows.Controls.Grid tabHeader = new System.Windows.Controls.Grid();

                System.Windows.Shapes.Rectangle tabHeaderEffect = new System.Windows.Shapes.Rectangle();
                // Error takes priority over found blocks, which takes priority over no highlight.
                // UpdateTabHeader applies the same order.
                if(diagramView.IsShowingError)
                {
                    tabHeaderEffect.Fill = System.Windows.Media.Brushes.Red;
                }
                else if(diagramView.ContainsFoundBlocks)
                {
                    tabHeaderEffect.Fill = System.Windows.Media.Brushes.CornflowerBlue;
                }
                else
                {
                    tabHeaderEffect.Fill = System.Windows.Media.Brushes.Transparent;
                }
                // Rectangle is added first and text second, so the text draws on top of the
                // blurred color and sits at child index 1.
                tabHeaderEffect.Opacity = 0.7;
                tabHeaderEffect.Effect = this.blurEffect;
                tabHeader.Children.Add(tabHeaderEffect);

                TextBlock tabHeaderText = new TextBlock();
                tabHeaderText.Text = diagramView.Name;
                tabHeader.Children.Add(tabHeaderText);

                TabItem diagramTab = new TabItem();
                diagramTab.Header = tabHeader;
                diagramTab.Content = blockDiagram;
                // Tag lets OnTabSelectionChanged map the selected tab back to its diagram view.
                diagramTab.Tag = diagramView;
                mainTabControl.Items.Add(diagramTab);

                diagramView.NameChanged += this.OnNameChanged;
                diagramView.FoundBlockStatusChanged += this.OnFoundBlockStatusChanged;
                diagramView.ErrorStatusChanged += this.OnErrorStatusChanged;

                // Dictionary.Add throws if the same view appears twice in Diagrams.
                diagramTabMap.Add(diagramView, diagramTab);
            }

            // SelectedDiagram must be one of the listed diagrams, or the indexer throws. The
            // selection is set while the handler is still detached, so it is not echoed back into
            // the system.
            mainTabControl.SelectedItem = diagramTabMap[diagramSystem.SelectedDiagram];
            mainTabControl.SelectionChanged += this.OnTabSelectionChanged;
        }


        private void UpdateTabHeader(BlockDiagramView diagramView)
        {
            // Views without a tab are ignored.
            if(diagramTabMap.ContainsKey(diagramView))
            {
                // Relies on the header layout from CreateTabs, with the Rectangle at child 0.
                System.Windows.Shapes.Rectangle tabHeader = (diagramTabMap[diagramView].Header as Grid).Children[0] as System.Windows.Shapes.Rectangle;

                if(diagramView.IsShowingError)
                {
                    tabHeader.Fill = System.Windows.Media.Brushes.Red;
                }
                else if(diagramView.ContainsFoundBlocks)
                {
                    tabHeader.Fill = System.Windows.Media.Brushes.CornflowerBlue;
                }
                else
                {
                    tabHeader.Fill = System.Windows.Media.Brushes.Transparent;
                }
            }
        }


        private void OnFoundBlockStatusChanged(BlockDiagramView diagramView, bool containsFoundBlocks)
        {
            this.UpdateTabHeader(diagramView);
        }


        private void OnErrorStatusChanged(BlockDiagramView diagramView, bool containsErrors)
        {
            this.UpdateTabHeader(diagramView);
        }


        private void OnSelectedDiagramChanged(BlockDiagramView selectedDiagram)
        {
            // Throws if the selected diagram has no tab. Setting SelectedItem raises the tab
            // control's SelectionChanged, which runs OnTabSelectionChanged.
            mainTabControl.SelectedItem = diagramTabMap[selectedDiagram];
        }


        private void OnDiagramListChanged(BlockDiagramSystemView diagramSystem)
        {
            // Rebuilds all tabs, so each diagram gets a new graphic and header.
            this.CreateTabs();
        }


        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            TabItem selectedTabItem = mainTabControl.SelectedItem as TabItem;
            if(null != selectedTabItem)
            {
                // Tag is cast back to a view. A tab whose Tag is not a view yields null here.
                diagramSystem.SelectedDiagram = (selectedTabItem.Tag as BlockDiagramView);
            }
        }


        private void OnNameChanged(BlockDiagramView diagramView, string name)
        {
            // Guards only against an empty map. A view missing from a non-empty map still throws
            // at the indexer.
            if(diagramTabMap.Count > 0)
            {
                ((diagramTabMap[diagramView].Header as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.TextBlock).Text = name;
            }
        }
    }
}

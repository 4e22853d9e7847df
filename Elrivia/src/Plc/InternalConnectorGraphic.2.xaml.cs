/*
 * Draws an internal connector in a WPF user control: its name, a connection point graphic with the
 * label hidden, and placement on a parent Canvas at the view's position. In functional mode it
 * shows a selection highlight, offers rename through a context menu or a double-click, forwards
 * left-button presses and releases with canvas-relative positions, and follows the view's Moved,
 * SelectionStateChanged and NameChanged events. In non-functional mode it only forwards presses
 * and drops the inner canvas margin. Mouse and menu handling do nothing while the view reports a
 * running simulation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrivia.Plc {
    /// <summary>
    /// Interaction logic for InternalConnectorGraphic.xaml
    /// </summary>
    public partial class InternalConnectorGraphic : UserControl {
        /// <summary>
        /// Opacity of the selection rectangle while selected. Unselected is always 0.0, so the
        /// rectangle is fully hidden.
        /// </summary>
        private const double SelectionOpacity = 0.2;

        private readonly InternalConnectorView connectorView;
        /// <summary>
        /// Fixed in the constructor. It decides which handlers are attached and whether a
        /// double-click renames.
        /// </summary>
        private bool isFunctional;

        public InternalConnectorGraphic( InternalConnectorView connectorView, bool isFunctional ): base() {
            this.connectorView = connectorView;
            this.isFunctional = isFunctional;
            InitializeComponent();
            
            // Initialise.
            titleTextBlock.Text = connectorView.Name;
            var connectionPointGraphic = new ConnectionPointGraphic( connectorView.ConnectionPoint, isFunctional );
            connectionPointGraphic.HideLabel = true;
            connectorCanvas.Children.Add( connectionPointGraphic );
            // Canvas.Left and Canvas.Top are attached properties, so they only position the
            // control when its parent is a Canvas.
            SetValue( Canvas.LeftProperty, connectorView.Position.X);
            SetValue( Canvas.TopProperty, connectorView.Position.Y);
            if ( isFunctional ) {
                connectorCanvas.Cursor = Cursors.Hand;
                // The current selection is read once here, because later changes arrive only
                // through SelectionStateChanged.
                selectionRectangle.Opacity = connectorView.IsSelected ? SelectionOpacity  :  0.0;
                CreateContextMenu();
                connectorCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                connectorCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
                // These subscriptions are made only in functional mode. A non-functional graphic
                // therefore keeps its initial position, name and selection look.
                connectorView.SelectionStateChanged += OnSelectionStateChanged;
                connectorView.Moved += OnMoved;
                connectorView.NameChanged += OnNameChanged;
            } else {
                // A non-functional graphic only forwards presses to the view; it offers no rename,
                // and button releases are never forwarded.
                connectorCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                // A default Thickness is zero on every side.
                mainCanvas.Margin = new Thickness();
            }
        }

        private void CreateContextMenu() {
            connectorCanvas.ContextMenu = new ContextMenu();
            // The opening handler can cancel the menu before it is shown.
            connectorCanvas.ContextMenuOpening += OnContextMenuOpening;
            var changeNameMenuItem = new MenuItem();
            changeNameMenuItem.Header = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcChangeNameMenuItemText;
            changeNameMenuItem.Click += OnChangeNameMenuItemClick;
            connectorCanvas.ContextMenu.Items.Add( changeNameMenuItem );
        }

        private void OnContextMenuOpening( object sender, ContextMenuEventArgs eventArguments ) {
            if ( connectorView.IsSimulationRunning ) {
                // Marking the event handled stops the context menu from opening, so no rename is
                // possible during a simulation.
                eventArguments.Handled = true;
            }
        }

        private void OnChangeNameMenuItemClick( object sender, RoutedEventArgs eventArguments ) {
            OpenChangeNameDialog();

        }

        private void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs eventArguments ) {
            if ( connectorView.IsSimulationRunning ) {
                return;
            } 
            // The first press of a double-click arrives with ClickCount 1 and has already been
            // reported as a press. Only the second press of a functional graphic opens the dialog.
            if ( isFunctional && eventArguments.ClickCount == 2 ) {
                OpenChangeNameDialog();
                // ShowDialog is modal, so this notification is sent only after the dialog closes,
                // whether or not the name changed.
                connectorView.NotifyMouseDoubleClick();
                return;
            }
            // The position is relative to connectorCanvas, not to the Canvas that holds this
            // control.
            Point position =  eventArguments.GetPosition( connectorCanvas );
            connectorView.NotifyLeftMouseButtonPressed( position );
        }

        private void OnMouseLeftButtonUp( object sender, MouseButtonEventArgs eventArguments ) {
            if ( connectorView.IsSimulationRunning ) {
                return;
            } 
            Point position =  eventArguments.GetPosition( connectorCanvas );
            connectorView.NotifyLeftMouseButtonReleased( position );
        }

        /// <summary>
        /// The parameter shadows the field. Only the reported position is used.
        /// </summary>
        private void OnMoved( InternalConnectorView connectorView, Point position ) {
            SetValue( Canvas.LeftProperty, position.X);
            SetValue( Canvas.TopProperty, position.Y);
        }

        private void OnSelectionStateChanged( InternalConnectorView connectorView, bool isSelected ) {
            selectionRectangle.Opacity = isSelected ? SelectionOpacity  :  0.0;
        }

         private void OnNameChanged( InternalConnectorView connector, string name ) {
            titleTextBlock.Text = name;
        }
       
        private void OpenChangeNameDialog() {
            // The dialog is seeded with the current name. Name is assigned only when ShowDialog
            // returns true, so a false or null result leaves it unchanged.
            var dialog = new InternalConnectorNameSelectionDialog( connectorView.Name );
            dialog.Owner = Application.Current.MainWindow;
            bool? dialogResult = dialog.ShowDialog();
            if ( dialogResult == true ) {
                connectorView.Name = dialog.ConnectorName;
            }
        }

    }
}

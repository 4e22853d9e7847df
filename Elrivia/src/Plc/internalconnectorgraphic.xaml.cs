using System.Windows;
using System.Windows.Controls;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using System.Windows.Input;

namespace Elrivia.Plc
{
  /// <summary>
  /// Graphical representation of an InternalConnector.
  /// </summary>
  public partial class InternalConnectorGraphic : UserControl
  {
    /// <summary>
    /// Opacity of the selection rectangle while the connector is selected; 0 hides it.
    /// </summary>
    private const double SelectionOpacity = 0.2;

    // Associated InternalConnector model.
    private readonly InternalConnectorView connectorView;

    private bool isFunctional;


    /// <summary>
    /// Initializes a new instance of the InternalConnectorGraphic class.
    /// </summary>
    public InternalConnectorGraphic(InternalConnectorView connectorView, bool isFunctional)
    {
      this.connectorView = connectorView;
      this.isFunctional = isFunctional;
      InitializeComponent();

      titleTextBlock.Text = connectorView.Name;

      // The connection point is drawn inside this control's canvas, so it moves with the
      // connector, and it shares the same functional flag.
      ConnectionPointGraphic connectionPoint = new ConnectionPointGraphic(connectorView.ConnectionPoint, isFunctional);
      connectionPoint.HideLabel = true;
      connectorCanvas.Children.Add(connectionPoint);

      // Position goes through Canvas attached properties, so it only takes effect when this
      // control sits in a Canvas; OnMoved keeps both values in step with the model.
      SetValue(Canvas.LeftProperty, connectorView.Position.X);
      SetValue(Canvas.TopProperty, connectorView.Position.Y);

      // Only a functional graphic follows the model's selection, position and name and offers
      // renaming; otherwise the name and position shown stay as read here.
      if(isFunctional)
      {
        connectorCanvas.Cursor = Cursors.Hand;
        selectionRectangle.Opacity = (connectorView.IsSelected) ? SelectionOpacity : 0;
        CreateContextMenu();

        connectorCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
        connectorCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
        connectorView.SelectionStateChanged += OnSelectionStateChanged;
        connectorView.Moved += OnMoved;
        connectorView.NameChanged += OnNameChanged;
      }
      else
      {
        connectorCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
        mainCanvas.Margin = new Thickness();
      }
    }


    /// <summary>
    /// Create the context menu.
    /// </summary>
    private void CreateContextMenu()
    {
      connectorCanvas.ContextMenu = new ContextMenu();
      connectorCanvas.ContextMenuOpening += OnContextMenuOpening;

      MenuItem changeNameMenuItem = new MenuItem();
      changeNameMenuItem.Header = Strings.plcChangeNameMenuItemText;
      changeNameMenuItem.Click += OnChangeNameMenuItemClick;
      connectorCanvas.ContextMenu.Items.Add(changeNameMenuItem);
    }

    /// <summary>
    /// Called when context menu is opening.
    /// </summary>
    private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
    {
      // Marking the event handled suppresses the menu, so renaming is unavailable while a
      // simulation runs.
      if(connectorView.IsSimulationRunning) eventArguments.Handled = true;
    }

    /// <summary>
    /// Called when change name menu item was clicked.
    /// </summary>
    private void OnChangeNameMenuItemClick(object sender, RoutedEventArgs eventArguments)
    {
      OpenChangeNameDialog();
    }

    /// <summary>
    /// Called when left mouse button was pressed.
    /// </summary>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
    {
      // No selection, drag or rename can start while a simulation runs.
      if (connectorView.IsSimulationRunning) return;

      // The first press of a double click has already been reported as a plain press; the second
      // opens the rename dialog before the model is told of the double click. A non-functional
      // graphic only reports presses, which the block library uses to start a drag.
      if (isFunctional && eventArguments.ClickCount == 2)
      {
        OpenChangeNameDialog();
        connectorView.NotifyMouseDoubleClick();
      }
      else
      {
        Point position = eventArguments.GetPosition(connectorCanvas);
        connectorView.NotifyLeftMouseButtonPressed(position);
      }
    }

    /// <summary>
    /// Called when left mouse button was released.
    /// </summary>
    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
    {
      if (connectorView.IsSimulationRunning) return;

      Point position = eventArguments.GetPosition(connectorCanvas);
      connectorView.NotifyLeftMouseButtonReleased(position);
    }

    /// <summary>
    /// Called when graphic was moved.
    /// </summary>
    private void OnMoved(InternalConnectorView connectorView, Point position)
    {
      SetValue(Canvas.LeftProperty, position.X);
      SetValue(Canvas.TopProperty, position.Y);
    }

    /// <summary>
    /// Called when selection state changed.
    /// </summary>
    private void OnSelectionStateChanged(InternalConnectorView connectorView, bool isSelected)
    {
      selectionRectangle.Opacity = (isSelected) ? SelectionOpacity : 0;
    }

    /// <summary>
    /// Called when name has changed.
    /// </summary>
    private void OnNameChanged(InternalConnectorView connector, string name)
    {
      titleTextBlock.Text = name;
    }

    /// <summary>
    /// Opens the change name dialog.
    /// </summary>
    private void OpenChangeNameDialog()
    {
      var changeNameDialog = new InternalConnectorNameSelectionDialog(connectorView.Name);
      changeNameDialog.Owner = Application.Current.MainWindow;
      // ShowDialog returns a nullable bool, so only an explicit OK changes the name; Cancel or
      // closing leaves it as it was.
      if(changeNameDialog.ShowDialog() == true)
      {
        connectorView.Name = changeNameDialog.ConnectorName;
      }
    }
  }
}

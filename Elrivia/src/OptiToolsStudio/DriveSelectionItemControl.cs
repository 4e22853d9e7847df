/*
 * Draws one drive entry in a drive selection list and gives it a context menu of drive actions.
 * Assigning Drive subscribes to the drive's description, selection, connection, online,
 * trigger-data, scope-logging and monitor-visibility events, then fills the labels, border and
 * fill at once. Each of those events then leads into LoadDescription, UpdateHighlight or
 * UpdateMenuOptions. UpdateHighlight takes the fill from the view mode and a live-state flag and
 * takes the border from selection and trigger data. UpdateMenuOptions sets menu visibility from
 * the mode and menu enablement from the connected and online states, and the menu handlers open
 * dialogs or forward requests to the DriveView.
 */
namespace Elrivia.OptiToolsStudio
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;

  public partial class DriveSelectionItemControl : UserControl
  {
    /// <summary>
    /// Fill categories chosen by UpdateHighlight; each one maps to a normal brush and a highlight
    /// brush held in the fields below.
    /// </summary>
    private enum BrushType
    {
      Virtual,
      Network,
      RealTime
    }

    /// <summary>
    /// The drive being shown; it stays null until the Drive setter runs, and the update methods and
    /// menu handlers read it without a null check.
    /// </summary>
    DriveView drive;
    /// <summary>
    /// Brushes are looked up once in the constructor; the Highlight variants fill a selected item
    /// and the others fill an unselected one.
    /// </summary>
    Brush     networkDriveBrush;
    Brush     networkHighlightDriveBrush;
    Brush     realTimeDriveBrush;
    Brush     realTimeHighlightDriveBrush;
    Brush     virtualDriveBrush;
    Brush     virtualHighlightDriveBrush;

    public DriveSelectionItemControl()
    {
      this.InitializeComponent();

      // Menu handlers are attached once, here, and do not depend on which drive is assigned later.
      this.renameMenuItem.Click        += this.OnRenameMenuItemClick;
      this.removeMenuItem.Click        += this.OnRemoveMenuItemClick;
      this.copyMenuItem.Click          += this.OnCopyMenuItemClick;
      this.setAsDefaultMenuItem.Click  += this.OnSetAsDefaultMenuItemClick;
      this.changeAddressMenuItem.Click += this.OnChangeAddressMenuItemClick;
      this.factoryDefMenuItem.Click    += this.OnFactoryDefaultMenuItemClick;
      this.userDefMenuItem.Click       += this.OnUserDefaultMenuItemClick;

      // FindResource throws if a key is not found, so all six brush keys must exist in the
      // application resources before any item is built.
      this.virtualDriveBrush             = (Brush)Application.Current.FindResource("driveVirtualBrush");
      this.networkDriveBrush             = (Brush)Application.Current.FindResource("driveNetworkBrush");
      this.realTimeDriveBrush            = (Brush)Application.Current.FindResource("driveRealTimeBrush");
      this.virtualHighlightDriveBrush    = (Brush)Application.Current.FindResource("driveVirtualHighlightBrush");
      this.networkHighlightDriveBrush    = (Brush)Application.Current.FindResource("driveNetworkHighlightBrush");
      this.realTimeHighlightDriveBrush   = (Brush)Application.Current.FindResource("driveRealTimeHighlightBrush");
      // The address label starts disabled and is enabled by OnIsEnabledChanged the first time this
      // control's IsEnabled changes.
      this.addressTextBlock.IsEnabled = false;
      this.IsEnabledChanged          += this.OnIsEnabledChanged;
    }

    public DriveView Drive
    {
      get
      {
        return this.drive;
      }

      set
      {
        // The previous drive's scope logging subscription is removed before the field is
        // overwritten, because the old drive can no longer be reached after the assignment.
        if (this.drive != null)
        {
          if (this.drive.ScopeViews != null)
          {
            this.drive.ScopeViews.LoggingControllerView.StateChanged -= this.ReactToScopeStateChanged;
          }
        }

        // value is dereferenced right after this, so assigning null throws.
        this.drive = value;

        this.drive.Description.Changed        += this.OnDescriptionChanged;
        this.drive.SelectionStateChanged      += this.OnSelectionStateChanged;
        this.drive.ConnectionStateChanged     += this.OnConnectionStateChanged;
        this.drive.OnlineStateChanged         += this.OnOnlineStateChanged;
        this.drive.DriveTriggerDataValidChanged += this.OnTriggerDataValidChanged;

        // The first paint comes after the event subscriptions, so the item shows the drive's
        // current state without waiting for an event.
        this.LoadDescription();
        this.UpdateHighlight();
        this.UpdateMenuOptions();

        // ScopeViews can be null (IsScopeLogging checks for the same case); scope state changes
        // then have no handler here.
        if (this.drive.ScopeViews != null)
        {
          this.drive.ScopeViews.LoggingControllerView.StateChanged += this.ReactToScopeStateChanged;
        }

        // This is the subscription that Cleanup removes.
        this.drive.MonitorVisibilityChanged += this.ReactToMonitorVisibilityChanged;
      }
    }

    public delegate void DriveClickEventHandler(object sender, MouseButtonEventArgs args);
    /// <summary>
    /// Raised from a left button press on the main grid, with this control as sender and the
    /// original mouse arguments.
    /// </summary>
    public event DriveClickEventHandler DriveClick;

    private void ReactToMonitorVisibilityChanged()
    {
      this.UpdateHighlight();
    }

    private void ReactToScopeStateChanged(Scope.LoggingState state)
    {
      this.UpdateHighlight();
    }

    /// <summary>
    /// Detaches the monitor visibility handler from the current drive, so Drive must have been set
    /// before this is called.
    /// </summary>
    public void Cleanup()
    {
      this.drive.MonitorVisibilityChanged -= this.ReactToMonitorVisibilityChanged;
    }

    /// <summary>
    /// Greys the labels, halves the PLC icon's opacity and disables the grid; EnableDescriptor
    /// reverses each of these settings.
    /// </summary>
    public void DisableDescriptor()
    {
      this.typeTextBlock.Foreground = Brushes.Gray;
      this.ratingTextBlock.Foreground = Brushes.Gray;
      this.nameTextBlock.Foreground = Brushes.Gray;
      this.plcStatusIcon.Opacity = 0.5;
      this.addressTextBlock.Foreground = Brushes.Gray;
      this.mainGrid.IsEnabled = false;
    }
    
    public void EnableDescriptor()
    {
      this.typeTextBlock.Foreground = Brushes.Black;
      this.ratingTextBlock.Foreground = Brushes.Black;
      this.nameTextBlock.Foreground = Brushes.Black;
      this.plcStatusIcon.Opacity = 1.0;
      this.addressTextBlock.Foreground = Brushes.Black;
      this.mainGrid.IsEnabled = true;
    }

    /// <summary>
    /// The online state only affects which menu items are enabled; UpdateHighlight does not read
    /// IsOnline.
    /// </summary>
    private void OnOnlineStateChanged(DriveView drive, bool isOnline)
    {
      this.UpdateMenuOptions();
    }

    private void OnConnectionStateChanged(DriveView drive, bool isConnected)
    {
      this.UpdateHighlight();
    }

    /// <summary>
    /// Both arguments are ignored; UpdateHighlight reads DriveHasTriggerData again from the drive
    /// itself.
    /// </summary>
    private void OnTriggerDataValidChanged(bool hasData, bool hasSetting)
    {
      this.UpdateHighlight();
    }

    private void OnSelectionStateChanged(DriveView drive, bool isSelected)
    {
      this.UpdateHighlight();
    }

    private void OnDescriptionChanged(DriveDescriptionView description)
    {
      this.LoadDescription();
    }

    /// <summary>
    /// Copies the description fields into the labels, tooltip and icon and sets a first border
    /// colour; it leaves StrokeThickness and Fill alone, and UpdateHighlight sets those.
    /// </summary>
    private void LoadDescription()
    {
      var name = this.drive.Description.Name;
      // An empty name shows the localized placeholder label in italics; the rename dialog then
      // starts from this placeholder, because it reads nameTextBlock.Content.
      if (name == "")
      {
        this.nameTextBlock.Content = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.driveSelectionDescriptionLabel;
        this.nameTextBlock.FontStyle = System.Windows.FontStyles.Italic;
      }
      else
      {
        this.nameTextBlock.Content = name;
        this.nameTextBlock.FontStyle = System.Windows.FontStyles.Normal;
      }

      this.addressTextBlock.Content = this.drive.Description.AddressAsString;
      // Underscores are shown as hyphens; for example, a type description of A_B is displayed as
      // A-B.
      this.typeTextBlock.Content = this.drive.Description.TypeDescription.Replace("_", "-");
      this.ratingTextBlock.Content = this.drive.Description.RatingDescription;

      // The PLC icon appears only when the drive both supports a PLC and has one.
      if ((this.drive.Description.Drive.SupportsPlc) && (this.drive.Description.Drive.DriveHasPlc))
      {
        this.plcStatusIcon.Visibility = Visibility.Visible;
        this.plcStatusIcon.Source = this.drive.Description.PlcStatusIcon;
      }
      else
      {
        // Hidden rather than Collapsed keeps the icon's layout space, so nearby elements do not
        // move when it toggles.
        this.plcStatusIcon.Visibility = Visibility.Hidden;
      }
      
      // Trigger data takes priority over selection for the border colour, in the same order that
      // UpdateHighlight uses.
      if (this.drive.Drive.DriveHasTriggerData)
      {
        this.highlightRectangle.Stroke = (Brush)Application.Current.FindResource("driveTriggerDataBorderBrush");
      }
      else if (this.drive.IsSelected)
      {
        this.highlightRectangle.Stroke = (Brush)Application.Current.FindResource("driveSelectionBorderBrush");
      }
      else
      {
        this.highlightRectangle.Stroke = Brushes.Black;
      }

      this.ToolTip = this.drive.Description.FullDescription;
      this.driveIcon.Source = this.drive.Description.Icon;
    }

    /// <summary>
    /// Returns the scope function flag, or false when the drive has no scope views; only Scope mode
    /// uses it, to pick the fill.
    /// </summary>
    private bool IsScopeLogging()
    {
      if (this.drive.ScopeViews != null)
      {
        return this.drive.ScopeViews.LoggingControllerView.ScopeFunctionEnabled;
      }

      return false;
    }

    /// <summary>
    /// A non-network drive is always Virtual. A network drive is RealTime when its mode's live flag
    /// is true (IsConnected in Parameter, MonitorEnabled in Monitor, scope logging in Scope) and
    /// Network otherwise. For example, a selected network drive in Monitor mode with MonitorEnabled
    /// false gets networkHighlightDriveBrush.
    /// </summary>
    private void UpdateHighlight()
    {
      // A mode not covered by the switch keeps this Virtual default.
      var brushType = BrushType.Virtual;

      switch (this.drive.Mode)
      {
        case ViewMode.Parameter:
          brushType = this.drive.Description.IsNetworkDrive
                        ? this.drive.IsConnected
                            ? BrushType.RealTime
                            : BrushType.Network
                        : BrushType.Virtual;
          break;

        case ViewMode.Monitor:
          brushType = this.drive.Description.IsNetworkDrive
                        ? this.drive.MonitorEnabled
                            ? BrushType.RealTime
                            : BrushType.Network
                        : BrushType.Virtual;
          break;

        case ViewMode.Scope:
          brushType = this.drive.Description.IsNetworkDrive
                        ? this.IsScopeLogging()
                            ? BrushType.RealTime
                            : BrushType.Network
                        : BrushType.Virtual;
          break;
      }

      // A selected item gets a border 2 thick and the highlight fill variants; in both branches
      // the trigger-data border colour wins over the others.
      if (this.drive.IsSelected)
      {
        this.highlightRectangle.StrokeThickness = 2;
        if (this.drive.Drive.DriveHasTriggerData)
        {
          this.highlightRectangle.Stroke = (Brush)Application.Current.FindResource("driveTriggerDataBorderBrush");
        }
        else
        {
          this.highlightRectangle.Stroke = (Brush)Application.Current.FindResource("driveSelectionBorderBrush");
        }

        this.highlightRectangle.Fill = brushType == BrushType.RealTime
                                         ? this.realTimeHighlightDriveBrush
                                         : brushType == BrushType.Network
                                           ? this.networkHighlightDriveBrush
                                           : this.virtualHighlightDriveBrush;
      }
      else
      {
        this.highlightRectangle.StrokeThickness = 1;
        if (this.drive.Drive.DriveHasTriggerData)
        {
          this.highlightRectangle.Stroke = (Brush)Application.Current.FindResource("driveTriggerDataBorderBrush");
        }
        else
        {
          this.highlightRectangle.Stroke = Brushes.Black;
        }
        this.highlightRectangle.Fill = brushType == BrushType.RealTime
                                         ? this.realTimeDriveBrush
                                         : brushType == BrushType.Network
                                           ? this.networkDriveBrush
                                           : this.virtualDriveBrush;
      }
    }

    /// <summary>
    /// First the mode decides which items are visible, then the connection state decides which are
    /// enabled. The remove item is never hidden here, and set-as-default is never disabled here.
    /// </summary>
    private void UpdateMenuOptions()
    {
      if (this.drive.Mode == ViewMode.Monitor)
      {
        this.changeAddressMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        this.copyMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        this.renameMenuItem.Visibility = System.Windows.Visibility.Visible;
        this.factoryDefMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        this.userDefMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        this.setAsDefaultMenuItem.Visibility = System.Windows.Visibility.Collapsed;
      }
      else if (this.drive.Mode == ViewMode.Scope)
      {
        this.changeAddressMenuItem.Visibility = System.Windows.Visibility.Visible;
        this.copyMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        this.renameMenuItem.Visibility = System.Windows.Visibility.Visible;
        this.factoryDefMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        this.userDefMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        this.setAsDefaultMenuItem.Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        this.changeAddressMenuItem.Visibility = System.Windows.Visibility.Visible;
        this.copyMenuItem.Visibility = System.Windows.Visibility.Visible;
        this.renameMenuItem.Visibility = System.Windows.Visibility.Visible;
        this.factoryDefMenuItem.Visibility = System.Windows.Visibility.Visible;
        this.setAsDefaultMenuItem.Visibility = System.Windows.Visibility.Visible;     
        // The user-default item is shown only when the drive reports ReadUserParam.
        if (this.drive.Drive.ReadUserParam)
        {
          this.userDefMenuItem.Visibility = System.Windows.Visibility.Visible;
        }
        else
        {
          this.userDefMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        }
      }

      // The connected state is checked before the online state. While connected, rename is the
      // only item that can be enabled, and only if the drive supports renaming in real time.
      if (this.drive.IsConnected)
      {
        if (this.drive.Drive.SupportChangeDriveNameRT)
        {
          this.renameMenuItem.IsEnabled = true;
        }
        else
        {
          this.renameMenuItem.IsEnabled = false;
        }
      
        this.removeMenuItem.IsEnabled = false;
        this.copyMenuItem.IsEnabled = false;
        this.changeAddressMenuItem.IsEnabled = false;
        this.factoryDefMenuItem.IsEnabled = false;
        this.userDefMenuItem.IsEnabled = false;        
      }
      else if (this.drive.IsOnline)
      {
        this.removeMenuItem.IsEnabled = false;
        this.changeAddressMenuItem.IsEnabled = false;
        this.copyMenuItem.IsEnabled = false;
        this.renameMenuItem.IsEnabled = true;

        // An address above 1, such as 2, disables both default items; an address of 1 or below
        // enables them.
        if (this.drive.Drive.Address > 1)
        {
          this.factoryDefMenuItem.IsEnabled = false;
          this.userDefMenuItem.IsEnabled = false;       
        }
        else
        {
          this.factoryDefMenuItem.IsEnabled = true;
          this.userDefMenuItem.IsEnabled = true;
        }   
      }
      else
      {
        // In Monitor mode the visibility step above has already collapsed the other items, so only
        // remove and rename are set here.
        if (this.drive.Mode == ViewMode.Monitor)
        {
          this.removeMenuItem.IsEnabled = false;
          this.renameMenuItem.IsEnabled = false;
        }
        else
        {
          this.removeMenuItem.IsEnabled = true;         
          this.changeAddressMenuItem.IsEnabled = true;
          this.renameMenuItem.IsEnabled = true;
          this.copyMenuItem.IsEnabled = true;
          this.factoryDefMenuItem.IsEnabled = true;
          this.userDefMenuItem.IsEnabled = true;
        }
      }
    }

    private void mainGrid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
    {
      // The null check skips raising the event when nothing has subscribed.
      if (this.DriveClick != null)
      {
        this.DriveClick(this, eventArguments);
      }
    }

    private void OnRenameMenuItemClick(object sender, System.Windows.RoutedEventArgs eventArguments)
    {
      // The dialog starts from the displayed name; the new name is stored only when ShowDialog
      // returns true, so cancelling leaves the description unchanged.
      RenameDriveDialog dialog = new RenameDriveDialog((string)this.nameTextBlock.Content);
      dialog.Owner = Application.Current.MainWindow;
      if (dialog.ShowDialog() == true)
      {
        this.drive.Description.Name = dialog.DriveName;
      }
    }

    private void OnRemoveMenuItemClick(object sender, System.Windows.RoutedEventArgs eventArguments)
    {
      // Throws while the drive is online; the menu enablement above disables this item whenever
      // the drive is online or connected.
      if (this.drive.IsOnline)
      {
        throw new ApplicationException("Cannot remove item when online");
      }

      this.drive.RequestRemoval();
    }

    private void OnCopyMenuItemClick(object sender, System.Windows.RoutedEventArgs eventArguments)
    {
      if (this.drive.IsOnline)
      {
        // Copying is also refused while the drive is online.
        throw new ApplicationException("Cannot remove item when online");
      }

      this.drive.RequestCopyParam();
    }

    /// <summary>
    /// Saves the drive type, the drive code and a power-unit flag (1 for HP, 0 otherwise) to user
    /// settings and writes them to disk immediately.
    /// </summary>
    private void OnSetAsDefaultMenuItemClick(object sender, System.Windows.RoutedEventArgs eventArguments)
    {
      Properties.Settings.Default.DefaultDriveType = this.drive.Drive.Definition.driveID;
      Properties.Settings.Default.DefaultDriveCode = this.drive.Drive.DriveCode;
      Properties.Settings.Default.DefaultDriveUnit = this.drive.Drive.DrivePowerUnits == DriveSupport.PowerType.HP ? 1 : 0;
      Properties.Settings.Default.Save();
    }

    private void OnChangeAddressMenuItemClick(object sender, System.Windows.RoutedEventArgs eventArguments)
    {
      // The dialog gets the alternative addresses for the drive's data source plus the current
      // address, sorted ascending; for example, alternatives 5 and 2 with current address 3 give
      // 2, 3, 5.
      System.Collections.Generic.List<int> addresses;
      var dataSource = this.drive.DataSource;
      if (dataSource == DriveSupport.DriveDataSource.Offline)
      {
        // Each branch copies the description's addresses into a new List, so the later Add and
        // Sort leave the description's collection unchanged.
        addresses = new System.Collections.Generic.List<int>(this.drive.Description.AlternativeAddressesNonNetWork);
      }
      else if (dataSource == DriveSupport.DriveDataSource.OptiStick)
      {
        addresses = new System.Collections.Generic.List<int>(this.drive.Description.AlternativeAddressesOptiStick);
      }
      else
      {
        // Any data source other than Offline or OptiStick uses the network alternatives.
        addresses = new System.Collections.Generic.List<int>(this.drive.Description.AlternativeAddressesNetWork);
      }      

      addresses.Add(this.drive.Description.Address);
      addresses.Sort();

      // The current address is also passed as the dialog's first choice; the address is written
      // back only when the dialog returns true.
      DriveAddressSelectionDialog dialog = new DriveAddressSelectionDialog(addresses, this.drive.Description.Address);
      dialog.Owner = Application.Current.MainWindow;
      if (dialog.ShowDialog() == true)
      {
        this.drive.Description.Address = dialog.Address;
      }
    }

    private void OnFactoryDefaultMenuItemClick(object sender, System.Windows.RoutedEventArgs eventArguments)
    {
      this.drive.RequestFactoryDefaultParam();
    }

    private void OnUserDefaultMenuItemClick(object sender, System.Windows.RoutedEventArgs eventArguments)
    {
      this.drive.RequestUserDefaultParam();
    }

    /// <summary>
    /// Runs on every IsEnabled change, in either direction, and always leaves the address label
    /// enabled.
    /// </summary>
    private void OnIsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs eventArguments)
    {
      this.addressTextBlock.IsEnabled = true;
    }
  }
}

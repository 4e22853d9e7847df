/*
 * Keeps the four tool choices (parameter, scope, monitor and PLC) in step between the main
 * window's menu items and toolbar buttons. The constructor takes those controls from the main
 * window and sends a tool's menu click and button click to the same handler. That handler changes
 * Selection only when the tool is marked available. Setting Selection disables the chosen tool's
 * two controls, enables the other six and raises SelectionChanged. Setting an Available flag shows
 * or collapses a tool's controls, but they stay collapsed whenever branding turns selector icons
 * off.
 */
namespace Elrivia.OptiToolsStudio
{
  using System.Windows;
  using System.Windows.Controls;

  public class ToolSelector
  {
    private readonly Button monitorToolButton;
    private readonly MenuItem monitorToolMenuItem;
    private readonly Button parameterToolButton;
    private readonly MenuItem parameterToolMenuItem;
    private readonly Button plcToolButton;
    private readonly MenuItem plcToolMenuItem;
    private readonly Button scopeToolButton;
    private readonly MenuItem scopeToolMenuItem;

    private bool monitorToolAvailable;
    private bool parameterToolAvailable;
    private bool plcToolAvailable;
    private bool scopeToolAvailable;
    /// <summary>
    /// Holds default(Tools) until Selection is first assigned, and no event is raised for that
    /// starting value.
    /// </summary>
    private Tools selection;

    /// <summary>
    /// Takes its controls from the application's main window instead of receiving them, so it must
    /// be built after that window exists.
    /// </summary>
    internal ToolSelector()
    {
      var mainWindow = Application.Current.MainWindow as MainWindow;
      // If the main window is not a MainWindow, construction stops with every control field null
      // and no click handlers attached, so the Selection and Available setters need a constructor
      // that got past this check.
      if (mainWindow == null)
      {
        return;
      }

      this.parameterToolMenuItem = mainWindow.parameterToolMenuItem;
      this.scopeToolMenuItem = mainWindow.scopeToolMenuItem;
      this.monitorToolMenuItem = mainWindow.monitorToolMenuItem;
      this.plcToolMenuItem = mainWindow.plcToolMenuItem;
      this.parameterToolMenuItem.Click += this.OnParameterToolClick;
      this.scopeToolMenuItem.Click += this.OnScopeToolClick;
      this.monitorToolMenuItem.Click += this.OnMonitorToolClick;
      this.plcToolMenuItem.Click += this.OnPlcToolClick;

      this.parameterToolButton = mainWindow.parameterToolButton;
      this.scopeToolButton = mainWindow.scopeToolButton;
      this.monitorToolButton = mainWindow.monitorToolButton;
      this.plcToolButton = mainWindow.plcToolButton;
      this.parameterToolButton.Click += this.OnParameterToolClick;
      this.scopeToolButton.Click += this.OnScopeToolClick;
      this.monitorToolButton.Click += this.OnMonitorToolClick;
      this.plcToolButton.Click += this.OnPlcToolClick;
    }

    public delegate void SelectionChangedEventHandler(Tools selection);
    public event SelectionChangedEventHandler SelectionChanged;

    #region Selection

    /// <summary>
    /// Each assignment applies the control states and raises SelectionChanged, even when the value
    /// equals the current one; for example, setting Scope disables the scope menu item and button
    /// and enables the other six controls.
    /// </summary>
    internal Tools Selection
    {
      get
      {
        return this.selection;
      }
      set
      {
        this.selection = value;
        this.parameterToolMenuItem.IsEnabled = this.selection != Tools.Parameter;
        this.scopeToolMenuItem.IsEnabled = this.selection != Tools.Scope;
        this.monitorToolMenuItem.IsEnabled = this.selection != Tools.Monitor;
        this.plcToolMenuItem.IsEnabled = this.selection != Tools.Plc;
        this.parameterToolButton.IsEnabled = this.selection != Tools.Parameter;
        this.scopeToolButton.IsEnabled = this.selection != Tools.Scope;
        this.monitorToolButton.IsEnabled = this.selection != Tools.Monitor;
        this.plcToolButton.IsEnabled = this.selection != Tools.Plc;

        if (this.SelectionChanged != null)
        {
          this.SelectionChanged(this.selection);
        }
      }
    }

    #endregion Selection

    #region Available

    /// <summary>
    /// The stored flag always takes the given value, even when branding collapses the controls, and
    /// the click handlers check this flag before changing Selection.
    /// </summary>
    internal bool ParameterToolAvailable
    {
      get { return this.parameterToolAvailable; }
      set
      {
        this.parameterToolAvailable = value;
        this.parameterToolMenuItem.Visibility = this.parameterToolAvailable ? Visibility.Visible : Visibility.Collapsed;
        this.parameterToolButton.Visibility = this.parameterToolAvailable ? Visibility.Visible : Visibility.Collapsed;

        // Selector icons turned off by branding override availability: both controls are collapsed
        // whatever value was given.
        if (Branding.displaySelectorIcon == false)
        {
          this.parameterToolMenuItem.Visibility = Visibility.Collapsed;
          this.parameterToolButton.Visibility = Visibility.Collapsed;
        }

      }
    }

    internal bool PlcToolAvailable
    {
      get { return this.plcToolAvailable; }
      set
      {
        this.plcToolAvailable = value;
        this.plcToolMenuItem.Visibility = this.plcToolAvailable ? Visibility.Visible : Visibility.Collapsed;
        this.plcToolButton.Visibility = this.plcToolAvailable ? Visibility.Visible : Visibility.Collapsed;

        if (Branding.displaySelectorIcon == false)
        {
          this.plcToolMenuItem.Visibility = Visibility.Collapsed;
          this.plcToolButton.Visibility = Visibility.Collapsed;
        }

      }
    }

    internal bool ScopeToolAvailable
    {
      get { return this.scopeToolAvailable; }
      set
      {
        this.scopeToolAvailable = value;
        this.scopeToolMenuItem.Visibility = this.scopeToolAvailable ? Visibility.Visible : Visibility.Collapsed;
        this.scopeToolButton.Visibility = this.scopeToolAvailable ? Visibility.Visible : Visibility.Collapsed;

        if (Branding.displaySelectorIcon == false)
        {
          this.scopeToolMenuItem.Visibility = Visibility.Collapsed;
          this.scopeToolButton.Visibility = Visibility.Collapsed;
        }

      }
    }

    internal bool MonitorToolAvailable
    {
      get { return this.monitorToolAvailable; }
      set
      {
        this.monitorToolAvailable = value;
        this.monitorToolMenuItem.Visibility = this.monitorToolAvailable ? Visibility.Visible : Visibility.Collapsed;
        this.monitorToolButton.Visibility = this.monitorToolAvailable ? Visibility.Visible : Visibility.Collapsed;

        if (Branding.displaySelectorIcon == false)
        {
          this.monitorToolMenuItem.Visibility = Visibility.Collapsed;
          this.monitorToolButton.Visibility = Visibility.Collapsed;
        }

      }
    }

    #endregion Available

    /// <summary>
    /// While the parameter tool is unavailable, a click leaves Selection unchanged and raises no
    /// event.
    /// </summary>
    private void OnParameterToolClick(object sender, RoutedEventArgs eventArgs)
    {
      if (this.parameterToolAvailable)
      {
        this.Selection = Tools.Parameter;
      }
    }

    private void OnMonitorToolClick(object sender, RoutedEventArgs eventArgs)
    {
      // Same rule for the monitor tool: a click counts only while monitorToolAvailable is true.
      if (this.monitorToolAvailable)
      {
        this.Selection = Tools.Monitor;
      }
    }

    private void OnScopeToolClick(object sender, RoutedEventArgs eventArgs)
    {
      // Same rule for the scope tool: a click counts only while scopeToolAvailable is true.
      if (this.scopeToolAvailable)
      {
        this.Selection = Tools.Scope;
      }
    }

    private void OnPlcToolClick(object sender, RoutedEventArgs eventArgs)
    {
      // Same rule for the PLC tool: a click counts only while plcToolAvailable is true.
      if (this.plcToolAvailable)
      {
        this.Selection = Tools.Plc;
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;

using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Windows.Controls.Primitives;


namespace Elrivia.Parameters
{
    /// <summary>
    /// Interaction logic for ParameterTableControl.xaml
    /// </summary>
    public partial class ParameterTableControl : UserControl
    {
        #region Constants

        /// <summary>
        /// 60000 ms keeps tooltips up for one minute, which is long enough to read long
        /// descriptions.
        /// </summary>
        const int ToolTipDurationMs = 60000;

        // The background visibility level of table entries whose display is disabled.
        const double VisibleOpacity = 0.4;

        #endregion

        #region Public methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ParameterTableControl()
        {
            InitializeComponent();

            // Store alternating background colours for table rows.
            oddRowBackgroundBrush = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");
            // FindResource throws when a key is missing, so these brush keys must exist in the
            // application resources before the control is constructed.
            evenRowBackgroundBrush = (Brush)Application.Current.FindResource("tableEvenEntryBackgroundBrush");

            // Store the header colour information
            tableHeaderTextBrush = (Brush)Application.Current.FindResource("tableHeaderTextBrush");
            tableHeaderFillBrush = (Brush)Application.Current.FindResource("tableHeaderFillBrush");

            // Add a handler to capture changes to the group tab selection.
            groupTabControl.SelectionChanged += OnGroupSelectionChanged;
        }

        /// <summary>
        /// Public accessor for the underlying parameter table view instance.
        /// </summary>
        public ParameterTableView ParameterTableView
        {
            get
            {
                return parameterTableView;
            }
            set
            {
                if (parameterTableView != null)
                {
                    parameterTableView.GroupsChanged -= OnGroupsChanged;
                    foreach (ParameterView param in parameterTableView.AllParameters)
                    {
                        param.PropertyChanged -= OnParameterValueChanged;
                    }
                }
                parameterTableView = value;
                // A null view empties the header and content grids.
                if (parameterTableView == null)
                {
                    ClearParameterTable();
                }
                else
                {
                    // Tabs, header and rows are built before the change handlers are attached.
                    LoadParameterTable();

                    // Add change handlers to update the display for configuration changes
                    // Track changes to the number of groups. If the number of groups changes
                    // we need to re-render everything (covers Drive.DriveMonitoring changing).
                    parameterTableView.GroupsChanged += OnGroupsChanged;

                    // When values change, update the table to accommodate.
                    foreach (ParameterView param in parameterTableView.AllParameters)
                    {
                        param.PropertyChanged += OnParameterValueChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Public function to notify the table to update itself
        /// </summary>
        public void UpdateParameterTable()
        {
            if (parameterTableView != null)
            {
                UpdateTabsFillColor();
                // CreateHeader must run before CreateTableContents, because the content columns
                // are copied from the header's ColumnDefinitions.
                CreateHeader();
                CreateTableContents();
            }
        }

        #endregion

        #region Click Handlers

        /// <summary>
        /// Called when a group tab item is selected.
        /// </summary>
        void OnGroupSelectionChanged(object sender,
                                     SelectionChangedEventArgs eventArguments)
        {
            if (parameterTableView == null)
            {
                return;
            }
            TabItem selectedTab = (TabItem)groupTabControl.SelectedItem;
            Grid tabHeaderGrid = selectedTab.Header as Grid;
            // The header Grid is built in LoadParameterTable with the Rectangle at index 0 and the
            // TextBlock at index 1, so the group name is read from index 1. If that order changes,
            // this lookup and UpdateTabsFillColor both break. A header that is not a Grid leaves
            // SelectedGroup null.
            parameterTableView.SelectedGroup = (tabHeaderGrid?.Children[1] as TextBlock)?.Text;
            // Rebuild the header and contents for the selected group.
            CreateHeader();
            CreateTableContents();
        }

        /// <summary>
        /// Called when a checkbox for the visible flag for a row is toggled by the user.
        /// </summary>
        void OnVisibleCheckBoxClick(object sender,
                                    RoutedEventArgs eventArguments)
        {
            CheckBox parameterCheckBox = sender as CheckBox;
            if (parameterCheckBox != null)
            {
                ParameterView param = parameterCheckBox.Tag as ParameterView;
                if (param != null)
                {
                    param.IsVisible = (parameterCheckBox.IsChecked == true);
                }
            }

            // Row opacity and the value editor's enabled state are derived from IsVisible, so the
            // whole table is rebuilt, and the checkbox that raised this event is replaced.
            UpdateParameterTable();
        }

        /// <summary>
        /// Called when a checkbox for the update flag for a row is toggled by the user.
        /// </summary>
        void OnUpdateCheckBoxClick(object sender,
                                   RoutedEventArgs eventArguments)
        {
            CheckBox parameterCheckBox = sender as CheckBox;
            if (parameterCheckBox != null)
            {
                ParameterView param = parameterCheckBox.Tag as ParameterView;
                if (param != null)
                {
                    // The update flag affects nothing else in the row, so no rebuild happens here.
                    param.IsUpdateRequired = (parameterCheckBox.IsChecked == true);
                }
            }
        }

        /// <summary>
        /// Called when the number of groups changes. This causes the table to be re-generated.
        /// </summary>
        void OnGroupsChanged(ParameterTableView parameterTable)
        {
            // A change in the group count rebuilds the tabs, the header and the contents.
            LoadParameterTable();
        }

        /// <summary>
        /// Called when the value of a parameter changes. This causes a possible tab color change.
        /// </summary>
        void OnParameterValueChanged(object sender,
                                     EventArgs eventArguments)
        {
            try
            {
                ParameterView parameterView = sender as ParameterView;
                if (parameterView != null)
                {
                    // Parameters in group number 0 never trigger a tab recolour. Any exception
                    // from this lookup chain or from recolouring is discarded, which leaves the
                    // tab colours as they were.
                    if (parameterView.Parameter.OwningGroup.GroupNumber != 0)
                    {
                        UpdateTabsFillColor();
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Called when there is user action which require update of tab color
        /// </summary>
        void OnRequestUpdateColor(int number)
        {
            try
            {
                // Mirrors the group-0 rule in OnParameterValueChanged, and exceptions are
                // discarded the same way.
                if (number != 0)
                {
                    UpdateTabsFillColor();
                }
            }
            catch
            { }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// First create column headers followed by grid splitters (so that the user can resize the columns).
        /// </summary>
        void CreateHeader()
        {
            // Clear headers first
            parameterTableHeaderGrid.Children.Clear();
            parameterTableHeaderGrid.ColumnDefinitions.Clear();

            // Create column headers
            // Create ID header if ids are displayed
            if (parameterTableView.DisplayIds)
            {
                CreateHeaderColumn(Elrivia.OptiToolsStudio.Resources.Branding_Resources.BrandingStrings.idColumnHeaderName, 50, 50, true);
            }

            // Create Description header if descriptions are displayed
            if (parameterTableView.DisplayDescriptions)
            {
                CreateHeaderColumn(Strings.descriptionColumnHeaderName, 80, 20, false);
            }

            // Create Value header if values are displayed.
            if (parameterTableView.DisplayValues)
            {
                CreateHeaderColumn(Strings.valueColumnHeaderName, 63, 20, false);
            }

            // Create Range header if ranges are displayed.
            if (parameterTableView.DisplayRanges)
            {
                // A minimum width of 0 lets these columns be dragged fully closed.
                CreateHeaderColumn(Strings.rangeColumnHeaderName, 30, 0, false);
            }
            if (parameterTableView.DisplayDefaults)
            {
                CreateHeaderColumn(Strings.defaultColumnHeaderName, 37, 0, false);
            }
            if (parameterTableView.DisplayUserDefaults)
            {
                CreateHeaderColumn(Strings.userdefaultColumnHeaderName, 37, 0, false);
            }

            // Create visibility header if enabled.
            if (parameterTableView.DisplayVisibilityFlags)
            {
                CreateHeaderColumn(Strings.visibleColumnHeaderName, 60, 60, true);
            }

            // Create update flag header.
            if (parameterTableView.DisplayUpdateFlags)
            {
                CreateHeaderColumn(Strings.updateColumnHeaderName, 60, 60, true);
            }

            // Add splitters between the columns
            for (int columnIndex = 0; columnIndex < parameterTableHeaderGrid.ColumnDefinitions.Count - 1; columnIndex++)
            {
                GridSplitter separator = new GridSplitter();
                separator.SetValue(Grid.ColumnProperty, columnIndex);
                separator.Width = 5;
                // Splitters reuse the dimmed-row opacity of 0.4.
                separator.Opacity = VisibleOpacity;
                parameterTableHeaderGrid.Children.Add(separator);
            }
        }

        /// <summary>
        /// Create a header column.
        /// </summary>
        void CreateHeaderColumn(
            string name,
            double width,
            double minWidth, 
            bool fixedWidth = false)
        {
            int columnIndex = parameterTableHeaderGrid.ColumnDefinitions.Count;

            // Add new column and set its width
            ColumnDefinition columnDefinition = new ColumnDefinition
            {
                Width = new GridLength(width, GridUnitType.Star),
                MinWidth = minWidth
            };
            // A fixed column has MaxWidth equal to MinWidth, which pins it to that width
            // regardless of its star weight. The ID column stays at 50 and the flag columns at 60.
            if (fixedWidth)
            {
                columnDefinition.MaxWidth = minWidth;
            }
            parameterTableHeaderGrid.ColumnDefinitions.Add(columnDefinition);

            // Add header cell to table
            Label headerLabel = new Label
            {
                Style = (System.Windows.Style)FindResource("disablelessLabel"),
                Foreground = tableHeaderTextBrush,
                Background = tableHeaderFillBrush,
            };
            headerLabel.SetValue(Grid.ColumnProperty, columnIndex);
            headerLabel.Content = name;
            headerLabel.Height = 28;
            parameterTableHeaderGrid.Children.Add(headerLabel);
            // The column index travels in Tag so that OnHeaderLabelSizeChanged can find the
            // matching content column.
            headerLabel.Tag = columnIndex;
            headerLabel.SizeChanged += OnHeaderLabelSizeChanged;
        }

        /// <summary>
        /// Called when a header label size changes. This is used to ensure that the content cells
        /// use the exact same width as the header.
        /// </summary>
        void OnHeaderLabelSizeChanged(object sender,
                                      SizeChangedEventArgs eventArguments)
        {
            Label headerLabel = sender as Label;
            int columnIndex = (int)headerLabel.Tag;
            double width = headerLabel.ActualWidth;
            // The content grid mirrors the header's columns by index, so the header label's Tag
            // must be a valid index into parameterTableGrid.ColumnDefinitions. Copying the actual
            // pixel width keeps content cells aligned with the header after the star layout
            // resolves or a splitter is dragged.
            parameterTableGrid.ColumnDefinitions[columnIndex].Width = new GridLength(width);
        }

        /// <summary>
        /// Create the table rows for the parameters of the selected group.
        /// </summary>
        void CreateTableContents()
        {
            // Clear old content
            parameterTableGrid.Children.Clear();
            parameterTableGrid.ColumnDefinitions.Clear();
            parameterTableGrid.RowDefinitions.Clear();

            //  Create the columns
            foreach (ColumnDefinition columnDefinition in parameterTableHeaderGrid.ColumnDefinitions)
            {
                // Add a new column which mimics that from the header.
                ColumnDefinition newColumnDefinition = new ColumnDefinition
                {
                    Width = columnDefinition.Width
                };
                // Only Width is copied, not MinWidth or MaxWidth. Final widths come from
                // OnHeaderLabelSizeChanged.
                parameterTableGrid.ColumnDefinitions.Add(newColumnDefinition);
            }

            //  Create all the rows.
            foreach (ParameterView param in parameterTableView.SelectedParameters)
            {
                // Add row to table
                RowDefinition rowDefinition = new RowDefinition
                {
                    Height = GridLength.Auto
                };
                parameterTableGrid.RowDefinitions.Add(rowDefinition);
            }

            // Fill rows with data
            {
                // rowIndex counts only the rows actually displayed. Shown parameters are therefore
                // packed from row 0 with no gaps, and the surplus Auto-height RowDefinitions stay
                // empty at zero height. The even/odd striping also skips filtered parameters, so
                // the stripes stay unbroken.
                int rowIndex = 0;
                foreach (ParameterView param in parameterTableView.SelectedParameters)
                {
                    if (!param.IsHidden)
                    {
                        if (param.ShowPLCParam || !param.IsPLCParam)
                        {
                            // Display this param if its visibility can be edited or if it is visible.
                            if ((parameterTableView.DisplayVisibilityEnableFlags && param.SupportVisiblilitySetting) ||
                                EnableParameterDisplay(param))
                            {

                                // Alternate colour between rows
                                Brush rowBackgroundBrush = rowIndex % 2 == 0 ? evenRowBackgroundBrush : oddRowBackgroundBrush;

                                // The ordering of the create functions must match the ordering of the headers,
                                // which are assigned in their respective create functions.
                                // Column indices are assigned during creation of each cell.
                                int columnIndex = 0;
                                if (parameterTableView.DisplayIds)
                                {
                                    Label idLabel = new Label
                                    {
                                        Style = (System.Windows.Style)FindResource("disablelessLabel"),
                                        Content = param.GroupAndId
                                    };
                                    idLabel.SetValue(Grid.ColumnProperty, columnIndex);
                                    idLabel.SetValue(Grid.RowProperty, rowIndex);
                                    idLabel.Background = rowBackgroundBrush;
                                    idLabel.Opacity = EnableParameterDisplay(param) ? 1.0 : VisibleOpacity;
                                    parameterTableGrid.Children.Add(idLabel);
                                    columnIndex++;
                                }

                                if (parameterTableView.DisplayDescriptions)
                                {
                                    Label descriptionLabel = new Label
                                    {
                                        Style = (System.Windows.Style)FindResource("disablelessLabel"),
                                        ToolTip = param.LongDescription
                                    };
                                    // The long description is shown as a tooltip, and the short
                                    // one as the cell text.
                                    System.Windows.Controls.ToolTipService.SetShowDuration(descriptionLabel, ToolTipDurationMs);
                                    descriptionLabel.Content = param.ShortDescription;
                                    descriptionLabel.SetValue(Grid.ColumnProperty, columnIndex);
                                    descriptionLabel.SetValue(Grid.RowProperty, rowIndex);
                                    descriptionLabel.Background = rowBackgroundBrush;
                                    descriptionLabel.Opacity = EnableParameterDisplay(param) ? 1.0 : VisibleOpacity;
                                    parameterTableGrid.Children.Add(descriptionLabel);
                                    columnIndex++;
                                }

                                if (parameterTableView.DisplayValues)
                                {
                                    ParameterValueEditControl valueEditControl = new ParameterValueEditControl
                                    {
                                        ParameterView = param
                                    };
                                    valueEditControl.SetValue(Grid.ColumnProperty, columnIndex);
                                    valueEditControl.SetValue(Grid.RowProperty, rowIndex);
                                    valueEditControl.Background = rowBackgroundBrush;
                                    valueEditControl.RequestUpdateColor += OnRequestUpdateColor;
                                    valueEditControl.Opacity = EnableParameterDisplay(param) ? 1.0 : VisibleOpacity;
                                    // A parameter that is not enabled for display is dimmed and
                                    // also cannot be edited.
                                    valueEditControl.IsEnabled = EnableParameterDisplay(param);
                                    // Read-only values get no tooltip. A locked parameter shows
                                    // its lock message instead of the edit hint.
                                    if (!param.IsReadOnly)
                                    {
                                        valueEditControl.ToolTip = (param.IsLocked ? param.LockedMessage : Strings.editValueTooltip);
                                        System.Windows.Controls.ToolTipService.SetShowDuration(valueEditControl, ToolTipDurationMs);
                                    }
                                    parameterTableGrid.Children.Add(valueEditControl);
                                    columnIndex++;
                                }

                                if (parameterTableView.DisplayRanges)
                                {
                                    Label rangeLabel = new Label
                                    {
                                        Style = (System.Windows.Style)FindResource("disablelessLabel")
                                    };
                                    rangeLabel.SetValue(Grid.ColumnProperty, columnIndex);
                                    rangeLabel.SetValue(Grid.RowProperty, rowIndex);
                                    rangeLabel.Background = rowBackgroundBrush;
                                    rangeLabel.Opacity = EnableParameterDisplay(param) ? 1.0 : VisibleOpacity;
                                    // A binding is used instead of a snapshot, so the range text
                                    // follows later changes on the parameter. ID and description
                                    // are copied once when the row is built.
                                    Binding bindRange = new Binding("Range") { Source = param };
                                    rangeLabel.SetBinding(Label.ContentProperty, bindRange);
                                    parameterTableGrid.Children.Add(rangeLabel);
                                    columnIndex++;
                                }

                                if (parameterTableView.DisplayDefaults)
                                {
                                    Label defaultLabel = new Label
                                    {
                                        Style = (System.Windows.Style)FindResource("disablelessLabel")
                                    };
                                    defaultLabel.SetValue(Grid.ColumnProperty, columnIndex);
                                    defaultLabel.SetValue(Grid.RowProperty, rowIndex);
                                    defaultLabel.Background = rowBackgroundBrush;
                                    defaultLabel.Opacity = EnableParameterDisplay(param) ? 1.0 : VisibleOpacity;
                                    Binding bindDefault = new Binding("DefaultValue") { Source = param };
                                    defaultLabel.SetBinding(Label.ContentProperty, bindDefault);
                                    parameterTableGrid.Children.Add(defaultLabel);
                                    columnIndex++;
                                }

                                if (parameterTableView.DisplayUserDefaults)
                                {
                                    Label userDefaultLabel = new Label
                                    {
                                        Style = (System.Windows.Style)FindResource("disablelessLabel")
                                    };
                                    userDefaultLabel.SetValue(Grid.ColumnProperty, columnIndex);
                                    userDefaultLabel.SetValue(Grid.RowProperty, rowIndex);
                                    userDefaultLabel.Background = rowBackgroundBrush;
                                    userDefaultLabel.Opacity = EnableParameterDisplay(param) ? 1.0 : VisibleOpacity;
                                    Binding bindUserDefault = new Binding("UserDefaultDisplayValue") { Source = param };
                                    userDefaultLabel.SetBinding(Label.ContentProperty, bindUserDefault);
                                    parameterTableGrid.Children.Add(userDefaultLabel);
                                    columnIndex++;
                                }

                                // Only enable the visible flag checkbox if visibility can be edited for the param.
                                if (parameterTableView.DisplayVisibilityFlags)
                                {
                                    Canvas visibleCanvas = new Canvas
                                    {
                                        Background = rowBackgroundBrush
                                    };
                                    visibleCanvas.Opacity = EnableParameterDisplay(param) ? 1.0 : VisibleOpacity;
                                    visibleCanvas.SetValue(Grid.ColumnProperty, columnIndex);
                                    visibleCanvas.SetValue(Grid.RowProperty, rowIndex);
                                    // IsChecked is set in the initializer before Checked and
                                    // Unchecked are subscribed, so building the row does not fire
                                    // the handler.
                                    CheckBox visibleCheckBox = new CheckBox
                                    {
                                        Margin = new Thickness(6),
                                        IsChecked = param.IsVisible,
                                        IsEnabled = (parameterTableView.DisplayVisibilityEnableFlags && param.SupportVisiblilitySetting),
                                        ToolTip = Strings.visibleColumnTooltip
                                    };
                                    visibleCanvas.Children.Add(visibleCheckBox);
                                    // Add tag so that the checkbox can be identified in the click handler.
                                    visibleCheckBox.Tag = param;
                                    // Both events go to one handler, which reads IsChecked rather
                                    // than the event type.
                                    visibleCheckBox.Checked += OnVisibleCheckBoxClick;
                                    visibleCheckBox.Unchecked += OnVisibleCheckBoxClick;
                                    parameterTableGrid.Children.Add(visibleCanvas);
                                    columnIndex++;
                                }


                                if (parameterTableView.DisplayUpdateFlags)
                                {
                                    Canvas updateCanvas = new Canvas
                                    {
                                        Background = rowBackgroundBrush
                                    };
                                    updateCanvas.Opacity = EnableParameterDisplay(param) ? 1.0 : VisibleOpacity;
                                    updateCanvas.SetValue(Grid.ColumnProperty, columnIndex);
                                    updateCanvas.SetValue(Grid.RowProperty, rowIndex);
                                    CheckBox updateCheckBox = new CheckBox
                                    {
                                        Margin = new Thickness(6),
                                        IsChecked = param.IsUpdateRequired,
                                        IsEnabled = parameterTableView.IsConnected
                                    };
                                    updateCanvas.Children.Add(updateCheckBox);
                                    // Add tag so that the checkbox can be identified in the click handler.
                                    updateCheckBox.Tag = param;
                                    updateCheckBox.Checked += OnUpdateCheckBoxClick;
                                    updateCheckBox.Unchecked += OnUpdateCheckBoxClick;
                                    parameterTableGrid.Children.Add(updateCanvas);
                                    columnIndex++;
                                }

                                rowIndex++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Select between grey/normal opacity based on parameter visibility setting
        /// </summary>
        bool EnableParameterDisplay(ParameterView param)
        {
            bool result = true;
            if (param != null)
            {
                // The non-short-circuit | always evaluates both sides, so Parameter.OwningGroup
                // must be non-null even for visible parameters. A parameter counts as enabled when
                // it is visible or when its group does not show the visible column. A null
                // parameter gives true, which means full opacity.
                result = (param.IsVisible | !param.Parameter.OwningGroup.ShowVisibleColumn);
            }
            return result;
        }

        /// <summary>
        /// Add tabs for each parameter group.
        /// </summary>
        void LoadParameterTable()
        {
            // Disable selection change events temporarily.
            groupTabControl.SelectionChanged -= OnGroupSelectionChanged;
            groupTabControl.Items.Clear();
            groupTabMap.Clear();
            foreach (string groupName in parameterTableView.Groups)
            {
                Grid tabHeader = new Grid();
                Rectangle fillRectangle = new Rectangle();
                // A half-opaque blurred rectangle sits behind the text as the tab's highlight
                // fill. It must stay at index 0.
                BlurEffect blurEffect = new BlurEffect();
                blurEffect.Radius = 10.0;
                fillRectangle.Opacity = 0.5;
                fillRectangle.Effect = blurEffect;
                tabHeader.Children.Add(fillRectangle);
                TextBlock textBlock = new TextBlock
                {
                    Text = groupName
                };
                tabHeader.Children.Add(textBlock);
                TabItem tabItem = new TabItem
                {
                    Header = tabHeader
                };
                groupTabControl.Items.Add(tabItem);
                // Dictionary.Add throws ArgumentException on a duplicate key, so group names from
                // parameterTableView.Groups must be unique.
                groupTabMap.Add(groupName, tabItem);
            }
            // Reselect the previously selected group.
            if (groupTabMap.ContainsKey(parameterTableView.SelectedGroup))
            {
                groupTabControl.SelectedItem = groupTabMap[parameterTableView.SelectedGroup];
            }
            UpdateTabsFillColor();

            // Create header and section.
            CreateHeader();
            CreateTableContents();

            // Re-enable selection change events.
            groupTabControl.SelectionChanged += OnGroupSelectionChanged;
        }

        /// <summary>
        /// Clear the table
        /// </summary>
        void ClearParameterTable()
        {
            // Clear the header
            parameterTableHeaderGrid.Children.Clear();
            parameterTableHeaderGrid.ColumnDefinitions.Clear();
            // Clear the table
            parameterTableGrid.Children.Clear();
            parameterTableGrid.ColumnDefinitions.Clear();
            parameterTableGrid.RowDefinitions.Clear();
        }

        /// <summary>
        /// Updates the tabs fill color.
        /// </summary>
        private void UpdateTabsFillColor()
        {
            // The three flags are reset at the bottom of the outer loop, so each tab is judged
            // only on its own group's parameters.
            bool userParameterDifferentFromFilled = false;
            bool isParameterValueChanged = false;
            bool isParameterReadFromDrive = false;
            // The branding flag is read once per call and applies to every tab in this pass.
            bool isParameterTabShowBold = Branding.parameterTabShowBold;
            foreach (TabItem tabItem in groupTabControl.Items)
            {
                Grid tabItemHeader = tabItem.Header as Grid;
                if (tabItemHeader != null)
                {
                    Rectangle rectangle = tabItemHeader.Children[0] as Rectangle;
                    TextBlock fillText = tabItemHeader.Children[1] as TextBlock;
                    // Look in all parameters to find if the parameter is changed from drive/ user parameter
                    foreach (ParameterView param in parameterTableView.AllParameters)
                    {
                        // check for group, highlight flags and parameter value added
                        // Change from user parameters will be only checked if show user parameters flag is enabled.
                        // Change from drive parameters will be only checked if show user parameters flag is disabled.
                        if (fillText != null && param.Parameter.OwningGroup.GroupName == fillText.Text &&
                             param.UseNonDefaultHighlighting)
                        {
                            // The branches set a tab's highlight with precedence: a difference
                            // from user parameters, then copied values, then a difference from
                            // drive defaults. The first branch breaks at once. The drive branch
                            // keeps scanning only while IsCopiedParam holds, so a later parameter
                            // can still set the copied flag, which outranks it.
                            if (param.CurrentDrive.ShowUserParam && !param.IsUserDefaultValue)
                            {
                                // user parameter different from user parameters, this will override the other highlight flags
                                userParameterDifferentFromFilled = true;
                                break;
                            }
                            else if (!param.CurrentDrive.ShowUserParam && !param.IsDefaultValue)
                            {
                                // drive parameter changed from drive parameters
                                isParameterReadFromDrive = true;

                                // if the vaues are copied on host, then show only copy highlight
                                if (!param.CurrentDrive.IsCopiedParam)
                                {
                                    break;
                                }
                            }
                            // copied from host
                            else if (param.CurrentDrive.IsCopiedParam &&
                                     !param.CanCopyParam &&
                                     !param.ParamHasEdited &&
                                     !param.ParamSameAsCopied &&
                                     param.HighlightParamCopied)
                            {
                                // copy from host is different from user parameter
                                isParameterValueChanged = true;
                                break;
                            }
                        }
                    }
                    // Bold mode recolours the tab text, and the other mode fills the blurred
                    // rectangle. The reset branch clears both, so switching modes leaves no stale
                    // highlight.
                    if (userParameterDifferentFromFilled)
                    {
                        if (isParameterTabShowBold)
                        {
                            fillText.FontWeight = FontWeights.Bold;
                            fillText.Foreground = (System.Windows.Media.Brush)Application.Current.FindResource("differentFromUserParameterBrush");
                        }
                        else 
                        {
                            if (rectangle != null)
                            {
                                rectangle.Fill = (System.Windows.Media.Brush)Application.Current.FindResource("differentFromUserParameterBrush");
                            }
                        }
                    }
                    else if (isParameterValueChanged)
                    {
                        if (isParameterTabShowBold)
                        {
                            fillText.FontWeight = FontWeights.Bold;
                            fillText.Foreground = (System.Windows.Media.Brush)Application.Current.FindResource("copiedParameterBrush");
                        }
                        else
                        {
                            if (rectangle != null)
                            {
                                rectangle.Fill = (System.Windows.Media.Brush)Application.Current.FindResource("copiedParameterBrush");
                            }
                        }
                    }
                    else if (isParameterReadFromDrive)
                    {
                        if (isParameterTabShowBold)
                        {
                            fillText.FontWeight = FontWeights.Bold;
                            fillText.Foreground = (System.Windows.Media.Brush)Application.Current.FindResource("changedParameterBrush");
                        }
                        else
                        {
                            if (rectangle != null)
                            {
                                rectangle.Fill = (System.Windows.Media.Brush)Application.Current.FindResource("changedParameterBrush");
                            }
                        }
                    }
                    else
                    {
                        if (fillText != null)
                        {
                            fillText.FontWeight = FontWeights.Normal;
                            fillText.Foreground = Brushes.Black;
                        }
                        if (rectangle != null)
                        {
                            rectangle.Fill = Brushes.Transparent;
                        }
                    }
                }

                userParameterDifferentFromFilled = false;
                isParameterValueChanged = false;
                isParameterReadFromDrive = false;
            }
        }

        #endregion

        #region Private data

        /// <summary>
        /// View model for the table
        /// </summary>
        ParameterTableView parameterTableView;

        /// <summary>
        /// Map from group name to tab pages.
        /// </summary>
        readonly Dictionary<string, TabItem> groupTabMap = new Dictionary<string, TabItem>();

        /// <summary>
        /// Brushes used to color the table rows and headers.
        /// </summary>
        readonly System.Windows.Media.Brush evenRowBackgroundBrush;
        readonly System.Windows.Media.Brush oddRowBackgroundBrush;
        readonly System.Windows.Media.Brush tableHeaderFillBrush;
        readonly System.Windows.Media.Brush tableHeaderTextBrush;
        #endregion
    }
}

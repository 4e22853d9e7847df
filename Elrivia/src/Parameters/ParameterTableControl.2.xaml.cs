/*
 * Builds a WPF table of drive parameters with one tab per group, a header grid whose columns
 * follow the view's Display flags, and a body grid with one row per shown parameter of the
 * selected group. Assigning ParameterTableView detaches from any previous view, builds the tabs
 * through LoadParameterTable and then subscribes to group and value changes. LoadParameterTable
 * ends in UpdateParameterTable, which recolours tabs, rebuilds the header and only then rebuilds
 * the body, because the body copies the header's column definitions. Tab selection, checkbox
 * clicks, group changes and parameter changes all lead back into these rebuild or recolour paths,
 * sharing parameterTableView, groupTabMap and the brushes loaded once in the constructor.
 */
using DriveSupport;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using ENET_Tools;
using Ekc.Comp;

namespace Elrivia.Parameters
{
    /// <summary>
    /// Interaction logic for ParameterTableControl.xaml
    /// </summary>
    public partial class ParameterTableControl : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first, because it creates groupTabControl and the grids
        /// that the rest of the constructor and the builders use.
        /// </summary>
        public ParameterTableControl()
        {
            InitializeComponent();

            // The table brushes are read from application resources once into readonly fields, so
            // later changes to those resource entries will not reach this control, and
            // FindResource throws if a key is missing.
            oddRowBackgroundBrush = (Brush)Application.Current.FindResource("tableOddEntryBackgroundBrush");
            evenRowBackgroundBrush = (Brush)Application.Current.FindResource("tableEvenEntryBackgroundBrush");
            tableHeaderTextBrush = (Brush)Application.Current.FindResource("tableHeaderTextBrush");
            tableHeaderFillBrush = (Brush)Application.Current.FindResource("tableHeaderFillBrush");
            this.groupTabControl.SelectionChanged += OnGroupSelectionChanged;
            
        }
        
        public ParameterTableView ParameterTableView
        {
             get
            {
                return parameterTableView;
 
            }
            // Handlers are moved from the old view to the new one, so a replaced view can no
            // longer trigger rebuilds or recolouring here.
            set
            {
                if (parameterTableView != null)
                {
                    parameterTableView.GroupsChanged -= OnGroupsChanged;
                    foreach (ParameterView oldParamView in parameterTableView.AllParameters)
                    {
                        oldParamView.PropertyChanged -= OnParameterValueChanged;
                    }
                }
                parameterTableView = value;
                // A null view empties only the header and body grids; the group tabs and
                // groupTabMap are left as they were.
                if (parameterTableView == null)
                {
                    ClearParameterTable();
                    return;
                }

                LoadParameterTable();
                parameterTableView.GroupsChanged += OnGroupsChanged;
                // The handler is attached to every parameter in AllParameters, not just the
                // selected group, so a change in any group can recolour its tab.
                foreach (ParameterView paramView in parameterTableView.AllParameters)
                {
                    paramView.PropertyChanged += OnParameterValueChanged;
                }
                
                
            }
        }

        /// <summary>
        /// Does nothing without a view. The header is built before the contents because
        /// CreateTableContents copies the header's column definitions.
        /// </summary>
        public void UpdateParameterTable()
        {
            if(parameterTableView!=null)
            {                
                UpdateTabsFillColor();
                this.CreateHeader();
                this.CreateTableContents();
            }
        }

        /// <summary>
        /// SelectionChanged is detached during the rebuild because clearing Items and setting
        /// SelectedItem raise that event, and OnGroupSelectionChanged dereferences the selected
        /// tab, which can be null at that point.
        /// </summary>
        private void LoadParameterTable()
        {
            this.groupTabControl.SelectionChanged -= OnGroupSelectionChanged;
            // clear all parts of parameter table
            groupTabControl.Items.Clear();
            // The map is keyed by group name, so Add throws ArgumentException if Groups contains
            // the same name twice.
            groupTabMap.Clear();
            // tabs are used to filter the groups in the tables
            foreach(string groupName in parameterTableView.Groups)
            {

                // create
                // tab item header controls,
                Grid tabHeader = new Grid();
                // Each tab header is a Grid with the Rectangle at child index 0 and the TextBlock
                // at index 1. UpdateTabsFillColor and OnGroupSelectionChanged both read the
                // children by these positions.
                Rectangle blurShape = new Rectangle();
                BlurEffect blur = new BlurEffect(); 
                // The blurred, half-transparent rectangle gives a soft highlight behind the label
                // once UpdateTabsFillColor sets its Fill.
                blur.Radius=10;
                blurShape.Opacity = 0.5;
                blurShape.Effect = blur;
                tabHeader.Children.Add(blurShape);
                TextBlock label = new TextBlock();
                label.Text = groupName;
                tabHeader.Children.Add(label);
                //add tab item, set header to the above container
                //and add it to the tab control
                TabItem newTab = new TabItem();
                newTab.Header = tabHeader;
                groupTabControl.Items.Add(newTab);
                //store it so we can get it from the group number
                // when the group selection changes.
                groupTabMap.Add(groupName, newTab);
            }
            // highlight user-selected group
            if(groupTabMap.ContainsKey(parameterTableView.SelectedGroup))
            {
                // The stored group is reselected only if it still exists; otherwise the tab
                // control's own default selection stands, and SelectedGroup is not written back
                // because the handler is detached.
                groupTabControl.SelectedItem = groupTabMap[parameterTableView.SelectedGroup];
            }


            // The table is built while the selection handler is still detached, and the handler is
            // attached again only after the build.
            this.UpdateParameterTable();
            this.groupTabControl.SelectionChanged += OnGroupSelectionChanged;
        }

        /// <summary>
        /// Columns are appended in a fixed order: Id, Description, Value, Range, Default,
        /// UserDefault, Visible, Update. CreateTableContents fills cells in the same order. Widths
        /// are star weights rather than pixels. For example, with only Description (80) and Value
        /// (63) shown, the columns split the width 80/143 and 63/143, subject to their minimums.
        /// </summary>
        private void CreateHeader()
        {
            parameterTableHeaderGrid.Children.Clear();
            parameterTableHeaderGrid.ColumnDefinitions.Clear();

            // first work out the column header number
            if (parameterTableView.DisplayIds)
            {
                // Passing true sets MaxWidth equal to MinWidth, which pins this column at 50
                // pixels whatever its star weight.
                this.CreateHeaderColumn(BrandingStrings.idColumnHeaderName, 50, 50,true /*fixed width*/);
            }
            if (parameterTableView.DisplayDescriptions)
            {
                this.CreateHeaderColumn(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.descriptionColumnHeaderName, 80 /*width*/, 20/*min*/,false/*split*/);
            }
            if(parameterTableView.DisplayValues)
            {
                this.CreateHeaderColumn(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.valueColumnHeaderName, 63 /*width*/, 20/*min*/, false/*split*/);
            }
            if(parameterTableView.DisplayRanges)
            {
                this.CreateHeaderColumn(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.rangeColumnHeaderName, 30 /*width*/, 0/*min*/, false/*split*/);

            }
            if(parameterTableView.DisplayDefaults)
            {
                this.CreateHeaderColumn(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.defaultColumnHeaderName, 37 /*width*/, 0/*min*/, false/*split*/);
            }
            if(parameterTableView.DisplayUserDefaults)
            {
                this.CreateHeaderColumn(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.userdefaultColumnHeaderName, 37 /*width*/, 0/*min*/, false/*split*/);
            }
            if(parameterTableView.DisplayVisibilityFlags)
            {
                this.CreateHeaderColumn(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.visibleColumnHeaderName, 60, 60, true /*fixed width*/);
            }
            if(parameterTableView.DisplayUpdateFlags)
            {
                this.CreateHeaderColumn(Elrivia.OptiToolsStudio.Resources.StringResources.Strings.updateColumnHeaderName, 60, 60, true /*fixed width*/);
            }
            
            // now add column separators
            int columnCount = parameterTableHeaderGrid.ColumnDefinitions.Count;
            // One splitter is placed in each column except the last, so n columns get n-1
            // splitters. For example, all 8 columns produce 7 splitters.
            for(int i=0; i<columnCount-1; i++)
            {
                GridSplitter vertical = new GridSplitter();
                vertical.SetValue(Grid.ColumnProperty, i);
                vertical.Width = 5;
                vertical.Opacity = VisibleOpacity;
                parameterTableHeaderGrid.Children.Add(vertical);
            }

        }

        /// <summary>
        /// numColumns is read before the new definition is added, so it becomes the index of the
        /// column being created. With fixedWidth set, MaxWidth is clamped to minWidth.
        /// </summary>
        private void CreateHeaderColumn(string name, double width, double minWidth, bool fixedWidth)
        {
            int numColumns = parameterTableHeaderGrid.ColumnDefinitions.Count;
            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(width, GridUnitType.Star);
            columnDefinition.MinWidth = minWidth;
            if(fixedWidth)
            {
                columnDefinition.MaxWidth = minWidth;
            }
            parameterTableHeaderGrid.ColumnDefinitions.Add(columnDefinition);

            // add a label
            Label label = new Label();
            label.Style = (Style)this.FindResource("disablelessLabel");
            label.Foreground = tableHeaderTextBrush;
            label.Background = tableHeaderFillBrush;
            label.SetValue(Grid.ColumnProperty, numColumns);
            label.Content = name;
            label.Height = 28;
            parameterTableHeaderGrid.Children.Add(label);
            // store column number for size-changed handler
            label.Tag = numColumns;
            label.SizeChanged += OnHeaderLabelSizeChanged;
        }
        
        /// <summary>
        /// Body columns start with the header's star widths and are later overwritten with pixel
        /// widths by OnHeaderLabelSizeChanged. A row definition is added for every selected
        /// parameter, including those skipped below. Because rows are filled by rowsCreated, the
        /// unused trailing rows are Auto rows with no content and take no height.
        /// </summary>
        private void CreateTableContents()
        {
            //remove existing children
            parameterTableGrid.Children.Clear();
            parameterTableGrid.ColumnDefinitions.Clear();
            parameterTableGrid.RowDefinitions.Clear();
           
            foreach (ColumnDefinition definition in parameterTableHeaderGrid.ColumnDefinitions)
            {
                ColumnDefinition newDefn = new ColumnDefinition();
                newDefn.Width = definition.Width;
                parameterTableGrid.ColumnDefinitions.Add(newDefn);
            }

            // add one row per item
            foreach(ParameterView param in parameterTableView.SelectedParameters)
            {
                
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
                parameterTableGrid.RowDefinitions.Add(rowDefinition);
            }


            // rowsCreated is both the grid row index and the stripe parity, and it counts only the
            // rows actually placed.
            int rowsCreated = 0;
            
            // add one control (not a grid) to each cell
            
            foreach (ParameterView param in parameterTableView.SelectedParameters)
            {
                // don't display hidden params
                if (param.IsHidden)
                {
                    continue;
                }

                //Hide PLC Parameter unless set
                if (param.IsPLCParam && !param.ShowPLCParam)
                {
                    continue;
                }

                //Display params with an enabled visibility setting
                // and hide non visible params otherwise
                if (!(parameterTableView.DisplayVisibilityEnableFlags && param.SupportVisiblilitySetting) && !EnableParameterDisplay(param))
                {
                    continue;
                }

                // Row 0 uses the even brush and row 1 the odd brush. Parity follows placed rows,
                // so the stripes stay alternating even around skipped parameters.
                Brush rowController = rowsCreated % 2 == 0 ? evenRowBackgroundBrush : oddRowBackgroundBrush;
                // column advances only for displayed fields, matching the order in which
                // CreateHeader added the columns.
                int column = 0;
                
                if (parameterTableView.DisplayIds)
                {
                    Label paramId = new Label();
                    paramId.Style = (Style)this.FindResource("disablelessLabel");
                    paramId.Content = param.GroupAndId;
                    paramId.SetValue(Grid.ColumnProperty, column);
                    paramId.SetValue(Grid.RowProperty, rowsCreated);
                    paramId.Background = rowController;
                    // Cells of a parameter that is not display-enabled are dimmed to
                    // VisibleOpacity (0.4); otherwise they stay fully opaque.
                    paramId.Opacity = EnableParameterDisplay(param) ? 1 : VisibleOpacity;
                    parameterTableGrid.Children.Add(paramId);
                    column++;
                }
                if(parameterTableView.DisplayDescriptions)
                {
                    Label shortDescription = new Label();
                    shortDescription.Style = (Style)this.FindResource("disablelessLabel");
                    shortDescription.ToolTip = param.LongDescription;
                    // The long description tooltip stays up for ToolTipDurationMs, which is 60
                    // seconds.
                    ToolTipService.SetShowDuration(shortDescription, ToolTipDurationMs);
                    shortDescription.Content = param.ShortDescription;
                    shortDescription.SetValue(Grid.ColumnProperty, column);
                    shortDescription.SetValue(Grid.RowProperty, rowsCreated);
                    shortDescription.Background = rowController;
                    shortDescription.Opacity = EnableParameterDisplay(param) ? 1 : VisibleOpacity;
                    parameterTableGrid.Children.Add(shortDescription);
                    column++;
                }
                if (parameterTableView.DisplayValues)
                {
                    ParameterValueEditControl valueEditControl = new ParameterValueEditControl();
                    valueEditControl.ParameterView = param;
                    valueEditControl.SetValue(Grid.ColumnProperty, column);
                    valueEditControl.SetValue(Grid.RowProperty, rowsCreated);
                    valueEditControl.Background = rowController;
                    // RequestUpdateColor from the editor feeds OnRequestUpdateColor, so editing a
                    // value can recolour the group tabs.
                    valueEditControl.RequestUpdateColor += OnRequestUpdateColor;
                    valueEditControl.Opacity = EnableParameterDisplay(param) ? 1 : VisibleOpacity;
                    // The editor is disabled whenever the parameter is not display-enabled, not
                    // just dimmed.
                    valueEditControl.IsEnabled = EnableParameterDisplay(param) ;
                    // Read-only parameters get no tooltip. A locked parameter shows its lock
                    // message; ParameterView.IsLocked is false when the parameter is editable in
                    // connect mode.
                    if (!param.IsReadOnly)
                    {
                        if (param.IsLocked)
                        {
                            valueEditControl.ToolTip = param.LockedMessage;
                        }
                        else
                        {
                            valueEditControl.ToolTip = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.editValueTooltip;
                        }
                        ToolTipService.SetShowDuration(valueEditControl, ToolTipDurationMs);
                    }
                    parameterTableGrid.Children.Add(valueEditControl);
                    column++;
                }
                if(parameterTableView.DisplayRanges)
                {
                    Label range = new Label();
                    range.Style = (Style)this.FindResource("disablelessLabel");
                    range.SetValue(Grid.ColumnProperty, column);
                    range.SetValue(Grid.RowProperty, rowsCreated);
                    range.Background = rowController;
                    range.Opacity = EnableParameterDisplay(param) ? 1 : VisibleOpacity;
                    // These labels are bound to the ParameterView rather than assigned once.
                    // ParameterView raises PropertyChanged for Range and DefaultValue when the
                    // parameter data changes, so those cells refresh without a rebuild.
                    Binding rangeBinding = new Binding("Range");
                    rangeBinding.Source = param;
                    range.SetBinding(Label.ContentProperty, rangeBinding);
                    parameterTableGrid.Children.Add(range);
                    column++;
                }
                if(parameterTableView.DisplayDefaults)
                {
                    Label defaultValue = new Label();
                    defaultValue.Style = (Style)this.FindResource("disablelessLabel");
                    defaultValue.SetValue(Grid.ColumnProperty, column);
                    defaultValue.SetValue(Grid.RowProperty, rowsCreated);
                    defaultValue.Background = rowController;
                    defaultValue.Opacity = EnableParameterDisplay(param) ? 1 : VisibleOpacity;
                    Binding rangeBinding = new Binding("DefaultValue");
                    rangeBinding.Source = param;
                    defaultValue.SetBinding(Label.ContentProperty, rangeBinding);
                    parameterTableGrid.Children.Add(defaultValue);
                    column++;
                }
                if (parameterTableView.DisplayUserDefaults)
                {
                    Label defaultValue = new Label();
                    defaultValue.Style = (Style)this.FindResource("disablelessLabel");
                    defaultValue.SetValue(Grid.ColumnProperty, column);
                    defaultValue.SetValue(Grid.RowProperty, rowsCreated);
                    defaultValue.Background = rowController;
                    defaultValue.Opacity = EnableParameterDisplay(param) ? 1 : VisibleOpacity;
                    Binding rangeBinding = new Binding("UserDefaultDisplayValue");
                    rangeBinding.Source = param;
                    defaultValue.SetBinding(Label.ContentProperty, rangeBinding);
                    parameterTableGrid.Children.Add(defaultValue);
                    column++;
                }
                if(parameterTableView.DisplayVisibilityFlags)
                {
                    Canvas visibleCheckCanvas = new Canvas();
                    visibleCheckCanvas.Background = rowController;
                    visibleCheckCanvas.Opacity = EnableParameterDisplay(param) ? 1 : VisibleOpacity;
                    visibleCheckCanvas.SetValue(Grid.ColumnProperty, column);
                    visibleCheckCanvas.SetValue(Grid.RowProperty, rowsCreated);
                    CheckBox visibleCheckBox = new CheckBox();
                    visibleCheckBox.Margin = new Thickness(6);
                    // IsChecked is set before the Checked and Unchecked handlers are attached, so
                    // this initial assignment does not trigger a rebuild.
                    visibleCheckBox.IsChecked = param.IsVisible;
                    // The checkbox can be toggled only when the view enables visibility editing
                    // and the parameter supports it. This is the same condition that keeps
                    // invisible rows shown in the filter above.
                    visibleCheckBox.IsEnabled = parameterTableView.DisplayVisibilityEnableFlags && param.SupportVisiblilitySetting ;
                    //popup message when hovering the checkbox
                    visibleCheckBox.ToolTip = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.visibleColumnTooltip;
                    visibleCheckCanvas.Children.Add(visibleCheckBox);
                    // set tag (we'll need later)
                    visibleCheckBox.Tag = param;
                    visibleCheckBox.Checked += OnVisibleCheckBoxClick;
                    visibleCheckBox.Unchecked += OnVisibleCheckBoxClick;
                    parameterTableGrid.Children.Add(visibleCheckCanvas);
                    column++;
                }
                if(parameterTableView.DisplayUpdateFlags)
                {
                    Canvas realTimeUpdateCheckCanvas = new Canvas();
                    realTimeUpdateCheckCanvas.Background = rowController;
                    realTimeUpdateCheckCanvas.Opacity = EnableParameterDisplay(param) ? 1 : VisibleOpacity;
                    realTimeUpdateCheckCanvas.SetValue(Grid.ColumnProperty, column);
                    realTimeUpdateCheckCanvas.SetValue(Grid.RowProperty, rowsCreated);
                    CheckBox updateCheckBox = new CheckBox();
                    updateCheckBox.Margin = new Thickness(6);
                    updateCheckBox.IsChecked = param.IsUpdateRequired;
                    // The real-time update flag can be changed only while the view reports a
                    // connection. As with the visibility box, handlers are attached after
                    // IsChecked is set.
                    updateCheckBox.IsEnabled = parameterTableView.IsConnected;

                    realTimeUpdateCheckCanvas.Children.Add(updateCheckBox);
                    // set tag (we'll need later)
                    updateCheckBox.Tag = param;
                    updateCheckBox.Checked += OnUpdateCheckBoxClick;
                    updateCheckBox.Unchecked += OnUpdateCheckBoxClick;
                    parameterTableGrid.Children.Add(realTimeUpdateCheckCanvas);
                    column++;
                }              
                // The counter is incremented only after a row has been placed, so skipped
                // parameters leave no gaps in the rows or the stripes.
                rowsCreated++;
            }
        }

        /// <summary>
        /// Returns true for a null parameter, and otherwise when the parameter is visible or its
        /// group does not show the visible column. Both operands of the non-short-circuit | are
        /// evaluated. For example, IsVisible false with ShowVisibleColumn true gives false, so the
        /// row is dimmed or hidden.
        /// </summary>
        private bool EnableParameterDisplay(ParameterView param)
        {
            bool isVisibleHighlighted = true;
            if (param != null)
            {
                isVisibleHighlighted = param.IsVisible | !param.Parameter.OwningGroup.ShowVisibleColumn;
            }
            return isVisibleHighlighted;
        }

        /// <summary>
        /// Empties both grids and their definitions; the tabs and groupTabMap are not touched here.
        /// </summary>
        private void ClearParameterTable()
        {
            this.parameterTableHeaderGrid.Children.Clear();
            this.parameterTableHeaderGrid.ColumnDefinitions.Clear();
            this.parameterTableGrid.Children.Clear();
            this.parameterTableGrid.ColumnDefinitions.Clear();
            this.parameterTableGrid.RowDefinitions.Clear();
        }

        /// <summary>
        /// Sets the body column to the label's actual pixel width, replacing the star width copied
        /// at build time. For example, a header label 120 pixels wide makes body column Tag a fixed
        /// 120-pixel column.
        /// </summary>
        private void OnHeaderLabelSizeChanged(object sender, SizeChangedEventArgs eventArguments)
        {
            Label sizeChangedLabel = sender as Label;
            int column = (int)sizeChangedLabel.Tag;
            double width = (double)sizeChangedLabel.ActualWidth;
            // widths are the labels, plus the gridsplitters!
            // also we need to change the header columns to match the table.
            parameterTableGrid.ColumnDefinitions[column].Width = new GridLength(width);
        }

        /// <summary>
        /// Writes the new visibility and rebuilds the whole table, which re-runs the row filter and
        /// opacity; the rebuild discards this checkbox as well.
        /// </summary>
        private void OnVisibleCheckBoxClick(object sender, RoutedEventArgs eventArguments)
        {
            CheckBox clickedCheckBox = sender as CheckBox;
            (clickedCheckBox.Tag as ParameterView).IsVisible = (bool)clickedCheckBox.IsChecked;
            this.UpdateParameterTable();
        }

        /// <summary>
        /// Only stores the real-time update flag, because the table layout does not depend on it,
        /// so no rebuild follows.
        /// </summary>
        private void OnUpdateCheckBoxClick(object sender, RoutedEventArgs eventArguments)
        {
            CheckBox clickedCheckBox = sender as CheckBox;
            (clickedCheckBox.Tag as ParameterView).IsUpdateRequired = (bool)clickedCheckBox.IsChecked;
        }

        /// <summary>
        /// The group name is read back from the TextBlock at child index 1 of the tab header. Only
        /// the header and body are rebuilt; tab colours are left as they are.
        /// </summary>
        private void OnGroupSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            if (parameterTableView == null)
            {
                return;
            }
            TabItem selectedTab = (TabItem)this.groupTabControl.SelectedItem;
            Grid tabHeader = selectedTab.Header as Grid;
            parameterTableView.SelectedGroup = ((tabHeader.Children[1] as TextBlock).Text);
            this.CreateHeader();
            this.CreateTableContents();
        }

        /// <summary>
        /// Group changes rebuild the tabs from scratch, and that rebuild also refreshes the header
        /// and body.
        /// </summary>
        private void OnGroupsChanged(ParameterTableView parameterTable)
        {
            this.LoadParameterTable();
        }

        /// <summary>
        /// Changes in group number 0 do not recolour the tabs. Any exception, such as a sender that
        /// is not a ParameterView, is swallowed.
        /// </summary>
        private void OnParameterValueChanged(Object sender, EventArgs eventArguments)
        {
            try
            {
                if ((sender as ParameterView).Parameter.OwningGroup.GroupNumber != 0)
                {
                    this.UpdateTabsFillColor();
                }
            }
            catch
            {
                //ignore error
            }
        }

        /// <summary>
        /// Uses the same group-0 exclusion as OnParameterValueChanged, keyed on the number passed
        /// by the edit control.
        /// </summary>
        private void OnRequestUpdateColor(int number)
        {
            try
            {
                if (number != 0)
                {
                    this.UpdateTabsFillColor();
                }
            }
            catch
            {
                //ignore error
            }
        }

        /// <summary>
        /// For each tab, scans the parameters of that group that use non-default highlighting, sets
        /// flags and stops at the first decisive parameter. The brush is chosen with user parameter
        /// first, then copied, then changed. For example, on a copied drive, parameter A that is
        /// not at its default sets isChanged and the scan continues; parameter B that is at its
        /// default but differs from the copy sets isCopied and stops the scan; the tab gets the
        /// copied brush.
        /// </summary>
        private void UpdateTabsFillColor()
        {
            bool isUserParameter = false;
            bool isChanged = false;
            bool isCopied = false;

            // The branding flag picks the highlight style: bold coloured text, or a coloured fill
            // on the blurred rectangle.
            bool shouldBoldParamTab = Elrivia.OptiToolsStudio.Branding.parameterTabShowBold;
            foreach (object item in groupTabControl.Items)
            {
                Grid tabHeader = (item as TabItem).Header as Grid;
                Rectangle blurShape = tabHeader.Children[0] as Rectangle;
                TextBlock textBlock = tabHeader.Children[1] as TextBlock;
                foreach (ParameterView param in parameterTableView.AllParameters)
                {
                    // Tabs are matched to parameters by comparing the group name with the tab's
                    // label text.
                    if (param.Parameter.OwningGroup.GroupName == textBlock.Text && param.UseNonDefaultHighlighting)
                    {
                        if (param.CurrentDrive.ShowUserParam && !param.IsUserDefaultValue)
                        {
                            isUserParameter = true;
                            break;
                        }
                        else if (!param.CurrentDrive.ShowUserParam && !param.IsDefaultValue)
                        {
                            isChanged = true;
                            //If copy parameter are different, but the copied parameter is edited by user - show copy background colour
                            if (param.CurrentDrive.IsCopiedParam)
                            {
                                // On a copied drive the scan carries on after a changed value, so
                                // a later parameter can still mark the tab as copied.
                                continue;
                            }
                           
                            break;
                        }
                        else if (param.CurrentDrive.IsCopiedParam && !param.CanCopyParam && !param.ParamHasEdited && !param.ParamSameAsCopied && param.HighlightParamCopied)
                        {
                            isCopied = true;
                            break;
                        }
                    }
                }

                if (isUserParameter)
                {
                    if (shouldBoldParamTab)
                    {
                        textBlock.FontWeight = FontWeights.Bold;
                        textBlock.Foreground = (Brush)Application.Current.FindResource("differentFromUserParameterBrush");
                    }
                    else
                    {
                        blurShape.Fill = (Brush)Application.Current.FindResource("differentFromUserParameterBrush");
                    }
                }
                else if (isCopied)
                {
                    if (shouldBoldParamTab)
                    {
                        textBlock.FontWeight = FontWeights.Bold;
                        textBlock.Foreground = (Brush)Application.Current.FindResource("copiedParameterBrush");
                    }
                    else
                    {
                        blurShape.Fill = (Brush)Application.Current.FindResource("copiedParameterBrush");
                    }
                }
                else if (isChanged)
                {
                    if (shouldBoldParamTab)
                    {
                        textBlock.FontWeight = FontWeights.Bold;
                        textBlock.Foreground = (Brush)Application.Current.FindResource("changedParameterBrush");
                    }
                    else
                    {
                        blurShape.Fill = (Brush)Application.Current.FindResource("changedParameterBrush");
                    }
                }
                else
                {
                    // Without a flag, both the text style and the fill are reset, which removes
                    // any highlight left from an earlier pass.
                    textBlock.FontWeight = FontWeights.Normal;
                    textBlock.Foreground = Brushes.Black;
                    blurShape.Fill = Brushes.Transparent;
                }

                // The flags are reset after each tab so one group's state does not carry into the
                // next tab.
                isUserParameter = false;
                isChanged = false;
                isCopied = false;
            }
        }

        private const int ToolTipDurationMs = 60000;
        /// <summary>
        /// Opacity used for dimmed cells and for the header splitters.
        /// </summary>
        private const double VisibleOpacity = 0.4;
        /// <summary>
        /// Maps each group name to its tab so LoadParameterTable can reselect the stored group.
        /// </summary>
        private readonly Dictionary<string, TabItem> groupTabMap = new Dictionary<string, TabItem>();
        private readonly Brush evenRowBackgroundBrush;
        private readonly Brush oddRowBackgroundBrush;
        private ParameterTableView parameterTableView;
        private readonly Brush tableHeaderFillBrush;
        private readonly Brush tableHeaderTextBrush;
    }
}

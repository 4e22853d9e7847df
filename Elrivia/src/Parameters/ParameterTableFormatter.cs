/*
 * Builds a WPF FlowDocument that lists a drive's parameters as striped tables, then either returns
 * it as a paginator for printing or saves it as RTF. Each public entry point writes a header block
 * and then one table per group whose first parameter has a nonzero group number. The two full
 * exports may then open a comms session after asking the user, and then append a further table
 * from GetGroupParametersByIndex(0). The diff export writes only rows from GetGroupDiffParameters,
 * first against factory defaults and, when ReadUserParam is set, against user defaults. The
 * constructor captures the brushes and the visible-column flag once, and every row builder shares
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using DriveSupport;
using System.Windows.Xps;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.Utilities;

namespace Elrivia.Parameters
{
    /// <summary>
    /// Formats the parameters of one drive into FlowDocument tables. Every method reads from the
    /// drive captured at construction, so an instance is bound to that one drive.
    /// </summary>
    public class ParameterTableFormatter
    {
        #region constants
        /// <summary>
        /// Font sizes in device-independent units. The title sizes go to single paragraphs through
        /// AddParagraph, and TableFontSize is both the document default and the size of the blank
        /// spacer paragraphs.
        /// </summary>
        const double MainTitleFontSize = 24;
        const double SubTitleFontSize = 20;
        const double ParamDiffTitleFontSize = 18;
        const double TableFontSize = 14;
        const double FooterFontSize = 12;
        private const string FontName = "Arial";
        /// <summary>
        /// Column widths for the full table: 50 + 250 + 300 + 50 = 650. That fits inside the
        /// 700-unit text area of the default 800-wide page once the 50 margin is taken from each
        /// side.
        /// </summary>
        const double IdColumnWidth = 50;
        const double ValueColumnWidth = 250;
        const double DescriptionColumnWidth = 300;
        const double VisibleColumnWidth = 50;
        /// <summary>
        /// Column widths for the diff table: 45 + 170 + 170 + 220 + 45 = 650, the same total as the
        /// full table. The value width 170 serves both the current-value and default-value columns.
        /// </summary>
        const double IdColumnWidthDiffParam = 45;
        const double ValueColumnWidthDiffParam = 170;
        const double DescriptionColumnWidthDiffParam = 220;
        const double VisibleColumnWidthDiffParam = 45;
        /// <summary>
        /// Applied on all four sides through a uniform Thickness, and only in the printable
        /// document.
        /// </summary>
        const double PageMargin = 50;
        const double DefaultPageWidth = 800;
        const double DefaultPageLength = 1000;
        /// <summary>
        /// Set as the table LineHeight only when a table is built with fileType true.
        /// </summary>
        const double TableLineHeight = 18;
        #endregion

        #region local data
        /// <summary>
        /// Source of every group list, parameter value, description and header string used here.
        /// </summary>
        private readonly Drive drive;
        /// <summary>
        /// Copied from drive.SupportVisible once in the constructor. Later changes on the drive are
        /// not seen by this instance. Header and data rows both test this flag together with the
        /// group-0 flag, so their column counts stay equal.
        /// </summary>
        private bool visibleColumnShown;
        /// <summary>
        /// Brushes are built once from application resources and reused for every row. The odd and
        /// even brushes alternate per data row, and the two changed brushes tint value text that
        /// differs from its default.
        /// </summary>
        private Brush tableHeaderBrush;
        private Brush tableOddRowBrush;
        private Brush tableEvenRowBrush;
        private Brush tableChangedParameterBrush;
        private Brush tableChangedUserParameterBrush;
        #endregion

        #region public properties
        /// <summary>
        /// Read only by CreatePaginatedDocument. The RTF exports set no page size, so changing
        /// these affects printing only.
        /// </summary>
        public double PageWidth { get; set; }
        public double PageLength { get; set; }
        /// <summary>
        /// Static, so it is shared by every instance. It is dereferenced without a null check
        /// whenever the user agrees to the group-0 load, so it must be assigned before either full
        /// export runs in that case.
        /// </summary>
        public static IProgressFeedback ProgressIndicator { get; set; }

        #endregion

        #region constructors
        /// <summary>
        /// Takes the drive from the view and resolves every colour resource up front.
        /// </summary>
        public ParameterTableFormatter(Elrivia.OptiToolsStudio.DriveView driveView)
        {
            this.drive = driveView.Drive;
            visibleColumnShown = drive.SupportVisible;
            // Application.FindResource throws if a key is missing, and the cast needs each
            // resource to be a Color rather than a Brush, so every listed key must exist as a
            // Color in the application resources.
            tableHeaderBrush = new SolidColorBrush((Color)Application.Current.FindResource("exportTableHeaderFillColour"));
            tableOddRowBrush = new SolidColorBrush((Color)Application.Current.FindResource("exportTableBackgroundColourDark"));
            tableEvenRowBrush = new SolidColorBrush((Color)Application.Current.FindResource("exportTableBackgroundColourLight"));
            tableChangedParameterBrush = new SolidColorBrush((Color)Application.Current.FindResource("changedParameterColour"));
            tableChangedUserParameterBrush = new SolidColorBrush((Color)Application.Current.FindResource("changedUserParameterColour"));
            // Defaults give an 800 by 1000 page; callers can override both before calling
            // CreatePaginatedDocument.
            PageWidth = DefaultPageWidth;
            PageLength = DefaultPageLength;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Builds the printable document and returns its paginator. It uses no extra spacer
        /// paragraphs, and every table is built with fileType false, so multi-line values break
        /// with line feeds rather than tabs.
        /// </summary>
        public DocumentPaginator CreatePaginatedDocument()
        {
            FlowDocument flowDocument = new FlowDocument();

            flowDocument.FontFamily = new FontFamily(FontName);
            flowDocument.FontSize = TableFontSize;

            flowDocument.PageWidth = PageWidth;
            // Setting ColumnWidth to the full page width stops the FlowDocument from splitting the
            // page into several text columns.
            flowDocument.ColumnWidth = PageWidth;

            flowDocument.PageHeight = PageLength;
            flowDocument.PagePadding = new Thickness(PageMargin);

            // false here means no blank paragraphs between header lines, unlike the RTF exports.
            AddHeaderBlock(flowDocument, false);
            foreach (string groupTitle in drive.GetGroups())
            {
                // The group number is taken from the first parameter of the group, so each group
                // returned by GetGroups needs at least one parameter. Groups numbered 0 are left
                // out here and may be added as a separate table at the end.
                if (drive.GetGroupParameters(groupTitle)[0].OwningGroup.GroupNumber != 0)
                {
                    AddTable(flowDocument, drive.GetGroupParameters(groupTitle), false, false, false);
                }
            }

            // The prompt is offered only for an online drive when B0RDGPZR is false. For offline
            // data the code goes straight to the final check.
            if ((drive.DriveDataSource == DriveDataSource.Online)
                && drive.B0RDGPZR == false)
            {
                //Ask the user if they wnat to load Group 0, as it has not been loaded.
                //If they select yes, load group 0 parameters and populate them in the drive instance, and add them as a table.
                MessageBoxResult loadGroup0Result = OptiToolsStudio.MainWindow.ShowQuestionMessage(Strings.parameterTableFormatterLoadGroup0BeforePrint);
                if (loadGroup0Result == MessageBoxResult.Yes)
                {
                    // Counts failed reads so the loop below stops after a bounded number of
                    // attempts.
                    int groupErrorCount = 0;

                    ProgressIndicator.Message = "";
                    ProgressIndicator.IsEnabled = true;
                    string errorString;
                    // SetupCommunication reports failure through errorString, which is shown to
                    // the user instead of attempting any read.
                    if (drive.DriveSupport.SetupCommunication(ProgressIndicator, out errorString))  //Open comms
                    {
                        DriveComms drive1Comms = drive.GetNewComms();
                        // Reads are attempted at most twice. A first failure raises the count to 1
                        // and loops again. A second failure raises it to 2, shows the error and
                        // breaks. A success on either attempt ends the loop with no message.
                        while (drive.B0RPMGZRFDV(drive.Address, ProgressIndicator, drive1Comms) == false)   //Read params
                        {
                            //retry once on error
                            groupErrorCount++;
                            if (groupErrorCount > 1)
                            {
                                OptiToolsStudio.MainWindow.ShowErrorMessage(Strings.parameterTableGroup0ErrorText);
                                break;
                            }
                        }
                        // The per-drive comms object is closed before the shared communication is
                        // torn down, whether the read succeeded or not.
                        drive1Comms.Close();
                        drive.DriveSupport.CloseCommunication();    //Close comms
                    }
                    else
                    {
                        OptiToolsStudio.MainWindow.ShowErrorMessage(errorString);
                    }

                    // Disabled on every path through the Yes branch, including a failed setup.
                    ProgressIndicator.IsEnabled = false;
                }
            }

            // Called even when the user declined, so a valid serial number alone can still bring
            // in the final table.
            bool validIDRead = drive.CheckValidSerialNumber();
            // The table is added only if the drive has groups and either B0RDGPZR is set or the
            // serial number check passed. It is built with group0 true, so it has no visible
            // column.
            if (drive.GroupCount > 0 && (drive.B0RDGPZR || validIDRead))
            {
                AddTable(flowDocument, drive.GetGroupParametersByIndex(0), false, true, false);
            }

            // The cast works because FlowDocument implements IDocumentPaginatorSource. Pagination
            // uses the PageWidth, PageHeight and padding set above.
            return (flowDocument as IDocumentPaginatorSource).DocumentPaginator;
        }

        /// <summary>
        /// Saves the same content as the printable document to an RTF file. It adds blank spacer
        /// paragraphs and sets no page size. Only the final group-0 table is built with fileType
        /// true, so its multi-line and composite values use tabs and slashes instead of line feeds.
        /// </summary>
        public void CreateRtfFile(string fileName)
        {
            FlowDocument flowDocument = new FlowDocument();

            flowDocument.FontFamily = new FontFamily(FontName);
            flowDocument.FontSize = TableFontSize;

            // true inserts a blank paragraph after each header line.
            AddHeaderBlock(flowDocument, true);
            foreach (string groupTitle in drive.GetGroups())
            {
                if (drive.GetGroupParameters(groupTitle)[0].OwningGroup.GroupNumber != 0)
                {
                    // addSpacing true puts a blank paragraph after each group table so tables do
                    // not run together in the RTF output.
                    AddTable(flowDocument, drive.GetGroupParameters(groupTitle), true, false, false);
                }
            }

            if ((drive.DriveDataSource == DriveDataSource.Online)
                && drive.B0RDGPZR == false)
            {
                //Ask the user if they wnat to load Group 0, as it has not been loaded.
                //If they select yes, load group 0 parameters and populate them in the drive instance, and add them as a table.
                MessageBoxResult loadGroup0Result = OptiToolsStudio.MainWindow.ShowQuestionMessage(Strings.parameterTableFormatterLoadGroup0BeforePrint);
                if (loadGroup0Result == MessageBoxResult.Yes)
                {
                    ProgressIndicator.Message = "";
                    ProgressIndicator.IsEnabled = true;
                    string errorString;
                    if (drive.DriveSupport.SetupCommunication(ProgressIndicator, out errorString))  //Open comms
                    {
                        DriveComms drive1Comms = drive.GetNewComms();
                        // Same two-attempt rule as in CreatePaginatedDocument: the second failure
                        // shows the error and breaks.
                        int groupErrorCount = 0;
                        while (drive.B0RPMGZRFDV(drive.Address, ProgressIndicator, drive1Comms) == false)   //Read params
                        {
                            //retry once on error
                            groupErrorCount++;
                            if (groupErrorCount > 1)
                            {
                                OptiToolsStudio.MainWindow.ShowErrorMessage(Strings.parameterTableGroup0ErrorText);
                                break;
                            }
                        }
                        drive1Comms.Close();
                        drive.DriveSupport.CloseCommunication();    //Close comms
                    }
                    else
                    {
                        OptiToolsStudio.MainWindow.ShowErrorMessage(errorString);
                    }

                    ProgressIndicator.IsEnabled = false;
                }
            }

            bool validIDRead = drive.CheckValidSerialNumber();
            if (drive.GroupCount > 0 && (drive.B0RDGPZR || validIDRead))
            {
                // The last true selects file formatting: a fixed line height, tab-separated
                // multi-line values and " / " between composite parts.
                AddTable(flowDocument, drive.GetGroupParametersByIndex(0), true, true, true);
            }

            // The range spans the whole document, so headers, spacers and every table are saved
            // together.
            TextRange textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
            // If RTF cannot be saved for this content, the method returns without creating a file
            // or signalling anything.
            if (textRange.CanSave(DataFormats.Rtf))
            {
                try
                {
                    // FileMode.Create overwrites an existing file of the same name.
                    FileStream stream = new FileStream(fileName, FileMode.Create);
                    textRange.Save(stream, DataFormats.Rtf);
                    stream.Close();
                }
                catch (Exception e)
                {
                    // Any failure while opening or writing is rethrown as
                    // ParameterFileAccessException carrying only the original message.
                    throw new ParameterFileAccessException(e.Message);
                }
            }
        }

        /// <summary>
        /// Writes an RTF file that lists only parameters whose values differ from defaults. A
        /// factory-default section always appears, and a user-default section appears only when
        /// drive.ReadUserParam is true. When a section has no tables, a "none" message takes its
        /// place.
        /// </summary>
        public void CreateRtfFileForParamDiff(string fileName)
        {
            FlowDocument flowDocument = new FlowDocument();

            flowDocument.FontFamily = new FontFamily(FontName);
            flowDocument.FontSize = TableFontSize;

            // The header is written with spacing, as in the full RTF export.
            AddHeaderBlock(flowDocument, true);

            string paramDiffString = string.Format(Strings.parameterTableFormatterDiffFromFactoryDef);
            AddParagraph(flowDocument, paramDiffString, ParamDiffTitleFontSize);

            // An empty paragraph acts as a blank line under the section title.
            AddParagraph(flowDocument, "", TableFontSize);               
            
            // The group list is fetched once and reused by both sections.
            List<string> groupTitleList = drive.GetGroups();
            bool foundParams;
            // Set when any group contributes a table, and used to decide whether the "no
            // differences" message is written.
            foundParams = false;
            foreach (string groupTitle in groupTitleList)
            {
                // Group 0 is excluded from both diff sections, and no group-0 prompt or table
                // exists in this export.
                if (drive.GetGroupParameters(groupTitle)[0].OwningGroup.GroupNumber != 0)
                {
                    List<Parameter> groupParams;
                    // false selects the factory comparison in this call, and the user section
                    // below passes true.
                    groupParams = drive.GetGroupDiffParameters(groupTitle, false);
                    if (groupParams.Count > 0)
                    {
                        foundParams = true;
                        // Built with fileType false, so composite values break with line feeds
                        // even though the result goes to RTF. The last argument false selects
                        // factory headers and the changed-parameter brush.
                        AddTableForDiffParams(flowDocument, groupParams, true, false, false, false);
                    }
                }
            }
            // Reached only when every non-zero group returned an empty diff list.
            if (!foundParams)   //no parameters added
            {
                paramDiffString = string.Format(Strings.parameterTableFormatterNoFactoryDiff);
                AddParagraph(flowDocument, paramDiffString, TableFontSize);
                AddParagraph(flowDocument, "", TableFontSize);
            }

            // Without ReadUserParam, the file ends after the factory section.
            if (drive.ReadUserParam)
            {
                AddParagraph(flowDocument, "", TableFontSize);

                paramDiffString = string.Format(Strings.parameterTableFormatterDiffFromUserDef);
                AddParagraph(flowDocument, paramDiffString, ParamDiffTitleFontSize);
                AddParagraph(flowDocument, "", TableFontSize);
                
                // Reset so the user section reports its own empty case independently of the
                // factory result.
                foundParams = false;
                foreach (string groupTitle in groupTitleList)
                {
                    if (drive.GetGroupParameters(groupTitle)[0].OwningGroup.GroupNumber != 0)
                    {
                        List<Parameter> groupParams;
                        groupParams = drive.GetGroupDiffParameters(groupTitle, true);
                        if (groupParams.Count > 0)
                        {
                            foundParams = true;
                            // userDef true switches the header to the user-default label, the
                            // comparison column to user defaults, and the tint to the user-changed
                            // brush.
                            AddTableForDiffParams(flowDocument, groupParams, true, false, false, true);
                        }
                    }
                }
                if (!foundParams)   //no parameters added
                {
                    paramDiffString = string.Format(Strings.parameterTableFormatterNoUserDiff);
                    AddParagraph(flowDocument, paramDiffString, TableFontSize);   
                    AddParagraph(flowDocument, "", TableFontSize);
                }
            }           

            // Saved the same way as CreateRtfFile: nothing is written if CanSave is false, and I/O
            // errors are wrapped in ParameterFileAccessException.
            TextRange textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
            if (textRange.CanSave(DataFormats.Rtf))
            {
                try
                {
                    FileStream stream = new FileStream(fileName, FileMode.Create);
                    textRange.Save(stream, DataFormats.Rtf);
                    stream.Close();
                }
                catch (Exception e)
                {
                    throw new ParameterFileAccessException(e.Message);
                }
            }
        }
        #endregion

        #region local methods
        /// <summary>
        /// Writes the title, the drive description and, when one exists, the drive name. With
        /// addSpacing, a blank paragraph follows each line that is written.
        /// </summary>
        private void AddHeaderBlock(FlowDocument flowDocument, bool addSpacing)
        {
            string titlePara = string.Format(Strings.parameterTableFormatterMainTitle);
            AddParagraph(flowDocument, titlePara, MainTitleFontSize);

            if (addSpacing)
            {
                AddParagraph(flowDocument, "", TableFontSize);
            }

            // The description line is always written, whatever the name turns out to be.
            AddParagraph(flowDocument, drive.DriveDescriptionWithVersionSingleLine(), SubTitleFontSize);

            if (addSpacing)
            {
                AddParagraph(flowDocument, "", TableFontSize);
            }

            // Fetched from the drive at this point rather than cached in the formatter.
            string name = drive.DriveName;  //Read on the fly
            // Any occurrence of character 255 in the name is treated as no name, the same as an
            // empty string.
            if( name.IndexOf( (char)255 ) >= 0 ) name = ""; //no name read
            if (name == "")
            {
                // Returning here skips both the name paragraph and its trailing spacer, so a
                // nameless header ends after the description's spacer.
                return; //extra spaces that are not required
            }

            AddParagraph(flowDocument, name, SubTitleFontSize);

            if (addSpacing)
            {
                AddParagraph(flowDocument, "", TableFontSize);
            }
        }

        /// <summary>
        /// Appends one single-run paragraph at the end of the document. The font size is set on the
        /// paragraph, so it overrides the document default for that text only.
        /// </summary>
        private void AddParagraph(FlowDocument flowDocument, string text, double fontSize)
        {
            Paragraph paragraph = new Paragraph();
            paragraph.FontSize = fontSize;
            paragraph.Inlines.Add(new Run(text));
            flowDocument.Blocks.Add(paragraph);
        }

        /// <summary>
        /// Builds a full parameter table and appends it to the document. Composite parameters are
        /// expanded into one row per sub-parameter. group0 drops the visible column, and fileType
        /// selects RTF line formatting inside the rows.
        /// </summary>
        private void AddTable(FlowDocument flowDocument, Parameter[] parameters, bool addSpacing, bool group0, bool fileType)
        {
            Table table = new Table();
            // The fixed line height is applied only for file output.
            if (fileType)
            {
                table.LineHeight = TableLineHeight;
            }
            // The table is added to the document before it is filled, so its position follows any
            // earlier blocks even though rows come later.
            flowDocument.Blocks.Add(table);

            TableColumn tableColumn1 = new TableColumn();
            tableColumn1.Width = new GridLength(IdColumnWidth);
            table.Columns.Add(tableColumn1);

            TableColumn tableColumn2 = new TableColumn();
            tableColumn2.Width = new GridLength(ValueColumnWidth);
            table.Columns.Add(tableColumn2);

            TableColumn tableColumn3 = new TableColumn();
            tableColumn3.Width = new GridLength(DescriptionColumnWidth);
            table.Columns.Add(tableColumn3);

            // The column count must match the header and data cells, which apply the same
            // visibleColumnShown and group0 test.
            if (visibleColumnShown && !group0)
            {
                TableColumn tableColumn4 = new TableColumn();
                tableColumn4.Width = new GridLength(VisibleColumnWidth);
                table.Columns.Add(tableColumn4);
            }

            TableRowGroup tableRowGroup = new TableRowGroup();
            table.RowGroups.Add(tableRowGroup);

            // The header is the first row, so striping below starts on the first data row.
            TableRow tableRow = CreateTableHeaderRow(group0);
            tableRowGroup.Rows.Add(tableRow);

            // Starts false, so the first data row gets the odd brush. The flag flips only when a
            // row is actually added, so skipped hidden rows do not break the alternation.
            bool evenRow = false;
            foreach (Parameter parameter in parameters)
            {
                if (!parameter.IsHidden)
                {
                    // A PLC parameter is listed only when its ShowPLCParam is set, and every
                    // non-PLC parameter passes.
                    if (parameter.ShowPLCParam || !parameter.IsPLCParam)
                    {
                        // Each sub-parameter gets its own striped row. For example, a composite
                        // with three sub-parameters after one plain row gives the stripes odd,
                        // even, odd, even.
                        if (parameter is CompositeParameter)
                        {
                            foreach (Parameter subParams in (parameter as CompositeParameter).SubParams)
                            {
                                // The default-tinting flag comes from the outer parameter's group,
                                // because the sub-parameters are judged by the group of their
                                // parent.
                                tableRow = CreateTableDataRow(subParams, evenRow, parameter.OwningGroup.GroupNumber != 0, group0, fileType);
                                tableRowGroup.Rows.Add(tableRow);
                                evenRow = !evenRow;
                            }
                        }
                        else
                        {
                            tableRow = CreateTableDataRow(parameter, evenRow, parameter.OwningGroup.GroupNumber != 0, group0, fileType);
                            tableRowGroup.Rows.Add(tableRow);
                            evenRow = !evenRow;
                        } 
                    }
                }
            }

            // Adds a blank paragraph after the table when spacing is requested.
            if (addSpacing)
            {
                AddParagraph(flowDocument, "", TableFontSize);
            }
        }

        /// <summary>
        /// Builds a diff table with separate current and default columns. Unlike AddTable, a
        /// composite parameter stays on one row, and its parts are joined inside each cell.
        /// </summary>
        private void AddTableForDiffParams(FlowDocument flowDocument, List<Parameter> parameters, bool addSpacing, bool group0, bool fileType, bool userDef)
        {
            Table table = new Table();
            if (fileType)
            {
                table.LineHeight = TableLineHeight;
            }
            flowDocument.Blocks.Add(table);

            TableColumn tableColumn1 = new TableColumn();
            tableColumn1.Width = new GridLength(IdColumnWidthDiffParam);
            table.Columns.Add(tableColumn1);

            TableColumn tableColumn2 = new TableColumn();
            tableColumn2.Width = new GridLength(ValueColumnWidthDiffParam);
            table.Columns.Add(tableColumn2);

            TableColumn tableColumn3 = new TableColumn();
            // The default column reuses the value width, so current and default values line up at
            // equal width.
            tableColumn3.Width = new GridLength(ValueColumnWidthDiffParam);
            table.Columns.Add(tableColumn3);

            TableColumn tableColumn4 = new TableColumn();
            tableColumn4.Width = new GridLength(DescriptionColumnWidthDiffParam);
            table.Columns.Add(tableColumn4);

            // Gated the same way as the header and data cells, so all three agree on whether a
            // fifth column exists.
            if (visibleColumnShown && !group0)
            {
                TableColumn tableColumn5 = new TableColumn();
                tableColumn5.Width = new GridLength(VisibleColumnWidthDiffParam);
                table.Columns.Add(tableColumn5);
            }

            TableRowGroup tableRowGroup = new TableRowGroup();
            table.RowGroups.Add(tableRowGroup);

            // userDef picks whether the third header reads as user default or factory default.
            TableRow tableRow = CreateTableHeaderRowForDiffParam(group0, userDef);
            tableRowGroup.Rows.Add(tableRow);

            bool evenRow = false;
            foreach (Parameter parameter in parameters)
            {
                if (!parameter.IsHidden)
                {
                    if (parameter.ShowPLCParam || !parameter.IsPLCParam)
                    {
                        // The hidden and PLC filters match AddTable, so a parameter can be in the
                        // diff list and still not get a row.
                        tableRow = CreateTableDataRowForDiffParams(parameter, evenRow, parameter.OwningGroup.GroupNumber != 0, group0, fileType, userDef);
                        tableRowGroup.Rows.Add(tableRow);
                        evenRow = !evenRow;
                    }
                }
            }

            if (addSpacing)
            {
                AddParagraph(flowDocument, "", TableFontSize);
            }
        }

        /// <summary>
        /// Builds the header row with white text on the header brush. Its cell count follows the
        /// same visible-column rule as CreateTableDataRow.
        /// </summary>
        private TableRow CreateTableHeaderRow(bool isGroup0)
        {
            TableRow tableRow = new TableRow();
            tableRow.Background = tableHeaderBrush;

            Paragraph idColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterIdHeader));
            idColumnHeader.Foreground = Brushes.White;
            tableRow.Cells.Add(new TableCell(idColumnHeader));

            Paragraph valueColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterValueHeader));
            valueColumnHeader.Foreground = Brushes.White;
            tableRow.Cells.Add(new TableCell(valueColumnHeader));

            Paragraph parameterDescColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterDescriptionHeader));
            parameterDescColumnHeader.Foreground = Brushes.White;
            tableRow.Cells.Add(new TableCell(parameterDescColumnHeader));

            // With the flag set and isGroup0 false, the header has four cells; otherwise it has
            // three.
            if (visibleColumnShown && !isGroup0)
            {
                Paragraph visibleColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterVisibleHeader));
                visibleColumnHeader.Foreground = Brushes.White;
                tableRow.Cells.Add(new TableCell(visibleColumnHeader));
            }
            return tableRow;
        }

        /// <summary>
        /// Same as CreateTableHeaderRow, with a default-value column inserted after the value
        /// column.
        /// </summary>
        private TableRow CreateTableHeaderRowForDiffParam(bool isGroup0, bool userDef)
        {
            TableRow tableRow = new TableRow();
            tableRow.Background = tableHeaderBrush;

            Paragraph idColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterIdHeader));
            idColumnHeader.Foreground = Brushes.White;
            tableRow.Cells.Add(new TableCell(idColumnHeader));

            Paragraph valueColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterValueHeader));
            valueColumnHeader.Foreground = Brushes.White;
            tableRow.Cells.Add(new TableCell(valueColumnHeader));

            Paragraph defaultValueColumnHeader;
            // The label follows the comparison that CreateTableDataRowForDiffParams makes for the
            // same userDef value.
            if (userDef)
            {
                defaultValueColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterUserDefHeader));
            }
            else
            {
                defaultValueColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterFactoryDefHeader));
            }
            defaultValueColumnHeader.Foreground = Brushes.White;
            tableRow.Cells.Add(new TableCell(defaultValueColumnHeader));

            Paragraph parameterDescColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterDescriptionHeader));
            parameterDescColumnHeader.Foreground = Brushes.White;
            tableRow.Cells.Add(new TableCell(parameterDescColumnHeader));

            if (visibleColumnShown && !isGroup0)
            {
                Paragraph visibleColumnHeader = new Paragraph(new Run(Strings.parameterTableFormatterVisibleHeader));
                visibleColumnHeader.Foreground = Brushes.White;
                tableRow.Cells.Add(new TableCell(visibleColumnHeader));
            }
            return tableRow;
        }

        /// <summary>
        /// Builds one data row: an id cell, the formatted current value, the description, and
        /// optionally a visible cell with a check mark. displayDefaults enables tinting of values
        /// that differ from their defaults.
        /// </summary>
        private TableRow CreateTableDataRow(Parameter parameter, bool evenRow, bool displayDefaults, bool isGroup0, bool fileType)
        {
            TableRow tableRow = new TableRow();
            // The caller toggles evenRow, so this method only maps the flag to a brush.
            if (evenRow)
            {
                tableRow.Background = tableEvenRowBrush;
            }
            else
            {
                tableRow.Background = tableOddRowBrush;
            }

            string paramNum = "";
            // A negative ParamNum leaves the id cell empty.
            if (parameter.ParamNum >= 0)
            {
                if (parameter.AlterParamNumber != "")
                {
                    paramNum = parameter.AlterParamNumber;
                }
                else
                {
                    // The group index name is followed by the number padded to two digits. For
                    // example, a group index name "A" with ParamNum 5 gives "A05", and with 123
                    // gives "A123".
                    paramNum = parameter.OwningGroup.GroupIndexName + parameter.ParamNum.ToString("D2");
                }
            }
            Paragraph idColumnData = new Paragraph(new Run(paramNum));
            tableRow.Cells.Add(new TableCell(idColumnData));

            string valueString = "";
            bool displayValue = false;
            // Only range, list and composite parameters get a value. Any other type shows an empty
            // value cell, keeps displayValue false, and so is tinted whenever displayDefaults is
            // true.
            if (parameter is RangeParameter)
            {
                // Units are appended to the end of the value text.
                valueString = (parameter as RangeParameter).GetDisplayCurrent() + " " + (parameter as RangeParameter).Units;

                if(fileType == true)
                {
                    // Each line break inside the value also gets the units appended before it. For
                    // example, "1.0\r\n2.0" with units "A" becomes "1.0 A\r\n2.0 A", and with
                    // fileType true the break becomes a tab: "1.0 A\r\t2.0 A".
                    valueString = valueString.Replace("\r\n", " " + (parameter as RangeParameter).Units + "\r\t");
                }
                else
                {
                    valueString = valueString.Replace("\r\n", " " + (parameter as RangeParameter).Units + "\r\n");
                }


                // Compares the display strings, not the underlying numbers, so two values that
                // format the same count as equal to the default.
                if ((parameter as RangeParameter).GetDisplayCurrent() == (parameter as RangeParameter).GetDisplayDef())
                {
                    displayValue = true;
                }
                else
                {
                    displayValue = false;
                }
            }
            else if (parameter is ListParameter)
            {
                // List parameters show their display value as-is, with no units.
                valueString = (parameter as ListParameter).DisplayValue;
                if ((parameter as ListParameter).DisplayValue == (parameter as ListParameter).DefaultValue)
                {
                    displayValue = true;
                }
                else
                {
                    displayValue = false;
                }
            }
            else if (parameter is CompositeParameter)
            {
                // Starts true and is ANDed with every sub-parameter's comparison, so one changed
                // part marks the whole composite as changed.
                displayValue = true;
                valueString = "";
                foreach (Parameter subParam in (parameter as CompositeParameter).SubParams)
                {
                    if (subParam is RangeParameter)
                    {
                        valueString += (subParam as RangeParameter).GetDisplayCurrent() + " " + (subParam as RangeParameter).Units;

                        if (fileType == true)
                        {
                            valueString = valueString.Replace("\r\n", " " + (subParam as RangeParameter).Units + "\r\t");
                            valueString += " / ";
                        }
                        else
                        {
                            valueString = valueString.Replace("\r\n", " " + (subParam as RangeParameter).Units + "\r\n");
                            valueString += "\r\n";
                        }

                        // The result stays true only if this part and every earlier part match
                        // their defaults.
                        displayValue = displayValue && ((subParam as RangeParameter).GetDisplayCurrent() == (subParam as RangeParameter).GetDisplayDef());
                    }
                    else if (subParam is ListParameter)
                    {
                        valueString += (subParam as ListParameter).DisplayValue;
                        if (fileType == true)
                        {
                            valueString += " / ";
                        }
                        else
                        {
                            valueString += "\r\n";
                        }
                        displayValue = displayValue && ((subParam as ListParameter).DisplayValue == (subParam as ListParameter).DefaultValue);
                    }
                }

                // Removes the separator left after the last part: 3 characters for " / " or 2 for
                // "\r\n". For example, "10 V / On / " becomes "10 V / On".
                if (fileType == true)
                {
                    valueString = valueString.Remove(valueString.Length - 3, 3);
                }
                else
                {
                    valueString = valueString.Remove(valueString.Length - 2, 2);
                }
            }

            Paragraph valueColumnData = new Paragraph(new Run(valueString));
            valueColumnData.TextAlignment = TextAlignment.Left;
            // Rows from group number 0 are never tinted, because callers pass displayDefaults as
            // GroupNumber != 0.
            if (displayDefaults && !displayValue)
            {
                valueColumnData.Foreground = tableChangedParameterBrush;
            }
            tableRow.Cells.Add(new TableCell(valueColumnData));

            string parameterDescMain;
            // In a composite's description, "@" separates the parts; it becomes " / " for file
            // output or a line break otherwise, matching how the values are joined.
            if (parameter is CompositeParameter)
            {
                if (fileType == true)
                {
                    parameterDescMain = parameter.ShortDescription.Replace("@", " / ");
                }
                else
                {
                    parameterDescMain = parameter.ShortDescription.Replace("@", " \r\n");
                }
            }
            else
            {
                parameterDescMain = parameter.ShortDescription;
            }

            Paragraph parameterDescColumnData = new Paragraph(new Run(parameterDescMain));
            tableRow.Cells.Add(new TableCell(parameterDescColumnData));

            // The visible cell is empty for a parameter that is not visible, so the cell count
            // stays the same either way.
            if (visibleColumnShown && !isGroup0)
            {
                string visibleColumnString = "";
                if (parameter.IsVisible)
                {
                    // Uses the Unicode check mark character.
                    visibleColumnString = '\u2713'.ToString();
                    
                }

                Paragraph visibleColumnData = new Paragraph(new Run(visibleColumnString));
                tableRow.Cells.Add(new TableCell(visibleColumnData));
            }

            return tableRow;
        }

        /// <summary>
        /// Builds one diff row. It formats the current value the same way as CreateTableDataRow and
        /// adds a default column that uses the same joining rules against either factory or user
        /// defaults.
        /// </summary>
        private TableRow CreateTableDataRowForDiffParams(Parameter parameter, bool evenRow, bool displayDefaults, bool isGroup0, bool fileType, bool userDef)
        {
            TableRow tableRow = new TableRow();
            if (evenRow)
            {
                tableRow.Background = tableEvenRowBrush;
            }
            else
            {
                tableRow.Background = tableOddRowBrush;
            }

            string paramNum = "";
            if (parameter.ParamNum >= 0)
            {
                if (parameter.AlterParamNumber != "")
                {
                    paramNum = parameter.AlterParamNumber;
                }
                else
                {
                    paramNum = parameter.OwningGroup.GroupIndexName + parameter.ParamNum.ToString("D2");
                }
            }
            Paragraph idColumnData = new Paragraph(new Run(paramNum));
            tableRow.Cells.Add(new TableCell(idColumnData));

            string valueString = "";
            bool displayValue = false;
            if (parameter is RangeParameter)
            {
                valueString = (parameter as RangeParameter).GetDisplayCurrent() + " " + (parameter as RangeParameter).Units;

                if (fileType == true)
                {
                    valueString = valueString.Replace("\r\n", " " + (parameter as RangeParameter).Units + "\r\t");
                }
                else
                {
                    valueString = valueString.Replace("\r\n", " " + (parameter as RangeParameter).Units + "\r\n");
                }


                if ((parameter as RangeParameter).GetDisplayCurrent() == (parameter as RangeParameter).GetDisplayDef())
                {
                    displayValue = true;
                }
                else
                {
                    displayValue = false;
                }
            }
            else if (parameter is ListParameter)
            {
                valueString = (parameter as ListParameter).DisplayValue;
                if ((parameter as ListParameter).DisplayValue == (parameter as ListParameter).DefaultValue)
                {
                    displayValue = true;
                }
                else
                {
                    displayValue = false;
                }
            }
            else if (parameter is CompositeParameter)
            {
                displayValue = true;
                valueString = "";
                foreach (Parameter subParam in (parameter as CompositeParameter).SubParams)
                {
                    if (subParam is RangeParameter)
                    {
                        valueString += (subParam as RangeParameter).GetDisplayCurrent() + " " + (subParam as RangeParameter).Units;

                        if (fileType == true)
                        {
                            valueString = valueString.Replace("\r\n", " " + (subParam as RangeParameter).Units + "\r\t");
                            valueString += " / ";
                        }
                        else
                        {
                            valueString = valueString.Replace("\r\n", " " + (subParam as RangeParameter).Units + "\r\n");
                            valueString += "\r\n";
                        }

                        displayValue = displayValue && ((subParam as RangeParameter).GetDisplayCurrent() == (subParam as RangeParameter).GetDisplayDef());
                    }
                    else if (subParam is ListParameter)
                    {
                        valueString += (subParam as ListParameter).DisplayValue;
                        if (fileType == true)
                        {
                            valueString += " / ";
                        }
                        else
                        {
                            valueString += "\r\n";
                        }
                        displayValue = displayValue && ((subParam as ListParameter).DisplayValue == (subParam as ListParameter).DefaultValue);
                    }
                }

                if (fileType == true)
                {
                    valueString = valueString.Remove(valueString.Length - 3, 3);
                }
                else
                {
                    valueString = valueString.Remove(valueString.Length - 2, 2);
                }
            }

            Paragraph valueColumnData = new Paragraph(new Run(valueString));
            valueColumnData.TextAlignment = TextAlignment.Left;
            // The tint is decided by the factory comparison computed above, even when userDef is
            // true; userDef only chooses which brush is used.
            if (displayDefaults && !displayValue)
            {
                if (userDef)
                {
                    valueColumnData.Foreground = tableChangedUserParameterBrush;
                }
                else
                {
                    valueColumnData.Foreground = tableChangedParameterBrush;
                }                
            }
            tableRow.Cells.Add(new TableCell(valueColumnData));

            // Built in parallel with the value column, so a composite's parts line up row by row
            // between the current and default cells.
            string defaultString = "";
            if (parameter is RangeParameter)
            {
                if (userDef)
                {
                    // GetDisplayUserDef is used for the user section and GetDisplayDef for the
                    // factory section. Units and line-break handling are the same in both cases.
                    defaultString = (parameter as RangeParameter).GetDisplayUserDef() + " " + (parameter as RangeParameter).Units;
                }
                else
                {
                    defaultString = (parameter as RangeParameter).GetDisplayDef() + " " + (parameter as RangeParameter).Units;
                }

                if (fileType == true)
                {
                    defaultString = defaultString.Replace("\r\n", " " + (parameter as RangeParameter).Units + "\r\t");
                }
                else
                {
                    defaultString = defaultString.Replace("\r\n", " " + (parameter as RangeParameter).Units + "\r\n");
                }
            }
            else if (parameter is ListParameter)
            {
                // Lists use UserDefaultDisplayValue for the user section and DefaultValue for the
                // factory section.
                if (userDef)
                {
                    defaultString = (parameter as ListParameter).UserDefaultDisplayValue;
                }
                else
                {
                    defaultString = (parameter as ListParameter).DefaultValue;
                }
            }
            else if (parameter is CompositeParameter)
            {
                // Parts are joined with " / " or line breaks, and the trailing separator is
                // trimmed below, mirroring the value column.
                defaultString = "";
                foreach (Parameter subParam in (parameter as CompositeParameter).SubParams)
                {
                    if (subParam is RangeParameter)
                    {
                        if (userDef)
                        {
                            defaultString += (subParam as RangeParameter).GetDisplayUserDef() + " " + (subParam as RangeParameter).Units;
                        }
                        else
                        {
                            defaultString += (subParam as RangeParameter).GetDisplayDef() + " " + (subParam as RangeParameter).Units;
                        }

                        if (fileType == true)
                        {
                            defaultString = defaultString.Replace("\r\n", " " + (subParam as RangeParameter).Units + "\r\t");
                            defaultString += " / ";
                        }
                        else
                        {
                            defaultString = defaultString.Replace("\r\n", " " + (subParam as RangeParameter).Units + "\r\n");
                            defaultString += "\r\n";
                        }
                    }
                    else if (subParam is ListParameter)
                    {
                        if (userDef)
                        {
                            defaultString += (subParam as ListParameter).UserDefaultDisplayValue;
                        }
                        else
                        {
                            defaultString += (subParam as ListParameter).DefaultValue;
                        }

                        if (fileType == true)
                        {
                            defaultString += " / ";
                        }
                        else
                        {
                            defaultString += "\r\n";
                        }
                    }
                }

                // Trims 3 characters for " / " or 2 for "\r\n", as in the value column.
                if (fileType == true)
                {
                    defaultString = defaultString.Remove(defaultString.Length - 3, 3);
                }
                else
                {
                    defaultString = defaultString.Remove(defaultString.Length - 2, 2);
                }
            }

            // The default cell is never tinted; only the current value shows a change.
            Paragraph defaultValueColumnData = new Paragraph(new Run(defaultString));
            defaultValueColumnData.TextAlignment = TextAlignment.Left;
            tableRow.Cells.Add(new TableCell(defaultValueColumnData));

            string parameterDescMain;
            if (parameter is CompositeParameter)
            {
                if (fileType == true)
                {
                    parameterDescMain = parameter.ShortDescription.Replace("@", " / ");
                }
                else
                {
                    parameterDescMain = parameter.ShortDescription.Replace("@", " \r\n");
                }
            }
            else
            {
                parameterDescMain = parameter.ShortDescription;
            }

            Paragraph parameterDescColumnData = new Paragraph(new Run(parameterDescMain));
            tableRow.Cells.Add(new TableCell(parameterDescColumnData));

            // Same check-mark rule as CreateTableDataRow, gated on the same flags as the diff
            // header.
            if (visibleColumnShown && !isGroup0)
            {
                string visibleColumnString = "";
                if (parameter.IsVisible)
                {
                    visibleColumnString = '\u2713'.ToString();

                }

                Paragraph visibleColumnData = new Paragraph(new Run(visibleColumnString));
                tableRow.Cells.Add(new TableCell(visibleColumnData));
            }

            return tableRow;
        }
        #endregion
    }
}

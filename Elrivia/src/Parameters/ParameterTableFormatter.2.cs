/*
 * Builds WPF FlowDocument reports of a drive's parameters, either as a paginated document for
 * printing or saved as RTF files. The print and full RTF entry points write a title block, then
 * one table per group whose group number is not 0. They may then ask the user to read group 0 from
 * the connected drive, and append a group 0 table last when B0RDGPZR or a valid serial number
 * allows it. The difference report instead lists only parameters that differ from factory defaults
 * and, when the drive reads user parameters, those that differ from user defaults, with an extra
 * default-value column. All table and row builders share the drive, brushes and Visible-column
 * flag captured in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using DriveSupport;
using DriveSupport.Notification;
using Elrivia.OptiToolsStudio;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.Utilities;
using MessageBox = DriveSupport.Notification.MessageBox;

namespace Elrivia.Parameters
{
    /// <summary>
    /// Turns the parameter groups of one drive into FlowDocument tables; an instance is bound to a
    /// single drive for its lifetime, and PageWidth and PageLength should be set before
    /// CreatePaginatedDocument if the defaults do not fit the target page.
    /// </summary>
    public class ParameterTableFormatter
    {
        /// <summary>
        /// Font sizes for titles, subtitles, the difference-section headings, table text and
        /// footers; table text is also the document default, and empty spacer paragraphs use it
        /// too.
        /// </summary>
        private const double MainTitleFontSize = 24;
        private const double SubTitleFontSize = 20;
        private const double ParamDiffTitleFontSize = 18;
        private const double TableFontSize = 14;
        private const double FooterFontSize = 12;
        /// <summary>
        /// Widths of the full table's columns: 50 + 250 + 300 + 50 = 650, which fits inside the
        /// default 800-wide page once the 50-unit padding on both sides leaves 700.
        /// </summary>
        private const double IdColumnWidth = 50;
        private const double ValueColumnWidth = 250;
        private const double DescriptionColumnWidth = 300;
        private const double VisibleColumnWidth = 50;

        /// <summary>
        /// Narrower widths for the difference table, which has an extra default-value column: 45 +
        /// 170 + 170 + 220 + 45 also totals 650, so both tables take the same width.
        /// </summary>
        private const double IdColumnWidthDiffParam = 45;
        private const double ValueColumnWidthDiffParam = 170;
        private const double DescriptionColumnWidthDiffParam = 220;
        private const double VisibleColumnWidthDiffParam = 45;
        private const double PageMargin = 50;
        /// <summary>
        /// Default page size in WPF device-independent units (1/96 inch each), copied into
        /// PageWidth and PageLength by the constructor.
        /// </summary>
        private const double DefaultPageWidth = 800;
        private const double DefaultPageLength = 1000;
        /// <summary>
        /// Fixed line height given to tables built for RTF files, where the fileType flag is true.
        /// </summary>
        private const double TableLineHeight = 18;

        private readonly Drive drive;
        /// <summary>
        /// Brushes are resolved once from application resources so every row of every table shares
        /// them; the changed brushes colour values that differ from factory or user defaults, and
        /// the odd/even brushes alternate row backgrounds.
        /// </summary>
        private readonly Brush tableChangedParameterBrush;
        private readonly Brush tableChangedUserParameterBrush;
        private readonly Brush tableEvenRowBrush;
        private readonly Brush tableHeaderBrush;
        private readonly Brush tableOddRowBrush;
        /// <summary>
        /// Captured from drive.SupportVisible; when true, every table except group 0 gets a fifth
        /// Visible column with a check mark per visible parameter.
        /// </summary>
        private readonly bool visibleColumnShown;

        /// <summary>
        /// Needs a running WPF Application whose resources define the five colour keys as Color
        /// values; FindResource throws if a key is missing, and the cast fails if the resource is
        /// not a Color.
        /// </summary>
        public ParameterTableFormatter(DriveView driveView)
        {
            drive = driveView.Drive;
            visibleColumnShown = drive.SupportVisible;

            tableHeaderBrush =
                new SolidColorBrush((Color)Application.Current.FindResource("exportTableHeaderFillColour"));
            tableOddRowBrush =
                new SolidColorBrush((Color)Application.Current.FindResource("exportTableBackgroundColourDark"));
            tableEvenRowBrush =
                new SolidColorBrush((Color)Application.Current.FindResource("exportTableBackgroundColourLight"));
            tableChangedParameterBrush =
                new SolidColorBrush((Color)Application.Current.FindResource("changedParameterColour"));
			tableChangedUserParameterBrush =
                new SolidColorBrush((Color)Application.Current.FindResource("changedUserParameterColour"));

            // Defaults of 800 by 1000 are only used by CreatePaginatedDocument; the RTF documents
            // set no page size.
            PageWidth = DefaultPageWidth;
            PageLength = DefaultPageLength;
        }

        /// <summary>
        /// Page size for the printed document; assign before calling CreatePaginatedDocument,
        /// because it is read only while building the FlowDocument.
        /// </summary>
        public double PageWidth { get; set; }

        public double PageLength { get; set; }

        /// <summary>
        /// Shared across all instances; it must be assigned before any report is built, because it
        /// is used as soon as the user agrees to load group 0 from the drive.
        /// </summary>
        public static IProgressFeedback ProgressIndicator { get; set; }

        /// <summary>
        /// Builds the whole report in memory and returns its paginator for printing; this may
        /// prompt the user and talk to the drive, so it can block and show message boxes.
        /// </summary>
        public DocumentPaginator CreatePaginatedDocument()
        {
            // ColumnWidth equal to PageWidth keeps the flow document to a single column per page;
            // the padding of 50 matches the margin the column widths were sized for.
            var flowDocument = new FlowDocument
            {
                FontFamily = new FontFamily("Arial"),
                FontSize = TableFontSize,
                PageWidth = PageWidth,
                ColumnWidth = PageWidth,
                PageHeight = PageLength,
                PagePadding = new Thickness(50)
            };

            // No spacer paragraphs in the printed header, unlike the RTF versions, which pass
            // true.
            AddHeaderBlock(flowDocument, false);

            // The first parameter of each group is used to read its group number, so every group
            // returned by GetGroups must have at least one parameter; group 0 is skipped here and
            // handled after the loop.
            foreach (string t in drive.GetGroups())
            {
                if (drive.GetGroupParameters(t)[0].OwningGroup.GroupNumber != 0)
                {
                    AddTable(flowDocument, drive.GetGroupParameters(t), false, false, false);
                }
            }

            // The question is only shown when data comes from a live drive and B0RDGPZR is false;
            // because && short-circuits, a file source or a set B0RDGPZR skips the prompt
            // entirely.
            if (drive.DriveDataSource == DriveDataSource.Drive && !drive.B0RDGPZR && 
                MainWindow.ShowQuestionMessage(Strings.parameterTableFormatterLoadGroup0BeforePrint, "", NotificationButtons.YesNo) == MessageBoxResult.Yes)

            {
                // Attempt counter for the read loop below.
                var i = 0;
                ProgressIndicator.Message = "";
                ProgressIndicator.IsEnabled = true;
                string error;
                // On failure, SetupCommunication supplies an error text that is shown to the user,
                // and the report is still built without re-reading group 0.
                if (drive.DriveSupport.SetupCommunication(ProgressIndicator, out error))
                {
                    DriveComms client = drive.GetNewComms();
                    // Retries the read once: the first failure sets i to 1 and loops; the second
                    // failure sets i to 2, shows the group 0 error and stops, so B0RPMGZRFDV is
                    // called at most twice.
                    while (!drive.B0RPMGZRFDV(drive.Address, ProgressIndicator, client))
                    {
                        i++;
                        if (i > 1)
                        {
                            MainWindow.ShowErrorMessage(Strings.parameterTableGroup0ErrorText, "");
                            break;
                        }
                    }
                    // The client is closed before communication is torn down, whether the read
                    // succeeded or gave up.
                    client.Close();
                    drive.DriveSupport.CloseCommunication();
                }
                else
                {
                    MainWindow.ShowErrorMessage(error, "");
                }
                // Turned off on both the success and the error path so the progress display never
                // stays enabled after this block.
                ProgressIndicator.IsEnabled = false;
            }

            // Either a set B0RDGPZR or a valid serial number is enough for group 0 to be printed,
            // even if the user declined to load it.
            bool VSNfileLoaded = drive.CheckValidSerialNumber();

            // GroupCount is checked first so GetGroupParametersByIndex(0) is never called on a
            // drive with no groups.
            if ((drive.GroupCount > 0) && (drive.B0RDGPZR || VSNfileLoaded))
            {
                // group0 true suppresses the Visible column, and fileType false leaves the table's
                // default line height.
                AddTable(flowDocument, drive.GetGroupParametersByIndex(0), false, true, false);
            }

            // FlowDocument implements IDocumentPaginatorSource explicitly, hence the cast; the
            // page size set above controls how this paginator splits pages.
            return ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;
        }

        /// <summary>
        /// Same content as the printed report, but with spacer paragraphs and saved as RTF to
        /// fileName; any existing file is overwritten.
        /// </summary>
        public void CreateRtfFile(string fileName)
        {
            var flowDocument = new FlowDocument
            {
                FontFamily = new FontFamily("Arial"),
                FontSize = TableFontSize
            };

            AddHeaderBlock(flowDocument, true);

            foreach (string t in drive.GetGroups())
            {
                if (drive.GetGroupParameters(t)[0].OwningGroup.GroupNumber != 0)
                {
                    // Non-zero groups are passed fileType false, so their tables keep the default
                    // line height; only the group 0 table below gets the fixed RTF line height.
                    AddTable(flowDocument, drive.GetGroupParameters(t), true, false, false);
                }
            }

            // Same optional group 0 read as in CreatePaginatedDocument, with the same two-attempt
            // limit on B0RPMGZRFDV.
            if (drive.DriveDataSource == DriveDataSource.Drive && !drive.B0RDGPZR && 
                MainWindow.ShowQuestionMessage(Strings.parameterTableFormatterLoadGroup0BeforePrint, "", NotificationButtons.YesNo) ==
                MessageBoxResult.Yes)
            {
                ProgressIndicator.Message = "";
                ProgressIndicator.IsEnabled = true;
                string error;
                if (drive.DriveSupport.SetupCommunication(ProgressIndicator, out error))
                {
                    DriveComms client = drive.GetNewComms();
                    var b = 0;
                    while (!drive.B0RPMGZRFDV(drive.Address, ProgressIndicator, client))
                    {
                        b++;
                        if (b > 1)
                        {
                            MainWindow.ShowErrorMessage(Strings.parameterTableGroup0ErrorText, "");
                            break;
                        }
                    }
                    client.Close();
                    drive.DriveSupport.CloseCommunication();
                }
                else
                {
                    MainWindow.ShowErrorMessage(error, "");
                }
                ProgressIndicator.IsEnabled = false;
            }

            // Group 0 is appended when B0RDGPZR is set or a valid serial number is present,
            // whether or not the user loaded it just now.
            bool VSNfileLoaded = false;
            VSNfileLoaded = drive.CheckValidSerialNumber();

            if ((drive.GroupCount > 0) && (drive.B0RDGPZR || VSNfileLoaded))
            {
                // Here fileType is true, so this table gets TableLineHeight and its composite
                // values use the " / " separator form.
                AddTable(flowDocument, drive.GetGroupParametersByIndex(0), true, true, true);
            }

            // The range spans the whole document, so the RTF output holds every header, table and
            // spacer built above.
            var textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);

            // If the content cannot be saved as RTF, the method returns without creating the file
            // and without any error.
            if (!textRange.CanSave(DataFormats.Rtf))
            {
                return;
            }


            try
            {
                // FileMode.Create truncates an existing file or creates a new one.
                var fileStream = new FileStream(fileName, FileMode.Create);
                textRange.Save(fileStream, DataFormats.Rtf);
                fileStream.Close();
            }
            catch (Exception exception)
            {
                // Any failure opening or writing the file is rethrown as
                // ParameterFileAccessException carrying only the original message, not the
                // original exception.
                throw new ParameterFileAccessException(exception.Message);
            }
        }

        /// <summary>
        /// Writes an RTF report listing only parameters that differ from their defaults: first
        /// against factory defaults, then, if the drive reads user parameters, against user
        /// defaults.
        /// </summary>
        public void CreateRtfFileForParamDiff(string fileName)
        {
            var flowDocument = new FlowDocument
            {
                FontFamily = new FontFamily("Arial"),
                FontSize = TableFontSize
            };

            // Header block with spacing, then the factory-difference heading followed by a blank
            // paragraph.
            AddHeaderBlock(flowDocument, true);

            string strParamDiffWithFactory = string.Format(Strings.parameterTableFormatterDiffFromFactoryDef);
            AddParagraph(flowDocument, strParamDiffWithFactory, ParamDiffTitleFontSize);
            AddParagraph(flowDocument, "", TableFontSize);

            // The group list is fetched once and reused by both the factory and the user-default
            // passes.
            List<string> groupNameList = drive.GetGroups();
            bool isAnyParamDiff = false;
            foreach (string groupName in groupNameList)
            {
                // Group 0 is left out of both difference sections entirely.
                if (drive.GetGroupParameters(groupName)[0].OwningGroup.GroupNumber != 0)
                {
                    // The second argument selects the comparison: false compares against factory
                    // defaults, true against user defaults; groups with no differing parameters
                    // add no table.
                    List<Parameter> diffParamList = drive.GetGroupDiffParameters(groupName, false);
                    if (diffParamList.Count > 0)
                    {
                        isAnyParamDiff = true;
                        AddTableForDiffParams(flowDocument, diffParamList, true, false, false, false);
                    }
                }
            }

            // When no group produced a table, a single message replaces the section so the heading
            // is never left empty.
            if (!isAnyParamDiff)
            {
                strParamDiffWithFactory = string.Format(Strings.parameterTableFormatterNoFactoryDiff);
                AddParagraph(flowDocument, strParamDiffWithFactory, TableFontSize);
                AddParagraph(flowDocument, "", TableFontSize);
            }

            // The user-default section only appears when ReadUserParam is true; otherwise the
            // report ends after the factory section.
            if (drive.ReadUserParam)
            {
                AddParagraph(flowDocument, "", TableFontSize);
                strParamDiffWithFactory = string.Format(Strings.parameterTableFormatterDiffFromUserDef);
                AddParagraph(flowDocument, strParamDiffWithFactory, ParamDiffTitleFontSize);
                AddParagraph(flowDocument, "", TableFontSize);

                // Reset so the "no user differences" message depends only on this second pass, not
                // on what the factory pass found.
                isAnyParamDiff = false;
                foreach (string groupName in groupNameList)
                {
                    if (drive.GetGroupParameters(groupName)[0].OwningGroup.GroupNumber != 0)
                    {
                        List<Parameter> diffParamList = drive.GetGroupDiffParameters(groupName, true);
                        if (diffParamList.Count > 0)
                        {
                            isAnyParamDiff = true;
                            // userDef true makes the header say user default, fills the default
                            // column from user defaults and colours differing values with the
                            // user-parameter brush.
                            AddTableForDiffParams(flowDocument, diffParamList, true, false, false, true);
                        }
                    }
                }
                if (!isAnyParamDiff)
                {
                    strParamDiffWithFactory = string.Format(Strings.parameterTableFormatterNoUserDiff);
                    AddParagraph(flowDocument, strParamDiffWithFactory, TableFontSize);
                    AddParagraph(flowDocument, "", TableFontSize);
                }
            }

            var textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);

            // Unlike CreateRtfFile, save failures are only attempted inside this check; if RTF
            // cannot be produced, nothing is written and no error is raised.
            if (textRange.CanSave(DataFormats.Rtf)) 
            {
                try
                {
                    var fileStream = new FileStream(fileName, FileMode.Create);
                    textRange.Save(fileStream, DataFormats.Rtf);
                    fileStream.Close();
                }
                catch (Exception exception)
                {
                    throw new ParameterFileAccessException(exception.Message);
                }
            }
        }

        /// <summary>
        /// Writes the main title, the single-line drive description with version and, when usable,
        /// the drive name; addSpacing puts an empty paragraph after each of them.
        /// </summary>
        private void AddHeaderBlock(FlowDocument flowDocument, bool addSpacing)
        {
            string strMainTitle = string.Format(Strings.parameterTableFormatterMainTitle);
            AddParagraph(flowDocument, strMainTitle, MainTitleFontSize);

            if (addSpacing)
            {
                AddParagraph(flowDocument, "", TableFontSize);
            }

            AddParagraph(flowDocument, drive.DriveDescriptionWithVersionSingleLine(), SubTitleFontSize);

            if (addSpacing)
            {
                AddParagraph(flowDocument, "", TableFontSize);
            }

            // A name containing the character 'ÿ' is treated as unusable and blanked, and a blank
            // name adds no paragraph or spacer at all.
            string driveName = drive.DriveName;

            if (driveName.IndexOf('ÿ') >= 0)
            {
                 driveName = "";
            }

            if (driveName != "")
            {
                AddParagraph(flowDocument, driveName, SubTitleFontSize);
                if (addSpacing)
                {
                    AddParagraph(flowDocument, "", TableFontSize);
                }
            }
        }

        /// <summary>
        /// Every title, message and spacer goes through here: one paragraph with one run at the
        /// given size, appended to the end of the document, so call order is document order.
        /// </summary>
        private void AddParagraph(FlowDocument flowDocument, string text, double fontSize)
        {
            var paragraph = new Paragraph();

            paragraph.FontSize = fontSize;
            paragraph.Inlines.Add(new Run(text));

            flowDocument.Blocks.Add(paragraph);
        }

        /// <summary>
        /// Adds one table for a group: ID, Value, Description and, when shown, Visible columns, a
        /// header row and one striped row per printable parameter, with composite parameters
        /// expanded to one row per sub-parameter. group0 drops the Visible column and fileType sets
        /// the fixed line height and passes the RTF text form down to each row.
        /// </summary>
        private void AddTable(FlowDocument flowDocument, Parameter[] parameters, bool addSpacing,
                              bool group0, bool fileType)
        {
            var table = new Table();

            if (fileType)
            {
                table.LineHeight = TableLineHeight;
            }

            // The table is attached to the document before it is filled; it still ends up before
            // the optional spacer added at the end.
            flowDocument.Blocks.Add(table);

            var tableColumn = new TableColumn { Width = new GridLength(IdColumnWidth) };
            table.Columns.Add(tableColumn);

            tableColumn = new TableColumn { Width = new GridLength(ValueColumnWidth) };
            table.Columns.Add(tableColumn);

            tableColumn = new TableColumn { Width = new GridLength(DescriptionColumnWidth) };
            table.Columns.Add(tableColumn);

            // The column test matches the one in CreateTableHeaderRow and CreateTableDataRow, so
            // every row has as many cells as the table has columns.
            if (visibleColumnShown && !group0)
            {
                tableColumn = new TableColumn { Width = new GridLength(VisibleColumnWidth) };
                table.Columns.Add(tableColumn);
            }

            var tableRowGroup = new TableRowGroup();
            table.RowGroups.Add(tableRowGroup);

            TableRow tableRow = CreateTableHeaderRow(group0);
            tableRowGroup.Rows.Add(tableRow);

            // Starts false, so the first data row gets tableOddRowBrush; skipped parameters do not
            // flip it, so stripes stay alternating over the rows actually shown.
            bool evenRow = false;

            foreach (var parameter in parameters)
            {
                // Hidden parameters are never printed; PLC parameters are skipped only when their
                // ShowPLCParam is false.
                if (parameter.IsHidden)
                {
                    continue;
                }
                if (!parameter.ShowPLCParam)
                {
                    if (parameter.IsPLCParam)
                    {
                        continue;
                    }
                }

                TableRow newRow = null;
                var compositeParameter = parameter as CompositeParameter;

                // A composite parameter produces no row of its own; each sub-parameter gets its
                // own row and its own stripe.
                if (compositeParameter != null)
                {
                    foreach (var param in compositeParameter.SubParams)
                    {
                        // Default colouring is decided by the composite's group, not the
                        // sub-parameter's, so sub-parameters of group 0 composites are never
                        // coloured.
                        newRow = CreateTableDataRow(param, evenRow, compositeParameter.OwningGroup.GroupNumber != 0, group0, fileType);
                        tableRowGroup.Rows.Add(newRow);

                        evenRow = !evenRow;
                    }
                }
                else
                {
                    // displayDefaults is false for group 0 parameters, so their values are never
                    // coloured as changed.
                    newRow = CreateTableDataRow(parameter, evenRow, parameter.OwningGroup.GroupNumber != 0, group0,
                                                fileType);

                    tableRowGroup.Rows.Add(newRow);

                    evenRow = !evenRow;
                }
            }

            if (addSpacing)
            {
                AddParagraph(flowDocument, "", TableFontSize);
            }
        }

        /// <summary>
        /// Same structure as AddTable but for difference lists, with an extra default column after
        /// Value; composite parameters stay as one row with their sub-values joined.
        /// </summary>
        private void AddTableForDiffParams(FlowDocument flowDocument, List<Parameter> parameters, bool addSpacing,
                                           bool group0, bool fileType, bool userDef)
        {
            var table = new Table();
            if (fileType)
            {
                table.LineHeight = TableLineHeight;
            }
            flowDocument.Blocks.Add(table);

            // The value column width is used twice: once for the current value and once for the
            // factory or user default.
            var tableColumn = new TableColumn { Width = new GridLength(IdColumnWidthDiffParam) };
            table.Columns.Add(tableColumn);

            tableColumn = new TableColumn { Width = new GridLength(ValueColumnWidthDiffParam) };
            table.Columns.Add(tableColumn);

            tableColumn = new TableColumn { Width = new GridLength(ValueColumnWidthDiffParam) };
            table.Columns.Add(tableColumn);

            tableColumn = new TableColumn { Width = new GridLength(DescriptionColumnWidthDiffParam) };
            table.Columns.Add(tableColumn);

            if (visibleColumnShown && !group0)
            {
                tableColumn = new TableColumn { Width = new GridLength(VisibleColumnWidthDiffParam) };
                table.Columns.Add(tableColumn);
            }

            var tableRowGroup = new TableRowGroup();
            table.RowGroups.Add(tableRowGroup);

            // userDef chooses the label of the default-value column.
            var tableRow = CreateTableHeaderRowForDiffParam(group0, userDef);
            tableRowGroup.Rows.Add(tableRow);

            bool evenRow = false;

            foreach (Parameter parameter in parameters)
            {
                if (parameter.IsHidden)
                {
                    continue;
                }
                if (!parameter.ShowPLCParam)
                {
                    if (parameter.IsPLCParam)
                    {
                        continue;
                    }
                }

                // Unlike AddTable, a composite parameter is passed whole, so its sub-values are
                // combined into one cell by CreateTableDataRowForDiffParams.
                TableRow newRow = CreateTableDataRowForDiffParams(parameter, evenRow, 
                        parameter.OwningGroup.GroupNumber != 0, group0, fileType, userDef);
                tableRowGroup.Rows.Add(newRow);

                evenRow = !evenRow;
            }

            if (addSpacing)
            {
                AddParagraph(flowDocument, "", TableFontSize);
            }
        }


        /// <summary>
        /// Header for the full table: white text on the header brush, with a Visible cell only when
        /// the data rows will have one too.
        /// </summary>
        private TableRow CreateTableHeaderRow(bool isGroup0)
        {
            var tableRow = new TableRow { Background = tableHeaderBrush };

            var paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterIdHeader))
            {
                Foreground = Brushes.White
            };

            tableRow.Cells.Add(new TableCell(paraForHeaderText));

            paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterValueHeader))
            {
                Foreground = Brushes.White
            };

            tableRow.Cells.Add(new TableCell(paraForHeaderText));

            paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterDescriptionHeader))
            {
                Foreground = Brushes.White
            };

            tableRow.Cells.Add(new TableCell(paraForHeaderText));

            if (visibleColumnShown && !isGroup0)
            {
                paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterVisibleHeader))
                {
                    Foreground = Brushes.White
                };

                tableRow.Cells.Add(new TableCell(paraForHeaderText));
            }

            return tableRow;
        }
        
        /// <summary>
        /// Header for the difference table, in the order ID, Value, factory or user default,
        /// Description and optionally Visible, matching CreateTableDataRowForDiffParams.
        /// </summary>
        private TableRow CreateTableHeaderRowForDiffParam(bool isGroup0, bool userDef)
        {
            var tableRow = new TableRow { Background = tableHeaderBrush };

            var paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterIdHeader))
            {
                Foreground = Brushes.White
            };

            tableRow.Cells.Add(new TableCell(paraForHeaderText));

            paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterValueHeader))
            {
                Foreground = Brushes.White
            };

            tableRow.Cells.Add(new TableCell(paraForHeaderText));

            if (userDef)
                paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterUserDefHeader));
            else
                paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterFactoryDefHeader));
            // Set after the if/else because the two branches construct the paragraph without an
            // initializer.
            paraForHeaderText.Foreground = Brushes.White;

            tableRow.Cells.Add(new TableCell(paraForHeaderText));

            paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterDescriptionHeader))
            {
                Foreground = Brushes.White
            };

            tableRow.Cells.Add(new TableCell(paraForHeaderText));

            if (visibleColumnShown && !isGroup0)
            {
                paraForHeaderText = new Paragraph(new Run(Strings.parameterTableFormatterVisibleHeader))
                {
                    Foreground = Brushes.White
                };

                tableRow.Cells.Add(new TableCell(paraForHeaderText));
            }

            return tableRow;
        }

        /// <summary>
        /// Builds one data row: ID, current value, description and optional visibility mark. type
        /// true is the RTF-file form, where multi-line values are joined differently;
        /// displayDefaults allows the value to be coloured when it differs from its default.
        /// </summary>
        private TableRow CreateTableDataRow(Parameter parameter, bool evenRow, bool displayDefaults, bool isGroup0, bool type)
        {
            var tableRow = new TableRow
            {
                Background = evenRow ? tableEvenRowBrush : tableOddRowBrush
            };

            // A negative ParamNum leaves the ID cell empty; otherwise AlterParamNumber wins when
            // not empty.
            string paramNumber = "";
            if (parameter.ParamNum >= 0)
            {
                if (parameter.AlterParamNumber != "")
                {
                    paramNumber = parameter.AlterParamNumber;
                }
                else
                {
                    string groupIndex = parameter.OwningGroup.GroupIndexName;
                    int paramNum = parameter.ParamNum;
                    // "D2" pads to at least two digits: GroupIndexName "3" with ParamNum 7 gives
                    // "307", and ParamNum 123 gives "3123".
                    paramNumber = groupIndex + paramNum.ToString("D2");
                }
            }
            var paraForId = new Paragraph(new Run(paramNumber));
            tableRow.Cells.Add(new TableCell(paraForId));

            string paramValue = "";
            bool changedFlag = false;

            var rangeParameter = parameter as RangeParameter;

            if (rangeParameter != null)
            {
                // Units are appended after the last line of the display text, and each embedded
                // line break gets them too: if GetDisplayCurrent returned "1\r\n2" with units
                // "mm", type false yields "1 mm\r\n2 mm" and type true yields "1 mm\r\t2 mm".
                paramValue = rangeParameter.GetDisplayCurrent() + " " + rangeParameter.Units;
				
                if (type)
                {
                    paramValue = paramValue.Replace("\r\n", " " + rangeParameter.Units + "\r\t");
                }
                else
                {
                    paramValue = paramValue.Replace("\r\n", " " + rangeParameter.Units + "\r\n");
                }

                // Despite its name, changedFlag is true when the displayed value equals the
                // default; the colouring below applies when it is false.
                changedFlag = rangeParameter.GetDisplayCurrent() == rangeParameter.GetDisplayDef();
            }
            else
            {
                var listParameter = parameter as ListParameter;

                if (listParameter != null)
                {
                    paramValue = listParameter.DisplayValue;
                    // List parameters compare their display text directly with DefaultValue.
                    changedFlag = listParameter.DisplayValue == listParameter.DefaultValue;
                }
                else
                {
                    var composite = parameter as CompositeParameter;

                    if (composite != null)
                    {
                        // Starts true and is ANDed with each sub-parameter's comparison, so one
                        // differing sub-value makes the whole cell count as differing.
                        changedFlag = true;
                        paramValue = "";

                        foreach (Parameter param in composite.SubParams)
                        {
                            var rangeChildParameter = param as RangeParameter;
                            if (rangeChildParameter != null)
                            {
                                // Each range child contributes its value and units followed by a
                                // separator: " / " in the RTF form, "\r\n" otherwise.
                                paramValue = paramValue + rangeChildParameter.GetDisplayCurrent() + " " + rangeChildParameter.Units;
								
                                if (type)
                                {
                                    paramValue = paramValue.Replace("\r\n", " " + rangeChildParameter.Units + "\r\t");
                                    paramValue += " / ";
                                }
                                else
                                {
                                    paramValue = paramValue.Replace("\r\n", " " + rangeChildParameter.Units + "\r\n");
                                    paramValue += "\r\n";
                                }

                                changedFlag &=
                                    rangeChildParameter.GetDisplayCurrent() == rangeChildParameter.GetDisplayDef();
                            }
                            else
                            {
                                var subListParameter = param as ListParameter;
                                if (subListParameter != null)
                                {
                                    // Two list children "On" and "Off" build "On / Off / " in the
                                    // RTF form, or "On\r\nOff\r\n" otherwise, before the trailing
                                    // separator is cut below.
                                    paramValue += subListParameter.DisplayValue;
                                    if (type)
                                    {
                                        paramValue += " / ";
                                    }
                                    else
                                    {
                                        paramValue += "\r\n";
                                    }

                                    changedFlag &=
                                        subListParameter.DisplayValue == subListParameter.DefaultValue;
                                }
                            }
                        }
						
						// Strips the last separator: 3 characters for " / " or 2 for "\r\n", so
						// "On / Off / " becomes "On / Off".
						if (type)
						{
							paramValue = paramValue.Remove(paramValue.Length - 3, 3);
						}
						else
						{
							paramValue = paramValue.Remove(paramValue.Length - 2, 2);
						}
                    }
                }
            }

            var paraForValue = new Paragraph(new Run(paramValue))
            {
                TextAlignment = TextAlignment.Left
            };

            // Colours the value only when defaults are displayed for this group and the value
            // differs from its default.
            if (displayDefaults && !changedFlag)
            {
				paraForValue.Foreground = tableChangedParameterBrush;
            }

            tableRow.Cells.Add(new TableCell(paraForValue));

			string paraDescription = "";

			// Composite descriptions use '@' between sub-descriptions; it is replaced by " / " in
			// the RTF form or by a line break otherwise, matching the value cell.
			if (parameter as CompositeParameter != null)
			{
				if (type)
				{
					paraDescription = parameter.ShortDescription.Replace("@", " / ");
				}
				else
				{
					paraDescription = parameter.ShortDescription.Replace("@", " \r\n");
				}
			}
			else
			{
				paraDescription = parameter.ShortDescription;
			}
			
			var paraForDescription = new Paragraph(new Run(paraDescription));
            tableRow.Cells.Add(new TableCell(paraForDescription));

            // Appends the visibility cell only when the table has a Visible column, marking
            // visible parameters with a check mark and leaving others empty.
            if (visibleColumnShown && !isGroup0)
            {
                string paraForVisibilityMarkString = "";
                if (parameter.IsVisible)
                {
                    paraForVisibilityMarkString = '✓'.ToString();
                }
                var paraForVisibilityMark = new Paragraph(new Run(paraForVisibilityMarkString));

                tableRow.Cells.Add(new TableCell(paraForVisibilityMark));
            }

            return tableRow;
        }

        /// <summary>
        /// Difference-table version of CreateTableDataRow: same ID, value and description rules,
        /// plus a default-value column taken from user defaults when userDef is true and from
        /// factory defaults otherwise.
        /// </summary>
        private TableRow CreateTableDataRowForDiffParams(Parameter parameter, bool evenRow, 
            bool displayDefaults, bool isGroup0, bool type, bool userDef)
        {
            // Same striping as CreateTableDataRow: evenRow selects the light brush, otherwise the
            // dark one.
            var tableRow = new TableRow();
            if (evenRow)
            {
                tableRow.Background = tableEvenRowBrush;
            }
            else
            {
                tableRow.Background = tableOddRowBrush;
            }

            string paramNumber = "";
            if (parameter.ParamNum >= 0)
            {
                if (parameter.AlterParamNumber != "")
                {
                    paramNumber = parameter.AlterParamNumber;
                }
                else
                {
                    string groupIndex = parameter.OwningGroup.GroupIndexName;
                    int paramNum = parameter.ParamNum;
                    paramNumber = groupIndex + paramNum.ToString("D2");
                }
            }
            var paraForId = new Paragraph(new Run(paramNumber));
            tableRow.Cells.Add(new TableCell(paraForId));

            string paramValue = "";
            bool changedFlag = false;

            // The current-value cell is built exactly as in CreateTableDataRow, including the
            // "\r\n" and " / " handling and the inverted meaning of changedFlag.
            var rangeParameter = parameter as RangeParameter;

            if (rangeParameter != null)
            {
                paramValue = rangeParameter.GetDisplayCurrent() + " " + rangeParameter.Units;

                if (type)
                {
                    paramValue = paramValue.Replace("\r\n", " " + rangeParameter.Units + "\r\t");
                }
                else
                {
                    paramValue = paramValue.Replace("\r\n", " " + rangeParameter.Units + "\r\n");
                }

                changedFlag = rangeParameter.GetDisplayCurrent() == rangeParameter.GetDisplayDef();
            }
            else
            {
                var listParameter = parameter as ListParameter;

                if (listParameter != null)
                {
                    paramValue = listParameter.DisplayValue;
                    changedFlag = listParameter.DisplayValue == listParameter.DefaultValue;
                }
                else
                {
                    var composite = parameter as CompositeParameter;

                    if (composite != null)
                    {
                        changedFlag = true;
                        paramValue = "";

                        foreach (Parameter param in composite.SubParams)
                        {
                            var rangeChildParameter = param as RangeParameter;

                            if (rangeChildParameter != null)
                            {
                                paramValue = paramValue + rangeChildParameter.GetDisplayCurrent() + " " + rangeChildParameter.Units;

                                if (type)
                                {
                                    paramValue = paramValue.Replace("\r\n", " " + rangeChildParameter.Units + "\r\t");
                                    paramValue += " / ";
                                }
                                else
                                {
                                    paramValue = paramValue.Replace("\r\n", " " + rangeChildParameter.Units + "\r\n");
                                    paramValue += "\r\n";
                                }

                                changedFlag &=
                                     rangeChildParameter.GetDisplayCurrent() == rangeChildParameter.GetDisplayDef();
                            }
                            else
                            {
                                var subListParameter = param as ListParameter;
                                if (subListParameter != null)
                                {
                                    paramValue += subListParameter.DisplayValue;
                                    if (type)
                                    {
                                        paramValue += " / ";
                                    }
                                    else
                                    {
                                        paramValue += "\r\n";
                                    }

                                    changedFlag &=
                                         subListParameter.DisplayValue == subListParameter.DefaultValue;
                                }
                            }
                        }

                        if (type)
                        {
                            paramValue = paramValue.Remove(paramValue.Length - 3, 3);
                        }
                        else
                        {
                            paramValue = paramValue.Remove(paramValue.Length - 2, 2);
                        }
                    }
                }
            }

            var paraForValue = new Paragraph(new Run(paramValue))
            {
                TextAlignment = TextAlignment.Left
            };

            if (displayDefaults && !changedFlag)
            {
                // The colour depends on the comparison: the user-parameter brush for the
                // user-default section, the changed-parameter brush for the factory section.
                if (userDef)
                {
                    paraForValue.Foreground = tableChangedUserParameterBrush;
                }
                else
                {
                    paraForValue.Foreground = tableChangedParameterBrush;
                }
            }

            tableRow.Cells.Add(new TableCell(paraForValue));

            // The default-value cell mirrors the current-value logic but is never coloured.
            string paraDefValue = "";

            rangeParameter = parameter as RangeParameter;

            // For a range parameter the default gets the same per-line unit handling as the
            // current value: a default of "5\r\n6" with units "V" becomes "5 V\r\n6 V", or "5
            // V\r\t6 V" in the RTF form.
            if (rangeParameter != null)
            {
                if (userDef)
                {
                    paraDefValue = rangeParameter.GetDisplayUserDef() + " " + rangeParameter.Units;
                }
                else
                {
                    paraDefValue = rangeParameter.GetDisplayDef() + " " + rangeParameter.Units;
                }

                if (type)
                {
                    paraDefValue = paraDefValue.Replace("\r\n", " " + rangeParameter.Units + "\r\t");
                }
                else
                {
                    paraDefValue = paraDefValue.Replace("\r\n", " " + rangeParameter.Units + "\r\n");
                }
            }
            else
            {
                var listParameter = parameter as ListParameter;

                if (listParameter != null)
                {
                    // List defaults come from UserDefaultDisplayValue for the user section and
                    // from DefaultValue for the factory section.
                    if (userDef)
                    {
                        paraDefValue = listParameter.UserDefaultDisplayValue;
                    }
                    else
                    {
                        paraDefValue = listParameter.DefaultValue;
                    }
                }
                else
                {
                    var composite = parameter as CompositeParameter;

                    if (composite != null)
                    {
                        // Composite defaults are joined from the sub-parameters with the same
                        // separators as the current value, so both cells line up item by item.
                        paraDefValue = "";
                        foreach (Parameter param in composite.SubParams)
                        {
                            var rangeChildParameter = param as RangeParameter;

                            if (rangeChildParameter != null)
                            {
                                if (userDef)
                                {
                                    paraDefValue = paraDefValue + rangeChildParameter.GetDisplayUserDef()
                                                       + " " + rangeChildParameter.Units;
                                }
                                else
                                {
                                    paraDefValue = paraDefValue + rangeChildParameter.GetDisplayDef()
                                                       + " " + rangeChildParameter.Units;
                                }

                                if (type)
                                {
                                    paraDefValue = paraDefValue.Replace("\r\n", " " + rangeChildParameter.Units + "\r\t");
                                    paraDefValue += " / ";
                                }
                                else
                                {
                                    paraDefValue = paraDefValue.Replace("\r\n", " " + rangeChildParameter.Units + "\r\n");
                                    paraDefValue += "\r\n";
                                }
                            }
                            else
                            {
                                var subListParameter = param as ListParameter;
                                if (subListParameter != null)
                                {
                                    if (userDef)
                                    {
                                        paraDefValue += subListParameter.UserDefaultDisplayValue;
                                    }
                                    else
                                    {
                                        paraDefValue += subListParameter.DefaultValue;
                                    }

                                    if (type)
                                    {
                                        paraDefValue += " / ";
                                    }
                                    else
                                    {
                                        paraDefValue += "\r\n";
                                    }
                                }
                            }
                        }

                        // Removes the trailing " / " or "\r\n" left by the last sub-parameter, as
                        // in the current-value cell.
                        if (type)
                        {
                            paraDefValue = paraDefValue.Remove(paraDefValue.Length - 3, 3);
                        }
                        else
                        {
                            paraDefValue = paraDefValue.Remove(paraDefValue.Length - 2, 2);
                        }
                    }
                }
            }

            // Left-aligned like the current-value cell.
            var paraForDefValue = new Paragraph(new Run(paraDefValue))
            {
                TextAlignment = TextAlignment.Left
            };

            tableRow.Cells.Add(new TableCell(paraForDefValue));

            string paraDescription = "";

            // Same '@' replacement as in CreateTableDataRow, so composite descriptions line up
            // with the joined value and default cells.
            if (parameter as CompositeParameter != null)
            {
                if (type)
                {
                    paraDescription = parameter.ShortDescription.Replace("@", " / ");
                }
                else
                {
                    paraDescription = parameter.ShortDescription.Replace("@", " \r\n");
                }
            }
            else
            {
                paraDescription = parameter.ShortDescription;
            }

            var paraForDescription = new Paragraph(new Run(paraDescription));
            tableRow.Cells.Add(new TableCell(paraForDescription));

            // The visibility cell follows the same column rule as the header, so every row matches
            // the table's column count.
            if (visibleColumnShown && !isGroup0)
            {
                string paraForVisibilityMarkString = "";
                if (parameter.IsVisible)
                {
                    paraForVisibilityMarkString = '✓'.ToString();
                }
                var paraForVisibilityMark = new Paragraph(new Run(paraForVisibilityMarkString));

                tableRow.Cells.Add(new TableCell(paraForVisibilityMark));
            }

            return tableRow;
        }

    }
}

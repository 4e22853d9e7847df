using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using DriveSupport;
using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.OptiToolsStudio
{
	/// <summary>
	/// Class to generate a RTF or printable version of the drive parameter table.
	/// </summary>
	public class ServiceParameterFormatter
	{
		// Constants used for parameter values
		private const double MainTitleFontSize = 24;
		/// <summary>
		/// Widths, margins and heights are in WPF device-independent units (1/96 inch); e.g. the
		/// three columns total 50 + 150 + 450 = 650, which fits in an 800 page minus 2 × 50 margin
		/// = 700.
		/// </summary>
		private const double SubTitleFontSize = 20;
		private const double TableFontSize = 14;
		private const double FooterFontSize = 12;
		private const double IdColumnWidth = 50;
		private const double ValueColumnWidth = 150;
		private const double DescriptionColumnWidth = 450;
		private const double PageMargin = 50;
		private const double DefaultPageWidth = 800;
		private const double DefaultPageLength = 1000;
		private const double TableLineHeight = 18;

		private readonly DriveServiceParamControl ServiceParamCtrl;

		/// <summary>
		/// Brushes used to Generate the parameter table.
		/// </summary>
		private readonly Brush tableEvenRowBrush;
		private readonly Brush tableHeaderBrush;
		private readonly Brush tableOddRowBrush;

		/// <summary>
		/// Constructor - intialises member variables.
		/// </summary>
		/// <param name="paramCtrl"></param>
		public ServiceParameterFormatter(DriveServiceParamControl paramCtrl)
		{
			// FindResource throws if any of these colour keys is absent from the application
			// resources, so construction needs them defined.
			tableHeaderBrush = new SolidColorBrush((Color) Application.Current.FindResource("exportTableHeaderFillColour"));
			tableOddRowBrush = new SolidColorBrush((Color) Application.Current.FindResource("exportTableBackgroundColourDark"));
			tableEvenRowBrush = new SolidColorBrush((Color) Application.Current.FindResource("exportTableBackgroundColourLight"));

			PageWidth = DefaultPageWidth;
			PageLength = DefaultPageLength;

			ServiceParamCtrl = paramCtrl;
		}

		/// <summary>
		/// Width of the printed page.
		/// </summary>
		public double PageWidth { get; set; }

		/// <summary>
		/// Length of the printed page.
		/// </summary>
		public double PageLength { get; set; }


		/// <summary>
		/// Used to Generate a print document.
		/// </summary>
		/// <returns></returns>
		public DocumentPaginator CreatePaginatedDocument()
		{
			// ColumnWidth is set to the page width so the FlowDocument lays out as one column
			// instead of splitting the page into several.
			var flowDocument = new FlowDocument
							{
								FontFamily = new FontFamily("Arial"),
								FontSize = TableFontSize,
								PageWidth = PageWidth,
								ColumnWidth = PageWidth,
								PageHeight = PageLength,
								PagePadding = new Thickness(PageMargin)
							};

			// The black border on the printed page is automatically added by the printing system.
			// The document therefore does not attempt to add any margins or a border.

			// Add the heading items to the document
			AddHeaderBlock(flowDocument, false);

			// Add the Parameter Table to the document
			AddTable(flowDocument, ServiceParamCtrl.ItemDefinitions, true, false);

			// Return a paginator which is used to Generate the print versions
			return ((IDocumentPaginatorSource) flowDocument).DocumentPaginator;
		}


		public void CreateRtfFile(string fileName)
		{
			// Create a FlowDocument with no Page Margins or Printable Area Borders.
			var flowDocument = new FlowDocument
							{
								FontFamily = new FontFamily("Arial"),
								FontSize = TableFontSize,
							};

			// Add the heading items to the document
			AddHeaderBlock(flowDocument, true);

			// Add the Parameter Table to the document
			AddTable(flowDocument, ServiceParamCtrl.ItemDefinitions, true, false);

			// Covert it to a range in order to generate an RTF file
			var documentRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);

			// If the range cannot be saved as RTF the method returns without creating a file and
			// without signalling the caller.
			if (documentRange.CanSave(DataFormats.Rtf))
			{
				try
				{
					// Create the file
					var fileStream = new FileStream(fileName, FileMode.Create);

					// Write the content of the Rich Text Document to the file
					documentRange.Save(fileStream, DataFormats.Rtf);

					// Close the file, writing is complete
					fileStream.Close();
				}
				catch (System.Exception exception)
				{
					// The rethrow keeps only the message; the original exception type and stack
					// trace are lost to callers.
					throw new System.Exception(exception.Message);
				}
			}
		}

		private void AddHeaderBlock(FlowDocument flowDocument, bool addSpacing)
		{
			// string.Format with no arguments still parses braces, so a brace in the localised
			// title throws a FormatException.
			string mainTitleText = string.Format(Strings.parameterTableFormatterMainTitle);

			AddParagraph(flowDocument, mainTitleText, MainTitleFontSize);

			if (addSpacing)
			{
				// Empty paragraphs act as vertical spacers in the RTF output, where no page
				// padding is applied.
				AddParagraph(flowDocument, "", TableFontSize);
			}

			AddParagraph(flowDocument, ServiceParamCtrl.DriveDescription, SubTitleFontSize);

			if (addSpacing)
			{
				AddParagraph(flowDocument, "", TableFontSize);
			}
		}


		private void AddParagraph(FlowDocument flowDocument, string text, double fontSize)
		{
			var paragraph = new Paragraph {FontSize = fontSize};
			paragraph.Inlines.Add(new Run(text));

			flowDocument.Blocks.Add(paragraph);
		}


		private void AddTable(FlowDocument flowDocument, List<ServiceParamItemDefinition> parameters, bool addSpacing,
			bool fileType)
		{
			var table = new Table();

			// Both callers pass false, so the fixed line height is currently never applied.
			if (fileType)
			{
				table.LineHeight = TableLineHeight;
			}

			flowDocument.Blocks.Add(table);

			// Set the column widths
			// Note all strings are native so NO conversion required.
			var column = new TableColumn {Width = new GridLength(IdColumnWidth)};

			table.Columns.Add(column);
			column = new TableColumn {Width = new GridLength(ValueColumnWidth)};
			table.Columns.Add(column);
			column = new TableColumn {Width = new GridLength(DescriptionColumnWidth)};
			table.Columns.Add(column);

			var rowGroup = new TableRowGroup();
			table.RowGroups.Add(rowGroup);

			// First add the Table Headings - Note all strings are native so NO conversion required.
			TableRow tableRow = CreateTableHeaderRow();

			rowGroup.Rows.Add(tableRow);

			// Rows alternate starting with the odd brush for the first data row after the header.
			bool isEvenRow = false;

			// An empty parameter list still produces a table with just the header row.
			foreach (ServiceParamItemDefinition definition in parameters)
			{
				tableRow = CreateTableDataRow(definition, isEvenRow);

				// Add the TableRow to the table
				rowGroup.Rows.Add(tableRow);
				isEvenRow = !isEvenRow;
			}

			if (addSpacing)
			{
				AddParagraph(flowDocument, "", TableFontSize);
			}
		}


		private TableRow CreateTableHeaderRow()
		{
			// Create the Header Row.
			var headerRow = new TableRow {Background = tableHeaderBrush};

			// Note all native strings in this file!
			// Header ID Column
			var tableCell = new Paragraph(new Run(Strings.parameterTableFormatterIdHeader)) {Foreground = Brushes.White};
			headerRow.Cells.Add(new TableCell(tableCell));

			// Header Value Column - the drive units are added to the value parameters
			tableCell = new Paragraph(new Run(Strings.parameterTableFormatterValueHeader)) {Foreground = Brushes.White};
			headerRow.Cells.Add(new TableCell(tableCell));

			// Header Description Column
			tableCell = new Paragraph(new Run(Strings.parameterTableFormatterDescriptionHeader)) {Foreground = Brushes.White};
			headerRow.Cells.Add(new TableCell(tableCell));

			return (headerRow);
		}

		private TableRow CreateTableDataRow(ServiceParamItemDefinition parameter, bool evenRow)
		{
			// Create a table row
			var tableRow = new TableRow {Background = evenRow ? tableEvenRowBrush : tableOddRowBrush};

			// Parameter Number
			var tableCell = new Paragraph(new Run(parameter.Index.ToString()));
			tableRow.Cells.Add(new TableCell(tableCell));

			// Parameter Value - note this is now a string.
			tableCell = new Paragraph(new Run(parameter.GetDisplayString() + " " + parameter.Units))
						{
							TextAlignment = TextAlignment.Left
						};

			tableRow.Cells.Add(new TableCell(tableCell));

			// Parameter Description
			tableCell = new Paragraph(new Run(parameter.Name));
			tableRow.Cells.Add(new TableCell(tableCell));

			return (tableRow);
		}
	}
}

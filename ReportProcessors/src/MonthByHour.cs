/*
 * Turns a two-table DataSet into a landscape Letter PDF. The first row of the first table supplies
 * the header fields: Year, Month, Date, Network and SensorName. The second table becomes a grid
 * whose first column is a text label and whose other columns are numbers, with a per-row average
 * added at the end. Process builds the MigraDoc document through CreateDoc, which calls
 * DefineStyles before adding content so the "Heading2" and "Table" styles exist when cells use
 * them. CreatePDF then renders the document page by page into an in-memory PDF, returned as a
 * single TempFile.
 */
namespace ReportProcessors
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Data;
	using System.Net;
	using System.Globalization;
	using Belvador;
	using MigraDocCore.DocumentObjectModel;
	using MigraDocCore.DocumentObjectModel.Shapes;
	using MigraDocCore.DocumentObjectModel.Tables;
	using MigraDocCore.Rendering;
	using PdfSharpCore;
	using PdfSharpCore.Drawing;
	using PdfSharpCore.Pdf;
	using System.Diagnostics;

	public class MonthByHour : IReportProcessor
	{
		/// <summary>
		/// Needs ds.Tables[0] to have at least one metadata row and ds.Tables[1] to hold the grid
		/// data; an empty metadata table throws before any file is produced.
		/// </summary>
		public List<TempFile> Process(ReportSchedule report, DataSet ds)
		{
			Document doc = CreateDoc(ds.Tables[0], ds.Tables[1], report.Name);
			var files = new List<TempFile>();
			files.Add(CreatePDF(report.Name, doc));
			return files;
		}

		/// <summary>
		/// DocumentRenderer lays out the MigraDoc document, and one PDF page is added for each
		/// formatted page; the returned TempFile is named from the document title, which is the
		/// report name.
		/// </summary>
		private static TempFile CreatePDF(string name, Document doc)
		{
			PdfDocument document = new PdfDocument();
			document.Info.Title = name;
			DocumentRenderer renderer = new DocumentRenderer(doc);
			renderer.PrepareDocument();
			// Each page of the landscape Letter layout is drawn onto its own landscape Letter PDF
			// page, so a table taller than one page continues on the next.
			for (int i = 1; i <= renderer.FormattedDocument.PageCount; i++)
			{
				PdfPage page = document.AddPage();
				page.Size = PageSize.Letter;
				page.Orientation = PdfSharpCore.PageOrientation.Landscape;
				renderer.RenderPage(XGraphics.FromPdfPage(page), i);
			}
			
			using (var ms = new MemoryStream())
			{
				document.Save(ms, false);
				ms.Position = 0;
				var contents = ms.ToArray();

				return new TempFile(document.Info.Title, ".pdf", contents);
			}
		}

		private static Document CreateDoc(DataTable info, DataTable dt, string name)
		{
			Document doc = new Document();
			DefineStyles(doc);
			Section section = doc.AddSection();
			section.PageSetup.PageFormat = PageFormat.Letter;
			section.PageSetup.Orientation = Orientation.Landscape;
			BuildHeader(doc, info, name);
			// Network and sensor names are HTML-decoded, so a stored "A &amp; B" prints as "A &
			// B"; the network name also becomes a PDF bookmark.
			string network = WebUtility.HtmlDecode(info.Rows[0]["Network"].ToString());
			Paragraph paragraph = doc.LastSection.AddParagraph("Network: " + network, "Heading2");
			paragraph.AddBookmark(network);
			dt.TableName = WebUtility.HtmlDecode(info.Rows[0]["SensorName"].ToString());
			BuildTable(doc, dt);
			return doc;
		}

		public static void DefineStyles(Document document)
		{
			Style style = document.Styles["Normal"];
			style.Font.Name = "Tahoma";
			style.Font.Size = 12;
			style = document.Styles["Heading1"];
			style.Font.Size = 16;
			style.Font.Bold = true;
			style.ParagraphFormat.PageBreakBefore = false;
			style.ParagraphFormat.SpaceAfter = 6;
			style = document.Styles["Heading2"];
			style.Font.Size = 12;
			style.Font.Bold = true;
			style.ParagraphFormat.PageBreakBefore = false;
			style.ParagraphFormat.SpaceBefore = 6;
			style.ParagraphFormat.SpaceAfter = 6;
			style = document.Styles.AddStyle("Table", "Normal");
			style.Font.Name = "Verdana";
			style.Font.Name = "Times New Roman";
			style.Font.Size = 9;
		}

		public static void BuildHeader(Document document, DataTable info, string name)
		{
			Table table = new Table();
			table.AddColumn(Unit.FromInch(3.0));
			table.AddColumn(Unit.FromInch(3.25));
			table.AddColumn(Unit.FromInch(3.0));
			Row row = table.AddRow();
			Cell cell = row.Cells[0];
			Paragraph paragraph = cell.AddParagraph(name);
			cell.Format.Font.Size = 18;
			paragraph.Format.Font.Size = 18;
			cell = row.Cells[1];
			// Month is stored as a number and shown as a name in the current culture, e.g. 3
			// becomes "March" under an English culture; values outside 1 to 13 throw.
			cell.AddParagraph(string.Format("Reporting Year:{0} Month:{1}", info.Rows[0]["Year"],
				CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Convert.ToInt32(info.Rows[0]["Month"]))));
			cell.Format.Alignment = ParagraphAlignment.Center;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			cell = row.Cells[2];
			var dt = Convert.ToDateTime(info.Rows[0]["Date"]);
			cell.AddParagraph(string.Format("Current Date:{0} {1}",dt.ToShortDateString(),dt.ToShortTimeString()));
			cell.Format.Alignment = ParagraphAlignment.Right;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			table.SetEdge(0, 0, 3, 1, Edge.Bottom, BorderStyle.Single, 1.5, Colors.Black);
			document.LastSection.Add(table);
		}

		public static void BuildTable(Document document, DataTable dt)
		{
			Table table = new Table();
			table.Borders.Width = 0.75;
			table.Style = "Table";
			// Adds one column per DataTable column, 0.5 inch for the label and 0.35 inch for each
			// other column; the extra column added after the loop holds the row average.
			for (int i = 0; i < dt.Columns.Count; i++)
			{
				if (i == 0)
					table.AddColumn(Unit.FromInch(.5));
				else
					table.AddColumn(Unit.FromInch(.35));
			}
		    table.AddColumn(Unit.FromInch(0.35));
		    
			Row row = table.AddRow();
		    row.Shading.Color = Colors.Blue;
			Cell cell = row.Cells[0];
			cell.AddParagraph(dt.TableName);
			cell.Style = "Heading2";
			// MergeRight counts the cells joined to the right of this one, so Columns.Count of
			// them makes the title span every grid column, including Avg.
			cell.MergeRight = dt.Columns.Count;
			cell.Format.Alignment = ParagraphAlignment.Center;
		    cell.Format.Font.Color = Colors.White;
			row = table.AddRow();
		    row.Shading.Color = Colors.LightGray;
			row.Format.Alignment = ParagraphAlignment.Center;
		    cell = row.Cells[0];
		    cell.Shading.Color = Colors.Blue;
		    cell.Format.Font.Color = Colors.White;
		    for (int i = 0; i < dt.Columns.Count; i++)
			{
				cell = row.Cells[i];
				cell.AddParagraph(dt.Columns[i].ColumnName);
			}
		    cell = row.Cells[dt.Columns.Count];
		    cell.AddParagraph("Avg");
		    cell.Shading.Color = Colors.Blue;
		    cell.Format.Font.Color = Colors.White;
			foreach (DataRow r in dt.Rows)
			{
				row = table.AddRow();
				double data=0.0;
				int dataCount = 0;
				for (int i = 0; i < dt.Columns.Count; i++)
				{
					cell = row.Cells[i];
					if (i == 0)
					{
						cell.AddParagraph(WebUtility.HtmlDecode(r[i].ToString()));
					}
					else
					{
						try
						{
							var val = Convert.ToDouble(r[i]);
							data += val;
							dataCount++;
							Paragraph paragraph = cell.AddParagraph(val.ToString("#.0"));
							cell.Format.Font.Size = 8;
							paragraph.Format.Font.Size = 8;
						}
						catch { }
					}
				}
				// Rows with no numeric values get no Avg entry. For values 10 and 20 plus one
				// blank cell, data is 30 and dataCount is 2, so the cell shows "15.0".
				if (dataCount > 0)
				{
					cell = row.Cells[dt.Columns.Count];
					var d = data/dataCount;
					Paragraph paragraph = cell.AddParagraph(d.ToString("#.0"));
					cell.Format.Font.Size = 8;
					paragraph.Format.Font.Size = 8;
				}
			}
			// The box spans Columns.Count + 1 columns (the data columns plus Avg) and Rows.Count +
			// 2 rows (the data rows plus the title and header rows); with 3 columns and 5 data
			// rows, that is 4 by 7.
			table.SetEdge(0, 0, dt.Columns.Count + 1, dt.Rows.Count + 2, Edge.Box, BorderStyle.Single, 1.5, Colors.Black);
			document.LastSection.Add(table);
		}
	}
}

/*
 * Turns a DataSet into a landscape PDF with a header, then one grid of values per sensor. Table 0
 * supplies the header details. The remaining tables are read in pairs: the first of each pair
 * gives the sensor name from its first row, and the second gives the grid's values. Each grid adds
 * an Avg column that averages the numeric cells in each row. CreatePDF lays the document out at 11
 * by 8.5 inches and renders it page by page into a PdfSharpCore document.
 */
namespace ReportProcessors
{
	using System;
	using MigraDocCore.DocumentObjectModel;
	using MigraDocCore.DocumentObjectModel.Shapes;
	using MigraDocCore.DocumentObjectModel.Tables;
	using MigraDocCore.Rendering;

	using System.Data;
	using System.Collections.Generic;
	using System.IO;
    using System.Net;
    using EllaTix;

    public class MonthToDateSummary : Belvador.IReportProcessor
	{
		public List<Belvador.TempFile> Process(Belvador.ReportSchedule report, DataSet ds)
		{
			Document doc = CreateDoc(ds.Tables[0], report.Name);

			// i visits 1, 3, 5, and so on, reading Tables[i] for the name and Tables[i + 1] for
			// the data. With 5 tables that gives pairs (1,2) and (3,4); with 4 tables, i = 3 would
			// ask for a Tables[4] that doesn't exist.
			for (int i = 1; ds.Tables.Count > i; i += 2)
			{
				var t = ds.Tables[i + 1];
				// The name is stored as TableName because BuildTable uses it as the banner text.
				// Table names must be unique within a DataSet, so two sensors with the same
				// decoded name make this assignment throw.
				t.TableName = WebUtility.HtmlDecode(ds.Tables[i].Rows[0]["SensorName"].ToString());
				BuildTable(doc, t);
			}

            var Res = new List<Belvador.TempFile>();
            Res.Add(CreatePDF(report.Name, doc));
            return Res;
		}

        private static Belvador.TempFile CreatePDF(string name, Document doc)
		{
			PdfSharpCore.Pdf.PdfDocument Pdf = new PdfSharpCore.Pdf.PdfDocument();
			Pdf.Info.Title = name;

			DocumentRenderer docRenderer = new DocumentRenderer(doc);
            // The page size has to be set before PrepareDocument, because that call does the
            // layout. Only the last section is changed, and CreateDoc adds just that one.
            doc.LastSection.PageSetup.PageHeight = new Unit(8.5, UnitType.Inch);
            doc.LastSection.PageSetup.PageWidth = new Unit(11, UnitType.Inch);
			docRenderer.PrepareDocument();

			// Page numbers are 1-based, so the loop runs from 1 to PageCount inclusive. Each PDF
			// page gets the same 11×8.5in size used for the layout, so rendered content fits its
			// page.
			for (int i = 1; docRenderer.FormattedDocument.PageCount >= i; i++)
			{
				var p = Pdf.AddPage();
                p.Height = new PdfSharpCore.Drawing.XUnit(8.5, PdfSharpCore.Drawing.XGraphicsUnit.Inch);
                p.Width = new PdfSharpCore.Drawing.XUnit(11, PdfSharpCore.Drawing.XGraphicsUnit.Inch);
                var g = PdfSharpCore.Drawing.XGraphics.FromPdfPage(p);
				docRenderer.RenderPage(g, i);
			}

            using (MemoryStream Ms = new MemoryStream())
            {
                // Passing false leaves the stream open, so its bytes can still be read afterwards.
                Pdf.Save(Ms, false);
                Ms.Position = 0;
                byte[] Bytes = Ms.ToArray();

                return new Belvador.TempFile(Pdf.Info.Title, ".pdf", Bytes);
            }
        }

        private static Document CreateDoc(DataTable info,string name)
		{
			Document document = new Document();

			DefineStyles(document);

			Section section = document.AddSection();
			BuildHeader(document, info, name);
			string network = info.Rows[0]["Network"].ToString();
			// The network name is added as a Heading2 paragraph directly below the header table.
			Paragraph paragraph = document.LastSection.AddParagraph("Network: " + network, "Heading2");

			return document;
		}
		public static void DefineStyles(Document document)
		{
			// Get the predefined style Normal.
			Style style = document.Styles["Normal"];
			// Because all styles are derived from Normal, the next line changes the 
			// font of the whole document. Or, more exactly, it changes the font of
			// all styles and paragraphs that do not redefine the font.
			style.Font.Name = "Tahoma";
			style.Font.Size = 12;


			// Heading1 to Heading9 are predefined styles with an outline level. An outline level
			// other than OutlineLevel.BodyText automatically creates the outline (or bookmarks) 
			// in PDF.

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
			// Grid tables set their Style to "Table", so their cells use this 9pt size.
			style.Font.Size = 9;
		}
		public static void BuildHeader(Document document, DataTable info,string name)
		{
			Table table = new Table();

            // The three columns total 9.25in, which fits inside the 11in landscape page width.
            table.AddColumn(Unit.FromInch(3.0));
            table.AddColumn(Unit.FromInch(3.25));
			table.AddColumn(Unit.FromInch(3.0));
            

			Row row = table.AddRow();

			Cell cell = row.Cells[0];
			Paragraph paragraph = cell.AddParagraph(name);


			cell.Format.Font.Size = 18;
			paragraph.Format.Font.Size = 18;

			DateTime dt = info.Rows[0]["BeginDate"].ToDateTime();

            cell = row.Cells[1];
            // The month is spelled out using the current culture, so month 3 prints as "March"
            // under an English culture.
            cell.AddParagraph(string.Format("Reporting Year:{0} Month:{1}",
				dt.Year, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(dt.Month)));

            cell.Format.Alignment = ParagraphAlignment.Center;
            cell.VerticalAlignment = VerticalAlignment.Bottom;

			cell = row.Cells[2];
			cell.AddParagraph(string.Format("Current Date:{0} {1}", System.Convert.ToDateTime(info.Rows[0]["Date"]).ToShortDateString(),
				System.Convert.ToDateTime(info.Rows[0]["Date"]).ToShortTimeString()));

			cell.Format.Alignment = ParagraphAlignment.Right;
			cell.VerticalAlignment = VerticalAlignment.Bottom;

			// SetEdge takes a column start, row start, column count and row count, so this draws a
			// bottom border under all three cells of the single header row.
			table.SetEdge(0, 0, 3, 1, Edge.Bottom, BorderStyle.Single, 1.50, Colors.Black);

			document.LastSection.Add(table);
		}

		public static void BuildTable(Document document, DataTable dt)
		{
			int seed = new Random(DateTime.Now.Millisecond).Next();

			Table table = new Table();

			table.KeepTogether = false;
			table.Borders.Width = 0.75;
			table.Style = "Table";
			// The first column is 0.5in and each other column is 0.35in, plus one more 0.35in
			// column for Avg. For 4 data columns that totals 0.5 + 3×0.35 + 0.35 = 1.9in.
			for (int i = 0; i < dt.Columns.Count; i++)
			{
				if (i == 0)
					table.AddColumn(Unit.FromInch(0.5));
				else
					table.AddColumn(Unit.FromInch(0.35));
			}
			table.AddColumn(Unit.FromInch(0.35));


			Row row = table.AddRow();
			row.Shading.Color = Colors.Blue;

			Cell cell = row.Cells[0];
			cell.AddParagraph(dt.TableName);
			cell.Style = "Heading2";
			// MergeRight equal to the column count spans the banner over every data column plus
			// the Avg column.
			cell.MergeRight = dt.Columns.Count;
			cell.Format.Alignment = ParagraphAlignment.Center;
			cell.Format.Font.Color = Colors.White;

			row = table.AddRow();
			row.Shading.Color = Colors.LightGray;
			row.Format.Alignment = ParagraphAlignment.Center;

			cell = row.Cells[0];
			cell.Shading.Color = Colors.Blue;
			cell.Format.Font.Color = Colors.White;

			// Column names fill the grey heading row, and the extra last cell is labelled "Avg".
			for (int i = 0; i < dt.Columns.Count; i++)
			{
				cell = row.Cells[i];
				cell.AddParagraph(dt.Columns[i].ColumnName);
			}

			cell = row.Cells[dt.Columns.Count];
			cell.AddParagraph("Avg");
			cell.Shading.Color = Colors.Blue;
			cell.Format.Font.Color = Colors.White;

			foreach (DataRow t in dt.Rows)
			{
				row = table.AddRow();

				double sum = 0;
				int cnt = 0;
				for (int j = 0; j < dt.Columns.Count; j++)
				{
					cell = row.Cells[j];



					// Column 0 is shown as decoded text, and every other column is treated as a
					// number.
					if (j == 0)
					{
						cell.AddParagraph(WebUtility.HtmlDecode(t[j].ToString()));
					}
					else
					{
						// A failed conversion skips both the cell and the average, so blank or
						// non-numeric cells don't lower it.
						try
						{

							double d = Convert.ToDouble(t[j]);

							sum += d;
							cnt++;
							var p = cell.AddParagraph(d.ToString("#.0"));

							cell.Format.Font.Size = 8;

							p.Format.Font.Size = 8;
						}
						catch
						{ }
					}

				}
				// For example, values 10, blank and 14 give cnt 2 and an Avg of "12.0". A row with
				// no numeric cells gets no Avg at all.
				if (cnt > 0)
				{
					cell = row.Cells[dt.Columns.Count];
					var p = cell.AddParagraph((sum / cnt).ToString("#.0"));
					cell.Format.Font.Size = 8;
					p.Format.Font.Size = 8;
				}
			}
			// The box covers the data columns plus Avg, and the data rows plus the banner and
			// heading rows. For 5 columns and 10 rows, that is 6 columns by 12 rows.
			table.SetEdge(0, 0, dt.Columns.Count + 1, dt.Rows.Count + 2, Edge.Box, BorderStyle.Single, 1.50, Colors.Black);



			document.LastSection.Add(table);
			// An empty paragraph separates this grid from the next sensor's grid.
			document.LastSection.AddParagraph(" ");


		}
	}
}

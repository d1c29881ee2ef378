/*
 * Turns three DataSet tables into a one-section portrait PDF. Table 0 supplies account details,
 * table 1 supplies per-sensor reading rows, and table 2 supplies violation rows. Process calls
 * CreateDoc, which sets styles, adds a logo and title block, builds one table per run of rows
 * sharing a sensorID, then adds a "Violations" heading and a table from table 2. CreatePDF renders
 * the finished document into PDF bytes. Every builder appends to document.LastSection, so the
 * order of calls in CreateDoc is the order of content on the page.
 */
namespace ReportProcessors
{
	using System;
	using MigraDocCore.DocumentObjectModel;
	using MigraDocCore.DocumentObjectModel.Shapes;
	using MigraDocCore.DocumentObjectModel.Tables;
	using MigraDocCore.Rendering;
	using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;

	using System.Data;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;

    class DayByFourHour : Belvador.IReportProcessor
	{
        public List<Belvador.TempFile> Process(Belvador.ReportSchedule report, DataSet ds)
        {
            // The DataSet must hold at least three tables, and CreateDoc takes them in a different
            // order: info first, then readings, then violations.
            Document doc = CreateDoc(ds.Tables[0], ds.Tables[1], report.Name, ds.Tables[2]);

            var Res = new List<Belvador.TempFile>();
            // Only one file is produced, holding the rendered PDF under the report's name.
            Res.Add(CreatePDF(report.Name, doc));

            return Res;
        }

        private static Belvador.TempFile CreatePDF(string name, Document doc)
		{
			// The true argument asks the renderer for Unicode text encoding.
			PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true);
			pdfRenderer.Document = doc;
			// Rendering must finish before PdfDocument is saved, because that property holds the
			// laid-out pages.
			pdfRenderer.RenderDocument();

            using (MemoryStream ms = new MemoryStream())
            {
                pdfRenderer.PdfDocument.Save(ms);
                // ToArray copies the buffer, so the bytes remain valid after the using block
                // disposes the stream.
                byte[] Bytes = ms.ToArray();

                return new Belvador.TempFile(name, ".pdf", Bytes);
            }
        }

        private static Document CreateDoc(DataTable info, DataTable dt, string name, DataTable dt2)
		{
			Document document = new Document();

			DefineStyles(document);

			Section section = document.AddSection();
			section.PageSetup.Orientation = Orientation.Portrait;

            // The logo is looked up under this configured directory, at
            // ReportImages/BelvadorLogo.png.
            string ImagesDir = Belvador.ConfigData.AppSettings("ReportProcessingPluginPath");

            // ImageSourceImpl is static and shared by the whole process. It has to be set before
            // FromFile can load the logo, and it is only assigned when empty, so an implementation
            // installed elsewhere is kept.
            if (ImageSource.ImageSourceImpl == null) ImageSource.ImageSourceImpl = new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
            section.AddImage(ImageSource.FromFile(Path.Combine(ImagesDir, "ReportImages", "BelvadorLogo.png")));

			// BuildHeader adds no text, only an empty 6pt row. So the page runs: spacer, account
			// title, "Temperature Summary" heading, spacer.
			BuildHeader(document, info, name);

			BuildHeader2(document, info, name);
			
			BuildHeader7(document, info, name);
            BuildHeader(document, info, name);

            List<string> sensorNames = new List<string>();
            long? SenorId = null;
            long RowCount = 0;

            // A table starts at the first row and at each row whose sensorID differs from the row
            // before it. For example, IDs 5,5,7 start tables at rows 0 and 2, so input sorted by
            // sensorID yields one table per sensor.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (!SenorId.HasValue)
                {
                    // Convert.ToInt64 throws on a DBNull sensorID, which aborts the whole report.
                    SenorId = Convert.ToInt64(dt.Rows[i]["sensorID"]);
                    sensorNames.Add(System.Net.WebUtility.HtmlDecode(dt.Rows[i]["SensorName"].ToString()));
                    // The name is HTML-decoded here because BuildTable compares it against the
                    // decoded SensorName of each row.
                    BuildTable(document, dt, info, System.Net.WebUtility.HtmlDecode(dt.Rows[i]["SensorName"].ToString()));
                    
                }
                else if (SenorId != Convert.ToInt64(dt.Rows[i]["sensorID"]))
                {
                    SenorId = Convert.ToInt64(dt.Rows[i]["sensorID"]);
                    sensorNames.Add(System.Net.WebUtility.HtmlDecode(dt.Rows[i]["SensorName"].ToString()));
                    BuildTable(document, dt, info, System.Net.WebUtility.HtmlDecode(dt.Rows[i]["SensorName"].ToString()));
                }
                if (RowCount == 0)
                {
                    RowCount++;
                }
                else  if (RowCount % 2 == 0)
                {
                    RowCount++;
                }
                else
                {
                    RowCount++;
                }
            }

			// The violations part repeats the pattern of heading, spacer and table, this time
			// built from table 2.
			BuildHeader3(document, info, name);

            BuildHeader(document, info, name);

            BuildTable2(document, dt2, info, name);

			return document;
		}

        /// <summary>
        /// Defines the styles used to format the MigraDoc document.
        /// </summary>
        public static void DefineStyles(Document document)
        {
            // Get the predefined style Normal.
            Style style = document.Styles["Normal"];
            // Because all styles are derived from Normal, the next line changes the 
            // font of the whole document. Or, more exactly, it changes the font of
            // all styles and paragraphs that do not redefine the font.
            style.Font.Name = "Tahoma";
            // Every style derived from Normal inherits this 12pt Tahoma unless it sets its own
            // font.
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

            // AddStyle creates a style named "Table" that inherits from Normal.
            style = document.Styles.AddStyle("Table", "Normal");
            style.Font.Name = "Verdana";
            // The second assignment overwrites the first, so the style ends up in Times New Roman.
            style.Font.Name = "Times New Roman";
            style.Font.Size = 12;
        }

        /// <summary>
        /// Adds a 6-inch, one-row table with no paragraph in it, at 6pt font. It only adds vertical
        /// space.
        /// </summary>
        public static void BuildHeader(Document document, DataTable info, string name)
        {
            Table table = new Table();

            table.AddColumn(Unit.FromInch(6));


            Row row = table.AddRow();

            Cell cell = row.Cells[0];
            cell.Format.Font.Size = 6;
            row.Format.Font.Size = 6;
            document.LastSection.Add(table);
        }

        /// <summary>
        /// The title reads info.Rows[0]["Account"], so an info table with no rows throws here.
        /// </summary>
        public static void BuildHeader2(Document document, DataTable info, string name)
        {
            Table table = new Table();

            table.AddColumn(Unit.FromInch(6.25));

            Row row = table.AddRow();

            Cell cell = row.Cells[0];
            Paragraph paragraph = cell.AddParagraph(string.Format("Temperature Summary Report For:         {0}",
                info.Rows[0]["Account"]));


            cell.Format.Font.Size = 14;
            paragraph.Format.Font.Size = 14;
            cell.Format.Font.Bold = true;
            cell.VerticalAlignment = VerticalAlignment.Center;
            // At this point the table has one row and one column, so the bottom border is drawn
            // only under the title cell.
            table.SetEdge(0, 0, table.Rows.Count, table.Columns.Count, Edge.Bottom,
                BorderStyle.Single, 0.50, Colors.Black);


            // This second, empty row leaves a gap below the bordered title.
            row = table.AddRow();

            cell = row.Cells[0];
            document.LastSection.Add(table);
        }



        /// <summary>
        /// Writes one sensor's table: a banner, a column-heading row, one row per matching data
        /// row, and a closing empty row.
        /// </summary>
        public static void BuildTable(Document document, DataTable dt, DataTable info, string name)
        {

            Table table = new Table();

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // The first two columns get zero width, so their values never show. Columns 2–3
                // are 1.2in, 4–6 are 0.65in, and 7 onward are 1.0in. For 9 columns that totals 2.4
                // + 1.95 + 2.0 = 6.35in.
                if (i == 0 || 1 == i)
                    table.AddColumn(Unit.FromInch(0.0));
                else if (i == 2 || i == 3)
                    table.AddColumn(Unit.FromInch(1.2));
                else if (i > 6)
                    table.AddColumn(Unit.FromInch(1.0));
                else
                    table.AddColumn(Unit.FromInch(0.65));

            }

            Row row = table.AddRow();

            Cell cell = row.Cells[0];
            // MergeRight = 6 spans the banner cell across columns 0–6.
            row.Cells[0].MergeRight = 6;
            Paragraph paragraph = cell.AddParagraph(string.Format(" Sensor: {0}", name));
            cell.Format.Font.Size = 9;
            paragraph.Format.Font.Size = 9;
            cell.Format.Font.Bold = true;
            cell.Format.Font.Color =Colors.White;
            cell.Format.Shading.Color = Colors.DarkGray;


            // An empty row separates the banner from the column headings.
            row = table.AddRow();
            cell.Format.Font.Size = 6;
            row.Format.Font.Size = 6;

            cell = row.Cells[0];



            row = table.AddRow();
            row.Shading.Color = Colors.LightGray;
            row.Format.Alignment = ParagraphAlignment.Left;

            // Headings start at column 2, so the zero-width columns get none. Columns 4–6 are
            // centred, and columns 7 onward use a smaller 7pt font.
            for(int i = 2; i < dt.Columns.Count; i++)
            {
                cell = row.Cells[i];
                cell.AddParagraph(dt.Columns[i].ColumnName);
                cell.Format.Font.Size = 8;
                cell.VerticalAlignment = VerticalAlignment.Center;
                if (i == 4 || 5 == i || i == 6)
                {
                    cell.Format.Alignment = ParagraphAlignment.Center;
                }
                if (i >= 7)
                {
                    cell.Format.Font.Size = 7;
                }
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Rows are chosen by comparing names case-insensitively after decoding, not by
                // sensorID. Every row in dt whose decoded name matches is included, in dt's order.
                if (name.ToLower().Equals(System.Net.WebUtility.HtmlDecode(dt.Rows[i]["SensorName"].ToString()).ToLower()))
                {
                    row = table.AddRow();

                    double sum = 0;
                    int cnt = 0;
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        cell = row.Cells[j];



                        // Columns 2–3 are shown as decoded text, columns 4 onward as numbers, and
                        // columns 0–1 are left empty.
                        if (j == 2 || 3 == j)
                        {
                            cell.AddParagraph(System.Net.WebUtility.HtmlDecode(dt.Rows[i][j].ToString()));
                            cell.Format.Font.Size = 7;
                            cell.VerticalAlignment = VerticalAlignment.Center;
                        }
                        else
                        {
                            // When a value can't be converted to double, such as DBNull or
                            // non-numeric text, the exception is swallowed before any paragraph is
                            // added, so that cell stays blank.
                            try
                            {
                                if (j >= 4)
                                {
                                    double d = Convert.ToDouble(dt.Rows[i][j]);

                                    sum += d;
                                    cnt++;
                                    // The "#.0" format keeps one decimal and drops a leading zero,
                                    // so 12.34 shows as "12.3" and 0.4 as ".4".
                                    var p = cell.AddParagraph(d.ToString("#.0"));

                                    cell.Format.Font.Size = 7;

                                    p.Format.Font.Size = 7;
                                    p.Format.Alignment = ParagraphAlignment.Center;
                                    cell.VerticalAlignment = VerticalAlignment.Center;
                                }
                            }
                            catch
                            { }
                        }

                    }
                }
            }



            // An empty trailing row keeps space before whatever table follows.
            row = table.AddRow();
            cell = row.Cells[0];

            document.LastSection.Add(table);


        }

        /// <summary>
        /// Adds the bold 12pt "Violations" heading as a one-cell table.
        /// </summary>
        public static void BuildHeader3(Document document, DataTable info, string name)
        {
            Table table = new Table();

            table.AddColumn(Unit.FromInch(6));


            Row row = table.AddRow();

            Cell cell = row.Cells[0];
            var paragraph = cell.AddParagraph("Violations");
            cell.Format.Font.Size = 12;
            cell.Format.Font.Bold = true;
            paragraph.Format.Font.Size = 12;
            paragraph.Format.Font.Bold = true;

            document.LastSection.Add(table);
        }

        /// <summary>
        /// Adds the bold 12pt "Temperature Summary" heading as a one-cell table.
        /// </summary>
        public static void BuildHeader7(Document document, DataTable info, string name)
        {
            Table table = new Table();

            table.AddColumn(Unit.FromInch(6));


            Row row = table.AddRow();

            Cell cell = row.Cells[0];
            var paragraph = cell.AddParagraph("Temperature Summary");
            cell.Format.Font.Size = 12;
            cell.Format.Font.Bold = true;
            paragraph.Format.Font.Size = 12;
            paragraph.Format.Font.Bold = true;

            document.LastSection.Add(table);
        }


        /// <summary>
        /// Creates the dynamic table
        /// </summary>
        public static void BuildTable2(Document document, DataTable dt2, DataTable info, string name)
        {

            Table table = new Table();

            // Column 0 is zero width. Columns 1–2 are 1.2in, column 3 is 0.65in, and column 4
            // onward are 1.0in.
            for (int i = 0; i < dt2.Columns.Count; i++)
            {
                if (i == 0)
                    table.AddColumn(Unit.FromInch(0.0));
                else if (i == 1 || i == 2)
                    table.AddColumn(Unit.FromInch(1.2));
                else if (i == 3)
                    table.AddColumn(Unit.FromInch(0.65));
                else
                    table.AddColumn(Unit.FromInch(1.0));

            }


            Row row = table.AddRow();

            Cell cell = row.Cells[0];
            row.Shading.Color = Colors.LightGray;
            row.Format.Alignment = ParagraphAlignment.Left;

            // The heading row skips the hidden column 0. Only column 3's heading is centred, and
            // columns 4 onward use 7pt.
            for (int i = 1; i < dt2.Columns.Count; i++)
            {
                cell = row.Cells[i];
                cell.AddParagraph(dt2.Columns[i].ColumnName);
                cell.VerticalAlignment = VerticalAlignment.Center;
                cell.Format.Font.Size = 8;
                if (i == 3)
                {
                    cell.Format.Alignment = ParagraphAlignment.Center;
                }
                if (i >= 4)
                {
                    cell.Format.Font.Size = 7;
                }
            }
            foreach (DataRow t in dt2.Rows)
            {
                row = table.AddRow();

                double sum = 0;
                int cnt = 0;
                for (int j = 0; j < dt2.Columns.Count; j++)
                {
                    cell = row.Cells[j];



                    // Unlike BuildTable, columns 1–2 here are written without HTML decoding.
                    if (j == 1 || j == 2)
                    {
                        cell.AddParagraph(t[j].ToString());
                        cell.Format.Font.Size = 7;
                        cell.VerticalAlignment = VerticalAlignment.Center;
                    }
                    else
                    {
                        // A value that can't be converted to double leaves its cell blank, because
                        // the exception is caught before AddParagraph.
                        try
                        {
                            if (j >= 3)
                            {
                                double d = Convert.ToDouble(t[j]);

                                sum += d;
                                cnt++;
                                var p = cell.AddParagraph(d.ToString("#.0"));

                                cell.Format.Font.Size = 8;

                                p.Format.Font.Size = 8;
                                // The centring that follows also runs for column 3, so that
                                // paragraph ends up centred while the cell's own format stays
                                // left-aligned.
                                if (j == 3)
                                {
                                    p.Format.Alignment = ParagraphAlignment.Left;
                                    cell.Format.Alignment = ParagraphAlignment.Left;
                                    cell.VerticalAlignment = VerticalAlignment.Center;
                                }
                                p.Format.Alignment = ParagraphAlignment.Center;
                                cell.VerticalAlignment = VerticalAlignment.Center;
                            }
                        }
                        catch
                        { }
                    }

                }
            }
            document.LastSection.Add(table);
        }
    }
}

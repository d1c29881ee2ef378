/*
 * Builds a temperature summary PDF from a three-table DataSet. Table 0 supplies header values from
 * its first row, table 1 the readings and table 2 the violation rows. Process passes the tables to
 * CreateDoc, which sets styles and opens one portrait section. It then appends tables to that
 * section in a fixed order: title, account box, "Temperature Summary" heading, one readings table
 * per sensor, "Violations" heading and the violations table. Every Build method adds to
 * document.LastSection, so the section must exist before any of them runs, and CreatePDF then
 * renders the document and returns the PDF bytes in a single TempFile.
 */
using Belvador;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel;
using System.IO;
using MigraDocCore.DocumentObjectModel.Tables;
using System.Diagnostics;
using PdfSharpCore.Pdf;
using System;
using System.Data;
using System.Collections.Generic;

namespace ReportProcessors
{
    /// <summary>
    /// Holds no fields, so each Process call builds its document and PDF from scratch.
    /// </summary>
    class DailySensorSummary : IReportProcessor
    {
        /// <summary>
        /// ds must hold at least three tables in the order header info, readings, violations;
        /// asking ds.Tables for a missing index throws before any document is built.
        /// </summary>
        public List<TempFile> Process(ReportSchedule report, DataSet ds)
        {
            Document doc = CreateDoc(ds.Tables[0], ds.Tables[1],report.Name,ds.Tables[2]);
            var files = new List<Belvador.TempFile>();
            // The returned list always holds exactly one file, the rendered PDF.
            files.Add(CreatePDF(report.Name, doc));
            return files;
        }
        private static TempFile CreatePDF(string name, Document doc)
        {
            // The true argument asks the renderer for Unicode text encoding.
            PdfDocumentRenderer rend = new PdfDocumentRenderer(true);
            rend.Document = doc;
            rend.RenderDocument();
            // The PDF goes to a fixed file name in the temp folder, and saving replaces any
            // earlier file of that name.
            string filename = Path.Combine(Path.GetTempPath(), "Temp2.pdf");
            rend.PdfDocument.Save(filename);
            // The bytes are read back so the returned TempFile carries the PDF content in memory
            // rather than a path.
            return new TempFile("Temp", ".pdf", File.ReadAllBytes(filename));
        }
        private static MigraDocCore.DocumentObjectModel.Document CreateDoc(DataTable info, DataTable dt, string name, DataTable dt2)
        {
            // Create a new MigraDoc document
            MigraDocCore.DocumentObjectModel.Document document = new MigraDocCore.DocumentObjectModel.Document();
            // Styles are set before any content so every paragraph added later inherits the Normal
            // font.
            DefineStyles(document);
            // The section must be added here, because every Build method below appends its table
            // to document.LastSection.
            Section section = document.AddSection();
            section.PageSetup.Orientation = Orientation.Portrait;
            BuildHeader(document, info, name);
            BuildHeader2(document, info, name);
            BuildHeader7(document, info, name);
            List<string> sensors = new List<string>();
            // Holds the sensorID of the previous row; null means no row has been read yet.
            long? sensorID = null;
            long count = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // A new sensor table starts on the first row and at each change of sensorID, so
                // rows must arrive grouped by sensor. For example, IDs 7,7,9 build two tables,
                // while 7,9,7 build three, and the third again lists every row with sensor 7's
                // name.
                if (sensorID == null)
                {
                    sensorID = Convert.ToInt64(dt.Rows[i]["sensorID"]);
                    sensors.Add(dt.Rows[i]["SensorName"].ToString());
                    // BuildTable scans all of dt itself and picks rows by SensorName; this loop
                    // only decides when a table is started and which name it gets.
                    BuildTable(document, dt, info, dt.Rows[i]["SensorName"].ToString());
                }
                else if (sensorID != Convert.ToInt64(dt.Rows[i]["sensorID"]))
                {
                    sensorID = Convert.ToInt64(dt.Rows[i]["sensorID"]);
                    sensors.Add(dt.Rows[i]["SensorName"].ToString());
                    BuildTable(document, dt, info, dt.Rows[i]["SensorName"].ToString());
                    
                }
                if (count == 0)
                {
                    count += 1;
                }
                else
                {
                    if (count % 2 == 0)
                    {
                        count += 1;
                    }
                    else
                        count += 1;
                }
            }
            // The violations heading and table follow all sensor tables in the same section.
            BuildHeader3(document, info, name);
            BuildTable2(document, dt2, info, name);
            return document;
        }
        /// <summary>
        /// Defines the styles used in the document.
        /// </summary>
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
            // Heading styles are set up here, though the Build methods below format their heading
            // text directly.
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

            // The new Table style derives from Normal. Both lines that follow assign the same
            // property, so the style ends up with Times New Roman at 12 points.
            style = document.Styles.AddStyle("Table", "Normal");
            style.Font.Name = "Verdana";
            style.Font.Name = "Times New Roman";
            style.Font.Size = 12;
        }
        /// <summary>
        /// Creates the static parts of the report.
        /// </summary>
        public static void BuildHeader(Document document, DataTable info, string name)
        {
            // Put a table on the front page.

            Table table = new Table();
            // Before you can add a row, you must define the columns
            Column column = table.AddColumn(Unit.FromInch(4));

            // Together the two columns span 6 inches, matching the single-column header tables
            // built by the other header methods.
            column = table.AddColumn(Unit.FromInch(2));

            // Three rows are created, but only the first gets text; the other two stay blank and
            // add space below the title.
            Row row = table.AddRow();
            Row row2 = table.AddRow();

            Cell cell2 = row.Cells[0];
            Paragraph paragraph2 = cell2.AddParagraph("Summary Report");

            cell2.Format.Font.Size = 16;
            paragraph2.Format.Font.Size = 16;
            paragraph2.Format.Font.Bold = true;
            Row row3 = table.AddRow();
            cell2 = row.Cells[1];
            // Reads info.Rows[0], so info must have at least one row. No space follows the colon,
            // so a sensor named X prints as "Sensor Name:X".
            paragraph2 = cell2.AddParagraph(string.Format("Sensor Name:{0}",  info.Rows[0]["SensorName"]));
            document.LastSection.Add(table);

        }
        public static void BuildHeader2(Document document, DataTable info, string name)
        {
            // Put a table on the front page.

            Table table2 = new Table();
            // Before you can add a row, you must define the columns
            Column column2 = table2.AddColumn(Unit.FromInch(6));

            Row row2 = table2.AddRow();

            Cell cell2 = row2.Cells[0];
            Paragraph paragraph2 = cell2.AddParagraph(string.Format("Temperature Summary Report For:         {0}",info.Rows[0]["Account"]));
            cell2.Format.Font.Size = 14;
            paragraph2.Format.Font.Size = 14;
            cell2.Format.Font.Bold = true;
            // At this point the table has only one row, so the box border frames just the account
            // line.
            table2.SetEdge(0, 0, table2.Rows.Count, table2.Columns.Count, Edge.Box, BorderStyle.Single, 0.5, Colors.Black);
            // This row is added after the border is drawn, so it stays blank and outside the box
            // as spacing.
            row2 = table2.AddRow();
            cell2 = row2.Cells[0];
            document.LastSection.Add(table2);

        }

        public static void BuildTable(Document document, DataTable dt, DataTable info, string name)
        {
            // Create the item table
            Table table = new Table();
            // Widths follow column position: 0 and 1 get zero width so nothing shows there, 2 and
            // 3 get 1 inch, 4 to 6 get 0.45 inch and the rest 0.9 inch. A 10-column dt gives
            // 0+0+1+1+3×0.45+3×0.9 = 6.05 inches.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (i == 0 || 1 == i)
                    table.AddColumn(Unit.FromInch(0));
                else if (i == 2|| i == 3)
                    table.AddColumn(Unit.FromInch(1));
                else if (i > 6)
                    table.AddColumn(Unit.FromInch(.90));
                else
                    table.AddColumn(Unit.FromInch(.45));
            }
            Row row = table.AddRow();

            Cell cell = row.Cells[0];
            // MergeRight of 8 joins cell 0 with the eight cells to its right, nine columns in all,
            // so dt needs at least nine columns.
            row.Cells[0].MergeRight = 8;
            Paragraph paragraph = cell.AddParagraph(
                            string.Format("Sensor: {0}", name));
            cell.Format.Font.Size = 9;
            cell.Format.Font.Bold = true;
            cell.Format.Font.Color = Colors.White;
            cell.Format.Shading.Color = Colors.DarkGray;
            cell.VerticalAlignment = VerticalAlignment.Center;
            // A blank white row separates the sensor title from the column headings.
            row = table.AddRow();
            row.Shading.Color = Colors.White;
            cell = row.Cells[0];
            row = table.AddRow();
            row.Shading.Color = Colors.LightGray;
            row.Format.Alignment = ParagraphAlignment.Left;

            // Header text starts at column 2 because columns 0 and 1 have zero width; columns 4 to
            // 6 are centred over their numbers.
            for (int i = 2; i < dt.Columns.Count; i++)
            {
                cell = row.Cells[i];
                cell.AddParagraph(dt.Columns[i].ColumnName); //Add column name to header
                cell.Format.Font.Size = 6;
                if ((i == 4 || i == 5 || i == 6) )
                {
                    cell.Format.Alignment = ParagraphAlignment.Center;
                }
            }

            // Add the item's in  details
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Names are compared without regard to case. Two sensor IDs that share a name
                // therefore each get a table holding the rows of both.
                if (name.ToLower().Equals(dt.Rows[i]["SensorName"].ToString().ToLower()))
                {
                    row = table.AddRow();

                    double total = 0;
                    int counttemp = 0;
                    for (int ii = 0; ii < dt.Columns.Count; ii++)
                    {
                        cell = row.Cells[ii];
                        
                        // Columns 2 and 3 are copied as plain text; columns 0 and 1 fall through
                        // and get no paragraph.
                        if (ii == 2 || 3 == ii)
                        {
                            cell.AddParagraph(dt.Rows[i][ii].ToString());
                            cell.Format.Font.Size = 6;
                        }
                        else
                        {
                            try
                            {
                                if (ii >= 4)
                                {
                                    var temp = Convert.ToDouble(dt.Rows[i][ii]);
                                    total += temp;
                                    counttemp++;
                                    // The "#.0" format keeps one decimal and drops a leading zero:
                                    // 23.46 prints "23.5", 0.4 prints ".4" and 0 prints ".0".
                                    Paragraph paragraph2 = cell.AddParagraph(temp.ToString("#.0"));
                                    cell.Format.Font.Size = 6;
                                    paragraph2.Format.Font.Size = 6;
                                    paragraph2.Format.Alignment = ParagraphAlignment.Center;
                                }
                            }
                            catch 
                            {
                            }
                        }
                    }
                }
            }

            // Add the table to the MigraDoc document
            row = table.AddRow();
            // The row added just above stays empty and leaves space below the readings before the
            // next table.
            cell = row.Cells[0];

            document.LastSection.Add(table);
        }
        public static void BuildHeader3(Document document, DataTable info, string name)
        {
            // Put a table on the front page.

            Table table2 = new Table();
            // Before you can add a row, you must define the columns
            Column column2 = table2.AddColumn(Unit.FromInch(6));

            Row row2 = table2.AddRow();

            Cell cell2 = row2.Cells[0];
            // Only the heading text differs from the "Temperature Summary" heading built in
            // BuildHeader7.
            Paragraph paragraph2 = cell2.AddParagraph(string.Format("Violations"));
            cell2.Format.Font.Size = 16;
            paragraph2.Format.Font.Size = 16;
            paragraph2.Format.Font.Bold = true;
            document.LastSection.Add(table2);

        }
        public static void BuildHeader7(Document document, DataTable info, string name)
        {
            // Put a table on the front page.

            Table table2 = new Table();
            // Before you can add a row, you must define the columns
            Column column2 = table2.AddColumn(Unit.FromInch(6));

            Row row2 = table2.AddRow();

            Cell cell2 = row2.Cells[0];
            // Heads the per-sensor tables; CreateDoc calls this after the account box and before
            // the first sensor table.
            Paragraph paragraph2 = cell2.AddParagraph(string.Format("Temperature Summary"));
            cell2.Format.Font.Size = 16;
            paragraph2.Format.Font.Size = 16;
            paragraph2.Format.Font.Bold = true;
            document.LastSection.Add(table2);

        }
        public static void BuildTable2(Document document, DataTable dt2, DataTable info, string name)
        {
            // Create the item table
            Table table3 = new Table();
            // Column 0 gets zero width so its value never shows, 1 and 2 get 1 inch, 3 gets 0.45
            // inch and every later column 0.9 inch.
            for (int i = 0; i < dt2.Columns.Count; i++)
            {
                if (i == 0)
                    table3.AddColumn(Unit.FromInch(0));
                else if (i == 1 || i == 2)
                    table3.AddColumn(Unit.FromInch(1));
                else if (i == 3)
                    table3.AddColumn(Unit.FromInch(.45));
                else
                    table3.AddColumn(Unit.FromInch(.90));
            }
            // The first row stays blank as spacing under the Violations heading.
            Row row = table3.AddRow();

            Cell cell = row.Cells[0];
            row.Shading.Color = Colors.White;
            row.Format.Alignment = ParagraphAlignment.Left;

            // Header text starts at column 1 because column 0 is hidden; column 3's heading is
            // centred.
            row = table3.AddRow();

            cell = row.Cells[0];
            row.Shading.Color = Colors.LightGray;
            row.Format.Alignment = ParagraphAlignment.Left;

            for (int i = 1; i < dt2.Columns.Count; i++)
            {
                cell = row.Cells[i];
                cell.AddParagraph(dt2.Columns[i].ColumnName); //Add column name to header
                cell.Format.Font.Size = 6;
                if (i == 3)
                {
                    cell.Format.Alignment = ParagraphAlignment.Center;
                }
            }

            
            // Add the item's in  details
            foreach(DataRow dr in dt2.Rows)
            {
                    // Every violation row is printed, with no grouping or filtering by sensor.
                    row = table3.AddRow();

                    double total = 0;
                    int counttemp = 0;
                    for (int ii = 0; ii < dt2.Columns.Count; ii++)
                    {
                        cell = row.Cells[ii];

                        // Columns 1 and 2 are copied as text; column 0 falls through and gets no
                        // paragraph.
                        if (ii == 1 || ii == 2)
                        {
                            cell.AddParagraph(dr[ii].ToString());
                            cell.Format.Font.Size = 6;
                        }
                        else
                        {
                            try
                            {
                                if (ii >= 3)
                                {
                                    // A DBNull or non-numeric value makes this throw, and the
                                    // empty catch leaves the cell blank.
                                    var temp = Convert.ToDouble(dr[ii]);
                                    total += temp;
                                    counttemp++;
                                    // Numbers use the same "#.0" format as the readings table, so
                                    // 12.34 prints "12.3".
                                    Paragraph paragraph2 = cell.AddParagraph(temp.ToString("#.0"));
                                    cell.Format.Font.Size = 6;
                                    paragraph2.Format.Font.Size = 6;
                                   if(ii == 3)
                                   {
                                       paragraph2.Format.Alignment = ParagraphAlignment.Left;
                                    cell.Format.Alignment = ParagraphAlignment.Left;

                                }
                                    paragraph2.Format.Alignment = ParagraphAlignment.Center;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                

            // Add the table to the MigraDoc document
            document.LastSection.Add(table3);
        }
    }
}

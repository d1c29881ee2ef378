/*
 * Renders a landscape PDF of hourly charts from one table whose rows come in blocks of 25, each
 * block holding one sensor's readings. Process builds a styled single-section document, lays the
 * blocks out as chart rows of a two-column table, and then renders every formatted page onto an 11
 * by 8.5 inch PDF page, returning the bytes as one TempFile. Sensor names are split on '-': the
 * first part names the device, the second appears in chart titles, and the third is the sensor
 * type, which decides chart kind, cell and pairing.
 */
namespace ReportProcessors
{
    using Belvador;
    using MigraDocCore.DocumentObjectModel;
    using MigraDocCore.DocumentObjectModel.Shapes.Charts;
    using MigraDocCore.DocumentObjectModel.Tables;
    using PdfSharpCore.Pdf;
    using EllaTix;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.IO;
    using System.Net;


    internal class DrabevexDailyUptime : IReportProcessor
    {
        public List<TempFile> Process(ReportSchedule report, DataSet ds)
        {
            var doc = CreateDoc(ds.Tables[0], report.Name);
            DataTable dt = ds.Tables[0];
            // Reading Rows[0] here means an empty table throws before any chart is built.
            dt.TableName = System.Net.WebUtility.HtmlDecode(ds.Tables[0].Rows[0]["SensorName"].ToString());
            var files = new List<TempFile>();

            BuildTable(doc, dt);
            files.Add(CreatePDF(report.Name, doc));
            return files;
        }

        private static TempFile CreatePDF(string name, Document doc)
        {
            PdfDocument pdf = new PdfDocument();
            pdf.Info.Title = name;

            var renderer = new MigraDocCore.Rendering.DocumentRenderer(doc);

            // The page size is set before PrepareDocument so the layout is computed for landscape
            // pages; the PDF pages below get the same size so the rendered content fits them.
            doc.LastSection.PageSetup.PageHeight = Unit.FromInch(8.5);
            doc.LastSection.PageSetup.PageWidth = Unit.FromInch(11);

            renderer.PrepareDocument();

            for (int page = 1; page <= renderer.FormattedDocument.PageCount; page++)
            {
                PdfPage pdfPage = pdf.AddPage();
                pdfPage.Height = PdfSharpCore.Drawing.XUnit.FromInch(8.5);
                pdfPage.Width = PdfSharpCore.Drawing.XUnit.FromInch(11);
                var gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(pdfPage);
                renderer.RenderPage(gfx, page);
            }

            using (MemoryStream file = new MemoryStream())
            {
                // Passing false leaves the stream open for ToArray to copy the saved bytes.
                pdf.Save(file, false);
                file.Position = 0;
                byte[] att = file.ToArray();

                return new TempFile(pdf.Info.Title, ".pdf", att);
            }
        }

        private static Document CreateDoc(DataTable info, string name)
        {
            var document = new Document();
            DefineStyles(document);

            // The single section is required, because BuildTable and CreatePDF both work on
            // document.LastSection.
            Section section = document.AddSection();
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
            style.Font.Size = 16;
            style.Font.Bold = true;
            style.ParagraphFormat.Font.Bold = true;
            style.ParagraphFormat.Font.Color = Colors.Blue;

            style.ParagraphFormat.PageBreakBefore = false;
            style.ParagraphFormat.SpaceAfter = 6;

            style = document.Styles["Heading2"];
            style.Font.Size = 12;
            style.Font.Bold = true;
            style.ParagraphFormat.PageBreakBefore = false;
            style.ParagraphFormat.SpaceBefore = 6;
            style.ParagraphFormat.SpaceAfter = 6;

            // Create a new style called Table based on style Normal
            style = document.Styles.AddStyle("Table", "Normal");
            style.Font.Name = "Verdana";
            // This second assignment overrides Verdana, so table text is Times New Roman at 6
            // points.
            style.Font.Name = "Times New Roman";
            style.Font.Size = 6;
        }

        /// <summary>
        /// Creates the dynamic table
        /// </summary>
        public static void BuildTable(Document document, DataTable dt)
        {
            // Rows are grouped in blocks of 25 per sensor; each block is charted.
            int count = dt.Rows.Count;
            
            Table table = new Table();
            table.KeepTogether = false;
            table.Borders.Width = 0;
            table.Style = "Table";
            Column column = table.AddColumn(Unit.FromInch(4.5));
            Column column2 = table.AddColumn(Unit.FromInch(4.5));
            // This first row stays empty; each loop pass adds its own row.
            Row row = table.AddRow();

            Cell cell = new Cell();
            Chart chart = new Chart();
            int idx = 0;
            // The hour of the first row's Date is used as the start hour for the x-axis labels of
            // every chart.
            int time = dt.Rows[idx]["Date"].ToDateTime().Hour.ToInt();
            // Integer division drops a trailing partial block; with 60 rows, only the blocks at
            // rows 0-24 and 25-49 are visited.
            for (int i = 0; i < dt.Rows.Count/25; i++)
            {
                string lastSensor = dt.Rows[idx]["SensorName"].ToString();
                // When no row lies 25 places ahead, the block is compared with itself, so its type
                // part matches and it is charted alone.
                string currentSensor = idx + 25 < dt.Rows.Count ? dt.Rows[idx + 25]["SensorName"].ToString() : lastSensor;

                string[] lastSensorArray = lastSensor.Split('-');
                string[] currentSensorArray = currentSensor.Split('-');


                row = table.AddRow();
                // Two consecutive blocks share a row when their first name parts match after
                // lowercasing and removing spaces but their third parts differ, for example "Pump
                // A-01-Dry Contact" followed by "Pump A-01-Battery". A name with fewer than three
                // dash-separated parts throws here.
                if (lastSensorArray[0].ToLower().Replace(" ", string.Empty) == currentSensorArray[0].ToLower().Replace(" ", string.Empty) && lastSensorArray[2].ToLower().Replace(" ", string.Empty) != currentSensorArray[2].ToLower().Replace(" ", string.Empty))
                {
                    cell = row.Cells[0];
                    // In a pair, the earlier block always becomes the dry-contact chart in the
                    // left cell and the later block becomes the battery-health chart in the right
                    // cell.
                    BuildDryContactChart(chart, dt, idx, time);
                    cell.Elements.Add(chart);
                    cell.AddParagraph(" "); cell.AddParagraph(" ");
                    idx += 25;
                    chart = new Chart();
                    cell = row.Cells[1];
                    BuildBatteryHealthChart(chart, dt, idx, time);
                    // idx advances here and again at the loop end, and i++ plus the loop increment
                    // skip the consumed block, so a pair fills one table row and uses 50 data
                    // rows.
                    i++;
                }
                else
                {
                    // A lone block goes to the left cell as a dry-contact chart only when its
                    // normalised type part is exactly drycontact; any other type is drawn as a
                    // battery-health chart on the right, which leaves the other cell blank.
                    if (lastSensorArray[2].ToLower().Replace(" ", string.Empty) == "drycontact")
                    {
                        cell = row.Cells[0];
                        BuildDryContactChart(chart, dt, idx, time);
                    }
                    else
                    {
                        cell = row.Cells[1];
                        BuildBatteryHealthChart(chart, dt, idx, time);
                    }
                    cell.AddParagraph(" "); cell.AddParagraph(" ");
                }
                cell.Elements.Add(chart);
                // A black bottom border separates each chart row from the next.
                row.Borders.Bottom.Color = Colors.Black;
                idx += 25;
                // A new Chart is needed for the next block; reusing the old one would add a second
                // series and title to a chart that is already placed in a cell.
                chart = new Chart();
                
            }
            
            document.LastSection.Add(table);
        }

        /// <summary>
        /// Creates the dynamic chart
        /// </summary>

        public static void BuildDryContactChart(Chart chart, DataTable dt, int startIndex, int startTime)
        {
            string[] sensor = dt.Rows[startIndex]["SensorName"].ToString().Split('-');


            // The title joins the first name part, with &quot; turned back into a quote, and the
            // second part without spaces, so "Pump A - 01 - Dry Contact" gives "Pump A (01) -
            // Up/Down Time".
            chart.HeaderArea.AddParagraph(sensor[0].Replace("&quot;","\"") + "("+ sensor[1].Replace(" ", string.Empty) + ") - Up/Down Time");
            chart.Width = Unit.FromCentimeter(11);
            chart.Height = Unit.FromCentimeter(7.6);

            Series series = chart.SeriesCollection.AddSeries();
            series.ChartType = ChartType.Column2D;

            chart.YAxis.MinimumScale = 0;
            chart.YAxis.MaximumScale = 1;

            double[] values = new double[25];
            
            // All 25 slots are filled; the check allows the block to end exactly at the end of the
            // table.
            if(dt.Rows.Count >= startIndex + 25)
            for (int i = startIndex; i < startIndex + 25; i++)
            {
                // Any positive reading becomes 1 and any zero or negative reading becomes 0,
                // giving an up/down bar for each hour.
                values[i - startIndex] = dt.Rows[i]["Value"].ToDouble() > 0 ? 1 : 0;
            }
            // When fewer than 25 rows remain from startIndex, the loop above is skipped and all 25
            // values stay 0.
            series.Add(values);

            XSeries xseries = chart.XValues.AddXSeries();

            // The 25 labels cover one hour more than a day, in 12-hour form. With startTime 6 they
            // run 6a through 11a, then 12p, 1p through 11p, then 24 becomes 12a, and the last bar
            // (30) is 6a. A start hour of 0 labels the first bar 0a.
            for (int j = 0; j < 25; j++)
            {
                int time = startTime + j;
                string xTime = "";
                if (time < 12)
                {
                    xTime = time.ToString() + "a";
                    xseries.Add(xTime);
                }
                else if (time >= 12 && time < 24)
                {
                    time = time == 12 ? 12 : time - 12;
                    xTime = time.ToString() + "p";
                    xseries.Add(xTime);
                }
                else if (time >= 24)
                {
                    time = time == 24 ? 12 : time - 24;
                    xTime = time.ToString() + "a";
                    xseries.Add(xTime);
                }
            }
            
            chart.XAxis.MajorTickMark = TickMarkType.Outside;
            chart.XAxis.TickLabels.Font.Size = 6;
            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            // These settings replace the 0 to 1 range set above; the 1.2 top leaves room above
            // full-height bars, with gridlines every 0.2.
            chart.YAxis.MinimumScale = 0;
            chart.YAxis.MaximumScale = 1.2;
            chart.YAxis.MajorTick = .2;
            chart.YAxis.HasMajorGridlines = true;
            chart.PlotArea.LineFormat.Color = Colors.Black;
            chart.PlotArea.LineFormat.Width = 1;

        }
        public static void BuildBatteryHealthChart(Chart chart, DataTable dt, int startIndex, int startTime)
        {
            string[] sensor = dt.Rows[startIndex]["SensorName"].ToString().Split('-');

            chart.HeaderArea.AddParagraph(sensor[0].Replace("&quot;", "\"") + "(" + sensor[1].Replace(" ", string.Empty) + ") - Speed");
            chart.Width = Unit.FromCentimeter(11);
            chart.Height = Unit.FromCentimeter(7.6);

            // The y range comes from the HighValue and LowValue of the block's first row only.
            int high = dt.Rows[startIndex]["HighValue"].ToInt();
            int low = dt.Rows[startIndex]["LowValue"].ToInt();

            Series series = chart.SeriesCollection.AddSeries();
            series.ChartType = ChartType.Line;

            double[] values = new double[25];

            if(dt.Rows.Count >= startIndex + 25)
            for (int i = startIndex; i < startIndex + 25; i++)
            {
                double value = dt.Rows[i]["Value"].ToDouble();

                // Each raw Value is passed through LinearInterpolation with the arguments 0, low,
                // 50 and high; as in the dry-contact chart, a block with fewer than 25 remaining
                // rows keeps all zeros.
                values[i - startIndex] = value.LinearInterpolation(0, low, 50, high);
            }

            series.Add(values);

            XSeries xseries = chart.XValues.AddXSeries();

            for (int j = 0; j < 25; j++)
            {
                int time = startTime + j;
                string xTime = "";
                if (time < 12)
                {
                    xTime = time.ToString() + "a";
                    xseries.Add(xTime);
                }
                else if (time >= 12 && time < 24)
                {
                    time = time == 12 ? 12 : time - 12;
                    xTime = time.ToString() + "p";
                    xseries.Add(xTime);
                }
                else if (time >= 24)
                {
                    time = time == 24 ? 12 : time - 24;
                    xTime = time.ToString() + "a";
                    xseries.Add(xTime);
                }
            }

            chart.XAxis.MajorTickMark = TickMarkType.Outside;
            chart.XAxis.TickLabels.Font.Size = 6;
            chart.YAxis.MajorTickMark = TickMarkType.Outside;
            chart.YAxis.MinimumScale = low;
            chart.YAxis.MaximumScale = high;
            // The tick step uses integer division, so low 0 and high 12 give steps of 2 rather
            // than 2.4.
            chart.YAxis.MajorTick = (high - low) / 5;
            chart.YAxis.HasMajorGridlines = true;
            chart.PlotArea.LineFormat.Color = Colors.Black;
            chart.PlotArea.LineFormat.Width = 1;

        }
       
    }
}

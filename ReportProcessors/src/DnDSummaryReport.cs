/*
 * Turns a report's DataSet into a PDF summary for one sensor. Process treats table 0 as the sensor
 * information, table 1 as the readings and table 2 as the notes. It builds a MigraDoc document
 * through CreateDoc and renders it to bytes in CreatePDF. CreateDoc sets the styles and one
 * portrait section, then calls the header, rule, reading, spacing, temperature and reading-table
 * builders. Each builder appends its own table to the document's last section, so the call order
 * is the order on the page. Every summary value is read from the first row of the information
 * table.
 */
using Belvador;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Net;
using EllaTix;

namespace ReportProcessors
{
	/// <summary>
	/// Report processor that yields a single PDF per schedule; it keeps no state between calls, and
	/// every helper is static.
	/// </summary>
	class DnDSummaryReport : IReportProcessor
	{
		/// <summary>
		/// Needs at least three tables in the DataSet, because indexes 0, 1 and 2 are read without
		/// a check. The returned list always holds exactly one file, named after the schedule.
		/// </summary>
		public List<TempFile> Process(ReportSchedule report, DataSet ds)
		{
			// The argument order differs from the table order: table 1 goes in as the reading
			// rows, table 0 as the information, and table 2 as the notes.
			Document doc = CreateDoc(ds.Tables[0], ds.Tables[1],report.Name, ds.Tables[2]);
			List<TempFile> tempFiles = new List<TempFile>();
			tempFiles.Add(CreatePDF(report.Name, doc));

			return tempFiles;
		}
		private static TempFile CreatePDF(string name, Document doc)
		{
			// The true argument asks the renderer for Unicode text encoding.
			PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true);
			pdfRenderer.Document = doc;
			// Layout has to run before PdfDocument is saved, because rendering is what fills the
			// PDF pages from the MigraDoc model.
			pdfRenderer.RenderDocument();
			using (MemoryStream pdfStream = new MemoryStream())
			{
				pdfRenderer.PdfDocument.Save(pdfStream);
				// The bytes are copied out while the stream is still open, and the using block
				// then disposes the stream.
				Byte[] pdfBytes = pdfStream.ToArray();
				return new TempFile(name, ".pdf", pdfBytes);
			}
		}

		private static Document CreateDoc(DataTable info, DataTable dt, string name, DataTable dt2)
		{
			Document document = new Document();
			// Styles are defined before any content is added, so that paragraphs inherit the
			// Normal font settings.
			DefineStyles(document);
			// The section must exist before the helpers run, because each helper appends to
			// document.LastSection.
			Section section = document.AddSection();
			section.PageSetup.Orientation = Orientation.Portrait;


			// Every helper below reads info.Rows[0], so an empty information table throws an
			// IndexOutOfRangeException at this first call.
			BuildHeader(document, info);
			LineBorder(document);
			StatReadings(document, info);
			Spacing(document);
			TemperatureReadings(document, info);
			BuildTable(document, dt, info, name, dt2);
			return document;
		}
		/// <summary>
		/// Creates header for C Belvador Template
		/// </summary>
		/// <param name="document"></param>
		/// <param name="info">Holds values for Sensor ID, Sensor Name, and Network</param>
		public static void BuildHeader(Document document, DataTable info)
		{
			// The three column widths add up to 7 inches: 3.75 for the title, 1.2 for the labels
			// and 2.05 for the values.
			Table table = new Table();
			table.AddColumn(Unit.FromInch(3.75));
			table.AddColumn(Unit.FromInch(1.2));
			table.AddColumn(Unit.FromInch(2.05));

			Row row = table.AddRow();
			Cell cell = row.Cells[0];//row 1
			Paragraph paragraph = cell.AddParagraph("Summary Report");
			row.Cells[0].Format.FirstLineIndent = Unit.FromCentimeter(1);
			// MergeDown = 1 makes the title cell span this row and the next one, and the font is
			// set so the text can be centred vertically beside the label rows.
			row.Cells[0].MergeDown = 1;
			cell.Format.Font.Size = Unit.FromPoint(20);
			cell.VerticalAlignment = VerticalAlignment.Center;
			paragraph.Format.Font.Size = Unit.FromPoint(20);



			cell = row.Cells[1];
			row.Cells[1].MergeDown = 1;
			paragraph = cell.AddParagraph("Sensor ID");
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;


			cell = row.Cells[2];
			row.Cells[2].MergeDown = 1;

			// Formatting with "{0}" turns a DBNull sensor ID into an empty string rather than
			// throwing.
			paragraph = cell.AddParagraph(string.Format("{0}", info.Rows[0]["sensorID"]));
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);
		

			 table.AddRow();


			 cell = row.Cells[1];
			row.Cells[1].MergeDown = 1;

			paragraph = cell.AddParagraph("Sensor Name");
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;

			cell = row.Cells[2];
			row.Cells[2].MergeDown = 1;

			// Sensor names and network names are HTML-decoded before printing, so an entity such
			// as "&amp;" is shown as "&".
			paragraph = cell.AddParagraph(string.Format("{0}", System.Net.WebUtility.HtmlDecode(info.Rows[0]["SensorName"].ToString())));
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);


			 table.AddRow();
			

			cell = row.Cells[1];
			row.Cells[1].MergeDown = 1;

			paragraph = cell.AddParagraph("Network");
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;

			cell = row.Cells[2];
			row.Cells[2].MergeDown = 1;

			paragraph = cell.AddParagraph(string.Format("{0}", System.Net.WebUtility.HtmlDecode(info.Rows[0]["Network"].ToString())));
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);

			document.LastSection.Add(table);
		}

		/// <summary>
		/// Creates border between header and data table
		/// </summary>
		/// <param name="document"></param>
		public static void LineBorder(Document document)
		{
			Table table = new Table();
			table.AddColumn(Unit.FromInch(6));
			
			Row row = table.AddRow();

			// A one-row, 6-inch table with only a 1-point black top edge acts as a horizontal rule
			// under the header. The range from 0,0 across all rows and columns covers its single
			// cell.
			table.SetEdge(0, 0, table.Rows.Count, table.Columns.Count, Edge.Top, BorderStyle.Single, 1, Colors.Black);

			document.LastSection.Add(table);
		}

		/// <summary>
		/// Creates Stat Reading section including first and last reading with timestamps
		/// </summary>
		/// <param name="document"></param>
		/// <param name="info"></param>
		public static void StatReadings(Document document, DataTable info)
		{
			// Two columns of 1.15 and 4.75 inches, which keeps the label and value pair within 5.9
			// inches.
			Table table = new Table();
			table.AddColumn(Unit.FromInch(1.15));
			table.AddColumn(Unit.FromInch(4.75));
			
			Row row = table.AddRow();

			Cell cell = row.Cells[0];
			Paragraph paragraph = cell.AddParagraph("First Reading");
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;

			cell = row.Cells[1];
			// The reading value goes through "{0}" formatting first, so DBNull becomes an empty
			// string before ToStringSafe is applied.
			paragraph = cell.AddParagraph(string.Format("{0}", info.Rows[0]["First Reading"]).ToStringSafe());
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);

			row = table.AddRow();

			cell = row.Cells[0];
			paragraph = cell.AddParagraph("Last Reading");
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;

			cell = row.Cells[1];
			paragraph = cell.AddParagraph(string.Format("{0}", info.Rows[0]["Last Reading"]).ToStringSafe());
			paragraph.Format.Alignment = ParagraphAlignment.Left;
			cell.VerticalAlignment = VerticalAlignment.Bottom;
			paragraph.Format.Font.Size = Unit.FromPoint(11);

			document.LastSection.Add(table);
		}
		/// <summary>
		/// Adds an empty one-row, 6-inch table whose font is set to 6 points. Its height is the
		/// small vertical gap between the reading lines and the temperature block.
		/// </summary>
		public static void Spacing(Document document)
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
		/// Create the Temperature sections that include Low temp, high temp, and avg temp, min and max thresholds
		/// </summary>
		/// <param name="document"></param>
		/// <param name="info"></param>
		public static void TemperatureReadings(Document document, DataTable info)
		{

			// Five columns totalling 6 inches. Columns 0 to 2 hold the Min, Max and Avg values,
			// and columns 3 and 4 hold the Low Alarm and High Alarm thresholds.
			Table table = new Table();
			table.AddColumn(Unit.FromInch(1));
			table.AddColumn(Unit.FromInch(1));
			table.AddColumn(Unit.FromInch(1));
			table.AddColumn(Unit.FromInch(1.5));
			table.AddColumn(Unit.FromInch(1.5));

			Row row = table.AddRow();


			Cell cell = row.Cells[0];
			// MergeRight = 2 stretches the sensor name cell across columns 0, 1 and 2, above the
			// Min, Max and Avg columns.
			row.Cells[0].MergeRight = 2;
			row.Cells[0].Borders.Color = Colors.Black;
			row.Cells[0].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			Paragraph paragraph = cell.AddParagraph(string.Format("{0}", System.Net.WebUtility.HtmlDecode(info.Rows[0]["SensorName"].ToString())));
			// A black fill with white bold text makes the sensor name a banner over the
			// statistics.
			cell.Shading.Color = Colors.Black;
			paragraph.Format.Font.Color = Colors.White;
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;



			cell = row.Cells[3];
			row.Cells[3].Borders.Color = Colors.Black;
			row.Cells[3].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			paragraph = cell.AddParagraph("Low Alarm");
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;


			cell = row.Cells[4];
			row.Cells[4].Borders.Color = Colors.Black;
			row.Cells[4].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			paragraph = cell.AddParagraph("High Alarm");
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;


			row = table.AddRow();


			cell = row.Cells[0];
			row.Cells[0].Borders.Color = Colors.Black;
			row.Cells[0].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			paragraph = cell.AddParagraph("Min");
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;


			cell = row.Cells[1];
			row.Cells[1].Borders.Color = Colors.Black;
			row.Cells[1].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			paragraph = cell.AddParagraph("Max");
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;


			cell = row.Cells[2];
			row.Cells[2].Borders.Color = Colors.Black;
			row.Cells[2].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			paragraph = cell.AddParagraph("Avg");
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Bold = true;


			cell = row.Cells[3];
			row.Cells[3].Borders.Color = Colors.Black;
			// The threshold cell merges down into the next row, so each threshold value sits
			// beside both the Min/Max/Avg label row and the value row.
			row.Cells[3].MergeDown = 1;
			row.Cells[3].VerticalAlignment = VerticalAlignment.Center;
			row.Cells[3].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			try
			{
				var minTemp = Convert.ToDouble(info.Rows[0]["Minimum Threshold"]);

				// The "#.00" format keeps two decimals but drops a leading zero, so 0.5 prints as
				// ".50°C" and 0 prints as ".00°C".
				paragraph = cell.AddParagraph(minTemp.ToString("#.00") + "°C");
				
			}
			catch
			{
				paragraph = cell.AddParagraph(info.Rows[0]["Minimum Threshold"].ToString());
				
			}
			
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);
			

			cell = row.Cells[4];
			
			row.Cells[4].Borders.Color = Colors.Black;
			row.Cells[4].MergeDown = 1;
			row.Cells[4].VerticalAlignment = VerticalAlignment.Center;
			row.Cells[4].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			try
			{
				var maxTemp = Convert.ToDouble(info.Rows[0]["Maximum Threshold"]);

				paragraph = cell.AddParagraph(maxTemp.ToString("#.00") + "°C");
				
			}
			catch
			{
				paragraph = cell.AddParagraph(info.Rows[0]["Maximum Threshold"].ToString());
				
			}
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);



			row = table.AddRow();


			cell = row.Cells[0];
			row.Cells[0].Borders.Color = Colors.Black;
			row.Cells[0].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			
			
			try
			{
				var lowTemp = info.Rows[0]["LowTemp"].ToDouble();

				// A paragraph is added only when the value is greater than double.MinValue, so a
				// value equal to double.MinValue leaves this cell without text.
				if ( lowTemp > double.MinValue )
					paragraph = cell.AddParagraph(string.Format("{0}°C", lowTemp));
				
			}
			catch
			{
				paragraph = cell.AddParagraph(info.Rows[0]["LowTemp"].ToString());
				
			}
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);


			cell = row.Cells[1];
			row.Cells[1].Borders.Color = Colors.Black;
			row.Cells[1].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			
			try
			{
				var highTemp = info.Rows[0]["HighTemp"].ToDouble();

				if ( highTemp > double.MinValue )
				paragraph = cell.AddParagraph(string.Format("{0}°C", highTemp));
				
			}
			catch
			{
				paragraph = cell.AddParagraph(info.Rows[0]["HighTemp"].ToString());
				
			}
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);


			cell = row.Cells[2];
			row.Cells[2].Borders.Color = Colors.Black;
			row.Cells[2].Format.FirstLineIndent = Unit.FromCentimeter(.25);
			
			try
			{
				var avgTemp = info.Rows[0]["AvgTemp"].ToDouble();

				if ( avgTemp > double.MinValue )
					paragraph = cell.AddParagraph(string.Format("{0}°C", avgTemp));

			}
			catch
			{
				paragraph = cell.AddParagraph(info.Rows[0]["AvgTemp"].ToString());
				
			}
			cell.Format.Font.Size = Unit.FromPoint(11);
			paragraph.Format.Font.Size = Unit.FromPoint(11);

			document.LastSection.Add(table);
		}

		public static void BuildTable(Document document, DataTable dt, DataTable info, string name, DataTable dt2)
		{
			// One table column is created per reading column. Indexes 2 and 3 get zero width,
			// index 4 holds the status, and index 5 and anything after it get 3.25 inches.
			Table table = new Table();

			for (int i = 0; i < dt.Columns.Count; i++)
			{
				if (i == 0)
				{
					table.AddColumn(Unit.FromInch(1.5));
				}
				else if (i == 1)
				{
					table.AddColumn(Unit.FromInch(.75));
				}
				else if (i == 2)
				{
					//Temp column
					table.AddColumn(Unit.FromInch(0));
				}
				else if (i == 3)
				{
					//Temp column
					table.AddColumn(Unit.FromInch(0));
				}
				else if (i == 4)
				{
					//Status
					table.AddColumn(Unit.FromInch(.5));
				}
				else
				{
					table.AddColumn(Unit.FromInch(3.25));
				}
			}

			// The first row is left empty and serves as a blank spacer above the column headings.
			Row row = table.AddRow();
			Cell cell = row.Cells[0];

			row = table.AddRow();
			cell = row.Cells[0];
			row.Format.Alignment = ParagraphAlignment.Left;
			// Heading row. Column 0 is labelled Date/Time, column 1 takes the decoded sensor name,
			// column 4 is labelled Status and column 5 uses the data column's own name. Every
			// cell, including the zero-width ones, gets a black border and centred vertical
			// alignment.
			for (int i = 0; i < dt.Columns.Count; i++)
			{
				cell = row.Cells[i];
				if (i == 5)
				{
					cell.AddParagraph(dt.Columns[i].ColumnName);
					cell.Format.Font.Size = Unit.FromPoint(8);
					row.Cells[i].Borders.Color = Colors.Black;
					row.Cells[i].VerticalAlignment = VerticalAlignment.Center;
				}
				if (i == 4)
				{
					cell.AddParagraph("Status");
					cell.Format.Font.Size = Unit.FromPoint(8);
					row.Cells[i].Borders.Color = Colors.Black;
					row.Cells[i].VerticalAlignment = VerticalAlignment.Center;
					cell.Format.Alignment = ParagraphAlignment.Center;
				}
				if (i == 0)
				{
					cell.AddParagraph("Date/Time");
					cell.Format.Font.Size = Unit.FromPoint(8);
					row.Cells[i].Borders.Color = Colors.Black;
					row.Cells[i].VerticalAlignment = VerticalAlignment.Center;
				}
				if (i == 1)
				{
					cell.AddParagraph(string.Format("{0}", System.Net.WebUtility.HtmlDecode(info.Rows[0]["SensorName"].ToString())));
					cell.Format.Font.Size = Unit.FromPoint(8);
					row.Cells[i].Borders.Color = Colors.Black;
					row.Cells[i].VerticalAlignment = VerticalAlignment.Center;
				}
				row.Cells[i].Borders.Color = Colors.Black;
				row.Cells[i].VerticalAlignment = VerticalAlignment.Center;
			}

			//Notes setup
			Dictionary<Guid, string> notes = new Dictionary<Guid, string>();
			// Collects the notes by message GUID. A row whose GUID, date or other field fails to
			// convert is skipped silently by the empty catch.
			foreach (DataRow dr in dt2.Rows)
			{
				try
				{
					var messgageGuid = new Guid(dr["DataMessageGUID"].ToStringSafe());
					// Each note becomes "date-user:note", with the date in the current culture's
					// short date format, for example "3/4/2021-sam:checked door".
					var value = string.Format("{0}-{1}:{2}", dr["NoteDate"].ToDateTime().ToShortDateString(), dr["User"].ToStringSafe(), dr["Note"]);

					if (notes.ContainsKey(messgageGuid))
					{
						// Several notes for the same message are joined with two spaces, in the
						// order the rows arrive, so they all print in one cell.
						notes[messgageGuid] += "  " + value;
					}
					else
					{
						notes.Add(messgageGuid, value);
					}
				}
				catch { }
			}


			// One table row per reading. The value in each column is handled according to its
			// index, not its name.
			foreach (DataRow dr in dt.Rows)
			{
				row = table.AddRow();

				double temp = 0.0;

				int count = 0;
				for (int i = 0; i < dt.Columns.Count; i++)
				{
					cell = row.Cells[i];
					if (i == 0)
					{
						cell.AddParagraph(dr[i].ToString());
						cell.Format.Font.Size = Unit.FromPoint(8);
					}
					else if (i == 4)
					{
						// Only the text "1" counts as an alert, shown in bold red. Any other
						// value, including DBNull or "0", shows a green OK.
						if (dr[i].ToString() == "1")
						{
							cell.AddParagraph("Alert");
							cell.Format.Font.Color = Colors.Red;
						}
						else
						{
							cell.AddParagraph("OK");
							cell.Format.Font.Color = Colors.Green;
						}
						cell.Format.Font.Size = Unit.FromPoint(8);
						cell.Format.Font.Bold = true;
						cell.Format.Alignment = ParagraphAlignment.Center;
					}
					else if (i == 5)
					{
						// This Guid parse has no try block, so a reading whose column 5 is empty
						// or malformed throws out of BuildTable and stops the whole report.
						var messageGuid = new Guid(dr[i].ToStringSafe());
						if (notes.ContainsKey(messageGuid))
						{
							cell.AddParagraph(notes[messageGuid]);
							cell.Format.Font.Size = Unit.FromPoint(8);
						}
					}
					else if (i == 2 || i == 3)
					{
						row.Cells[i].Borders.Color = Colors.Black;
						row.Cells[i].VerticalAlignment = VerticalAlignment.Center;
					}
					else
					{
						// This branch handles column 1 and any index above 5. Numeric values print
						// with two decimals and a degree suffix; for example 21.5 prints as
						// "21.50°C".
						try
						{
							double val = Convert.ToDouble(dr[i]);
							temp += val;
							count++;
							Paragraph paragraph = cell.AddParagraph(val.ToString("#.00") + "°C");
							cell.Format.Font.Size = Unit.FromPoint(8);
							paragraph.Format.Font.Size = Unit.FromPoint(8);
							paragraph.Format.Alignment = ParagraphAlignment.Center;
						}
						catch
						{
							// A value that cannot be converted to a number, such as DBNull, is
							// printed as its raw string.
							string val = dr[i].ToString();
							count++;
							Paragraph paragraph = cell.AddParagraph(val);
							cell.Format.Font.Size = Unit.FromPoint(8);
							paragraph.Format.Font.Size = Unit.FromPoint(8);
							paragraph.Format.Alignment = ParagraphAlignment.Center;
						}
					}
					row.Cells[i].Borders.Color = Colors.Black;
					row.Cells[i].VerticalAlignment = VerticalAlignment.Center;
				}
			}

			document.LastSection.Add(table);
		}
		public static void DefineStyles(Document document)
		{
			// Get the predefined style Normal.
			Style style = document.Styles["Normal"];
			// Because all styles are derived from Normal, the next line changes the 
			// font of the whole document. Or, more exactly, it changes the font of
			// all styles and paragraphs that do not redefine the font.
			style.Font.Name = "Tahoma";
			style.Font.Size = Unit.FromPoint(12);

			// Heading1 to Heading9 are predefined styles with an outline level. An outline level
			// other than OutlineLevel.BodyText automatically creates the outline (or bookmarks) 
			// in PDF.

			style = document.Styles["Heading1"];
			style.Font.Size = Unit.FromPoint(16);
			style.Font.Bold = true;
			style.ParagraphFormat.PageBreakBefore = false;
			style.ParagraphFormat.SpaceAfter = Unit.FromPoint(6);

			style = document.Styles["Heading2"];
			style.Font.Size = Unit.FromPoint(12);
			style.Font.Bold = true;
			style.ParagraphFormat.PageBreakBefore = false;
			style.ParagraphFormat.SpaceBefore = Unit.FromPoint(6);
			style.ParagraphFormat.SpaceAfter = Unit.FromPoint(6);

			// The new Table style is based on Normal. Its font name is assigned twice, and the
			// second assignment, Times New Roman, is the one kept.
			style = document.Styles.AddStyle("Table", "Normal");
			style.Font.Name = "Verdana";
			style.Font.Name = "Times New Roman";
			style.Font.Size = Unit.FromPoint(12);
		}
	}
}

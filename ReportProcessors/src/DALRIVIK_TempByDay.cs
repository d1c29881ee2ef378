/*
 * Builds a CSV of daily readings: title and account lines from the first table, then one block per
 * sensor taken from the later tables in pairs. In each pair the odd-indexed table gives the
 * sensor's identity and the next table gives its dated readings. The text is written as UTF-8 to a
 * fixed file in the system temp folder and is also returned in memory as one TempFile.
 */
namespace ReportProcessors
{
    using Belvador;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Text;

    public class DALRIVIK_TempByDay : IReportProcessor
    {
        public List<TempFile> Process(ReportSchedule report, DataSet ds)
        {
            System.Text.StringBuilder CSVString = new System.Text.StringBuilder();

            CreateHeader(CSVString, ds.Tables[0], report.Name);

            // Pairs are (1,2), (3,4) and so on; with five tables both pairs are used, while with
            // four tables table 3 has no partner and is skipped.
            int i = 2;
            while (ds.Tables.Count > i)
            {
                CSVString.AppendLine();

                AddSensor(CSVString, ds.Tables[i - 1], ds.Tables[i]);
                i += 2;
            }

            List<TempFile> files = new List<TempFile>();

            string folderName = Path.GetTempPath();
            System.IO.Directory.CreateDirectory(folderName);

            byte[] bytesList = System.Text.Encoding.UTF8.GetBytes(CSVString.ToString());

            char[] character = System.Text.Encoding.UTF8.GetChars(bytesList, 0, bytesList.Length);

            // File.Create replaces any earlier myFile.csv, so each run leaves only its own report
            // there.
            using (FileStream fs = File.Create(folderName + "myFile.csv"))
            {
                for (int j = 0; j < bytesList.Length; j++)
                {
                    fs.WriteByte(bytesList[j]);
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // StreamWriter defaults to UTF-8 without a byte order mark, so the text passes
                // through unchanged.
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(character);
                writer.Flush();
                stream.Position = 0;

                files.Add(new TempFile(report.Name, ".csv", stream.ToArray()));
            }

            return files;
        }

        public void CreateHeader(StringBuilder CSVString, DataTable info, string name)
        {

            // With no rows in the info table, the CSV gets no title or account lines; a DBNull
            // Date or BeginDate makes the DateTime cast throw.
            if (info.Rows.Count > 0)
            {
                var runDate = (DateTime)info.Rows[0]["Date"];
                var reportDate = (DateTime)info.Rows[0]["BeginDate"];

                CSVString.AppendFormat("\"{0}\"\r\n", name);
                CSVString.AppendLine("Account,Network,Report Month,Run Date");
                CSVString.AppendFormat("\"{0}\",\"{1}\",{2},{3} {4}\r\n", info.Rows[0]["CompanyName"], info.Rows[0]["Network"], reportDate.ToShortDateString(), runDate.ToShortDateString(), runDate.ToShortTimeString());
            }
        }

        public void AddSensor(StringBuilder CSVString, DataTable sensorInfo, DataTable data)
        {

            // The blank line that Process adds still appears when sensorInfo is empty, but no
            // header or readings follow it.
            if (sensorInfo.Rows.Count > 0)
            {

                CSVString.AppendLine("Sensor ID,Sensor Name,Date,Reading");

                string id = sensorInfo.Rows[0]["SensorID"].ToString();
                string name = sensorInfo.Rows[0]["SensorName"].ToString();

                foreach (DataRow row in data.Rows)
                {
                    // Each reading row repeats the ID and name from the first sensorInfo row, with
                    // the name's quotes doubled after HTML decoding; column 5A supplies the
                    // reading.
                    CSVString.AppendFormat("{0},\"{1}\",{2},\"{3}\"\r\n", id, System.Net.WebUtility.HtmlDecode(name).Replace("\"", "\"\""), row["Date"], row["5A"]);
                }
            } 
        }
    }
}

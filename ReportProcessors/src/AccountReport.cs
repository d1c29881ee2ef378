/*
 * Turns the first table of a DataSet into a UTF-8 CSV that is returned as a single TempFile named
 * after the report. Every header and value is wrapped in double quotes, and each row gains a
 * trailing Sensor Code column built from that row's first value.
 */
namespace ReportProcessors
{
    using Belvador;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Net;
    using System.Text;

    internal class AccountReport : IReportProcessor
    {
        public List<TempFile> Process(ReportSchedule report, DataSet ds)
        {
            List<TempFile> files = new List<TempFile>();
            byte[] resultData = new byte[1];

            try
            {
                resultData = SensorInformation(ds);

                files.Add(new TempFile(report.Name, ".csv", resultData));

                return files;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new Exception that carries only the original
                // message.
                throw new Exception(ex.Message);
            }
        }

        private byte[] SensorInformation(DataSet ds)
        {

            DataTable dt = ds.Tables[0];

            StringBuilder CSVString = new StringBuilder();

            // Quotes inside a column name are doubled, so a name a"b is written as "a""b".
            string[] columnNames = dt.Columns.Cast<DataColumn>().Select(column => "\"" + column.ColumnName.Replace("\"", "\"\"") + "\"").ToArray();

            CSVString.Append(String.Join(",", columnNames));
            CSVString.AppendLine(",\"Sensor Code\"");

      
            foreach (DataRow row in dt.Rows)
            {
                // Values are HTML-decoded before quotes are doubled, so a quote produced by decoding
                // (for example from &quot;) is doubled too.
                string[] fields = row.ItemArray.Select(field => "\"" + System.Net.WebUtility.HtmlDecode(field.ToString()).Replace("\"", "\"\"") + "\"").ToArray();
                CSVString.Append(String.Join(",", fields));
                // The first column must convert to Int64; a DBNull or non-numeric first value
                // makes Convert.ToInt64 throw and aborts the whole report.
                CSVString.AppendLine(",\"IM" + BelvadorUtil.CheckDigit(Convert.ToInt64(row.ItemArray[0])) + "\"");

            }

            byte[] bytesList = System.Text.Encoding.UTF8.GetBytes(CSVString.ToString());

            return bytesList;

        }
    }
}

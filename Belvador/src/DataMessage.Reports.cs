using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Belvador
{
    public partial class DataMessage
    {
        /// <summary>
        /// The CSV header for the chosen columns, in the dictionary's order, each name quoted.
        /// </summary>
        public static string ToCSVHeaderString(Dictionary<string, string> columns)
        {
            return string.Join(",", columns.Keys.Select(c => "\"" + c.Replace("\"", "\"\"") + "\""));
        }

        /// <summary>
        /// One CSV line for the chosen columns. A column names a property of the message (first)
        /// or of its sensor; MessageDate is shown in the account's time zone with the given formats;
        /// an unknown name gives an empty field.
        /// </summary>
        public string ToCSVString(Sensor sensor, long timeZoneID, string dateFormat, string timeFormat, Dictionary<string, string> columns)
        {
            List<string> fields = new List<string>();
            foreach (string column in columns.Keys)
            {
                object value = null;
                if (column == "MessageDate")
                    value = MessageDate.ToLocalDateTimeFormatted(timeZoneID, dateFormat, timeFormat);
                else
                {
                    PropertyInfo prop = GetType().GetProperty(column);
                    if (prop != null) value = prop.GetValue(this, null);
                    else if (sensor != null && (prop = sensor.GetType().GetProperty(column)) != null) value = prop.GetValue(sensor, null);
                }
                fields.Add("\"" + (value ?? "").ToString().Replace("\"", "\"\"") + "\"");
            }
            return string.Join(",", fields);
        }
    }
}

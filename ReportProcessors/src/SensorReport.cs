/*
 * Builds a CSV export of data messages at one of three levels, Account, Network or Sensor, picked
 * by the text in the first cell of ds.Tables[0]. Each builder reads the same layout: row 0 of
 * ds.Tables[1] for the account ID and the sensor or network ID, row 0 of ds.Tables[2] for
 * per-column flags that select the CSV fields, and ds.Tables[3] for the messages. Each loads the
 * account and its date and time format preferences, writes a header line and then one line per
 * message. It returns the text as UTF-8 bytes, which Process wraps in a single TempFile.
 */
namespace ReportProcessors
{
	using System;
	using System.Text;
	using System.Data;
	using System.Collections.Generic;
	using Belvador;
	using EllaTix;
	using System.Linq;

	public class SensorReport : IReportProcessor
	{
		public List<TempFile> Process(ReportSchedule report, DataSet ds)
		{
			var files = new List<TempFile>();
			try
			{
				// If the level text matches none of the cases, the .csv file holds this
				// one-element array.
				byte[] bytes = new byte[1];
				string level = ds.Tables[0].Rows[0][ds.Tables[0].Columns[0].ColumnName].ToString();
				switch (level)
				{
					case "Account":
						bytes = AccountReport(ds);
						break;
					case "Network":
						bytes = NetworkReport(ds);
						break;
					case "Sensor":
						bytes = sensorReport(ds);
						break;
				}
				files.Add(new TempFile(report.Name, ".csv", bytes));
				return files;
			}
			catch (Exception ex)
			{
				// Failures reach callers as a plain Exception that carries only the original
				// message.
				throw new Exception(ex.Message);
			}
		}

		private byte[] sensorReport(DataSet ds)
		{
			try
			{
				var columns = new Dictionary<string, string>();
				var account = Account.Load(ds.Tables[1].Rows[0]["AccountID"].ToLong());
				var userPref = Preference.LoadPreferences(long.MinValue, account.AccountID, long.MinValue);
				DataTable dt = ds.Tables[2];
				// Only columns whose first-row value reads "true", in any letter case, are kept;
				// DataTable column names are unique, so Add never receives a duplicate key.
				foreach (DataColumn dc in dt.Columns)
				{
					if (dt.Rows[0][dc.ColumnName].ToString().ToLower() == "true")
					{
						columns.Add(dc.ColumnName, "true");
					}
				}
				var sensor = Sensor.Load(ds.Tables[1].Rows[0]["SensorID"].ToLong());
				var csvLine = new StringBuilder();
				var messages = BaseDBObject.Load<DataMessage>(ds.Tables[3]);
				csvLine.AppendLine(DataMessage.ToCSVHeaderString(columns));
				foreach (var message in messages)
				{
                    // Null entries from the message load are skipped and never written.
                    if (message == null) continue;
					csvLine.AppendFormat("{0}\r\n", message.ToCSVString(
                        sensor, account.TimeZoneID, userPref["Date Format"],
                        userPref["Time Format"], columns));
				}
				return Encoding.UTF8.GetBytes(csvLine.ToString());
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		private byte[] AccountReport(DataSet ds)
		{
			try
			{
				var columns = new Dictionary<string, string>();
				var account = Account.Load(ds.Tables[1].Rows[0]["AccountID"].ToLong());
				var userPref = Preference.LoadPreferences(long.MinValue, account.AccountID, long.MinValue);
				DataTable dt = ds.Tables[2];
				foreach (DataColumn dc in dt.Columns)
				{
					if (dt.Rows[0][dc.ColumnName].ToString().ToLower() == "true")
					{
						columns.Add(dc.ColumnName, "true");
					}
				}
				// Loaded once so each message can be matched to its sensor by SensorID.
				List<Sensor> sensors = Sensor.LoadByAccountID(account.AccountID);
				var csvLine = new StringBuilder();
				var messages = BaseDBObject.Load<DataMessage>(ds.Tables[3]);
				csvLine.AppendLine(DataMessage.ToCSVHeaderString(columns));
				// sensorID holds the previous message's sensor and starts at long.MinValue before
				// any row. When the sensor changes, a blank line is written first, so each run of
				// messages from one sensor forms a block: for sensors 5, 5, 7 the output is two
				// rows, a blank line, then one row. Messages are not sorted here, so the blocks
				// follow the row order of ds.Tables[3].
				long sensorID = long.MinValue;
				foreach (var message in messages)
				{
					var sensor = sensors.Where(s => s.SensorID == message.SensorID).FirstOrDefault();
					if (sensorID == long.MinValue)
					{
						sensorID = sensor.SensorID;
						csvLine.AppendFormat("{0}\r\n", message.ToCSVString(
                            sensor, account.TimeZoneID, userPref["Date Format"],
                            userPref["Time Format"], columns));
					}
					else if (sensorID != long.MinValue && sensor.SensorID == sensorID)
					{
						sensorID = sensor.SensorID;
						csvLine.AppendFormat("{0}\r\n", message.ToCSVString(
                            sensor, account.TimeZoneID, userPref["Date Format"],
                            userPref["Time Format"], columns));
					}
					else if (sensorID != long.MinValue && sensor.SensorID != sensorID)
					{
						sensorID = sensor.SensorID;
						csvLine.AppendLine();
						csvLine.AppendFormat("{0}\r\n", message.ToCSVString(
                            sensor, account.TimeZoneID, userPref["Date Format"],
                            userPref["Time Format"], columns));
					}
				}
				return Encoding.UTF8.GetBytes(csvLine.ToString());
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		private byte[] NetworkReport(DataSet ds)
		{
			try
			{
				var columns = new Dictionary<string, string>();
				var account = Account.Load(ds.Tables[1].Rows[0]["AccountID"].ToLong());
				var userPref = Preference.LoadPreferences(long.MinValue, account.AccountID, long.MinValue);
				DataTable dt = ds.Tables[2];
				foreach (DataColumn dc in dt.Columns)
				{
					if (dt.Rows[0][dc.ColumnName].ToString().ToLower() == "true")
					{
						columns.Add(dc.ColumnName, "true");
					}
				}
				// Unlike AccountReport, the sensor list comes from the CSNetID in ds.Tables[1] and
				// not from the account; the row and blank-line logic below is the same.
				List<Sensor> sensors = Sensor.LoadByCsNetID(ds.Tables[1].Rows[0]["CSNetID"].ToLong());
				var csvLine = new StringBuilder();
				var messages = BaseDBObject.Load<DataMessage>(ds.Tables[3]);
				csvLine.AppendLine(DataMessage.ToCSVHeaderString(columns));
				long sensorID = long.MinValue;
				foreach (var message in messages)
				{
					var sensor = sensors.Where(s => s.SensorID == message.SensorID).FirstOrDefault();
					if (sensorID == long.MinValue)
					{
						sensorID = sensor.SensorID;
						csvLine.AppendFormat("{0}\r\n", message.ToCSVString(
                            sensor, account.TimeZoneID, userPref["Date Format"],
                            userPref["Time Format"], columns));
					}
					else if (sensorID != long.MinValue && sensor.SensorID == sensorID)
					{
						sensorID = sensor.SensorID;
						csvLine.AppendFormat("{0}\r\n", message.ToCSVString(
                            sensor, account.TimeZoneID, userPref["Date Format"],
                            userPref["Time Format"], columns));
					}
					else if (sensorID != long.MinValue && sensor.SensorID != sensorID)
					{
						sensorID = sensor.SensorID;
						csvLine.AppendLine();
						csvLine.AppendFormat("{0}\r\n", message.ToCSVString(
                            sensor, account.TimeZoneID, userPref["Date Format"],
                            userPref["Time Format"], columns));
					}
				}
				return Encoding.UTF8.GetBytes(csvLine.ToString());
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}
	}
}

/*
 * Runs the scheduled report jobs. Run goes on only when this engine's own scheduled task is due.
 * It then picks the report schedules whose date window and schedule match the current date in each
 * account's time zone, and hands them to RunReports. For each report, RunReports saves a result
 * record and runs the report's SQL. It turns each result table into CSV, or passes the data to a
 * plugin class loaded by reflection. The files are then uploaded to storage and linked in the
 * email body, or attached to it, and the message goes to the distribution list. After the run,
 * stored files older than the configured number of days are deleted.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using EllaTix;
using Belvador;
using System.IO;

namespace Belvador.AutomatedTasks 
{
	public class ScheduledReportEngine
	{
		public void Run()
		{
			// ready stays true unless a due task is found whose class name ends with
			// "ScheduledReportEngine". Only the first such task is marked as ran, and the method
			// returns early when none is found.
			bool ready = true;
			foreach (var st in ScheduledTasks.LoadAll())
			{
				if (st.ClassName.EndsWith("ScheduledReportEngine") && st.Ready())
				{
					ready = false;
					st.MarkAsRan();
					break;
				}
			}
			if (ready) return;

			DateTime now = DateTime.UtcNow;

			List<ReportSchedule> readyReports = new List<ReportSchedule>();
			foreach (var rpt in ReportSchedule.LoadReady())
			{
				// Each check below uses the account's local date, not the UTC date. A schedule of
				// "15" fires on the 15th in the account's zone even while UTC is still on the
				// 14th.
				DateTime userNow = now.GetLocalTimeById(rpt.Account.TimeZoneID);

				// The window includes both ends: a report is kept when StartDate <= local date <=
				// EndDate.
				if (userNow.Date < rpt.StartDate || userNow.Date > rpt.EndDate)
					continue;

				switch (rpt.ScheduleType)
				{
					case eReportScheduleType.Monthly:
						// For Monthly, Schedule is compared with the day of the month. Schedule "15"
						// matches the 15th of each month.
						if (userNow.Date.Day.ToString() != rpt.Schedule)
							continue;
						break;
					case eReportScheduleType.Daily:
						// Daily runs every day.
						break;

					case eReportScheduleType.Weekly:
						// DayOfWeek counts Sunday as 0, so adding 1 maps Sunday to "1" through
						// Saturday to "7". A Schedule of "2" matches Monday.
						if (((int)userNow.Date.DayOfWeek + 1).ToString() != rpt.Schedule)
							continue;
						break;

					case eReportScheduleType.NoRepeat:
						break;

					case eReportScheduleType.EndOfMonth:
						// EndOfMonth reports are queued whatever the date and deactivated at once.
						// The change is persisted by rpt.Save in the finally block of RunReports.
						rpt.IsActive = false;
						break;

					default:
						// Any other schedule type is skipped.
						continue;
				}

				readyReports.Add(rpt);
			}

			RunReports(readyReports);

			try
			{
				// DeleteReportAfter is a number of days. With 30, stored report files created
				// before now minus 30 days are removed. Any exception in this block, from parsing
				// or deletion, is logged with the fixed message below and does not stop Run.
				if (ConfigData.AppSettings("DeleteReportAfter").ToInt() > 0)
				{
					DateTime lessThanThisDate = DateTime.UtcNow.AddDays(ConfigData.AppSettings("DeleteReportAfter").ToInt() * -1);
					DeleteReportsOldReports(lessThanThisDate);
				}
			}
			catch (Exception)
			{
				EllaTix.ExceptionLog.Log(new Exception("ScheduledReportEngine.Run() -> DeleteReportsOldReports() -> the datetime param is null"));
			}
		}

		/// <summary>
		/// Processes reports one at a time; a failure in one report is caught inside its own
		/// iteration. ResultType advances through StartRun, DataQueried and FileGenerated to
		/// Success. On failure it stays at the last stage reached, so the saved result shows where
		/// processing stopped.
		/// </summary>
		public static void RunReports(List<ReportSchedule> Reports)
		{
			foreach (var rpt in Reports)
			{
				DateTime runAt = DateTime.UtcNow;
				ReportScheduleResult result = new ReportScheduleResult();
				result.ReportScheduleID = rpt.ReportScheduleID;
				result.RunDate = runAt;
				result.ResultType = eReportScheduleResultType.Running;
				// Saving here gives a Running record before the query starts. Its
				// ReportScheduleResultID is what the storage records created below point to.
				result.Save();

				Account account = rpt.Account;
				using (MailMessage message = new MailMessage())
				{
					try
					{

						// When no Info template exists for the account, a built-in template is
						// used. Its {Content} placeholder is replaced with the body built below.
						EmailTemplate email = EmailTemplate.LoadBest(account, eEmailTemplateFlag.Info);
						if (email == null)
						{
							email = new EmailTemplate();
							email.Subject = WebUtility.HtmlDecode(rpt.Name);
							email.Template = @"<p>{Content}</p><p>Regards,<br />garvaBex Sensor Monitoring</p>";
						}

						StringBuilder message_bodyHead = new StringBuilder();

						// Decoding then encoding keeps names stored either raw or already encoded
						// from being double-encoded. "A &amp; B" and "A & B" both render as "A &
						// B".
						message_bodyHead.AppendFormat("ReportName: {0}<br/>", WebUtility.HtmlEncode(WebUtility.HtmlDecode(rpt.Name)));

						message_bodyHead.AppendFormat("Scheduled from: {0} to {1}<br/>", rpt.StartDate.ToShortDateString(), rpt.EndDate.ToShortDateString());

						message_bodyHead.AppendFormat("Frequency: {0} {1}<br/>", rpt.ScheduleType, (rpt.ScheduleType == eReportScheduleType.NoRepeat ? "" : rpt.Schedule));

						message.Subject = WebUtility.HtmlDecode(rpt.Name);
						message.IsBodyHtml = true;

						result.ResultType = eReportScheduleResultType.StartRun;

						IDbCommand cmd = Database.GetDBCommand(rpt.Report.SQL);
						// Both default parameters are added before the report's own parameters, so
						// every report SQL may reference @Default_OwnerAccountID and
						// @Default_ReportScheduleID.
						cmd.Parameters.Add(Database.GetParameter("@Default_OwnerAccountID", account.AccountID));
						cmd.Parameters.Add(Database.GetParameter("@Default_ReportScheduleID", rpt.ReportScheduleID));

						foreach (ReportParameter rptParams in rpt.Report.Parameters)
							cmd.Parameters.Add(Database.GetParameter(rptParams.ParamName, rptParams.GetValue(rpt)));

						// IDbCommand.CommandTimeout is in seconds.
						cmd.CommandTimeout = rpt.Report.MaxRunTime;

						DataSet ds = Database.ExecuteQuery(cmd);
						result.QueryRuntime = DateTime.UtcNow.Subtract(runAt);

						if (ds.Tables.Count == 0)
						{

							// The catch block matches this exact text to send the "no data"
							// notice, so both strings must stay identical.
							throw new Exception("There is no data for this report.");
						}

						result.ResultType = eReportScheduleResultType.DataQueried;

						// An empty ReportBuilder selects the built-in CSV output. Otherwise
						// ReportBuilder names a plugin as "file|class".
						if (string.IsNullOrWhiteSpace(rpt.Report.ReportBuilder))
						{

							// The preference dictionary must contain "Date Format" and "Time
							// Format". A missing key makes the indexer throw, which fails this
							// report.
							Dictionary<string, string> prefs = Preference.LoadPreferences(account.GetThemeID(), account.AccountID);
							string urlBase = AccountTheme.BaseURL(account);


							//Generate DOCS
							int tableInc = 0;
							foreach (DataTable dt in ds.Tables)
							{
								string CSVString = BuildCSVString(rpt, dt, account.TimeZoneID, prefs["Date Format"], prefs["Time Format"]);

								// Files are uploaded and linked only when a storage connection
								// string is configured and the report is not set to send as an
								// attachment; otherwise they are attached. Spaces are removed from
								// the name, and every table after the first gets a suffix. "Daily
								// Temps" with three tables gives DailyTemps.csv, DailyTemps_1.csv
								// and DailyTemps_2.csv.
								if (!string.IsNullOrWhiteSpace(ConfigData.Find("StorageConnectionString").Value) && !rpt.SendAsAttachment)
								{
									ScheduledReportsToStorage scheduledReportsToStorage = DataTableToFile(CSVString, result.ReportScheduleResultID, WebUtility.HtmlDecode(rpt.Name).Replace(" ", "") + (tableInc > 0 ? "_" + tableInc.ToString() : "") + ".csv");
									
									
									string URL = $"{urlBase}/reportfile/{scheduledReportsToStorage.GUID}/{scheduledReportsToStorage.ScheduledReportsToStorageID}";

									// Link texts follow the same numbering: "Download Report",
									// then "Download Report 1", "Download Report 2".
									message_bodyHead.AppendFormat($"<br />link: <a href=\"{URL}\">Download Report" + (tableInc > 0 ? " " + tableInc.ToString() : "") + "</a>");
								}
								else
								{
									message.Attachments.Add(DataTableToCsvAttachment(CSVString, WebUtility.HtmlDecode(rpt.Name).Replace(" ", "") + (tableInc > 0 ? "_" + tableInc.ToString() : "") + ".csv"));
								}

								tableInc++;
							}
						}
						else
						{
							//call plugin
							List<TempFile> Files = RunReportProcessor(rpt, message, ds);

							if (!string.IsNullOrWhiteSpace(ConfigData.Find("StorageConnectionString").Value) && !rpt.SendAsAttachment)
							{
								int i = 0;
								string urlBase = AccountTheme.BaseURL(account);
								foreach (var file in Files)
								{
									// The ".csv" passed here is replaced inside DataTableToFile by
									// the plugin file's own extension.
									ScheduledReportsToStorage scheduledReportsToStorage = DataTableToFile(file, result.ReportScheduleResultID, WebUtility.HtmlDecode(rpt.Name).Replace(" ", "") + (i > 0 ? "_" + i.ToString() : "") + ".csv");
									string URL = $"{urlBase}/reportfile/{scheduledReportsToStorage.GUID}/{scheduledReportsToStorage.ScheduledReportsToStorageID}";

									message_bodyHead.AppendFormat($"<br />link: <a href=\"{URL}\">Download Report" + (i > 0 ? " " + i.ToString() : "") + "</a>");
									i++;
								}
							}
							else
							{
								foreach (var file in Files)
								{
									message.Attachments.Add(file.ToAttachmentFile());
								}
							}
						}


						// The body is built only after every link has been appended to
						// message_bodyHead.
						message.Body = email.Template.Replace("{Content}", message_bodyHead.ToString());

						result.ProcessingRuntime = DateTime.UtcNow.Subtract(runAt);
						result.ResultType = eReportScheduleResultType.FileGenerated;

						foreach (var dList in rpt.DistributionList)
						{
							Customer cust = Customer.Load(dList.CustomerID);
							if (cust.IsActive && !cust.IsDeleted)
							{
								message.To.Add(new MailAddress(cust.NotificationEmail));
								result.Recipients += cust.NotificationEmail + ",";
							}
						}
						BelvadorUtil.SendMail(message, account);



						result.Result = "Success";
						result.ResultType = eReportScheduleResultType.Success;
					}
					catch (Exception ex)
					{
						// The exception message becomes the stored result. Only the no-data case
						// below sends a notice; other failures are only logged.
						result.Result = ex.Message;
						EllaTix.ExceptionLog.Log(ex);


						if (ex.Message == "There is no data for this report.")
						{
							EmailTemplate email = EmailTemplate.LoadBest(account, eEmailTemplateFlag.Info);
							if (email == null)
							{
								email = new EmailTemplate();
								email.Subject = rpt.Name;
								email.Template = @"<p>{Content}</p><p>Regards,<br />garvaBex Sensor Monitoring</p>";
							}

							StringBuilder bodyHead = new StringBuilder();

							bodyHead.AppendFormat("ReportName: {0}<br/>", WebUtility.HtmlEncode(WebUtility.HtmlDecode(rpt.Name)));
							bodyHead.AppendFormat("Scheduled from: {0} to {1}<br/>", rpt.StartDate.ToShortDateString(), rpt.EndDate.ToShortDateString());

							bodyHead.AppendFormat("Frequency: {0} {1}<br/>", rpt.ScheduleType, (rpt.ScheduleType == eReportScheduleType.NoRepeat ? "" : rpt.Schedule));

							bodyHead.AppendFormat("Report Error: Report was unable to be sent at this time.");

							message.Body = email.Template.Replace("{Content}", bodyHead.ToString());
							message.Subject = WebUtility.HtmlDecode(rpt.Name);
							message.IsBodyHtml = true;
							foreach (var dList in rpt.DistributionList)
							{
								Customer cust = Customer.Load(dList.CustomerID);
								if (cust.IsActive && !cust.IsDeleted)
								{
									message.To.Add(new MailAddress(cust.NotificationEmail));
									result.Recipients += cust.NotificationEmail + ",";
								}
							}
							// A failed notice is logged, so the remaining reports still run.
							try
							{
								BelvadorUtil.SendMail(message, account);
							}
							catch (Exception mailEx)
							{
								EllaTix.ExceptionLog.Log(mailEx);
							}
						}
					}
					finally
					{
						// Runs on success and failure alike, so every attempt leaves a saved
						// result. The schedule records the run's start time and its latest result
						// ID.
						result.Save();
						rpt.LastRunDate = runAt;
						rpt.LastReportScheduleResultID = result.ReportScheduleResultID;
						rpt.Save();
					}
				}
			}
		}

		/// <summary>
		/// Builds a CSV with a "Report:" line, a blank line, then one "name: value" line per
		/// parameter. After another blank line come the quoted column header and one line per row.
		/// Embedded quotes are doubled, so a"b becomes "a""b". Rows with DBNull values produce "".
		/// </summary>
		private static string BuildCSVString(ReportSchedule rpt, DataTable dt, long timeZoneID, string dateFormat, string timeFormat)
		{

			StringBuilder output = new StringBuilder();


			output.AppendFormat("Report: {0}", rpt.Name);
			output.AppendLine();
			output.AppendLine();


			foreach (ReportParameter param in rpt.Report.Parameters)
			{
				switch (param.Type.ValueType.ToLower())
				{
					case "datetime":
						// A "datetime" parameter's value must be a DateTime for this cast. It is
						// shown in the account's time zone using the preferred formats.
						output.AppendFormat("{0}: {1} \r\n", param.ParamName, ((DateTime)param.GetValue(rpt)).ToLocalDateTimeFormatted(timeZoneID, dateFormat, timeFormat));
						break;
					default:
						output.AppendFormat("{0}: {1} \r\n", param.ParamName, param.GetValue(rpt));
						break;
				}
			}

			//All Rpts

			output.AppendLine();
			var columnNames = dt.Columns.Cast<DataColumn>().Select(column => "\"" + column.ColumnName.Replace("\"", "\"\"") + "\"").ToArray();
			output.AppendLine(string.Join(",", columnNames));

			// A "Ticks" date or time preference is not a usable format string, so dates fall back
			// to MM/dd/yyyy and times to h:mm tt.
			dateFormat = dateFormat != "Ticks" ? dateFormat : "MM/dd/yyyy";
			timeFormat = timeFormat != "Ticks" ? timeFormat : "h:mm tt";

			foreach (DataRow row in dt.Rows)
			{
				// Each DateTime field is formatted with the date and time patterns joined by a
				// space. With the Ticks fallbacks that gives, e.g., "03/07/2024 2:05 PM".
				var fields = row.ItemArray.Select(field =>
				  "\"" + (field is System.DateTime ? Extensions.ToDateTime(field).ToString(dateFormat + " " + timeFormat) : field)
				  .ToString().Replace("\"", "\"\"") + "\"");
				output.AppendLine(string.Join(",", fields));
			}
			return output.ToString();
		}

		//Used when you need a *.csv Attachment
		private static Attachment DataTableToCsvAttachment(string CSVString, string name)
		{
			// The string content becomes the attachment and name becomes its file name.
			var attachment = Attachment.CreateAttachmentFromString(CSVString, name);
			return attachment;
		}

		//Pass datatable, recieve report in a memory stream
		private static MemoryStream DataTableToCSVString(string CSVString, DataTable dt, string name)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				StreamWriter sw = new StreamWriter(ms, System.Text.Encoding.UTF8);
				sw.Write(CSVString);
				sw.Flush();
				return ms;
			}
		}

		/// <summary>
		/// Saves the storage record first, so its GUID and ID exist for the download link, then
		/// uploads the plugin file's bytes. The stored name is the text before the first dot plus
		/// the file's Extenstion, so "Q1.Sales.csv" keeps only "Q1".
		/// </summary>
		private static ScheduledReportsToStorage DataTableToFile(TempFile file, long reportScheduleResultID, string name)
		{
			

			Guid g = Guid.NewGuid();
			string[] nameParts = name.Split('.');

			ScheduledReportsToStorage scheduledReportsToStorage = new ScheduledReportsToStorage();
			scheduledReportsToStorage.GUID = g.ToString();
			scheduledReportsToStorage.ReportFileName = nameParts[0] + file.Extenstion;
			scheduledReportsToStorage.ReportScheduleResultID = reportScheduleResultID;
			scheduledReportsToStorage.DateFileCreated = DateTime.UtcNow;
			scheduledReportsToStorage.Save();

			// The folder is "reportfile/" plus the GUID. DeleteReportsOldReports rebuilds the same
			// path with the file name, so both must stay consistent.
			var az = "reportfile/" + g.ToString();
			using (MemoryStream memoryStream = new MemoryStream(file.DocData))
			{
				memoryStream.Position = 0;
				AzureTempFile.UploadFile(memoryStream.ToArray(), scheduledReportsToStorage.ReportFileName, az);
				return scheduledReportsToStorage;
			}
		}

		/// <summary>
		/// Same as the TempFile overload, but it writes the CSV text as UTF-8. The uploaded bytes
		/// begin with the UTF-8 byte order mark that StreamWriter emits for Encoding.UTF8.
		/// </summary>
		private static ScheduledReportsToStorage DataTableToFile(string cSVString, long reportScheduleResultID, string name)
		{
			Guid g = Guid.NewGuid();

			ScheduledReportsToStorage scheduledReportsToStorage = new ScheduledReportsToStorage();
			scheduledReportsToStorage.GUID = g.ToString();
			scheduledReportsToStorage.ReportFileName = name;
			scheduledReportsToStorage.ReportScheduleResultID = reportScheduleResultID;
			scheduledReportsToStorage.DateFileCreated = DateTime.UtcNow;
			scheduledReportsToStorage.Save();

			var az = "reportfile/" + g.ToString();

			using (MemoryStream memoryStream = new MemoryStream())
			{
				StreamWriter sw = new StreamWriter(memoryStream, System.Text.Encoding.UTF8);
				sw.Write(cSVString);
				sw.Flush();
				memoryStream.Position = 0;
				AzureTempFile.UploadFile(memoryStream.ToArray(), name, az);
				return scheduledReportsToStorage;
			}
		}


		/// <summary>
		/// ReportBuilder must hold "file|class". The assembly file is looked up first in
		/// ReportProcessingPluginPath, then in ServiceSupportFiles beside the running assembly, and
		/// loaded from its bytes. Each type whose name matches the class part, ignoring case, is
		/// created with its parameterless constructor and its Process(ReportSchedule, DataSet) is
		/// invoked. The result is read as a List&lt;TempFile&gt;, and the last match wins. Returns
		/// null when the file or class is not found. Any exception is rethrown wrapped with the
		/// ReportBuilder text.
		/// </summary>
		private static List<TempFile> RunReportProcessor(ReportSchedule Report, MailMessage message, DataSet ds)
		{
			try
			{
				// The resolver lets the plugin's own dependencies load from the same folders. It
				// is removed in finally, so it is active only during this call.
				AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Plugin_AssemblyResolve);
				string[] processor = Report.Report.ReportBuilder.Split('|');
				List<TempFile> msvList = null;

				bool ReportProcessorsIsFound = false;


				var rptProcessorsFileString = System.IO.Path.Combine(ConfigData.AppSettings("ReportProcessingPluginPath"), processor[0]);



				if (System.IO.File.Exists(rptProcessorsFileString))
				{
					ReportProcessorsIsFound = true;

				}
				else
				{
					System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();

					string envPath = System.IO.Path.GetDirectoryName(new Uri(thisExe.CodeBase).LocalPath) + System.IO.Path.DirectorySeparatorChar;

					rptProcessorsFileString = System.IO.Path.Combine(envPath + "ServiceSupportFiles", processor[0]);
					if (System.IO.File.Exists(rptProcessorsFileString))
					{
						ReportProcessorsIsFound = true;
					}
				}


				if (ReportProcessorsIsFound)
				{

					Assembly pluginAssembly = System.Reflection.Assembly.Load(System.IO.File.ReadAllBytes(rptProcessorsFileString));

					foreach (System.Type classType in pluginAssembly.GetTypes())
					{

						if (classType.Name.ToLower() == processor[1].ToLower())
						{
							object rptProcessor = Activator.CreateInstance(classType);

							msvList = classType.InvokeMember("Process",
							BindingFlags.Default | BindingFlags.InvokeMethod,
								  null, rptProcessor, new object[] { Report, ds }) as List<TempFile>;
						}
					}

				}


				return msvList;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("ReportBuilder class: {0} was not found", Report.Report.ReportBuilder), ex);
			}
			finally
			{
				AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(Plugin_AssemblyResolve);
			}
		}

		private static void DeleteReportsOldReports(DateTime lessThanThisDate)
		{
			// Only the stored files are removed here; the ScheduledReportsToStorage records are
			// left as they are.
			List<ScheduledReportsToStorage> toDelete = ScheduledReportsToStorage.SafeToDeleteList(lessThanThisDate);

			foreach (ScheduledReportsToStorage scheduledReportsToStorage in toDelete)
			{
				AzureTempFile.DeleteFile("/reportfile/" + scheduledReportsToStorage.GUID + "/" + scheduledReportsToStorage.ReportFileName);
			}
		}

		/// <summary>
		/// Resolves a requested assembly by its simple name from the same two folders the plugin
		/// came from. It throws when neither folder has the file.
		/// </summary>
		private static System.Reflection.Assembly Plugin_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			string dll = args.Name;
			if (dll.IndexOf(',') > 0) dll = dll.Substring(0, dll.IndexOf(','));
			if (!dll.EndsWith(".dll")) dll += ".dll";



			bool ReportProcessorsIsFound = false;


			var rptProcessorsFileString = System.IO.Path.Combine(ConfigData.AppSettings("ReportProcessingPluginPath"), dll);



			if (System.IO.File.Exists(rptProcessorsFileString))
			{
				ReportProcessorsIsFound = true;

			}
			else
			{
				System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();

				string envPath = System.IO.Path.GetDirectoryName(new Uri(thisExe.CodeBase).LocalPath) + System.IO.Path.DirectorySeparatorChar;

				rptProcessorsFileString = System.IO.Path.Combine(envPath + "ServiceSupportFiles", dll);
				if (System.IO.File.Exists(rptProcessorsFileString))
				{
					ReportProcessorsIsFound = true;
				}
			}


			if (ReportProcessorsIsFound)
				return System.Reflection.Assembly.Load(System.IO.File.ReadAllBytes(rptProcessorsFileString));
			else
				throw new Exception();
		}
	}
}

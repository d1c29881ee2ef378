/*
 * Tests the report plug-ins and the scheduled report engine against in-memory data and a fresh
 * test database. Plug-ins are created by class name from the assembly that holds
 * ReportProcessors.MonthByHour. They are fed DataSets built by ReportData, and their output is
 * checked as PDF words or as CSV lines. Engine tests call NewAccount to reset the database and
 * create an account, a theme with date and time preferences, and a customer. NewSchedule then
 * distributes each schedule to that customer. Mail is caught on loopback port 2525, either by
 * SmtpSink or by netDumbster's SimpleSmtpServer, so only one of them can listen at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Belvador;
using Belvador.AutomatedTasks;
using EllaTix;
using MimeKit;
using netDumbster.smtp;
using UglyToad.PdfPig;
using Xunit;

namespace Tests
{
    public class ReportsTests
    {
        /// <summary>
        /// Looks up "ReportProcessors." plus the given name in the plug-in assembly and creates it
        /// with its parameterless constructor. An unknown name makes GetType return null, and
        /// Activator.CreateInstance then throws.
        /// </summary>
        static IReportProcessor Processor(string className)
        {
            return (IReportProcessor)Activator.CreateInstance(typeof(ReportProcessors.MonthByHour).Assembly.GetType("ReportProcessors." + className));
        }

        /// <summary>
        /// Joins the text of every word on every page with single spaces. Assertions check
        /// substrings of this string, so an expected value only has to appear as consecutive
        /// characters somewhere in the page text.
        /// </summary>
        static string Words(byte[] pdf)
        {
            using (PdfDocument doc = PdfDocument.Open(pdf))
                return string.Join(" ", doc.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
        }

        /// <summary>
        /// Each row gives a processor class, a ReportData method name and a token expected in the
        /// PDF. For example, "-18.8" is the Avg of Freezer 1 on 12/01 in Summary, and "-19.5" is
        /// that sensor's 00-04 value on 12/02.
        /// </summary>
        [Theory]
        [InlineData("DailySensorSummary", "Summary", "-18.8")]
        [InlineData("DayByFourHour", "Summary", "-19.5")]
        [InlineData("DnDSummaryReport", "DnD", "Door")]
        [InlineData("DrabevexDailyUptime", "Uptime", "(1003)")]
        [InlineData("MonthByHour", "MonthByHour", "Boiler")]
        [InlineData("MonthToDateSummary", "MonthToDate", "Drinks")]
        public void PdfProcessorsDrawTheirDataOnAPage(string processor, string data, string text)
        {
            // Each case starts from a newly created database.
            TestDatabase.Fresh(DataBaseScript.CreateScript);
            // DayByFourHour draws the logo that ships in ReportImages of the plug-in folder as built.
            ConfigData.SetAppSettings("ReportProcessingPluginPath", Path.GetDirectoryName(new Uri(typeof(ReportProcessors.MonthByHour).Assembly.CodeBase).LocalPath));

            // The schedule carries only a name, and the DataSet comes from ReportData.Get by
            // method name.
            List<TempFile> files = Processor(processor).Process(new ReportSchedule { Name = "Test Report" }, ReportData.Get(data));

            // Single() also asserts that exactly one file was produced.
            Assert.Equal(".pdf", files.Single().Extenstion);
            Assert.Contains(text, Words(files[0].DocData));
        }

        /// <summary>
        /// Runs MonthToDateSummary first and then checks that the DnD report's first page is taller
        /// than it is wide. Pages in PdfPig are numbered from 1.
        /// </summary>
        [Fact]
        public void ALandscapeReportLeavesLaterReportsOnTheirOwnPage()
        {
            Processor("MonthToDateSummary").Process(new ReportSchedule { Name = "Month" }, ReportData.MonthToDate());
            byte[] pdf = Processor("DnDSummaryReport").Process(new ReportSchedule { Name = "DnD" }, ReportData.DnD())[0].DocData;

            using (PdfDocument doc = PdfDocument.Open(pdf))
                Assert.True(doc.GetPage(1).Height > doc.GetPage(1).Width);
        }

        /// <summary>
        /// Doubled quotes in the expected lines are CSV escaping of the HTML-encoded quote in the
        /// sensor names. The test data holds "12&amp;quot; Café Freezer", and the expected line has
        /// it decoded and escaped.
        /// </summary>
        [Theory]
        [InlineData("AccountReport", "Account", "\"7992739871\",\"12\"\" Café Freezer\",\"IM3\"")]
        [InlineData("DALRIVIK_TempByDay", "TempByDay", "11,\"12\"\" Café Freezer\",12/01/2026,\"-18.5\"")]
        public void CsvProcessorsWriteTheirRows(string processor, string data, string line)
        {
            TempFile file = Processor(processor).Process(new ReportSchedule { Name = "Test Report" }, ReportData.Get(data)).Single();

            Assert.Equal(".csv", file.Extenstion);
            // Line endings are normalised and the text is split into lines, so the expected string
            // must equal one whole line, not just part of one.
            Assert.Contains(line, Encoding.UTF8.GetString(file.DocData).Replace("\r\n", "\n").Split('\n'));
        }

        /// <summary>
        /// Only the first sensor is listed in table 1, yet both sensors' messages are expected.
        /// Each sensor's block is separated by an empty line, and no empty line follows the last
        /// block.
        /// </summary>
        [Fact]
        public void SensorReportWritesTheChosenColumnsOfEachSensorsMessages()
        {
            Account account = ReportEngineTests.NewAccount(out _);
            long[] sensors = new long[2];
            for (int i = 0; i < 2; i++)
            {
                Sensor sensor = new Sensor { AccountID = account.AccountID };
                sensor.Save();
                sensors[i] = sensor.SensorID;
                new DataMessage { SensorID = sensor.SensorID, MessageDate = new DateTime(2026, 12, 1, 8, 0, 0), Data = (20.5 + i).ToString() }.Save();
            }
            // Builds the four tables the processor reads in order: a level, the account/sensor
            // selection, one row of column flags, and the message rows.
            DataSet ds = new DataSet();
            ds.Tables.Add(new DataTable());
            ds.Tables[0].Columns.Add("Level");
            ds.Tables[0].Rows.Add("Account");
            ds.Tables.Add(new DataTable());
            foreach (string c in new[] { "AccountID", "SensorID", "CSNetID" }) ds.Tables[1].Columns.Add(c);
            ds.Tables[1].Rows.Add(account.AccountID, sensors[0], 1);
            ds.Tables.Add(new DataTable());
            foreach (string c in new[] { "SensorID", "MessageDate", "Data", "Voltage" }) ds.Tables[2].Columns.Add(c);
            // Voltage is flagged "false", so only SensorID, MessageDate and Data appear in the
            // header. "True" with a capital T is treated the same as "true".
            ds.Tables[2].Rows.Add("true", "True", "true", "false");
            // Copy() is needed because a DataTable that already belongs to one DataSet cannot be
            // added to another.
            ds.Tables.Add(Database.ExecuteQuery("SELECT * FROM DataMessage ORDER BY SensorID").Tables[0].Copy());

            TempFile file = Processor("SensorReport").Process(new ReportSchedule { Name = "Sensors" }, ds).Single();

            // The date text matches the MM/dd/yyyy and h:mm tt defaults that NewAccount stores.
            // The values come from 20.5 + i, giving 20.5 and 21.5.
            Assert.Equal(string.Format("\"SensorID\",\"MessageDate\",\"Data\"\n\"{0}\",\"12/01/2026 8:00 AM\",\"20.5\"\n\n\"{1}\",\"12/01/2026 8:00 AM\",\"21.5\"\n", sensors[0], sensors[1]),
                Encoding.ASCII.GetString(file.DocData).Replace("\r\n", "\n"));
        }
    }

    /// <summary>
    /// Takes one mail on 127.0.0.1:2525 and hands it back parsed. netDumbster drops a connection whose
    /// mail has an attachment under Mono (it reads .NET Framework internals of MailMessage), so
    /// attached reports are received here.
    /// </summary>
    static class SmtpSink
    {
        /// <summary>
        /// Starts listening before send runs, so the client's connection is not refused. Only the
        /// first connection is accepted, and the method returns after that one mail.
        /// </summary>
        public static MimeMessage Receive(Action send)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 2525);
            // ReuseAddress lets the port be bound again straight after an earlier listener on 2525
            // has closed.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            try
            {
                Task<MimeMessage> received = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        StringBuilder data = new StringBuilder();
                        // Speaks just enough SMTP: a 220 greeting, then 250 for each command. DATA
                        // gets 354 and its lines are collected up to the lone ".". After that, the
                        // loop falls through and writes 250, which acknowledges the message. QUIT
                        // gets 221 and ends the session.
                        writer.WriteLine("220 localhost");
                        for (string line; (line = reader.ReadLine()) != null;)
                        {
                            if (line.StartsWith("DATA")) { writer.WriteLine("354 go on"); while ((line = reader.ReadLine()) != ".") data.Append(line).Append("\r\n"); }
                            if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                            writer.WriteLine("250 OK");
                        }
                        // The collected DATA lines, each ended with CRLF, are parsed as one MIME
                        // message.
                        return MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(data.ToString())));
                    }
                });
                // send runs on the calling thread while the accept task serves the connection in
                // the background.
                send();
                // Allows ten seconds for a complete session. The finally block stops the listener
                // in every case, freeing the port for the next test.
                Assert.True(received.Wait(10000), "no mail");
                return received.Result;
            }
            finally { listener.Stop(); }
        }
    }

    /// <summary>DataSets in the shapes the report plug-ins read.</summary>
    static class ReportData
    {
        /// <summary>
        /// Finds a public static method of ReportData by name and calls it. An unknown name makes
        /// GetMethod return null, and the Invoke call then throws.
        /// </summary>
        public static DataSet Get(string name)
        {
            return (DataSet)typeof(ReportData).GetMethod(name).Invoke(null, null);
        }

        /// <summary>
        /// Columns are added without a type, so they default to string, and numbers such as -18.5
        /// are stored as text. A row with more values than columns makes Rows.Add throw.
        /// </summary>
        static DataTable Table(string[] columns, params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string c in columns) dt.Columns.Add(c);
            foreach (object[] r in rows) dt.Rows.Add(r);
            return dt;
        }

        static DataSet Set(params DataTable[] tables)
        {
            DataSet ds = new DataSet();
            foreach (DataTable t in tables) ds.Tables.Add(t);
            return ds;
        }

        public static DataSet Account()
        {
            // The name carries an HTML-encoded quote and a non-ASCII letter, which the CSV test
            // expects decoded and escaped.
            return Set(Table(new[] { "SensorID", "Name" }, new object[] { 7992739871, "12&quot; Café Freezer" }));
        }

        public static DataSet TempByDay()
        {
            DataTable info = Table(new[] { "CompanyName", "Network" }, new object[] { "North Store", "Kitchen" });
            // These two DateTime columns are typed, unlike the string columns from Table. Because
            // they are added after the row exists, their values are set on that row.
            info.Columns.Add("Date", typeof(DateTime)); info.Columns.Add("BeginDate", typeof(DateTime));
            info.Rows[0]["Date"] = new DateTime(2026, 12, 13, 8, 0, 0); info.Rows[0]["BeginDate"] = new DateTime(2026, 12, 1);
            // Three tables: the company and network header, the sensor list, and one row per date.
            // In the per-date table, column "5A" holds the readings.
            return Set(info,
                Table(new[] { "SensorID", "SensorName" }, new object[] { 11, "12&quot; Café Freezer" }),
                Table(new[] { "Date", "5A" }, new object[] { "12/01/2026", -18.5 }, new object[] { "12/02/2026", -18.1 }));
        }

        public static DataSet Summary()
        {
            // Three tables: a header, the per-sensor daily rows with their four-hour columns, and
            // one reading with its limit.
            return Set(
                Table(new[] { "SensorName", "Account" }, new object[] { "Freezer 1", "North Store" }),
                Table(new[] { "sensorID", "Hidden", "SensorName", "Date", "Min", "Max", "Avg", "00-04", "04-08", "08-12" },
                    new object[] { 11, 0, "Freezer 1", "12/01/2026", -20.5, -17.25, -18.8, -19.0, -18.5, -18.0 },
                    new object[] { 11, 0, "Freezer 1", "12/02/2026", -21.0, -16.0, -18.1, -19.5, -18.0, -17.0 },
                    new object[] { 12, 0, "Cooler 2", "12/01/2026", 2.5, 4.75, 3.6, 3.0, 3.5, 4.0 }),
                Table(new[] { "ID", "Sensor", "Date", "Reading", "Limit" },
                    new object[] { 1, "Cooler 2", "12/01/2026 03:00", 6.5, 5.0 }));
        }

        public static DataSet DnD()
        {
            // This fixed value links the first reading's Notes to the note row's DataMessageGUID.
            // The second reading gets a random GUID that matches no note. "Door" in the PDF test
            // comes from the linked note.
            string note = "11111111-2222-3333-4444-555555555555";
            return Set(
                Table(new[] { "sensorID", "SensorName", "Network", "First Reading", "Last Reading", "Minimum Threshold", "Maximum Threshold", "LowTemp", "HighTemp", "AvgTemp" },
                    new object[] { 501, "Walk-in &amp; Freezer", "Kitchen", "12/01/2026 00:05", "12/01/2026 23:55", -25.0, -15.0, -21.5, -14.0, -18.25 }),
                Table(new[] { "Time", "Temp", "H1", "H2", "Status", "Notes" },
                    new object[] { "12/01/2026 00:05", -20.0, "", "", "0", note },
                    new object[] { "12/01/2026 12:00", -14.0, "", "", "1", Guid.NewGuid().ToString() }),
                Table(new[] { "DataMessageGUID", "NoteDate", "User", "Note" },
                    new object[] { note, "12/01/2026", "Ann", "Door left open" }));
        }

        /// <summary>25 hourly rows per device block; the last block has no partner.</summary>
        public static DataSet Uptime()
        {
            // Three sensors times 25 hours gives 75 rows, running from 12/01 00:00 to 12/02 00:00.
            DataTable dt = new DataTable();
            dt.Columns.Add("SensorName"); dt.Columns.Add("Date", typeof(DateTime)); dt.Columns.Add("Value", typeof(double));
            dt.Columns.Add("HighValue", typeof(int)); dt.Columns.Add("LowValue", typeof(int));
            foreach (string s in new[] { "Press 1 - 1001 - Dry Contact", "Press 1 - 1002 - Speed", "Press 2 - 1003 - Dry Contact" })
                for (int h = 0; h < 25; h++)
                    dt.Rows.Add(s, new DateTime(2026, 12, 1).AddHours(h), s.Contains("Dry") ? (h % 6 == 5 ? 0 : 1) : 20 + h, 100, 0);
            return Set(dt);
        }

        public static DataSet MonthByHour()
        {
            // One row per day with 24 hourly columns. Each value is 20 + (d + h) % 5, so it lies
            // between 20 and 24. For example, day 1 hour 0 gives 21.
            DataTable grid = new DataTable();
            grid.Columns.Add("Day");
            for (int h = 0; h < 24; h++) grid.Columns.Add(h.ToString());
            for (int d = 1; d <= 31; d++)
            {
                // Holds the day label plus 24 hourly values.
                object[] r = new object[25];
                r[0] = d.ToString();
                for (int h = 0; h < 24; h++) r[h + 1] = 20 + (d + h) % 5;
                grid.Rows.Add(r);
            }
            return Set(Table(new[] { "Network", "SensorName", "Year", "Month", "Date" }, new object[] { "Plant &amp; Office", "Boiler Room", 2026, 12, "12/13/2026 08:00" }), grid);
        }

        public static DataSet MonthToDate()
        {
            // One row each for Min, Max and Avg, with a column for each of days 1 to 13. Each
            // value is a base plus the day, so Max on day 13 is 9 + 13 = 22 and Min on day 1 is 2.
            DataTable values = new DataTable();
            values.Columns.Add("Reading");
            for (int d = 1; d <= 13; d++) values.Columns.Add(d.ToString());
            foreach (string label in new[] { "Min", "Max", "Avg" })
            {
                object[] r = new object[14];
                r[0] = label;
                for (int d = 1; d <= 13; d++) r[d] = (label == "Min" ? 1.0 : label == "Max" ? 9.0 : 5.0) + d;
                values.Rows.Add(r);
            }
            return Set(Table(new[] { "Network", "BeginDate", "Date" }, new object[] { "Plant", "12/01/2026", "12/13/2026 08:00" }),
                Table(new[] { "SensorName" }, new object[] { "Cooler &amp; Drinks" }), values);
        }
    }

    public class ReportEngineTests
    {
        /// <summary>
        /// Resets the database before building the account. The account is saved twice because the
        /// theme needs the account's ID before the account can point back at the theme. Preference
        /// type 1 holds the date pattern and type 2 the time pattern, and both can be overridden.
        /// The customer's ID is returned through the out parameter.
        /// </summary>
        internal static Account NewAccount(out long customerID)
        {
            TestDatabase.Fresh(DataBaseScript.CreateScript);
            Account account = new Account { CompanyName = "North Store" };
            account.Save();
            AccountTheme theme = new AccountTheme { AccountID = account.AccountID, Domain = "reports.example.test" };
            theme.Save();
            account.AccountThemeID = theme.AccountThemeID;
            account.Save();
            new AccountThemePreferenceTypeLink { AccountThemeID = theme.AccountThemeID, PreferenceTypeID = 1, DefaultValue = "MM/dd/yyyy", AccountCanOverride = true, CustomerCanOverride = true }.Save();
            new AccountThemePreferenceTypeLink { AccountThemeID = theme.AccountThemeID, PreferenceTypeID = 2, DefaultValue = "h:mm tt", AccountCanOverride = true, CustomerCanOverride = true }.Save();
            Customer customer = new Customer { AccountID = account.AccountID, FirstName = "Ann", NotificationEmail = "ann@example.test", IsActive = true };
            customer.Save();
            customerID = customer.CustomerID;
            return account;
        }

        /// <summary>
        /// An empty builder makes the engine write its own CSV. A "file|Class" builder names a
        /// plug-in. The start and end dates span yesterday to tomorrow in UTC, so today falls
        /// inside the window, and the schedule is distributed to the one customer.
        /// </summary>
        static ReportSchedule NewSchedule(Account account, long customerID, string sql, string builder, eReportScheduleType type = eReportScheduleType.Daily, string schedule = "")
        {
            Report report = new Report { SQL = sql, ReportBuilder = builder };
            report.Save();
            ReportSchedule s = new ReportSchedule { Name = "Daily Temp", AccountID = account.AccountID, ReportID = report.ReportID, ScheduleType = type, Schedule = schedule,
                StartDate = DateTime.UtcNow.Date.AddDays(-1), EndDate = DateTime.UtcNow.Date.AddDays(1) };
            s.Save();
            new ReportScheduleDistribution { ReportScheduleID = s.ReportScheduleID, CustomerID = customerID }.Save();
            return s;
        }

        /// <summary>
        /// Polls up to 50 × 100 ms (five seconds) until the expected number of mails has arrived.
        /// With mails at 0 it returns at once. Whatever arrived is returned, so callers assert on
        /// the count themselves.
        /// </summary>
        static List<MailMessage> Run(int mails, Action run)
        {
            SimpleSmtpServer smtp = SimpleSmtpServer.Start(2525);
            try
            {
                run();
                // The server files a mail just after acknowledging it.
                for (int i = 0; i < 50 && smtp.ReceivedEmailCount < mails; i++) System.Threading.Thread.Sleep(100);
                return smtp.ReceivedEmail.Select(m => MailMessageMimeParser.ParseMessage(m.Data)).ToList();
            }
            finally { smtp.Stop(); }
        }

        [Fact]
        public void ADueScheduleMailsItsQueryAsCsvAndRecordsTheRun()
        {
            Account account = NewAccount(out long customerID);
            // Three rows exercise the filters. Freezer (-18.5) passes both the account and value
            // filters. Cooler (3.5) passes the account filter only. Other belongs to account 999.
            Database.ExecuteNonQuery(string.Format("CREATE TABLE Reading (AccountID INTEGER, Sensor TEXT, Value NUMERIC, ReadAt DATETIME); INSERT INTO Reading VALUES ({0}, 'Freezer', -18.5, '2026-12-01 08:00:00'), ({0}, 'Cooler', 3.5, NULL), (999, 'Other', -30, NULL);", account.AccountID));
            // A "Ticks" time preference falls back to h:mm tt.
            new Preference { AccountID = account.AccountID, PreferenceTypeID = 2, Value = "Ticks" }.Save();
            ReportSchedule schedule = NewSchedule(account, customerID, "SELECT Sensor, Value, ReadAt FROM Reading WHERE AccountID = @Default_OwnerAccountID AND Value < @Below", "");
            ReportParameterType number = new ReportParameterType { ValueType = "double" };
            number.Save();
            ReportParameter below = new ReportParameter { ReportID = schedule.ReportID, ParamName = "@Below", ReportParameterTypeID = number.ReportParameterTypeID, DefaultValue = "100" };
            below.Save();
            // The schedule's own value of 0 for @Below is stored. Cooler at 3.5 would pass the
            // default of 100, so its absence from the CSV shows that the schedule value was used.
            Database.ExecuteNonQuery(string.Format("INSERT INTO ReportScheduleParameter (ReportScheduleID, ReportParameterID, Value) VALUES ({0}, {1}, '0')", schedule.ReportScheduleID, below.ReportParameterID));

            // Only this one schedule is passed, reloaded from the database.
            MimeMessage mail = SmtpSink.Receive(() => ScheduledReportEngine.RunReports(new List<ReportSchedule> { ReportSchedule.Load(schedule.ReportScheduleID, null) }));

            Assert.Equal("ann@example.test", mail.To.Mailboxes.Single().Address);
            MimePart csv = mail.Attachments.OfType<MimePart>().Single();
            // The schedule name "Daily Temp" appears as DailyTemp.csv.
            Assert.Equal("DailyTemp.csv", csv.FileName);
            MemoryStream content = new MemoryStream();
            csv.Content.DecodeTo(content);
            string text = Encoding.UTF8.GetString(content.ToArray());
            Assert.Contains("\"Freezer\",\"-18.5\",\"12/01/2026 8:00 AM\"", text);
            Assert.DoesNotContain("Cooler", text);
            Assert.DoesNotContain("Other", text);
            ReportScheduleResult result = BaseDBObject.Load<ReportScheduleResult>(ReportSchedule.Load(schedule.ReportScheduleID, null).LastReportScheduleResultID);
            Assert.Equal(eReportScheduleResultType.Success, result.ResultType);
            // Recipients are stored comma-terminated, including the last one.
            Assert.Equal("ann@example.test,", result.Recipients);

            // With no mail server, a failed no-data notice is logged and the next report still runs.
            List<ReportSchedule> unsent = new List<ReportSchedule> { NewSchedule(account, customerID, "DELETE FROM Reading WHERE 0 = 1", ""), NewSchedule(account, customerID, "SELECT 1 AS One", "") };
            // SmtpSink has already stopped, so nothing is listening on the mail port during this
            // run.
            ScheduledReportEngine.RunReports(unsent);
            // A LastRunDate of DateTime.MinValue means the schedule has not run.
            Assert.NotEqual(DateTime.MinValue, ReportSchedule.Load(unsent[1].ReportScheduleID, null).LastRunDate);
        }

        [Fact]
        public void AStoredReportIsLinkedInTheMailAndDeletedWhenOld()
        {
            Account account = NewAccount(out long customerID);
            // A unique folder under the temp path keeps each run's stored files apart. The storage
            // connection string and the storage folder both point at it.
            string storage = Path.Combine(Path.GetTempPath(), "report-storage-" + Guid.NewGuid().ToString("N"));
            ConfigData.SetAppSettings("StorageConnectionString", storage);
            ConfigData.SetAppSettings("StorageFolder", storage);
            ConfigData.SetAppSettings("ReportProcessingPluginPath", Path.GetDirectoryName(typeof(ReportProcessors.MonthByHour).Assembly.Location));
            // One report through a plug-in, one as the engine's own CSV.
            List<ReportSchedule> schedules = new List<ReportSchedule>
            {
                NewSchedule(account, customerID, "SELECT 7992739871 AS SensorID, 'Freezer' AS Name", "ReportProcessors.dll|AccountReport"),
                NewSchedule(account, customerID, "SELECT 'Cooler' AS Name", ""),
            };

            // Expects two mails, one per schedule.
            List<MailMessage> mails = Run(2, () => ScheduledReportEngine.RunReports(schedules));

            List<ScheduledReportsToStorage> stored = BaseDBObject.Load<ScheduledReportsToStorage>(Database.ExecuteQuery("SELECT * FROM ScheduledReportsToStorage ORDER BY ScheduledReportsToStorageID").Tables[0]);
            // Rows ordered by ID are mapped to their paths on disk at storage/reportfile/GUID/file
            // name. The assertions below expect them in the same order as the schedules.
            string[] files = stored.Select(f => Path.Combine(storage, "reportfile", f.GUID, f.ReportFileName)).ToArray();
            Assert.Equal(2, mails.Count);
            Assert.All(mails, m => Assert.Empty(m.Attachments));
            for (int i = 0; i < 2; i++)
                Assert.Contains(mails, m => m.Body.Contains(string.Format("https://reports.example.test/reportfile/{0}/{1}", stored[i].GUID, stored[i].ScheduledReportsToStorageID)));
            Assert.Contains("\"IM3\"", File.ReadAllText(files[0]));
            Assert.Contains("\"Cooler\"", File.ReadAllText(files[1]));

            // The engine's own pass removes stored files older than DeleteReportAfter days.
            Database.ExecuteNonQuery("UPDATE ScheduledReportsToStorage SET DateFileCreated = '2000-01-01 00:00:00'");
            ConfigData.SetAppSettings("DeleteReportAfter", "30");
            new ScheduledTasks { ClassName = "Belvador.AutomatedTasks.ScheduledReportEngine" }.Save();
            // Runs the engine's own Run() with a mail server listening but waits for no mail.
            Run(0, () => new ScheduledReportEngine().Run());

            Assert.DoesNotContain(files, File.Exists);
        }

        [Fact]
        public void TheScheduleTypeDecidesWhetherAScheduleIsDue()
        {
            Account account = NewAccount(out long customerID);
            DateTime today = DateTime.UtcNow.Date;
            // Maps DayOfWeek to 1-7, with Sunday as 1 and Saturday as 7.
            int weekday = (int)today.DayOfWeek + 1;
            var cases = new[]
            {
                Tuple.Create(eReportScheduleType.Daily, "", true),
                Tuple.Create(eReportScheduleType.Weekly, weekday.ToString(), true),
                Tuple.Create(eReportScheduleType.Weekly, (weekday % 7 + 1).ToString(), false),
                Tuple.Create(eReportScheduleType.Monthly, today.Day.ToString(), true),
                Tuple.Create(eReportScheduleType.Monthly, (today.Day % 28 + 1).ToString(), false),
                Tuple.Create(eReportScheduleType.NoRepeat, "", true),
                Tuple.Create(eReportScheduleType.EndOfMonth, "", true),
            };
            List<long> ids = cases.Select(c => NewSchedule(account, customerID, "SELECT 1 AS One", "", c.Item1, c.Item2).ReportScheduleID).ToList();
            new ScheduledTasks { ClassName = "Belvador.AutomatedTasks.ScheduledReportEngine" }.Save();

            // Five of the seven cases are expected to be due, so Run waits for five mails.
            Run(5, () => new ScheduledReportEngine().Run());

            for (int i = 0; i < cases.Length; i++)
                Assert.True(cases[i].Item3 == (ReportSchedule.Load(ids[i], null).LastRunDate != DateTime.MinValue), cases[i].Item1 + " " + cases[i].Item2);
            // ids[6] is the EndOfMonth case, which is expected to run and then be inactive.
            Assert.False(ReportSchedule.Load(ids[6], null).IsActive);
        }
    }
}

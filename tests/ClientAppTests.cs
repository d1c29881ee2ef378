/*
 * Drives the gateway test client form end to end. Each test rebuilds the database, clears
 * TimedCache, points the client's "Addresses" setting at a loopback port, and seeds a gateway
 * type, a network and a gateway. It then clicks the form's buttons through ClientWindow and waits
 * for results in the response list, the database, a loopback HTTP sink or an SMTP sink. Listening
 * starts the form's own server by reflection, so requests the form sends reach a listener on the
 * test's port. Request fills in the command fields and clicks send, and Until polls while closing
 * any message boxes the form opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Belvador;
using EllaTix;
using MimeKit;
using netDumbster.smtp;
using velnoRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The gateway test client's window on its own UI thread (it needs a display), its buttons
    /// clicked as a user clicks them; message boxes it opens are noted and closed.
    /// </summary>
    sealed class ClientWindow : IDisposable
    {
        /// <summary>
        /// Built by TestDisplay.OpenWindow on the thread held in _Ui; controls are read and written
        /// through Do or Click so the work runs on that thread.
        /// </summary>
        public readonly ClientApp Form;
        /// <summary>
        /// Text of each message box Until has closed, in the order seen; the entry is null when the
        /// dialog's type has no msgbox_text field, because the null-conditional read yields null.
        /// </summary>
        public readonly List<string> Dialogs = new List<string>();
        /// <summary>
        /// Thread running the form's message loop; Dispose waits on it after asking the form to
        /// close.
        /// </summary>
        readonly Thread _Ui;

        public ClientWindow()
        {
            Form = TestDisplay.OpenWindow(() => new ClientApp(), out _Ui);
        }

        /// <summary>
        /// Reads a private instance field of ClientApp by name; a misspelt name makes GetField
        /// return null and the GetValue call throw, and a wrong T throws on the cast.
        /// </summary>
        public T Get<T>(string field)
        {
            return (T)typeof(ClientApp).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        /// <summary>
        /// Runs the action on the UI thread and blocks until it returns; an exception it throws
        /// comes back to the caller.
        /// </summary>
        public void Do(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>
        /// Posts the click without waiting, so a modal message box opened by the handler does not
        /// hold the test thread; Until closes such boxes.
        /// </summary>
        public void Click(string button)
        {
            Form.BeginInvoke(new Action(() => Get<Button>(button).PerformClick()));
        }

        public string[] Lines
        {
            // Copies the response list's items to strings inside Do, so the list is read on its
            // own thread and not while the form is adding to it.
            get { string[] lines = null; Do(() => lines = Get<ListBox>("response").Items.Cast<object>().Select(o => o.ToString()).ToArray()); return lines; }
        }

        /// <summary>Waits for the condition (read on the UI thread), closing message boxes meanwhile.</summary>
        public bool Until(Func<bool> condition, int seconds = 30)
        {
            // The first check runs at once and the sleep follows each failed check, so the default
            // 30 seconds gives about 150 checks, 200 ms apart.
            for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(200))
            {
                // ToArray copies the open forms before any is closed, because closing changes
                // Application.OpenForms. The client form itself and forms without a handle or
                // already disposed are skipped.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().ToArray().Where(f => f != Form && f.IsHandleCreated && !f.IsDisposed))
                {
                    lock (Dialogs) Dialogs.Add(dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog) as string);
                    // BeginInvoke asks the dialog to close on its own thread without waiting for
                    // it.
                    dialog.BeginInvoke(new Action(dialog.Close));
                }
                bool met = false;
                // The condition runs on the UI thread so it can read controls; the result is
                // carried out through the captured local.
                Do(() => met = condition());
                if (met) return true;
            }
            return false;
        }

        public void Dispose()
        {
            // Closing is skipped when the form is already gone, since BeginInvoke on a disposed
            // form would throw.
            if (!Form.IsDisposed)
                Form.BeginInvoke(new Action(Form.Close));
            // Waits at most 40 seconds for the UI thread to finish after the close.
            _Ui.Join(40000);
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor's database reset, free port
    /// and seeded rows belong to that test alone.
    /// </summary>
    public class ClientAppTests
    {
        /// <summary>
        /// Picked once per instance; the same port goes into the "Addresses" setting, the form's
        /// port box, and the listeners Listening starts.
        /// </summary>
        readonly int _Port = FreePort();
        readonly GatewayType _Type;
        readonly Gateway _Gateway;

        public ClientAppTests()
        {
            // Recreates the database from its creation script so no rows from another test remain.
            TestDatabase.Fresh(DataBaseScript.CreateScript);
            // Cleared with the database so entries cached against the previous database are not
            // served to this test.
            TimedCache.ClearAll();
            ConfigData.SetAppSettings("Addresses", "127.0.0.1:" + _Port);
            // Startup turns gateway type 1 into 2, so the gateway is given type 2.
            new GatewayType().Save();
            // DownMessageSize, OTAChunkSize and a generated static key are what the requests read;
            // the startup test expects the key's bytes from index 12 onward at the end of the
            // session IV.
            _Type = new GatewayType { DownMessageSize = 400, OTAChunkSize = 128, StaticEncryptionKey = GW_Encryption.KeyGenerator() };
            _Type.Save();
            CSNet network = new CSNet();
            network.Save();
            // Linked to the saved type and network; its ID is what Listening types into the form's
            // APN ID box.
            _Gateway = new Gateway { GatewayTypeID = _Type.GatewayTypeID, CSNetID = network.CSNetID, APNFirmwareVersion = "2.2.0.0" };
            _Gateway.Save();
        }

        /// <summary>
        /// Binding port 0 makes the OS choose a free loopback port, which is read back and then
        /// released for the test to use.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        static string Hex(IEnumerable<byte> bytes)
        {
            // Upper-case hex with no separators: the bytes 0x0A and 0xFF give "0AFF".
            return BitConverter.ToString(bytes.ToArray()).Replace("-", "");
        }

        static SimpleSmtpServer StartSmtp()
        {
            // Retries while port 2525 is still held: the filter catches the SocketException for i
            // = 0 to 49, so there are up to 51 attempts 100 ms apart, and the last failure
            // propagates.
            for (int i = 0; ; i++)
            {
                try { return SimpleSmtpServer.Start(2525); }
                catch (SocketException) when (i < 50) { Thread.Sleep(100); }
            }
        }

        /// <summary>A window whose own server listens on loopback, started behind the licence check as the server's tests do.</summary>
        ClientWindow Listening()
        {
            ClientWindow client = new ClientWindow();
            TCPServer server = client.Get<TCPServer>("server");
            // _IsRunning is set by hand and the two private start methods are invoked directly.
            // The listeners therefore come up without the form's start button, which the licence
            // test shows is refused.
            typeof(TCPServer).GetField("_IsRunning", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(server, true);
            foreach (string start in new[] { "StartTCPListeners", "StartUDPSockets" })
                typeof(TCPServer).GetMethod(start, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, null);
            client.Do(() =>
            {
                // Port and gateway ID the form sends its requests with, set on the UI thread.
                client.Get<TextBox>("port").Text = _Port.ToString();
                client.Get<TextBox>("txtAPNID").Text = _Gateway.GatewayID.ToString();
            });
            return client;
        }

        /// <summary>
        /// Sets command type, payload, encryption and protocol on the UI thread, then posts a click
        /// on button3 to send. The defaults are an empty unencrypted TCP payload.
        /// </summary>
        void Request(ClientWindow client, string type, string payload = "", bool encrypted = false, string protocol = "TCP")
        {
            client.Do(() =>
            {
                client.Get<ComboBox>("cbCommandType").SelectedItem = type;
                client.Get<TextBox>("txtPayload").Text = payload;
                client.Get<CheckBox>("chkEncryption").Checked = encrypted;
                client.Get<ComboBox>("cbProtocol").SelectedItem = protocol;
            });
            client.Click("button3");
        }

        [Fact]
        public void SendRequest_StartupShowsTheSessionKeyAndIV_ThenAnEncryptedPollIsAnswered()
        {
            using (ClientWindow client = Listening())
            {
                Request(client, "11-Startup", "01020000");
                // Waits for the line starting with "Key:" and prints every line in the failure
                // message.
                Assert.True(client.Until(() => client.Lines.Any(l => l.StartsWith("Key:"))), string.Join("\n", client.Lines));
                Gateway saved = Gateway.Load(_Gateway.GatewayID);
                // The expected IV is the first 12 bytes of the gateway's saved IV counter followed
                // by the bytes of the type's static key past index 12. Both values are read back
                // from the database after startup.
                Assert.Equal("Key:" + Hex(saved.CurrentEncryptionKey) + " IV:" + Hex(saved.CurrentEncryptionIVCounter.Take(12).Concat(_Type.StaticEncryptionKey.Skip(12))), client.Lines[0]);
                Assert.Contains(" Response:11 MessageCount:0", client.Lines[1]);

                // Encryption needs the session key the startup just set. After this poll Lines[0]
                // holds the new reply, which shows that new lines go to the top of the list.
                Request(client, "1-Pending Messages", encrypted: true);
                Assert.True(client.Until(() => client.Lines.Length == 5));
                // Security must be a positive integer with no leading zero.
                Assert.Matches("^APNID:" + _Gateway.GatewayID + " Security:[1-9][0-9]* Version:2 .* Response:1 MessageCount:0$", client.Lines[0]);
            }
        }

        [Fact]
        public void SendRequest_AReplyWithMoreToCome_ShowsItsResponseCode()
        {
            // A recursive CTE counts i from 1 to 201, inserting 201 sensors with IDs 1001 to 1201
            // on the gateway's network.
            Database.ExecuteNonQuery("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 201) INSERT INTO Sensor (SensorID, CSNetID) SELECT 1000 + i, " + _Gateway.CSNetID + " FROM n");
            using (ClientWindow client = Listening())
            {
                Request(client, "2-Sensor List", protocol: "UDP");

                Assert.True(client.Until(() => client.Lines.Length == 2));
                // With 201 sensors on the network, the top reply is expected to carry response
                // code 2 and a MessageCount of 200.
                Assert.EndsWith(" Response:2 MessageCount:200", client.Lines[0]);
            }
        }

        [Fact]
        public void SendRequest_AnInterpreterCommand_IsDownloadedChunkByChunkAndConfirmed()
        {
            // 300 bytes whose values wrap past 255 by the byte cast (0 to 255, then 0 to 43); with
            // the type's OTAChunkSize of 128 they split into 128, 128 and 44 bytes.
            byte[] image = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            // A new GUID gives each run its own temporary file.
            _Type.SensorInterpretorPath = Path.Combine(Path.GetTempPath(), "interpreter-" + Guid.NewGuid().ToString("N") + ".bin");
            _Type.SensorInterpretorVersion = "1.2.3.4";
            _Type.Save();
            File.WriteAllBytes(_Type.SensorInterpretorPath, image);
            // Flags the gateway so the pending-messages poll starts the interpreter download.
            _Gateway.SendSensorInterpretor = true;
            _Gateway.Save();
            using (ClientWindow client = Listening())
            {
                Request(client, "1-Pending Messages");

                // The download counts as confirmed once the gateway's stored interpreter version
                // equals the type's; the lines are printed on failure.
                Assert.True(client.Until(() => Gateway.Load(_Gateway.GatewayID).SensorInterpretorVersion == "1.2.3.4"), string.Join("\n", client.Lines));
                Assert.Contains(client.Lines, l => l.Contains(" Response:252 MessageCount:65533 "));
            }
        }

        [Fact]
        public void StartLocalServer_TheLicenceCheckRefuses_AndTheFormSaysSo()
        {
            using (ClientWindow client = new ClientWindow())
            {
                // button6 starts the form's own server through the licence check, so no listener
                // is started by hand here.
                client.Click("button6");

                // Done once button6 is visible again and a message box has been closed and noted.
                Assert.True(client.Until(() => client.Get<Button>("button6").Visible && client.Dialogs.Count > 0));
                Assert.Contains("licence check refused", client.Dialogs.Single());
                // Nothing listens on the test's port because the start was refused.
                Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, _Port));
                // Exactly one ExceptionLog row records the refusal.
                Assert.Equal(1L, Database.ExecuteScalar<long>("SELECT COUNT(*) FROM ExceptionLog WHERE Message LIKE 'Enterprise Installation Expired%'"));
            }
        }

        [Fact]
        public void ClosingTheForm_StopsItsServer()
        {
            // Not wrapped in using, because the test disposes it part-way through; the connect
            // proves the server listens before the form closes.
            ClientWindow client = Listening();
            using (TcpClient open = new TcpClient())
                open.Connect(IPAddress.Loopback, _Port);

            // Closes the form and waits for its UI thread, which must also stop its server.
            client.Dispose();

            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, _Port));
        }

        [Fact]
        public void CtrlC_CopiesTheSelectedLine()
        {
            using (ClientWindow client = new ClientWindow())
            {
                string copied = null;
                client.Do(() =>
                {
                    ListBox response = client.Get<ListBox>("response");
                    response.Items.AddRange(new object[] { "first", "second" });
                    response.SelectedIndex = 1;
                    // Calls the private KeyDown handler directly with Ctrl+C instead of sending
                    // keystrokes, then reads the clipboard on the same UI thread.
                    typeof(ClientApp).GetMethod("response_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(client.Form, new object[] { response, new KeyEventArgs(Keys.Control | Keys.C) });
                    copied = Clipboard.GetText();
                });

                // The copied text is the selected item followed by a line break.
                Assert.Equal("second" + Environment.NewLine, copied);
            }
        }

        [Fact]
        public void RunReports_MailsSchedule1202()
        {
            Account account = ReportEngineTests.NewAccount(out long customerID);
            Report report = new Report { SQL = "SELECT 'Freezer' AS Sensor, -18.5 AS Value" };
            report.Save();
            // The schedule row is inserted with the explicit ID 1202 through SQL, then loaded and
            // filled in, because the test expects the button to run schedule 1202.
            Database.ExecuteNonQuery("INSERT INTO ReportSchedule (ReportScheduleID) VALUES (1202)");
            ReportSchedule schedule = ReportSchedule.Load(1202L, null);
            schedule.Name = "Daily Temp";
            schedule.AccountID = account.AccountID;
            schedule.ReportID = report.ReportID;
            schedule.Save();
            new ReportScheduleDistribution { ReportScheduleID = 1202, CustomerID = customerID }.Save();

            using (ClientWindow client = new ClientWindow())
            {
                // SmtpSink.Receive runs the click and returns the message that arrives.
                MimeMessage mail = SmtpSink.Receive(() => client.Click("ReportEmail"));

                Assert.Equal("ann@example.test", mail.To.Mailboxes.Single().Address);
                Assert.Equal("DailyTemp.csv", mail.Attachments.OfType<MimePart>().Single().FileName);
                // The run is complete when one Success row is recorded for the schedule.
                Assert.True(client.Until(() => Database.ExecuteScalar<long>("SELECT COUNT(*) FROM ReportScheduleResult WHERE ResultType = " + (int)eReportScheduleResultType.Success) == 1));
            }
        }

        [Fact]
        public void Maintenance_MakesTheWaitingJobDueAndRunsIt()
        {
            // Last run one minute ago with a ten-minute frequency, so the job is not due until the
            // button makes it due.
            ScheduledTasks task = new ScheduledTasks { ClassName = "Belvador.AutomatedTasks.NotifyMaintenanceWindow", LastRun = DateTime.UtcNow.AddMinutes(-1), Frequency = TimeSpan.FromMinutes(10) };
            task.Save();
            // Set one second back so a LastRun written within the same clock tick as the click
            // still compares as later.
            DateTime clicked = DateTime.UtcNow.AddSeconds(-1);

            using (ClientWindow client = new ClientWindow())
            {
                client.Click("Maintenance");

                Assert.True(client.Until(() => ScheduledTasks.Load(task.ScheduledTaskID).LastRun > clicked));
            }
        }

        [Fact]
        public void RunWeatherReport_SavesTheStationsObservation()
        {
            // The loopback weather service answers with this fixed observation, whose weather and
            // station the test reads back.
            using (LoopbackHttp.WeatherService("<current_observation><station_id>KXYZ</station_id><observation_time_rfc822>Sun, 13 Dec 2026 07:05:00 -0600</observation_time_rfc822><weather>Fair</weather><temp_f>41.0</temp_f></current_observation>"))
            using (ClientWindow client = new ClientWindow())
            {
                // The scheduled task row for the weather class is saved with the window already
                // open, before button1 is clicked.
                new ScheduledTasks { ClassName = "AutomatedTasks.WeatherActivityObservation", Frequency = TimeSpan.FromMinutes(10) }.Save();
                WeatherLocation location = new WeatherLocation { PostalCode = "60601" };
                location.Save();

                client.Click("button1");

                // Waits for the observation's weather, then checks its station ID.
                Assert.True(client.Until(() => WeatherLocation.Load(location.WeatherLocationID).Weather == "Fair"));
                Assert.Equal("KXYZ", WeatherLocation.Load(location.WeatherLocationID).WeatherStationID);
            }
        }

        [Fact]
        public void RunWeatherAlert_MailsTheAdvancedNotification()
        {
            Account account = new Account { CompanyName = "Acme" };
            account.Save();
            Customer customer = new Customer { AccountID = account.AccountID, NotificationEmail = "ann@example.com" };
            customer.Save();
            new ScheduledTasks { ClassName = "AutomatedTasks.AutomatedNotifications", Frequency = TimeSpan.FromMinutes(10) }.Save();
            // The rule's SQL takes @AccountID and returns the line the mail body must contain.
            AdvancedNotification rule = new AdvancedNotification { Name = "Storm", SQL = "SELECT 'Storm warning for ' || CompanyName FROM Account WHERE AccountID = @AccountID" };
            rule.Save();
            Notification notification = new Notification { AccountID = account.AccountID, Name = "Storm", Subject = "Storm alert", NotificationClass = "Advanced", AdvancedNotificationID = rule.AdvancedNotificationID };
            notification.Save();
            new NotificationRecipient { NotificationID = notification.NotificationID, NotificationType = eNotificationType.Email, CustomerToNotifyID = customer.CustomerID }.Save();
            AutomatedNotification automated = new AutomatedNotification { NotificationID = notification.NotificationID };
            automated.Save();
            // Started before the window and stopped in finally, so port 2525 is freed even when an
            // assertion fails.
            SimpleSmtpServer smtp = StartSmtp();
            try
            {
                using (ClientWindow client = new ClientWindow())
                {
                    client.Click("button2");

                    // Done once a mail has arrived and the automated notification's
                    // LastProcessDate has moved off DateTime.MinValue.
                    Assert.True(client.Until(() => smtp.ReceivedEmailCount > 0 && AutomatedNotification.Load(automated.AutomatedNotificationID).LastProcessDate != DateTime.MinValue));
                    Assert.Contains("Storm warning for Acme", smtp.ReceivedEmail[0].MessageParts[0].BodyData);
                }
            }
            finally
            {
                smtp.Stop();
            }
        }

        [Fact]
        public void HXProcessor_ChargesTheAccountsUsageAndQueuesItsBalanceMail()
        {
            Account account = new Account { CompanyName = "Acme" };
            account.Save();
            Customer customer = new Customer { AccountID = account.AccountID, NotificationEmail = "ann@example.com" };
            customer.Save();
            // The primary contact is set in a second save, because the customer needs the
            // account's ID before the account can point back to it.
            account.PrimaryContactID = customer.CustomerID;
            account.Save();
            new ScheduledTasks { ClassName = "Belvador.AutomatedTasks.HXMessageProcessor", Frequency = TimeSpan.FromMinutes(10) }.Save();
            // 100 activated credits, of which the 30 consumed in HXUsage must be charged.
            Credit credit = new Credit { AccountID = account.AccountID, CreditTypeID = 2, ActivatedCredits = 100, ActivationDate = DateTime.UtcNow };
            credit.Save();
            Database.ExecuteNonQuery("INSERT INTO HXUsage (AccountID, Consumed) VALUES (" + account.AccountID + ", 30)");

            using (ClientWindow client = new ClientWindow())
            {
                client.Click("btnEmailRetries");

                // One balance mail is queued among the ready system emails (up to 10 loaded).
                Assert.True(client.Until(() => SystemEmail.LoadReady(10).Count == 1));
                Assert.Equal(30, Credit.Load(credit.CreditID).UsedCredits);
                Assert.Equal("ann@example.com", SystemEmail.LoadReady(10)[0].ToAddress);
            }
        }

        [Fact]
        public void OmfPiTest_PostsTheTypeContainerAndDataOfSensor814484()
        {
            // Application 140 becomes the type ID "BelvadorApplication140" in the first posted
            // body.
            Database.ExecuteNonQuery("INSERT INTO Sensor (SensorID, ApplicationID) VALUES (814484, 140)");
            new DataMessage { SensorID = 814484, MessageDate = new DateTime(2021, 11, 8, 6, 0, 0), Data = "21.5" }.Save();
            // Answers every path with an empty body and records each posted body and its message
            // type.
            using (LoopbackHttp pi = new LoopbackHttp(path => Encoding.UTF8.GetBytes("")))
            {
                // Subscription 11275 points at the sink's "omf" path.
                Database.ExecuteNonQuery("INSERT INTO ExternalDataSubscription (ExternalDataSubscriptionID, Url) VALUES (11275, '" + pi.Url + "omf')");
                using (ClientWindow client = new ClientWindow())
                {
                    client.Click("btn_OMF_PI_Test");

                    // Three posts arrive in order: type, then container, then data.
                    Assert.True(client.Until(() => pi.Bodies.Count == 3));
                    Assert.Equal(new[] { "type", "container", "data" }, pi.MessageTypes);
                    Assert.StartsWith("[{\"id\":\"BelvadorApplication140\"", pi.Bodies[0]);
                    Assert.Equal("[{\"id\":\"814484\",\"typeid\":\"BelvadorApplication140\"}]", pi.Bodies[1]);
                    // The data body carries the message's date as a UTC timestamp and its data as
                    // a string.
                    Assert.Equal("[{\"containerid\":\"814484\",\"values\":[{\"Time\":\"2021-11-08T06:00:00Z\",\"Data\":\"21.5\"}]}]", pi.Bodies[2]);
                }
            }
        }
    }
}

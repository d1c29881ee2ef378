/*
 * Runs each scheduled job against a fresh database built from DataBaseScript.CreateScript, with
 * mail caught by a fake SMTP server. xUnit builds a new instance for every test, so each test gets
 * its own database, account, customer and server, and Dispose stops that server. Jobs look up the
 * ScheduledTasks row for their class name: Ready saves one that is due, and one test saves a row
 * that is not due and expects no mail. The helpers create notifications with one email recipient,
 * sensors and data messages. Mails polls the server because delivery can lag behind the job's
 * return, and the ServerClock theory reaches the TCP server's private timer handler by reflection.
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
using Belvador;
using Belvador.AutomatedTasks;
using EllaTix;
using netDumbster.smtp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The scheduled jobs (AutomatedTasks), each run through its Run() with a ready ScheduledTasks row; mail
    /// goes to a fake SMTP server on 127.0.0.1:2525 (tests/App.config), HTTP to loopback listeners.
    /// </summary>
    public class JobsTests : IDisposable
    {
        /// <summary>
        /// One server per test instance, started in the constructor and stopped in Dispose so the
        /// next test can bind the same port.
        /// </summary>
        readonly SimpleSmtpServer _Smtp;
        /// <summary>
        /// The account and customer that every helper attaches its rows to; the customer's
        /// notification address is where recipient mail is expected.
        /// </summary>
        readonly Account _Account;
        readonly Customer _Customer;

        /// <summary>
        /// The database is rebuilt first, so the account and customer are saved into the fresh
        /// tables.
        /// </summary>
        public JobsTests()
        {
            TestDatabase.Fresh(DataBaseScript.CreateScript);
            _Smtp = StartSmtp();
            _Account = new Account { CompanyName = "Acme" };
            _Account.Save();
            _Customer = NewCustomer(_Account, "ann@example.com");
        }

        public void Dispose()
        {
            _Smtp.Stop();
        }

        /// <summary>
        /// The fake SMTP server on 2525, once the previous test's server has let go of the port.
        /// </summary>
        static SimpleSmtpServer StartSmtp()
        {
            // The filter lets the exception through only when i reaches 50, so 50 failed attempts,
            // each followed by a 100 ms sleep, are absorbed before a port still in use fails the
            // test.
            for (int i = 0; ; i++)
            {
                try
                {
                    return SimpleSmtpServer.Start(2525);
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Saves a customer under the given account, with the given address as its notification
        /// email.
        /// </summary>
        static Customer NewCustomer(Account account, string email)
        {
            Customer customer = new Customer { AccountID = account.AccountID, FirstName = "Ann", LastName = "Lee", NotificationEmail = email };
            customer.Save();
            return customer;
        }

        /// <summary>
        /// The row has no LastRun and a ten-minute frequency. Tests that check a job does not
        /// repeat its work call this again before the second run, so that run has a due row of its
        /// own.
        /// </summary>
        static void Ready(string className)
        {
            new ScheduledTasks { ClassName = className, Frequency = TimeSpan.FromMinutes(10) }.Save();
        }

        /// <summary>
        /// The mails received once count have arrived (or after five seconds).
        /// </summary>
        SmtpMessage[] Mails(int count)
        {
            // Polls 50 times at 100 ms and then returns whatever arrived. Asking for more than a
            // test expects, as in Mails(2).Single(), makes it wait the full five seconds, so a
            // duplicate sent late is still caught.
            for (int i = 0; i < 50 && _Smtp.ReceivedEmailCount < count; i++)
                Thread.Sleep(100);
            return _Smtp.ReceivedEmail;
        }

        static string Body(SmtpMessage mail)
        {
            // The body of the first message part, which is where the assertions search for text.
            return mail.MessageParts[0].BodyData;
        }

        /// <summary>
        /// The recipient is the test customer by email, delayed by delayMinutes. notificationClass
        /// and compareValue choose what the job checks; the tests pass values such as Inactivity
        /// with 60 or Application with &gt;25.
        /// </summary>
        Notification NewNotification(string notificationClass, string compareValue, int delayMinutes)
        {
            Notification notification = new Notification { AccountID = _Account.AccountID, Name = "Freezer", Subject = "Freezer alert", NotificationText = "Check the freezer.", NotificationClass = notificationClass, CompareValue = compareValue };
            notification.Save();
            new NotificationRecipient { NotificationID = notification.NotificationID, NotificationType = eNotificationType.Email, CustomerToNotifyID = _Customer.CustomerID, DelayMinutes = delayMinutes }.Save();
            return notification;
        }

        /// <summary>
        /// Each sensor gets its own new CSNet row. lastCommunication sets how long ago the sensor
        /// was last heard from, which is what the inactivity test varies.
        /// </summary>
        Sensor NewSensor(long applicationID, DateTime lastCommunication)
        {
            CSNet network = new CSNet();
            network.Save();
            Sensor sensor = new Sensor { CSNetID = network.CSNetID, AccountID = _Account.AccountID, ApplicationID = applicationID, FirmwareVersion = "2.5.0.0", GenerationType = "", LastCommunicationDate = lastCommunication };
            sensor.Save();
            return sensor;
        }

        static void Messages(Sensor sensor, params string[] data)
        {
            // Inserts one message per string, dated five seconds ago plus its index so the last
            // string is the newest, with State alternating by index. For example, three strings
            // get offsets of -5, -4 and -3 seconds and states 0, 1 and 0.
            DataMessage.BulkInsert(data.Select((d, i) => new DataMessage { DataMessageGUID = Guid.NewGuid(), SensorID = sensor.SensorID, MessageDate = DateTime.UtcNow.AddSeconds(-5 + i), State = i % 2, Data = d }).ToList());
        }

        [Fact]
        public void NotifyOfNonActivity_MailsTheRecipientOfASilentSensor_Once()
        {
            Ready("Belvador.AutomatedTasks.NotifyOfNonActivity");
            Notification notification = NewNotification("Inactivity", "60", 0);
            // Silent for two hours against a compare value of 60.
            Sensor silent = NewSensor(2, DateTime.UtcNow.AddHours(-2));
            new SensorNotification { NotificationID = notification.NotificationID, SensorID = silent.SensorID }.Save();
            // A second sensor on the same notification was just heard from and must not add a
            // mail.
            new SensorNotification { NotificationID = notification.NotificationID, SensorID = NewSensor(2, DateTime.UtcNow).SensorID }.Save();

            new NotifyOfNonActivity().Run();

            // Single means the silent sensor produces exactly one mail and the active one none.
            SmtpMessage mail = Mails(1).Single();
            Assert.Equal("ann@example.com", mail.ToAddresses[0].Address);
            Assert.Contains("Inactivity Alert.", Body(mail));
            Assert.Contains("Sensor: " + silent.SensorID, Body(mail));
            // The first NotificationRecorded row records the send as Sent.
            Assert.Equal("Sent", BaseDBObject.Load<NotificationRecorded>(1).Status);
        }

        [Fact]
        public void NotifyOfTimedNotifications_SendsTheLastReadingAndMovesToTheNextTime()
        {
            Ready("Belvador.AutomatedTasks.NotifyOfTimedNotifications");
            // With the account in Tokyo, the next evaluation time has to be worked out in the
            // account's local time.
            Belvador.TimeZone tokyo = new Belvador.TimeZone { DisplayName = "Tokyo", SystemName = "Asia/Tokyo" };
            tokyo.Save();
            _Account.TimeZoneID = tokyo.TimeZoneID;
            _Account.Save();
            Notification notification = NewNotification("Timed", "", 0);
            Sensor sensor = NewSensor(2, DateTime.UtcNow);
            // The later message, 21.5, is the last reading that the mail must report.
            Messages(sensor, "18.5", "21.5");
            // Due five minutes ago, so the run fires it and then schedules the next time.
            NotificationByTime timed = new NotificationByTime { NotificationID = notification.NotificationID, SelectedSensorID = sensor.SensorID, ScheduledHour = DateTime.UtcNow.AddHours(12).Hour, ScheduledMinute = 15, NextEvaluationDate = DateTime.UtcNow.AddMinutes(-5) };
            timed.Save();

            new NotifyOfTimedNotifications().Run();

            Assert.Contains("Reading: 21.5", Body(Mails(1).Single()));
            Assert.True(Math.Abs((BaseDBObject.Load<NotificationTriggered>(1).ReadingDate - DateTime.UtcNow).TotalMinutes) < 1);
            DateTime next = NotificationByTime.Load(timed.NotificationByTimeID).NextEvaluationDate;
            // ScheduledHour is read as a local hour in the account's zone: converting the new UTC
            // NextEvaluationDate to Tokyo time gives that hour back.
            Assert.Equal(timed.ScheduledHour, Belvador.TimeZone.GetLocalTimeById(next, tokyo.TimeZoneID).Hour);
            // The minute is compared on the UTC value, which holds because Tokyo's offset is a
            // whole number of hours.
            Assert.Equal(15, next.Minute);
            Assert.True(next > DateTime.UtcNow);
        }

        [Fact]
        public void AutomatedNotifications_RecordsAndMailsWhenTheAdvancedRuleHolds()
        {
            Ready("AutomatedTasks.AutomatedNotifications");
            // The rule's SQL runs with @AccountID bound to the notification's account, and its
            // single value becomes the reading. || is SQLite string concatenation, so the result
            // is the door text followed by the account's company name.
            AdvancedNotification rule = new AdvancedNotification { Name = "Open orders", SQL = "SELECT 'Door open at ' || CompanyName FROM Account WHERE AccountID = @AccountID" };
            rule.Save();
            Notification notification = NewNotification("Advanced", "", 0);
            notification.AdvancedNotificationID = rule.AdvancedNotificationID;
            notification.Save();
            new AutomatedNotification { NotificationID = notification.NotificationID }.Save();

            new AutomatedTasks.AutomatedNotifications().Run();

            string body = Body(Mails(1).Single());
            Assert.Contains("Reading: Door open at Acme", body);
            // The date line uses the UTC day in yyyy-MM-dd form.
            Assert.Contains("Date: " + DateTime.UtcNow.ToString("yyyy-MM-dd"), body);
            AutomatedNotification automated = AutomatedNotification.Load(1);
            // The run stamps both the trigger date and the last process date.
            Assert.NotEqual(DateTime.MinValue, automated.TriggerDate);
            Assert.NotEqual(DateTime.MinValue, automated.LastProcessDate);
        }

        [Fact]
        public void NotificationEscalation_MailsADelayedRecipientOfAnOpenTrigger_Once()
        {
            Ready("Belvador.AutomatedTasks.NotificationEscalation");
            // The recipient is delayed five minutes, and the trigger below opened ten minutes ago,
            // so the delay has passed.
            Notification notification = NewNotification("Application", ">25", 5);
            Sensor sensor = NewSensor(2, DateTime.UtcNow);
            new SensorNotification { NotificationID = notification.NotificationID, SensorID = sensor.SensorID }.Save();
            new NotificationTriggered { NotificationID = notification.NotificationID, SensorID = sensor.SensorID, StartTime = DateTime.UtcNow.AddMinutes(-10), Reading = "30.2", ReadingDate = DateTime.UtcNow.AddMinutes(-10) }.Save();

            new NotificationEscalation().Run();
            // The second run is due as well, yet only one mail may arrive: the escalation must not
            // notify the same recipient of the same trigger twice.
            Ready("Belvador.AutomatedTasks.NotificationEscalation");
            new NotificationEscalation().Run();

            SmtpMessage mail = Mails(2).Single();
            Assert.Equal("ann@example.com", mail.ToAddresses[0].Address);
            Assert.Contains("Reading: 30.2", Body(mail));
        }

        [Fact]
        public void PostProccessingNotification_ResendsAFailedMail()
        {
            Ready("Belvador.AutomatedTasks.PostProccessingNotification");
            Notification notification = NewNotification("Application", ">25", 0);
            // A recorded mail with Failed status and one retry; the job must resend its stored
            // body and mark it Sent.
            NotificationRecorded failed = new NotificationRecorded { NotificationID = notification.NotificationID, CustomerID = _Customer.CustomerID, SentTo = "ann@example.com", Subject = "Freezer alert", Body = "Reading: 30.2", RecordedDate = DateTime.UtcNow, Status = "Failed", RetryCount = 1 };
            failed.Save();

            new PostProccessingNotification().Run();

            Assert.Equal("Reading: 30.2", Body(Mails(1).Single()).Trim());
            Assert.Equal("Sent", BaseDBObject.Load<NotificationRecorded>(failed.NotificationRecordedID).Status);
        }

        [Fact]
        public void PostProccessingNotification_DoesNothingWhenItsScheduleIsNotDue()
        {
            // LastRun is now with a ten-minute frequency, so the job is not due and must return
            // without resending.
            new ScheduledTasks { ClassName = "Belvador.AutomatedTasks.PostProccessingNotification", LastRun = DateTime.UtcNow, Frequency = TimeSpan.FromMinutes(10) }.Save();
            Notification notification = NewNotification("Application", ">25", 0);
            new NotificationRecorded { NotificationID = notification.NotificationID, SentTo = "ann@example.com", Subject = "Freezer alert", Body = "x", Status = "Failed", RetryCount = 1 }.Save();

            new PostProccessingNotification().Run();

            // Mails(1) waits its full five seconds before the empty check, so a late send would
            // still fail the test.
            Assert.Empty(Mails(1));
        }

        [Fact]
        public void NotifyAccountSubscription_SkipsAnAccountWhoseThemeIsOff_AndMailsTheNext()
        {
            Ready("Belvador.AutomatedTasks.NotifyAccountSubscription");
            // The theme that sends notifications; only the quiet account below points at a theme
            // that does not.
            new AccountTheme { SendSubscriptionNotification = true }.Save();
            AccountTheme quiet = new AccountTheme { SendSubscriptionNotification = false };
            quiet.Save();
            Account quietAccount = new Account { AccountThemeID = quiet.AccountThemeID, PrimaryContactID = NewCustomer(_Account, "quiet@example.com").CustomerID };
            quietAccount.Save();
            _Account.PrimaryContactID = _Customer.CustomerID;
            _Account.Save();
            Account lapsedAccount = new Account { PrimaryContactID = NewCustomer(_Account, "bob@example.com").CustomerID };
            lapsedAccount.Save();
            // Expiry at noon, thirty days out; the mail must show that day in yyyy-MM-dd form.
            DateTime inThirtyDays = DateTime.UtcNow.Date.AddDays(30).AddHours(12);
            new AccountSubscription { AccountID = quietAccount.AccountID, SubscriptionLevel = "Premium", ExpirationDate = inThirtyDays }.Save();
            new AccountSubscription { AccountID = _Account.AccountID, SubscriptionLevel = "Premium", ExpirationDate = inThirtyDays }.Save();
            // Expired three days ago with CanAutoDowngrade set, so the job moves it to Basic and
            // mails its contact.
            AccountSubscription lapsed = new AccountSubscription { AccountID = lapsedAccount.AccountID, SubscriptionLevel = "Premium", ExpirationDate = DateTime.UtcNow.AddDays(-3), CanAutoDowngrade = true };
            lapsed.Save();

            new NotifyAccountSubscription().Run();

            SmtpMessage[] mails = Mails(2);
            // The quiet account's contact gets nothing; the other two contacts get one mail each.
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, mails.Select(m => m.ToAddresses[0].Address).OrderBy(a => a));
            Assert.Contains("expires on " + inThirtyDays.ToString("yyyy-MM-dd"), Body(mails.Single(m => m.ToAddresses[0].Address == "ann@example.com")));
            Assert.Equal("Basic", AccountSubscription.Load(lapsed.AccountSubscriptionID).SubscriptionLevel);
        }

        [Fact]
        public void NotifyMaintenanceWindow_MailsTextsAndReportsTheRun()
        {
            // A unique temporary folder per run as the SMS outbox, so the single-file check sees
            // only this test's text.
            string outbox = Path.Combine(Path.GetTempPath(), "sms-" + Guid.NewGuid().ToString("N"));
            ConfigData.SetAppSettings("SMSOutboxPath", outbox);
            ConfigData.SetAppSettings("TwilioAccountSid", "AC1");
            ConfigData.SetAppSettings("TwilioFromNumber", "+15550000");
            ConfigData.SetAppSettings("NewAccountNotificationEmail", "ops@example.com");
            // A deadline a minute past the first pass: one pass, its 2-minute wait, then the report.
            new ScheduledTasks { ClassName = "Belvador.AutomatedTasks.NotifyMaintenanceWindow", Frequency = TimeSpan.FromMinutes(2) }.Save();
            new AccountTheme().Save();
            // The notification date an hour ago makes the window due now.
            MaintenanceWindow window = new MaintenanceWindow { Description = "Upgrade", DisplayDate = DateTime.UtcNow.AddDays(1), NotificationDate = DateTime.UtcNow.AddHours(-1), EmailBody = "Down at noon.", SMSDescription = "Down at noon" };
            window.Save();
            _Customer.SendMaintenanceNotificationToEmail = true;
            _Customer.Save();
            Customer texted = NewCustomer(_Account, "bob@example.com");
            texted.SendMaintenanceNotificationToPhone = true;
            texted.DirectSMS = true;
            texted.NotificationPhone = "+1 (555) 123-4567";
            texted.Save();
            // A US text costs 2, so one text takes the 10 activated credits down to the 8 asserted
            // below.
            new Country { Name = "US", PhonePrefix = "1", SMSCost = 2 }.Save();
            new Credit { AccountID = _Account.AccountID, CreditTypeID = 1, ActivatedCredits = 10, ActivationDate = DateTime.UtcNow }.Save();

            new NotifyMaintenanceWindow().Run();

            SmtpMessage[] mails = Mails(2);
            Assert.Contains("Down at noon.", Body(mails.Single(m => m.ToAddresses[0].Address == "ann@example.com")));
            // The report counts two messages sent: the email to one customer and the text to the
            // other.
            Assert.Contains("Messages Sent: 2", Body(mails.Single(m => m.ToAddresses[0].Address == "ops@example.com")));
            Assert.Contains("Down at noon", File.ReadAllText(Directory.GetFiles(outbox).Single()));
            Assert.Equal(8, NotificationCredit.LoadRemainingCreditsForAccount(_Account.AccountID));
            // No recipients remain queued for the window after the run.
            Assert.Empty(MaintenanceRecipient.LoadRecipients(window.MaintenanceWindowID));
        }

        [Fact]
        public void SystemEmailProcessing_SendsAQueuedMailOnce()
        {
            ConfigData.SetAppSettings("SystemEmailProcessCount", "10");
            ConfigData.SetAppSettings("AdminAccountID", _Account.AccountID.ToString());
            SystemEmailContent content = new SystemEmailContent { Subject = "Low credits", Body = "Buy more.", ModifiedDate = DateTime.UtcNow, TemplateFlag = "Generic" };
            content.Save();
            // Two addresses separated by a semicolon, expected as two To recipients of one mail.
            SystemEmail queued = new SystemEmail { CustomerID = _Customer.CustomerID, ToAddress = "ann@example.com; bob@example.com", CreateDate = DateTime.UtcNow, Status = "New", DoRetry = true, SystemEmailContentID = content.SystemEmailContentID };
            queued.Save();

            Ready("Belvador.AutomatedTasks.SystemEmailProcessing");
            new SystemEmailProcessing().Run();
            // The second due run must not resend an email that is already marked Sent.
            Ready("Belvador.AutomatedTasks.SystemEmailProcessing");
            new SystemEmailProcessing().Run();

            SmtpMessage mail = Mails(2).Single();
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, mail.ToAddresses.Select(a => a.Address));
            Assert.Contains("Buy more.", Body(mail));
            // The X-MSYS-API header carries the SystemEmailID as a JSON value.
            Assert.Contains("\"SystemEmailID\": \"" + queued.SystemEmailID + "\"", mail.Headers["X-MSYS-API"]);
            Assert.Equal("Sent", SystemEmail.Load(queued.SystemEmailID).Status);
        }

        [Fact]
        public void HXMessageProcessor_ChargesUsage_WarnsWithTheRealBalance_AndSuspendsAnAccountWithoutCredits()
        {
            Ready("Belvador.AutomatedTasks.HXMessageProcessor");
            _Account.PrimaryContactID = _Customer.CustomerID;
            _Account.Save();
            Account without = new Account { PrimaryContactID = NewCustomer(_Account, "bob@example.com").CustomerID };
            without.Save();
            // 100 HX credits; 30 consumed leaves 70, the balance the warning must quote.
            new Credit { AccountID = _Account.AccountID, CreditTypeID = 2, ActivatedCredits = 100, ActivationDate = DateTime.UtcNow }.Save();
            // Usage rows are inserted directly; the second account has no credits to charge
            // against.
            Database.ExecuteNonQuery("INSERT INTO HXUsage (AccountID, Consumed) VALUES (" + _Account.AccountID + ", 30), (" + without.AccountID + ", 5)");

            new HXMessageProcessor().Run();

            Assert.Equal(70, 100 - Credit.Load(1).UsedCredits);
            // The account without credits still gets a credit row holding its 5 used credits.
            Assert.Equal(5, Credit.LoadAvailable(without.AccountID, eCreditClassification.HX).Single().UsedCredits);
            List<SystemEmail> queued = SystemEmail.LoadReady(10);
            // The job queues system emails rather than sending them, one for each account's
            // primary contact.
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, queued.Select(e => e.ToAddress));
            Assert.StartsWith("Your available HX credit balance is 70.", SystemEmailContent.Load(queued[0].SystemEmailContentID).Body);
            Assert.Equal("Exhausted HX Credits", SystemEmailContent.Load(queued[1].SystemEmailContentID).Subject);
            // The account without credits gets its data hidden; the funded account does not.
            Assert.True(Account.Load(without.AccountID).HideData);
            Assert.False(Account.Load(_Account.AccountID).HideData);
        }

        [Fact]
        public void RefrigerationProcessing_BuildsTheDashboardOfTheAccountsLocalDay()
        {
            Ready("AutomatedTasks.RefrigerationProcessing");
            Belvador.TimeZone tokyo = new Belvador.TimeZone { DisplayName = "Tokyo", SystemName = "Asia/Tokyo" };
            tokyo.Save();
            _Account.TimeZoneID = tokyo.TimeZoneID;
            _Account.Save();
            // The UTC instant of the current local midnight in Tokyo: the local date is converted
            // back to UTC.
            DateTime localMidnight = Belvador.TimeZone.GetUTCFromLocalById(Belvador.TimeZone.GetLocalTimeById(DateTime.UtcNow, tokyo.TimeZoneID).Date, tokyo.TimeZoneID);
            EquipmentType type = new EquipmentType { Name = "Refrigeration" };
            type.Save();
            EquipmentProfile fridge = new EquipmentProfile { EquipmentTypeID = type.EquipmentTypeID, AccountID = _Account.AccountID, Name = "Walk-in" };
            fridge.Save();
            Sensor temperature = NewSensor(2, DateTime.UtcNow);
            Sensor door = NewSensor(9, DateTime.UtcNow);
            new EquipmentSensor { EquipmentProfileID = fridge.EquipmentProfileID, SensorID = temperature.SensorID }.Save();
            new EquipmentSensor { EquipmentProfileID = fridge.EquipmentProfileID, SensorID = door.SensorID }.Save();
            Messages(temperature, "3.5", "4.5");
            Messages(door, "1");
            // One extra reading a minute before local midnight and one a minute after; only the
            // second falls on today's local day.
            DataMessage.BulkInsert(new List<DataMessage>
            {
                new DataMessage { DataMessageGUID = Guid.NewGuid(), SensorID = temperature.SensorID, MessageDate = localMidnight.AddMinutes(-1), Data = "100" },
                new DataMessage { DataMessageGUID = Guid.NewGuid(), SensorID = temperature.SensorID, MessageDate = localMidnight.AddMinutes(1), Data = "2.5" }
            });

            new AutomatedTasks.RefrigerationProcessing().Run();

            DashboardRefrigeration dashboard = DashboardRefrigeration.Load(1);
            Assert.Equal(fridge.EquipmentProfileID, dashboard.EquipmentProfileID);
            // The Baro fields hold the application-2 sensor's values: three messages today, the
            // average of 3.5, 4.5 and 2.5 is 3.5, and the last value is 4.5. The reading of 100
            // before midnight is left out, and TemperatureMessageCount is the other sensor's
            // single message.
            Assert.Equal(3, dashboard.BaroMessageCount);
            Assert.Equal(3.5, dashboard.BaroAverage);
            Assert.Equal(4.5, dashboard.BaroLastValue);
            Assert.Equal(1, dashboard.TemperatureMessageCount);
            // No cycle sensor was found, so the ID keeps its long.MinValue default.
            Assert.Equal(long.MinValue, dashboard.CycleSensorID);
            Assert.NotEqual(DateTime.MinValue, EquipmentProfile.Load(fridge.EquipmentProfileID).LastRunDate);
        }

        [Fact]
        public void RiceLatchProcessing_InDemoMode_SummarizesEachRiceSensor()
        {
            Ready("AutomatedTasks.RiceLatchProcessing");
            // Both demo settings are switched on in-process before the run.
            ConfigData.SetAppSettings("RiceLatchDemo", "True");
            ConfigData.SetAppSettings("RiceDemoExtraDay", "1");
            Sensor rice = NewSensor(RiceTilt.BelvadorApplicationID, DateTime.UtcNow);
            Messages(rice, "10", "14", "12");

            new AutomatedTasks.RiceLatchProcessing().Run();

            RiceLatchSummary summary = RiceLatchSummary.Load(1);
            Assert.Equal(rice.SensorID, summary.SensorID);
            // Messages 10, 14 and 12 give a minimum of 10 and a maximum of 14, and their states 0,
            // 1, 0 give two state changes.
            Assert.Equal(3, summary.MessageCount);
            Assert.Equal(10, summary.TiltMinimum);
            Assert.Equal(14, summary.TiltMaximum);
            Assert.Equal(2, summary.StateChangeCount);
        }

        [Fact]
        public void DataStatisticalInvariance_RecordsTheRowCountOfEachDataTable()
        {
            Ready("AutomatedTasks.DataStatisticalInvariance");
            Messages(NewSensor(2, DateTime.UtcNow), "1", "2");

            new AutomatedTasks.DataStatisticalInvariance().Run();

            // Two messages were inserted, so DataMessage's row count is 2, and one statistics row
            // is written for each of the four tables counted.
            Assert.Equal(2L, Database.ExecuteScalar<long>("SELECT RecordCount FROM DataTableStatistics WHERE TableName = 'DataMessage'"));
            Assert.Equal(4L, Database.ExecuteScalar<long>("SELECT COUNT(*) FROM DataTableStatistics"));
        }

        [Fact]
        public void WeatherActivityObservation_GeocodesAssignsTheStationAndSavesItsObservation()
        {
            // A loopback weather service answers with one fixed observation for the location saved
            // below.
            using (LoopbackHttp.WeatherService("<current_observation><station_id>KXYZ</station_id><observation_time_rfc822>Sun, 13 Dec 2026 07:05:00 -0600</observation_time_rfc822><weather>Fair</weather><temp_f>41.0</temp_f><relative_humidity>65</relative_humidity><wind_dir>North</wind_dir><wind_mph>5.8</wind_mph><dewpoint_f>30.0</dewpoint_f></current_observation>"))
            {
                Ready("AutomatedTasks.WeatherActivityObservation");
                WeatherLocation location = new WeatherLocation { PostalCode = "60601" };
                location.Save();

                new AutomatedTasks.WeatherActivityObservation().Run();

                WeatherLocation saved = WeatherLocation.Load(location.WeatherLocationID);
                Assert.Equal(41.5, saved.Latitude);
                Assert.Equal("KXYZ", saved.WeatherStationID);
                // The observation time 07:05 at offset -0600 is stored as 13:05 UTC.
                Assert.Equal(new DateTime(2026, 12, 13, 13, 5, 0), saved.ObservationDate);
                Assert.Equal(41.0, saved.Temperature);
                Assert.Equal("Fair", saved.Weather);
            }
        }

        [Fact]
        public void ExternalDataSubscriptionRetries_PostsAFailedAttemptToTheSubscriber()
        {
            // The receiver answers every path with ok and records each body posted to it.
            using (LoopbackHttp receiver = new LoopbackHttp(path => Encoding.UTF8.GetBytes("ok")))
            {
                ExternalDataSubscription subscription = new ExternalDataSubscription { AccountID = _Account.AccountID, Url = receiver.Url + "push" };
                subscription.Save();
                // A failed attempt from ten minutes ago, with one attempt made; the run must post
                // its body again.
                ExternalDataSubscriptionAttempt attempt = new ExternalDataSubscriptionAttempt { ExternalDataSubscriptionID = subscription.ExternalDataSubscriptionID, Body = "{\"sensorID\":7,\"data\":\"21.5\"}", CreateDate = DateTime.UtcNow.AddMinutes(-20), AttemptCount = 1, LastAttemptDate = DateTime.UtcNow.AddMinutes(-10), Status = "Failed" };
                attempt.Save();

                new ExternalDataSubscriptionRetries().Run();

                // The post can finish after Run returns, so the test polls for up to ten seconds
                // until the status is Success.
                for (int i = 0; i < 100 && ExternalDataSubscriptionAttempt.Load(attempt.ExternalDataSubscriptionAttemptID).Status != "Success"; i++)
                    Thread.Sleep(100);
                Assert.Equal(new[] { attempt.Body }, receiver.Bodies);
                // The retry raises AttemptCount from 1 to 2.
                Assert.Equal(2, ExternalDataSubscriptionAttempt.Load(attempt.ExternalDataSubscriptionAttemptID).AttemptCount);
            }
        }

        [Theory]
        [InlineData("True", 1)]
        [InlineData("False", 0)]
        public void ServerClock_StartsAJobByItsSwitch(string runSystemEmailProcessing, int mails)
        {
            // The switch that decides whether the clock tick starts the system email job.
            ConfigData.SetAppSettings("RunSystemEmailProcessing", runSystemEmailProcessing);
            ConfigData.SetAppSettings("SystemEmailProcessCount", "10");
            ConfigData.SetAppSettings("AdminAccountID", _Account.AccountID.ToString());
            Ready("Belvador.AutomatedTasks.SystemEmailProcessing");
            SystemEmailContent content = new SystemEmailContent { Subject = "Hello", Body = "Queued.", TemplateFlag = "Generic" };
            content.Save();
            new SystemEmail { ToAddress = "ann@example.com", CreateDate = DateTime.UtcNow, Status = "New", DoRetry = true, SystemEmailContentID = content.SystemEmailContentID }.Save();
            velnoRio.TCPServer server = new velnoRio.TCPServer();
            // Marks the server as running without opening a socket, so the timer handler does its
            // work.
            typeof(velnoRio.TCPServer).GetField("_IsRunning", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(server, true);

            // Calls the private timer handler directly, with null sender and event arguments.
            typeof(velnoRio.TCPServer).GetMethod("Clock_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { null, null });

            // With the switch True the queued mail is sent; with False nothing arrives within the
            // wait.
            Assert.Equal(mails, Mails(1).Length);
        }
    }
}

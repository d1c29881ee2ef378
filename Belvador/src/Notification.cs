using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A notification rule of an account: who is told (NotificationRecipient), when (StartTime to
    /// EndTime, account-local; Snooze minutes between sends) and with which text.
    /// </summary>
    [DBClass("Notification")]
    public partial class Notification : BaseDBObject
    {
        [DBProp("NotificationID", IsPrimaryKey = true)]
        public long NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }
        private long _NotificationID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("Name", MaxLength = 255)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        [DBProp("Subject", MaxLength = 255)]
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }
        private string _Subject = string.Empty;

        [DBProp("NotificationText", MaxLength = 2000)]
        public string NotificationText
        {
            get { return _NotificationText; }
            set { _NotificationText = value; }
        }
        private string _NotificationText = string.Empty;

        /// <summary>
        /// What starts it: "Application" (a reading), "Inactivity" (no message for CompareValue
        /// minutes), "Timed", "Advanced".
        /// </summary>
        [DBProp("NotificationClass", MaxLength = 50)]
        public string NotificationClass
        {
            get { return _NotificationClass; }
            set { _NotificationClass = value; }
        }
        private string _NotificationClass = string.Empty;

        [DBProp("CompareValue", MaxLength = 255)]
        public string CompareValue
        {
            get { return _CompareValue; }
            set { _CompareValue = value; }
        }
        private string _CompareValue = string.Empty;

        [DBProp("IsActive")]
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }
        private bool _IsActive = true;

        [DBProp("IsDeleted")]
        public bool IsDeleted
        {
            get { return _IsDeleted; }
            set { _IsDeleted = value; }
        }
        private bool _IsDeleted = false;

        /// <summary>
        /// long.MinValue: no advanced rule.
        /// </summary>
        [DBProp("AdvancedNotificationID")]
        public long AdvancedNotificationID
        {
            get { return _AdvancedNotificationID; }
            set { _AdvancedNotificationID = value; }
        }
        private long _AdvancedNotificationID = long.MinValue;

        [DBProp("CanAutoAcknowledge")]
        public bool CanAutoAcknowledge
        {
            get { return _CanAutoAcknowledge; }
            set { _CanAutoAcknowledge = value; }
        }
        private bool _CanAutoAcknowledge = false;

        [DBProp("LastSent")]
        public DateTime LastSent
        {
            get { return _LastSent; }
            set { _LastSent = value; }
        }
        private DateTime _LastSent = DateTime.MinValue;

        /// <summary>
        /// Minutes after a send before the notification may be sent again.
        /// </summary>
        [DBProp("Snooze")]
        public int Snooze
        {
            get { return _Snooze; }
            set { _Snooze = value; }
        }
        private int _Snooze = 0;

        /// <summary>
        /// The snooze counts per triggering device instead of for the notification as a whole.
        /// </summary>
        [DBProp("ApplySnoozeByTriggerDevice")]
        public bool ApplySnoozeByTriggerDevice
        {
            get { return _ApplySnoozeByTriggerDevice; }
            set { _ApplySnoozeByTriggerDevice = value; }
        }
        private bool _ApplySnoozeByTriggerDevice = false;

        /// <summary>
        /// Local time of day the window opens; TimeSpan.MinValue (with EndTime) means all day.
        /// </summary>
        [DBProp("StartTime")]
        public TimeSpan StartTime
        {
            get { return _StartTime; }
            set { _StartTime = value; }
        }
        private TimeSpan _StartTime = TimeSpan.MinValue;

        [DBProp("EndTime")]
        public TimeSpan EndTime
        {
            get { return _EndTime; }
            set { _EndTime = value; }
        }
        private TimeSpan _EndTime = TimeSpan.MinValue;

        public static Notification Load(long id)
        {
            return BaseDBObject.Load<Notification>(id);
        }

        /// <summary>
        /// Each automated notification row with its rule: the Notification columns and the
        /// AutomatedNotification columns in one row.
        /// </summary>
        public static DataTable LoadAutomatedNotification()
        {
            IDbCommand cmd = Database.GetDBCommand(@"SELECT n.*, a.AutomatedNotificationID, a.LastProcessDate, a.TriggerDate
FROM AutomatedNotification a INNER JOIN Notification n ON n.NotificationID = a.NotificationID");
            DataSet ds = Database.ExecuteQuery(cmd);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// True when the local time lies in the window; a window that ends before it starts runs
        /// over midnight.
        /// </summary>
        public bool IsInNotificationWindow(DateTime local)
        {
            if (StartTime == TimeSpan.MinValue || EndTime == TimeSpan.MinValue || StartTime == EndTime)
                return true;
            TimeSpan time = local.TimeOfDay;
            if (StartTime < EndTime)
                return time >= StartTime && time < EndTime;
            return time >= StartTime || time < EndTime;
        }

        /// <summary>
        /// The snooze shared by all devices of the notification: true once Snooze minutes have
        /// passed since it was last sent.
        /// </summary>
        public bool CheckJointSnooze()
        {
            return Snooze <= 0 || LastSent == DateTime.MinValue || LastSent.AddMinutes(Snooze) <= DateTime.UtcNow;
        }

        public List<NotificationRecipient> Recipients()
        {
            return NotificationRecipient.LoadByNotificationID(NotificationID);
        }

        /// <summary>
        /// Records a notification that no device raised.
        /// </summary>
        public void RecordNotification(PacketCache cache, string reading, DateTime readingDate)
        {
            RecordNotification(cache, reading, readingDate, null, null, null, false, long.MinValue, long.MinValue);
        }

        /// <summary>
        /// Opens a NotificationTriggered for the device and records one message for each recipient
        /// without a delay; delayed recipients are escalated later (NotificationTriggered.LoadReady).
        /// </summary>
        public void RecordNotification(PacketCache cache, string reading, DateTime readingDate, Sensor sensor, Gateway gateway, CSNet network, bool isTest, long sensorNotificationID, long gatewayNotificationID)
        {
            NotificationTriggered triggered = new NotificationTriggered();
            triggered.NotificationID = NotificationID;
            triggered.SensorID = sensor != null ? sensor.SensorID : long.MinValue;
            triggered.GatewayID = gateway != null ? gateway.GatewayID : long.MinValue;
            triggered.StartTime = DateTime.UtcNow;
            triggered.Reading = reading;
            triggered.ReadingDate = readingDate;
            triggered.Save();

            foreach (NotificationRecipient recipient in Recipients())
            {
                if (recipient.DelayMinutes > 0)
                    continue;
                if (recipient.NotificationType == eNotificationType.CustomerGroupEmail)
                {
                    foreach (DataRow member in recipient.GroupMembers().Rows)
                    {
                        NotificationRecipient memberRecipient = new NotificationRecipient();
                        memberRecipient.NotificationRecipientID = recipient.NotificationRecipientID;
                        memberRecipient.NotificationID = NotificationID;
                        memberRecipient.CustomerToNotifyID = member["CustomerID"].ToLong();
                        memberRecipient.NotificationType = (eNotificationType)member["NotificationType"].ToInt();
                        Record(cache, reading, readingDate, sensor, gateway, isTest, triggered, memberRecipient);
                    }
                }
                else
                    Record(cache, reading, readingDate, sensor, gateway, isTest, triggered, recipient);
            }

            LastSent = DateTime.UtcNow;
            Save();
        }

        /// <summary>
        /// Records the message of an open NotificationTriggered for one (escalation) recipient; a
        /// group member's CustomerGroupRecipient is saved the first time.
        /// </summary>
        public void RecordNotification(PacketCache cache, string reading, DateTime readingDate, Sensor sensor, Gateway gateway, bool isTest, long sensorNotificationID, CSNet network, NotificationTriggered triggered, NotificationRecipient recipient, CustomerGroupRecipient groupRecipient)
        {
            if (groupRecipient != null && groupRecipient.CustomerGroupRecipientID == long.MinValue)
                groupRecipient.Save();
            Record(cache, reading, readingDate, sensor, gateway, isTest, triggered, recipient);
        }

        private void Record(PacketCache cache, string reading, DateTime readingDate, Sensor sensor, Gateway gateway, bool isTest, NotificationTriggered triggered, NotificationRecipient recipient)
        {
            Customer customer = Customer.Load(recipient.CustomerToNotifyID);
            if (customer == null || !customer.IsActive || customer.IsDeleted)
                return;

            NotificationRecorded recorded = new NotificationRecorded();
            recorded.NotificationID = NotificationID;
            recorded.NotificationTriggeredID = triggered.NotificationTriggeredID;
            recorded.NotificationRecipientID = recipient.NotificationRecipientID;
            recorded.CustomerID = customer.CustomerID;
            recorded.SensorID = sensor != null ? sensor.SensorID : long.MinValue;
            recorded.GatewayID = gateway != null ? gateway.GatewayID : long.MinValue;
            recorded.NotificationType = recipient.NotificationType;
            recorded.SentTo = customer.NotificationEmail;
            if (recipient.NotificationType == eNotificationType.SMS)
            {
                SMSCarrier carrier = SMSCarrier.Load(customer.SMSCarrierID);
                recorded.SentTo = carrier != null ? carrier.SMSAddress(customer.NotificationPhone) : string.Empty;
            }
            recorded.Subject = (isTest ? "Test: " : "") + (string.IsNullOrEmpty(Subject) ? Name : Subject);
            recorded.Body = NotificationText;
            if (sensor != null)
                recorded.Body += "\r\nSensor: " + sensor.SensorID;
            if (gateway != null)
                recorded.Body += "\r\nGateway: " + gateway.GatewayID;
            recorded.Body += "\r\nReading: " + reading + "\r\nDate: " + readingDate.ToString("yyyy-MM-dd HH:mm:ss");
            recorded.RecordedDate = DateTime.UtcNow;
            recorded.Status = "New";
            recorded.Save();
            cache.RecordedNotifications.Add(recorded);
        }

        /// <summary>
        /// Sends a recorded notification by mail (an SMS goes to the carrier's mail gateway) and
        /// marks it sent; a failure marks it for the retry job and is thrown on.
        /// </summary>
        public static void SendNotification(NotificationRecorded recorded, PacketCache cache)
        {
            if (recorded.Status == "Sent")
                return;
            try
            {
                Notification notification = Load(recorded.NotificationID);
                using (MailMessage mail = new MailMessage())
                {
                    mail.To.Add(new MailAddress(recorded.SentTo));
                    mail.Subject = recorded.Subject;
                    mail.Body = recorded.Body;
                    mail.IsBodyHtml = false;
                    BelvadorUtil.SendMail(mail, notification != null ? Account.Load(notification.AccountID) : null);
                }
                recorded.Status = "Sent";
                recorded.SentDate = DateTime.UtcNow;
                recorded.Save();
            }
            catch
            {
                recorded.Status = "Failed";
                recorded.RetryCount++;
                recorded.Save();
                throw;
            }
        }
    }
}

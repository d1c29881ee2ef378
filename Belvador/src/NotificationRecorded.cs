/*
 * Maps the NotificationRecorded table, with one row per message produced for a trigger and a
 * recipient, and finds the failed rows that may be sent again. Each row keeps its ids, the address
 * and text used, the recorded and sent times, a Status string and a RetryCount. LoadEmailRetries
 * selects only by the last two of these, so the code that sends messages must keep both up to date
 * for retries to work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// One message of a notification to one recipient; Status New, Sent or Failed
    /// (Failed ones are retried by PostProccessingNotification up to three times).
    /// </summary>
    [DBClass("NotificationRecorded")]
    public partial class NotificationRecorded : BaseDBObject
    {
        /// <summary>
        /// The ids start at long.MinValue until they are assigned or loaded.
        /// </summary>
        [DBProp("NotificationRecordedID", IsPrimaryKey = true)]
        public long NotificationRecordedID
        {
            get { return _NotificationRecordedID; }
            set { _NotificationRecordedID = value; }
        }
        private long _NotificationRecordedID = long.MinValue;

        [DBProp("NotificationID")]
        public long NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }
        private long _NotificationID = long.MinValue;

        [DBProp("NotificationTriggeredID")]
        public long NotificationTriggeredID
        {
            get { return _NotificationTriggeredID; }
            set { _NotificationTriggeredID = value; }
        }
        private long _NotificationTriggeredID = long.MinValue;

        /// <summary>
        /// This id, together with NotificationTriggeredID and CustomerID, names one message.
        /// NotificationTriggered.LoadReady only offers an escalation when no row matches all three,
        /// so saving this row stops that escalation from being offered again.
        /// </summary>
        [DBProp("NotificationRecipientID")]
        public long NotificationRecipientID
        {
            get { return _NotificationRecipientID; }
            set { _NotificationRecipientID = value; }
        }
        private long _NotificationRecipientID = long.MinValue;

        [DBProp("CustomerID")]
        public long CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }
        private long _CustomerID = long.MinValue;

        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = long.MinValue;

        [DBProp("GatewayID")]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        private long _GatewayID = long.MinValue;

        /// <summary>
        /// A new row defaults to Email until the type is set.
        /// </summary>
        [DBProp("NotificationType")]
        public eNotificationType NotificationType
        {
            get { return _NotificationType; }
            set { _NotificationType = value; }
        }
        private eNotificationType _NotificationType = eNotificationType.Email;

        /// <summary>
        /// SentTo and Subject are declared with a length of up to 255 characters, and Body up to
        /// 4000.
        /// </summary>
        [DBProp("SentTo", MaxLength = 255)]
        public string SentTo
        {
            get { return _SentTo; }
            set { _SentTo = value; }
        }
        private string _SentTo = string.Empty;

        [DBProp("Subject", MaxLength = 255)]
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }
        private string _Subject = string.Empty;

        [DBProp("Body", MaxLength = 4000)]
        public string Body
        {
            get { return _Body; }
            set { _Body = value; }
        }
        private string _Body = string.Empty;

        [DBProp("RecordedDate")]
        public DateTime RecordedDate
        {
            get { return _RecordedDate; }
            set { _RecordedDate = value; }
        }
        private DateTime _RecordedDate = DateTime.MinValue;

        /// <summary>
        /// RecordedDate and SentDate stay DateTime.MinValue until they are assigned.
        /// </summary>
        [DBProp("SentDate")]
        public DateTime SentDate
        {
            get { return _SentDate; }
            set { _SentDate = value; }
        }
        private DateTime _SentDate = DateTime.MinValue;

        /// <summary>
        /// This is compared as plain text. LoadEmailRetries matches the exact string "Failed", so a
        /// row with any other spelling is never picked up for a retry.
        /// </summary>
        [DBProp("Status", MaxLength = 20)]
        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        private string _Status = string.Empty;

        /// <summary>
        /// The count starts at 0. Once it reaches 3, LoadEmailRetries stops returning the row.
        /// </summary>
        [DBProp("RetryCount")]
        public int RetryCount
        {
            get { return _RetryCount; }
            set { _RetryCount = value; }
        }
        private int _RetryCount = 0;

        public static NotificationRecorded Load(long id)
        {
            return BaseDBObject.Load<NotificationRecorded>(id);
        }

        /// <summary>
        /// Mail messages whose send failed, fewer than three times so far.
        /// </summary>
        public static List<NotificationRecorded> LoadEmailRetries()
        {
            // The rows come back oldest first by RecordedDate. For example, a Failed row with
            // RetryCount 2 is returned, but one with RetryCount 3 is not.
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM NotificationRecorded WHERE Status = @Status AND RetryCount < @MaxRetries ORDER BY RecordedDate");
            cmd.Parameters.Add(Database.GetParameter("@Status", "Failed"));
            // The limit is passed as a parameter, so changing the 3 here changes how many retries
            // a message can get.
            cmd.Parameters.Add(Database.GetParameter("@MaxRetries", 3));
            return BaseDBObject.Load<NotificationRecorded>(Database.ExecuteQuery(cmd).Tables[0]);
        }
    }
}

/*
 * Maps notification trigger rows and finds the escalations that are due to be sent. LoadReady runs
 * one joined query that pairs open triggers with their delayed recipients. It then loads each
 * distinct trigger and recipient once to check the delay against the current UTC time, and keeps
 * only the rows past their delay. Finally it calls LoadIn once per related table to fetch the rows
 * those kept rows name, and returns them in a DataSet whose table order callers rely on.
 * LoadActiveByNotificationID is a simpler lookup that filters on acknowledgement alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// One raising of a notification by a device, open until acknowledged; recipients with a
    /// delay are escalated from it.
    /// </summary>
    [DBClass("NotificationTriggered")]
    public partial class NotificationTriggered : BaseDBObject
    {
        /// <summary>
        /// The ids start at long.MinValue until set, which is the same value LoadIn skips as
        /// meaning no id.
        /// </summary>
        [DBProp("NotificationTriggeredID", IsPrimaryKey = true)]
        public long NotificationTriggeredID
        {
            get { return _NotificationTriggeredID; }
            set { _NotificationTriggeredID = value; }
        }
        private long _NotificationTriggeredID = long.MinValue;

        [DBProp("NotificationID")]
        public long NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }
        private long _NotificationID = long.MinValue;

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
        /// LoadReady measures each recipient's delay from this time and compares the result with
        /// DateTime.UtcNow, so the value must be in UTC for escalations to fire on time.
        /// </summary>
        [DBProp("StartTime")]
        public DateTime StartTime
        {
            get { return _StartTime; }
            set { _StartTime = value; }
        }
        private DateTime _StartTime = DateTime.MinValue;

        [DBProp("Reading", MaxLength = 255)]
        public string Reading
        {
            get { return _Reading; }
            set { _Reading = value; }
        }
        private string _Reading = string.Empty;

        [DBProp("ReadingDate")]
        public DateTime ReadingDate
        {
            get { return _ReadingDate; }
            set { _ReadingDate = value; }
        }
        private DateTime _ReadingDate = DateTime.MinValue;

        [DBProp("AcknowledgedBy")]
        public long AcknowledgedBy
        {
            get { return _AcknowledgedBy; }
            set { _AcknowledgedBy = value; }
        }
        private long _AcknowledgedBy = long.MinValue;

        /// <summary>
        /// A trigger counts as open while the AcknowledgedTime column is NULL, and both queries
        /// below filter on that.
        /// </summary>
        [DBProp("AcknowledgedTime")]
        public DateTime AcknowledgedTime
        {
            get { return _AcknowledgedTime; }
            set { _AcknowledgedTime = value; }
        }
        private DateTime _AcknowledgedTime = DateTime.MinValue;

        [DBProp("AcknowledgeMethod", MaxLength = 50)]
        public string AcknowledgeMethod
        {
            get { return _AcknowledgeMethod; }
            set { _AcknowledgeMethod = value; }
        }
        private string _AcknowledgeMethod = string.Empty;

        public static NotificationTriggered Load(long id)
        {
            return BaseDBObject.Load<NotificationTriggered>(id);
        }

        /// <summary>
        /// When the condition stopped holding (DateTime.MinValue while it still holds).
        /// </summary>
        [DBProp("ResetTime")]
        public DateTime resetTime
        {
            get { return _resetTime; }
            set { _resetTime = value; }
        }
        private DateTime _resetTime = DateTime.MinValue;

        /// <summary>
        /// The triggers of the notification not yet acknowledged.
        /// </summary>
        public static List<NotificationTriggered> LoadActiveByNotificationID(long notificationID)
        {
            // This filters only on acknowledgement, so a trigger that was already reset but never
            // acknowledged is still returned here, unlike in LoadReady.
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM NotificationTriggered WHERE NotificationID = @NotificationID AND AcknowledgedTime IS NULL");
            cmd.Parameters.Add(Database.GetParameter("@NotificationID", notificationID));
            return BaseDBObject.Load<NotificationTriggered>(Database.ExecuteQuery(cmd).Tables[0]);
        }

        /// <summary>
        /// The escalations that are due: each open trigger (not acknowledged, not reset) of an
        /// active notification with each delayed recipient whose delay has passed and who has no
        /// message for it yet; a group recipient gives one row per group member. Table 0 holds
        /// those rows, tables 1-9 the Notification, NotificationTriggered, NotificationRecipient,
        /// SensorNotification, GatewayNotification, Sensor, Gateway, CSNet and
        /// CustomerGroupRecipient rows they name.
        /// </summary>
        public static DataSet LoadReady()
        {
            // The joins pair each trigger with every recipient of its notification. The
            // CustomerGroupLink join matches only for group recipients and gives one row per
            // member; for other recipients its columns are NULL, so each COALESCE falls back to
            // the recipient's own customer and type. The OR in WHERE drops groups that have no
            // members. The NOT EXISTS drops any trigger, recipient and customer that already have
            // a NotificationRecorded row, so each escalation is offered only once. CSNetID is
            // taken from the sensor, or from the gateway when there is no sensor.
            const string ready = @"SELECT n.NotificationID, t.NotificationTriggeredID, r.NotificationRecipientID,
    sn.SensorNotificationID, t.SensorID, gn.GatewayNotificationID, t.GatewayID,
    COALESCE(s.CSNetID, g.CSNetID) AS CSNetID,
    COALESCE(l.CustomerID, r.CustomerToNotifyID) AS CustomerID, l.CustomerGroupLinkID,
    COALESCE(l.NotificationType, r.NotificationType) AS eNotificationType
FROM NotificationTriggered t
INNER JOIN Notification n ON n.NotificationID = t.NotificationID
INNER JOIN NotificationRecipient r ON r.NotificationID = n.NotificationID
LEFT JOIN CustomerGroupLink l ON r.NotificationType = @GroupType AND l.CustomerGroupID = r.CustomerToNotifyID
LEFT JOIN SensorNotification sn ON sn.NotificationID = n.NotificationID AND sn.SensorID = t.SensorID
LEFT JOIN GatewayNotification gn ON gn.NotificationID = n.NotificationID AND gn.GatewayID = t.GatewayID
LEFT JOIN Sensor s ON s.SensorID = t.SensorID
LEFT JOIN Gateway g ON g.GatewayID = t.GatewayID
WHERE n.IsActive = 1 AND n.IsDeleted = 0 AND t.AcknowledgedTime IS NULL AND t.ResetTime IS NULL
    AND r.DelayMinutes > 0 AND t.StartTime <= @Now AND (r.NotificationType <> @GroupType OR l.CustomerGroupLinkID IS NOT NULL)
    AND NOT EXISTS (SELECT 1 FROM NotificationRecorded x WHERE x.NotificationTriggeredID = t.NotificationTriggeredID
        AND x.NotificationRecipientID = r.NotificationRecipientID AND x.CustomerID = COALESCE(l.CustomerID, r.CustomerToNotifyID))";

            // The delay is compared in code, as date arithmetic differs between databases.
            IDbCommand cmd = Database.GetDBCommand(ready + ";");
            // The group type is passed as an int so it compares directly with the stored type
            // column.
            cmd.Parameters.Add(Database.GetParameter("@GroupType", (int)eNotificationType.CustomerGroupEmail));
            // In SQL, @Now only keeps triggers that have already started; each recipient's own
            // delay is applied in the loop below.
            cmd.Parameters.Add(Database.GetParameter("@Now", DateTime.UtcNow));
            DataTable rows = Database.ExecuteQuery(cmd).Tables[0];
            // Clone copies only the columns, so due starts empty with the same schema, and
            // ImportRow copies the rows that pass the check.
            DataTable due = rows.Clone();
            // These caches load each trigger and recipient once per call, even though a group
            // recipient gives many rows that share the same two ids.
            Dictionary<long, NotificationTriggered> triggers = new Dictionary<long, NotificationTriggered>();
            Dictionary<long, NotificationRecipient> recipients = new Dictionary<long, NotificationRecipient>();
            foreach (DataRow row in rows.Rows)
            {
                long triggeredID = row["NotificationTriggeredID"].ToLong();
                long recipientID = row["NotificationRecipientID"].ToLong();
                if (!triggers.ContainsKey(triggeredID)) triggers[triggeredID] = Load(triggeredID);
                if (!recipients.ContainsKey(recipientID)) recipients[recipientID] = NotificationRecipient.Load(recipientID);
                // For example, a StartTime of 10:00 with DelayMinutes 15 gives 10:15. At 10:10 the
                // row is dropped even though the query returned it, and from 10:15 on it is kept.
                // Note that UtcNow is read again here rather than reusing the @Now value.
                if (triggers[triggeredID].StartTime.AddMinutes(recipients[recipientID].DelayMinutes) <= DateTime.UtcNow)
                    due.ImportRow(row);
            }

            // The order of these Add calls fixes the table indexes that callers read by position,
            // so inserting or reordering a table shifts every index after it.
            DataSet ds = new DataSet();
            ds.Tables.Add(due);
            ds.Tables.Add(LoadIn("Notification", "NotificationID", due, "NotificationID"));
            ds.Tables.Add(LoadIn("NotificationTriggered", "NotificationTriggeredID", due, "NotificationTriggeredID"));
            ds.Tables.Add(LoadIn("NotificationRecipient", "NotificationRecipientID", due, "NotificationRecipientID"));
            // SensorNotificationID, GatewayNotificationID, SensorID, GatewayID and
            // CustomerGroupLinkID can come from LEFT JOINs. Rows where the value converts to
            // long.MinValue add nothing to these lookups.
            ds.Tables.Add(LoadIn("SensorNotification", "SensorNotificationID", due, "SensorNotificationID"));
            ds.Tables.Add(LoadIn("GatewayNotification", "GatewayNotificationID", due, "GatewayNotificationID"));
            ds.Tables.Add(LoadIn("Sensor", "SensorID", due, "SensorID"));
            ds.Tables.Add(LoadIn("Gateway", "GatewayID", due, "GatewayID"));
            ds.Tables.Add(LoadIn("CSNet", "CSNetID", due, "CSNetID"));
            ds.Tables.Add(LoadIn("CustomerGroupRecipient", "CustomerGroupLinkID", due, "CustomerGroupLinkID"));
            return ds;
        }

        /// <summary>
        /// The rows of a table whose key is among the values of a column of the ready rows.
        /// </summary>
        private static DataTable LoadIn(string table, string key, DataTable rows, string column)
        {
            // The parameters are added first and the command text is set last, once the list of
            // parameter names is known.
            IDbCommand cmd = Database.GetDBCommand();
            List<string> names = new List<string>();
            HashSet<long> ids = new HashSet<long>();
            foreach (DataRow row in rows.Rows)
            {
                long id = row[column].ToLong();
                // HashSet.Add returns false for an id it already holds. For example, column values
                // 5, 5 and 7 give two parameters, @p0 = 5 and @p1 = 7.
                if (id != long.MinValue && ids.Add(id))
                {
                    names.Add("@p" + names.Count);
                    cmd.Parameters.Add(Database.GetParameter(names[names.Count - 1], id));
                }
            }
            // Only the ids are sent as parameters; the table and key names are formatted into the
            // text. With no ids the clause becomes IN (NULL), which matches no rows, so the result
            // is still a table with the right columns but nothing in it.
            cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1} IN ({2})", table, key, names.Count > 0 ? string.Join(",", names) : "NULL");
            DataSet loaded = Database.ExecuteQuery(cmd);
            DataTable result = loaded.Tables[0];
            // A DataTable can belong to only one DataSet, so it must be removed from the one
            // returned by the query before LoadReady can add it to its own.
            loaded.Tables.Remove(result);
            // A DataSet requires distinct table names, so each table is renamed to its source
            // table name, which also lets callers find it by name.
            result.TableName = table;
            return result;
        }
    }
}

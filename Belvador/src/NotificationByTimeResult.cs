/*
 * Builds the list of timed notifications due at a given UTC time. One query joins
 * NotificationByTime to Notification, the account's time zone and the SensorNotification of the
 * selected sensor. It keeps active, non-deleted notifications whose next evaluation date is unset
 * or reached. Each row fills the Notification base fields through Load(row). The matching
 * NotificationByTime is then reloaded by ID and its schedule fields are copied onto the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A timed notification due for evaluation: the Notification with its NotificationByTime and
    /// its account's time zone.
    /// </summary>
    public partial class NotificationByTimeResult : Notification
    {
        /// <summary>
        /// These values are copies taken at load time and are not linked to the NotificationByTime
        /// property; updating that object, for example its NextEvaluationDate, leaves these
        /// unchanged.
        /// </summary>
        public long NotificationByTimeID { get; set; } = long.MinValue;
        public DateTime NextEvaluationDate { get; set; } = DateTime.MinValue;
        public long TimeZoneID { get; set; } = long.MinValue;
        public long SelectedSensorID { get; set; } = long.MinValue;
        public long SensorNotificationID { get; set; } = long.MinValue;
        public int ScheduledHour { get; set; }
        public int ScheduledMinute { get; set; }
        public NotificationByTime NotificationByTime { get; set; }

        /// <summary>
        /// Active timed notifications whose next evaluation date has come (or was never set).
        /// </summary>
        public static List<NotificationByTimeResult> LoadTimedNotification(DateTime utcNow)
        {
            // The extra columns get aliases so they do not clash with same-named columns of n.*.
            // The LEFT JOINs keep notifications with no matching account or sensor notification,
            // with those columns null.
            IDbCommand cmd = Database.GetDBCommand(@"SELECT n.*, a.TimeZoneID AS AccountTimeZoneID, sn.SensorNotificationID AS SelectedSensorNotificationID, t.NotificationByTimeID AS TimedID
FROM NotificationByTime t INNER JOIN Notification n ON n.NotificationID = t.NotificationID
LEFT JOIN Account a ON a.AccountID = n.AccountID
LEFT JOIN SensorNotification sn ON sn.NotificationID = n.NotificationID AND sn.SensorID = t.SelectedSensorID
WHERE n.IsActive = 1 AND n.IsDeleted = 0 AND (t.NextEvaluationDate IS NULL OR t.NextEvaluationDate <= @Now)");
            // The caller supplies the instant, so one run can use the same now for both selecting
            // and rescheduling.
            cmd.Parameters.Add(Database.GetParameter("@Now", Database.ToDBValue(utcNow, null)));
            List<NotificationByTimeResult> list = new List<NotificationByTimeResult>();
            foreach (DataRow row in Database.ExecuteQuery(cmd).Tables[0].Rows)
            {
                NotificationByTimeResult item = new NotificationByTimeResult();
                item.Load(row);
                // One extra load per row: the schedule fields come from this reloaded row, not
                // from the query's columns.
                item.NotificationByTime = NotificationByTime.Load(row["TimedID"].ToLong());
                item.NotificationByTimeID = item.NotificationByTime.NotificationByTimeID;
                item.NextEvaluationDate = item.NotificationByTime.NextEvaluationDate;
                item.SelectedSensorID = item.NotificationByTime.SelectedSensorID;
                item.ScheduledHour = item.NotificationByTime.ScheduledHour;
                item.ScheduledMinute = item.NotificationByTime.ScheduledMinute;
                // The aliased columns are read by their aliases; the time zone is the account's,
                // for turning the scheduled hour and minute into a local time.
                item.TimeZoneID = row["AccountTimeZoneID"].ToLong();
                item.SensorNotificationID = row["SelectedSensorNotificationID"].ToLong();
                list.Add(item);
            }
            return list;
        }
    }
}

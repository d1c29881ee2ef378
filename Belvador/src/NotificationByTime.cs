/*
 * Maps the schedule row of a timed notification and moves its next evaluation date.
 * UpdateNextEvaluationDate writes the new date straight to the row whose ID is passed in, whatever
 * object it is called on. It copies the value into this object only when that ID is its own.
 * NotificationByTimeResult.LoadTimedNotification selects rows whose NextEvaluationDate is null or
 * not after now, so moving this date forward keeps a row from being picked again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// When a timed notification (NotificationClass "Timed") next fires: daily at ScheduledHour:
    /// ScheduledMinute local time, with the last reading of SelectedSensorID.
    /// </summary>
    [DBClass("NotificationByTime")]
    public partial class NotificationByTime : BaseDBObject
    {
        [DBProp("NotificationByTimeID", IsPrimaryKey = true)]
        public long NotificationByTimeID
        {
            get { return _NotificationByTimeID; }
            set { _NotificationByTimeID = value; }
        }
        private long _NotificationByTimeID = long.MinValue;

        [DBProp("NotificationID")]
        public long NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }
        private long _NotificationID = long.MinValue;

        [DBProp("SelectedSensorID")]
        public long SelectedSensorID
        {
            get { return _SelectedSensorID; }
            set { _SelectedSensorID = value; }
        }
        private long _SelectedSensorID = long.MinValue;

        [DBProp("ScheduledHour")]
        public int ScheduledHour
        {
            get { return _ScheduledHour; }
            set { _ScheduledHour = value; }
        }
        private int _ScheduledHour = 0;

        [DBProp("ScheduledMinute")]
        public int ScheduledMinute
        {
            get { return _ScheduledMinute; }
            set { _ScheduledMinute = value; }
        }
        private int _ScheduledMinute = 0;

        [DBProp("NextEvaluationDate")]
        public DateTime NextEvaluationDate
        {
            get { return _NextEvaluationDate; }
            set { _NextEvaluationDate = value; }
        }
        private DateTime _NextEvaluationDate = DateTime.MinValue;

        public static NotificationByTime Load(long id)
        {
            return BaseDBObject.Load<NotificationByTime>(id);
        }

        /// <summary>
        /// Writes one column with a direct UPDATE instead of Save, so other fields of the row are
        /// left as they are in the database.
        /// </summary>
        public void UpdateNextEvaluationDate(long notificationByTimeID, DateTime nextEvaluationDate)
        {
            IDbCommand cmd = Database.GetDBCommand("UPDATE NotificationByTime SET NextEvaluationDate = @NextEvaluationDate WHERE NotificationByTimeID = @NotificationByTimeID");
            cmd.Parameters.Add(Database.GetParameter("@NextEvaluationDate", Database.ToDBValue(nextEvaluationDate, null)));
            cmd.Parameters.Add(Database.GetParameter("@NotificationByTimeID", notificationByTimeID));
            Database.ExecuteNonQuery(cmd);
            // If another row's ID was passed, the database changes but this object keeps its old
            // date.
            if (notificationByTimeID == NotificationByTimeID)
                NextEvaluationDate = nextEvaluationDate;
        }
    }
}

/*
 * Tracks periodic jobs by class name, each with the time it last ran and its interval. A scheduler
 * calls Ready to decide whether to start a task, then MarkAsRan, which stamps the current UTC time
 * and saves the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A job the server's clock may start: ready once Frequency has passed since LastRun.
    /// </summary>
    [DBClass("ScheduledTasks")]
    public partial class ScheduledTasks : BaseDBObject
    {
        [DBProp("ScheduledTaskID", IsPrimaryKey = true)]
        public long ScheduledTaskID
        {
            get { return _ScheduledTaskID; }
            set { _ScheduledTaskID = value; }
        }
        private long _ScheduledTaskID = long.MinValue;

        [DBProp("ClassName", MaxLength = 255)]
        public string ClassName
        {
            get { return _ClassName; }
            set { _ClassName = value; }
        }
        private string _ClassName = string.Empty;

        [DBProp("LastRun")]
        public DateTime LastRun
        {
            get { return _LastRun; }
            set { _LastRun = value; }
        }
        private DateTime _LastRun = DateTime.MinValue;

        [DBProp("Frequency")]
        public TimeSpan Frequency
        {
            get { return _Frequency; }
            set { _Frequency = value; }
        }
        private TimeSpan _Frequency = TimeSpan.MinValue;

        public static ScheduledTasks Load(long id)
        {
            return BaseDBObject.Load<ScheduledTasks>(id);
        }

        public static List<ScheduledTasks> LoadAll()
        {
            return LoadAll<ScheduledTasks>();
        }

        public bool Ready()
        {
            // The order matters: the two MinValue checks short-circuit before LastRun.Add, and
            // LastRun.Add(TimeSpan.MinValue) would throw ArgumentOutOfRangeException. An unset
            // LastRun or Frequency makes the task ready on every check. Example: LastRun 10:00 UTC
            // with a Frequency of one hour is ready from 11:00 UTC.
            return LastRun == DateTime.MinValue || Frequency == TimeSpan.MinValue || LastRun.Add(Frequency) <= DateTime.UtcNow;
        }

        public void MarkAsRan()
        {
            // UTC to match the comparison in Ready; Save stores the new LastRun at once.
            LastRun = DateTime.UtcNow;
            Save();
        }
    }
}

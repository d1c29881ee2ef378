/*
 * Holds one stored record per run of a report schedule, mapped to the ReportScheduleResult table
 * through the DBClass and DBProp attributes on BaseDBObject. ReportScheduleID ties the run to its
 * schedule. ResultType records the last stage the run reached, and Result holds the closing text,
 * so a failed run shows both where and why it stopped.
 */
using System;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// One run of a report schedule: how far it got, how long it took and who was sent the mail.
    /// </summary>
    [DBClass("ReportScheduleResult")]
    public partial class ReportScheduleResult : BaseDBObject
    {
        [DBProp("ReportScheduleResultID", IsPrimaryKey = true)]
        public long ReportScheduleResultID
        {
            get { return _ReportScheduleResultID; }
            set { _ReportScheduleResultID = value; }
        }
        /// <summary>
        /// Starts at long.MinValue, the same default Report.ReportID uses, until a value is set or
        /// loaded.
        /// </summary>
        private long _ReportScheduleResultID = long.MinValue;

        [DBProp("ReportScheduleID")]
        public long ReportScheduleID
        {
            get { return _ReportScheduleID; }
            set { _ReportScheduleID = value; }
        }
        private long _ReportScheduleID = long.MinValue;

        [DBProp("RunDate")]
        public DateTime RunDate
        {
            get { return _RunDate; }
            set { _RunDate = value; }
        }
        private DateTime _RunDate = DateTime.MinValue;

        [DBProp("ResultType")]
        public eReportScheduleResultType ResultType
        {
            get { return _ResultType; }
            set { _ResultType = value; }
        }
        /// <summary>
        /// Starts at Running, value 0, so a run whose stage is never advanced reads as still
        /// running.
        /// </summary>
        private eReportScheduleResultType _ResultType = eReportScheduleResultType.Running;

        [DBProp("QueryRuntime")]
        public TimeSpan QueryRuntime
        {
            get { return _QueryRuntime; }
            set { _QueryRuntime = value; }
        }
        /// <summary>
        /// Starts at TimeSpan.MinValue, a negative span, so an unset duration differs from a zero
        /// one.
        /// </summary>
        private TimeSpan _QueryRuntime = TimeSpan.MinValue;

        [DBProp("ProcessingRuntime")]
        public TimeSpan ProcessingRuntime
        {
            get { return _ProcessingRuntime; }
            set { _ProcessingRuntime = value; }
        }
        private TimeSpan _ProcessingRuntime = TimeSpan.MinValue;

        /// <summary>
        /// Comma-joined addresses, each followed by a comma.
        /// </summary>
        [DBProp("Recipients", MaxLength = 4000)]
        public string Recipients
        {
            get { return _Recipients; }
            set { _Recipients = value; }
        }
        /// <summary>
        /// Two recipients A and B are stored as "A,B,". Splitting on commas therefore leaves an
        /// empty last entry.
        /// </summary>
        private string _Recipients = string.Empty;

        /// <summary>
        /// "Success" or the message of the error that ended the run.
        /// </summary>
        [DBProp("Result", MaxLength = 4000)]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; }
        }
        private string _Result = string.Empty;
    }
}

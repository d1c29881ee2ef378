/*
 * Stores when a report runs for an account and which customers receive it. LoadReady picks the
 * active schedules that have never run, or that repeat and last ran before today's UTC midnight;
 * deciding whether a picked schedule is really due is left to the code that receives the list.
 * Account and Report are loaded on first read and cached, and the AccountID and ReportID setters
 * drop the cache so a changed ID never returns the old object. Load(id, account) lets a caller
 * that already holds the account skip loading it again. DistributionList gives the recipients as
 * ReportScheduleDistribution rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// When a report runs for an account and who receives it. ScheduledReportEngine decides from
    /// ScheduleType and Schedule whether a loaded schedule is due today.
    /// </summary>
    [DBClass("ReportSchedule")]
    public partial class ReportSchedule : BaseDBObject
    {
        [DBProp("ReportScheduleID", IsPrimaryKey = true)]
        public long ReportScheduleID
        {
            get { return _ReportScheduleID; }
            set { _ReportScheduleID = value; }
        }
        private long _ReportScheduleID = long.MinValue;

        /// <summary>
        /// Stored HTML-encoded.
        /// </summary>
        [DBProp("Name", MaxLength = 255)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            // Clearing _Account makes the next Account read load the account for the new ID
            // instead of returning the one cached for the old ID.
            set { _AccountID = value; _Account = null; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("ReportID")]
        public long ReportID
        {
            get { return _ReportID; }
            // Same rule as AccountID: the cached Report is dropped so the next read loads the
            // report for the new ID.
            set { _ReportID = value; _Report = null; }
        }
        private long _ReportID = long.MinValue;

        /// <summary>
        /// LoadReady does not filter on StartDate or EndDate.
        /// </summary>
        [DBProp("StartDate")]
        public DateTime StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }
        private DateTime _StartDate = DateTime.MinValue;

        [DBProp("EndDate")]
        public DateTime EndDate
        {
            get { return _EndDate; }
            set { _EndDate = value; }
        }
        private DateTime _EndDate = DateTime.MinValue;

        [DBProp("ScheduleType")]
        public eReportScheduleType ScheduleType
        {
            get { return _ScheduleType; }
            set { _ScheduleType = value; }
        }
        /// <summary>
        /// A schedule left at this default is returned by LoadReady only while LastRunDate is null,
        /// so it is picked for a single run.
        /// </summary>
        private eReportScheduleType _ScheduleType = eReportScheduleType.NoRepeat;

        /// <summary>
        /// Weekly: day of the week, 1 = Sunday to 7 = Saturday. Monthly: day of the month.
        /// </summary>
        [DBProp("Schedule", MaxLength = 50)]
        public string Schedule
        {
            get { return _Schedule; }
            set { _Schedule = value; }
        }
        private string _Schedule = string.Empty;

        [DBProp("IsActive")]
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }
        private bool _IsActive = true;

        [DBProp("SendAsAttachment")]
        public bool SendAsAttachment
        {
            get { return _SendAsAttachment; }
            set { _SendAsAttachment = value; }
        }
        private bool _SendAsAttachment = false;

        /// <summary>
        /// LoadReady compares this to the UTC date, so values written here should be UTC; a NULL
        /// column marks a schedule that has never run.
        /// </summary>
        [DBProp("LastRunDate")]
        public DateTime LastRunDate
        {
            get { return _LastRunDate; }
            set { _LastRunDate = value; }
        }
        private DateTime _LastRunDate = DateTime.MinValue;

        [DBProp("LastReportScheduleResultID")]
        public long LastReportScheduleResultID
        {
            get { return _LastReportScheduleResultID; }
            set { _LastReportScheduleResultID = value; }
        }
        private long _LastReportScheduleResultID = long.MinValue;

        public Account Account
        {
            get
            {
                // Loaded on the first read and kept until AccountID is set; Load(id, account) can
                // fill it beforehand.
                if (_Account == null) _Account = Account.Load(AccountID);
                return _Account;
            }
        }
        private Account _Account;

        public Report Report
        {
            get
            {
                if (_Report == null) _Report = Report.Load(ReportID);
                return _Report;
            }
        }
        private Report _Report;

        public List<ReportScheduleDistribution> DistributionList
        {
            // Queries the distribution rows on every read and returns a new list, so read it once
            // into a local before looping.
            get { return ReportScheduleDistribution.LoadByReportScheduleID(ReportScheduleID); }
        }

        /// <summary>
        /// The given account, when not null, is used as the schedule's account instead of loading it.
        /// </summary>
        public static ReportSchedule Load(long id, Account account)
        {
            ReportSchedule schedule = BaseDBObject.Load<ReportSchedule>(id);
            // The supplied account is used only when its ID matches the schedule's AccountID;
            // otherwise the schedule loads its own account on first read. A null schedule is
            // returned as it is.
            if (schedule != null && account != null && account.AccountID == schedule.AccountID) schedule._Account = account;
            return schedule;
        }

        /// <summary>
        /// Active schedules that have not run yet today (UTC); a NoRepeat schedule only until its
        /// first run.
        /// </summary>
        public static List<ReportSchedule> LoadReady()
        {
            // Example: a Daily schedule last run at 23:00 UTC the previous day is before @Today
            // (00:00 UTC today) and is returned; one run at 00:30 UTC today is not returned until
            // the next UTC day. A NoRepeat schedule drops out for good once LastRunDate is set.
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM ReportSchedule WHERE IsActive = 1 AND (LastRunDate IS NULL OR (ScheduleType <> @NoRepeat AND LastRunDate < @Today))");
            cmd.Parameters.Add(Database.GetParameter("@NoRepeat", (int)eReportScheduleType.NoRepeat));
            // DateTime.UtcNow.Date is midnight UTC, so the day turns over at UTC midnight whatever
            // the server's local time zone.
            cmd.Parameters.Add(Database.GetParameter("@Today", Database.ToDBValue(DateTime.UtcNow.Date, null)));
            return BaseDBObject.Load<ReportSchedule>(Database.ExecuteQuery(cmd).Tables[0]);
        }
    }

    /// <summary>
    /// One customer on a schedule's distribution list.
    /// </summary>
    [DBClass("ReportScheduleDistribution")]
    public partial class ReportScheduleDistribution : BaseDBObject
    {
        [DBProp("ReportScheduleDistributionID", IsPrimaryKey = true)]
        public long ReportScheduleDistributionID
        {
            get { return _ReportScheduleDistributionID; }
            set { _ReportScheduleDistributionID = value; }
        }
        private long _ReportScheduleDistributionID = long.MinValue;

        [DBProp("ReportScheduleID")]
        public long ReportScheduleID
        {
            get { return _ReportScheduleID; }
            set { _ReportScheduleID = value; }
        }
        private long _ReportScheduleID = long.MinValue;

        [DBProp("CustomerID")]
        public long CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }
        private long _CustomerID = long.MinValue;

        public static List<ReportScheduleDistribution> LoadByReportScheduleID(long reportScheduleID)
        {
            // Every distribution row whose ReportScheduleID equals the given ID.
            return LoadByForeignKey<ReportScheduleDistribution>("ReportScheduleID", reportScheduleID);
        }
    }
}

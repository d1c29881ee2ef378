/*
 * Records report files that are kept in storage rather than attached to the mail. Each record ties
 * a file name and GUID to the run (ReportScheduleResultID) that produced the file and to the time
 * it was created. SafeToDeleteList finds the records older than a cutoff; it only reads, so
 * removing the stored files and the rows is up to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A report file put in storage (folder reportfile/{GUID}) instead of being attached; the
    /// mail links to it by GUID and ID.
    /// </summary>
    [DBClass("ScheduledReportsToStorage")]
    public partial class ScheduledReportsToStorage : BaseDBObject
    {
        [DBProp("ScheduledReportsToStorageID", IsPrimaryKey = true)]
        public long ScheduledReportsToStorageID
        {
            get { return _ScheduledReportsToStorageID; }
            set { _ScheduledReportsToStorageID = value; }
        }
        private long _ScheduledReportsToStorageID = long.MinValue;

        [DBProp("GUID", MaxLength = 50)]
        public string GUID
        {
            get { return _GUID; }
            set { _GUID = value; }
        }
        private string _GUID = string.Empty;

        [DBProp("ReportFileName", MaxLength = 255)]
        public string ReportFileName
        {
            get { return _ReportFileName; }
            set { _ReportFileName = value; }
        }
        private string _ReportFileName = string.Empty;

        [DBProp("ReportScheduleResultID")]
        public long ReportScheduleResultID
        {
            get { return _ReportScheduleResultID; }
            set { _ReportScheduleResultID = value; }
        }
        private long _ReportScheduleResultID = long.MinValue;

        [DBProp("DateFileCreated")]
        public DateTime DateFileCreated
        {
            get { return _DateFileCreated; }
            set { _DateFileCreated = value; }
        }
        /// <summary>
        /// The time SafeToDeleteList compares against its cutoff.
        /// </summary>
        private DateTime _DateFileCreated = DateTime.MinValue;

        /// <summary>
        /// Stored files created before the given date.
        /// </summary>
        public static List<ScheduledReportsToStorage> SafeToDeleteList(DateTime lessThanThisDate)
        {
            // Strictly earlier than the cutoff: a file created exactly at lessThanThisDate is left
            // for a later pass.
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM ScheduledReportsToStorage WHERE DateFileCreated < @LessThanThisDate");
            cmd.Parameters.Add(Database.GetParameter("@LessThanThisDate", Database.ToDBValue(lessThanThisDate, null)));
            return BaseDBObject.Load<ScheduledReportsToStorage>(Database.ExecuteQuery(cmd).Tables[0]);
        }
    }
}

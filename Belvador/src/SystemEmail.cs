/*
 * Maps queued system mail rows and picks the ones due for sending. LoadReady selects rows still
 * marked New, plus Failed rows that are flagged for retry and whose RetryCount is below 3. It
 * orders them oldest first, with the ID breaking ties, and then trims the list in memory to the
 * requested count. Each row carries the recipient list, the customer and a SystemEmailContentID
 * key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A system mail queued for SystemEmailProcessing: Status New, Sent or Failed (Failed ones
    /// with DoRetry are sent again, three times at most).
    /// </summary>
    [DBClass("SystemEmail")]
    public partial class SystemEmail : BaseDBObject
    {
        [DBProp("SystemEmailID", IsPrimaryKey = true)]
        public long SystemEmailID
        {
            get { return _SystemEmailID; }
            set { _SystemEmailID = value; }
        }
        private long _SystemEmailID = long.MinValue;

        [DBProp("CustomerID")]
        public long CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }
        private long _CustomerID = long.MinValue;

        [DBProp("ToAddress", MaxLength = 1000)]
        public string ToAddress
        {
            get { return _ToAddress; }
            set { _ToAddress = value; }
        }
        private string _ToAddress = string.Empty;

        [DBProp("CreateDate")]
        public DateTime CreateDate
        {
            get { return _CreateDate; }
            set { _CreateDate = value; }
        }
        private DateTime _CreateDate = DateTime.MinValue;

        /// <summary>
        /// LoadReady matches this column against the literal strings New and Failed, so other
        /// spellings are never picked up.
        /// </summary>
        [DBProp("Status", MaxLength = 20)]
        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        private string _Status = string.Empty;

        [DBProp("DoRetry")]
        public bool DoRetry
        {
            get { return _DoRetry; }
            set { _DoRetry = value; }
        }
        private bool _DoRetry = false;

        /// <summary>
        /// A Failed row is retried while RetryCount is 0, 1 or 2; once it reaches 3, LoadReady
        /// stops returning it.
        /// </summary>
        [DBProp("RetryCount")]
        public int RetryCount
        {
            get { return _RetryCount; }
            set { _RetryCount = value; }
        }
        private int _RetryCount = 0;

        [DBProp("SystemEmailContentID")]
        public long SystemEmailContentID
        {
            get { return _SystemEmailContentID; }
            set { _SystemEmailContentID = value; }
        }
        private long _SystemEmailContentID = long.MinValue;

        public static SystemEmail Load(long id)
        {
            return BaseDBObject.Load<SystemEmail>(id);
        }

        /// <summary>
        /// Up to count mails to send (all of them without a count), oldest first.
        /// </summary>
        public static List<SystemEmail> LoadReady(int count)
        {
            // Ordering by CreateDate and then SystemEmailID keeps the order stable when two mails
            // share a creation time.
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM SystemEmail WHERE Status = @New OR (Status = @Failed AND DoRetry = 1 AND RetryCount < 3) ORDER BY CreateDate, SystemEmailID");
            cmd.Parameters.Add(Database.GetParameter("@New", "New"));
            cmd.Parameters.Add(Database.GetParameter("@Failed", "Failed"));
            // Every matching row is read and built before the count is applied, so a small count
            // still loads the whole backlog.
            List<SystemEmail> list = BaseDBObject.Load<SystemEmail>(Database.ExecuteQuery(cmd).Tables[0]);
            // A count of 0 or below returns the full list. With count 5 and 12 matching rows, the
            // five oldest come back; with count 5 and 3 rows, Take yields all 3.
            return count > 0 ? list.Take(count).ToList() : list;
        }
    }
}

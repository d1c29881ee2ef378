/*
 * Stores one queued push with its retry state and hands out the pushes that are due. LoadReady
 * selects rows that have not succeeded, have been tried fewer than five times and have been idle
 * for at least five minutes, oldest CreateDate first, and stamps each as claimed.
 * ExternalDataSubscription.Send then raises AttemptCount, sets Status and Response and saves
 * again. LastAttemptDate both spaces the retries and marks claimed rows, while AttemptCount caps
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// One push of data to a subscription: retried (ExternalDataSubscriptionRetries) until it succeeds,
    /// five attempts at most, five minutes apart.
    /// </summary>
    [DBClass("ExternalDataSubscriptionAttempt")]
    public partial class ExternalDataSubscriptionAttempt : BaseDBObject
    {
        [DBProp("ExternalDataSubscriptionAttemptID", IsPrimaryKey = true)]
        public long ExternalDataSubscriptionAttemptID
        {
            get { return _ExternalDataSubscriptionAttemptID; }
            set { _ExternalDataSubscriptionAttemptID = value; }
        }
        private long _ExternalDataSubscriptionAttemptID = long.MinValue;

        [DBProp("ExternalDataSubscriptionID")]
        public long ExternalDataSubscriptionID
        {
            get { return _ExternalDataSubscriptionID; }
            set { _ExternalDataSubscriptionID = value; }
        }
        private long _ExternalDataSubscriptionID = long.MinValue;

        [DBProp("Url", MaxLength = 2000)]
        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }
        private string _Url = string.Empty;

        [DBProp("Body", MaxLength = 8000)]
        public string Body
        {
            get { return _Body; }
            set { _Body = value; }
        }
        private string _Body = string.Empty;

        [DBProp("CreateDate")]
        public DateTime CreateDate
        {
            get { return _CreateDate; }
            set { _CreateDate = value; }
        }
        private DateTime _CreateDate = DateTime.MinValue;

        [DBProp("AttemptCount")]
        public int AttemptCount
        {
            get { return _AttemptCount; }
            set { _AttemptCount = value; }
        }
        /// <summary>
        /// Starts at 0. Send raises it before each post, and LoadReady needs it below 5.
        /// </summary>
        private int _AttemptCount = 0;

        [DBProp("LastAttemptDate")]
        public DateTime LastAttemptDate
        {
            get { return _LastAttemptDate; }
            set { _LastAttemptDate = value; }
        }
        /// <summary>
        /// DateTime.MinValue until the attempt is first claimed or sent. LoadReady treats a NULL
        /// date in the table as due.
        /// </summary>
        private DateTime _LastAttemptDate = DateTime.MinValue;

        [DBProp("Status", MaxLength = 20)]
        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        /// <summary>
        /// Send writes "Success" or "Failed". Any other value, including empty or NULL, is retried
        /// while attempts remain.
        /// </summary>
        private string _Status = string.Empty;

        [DBProp("Response", MaxLength = 2000)]
        public string Response
        {
            get { return _Response; }
            set { _Response = value; }
        }
        private string _Response = string.Empty;

        public static ExternalDataSubscriptionAttempt Load(long id)
        {
            return BaseDBObject.Load<ExternalDataSubscriptionAttempt>(id);
        }

        /// <summary>
        /// Up to count attempts due for a retry, oldest first; each is claimed (LastAttemptDate set
        /// to now) so an overlapping run does not send it too.
        /// </summary>
        public static List<ExternalDataSubscriptionAttempt> LoadReady(int count)
        {
            // Status IS NULL is spelled out because NULL <> 'Success' is not true in SQL, so such
            // rows would otherwise be dropped.
            IDbCommand cmd = Database.GetDBCommand(@"SELECT * FROM ExternalDataSubscriptionAttempt WHERE (Status IS NULL OR Status <> @Success) AND AttemptCount < @MaxAttempts
    AND (LastAttemptDate IS NULL OR LastAttemptDate <= @RetryBefore) ORDER BY CreateDate");
            cmd.Parameters.Add(Database.GetParameter("@Success", "Success"));
            cmd.Parameters.Add(Database.GetParameter("@MaxAttempts", 5));
            // Example: a run at 10:00 UTC gives a cut-off of 09:55, so a row last tried at 09:54
            // is due and one tried at 09:57 waits. UTC matches the times Send and this method
            // write.
            cmd.Parameters.Add(Database.GetParameter("@RetryBefore", Database.ToDBValue(DateTime.UtcNow.AddMinutes(-5), null)));
            // Every due row is read and only then trimmed to count in memory, keeping the oldest
            // by CreateDate. A count of 0 or less gives an empty list, since Take returns nothing
            // then.
            List<ExternalDataSubscriptionAttempt> list = BaseDBObject.Load<ExternalDataSubscriptionAttempt>(Database.ExecuteQuery(cmd).Tables[0]).Take(count).ToList();
            foreach (ExternalDataSubscriptionAttempt attempt in list)
            {
                // The claim moves LastAttemptDate to now, so the row fails the five-minute cut-off
                // until Send posts it and stamps it again.
                attempt.LastAttemptDate = DateTime.UtcNow;
                attempt.Save();
            }
            return list;
        }
    }
}

/*
 * Holds an account's outbound data target and performs the push. Send posts an attempt's JSON body
 * to Url with WebClient, then writes the outcome onto that attempt and saves it, on success and on
 * failure alike. The attempt carries all retry state, so a failed Send leaves it counted and
 * marked Failed for ExternalDataSubscriptionAttempt.LoadReady to offer again. LoadByAccountID
 * picks the subscriptions a caller should push to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// An account's outside system its data is pushed to (HTTP POST to Url).
    /// </summary>
    [DBClass("ExternalDataSubscription")]
    public partial class ExternalDataSubscription : BaseDBObject
    {
        [DBProp("ExternalDataSubscriptionID", IsPrimaryKey = true)]
        public long ExternalDataSubscriptionID
        {
            get { return _ExternalDataSubscriptionID; }
            set { _ExternalDataSubscriptionID = value; }
        }
        private long _ExternalDataSubscriptionID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("Url", MaxLength = 2000)]
        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }
        private string _Url = string.Empty;

        [DBProp("IsActive")]
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }
        /// <summary>
        /// New subscriptions start active; LoadByAccountID leaves out those set to false.
        /// </summary>
        private bool _IsActive = true;

        public static ExternalDataSubscription Load(long id)
        {
            return BaseDBObject.Load<ExternalDataSubscription>(id);
        }

        /// <summary>
        /// Posts the attempt's data (JSON) to the subscription's URL and records the outcome on the
        /// attempt; a failure is thrown on after it is recorded.
        /// </summary>
        public void Send(ExternalDataSubscriptionAttempt attempt)
        {
            // Url, count and date are set before posting, so a request that throws still leaves
            // them on the saved attempt. Copying the URL records where this push went, even if the
            // subscription's Url changes later.
            attempt.Url = Url;
            // Raised once per call. LoadReady stops offering the attempt once this reaches 5.
            attempt.AttemptCount++;
            attempt.LastAttemptDate = DateTime.UtcNow;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Encoding = Encoding.UTF8;
                    // A network error or a non-success HTTP status surfaces as an exception from
                    // UploadString and goes to the catch. The reply body is discarded.
                    client.UploadString(Url, "POST", attempt.Body);
                }
                attempt.Status = "Success";
                // Cleared on success, so Response holds only the error text of a failed try.
                attempt.Response = string.Empty;
                attempt.Save();
            }
            catch (Exception ex)
            {
                attempt.Status = "Failed";
                attempt.Response = ex.Message;
                attempt.Save();
                // The plain throw rethrows the original exception with its stack, after the
                // failure is saved, so the caller sees the error and the attempt is already
                // stored.
                throw;
            }
        }

        /// <summary>
        /// The account's active subscriptions.
        /// </summary>
        public static List<ExternalDataSubscription> LoadByAccountID(long accountID)
        {
            // Both columns must match: AccountID equal to the argument and IsActive true.
            return LoadByForeignKeys<ExternalDataSubscription>(new string[] { "AccountID", "IsActive" }, new object[] { accountID, true });
        }
    }
}

/*
 * Holds each account's low-credit warning settings and queues the warning mail. A setting is
 * looked up by LoadByAccountID on the pair (AccountID, CreditClassification).
 * SendCreditNotification then saves a SystemEmailContent row, saves a SystemEmail row that points
 * at it, and finally stamps LastEmailDate on the setting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// When an account's user (UserId) is warned about its credits: at or below CreditCompareValue,
    /// at most once a day.
    /// </summary>
    [DBClass("CreditSetting")]
    public partial class CreditSetting : BaseDBObject
    {
        [DBProp("CreditSettingID", IsPrimaryKey = true)]
        public long CreditSettingID
        {
            get { return _CreditSettingID; }
            set { _CreditSettingID = value; }
        }
        private long _CreditSettingID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("UserId")]
        public long UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }
        /// <summary>
        /// Used as a Customer key: SendCreditNotification finds the recipient with
        /// Customer.Load(UserId).
        /// </summary>
        private long _UserId = long.MinValue;

        [DBProp("CreditCompareValue")]
        public int CreditCompareValue
        {
            get { return _CreditCompareValue; }
            set { _CreditCompareValue = value; }
        }
        private int _CreditCompareValue = 0;

        [DBProp("LastEmailDate")]
        public DateTime LastEmailDate
        {
            get { return _LastEmailDate; }
            set { _LastEmailDate = value; }
        }
        /// <summary>
        /// DateTime.MinValue until the first warning is queued; SendCreditNotification then sets it
        /// to the current UTC time.
        /// </summary>
        private DateTime _LastEmailDate = DateTime.MinValue;

        [DBProp("CreditClassification")]
        public eCreditClassification CreditClassification
        {
            get { return _CreditClassification; }
            set { _CreditClassification = value; }
        }
        /// <summary>
        /// Defaults to Notification, the same classification the one-argument LoadByAccountID looks
        /// up.
        /// </summary>
        private eCreditClassification _CreditClassification = eCreditClassification.Notification;

        public static CreditSetting Load(long id)
        {
            return BaseDBObject.Load<CreditSetting>(id);
        }

        public static CreditSetting LoadByAccountID(long accountID)
        {
            return LoadByAccountID(accountID, eCreditClassification.Notification);
        }

        public static CreditSetting LoadByAccountID(long accountID, eCreditClassification classification)
        {
            // Both columns must match. If several rows match, the first row returned is used; null
            // means the account has no setting for that classification.
            List<CreditSetting> list = LoadByForeignKeys<CreditSetting>(new string[] { "AccountID", "CreditClassification" }, new object[] { accountID, classification });
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Queues the low notification credit mail to the setting's user (sent by
        /// SystemEmailProcessing) and notes the date.
        /// </summary>
        public static void SendCreditNotification(CreditSetting setting)
        {
            Customer customer = Customer.Load(setting.UserId);
            // With no matching customer the call ends before anything is saved, so LastEmailDate
            // keeps its old value.
            if (customer == null)
                return;
            SystemEmailContent content = new SystemEmailContent();
            content.Subject = "Your account has Low Notification Credits";
            // The balance comes from NotificationCredit.LoadRemainingCreditsForAccount and the
            // threshold from CreditCompareValue. For example, a balance of 40 and a threshold of
            // 50 read "balance is 40 ... fell below 50 credits".
            content.Body = string.Format("Your available notification credit balance is {0}.<br/>You requested to be notified when your credit balance fell below {1} credits."
                + "<br/>To keep sending SMS notifications, please purchase more credits on the 'Credits' page of your account.",
                NotificationCredit.LoadRemainingCreditsForAccount(setting.AccountID), setting.CreditCompareValue);
            content.ModifiedDate = DateTime.UtcNow;
            content.TemplateFlag = "Generic";
            // Saved before the email is built, so the email below can refer to its
            // SystemEmailContentID.
            content.Save();
            SystemEmail email = new SystemEmail();
            email.CustomerID = customer.CustomerID;
            email.ToAddress = customer.NotificationEmail;
            email.CreateDate = DateTime.UtcNow;
            // The row starts as New, with no retries used and retrying allowed.
            email.Status = "New";
            email.DoRetry = true;
            email.RetryCount = 0;
            email.SystemEmailContentID = content.SystemEmailContentID;
            email.Save();
            // Stamped only after both mail rows are saved.
            setting.LastEmailDate = DateTime.UtcNow;
            setting.Save();
        }
    }
}

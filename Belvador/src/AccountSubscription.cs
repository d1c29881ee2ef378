/*
 * Maps rows of the AccountSubscription table to objects through the DBClass and DBProp attributes.
 * The static loaders send parameterized SQL through Database and turn the first result table into
 * objects with BaseDBObject.Load. Three of the loaders share LoadExpiringOn, which selects one UTC
 * day of expirations. AccountSubscriptionFeatureChange rewrites a loaded row and saves it, and
 * SendMail builds an expiry notice from the stored fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// The subscription level of an account and when it expires; CanAutoDowngrade lets an expired
    /// subscription fall back to the Basic level instead of ending.
    /// </summary>
    [DBClass("AccountSubscription")]
    public partial class AccountSubscription : BaseDBObject
    {
        [DBProp("AccountSubscriptionID", IsPrimaryKey = true)]
        public long AccountSubscriptionID
        {
            get { return _AccountSubscriptionID; }
            set { _AccountSubscriptionID = value; }
        }
        private long _AccountSubscriptionID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("SubscriptionLevel", MaxLength = 50)]
        public string SubscriptionLevel
        {
            get { return _SubscriptionLevel; }
            set { _SubscriptionLevel = value; }
        }
        private string _SubscriptionLevel = string.Empty;

        [DBProp("ExpirationDate")]
        public DateTime ExpirationDate
        {
            get { return _ExpirationDate; }
            set { _ExpirationDate = value; }
        }
        /// <summary>
        /// With this default, an unsaved object compares as already expired in SendMail.
        /// </summary>
        private DateTime _ExpirationDate = DateTime.MinValue;

        [DBProp("CanAutoDowngrade")]
        public bool CanAutoDowngrade
        {
            get { return _CanAutoDowngrade; }
            set { _CanAutoDowngrade = value; }
        }
        /// <summary>
        /// New rows stay out of LoadAutoDowngrade unless this is set.
        /// </summary>
        private bool _CanAutoDowngrade = false;

        public static AccountSubscription Load(long id)
        {
            return BaseDBObject.Load<AccountSubscription>(id);
        }

        public static AccountSubscription LoadCurrent(long accountID)
        {
            // Sorting newest expiry first makes the first row the latest-ending subscription, even
            // if that date has already passed.
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM AccountSubscription WHERE AccountID = @AccountID ORDER BY ExpirationDate DESC");
            cmd.Parameters.Add(Database.GetParameter("@AccountID", accountID));
            List<AccountSubscription> list = BaseDBObject.Load<AccountSubscription>(Database.ExecuteQuery(cmd).Tables[0]);
            // No rows for the account gives null, not an empty object.
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Subscriptions that expire on the UTC day daysFromToday days from today (negative: past).
        /// </summary>
        private static List<AccountSubscription> LoadExpiringOn(int daysFromToday)
        {
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM AccountSubscription WHERE ExpirationDate >= @From AND ExpirationDate < @To");
            // The window is half-open on UTC midnights. With daysFromToday 7, an expiry at 23:59
            // on that day matches, while one at the next midnight falls to the following day's
            // query.
            cmd.Parameters.Add(Database.GetParameter("@From", DateTime.UtcNow.Date.AddDays(daysFromToday)));
            cmd.Parameters.Add(Database.GetParameter("@To", DateTime.UtcNow.Date.AddDays(daysFromToday + 1)));
            return BaseDBObject.Load<AccountSubscription>(Database.ExecuteQuery(cmd).Tables[0]);
        }

        /// <summary>
        /// Those that expire 30 days from today.
        /// </summary>
        public static List<AccountSubscription> LoadLastMonth()
        {
            return LoadExpiringOn(30);
        }

        /// <summary>
        /// Those that expire a week from today.
        /// </summary>
        public static List<AccountSubscription> LoadLastWeek()
        {
            return LoadExpiringOn(7);
        }

        /// <summary>
        /// Those that expired yesterday.
        /// </summary>
        public static List<AccountSubscription> LoadExpired()
        {
            // Only yesterday's UTC day is covered, so a subscription that expired earlier today is
            // picked up on tomorrow's run.
            return LoadExpiringOn(-1);
        }

        /// <summary>
        /// Expired subscriptions above Basic that may be downgraded.
        /// </summary>
        public static List<AccountSubscription> LoadAutoDowngrade()
        {
            // This compares against the current moment, not midnight. Rows already at Basic are
            // excluded, so a downgraded row is not selected again.
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM AccountSubscription WHERE CanAutoDowngrade = 1 AND ExpirationDate < @Now AND SubscriptionLevel <> @Basic");
            cmd.Parameters.Add(Database.GetParameter("@Now", DateTime.UtcNow));
            cmd.Parameters.Add(Database.GetParameter("@Basic", "Basic"));
            return BaseDBObject.Load<AccountSubscription>(Database.ExecuteQuery(cmd).Tables[0]);
        }

        /// <summary>
        /// Moves the account's expired subscription to the Basic level, running for a year.
        /// </summary>
        public static void AccountSubscriptionFeatureChange(Account account, AccountSubscription subscription)
        {
            subscription.SubscriptionLevel = "Basic";
            // The new expiry is one year from today's UTC midnight, and with the level set to
            // Basic the row no longer matches LoadAutoDowngrade.
            subscription.ExpirationDate = DateTime.UtcNow.Date.AddYears(1);
            subscription.Save();
        }

        /// <summary>
        /// Mails the account's primary contact the template with this subscription's level and
        /// expiry as its content.
        /// </summary>
        public void SendMail(EmailTemplate template)
        {
            Account account = Account.Load(AccountID);
            Customer contact = Customer.Load(account.PrimaryContactID);
            // This throws before any message is built when the account has no loadable primary
            // contact.
            if (contact == null)
                throw new Exception("AccountSubscription.SendMail no primary contact for AccountID: " + AccountID);
            string content = string.Format("Your {0} subscription expires on {1:yyyy-MM-dd}.", SubscriptionLevel, ExpirationDate);
            // The full timestamp is compared, so an expiry earlier today already uses the
            // past-tense wording.
            if (ExpirationDate < DateTime.UtcNow)
                content = string.Format("Your {0} subscription expired on {1:yyyy-MM-dd}.", SubscriptionLevel, ExpirationDate);
            using (MailMessage mail = new MailMessage())
            {
                mail.To.Add(new MailAddress(contact.NotificationEmail, contact.FirstName + " " + contact.LastName));
                mail.Subject = template.Subject;
                mail.IsBodyHtml = true;
                // The template receives both the notice text and the recipient's address, and its
                // result is sent as an HTML body.
                mail.Body = template.MailMerge(content, contact.NotificationEmail);
                // The using block disposes the message once BelvadorUtil.SendMail returns.
                BelvadorUtil.SendMail(mail, account);
            }
        }
    }
}

/*
 * Holds the per-account theme row: its key, owning account, site domain and two notification
 * switches. Find resolves which theme serves an account, loading the account's own theme by id and
 * otherwise falling back to the theme with the lowest AccountThemeID. BaseURL builds on Find to
 * turn the theme's Domain into an absolute address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// The branding and mail settings an account is served with (the installation's theme when the
    /// account names none).
    /// </summary>
    [DBClass("AccountTheme")]
    public partial class AccountTheme : BaseDBObject
    {
        [DBProp("AccountThemeID", IsPrimaryKey = true)]
        public long AccountThemeID
        {
            get { return _AccountThemeID; }
            set { _AccountThemeID = value; }
        }
        /// <summary>
        /// long.MinValue marks a theme that has not been saved or loaded.
        /// </summary>
        private long _AccountThemeID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("Domain", MaxLength = 255)]
        public string Domain
        {
            get { return _Domain; }
            set { _Domain = value; }
        }
        private string _Domain = string.Empty;

        [DBProp("SendSubscriptionNotification")]
        public bool SendSubscriptionNotification
        {
            get { return _SendSubscriptionNotification; }
            set { _SendSubscriptionNotification = value; }
        }
        /// <summary>
        /// Both notification switches start true, so a new theme sends them unless turned off.
        /// </summary>
        private bool _SendSubscriptionNotification = true;

        [DBProp("SendMaintenanceNotification")]
        public bool SendMaintenanceNotification
        {
            get { return _SendMaintenanceNotification; }
            set { _SendMaintenanceNotification = value; }
        }
        private bool _SendMaintenanceNotification = true;

        public static AccountTheme Load(long id)
        {
            return BaseDBObject.Load<AccountTheme>(id);
        }

        public static AccountTheme Find(long accountID)
        {
            // If the account load yields null, the other Find treats it as no account and returns
            // the fallback theme.
            return Find(Account.Load(accountID));
        }

        /// <summary>
        /// The account's theme, else the first theme (the installation's).
        /// </summary>
        public static AccountTheme Find(Account account)
        {
            AccountTheme theme = null;
            // An account with AccountThemeID long.MinValue has no theme of its own.
            if (account != null && account.AccountThemeID != long.MinValue)
                theme = Load(account.AccountThemeID);
            if (theme == null)
            {
                // Ordering by key makes the lowest AccountThemeID the fallback theme; the same
                // path covers an account theme id that no longer loads.
                IDbCommand cmd = Database.GetDBCommand("SELECT * FROM AccountTheme ORDER BY AccountThemeID");
                List<AccountTheme> themes = BaseDBObject.Load<AccountTheme>(Database.ExecuteQuery(cmd).Tables[0]);
                // Null only when the table has no rows at all.
                theme = themes.Count > 0 ? themes[0] : null;
            }
            return theme;
        }

        /// <summary>
        /// The address of the account's site, e.g. "https://sensors.example.com".
        /// </summary>
        public static string BaseURL(Account account)
        {
            AccountTheme theme = Find(account);
            string domain = theme != null ? theme.Domain.TrimEnd('/') : string.Empty;
            return domain.Contains("://") ? domain : "https://" + domain;
        }
    }
}

/*
 * Maps one row of the Account table to typed properties through DBProp attributes, with
 * long.MinValue marking every unset id field. Load fetches a row by key through the shared base
 * loader, while CurrentSubscription and GetThemeID look up related records each time they are
 * called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A customer account: its users, devices, theme and time zone.
    /// </summary>
    [DBClass("Account")]
    public partial class Account : BaseDBObject
    {
        [DBProp("AccountID", IsPrimaryKey = true)]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        /// <summary>
        /// Stays long.MinValue until it is assigned or loaded.
        /// </summary>
        private long _AccountID = long.MinValue;

        [DBProp("CompanyName", MaxLength = 255)]
        public string CompanyName
        {
            get { return _CompanyName; }
            set { _CompanyName = value; }
        }
        /// <summary>
        /// Starts empty rather than null; the attribute declares a 255-character limit.
        /// </summary>
        private string _CompanyName = string.Empty;

        [DBProp("AccountThemeID")]
        public long AccountThemeID
        {
            get { return _AccountThemeID; }
            set { _AccountThemeID = value; }
        }
        private long _AccountThemeID = long.MinValue;

        [DBProp("TimeZoneID")]
        public long TimeZoneID
        {
            get { return _TimeZoneID; }
            set { _TimeZoneID = value; }
        }
        private long _TimeZoneID = long.MinValue;

        [DBProp("PrimaryContactID")]
        public long PrimaryContactID
        {
            get { return _PrimaryContactID; }
            set { _PrimaryContactID = value; }
        }
        private long _PrimaryContactID = long.MinValue;

        [DBProp("HideData")]
        public bool HideData
        {
            get { return _HideData; }
            set { _HideData = value; }
        }
        private bool _HideData = false;

        public static Account Load(long id)
        {
            return BaseDBObject.Load<Account>(id);
        }

        /// <summary>
        /// The account's latest subscription.
        /// </summary>
        public AccountSubscription CurrentSubscription
        {
            // Runs a new lookup on every read, keyed by AccountID, so an unset account passes
            // long.MinValue.
            get { return AccountSubscription.LoadCurrent(AccountID); }
        }

        public long GetThemeID()
        {
            AccountTheme theme = AccountTheme.Find(this);
            // Falls back to long.MinValue when no theme is found, the same marker the id fields
            // use when unset.
            return theme != null ? theme.AccountThemeID : long.MinValue;
        }
    }
}

/*
 * Ties one account theme to one maintenance window and carries that theme's own wording for the
 * window's notice. OverriddenEmail and OverriddenSMS replace the window's mail body and SMS text
 * for accounts using the theme; left empty, the window's text applies. LoadByMaintenanceWindowID
 * gathers every theme's overrides for one window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A theme's own mail body and SMS text for a maintenance window (blank: the window's).
    /// </summary>
    [DBClass("AccountThemeMaintenanceLink")]
    public partial class AccountThemeMaintenanceLink : BaseDBObject
    {
        [DBProp("AccountThemeMaintenanceLinkID", IsPrimaryKey = true)]
        public long AccountThemeMaintenanceLinkID
        {
            get { return _AccountThemeMaintenanceLinkID; }
            set { _AccountThemeMaintenanceLinkID = value; }
        }
        private long _AccountThemeMaintenanceLinkID = long.MinValue;

        [DBProp("MaintenanceWindowID")]
        public long MaintenanceWindowID
        {
            get { return _MaintenanceWindowID; }
            set { _MaintenanceWindowID = value; }
        }
        /// <summary>
        /// Foreign key to the maintenance window whose notice is overridden.
        /// </summary>
        private long _MaintenanceWindowID = long.MinValue;

        [DBProp("AccountThemeID")]
        public long AccountThemeID
        {
            get { return _AccountThemeID; }
            set { _AccountThemeID = value; }
        }
        /// <summary>
        /// Foreign key to the theme whose accounts receive the override text.
        /// </summary>
        private long _AccountThemeID = long.MinValue;

        [DBProp("OverriddenEmail", MaxLength = 8000)]
        public string OverriddenEmail
        {
            get { return _OverriddenEmail; }
            set { _OverriddenEmail = value; }
        }
        /// <summary>
        /// Mail body text, up to 8000 characters; empty keeps the window's mail.
        /// </summary>
        private string _OverriddenEmail = string.Empty;

        [DBProp("OverriddenSMS", MaxLength = 160)]
        public string OverriddenSMS
        {
            get { return _OverriddenSMS; }
            set { _OverriddenSMS = value; }
        }
        /// <summary>
        /// 160 characters, the length of one SMS; empty keeps the window's text.
        /// </summary>
        private string _OverriddenSMS = string.Empty;

        public static AccountThemeMaintenanceLink Load(long id)
        {
            return BaseDBObject.Load<AccountThemeMaintenanceLink>(id);
        }

        public static List<AccountThemeMaintenanceLink> LoadByMaintenanceWindowID(long maintenanceWindowID)
        {
            // Every link row for the window, across all themes.
            return LoadByForeignKey<AccountThemeMaintenanceLink>("MaintenanceWindowID", maintenanceWindowID);
        }
    }
}

/*
 * Maps MaintenanceWindow rows by their DBProp column names and finds the window whose notice
 * period is running now. LoadActive compares NotificationDate and DisplayDate against
 * DateTime.UtcNow, so both dates must be stored in UTC for windows to open and close on time. The
 * theme links of a window are read from the database on first use and cached on the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A planned maintenance that users are told about from NotificationDate on, until it starts
    /// (DisplayDate).
    /// </summary>
    [DBClass("MaintenanceWindow")]
    public partial class MaintenanceWindow : BaseDBObject
    {
        [DBProp("MaintenanceWindowID", IsPrimaryKey = true)]
        public long MaintenanceWindowID
        {
            get { return _MaintenanceWindowID; }
            set { _MaintenanceWindowID = value; }
        }
        private long _MaintenanceWindowID = long.MinValue;

        [DBProp("Description", MaxLength = 255)]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        private string _Description = string.Empty;

        [DBProp("DisplayDate")]
        public DateTime DisplayDate
        {
            get { return _DisplayDate; }
            set { _DisplayDate = value; }
        }
        private DateTime _DisplayDate = DateTime.MinValue;

        [DBProp("NotificationDate")]
        public DateTime NotificationDate
        {
            get { return _NotificationDate; }
            set { _NotificationDate = value; }
        }
        private DateTime _NotificationDate = DateTime.MinValue;

        [DBProp("EmailBody", MaxLength = 8000)]
        public string EmailBody
        {
            get { return _EmailBody; }
            set { _EmailBody = value; }
        }
        private string _EmailBody = string.Empty;

        [DBProp("SMSDescription", MaxLength = 160)]
        public string SMSDescription
        {
            get { return _SMSDescription; }
            set { _SMSDescription = value; }
        }
        private string _SMSDescription = string.Empty;

        [DBProp("IsDeleted")]
        public bool IsDeleted
        {
            get { return _IsDeleted; }
            set { _IsDeleted = value; }
        }
        private bool _IsDeleted = false;

        public static MaintenanceWindow Load(long id)
        {
            return BaseDBObject.Load<MaintenanceWindow>(id);
        }

        /// <summary>
        /// The theme overrides of the window's texts.
        /// </summary>
        public IEnumerable<AccountThemeMaintenanceLink> AcctThemeLink
        {
            get
            {
                // The list is cached on first get; if MaintenanceWindowID changes afterwards, the
                // cached links of the old ID are still returned.
                if (_AcctThemeLink == null)
                    _AcctThemeLink = AccountThemeMaintenanceLink.LoadByMaintenanceWindowID(MaintenanceWindowID);
                return _AcctThemeLink;
            }
        }
        private List<AccountThemeMaintenanceLink> _AcctThemeLink = null;

        /// <summary>
        /// The window whose notices are due now; null when none.
        /// </summary>
        public static MaintenanceWindow LoadActive()
        {
            // The period is half-open: from NotificationDate inclusive to DisplayDate exclusive.
            // With 08:00 and 12:00, the window is found at 08:00 and at 11:59 but not at 12:00.
            // When periods overlap, the earliest NotificationDate wins.
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM MaintenanceWindow WHERE IsDeleted = 0 AND NotificationDate <= @Now AND DisplayDate > @Now ORDER BY NotificationDate");
            // The current time is taken once, so both comparisons test the same instant.
            cmd.Parameters.Add(Database.GetParameter("@Now", Database.ToDBValue(DateTime.UtcNow, null)));
            List<MaintenanceWindow> list = BaseDBObject.Load<MaintenanceWindow>(Database.ExecuteQuery(cmd).Tables[0]);
            // An empty result yields null, and only the first of several due windows is returned.
            return list.Count > 0 ? list[0] : null;
        }
    }
}

/*
 * Finds the users to be told of one maintenance window and maps each row onto a
 * MaintenanceRecipient by its DBProp column names. LoadRecipients does this in one LEFT JOIN of
 * Customer to MaintenanceWindowCustomer. A null MaintenanceWindowCustomerID in a row shows that no
 * record exists for the window yet, so the caller can tell a new record from a Pending one. The
 * Account of a recipient is loaded from AccountID only when first read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A user still to be told of a maintenance window: an active user who wants maintenance
    /// notices by mail or phone and has no record for the window, or a Pending one.
    /// </summary>
    [DBClass("Customer")]
    public partial class MaintenanceRecipient : BaseDBObject
    {
        [DBProp("CustomerID", IsPrimaryKey = true)]
        public long CustomerID { get; set; } = long.MinValue;

        /// <summary>
        /// long.MinValue: no record for the window yet.
        /// </summary>
        [DBProp("MaintenanceWindowCustomerID")]
        public long MaintenanceWindowCustomerID { get; set; } = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID { get; set; } = long.MinValue;

        [DBProp("FirstName")]
        public string FirstName { get; set; } = string.Empty;

        [DBProp("LastName")]
        public string LastName { get; set; } = string.Empty;

        [DBProp("NotificationEmail")]
        public string NotificationEmail { get; set; } = string.Empty;

        [DBProp("NotificationPhone")]
        public string NotificationPhone { get; set; } = string.Empty;

        [DBProp("SMSCarrierID")]
        public long SMSCarrierID { get; set; } = long.MinValue;

        [DBProp("DirectSMS")]
        public bool DirectSMS { get; set; }

        [DBProp("SendMaintenanceNotificationToEmail")]
        public bool SendMaintenanceNotificationToEmail { get; set; }

        [DBProp("SendMaintenanceNotificationToPhone")]
        public bool SendMaintenanceNotificationToPhone { get; set; }

        /// <summary>
        /// Loaded on the first get and kept in _Account; if Account.Load gives null, every later
        /// get calls it again because the null check repeats.
        /// </summary>
        public Account Account
        {
            get
            {
                if (_Account == null)
                    _Account = Account.Load(AccountID);
                return _Account;
            }
        }
        private Account _Account = null;

        public static List<MaintenanceRecipient> LoadRecipients(long maintenanceWindowID)
        {
            // The window ID sits in the ON clause and not in WHERE, so users with no row for this
            // window still come back, with m columns null; moving it to WHERE would drop exactly
            // the users not yet recorded.
            IDbCommand cmd = Database.GetDBCommand(@"SELECT c.CustomerID, c.AccountID, c.FirstName, c.LastName, c.NotificationEmail, c.NotificationPhone, c.SMSCarrierID, c.DirectSMS,
    c.SendMaintenanceNotificationToEmail, c.SendMaintenanceNotificationToPhone, m.MaintenanceWindowCustomerID
FROM Customer c LEFT JOIN MaintenanceWindowCustomer m ON m.CustomerID = c.CustomerID AND m.MaintenanceWindowID = @MaintenanceWindowID
WHERE c.IsActive = 1 AND c.IsDeleted = 0 AND (c.SendMaintenanceNotificationToEmail = 1 OR c.SendMaintenanceNotificationToPhone = 1)
    AND (m.MaintenanceWindowCustomerID IS NULL OR m.Status = @Pending)");
            cmd.Parameters.Add(Database.GetParameter("@MaintenanceWindowID", maintenanceWindowID));
            // Pending is passed as its int value, so m.Status must hold the enum's numeric value
            // for the match to work.
            cmd.Parameters.Add(Database.GetParameter("@Pending", (int)eMaintenanceWindowMessageStatus.Pending));
            // Only the first table of the result is read; no matching users gives an empty list.
            return BaseDBObject.Load<MaintenanceRecipient>(Database.ExecuteQuery(cmd).Tables[0]);
        }
    }
}

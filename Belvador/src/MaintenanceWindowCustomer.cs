/*
 * Maps the MaintenanceWindowCustomer rows that record, per user and window, the status of the
 * maintenance notice. UpdateRecord loads a row by its ID, sets the new status, stamps StatusDate
 * with the current UTC time and saves the full object. A row with status Pending is still picked
 * up by MaintenanceRecipient.LoadRecipients; any other status keeps the user out of later runs for
 * that window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// That a user has been handled for a maintenance window, and how it went.
    /// </summary>
    [DBClass("MaintenanceWindowCustomer")]
    public partial class MaintenanceWindowCustomer : BaseDBObject
    {
        [DBProp("MaintenanceWindowCustomerID", IsPrimaryKey = true)]
        public long MaintenanceWindowCustomerID
        {
            get { return _MaintenanceWindowCustomerID; }
            set { _MaintenanceWindowCustomerID = value; }
        }
        private long _MaintenanceWindowCustomerID = long.MinValue;

        [DBProp("MaintenanceWindowID")]
        public long MaintenanceWindowID
        {
            get { return _MaintenanceWindowID; }
            set { _MaintenanceWindowID = value; }
        }
        private long _MaintenanceWindowID = long.MinValue;

        [DBProp("CustomerID")]
        public long CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }
        private long _CustomerID = long.MinValue;

        [DBProp("Status")]
        public eMaintenanceWindowMessageStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        /// <summary>
        /// A new object holds All until Status is set, so a record saved without a status gets All.
        /// </summary>
        private eMaintenanceWindowMessageStatus _Status = eMaintenanceWindowMessageStatus.All;

        [DBProp("StatusDate")]
        public DateTime StatusDate
        {
            get { return _StatusDate; }
            set { _StatusDate = value; }
        }
        private DateTime _StatusDate = DateTime.MinValue;

        public static MaintenanceWindowCustomer Load(long id)
        {
            return BaseDBObject.Load<MaintenanceWindowCustomer>(id);
        }

        public static void UpdateRecord(long maintenanceWindowCustomerID, eMaintenanceWindowMessageStatus status)
        {
            // The row must already exist: the method changes an existing record and never creates
            // one.
            MaintenanceWindowCustomer record = Load(maintenanceWindowCustomerID);
            record.Status = status;
            record.StatusDate = DateTime.UtcNow;
            record.Save();
        }
    }
}

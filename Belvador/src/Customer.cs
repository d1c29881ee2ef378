/*
 * Maps one Customer row to properties, and Load fetches a row by its CustomerID.
 * CreditSetting.SendCreditNotification finds a customer through a setting's UserId and queues mail
 * to its NotificationEmail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A user of an account, and where and how notifications reach them.
    /// </summary>
    [DBClass("Customer")]
    public partial class Customer : BaseDBObject
    {
        [DBProp("CustomerID", IsPrimaryKey = true)]
        public long CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }
        /// <summary>
        /// Stays long.MinValue until a row is loaded or the key is set; AccountID and SMSCarrierID
        /// start the same way.
        /// </summary>
        private long _CustomerID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        /// <summary>
        /// The MaxLength values on the string columns (100, 255, 50) are the limits their DBProp
        /// attributes declare.
        /// </summary>
        [DBProp("FirstName", MaxLength = 100)]
        public string FirstName
        {
            get { return _FirstName; }
            set { _FirstName = value; }
        }
        private string _FirstName = string.Empty;

        [DBProp("LastName", MaxLength = 100)]
        public string LastName
        {
            get { return _LastName; }
            set { _LastName = value; }
        }
        private string _LastName = string.Empty;

        [DBProp("NotificationEmail", MaxLength = 255)]
        public string NotificationEmail
        {
            get { return _NotificationEmail; }
            set { _NotificationEmail = value; }
        }
        /// <summary>
        /// Empty rather than null when never set, like the other strings here. A customer with no
        /// email therefore gives an empty ToAddress in SendCreditNotification.
        /// </summary>
        private string _NotificationEmail = string.Empty;

        [DBProp("NotificationPhone", MaxLength = 50)]
        public string NotificationPhone
        {
            get { return _NotificationPhone; }
            set { _NotificationPhone = value; }
        }
        private string _NotificationPhone = string.Empty;

        [DBProp("SMSCarrierID")]
        public long SMSCarrierID
        {
            get { return _SMSCarrierID; }
            set { _SMSCarrierID = value; }
        }
        private long _SMSCarrierID = long.MinValue;

        [DBProp("DirectSMS")]
        public bool DirectSMS
        {
            get { return _DirectSMS; }
            set { _DirectSMS = value; }
        }
        private bool _DirectSMS = false;

        /// <summary>
        /// The email and phone maintenance flags are independent, so notices can go to either, both
        /// or neither. Both flags start false.
        /// </summary>
        [DBProp("SendMaintenanceNotificationToEmail")]
        public bool SendMaintenanceNotificationToEmail
        {
            get { return _SendMaintenanceNotificationToEmail; }
            set { _SendMaintenanceNotificationToEmail = value; }
        }
        private bool _SendMaintenanceNotificationToEmail = false;

        [DBProp("SendMaintenanceNotificationToPhone")]
        public bool SendMaintenanceNotificationToPhone
        {
            get { return _SendMaintenanceNotificationToPhone; }
            set { _SendMaintenanceNotificationToPhone = value; }
        }
        private bool _SendMaintenanceNotificationToPhone = false;

        [DBProp("IsActive")]
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }
        /// <summary>
        /// A new Customer starts active and not deleted. IsActive and IsDeleted are separate
        /// columns, so a row can be inactive without being deleted.
        /// </summary>
        private bool _IsActive = true;

        [DBProp("IsDeleted")]
        public bool IsDeleted
        {
            get { return _IsDeleted; }
            set { _IsDeleted = value; }
        }
        private bool _IsDeleted = false;

        public static Customer Load(long id)
        {
            return BaseDBObject.Load<Customer>(id);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// Who a notification goes to and how; DelayMinutes > 0 makes the recipient an escalation,
    /// told only if the trigger is still open that long after it started. For CustomerGroupEmail
    /// CustomerToNotifyID is the customer group.
    /// </summary>
    [DBClass("NotificationRecipient")]
    public partial class NotificationRecipient : BaseDBObject
    {
        [DBProp("NotificationRecipientID", IsPrimaryKey = true)]
        public long NotificationRecipientID
        {
            get { return _NotificationRecipientID; }
            set { _NotificationRecipientID = value; }
        }
        private long _NotificationRecipientID = long.MinValue;

        [DBProp("NotificationID")]
        public long NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }
        private long _NotificationID = long.MinValue;

        [DBProp("NotificationType")]
        public eNotificationType NotificationType
        {
            get { return _NotificationType; }
            set { _NotificationType = value; }
        }
        private eNotificationType _NotificationType = eNotificationType.Email;

        [DBProp("CustomerToNotifyID")]
        public long CustomerToNotifyID
        {
            get { return _CustomerToNotifyID; }
            set { _CustomerToNotifyID = value; }
        }
        private long _CustomerToNotifyID = long.MinValue;

        [DBProp("DelayMinutes")]
        public int DelayMinutes
        {
            get { return _DelayMinutes; }
            set { _DelayMinutes = value; }
        }
        private int _DelayMinutes = 0;

        public static NotificationRecipient Load(long id)
        {
            return BaseDBObject.Load<NotificationRecipient>(id);
        }

        public static List<NotificationRecipient> LoadByNotificationID(long notificationID)
        {
            return LoadByForeignKey<NotificationRecipient>("NotificationID", notificationID);
        }

        /// <summary>
        /// For a group recipient: the group's members (CustomerGroupLinkID, CustomerID and the
        /// NotificationType each asked for).
        /// </summary>
        public DataTable GroupMembers()
        {
            IDbCommand cmd = Database.GetDBCommand("SELECT CustomerGroupLinkID, CustomerID, NotificationType FROM CustomerGroupLink WHERE CustomerGroupID = @CustomerGroupID");
            cmd.Parameters.Add(Database.GetParameter("@CustomerGroupID", CustomerToNotifyID));
            return Database.ExecuteQuery(cmd).Tables[0];
        }
    }
}

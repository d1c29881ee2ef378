/*
 * Maps one row of the GatewayNotification table, which links a NotificationID to a GatewayID, and
 * loads such links either by primary key or by gateway.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// Links a notification to a gateway it watches.
    /// </summary>
    [DBClass("GatewayNotification")]
    public partial class GatewayNotification : BaseDBObject
    {
        [DBProp("GatewayNotificationID", IsPrimaryKey = true)]
        public long GatewayNotificationID
        {
            get { return _GatewayNotificationID; }
            set { _GatewayNotificationID = value; }
        }
        private long _GatewayNotificationID = long.MinValue;

        [DBProp("NotificationID")]
        public long NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }
        private long _NotificationID = long.MinValue;

        [DBProp("GatewayID")]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        /// <summary>
        /// The GatewayID of the other gateway tables starts at 0, but this one starts at
        /// long.MinValue, as do both other IDs here.
        /// </summary>
        private long _GatewayID = long.MinValue;

        public static GatewayNotification Load(long id)
        {
            return BaseDBObject.Load<GatewayNotification>(id);
        }

        public static List<GatewayNotification> LoadByGatewayID(long gatewayID)
        {
            // Returns every link for the gateway; GatewayMessage.CheckNotifications loops over
            // this list to find the notifications it tests.
            return LoadByForeignKey<GatewayNotification>("GatewayID", gatewayID);
        }
    }
}

/*
 * Maps one row of the GatewayMessage table to a packet record for a gateway and tests that
 * packet's power reading against the notifications linked to the gateway. CheckNotifications walks
 * the GatewayNotification links, loads each Notification and its Account, and passes each one that
 * fires to Notification.RecordNotification along with the PacketCache it was given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// One packet a gateway sent: its kind (response code), message count, power and signal
    /// strength.
    /// </summary>
    [DBClass("GatewayMessage")]
    public partial class GatewayMessage : BaseDBObject
    {
        [DBProp("GatewayMessageID", IsPrimaryKey = true)]
        public long GatewayMessageID
        {
            get { return _GatewayMessageID; }
            set { _GatewayMessageID = value; }
        }
        private long _GatewayMessageID = long.MinValue;

        [DBProp("GatewayID")]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        private long _GatewayID = 0;

        [DBProp("MessageType")]
        public int MessageType
        {
            get { return _MessageType; }
            set { _MessageType = value; }
        }
        private int _MessageType = 0;

        [DBProp("MessageCount")]
        public int MessageCount
        {
            get { return _MessageCount; }
            set { _MessageCount = value; }
        }
        private int _MessageCount = 0;

        [DBProp("Power")]
        public int Power
        {
            get { return _Power; }
            set { _Power = value; }
        }
        private int _Power = 0;

        [DBProp("SignalStrength")]
        public int SignalStrength
        {
            get { return _SignalStrength; }
            set { _SignalStrength = value; }
        }
        private int _SignalStrength = 0;

        [DBProp("ReceivedDate")]
        public DateTime ReceivedDate
        {
            get { return _ReceivedDate; }
            set { _ReceivedDate = value; }
        }
        private DateTime _ReceivedDate = DateTime.MinValue;

        /// <summary>
        /// Checks the gateway's "Application" notifications against this message's power reading
        /// and records each one it sets off (in its time window, out of its snooze) in the cache,
        /// from where the server sends them.
        /// </summary>
        public void CheckNotifications(PacketCache cache)
        {
            // The links are loaded again on every call, so a notification linked to the gateway
            // more than once is checked once per link.
            foreach (GatewayNotification link in GatewayNotification.LoadByGatewayID(GatewayID))
            {
                Notification notification = Notification.Load(link.NotificationID);
                // A missing, inactive or deleted notification, or one of any class other than
                // "Application", is skipped without touching the cache.
                if (notification == null || !notification.IsActive || notification.IsDeleted || notification.NotificationClass != "Application")
                    continue;
                // The invariant culture keeps the text independent of the server's locale; for
                // example, a Power of -5 becomes "-5".
                string reading = Power.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Because of short-circuit evaluation, CheckJointSnooze is called only after the
                // reading has triggered.
                if (!DataProcessing.Triggers(reading, notification.CompareValue) || !notification.CheckJointSnooze())
                    continue;
                Account account = Account.Load(notification.AccountID);
                // When no account is found, long.MinValue is passed as the time-zone ID. The
                // window is tested against the account's local time now, not against the packet's
                // ReceivedDate.
                if (!notification.IsInNotificationWindow(TimeZone.GetLocalTimeById(DateTime.UtcNow, account != null ? account.TimeZoneID : long.MinValue)))
                    continue;
                // The reading text, ReceivedDate, cache.Gateway and this link's
                // GatewayNotificationID describe the trigger; the remaining arguments are left
                // null, false or long.MinValue.
                notification.RecordNotification(cache, reading, ReceivedDate, null, cache.Gateway, null, false, long.MinValue, link.GatewayNotificationID);
            }
        }
    }
}

/*
 * Holds the running state of one notification whose advanced rule is evaluated on a schedule
 * rather than on an incoming reading. LastProcessDate records the last evaluation and TriggerDate
 * the moment the condition began to hold; both start at DateTime.MinValue, the unset value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// The state of an advanced-rule notification that the AutomatedNotifications job evaluates
    /// without a reading: when it last ran and since when its condition holds.
    /// </summary>
    [DBClass("AutomatedNotification")]
    public partial class AutomatedNotification : BaseDBObject
    {
        [DBProp("AutomatedNotificationID", IsPrimaryKey = true)]
        public long AutomatedNotificationID
        {
            get { return _AutomatedNotificationID; }
            set { _AutomatedNotificationID = value; }
        }
        private long _AutomatedNotificationID = long.MinValue;

        [DBProp("NotificationID")]
        public long NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }
        /// <summary>
        /// Foreign key to the notification being evaluated.
        /// </summary>
        private long _NotificationID = long.MinValue;

        [DBProp("LastProcessDate")]
        public DateTime LastProcessDate
        {
            get { return _LastProcessDate; }
            set { _LastProcessDate = value; }
        }
        /// <summary>
        /// DateTime.MinValue means the rule has never been processed.
        /// </summary>
        private DateTime _LastProcessDate = DateTime.MinValue;

        [DBProp("TriggerDate")]
        public DateTime TriggerDate
        {
            get { return _TriggerDate; }
            set { _TriggerDate = value; }
        }
        /// <summary>
        /// DateTime.MinValue is the unset value.
        /// </summary>
        private DateTime _TriggerDate = DateTime.MinValue;

        public static AutomatedNotification Load(long id)
        {
            return BaseDBObject.Load<AutomatedNotification>(id);
        }
    }
}

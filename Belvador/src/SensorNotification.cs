/*
 * Maps rows that each pair one notification with one sensor, so a sensor watched by several
 * notifications has several rows. A row is loaded either by its own key or together with all other
 * rows for one sensor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// Links a notification to a sensor it watches.
    /// </summary>
    [DBClass("SensorNotification")]
    public partial class SensorNotification : BaseDBObject
    {
        [DBProp("SensorNotificationID", IsPrimaryKey = true)]
        public long SensorNotificationID
        {
            get { return _SensorNotificationID; }
            set { _SensorNotificationID = value; }
        }
        private long _SensorNotificationID = long.MinValue;

        [DBProp("NotificationID")]
        public long NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }
        private long _NotificationID = long.MinValue;

        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = long.MinValue;

        public static SensorNotification Load(long id)
        {
            return BaseDBObject.Load<SensorNotification>(id);
        }

        /// <summary>
        /// Returns every link row whose SensorID matches, through the shared foreign-key query. The
        /// NotificationID of each row then names one notification watching that sensor.
        /// </summary>
        public static List<SensorNotification> LoadBySensorID(long sensorID)
        {
            return LoadByForeignKey<SensorNotification>("SensorID", sensorID);
        }
    }
}

/*
 * Maps rows that link a sensor to an external data subscription. LoadBySensorID returns every link
 * of one sensor as a list, since a sensor can have several such rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// Links a sensor to an external data subscription that is told of each of its readings.
    /// </summary>
    [DBClass("NotifierToSensorData")]
    public partial class NotifierToSensorData : BaseDBObject
    {
        [DBProp("NotifierToSensorDataID", IsPrimaryKey = true)]
        public long NotifierToSensorDataID
        {
            get { return _NotifierToSensorDataID; }
            set { _NotifierToSensorDataID = value; }
        }
        private long _NotifierToSensorDataID = long.MinValue;

        /// <summary>
        /// Unlike the primary key, which starts at long.MinValue, SensorID and
        /// ExternalDataSubscriptionID start at 0 until they are set.
        /// </summary>
        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = 0;

        [DBProp("ExternalDataSubscriptionID")]
        public long ExternalDataSubscriptionID
        {
            get { return _ExternalDataSubscriptionID; }
            set { _ExternalDataSubscriptionID = value; }
        }
        private long _ExternalDataSubscriptionID = 0;

        public static List<NotifierToSensorData> LoadBySensorID(long sensorID)
        {
            return BaseDBObject.LoadByForeignKey<NotifierToSensorData>("SensorID", sensorID);
        }
    }
}

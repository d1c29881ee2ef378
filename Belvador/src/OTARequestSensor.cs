/*
 * Maps rows that pair one sensor with one over-the-air request, each with that sensor's own
 * status. LoadByOTARequestID returns all the sensor rows of a request, so the request's progress
 * is read one sensor at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A sensor that an over-the-air firmware request updates, with its own progress.
    /// </summary>
    [DBClass("OTARequestSensor")]
    public partial class OTARequestSensor : BaseDBObject
    {
        [DBProp("OTARequestSensorID", IsPrimaryKey = true)]
        public long OTARequestSensorID
        {
            get { return _OTARequestSensorID; }
            set { _OTARequestSensorID = value; }
        }
        private long _OTARequestSensorID = long.MinValue;

        [DBProp("OTARequestID")]
        public long OTARequestID
        {
            get { return _OTARequestID; }
            set { _OTARequestID = value; }
        }
        private long _OTARequestID = 0;

        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = 0;

        /// <summary>
        /// The status starts as the eOTAStatus member whose value is 0. OTARequestID and SensorID
        /// likewise start at 0 rather than long.MinValue.
        /// </summary>
        [DBProp("Status")]
        public eOTAStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        private eOTAStatus _Status = (eOTAStatus)0;

        public static List<OTARequestSensor> LoadByOTARequestID(long otaRequestID)
        {
            return BaseDBObject.LoadByForeignKey<OTARequestSensor>("OTARequestID", otaRequestID);
        }
    }
}

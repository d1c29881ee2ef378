/*
 * Maps audit rows of sensor messages to objects. Each row ties a sensor, and the gateway the
 * message came through, to a time, a message type label and whether the step succeeded.
 * PopulateData builds a row from its arguments and saves it in the same call, so a caller records
 * a message with one call and gets back the stored object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A record of a non-data message a sensor sent (join, parent, config and command
    /// acknowledgements), kept when the SensorMessageAudit setting asks for it.
    /// </summary>
    [DBClass("SensorMessageAudit")]
    public partial class SensorMessageAudit : BaseDBObject
    {
        [DBProp("SensorMessageAuditID", IsPrimaryKey = true)]
        public long SensorMessageAuditID
        {
            get { return _SensorMessageAuditID; }
            set { _SensorMessageAuditID = value; }
        }
        private long _SensorMessageAuditID = long.MinValue;

        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = 0;

        [DBProp("GatewayID")]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        private long _GatewayID = 0;

        [DBProp("MessageDate")]
        public DateTime MessageDate
        {
            get { return _MessageDate; }
            set { _MessageDate = value; }
        }
        private DateTime _MessageDate = DateTime.MinValue;

        /// <summary>
        /// Free text of at most 50 characters, so labels passed to PopulateData should fit that
        /// limit.
        /// </summary>
        [DBProp("MessageType", MaxLength = 50)]
        public string MessageType
        {
            get { return _MessageType; }
            set { _MessageType = value; }
        }
        private string _MessageType = string.Empty;

        [DBProp("Success")]
        public bool Success
        {
            get { return _Success; }
            set { _Success = value; }
        }
        private bool _Success = false;

        /// <summary>
        /// messageDate is stored exactly as given, with no conversion, so the caller decides which
        /// clock and time zone it reflects.
        /// </summary>
        public static SensorMessageAudit PopulateData(long sensorID, long gatewayID, DateTime messageDate, string messageType, bool success)
        {
            SensorMessageAudit audit = new SensorMessageAudit
            {
                SensorID = sensorID,
                GatewayID = gatewayID,
                MessageDate = messageDate,
                MessageType = messageType,
                Success = success
            };
            // Saving here means callers never call Save themselves; the object they get back has
            // already been written.
            audit.Save();
            return audit;
        }
    }
}

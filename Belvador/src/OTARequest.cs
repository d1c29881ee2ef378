/*
 * Maps one row of the OTARequest table through its DBProp attributes: the key, the gateway it goes
 * through, the firmware to install and its status. LoadActiveByGatewayID loads every request of a
 * gateway and filters and sorts them in memory. OTARequestSensors queries that request's sensors
 * anew each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A request to update the firmware of sensors over the air through a gateway.
    /// </summary>
    [DBClass("OTARequest")]
    public partial class OTARequest : BaseDBObject
    {
        [DBProp("OTARequestID", IsPrimaryKey = true)]
        public long OTARequestID
        {
            get { return _OTARequestID; }
            set { _OTARequestID = value; }
        }
        private long _OTARequestID = long.MinValue;

        [DBProp("GatewayID")]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        private long _GatewayID = 0;

        [DBProp("FirmwareID")]
        public long FirmwareID
        {
            get { return _FirmwareID; }
            set { _FirmwareID = value; }
        }
        private long _FirmwareID = 0;

        [DBProp("Status")]
        public eOTAStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        private eOTAStatus _Status = (eOTAStatus)0;

        /// <summary>
        /// The gateway's requests not yet finished (neither complete, abandoned nor closed as
        /// not complete), oldest first.
        /// </summary>
        public static List<OTARequest> LoadActiveByGatewayID(long gatewayID)
        {
            // Every status other than the three excluded ones counts as active, including the zero
            // value new requests start with.
            return BaseDBObject.LoadByForeignKey<OTARequest>("GatewayID", gatewayID)
                .Where(r => r.Status != eOTAStatus.Complete && r.Status != eOTAStatus.Abandoned && r.Status != eOTAStatus.NotComplete)
                .OrderBy(r => r.OTARequestID)
                .ToList();
        }

        public List<OTARequestSensor> OTARequestSensors
        {
            // Each read runs a new query, so a caller using the list more than once should keep it
            // in a local.
            get { return OTARequestSensor.LoadByOTARequestID(OTARequestID); }
        }
    }
}

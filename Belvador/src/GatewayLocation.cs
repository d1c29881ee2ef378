/*
 * Maps one row of the GatewayLocation table to a location report tied to a gateway by GatewayID.
 * The report kind is an eGatewayLocationType, and the report itself stays as raw bytes in
 * LocationData, which this class neither parses nor checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A location report a gateway sent (response 6): its kind and the raw report.
    /// </summary>
    [DBClass("GatewayLocation")]
    public partial class GatewayLocation : BaseDBObject
    {
        [DBProp("GatewayLocationID", IsPrimaryKey = true)]
        public long GatewayLocationID
        {
            get { return _GatewayLocationID; }
            set { _GatewayLocationID = value; }
        }
        private long _GatewayLocationID = long.MinValue;

        [DBProp("GatewayID")]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        private long _GatewayID = 0;

        [DBProp("GatewayLocationType")]
        public eGatewayLocationType GatewayLocationType
        {
            get { return _GatewayLocationType; }
            set { _GatewayLocationType = value; }
        }
        /// <summary>
        /// Defaults to the enum value numbered 0, whether or not that value is a named member.
        /// </summary>
        private eGatewayLocationType _GatewayLocationType = (eGatewayLocationType)0;

        [DBProp("LocationData")]
        public byte[] LocationData
        {
            get { return _LocationData; }
            set { _LocationData = value; }
        }
        /// <summary>
        /// Null until it is set or loaded, so code that reads the report has to allow for a missing
        /// byte array.
        /// </summary>
        private byte[] _LocationData = null;

        [DBProp("Date")]
        public DateTime Date
        {
            get { return _Date; }
            set { _Date = value; }
        }
        /// <summary>
        /// DateTime.MinValue until it is set or loaded.
        /// </summary>
        private DateTime _Date = DateTime.MinValue;
    }
}

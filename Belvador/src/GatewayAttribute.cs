/*
 * Maps one row of the GatewayAttribute table to a name/value pair owned by a gateway through
 * GatewayID. Each property reads and writes its own backing field, and the DBProp attributes tie
 * those fields to columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A named value stored for a gateway (for example UrgentMessageSupported).
    /// </summary>
    [DBClass("GatewayAttribute")]
    public partial class GatewayAttribute : BaseDBObject
    {
        [DBProp("GatewayAttributeID", IsPrimaryKey = true)]
        public long GatewayAttributeID
        {
            get { return _GatewayAttributeID; }
            set { _GatewayAttributeID = value; }
        }
        /// <summary>
        /// Starts at long.MinValue until a row's key is loaded or assigned.
        /// </summary>
        private long _GatewayAttributeID = long.MinValue;

        [DBProp("GatewayID")]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        private long _GatewayID = 0;

        [DBProp("Name", MaxLength = 255)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        [DBProp("Value", MaxLength = 2000)]
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        private string _Value = string.Empty;

        public static List<GatewayAttribute> LoadByGatewayID(long gatewayID)
        {
            // Returns every attribute row whose GatewayID column equals the given ID, so one
            // gateway can hold several rows; nothing here stops two rows from sharing a Name.
            return BaseDBObject.LoadByForeignKey<GatewayAttribute>("GatewayID", gatewayID);
        }
    }
}

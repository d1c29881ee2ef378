/*
 * Maps the CSNet row, which holds one network's key and its holding-only flag; Sensors fetches the
 * network's sensors by that key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A sensor network: the sensors and gateways that share a CSNetID.
    /// </summary>
    [DBClass("CSNet")]
    public partial class CSNet : BaseDBObject
    {
        [DBProp("CSNetID", IsPrimaryKey = true)]
        public long CSNetID
        {
            get { return _CSNetID; }
            set { _CSNetID = value; }
        }
        private long _CSNetID = long.MinValue;

        [DBProp("HoldingOnlyNetwork")]
        public bool HoldingOnlyNetwork
        {
            get { return _HoldingOnlyNetwork; }
            set { _HoldingOnlyNetwork = value; }
        }
        /// <summary>
        /// Defaults to false for a new network.
        /// </summary>
        private bool _HoldingOnlyNetwork = false;

        public static CSNet Load(long csNetID)
        {
            return BaseDBObject.Load<CSNet>(csNetID);
        }

        public List<Sensor> Sensors
        {
            // Runs a new query on every read, so callers should keep the list rather than read it
            // in a loop.
            get { return Sensor.LoadByCsNetID(CSNetID); }
        }
    }
}

/*
 * Maps rows of the FirmwareCache table to objects that carry a gateway ID, a firmware ID, a SKU, a
 * base flag, an encrypted byte array and an original length and CRC. The two Find overloads look
 * up one row, either by gateway, SKU and base flag or by gateway and firmware ID. ClearForGateway
 * deletes all of a gateway's rows in a single statement. After that, both lookups return null for
 * that gateway until new rows are stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A firmware image encrypted for one gateway, kept so it is fetched from the firmware server
    /// only once.
    /// </summary>
    [DBClass("FirmwareCache")]
    public partial class FirmwareCache : BaseDBObject
    {
        [DBProp("FirmwareCacheID", IsPrimaryKey = true)]
        public long FirmwareCacheID
        {
            get { return _FirmwareCacheID; }
            set { _FirmwareCacheID = value; }
        }
        private long _FirmwareCacheID = long.MinValue;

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

        [DBProp("SKU", MaxLength = 50)]
        public string SKU
        {
            get { return _SKU; }
            set { _SKU = value; }
        }
        private string _SKU = string.Empty;

        [DBProp("IsGatewayBase")]
        public bool IsGatewayBase
        {
            get { return _IsGatewayBase; }
            set { _IsGatewayBase = value; }
        }
        private bool _IsGatewayBase = false;

        [DBProp("Encrypted")]
        public byte[] Encrypted
        {
            get { return _Encrypted; }
            set { _Encrypted = value; }
        }
        private byte[] _Encrypted = null;

        [DBProp("OriginalLength")]
        public int OriginalLength
        {
            get { return _OriginalLength; }
            set { _OriginalLength = value; }
        }
        private int _OriginalLength = 0;

        [DBProp("OriginalCRC")]
        public long OriginalCRC
        {
            get { return _OriginalCRC; }
            set { _OriginalCRC = value; }
        }
        private long _OriginalCRC = 0;

        /// <summary>
        /// The gateway's cached image of a SKU, or null.
        /// </summary>
        public static FirmwareCache Find(long gatewayID, string sku, bool isGatewayBase)
        {
            // The column names and values are paired by position, so the two arrays must stay in
            // the same order. FirstOrDefault returns null when nothing matches, and only the first
            // row when several match.
            return BaseDBObject.LoadByForeignKeys<FirmwareCache>(new string[] { "GatewayID", "SKU", "IsGatewayBase" }, new object[] { gatewayID, sku, isGatewayBase }).FirstOrDefault();
        }

        /// <summary>
        /// The gateway's cached image of a firmware, or null.
        /// </summary>
        public static FirmwareCache Find(long gatewayID, long firmwareID)
        {
            // SKU and IsGatewayBase are not part of this lookup, so rows that differ only in those
            // columns all match, and only the first is returned.
            return BaseDBObject.LoadByForeignKeys<FirmwareCache>(new string[] { "GatewayID", "FirmwareID" }, new object[] { gatewayID, firmwareID }).FirstOrDefault();
        }

        /// <summary>
        /// Drops every image cached for the gateway (they were encrypted for its old key).
        /// </summary>
        public static void ClearForGateway(long gatewayID)
        {
            // The gateway ID is bound as a parameter rather than joined into the SQL text. A
            // gateway with no cached rows simply deletes nothing.
            IDbCommand cmd = Database.GetDBCommand("DELETE FROM FirmwareCache WHERE GatewayID = @GatewayID");
            cmd.Parameters.Add(Database.GetParameter("@GatewayID", gatewayID));
            Database.ExecuteNonQuery(cmd);
        }
    }
}

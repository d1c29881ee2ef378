/*
 * Maps one row of the GatewayType table to a gateway model's settings and loads it by primary key.
 * Every property is a plain read and write of a backing field. Chunk sizes, version texts, file
 * paths, update URL, key and the OTA support flag all come only from the stored row, and this
 * class checks none of them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A gateway model: its firmware and interpreter files, OTA chunk size, down-message size and
    /// factory encryption key.
    /// </summary>
    [DBClass("GatewayType")]
    public partial class GatewayType : BaseDBObject
    {
        [DBProp("GatewayTypeID", IsPrimaryKey = true)]
        public long GatewayTypeID
        {
            get { return _GatewayTypeID; }
            set { _GatewayTypeID = value; }
        }
        private long _GatewayTypeID = long.MinValue;

        [DBProp("OTAChunkSize")]
        public int OTAChunkSize
        {
            get { return _OTAChunkSize; }
            set { _OTAChunkSize = value; }
        }
        /// <summary>
        /// Zero until it is set or loaded; nothing here rejects a zero or negative size, and the
        /// same holds for DownMessageSize.
        /// </summary>
        private int _OTAChunkSize = 0;

        [DBProp("DownMessageSize")]
        public int DownMessageSize
        {
            get { return _DownMessageSize; }
            set { _DownMessageSize = value; }
        }
        private int _DownMessageSize = 0;

        [DBProp("LatestGatewayVersion", MaxLength = 50)]
        public string LatestGatewayVersion
        {
            get { return _LatestGatewayVersion; }
            set { _LatestGatewayVersion = value; }
        }
        /// <summary>
        /// Version text is kept exactly as written, declared with MaxLength 50; this class neither
        /// parses nor compares versions.
        /// </summary>
        private string _LatestGatewayVersion = string.Empty;

        [DBProp("LatestGatewayPath", MaxLength = 500)]
        public string LatestGatewayPath
        {
            get { return _LatestGatewayPath; }
            set { _LatestGatewayPath = value; }
        }
        /// <summary>
        /// Paths are declared with MaxLength 500 and default to the empty string rather than null,
        /// and the interpreter path follows the same rule.
        /// </summary>
        private string _LatestGatewayPath = string.Empty;

        [DBProp("SensorInterpretorVersion", MaxLength = 50)]
        public string SensorInterpretorVersion
        {
            get { return _SensorInterpretorVersion; }
            set { _SensorInterpretorVersion = value; }
        }
        private string _SensorInterpretorVersion = string.Empty;

        [DBProp("SensorInterpretorPath", MaxLength = 500)]
        public string SensorInterpretorPath
        {
            get { return _SensorInterpretorPath; }
            set { _SensorInterpretorPath = value; }
        }
        private string _SensorInterpretorPath = string.Empty;

        [DBProp("ModuleUpdateURL", MaxLength = 500)]
        public string ModuleUpdateURL
        {
            get { return _ModuleUpdateURL; }
            set { _ModuleUpdateURL = value; }
        }
        /// <summary>
        /// The update URL is kept as plain text; nothing here checks its form.
        /// </summary>
        private string _ModuleUpdateURL = string.Empty;

        [DBProp("StaticEncryptionKey")]
        public byte[] StaticEncryptionKey
        {
            get { return _StaticEncryptionKey; }
            set { _StaticEncryptionKey = value; }
        }
        /// <summary>
        /// Null until loaded. The array is returned by reference, so a caller that changes the
        /// returned bytes changes this object's key.
        /// </summary>
        private byte[] _StaticEncryptionKey = null;

        [DBProp("SupportsOTASuiteBSN")]
        public bool SupportsOTASuiteBSN
        {
            get { return _SupportsOTASuiteBSN; }
            set { _SupportsOTASuiteBSN = value; }
        }
        /// <summary>
        /// False unless the stored row sets it.
        /// </summary>
        private bool _SupportsOTASuiteBSN = false;

        public static GatewayType Load(long gatewayTypeID)
        {
            return BaseDBObject.Load<GatewayType>(gatewayTypeID);
        }
    }
}

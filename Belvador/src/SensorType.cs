/*
 * Maps a sensor model row: the chunk size for over-the-air updates, the name of the newest
 * firmware version, and the directory that holds firmware files. Load fetches one model by key.
 * LatestFirmwarePath builds the path of the model's firmware file for a given application from
 * that directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A sensor model: its latest firmware and the chunk size its over-the-air updates use.
    /// </summary>
    [DBClass("SensorType")]
    public partial class SensorType : BaseDBObject
    {
        [DBProp("SensorTypeID", IsPrimaryKey = true)]
        public long SensorTypeID
        {
            get { return _SensorTypeID; }
            set { _SensorTypeID = value; }
        }
        private long _SensorTypeID = long.MinValue;

        [DBProp("OTAChunkSize")]
        public int OTAChunkSize
        {
            get { return _OTAChunkSize; }
            set { _OTAChunkSize = value; }
        }
        private int _OTAChunkSize = 0;

        [DBProp("LatestFirmwareVersion", MaxLength = 50)]
        public string LatestFirmwareVersion
        {
            get { return _LatestFirmwareVersion; }
            set { _LatestFirmwareVersion = value; }
        }
        private string _LatestFirmwareVersion = string.Empty;

        [DBProp("FirmwareDirectory", MaxLength = 500)]
        public string FirmwareDirectory
        {
            get { return _FirmwareDirectory; }
            set { _FirmwareDirectory = value; }
        }
        private string _FirmwareDirectory = string.Empty;

        public static SensorType Load(long sensorTypeID)
        {
            return BaseDBObject.Load<SensorType>(sensorTypeID);
        }

        /// <summary>
        /// The latest firmware file of this model for an application: "&lt;applicationID&gt;.bin" in
        /// FirmwareDirectory.
        /// </summary>
        public string LatestFirmwarePath(long applicationID)
        {
            // Path.Combine adds a separator only when FirmwareDirectory lacks one; directory /fw
            // and application 12 give /fw/12.bin. An empty FirmwareDirectory yields just 12.bin, a
            // relative path. The file name depends only on the application ID, never on
            // LatestFirmwareVersion.
            return System.IO.Path.Combine(FirmwareDirectory, applicationID.ToString() + ".bin");
        }
    }
}

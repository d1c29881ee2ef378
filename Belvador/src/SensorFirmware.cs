/*
 * Maps a SensorFirmware database row to an object holding the row's key and the path of one
 * firmware image on disk. Load fetches one such row through the shared BaseDBObject loader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A sensor firmware image on disk.
    /// </summary>
    [DBClass("SensorFirmware")]
    public partial class SensorFirmware : BaseDBObject
    {
        [DBProp("SensorFirmwareID", IsPrimaryKey = true)]
        public long SensorFirmwareID
        {
            get { return _SensorFirmwareID; }
            set { _SensorFirmwareID = value; }
        }
        private long _SensorFirmwareID = long.MinValue;

        /// <summary>
        /// The 500-character cap matches the one on SensorType.FirmwareDirectory.
        /// </summary>
        [DBProp("FirmwarePath", MaxLength = 500)]
        public string FirmwarePath
        {
            get { return _FirmwarePath; }
            set { _FirmwarePath = value; }
        }
        private string _FirmwarePath = string.Empty;

        public static SensorFirmware Load(long sensorFirmwareID)
        {
            // Delegates to the generic loader, keyed on SensorFirmwareID.
            return BaseDBObject.Load<SensorFirmware>(sensorFirmwareID);
        }
    }
}

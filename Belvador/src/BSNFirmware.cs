/*
 * Maps a BSNFirmware row to the disk path of one base station firmware image, loaded by its key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A base station (gateway radio) firmware image on disk.
    /// </summary>
    [DBClass("BSNFirmware")]
    public partial class BSNFirmware : BaseDBObject
    {
        [DBProp("BSNFirmwareID", IsPrimaryKey = true)]
        public long BSNFirmwareID
        {
            get { return _BSNFirmwareID; }
            set { _BSNFirmwareID = value; }
        }
        private long _BSNFirmwareID = long.MinValue;

        [DBProp("FirmwarePath", MaxLength = 500)]
        public string FirmwarePath
        {
            get { return _FirmwarePath; }
            set { _FirmwarePath = value; }
        }
        /// <summary>
        /// Path to the image file, up to 500 characters.
        /// </summary>
        private string _FirmwarePath = string.Empty;

        public static BSNFirmware Load(long bsnFirmwareID)
        {
            // Loads one image record by its key.
            return BaseDBObject.Load<BSNFirmware>(bsnFirmwareID);
        }
    }
}

/*
 * Maps one row of the GatewayWIFICredential table to one stored network for a gateway, identified
 * by GatewayID and Slot, and loads all such rows for a gateway.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// One of the WIFI networks (slots 1-3) a gateway can join.
    /// </summary>
    [DBClass("GatewayWIFICredential")]
    public partial class GatewayWIFICredential : BaseDBObject
    {
        [DBProp("GatewayWIFICredentialID", IsPrimaryKey = true)]
        public long GatewayWIFICredentialID
        {
            get { return _GatewayWIFICredentialID; }
            set { _GatewayWIFICredentialID = value; }
        }
        private long _GatewayWIFICredentialID = long.MinValue;

        [DBProp("GatewayID")]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        private long _GatewayID = 0;

        [DBProp("Slot")]
        public int Slot
        {
            get { return _Slot; }
            set { _Slot = value; }
        }
        /// <summary>
        /// Starts at 0, which lies outside slots 1-3, until it is set; nothing here keeps Slot in
        /// range or stops two rows from sharing a slot.
        /// </summary>
        private int _Slot = 0;

        [DBProp("SSID", MaxLength = 33)]
        public string SSID
        {
            get { return _SSID; }
            set { _SSID = value; }
        }
        /// <summary>
        /// Declared with MaxLength 33 and empty rather than null by default.
        /// </summary>
        private string _SSID = string.Empty;

        [DBProp("PassPhrase", MaxLength = 255)]
        public string PassPhrase
        {
            get { return _PassPhrase; }
            set { _PassPhrase = value; }
        }
        /// <summary>
        /// Held as a plain string on this object and empty by default, so an unset pass phrase is
        /// an empty string.
        /// </summary>
        private string _PassPhrase = string.Empty;

        [DBProp("WIFISecurityMode")]
        public eWIFI_SecurityMode WIFISecurityMode
        {
            get { return _WIFISecurityMode; }
            set { _WIFISecurityMode = value; }
        }
        /// <summary>
        /// Defaults to the enum value numbered 0.
        /// </summary>
        private eWIFI_SecurityMode _WIFISecurityMode = (eWIFI_SecurityMode)0;

        public static List<GatewayWIFICredential> LoadByGatewayID(long gatewayID)
        {
            // The order of the returned rows is not set here, so find a slot by its Slot value,
            // not by its position in the list.
            return BaseDBObject.LoadByForeignKey<GatewayWIFICredential>("GatewayID", gatewayID);
        }
    }
}

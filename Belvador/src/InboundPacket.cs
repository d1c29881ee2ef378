/*
 * Maps one row of the InboundPacket table to a received packet: its stored header values, its raw
 * Message bytes and its EndPoints text. Payload cuts the 16-byte header off Message on every read.
 * Cache carries the PacketCache that processing fills, and since it has no DBProp attribute it is
 * not one of the mapped columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A packet received from a gateway, with its header fields; kept when the InboundSettings
    /// setting asks for it.
    /// </summary>
    [DBClass("InboundPacket")]
    public partial class InboundPacket : BaseDBObject
    {
        [DBProp("InboundPacketID", IsPrimaryKey = true)]
        public long InboundPacketID
        {
            get { return _InboundPacketID; }
            set { _InboundPacketID = value; }
        }
        private long _InboundPacketID = long.MinValue;

        [DBProp("ReceivedDate")]
        public DateTime ReceivedDate
        {
            get { return _ReceivedDate; }
            set { _ReceivedDate = value; }
        }
        private DateTime _ReceivedDate = DateTime.MinValue;

        [DBProp("APNID")]
        public long APNID
        {
            get { return _APNID; }
            set { _APNID = value; }
        }
        private long _APNID = 0;

        [DBProp("CSNetID")]
        public long CSNetID
        {
            get { return _CSNetID; }
            set { _CSNetID = value; }
        }
        private long _CSNetID = 0;

        [DBProp("Security")]
        public long Security
        {
            get { return _Security; }
            set { _Security = value; }
        }
        private long _Security = 0;

        [DBProp("Version")]
        public int Version
        {
            get { return _Version; }
            set { _Version = value; }
        }
        private int _Version = 0;

        [DBProp("Sequence")]
        public int Sequence
        {
            get { return _Sequence; }
            set { _Sequence = value; }
        }
        private int _Sequence = 0;

        [DBProp("Power")]
        public int Power
        {
            get { return _Power; }
            set { _Power = value; }
        }
        private int _Power = 0;

        [DBProp("Response")]
        public int Response
        {
            get { return _Response; }
            set { _Response = value; }
        }
        /// <summary>
        /// Held as a plain int with no check against known response codes; GatewayLocation's
        /// summary links response 6 to location reports.
        /// </summary>
        private int _Response = 0;

        [DBProp("More")]
        public bool More
        {
            get { return _More; }
            set { _More = value; }
        }
        private bool _More = false;

        [DBProp("MessageCount")]
        public int MessageCount
        {
            get { return _MessageCount; }
            set { _MessageCount = value; }
        }
        private int _MessageCount = 0;

        [DBProp("Message")]
        public byte[] Message
        {
            get { return _Message; }
            set { _Message = value; }
        }
        /// <summary>
        /// Null until set or loaded; Payload treats a null Message as an empty body.
        /// </summary>
        private byte[] _Message = null;

        [DBProp("EndPoints", MaxLength = 255)]
        public string EndPoints
        {
            get { return _EndPoints; }
            set { _EndPoints = value; }
        }
        /// <summary>
        /// Declared with MaxLength 255 and empty by default.
        /// </summary>
        private string _EndPoints = string.Empty;

        /// <summary>
        /// The packet body after the 16-byte header.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                // A Message of 16 bytes or fewer holds only the header, so the body is returned as
                // an empty array rather than null.
                if (Message == null || Message.Length <= 16)
                    return new byte[0];
                // A new array is built on every read. For example, a 40-byte Message gives a
                // 24-byte payload copied from index 16 onward, and changes to it never reach
                // Message.
                byte[] payload = new byte[Message.Length - 16];
                Array.Copy(Message, 16, payload, 0, payload.Length);
                return payload;
            }
        }

        /// <summary>
        /// What processing this packet has loaded and produced.
        /// </summary>
        public PacketCache Cache { get; set; }
    }
}

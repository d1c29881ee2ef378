/*
 * Maps one stored outbound packet: when it was sent, the header values that went with it, the raw
 * message bytes and how long it took to handle. The class declares only mapped properties and no
 * load or query methods of its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A reply sent to a gateway, with its header fields; kept when the OutboundSettings setting
    /// asks for it.
    /// </summary>
    [DBClass("OutboundPacket")]
    public partial class OutboundPacket : BaseDBObject
    {
        /// <summary>
        /// The key starts at long.MinValue, while every other field starts at 0, false,
        /// DateTime.MinValue or null until it is set.
        /// </summary>
        [DBProp("OutboundPacketID", IsPrimaryKey = true)]
        public long OutboundPacketID
        {
            get { return _OutboundPacketID; }
            set { _OutboundPacketID = value; }
        }
        private long _OutboundPacketID = long.MinValue;

        [DBProp("SentDate")]
        public DateTime SentDate
        {
            get { return _SentDate; }
            set { _SentDate = value; }
        }
        private DateTime _SentDate = DateTime.MinValue;

        [DBProp("APNID")]
        public long APNID
        {
            get { return _APNID; }
            set { _APNID = value; }
        }
        private long _APNID = 0;

        /// <summary>
        /// Encrypted and More are stored as booleans, while Version, Sequence, Power, Response and
        /// MessageCount are stored as ints, each in its own column.
        /// </summary>
        [DBProp("Encrypted")]
        public bool Encrypted
        {
            get { return _Encrypted; }
            set { _Encrypted = value; }
        }
        private bool _Encrypted = false;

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

        /// <summary>
        /// The message defaults to null, so a row saved before it is assigned carries no bytes.
        /// </summary>
        [DBProp("Message")]
        public byte[] Message
        {
            get { return _Message; }
            set { _Message = value; }
        }
        private byte[] _Message = null;

        /// <summary>
        /// This is a double, the same type as PacketCache.ProcessingTime, which gives milliseconds
        /// since a packet's handling began.
        /// </summary>
        [DBProp("ProcessingTime")]
        public double ProcessingTime
        {
            get { return _ProcessingTime; }
            set { _ProcessingTime = value; }
        }
        private double _ProcessingTime = 0;
    }
}

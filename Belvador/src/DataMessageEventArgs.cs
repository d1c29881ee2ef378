/*
 * Packages one sensor data message for handlers: voltage, signal strength, link quality, state,
 * the gateway ID, the payload bytes, a timestamp, and an authentication value with its message
 * bytes. The constructor copies its ten arguments into private fields, and each property is
 * get-only, so none of the stored values can be reassigned after construction.
 */
using System;

namespace Belvador
{
    public class DataMessageEventArgs : EventArgs
    {
        private long _SensorID;
        private double _Voltage;
        private Int32 _SignalStrength;
        private Int32 _LinkQuality;
        private Int32 _State; //Pin value of sensor
        private long _GatewayID;
        private byte[] _Data;
        private DateTime _MessageDate;
        private UInt32 _AuthCred;
        private byte[] _AuthMessage;

        public long SensorID { get { return _SensorID; } }
        public double Voltage { get { return _Voltage; } }
        public Int32 SignalStrength { get { return _SignalStrength; } }
        public Int32 LinkQuality { get { return _LinkQuality; } }
        public Int32 State { get { return _State; } }
        public long GatewayID { get { return _GatewayID; } }
        public byte[] Data { get { return _Data; } }
        public DateTime MessageDate { get { return _MessageDate; } }
        public UInt32 AuthCred { get { return _AuthCred; } }
        public byte[] AuthMessage { get { return _AuthMessage; } }


        /// <summary>
        /// Both byte arrays are stored as the same objects the caller passed, not copies, so Data
        /// and AuthMessage return those arrays and may be null.
        /// </summary>
        public DataMessageEventArgs(long sensorID, double voltage, Int32 signalStrength, Int32 linkQuality, Int32 state, long gatewayID, byte[] data, DateTime messageDate, UInt32 authCred, byte[] authMessage)
        {
            _SensorID = sensorID;
            _Voltage = voltage;
            _SignalStrength = signalStrength;
            _LinkQuality = linkQuality;
            _State = state;
            _GatewayID = gatewayID;
            _Data = data;
            _MessageDate = messageDate;
            _AuthCred = authCred;
            _AuthMessage = authMessage;
        }


    }
}

/*
 * Three classes describe firmware work: a firmware image for a sensor, a firmware image for a
 * gateway, and a status report on a sensor transfer. Unlike the other argument classes here, each
 * property has a public setter. A handler that receives one of these objects can therefore change
 * the values that anyone else holding the same object will read.
 */
using System;

namespace Belvador
{
    public class SensorFirmwareUpdateEventArgs : EventArgs
    {
        private long _SensorID;
        private long _FirmwareID;
        private int _FirmwareSize;

        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        public long FirmwareID
        {
            get { return _FirmwareID; }
            set { _FirmwareID = value; }
        }
        public int FirmwareSize
        {
            get { return _FirmwareSize; }
            set { _FirmwareSize = value; }
        }

        /// <summary>
        /// The constructor assigns through the properties rather than the fields, so any logic
        /// later added to a setter also runs at construction.
        /// </summary>
        public SensorFirmwareUpdateEventArgs(long sensorID, long firmwareID, int firmwareSize)
        {
            SensorID = sensorID;
            FirmwareID = firmwareID;
            FirmwareSize = firmwareSize;

        }
    }

    public class BSNFirmwareUpdateEventArgs : EventArgs
    {
        private long _GatewayID;
        private long _FirmwareID;
        private int _FirmwareSize;

        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        public long FirmwareID
        {
            get { return _FirmwareID; }
            set { _FirmwareID = value; }
        }
        public int FirmwareSize
        {
            get { return _FirmwareSize; }
            set { _FirmwareSize = value; }
        }

        /// <summary>
        /// FirmwareSize is a plain int with no range check, so zero or negative sizes are stored
        /// unchanged.
        /// </summary>
        public BSNFirmwareUpdateEventArgs(long gatewayID, long firmwareID, int firmwareSize)
        {
            GatewayID = gatewayID;
            FirmwareID = firmwareID;
            FirmwareSize = firmwareSize;

        }
    }

    public class SensorFirmwareTransferStatusEventArgs : EventArgs
    {
        private long _SensorID;
        private int _Status;

        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        public int Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        public SensorFirmwareTransferStatusEventArgs(long sensorID, int status)
        {
            SensorID = sensorID;
            Status = status;
        }
    }
}

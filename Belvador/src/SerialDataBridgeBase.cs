using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador
{
    public class SerialDataBridgeBase : _ApplicationBase
    {
        #region Base Members

        #region Properties

        public static long BelvadorApplicationID { get { return (long)44; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        #endregion

        #region Public Members

        public string sData { get; set; }
        public int RxBytes { get; set; }
        public int TxBytes { get; set; }
        public int Error { get; set; }
        public bool isReport { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() { new Datum("Data", sData), new Datum("RxBytes", RxBytes), new Datum("TxBytes", TxBytes), new Datum("Error", Error), new Datum("isReport", isReport) };
            }
        }

        #endregion

        #region Constructors

        #endregion

        #region Static Methods

        public static SerialDataBridgeBase Create(int state, byte[] rawData)
        {
            //state is the current state of the sensor + a flag for a sensor value error
            //rawData is the data point(s) (converted to a byte[]) taken from the BelvadorData table
            SerialDataBridgeBase inst = new SerialDataBridgeBase();

            // Bit 0x10 of state marks a data frame; when it is clear the payload is a status
            // report.
            inst.isReport = !((state & 0x10) == 0x10);

            if (inst.isReport)
            {
                // Report payloads need six bytes: received count, sent count and error code as
                // unsigned little-endian 16-bit values.
                inst.RxBytes = BitConverter.ToUInt16(rawData, 0);
                inst.TxBytes = BitConverter.ToUInt16(rawData, 2);
                inst.Error = BitConverter.ToUInt16(rawData, 4);
                inst.sData = string.Empty;
            }
            else
            {
                inst.RxBytes = 0;
                inst.TxBytes = 0;
                inst.Error = 0;
                // Data frames are kept as an uppercase hex string with no separators, e.g. bytes
                // 0x0A 0xFF give "0AFF".
                inst.sData = BitConverter.ToString(rawData,0).Replace("-","");
            }
            return inst;
        }

        /// <summary>
        /// Frame layout: command 116, four low bytes of sensorID, type 0x03, queID, then up to 24
        /// payload bytes; longer payloads are cut at 24.
        /// </summary>
        public static byte[] getNewCalibrationValue(long sensorID, int queID, byte[] terminalData)
        {
            int subArrayLength = 0;
            //The body of the payload is 24 bytes(before we changed this was allowed any length.)
            if (terminalData.Length > 24)
                subArrayLength = 24;
            else { subArrayLength = terminalData.Length; }
            //Set length of command array                
            int cmdLength = 7 + subArrayLength;
            byte[] cmdArray = new byte[cmdLength];
            //set command to serial data command
            cmdArray[0] = 116;
            //copy sensor id in to array
            System.Array.Copy(BitConverter.GetBytes(sensorID), 0, cmdArray, 1, 4);
            //Set type to indicate overwriting the queue
            cmdArray[5] = 0x03;
            //Create Terminal Sub Array
            byte[] terminalSubArray = new byte[subArrayLength];
            //Copy the entire terminalData to array (if less than or equal to 24 characters).
            cmdArray[6] = (byte)queID; //adding an added byte as a place holder to silly device to flush the queue. Since the length of payload is the same as first being created this allows the queue to be flushed.
            if (terminalData.Length > 24)
                System.Array.Copy(terminalData, 0, terminalSubArray, 0, 24);
            else
            {
                System.Array.Copy(terminalData, 0, terminalSubArray, 0, terminalData.Length);
            }
            //Add terminal Data to cmdArray
            System.Array.Copy(terminalSubArray, 0, cmdArray, 7, terminalSubArray.Length);
            return cmdArray;
        }

        /// <summary>
        /// Same frame as getNewCalibrationValue without the queue byte, so payload starts at offset
        /// 6 and the total is 6 plus up to 24 bytes.
        /// </summary>
        public static byte[] getCalibrationValue(long sensorID, byte[] terminalData)
        {

            int subArrayLength = 0;
            //The body of the payload is 24 bytes(before we changed this was allowed any length.)
            if (terminalData.Length > 24)
                subArrayLength = 24;
            else { subArrayLength = terminalData.Length; }
            //Set length of command array                
            int cmdLength = 6 + subArrayLength;
            byte[] cmdArray = new byte[cmdLength];
            //set command to serial data command
            cmdArray[0] = 116;
            //copy sensor id in to array
            System.Array.Copy(BitConverter.GetBytes(sensorID), 0, cmdArray, 1, 4);
            //Set type to indicate overwriting the queue
            cmdArray[5] = 0x03;
            //Create Terminal Sub Array
            byte[] terminalSubArray = new byte[subArrayLength];
            //Copy the entire terminalData to array (if less than or equal to 24 characters).
            if (terminalData.Length > 24)
                System.Array.Copy(terminalData, 0, terminalSubArray, 0, 24);
            else
            {
                System.Array.Copy(terminalData, 0, terminalSubArray, 0, terminalData.Length);
            }
            //Add terminal Data to cmdArray
            System.Array.Copy(terminalSubArray, 0, cmdArray, 6, terminalSubArray.Length);
            return cmdArray;

        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);
            dict["DefaultHysteresis"] = 1000L;
            dict["DefaultMinimumThreshold"] = 10L;
            dict["DefaultMaximumThreshold"] = 0L;
            dict["DefaultCalibration1"] = 16779267L;
            dict["DefaultCalibration2"] = 257L;
            dict["DefaultCalibration3"] = 16909072L;
            dict["DefaultCalibration4"] = 60L;
            return dict;
        }

        #endregion

        #endregion Base Members
    }
}

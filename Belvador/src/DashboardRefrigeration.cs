/*
 * Builds and maps one dashboard row holding, for each of four sensor roles (baro, temperature,
 * ADC, cycle), the sensor ID, a reading count, the mean and the latest value.
 * PopulateRefrigerationData fills a new object by calling Summarize once per role with that role's
 * message list and sensor, then copies the four out values into that role's columns. Summarize
 * reads every number through DataMessage.FirstValue, so that parser decides what counts as a
 * reading. The method returns the object without calling Save on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// The refrigeration dashboard of a piece of equipment for today so far: for each of its sensors
    /// (by role: baro = application 2, temp = 9, adc = 84, cycle = 94) the sensor, how many messages,
    /// the average and the latest of their first values.
    /// </summary>
    [DBClass("DashboardRefrigeration")]
    public partial class DashboardRefrigeration : BaseDBObject
    {
        [DBProp("DashboardRefrigerationID", IsPrimaryKey = true)]
        public long DashboardRefrigerationID
        {
            get { return _DashboardRefrigerationID; }
            set { _DashboardRefrigerationID = value; }
        }
        private long _DashboardRefrigerationID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("EquipmentProfileID")]
        public long EquipmentProfileID
        {
            get { return _EquipmentProfileID; }
            set { _EquipmentProfileID = value; }
        }
        private long _EquipmentProfileID = long.MinValue;

        [DBProp("DashboardDate")]
        public DateTime DashboardDate
        {
            get { return _DashboardDate; }
            set { _DashboardDate = value; }
        }
        /// <summary>
        /// Stored exactly as the caller passes it; nothing here trims it to a day.
        /// </summary>
        private DateTime _DashboardDate = DateTime.MinValue;

        [DBProp("BaroSensorID")]
        public long BaroSensorID
        {
            get { return _BaroSensorID; }
            set { _BaroSensorID = value; }
        }
        private long _BaroSensorID = long.MinValue;

        [DBProp("BaroMessageCount")]
        public int BaroMessageCount
        {
            get { return _BaroMessageCount; }
            set { _BaroMessageCount = value; }
        }
        /// <summary>
        /// Starts at 0, the same count Summarize gives for an empty role.
        /// </summary>
        private int _BaroMessageCount = 0;

        [DBProp("BaroAverage")]
        public double BaroAverage
        {
            get { return _BaroAverage; }
            set { _BaroAverage = value; }
        }
        /// <summary>
        /// The IDs, averages and last values of every role start at MinValue. These are the same
        /// values Summarize returns for a missing sensor or no readings, so an empty role looks the
        /// same whether or not it was summarized.
        /// </summary>
        private double _BaroAverage = double.MinValue;

        [DBProp("BaroLastValue")]
        public double BaroLastValue
        {
            get { return _BaroLastValue; }
            set { _BaroLastValue = value; }
        }
        private double _BaroLastValue = double.MinValue;

        [DBProp("TemperatureSensorID")]
        public long TemperatureSensorID
        {
            get { return _TemperatureSensorID; }
            set { _TemperatureSensorID = value; }
        }
        private long _TemperatureSensorID = long.MinValue;

        [DBProp("TemperatureMessageCount")]
        public int TemperatureMessageCount
        {
            get { return _TemperatureMessageCount; }
            set { _TemperatureMessageCount = value; }
        }
        private int _TemperatureMessageCount = 0;

        [DBProp("TemperatureAverage")]
        public double TemperatureAverage
        {
            get { return _TemperatureAverage; }
            set { _TemperatureAverage = value; }
        }
        private double _TemperatureAverage = double.MinValue;

        [DBProp("TemperatureLastValue")]
        public double TemperatureLastValue
        {
            get { return _TemperatureLastValue; }
            set { _TemperatureLastValue = value; }
        }
        private double _TemperatureLastValue = double.MinValue;

        [DBProp("ADCSensorID")]
        public long ADCSensorID
        {
            get { return _ADCSensorID; }
            set { _ADCSensorID = value; }
        }
        private long _ADCSensorID = long.MinValue;

        [DBProp("ADCMessageCount")]
        public int ADCMessageCount
        {
            get { return _ADCMessageCount; }
            set { _ADCMessageCount = value; }
        }
        private int _ADCMessageCount = 0;

        [DBProp("ADCAverage")]
        public double ADCAverage
        {
            get { return _ADCAverage; }
            set { _ADCAverage = value; }
        }
        private double _ADCAverage = double.MinValue;

        [DBProp("ADCLastValue")]
        public double ADCLastValue
        {
            get { return _ADCLastValue; }
            set { _ADCLastValue = value; }
        }
        private double _ADCLastValue = double.MinValue;

        [DBProp("CycleSensorID")]
        public long CycleSensorID
        {
            get { return _CycleSensorID; }
            set { _CycleSensorID = value; }
        }
        private long _CycleSensorID = long.MinValue;

        [DBProp("CycleMessageCount")]
        public int CycleMessageCount
        {
            get { return _CycleMessageCount; }
            set { _CycleMessageCount = value; }
        }
        private int _CycleMessageCount = 0;

        [DBProp("CycleAverage")]
        public double CycleAverage
        {
            get { return _CycleAverage; }
            set { _CycleAverage = value; }
        }
        private double _CycleAverage = double.MinValue;

        [DBProp("CycleLastValue")]
        public double CycleLastValue
        {
            get { return _CycleLastValue; }
            set { _CycleLastValue = value; }
        }
        private double _CycleLastValue = double.MinValue;

        public static DashboardRefrigeration Load(long id)
        {
            return BaseDBObject.Load<DashboardRefrigeration>(id);
        }

        /// <summary>
        /// account must not be null, because its AccountID is read at once. Any message list or
        /// sensor may be null. The cycle columns take cycleMessages together with coolingSensor.
        /// </summary>
        public static DashboardRefrigeration PopulateRefrigerationData(Account account, long equipmentProfileID, List<DataMessage> baroMessages, Sensor baroSensor, List<DataMessage> temperatureMessages, Sensor temperatureSensor, List<DataMessage> adcMessages, Sensor adcSensor, List<DataMessage> cycleMessages, Sensor coolingSensor, DateTime date)
        {
            DashboardRefrigeration dashboard = new DashboardRefrigeration();
            dashboard.AccountID = account.AccountID;
            dashboard.EquipmentProfileID = equipmentProfileID;
            dashboard.DashboardDate = date;

            // All four calls share these outs. Each Summarize call assigns every one of them, so
            // no value carries over from one role to the next.
            long sensorID; int count; double average, last;
            Summarize(baroMessages, baroSensor, out sensorID, out count, out average, out last);
            dashboard.BaroSensorID = sensorID; dashboard.BaroMessageCount = count; dashboard.BaroAverage = average; dashboard.BaroLastValue = last;
            Summarize(temperatureMessages, temperatureSensor, out sensorID, out count, out average, out last);
            dashboard.TemperatureSensorID = sensorID; dashboard.TemperatureMessageCount = count; dashboard.TemperatureAverage = average; dashboard.TemperatureLastValue = last;
            Summarize(adcMessages, adcSensor, out sensorID, out count, out average, out last);
            dashboard.ADCSensorID = sensorID; dashboard.ADCMessageCount = count; dashboard.ADCAverage = average; dashboard.ADCLastValue = last;
            Summarize(cycleMessages, coolingSensor, out sensorID, out count, out average, out last);
            dashboard.CycleSensorID = sensorID; dashboard.CycleMessageCount = count; dashboard.CycleAverage = average; dashboard.CycleLastValue = last;
            return dashboard;
        }

        /// <summary>
        /// A missing sensor or no messages leave the figures empty (MinValue).
        /// </summary>
        private static void Summarize(List<DataMessage> messages, Sensor sensor, out long sensorID, out int count, out double average, out double last)
        {
            // A null sensor still lets its messages be summarized; only the ID is left at
            // long.MinValue.
            sensorID = sensor != null ? sensor.SensorID : long.MinValue;
            // Messages whose first value does not parse (FirstValue returns double.MinValue) are
            // dropped. The rest are sorted oldest first, so the final element is the latest
            // reading. A null list becomes an empty one.
            List<DataMessage> readings = messages != null ? messages.Where(m => m.FirstValue != double.MinValue).OrderBy(m => m.MessageDate).ToList() : new List<DataMessage>();
            // Counts only the parseable readings, not every message received.
            count = readings.Count;
            // Average is called only when count > 0, because Enumerable.Average throws on an empty
            // sequence of doubles.
            average = count > 0 ? readings.Average(m => m.FirstValue) : double.MinValue;
            // Example: Data "3.5" at 08:00, "n/a" at 09:00 and "4.5" at 10:00. "n/a" is dropped,
            // count is 2, average is 4.0 and last is 4.5, even if the list arrived newest first.
            last = count > 0 ? readings[count - 1].FirstValue : double.MinValue;
        }
    }
}

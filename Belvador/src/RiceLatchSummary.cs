/*
 * Builds one daily summary record for a sensor from a set of its data messages.
 * PopulateRiceLatchData sorts the messages by MessageDate, records their count and the first and
 * last timestamps, takes the minimum, maximum and mean of the FirstValue readings that are set,
 * and counts changes of State between consecutive messages. It returns the object without saving
 * it, so storing the summary is left to the caller. Fields it cannot fill keep their MinValue
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A rice-bin tilt/latch sensor's day: how many messages, the tilt (first value) range and
    /// average, and how often the latch state changed.
    /// </summary>
    [DBClass("RiceLatchSummary")]
    public partial class RiceLatchSummary : BaseDBObject
    {
        [DBProp("RiceLatchSummaryID", IsPrimaryKey = true)]
        public long RiceLatchSummaryID
        {
            get { return _RiceLatchSummaryID; }
            set { _RiceLatchSummaryID = value; }
        }
        private long _RiceLatchSummaryID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = long.MinValue;

        [DBProp("SummaryDate")]
        public DateTime SummaryDate
        {
            get { return _SummaryDate; }
            set { _SummaryDate = value; }
        }
        private DateTime _SummaryDate = DateTime.MinValue;

        [DBProp("MessageCount")]
        public int MessageCount
        {
            get { return _MessageCount; }
            set { _MessageCount = value; }
        }
        private int _MessageCount = 0;

        [DBProp("FirstMessageDate")]
        public DateTime FirstMessageDate
        {
            get { return _FirstMessageDate; }
            set { _FirstMessageDate = value; }
        }
        private DateTime _FirstMessageDate = DateTime.MinValue;

        [DBProp("LastMessageDate")]
        public DateTime LastMessageDate
        {
            get { return _LastMessageDate; }
            set { _LastMessageDate = value; }
        }
        private DateTime _LastMessageDate = DateTime.MinValue;

        [DBProp("TiltMinimum")]
        public double TiltMinimum
        {
            get { return _TiltMinimum; }
            set { _TiltMinimum = value; }
        }
        /// <summary>
        /// double.MinValue here means no tilt reading: it stays when there were no messages or
        /// every FirstValue was double.MinValue; the same holds for TiltMaximum and TiltAverage.
        /// </summary>
        private double _TiltMinimum = double.MinValue;

        [DBProp("TiltMaximum")]
        public double TiltMaximum
        {
            get { return _TiltMaximum; }
            set { _TiltMaximum = value; }
        }
        private double _TiltMaximum = double.MinValue;

        [DBProp("TiltAverage")]
        public double TiltAverage
        {
            get { return _TiltAverage; }
            set { _TiltAverage = value; }
        }
        private double _TiltAverage = double.MinValue;

        [DBProp("StateChangeCount")]
        public int StateChangeCount
        {
            get { return _StateChangeCount; }
            set { _StateChangeCount = value; }
        }
        private int _StateChangeCount = 0;

        public static RiceLatchSummary Load(long id)
        {
            return BaseDBObject.Load<RiceLatchSummary>(id);
        }

        public static RiceLatchSummary PopulateRiceLatchData(Account account, List<DataMessage> messages, Sensor sensor, DateTime date)
        {
            RiceLatchSummary summary = new RiceLatchSummary();
            summary.AccountID = account.AccountID;
            summary.SensorID = sensor.SensorID;
            summary.SummaryDate = date;
            // Sorting first makes the first and last dates and the state-change count follow time
            // rather than the order the list arrived in; OrderBy is stable, so messages with equal
            // dates keep their input order. A null list throws ArgumentNullException.
            List<DataMessage> ordered = messages.OrderBy(m => m.MessageDate).ToList();
            summary.MessageCount = ordered.Count;
            // With no messages the summary carries the IDs, the date and a zero count, while the
            // message dates and tilt fields stay at their MinValue defaults.
            if (ordered.Count == 0)
                return summary;
            summary.FirstMessageDate = ordered[0].MessageDate;
            summary.LastMessageDate = ordered[ordered.Count - 1].MessageDate;
            // Readings equal to double.MinValue count as missing: FirstValue 1.0, MinValue and 3.0
            // give minimum 1.0, maximum 3.0 and an average of 2.0 over two readings.
            List<double> tilts = ordered.Select(m => m.FirstValue).Where(v => v != double.MinValue).ToList();
            if (tilts.Count > 0)
            {
                summary.TiltMinimum = tilts.Min();
                summary.TiltMaximum = tilts.Max();
                summary.TiltAverage = tilts.Average();
            }
            // Counts each adjacent pair whose State differs: states 0, 0, 1, 0 give 2 changes, and
            // a single message gives 0.
            for (int i = 1; i < ordered.Count; i++)
                if (ordered[i].State != ordered[i - 1].State)
                    summary.StateChangeCount++;
            return summary;
        }
    }
}

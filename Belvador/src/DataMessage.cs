/*
 * Maps one DataMessage row, keyed by a GUID, that records a sensor's reading as received through a
 * gateway. BulkInsert gives any message without a GUID a new one and inserts the messages one
 * statement at a time. LoadBySensorAndDateRange reads a sensor's messages newest first and cuts
 * the list down to a limit. Data holds the reading's values joined by '|', which FirstValue and
 * DisplayData read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A reading a sensor sent through a gateway: its radio values and the decoded data of the
    /// sensor's application.
    /// </summary>
    [DBClass("DataMessage")]
    public partial class DataMessage : BaseDBObject
    {
        [DBProp("DataMessageGUID", IsGuidPrimaryKey = true)]
        public Guid DataMessageGUID
        {
            get { return _DataMessageGUID; }
            set { _DataMessageGUID = value; }
        }
        /// <summary>
        /// BulkInsert treats Guid.Empty as having no GUID yet and assigns a new one.
        /// </summary>
        private Guid _DataMessageGUID = Guid.Empty;

        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        /// <summary>
        /// SensorID and GatewayID default to 0 here, not to the long.MinValue that the other
        /// classes' keys start at.
        /// </summary>
        private long _SensorID = 0;

        [DBProp("GatewayID")]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        private long _GatewayID = 0;

        [DBProp("MessageDate")]
        public DateTime MessageDate
        {
            get { return _MessageDate; }
            set { _MessageDate = value; }
        }
        private DateTime _MessageDate = DateTime.MinValue;

        [DBProp("State")]
        public int State
        {
            get { return _State; }
            set { _State = value; }
        }
        private int _State = 0;

        [DBProp("SignalStrength")]
        public int SignalStrength
        {
            get { return _SignalStrength; }
            set { _SignalStrength = value; }
        }
        private int _SignalStrength = 0;

        [DBProp("LinkQuality")]
        public int LinkQuality
        {
            get { return _LinkQuality; }
            set { _LinkQuality = value; }
        }
        private int _LinkQuality = 0;

        [DBProp("Voltage")]
        public double Voltage
        {
            get { return _Voltage; }
            set { _Voltage = value; }
        }
        private double _Voltage = 0;

        [DBProp("IsAuthenticated")]
        public bool IsAuthenticated
        {
            get { return _IsAuthenticated; }
            set { _IsAuthenticated = value; }
        }
        private bool _IsAuthenticated = false;

        /// <summary>
        /// The values are joined by '|'. For example, "3.5|1" gives FirstValue 3.5 and DisplayData
        /// "3.5, 1".
        /// </summary>
        [DBProp("Data", MaxLength = 8000)]
        public string Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
        private string _Data = string.Empty;

        public static DataMessage Load(Guid dataMessageGUID)
        {
            return BaseDBObject.Load<DataMessage>(dataMessageGUID);
        }

        /// <summary>
        /// Stores new messages, each already carrying its GUID, and returns the stored list.
        /// </summary>
        public static List<DataMessage> BulkInsert(List<DataMessage> messages)
        {
            // The messages are changed in place and the same list is returned. Each one gets its
            // own insert, in list order, and this method opens no transaction around them.
            foreach (DataMessage message in messages)
            {
                if (message.DataMessageGUID == Guid.Empty)
                    message.DataMessageGUID = Guid.NewGuid();
                Database.ExecuteNonQuery(Database.BuildInsert(message));
            }
            return messages;
        }

        public static List<DataMessage> LoadBySensorAndDateRange(long sensorID, DateTime fromDate, DateTime toDate, int limit)
        {
            // Passes a null gateway, so no gateway filter is applied.
            return LoadBySensorAndDateRange(sensorID, fromDate, toDate, limit, null);
        }

        /// <summary>
        /// The sensor's messages dated fromDate to toDate, newest first, at most limit of them;
        /// gatewayID, when given, keeps only those received through that gateway.
        /// </summary>
        public static List<DataMessage> LoadBySensorAndDateRange(long sensorID, DateTime fromDate, DateTime toDate, int limit, long? gatewayID)
        {
            // Both date bounds are inclusive. The gateway clause and its parameter are added under
            // the same HasValue test, so they always appear together.
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM DataMessage WHERE SensorID = @SensorID AND MessageDate >= @FromDate AND MessageDate <= @ToDate"
                + (gatewayID.HasValue ? " AND GatewayID = @GatewayID" : "")
                + " ORDER BY MessageDate DESC");
            cmd.Parameters.Add(Database.GetParameter("@SensorID", sensorID));
            cmd.Parameters.Add(Database.GetParameter("@FromDate", Database.ToDBValue(fromDate, null)));
            cmd.Parameters.Add(Database.GetParameter("@ToDate", Database.ToDBValue(toDate, null)));
            if (gatewayID.HasValue)
                cmd.Parameters.Add(Database.GetParameter("@GatewayID", gatewayID.Value));
            DataSet ds = Database.ExecuteQuery(cmd);
            // The limit is applied after every matching row has been loaded. Because of the DESC
            // order, Take keeps the newest: 500 matches with limit 100 give the 100 newest, and a
            // limit of 0 or less gives an empty list.
            return BaseDBObject.Load<DataMessage>(ds.Tables.Count > 0 ? ds.Tables[0] : null).Take(limit).ToList();
        }
    }
}

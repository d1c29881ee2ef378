using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// How many rows a data table held on a date, recorded by DataStatisticalInvariance to follow the
    /// growth (and decay) of the stored data.
    /// </summary>
    [DBClass("DataTableStatistics")]
    public partial class DataTableStatistics : BaseDBObject
    {
        [DBProp("DataTableStatisticsID", IsPrimaryKey = true)]
        public long DataTableStatisticsID
        {
            get { return _DataTableStatisticsID; }
            set { _DataTableStatisticsID = value; }
        }
        private long _DataTableStatisticsID = long.MinValue;

        [DBProp("TableName", MaxLength = 100)]
        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }
        private string _TableName = string.Empty;

        [DBProp("RecordCount")]
        public long RecordCount
        {
            get { return _RecordCount; }
            set { _RecordCount = value; }
        }
        private long _RecordCount = long.MinValue;

        [DBProp("StatisticDate")]
        public DateTime StatisticDate
        {
            get { return _StatisticDate; }
            set { _StatisticDate = value; }
        }
        private DateTime _StatisticDate = DateTime.MinValue;

        public static DataTableStatistics Load(long id)
        {
            return BaseDBObject.Load<DataTableStatistics>(id);
        }

        /// <summary>
        /// The tables the server and its jobs keep adding to.
        /// </summary>
        private static readonly string[] DataTables = { "DataMessage", "GatewayMessage", "NotificationRecorded", "ExceptionLog" };

        /// <summary>
        /// Records the row count of each data table now.
        /// </summary>
        public static void InsertData()
        {
            DateTime now = DateTime.UtcNow;
            foreach (string table in DataTables)
            {
                DataTableStatistics statistics = new DataTableStatistics();
                statistics.TableName = table;
                statistics.RecordCount = Database.ExecuteScalar<long>("SELECT COUNT(*) FROM " + table);
                statistics.StatisticDate = now;
                statistics.Save();
            }
        }
    }
}

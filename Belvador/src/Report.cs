using System.Collections.Generic;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A report definition: the SQL it runs and, when ReportBuilder is set ("file.dll|ClassName"),
    /// the plug-in that turns the data into files; otherwise each result table becomes a CSV.
    /// </summary>
    [DBClass("Report")]
    public partial class Report : BaseDBObject
    {
        [DBProp("ReportID", IsPrimaryKey = true)]
        public long ReportID
        {
            get { return _ReportID; }
            set { _ReportID = value; }
        }
        private long _ReportID = long.MinValue;

        [DBProp("SQL", MaxLength = 8000)]
        public string SQL
        {
            get { return _SQL; }
            set { _SQL = value; }
        }
        private string _SQL = string.Empty;

        /// <summary>
        /// Seconds the query may run.
        /// </summary>
        [DBProp("MaxRunTime")]
        public int MaxRunTime
        {
            get { return _MaxRunTime; }
            set { _MaxRunTime = value; }
        }
        private int _MaxRunTime = 30;

        [DBProp("ReportBuilder", MaxLength = 255)]
        public string ReportBuilder
        {
            get { return _ReportBuilder; }
            set { _ReportBuilder = value; }
        }
        private string _ReportBuilder = string.Empty;

        public List<ReportParameter> Parameters
        {
            get
            {
                if (_Parameters == null) _Parameters = ReportParameter.LoadByReportID(ReportID);
                return _Parameters;
            }
        }
        private List<ReportParameter> _Parameters;

        public static Report Load(long id)
        {
            return BaseDBObject.Load<Report>(id);
        }
    }
}

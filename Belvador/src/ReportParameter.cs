/*
 * Resolves the parameters of a report's SQL to typed values. GetValue looks up the value this
 * parameter has on a given schedule, falls back to DefaultValue, and converts the string by the
 * ValueType of a ReportParameterType that is loaded on first use. LoadByReportID gives every
 * parameter of one report, so a caller loads that list once and calls GetValue on each entry with
 * the same schedule. ReportParameterType holds only the ValueType name that picks the conversion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A named parameter of a report's SQL. Its value comes from the schedule
    /// (ReportScheduleParameter), else from DefaultValue, converted by the parameter type.
    /// </summary>
    [DBClass("ReportParameter")]
    public partial class ReportParameter : BaseDBObject
    {
        [DBProp("ReportParameterID", IsPrimaryKey = true)]
        public long ReportParameterID
        {
            get { return _ReportParameterID; }
            set { _ReportParameterID = value; }
        }
        private long _ReportParameterID = long.MinValue;

        [DBProp("ReportID")]
        public long ReportID
        {
            get { return _ReportID; }
            set { _ReportID = value; }
        }
        private long _ReportID = long.MinValue;

        /// <summary>
        /// The name as used in the SQL, for example "@FromDate".
        /// </summary>
        [DBProp("ParamName", MaxLength = 100)]
        public string ParamName
        {
            get { return _ParamName; }
            set { _ParamName = value; }
        }
        private string _ParamName = string.Empty;

        [DBProp("ReportParameterTypeID")]
        public long ReportParameterTypeID
        {
            get { return _ReportParameterTypeID; }
            set { _ReportParameterTypeID = value; }
        }
        private long _ReportParameterTypeID = long.MinValue;

        [DBProp("DefaultValue", MaxLength = 255)]
        public string DefaultValue
        {
            get { return _DefaultValue; }
            set { _DefaultValue = value; }
        }
        private string _DefaultValue = string.Empty;

        public ReportParameterType Type
        {
            get
            {
                // Loaded on first access and kept for the object's life; setting
                // ReportParameterTypeID later does not replace the cached type.
                if (_Type == null) _Type = BaseDBObject.Load<ReportParameterType>(ReportParameterTypeID);
                return _Type;
            }
        }
        private ReportParameterType _Type;

        /// <summary>
        /// The schedule's value for this parameter, else DefaultValue, typed by Type.ValueType
        /// ("datetime", "int", "long", "bool", "double"; anything else stays a string). An empty
        /// value gives null.
        /// </summary>
        public object GetValue(ReportSchedule schedule)
        {
            // Runs one query on every call, so resolving all parameters of a report costs one
            // round trip per parameter.
            IDbCommand cmd = Database.GetDBCommand("SELECT Value FROM ReportScheduleParameter WHERE ReportScheduleID = @ReportScheduleID AND ReportParameterID = @ReportParameterID");
            cmd.Parameters.Add(Database.GetParameter("@ReportScheduleID", schedule.ReportScheduleID));
            cmd.Parameters.Add(Database.GetParameter("@ReportParameterID", ReportParameterID));
            string value = Database.ExecuteScalar<string>(cmd);
            // An empty stored value counts as missing, so a schedule cannot override a non-empty
            // DefaultValue with an empty string; when both are empty the result is null and no
            // conversion runs.
            if (string.IsNullOrEmpty(value)) value = DefaultValue;
            if (string.IsNullOrEmpty(value)) return null;

            // ValueType is matched without regard to case, so "DateTime" converts like "datetime".
            // An unknown or empty type name returns the raw string: with value "42", ValueType
            // "text" gives the string "42" while "int" gives the int 42.
            switch (Type.ValueType.ToLower())
            {
                case "datetime": return value.ToDateTime();
                case "int": return value.ToInt();
                case "long": return value.ToLong();
                case "bool": return value.ToBool();
                case "double": return value.ToDouble();
                default: return value;
            }
        }

        /// <summary>
        /// Every parameter row whose ReportID equals reportID.
        /// </summary>
        public static List<ReportParameter> LoadByReportID(long reportID)
        {
            return LoadByForeignKey<ReportParameter>("ReportID", reportID);
        }
    }

    [DBClass("ReportParameterType")]
    public partial class ReportParameterType : BaseDBObject
    {
        [DBProp("ReportParameterTypeID", IsPrimaryKey = true)]
        public long ReportParameterTypeID
        {
            get { return _ReportParameterTypeID; }
            set { _ReportParameterTypeID = value; }
        }
        private long _ReportParameterTypeID = long.MinValue;

        [DBProp("ValueType", MaxLength = 50)]
        public string ValueType
        {
            get { return _ValueType; }
            set { _ValueType = value; }
        }
        private string _ValueType = string.Empty;
    }
}

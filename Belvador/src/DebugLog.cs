/*
 * Maps one diagnostic note to a row of the DebugLog table: DBClass names the table and each DBProp
 * names a column. BaseDBObject supplies the loading and saving, and the class adds no behaviour of
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A diagnostic note written when the EnableDebugLog setting is on.
    /// </summary>
    [DBClass("DebugLog")]
    public partial class DebugLog : BaseDBObject
    {
        [DBProp("DebugLogID", IsPrimaryKey = true)]
        public long DebugLogID
        {
            get { return _DebugLogID; }
            set { _DebugLogID = value; }
        }
        /// <summary>
        /// A newly constructed note holds long.MinValue here, not 0, until a stored row supplies
        /// the key.
        /// </summary>
        private long _DebugLogID = long.MinValue;

        [DBProp("Method", MaxLength = 255)]
        public string Method
        {
            get { return _Method; }
            set { _Method = value; }
        }
        private string _Method = string.Empty;

        [DBProp("Message", MaxLength = 2000)]
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }
        private string _Message = string.Empty;

        [DBProp("InsertDate")]
        public DateTime InsertDate
        {
            get { return _InsertDate; }
            set { _InsertDate = value; }
        }
        /// <summary>
        /// DateTime.MinValue until something sets it; nothing in this class fills it.
        /// </summary>
        private DateTime _InsertDate = DateTime.MinValue;
    }
}

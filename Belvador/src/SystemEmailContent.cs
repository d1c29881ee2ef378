/*
 * Stores a mail's subject, body, template flag text and modification time as one database row. The
 * DBClass attribute names the table, and each DBProp names a column, marks the key and caps string
 * lengths. The static Load fetches a row by key through BaseDBObject's generic loader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// Subject and body of a queued system mail (SystemEmail).
    /// </summary>
    [DBClass("SystemEmailContent")]
    public partial class SystemEmailContent : BaseDBObject
    {
        [DBProp("SystemEmailContentID", IsPrimaryKey = true)]
        public long SystemEmailContentID
        {
            get { return _SystemEmailContentID; }
            set { _SystemEmailContentID = value; }
        }
        /// <summary>
        /// long.MinValue marks an object with no key yet; a key that is assigned or loaded replaces
        /// it.
        /// </summary>
        private long _SystemEmailContentID = long.MinValue;

        [DBProp("Subject", MaxLength = 255)]
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }
        private string _Subject = string.Empty;

        [DBProp("Body", MaxLength = 8000)]
        public string Body
        {
            get { return _Body; }
            set { _Body = value; }
        }
        private string _Body = string.Empty;

        [DBProp("ModifiedDate")]
        public DateTime ModifiedDate
        {
            get { return _ModifiedDate; }
            set { _ModifiedDate = value; }
        }
        /// <summary>
        /// DateTime.MinValue holds the place until a modification time is set or read.
        /// </summary>
        private DateTime _ModifiedDate = DateTime.MinValue;

        [DBProp("TemplateFlag", MaxLength = 50)]
        public string TemplateFlag
        {
            get { return _TemplateFlag; }
            set { _TemplateFlag = value; }
        }
        private string _TemplateFlag = string.Empty;

        public static SystemEmailContent Load(long id)
        {
            return BaseDBObject.Load<SystemEmailContent>(id);
        }
    }
}

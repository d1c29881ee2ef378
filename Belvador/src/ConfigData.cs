using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A setting of the server and its jobs, kept as a key/value row in the database.
    /// </summary>
    [DBClass("ConfigData")]
    public partial class ConfigData : BaseDBObject
    {
        [DBProp("ConfigDataID", IsPrimaryKey = true)]
        public long ConfigDataID
        {
            get { return _ConfigDataID; }
            set { _ConfigDataID = value; }
        }
        private long _ConfigDataID = long.MinValue;

        [DBProp("KeyName", MaxLength = 255)]
        public string KeyName
        {
            get { return _KeyName; }
            set { _KeyName = value; }
        }
        private string _KeyName = string.Empty;

        [DBProp("Value", MaxLength = 2000)]
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        private string _Value = string.Empty;

        /// <summary>
        /// The row with this key, or a new unsaved one carrying the key when there is none (its
        /// Save inserts it).
        /// </summary>
        public static ConfigData Find(string key)
        {
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM ConfigData WHERE KeyName = @KeyName");
            cmd.Parameters.Add(Database.GetParameter("@KeyName", key));
            DataSet ds = Database.ExecuteQuery(cmd);
            ConfigData item = BaseDBObject.Load<ConfigData>(ds.Tables.Count > 0 ? ds.Tables[0] : null).FirstOrDefault();
            if (item == null)
                item = new ConfigData { KeyName = key };
            return item;
        }

        /// <summary>
        /// The stored value of the key; an empty string when it is not set.
        /// </summary>
        public static string FindValue(string key)
        {
            return Find(key).Value;
        }

        /// <summary>
        /// The stored value of the key, or null when it is not set.
        /// </summary>
        public static string AppSettings(string key)
        {
            return AppSettings(key, null);
        }

        /// <summary>
        /// The stored value of the key, or defaultValue when it is not set.
        /// </summary>
        public static string AppSettings(string key, string defaultValue)
        {
            ConfigData item = Find(key);
            if (item.ConfigDataID == long.MinValue)
                return defaultValue;
            return item.Value;
        }

        /// <summary>
        /// Stores the value under the key, adding the row when it is new.
        /// </summary>
        public static void SetAppSettings(string key, string value)
        {
            ConfigData item = Find(key);
            item.Value = value;
            item.Save();
        }
    }
}

/*
 * Holds a named SQL text that Evaluate runs as a command with four bound parameters taken from the
 * notification and the reading. The result decides the rule: no result table or no row means it
 * does not hold; otherwise the first column of the first row becomes the message passed back by
 * ref.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// An advanced rule: SQL run with @NotificationID, @AccountID, @SensorID and @DataMessageGUID;
    /// the rule holds when it returns a row, whose first column is the message.
    /// </summary>
    [DBClass("AdvancedNotification")]
    public partial class AdvancedNotification : BaseDBObject
    {
        [DBProp("AdvancedNotificationID", IsPrimaryKey = true)]
        public long AdvancedNotificationID
        {
            get { return _AdvancedNotificationID; }
            set { _AdvancedNotificationID = value; }
        }
        private long _AdvancedNotificationID = long.MinValue;

        [DBProp("Name", MaxLength = 255)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        [DBProp("SQL", MaxLength = 8000)]
        public string SQL
        {
            get { return _SQL; }
            set { _SQL = value; }
        }
        /// <summary>
        /// Executed as the command text as is, up to 8000 characters; it may use any of the four
        /// parameters Evaluate binds.
        /// </summary>
        private string _SQL = string.Empty;

        public static AdvancedNotification Load(long id)
        {
            return BaseDBObject.Load<AdvancedNotification>(id);
        }

        public bool Evaluate(Notification notification, long sensorID, Guid dataMessageGUID, ref string message)
        {
            IDbCommand cmd = Database.GetDBCommand(SQL);
            cmd.Parameters.Add(Database.GetParameter("@NotificationID", notification.NotificationID));
            cmd.Parameters.Add(Database.GetParameter("@AccountID", notification.AccountID));
            cmd.Parameters.Add(Database.GetParameter("@SensorID", sensorID));
            // The GUID is bound as its string form, so the SQL compares it as text.
            cmd.Parameters.Add(Database.GetParameter("@DataMessageGUID", dataMessageGUID.ToString()));
            DataSet ds = Database.ExecuteQuery(cmd);
            // On false, message keeps whatever the caller passed in.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return false;
            // Only the first column of the first row is read; further rows and columns are
            // ignored.
            message = ds.Tables[0].Rows[0][0].ToStringSafe();
            return true;
        }
    }
}

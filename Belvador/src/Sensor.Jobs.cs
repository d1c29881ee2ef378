/*
 * Adds two sensor queries: loading the sensors of one application by ID, and fetching a sensor's
 * most recent data message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    public partial class Sensor
    {
        /// <summary>
        /// Up to max sensors of the application (profile), by SensorID.
        /// </summary>
        public static List<Sensor> LoadByApplicationID(long applicationID, int max)
        {
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM Sensor WHERE ApplicationID = @ApplicationID ORDER BY SensorID");
            cmd.Parameters.Add(Database.GetParameter("@ApplicationID", applicationID));
            // Every matching row is loaded first and only then cut to max in memory; a max of zero
            // or less gives an empty list.
            return BaseDBObject.Load<Sensor>(Database.ExecuteQuery(cmd).Tables[0]).Take(max).ToList();
        }

        /// <summary>
        /// The sensor's newest message; null when it has none.
        /// </summary>
        public DataMessage LastDataMessage
        {
            get
            {
                // The subquery finds the latest MessageDate; if several messages share it, the
                // first row returned wins. Each read runs the query again.
                IDbCommand cmd = Database.GetDBCommand("SELECT * FROM DataMessage WHERE SensorID = @SensorID AND MessageDate = (SELECT MAX(MessageDate) FROM DataMessage WHERE SensorID = @SensorID)");
                cmd.Parameters.Add(Database.GetParameter("@SensorID", SensorID));
                List<DataMessage> list = BaseDBObject.Load<DataMessage>(Database.ExecuteQuery(cmd).Tables[0]);
                return list.Count > 0 ? list[0] : null;
            }
        }
    }
}

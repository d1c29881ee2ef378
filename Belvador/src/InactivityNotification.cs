/*
 * Finds inactivity notifications that are due. One command returns a result set of sensor links
 * and another of gateway links; each row carries the notification's columns, the linked device ID,
 * the device's last communication date and the latest time that notification triggered for that
 * device. LoadNonActivity turns every row into an InactivityNotification and keeps a row only when
 * its device has been silent past CompareValue minutes and its snooze has run out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// An inactivity notification (NotificationClass "Inactivity") with a device that has sent
    /// nothing for CompareValue minutes.
    /// </summary>
    public partial class InactivityNotification : Notification
    {
        /// <summary>
        /// These four IDs are set per row. A sensor row has NULL gateway columns and a gateway row
        /// has NULL sensor columns, so one side of each item holds whatever ToLong makes of NULL.
        /// </summary>
        public long InactiveSensorID { get; set; } = long.MinValue;
        public long InactiveGatewayID { get; set; } = long.MinValue;
        public long SensorNotificationID { get; set; } = long.MinValue;
        public long GatewayNotificationID { get; set; } = long.MinValue;

        /// <summary>
        /// Each active inactivity notification with each of its sensors and gateways that has been
        /// silent longer than its CompareValue minutes, outside the notification's snooze (per
        /// device when ApplySnoozeByTriggerDevice).
        /// </summary>
        public static List<InactivityNotification> LoadNonActivity()
        {
            IDbCommand cmd = Database.GetDBCommand(@"SELECT n.*, sn.SensorNotificationID, sn.SensorID AS InactiveSensorID, NULL AS GatewayNotificationID, NULL AS InactiveGatewayID, s.LastCommunicationDate AS DeviceLastCommunication,
    (SELECT MAX(t.StartTime) FROM NotificationTriggered t WHERE t.NotificationID = n.NotificationID AND t.SensorID = sn.SensorID) AS DeviceLastTriggered
FROM Notification n INNER JOIN SensorNotification sn ON sn.NotificationID = n.NotificationID INNER JOIN Sensor s ON s.SensorID = sn.SensorID
WHERE n.NotificationClass = @Class AND n.IsActive = 1 AND n.IsDeleted = 0;
SELECT n.*, NULL AS SensorNotificationID, NULL AS InactiveSensorID, gn.GatewayNotificationID, gn.GatewayID AS InactiveGatewayID, g.LastCommunicationDate AS DeviceLastCommunication,
    (SELECT MAX(t.StartTime) FROM NotificationTriggered t WHERE t.NotificationID = n.NotificationID AND t.GatewayID = gn.GatewayID) AS DeviceLastTriggered
FROM Notification n INNER JOIN GatewayNotification gn ON gn.NotificationID = n.NotificationID INNER JOIN Gateway g ON g.GatewayID = gn.GatewayID
WHERE n.NotificationClass = @Class AND n.IsActive = 1 AND n.IsDeleted = 0;");
            cmd.Parameters.Add(Database.GetParameter("@Class", "Inactivity"));
            DataSet ds = Database.ExecuteQuery(cmd);

            List<InactivityNotification> list = new List<InactivityNotification>();
            // Both result sets share one column list, so a single loop handles sensor rows and
            // gateway rows alike.
            foreach (DataTable table in ds.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    InactivityNotification item = new InactivityNotification();
                    item.Load(row);
                    item.SensorNotificationID = row["SensorNotificationID"].ToLong();
                    item.InactiveSensorID = row["InactiveSensorID"].ToLong();
                    item.GatewayNotificationID = row["GatewayNotificationID"].ToLong();
                    item.InactiveGatewayID = row["InactiveGatewayID"].ToLong();

                    DateTime lastCommunication = row["DeviceLastCommunication"].ToDateTime();
                    // With ApplySnoozeByTriggerDevice set, the snooze runs from this device's last
                    // trigger; otherwise it runs from the notification's LastSent, which all its
                    // devices share.
                    DateTime lastSent = item.ApplySnoozeByTriggerDevice ? row["DeviceLastTriggered"].ToDateTime() : item.LastSent;
                    // CompareValue is minutes held as text. For example, CompareValue "60", last
                    // communication at 10:00 UTC and now 11:05 give 11:00 < 11:05, so the device
                    // counts as silent; with Snooze 30 and lastSent 10:50, 11:20 is still ahead,
                    // so the row is dropped. A lastSent of DateTime.MinValue counts as never sent.
                    if (lastCommunication.AddMinutes(item.CompareValue.ToInt()) < DateTime.UtcNow
                        && (lastSent == DateTime.MinValue || lastSent.AddMinutes(item.Snooze) <= DateTime.UtcNow))
                        list.Add(item);
                }
            }
            return list;
        }
    }
}

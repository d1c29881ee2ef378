using System;
using System.Globalization;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// What the server does with the messages it has decoded: the acknowledgements that clear a
    /// device's queued commands, and the notifications a new reading sets off.
    /// </summary>
    public static partial class DataProcessing
    {
        /// <summary>
        /// Checks the sensor's "Application" notifications against a new reading and records each
        /// one the reading sets off (in its time window, out of its snooze) in the packet's cache,
        /// from where the server sends them.
        /// </summary>
        public static void ProcessNotifications(DataMessage message, PacketCache cache)
        {
            Sensor sensor = cache.LoadSensor(message.SensorID);
            if (sensor == null) return;
            foreach (SensorNotification link in SensorNotification.LoadBySensorID(sensor.SensorID))
            {
                Notification notification = Notification.Load(link.NotificationID);
                if (notification == null || !notification.IsActive || notification.IsDeleted || notification.NotificationClass != "Application")
                    continue;
                if (!Triggers(message.Data, notification.CompareValue) || !notification.CheckJointSnooze())
                    continue;
                Account account = Account.Load(notification.AccountID);
                if (!notification.IsInNotificationWindow(TimeZone.GetLocalTimeById(DateTime.UtcNow, account != null ? account.TimeZoneID : long.MinValue)))
                    continue;
                notification.RecordNotification(cache, message.Data, message.MessageDate, sensor, cache.Gateway, null, false, link.SensorNotificationID, long.MinValue);
            }
        }

        /// <summary>
        /// CompareValue is an operator and a number ("&gt;25", "&lt;=0.5", "=1", "!=0"); it is set
        /// off by the reading's first value (BelvadorApplicationBase.Serialize).
        /// </summary>
        internal static bool Triggers(string data, string compareValue)
        {
            double reading, limit;
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(compareValue)
                || !double.TryParse(data.Split('|')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out reading))
                return false;
            foreach (string op in new[] { ">=", "<=", "!=", ">", "<", "=" })
            {
                if (!compareValue.StartsWith(op)) continue;
                if (!double.TryParse(compareValue.Substring(op.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out limit))
                    return false;
                switch (op)
                {
                    case ">=": return reading >= limit;
                    case "<=": return reading <= limit;
                    case "!=": return reading != limit;
                    case ">": return reading > limit;
                    case "<": return reading < limit;
                    default: return reading == limit;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the packet's data messages to each active external data subscription of the
        /// sensors' accounts, one post per subscription; a failed post is retried by the
        /// ExternalDataSubscriptionRetries job.
        /// </summary>
        public static void CheckExternalDataSubscription(PacketCache cache)
        {
            foreach (var account in cache.DataMessages.GroupBy(m => { Sensor sensor = cache.LoadSensor(m.SensorID); return sensor != null ? sensor.AccountID : long.MinValue; }))
            {
                if (account.Key == long.MinValue) continue;
                string body = "[" + string.Join(",", account.Select(ToJson)) + "]";
                foreach (ExternalDataSubscription subscription in ExternalDataSubscription.LoadByAccountID(account.Key))
                    Send(subscription, body);
            }
        }

        /// <summary>
        /// Posts a data message to each subscription the sensor is mapped to (NotifierToSensorData).
        /// </summary>
        public static void CheckNotifierDataSubscription(DataMessage message, Sensor sensor)
        {
            foreach (NotifierToSensorData link in NotifierToSensorData.LoadBySensorID(sensor.SensorID))
            {
                ExternalDataSubscription subscription = ExternalDataSubscription.Load(link.ExternalDataSubscriptionID);
                if (subscription != null && subscription.IsActive)
                    Send(subscription, ToJson(message));
            }
        }

        private static void Send(ExternalDataSubscription subscription, string body)
        {
            ExternalDataSubscriptionAttempt attempt = new ExternalDataSubscriptionAttempt { ExternalDataSubscriptionID = subscription.ExternalDataSubscriptionID, Body = body, CreateDate = DateTime.UtcNow };
            try
            {
                subscription.Send(attempt);
            }
            catch (Exception ex)
            {
                ex.Log("DataProcessing.Send ExternalDataSubscriptionID: " + subscription.ExternalDataSubscriptionID + " ");
            }
        }

        private static string ToJson(DataMessage message)
        {
            return string.Format(CultureInfo.InvariantCulture, "{{\"DataMessageGUID\":\"{0}\",\"SensorID\":{1},\"GatewayID\":{2},\"MessageDate\":\"{3:yyyy-MM-ddTHH:mm:ssZ}\",\"State\":{4},\"SignalStrength\":{5},\"Voltage\":{6},\"Data\":\"{7}\"}}",
                message.DataMessageGUID, message.SensorID, message.GatewayID, message.MessageDate, message.State, message.SignalStrength, message.Voltage, (message.Data ?? "").Replace("\\", "\\\\").Replace("\"", "\\\""));
        }

        /// <summary>
        /// A sensor acknowledged writing a config section: that section is no longer dirty.
        /// </summary>
        public static void SensorHasBeenUpdated(Sensor sensor, int configSection)
        {
            if (sensor == null) return;
            switch (configSection)
            {
                case (int)Config.App_Config1: sensor.GeneralConfigDirty = false; break;
                case (int)Config.App_Config2: sensor.GeneralConfig2Dirty = false; break;
                case (int)Config.App_Config3: sensor.GeneralConfig3Dirty = false; break;
                case (int)Config.Profile_Config1: sensor.ProfileConfigDirty = false; break;
                case (int)Config.Profile_Config2: sensor.ProfileConfig2Dirty = false; break;
                case 8: sensor.RFConfig1Dirty = false; break;
            }
            sensor.Save();
        }

        /// <summary>
        /// A sensor sent a config section it was asked to read: the read request is done.
        /// </summary>
        public static void UploadConfigSection(Sensor sensor, int configSection, byte[] data)
        {
            if (sensor == null) return;
            switch (configSection)
            {
                case (int)Config.App_Config1: sensor.ReadGeneralConfig1 = false; break;
                case (int)Config.App_Config2: sensor.ReadGeneralConfig2 = false; break;
                case (int)Config.App_Config3: sensor.ReadGeneralConfig3 = false; break;
                case (int)Config.Profile_Config1: sensor.ReadProfileConfig1 = false; break;
                case (int)Config.Profile_Config2: sensor.ReadProfileConfig2 = false; break;
            }
            sensor.LoadConfigPage(configSection, data);
            sensor.Save();
        }

        /// <summary>
        /// A sensor carried out (or refused) an action control command; a success ends the pending
        /// command, a failure leaves it queued.
        /// </summary>
        public static void ActionControlComplete(Sensor sensor, int actionCommand, bool isSuccess, byte[] data)
        {
            if (sensor == null || !isSuccess) return;
            sensor.PendingActionControlCommand = false;
            sensor.ActionControlCommands.Clear();
            sensor.Save();
        }

        public static void SensorFirmrwareUpdated(Sensor sensor)
        {
            if (sensor == null) return;
            sensor.SendFirmwareUpdate = false;
            sensor.Save();
        }

        /// <summary>
        /// Status 0: the sensor received its new firmware.
        /// </summary>
        public static void SensorFirmrwareTransferStatus(Sensor sensor, int status)
        {
            if (sensor == null || status != 0) return;
            sensor.SendFirmwareUpdate = false;
            sensor.ForceToBootloader = false;
            sensor.Save();
        }

        public static void BSNFirmrwareUpdated(Gateway gateway)
        {
            gateway.UpdateRadioFirmware = false;
            gateway.Save();
        }

        /// <summary>
        /// A parent-link message: the device was heard from.
        /// </summary>
        public static void ParentMessage(Gateway gateway, long parentID, byte[] payload)
        {
            gateway.LastCommunicationDate = DateTime.UtcNow;
            gateway.Save();
        }

        public static void ParentMessage(Sensor sensor, long parentID, byte[] payload)
        {
            if (sensor == null) return;
            sensor.LastCommunicationDate = DateTime.UtcNow;
            sensor.Save();
        }
    }
}

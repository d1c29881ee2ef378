using EllaTix;
using System;
using System.Collections.Generic;

namespace Belvador.AutomatedTasks
{
    /// <summary>
    /// Notify Account of non activity.
    /// </summary>
    public class NotifyOfNonActivity
    {
        /// <summary>
        /// Runs the specified task.
        /// </summary>
        public void Run()
        {
            // Exits unless a ready task row for this class is found; marking it as ran claims the
            // run.
            bool FoundOngoingTask = true;

            //Used to determine if another Send Automated Tasks job already ran in the last minute
            foreach (ScheduledTasks task in ScheduledTasks.LoadAll())
            {
                if (task.ClassName.EndsWith("NotifyOfNonActivity") && task.Ready())
                {
                    FoundOngoingTask = false;
                    task.MarkAsRan();
                    break;
                }
            }

            if (FoundOngoingTask)
                return;

            List<InactivityNotification> activityNotificationList = InactivityNotification.LoadNonActivity();

            // IDs of notifications already raised in this run, so one notification covering many
            // devices fires only once.
            List<long> notificationTriggeredList = new List<long>();

            //Here because recordnotifiaction requires it. Should refactor so no packet cache required for inactivity notification.
            //We know what sensor triggered it so a cache is extra.
            PacketCache packetCache = new PacketCache();
            foreach (InactivityNotification activityNotification in activityNotificationList)
            {
                // The notification window is checked against the account's local time, not UTC.
                DateTime timeAtAccount = TimeZone.GetLocalTimeById(DateTime.UtcNow, Account.Load(activityNotification.AccountID).TimeZoneID);

                if (!notificationTriggeredList.Contains(activityNotification.NotificationID) && activityNotification.IsInNotificationWindow(timeAtAccount))
                {
                    activityNotification.RecordNotification(packetCache, "Inactivity Alert.", DateTime.UtcNow, packetCache.LoadSensor(activityNotification.InactiveSensorID), Gateway.Load(activityNotification.InactiveGatewayID), null, false, activityNotification.SensorNotificationID, activityNotification.GatewayNotificationID);
                    
                    //this Inactivity notification has triggered. There is no reset, so adding this notification to the triggerd list to avoid triggering again in the if the account as more than 500 sensors
                    //Although there should be logic for "TriggerDevice" on why getting a packet would stop sending messages, there isnt in V1. Thus non device specific snooze is still being applied.
                    if (!activityNotification.ApplySnoozeByTriggerDevice)
                        notificationTriggeredList.Add(activityNotification.NotificationID);

                }
            }

            // Sending happens after all are recorded; one failed send is logged and does not stop
            // the rest.
            foreach (NotificationRecorded recording in packetCache.RecordedNotifications)
            {
                try
                {
                    Notification.SendNotification(recording, packetCache);
                }
                catch (Exception ex)
                {
                    ex.Log("NotifyOfNonActivity.Run() SendSMTPNotification.NotificationRecordedID:" + recording.NotificationRecordedID);
                }
            }


        }

    }

}

/*
 * On a run where its schedule entry is ready, this fires time-based notifications whose local-time
 * window is open and reschedules every loaded notification to its next scheduled hour. Recorded
 * notifications pile up in one shared PacketCache during the scheduling loop. They are all sent
 * only after every notification has been rescheduled. A failure while recording is ignored, while
 * a failed reschedule or send is logged, and in each case the loop goes on.
 */
using System;
using System.Collections.Generic;
using EllaTix;
using Belvador.AutomatedTasks;

namespace Belvador.AutomatedTasks
{
    public class NotifyOfTimedNotifications
    {
        public void Run()
        {
            bool run = false;
            foreach (ScheduledTasks sch in ScheduledTasks.LoadAll())
            {
                if (sch.ClassName.EndsWith("NotifyOfTimedNotifications") && sch.Ready())
                {
                    run = true;
                    sch.MarkAsRan();
                    break;
                }
            }

            if (run)
            {


                List<NotificationByTimeResult> Notifications = NotificationByTimeResult.LoadTimedNotification(DateTime.UtcNow);
                List<long> salesNotificationIDs = new List<long>();
                PacketCache cache = new PacketCache();
                foreach (NotificationByTimeResult notification in Notifications)
                {


                    DateTime nDate;
                    // A notification whose due date is more than an hour old is not fired. It is
                    // still rescheduled below, so a stale entry moves forward without sending
                    // anything.
                    if (notification.NextEvaluationDate > DateTime.UtcNow.AddHours(-1))
                    {
                        // The notification window is checked against the current time in the
                        // notification's own time zone.
                        DateTime nowLocal = TimeZone.GetLocalTimeById(DateTime.UtcNow, notification.TimeZoneID);
                        if (notification.IsInNotificationWindow(nowLocal))
                        {
                            try
                            {
                                string lastData = string.Empty;
                                // The selected sensor's last displayed data goes into the record.
                                // It stays empty when no sensor is selected.
                                if (notification.SelectedSensorID > 0) { lastData = Sensor.Load(notification.SelectedSensorID).LastDataMessage.DisplayData; }
                                notification.RecordNotification(cache, lastData, DateTime.UtcNow, cache.LoadSensor(notification.SelectedSensorID), null, null, false, notification.SensorNotificationID, long.MinValue);
                            }
                            catch { }
                           
                        }
                    }

                    //<<<HH:00:mm> > -ie zero out seconds and min
                    nDate = DateTime.UtcNow.AddHours(1);
                    // Example: a UTC time of 14:37:20 plus one hour becomes 15:37:20, then
                    // 15:37:00, then 15:00:00. Adding a ScheduledMinute of 15 gives 15:15.
                    nDate = nDate.AddSeconds(nDate.Second * -1);
                    nDate = nDate.AddMinutes(nDate.Minute * -1);

                    nDate=nDate.AddMinutes(notification.ScheduledMinute);

                    DateTime endDate = DateTime.UtcNow.AddHours(26);
                    // The loop steps forward an hour at a time until the local hour equals
                    // ScheduledHour. Example: in a zone five hours behind UTC with ScheduledHour
                    // 9, it stops at 14:15 UTC, which is 09:15 local. If no hour within 26 hours
                    // matches, nDate ends at or just past endDate.
                    for (; nDate < endDate; nDate = nDate.AddHours(1))
                    {
                        var newDate = TimeZone.GetLocalTimeById(nDate, notification.TimeZoneID);
                        if (newDate.Hour == notification.ScheduledHour)
                        {
                            break;
                        }
                    }

                    notification.NextEvaluationDate = nDate;

                    try
                    {
                        notification.NotificationByTime.UpdateNextEvaluationDate(notification.NotificationByTimeID, nDate);
                    }
                    catch (Exception ex) { ex.Log("NotifyOfTimedNotifications.Run() update NextEvalutationDate failed NotificationByTimeID:" + notification.NotificationByTimeID.ToString()); }
                    
                }

                // Sending happens after all rescheduling, so a failed send cannot stop the next
                // evaluation dates from being updated.
                foreach (NotificationRecorded recordedNotification in cache.RecordedNotifications)
                {

                    try
                    {
                        Notification.SendNotification(recordedNotification, cache);
                    }
                    catch (Exception ex)
                    {
                        ex.Log("NotifyOfTimedNotifications.Run() SendSMTPNotification.NotificationRecordedID:" + recordedNotification.NotificationRecordedID.ToString()); 
                    }
                }
            }
        }
    }
}

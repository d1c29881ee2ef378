/*
 * On a run where its schedule entry is ready, this sends again every recorded notification that
 * NotificationRecorded.LoadEmailRetries returns. All sends share one PacketCache. Each failure is
 * logged with its record ID and the loop moves on to the next record.
 */
using System;
using System.Collections.Generic;
using EllaTix;

namespace Belvador.AutomatedTasks
{
    public class PostProccessingNotification
    {
        public void Run()
        { 
            bool run = false;
            foreach (ScheduledTasks sch in ScheduledTasks.LoadAll())
            {
                if (sch.ClassName.EndsWith("PostProccessingNotification") && sch.Ready())
                {
                    run = true; 

                    sch.MarkAsRan();
                    break;
                }
            }

            if (run)
            {

                List<NotificationRecorded> recordedNotifications = NotificationRecorded.LoadEmailRetries();

                PacketCache cache = new PacketCache();
                foreach (NotificationRecorded recordedNotification in recordedNotifications)
                {
                    try
                    {

                        Notification.SendNotification(recordedNotification, cache);
                    }
                    catch (Exception ex) { ex.Log("PostProccessingNotification.Run() SendSMTPNotification.NotificationRecordedID:" + recordedNotification.NotificationRecordedID.ToString()); }
                }
            }
        }
    }
}

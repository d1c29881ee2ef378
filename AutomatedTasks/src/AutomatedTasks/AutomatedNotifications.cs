/*
 * Runs one pass of automated notification checks when the matching scheduled task is due. Each
 * active, undeleted notification row is checked at its account's local time. A passing advanced
 * rule can record an alert into one shared PacketCache, and a failing one closes out the
 * notification's open triggered records. The row's AutomatedNotification is then saved with the
 * run's start time, and the collected alerts are sent only after every row is handled.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Belvador;
using EllaTix;

namespace AutomatedTasks
{
    public class AutomatedNotifications
    {
        public void Run()
        {
            // Captured once so every saved row gets the same LastProcessDate; trigger dates use a
            // fresh UtcNow instead.
            DateTime now = DateTime.UtcNow;

            // canRun is cleared only when a task whose ClassName ends in AutomatedNotifications
            // reports Ready; that task is marked as ran and processing continues, otherwise the
            // method returns.
            bool canRun = true;
            foreach (ScheduledTasks scheduledTask in ScheduledTasks.LoadAll())
            {
                if (scheduledTask.ClassName.EndsWith("AutomatedNotifications") && scheduledTask.Ready())
                {
                    canRun = false;
                    scheduledTask.MarkAsRan();
                    break;
                }
            }
            if (canRun)
                return;

            DataTable dt = Notification.LoadAutomatedNotification();
            if (dt != null)
            {
                PacketCache pc = new PacketCache();
                foreach (DataRow dr in dt.Rows)
                {
                    // Declared outside the try so the catch can log its NotificationID, even when
                    // Load(dr) is what failed.
                    Notification notify = new Notification();
                    try
                    {
                        AutomatedNotification automated = new AutomatedNotification();
                        notify.Load(dr);
                        if (notify.IsActive && notify.IsDeleted == false)
                        {
                            automated.Load(dr);
                            automated.LastProcessDate = now;

                            DateTime localTime = Belvador.TimeZone.GetLocalTimeById(DateTime.UtcNow, Account.Load(notify.AccountID).TimeZoneID);
                            if (notify.IsInNotificationWindow(localTime))
                            {
                                // long.MinValue means no advanced rule; such rows are still saved
                                // below with the new LastProcessDate.
                                if (notify.AdvancedNotificationID > long.MinValue)
                                {
                                    AdvancedNotification advanced = AdvancedNotification.Load(notify.AdvancedNotificationID);

                                    string message = String.Empty;
                                    if (advanced.Evaluate(notify, 0L, Guid.Empty, ref message))
                                    {
                                        // Errors from the snooze check or from recording are
                                        // swallowed, so automated.Save still runs for this row.
                                        try
                                        {
                                            if (notify.CheckJointSnooze())
                                            {
                                                automated.TriggerDate = DateTime.UtcNow;
                                                notify.RecordNotification(pc, message, automated.TriggerDate);
                                            }
                                        }
                                        catch { }
                                    }
                                    else
                                    {
                                        // With the rule not met, each active triggered record is
                                        // auto-acknowledged as the system when allowed, given a
                                        // reset time unless it already has one, and saved.
                                        List<NotificationTriggered> triggereds = NotificationTriggered.LoadActiveByNotificationID(notify.NotificationID);
                                        foreach (NotificationTriggered triggered in triggereds)
                                        {
                                            if (notify.CanAutoAcknowledge)
                                            {
                                                triggered.AcknowledgedBy = long.MinValue;
                                                triggered.AcknowledgedTime = DateTime.UtcNow;
                                                triggered.AcknowledgeMethod = "System_Auto";
                                            }
                                            if (triggered.resetTime == DateTime.MinValue)
                                            {
                                                triggered.resetTime = DateTime.UtcNow;
                                            }
                                            triggered.Save();
                                        }
                                        automated.TriggerDate = DateTime.MinValue;
                                    }
                                }
                            }
                            automated.Save();
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Log("AutomatedNotifications.Run() NotificationID: " + notify.NotificationID.ToString());
                    }
                }

                // Each recorded alert is sent separately; a failure is logged with its
                // NotificationRecordedID and the remaining sends continue.
                foreach (NotificationRecorded recorded in pc.RecordedNotifications)
                {
                    try
                    {
                        Notification.SendNotification(recorded, pc);
                    }
                    catch (Exception ex)
                    {
                        ex.Log("AutomatedNotifications.Run() SendSMTPNotification.NotificationRecordedID: " + recorded.NotificationRecordedID.ToString());
                    }
                }
            }
        }
    }
}

/*
 * Finds triggered notifications that are ready for escalation, records one notification for each
 * ready row, then sends everything recorded. The run is gated by the schedule, and the matching
 * entry is marked as ran before any work. A single data set from NotificationTriggered.LoadReady
 * supplies ten tables: tables 1 to 9 become ID-keyed lookups plus one list, and each row of table
 * 0 joins to them by ID. One PacketCache serves the whole run: sensors go in while loading, the
 * gateway is swapped for each row, and the final loop sends whatever the cache's
 * RecordedNotifications holds once recording is done. A bad row is logged and skipped at each
 * stage rather than stopping the run.
 */
using EllaTix;
using System;
using System.Collections.Generic;

namespace  Belvador.AutomatedTasks
{
    /// <summary>
    /// Records and sends escalations for triggered notifications that are due, using one data set
    /// holding all related rows.
    /// </summary>
    public class NotificationEscalation
    {
        public void Run()
        {
            DateTime start = DateTime.UtcNow;
            bool isRunningNow = false;
            // The loop stops at the first ready entry whose class name ends with the task name, so
            // at most one entry is marked for each call. EndsWith lets a namespace-qualified class
            // name match as well as the bare name.
            foreach (ScheduledTasks sch in ScheduledTasks.LoadAll())
            {
                if (sch.ClassName.EndsWith("NotificationEscalation") && sch.Ready())
                {
                    isRunningNow = true;
                    // The entry is marked before the work starts, so it counts as ran even when
                    // the work below throws.
                    sch.MarkAsRan();
                    break;
                }
            }

            // The work runs only when a schedule entry for this task is ready.
            if (isRunningNow)
            {
                // A null data set ends the run quietly, with nothing recorded, sent or logged.
                var ds = NotificationTriggered.LoadReady();

                if (ds != null)
                {
                    // Created once for each run and passed to every RecordNotification and
                    // SendNotification call below, so recording and sending share the same sensors
                    // and the same recorded list.
                    PacketCache PacketCache = new PacketCache();

                    //key is NotificationID
                    Dictionary<long, Notification> NotificationDic = new Dictionary<long, Notification>();
                    // Tables 1 to 9 are loaded into lookups first, because each row of table 0
                    // joins to them by ID.
                    foreach (System.Data.DataRow row in ds.Tables[1].Rows)
                    {
                        // The object is created outside the try so the catch can log its ID. If
                        // Load throws before the ID is set, the log shows whatever ID the new
                        // object already holds.
                        Notification notification = new Notification();
                        try
                        {
                            notification.Load(row);
                            // A duplicate ID throws from Add, and that row is logged and dropped
                            // while the first stays.
                            NotificationDic.Add(notification.NotificationID, notification);
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation-NotificationDic NotificationID : " + notification.NotificationID.ToString()); }

                    }

                    //key is NotificationTriggeredID
                    Dictionary<long, NotificationTriggered> NotificationTriggeredDic = new Dictionary<long, NotificationTriggered>();
                    // Each load loop from here on works the same way: one row goes into a new
                    // object inside its own try. A bad row therefore costs only that entry, and
                    // any row of table 0 that points to it later fails its lookup and is skipped.
                    foreach (System.Data.DataRow row in ds.Tables[2].Rows)
                    {
                        NotificationTriggered notificationTriggered = new NotificationTriggered();
                        try
                        {
                            notificationTriggered.Load(row);
                            NotificationTriggeredDic.Add(notificationTriggered.NotificationTriggeredID, notificationTriggered);
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation-NotificationTriggeredDic NotificationTriggeredID : " + notificationTriggered.NotificationTriggeredID.ToString()); }
                    }

                    //key is NotificationRecipientID
                    Dictionary<long, NotificationRecipient> NotificationRecipientDic = new Dictionary<long, NotificationRecipient>();
                    foreach (System.Data.DataRow row in ds.Tables[3].Rows)
                    {
                        NotificationRecipient notificationRecipient = new NotificationRecipient();
                        try
                        {
                            notificationRecipient.Load(row);
                            NotificationRecipientDic.Add(notificationRecipient.NotificationRecipientID, notificationRecipient);
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation-NotificationRecipientDic NotificationRecipientID : " + notificationRecipient.NotificationRecipientID.ToString()); }
                    }

                    //key is SensorNotificationID
                    Dictionary<long, SensorNotification> SensorNotificationDic = new Dictionary<long, SensorNotification>();
                    foreach (System.Data.DataRow row in ds.Tables[4].Rows)
                    {
                        SensorNotification sensorNotification = new SensorNotification();
                        try
                        {
                            sensorNotification.Load(row);
                            SensorNotificationDic.Add(sensorNotification.SensorNotificationID, sensorNotification);
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation-SensorNotificationDic SensorNotificationID : " + sensorNotification.SensorNotificationID.ToString()); }

                    }

                    //key is GatewayNotificationID
                    Dictionary<long, GatewayNotification> GatewayNotificationDic = new Dictionary<long, GatewayNotification>();
                    foreach (System.Data.DataRow row in ds.Tables[5].Rows)
                    {
                        GatewayNotification gatewayNotification = new GatewayNotification();
                        try
                        {
                            gatewayNotification.Load(row);
                            GatewayNotificationDic.Add(gatewayNotification.GatewayNotificationID, gatewayNotification);
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation-GatewayNotificationDic GatewayNotificationID : " + gatewayNotification.GatewayNotificationID.ToString()); }

                    }

                    //key is SensorID
                    Dictionary<long, Sensor> SensorDic = new Dictionary<long, Sensor>();
                    foreach (System.Data.DataRow row in ds.Tables[6].Rows)
                    {
                        Sensor sensor = new Sensor();
                        try
                        {
                            sensor.Load(row);
                            // Add runs before AddSensor, so a sensor with a duplicate ID throws
                            // before it reaches the cache and only the first copy is cached.
                            SensorDic.Add(sensor.SensorID, sensor);
                            // Putting sensors in the packet cache lets the recording and sending
                            // steps reuse them without loading each again.
                            PacketCache.AddSensor(sensor);
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation-SensorDic SensorID : " + sensor.SensorID.ToString()); }

                    }

                    //key is GatewayID
                    Dictionary<long, Gateway> GatewayDic = new Dictionary<long, Gateway>();
                    foreach (System.Data.DataRow row in ds.Tables[7].Rows)
                    {
                        Gateway gateway = new Gateway();
                        try
                        {
                            gateway.Load(row);
                            GatewayDic.Add(gateway.GatewayID, gateway);
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation-GatewayDic GatewayID : " + gateway.GatewayID.ToString()); }

                    }

                    // The CSNet lookup in the row loop is made without any ID check, so every row
                    // of table 0 needs its CSNet to load here or that row is skipped.
                    Dictionary<long, CSNet> CSNetDic = new Dictionary<long, CSNet>();
                    foreach (System.Data.DataRow row in ds.Tables[8].Rows)
                    {
                        CSNet csNet = new CSNet();
                        try
                        {
                            csNet.Load(row);
                            CSNetDic.Add(csNet.CSNetID, csNet);
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation-CSNetDic CSNetID : " + csNet.CSNetID.ToString()); }

                    }

                    // Kept as a list instead of a dictionary because a group recipient is found by
                    // the pair of link ID and notification ID. The row loop searches it linearly.
                    List<CustomerGroupRecipient> CustomerGroupRecipientsDic = new List<CustomerGroupRecipient>();
                    foreach (System.Data.DataRow row in ds.Tables[9].Rows)
                    {
                        CustomerGroupRecipient cgr = new CustomerGroupRecipient();
                        try
                        {
                            cgr.Load(row);
                            CustomerGroupRecipientsDic.Add(cgr);
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation-CustomerGroupRecipientsDic ID : " + cgr.CustomerGroupRecipientID.ToString()); }

                    }

                    // Each row of table 0 is one recipient to notify for one triggered
                    // notification. Rows with the same IDs share the same Notification,
                    // NotificationTriggered and NotificationRecipient objects, so changes made
                    // while handling one row are visible to the next.
                    foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                    {
                        try
                        {
                            // A missing lookup entry throws KeyNotFoundException, and only that
                            // row is logged and skipped.
                            Notification notification = NotificationDic[row["NotificationID"].ToLong()];
                            NotificationTriggered notificationTriggered = NotificationTriggeredDic[row["NotificationTriggeredID"].ToLong()];
                            NotificationRecipient notificationRecipient = NotificationRecipientDic[row["NotificationRecipientID"].ToLong()];
                            // long.MinValue stands for no sensor notification and is passed to
                            // RecordNotification unchanged when the row has none.
                            long sensorNotificationID = long.MinValue;
                            Sensor sensor = null;
                            // Sensor and gateway are each only looked up when their notification
                            // ID is positive; otherwise they stay null.
                            if (row["SensorNotificationID"].ToLong() > 0)
                            {
                                sensorNotificationID = row["SensorNotificationID"].ToLong();
                                sensor = SensorDic[row["SensorID"].ToLong()];
                            }

                            Gateway gateway = null;
                            if (row["GatewayNotificationID"].ToLong() > 0)
                            {
                                gateway = GatewayDic[row["GatewayID"].ToLong()];
                                // The cache has one gateway, so it is set or cleared for each row
                                // so an earlier row's gateway is not carried over.
                                PacketCache.Gateway = gateway;
                            }
                            else
                            {
                                PacketCache.Gateway = null;
                            }

                            CSNet csNet = CSNetDic[row["CSNetID"].ToLong()];

                            // A group email is recorded as one member with that member's own
                            // notification type, then the type is put back.
                            if (notificationRecipient.NotificationType == eNotificationType.CustomerGroupEmail)
                            {
                                // Unlike the type, the customer ID is not put back after
                                // recording. Each row that takes this branch sets it again from
                                // its own CustomerID column.
                                notificationRecipient.CustomerToNotifyID = row["CustomerID"].ToLong();
                                long CustomerGroupLinkID = row["CustomerGroupLinkID"].ToLong();
                                // The row's type replaces the group type only during the record
                                // call below.
                                notificationRecipient.NotificationType = (eNotificationType)row["eNotificationType"].ToInt();
                                // Stays null when no loaded group recipient matches. In that case
                                // a new object with only the notification and link IDs set is
                                // passed instead, so RecordNotification always gets a group
                                // recipient for group rows.
                                CustomerGroupRecipient groupRecipient = null;
                                foreach (CustomerGroupRecipient item in CustomerGroupRecipientsDic)
                                {
                                    // Both IDs must match, and the first match in table order
                                    // wins.
                                    if (item.CustomerGroupLinkID == CustomerGroupLinkID && item.NotificationID == notification.NotificationID)
                                    {
                                        groupRecipient = item;
                                        break;
                                    }
                                }
                                if (groupRecipient == null)
                                {
                                    groupRecipient = new CustomerGroupRecipient();
                                    groupRecipient.NotificationID = notification.NotificationID;
                                    groupRecipient.CustomerGroupLinkID = CustomerGroupLinkID;
                                }
                                // For example, a group with three members gives three rows of
                                // table 0 that share one recipient. Each row is recorded with its
                                // own member's customer ID and notification type. The reading and
                                // reading date always come from the triggered record.
                                notification.RecordNotification(PacketCache, notificationTriggered.Reading, notificationTriggered.ReadingDate, sensor, gateway, false, sensorNotificationID, csNet, notificationTriggered, notificationRecipient, groupRecipient);
                                // The recipient object is shared by later rows, so its group type
                                // must be put back; an exception before this line leaves it
                                // changed.
                                notificationRecipient.NotificationType = eNotificationType.CustomerGroupEmail;
                            }
                            else
                            {
                                // A row that is not a group email uses the recipient's own type
                                // and target customer as loaded, and passes null for the group
                                // recipient.
                                notification.RecordNotification(PacketCache, notificationTriggered.Reading, notificationTriggered.ReadingDate, sensor, gateway, false, sensorNotificationID, csNet, notificationTriggered, notificationRecipient, null);
                            }
                        }
                        catch (Exception ex) { ex.Log("NotificationEscalation.Run() NotificationID : " + row["NotificationID"].ToLong().ToString()); }

                    }

                    // Sends only after every row is recorded, so the cache holds all recorded
                    // notifications at once.
                    foreach (NotificationRecorded rn in PacketCache.RecordedNotifications)
                    {
                        try
                        {
                            // Each send has its own try, so a failed send is logged with its
                            // triggered ID and the remaining recorded notifications are still
                            // sent.
                            Notification.SendNotification(rn, PacketCache);
                        }
                        catch (Exception ex)
                        {
                            ex.Log("NotificationEscalation NotificationTriggeredID: " + rn.NotificationTriggeredID.ToString()); 
                        }
                    }

                }

            }
        }
    }
}

/*
 * Once the matching scheduled task is due, builds a rice-latch summary for each sensor of the
 * RiceTilt application. A sensor is processed only when its account's local hour is 2, or on every
 * run when the RiceLatchDemo setting is on. Its messages go to
 * RiceLatchSummary.PopulateRiceLatchData and the summary is saved.
 */
using System;
using System.Collections.Generic;

using Belvador;
using EllaTix;

namespace AutomatedTasks
{
    public class RiceLatchProcessing
    {
        public void Run()
        {
            bool canRun = true;
            foreach (ScheduledTasks scheduledTask in ScheduledTasks.LoadAll())
            {
                if (scheduledTask.ClassName.EndsWith("RiceLatchProcessing") && scheduledTask.Ready())
                {
                    canRun = false;
                    scheduledTask.MarkAsRan();
                    break;
                }
            }
            if (canRun)
                return;

            try
            {
                List<Sensor> sensors = Sensor.LoadByApplicationID(RiceTilt.BelvadorApplicationID, 5000);
                foreach (Sensor sensor in sensors)
                {
                    Account account = Account.Load(sensor.AccountID);
                    if (Belvador.TimeZone.GetLocalTimeById(DateTime.UtcNow, account.TimeZoneID).Hour == 2 || ConfigData.AppSettings("RiceLatchDemo").ToBool())
                    {
                        try
                        {
                            // The window ends two hours back with minutes and seconds removed and
                            // spans one day: at 14:37:25 UTC, end becomes 12:00:00 (the sub-second
                            // part is kept) and start is 12:00:00 the day before.
                            DateTime end = DateTime.UtcNow.AddHours(-2);
                            end = end.AddMinutes(end.Minute * -1);
                            end = end.AddSeconds(end.Second * -1);
                            DateTime start = end.AddDays(-1);
                            List<DataMessage> messages = new List<DataMessage>();

                            // In demo mode the window instead spans RiceDemoExtraDay days on each
                            // side of now, and 5000 is passed instead of 10000.
                            if (ConfigData.AppSettings("RiceLatchDemo").ToBool())
                                messages = DataMessage.LoadBySensorAndDateRange(sensor.SensorID, DateTime.UtcNow.AddDays(ConfigData.AppSettings("RiceDemoExtraDay").ToInt() * -1),
                                    DateTime.UtcNow.AddDays(ConfigData.AppSettings("RiceDemoExtraDay").ToInt()), 5000);
                            else
                                messages = DataMessage.LoadBySensorAndDateRange(sensor.SensorID, start, end, 10000);

                            RiceLatchSummary riceSummary = RiceLatchSummary.PopulateRiceLatchData(account, messages, sensor, DateTime.UtcNow);
                            riceSummary.Save();
                        }
                        catch (Exception ex)
                        {
                            // Per-sensor failures are logged and the next sensor continues;
                            // failures outside this inner try, such as loading an account, reach
                            // the outer catch and end the loop.
                            ex.Log("RiceLatchProcessing.Run SensorID: " + sensor.SensorID.ToString() + " ");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Log("RiceLatchProcessing.Run Failed Message: " + ex.Message);
            }
        }

    }
}

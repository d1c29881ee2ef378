/*
 * Once the scheduled task whose ClassName ends in DataStatisticalInvariance is due and marked as
 * ran, calls DataTableStatistics.InsertData a single time.
 */
using System;

using EllaTix;
using Belvador;

namespace AutomatedTasks
{
    public class DataStatisticalInvariance
    {
        public void Run()
        {
            bool canRun = true;
            DateTime nextRun = DateTime.MinValue;
            foreach (ScheduledTasks scheduledTask in ScheduledTasks.LoadAll())
            {
                if (scheduledTask.ClassName.EndsWith("DataStatisticalInvariance") && scheduledTask.Ready())
                {
                    canRun = false;
                    scheduledTask.MarkAsRan();
                    nextRun = scheduledTask.LastRun.Add(scheduledTask.Frequency);
                    break;
                }
            }
            if (canRun)
                return;

            // Any exception from InsertData is discarded without logging, so a failed run leaves
            // no record here.
            try
            {
                DataTableStatistics.InsertData();
            }
            catch (Exception)
            {
                
            }
        }

    }
}

/*
 * Builds a daily refrigeration summary for each equipment profile of the equipment type named
 * Refrigeration once the matching scheduled task is due. For each profile it takes the window from
 * the account's local midnight up to now. It loads messages for up to four sensor roles picked by
 * application ID, hands them to DashboardRefrigeration.PopulateRefrigerationData and saves the
 * result. A failure on one profile is logged and the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Belvador;
using EllaTix;

namespace AutomatedTasks
{
    public class RefrigerationProcessing
    {
        public void Run()
        {
            DateTime now = DateTime.UtcNow;

            // Processing continues only if a task whose ClassName ends in RefrigerationProcessing
            // is Ready; that task is marked as ran first.
            bool canRun = true;
            foreach (ScheduledTasks scheduledTask in ScheduledTasks.LoadAll())
            {
                if (scheduledTask.ClassName.EndsWith("RefrigerationProcessing") && scheduledTask.Ready())
                {
                    canRun = false;
                    scheduledTask.MarkAsRan();
                    break;
                }
            }
            if (canRun)
                return;

            // The type lookup sits outside the per-profile try, so an exception here ends Run
            // without being logged in this method.
            List <EquipmentProfile> equipments = EquipmentProfile.LoadByEquipmentType(EquipmentType.LoadByName("Refrigeration").EquipmentTypeID);

            foreach(EquipmentProfile equip in equipments)
            {
                try
                {
                    // The account's local midnight today, converted to UTC, starts the window, so
                    // the window runs from that point until now.
                    DateTime equipmentMidnight = Belvador.TimeZone.GetLocalTimeById(DateTime.UtcNow, equip.Account.TimeZoneID).Date;
                    DateTime end = DateTime.UtcNow;
                    DateTime start = Belvador.TimeZone.GetUTCFromLocalById(equipmentMidnight, equip.Account.TimeZoneID);
                    // LastRunDate is saved before any sensor data loads, so it records the attempt
                    // even when the steps below throw.
                    equip.LastRunDate = DateTime.UtcNow;
                    equip.Save();

                    List<EquipmentSensor> equipSensors = EquipmentSensor.LoadByEquipmentProfile(equip.EquipmentProfileID);

                    // Find returns the first linked sensor with each application ID, or null; a
                    // missing role leaves both its message list and its Sensor null for
                    // PopulateRefrigerationData.
                    EquipmentSensor baro = equipSensors.Find(x => x.Sensor.ApplicationID == 2);
                    EquipmentSensor cycle = equipSensors.Find(x => x.Sensor.ApplicationID == 94);
                    EquipmentSensor temp = equipSensors.Find(x => x.Sensor.ApplicationID == 9);
                    EquipmentSensor adc = equipSensors.Find(x => x.Sensor.ApplicationID == 84);

                    List<DataMessage> tempMessages = null;
                    List<DataMessage> baroMessages = null;
                    List<DataMessage> cycleMessages = null;
                    List<DataMessage> adcMessages = null;

                    Sensor baroSensor = null;
                    Sensor coolingSensor = null;
                    Sensor temperatureSensor = null;
                    Sensor adcSensor = null;


                    if (baro != null)
                    {
                        baroMessages = DataMessage.LoadBySensorAndDateRange(baro.SensorID, start, end, 1500);
                        baroSensor = baro.Sensor;
                    }
                    if (cycle != null)
                    {
                        // Only the cycle messages are reordered, newest first by MessageDate; the
                        // other lists keep the loader's order.
                        cycleMessages = DataMessage.LoadBySensorAndDateRange(cycle.SensorID, start, end, 1500).OrderBy(x => x.MessageDate).Reverse().ToList();
                        coolingSensor = cycle.Sensor;
                    }
                    if (temp != null)
                    {
                        tempMessages = DataMessage.LoadBySensorAndDateRange(temp.SensorID, start, end, 1500);
                        temperatureSensor = temp.Sensor;
                    }
                    if (adc != null)
                    {
                        adcMessages = DataMessage.LoadBySensorAndDateRange(adc.SensorID, start, end, 1500);
                        adcSensor = adc.Sensor;
                    }

                    // All four lists and sensors are passed together, and the summary is stamped
                    // with a fresh UtcNow rather than end.
                    DashboardRefrigeration refrigeration = DashboardRefrigeration.PopulateRefrigerationData(equip.Account, equip.EquipmentProfileID, baroMessages, baroSensor, tempMessages, temperatureSensor, adcMessages, adcSensor, cycleMessages, coolingSensor, DateTime.UtcNow);
                    refrigeration.Save();
                }
                catch (Exception ex)
                {
                    // Logged per profile so one failing profile does not stop the rest.
                    ex.Log("RefrigerationProcessing.Run EquipmentProfileID: " + equip.EquipmentProfileID.ToString() + " ");
                }
            }
        }

    }

}

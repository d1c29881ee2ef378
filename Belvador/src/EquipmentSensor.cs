/*
 * Joins a sensor to an equipment profile as one table row holding both IDs. LoadByEquipmentProfile
 * lists every link of a profile, and each link's Sensor property then loads its sensor on first
 * read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A sensor fitted to a piece of equipment.
    /// </summary>
    [DBClass("EquipmentSensor")]
    public partial class EquipmentSensor : BaseDBObject
    {
        [DBProp("EquipmentSensorID", IsPrimaryKey = true)]
        public long EquipmentSensorID
        {
            get { return _EquipmentSensorID; }
            set { _EquipmentSensorID = value; }
        }
        private long _EquipmentSensorID = long.MinValue;

        [DBProp("EquipmentProfileID")]
        public long EquipmentProfileID
        {
            get { return _EquipmentProfileID; }
            set { _EquipmentProfileID = value; }
        }
        private long _EquipmentProfileID = long.MinValue;

        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = long.MinValue;

        public static EquipmentSensor Load(long id)
        {
            return BaseDBObject.Load<EquipmentSensor>(id);
        }

        public Sensor Sensor
        {
            get
            {
                // Loaded once from SensorID and kept. A later change of SensorID still returns the
                // earlier sensor, and a null result is looked up again on the next read.
                if (_Sensor == null)
                    _Sensor = Sensor.Load(SensorID);
                return _Sensor;
            }
        }
        private Sensor _Sensor = null;

        public static List<EquipmentSensor> LoadByEquipmentProfile(long equipmentProfileID)
        {
            // Filters on the EquipmentProfileID column through the base class lookup.
            return LoadByForeignKey<EquipmentSensor>("EquipmentProfileID", equipmentProfileID);
        }
    }
}

/*
 * Maps a named equipment type to its table row, which can be loaded by ID or by its name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A kind of equipment devices are grouped into (e.g. "Refrigeration").
    /// </summary>
    [DBClass("EquipmentType")]
    public partial class EquipmentType : BaseDBObject
    {
        [DBProp("EquipmentTypeID", IsPrimaryKey = true)]
        public long EquipmentTypeID
        {
            get { return _EquipmentTypeID; }
            set { _EquipmentTypeID = value; }
        }
        private long _EquipmentTypeID = long.MinValue;

        [DBProp("Name", MaxLength = 100)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        public static EquipmentType Load(long id)
        {
            return BaseDBObject.Load<EquipmentType>(id);
        }

        public static EquipmentType LoadByName(string name)
        {
            // The name is matched like any foreign-key column. When several types share a name,
            // the first row returned wins, and null means none matched.
            List<EquipmentType> list = LoadByForeignKey<EquipmentType>("Name", name);
            return list.Count > 0 ? list[0] : null;
        }
    }
}

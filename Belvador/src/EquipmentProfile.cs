/*
 * Maps one piece of equipment to its table row and links it to its account and its equipment type.
 * The Account property fetches the owning account on first read and keeps it. LoadByEquipmentType
 * lists the profiles of one type through the base class's foreign-key lookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A piece of equipment of an account and its type; LastRunDate: when its dashboard was last
    /// built.
    /// </summary>
    [DBClass("EquipmentProfile")]
    public partial class EquipmentProfile : BaseDBObject
    {
        [DBProp("EquipmentProfileID", IsPrimaryKey = true)]
        public long EquipmentProfileID
        {
            get { return _EquipmentProfileID; }
            set { _EquipmentProfileID = value; }
        }
        private long _EquipmentProfileID = long.MinValue;

        [DBProp("EquipmentTypeID")]
        public long EquipmentTypeID
        {
            get { return _EquipmentTypeID; }
            set { _EquipmentTypeID = value; }
        }
        private long _EquipmentTypeID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("Name", MaxLength = 255)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        [DBProp("LastRunDate")]
        public DateTime LastRunDate
        {
            get { return _LastRunDate; }
            set { _LastRunDate = value; }
        }
        private DateTime _LastRunDate = DateTime.MinValue;

        public static EquipmentProfile Load(long id)
        {
            return BaseDBObject.Load<EquipmentProfile>(id);
        }

        public Account Account
        {
            get
            {
                // The account is loaded once, from AccountID as it is at that moment, and then
                // cached. Changing AccountID afterwards still returns the earlier account, whereas
                // Gateway.GatewayType compares IDs. A null result is looked up again on the next
                // read.
                if (_Account == null)
                    _Account = Account.Load(AccountID);
                return _Account;
            }
        }
        private Account _Account = null;

        public static List<EquipmentProfile> LoadByEquipmentType(long equipmentTypeID)
        {
            // Filters on the EquipmentTypeID column through the base class lookup.
            return LoadByForeignKey<EquipmentProfile>("EquipmentTypeID", equipmentTypeID);
        }
    }
}

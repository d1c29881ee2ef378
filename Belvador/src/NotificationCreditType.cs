/*
 * Maps NotificationCreditType rows, each naming a kind of credit and tying it to an
 * eCreditClassification. Besides the mapped fields, it only offers loading one type by ID or every
 * type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A kind of credit and what it pays for (the script adds "SMS Messages", "HX Messages" and
    /// "Overage Messages", the type HXMessageProcessor gives overage credits).
    /// </summary>
    [DBClass("NotificationCreditType")]
    public partial class NotificationCreditType : BaseDBObject
    {
        [DBProp("NotificationCreditTypeID", IsPrimaryKey = true)]
        public long NotificationCreditTypeID
        {
            get { return _NotificationCreditTypeID; }
            set { _NotificationCreditTypeID = value; }
        }
        private long _NotificationCreditTypeID = long.MinValue;

        [DBProp("Name", MaxLength = 100)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        [DBProp("CreditClassification")]
        public eCreditClassification CreditClassification
        {
            get { return _CreditClassification; }
            set { _CreditClassification = value; }
        }
        /// <summary>
        /// A new object counts as a Notification credit type until another classification is set or
        /// loaded.
        /// </summary>
        private eCreditClassification _CreditClassification = eCreditClassification.Notification;

        public static NotificationCreditType Load(long id)
        {
            return BaseDBObject.Load<NotificationCreditType>(id);
        }

        public static List<NotificationCreditType> LoadAll()
        {
            // Returns every row of the table, with no filter on classification.
            return LoadAll<NotificationCreditType>();
        }
    }
}

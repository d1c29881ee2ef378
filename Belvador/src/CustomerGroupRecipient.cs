/*
 * Maps one CustomerGroupRecipient row, which pairs a NotificationID with a CustomerGroupLinkID,
 * and Load fetches it by its primary key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A member (CustomerGroupLink) of a customer group that a notification has gone to.
    /// </summary>
    [DBClass("CustomerGroupRecipient")]
    public partial class CustomerGroupRecipient : BaseDBObject
    {
        [DBProp("CustomerGroupRecipientID", IsPrimaryKey = true)]
        public long CustomerGroupRecipientID
        {
            get { return _CustomerGroupRecipientID; }
            set { _CustomerGroupRecipientID = value; }
        }
        private long _CustomerGroupRecipientID = long.MinValue;

        /// <summary>
        /// Both foreign keys start at long.MinValue, so a new object refers to no notification or
        /// link until they are set.
        /// </summary>
        [DBProp("NotificationID")]
        public long NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }
        private long _NotificationID = long.MinValue;

        [DBProp("CustomerGroupLinkID")]
        public long CustomerGroupLinkID
        {
            get { return _CustomerGroupLinkID; }
            set { _CustomerGroupLinkID = value; }
        }
        private long _CustomerGroupLinkID = long.MinValue;

        public static CustomerGroupRecipient Load(long id)
        {
            return BaseDBObject.Load<CustomerGroupRecipient>(id);
        }
    }
}

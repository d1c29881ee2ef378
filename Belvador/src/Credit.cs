using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A block of credits an account bought (or an overage credit, ActivatedCredits 0), used up in
    /// activation order; ExhaustedDate is set once it is used up. Its type says what it pays for.
    /// </summary>
    [DBClass("Credit")]
    public partial class Credit : BaseDBObject
    {
        [DBProp("CreditID", IsPrimaryKey = true)]
        public long CreditID
        {
            get { return _CreditID; }
            set { _CreditID = value; }
        }
        private long _CreditID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("CreditTypeID")]
        public long CreditTypeID
        {
            get { return _CreditTypeID; }
            set { _CreditTypeID = value; }
        }
        private long _CreditTypeID = long.MinValue;

        [DBProp("ActivatedCredits")]
        public int ActivatedCredits
        {
            get { return _ActivatedCredits; }
            set { _ActivatedCredits = value; }
        }
        private int _ActivatedCredits = 0;

        [DBProp("UsedCredits")]
        public int UsedCredits
        {
            get { return _UsedCredits; }
            set { _UsedCredits = value; }
        }
        private int _UsedCredits = 0;

        [DBProp("ActivationDate")]
        public DateTime ActivationDate
        {
            get { return _ActivationDate; }
            set { _ActivationDate = value; }
        }
        private DateTime _ActivationDate = DateTime.MinValue;

        [DBProp("ExhaustedDate")]
        public DateTime ExhaustedDate
        {
            get { return _ExhaustedDate; }
            set { _ExhaustedDate = value; }
        }
        private DateTime _ExhaustedDate = DateTime.MinValue;

        public static Credit Load(long id)
        {
            return BaseDBObject.Load<Credit>(id);
        }

        /// <summary>
        /// Logs the HX usage not yet charged (HXUsage rows) and returns it: table 0 the usage
        /// per account (AccountID, Consumed), table 1 the HX credits not yet exhausted, in the
        /// order they are used.
        /// </summary>
        public static DataSet LogHXUsage()
        {
            IDbCommand cmd = Database.GetDBCommand(@"UPDATE HXUsage SET LoggedDate = @Now WHERE LoggedDate IS NULL;
SELECT AccountID, SUM(Consumed) AS Consumed FROM HXUsage WHERE LoggedDate = @Now GROUP BY AccountID;
SELECT c.* FROM Credit c INNER JOIN NotificationCreditType t ON t.NotificationCreditTypeID = c.CreditTypeID
WHERE t.CreditClassification = @HX AND c.ExhaustedDate IS NULL ORDER BY c.AccountID, c.ActivationDate, c.CreditID;");
            cmd.Parameters.Add(Database.GetParameter("@Now", Database.ToDBValue(DateTime.UtcNow, null)));
            cmd.Parameters.Add(Database.GetParameter("@HX", (int)eCreditClassification.HX));
            return Database.ExecuteQuery(cmd);
        }

        /// <summary>
        /// The account's credits of the classification not yet exhausted, in the order they are used.
        /// </summary>
        public static List<Credit> LoadAvailable(long accountID, eCreditClassification classification)
        {
            IDbCommand cmd = Database.GetDBCommand(@"SELECT c.* FROM Credit c INNER JOIN NotificationCreditType t ON t.NotificationCreditTypeID = c.CreditTypeID
WHERE c.AccountID = @AccountID AND t.CreditClassification = @Classification AND c.ExhaustedDate IS NULL ORDER BY c.ActivationDate, c.CreditID");
            cmd.Parameters.Add(Database.GetParameter("@AccountID", accountID));
            cmd.Parameters.Add(Database.GetParameter("@Classification", (int)classification));
            return BaseDBObject.Load<Credit>(Database.ExecuteQuery(cmd).Tables[0]);
        }
    }
}

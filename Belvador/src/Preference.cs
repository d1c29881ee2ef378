using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// An account's or a customer's own value for a preference type ("Date Format", "Time
    /// Format", ...). The theme's AccountThemePreferenceTypeLink rows give the defaults and say
    /// whether an account or a customer may override them.
    /// </summary>
    [DBClass("Preference")]
    public partial class Preference : BaseDBObject
    {
        [DBProp("PreferenceID", IsPrimaryKey = true)]
        public long PreferenceID
        {
            get { return _PreferenceID; }
            set { _PreferenceID = value; }
        }
        private long _PreferenceID = long.MinValue;

        [DBProp("PreferenceTypeID")]
        public long PreferenceTypeID
        {
            get { return _PreferenceTypeID; }
            set { _PreferenceTypeID = value; }
        }
        private long _PreferenceTypeID = long.MinValue;

        /// <summary>
        /// Set for an account's value (CustomerID empty).
        /// </summary>
        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        /// <summary>
        /// Set for a customer's value.
        /// </summary>
        [DBProp("CustomerID")]
        public long CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }
        private long _CustomerID = long.MinValue;

        [DBProp("Value", MaxLength = 255)]
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        private string _Value = string.Empty;

        public static Dictionary<string, string> LoadPreferences(long accountThemeID, long accountID)
        {
            return LoadPreferences(accountThemeID, accountID, long.MinValue);
        }

        /// <summary>
        /// Preference name to value: the theme's default, overridden by the account's value, then by
        /// the customer's, where the theme allows it. long.MinValue for the theme takes the
        /// account's theme; for the customer, no customer values.
        /// </summary>
        public static Dictionary<string, string> LoadPreferences(long accountThemeID, long accountID, long customerID)
        {
            if (accountThemeID == long.MinValue) accountThemeID = Account.Load(accountID).GetThemeID();

            IDbCommand cmd = Database.GetDBCommand(@"SELECT pt.Name, l.DefaultValue, l.AccountCanOverride, l.CustomerCanOverride, a.Value AS AccountValue, c.Value AS CustomerValue
FROM AccountThemePreferenceTypeLink l INNER JOIN PreferenceType pt ON pt.PreferenceTypeID = l.PreferenceTypeID
LEFT JOIN Preference a ON a.PreferenceTypeID = l.PreferenceTypeID AND a.AccountID = @AccountID AND a.CustomerID IS NULL
LEFT JOIN Preference c ON c.PreferenceTypeID = l.PreferenceTypeID AND c.CustomerID = @CustomerID
WHERE l.AccountThemeID = @AccountThemeID");
            cmd.Parameters.Add(Database.GetParameter("@AccountThemeID", accountThemeID));
            cmd.Parameters.Add(Database.GetParameter("@AccountID", accountID));
            cmd.Parameters.Add(Database.GetParameter("@CustomerID", Database.ToDBValue(customerID, null)));

            Dictionary<string, string> prefs = new Dictionary<string, string>();
            foreach (DataRow row in Database.ExecuteQuery(cmd).Tables[0].Rows)
            {
                string value = row["DefaultValue"].ToStringSafe();
                if (row["AccountCanOverride"].ToBool() && !string.IsNullOrEmpty(row["AccountValue"].ToStringSafe())) value = row["AccountValue"].ToStringSafe();
                if (row["CustomerCanOverride"].ToBool() && !string.IsNullOrEmpty(row["CustomerValue"].ToStringSafe())) value = row["CustomerValue"].ToStringSafe();
                prefs[row["Name"].ToStringSafe()] = value;
            }
            return prefs;
        }
    }
}

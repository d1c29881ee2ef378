using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A country and what an SMS to its numbers costs in credits; PhonePrefix is its calling code.
    /// </summary>
    [DBClass("Country")]
    public partial class Country : BaseDBObject
    {
        [DBProp("CountryID", IsPrimaryKey = true)]
        public long CountryID
        {
            get { return _CountryID; }
            set { _CountryID = value; }
        }
        private long _CountryID = long.MinValue;

        [DBProp("Name", MaxLength = 100)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        [DBProp("PhonePrefix", MaxLength = 10)]
        public string PhonePrefix
        {
            get { return _PhonePrefix; }
            set { _PhonePrefix = value; }
        }
        private string _PhonePrefix = string.Empty;

        [DBProp("SMSCost")]
        public int SMSCost
        {
            get { return _SMSCost; }
            set { _SMSCost = value; }
        }
        private int _SMSCost = 0;

        public static Country Load(long id)
        {
            return BaseDBObject.Load<Country>(id);
        }

        /// <summary>
        /// The country whose calling code is the longest start of the number; null when none.
        /// </summary>
        public static Country LoadBestByPhone(string phone)
        {
            string digits = phone.RemoveNonNumeric();
            Country best = null;
            foreach (Country country in LoadAll<Country>())
                if (country.PhonePrefix.Length > 0 && digits.StartsWith(country.PhonePrefix) && (best == null || country.PhonePrefix.Length > best.PhonePrefix.Length))
                    best = country;
            return best;
        }
    }
}

/*
 * Stores a mobile carrier's mail-to-SMS gateway and turns a phone number into the address to mail,
 * by formatting the cleaned number into SMSEmailFormat. AuthenticationInTemplateBody is only
 * stored and read here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A mobile carrier's mail-to-SMS gateway: SMSEmailFormat with {0} for the number, e.g.
    /// "{0}@txt.example.com".
    /// </summary>
    [DBClass("SMSCarrier")]
    public partial class SMSCarrier : BaseDBObject
    {
        [DBProp("SMSCarrierID", IsPrimaryKey = true)]
        public long SMSCarrierID
        {
            get { return _SMSCarrierID; }
            set { _SMSCarrierID = value; }
        }
        private long _SMSCarrierID = long.MinValue;

        [DBProp("Name", MaxLength = 100)]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Name = string.Empty;

        [DBProp("SMSEmailFormat", MaxLength = 255)]
        public string SMSEmailFormat
        {
            get { return _SMSEmailFormat; }
            set { _SMSEmailFormat = value; }
        }
        private string _SMSEmailFormat = string.Empty;

        [DBProp("AuthenticationInTemplateBody")]
        public bool AuthenticationInTemplateBody
        {
            get { return _AuthenticationInTemplateBody; }
            set { _AuthenticationInTemplateBody = value; }
        }
        private bool _AuthenticationInTemplateBody = false;

        public static SMSCarrier Load(long id)
        {
            return BaseDBObject.Load<SMSCarrier>(id);
        }

        /// <summary>
        /// The gateway address for the number; empty when the carrier has none.
        /// </summary>
        public string SMSAddress(string phone)
        {
            if (string.IsNullOrEmpty(SMSEmailFormat))
                return string.Empty;
            // The phone goes through RemoveNonNumeric before it replaces {0}. A format with a
            // placeholder other than {0}, or an unmatched brace, makes string.Format throw
            // FormatException.
            return string.Format(SMSEmailFormat, phone.RemoveNonNumeric());
        }
    }
}

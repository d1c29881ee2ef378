using System;
using System.Collections.Generic;
using System.Data;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A mail layout: Template holds {Content} where the message goes (an SMS template also
    /// {Number}); Flags says what it serves. AccountID empty: the installation's default.
    /// </summary>
    [DBClass("EmailTemplate")]
    public partial class EmailTemplate : BaseDBObject
    {
        [DBProp("EmailTemplateID", IsPrimaryKey = true)]
        public long EmailTemplateID
        {
            get { return _EmailTemplateID; }
            set { _EmailTemplateID = value; }
        }
        private long _EmailTemplateID = long.MinValue;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = long.MinValue;

        [DBProp("Subject", MaxLength = 255)]
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }
        private string _Subject = string.Empty;

        [DBProp("Template", MaxLength = 8000)]
        public string Template
        {
            get { return _Template; }
            set { _Template = value; }
        }
        private string _Template = string.Empty;

        [DBProp("Flags")]
        public eEmailTemplateFlag Flags
        {
            get { return _Flags; }
            set { _Flags = value; }
        }
        private eEmailTemplateFlag _Flags = eEmailTemplateFlag.None;

        public static EmailTemplate Load(long id)
        {
            return BaseDBObject.Load<EmailTemplate>(id);
        }

        /// <summary>
        /// The account's own template serving the flag, else the default one; null when neither
        /// exists.
        /// </summary>
        public static EmailTemplate LoadBest(Account account, eEmailTemplateFlag flag)
        {
            IDbCommand cmd = Database.GetDBCommand("SELECT * FROM EmailTemplate WHERE (Flags & @Flag) = @Flag AND (AccountID = @AccountID OR AccountID IS NULL) ORDER BY AccountID DESC");
            cmd.Parameters.Add(Database.GetParameter("@Flag", (int)flag));
            cmd.Parameters.Add(Database.GetParameter("@AccountID", account != null ? account.AccountID : long.MinValue));
            List<EmailTemplate> list = BaseDBObject.Load<EmailTemplate>(Database.ExecuteQuery(cmd).Tables[0]);
            return list.Count > 0 ? list[0] : null;
        }

        public bool ContainsFlag(eEmailTemplateFlag flag)
        {
            return (Flags & flag) == flag;
        }

        /// <summary>
        /// The template with the content and the recipient's address ({Email}) filled in.
        /// </summary>
        public string MailMerge(string content, string email)
        {
            return MailMergeOld(content).Replace("{Email}", email);
        }

        public string MailMergeOld(string content)
        {
            return Template.Replace("{Content}", content);
        }
    }
}

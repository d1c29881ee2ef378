/*
 * Maps the account theme's mail, password-policy and feature columns onto properties through
 * DBProp attributes, so the base object loader fills them from the AccountTheme row and saves them
 * back. A column left unset keeps its initial value: empty strings, false flags, and int.MinValue
 * for the numeric settings. BelvadorUtil.SendMail reads the SMTP group to pick a server, port,
 * credentials and sender, and GetFromNumber reads FromPhone. The stored password stays encrypted
 * in SMTPPassword and is only turned into plain text through SMTPPasswordPlainText when a mail
 * needs credentials.
 */
using System.Collections.Generic;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// The theme's mail, password and feature settings, which the setup wizard writes for the
    /// installation's account.
    /// </summary>
    public partial class AccountTheme
    {
        [DBProp("Theme", MaxLength = 255)]
        public string Theme
        {
            get { return _Theme; }
            set { _Theme = value; }
        }
        private string _Theme = string.Empty;

        /// <summary>
        /// An empty SMTP makes SendMail fall back to the system's mail settings (Email.Send), so
        /// none of the other SMTP fields below are used then.
        /// </summary>
        [DBProp("SMTP", MaxLength = 255)]
        public string SMTP
        {
            get { return _SMTP; }
            set { _SMTP = value; }
        }
        private string _SMTP = string.Empty;

        /// <summary>
        /// SendMail uses this port only when it is above zero; the initial int.MinValue, or 0,
        /// sends on port 25.
        /// </summary>
        [DBProp("SMTPPort")]
        public int SMTPPort
        {
            get { return _SMTPPort; }
            set { _SMTPPort = value; }
        }
        private int _SMTPPort = int.MinValue;

        /// <summary>
        /// When empty, SendMail sets no credentials on the SmtpClient, and the password is never
        /// decrypted.
        /// </summary>
        [DBProp("SMTPUser", MaxLength = 255)]
        public string SMTPUser
        {
            get { return _SMTPUser; }
            set { _SMTPUser = value; }
        }
        private string _SMTPUser = string.Empty;

        /// <summary>
        /// Holds the encrypted text as stored; read the usable password through
        /// SMTPPasswordPlainText.
        /// </summary>
        [DBProp("SMTPPassword", MaxLength = 255)]
        public string SMTPPassword
        {
            get { return _SMTPPassword; }
            set { _SMTPPassword = value; }
        }
        private string _SMTPPassword = string.Empty;

        [DBProp("oldSMTPFriendlyName", MaxLength = 255)]
        public string oldSMTPFriendlyName
        {
            get { return _oldSMTPFriendlyName; }
            set { _oldSMTPFriendlyName = value; }
        }
        private string _oldSMTPFriendlyName = string.Empty;

        /// <summary>
        /// Copied to SmtpClient.EnableSsl; the default false sends without SSL.
        /// </summary>
        [DBProp("SMTPUseSSL")]
        public bool SMTPUseSSL
        {
            get { return _SMTPUseSSL; }
            set { _SMTPUseSSL = value; }
        }
        private bool _SMTPUseSSL = false;

        /// <summary>
        /// Becomes the sender only when the outgoing message has no From of its own; when empty,
        /// SendMail uses the system address instead.
        /// </summary>
        [DBProp("SMTPDefaultFrom", MaxLength = 255)]
        public string SMTPDefaultFrom
        {
            get { return _SMTPDefaultFrom; }
            set { _SMTPDefaultFrom = value; }
        }
        private string _SMTPDefaultFrom = string.Empty;

        /// <summary>
        /// Display name for SMTPDefaultFrom; when empty, SendMail shows the address itself as the
        /// name.
        /// </summary>
        [DBProp("SMTPFriendlyName", MaxLength = 255)]
        public string SMTPFriendlyName
        {
            get { return _SMTPFriendlyName; }
            set { _SMTPFriendlyName = value; }
        }
        private string _SMTPFriendlyName = string.Empty;

        [DBProp("SMTPReturnPath", MaxLength = 255)]
        public string SMTPReturnPath
        {
            get { return _SMTPReturnPath; }
            set { _SMTPReturnPath = value; }
        }
        private string _SMTPReturnPath = string.Empty;

        [DBProp("CurrentEULA", MaxLength = 50)]
        public string CurrentEULA
        {
            get { return _CurrentEULA; }
            set { _CurrentEULA = value; }
        }
        private string _CurrentEULA = string.Empty;

        /// <summary>
        /// GetFromNumber returns this when it is non-empty, else the TwilioFromNumber setting.
        /// </summary>
        [DBProp("FromPhone", MaxLength = 50)]
        public string FromPhone
        {
            get { return _FromPhone; }
            set { _FromPhone = value; }
        }
        private string _FromPhone = string.Empty;

        /// <summary>
        /// Like the other int settings here, int.MinValue means the row gave no value.
        /// </summary>
        [DBProp("PasswordLifetime")]
        public int PasswordLifetime
        {
            get { return _PasswordLifetime; }
            set { _PasswordLifetime = value; }
        }
        private int _PasswordLifetime = int.MinValue;

        [DBProp("MaxFailedLogins")]
        public int MaxFailedLogins
        {
            get { return _MaxFailedLogins; }
            set { _MaxFailedLogins = value; }
        }
        private int _MaxFailedLogins = int.MinValue;

        [DBProp("MinPasswordLength")]
        public int MinPasswordLength
        {
            get { return _MinPasswordLength; }
            set { _MinPasswordLength = value; }
        }
        private int _MinPasswordLength = int.MinValue;

        [DBProp("PasswordRequiresMixed")]
        public bool PasswordRequiresMixed
        {
            get { return _PasswordRequiresMixed; }
            set { _PasswordRequiresMixed = value; }
        }
        private bool _PasswordRequiresMixed = false;

        [DBProp("PasswordRequiresSpecial")]
        public bool PasswordRequiresSpecial
        {
            get { return _PasswordRequiresSpecial; }
            set { _PasswordRequiresSpecial = value; }
        }
        private bool _PasswordRequiresSpecial = false;

        [DBProp("DefaultPremiumDays")]
        public int DefaultPremiumDays
        {
            get { return _DefaultPremiumDays; }
            set { _DefaultPremiumDays = value; }
        }
        private int _DefaultPremiumDays = int.MinValue;

        [DBProp("SendWebhookNotification")]
        public bool SendWebhookNotification
        {
            get { return _SendWebhookNotification; }
            set { _SendWebhookNotification = value; }
        }
        private bool _SendWebhookNotification = false;

        [DBProp("IsActive")]
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }
        private bool _IsActive = false;

        [DBProp("EnableDashboard")]
        public bool EnableDashboard
        {
            get { return _EnableDashboard; }
            set { _EnableDashboard = value; }
        }
        private bool _EnableDashboard = false;

        [DBProp("AllowPushNotification")]
        public bool AllowPushNotification
        {
            get { return _AllowPushNotification; }
            set { _AllowPushNotification = value; }
        }
        private bool _AllowPushNotification = false;

        [DBProp("EnableClassic")]
        public bool EnableClassic
        {
            get { return _EnableClassic; }
            set { _EnableClassic = value; }
        }
        private bool _EnableClassic = false;

        /// <summary>
        /// SMTPPassword is stored encrypted (Cryptography.Encrypt); this decrypts it, and throws
        /// when it cannot.
        /// </summary>
        public string SMTPPasswordPlainText
        {
            // Decrypts on every read; SendMail reads it only when SMTPUser is set.
            get { return SMTPPassword.Decrypt(); }
        }

        public static List<AccountTheme> LoadAll()
        {
            // Returns every AccountTheme row as an object list.
            return BaseDBObject.LoadAll<AccountTheme>();
        }
    }
}

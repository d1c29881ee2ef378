using System;
using System.Net;
using System.Net.Mail;
using EllaTix;

namespace Belvador
{
    public static partial class BelvadorUtil
    {
        public static void SendMail(MailMessage message, Account account)
        {
            SendMail(message, account != null ? AccountTheme.Find(account) : null);
        }

        /// <summary>
        /// Sends the mail through the theme's SMTP server when it has one, else through the
        /// system's (EllaTix.Email settings SMTP, SMTPPort, SMTPUser, SMTPPassword); the sender is
        /// the theme's default address, else SystemEmail.
        /// </summary>
        public static void SendMail(MailMessage message, AccountTheme theme)
        {
            if (message.From == null)
            {
                if (theme != null && !string.IsNullOrEmpty(theme.SMTPDefaultFrom))
                    message.From = new MailAddress(theme.SMTPDefaultFrom, string.IsNullOrEmpty(theme.SMTPFriendlyName) ? theme.SMTPDefaultFrom : theme.SMTPFriendlyName);
                else
                    message.From = new MailAddress(Email.SystemEmail, Email.SystemEmailFriendlyName);
            }

            if (theme == null || string.IsNullOrEmpty(theme.SMTP))
            {
                Email.Send(message);
                return;
            }

            SmtpClient mailer = new SmtpClient(theme.SMTP, theme.SMTPPort > 0 ? theme.SMTPPort : 25);
            mailer.EnableSsl = theme.SMTPUseSSL;
            if (!string.IsNullOrEmpty(theme.SMTPUser))
                mailer.Credentials = new NetworkCredential(theme.SMTPUser, theme.SMTPPasswordPlainText);
            mailer.Send(message);
        }

        /// <summary>
        /// The number texts to the account's users are sent from: its theme's FromPhone, else the
        /// setting TwilioFromNumber.
        /// </summary>
        public static string GetFromNumber(Account account)
        {
            AccountTheme theme = AccountTheme.Find(account);
            if (theme != null && !string.IsNullOrEmpty(theme.FromPhone))
                return theme.FromPhone;
            return ConfigData.AppSettings("TwilioFromNumber", string.Empty);
        }

        /// <summary>
        /// Sends a text through the SMS service (here its stand-in, the outbox folder of the
        /// setting SMSOutboxPath).
        /// </summary>
        public static void SendTwilioSMS(string from, string to, string body)
        {
            SMSOutbox.SmsService.Send(from, to, body, ConfigData.AppSettings("SMSOutboxPath", "SMSOutbox"));
        }
    }
}

/*
 * Builds and sends HTML mail over SMTP, with the sender, server, port and credentials all taken
 * from app settings. Message fills in a MailMessage and Send delivers it, turning any failure into
 * a plain Exception. The TrySend overloads report such failures as false instead of throwing.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace EllaTix
{
    public class Email
    {
        public static string SystemEmail { get { return ConfigurationManager.AppSettings["SystemEmail"]; } }
        public static string SystemEmailFriendlyName 
        { 
            get 
            {
                // Falls back to the sender address when the friendly name is missing or empty.
                return 
                    string.IsNullOrEmpty(ConfigurationManager.AppSettings["SystemEmailFriendlyName"]) ? 
                        ConfigurationManager.AppSettings["SystemEmail"] : 
                        ConfigurationManager.AppSettings["SystemEmailFriendlyName"]; 
            } 
        }
        /// <summary>
        /// Gives 25 when the setting is unset; a non-numeric value makes Convert.ToInt32 throw a
        /// FormatException when this is read.
        /// </summary>
        public static int SMTPPort { get 
        { return 
            string.IsNullOrEmpty(ConfigurationManager.AppSettings["SMTPPort"]) ? 
                25 : 
                Convert.ToInt32(ConfigurationManager.AppSettings["SMTPPort"]);
        } }
        public static MailMessage Message(string to, string subject, string body)
        {
            MailMessage message = new MailMessage();
            message.IsBodyHtml = true;
            message.To.Add(to);
            message.From = new MailAddress(SystemEmail, SystemEmailFriendlyName);
            message.Subject = subject;
            message.Body = body;
            return message;
        }

        public static void Send(MailMessage message)
        {
            string server = ConfigurationManager.AppSettings["SMTP"];
            // With no SMTP server configured, this returns without sending and without error, so
            // TrySend returns true.
            if(string.IsNullOrEmpty(server))
                return;
            SmtpClient mailer = new SmtpClient(server, SMTPPort);
            mailer.Credentials = new NetworkCredential(
                ConfigurationManager.AppSettings["SMTPUser"],
                ConfigurationManager.AppSettings["SMTPPassword"]
                );
            try
            {
                mailer.Send(message);
            }
            catch (Exception e)
            {
                // Only the original message text is kept; the inner exception and its type are not
                // passed on.
                throw new Exception("Error sending email " + e.Message);
            }
        }
        public static void Send(string to, string subject, string body)
        {
            Send(Message(to, subject, body));
        }

        public static bool TrySend(MailMessage message)
        {
            try
            {
                Send(message);
            }
            catch
            {
                // Any exception from Send leads to false, with no detail kept.
                return false;
            }
            return true;
        }

        public static bool TrySend(string to, string subject, string body)
        {
            try
            {
                Send(to, subject, body);
            }
            catch
            {
                // Here Message runs inside the try, so a malformed address also yields false
                // instead of throwing.
                return false;
            }
            return true;
        }
    }
}

/*
 * On a run where its schedule entry is ready, this sends up to a configured number of queued
 * SystemEmail rows through the admin account. Each email's status is saved as "Sent" or "Failed",
 * and a failure also raises its retry count. Content rows are cached by ID within a run. Templates
 * are cached per account in _Templates for the life of the instance. SendEmail merges the body
 * into that template, adds a metadata header and hands the message to BelvadorUtil.SendMail.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using EllaTix;
using Belvador.AutomatedTasks;

namespace Belvador.AutomatedTasks
{
    public class SystemEmailProcessing
    {
        /// <summary>
        /// This caches templates by account ID for as long as the processor object lives, so
        /// repeated runs on one instance reuse them.
        /// </summary>
        Dictionary<long, EmailTemplate> _Templates = new Dictionary<long, EmailTemplate>();
        public void Run()
        {
            bool run = false;
            foreach (ScheduledTasks sch in ScheduledTasks.LoadAll())
            {
                if (sch.ClassName.EndsWith("SystemEmailProcessing") && sch.Ready())
                {
                    run = true;
                    sch.MarkAsRan();
                    break;
                }
            }

            if (run)
            {
                // The batch size comes from the SystemEmailProcessCount setting.
                List<SystemEmail> Emails = SystemEmail.LoadReady(ConfigData.AppSettings("SystemEmailProcessCount").ToInt());
                if (Emails.Count > 0)
                {


                    Dictionary<long, SystemEmailContent> SystemEmailContentDic = new Dictionary<long, SystemEmailContent>();

                    Account adminAccount = Account.Load(ConfigData.AppSettings("AdminAccountID").ToLong());
                    foreach (SystemEmail email in Emails)
                    {
                        try
                        {
                            // Emails that share a content ID load that content only once per run.
                            if (!SystemEmailContentDic.ContainsKey(email.SystemEmailContentID))
                            {
                                SystemEmailContentDic.Add(email.SystemEmailContentID, SystemEmailContent.Load(email.SystemEmailContentID));
                            }
                            var emailContent = SystemEmailContentDic[email.SystemEmailContentID];


                            email.Status = SendEmail(adminAccount, emailContent.Subject, emailContent.Body, email.ToAddress, email.SystemEmailID, email.CustomerID);
                            email.Save();

                        }
                        catch (Exception ex)
                        {
                            // A failed mail is sent again on later runs while DoRetry allows it
                            // (SystemEmail.LoadReady).
                            email.Status = "Failed";
                            email.RetryCount++;
                            email.Save();
                            ex.Log("SystemEmailProcessing.Run() SystemEmail toAddress:" + email.ToAddress + " SystemEmailID: " + email.SystemEmailID.ToString() + " Message: ");
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns the account's cached template, or else the result of EmailTemplate.LoadBest.
        /// When LoadBest returns null it builds a fallback HTML template with a {Content}
        /// placeholder. Because the cache key is the account only, later calls for that account get
        /// the first template whatever subject they pass.
        /// </summary>
        EmailTemplate FindTemplate(Account account, string subject)
        {
            if (_Templates.ContainsKey(account.AccountID)) return _Templates[account.AccountID];

            EmailTemplate temp = EmailTemplate.LoadBest(account, eEmailTemplateFlag.None);

            if (temp == null)
            {
                temp = new EmailTemplate();
                temp.Subject = subject;
                temp.Template = "<p>{Content}</p><p>Regards,<br />Sensor Monitoring Team</p>";
            }

            _Templates.Add(account.AccountID, temp);

            return temp;
        }


        public string SendEmail(Account account, string subject, string body, string toAddress, long systemEmailID, long customerID)
        {
            EmailTemplate temp = FindTemplate(account, subject);
            if (temp == null) return "Failed";


            // Spaces are stripped and the list is split on ';' with empty entries dropped.
            // Example: two addresses written with "; " between them and a trailing ';' give
            // exactly two entries.
            toAddress = toAddress.Replace(" ", "");
            string[] emails = toAddress.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);


            using (MailMessage mail = new MailMessage())
            {
                mail.Subject = subject;


                // Only the first address goes into the header's CheckAddress field.
                string emailTosString = emails[0].Replace(';', ' ').Trim();


                foreach (string email in emails)
                {
                    if (!string.IsNullOrEmpty(email))
                    {
                        mail.To.SafeAdd(email.Trim());
                    }
                }

                mail.IsBodyHtml = true;
                mail.Body = temp.MailMergeOld(body);

                // A JSON metadata header is added that carries the SystemEmail ID, the customer ID
                // and the first recipient.
                string header = "{\"metadata\":{ \"SystemEmailID\": \"" + systemEmailID.ToString() + "\", \"CustomerID\": \"" + customerID.ToString() + "\", \"CheckAddress\": \"" + emailTosString + "\"}}";
                

                mail.Headers.Add("X-MSYS-API", header);
                try
                {
                    BelvadorUtil.SendMail(mail, account);

                    return "Sent";
                }
                catch (Exception ex)
                {
                    // A send failure is rethrown with its message, and Run turns it into a
                    // "Failed" status and a higher retry count.
                    throw new Exception("SystemEmail.SendEmail Error sending email " + ex.Message);
                }
            }

        }
    }
}

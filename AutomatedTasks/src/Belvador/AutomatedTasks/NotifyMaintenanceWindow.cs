/*
 * Sends maintenance-window notices by email and SMS to the recipients of the active window, then
 * mails a summary of how many messages went out. Run only proceeds when a ready scheduled task
 * whose class name ends in NotifyMaintenanceWindow is found, which it marks as ran. It derives a
 * cutoff from that task's LastRun plus Frequency. Until that cutoff, it repeatedly reloads the
 * recipient list, notifies each recipient, records a status per recipient, and sleeps two minutes
 * between passes. The loaded window is held in a field that the send helpers read, so they depend
 * on Run having set it first. Email templates are cached per account for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using EllaTix;

namespace Belvador.AutomatedTasks
{
    /// <summary>
    /// Send Notifications to the customers based on the information on the maintenance window
    /// </summary>
    public class NotifyMaintenanceWindow
    {
        /// <summary>
        /// Set by Run and read by SendEmail, SendSMS, SendMonitor and addToSystemEmail; it is null
        /// until Run loads an active window.
        /// </summary>
        private MaintenanceWindow CurrentWindow = null;
        /// <summary>
        /// Per-account template cache keyed by AccountID, filled by FindTemplate. Fallback defaults
        /// are cached too, so each account is looked up once per instance.
        /// </summary>
        private Dictionary<long, EmailTemplate> _Templates = new Dictionary<long, EmailTemplate>();

        /// <summary>
        /// Main method to send notifications
        /// </summary>
        public void Run()
        {
            bool FoundOngoingTask = true;
            // Remains MinValue only when no ready task is found, and in that case Run returns
            // before the loop uses it.
            DateTime runTime = DateTime.MinValue;

            // Check for other send automated tasks jobs that ran in the last minute
            foreach (ScheduledTasks task in ScheduledTasks.LoadAll())
            {
                if (task.ClassName.EndsWith("NotifyMaintenanceWindow") && task.Ready())
                {
                    FoundOngoingTask = false;
                    task.MarkAsRan();
                    // Read after MarkAsRan; the sending loop stops one minute before this time.
                    runTime = task.LastRun.Add(task.Frequency);
                    break;
                }
            }

            if (FoundOngoingTask)
                return;

            CurrentWindow = MaintenanceWindow.LoadActive();

            // If there are no active maintenance windows quit
            if(CurrentWindow != null)
            {
                //keep track of number of messages sent
                int sendCount = 0;
                DateTime start = DateTime.UtcNow;

                // The cutoff is checked only at the top of each pass. For example, with LastRun
                // plus Frequency at 10:15, a pass starting at 10:13:30 still runs, including its
                // two-minute sleep, and can end after 10:15.
                while (DateTime.UtcNow < runTime.AddMinutes(-1))
                {
                    // Reloaded on every pass; an empty list ends the loop before the cutoff.
                    List<MaintenanceRecipient> Recipients = MaintenanceRecipient.LoadRecipients(CurrentWindow.MaintenanceWindowID);

                    // If there no more to notify, exit
                    if (Recipients.Count == 0)
                        break;

                    foreach (MaintenanceRecipient cust in Recipients)
                    {
                        // Recipients whose theme disables maintenance notices are skipped before
                        // the try, so no status update or customer record is written for them.
                        AccountTheme theme = AccountTheme.Find(cust.Account);
                        if (!theme.SendMaintenanceNotification)
                            continue;

                        try
                        {
                            if (cust.SendMaintenanceNotificationToEmail)
                            {
                                SendEmail(cust, null);
                                // Counts messages, not recipients: a recipient set for both email
                                // and phone adds 2.
                                ++sendCount;
                            }
                            if (cust.SendMaintenanceNotificationToPhone)
                            {
                                SendSMS(cust);
                                ++sendCount;
                            }

                            // A status is written only for a recipient that already has a customer
                            // record; long.MinValue marks one without a record.
                            if (cust.MaintenanceWindowCustomerID != long.MinValue)
                                MaintenanceWindowCustomer.UpdateRecord(cust.MaintenanceWindowCustomerID, eMaintenanceWindowMessageStatus.All);
                        }
                        catch (Exception ex)
                        {
                            // A failure in either channel marks the existing record Error and logs
                            // the customer ID; the other recipients are still processed.
                            if (cust.MaintenanceWindowCustomerID != long.MinValue)
                                MaintenanceWindowCustomer.UpdateRecord(cust.MaintenanceWindowCustomerID, eMaintenanceWindowMessageStatus.Error);

                            ex.Log(string.Format("NotifyMaintenanceWindow.Run CustomerID:{0}", cust.CustomerID));
                        }
                        finally
                        {
                            // Runs whether sending succeeded or failed: a recipient with a
                            // negative record ID gets a new customer record tied to this window.
                            if (cust.MaintenanceWindowCustomerID < 0)
                                new MaintenanceWindowCustomer() { MaintenanceWindowID = CurrentWindow.MaintenanceWindowID, CustomerID = cust.CustomerID }.Save();
                        }

                    }

                    // sleep 2 minutes before retry to check if any rows left
                    System.Threading.Thread.Sleep(120000);
                }
                //send a monitoring email
                if (sendCount > 0)
                    SendMonitor(DateTime.UtcNow.Subtract(start), sendCount);

            }

        }

        /// <summary>
        /// Sends a run summary to the configured NewAccountNotificationEmail address. It shows the
        /// window's DisplayDate, the message count and the elapsed seconds; a send failure is
        /// rethrown with only the inner message kept.
        /// </summary>
        private void SendMonitor(TimeSpan Duration, int messagesSent)
        {
            using (MailMessage email = new MailMessage())
            {
                email.Subject = "Maintenance Window Notification Processing";
                email.To.Add(new MailAddress(ConfigData.FindValue("NewAccountNotificationEmail")));
                email.IsBodyHtml = true;

                email.Body = string.Format("Maintenance Notifications <br/><br/>Current UTC Date: {0}  <br/><br/>DisplayDate: {1}<br/><br/>Messages Sent: {2}<br/><br/>Duration in Seconds: {3}",DateTime.UtcNow,CurrentWindow.DisplayDate,messagesSent,Duration.TotalSeconds);

                try
                {
                    BelvadorUtil.SendMail(email, (AccountTheme)null);
                }
                catch (Exception ex)
                {
                    throw new Exception("NotifyMaintenanceWindow.SendEmail Error sending email " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the cached template for the account, or loads the best Generic template and
        /// falls back to a plain default. The result is stored either way, so a later call for that
        /// account returns the same object.
        /// </summary>
        private EmailTemplate FindTemplate(Account account)
        {
            if (_Templates.ContainsKey(account.AccountID))
                return _Templates[account.AccountID];

            EmailTemplate template = EmailTemplate.LoadBest(account, eEmailTemplateFlag.Generic);
            if (template == null)
            {
                template = new EmailTemplate();
                template.Subject = "Scheduled Maintenance";
                template.Template = "<p>{Content}</p><p>Regards,<br />Sensor Monitoring Team</p>";
            }
            _Templates.Add(account.AccountID, template);

            return template;
        }


        /// <summary>
        /// Builds the email body from the window's EmailBody, appends an optional reason, and
        /// merges it into the account's template. The reason is how SendSMS tells the recipient why
        /// an SMS was replaced by an email.
        /// </summary>
        public void SendEmail(MaintenanceRecipient cust, string reason)
        {
            EmailTemplate template = FindTemplate(cust.Account);
            if (template == null)
                return;

            AccountTheme theme = AccountTheme.Find(cust.Account);
            string emailBody = CurrentWindow.EmailBody;
            // Any link for the recipient's theme with a non-blank override replaces the body; when
            // several such links match, the last one in the list wins.
            foreach (AccountThemeMaintenanceLink link in CurrentWindow.AcctThemeLink)
            {
                if (link.AccountThemeID == theme.AccountThemeID)
                {
                    if (!string.IsNullOrWhiteSpace(link.OverriddenEmail))
                        emailBody = link.OverriddenEmail;
                }
            }

            // For example, the reason "Insufficient credits to send SMS" is added after a <br/> at
            // the end of the body.
            if (!String.IsNullOrEmpty(reason))
                emailBody += "<br/>" + reason;

            using (MailMessage email = new MailMessage())
            {
                email.Subject = template.Subject;
                email.To.SafeAdd(cust.NotificationEmail, cust.FirstName + " " + cust.LastName);
                email.IsBodyHtml = true;

                // MailMerge is given both the body and the recipient's address.
                email.Body = template.MailMerge(emailBody, cust.NotificationEmail);

                try
                {
                    BelvadorUtil.SendMail(email, cust.Account);
                }
                catch (Exception ex)
                {
                    // Wraps the error with only its message, and Run's catch then marks the
                    // recipient Error.
                    throw new Exception("NotifyMaintenanceWindow.SendEmail Error sending email " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds an email to the SystemEmail list table for processing by SendSystemEmail
        /// </summary>
        /// <param name="cust"></param>
        /// <param name="window"></param>
        public void addToSystemEmail(MaintenanceRecipient cust, MaintenanceWindow window)
        {
            // The content row is saved before the email row so that its generated
            // SystemEmailContentID can be set on the email. Any failure is logged and not thrown.
            try
            {
                SystemEmail email = new SystemEmail();
                SystemEmailContent emailContent = new SystemEmailContent();
                emailContent.ModifiedDate = DateTime.UtcNow;
                emailContent.Subject = window.Description;
                // The body comes from CurrentWindow, not from the window parameter, so Run must
                // have loaded a window first.
                emailContent.Body = CurrentWindow.EmailBody;
                emailContent.TemplateFlag = "Generic";
                emailContent.Save();
                email.CustomerID = cust.CustomerID;
                email.ToAddress = cust.NotificationEmail;
                email.CreateDate = DateTime.UtcNow;
                email.Status = "New";
                email.DoRetry = true;
                email.RetryCount = 0;
                email.SystemEmailContentID = emailContent.SystemEmailContentID;
                email.Save();

            }
            catch (Exception ex)
            {
                ex.Log("NotifyMaintenanceWindow.addToSystemEmail Failed");
            }
        }

        /// <summary>
        /// Sends the SMS either directly through Twilio, paid with notification credits, or as a
        /// short email to a carrier gateway address. Every failure path falls back to SendEmail
        /// with a reason. The outer catch also turns exceptions from the gateway send into a
        /// fallback email.
        /// </summary>
        private void SendSMS(MaintenanceRecipient cust)
        {
            try
            {
                AccountTheme theme = AccountTheme.Find(cust.Account);
                // The same theme-override rule as in SendEmail, using OverriddenSMS.
                string message = CurrentWindow.SMSDescription;
                foreach (AccountThemeMaintenanceLink link in CurrentWindow.AcctThemeLink)
                {
                    if (link.AccountThemeID == theme.AccountThemeID)
                    {
                        if (!string.IsNullOrWhiteSpace(link.OverriddenSMS))
                            message = link.OverriddenSMS;
                    }
                }

                // Run calls this only when the phone flag is set, so the else branch below is
                // reached when the phone is empty.
                if (!string.IsNullOrEmpty(cust.NotificationPhone) && cust.SendMaintenanceNotificationToPhone)
                {
                    // The direct route needs both the recipient's DirectSMS flag and a configured
                    // TwilioAccountSid; otherwise the carrier-gateway route is used.
                    if (cust.DirectSMS && !String.IsNullOrEmpty(ConfigData.AppSettings("TwilioAccountSid")))
                    {

                        CreditSetting setting = CreditSetting.LoadByAccountID(cust.AccountID);
                        Country country = Country.LoadBestByPhone(cust.NotificationPhone);
                        // The cost comes from the country matched by the phone number; if no
                        // country matches, the cost is 10.
                        int cost = country != null ? country.SMSCost : 10;

                        // The SMS goes out only if the charge succeeds; otherwise the recipient
                        // gets an email explaining that credits ran short.
                        if (NotificationCredit.Charge(cust.AccountID, cost))
                        {
                            string fromNumber = BelvadorUtil.GetFromNumber(cust.Account);
                            string toNumber = cust.NotificationPhone;


                            BelvadorUtil.SendTwilioSMS(fromNumber, toNumber, message);


                            int remaining = NotificationCredit.LoadRemainingCreditsForAccount(cust.AccountID);

                            // After sending, a low-credit notice is sent when the remaining
                            // credits are below the account's threshold. It is held back if the
                            // last one was sent within the past day.
                            if (setting != null && setting.CreditCompareValue > remaining)
                            {
                                if (setting.LastEmailDate < DateTime.UtcNow.AddDays(-1))
                                    CreditSetting.SendCreditNotification(setting);
                            }
                        }
                        else
                        {
                            // Send email in lieu of text
                            SendEmail(cust, "Insufficient credits to send SMS");
                        }
                        }
                        else
                        {
                            // Restrict message to 160 chars
                            message = message.Substring(0, Math.Min(message.Length, 160));

                            // Starts from the recipient's email address; a carrier with a
                            // non-empty gateway address replaces it.
                            string to = cust.NotificationEmail;

                            SMSCarrier carrier = SMSCarrier.Load(cust.SMSCarrierID);
                            if (carrier != null)
                            {
                                string carrierTo = carrier.SMSAddress(cust.NotificationPhone);
                                if (carrierTo != string.Empty)
                                {
                                    to = carrierTo;

                                    if (carrier.AuthenticationInTemplateBody)
                                    {
                                        // add authentication to the SMS TEMPLATE (not message)
                                        EmailTemplate template = EmailTemplate.LoadBest(cust.Account, eEmailTemplateFlag.Sms);
                                        // The template is applied after the 160-character cut, so
                                        // the final body can be longer than 160. {Number} gets the
                                        // phone digits only, and CRLF becomes LF.
                                        if(template != null && template.ContainsFlag(eEmailTemplateFlag.Sms))
                                        {
                                            message = template.Template.Replace("{Content}", message).Replace("{Number}", cust.NotificationPhone.RemoveNonNumeric()).Replace("\r\n", "\n");
                                        }
                                    }
                                }
                            }

                            using (MailMessage email = new MailMessage())
                            {
                                email.Subject = "Maintenance";
                                // Unlike SendEmail, this uses MailAddress directly, so a malformed
                                // address throws here and ends in the outer fallback email.
                                email.To.Add(new MailAddress(to, cust.FirstName + " " + cust.LastName));
                                email.IsBodyHtml = false; // SMS is plain text for now
                                email.Body = message;

                                try
                                {
                                    BelvadorUtil.SendMail(email, cust.Account);
                                }
                                catch (Exception ex)
                                {
                                    // The wrapped exception is caught by the outer catch below,
                                    // which sends the fallback email.
                                    throw new Exception("NotifyMaintenanceWindow.SendTXT Error sending email " + ex.Message);
                                }
                            }
                       }
                    }
                else
                {
                    SendEmail(cust, "No notification phone to send SMS");
                }

                
            }
            catch(Exception)
            {
                // If this fallback email also throws, the exception propagates to Run, which marks
                // the recipient Error.
                SendEmail(cust, "Error sending SMS check mobile number");
            }
            
        }
    }

}

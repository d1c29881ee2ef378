/*
 * Charges reported HX usage against each account's credits and queues low-balance or
 * exhausted-credit emails, but only on a run where this task's schedule entry is ready. Run reads
 * a data set whose second table holds credit rows, which it groups by account, and whose first
 * table holds each account's consumption. Consumption is charged credit by credit in list order
 * and spills onto an overage-type credit or a newly created one. The remaining balance is then
 * compared with the account's HX credit setting, which is created with defaults when absent.
 * SendNotification queues a SystemEmail and hides the account's data when the balance is negative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EllaTix;
using Belvador.AutomatedTasks;
using System.Data;

namespace Belvador.AutomatedTasks
{
    public class HXMessageProcessor
    {
        public void Run()
        {
            DateTime start = DateTime.UtcNow;
            bool run = false;
            // The work runs only when a schedule entry for this task is ready; the entry is marked
            // as ran first.
            foreach (ScheduledTasks sch in ScheduledTasks.LoadAll())
            {
                if (sch.ClassName.EndsWith("HXMessageProcessor") && sch.Ready())
                {
                    run = true;
                    sch.MarkAsRan();
                    break;
                }
            }

            if (run)
            {
                // Nothing more happens when the returned data set is null. The code reads
                // Tables[0] and Tables[1], so both tables must be present.
                DataSet HXUsageData = Credit.LogHXUsage();

                if (HXUsageData != null)
                {
                    //key is accountID
                    Dictionary<long, List<Credit>> AvailableCreditsDic = new Dictionary<long, List<Credit>>();


                    // Each credit row is appended to its account's list in table order, and that
                    // order later decides which credit is charged first. A row that fails to load
                    // is logged and skipped, so that account's list simply lacks it.
                    foreach (DataRow row in HXUsageData.Tables[1].Rows)
                    {
                        Credit Credit = new Credit();
                        try
                        {
                            Credit.Load(row);
                            if (!AvailableCreditsDic.ContainsKey(Credit.AccountID))
                            {
                                AvailableCreditsDic.Add(Credit.AccountID, new List<Credit>());
                            }
                            AvailableCreditsDic[Credit.AccountID].Add(Credit);

                        }
                        catch (Exception ex) { ex.Log("HXMessageProcessor-AvailableCreditsDic CreditID : " + Credit.CreditID.ToString()); }

                    }

                    // This holds the ID of the credit type named "overage messages", matched
                    // without regard to case. It stays long.MinValue when no type has that name. A
                    // credit of this type absorbs any amount, whatever its balance.
                    long OverageesMessageID = long.MinValue;
                    foreach (NotificationCreditType item in NotificationCreditType.LoadAll())
                    {
                        if (item.Name.ToLower() == "overage messages")
                        {
                            OverageesMessageID = item.NotificationCreditTypeID;
                            break;
                        }
                    }
                    foreach (DataRow hxData in HXUsageData.Tables[0].Rows)
                    {
                        long accountID = hxData["AccountID"].ToLong();

                        int used = hxData["Consumed"].ToInt();
                        // An account with usage but no credit rows starts an empty list, so its usage
                        // goes onto an overage credit.
                        if (!AvailableCreditsDic.ContainsKey(accountID))
                        {
                            AvailableCreditsDic.Add(accountID, new List<Credit>());
                        }
                        // Worked example with used 25: credit A has 100 activated and 90 used, and
                        // credit B is overage-type. A has only 10 available, so A becomes 100 used
                        // and exhausted, leaving 15. B then takes the 15 and the loop stops.
                        if (used > 0)
                        {
                            foreach (var credit in AvailableCreditsDic[accountID])
                            {
                                int available = credit.ActivatedCredits - credit.UsedCredits;
                                // The first credit that can cover the whole remainder, or any
                                // overage credit, takes all of it and ends the loop.
                                if (available >= used || credit.CreditTypeID == OverageesMessageID)
                                {
                                    credit.UsedCredits += used;
                                    credit.Save();
                                    used = 0;
                                    break;
                                    
                                }
                                else
                                {
                                    // The credit is filled to its activated amount and stamped
                                    // exhausted. Only the shortfall carries on to the next credit.
                                    credit.UsedCredits += available;
                                    credit.ExhaustedDate = DateTime.UtcNow;
                                    credit.Save();
                                    used -= available;
                                }
                            }

                            // This block runs only when no credit absorbed everything. The new
                            // overage credit has 0 activated credits, so its balance is minus the
                            // leftover usage, which drives creditsRemaining negative.
                            if (used > 0)
                            {
                                Credit creditNew = new Credit();
                                creditNew.AccountID = accountID;
                                creditNew.CreditTypeID = OverageesMessageID;
                                creditNew.ActivationDate = DateTime.UtcNow;
                                creditNew.ActivatedCredits = 0;
                                creditNew.UsedCredits = used;
                                creditNew.Save();
                                used = 0;
                                // The new credit is added to the in-memory list so that the Sum
                                // below counts it.
                                AvailableCreditsDic[accountID].Add(creditNew);
                            }
                        }
                        // The balance is summed over every credit of the account, exhausted and
                        // overage ones included. Example: credits of (100 activated, 100 used) and
                        // (0 activated, 15 used) give 0 + (-15) = -15.
                        int creditsRemaining = AvailableCreditsDic[accountID].Sum(item => item.ActivatedCredits - item.UsedCredits);
                        CreditSetting creditSetting = CreditSetting.LoadByAccountID(accountID, eCreditClassification.HX);
                        // A missing HX setting is created with a threshold of 10000. Its UserId is
                        // the account's primary contact, whom SendNotification emails.
                        // LastEmailDate is set to DateTime.MinValue, so the first run that
                        // qualifies sends a notice.
                        if (creditSetting == null)
                        {
                            creditSetting = new CreditSetting();
                            creditSetting.AccountID = accountID;
                            creditSetting.UserId = Account.Load(accountID).PrimaryContactID;
                            creditSetting.CreditCompareValue = 10000;
                            creditSetting.LastEmailDate = DateTime.MinValue;
                            creditSetting.CreditClassification = eCreditClassification.HX;
                            creditSetting.Save();
                        }

                        // An email goes out only when the balance is at or below the threshold and
                        // the last one is more than a day old. Example: with a threshold of 10000,
                        // a balance of 500 and a last email 30 hours ago, the email is sent.
                        if (creditsRemaining <= creditSetting.CreditCompareValue && creditSetting.LastEmailDate.AddDays(1) < DateTime.UtcNow)
                        {
                            SendNotification(accountID, creditsRemaining, creditSetting);
                            //update settings
                            creditSetting.LastEmailDate = DateTime.UtcNow;
                            creditSetting.Save();
                        }
                    }

                   
                }
            }
        }

        /// <summary>
        /// Builds and saves an email content row and a SystemEmail addressed to the setting's
        /// customer, which queues the notice rather than sending it. A negative balance switches to
        /// the exhausted wording and sets the account's HideData flag.
        /// </summary>
        private void SendNotification(long AccountID, int CreditsRemaining, CreditSetting Setting)
        {
            Account Account = Account.Load(AccountID);
            Customer Customer = Customer.Load(Setting.UserId);
            if (Customer != null)
            {
                SystemEmailContent systemEmailContent = new SystemEmailContent();
                systemEmailContent.Subject = "Your account has Low HX Credits";
                systemEmailContent.Body = string.Format( "Your available HX credit balance is {0}.<br/>You requested to be notified when your credit balance fell below {1} HX credits."
                    + "<br/>To ensure your HX credit service is not disabled, please purchase more credits or increase the time between the sensor heartbeats."
                    + " To do this, go to the 'Credits' page in your account then the click the 'HX' Credits tab. Here you will be able to purchase HX credits."
                    + "<br><br> If your HX credits expire, the account access will be temporarily suspended until credits are purchased."
                    + " If you no longer want to use HX services, increase the time between sensor check-ins. If you have questions, please contact support."
                    , CreditsRemaining, Setting.CreditCompareValue);

                // The low-balance text is replaced only when the balance is below zero. A balance
                // of exactly 0 still gets the low-balance email.
                if (CreditsRemaining < 0)
                {
                    systemEmailContent.Subject = "Exhausted HX Credits";
                    systemEmailContent.Body = "The reason for this email is to inform you that your HX credits have been all used.<br/>"
                    + "The account access has been temporarily suspended."
                    + "To continue the HX service for your account, please purchase more credits within your monitoring portal."
                    + "To do this, go to the 'Credits' page in your account then the click the 'HX' Credits tab. Here you will be able to purchase HX credits."
                    + "Your HX service will resume shortly after your credit purchase.";
                    // The account is saved only when HideData actually changes.
                    if (!Account.HideData)
                    {
                        Account.HideData = true;
                        Account.Save();
                    }
                }
                systemEmailContent.ModifiedDate = DateTime.UtcNow;
                systemEmailContent.TemplateFlag = "Generic";
                // The content is saved before the email so that the email can carry its
                // SystemEmailContentID.
                systemEmailContent.Save();
                SystemEmail email = new SystemEmail();
                email.CustomerID = Customer.CustomerID;
                email.ToAddress = Customer.NotificationEmail;
                email.CreateDate = DateTime.UtcNow;
                // The email is queued with status "New", retry enabled and a zero retry count.
                email.Status = "New";
                email.DoRetry = true;
                email.RetryCount = 0;
                email.SystemEmailContentID = systemEmailContent.SystemEmailContentID;
                email.Save();
            }
            else
            {
                // The exception is created only so it can be logged. It is never thrown, so Run
                // carries on with the next account.
                new Exception("null customer for Rapid Heartbeat notificaiton Account: " + AccountID.ToString()).Log("HXMessageProcessor.SendNotification ");
            }
        }
    }
}

/*
 * Sends subscription emails in four passes, each over its own list of account subscriptions:
 * expiring in a month, expiring in a week, expired, and auto downgrade. Before any work it checks
 * the scheduled task list and returns unless a ready task whose class name ends in
 * NotifyAccountSubscription is found, which it marks as ran. Each pass skips accounts whose theme
 * turns notices off. It picks the account's best template for that pass's flag and falls back to a
 * built-in template when none is found. A failure for one subscription is logged and the pass goes
 * on with the next.
 */
using System.Collections.Generic;
using EllaTix;

namespace Belvador.AutomatedTasks
{
    /// <summary>
    /// Sends subscription notifications.
    /// </summary>
    public class NotifyAccountSubscription
    {
        /// <summary>
        /// Runs the account subscription notifications.
        /// </summary>
        public void Run()
        {
            // Stays true unless a ready matching task is found below; a true value makes Run
            // return without sending anything.
            bool FoundOngoingTask = true;

            //Used to determine if another Send Automated Tasks job already ran in the last minute
            foreach (ScheduledTasks task in ScheduledTasks.LoadAll())
            {
                // EndsWith lets a namespace-qualified class name match. Only the first ready match
                // is marked as ran, and the search then stops.
                if (task.ClassName.EndsWith("NotifyAccountSubscription") && task.Ready())
                {
                    FoundOngoingTask = false;
                    task.MarkAsRan();
                    break;
                }
            }

            if (FoundOngoingTask)
                return;

            List<AccountSubscription> lAccountSubscriptions;

            #region Get Accounts Subscribed last month, so we notify them that their subscription will expire in 30 days

            // First pass: the subscriptions this call returns are told their subscription expires
            // in 30 days.
            lAccountSubscriptions = AccountSubscription.LoadLastMonth();

            foreach (AccountSubscription acctSubscription in lAccountSubscriptions)
            {
                // The theme lookup sits outside the try, so an exception here is not logged per
                // account and ends Run, including the later passes.
                AccountTheme theme = AccountTheme.Find(acctSubscription.AccountID);
                // Accounts whose theme turns off subscription notices are skipped.
                if (!theme.SendSubscriptionNotification)
                {
                    continue;
                }

                // Per-subscription try: any failure in template lookup or sending is logged and
                // the loop moves on to the next subscription.
                try
                {
                    // Asks for the account's best template carrying this pass's flag; a null
                    // result selects the built-in default below.
                    EmailTemplate template = EmailTemplate.LoadBest(Account.Load(acctSubscription.AccountID), eEmailTemplateFlag.SubscriptionExpiringNextMonth);

                    if (template == null)
                    {
                        // Use default template
                        template = new EmailTemplate();
                        template.Subject = "Belvador Subscription Expiring";
                        template.Template = "<p>This notification is from Belvador</p><p>{Content}</p><p>Regards,<br />garvaBex Sensor Cloud</p>";
                    }

                    acctSubscription.SendMail(template);
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Log(ex);
                }
            }

            #endregion

            #region Get Accounts Subscribed o the week before, so we notify them that their subscription will expire in 1 week

            // Second pass: same steps as the first, with the one-week expiry flag.
            lAccountSubscriptions = AccountSubscription.LoadLastWeek();

            foreach (AccountSubscription acctSubscription in lAccountSubscriptions)
            {
                AccountTheme theme = AccountTheme.Find(acctSubscription.AccountID);

                if (!theme.SendSubscriptionNotification)
                {
                    continue;
                }

                try
                {
                    EmailTemplate template = EmailTemplate.LoadBest(Account.Load(acctSubscription.AccountID), eEmailTemplateFlag.SubscriptionExpiringNext);

                    if (template == null)
                    {
                        // Use default template
                        template = new EmailTemplate();
                        template.Subject = "Belvador Subscription Expiring";
                        template.Template = "<p>This notification is from Belvador</p><p>{Content}</p><p>Regards,<br />garvaBex Sensor Cloud</p>";
                    }

                    acctSubscription.SendMail(template);
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Log(ex);
                }
            }

            #endregion

            #region Get Accounts Subscribed yesterday, so we notify them subscription has expired

            // Third pass: same steps, with the expired flag and subject.
            lAccountSubscriptions = AccountSubscription.LoadExpired();

            foreach (AccountSubscription acctSubscription in lAccountSubscriptions)
            {
                AccountTheme theme = AccountTheme.Find(acctSubscription.AccountID);

                if (!theme.SendSubscriptionNotification)
                {
                    continue;
                }

                try
                {
                    EmailTemplate template = EmailTemplate.LoadBest(Account.Load(acctSubscription.AccountID), eEmailTemplateFlag.SubscriptionExpired);

                    if (template == null)
                    {
                        // Use default template
                        template = new EmailTemplate();
                        template.Subject = "Belvador Subscription Expired";
                        template.Template = "<p>This notification is from Belvador</p><p>{Content}</p><p>Regards,<br />garvaBex Sensor Cloud</p>";
                    }

                    acctSubscription.SendMail(template);
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Log(ex);
                }
            }

            #endregion

            #region Send Notifications for accounts that allow auto downgrade

            // Fourth pass: auto-downgrade subscriptions. Unlike the other passes, it also applies
            // a feature change before mailing.
            lAccountSubscriptions = AccountSubscription.LoadAutoDowngrade();

            foreach (AccountSubscription acctSubscription in lAccountSubscriptions)
            {
                AccountTheme theme = AccountTheme.Find(acctSubscription.AccountID);

                if (!theme.SendSubscriptionNotification)
                {
                    continue;
                }
                try
                {
                    // Uses the SubscriptionExtended flag; the fallback subject below is the same
                    // as the expired pass.
                    EmailTemplate template = EmailTemplate.LoadBest(Account.Load(acctSubscription.AccountID), eEmailTemplateFlag.SubscriptionExtended);

                    if (template == null)
                    {
                        // Use default template
                        template = new EmailTemplate();
                        template.Subject = "Belvador Subscription Expired";
                        template.Template = "<p>This notification is from Belvador</p><p>{Content}</p><p>Regards,<br />garvaBex Sensor Cloud</p>";
                    }

                    Account account = Account.Load(acctSubscription.AccountID);
                    // Applies the feature change for the account's current subscription before the
                    // mail goes out. Both steps are inside the try, so if this throws, no mail is
                    // sent for that subscription and the error is logged.
                    AccountSubscription.AccountSubscriptionFeatureChange(account, account.CurrentSubscription);

                    acctSubscription.SendMail(template);
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Log(ex);
                }
            }

            #endregion
        }
    }
}

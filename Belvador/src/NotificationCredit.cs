using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvador
{
    /// <summary>
    /// The notification (SMS) credits of an account, kept in Credit rows.
    /// </summary>
    public static partial class NotificationCredit
    {
        /// <summary>
        /// Takes cost credits from the account's credits in order; false (nothing taken) when they
        /// do not cover it.
        /// </summary>
        public static bool Charge(long accountID, int cost)
        {
            List<Credit> credits = Credit.LoadAvailable(accountID, eCreditClassification.Notification);
            if (credits.Sum(c => c.ActivatedCredits - c.UsedCredits) < cost)
                return false;
            foreach (Credit credit in credits)
            {
                if (cost <= 0)
                    break;
                int take = Math.Min(cost, credit.ActivatedCredits - credit.UsedCredits);
                credit.UsedCredits += take;
                cost -= take;
                if (credit.UsedCredits >= credit.ActivatedCredits)
                    credit.ExhaustedDate = DateTime.UtcNow;
                credit.Save();
            }
            return true;
        }

        public static int LoadRemainingCreditsForAccount(long accountID)
        {
            return Credit.LoadAvailable(accountID, eCreditClassification.Notification).Sum(c => c.ActivatedCredits - c.UsedCredits);
        }
    }
}

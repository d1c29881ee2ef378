/*
 * Adds loading every sensor that belongs to one account.
 */
using System.Collections.Generic;

namespace Belvador
{
    public partial class Sensor
    {
        public static List<Sensor> LoadByAccountID(long accountID)
        {
            return LoadByForeignKey<Sensor>("AccountID", accountID);
        }
    }
}

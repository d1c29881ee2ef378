/*
 * Declares an empty class in the AutomatedTasks.Data namespace, with no members.
 */
using System.Data.SqlClient;

using EllaTix;
using Belvador;

namespace AutomatedTasks.Data
{
    class RefrigerationProcessing
    {

    }
}

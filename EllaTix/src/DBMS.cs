/*
 * Identifies database engines, such as for choosing procedure bodies.
 */
namespace EllaTix
{
    public enum DBMS
    {
        Other = 0,
        MySql = 1,
        SqlServer = 2,
        Oracle = 3,
        SQLite = 4,
        SqlAzure = 5,
    }
}

/*
 * Class attribute holding a table name fixed at construction and a settable Skip flag; one per
 * class, not inherited.
 */
using System;

namespace EllaTix
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class DBClassAttribute : Attribute
    {
        public string TableName { get; private set; }
        public bool Skip { get; set; }
        public DBClassAttribute(string tableName)
        {
            this.TableName = tableName;
        }
    }
}

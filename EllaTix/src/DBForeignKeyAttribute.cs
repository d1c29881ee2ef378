/*
 * Property attribute naming the table and column that a property references; both values are set
 * only through the constructor, and only one is allowed per property.
 */
using System;

namespace EllaTix
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class DBForeignKeyAttribute : Attribute
    {
        public string ReferenceTableName { get; private set; }
        public string ReferenceColumnName { get; private set; }

        public DBForeignKeyAttribute(string referenceTableName, string referencePropertyName)
        {
            this.ReferenceTableName = referenceTableName;
            // The constructor argument called referencePropertyName is stored as
            // ReferenceColumnName.
            this.ReferenceColumnName = referencePropertyName;
        }
    }
}

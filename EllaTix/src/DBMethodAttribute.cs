/*
 * Class attribute carrying a ProdedureName fixed at construction and a settable ForceRecompile
 * flag; one per class, not inherited.
 */
using System;

namespace EllaTix
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class DBMethodAttribute : Attribute
    {
        public string ProdedureName { get; private set; }
        public bool ForceRecompile { get; set; }

        public DBMethodAttribute(string prodedureName)
        {
            this.ProdedureName = prodedureName;
        }
    }
}

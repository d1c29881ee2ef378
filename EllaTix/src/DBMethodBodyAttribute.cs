/*
 * Class attribute pairing a DBMS value with a body string; AllowMultiple lets one class carry
 * several, each tagged with its DBMS.
 */
using System;

namespace EllaTix
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class DBMethodBodyAttribute : Attribute
    {
        public DBMS DB { get; private set; }
        public string Body { get; private set; }


        public DBMethodBodyAttribute(DBMS db, string body)
        {
            this.DB = db;
            this.Body = body;
        }
    }
}

/*
 * SQL Server provider variant that reads its connection string from the SqlAzure entry, prefers
 * method bodies tagged SqlAzure over SqlServer ones, and reports no table-parameter support.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace EllaTix
{
    class SqlAzureDBProvider : SqlServerDBProvider
    {
        public override string ConnectionString 
        {
            get 
            {
                // Read lazily once, and assigning a value first skips the lookup; a missing entry
                // returns null, so ToString then throws.
                if (_ConnectionString == null)
                    _ConnectionString = ConfigurationManager.ConnectionStrings["SqlAzure"].ToString();
                return _ConnectionString;
            }
            set
            {
                _ConnectionString = value;
            }                                                  
        }

        override protected string FindBody(Type dBMethodType)
        {
            string Body = string.Empty;
            // When several SqlAzure bodies exist, the last one enumerated wins, and the result is
            // empty when neither DBMS has a body.
            foreach (var attr in dBMethodType.GetAttributes<DBMethodBodyAttribute>())
                if(attr.DB == DBMS.SqlAzure)
                    Body = attr.Body;
            if (string.IsNullOrEmpty(Body))
                foreach (var attr in dBMethodType.GetAttributes<DBMethodBodyAttribute>())
                    if (attr.DB == DBMS.SqlServer)
                        Body = attr.Body;
            return Body;
        }

        public override bool SupportsTableParameters
        {
            get { return false; }
        }
    }
}

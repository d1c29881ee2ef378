/*
 * Static front over an IDBProvider: every query, command-building and schema call is forwarded to
 * DefaultProvider. DefaultProvider is the per-thread provider set by UsingProvider when there is
 * one, and otherwise a shared provider built once from the DBProvider app setting. Callers thus
 * pick the database engine through configuration or by wrapping code in UsingProvider.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using System.Data.SQLite;
using MySql.Data.MySqlClient;


namespace EllaTix
{
    public static class Database
    {
        /// <summary>
        /// Shared by all threads, created on first use and then reused.
        /// </summary>
        static IDBProvider _DefaultProvider;
        /// <summary>
        /// ThreadStatic gives each thread its own copy, starting null; within this class, only
        /// UsingProvider assigns it.
        /// </summary>
        [ThreadStatic]
        static IDBProvider _ThreadProvider;
        public static IDBProvider DefaultProvider
        {
            get
            {
                // A thread override takes precedence, so code running inside UsingProvider reaches
                // that provider without it being passed along.
                if (_ThreadProvider != null)
                    return _ThreadProvider;
                // The config setting is read only on the first access; later changes to DBProvider
                // are not picked up.
                if (_DefaultProvider == null)
                   _DefaultProvider = GetProvider(ConfigurationManager.AppSettings["DBProvider"]);
                return _DefaultProvider;
            }
        }

        public static IDBProvider GetProvider(string dBProvider)
        {
            // Matching is exact and case-sensitive, so "mysql" or a null name falls to default and
            // throws.
            switch (dBProvider)
            {
                case "MySql":
                    return new MySqlDBProvider();
                case "SQLite":
                    return new SQLiteDBProvider();
                case "SqlServer":
                    return new SqlServerDBProvider();
                case "SqlAzure":
                    return new SqlAzureDBProvider();
                case "Oracle":
                    throw new NotImplementedException("OracleDBProvider has not been implemented");
                case "Other":
                    throw new NotImplementedException("OtherDBProvider has not been implemented");
                default:
                    // This message is built from the DBProvider app setting, not from the
                    // dBProvider argument.
                    throw new NotImplementedException(string.Format("{0}DBProvider has not been implemented", ConfigurationManager.AppSettings["DBProvider"]));
            }
        }


        public static void UsingProvider(string dBProvider, Action method)
        {
            // Saving the previous override lets nested calls restore the outer provider instead of
            // null.
            IDBProvider d = _ThreadProvider;
            // GetProvider runs before the try, so if it throws, the override is left unchanged.
            _ThreadProvider = GetProvider(dBProvider);
            try
            {
                method();
            }
            finally
            {
                // The restore runs even when method throws, so the override never leaks past the
                // call.
                _ThreadProvider = d;
            }
        }

        public static bool SupportsTableParameters { get { return DefaultProvider.SupportsTableParameters; } }

        /// <summary>
        /// The string overloads wrap the SQL in a command from the same provider, so the command
        /// type matches the engine that executes it.
        /// </summary>
        public static DataSet ExecuteQuery(string SQL)
        {
            return DefaultProvider.ExecuteQuery(GetDBCommand(SQL));
        }


        public static DataSet ExecuteQuery(IDbCommand cmd)
        {
            return DefaultProvider.ExecuteQuery(cmd);
        }

        /// <summary>
        /// Delegates to the IDbCommand overload, which in turn uses DefaultProvider.
        /// </summary>
        public static T ExecuteScalar<T>(string SQL)
        {
            return ExecuteScalar<T>(GetDBCommand(SQL));
        }

        public static T ExecuteScalar<T>(IDbCommand cmd)
        {
            return DefaultProvider.ExecuteScalar<T>(cmd);
        }

        public static void ExecuteNonQuery(string SQL)
        {
            DefaultProvider.ExecuteNonQuery(GetDBCommand(SQL));
        }

        public static void ExecuteNonQuery(IDbCommand cmd)
        {
            DefaultProvider.ExecuteNonQuery(cmd);
        }

        public static IDbCommand GetDBCommand()
        {
            return DefaultProvider.GetDBCommand();
        }

        public static IDbCommand GetDBCommand(string sql)
        {
            return DefaultProvider.GetDBCommand(sql);
        }

        public static IDbDataParameter GetParameter(string ParameterName, object ParameterValue)
        {
            return DefaultProvider.GetParameter(ParameterName, ParameterValue);
        }

        /// <summary>
        /// Value conversion to and from database form depends entirely on the current provider.
        /// </summary>
        public static object ToDBValue(object obj, DBPropAttribute dbProp)
        {
            return DefaultProvider.ToDBValue(obj, dbProp);
        }

        public static object FromDBValue(object value, Type objType)
        {
            return DefaultProvider.FromDBValue(value, objType);
        }

        /// <summary>
        /// Each Build method returns an IDbCommand from the current provider, which a caller can
        /// hand to ExecuteQuery or ExecuteNonQuery here.
        /// </summary>
        public static IDbCommand BuildSelect(BaseDBObject obj)
        {
            return DefaultProvider.BuildSelect(obj);
        }

        public static IDbCommand BuildInsert(BaseDBObject obj)
        {
            return DefaultProvider.BuildInsert(obj);
        }

        public static IDbCommand BuildUpdate(BaseDBObject obj)
        {
            return DefaultProvider.BuildUpdate(obj); 
        }

        public static IDbCommand BuildDelete(BaseDBObject obj)
        {
            return DefaultProvider.BuildDelete(obj);
        }

        public static IDbCommand BuildSelectAll(BaseDBObject obj)
        {
            return DefaultProvider.BuildSelectAll(obj);       
        }

        public static IDbCommand BuildSelectByForeignKey(BaseDBObject obj, string foreignKeyProp, object foreignKeyValue)
        {
            return DefaultProvider.BuildSelectByForeignKey(obj, foreignKeyProp, foreignKeyValue);
        }

        public static IDbCommand BuildSelectByForeignKeys(BaseDBObject obj, string[] foreignKeyProp, object[] foreignKeyValue)
        {
            return DefaultProvider.BuildSelectByForeignKeys(obj, foreignKeyProp, foreignKeyValue);
        }

        public static IDbCommand BuildProcedure(BaseDBMethod obj)
        {
            return DefaultProvider.BuildProcedure(obj);
        }

        /// <summary>
        /// CreateTable and the stored-procedure methods only return a string from the provider;
        /// nothing in this class executes it.
        /// </summary>
        public static string CreateTable(Type dBClassType)
        {
            return DefaultProvider.CreateTable(dBClassType);
        }

        public static string MissingStoredProcedure(Type dBMethodType)
        {
            return DefaultProvider.MissingStoredProcedure(dBMethodType);
        }

        public static string AlterStoredProcedure(Type dBMethodType)
        {
            return DefaultProvider.AlterStoredProcedure(dBMethodType);
        }

        public static string CreateStoredProcedure(Type dBMethodType)
        {
            return DefaultProvider.CreateStoredProcedure(dBMethodType);
        }
    }
}

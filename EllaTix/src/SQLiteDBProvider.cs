/*
 * Implements the provider contract for SQLite. It turns attributed BaseDBObject and BaseDBMethod
 * instances into parameterized SQLiteCommand objects, runs them, and converts values both ways
 * between CLR types and stored values. Each command from GetDBCommand gets its own new connection
 * built from ConnectionString, and the Execute methods open that connection and then dispose both
 * it and the command, so a command runs once. ToDBValue and FromDBValue share a convention in
 * which MinValue, an empty string or an empty Guid stand for NULL. The schema methods read
 * attribute metadata to probe tables and columns and to return CREATE or ALTER scripts as text.
 */
using System;
using System.Data;

using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Data.SQLite;

namespace EllaTix
{
    /// <summary>
    /// SQLite implementation of IDBProvider; it keeps no state other than the cached connection
    /// string.
    /// </summary>
    class SQLiteDBProvider : IDBProvider
    {
        ///<summary>Holds the SQLite connection string.</summary>
        private string _ConnectionString;
        
        public string ConnectionString
        {
            get
            {
                // The string is read and expanded once, on first access; a value assigned through
                // the setter is used as is and skips the expansion below.
                if (_ConnectionString == null)
                {
                    _ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["SQLite"].ToString();

                    #region Replace Special Folders

                    // Replaces every bracketed special-folder token with its path, so
                    // "[LocalApplicationData]" in the configured string becomes the local
                    // application data folder of the current user.
                    foreach (Environment.SpecialFolder specialFolder in Enum.GetValues(typeof(Environment.SpecialFolder)))
                    {
                        _ConnectionString = _ConnectionString.Replace(string.Format("[{0}]", Enum.GetName(typeof(Environment.SpecialFolder), specialFolder)), Environment.GetFolderPath(specialFolder));
                    }

                    #endregion Replace Special Folders
                    
                }
                return _ConnectionString;
            }
            set
            {
                _ConnectionString = value;
            }
        }
        public bool SupportsTableParameters
        {
            get
            {
                // Commands here bind one scalar parameter per value, never whole tables.
                return false;
            }
        }

        #region Queries

        /// <summary>
        /// Fills a new DataSet from the command, then disposes the command and its connection, so
        /// the caller must not reuse either afterwards.
        /// </summary>
        public DataSet ExecuteQuery(IDbCommand cmd)
        {
            DataSet ds = new DataSet();
            using (cmd.Connection)
            {
                using (cmd)
                {
                    cmd.Connection.Open();
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter((SQLiteCommand)cmd))
                    {
                        da.Fill(ds);
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// The raw scalar passes through FromDBValue, so a NULL or empty result becomes the type's
        /// sentinel, for example int.MinValue when T is int.
        /// </summary>
        public T ExecuteScalar<T>(IDbCommand cmd)
        {
            using (cmd.Connection)
            {
                using (cmd)
                {
                    cmd.Connection.Open();
                    object o = cmd.ExecuteScalar();
                    return (T)FromDBValue(o, typeof(T));
                }
            }
        }

        #endregion Queries

        #region Execute Non Queries

        /// <summary>
        /// Runs the command for its side effects only; the affected row count is discarded and the
        /// command and connection are disposed.
        /// </summary>
        public void ExecuteNonQuery(IDbCommand cmd)
        {
            using (cmd.Connection)
            {
                using (cmd)
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion Execute Non Queries

        #region Get Commands and Parameters

        public IDbCommand GetDBCommand()
        {
            // The empty text is replaced later by the Build methods, which set CommandText after
            // adding parameters.
            return GetDBCommand("");
        }
        public IDbCommand GetDBCommand(string sql)
        {
            // A fresh connection per command keeps the dispose-after-execute pattern in the
            // Execute methods from closing a shared connection.
            return new SQLiteCommand(sql, new SQLiteConnection(ConnectionString));
        }
        public IDbDataParameter GetParameter(string ParameterName, object ParameterValue)
        {
            return new SQLiteParameter(ParameterName, ParameterValue);
        }

        #endregion Get Commands and Parameters

        #region TypeConversion

        /// <summary>
        /// Maps CLR values to what is stored, turning each type's sentinel into DBNull so that
        /// FromDBValue can map it back.
        /// </summary>
        public object ToDBValue(object obj, DBPropAttribute dbProp)
        {
            if (obj == null) return DBNull.Value;
            // The switch uses the full type name, so nullable wrappers and unlisted types fall
            // through to the default branch.
            switch (obj.GetType().ToString())
            {
                case "System.String":
                    if (obj.ToStringSafe() == String.Empty) return DBNull.Value;
                    // Strings longer than a positive MaxLength are cut, for example "abcdefgh"
                    // with MaxLength 5 is stored as "abcde".
                    if (dbProp != null && dbProp.MaxLength > 0 && ((string)obj).Length > dbProp.MaxLength) return ((string)obj).Substring(0, dbProp.MaxLength);
                    break;
                case "System.Int32":
                    if (obj.ToInt() == int.MinValue) return DBNull.Value;
                    break;
                case "System.Int64":
                    if (obj.ToLong() == long.MinValue) return DBNull.Value;
                    break;
                case "System.Double":
                    if (obj.ToDouble() == double.MinValue) return DBNull.Value;
                    break;
                case "System.Decimal":
                    if (obj.ToDecimal() == decimal.MinValue) return DBNull.Value;
                    break;

                case "System.DateTime":
                    if (obj.ToDateTime() == DateTime.MinValue) return DBNull.Value;
                    // Dates are stored as text with whole seconds, so 2020-03-04 05:06:07.890 is
                    // written as "2020-03-04 05:06:07" and the fraction is lost.
                    return obj.ToDateTime().ToString("yyyy-MM-dd HH:mm:ss");

                case "System.TimeSpan":
                    // Automatically Nulls
                    if ((obj as TimeSpan?) == TimeSpan.MinValue || obj == null) return DBNull.Value;
                    // A TimeSpan is stored as an offset from 1900-01-01, so 2 hours 30 minutes
                    // becomes 1900-01-01 02:30:00; FromDBValue subtracts the same base.
                    return new DateTime(1900, 1, 1).Add((TimeSpan)obj);

                case "System.Boolean":
                    // Automatically converts to 1 and 0
                    return Convert.ToInt32((bool)obj);

                case "System.Guid":
                    if ((obj as Guid?) == Guid.Empty) return DBNull.Value;
                    // Non-empty Guids are stored as their string form, matching how the key
                    // builders pass Guid primary keys.
                    return obj.ToStringSafe();
                default:
                    if (obj.GetType().IsEnum)
                    {
                        // Enums are stored as their integer value.
                        return Convert.ToInt32(obj);
                    }
                    break;
            }
            return obj;
        }
        /// <summary>
        /// Converts a stored value to the requested CLR type through the ToX helpers; NULL becomes
        /// a sentinel for listed types and null for all others.
        /// </summary>
        public object FromDBValue(object value, Type objType)
        {
            if (value == null || value == DBNull.Value)
            {
                // Each NULL maps to its type's sentinel so that a round trip with ToDBValue is
                // stable.
                switch (objType.ToString())
                {

                    case "System.String":
                        return string.Empty;
                    case "System.Int32":
                        return int.MinValue;
                    case "System.UInt32":
                        return uint.MinValue;
                    case "System.Int64":
                        return long.MinValue;
                    case "System.UInt64":
                        return ulong.MinValue;
                    case "System.Decimal":
                        return decimal.MinValue;
                    case "System.Double":
                        return double.MinValue;
                    case "System.DateTime":
                        return DateTime.MinValue;
                    case "System.TimeSpan":
                        return TimeSpan.MinValue;
                    case "System.Boolean":
                        return false;
                    case "System.Guid":
                        return Guid.Empty;
                }
                // Nulls to default Database Value
                return null;
            }

            switch (objType.ToString())
            {
                case "System.String":
                    return value.ToStringSafe();
                case "System.UInt32":
                    return value.ToUInt();
                case "System.Int32":
                    return value.ToInt();
                case "System.UInt64":
                    return value.ToUInt64();
                case "System.Int64":
                    return value.ToLong();
                case "System.Decimal":
                    return value.ToDecimal();
                case "System.Double":
                    return value.ToDouble();
                case "System.DateTime":
                    return value.ToDateTime();
                case "System.TimeSpan":
                    // Reverses the 1900-01-01 base used by ToDBValue, so a stored 1900-01-01
                    // 02:30:00 yields 02:30:00; a value at or below DateTime.MinValue becomes the
                    // sentinel.
                    if (value.ToDateTime() > DateTime.MinValue) return value.ToDateTime().Subtract(new DateTime(1900, 1, 1));
                    return TimeSpan.MinValue;
                case "System.Boolean":
                    return value.ToBool();
                case "System.SByte":
                    return Convert.ToSByte(value);
                case "System.Guid":
                    return value.ToGuid();
                default:
                    if (objType.IsEnum)
                    {
                        // Returns the int itself, not a value of the enum type; the caller
                        // performs the enum conversion.
                        return value.ToInt();
                    }
                    break;
            }
            // Types not listed, such as byte arrays, are returned as read.
            return value;
        }
        public T FromDBValue<T>(object value)
        {
            // Typed wrapper over the method above; the cast requires the returned object to match
            // T.
            return (T)FromDBValue(value, typeof(T));
        }

        #endregion TypeConversion

        #region Command Building

        /// <summary>
        /// Selects one row by primary key; the parameter is named after the key column and is added
        /// only for the Long and Guid key kinds.
        /// </summary>
        public IDbCommand BuildSelect(BaseDBObject obj)
        {
            SQLiteCommand cmd = (SQLiteCommand)GetDBCommand();
            string sql = String.Format("SELECT * FROM {0} WHERE {1} = @{1}", obj.TableName, obj.PrimaryKeyName);

            if (obj.PrimaryKeyType == BaseDBObject.ePKType.Long) cmd.Parameters.Add(GetParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyValue));
            // Guid keys are bound as strings to match the text form ToDBValue writes.
            if (obj.PrimaryKeyType == BaseDBObject.ePKType.Guid) cmd.Parameters.Add(GetParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyGuidValue.ToString()));

            cmd.CommandText = sql;
            return cmd;
        }
        public IDbCommand BuildUpdate(BaseDBObject obj)
        {
            // Builds an UPDATE of every attributed non-key column marked AutoUpdate, keyed on the
            // primary key.
            SQLiteCommand cmd = (SQLiteCommand)GetDBCommand();
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("UPDATE {0} SET ", obj.TableName);


            foreach (PropertyInfo prop in obj.GetType().GetProperties())
            {
                DBPropAttribute dbProp = null;
                var attribute = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
                if (attribute != null && attribute.Length > 0) dbProp = attribute[0] as DBPropAttribute;
                if (dbProp != null && !dbProp.IsPrimaryKey && !dbProp.IsGuidPrimaryKey && dbProp.AutoUpdate)
                {
                    sql.AppendFormat("{0} = @{0}, ", dbProp.ColumnName);
                    cmd.Parameters.Add(GetParameter("@" + dbProp.ColumnName, ToDBValue(prop.GetValue(obj, null), dbProp)));
                }
            }

            // Removes only the trailing comma and keeps the space, so "UPDATE T SET A = @A, B =
            // @B, " becomes "UPDATE T SET A = @A, B = @B " before WHERE is appended.
            sql.Remove(sql.Length - 2, 1);

            sql.AppendFormat("WHERE {0} = @{0}", obj.PrimaryKeyName);

            if (obj.PrimaryKeyType == BaseDBObject.ePKType.Long) cmd.Parameters.Add(GetParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyValue));
            if (obj.PrimaryKeyType == BaseDBObject.ePKType.Guid) cmd.Parameters.Add(GetParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyGuidValue.ToString()));

            cmd.CommandText = sql.ToString();
            return cmd;


        }
        public IDbCommand BuildInsert(BaseDBObject obj)
        {
            // Builds an INSERT of every attributed column except an integer primary key, which is
            // left for SQLite to assign; a Guid key column is included.
            SQLiteCommand cmd = (SQLiteCommand)GetDBCommand();

            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("INSERT INTO {0} (", obj.TableName);

            StringBuilder sqlParam = new StringBuilder("VALUES(");
            foreach (PropertyInfo prop in obj.GetType().GetProperties())
            {
                DBPropAttribute dbProp = null;
                var attribute = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
                if (attribute != null && attribute.Length > 0) dbProp = attribute[0] as DBPropAttribute;
                if (dbProp != null && !dbProp.IsPrimaryKey)
                {
                    sql.AppendFormat("{0}, ", dbProp.ColumnName);
                    sqlParam.AppendFormat("@{0}, ", dbProp.ColumnName);
                    cmd.Parameters.Add(GetParameter("@" + dbProp.ColumnName, ToDBValue(prop.GetValue(obj, null), dbProp)));
                }
            }
            // Both builders end with ", ", so cutting two characters from each yields, for columns
            // A and B, "INSERT INTO T (A, B) VALUES(@A, @B); select last_insert_rowid();".
            sql.Remove(sql.Length - 2, 2);
            sqlParam.Remove(sqlParam.Length - 2, 2);
            // The trailing select returns the new row id, so running this command through
            // ExecuteScalar gives the generated key.
            sql.AppendFormat(") {0}); select last_insert_rowid();", sqlParam.ToString());
            cmd.CommandText = sql.ToString();
            return cmd;
        }
        public IDbCommand BuildDelete(BaseDBObject obj)
        {
            SQLiteCommand cmd = (SQLiteCommand)GetDBCommand();

            // Deletes the single row whose primary key matches, bound the same way as in
            // BuildSelect.
            string sql = String.Format("DELETE FROM {0} WHERE {1} = @{1}", obj.TableName, obj.PrimaryKeyName);
            if (obj.PrimaryKeyType == BaseDBObject.ePKType.Long) cmd.Parameters.Add(GetParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyValue));
            if (obj.PrimaryKeyType == BaseDBObject.ePKType.Guid) cmd.Parameters.Add(GetParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyGuidValue.ToString()));

            cmd.CommandText = sql;
            return cmd;

        }
        public IDbCommand BuildSelectAll(BaseDBObject obj)
        {
            // Returns every row of the table with no parameters.
            return GetDBCommand(String.Format("SELECT * FROM {0};", obj.TableName));

        }
        public IDbCommand BuildSelectByForeignKey(BaseDBObject obj, string foreignKeyProp, object foreignKeyValue)
        {
            // The column name is placed in the SQL text and only the value is bound, converted
            // through ToDBValue without column metadata.
            IDbCommand cmd = GetDBCommand(string.Format("SELECT * FROM {0} WHERE {1} = @fkValue;", obj.TableName, foreignKeyProp));
            cmd.Parameters.Add(GetParameter("@fkValue", ToDBValue(foreignKeyValue, null)));
            return cmd;
        }
        /// <summary>
        /// Pairs names and values by index, so foreignKeyValue must have at least as many items as
        /// foreignKeyProp.
        /// </summary>
        public IDbCommand BuildSelectByForeignKeys(BaseDBObject obj, string[] foreignKeyProp, object[] foreignKeyValue)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT * FROM {0}", obj.TableName);
            for (int i = 0; i < foreignKeyProp.Length; i++)
            {
                // For names A and B this yields "SELECT * FROM T WHERE A = @fk0 AND B = @fk1;"; an
                // empty array gives an unfiltered select.
                sql.AppendFormat(" {0} {1} = @fk{2}", i == 0 ? "WHERE" : "AND", foreignKeyProp[i], i);
            }
            sql.Append(";");
            IDbCommand cmd = GetDBCommand(sql.ToString());
            for (int i = 0; i < foreignKeyProp.Length; i++)
            {
                cmd.Parameters.Add(GetParameter("@fk" + i, ToDBValue(foreignKeyValue[i], null)));
            }
            return cmd;
        }
        public IDbCommand BuildProcedure(BaseDBMethod obj)
        {
            // SQLite has no stored procedures, so the SQLite body text of the method object is run
            // directly as the command.
            string proc = obj.StoredProcedureBody(DBMS.SQLite);
            IDbCommand cmd = GetDBCommand(proc);
            foreach (PropertyInfo prop in obj.GetType().GetProperties())
            {
                DBMethodParamAttribute dbProp = null;
                var attribute = prop.GetCustomAttributes(typeof(DBMethodParamAttribute), true);
                if (attribute != null && attribute.Length > 0) dbProp = attribute[0] as DBMethodParamAttribute;
                if (dbProp != null)
                {
                    // Each property carrying DBMethodParamAttribute becomes "@" plus its
                    // ParameterName, and the body must use those names.
                    cmd.Parameters.Add(GetParameter("@" + dbProp.ParameterName, ToDBValue(prop.GetValue(obj, null), null)));
                }
            }
            return cmd;
        }
        #endregion Command Building

        #region Procdedures

        /// <summary>
        /// Probes the table with a zero-row query; any exception, not only a missing table, is
        /// reported as false.
        /// </summary>
        public bool TableExists(Type dBClassType)
        {
            DBClassAttribute dBClass = dBClassType.GetAttribute<DBClassAttribute>();
            if (dBClass == null) throw new MissingDataBaseAttribute("No Table Name Defined", this);

            string sql = string.Format("Select * from {0} limit 0", dBClass.TableName);

            try
            {
                ExecuteQuery(GetDBCommand(sql));
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns a CREATE TABLE script as text without running it; a class marked Skip returns a
        /// skip notice instead.
        /// </summary>
        public string CreateTable(Type dBClassType)
        {
            DBClassAttribute dBClass = dBClassType.GetAttribute<DBClassAttribute>();
            if (dBClass == null) throw new MissingDataBaseAttribute("No Table Name Defined", this);

            if (dBClass.Skip) return string.Format("{0} Skipped \r\n", dBClass.TableName);

            StringBuilder sql = new StringBuilder();

            foreach (PropertyInfo prop in dBClassType.GetProperties())
            {
                DBPropAttribute dbProp = null;
                var attribute = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
                if (attribute != null && attribute.Length > 0) dbProp = attribute[0] as DBPropAttribute;
                if (dbProp != null)
                {
                    // Each column line has the form "\t[Name] TYPE NULL DEFAULT value PRIMARY
                    // KEY,\r\n"; defaults pass through ToDBValue, so a true default is written as
                    // 1.
                    sql.AppendFormat("\t[{0}] {1} {2}{3}{4},\r\n", dbProp.ColumnName, DBTypeName(prop),
                                                             dbProp.AllowNull ? "NULL" : "NOT NULL",// AutoIncrement not possible
                                                             dbProp.DefaultValue != null ? " DEFAULT " + ToDBValue(dbProp.DefaultValue, dbProp) : "",
                                                             (dbProp.IsPrimaryKey || dbProp.IsGuidPrimaryKey) ? " PRIMARY KEY" : ""
                    );
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("CREATE TABLE [{0}] (\r\n", dBClass.TableName);
            sb.Append(sql);
            // Cuts the last line's ",\r\n" so the closing parenthesis follows the final column
            // definition.
            sb.Remove(sb.Length - 3, 3);
            sb.Append("\r\n);");
            return sb.ToString();
        }
        /// <summary>
        /// Maps a property type to a SQLite column type; unlisted types give an empty string, so
        /// that column is declared without a type.
        /// </summary>
        string DBTypeName(PropertyInfo prop)
        {
            switch (prop.PropertyType.ToString())
            {
                case "System.String":
                    return "TEXT";

                case "System.Int32":
                case "System.Int64":
                    return "INTEGER";

                case "System.Double":
                case "System.Decimal":
                    return "NUMERIC";

                case "System.TimeSpan":
                case "System.DateTime":
                    return "datetime";

                case "System.Boolean":
                    return "boolean";

                case "System.Byte[]":
                case "System.Object":
                    return "BLOB";
                default:
                    if (prop.PropertyType.IsEnum) return "INTEGER";
                    break;
            }
            return "";
        }
        /// <summary>
        /// Always false, since SQLite has no stored procedures to look up.
        /// </summary>
        public bool ProcExists(Type dBMethodType)
        {
            return false;
        }
        public string MissingStoredProcedure(Type dBMethodType)
        {
            return "";
        }
        public string AlterStoredProcedure(Type dBMethodType)
        {
            // Both paths produce the same informational text, because nothing is created in the
            // database.
            return CreateStoredProcedure(dBMethodType);
        }
        /// <summary>
        /// Returns only a SQL comment naming the procedure; when several SQLite bodies are declared
        /// the last one found is used for the check.
        /// </summary>
        public string CreateStoredProcedure(Type dBMethodType)
        {
            DBMethodAttribute dBMethod = dBMethodType.GetAttribute<DBMethodAttribute>();
            if (dBMethod == null) return "";
            string sql = string.Empty;
            foreach (var body in dBMethodType.GetAttributes<DBMethodBodyAttribute>())
            {
                if (body.DB == DBMS.SQLite) sql = body.Body;

            }
            if (string.IsNullOrEmpty(sql)) return String.Format("-- No Body Found for {0} --", dBMethod.ProdedureName);
            return string.Format("-- Defined in Code {0} --", dBMethod.ProdedureName);
        }
        /// <summary>
        /// Returns a script adding each non-key attributed column that ColumnExists cannot query;
        /// it returns an empty string when nothing is missing.
        /// </summary>
        public string AlterTable(Type dBClassType)
        {
            DBClassAttribute dBClass = dBClassType.GetAttribute<DBClassAttribute>();
            if (dBClass == null) throw new MissingDataBaseAttribute("No Table Name Defined", this);

            if (dBClass.Skip) return string.Format("{0} Skipped \r\n", dBClass.TableName);

            StringBuilder sql = new StringBuilder();

            foreach (PropertyInfo prop in dBClassType.GetProperties())
            {
                DBPropAttribute dbProp = null;
                var attribute = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
                if (attribute != null && attribute.Length > 0) dbProp = attribute[0] as DBPropAttribute;
                if (dbProp != null)
                {
                    if (!dbProp.IsPrimaryKey && !dbProp.IsGuidPrimaryKey)
                    {
                        if (ColumnExists(dBClassType, dbProp)) continue;

                        // Alter
                        sql.AppendFormat("ALTER TABLE [{0}] ADD\r\n", dBClass.TableName);
                        sql.AppendFormat("\t[{0}] {1} {2}{3}{4}\r\n", dbProp.ColumnName, DBTypeName(prop),
                                                                 (dbProp.AllowNull || dbProp.DefaultValue == null) ? "NULL" : "NOT NULL",// AutoIncrement not possible
                                                                 dbProp.DefaultValue != null ? " DEFAULT " + ToDBValue(dbProp.DefaultValue, dbProp) : "",
                                                                 (dbProp.IsPrimaryKey || dbProp.IsGuidPrimaryKey) ? " Primary Key" : ""

                        );
                        // Each ALTER statement is followed by a GO separator line, so the consumer
                        // of this script must split it on those lines.
                        sql.AppendLine("GO\r\n");
                    }
                }
            }

            if (sql.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(sql);
                while ((sb[sb.Length - 1] == '\r' || sb[sb.Length - 1] == '\n' || sb[sb.Length - 1] == ' ' || sb[sb.Length - 1] == ',') || sb[sb.Length - 1] == '\t') sb.Remove(sb.Length - 1, 1);
                return sb.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Checks a column by selecting it with a zero-row query; any failure, including a missing
        /// table, counts as absent.
        /// </summary>
        private bool ColumnExists(Type dBClassType, DBPropAttribute DBProp)
        {
            DBClassAttribute dBClass = dBClassType.GetAttribute<DBClassAttribute>();
            if (dBClass == null) throw new MissingDataBaseAttribute("No Table Name Defined", this);

            // The column name is lowercased, which still matches because SQLite compares column
            // names without regard to case.
            string sql = string.Format("Select {1} from {0} limit 0", dBClass.TableName, DBProp.ColumnName.ToLower());

            try
            {
                ExecuteQuery(GetDBCommand(sql));
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion Procdedures
    }
}

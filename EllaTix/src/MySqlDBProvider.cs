/*
 * Maps attribute-tagged objects onto MySQL. It builds parameterized SELECT, INSERT, UPDATE, DELETE
 * and CALL commands by reflecting over properties marked with DBPropAttribute or
 * DBMethodParamAttribute, runs them, and converts values in both directions. Every builder gets
 * its command from GetDBCommand, which gives the command a new, unopened MySqlConnection; the
 * Execute methods open it and then dispose both command and connection, so a built command is
 * executed once. ToDBValue and FromDBValue are a pair: per-type sentinels (MinValue, empty string)
 * become NULL on the way in and come back out on the way out. The schema methods read
 * information_schema and return CREATE TABLE, ALTER TABLE and CREATE PROCEDURE scripts as text
 * rather than running them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using System.Configuration;

namespace EllaTix
{
    /// <summary>
    /// MySQL implementation of IDBProvider; placeholders and parameter names use the "?name" form
    /// throughout.
    /// </summary>
    class MySqlDBProvider : IDBProvider
    {
        /// <summary>
        /// Null until first read or until a value is assigned through the setter.
        /// </summary>
        private string _ConnectionString;
        public string ConnectionString
        {
            get
            {
                // The first read loads the "MySql" connection string from application
                // configuration and caches it. A value set earlier is non-null and so wins over
                // the configuration. If the entry is absent, the indexer yields null and ToString
                // throws.
                if (_ConnectionString == null)
                    _ConnectionString = ConfigurationManager.ConnectionStrings["MySql"].ToString();
                return _ConnectionString;
            }
            set
            {
                _ConnectionString = value;
            }
        }
        /// <summary>
        /// Reports no table-valued parameters; CreateStoredProcedure likewise refuses to script a
        /// parameter that declares a table type.
        /// </summary>
        public bool SupportsTableParameters { get { return false; } }

        #region Database Calls
        public System.Data.DataSet ExecuteQuery(System.Data.IDbCommand cmd)
        {
            System.Data.DataSet ds = new System.Data.DataSet();

            // Disposing the connection at the end of the block closes it even when Fill throws.
            // Afterwards neither the command nor its connection can be run again.
            using (cmd.Connection)
            using (cmd)
            {
                cmd.Connection.Open();
                // The cast needs a MySqlCommand, which GetDBCommand produces; any other IDbCommand
                // throws InvalidCastException here.
                using (MySqlDataAdapter da = new MySqlDataAdapter((MySqlCommand)cmd))
                    da.Fill(ds);
            }

            return ds;
        }
        public T ExecuteScalar<T>(System.Data.IDbCommand cmd)
        {
            object value;
            using (cmd.Connection)
            using (cmd)
            {
                cmd.Connection.Open();
                // Gets null when no row comes back, or DBNull for a NULL column; FromDBValue turns
                // both into the sentinel for T.
                value = cmd.ExecuteScalar();

                // For example, an INSERT from BuildInsert ends with "select @@identity", so
                // ExecuteScalar<long> yields the generated key, or long.MinValue if the result is
                // NULL.
                return (T)FromDBValue(value, typeof(T));
            }
        }
        public void ExecuteNonQuery(System.Data.IDbCommand cmd)
        {
            using (cmd.Connection)
            using (cmd)
            {
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
            }
        }
        public System.Data.IDbCommand GetDBCommand() { return GetDBCommand(""); }
        /// <summary>
        /// Each call creates its own connection from ConnectionString. Nothing here opens it; the
        /// Execute methods do that.
        /// </summary>
        public System.Data.IDbCommand GetDBCommand(string sql) { return new MySql.Data.MySqlClient.MySqlCommand(sql, new MySqlConnection(ConnectionString)); }
        public System.Data.IDbDataParameter GetParameter(string ParameterName, object ParameterValue) { return new MySqlParameter(ParameterName, ParameterValue); }
        /// <summary>
        /// Converts a property value to what is bound as a parameter, turning the sentinels that
        /// FromDBValue produces back into DBNull.
        /// </summary>
        public object ToDBValue(object obj, DBPropAttribute dbProp)
        {
            if (obj == null)
                return DBNull.Value;

            // Matches on the exact runtime type name. Enums, Guids, byte arrays and unsigned
            // integers match no case and fall through unchanged.
            switch (obj.GetType().ToString())
            {
                case "System.String":
                    // An empty string is stored as NULL, which FromDBValue turns back into
                    // string.Empty.
                    if (obj.ToStringSafe() == string.Empty)
                        return DBNull.Value;
                    // Overlong strings are cut to the column size. With MaxLength 5, "abcdefgh" is
                    // sent as "abcde". A null attribute or a MaxLength of 0 leaves the string
                    // whole.
                    if (dbProp != null && dbProp.MaxLength > 0 && ((string)obj).Length > dbProp.MaxLength)
                        return ((string)obj).Substring(0, dbProp.MaxLength);
                    break;
                // int.MinValue is the "no value" sentinel and is written as NULL; the next four
                // cases do the same for their types.
                case "System.Int32": if (obj.ToInt() == int.MinValue) return DBNull.Value; break;
                case "System.Int64": if (obj.ToLong() == long.MinValue) return DBNull.Value; break;
                case "System.Double": if (obj.ToDouble() == double.MinValue) return DBNull.Value; break;
                case "System.Decimal": if (obj.ToDecimal() == decimal.MinValue) return DBNull.Value; break;
                case "System.DateTime": if (obj.ToDateTime() == DateTime.MinValue) return DBNull.Value; break;
                // A TimeSpan is stored in a datetime column as an offset from 1900-01-01. For
                // example, 2h30m becomes 1900-01-01 02:30:00. TimeSpan.MinValue is written as
                // NULL.
                case "System.TimeSpan": if ((obj as TimeSpan?) == TimeSpan.MinValue || obj == null) return DBNull.Value; return new DateTime(1900, 1, 1).Add((TimeSpan)obj);
                // Booleans are sent as 1 or 0 to suit the tinyint(1) type that DBTypeName assigns.
                case "System.Boolean": return Convert.ToInt32(obj);
            }

            return obj;
        }
        /// <summary>
        /// For NULL the result is a sentinel per type rather than null.
        /// </summary>
        public object FromDBValue(object value, Type objType)
        {
            // Null and DBNull map to the same sentinels that ToDBValue turns back into NULL, so a
            // value survives a round trip.
            if (value == null || value == DBNull.Value)
            {
                switch (objType.ToString())
                {
                    case "System.String": return string.Empty;
                    case "System.Int32": return int.MinValue;
                    case "System.UInt32": return uint.MinValue;
                    case "System.Int64": return Int64.MinValue;
                    case "System.UInt64": return UInt64.MinValue;
                    case "System.Double": return double.MinValue;
                    case "System.Decimal": return decimal.MinValue;
                    case "System.DateTime": return DateTime.MinValue;
                    case "System.TimeSpan": return TimeSpan.MinValue;
                    case "System.Boolean": return false;
                    // Types without a sentinel, such as Guid or enums, get null.
                    default: return null;
                }
            }
            else
            {
                // Non-null values are converted with the type-specific helpers; the target type
                // decides the conversion, not the stored type.
                switch (objType.ToString())
                {
                    case "System.String": return value.ToStringSafe();
                    case "System.Int32": return value.ToInt();
                    case "System.UInt32": return value.ToUInt();
                    case "System.Int64": return value.ToLong();
                    case "System.UInt64": return value.ToUInt64();
                    case "System.Double": return value.ToDouble();
                    case "System.Decimal": return value.ToDecimal();
                    case "System.DateTime": return value.ToDateTime();
                    case "System.TimeSpan":
                        // Reverses the 1900-01-01 offset written by ToDBValue, so 1900-01-01
                        // 02:30:00 gives 02:30:00. A value that is not after DateTime.MinValue
                        // gives the TimeSpan.MinValue sentinel.
                        if (value.ToDateTime() > DateTime.MinValue)
                            return value.ToDateTime().Subtract(new DateTime(1900, 1, 1));
                        else
                            return TimeSpan.MinValue;
                    case "System.Boolean": return value.ToBool();
                    case "System.SByte": return Convert.ToSByte(value);
                    default:
                        // Unlisted types come back as read from the reader, so the caller's cast
                        // must match the type the provider returned.
                        return value;
                }
            }
        }
        public T FromDBValue<T>(object value)
        {
            return (T)FromDBValue(value, typeof(T));
        }
        #endregion

        #region Building Database Statements
        public System.Data.IDbCommand BuildSelect(BaseDBObject obj)
        {
            System.Data.IDbCommand cmd = GetDBCommand();
            // Table and key names are formatted into the SQL text, and only the key value is a
            // parameter. Table Ticket with key TicketId gives "SELECT * FROM Ticket WHERE TicketId
            // = ?TicketId".
            string sql = String.Format("SELECT * FROM {0} WHERE {1} = ?{1}", obj.TableName, obj.PrimaryKeyName);
            cmd.Parameters.Add(GetParameter("?" + obj.PrimaryKeyName, PrimaryKeyParameterValue(obj)));

            cmd.CommandText = sql;
            return cmd;
        }
        public System.Data.IDbCommand BuildUpdate(BaseDBObject obj)
        {
            System.Data.IDbCommand cmd = GetDBCommand();
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendFormat("UPDATE {0} SET ", obj.TableName);

            // Each public property is checked, and the first DBPropAttribute found on it,
            // inherited ones included, describes its column.
            foreach (var prop in obj.GetType().GetProperties())
            {
                DBPropAttribute dbProp = null;
                object[] attributes = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
                if (attributes != null && attributes.Length > 0)
                    dbProp = attributes[0] as DBPropAttribute;
                // Key columns and properties whose AutoUpdate is false are left out of the SET
                // list.
                if (dbProp != null && !dbProp.IsPrimaryKey && !dbProp.IsGuidPrimaryKey && dbProp.AutoUpdate)
                {
                    sql.AppendFormat("{0} = ?{0}, ", dbProp.ColumnName);
                    cmd.Parameters.Add(GetParameter("?" + dbProp.ColumnName, ToDBValue(prop.GetValue(obj, null), dbProp)));
                }
            }

            // Removes just the comma of the trailing ", ", keeping the space, so "a = ?a, "
            // followed by WHERE reads "a = ?a WHERE ...".
            sql.Remove(sql.Length - 2, 1);
            sql.AppendFormat("WHERE {0} = ?{0}", obj.PrimaryKeyName);

            // The key parameter is added after all SET parameters, for the WHERE clause.
            cmd.Parameters.Add(GetParameter("?" + obj.PrimaryKeyName, PrimaryKeyParameterValue(obj)));

            cmd.CommandText = sql.ToString();
            return cmd;
        }
        public System.Data.IDbCommand BuildInsert(BaseDBObject obj)
        {
            System.Data.IDbCommand cmd = GetDBCommand();
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.AppendFormat("INSERT INTO {0} (", obj.TableName);

            System.Text.StringBuilder sqlValues = new System.Text.StringBuilder("VALUES(");

            foreach (var prop in obj.GetType().GetProperties())
            {
                DBPropAttribute dbProp = null;
                object[] attributes = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
                if (attributes != null && attributes.Length > 0)
                    dbProp = attributes[0] as DBPropAttribute;
                // Only IsPrimaryKey columns are left for the database to fill with AUTO_INCREMENT.
                // Guid keys are inserted with the other columns.
                if (dbProp != null && !dbProp.IsPrimaryKey)
                {
                    sql.AppendFormat("{0}, ", dbProp.ColumnName);
                    sqlValues.AppendFormat("?{0}, ", dbProp.ColumnName);
                    cmd.Parameters.Add(GetParameter("?" + dbProp.ColumnName, ToDBValue(prop.GetValue(obj, null), dbProp)));
                }
            }

            // Drops the trailing ", " from both the column list and the placeholder list.
            sql.Remove(sql.Length - 2, 2);
            sqlValues.Remove(sqlValues.Length - 2, 2);
            // Produces, for example, "INSERT INTO t (a, b) VALUES(?a, ?b); select @@identity;".
            // The second statement returns the generated key to a scalar execution.
            sql.AppendFormat(") {0}); select @@identity;", sqlValues.ToString());

            cmd.CommandText = sql.ToString();
            return cmd;
        }
        public System.Data.IDbCommand BuildDelete(BaseDBObject obj)
        {
            System.Data.IDbCommand cmd = GetDBCommand();
            string sql = String.Format("DELETE FROM {0} WHERE {1} = ?{1}", obj.TableName, obj.PrimaryKeyName);
            cmd.Parameters.Add(GetParameter("?" + obj.PrimaryKeyName, PrimaryKeyParameterValue(obj)));

            cmd.CommandText = sql;
            return cmd;
        }
        /// <summary>
        /// Guid-keyed objects bind their Guid key; all others bind PrimaryKeyValue.
        /// </summary>
        private static object PrimaryKeyParameterValue(BaseDBObject obj)
        {
            if (obj.PrimaryKeyType == BaseDBObject.ePKType.Guid) return obj.PrimaryKeyGuidValue;
            return obj.PrimaryKeyValue;
        }
        public System.Data.IDbCommand BuildSelectAll(BaseDBObject obj)
        {
            // Has no WHERE clause and no parameters, so every row of the table is returned.
            return GetDBCommand(String.Format("SELECT * FROM {0}", obj.TableName));
        }
        public System.Data.IDbCommand BuildSelectByForeignKey(BaseDBObject obj, string foreignKeyProp, object foreignKeyValue)
        {
            System.Data.IDbCommand cmd = GetDBCommand(String.Format("SELECT * FROM {0} WHERE {1} = ?{1}", obj.TableName, foreignKeyProp));
            // Passing a null attribute means no string truncation, but the sentinels still become
            // NULL.
            cmd.Parameters.Add(GetParameter("?" + foreignKeyProp, ToDBValue(foreignKeyValue, null)));
            return cmd;
        }
        public System.Data.IDbCommand BuildSelectByForeignKeys(BaseDBObject obj, string[] foreignKeyProp, object[] foreignKeyValue)
        {
            // Throws ArgumentException on an empty name array or on arrays of different length.
            if (foreignKeyProp.Length < 1 || foreignKeyProp.Length != foreignKeyValue.Length)
                throw new ArgumentException("Invalid Array Length");

            System.Data.IDbCommand cmd = GetDBCommand();
            System.Text.StringBuilder sql = new System.Text.StringBuilder();            
            sql.AppendFormat("SELECT * FROM {0} ", obj.TableName);

            for (int i = 0; i < foreignKeyProp.Length; i++)
            {
                // The first pair opens the WHERE clause and the rest are joined with AND.
                // ["A","B"] gives "SELECT * FROM t WHERE A = ?A AND B = ?B ".
                if (i == 0)
                    sql.AppendFormat("WHERE {0} = ?{0} ", foreignKeyProp[i]);
                else
                    sql.AppendFormat("AND {0} = ?{0} ", foreignKeyProp[i]);
                cmd.Parameters.Add(GetParameter(foreignKeyProp[i], ToDBValue(foreignKeyValue[i], null)));
            }

            cmd.CommandText = sql.ToString();
            return cmd;
        }
        public System.Data.IDbCommand BuildProcedure(BaseDBMethod obj)
        {
            // The text starts as "call Name(" and gets one "?param," per tagged property.
            System.Data.IDbCommand cmd = GetDBCommand("call " + obj.ProcedureName + "(");
            // The timeout comes from the method object, so long procedures can be given more time
            // than the default.
            cmd.CommandTimeout = obj.CommandTimeout;
            foreach (var prop in obj.GetType().GetProperties())
            {
                DBMethodParamAttribute dbProp = null;
                object[] attributes = prop.GetCustomAttributes(typeof(DBMethodParamAttribute), true);
                if (attributes != null && attributes.Length > 0)
                    dbProp = attributes[0] as DBMethodParamAttribute;
                if (dbProp != null)
                {
                    cmd.Parameters.Add(GetParameter("?" + dbProp.ParameterName, ToDBValue(prop.GetValue(obj, null), null)));
                    // Properties are appended in reflection order. Parameters a and b give "call
                    // Name(?a,?b,", which is then closed below.
                    cmd.CommandText = cmd.CommandText + "?" + dbProp.ParameterName + ",";
                }
            }

            // Strips the trailing comma and closes the list; with no parameters the result is
            // "call Name()".
            cmd.CommandText = cmd.CommandText.TrimEnd(',') + ")";
            return cmd;
        }
        #endregion

        #region Schema Maintenance
        /// <summary>
        /// Returns two tables: Tables[0] holds the table's columns and Tables[1] its key
        /// constraints.
        /// </summary>
        private DataSet CurrentSchema(Type dBClassType)
        {
            DBClassAttribute dbClass = dBClassType.GetAttribute<DBClassAttribute>();
            if (dbClass == null)
                throw new MissingDataBaseAttribute("No Table Name Defined", this);

            // The second query joins key usage to TABLE_CONSTRAINTS to attach each constraint's
            // type. Both queries are limited to this table in the connection's schema.
            string sql =
                @"SELECT Column_Name, Column_Default, Is_Nullable, Data_Type, Character_Maximum_Length
                            FROM Information_Schema.COLUMNS
                            WHERE Table_Name = ?tableName
                            AND Table_Schema = ?tableSchema;

                            SELECT kcu.Constraint_Name, kcu.Column_Name, kcu.Referenced_Table_Name, kcu.Referenced_Column_Name, tc.Constraint_Type
                            FROM Information_Schema.KEY_COLUMN_USAGE kcu
                            INNER JOIN Information_Schema.TABLE_CONSTRAINTS tc ON tc.Constraint_Name = kcu.Constraint_Name
                            WHERE kcu.Table_Name = ?tableName
                            AND kcu.Table_Schema = ?tableSchema
                            AND tc.Table_Schema = ?tableSchema
                            AND tc.Table_Name = kcu.Table_Name;";

            System.Data.IDbCommand cmd = GetDBCommand(sql);
            cmd.Parameters.Add(GetParameter("?tableName", dbClass.TableName));
            // The schema name is the Database of the connection string, read from a
            // MySqlConnection that is built but never opened.
            cmd.Parameters.Add(GetParameter("?tableSchema", new MySqlConnection(ConnectionString).Database));

            return ExecuteQuery(cmd);
        }
        /// <summary>
        /// Looks up the procedure named by DBMethodAttribute in the connection's schema; Tables[0]
        /// has one row if it exists.
        /// </summary>
        protected DataSet CurrentProc(Type dBMethodType)
        {
            DBMethodAttribute dbMethod = dBMethodType.GetAttribute<DBMethodAttribute>();
            if (dbMethod == null)
                throw new MissingDataBaseAttribute("No Proc Name Defined", this);

            string sql =
@"SELECT  ROUTINE_NAME, ROUTINE_TYPE, ROUTINE_CATALOG, ROUTINE_DEFINITION, CREATED, LAST_ALTERED 
                            FROM Information_Schema.ROUTINES 
                            WHERE ROUTINE_SCHEMA = ?routineSchema 
                            AND ROUTINE_NAME = ?routineName;";

            System.Data.IDbCommand cmd = GetDBCommand(sql);
            cmd.Parameters.Add(GetParameter("?routineName", dbMethod.ProdedureName));
            cmd.Parameters.Add(GetParameter("?routineSchema", new MySqlConnection(ConnectionString).Database));

            return ExecuteQuery(cmd);
        }
        /// <summary>
        /// Verifies Table Exists
        /// </summary>
        /// <param name="dBClassType"></param>
        public bool TableExists(Type dBClassType)
        {
            // A table with at least one column row in information_schema is treated as existing.
            DataSet ds = CurrentSchema(dBClassType);
            DataRowCollection drc = ds.Tables[0].Rows;

            return drc.Count > 0;
        }
        public string CreateTable(Type dBClassType)
        {
            DBClassAttribute dbClass = dBClassType.GetAttribute<DBClassAttribute>();
            if (dbClass == null)
                throw new MissingDataBaseAttribute("No Table Name Defined", this);

            // A class marked Skip yields a short note line instead of DDL.
            if (dbClass.Skip)
                return string.Format("{0} Skipped \r\n", dbClass.TableName);

            System.Text.StringBuilder columns = new System.Text.StringBuilder();
            string primaryKey = string.Empty;
            System.Text.StringBuilder constraints = new System.Text.StringBuilder();

            // Each tagged property becomes one column definition; a DBForeignKeyAttribute on it
            // also adds a FOREIGN KEY constraint.
            foreach (var prop in dBClassType.GetProperties())
            {
                DBPropAttribute dbProp = null;
                object[] attributes = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
                if (attributes != null && attributes.Length > 0)
                    dbProp = attributes[0] as DBPropAttribute;
                if (dbProp != null)
                {
                    DBForeignKeyAttribute dbForkey = null;
                    object[] attributesFK = prop.GetCustomAttributes(typeof(DBForeignKeyAttribute), true);
                    if (attributesFK != null && attributesFK.Length > 0)
                        dbForkey = attributesFK[0] as DBForeignKeyAttribute;

                    if (dbProp.IsPrimaryKey || dbProp.IsGuidPrimaryKey)
                    {
                        // The key column is moved to the front of the list; a long key is
                        // AUTO_INCREMENT.
                        columns.Insert(0, string.Format("\t`{0}` {1} {2}{3}{4},\r\n", dbProp.ColumnName
                                                                                    , DBTypeName(prop.PropertyType, dbProp, dbForkey)
                                                                                    , dbProp.AllowNull ? "NULL" : "NOT NULL"
                                                                                    , dbProp.DefaultValue != null ? " DEFAULT " + ToDBValue(dbProp.DefaultValue, dbProp) : ""
                                                                                    , dbProp.IsPrimaryKey ? " AUTO_INCREMENT" : ""));
                        // Holds a single PRIMARY KEY line, so a later key property replaces an
                        // earlier one here.
                        primaryKey = string.Format("\r\n\tPRIMARY KEY (`{0}`),", dbProp.ColumnName);
                    }
                    else
                    {
                        columns.AppendFormat("\t`{0}` {1} {2}{3}{4},\r\n", dbProp.ColumnName
                                                                        , DBTypeName(prop.PropertyType, dbProp, dbForkey)
                                                                        , dbProp.AllowNull ? "NULL" : "NOT NULL"
                                                                        , dbProp.DefaultValue != null ? " DEFAULT " + ToDBValue(dbProp.DefaultValue, dbProp) : ""
                                                                        , dbProp.IsPrimaryKey ? " AUTO_INCREMENT" : "");
                    }
                    // Constraint names follow FK_<table>_<column>, the same pattern AlterTable
                    // proposes, so a table created here is not given a duplicate key later.
                    if (dbForkey != null)
                        constraints.AppendFormat("\r\n\tCONSTRAINT `FK_{0}_{2}` FOREIGN KEY (`{2}`) REFERENCES `{1}` (`{3}`),", dbClass.TableName, dbForkey.ReferenceTableName, dbProp.ColumnName, dbForkey.ReferenceColumnName);
                }
            }
            System.Text.StringBuilder sql = new System.Text.StringBuilder();

            sql.AppendFormat("CREATE TABLE `{0}` (\r\n", dbClass.TableName);
            sql.Append(columns);
            sql.Append(primaryKey);
            sql.Append(constraints);

            // This removes the final comma of the last constraint, of the key line, or of the last
            // column's ",\r\n", depending on what was appended last.
            sql.Length = sql.ToString().TrimEnd('\r', '\n').Length - 1;
            // The comma has already been trimmed away, so this closes the column list and ends the
            // statement.
            sql.Append("\r\n);");
            return sql.ToString();
        }

        /// <summary>
        /// Maps a CLR type and its attribute to a MySQL column type. Unmapped, non-enum types yield
        /// an empty string, which the callers put into the DDL as is.
        /// </summary>
        private string DBTypeName(Type propType, DBPropAttribute dBPropAtt, DBForeignKeyAttribute dbForKey)
        {
            switch (propType.ToString())
            {
                case "System.String":
                    // International strings get the utf8 character set; otherwise the length rules
                    // match the non-international branch.
                    if (dBPropAtt.International)
                    {
                        // MaxLength int.MaxValue gives longtext, a positive value gives
                        // varchar(n), and 0 or less gives varchar(2000).
                        if (dBPropAtt.MaxLength > 0)
                            return dBPropAtt.MaxLength == int.MaxValue ? "longtext character set utf8" : string.Format("varchar({0}) character set utf8", dBPropAtt.MaxLength);
                        else
                            return string.Format("varchar({0}) character set utf8", 2000);
                    }
                    else
                    {
                        if (dBPropAtt.MaxLength > 0)
                            return dBPropAtt.MaxLength == int.MaxValue ? "longtext" : string.Format("varchar({0})", dBPropAtt.MaxLength);
                        else
                            return string.Format("varchar({0})", 2000);
                    }
                case "System.UInt32": return "int unsigned";
                case "System.Int32": return "int";
                case "System.UInt64": return "bigint(20) unsigned";
                case "System.Int64":
                    // Keys and foreign-key columns of type Int64 are unsigned, so a foreign-key
                    // column has the same type as the unsigned key it references.
                    if (dBPropAtt.IsPrimaryKey || dbForKey != null)
                        return "bigint(20) unsigned";
                    else
                        return "bigint(20)";
                case "System.Double":
                case "System.Decimal":
                    // MaxLength is used as the scale here: MaxLength 2 gives decimal(18,2). Double
                    // is stored as decimal too.
                    if (dBPropAtt.MaxLength > 0)
                        return string.Format("decimal(18,{0})", dBPropAtt.MaxLength);
                    else
                        return "decimal(18,4)";
                case "System.DateTime": return "datetime";
                // TimeSpan uses datetime because ToDBValue stores it as a 1900-01-01 offset.
                case "System.TimeSpan": return "datetime";
                case "System.Boolean": return "tinyint(1)";
                case "System.Guid": return "char(36)";
                case "System.Byte[]":
                case "System.Object":
                    // A bounded MaxLength gives varbinary(n); 0 or int.MaxValue gives longblob.
                    if (dBPropAtt.MaxLength > 0 && dBPropAtt.MaxLength < int.MaxValue)
                        return string.Format("varbinary({0})", dBPropAtt.MaxLength);
                    else
                        return "longblob";
            }
            // Enums are checked after the switch because each enum has its own type name; they are
            // stored as int.
            if (propType.IsEnum) return "int";

            return "";
        }

        /// <summary>
        /// Verifies Procedure Exists
        /// </summary>
        /// <param name="dBMethodType"></param>
        public bool ProcExists(Type dBMethodType)
        {
            // Counts the ROUTINES rows returned by CurrentProc.
            DataSet ds = CurrentProc(dBMethodType);
            DataRowCollection drc = ds.Tables[0].Rows;

            return drc.Count > 0;
        }
        public string MissingStoredProcedure(Type dBMethodType)
        {
            return "";
        }
        public string AlterStoredProcedure(Type dBMethodType)
        {
            // The create script starts with DROP PROCEDURE IF EXISTS, so it can also be used to
            // change an existing procedure.
            return CreateStoredProcedure(dBMethodType);
        }
        public string CreateStoredProcedure(Type dBMethodType)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            DBMethodAttribute dbMethod = dBMethodType.GetAttribute<DBMethodAttribute>();
            if (dbMethod == null)
                return "";

            string body = string.Empty;
            // If several bodies target MySql, the last one enumerated is kept; with none, the
            // procedure body stays empty.
            foreach (DBMethodBodyAttribute att in dBMethodType.GetAttributes<DBMethodBodyAttribute>())
            {
                if (att.DB == DBMS.MySql) body = att.Body;
            }
            // DELIMITER is a mysql client command; switching to $$ keeps semicolons inside the
            // body from ending the CREATE statement.
            sql.AppendLine("DELIMITER $$");
            sql.AppendFormat("DROP PROCEDURE IF EXISTS `{0}`$$\r\n", dbMethod.ProdedureName);
            sql.AppendLine();
            sql.AppendFormat("CREATE PROCEDURE `{0}`( ", dbMethod.ProdedureName);

            foreach (var prop in dBMethodType.GetProperties())
            {
                DBMethodParamAttribute dbProp = null;
                object[] attributes = prop.GetCustomAttributes(typeof(DBMethodParamAttribute), true);
                if (attributes != null && attributes.Length > 0)
                    dbProp = attributes[0] as DBMethodParamAttribute;
                if (dbProp != null)
                {
                    // Parameters are declared as "param" plus the name, and their types come from
                    // DBTypeName with a fresh attribute.
                    if (string.IsNullOrEmpty(dbProp.ParameterTableType))
                        sql.AppendFormat("\r\n\tparam{0} {1},", dbProp.ParameterName, DBTypeName(dbProp.ParameterType, new DBPropAttribute(""), null));
                    else
                        return string.Format("-- {0} cannot be created with table parameters", dbMethod.ProdedureName);
                }
            }

            // Removes the comma after the last parameter; with no parameters it removes the space
            // after "( " instead.
            sql.Remove(sql.Length - 1, 1);
            sql.AppendLine("\r\n)");
            sql.AppendLine("BEGIN");
            sql.AppendLine();
            // Every "?" in the body becomes "param", so "?id" refers to the declared parameter
            // paramid. This includes question marks inside string literals.
            sql.AppendFormat("\t{0}\r\n", body.Replace("?", "param"));
            sql.AppendLine();
            sql.AppendLine("END$$");
            sql.AppendLine("DELIMITER ;");
            return sql.ToString();
        }

        /// <summary>
        /// Compares each tagged property with the live schema and emits one ALTER TABLE with ADD
        /// COLUMN, CHANGE and constraint clauses, or an empty string when nothing differs.
        /// </summary>
        public string AlterTable(Type dBClassType)
        {
            DBClassAttribute dbClass = dBClassType.GetAttribute<DBClassAttribute>();
            if (dbClass == null)
                throw new MissingDataBaseAttribute("No Table Name Defined", this);

            if (dbClass.Skip)
                return string.Format("{0} Skipped \r\n", dbClass.TableName);

            // One schema read serves the column checks through Tables[0] and the key checks
            // through Tables[1].
            DataSet ds = CurrentSchema(dBClassType);

            System.Text.StringBuilder columns = new System.Text.StringBuilder();
            System.Text.StringBuilder constraints = new System.Text.StringBuilder();

            foreach (var prop in dBClassType.GetProperties())
            {
                DBPropAttribute dbProp = null;
                object[] attributes = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
                if (attributes != null && attributes.Length > 0)
                    dbProp = attributes[0] as DBPropAttribute;
                if (dbProp != null)
                {
                    DBForeignKeyAttribute dbForkey = null;
                    object[] attributesFK = prop.GetCustomAttributes(typeof(DBForeignKeyAttribute), true);
                    if (attributesFK != null && attributesFK.Length > 0)
                        dbForkey = attributesFK[0] as DBForeignKeyAttribute;

                    // IsPrimaryKey columns are neither compared nor added; Guid key columns are.
                    if (!dbProp.IsPrimaryKey)
                    {
                        // As the code uses them, "missing" turns true when the column is found,
                        // and "differ" stays true while the column matches and turns false on any
                        // mismatch.
                        bool missing = false;
                        bool differ = true;

                        foreach (System.Data.DataRow col in ds.Tables[0].Rows)
                        {
                            if (col["Column_Name"].ToStringSafe().ToLower() == dbProp.ColumnName.ToLower())
                            {
                                missing = true;
                                string dbType = DBTypeName(prop.PropertyType, dbProp, dbForkey);
                                // The type check is a substring test: a stored Data_Type of
                                // "varchar" is found inside "varchar(50)".
                                if (!dbType.Contains(col["Data_Type"].ToStringSafe())) differ = false;
                                // When the stored length text is not empty, it must appear in
                                // brackets, so a length of 50 needs "(50)" in the proposed type.
                                if (col["Character_Maximum_Length"].ToStringSafe().Length > 0 && !dbType.Contains(string.Format("({0})", col["Character_Maximum_Length"].ToStringSafe()))) differ = false;
                                if ((col["Is_Nullable"].ToStringSafe() == "YES" && !dbProp.AllowNull) || (col["Is_Nullable"].ToStringSafe() == "NO" && dbProp.AllowNull)) differ = false;
                                // True when both sides lack a default or both have one. In the
                                // second case the texts are compared; a default on one side only
                                // counts as a mismatch.
                                if ((col["Column_Default"] == DBNull.Value || dbProp.DefaultValue != null) && (col["Column_Default"] != DBNull.Value || dbProp.DefaultValue == null))
                                {
                                    if ((col["Column_Default"] != DBNull.Value && dbProp.DefaultValue != null) && (col["Column_Default"].ToStringSafe() != ToDBValue(dbProp.DefaultValue, dbProp).ToStringSafe())) differ = false;
                                }
                                else
                                    differ = false;
                                // Stops at the first column whose name matches, ignoring case.
                                break;
                            }
                        }
                        if (missing)
                        {
                            // CHANGE keeps the column name and restates the whole definition from
                            // the attribute.
                            if (!differ)
                                columns.AppendFormat("\tCHANGE `{0}` `{0}` {1} {2}{3}{4},\r\n", dbProp.ColumnName
                                                                        , DBTypeName(prop.PropertyType, dbProp, dbForkey)
                                                                        , dbProp.AllowNull ? "NULL" : "NOT NULL"
                                                                        , dbProp.DefaultValue != null ? " DEFAULT " + ToDBValue(dbProp.DefaultValue, dbProp) : ""
                                                                        , dbProp.IsPrimaryKey ? " AUTO_INCREMENT" : "");
                        }
                        else
                            columns.AppendFormat("\tADD COLUMN `{0}` {1} {2}{3}{4},\r\n", dbProp.ColumnName
                                                                                        , DBTypeName(prop.PropertyType, dbProp, dbForkey)
                                                                                        , dbProp.AllowNull ? "NULL" : "NOT NULL"
                                                                                        , dbProp.DefaultValue != null ? " DEFAULT " + ToDBValue(dbProp.DefaultValue, dbProp) : ""
                                                                                        , dbProp.IsPrimaryKey ? " AUTO_INCREMENT" : "");
                    }
                    // Tagged foreign keys are checked for every property, including primary-key
                    // columns.
                    if (dbForkey != null)
                    {
                        string currentFK = string.Empty;
                        foreach (System.Data.DataRow col in ds.Tables[1].Rows)
                        {
                            // An existing key is matched by its local column and its referenced
                            // table and column.
                            if (col["Column_Name"].ToStringSafe().ToLower() == dbProp.ColumnName.ToLower()
                                && col["Referenced_Table_Name"].ToStringSafe().ToLower() == dbForkey.ReferenceTableName.ToLower()
                                && col["Referenced_Column_Name"].ToStringSafe().ToLower() == dbForkey.ReferenceColumnName.ToLower())
                            {
                                currentFK = col["Constraint_Name"].ToStringSafe();
                                break;
                            }
                        }

                        // The expected name uses the same FK_<table>_<column> pattern as
                        // CreateTable.
                        string proposedFK = string.Format("FK_{0}_{1}", dbClass.TableName, dbProp.ColumnName);
                        if (currentFK.ToLower() != proposedFK.ToLower())
                        {
                            // When an existing key has another name, a new one is added and the
                            // old one dropped in the same statement. With no matching key, only
                            // the ADD is emitted.
                            constraints.AppendFormat("\r\n\tADD CONSTRAINT `{0}` FOREIGN KEY (`{2}`) REFERENCES `{1}` (`{3}`),", proposedFK, dbForkey.ReferenceTableName, dbProp.ColumnName, dbForkey.ReferenceColumnName);
                            if (currentFK != string.Empty)
                                constraints.AppendFormat("\r\n\tDROP FOREIGN KEY `{0}`,", currentFK);
                        }
                    }
                }
            }
            // When no clause was collected, the empty string means the table needs no change.
            if (columns.Length + constraints.Length > 0)
            {
                System.Text.StringBuilder sql = new System.Text.StringBuilder();
                sql.AppendFormat("ALTER TABLE `{0}` \r\n", dbClass.TableName);
                sql.Append(columns);
                sql.Append(constraints);

                // Strips trailing commas, tabs, spaces and line breaks from the last clause before
                // adding the final semicolon.
                while (sql[sql.Length - 1] == '\r' || sql[sql.Length - 1] == '\n' || sql[sql.Length - 1] == ' ' || sql[sql.Length - 1] == ',' || sql[sql.Length - 1] == '\t')
                    sql.Remove(sql.Length - 1, 1);
                sql.Append(";");
                return sql.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}

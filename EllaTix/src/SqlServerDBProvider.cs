/*
 * Connects to SQL Server through System.Data.SqlClient and maps .NET values to and from database
 * values, using per-type sentinels (MinValue, Guid.Empty, empty string) to stand for NULL. The
 * Build* methods read DBPropAttribute and DBMethodParamAttribute from object properties by
 * reflection and produce parameterized commands from GetDBCommand. Those commands are then run by
 * ExecuteQuery, ExecuteScalar or ExecuteNonQuery, each of which disposes both the command and its
 * connection, so a command can run only once. The schema methods read INFORMATION_SCHEMA and
 * sys.sql_modules through the same execute path and compare the results with the attributes. From
 * that comparison they produce CREATE TABLE, ALTER TABLE and stored-procedure scripts as
 * GO-separated text, but they never run that DDL themselves.
 */
namespace EllaTix
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Linq;
	using System.Reflection;
	using System.Text;

	internal class SqlServerDBProvider
		: IDBProvider
	{
		/// <summary>
		/// On the first get, the getter reads the "SqlServer" entry from the application
		/// configuration and caches it. Assigning a value before the first get means configuration
		/// is never read.
		/// </summary>
		public virtual string ConnectionString { get { if (_ConnectionString == null) _ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["SqlServer"].ToString(); return _ConnectionString; } set { _ConnectionString = value; } }

		/// <summary>
		/// A null value means no connection string has been loaded or assigned yet.
		/// </summary>
		protected string _ConnectionString;

		/// <summary>
		/// This provider always reports table-valued parameter support; the procedure scripts below
		/// declare such parameters as READONLY.
		/// </summary>
		public virtual bool SupportsTableParameters
		{
			get { return true; }
		}

		#region public functins

		/// <summary>
		/// Fill errors are passed on to the caller, so a failed query does not return an empty
		/// DataSet. The command and its connection are
		/// disposed either way.
		/// </summary>
		public DataSet ExecuteQuery(IDbCommand cmd)
		{
			DataSet ds = new DataSet();

			using (cmd.Connection)
			using (cmd)
			{
				cmd.Connection.Open();

				using (SqlDataAdapter sda = new SqlDataAdapter((SqlCommand)cmd))
				{
					try
					{
						// Fill adds one DataTable per result set, in batch order. CurrentSchema
						// depends on this, reading Tables[0] for columns and Tables[1] for
						// constraints.
						sda.Fill(ds);
					}
					catch (Exception)
					{
						throw;
					}
				}
			}

			return ds;
		}

		/// <summary>
		/// The raw scalar goes through FromDBValue, so a NULL or missing result becomes the
		/// sentinel for T. For example, the decimal returned by SCOPE_IDENTITY after BuildInsert
		/// goes through the Int64 branch when T is long.
		/// </summary>
		public T ExecuteScalar<T>(IDbCommand cmd)
		{
			object result;

			using (cmd.Connection)
			using (cmd)
			{
				cmd.Connection.Open();
				result = cmd.ExecuteScalar();
				// Returning inside the using blocks still disposes the command and its connection,
				// but only after the conversion has finished.
				return (T)FromDBValue(result, typeof(T));
			}
		}

		/// <summary>
		/// The affected-row count from ExecuteNonQuery is discarded.
		/// </summary>
		public void ExecuteNonQuery(IDbCommand cmd)
		{
			using (cmd.Connection)
			using (cmd)
			{
				cmd.Connection.Open();
				cmd.ExecuteNonQuery();
			}
		}

		public IDbCommand GetDBCommand()
		{
			// The empty text is a placeholder; each Build* method that calls this overload sets
			// CommandText itself.
			return GetDBCommand(string.Empty);
		}

		public IDbCommand GetDBCommand(string sql)
		{
			// Each call creates a new connection that is not yet open; the Execute* methods open
			// it and then dispose it.
			return new SqlCommand(sql, new SqlConnection(this.ConnectionString));
		}

		public IDbDataParameter GetParameter(string ParameterName, object ParameterValue)
		{
			return new SqlParameter(ParameterName, ParameterValue);
		}

		/// <summary>
		/// Turns a sentinel value into DBNull so it is stored as NULL, and mirrors FromDBValue. The
		/// switch uses the runtime type's full name, so enums and unlisted types pass through
		/// unchanged. For example, int.MinValue becomes DBNull, "abcdef" with MaxLength 4 becomes
		/// "abcd", and true becomes 1.
		/// </summary>
		public object ToDBValue(object obj, DBPropAttribute dbProp)
		{
			if (obj == null)
				return DBNull.Value;

			switch (obj.GetType().ToString())
			{
				case "System.String":
					// An empty string is stored as NULL; FromDBValue turns NULL back into
					// string.Empty, so a round trip keeps the value.
					if (((string)obj).ToStringSafe() == string.Empty)
						return DBNull.Value;
					// Text is truncated only when a DBPropAttribute with a positive MaxLength is
					// supplied. Callers that pass null send the full string.
					if (dbProp != null && dbProp.MaxLength > 0 && ((string)obj).Length > dbProp.MaxLength)
						return ((string)obj).Substring(0, dbProp.MaxLength);
					break;

				case "System.Int32":
					if (((int)obj).ToInt() == int.MinValue)
						return DBNull.Value;
					break;

				case "System.Int64":
					if (((long)obj).ToLong() == long.MinValue)
						return DBNull.Value;
					break;

				case "System.Guid":
					if (((Guid)obj).ToGuid() == Guid.Empty)
						return DBNull.Value;
					break;

				case "System.Double":
					if (((double)obj).ToDouble() == double.MinValue)
						return DBNull.Value;
					break;

				case "System.Decimal":
					if (((decimal)obj).ToDecimal() == decimal.MinValue)
						return DBNull.Value;
					break;

				case "System.DateTime":
					if (((DateTime)obj).ToDateTime() == DateTime.MinValue)
						return DBNull.Value;
					break;
				case "System.TimeSpan":
					if (obj as TimeSpan? == TimeSpan.MinValue || obj == null)
						return DBNull.Value;
					// A TimeSpan is stored as an offset from 1900-01-01, matching the DATETIME
					// column type from DBTypeName. For example, 02:30 is stored as 1900-01-01
					// 02:30.
					return new DateTime(1900, 1, 1).Add((TimeSpan)obj);
				case "System.Boolean":
					// Booleans become 0 or 1. The same value is written as text into DEFAULT
					// clauses, so a default of true appears as DEFAULT 1.
					return Convert.ToInt32(obj);
			}

			return obj;
		}

		/// <summary>
		/// For null or DBNull, returns the sentinel for the target type, so int.MinValue survives a
		/// NULL round trip. Unsigned types come back as 0, and unlisted types come back as null. A
		/// non-null value is converted by the type's helper, and values of unlisted types such as
		/// byte[] are returned unchanged.
		/// </summary>
		public object FromDBValue(object value, Type objType)
		{
			if (value == null || value == DBNull.Value)
			{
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
					case "System.Guid":
						return Guid.Empty;
					case "System.Double":
						return double.MinValue;
					case "System.Decimal":
						return decimal.MinValue;
					case "System.DateTime":
						return DateTime.MinValue;
					case "System.TimeSpan":
						return TimeSpan.MinValue;
					case "System.Boolean":
						return false;
					default:
						return null;
				}
			}
			else
			{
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

					case "System.Guid":
						return value.ToGuid();

					case "System.Double":
						return value.ToDouble();

					case "System.Decimal":
						return value.ToDecimal();

					case "System.DateTime":
						return value.ToDateTime();

					case "System.TimeSpan":
						if (value.ToDateTime() > DateTime.MinValue)
							return value.ToDateTime().Subtract(new DateTime(1900, 1, 1));
						return TimeSpan.MinValue;

					case "System.Boolean":
						return value.ToBool();
					case "System.SByte":
						return Convert.ToSByte(value);
				}
			}

			return value;
		}

		/// <summary>
		/// The cast succeeds only if FromDBValue's result is a T. For reference types, a null
		/// result passes through the cast.
		/// </summary>
		public T FromDBValue<T>(Object value)
		{
			return (T)FromDBValue(value, typeof(T));
		}

		public IDbCommand BuildSelect(BaseDBObject obj)
		{
			SqlCommand cmd = (SqlCommand)GetDBCommand();
			// Table and key names are formatted into the SQL text, and only the key value is sent
			// as a parameter.
			string sql = string.Format("SELECT * FROM dbo.{0} WHERE {1} = @{1}", obj.TableName, obj.PrimaryKeyName);

			// The key value is bound only for Long and Guid key types. Any other ePKType adds no
			// parameter.
			if (obj.PrimaryKeyType == BaseDBObject.ePKType.Long)
				cmd.Parameters.Add(new SqlParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyValue));
			if (obj.PrimaryKeyType == BaseDBObject.ePKType.Guid)
				cmd.Parameters.Add(new SqlParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyGuidValue));

			cmd.CommandText = sql;

			return cmd;
		}

		/// <summary>
		/// The SET list takes every DBProp column that is not a key and has AutoUpdate set. Each
		/// value goes through ToDBValue, so sentinels become NULL and strings are truncated to
		/// MaxLength.
		/// </summary>
		public IDbCommand BuildUpdate(BaseDBObject obj)
		{
			SqlCommand cmd = (SqlCommand)GetDBCommand();
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("UPDATE dbo.{0} SET ", obj.TableName);

			PropertyInfo prop;
			DBPropAttribute dbProp;
			object[] attribs;

			PropertyInfo[] props = obj.GetType().GetProperties();

			for (int i = 0; i < props.Length; i++)
			{
				prop = props[i];

				dbProp = null;
				// Only the first DBPropAttribute on a property is used, and inherited attributes
				// are included.
				attribs = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
				if (attribs != null && attribs.Length > 0)
					dbProp = attribs[0] as DBPropAttribute;

				if (dbProp != null && !dbProp.IsPrimaryKey && !dbProp.IsGuidPrimaryKey && dbProp.AutoUpdate)
				{
					sb.AppendFormat("{0} = @{0}, ", dbProp.ColumnName);

					cmd.Parameters.Add(new SqlParameter("@" + dbProp.ColumnName, ToDBValue(prop.GetValue(obj, null), dbProp)));
				}
			}

			// This removes only the trailing comma and keeps the space. For example, "SET A = @A,
			// B = @B, " followed by the WHERE clause becomes "SET A = @A, B = @B WHERE Id = @Id".
			sb.Remove(sb.Length - 2, 1);
			sb.AppendFormat("WHERE {0} = @{0}", obj.PrimaryKeyName);

			if (obj.PrimaryKeyType == BaseDBObject.ePKType.Long)
				cmd.Parameters.Add(new SqlParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyValue));
			if (obj.PrimaryKeyType == BaseDBObject.ePKType.Guid)
				cmd.Parameters.Add(new SqlParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyGuidValue));

			cmd.CommandText = sb.ToString();

			return cmd;
		}

		/// <summary>
		/// Every DBProp column except IsPrimaryKey is inserted. Unlike BuildUpdate, this does not
		/// exclude IsGuidPrimaryKey columns, so a Guid key's value is sent with the insert.
		/// </summary>
		public IDbCommand BuildInsert(BaseDBObject obj)
		{
			SqlCommand cmd = (SqlCommand)GetDBCommand();
			StringBuilder sbFields = new StringBuilder();
			sbFields.AppendFormat("INSERT INTO dbo.{0} (", obj.TableName);

			StringBuilder sbValues = new StringBuilder("VALUES(");

			PropertyInfo prop;
			DBPropAttribute dbProp;
			object[] attribs;

			PropertyInfo[] props = obj.GetType().GetProperties();

			for (int i = 0; i < props.Length; i++)
			{
				prop = props[i];

				dbProp = null;
				attribs = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
				if (attribs != null && attribs.Length > 0)
					dbProp = attribs[0] as DBPropAttribute;

				if (dbProp != null && !dbProp.IsPrimaryKey)
				{
					sbFields.AppendFormat("{0}, ", dbProp.ColumnName);
					sbValues.AppendFormat("@{0}, ", dbProp.ColumnName);

					cmd.Parameters.Add(new SqlParameter("@" + dbProp.ColumnName, ToDBValue(prop.GetValue(obj, null), dbProp)));
				}
			}

			// Both lists lose their trailing ", " so the text closes cleanly. For example, "INSERT
			// INTO dbo.T (A, B" becomes "INSERT INTO dbo.T (A, B) VALUES(@A, @B);".
			sbFields.Remove(sbFields.Length - 2, 2);
			sbValues.Remove(sbValues.Length - 2, 2);

			sbFields.AppendFormat(") {0});", sbValues.ToString());

			// Only Long keys get SELECT SCOPE_IDENTITY appended, so ExecuteScalar returns the new
			// identity value. A Guid-keyed insert returns no result set.
			if (obj.PrimaryKeyType == BaseDBObject.ePKType.Long)
				sbFields.Append(" select Scope_Identity();");

			cmd.CommandText = sbFields.ToString();

			return cmd;
		}

		public IDbCommand BuildDelete(BaseDBObject obj)
		{
			SqlCommand cmd = (SqlCommand)GetDBCommand();
			// This uses the same key binding as BuildSelect, so only Long and Guid key types bind
			// @key.
			string sql = string.Format("DELETE FROM dbo.{0} WHERE {1} = @{1}", obj.TableName, obj.PrimaryKeyName);

			if (obj.PrimaryKeyType == BaseDBObject.ePKType.Long)
				cmd.Parameters.Add(new SqlParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyValue));
			if (obj.PrimaryKeyType == BaseDBObject.ePKType.Guid)
				cmd.Parameters.Add(new SqlParameter("@" + obj.PrimaryKeyName, obj.PrimaryKeyGuidValue));

			cmd.CommandText = sql;
			return cmd;
		}

		public IDbCommand BuildSelectAll(BaseDBObject obj)
		{
			return GetDBCommand(string.Format("SELECT * FROM dbo.{0}", obj.TableName));
		}

		public IDbCommand BuildSelectByForeignKey(BaseDBObject obj, string foreignKeyProp, object foreignKeyValue)
		{
			SqlCommand cmd = (SqlCommand)GetDBCommand(string.Format("SELECT * FROM dbo.{0} WHERE {1} = @{1}", obj.TableName, foreignKeyProp));
			// The value goes through ToDBValue without length rules. A sentinel such as Guid.Empty
			// becomes NULL, and under the default ANSI_NULLS setting, "= NULL" matches no rows.
			cmd.Parameters.Add(new SqlParameter(foreignKeyProp, ToDBValue(foreignKeyValue, null)));

			return cmd;
		}

		public IDbCommand BuildSelectByForeignKeys(BaseDBObject obj, string[] foreignKeyProp, object[] foreignKeyValue)
		{
			// The arrays must be non-empty and of equal length. For example, ["A","B"] with [1,2]
			// produces "SELECT * FROM dbo.T WHERE A = @A AND B = @B ".
			if (foreignKeyProp.Length < 1 || foreignKeyProp.Length != foreignKeyValue.Length)
				throw new ArgumentException("Invalid Array Length");

			SqlCommand cmd = (SqlCommand)GetDBCommand();
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("SELECT * FROM dbo.{0} ", obj.TableName);

			for (int i = 0; i < foreignKeyProp.Length; i++)
			{
				if (i == 0)
					sb.AppendFormat("WHERE {0} = @{0} ", foreignKeyProp[i]);
				else
					sb.AppendFormat("AND {0} = @{0} ", foreignKeyProp[i]);

				cmd.Parameters.Add(new SqlParameter(foreignKeyProp[i], ToDBValue(foreignKeyValue[i], null)));
			}

			cmd.CommandText = sb.ToString();
			return cmd;
		}

		public IDbCommand BuildProcedure(BaseDBMethod obj)
		{
			// The command text is the schema-qualified procedure name with
			// CommandType.StoredProcedure. Properties without DBMethodParamAttribute are ignored,
			// and every parameter is left as an input parameter.
			SqlCommand cmd = (SqlCommand)GetDBCommand("dbo." + obj.ProcedureName);
			cmd.CommandType = CommandType.StoredProcedure;

			PropertyInfo prop;
			DBMethodParamAttribute dbProc;
			object[] attribs;

			PropertyInfo[] props = obj.GetType().GetProperties();

			for (int i = 0; i < props.Length; i++)
			{
				prop = props[i];

				dbProc = null;
				attribs = prop.GetCustomAttributes(typeof(DBMethodParamAttribute), true);
				if (attribs != null && attribs.Length > 0)
					dbProc = attribs[0] as DBMethodParamAttribute;

				if (dbProc != null)
				{
					cmd.Parameters.Add(new SqlParameter(dbProc.ParameterName, ToDBValue(prop.GetValue(obj, null), null)));
				}
			}

			return cmd;
		}

		#endregion

		#region sql schema functions

		/// <summary>
		/// Returns two tables: the table's columns, and its key constraints with their type.
		/// Because the joins to REFERENTIAL_CONSTRAINTS are LEFT joins, the referenced table and
		/// column stay NULL for primary keys and unique keys. Rows are filtered by table name and
		/// catalog only, not by schema.
		/// </summary>
		protected DataSet CurrentSchema(Type dBClassType)
		{
			// try to find column list
			DBClassAttribute att = dBClassType.GetAttribute<DBClassAttribute>();
			if (att == null)
				throw new MissingDataBaseAttribute("No Table Name Defined", this);

			// current schema
			string sql = @"SELECT Column_Name, Column_Default, Is_Nullable, Data_Type, Character_Maximum_Length
							FROM Information_Schema.COLUMNS
							WHERE Table_Name = @TableName
							AND Table_Catalog = @TableCatalog;

							SELECT 
								 KCU1.CONSTRAINT_NAME 
							   , KCU1.COLUMN_NAME 
							   , KCU2.TABLE_NAME AS 'Referenced_Table_Name'
							   , KCU2.COLUMN_NAME AS 'Referenced_Column_Name'
								, tc.Constraint_Type
							FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE KCU1
							LEFT JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS RC
							ON KCU1.CONSTRAINT_CATALOG = RC.CONSTRAINT_CATALOG 
							   AND KCU1.CONSTRAINT_SCHEMA = RC.CONSTRAINT_SCHEMA
							   AND KCU1.CONSTRAINT_NAME = RC.CONSTRAINT_NAME
							LEFT JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE KCU2
							ON KCU2.CONSTRAINT_CATALOG = RC.UNIQUE_CONSTRAINT_CATALOG 
							   AND KCU2.CONSTRAINT_SCHEMA = RC.UNIQUE_CONSTRAINT_SCHEMA
							   AND KCU2.CONSTRAINT_NAME = RC.UNIQUE_CONSTRAINT_NAME
							   AND KCU2.ORDINAL_POSITION = KCU1.ORDINAL_POSITION
							INNER JOIN Information_Schema.TABLE_CONSTRAINTS tc 
								ON tc.Constraint_Name = KCU1.Constraint_Name
								AND tc.Table_Catalog = KCU1.Table_Catalog
								AND tc.Table_Name = kcu1.Table_Name
								AND tc.CONSTRAINT_SCHEMA = KCU1.CONSTRAINT_SCHEMA
							WHERE kcu1.Table_Name = @TableName
							AND kcu1.Table_Catalog = @TableCatalog;";

			IDbCommand cmd = GetDBCommand(sql);
			cmd.Parameters.Add(GetParameter("@TableName", ToDBValue(att.TableName, null)));
			// The catalog is the Initial Catalog parsed from the connection string; the connection
			// built here is never opened.
			cmd.Parameters.Add(GetParameter("@TableCatalog", ToDBValue((new SqlConnection(ConnectionString)).Database, null)));

			return ExecuteQuery(cmd);
		}

		protected DataSet CurrentProc(Type dBMethodType)
		{
			// try to find column list
			DBMethodAttribute att = dBMethodType.GetAttribute<DBMethodAttribute>();
			if (att == null)
				throw new MissingDataBaseAttribute("No Proc Name Defined", this);

			// current schema
			string sql = @"select m.Definition, o.name from sys.sql_modules m inner join sys.objects o on m.object_id = o.object_id
              where o.name = @ProcName";

			IDbCommand cmd = GetDBCommand(sql);
			cmd.Parameters.Add(GetParameter("@ProcName", ToDBValue(att.ProdedureName, null)));

			return ExecuteQuery(cmd);
		}

		public bool TableExists(Type dBClassType)
		{
			DataSet ds = CurrentSchema(dBClassType);

			// The table counts as existing when at least one column row was found for it.
			return ds.Tables[0].Rows.Count > 0;
		}

		public string CreateTable(Type dBClassType)
		{
			DBClassAttribute dbClass = dBClassType.GetAttribute<DBClassAttribute>();
			if (dbClass == null)
				throw new MissingDataBaseAttribute("No Table Name Defined", this);

			// A class marked Skip returns a marker line instead of DDL.
			if (dbClass.Skip)
				return string.Format("{0} Skipped \r\n", dbClass.TableName);

			StringBuilder sbFields = new StringBuilder();
			string pkField = string.Empty;
			StringBuilder sbForeignKeys = new StringBuilder();

			foreach (PropertyInfo prop in dBClassType.GetProperties())
			{
				DBPropAttribute dBPropAtt = null;
				object[] dBPropArr = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
				if (dBPropArr != null && dBPropArr.Length > 0)
					dBPropAtt = dBPropArr[0] as DBPropAttribute;

				if (dBPropAtt != null)
				{
					DBForeignKeyAttribute dbForKey = null;
					object[] dbForKeyArr = prop.GetCustomAttributes(typeof(DBForeignKeyAttribute), true);
					if (dbForKeyArr != null && dbForKeyArr.Length > 0)
						dbForKey = dbForKeyArr[0] as DBForeignKeyAttribute;

					if (dBPropAtt.IsPrimaryKey)
					{
						// Key columns are inserted at the front, so they come first in the table
						// definition. If there is more than one key, pkField keeps only the last
						// one.
						sbFields.Insert(0, string.Format("\t[{0}] BIGINT NOT NULL IDENTITY(1,1),\r\n", dBPropAtt.ColumnName));
						pkField = string.Format("\r\n\tPRIMARY KEY ([{0}]),", dBPropAtt.ColumnName);
					}
					else if (dBPropAtt.IsGuidPrimaryKey)
					{
						sbFields.Insert(0, string.Format("\t[{0}] uniqueidentifier NOT NULL DEFAULT NEWSEQUENTIALID(),\r\n", dBPropAtt.ColumnName));
						pkField = string.Format("\r\n\tPRIMARY KEY ([{0}]),", dBPropAtt.ColumnName);
					}
					else
					{
						// The column type comes from DBTypeName, and nullability comes from
						// AllowNull. A default value is rendered through ToDBValue with the
						// property's own length rule.
						sbFields.AppendFormat("\t[{0}] {1} {2}{3},\r\n", dBPropAtt.ColumnName, DBTypeName(prop, dBPropAtt, dbForKey), dBPropAtt.AllowNull ? "NULL" : "NOT NULL", dBPropAtt.DefaultValue != null ? " DEFAULT " + ToDBValue(dBPropAtt.DefaultValue, dBPropAtt) : "");
					}


					if (dbForKey != null)
					{
						// Constraint names follow FK_<table>_<column>, so two foreign keys to the
						// same table do not clash. AlterTable relies on this same pattern.
						sbForeignKeys.AppendFormat("\r\n\tCONSTRAINT [FK_{0}_{2}] FOREIGN KEY ([{2}]) REFERENCES [{1}] ([{3}]),",
							dbClass.TableName,
							dbForKey.ReferenceTableName,
							dBPropAtt.ColumnName,
							dbForKey.ReferenceColumnName);
					}
				}
			}

			StringBuilder sbFull = new StringBuilder();
			sbFull.AppendFormat("CREATE TABLE dbo.[{0}] (\r\n", dbClass.TableName);
			sbFull.Append(sbFields);
			sbFull.Append(pkField);
			sbFull.Append(sbForeignKeys);
			// Each field, key and foreign-key piece ends with a comma, so removing the final
			// character closes the list. For example, "CREATE TABLE dbo.[T] (\r\n\t[Id] BIGINT NOT
			// NULL IDENTITY(1,1),\r\n\t[Name] VARCHAR(50) NULL,\r\n\r\n\tPRIMARY KEY
			// ([Id])\r\n);".
			sbFull.Remove(sbFull.Length - 1, 1);
			sbFull.Append("\r\n);");

			return sbFull.ToString();
		}

		/// <summary>
		/// Compares each non-key DBProp column with the live schema and emits default, ALTER COLUMN
		/// and ADD column statements, followed by foreign-key additions. Trailing whitespace is
		/// then trimmed, and foreign-key drops are appended last. Returns an empty string when
		/// nothing differs. Key columns skip the column comparison but still go through the
		/// foreign-key check.
		/// </summary>
		public string AlterTable(Type dBClassType)
		{
			DBClassAttribute dbClass = dBClassType.GetAttribute<DBClassAttribute>();
			if (dbClass == null)
				throw new MissingDataBaseAttribute("No Table Name Defined", this);

			if (dbClass.Skip)
				return string.Format("{0} Skipped \r\n", dbClass.TableName);

			DataSet schema = CurrentSchema(dBClassType);

			StringBuilder sbUpFields = new StringBuilder();
			StringBuilder sbUpFores = new StringBuilder();
			StringBuilder sbUpKeys = new StringBuilder();

			foreach (PropertyInfo prop in dBClassType.GetProperties())
			{
				DBPropAttribute dBPropAtt = null;
				object[] dBPropArr = prop.GetCustomAttributes(typeof(DBPropAttribute), true);
				if (dBPropArr != null && dBPropArr.Length > 0)
					dBPropAtt = dBPropArr[0] as DBPropAttribute;

				if (dBPropAtt != null)
				{
					DBForeignKeyAttribute dbForKey = null;
					object[] dbForKeyArr = prop.GetCustomAttributes(typeof(DBForeignKeyAttribute), true);
					if (dbForKeyArr != null && dbForKeyArr.Length > 0)
						dbForKey = dbForKeyArr[0] as DBForeignKeyAttribute;

					if (!dBPropAtt.IsPrimaryKey && !dBPropAtt.IsGuidPrimaryKey)
					{
						bool found = false;
						bool matches = true;
						// These starting values matter only once the column is found, and the loop
						// below overwrites them for a found column.
						bool anyDefaultChange = true;
						bool dropDefaultFirst = true;

						foreach (DataRow row in schema.Tables[0].Rows)
						{
							// Column names are matched without regard to case.
							if (row["Column_Name"].ToStringSafe().ToLower() == dBPropAtt.ColumnName.ToLower())
							{
								//column found
								found = true;

								// match column type
								string thisType = DBTypeName(prop, dBPropAtt, dbForKey).ToLower();

								// The type check is a substring test: "varchar(50)" contains
								// "varchar". However, "nvarchar(50)" also contains "varchar", so a
								// separate test catches a declared NVARCHAR on a VARCHAR column.
								if (!thisType.Contains(row["Data_Type"].ToStringSafe().ToLower()))
									matches = false;
								else if (thisType.StartsWith("nvarchar") && row["Data_Type"].ToStringSafe().ToLower().StartsWith("varchar"))
									matches = false;

								// match column max length
								string prevSize = row["Character_Maximum_Length"].ToStringSafe();
								// Character_Maximum_Length is -1 for MAX and empty for
								// non-character types, so numeric columns skip this test. For
								// example, an existing size of 50 against a declared VARCHAR(100)
								// does not contain "(50)", so matches becomes false.
								if (prevSize.Length > 0 && thisType.ToUpper().Contains(string.Format("({0})", prevSize == "-1" ? "MAX" : prevSize)) == false)
									matches = false;

								// match column nullability
								if ((row["Is_Nullable"].ToStringSafe() == "YES" && dBPropAtt.AllowNull == false) || (row["Is_Nullable"].ToStringSafe() == "NO" && dBPropAtt.AllowNull == true))
									matches = false;

								// try to match the default value
								if ((row["Column_Default"] == DBNull.Value && dBPropAtt.DefaultValue == null) || 
									(row["Column_Default"] != DBNull.Value && dBPropAtt.DefaultValue != null && row["Column_Default"].ToStringSafe().TrimStart('(').TrimEnd(')') == ToDBValue(dBPropAtt.DefaultValue, dBPropAtt).ToStringSafe()))
									anyDefaultChange = false;
								else
								{
									anyDefaultChange = true;
									// The old default is dropped only if one exists; its name is
									// looked up by column, so a default created under any
									// name is found.
									dropDefaultFirst = !(row["Column_Default"] == DBNull.Value);
								}

								break;
							}
						}

						if (found)
						{
							if (anyDefaultChange)
							{
								if (dropDefaultFirst)
								{
									// The existing default is found by column id in
									// sys.default_constraints and dropped through dynamic SQL, so
									// its name does not need to be known.
									sbUpFields.AppendFormat("\r\n\r\nDECLARE @df sysname;\r\nSELECT @df = name FROM sys.default_constraints WHERE parent_object_id = OBJECT_ID(N'dbo.[{0}]') AND parent_column_id = COLUMNPROPERTY(OBJECT_ID(N'dbo.[{0}]'), N'{1}', 'ColumnId');\r\nIF @df IS NOT NULL\r\n\tEXEC(N'ALTER TABLE dbo.[{0}] DROP CONSTRAINT [' + @df + N']');\r\nGO\r\n", dbClass.TableName, dBPropAtt.ColumnName);
								}

								// add a new default constraint
								if (dBPropAtt.DefaultValue != null)
								{
									// The new default is named df_<table>_<column>. The UPDATE
									// that follows fills existing NULLs with that default.
									sbUpFields.AppendFormat("ALTER TABLE dbo.[{0}] ADD \r\n\t CONSTRAINT df_{0}_{1} DEFAULT {2} FOR [{1}]\r\nGO\r\n",
dbClass.TableName, dBPropAtt.ColumnName, ToDBValue(dBPropAtt.DefaultValue, dBPropAtt));

									// update existing
									sbUpFields.AppendFormat("UPDATE [{0}] SET {1} = {2} WHERE {1} IS NULL\r\n",
dbClass.TableName, dBPropAtt.ColumnName, ToDBValue(dBPropAtt.DefaultValue, dBPropAtt));
								}
							}

							// This is emitted after the default UPDATE, so NULLs are already
							// filled before a NOT NULL change runs.
							if (!matches)
							{
								sbUpFields.AppendFormat("ALTER TABLE dbo.[{0}] \r\n", dbClass.TableName);
								sbUpFields.AppendFormat("\tALTER COLUMN [{0}] {1} {2}\r\n", dBPropAtt.ColumnName, DBTypeName(prop, dBPropAtt, dbForKey), dBPropAtt.AllowNull ? "NULL" : "NOT NULL");
								sbUpFields.AppendLine("GO\r\n");
							}
						}
						else
						{
							// A new column is NOT NULL only if it disallows nulls and has a
							// default, because existing rows need a value. A non-null column
							// without a default is added as NULL. On the next run, its nullability
							// then mismatches, and an ALTER COLUMN is emitted.
							sbUpFields.AppendFormat("ALTER TABLE dbo.[{0}] ADD\r\n", dbClass.TableName);
							sbUpFields.AppendFormat("\t[{0}] {1} {2}{3}{4}\r\n", dBPropAtt.ColumnName, DBTypeName(prop, dBPropAtt, dbForKey), !dBPropAtt.AllowNull && dBPropAtt.DefaultValue != null ? "NOT NULL" : "NULL", dBPropAtt.DefaultValue != null ? " DEFAULT " + ToDBValue(dBPropAtt.DefaultValue, dBPropAtt) : "", dBPropAtt.IsPrimaryKey ? " IDENTITY(1,1)" : "");
							sbUpFields.AppendLine("GO\r\n");
						}
					}

					if (dbForKey != null)
					{
						string haveKeyNamed = string.Empty;
						// Searches the constraint rows for a foreign key from this column to the
						// declared reference table and column. The comparison ignores case.
						foreach (DataRow row in schema.Tables[1].Rows)
						{
							if (row["Column_Name"].ToStringSafe().ToLower() == dBPropAtt.ColumnName.ToLower() && row["Referenced_Table_Name"].ToStringSafe().ToLower() == dbForKey.ReferenceTableName.ToLower() && row["Referenced_Column_Name"].ToStringSafe().ToLower() == dbForKey.ReferenceColumnName.ToLower())
							{
								haveKeyNamed = row["Constraint_Name"].ToStringSafe();
								break;
							}
						}

						string keyName = string.Format("FK_{0}_{1}", dbClass.TableName, dBPropAtt.ColumnName);

						// A foreign key on this column to the same table and column under a
						// different name is recreated with the standard name, and the old one is
						// dropped.
						if (haveKeyNamed.ToLower() != keyName.ToLower())
						{
							sbUpKeys.AppendFormat("ALTER TABLE dbo.[{0}] ADD\r\n", dbClass.TableName);
							sbUpKeys.AppendFormat("\r\n\t CONSTRAINT [{0}] FOREIGN KEY ({2}) REFERENCES [{1}] ({3})\r\n", keyName, dbForKey.ReferenceTableName, dBPropAtt.ColumnName, dbForKey.ReferenceColumnName);
							sbUpKeys.AppendLine("GO\r\n");

							if (haveKeyNamed != string.Empty)
								sbUpFores.AppendFormat("\r\n\r\nALTER TABLE dbo.[{0}] \r\n\tDROP CONSTRAINT [{1}]; \r\nGO\r\n", dbClass.TableName, haveKeyNamed);
						}
					}
				}
			}

			// Drops are queued only alongside a key addition, so checking fields and keys is
			// enough to know whether anything changed.
			if (sbUpFields.Length + sbUpKeys.Length > 0)
			{
				StringBuilder sbFull = new StringBuilder();
				sbFull.Append(sbUpFields);
				sbFull.Append(sbUpKeys);

				// cleanup end
				while (sbFull[sbFull.Length - 1] == '\r' || sbFull[sbFull.Length - 1] == '\n' || sbFull[sbFull.Length - 1] == ' ' || sbFull[sbFull.Length - 1] == ',' || sbFull[sbFull.Length - 1] == '\t')
				{
					sbFull.Remove(sbFull.Length - 1, 1);
				}

				// put the drops last
				if (sbUpFores.Length > 0)
				{
					sbFull.Append(sbUpFores);
				}

				return sbFull.ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Maps a property's CLR type to SQL type text. For strings, International selects
		/// NVARCHAR, a MaxLength of int.MaxValue gives "max", and a MaxLength of 0 or less gives
		/// 2000; for example, a MaxLength of 50 gives VARCHAR(50). For Double and Decimal,
		/// MaxLength is the scale: 2 gives DECIMAL(18,2), and the default is decimal(18,4). Enums
		/// become INT, and any other type gets an empty string. AlterTable lowercases the result,
		/// so the case of the text does not matter.
		/// </summary>
		protected string DBTypeName(PropertyInfo prop, DBPropAttribute dBPropAtt, DBForeignKeyAttribute dbForKey)
		{
			switch (prop.PropertyType.ToString())
			{
				case "System.String":
					return dBPropAtt.International ? (dBPropAtt.MaxLength > 0 ? string.Format("NVARCHAR({0})", dBPropAtt.MaxLength == int.MaxValue ? "max" : dBPropAtt.MaxLength.ToString()) : "NVARCHAR(2000)") : (dBPropAtt.MaxLength > 0 ? string.Format("VARCHAR({0})", dBPropAtt.MaxLength == int.MaxValue ? "max" : dBPropAtt.MaxLength.ToString()) : "VARCHAR(2000)");
				
				case "System.Int32":
					return "INT";
				
				case "System.Int64":
					return dBPropAtt.IsPrimaryKey || dbForKey != null ? "bigint" : "BIGINT";
				
				case "System.Guid":
					return "UNIQUEIDENTIFIER";
				
				case "System.Double":
				case "System.Decimal":
					return dBPropAtt.MaxLength > 0 ? string.Format("DECIMAL(18,{0})", dBPropAtt.MaxLength) : "decimal(18,4)";
				
				case "System.DateTime":
					return "DATETIME";
				
				case "System.TimeSpan":
					// DATETIME goes with the 1900-01-01 offset that ToDBValue and FromDBValue use
					// for TimeSpan.
					return "DATETIME";

				case "System.Boolean":
					return "BIT";

				case "System.Byte[]":
				case "System.Object":
					return dBPropAtt.MaxLength > 0 && dBPropAtt.MaxLength < int.MaxValue ? string.Format("VARBINARY({0})", dBPropAtt.MaxLength.ToString()) : "VARBINARY(MAX)";

				default:
					// is enum type
					if (prop.PropertyType.IsEnum)
						return "INT";
					
					return "";
			}
		}

		public bool ProcExists(Type dBMethodType)
		{
			DataSet ds = CurrentProc(dBMethodType);

			// The procedure counts as existing when CurrentProc finds a module with its name.
			return ds.Tables[0].Rows.Count > 0;
		}

		/// <summary>
		/// Returns a script that prints a notice when the procedure is missing. It returns an empty
		/// string when the type has no DBMethodAttribute or no SQL Server body.
		/// </summary>
		public string MissingStoredProcedure(Type dBMethodType)
		{
			DBMethodAttribute dbProc = dBMethodType.GetAttribute<DBMethodAttribute>();
			if (dbProc == null)
				return "";

			string spBody = FindBody(dBMethodType);
			if (string.IsNullOrEmpty(spBody))
				return "";

			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("IF NOT EXISTS(SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[{0}]') and OBJECTPROPERTY(id, N'IsProcedure') = 1)\r\n", dbProc.ProdedureName);
			sb.AppendFormat("\tPRINT 'Stored Procedure not found [dbo].[{0}]'\r\n", dbProc.ProdedureName);
			sb.AppendLine();

			return sb.ToString();

		}

		/// <summary>
		/// Builds an ALTER PROCEDURE script from the DBMethodParamAttribute properties and the SQL
		/// Server body. A string default is wrapped in quotes, other defaults are written raw, and
		/// table-type parameters are declared READONLY. Returns an empty string when the stored
		/// definition is the same after normalization.
		/// </summary>
		public string AlterStoredProcedure(Type dBMethodType)
		{
			DBMethodAttribute dbProc = dBMethodType.GetAttribute<DBMethodAttribute>();
			if (dbProc == null)
				return "";

			string spBody = FindBody(dBMethodType);
			if (string.IsNullOrEmpty(spBody))
				return string.Format("-- No Body Found for {0} --", dbProc.ProdedureName);

			StringBuilder sbProcDef = new StringBuilder();

			sbProcDef.AppendFormat("ALTER PROCEDURE [dbo].[{0}] ", dbProc.ProdedureName);

			PropertyInfo prop;
			DBMethodParamAttribute dbParam;
			object[] attribs;

			PropertyInfo[] props = dBMethodType.GetProperties();

			for (int i = 0; i < props.Length; i++)
			{
				prop = props[i];

				dbParam = null;
				attribs = prop.GetCustomAttributes(typeof(DBMethodParamAttribute), true);
				if (attribs != null && attribs.Length > 0)
					dbParam = attribs[0] as DBMethodParamAttribute;

				if (dbParam != null)
				{
					if (string.IsNullOrEmpty(dbParam.ParameterTableType))
					{
						if (dbParam.DefaultValue == null)
							sbProcDef.AppendFormat("\r\n\t@{0} {1},", dbParam.ParameterName, DBTypeName(prop, new DBPropAttribute(""), null));
						else if (dbParam.DefaultValue.GetType() == typeof(string))
							sbProcDef.AppendFormat("\r\n\t@{0} {1} = '{2}',", dbParam.ParameterName, DBTypeName(prop, new DBPropAttribute(""), null), ToDBValue(dbParam.DefaultValue, new DBPropAttribute("")));
						else
							sbProcDef.AppendFormat("\r\n\t@{0} {1} = {2},", dbParam.ParameterName, DBTypeName(prop, new DBPropAttribute(""), null), ToDBValue(dbParam.DefaultValue, new DBPropAttribute("")));
					}
					else
						sbProcDef.AppendFormat("\r\n\t@{0} AS {1} READONLY,", dbParam.ParameterName, dbParam.ParameterTableType);
				}
			}

			// Removes the last comma, or the space after the name when there are no parameters.
			// The Replace then removes the space before the first parameter line, turning
			// "[dbo].[X] \r\n\t@A" into "[dbo].[X]\r\n\t@A".
			sbProcDef.Remove(sbProcDef.Length - 1, 1);
			sbProcDef = sbProcDef.Replace("] \r\n", "]\r\n");

			if (dbProc.ForceRecompile)
				sbProcDef.AppendLine("\r\nWITH RECOMPILE");

			sbProcDef.AppendLine("\r\nAS");
			sbProcDef.AppendFormat("{0}", spBody);

			string sp = sbProcDef.ToString().Trim();

			// see what is different
			DataTable dt = CurrentProc(dBMethodType).Tables[0];
			// CreateStoredProcedure stores "CREATE PROCEDURE dbo.[X]" with tabs turned into two
			// spaces. The replacements below convert that header to "ALTER PROCEDURE [dbo].[X]"
			// and bring "\t@" in both texts to "  @", so the two texts compare as equal.
			if (dt != null && dt.Rows.Count > 0)
			{
				string comp = dt.Rows[0]["Definition"].ToStringSafe().Trim();
				// nuttin to alter if all is the same
				comp = comp.ReplaceCaseInsensitive("CREATE PROCEDURE", "ALTER PROCEDURE");
				comp = comp.ReplaceCaseInsensitive("ALTER PROCEDURE dbo.", "ALTER PROCEDURE [dbo].");
				// standardize tabs?
				comp = comp.ReplaceCaseInsensitive("\t@", "  @");
				sp = sp.ReplaceCaseInsensitive("\t@", "  @");

				// clip extra before alter proc?
				int apIndex = comp.IndexOf("ALTER PROCEDURE");
				// Any text before the header, such as leading comments, is cut off. An index of 0
				// means the header is already at the start.
				if (apIndex > 0)
					comp = comp.Substring(apIndex);

				if (comp == sp)
					return "";
			}

			// A non-empty result always ends with a GO batch separator.
			return sp + "\r\n\r\nGO";


		}

		/// <summary>
		/// Produces a drop-if-exists, then a CREATE PROCEDURE script. Unlike AlterStoredProcedure,
		/// it declares parameters without defaults. Every tab becomes two spaces, and
		/// AlterStoredProcedure's comparison allows for that.
		/// </summary>
		public string CreateStoredProcedure(Type dBMethodType)
		{
			StringBuilder sbProcDef = new StringBuilder();

			DBMethodAttribute dbProc = dBMethodType.GetAttribute<DBMethodAttribute>();
			if (dbProc == null)
				return "";

			string spBody = FindBody(dBMethodType);
			if (string.IsNullOrEmpty(spBody))
				return string.Format("-- No Body Found for {0} --", dbProc.ProdedureName);

			sbProcDef.AppendFormat("IF EXISTS(SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[{0}]') and OBJECTPROPERTY(id, N'IsProcedure') = 1)\r\n", dbProc.ProdedureName);
			sbProcDef.AppendFormat("\tDROP PROCEDURE dbo.[{0}]\r\n", dbProc.ProdedureName);
			sbProcDef.AppendLine("GO");
			sbProcDef.AppendLine();

			sbProcDef.AppendFormat("CREATE PROCEDURE dbo.[{0}] ", dbProc.ProdedureName);

			PropertyInfo prop;
			DBMethodParamAttribute dbParam;
			object[] attribs;

			PropertyInfo[] props = dBMethodType.GetProperties();

			for (int i = 0; i < props.Length; i++)
			{
				prop = props[i];

				dbParam = null;
				attribs = prop.GetCustomAttributes(typeof(DBMethodParamAttribute), true);
				if (attribs != null && attribs.Length > 0)
					dbParam = attribs[0] as DBMethodParamAttribute;

				if (dbParam != null)
				{
					if (string.IsNullOrEmpty(dbParam.ParameterTableType))
						sbProcDef.AppendFormat("\r\n\t@{0} {1},", dbParam.ParameterName, DBTypeName(prop, new DBPropAttribute(""), null));
					else
						sbProcDef.AppendFormat("\r\n\t@{0} AS {1} READONLY,", dbParam.ParameterName, dbParam.ParameterTableType);
				}
			}

			sbProcDef.Remove(sbProcDef.Length - 1, 1);
			sbProcDef = sbProcDef.Replace("] \r\n", "]\r\n");

			if (dbProc.ForceRecompile)
				sbProcDef.AppendLine("\r\nWITH RECOMPILE");

			sbProcDef.AppendLine("\r\nAS");
			sbProcDef.AppendFormat("{0}\r\n", spBody);
			sbProcDef.AppendLine("\r\nGO");
			sbProcDef = sbProcDef.Replace("\t", "  ");

			return sbProcDef.ToString();
		}

		/// <summary>
		/// Each SQL Server body attribute overwrites the previous one, so the last one in the
		/// returned order wins. The result is empty when none exists. The method is virtual, so a
		/// subclass can supply bodies another way.
		/// </summary>
		protected virtual string FindBody(Type dBMethodType)
		{
			string body = string.Empty;

			foreach (DBMethodBodyAttribute att in dBMethodType.GetAttributes<DBMethodBodyAttribute>())
				if (att.DB == DBMS.SqlServer)
					body = att.Body;

			return body;
		}

		#endregion
	}
}

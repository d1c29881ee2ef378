// Stand-in for System.Data.SQLite, whose native part loads only on Windows. It holds just the four
// types EllaTix's SQLite provider uses and hands the work on to Microsoft.Data.Sqlite over the
// system's libsqlite3. Like System.Data.SQLite, the adapter types each result column from the
// column's declared type, and a null parameter value binds as DBNull.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteConnection : SqliteConnection
    {
        public SQLiteConnection(string connectionString) : base(connectionString) { }
    }

    public class SQLiteCommand : SqliteCommand
    {
        public SQLiteCommand(string commandText, SQLiteConnection connection) : base(commandText, connection) { }
    }

    public class SQLiteParameter : SqliteParameter
    {
        public SQLiteParameter(string parameterName, object value) : base(parameterName, value ?? DBNull.Value) { }
    }

    public class SQLiteDataAdapter : DbDataAdapter
    {
        public SQLiteDataAdapter(SQLiteCommand cmd)
        {
            SelectCommand = cmd;
        }

        /// <summary>
        /// startRecord and maxRecords are ignored, so every row of every result set is read, unlike
        /// DbDataAdapter, which honours them.
        /// </summary>
        protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
        {
            int rows = 0, tableIndex = 0;
            using (SqliteDataReader reader = (SqliteDataReader)command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    // A new table is always added here, so filling a DataSet that already holds a
                    // table of this name throws. DbDataAdapter would instead add the rows to the
                    // existing table.
                    DataTable table = dataSet.Tables.Add(tableIndex == 0 ? srcTable : srcTable + tableIndex);
                    tableIndex++;
                    Type[] types = new Type[reader.FieldCount];
                    DataTable schema = reader.GetSchemaTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Only a table column has a declared type; an expression's values keep their own types.
                        bool declared = schema.Rows[i]["BaseColumnName"] is string;
                        types[i] = (declared ? DeclaredType(reader.GetDataTypeName(i)) : null) ?? typeof(object);
                        string name = reader.GetName(i);
                        table.Columns.Add(table.Columns.Contains(name) ? name + i : name, types[i]);
                    }
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = reader.IsDBNull(i) ? DBNull.Value : ReadAs(reader, i, types[i]);
                        table.Rows.Add(values);
                        rows++;
                    }
                } while (reader.NextResult());
            }
            return rows;
        }

        private static Type DeclaredType(string declared)
        {
            string t = (declared ?? "").ToUpperInvariant();
            if (t.Contains("INT")) return typeof(long);
            if (t.Contains("REAL") || t.Contains("FLOA") || t.Contains("DOUB")) return typeof(double);
            if (t.Contains("NUMERIC") || t.Contains("DECIMAL")) return typeof(decimal);
            if (t.Contains("DATE") || t.Contains("TIME")) return typeof(DateTime);
            if (t.Contains("BOOL") || t == "BIT") return typeof(bool);
            if (t.Contains("TEXT") || t.Contains("CHAR") || t.Contains("CLOB")) return typeof(string);
            if (t.Contains("BLOB")) return typeof(byte[]);
            return null;
        }

        private static object ReadAs(SqliteDataReader reader, int i, Type type)
        {
            if (type == typeof(long)) return reader.GetInt64(i);
            if (type == typeof(double)) return reader.GetDouble(i);
            if (type == typeof(decimal)) return reader.GetDecimal(i);
            if (type == typeof(DateTime)) return reader.GetDateTime(i);
            if (type == typeof(bool)) return reader.GetBoolean(i);
            if (type == typeof(string)) return reader.GetString(i);
            return reader.GetValue(i);
        }
    }
}

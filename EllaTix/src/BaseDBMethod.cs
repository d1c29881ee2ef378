/*
 * Runs a stored procedure declared on a subclass through attributes: DBMethodAttribute supplies
 * the procedure name, and DBMethodBodyAttribute entries hold its body for each database type.
 * Every execution helper reads Command, which calls Database.BuildProcedure on each read, and
 * passes the result to the matching Database method.
 */
using System.Collections.Generic;
using System.Data;

namespace EllaTix
{
    public class BaseDBMethod
    {
        /// <summary>
        /// Starts at 30 and is changed only through the CommandTimeout property.
        /// </summary>
        private int _CommandTimeout = 30;

        public string ProcedureName
        {
            get
            {
                DBMethodAttribute d = this.GetAttribute<DBMethodAttribute>();
                if (d != null)
                    return d.ProdedureName;
                else
                    throw new MissingDataBaseAttribute("No Procedure Name Defined", this);

            }
        }

        public IDbCommand Command
        {
            get
            {
                return Database.BuildProcedure(this);
            }
        }

        #region Command Timeout

        public int CommandTimeout
        {
            get { return _CommandTimeout; }
            set { _CommandTimeout = value; }
        }

        #endregion

        public string StoredProcedureBody(DBMS type)
        {
            // Bodies are matched by DB type in attribute order, so the first one for a type wins.
            // When none matches, MissingDataBaseAttribute is thrown.
            List<DBMethodBodyAttribute> atttributes = this.GetAttributes<DBMethodBodyAttribute>();
            foreach (DBMethodBodyAttribute item in atttributes)
            {
                if (item.DB == type)
                {
                    return item.Body;
                }
            }
            throw new MissingDataBaseAttribute(string.Format("No Procedure Body Defined for {0}", type.ToString()), this);
        }

        #region Basic Returns
        public DataSet ToDataSet()
        {
            return Database.ExecuteQuery(this.Command);
        }

        public T ToScalarValue<T>()
        {
            return Database.ExecuteScalar<T>(this.Command);
        }

        public void Execute()
        {
            Database.ExecuteNonQuery(this.Command);
        }


        public DataTable ToDataTable()
        {
            DataSet ds = this.ToDataSet();
            // Returns null, not an empty table, when the query gives no DataSet or no tables. Only
            // the first table is kept.
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }
        #endregion


    }
}

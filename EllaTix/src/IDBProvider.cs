using System.Data;


namespace EllaTix
{
    /// <summary>
    /// This is the contract each database back end implements. The same business objects can then
    /// be stored on any DBMS.
    /// </summary>
    public interface IDBProvider
    {
        ///<summary>Holds the connection string for the Database.</summary>
        string ConnectionString { get; set; }

        ///<summary>Indicates if table parameters are supported.</summary>
        bool SupportsTableParameters { get; }

        ///<summary>Executes a command and returns a Dataset.</summary>
        DataSet ExecuteQuery(IDbCommand cmd);
        ///<summary>Executes a command and returns a scalar.</summary>
        T ExecuteScalar<T>(IDbCommand cmd);

        /// <summary>
        /// Executes a command that returns no rows.
        /// </summary>
        void ExecuteNonQuery(IDbCommand cmd);

        ///<summary>Gets a Command</summary>
        IDbCommand GetDBCommand();
        ///<summary>Gets a command with a sql statement</summary>
        IDbCommand GetDBCommand(string sql);
        ///<summary>Gets a parameter for the command</summary>
        IDbDataParameter GetParameter(string ParameterName, object ParameterValue);

        ///<summary>Converts the object to a DB ready value.</summary>
        object ToDBValue(object obj, DBPropAttribute dbProp);

        ///<summary>Converts the value to the type defined in the DB.</summary>
        object FromDBValue(object value, System.Type objType);


        
        ///<summary>Creates a procdure for a select command.</summary>
        IDbCommand BuildSelect(BaseDBObject obj);

        ///<summary>Creates a procdure for an insert command.</summary>
        IDbCommand BuildInsert(BaseDBObject obj);

        ///<summary>Creates a procdure for an update command.</summary>
        IDbCommand BuildUpdate(BaseDBObject obj);

        ///<summary>Creates a procdure for a delete command.</summary>
        IDbCommand BuildDelete(BaseDBObject obj);

        ///<summary>Creates a procdure for a select all command.</summary>
        IDbCommand BuildSelectAll(BaseDBObject obj);

        ///<summary>Creates a procdure for a select command based on a parent id.</summary>
        IDbCommand BuildSelectByForeignKey(BaseDBObject obj,string foreignKeyProp,object foreignKeyValue);

        ///<summary>Creates a procdure for a select command based on a parent id.</summary>
        IDbCommand BuildSelectByForeignKeys(BaseDBObject obj, string[] foreignKeyProp, object[] foreignKeyValue);

        ///<summary>Creates a procedure for a T-SQL or PL-SQL procedure</summary>
        IDbCommand BuildProcedure(BaseDBMethod obj);


        /// <summary>
        /// Returns false when the table for the class cannot be queried.
        /// </summary>
        bool TableExists(System.Type dBClassType);
        /// <summary>
        /// Returns DDL text and does not execute it.
        /// </summary>
        string CreateTable(System.Type dBClassType);
        /// <summary>
        /// Returns statements that add only the missing columns.
        /// </summary>
        string AlterTable(System.Type dBClassType);

        /// <summary>
        /// Returns whether the stored procedure for the method type exists.
        /// </summary>
        bool ProcExists(System.Type dBMethodType);
        string MissingStoredProcedure(System.Type dBMethodType);
        string AlterStoredProcedure(System.Type dBMethodType);
        string CreateStoredProcedure(System.Type dBMethodType);
    }
}

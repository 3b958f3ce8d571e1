/*
 * Wraps an OLE DB connection to an Access database behind the DatabaseServer contract:
 * StartConnection builds the connection string and a shared set of commands, Open opens the
 * connection, and Begin/Commit/Rollback manage one transaction that every command here attaches
 * to. Callers pick the command to configure with PrepareQuery or PrepareNonQuery, which point
 * _cmdReady at the select or the general command, then set text, type and parameters before
 * executing. The string-based Execute methods instead build a fresh command per call from
 * "name=value" arguments. Most failures are turned into _status text or a DatabaseReturnValue
 * message rather than thrown, except UserCancelException, which is always rethrown.
 */
using System;
using System.Data;
using System.Globalization;
using System.Data.OleDb;
using System.Text;
using GenericUtilities;

namespace DbServices
{
    /// <summary>
    /// Encapsulates database communications with Microsoft Access databases over OLE DB.
    /// </summary>
    public class AccessDatabaseServer : DatabaseServer
    {
        private OleDbConnection _conn;
        private OleDbCommand _command;
        /// <summary>
        /// Select command owned by _da; PrepareQuery routes configuration to it, and
        /// _buildChangeCommands derives insert, update and delete statements from its text.
        /// </summary>
        private OleDbCommand _select;
        private OleDbCommand _insert;
        private OleDbCommand _delete;
        private OleDbCommand _update;
        /// <summary>
        /// The command that CommandText, CommandType, the Parameters methods and
        /// ExecuteNonQuery(call) act on; it stays unset until PrepareQuery or PrepareNonQuery is
        /// called, so those members need one of them first.
        /// </summary>
        private OleDbCommand _cmdReady;
        private OleDbDataAdapter _da;
        /// <summary>
        /// Current transaction, or null when none; it is attached to each command just before it
        /// executes, so commands run inside whatever transaction is open at that moment.
        /// </summary>
        private OleDbTransaction _trx;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public AccessDatabaseServer() 
        {
        }

        /// <summary>
        /// Opens database connection.
        /// </summary>
        override public void StartConnection()
        {
            // The connection string is built once and then reused, so after it is set, changes to
            // the address or password fields no longer affect it.
            if (_connectionString == null) {
                StringBuilder conn = new StringBuilder();

                conn.AppendFormat(@"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};", _serverAddress);

                // A password appends the database-password segment and marks the connection as not
                // trusted; with no password the connection is treated as trusted.
                if (_password != null) {
                    conn.AppendFormat(@";Jet OLEDB:Database Password={0}", _password);
                    _trusted = false;
                } else {
                    _trusted = true;
                }

                // Persist Security Info=False is added only on the trusted path, that is, when no
                // password was given.
                if (_trusted) {
                    conn.AppendFormat(@";Persist Security Info=False");
                }

                _connectionString = conn.ToString();
            }

            // The connection and every command are created together and only when no connection
            // exists, so after Close nulls _conn the next call rebuilds all of them.
            if (_conn == null) {
                _conn = new OleDbConnection(_connectionString);
                _command = new OleDbCommand();
                _select = new OleDbCommand();
                _insert = new OleDbCommand();
                _update = new OleDbCommand();
                _delete = new OleDbCommand();

                _da = new OleDbDataAdapter();
                _da.SelectCommand = _select;
                _da.InsertCommand = _insert;
                _da.DeleteCommand = _delete;
                _da.UpdateCommand = _update;

                // All five commands share the one connection, which lets them join the same
                // transaction through _trx.
                _command.Connection = _conn;
                _select.Connection = _conn;
                _insert.Connection = _conn;
                _delete.Connection = _conn;
                _update.Connection = _conn;
            }
        }

        /// <summary>
        /// Requests to open database connection (transport level).
        /// </summary>
        override public void Open()
        {            
            // Relies on StartConnection having created _conn first; there is no null check here.
            _conn.Open();            
        }

        /// <summary>
        /// Closes database connection.
        /// </summary>
        override public void Close()
        {            
            if (_conn != null) {
                _conn.Close();
                _conn.Dispose();
            }
            // The transaction reference is dropped whether or not a connection existed, so
            // IsTransactionActive reports false after Close.
            _trx = null;        // closing the connection rolled it back

            // CleanUp nulls _conn, which forces StartConnection to create new connection and
            // command objects before the next Open.
            CleanUp();
        }

        /// <summary>
        /// Releses all database obejcts (helps GC to cleanup).
        /// </summary>
        override public void CleanUp()
        {           
            // Only the connection reference is cleared; the command and adapter fields keep their
            // objects until StartConnection replaces them.
            _conn = null;
        }
        
        /// <summary>
        /// Prepares for non-query type of database command.
        /// </summary>
        override public void PrepareNonQuery()
        {
            // The general command has no adapter behind it, so it suits statements executed with
            // ExecuteNonQuery(call).
            _cmdReady = _command;
        }
        
        /// <summary>
        /// Prepares for query type of database command.
        /// </summary>
        override public void PrepareQuery()
        {
            // Choosing the adapter's select command means parameters and text set next are the
            // ones ExecuteQuery(object) and _buildChangeCommands use.
            _cmdReady = _da.SelectCommand;
        }
        
        /// <summary>
        /// Tests if transaction is active.
        /// </summary>
        /// <returns></returns>
        override public bool IsTransactionActive()
        {    
            if (_trx == null) {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Starts new transaction.
        /// </summary>
        override public void Begin()
        {
            // Only one transaction is tracked, so an open transaction is rolled back before a new
            // one replaces it.
            if (_trx != null) {
                _trx.Rollback();
            }
            
            _trx = _conn.BeginTransaction();            
            
            return;
        }
        
        /// <summary>
        ///  Commits current transaction.
        /// </summary>
        override public void Commit()
        {            
            // Without an open transaction Commit does nothing, so it can be called
            // unconditionally.
            if (_trx == null) {
                return;
            }

            _trx.Commit();
            _trx = null;
        }
        
        /// <summary>
        /// Rolls back current transaction.
        /// </summary>
        override public void Rollback()
        {            
            if (_trx == null) {
                return;
            }

            _trx.Rollback();            
            _trx = null;
        }

        /// <summary>
        /// Executes database command that does not return rows data: INSERT, UPDATE, DELETE and etc.
        /// </summary>
        /// <param name="call">database call</param>
        /// <returns>database call results</returns>

        override public DatabaseReturnValue ExecuteNonQuery(SpCallingSequence call)
        {            
            // A timeout of -1 means the command keeps its own default timeout.
            if (_commandTimeout != -1) {
                _cmdReady.CommandTimeout = _commandTimeout;
            }

            DatabaseReturnValue ret = new DatabaseReturnValue();

            // Assigning _trx, even when it is null, keeps the command in step with the current
            // transaction state.
            _cmdReady.Transaction = _trx;
            ret.Result = _cmdReady.ExecuteNonQuery();

            // When the call is flagged as a stored procedure, its return code is read from the
            // parameter named RetCodeName, which must have been added with RetCode set.
            if (_storedProcedure) {
                try {
                    // A missing parameter or a value that is not an int is recorded in
                    // ErrorMessage, while Result still holds the row count from the execution.
                    ret.ReturnValue = (int)_cmdReady.Parameters[RetCodeName].Value;
                }
                catch (UserCancelException) {
                    throw;
                }
                catch (Exception e) {
                    ret.ErrorMessage = "SqlExecuteNonQuery:retCode = " + e.Message;
                    // ignore                    
                }
            }

            // Output values are copied back into the caller's DatabaseParameter objects by
            // matching names; a parameter that can't be read keeps its old value without any
            // message.
            if ((call != null) && call.OutputPresent) {
                for (int i = 0; i < call.Count; ++i) {
                    DatabaseParameter par = call[i];
                    if (par.Output) {
                        try {
                            par.Value = _cmdReady.Parameters[par.Name].Value;
                        }
                        catch (UserCancelException) {
                            throw;
                        }
                        catch (Exception) {
                            // ignore
                        }
                    }
                }
            }

            return ret;       
        }

        /// <summary>
        /// Fills the caller's container from the prepared select command and returns the row count
        /// from Fill; the type test is an exact match, so a class derived from DataTable or DataSet
        /// falls through and yields 0 unfilled.
        /// </summary>
        override public int ExecuteQuery(object result)
        {            
            if (_commandTimeout != -1) {
                _da.SelectCommand.CommandTimeout = _commandTimeout;
            }

            _da.SelectCommand.Transaction = _trx;

            // UserCancelException and other errors from Fill are not caught here, so they reach
            // the caller.
            if (result.GetType() == typeof(DataTable)) {
                return _da.Fill((DataTable) result);
            }

            if (result.GetType() == typeof(DataSet)) {
                return _da.Fill((DataSet) result);
            }

            if (result.GetType() == typeof(DataView)) {
                // For a DataView the rows go into its underlying table, which the view then
                // reflects.
                return _da.Fill(((DataView) result).Table);
            }

            return 0;
        }


        // insert, update and delete are generated from the last query's select
        private void _buildChangeCommands()
        {
            // The builder generates statements from the adapter's select command, so that command
            // must already hold the text of the query the changes belong to.
            OleDbCommandBuilder builder = new OleDbCommandBuilder(_da);
            _da.InsertCommand = builder.GetInsertCommand();
            _da.UpdateCommand = builder.GetUpdateCommand();
            _da.DeleteCommand = builder.GetDeleteCommand();
        }

        override public DatabaseReturnValue CommitChanges(DataSet ds)
        {
            DatabaseReturnValue ret = new DatabaseReturnValue();
 
            try {
                // The change commands are rebuilt on each call so they follow the most recent
                // select, replacing the commands set up in StartConnection.
                _buildChangeCommands();
                // ReturnValue carries the number of rows Update changed; on an error it stays at
                // its default and ErrorMessage explains the failure.
                ret.ReturnValue = _da.Update(ds);
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                ret.ErrorMessage = "SqlCommitChanges error: " + e.Message;
            }

            return ret;
        }
        
        /// <summary>
        /// Same flow as the DataSet overload, applied to a single table.
        /// </summary>
        override public DatabaseReturnValue CommitChanges(DataTable dt)
        {
            DatabaseReturnValue ret = new DatabaseReturnValue();
 
            try {
                _buildChangeCommands();
                ret.ReturnValue = _da.Update(dt);
            } 
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                ret.ErrorMessage = "SqlCommitChanges error: " + e.Message;
            }

            return ret;
        }
        
        override public void CommandText(string val)
        {
            // Sets the text on whichever command the last Prepare call selected.
            _cmdReady.CommandText = val;
        }

        override public void CommandType(System.Data.CommandType type)
        {            
            _cmdReady.CommandType = type;
        }
        
        override public void ParametersClear()
        {            
            _cmdReady.Parameters.Clear();
        }
        
        override public void ParametersAdd(string name, System.Data.DbType type, object val)
        {            
            OleDbParameter par = new OleDbParameter(name, val);

            // DbType.Object means "no explicit type", leaving the provider to infer the type from
            // the value.
            if (type != System.Data.DbType.Object) {
                par.DbType = type;
            }

            _cmdReady.Parameters.Add(par);
        }
        
        /// <summary>
        /// Type is inferred from the value only; use the overload taking a DbType to force one.
        /// </summary>
        override public void ParametersAdd(string name, object val)
        {            
            OleDbParameter par = new OleDbParameter(name, val);            
            _cmdReady.Parameters.Add(par);
        }
        
        override public void ParametersAdd(DatabaseParameter par)
        {            
            OleDbParameter sqlPar = null;

            if (par.Value != null) {            
                // Floating-point values are sent as OleDbType.Decimal instead of an inferred type,
                // and any DbType on the parameter is ignored for them.
                if (par.Value.GetType() == typeof(float) || par.Value.GetType() == typeof(double)) {
                    sqlPar = new OleDbParameter(par.Name, OleDbType.Decimal);
                    sqlPar.Value = par.Value;
                }
                else {
                    sqlPar = new OleDbParameter(par.Name, par.Value);
                    if (par.Type != System.Data.DbType.Object) {
                        sqlPar.DbType = par.Type;
                    }
                }
            }
            else {
                sqlPar = new OleDbParameter(par.Name, par.Value);
                if (par.Type != System.Data.DbType.Object) {
                    sqlPar.DbType = par.Type;
                }
            }                

            // Output parameters get a direction and, for strings and integers, an explicit OLE DB
            // type.
            if (par.Output) {
                sqlPar.Direction = ParameterDirection.Output;

                if (par.Type == DbType.String ||           // microsoft oracle driver problem       
                    par.Type == DbType.AnsiString
                   ) {
                    sqlPar.OleDbType = OleDbType.VarChar;           
                    // For an output string the caller passes the buffer size in Value, for example
                    // 50 gives a VarChar of size 50; Value is then cleared so the output is not
                    // mistaken for input.
                    sqlPar.Size = (int)par.Value;        // default size
                    par.Value = null;
                }
                else if (par.Type == DbType.Int32 || par.Type == DbType.Int64) {
                    // Int32 and Int64 outputs both map to OleDbType.Integer.
                    sqlPar.OleDbType = OleDbType.Integer;                    
                }
            }

            // Checked after the output branch, so a parameter marked both ways ends up as
            // ReturnValue.
            if (par.RetCode) {                
                sqlPar.Direction = ParameterDirection.ReturnValue;
            }
                        
            _cmdReady.Parameters.Add(sqlPar);
        }
        
        /// <summary>
        /// The parameter must already exist under that name on the prepared command.
        /// </summary>
        override public void ParameterValue(string name, object val)
        {            
            _cmdReady.Parameters[name].Value = val;            
        }

        /// <summary>
        /// Runs one statement on a fresh command with the current connection and transaction,
        /// leaving the shared commands untouched; Result holds the affected row count, and an error
        /// is stored in both _status and ErrorMessage.
        /// </summary>
        override public DatabaseReturnValue ExecuteNonQuery(string sql, params object[] list)
        {
            // sql is passed by ref, so the call may alter it before it is used; its result picks
            // stored-procedure or text command type.
            bool IsSP = IsStoredProcedure(ref sql);

            OleDbCommand sqlCommand = new OleDbCommand();            
            sqlCommand.Connection = _conn;
            sqlCommand.Transaction = _trx;
            sqlCommand.CommandText = sql;
            sqlCommand.CommandType = (IsSP) ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;

            if (_commandTimeout != -1) {
                sqlCommand.CommandTimeout = _commandTimeout;
            }

            if (list != null) {                
                for (int i = 0; i < list.Length; ++i) {
                    // Each argument must be a string of the form "name=value": "@id = 5" gives
                    // name "@id" and string value "5", "@id" alone gives a null value, and "a=b=c"
                    // keeps only "b" as the value.
                    string[] par = ((string)list[i]).Split('=');
                    sqlCommand.Parameters.Add(new OleDbParameter(par[0].Trim(), (par.Length > 1) ? par[1].Trim() : null));
                }
            }

            DatabaseReturnValue ret = new DatabaseReturnValue();

            try {
                ret.Result = sqlCommand.ExecuteNonQuery();
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _status = "non-query: error " + e.Message;
                ret.ErrorMessage = _status;
            }

            return ret;
        }
        
        /// <summary>
        /// Builds a one-off adapter like ExecuteNonQuery(string) and returns a new table; on
        /// failure the message goes to _status and the table is returned as Fill left it, never
        /// null.
        /// </summary>
        override public DataTable ExecuteQuery(string sql, params object[] list)
        {            
            DataTable dt = new DataTable();                  
            bool IsSP = IsStoredProcedure(ref sql);

            OleDbDataAdapter sqlDA = new OleDbDataAdapter();
            sqlDA.SelectCommand = new OleDbCommand();
            sqlDA.SelectCommand.Connection = _conn;
            sqlDA.SelectCommand.Transaction = _trx;
            sqlDA.SelectCommand.CommandText = sql;
            sqlDA.SelectCommand.CommandType = (IsSP) ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
            
            if (_commandTimeout != -1) {
                sqlDA.SelectCommand.CommandTimeout = _commandTimeout;
            }

            if (list != null) {                
                for (int i = 0; i < list.Length; ++i) {
                    string[] par = ((string)list[i]).Split('=');
                    sqlDA.SelectCommand.Parameters.Add(new OleDbParameter(par[0].Trim(), (par.Length > 1) ? par[1].Trim() : null));
                }
            }

            try {
                sqlDA.Fill(dt);
            }
            catch (UserCancelException) {
                throw;
            }
            catch(Exception e){
               _status = "ExecuteQuery table error " + e.Message;
            }

            // Callers such as IsObjectExisting tell success from failure by checking _status
            // rather than the returned table.
            return dt;
        }
        
        /// <summary>
        /// Same flow as ExecuteQuery(string) but fills a DataSet, and reports failures through
        /// _writeLog instead of _status.
        /// </summary>
        override public DataSet ExecuteQueryDS(string sql, params object[] list)
        {           
            DataSet dsRet = new DataSet();
            
            bool IsSP = IsStoredProcedure(ref sql);
            
            OleDbDataAdapter sqlDA = new OleDbDataAdapter();
            sqlDA.SelectCommand = new OleDbCommand();
            sqlDA.SelectCommand.Connection = _conn;
            sqlDA.SelectCommand.Transaction = _trx;
            sqlDA.SelectCommand.CommandText = sql;
            sqlDA.SelectCommand.CommandType = (IsSP) ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
            
            if (_commandTimeout != -1) {
                sqlDA.SelectCommand.CommandTimeout = _commandTimeout;
            }

            if (list != null) {                
                for (int i = 0; i < list.Length; ++i) {
                    string[] par = ((string)list[i]).Split('=');
                    sqlDA.SelectCommand.Parameters.Add(new OleDbParameter(par[0].Trim(), (par.Length > 1) ? par[1].Trim() : null));
                }
            }                                

            try {
                sqlDA.Fill(dsRet);
            }            
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _writeLog("query dataset: error " + e.Message);
            }
            
            return dsRet;
        }

        override public string RetCodeName
        {
            get {
                // Fixed parameter name that ExecuteNonQuery(call) uses to read a stored
                // procedure's return code.
                return "@RETURN_VALUE";
            }
        }

        override public int GetSPID()
        {
            // -1 is returned and stored in _spid whenever no id can be read.
            int spid = -1;

            DataTable dt = ExecuteQuery("select @@spid as id");            
            if (dt == null) {                
                return _spid = spid;
            }

            try {
                if (dt.Rows.Count > 0) {
                    DataRow row = dt.Rows[0];
                    // The cast expects the id column to hold a short; any other type or a missing
                    // column lands in the catch, leaving -1.
                    spid = (short) row["id"];
                }
            }            
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _status = "GetSPID: " + e.Message;
            }
            
            return _spid = spid;
        }
        
        /// <summary>
        /// Reads column metadata for the object and records a name-to-DbType entry per column in a
        /// new SpInformation, which is also cached in _storedProcs under the object name.
        /// </summary>
        override public SpInformation CollectMetadata(string name, string type)
        {            
            DataTable dtMetadata = CollectMetadataForObject(name, type);
            if (dtMetadata == null) {
                return null;
            }

            try {
                SpInformation spInfo = new SpInformation(name);                
                // The entry is cached before any rows are read, so a failure later in the loop
                // leaves it in the cache without Metadata set.
                _storedProcs[name] = spInfo;

                for (int i = 0; i < dtMetadata.Rows.Count; ++i) {
                    DataRow row = dtMetadata.Rows[i];
                    // Each row must provide DataTypeName and ElementName columns; if a row lacks
                    // them the cast throws and the method returns null.
                    string strType = (string) row["DataTypeName"];
                    DbType dbType = DbType.Object;
                    // Type names not listed here, for example "decimal", keep DbType.Object, which
                    // ParametersAdd treats as "infer from value".
                    switch (strType) {
                    case "text":
                        dbType = DbType.String;
                        break;
                    case "ntext":
                        dbType = DbType.String;
                        break;
                    case "varchar":
                        dbType = DbType.String;
                        break;
                    case "datetime":
                        dbType = DbType.DateTime;
                        break;
                    case "nvarchar":
                        dbType = DbType.String;
                        break;
                    case "money":
                        dbType = DbType.Currency;
                        break;
                    case "int":
                        dbType = DbType.Int32;
                        break;
                    case "smallint":
                        dbType = DbType.Int16;
                        break;
                    case "bigint":                        
                        dbType = DbType.Int64;
                        break;
                    }                    
                    spInfo.Set((string) row["ElementName"], dbType, null);
                }
                        
                // Marks the entry complete only after every row was added.
                spInfo.Metadata = true;

                return spInfo;
            }
            catch (UserCancelException) {
                throw;
            }
            catch(Exception e){
               _status = "collectMetadata_2: " + e.Message;
            }

            return null;
        }

        override public DataTable CollectMetadataForObject(string name)
        {
            return CollectMetadataForObject(name, "U");
        }
        
        /// <summary>
        /// Maps the type argument, without regard to case, onto OLE DB schema queries; a type not
        /// listed leaves the result null without setting _status.
        /// </summary>
        override public DataTable CollectMetadataForObject(string name, string type)
        {
            DataTable dtSchema = null;

            try {
                switch (type.ToLower()) {
                case "tables":
                    // "tables" lists all user tables, restricting TABLE_TYPE to "Table"; the name
                    // argument is not used here.
                    dtSchema = _conn.GetSchema( "Tables", new string[] { null, null, null, "Table"});
                    break;
                case "u":
                case "table":
                    // "u" or "table" returns the column rows for the table given by name, the
                    // third restriction being the table name.
                    dtSchema = _conn.GetSchema( "Columns", new string[] { null, null, name, null});
                    break;
                }
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _status = "CollectMetadataForObject: " + e.Message;
                return null;
            }

            return dtSchema;
        }
        
        /// <summary>
        /// Only the exact type "U" loads the table list; any other type leaves dtSchema null, which
        /// makes the next block fail and return null with a collectObjectNames_2 status.
        /// </summary>
        override public string[] CollectObjectNames(string type)
        {
            string[] names = null;
            DataTable dtSchema = null;

            try {
                if (type == "U") {
                    dtSchema = _conn.GetSchema("Tables", new string[] { null, null, null, "Table"});
                }
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _status = "collectObjectNames_1: " + e.Message;
                return null;
            }

            try {                
                // The array is sized from the row count, so each table name fills one slot in
                // schema order.
                names = new string[dtSchema.Rows.Count];

                int n = 0;
                foreach (DataRow row in dtSchema.Rows) {
                    names[n++] = (string)row["TABLE_NAME"];
                }
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _status = "collectObjectNames_2: " + e.Message;
                return null;
            }

            return names;
        }

        /// <summary>
        /// Runs a GRANT statement through ExecuteNonQuery(string); false when the returned value
        /// reports an error or an exception is thrown, true otherwise.
        /// </summary>
        override public bool AdminGrantAccess()
        {
            DatabaseReturnValue ret = null;
                        
            try {                
                ret = this.ExecuteNonQuery("GRANT SELECT ON MSysObjects TO Admin");
                if (ret.IsError) {
                    return false;
                }
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _status = "adminGrantAccess: " + e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tests if database object exist.
        /// </summary>
        /// <param name="name">database object name</param>
        /// <param name="type">database object type</param>
        /// <returns></returns>
        override public bool IsObjectExisting(string name, string type)
        {
            DataTable dtMetadata = null;

            try {
                _status = string.Empty;     // no message left from an earlier call
                // The name is bracketed before being placed in the statement; a COUNT query
                // returns one row whenever the table exists.
                string sql = string.Format("SELECT COUNT(*) FROM {0}", QuoteIdentifier(name));
                dtMetadata = this.ExecuteQuery(sql);
                if (dtMetadata == null) {
                    return false;
                }
                // ExecuteQuery swallows the error, so a missing table shows up only as this engine
                // message in _status.
                if (_status.IndexOf("The Microsoft Office Access database engine cannot find the input table or query") != -1) {
                    return false;
                }                
                // An empty result table means the query did not run, so the object is reported as
                // missing.
                if (dtMetadata.Rows.Count == 0) {
                    return false;
                }
                
                return true;
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _status = "IsObjectExisting: " + e.Message;
            }

            return false;
        }

        /// <summary>
        /// Returns query text for the first 100 rows without executing it; the caller runs it.
        /// </summary>
        override public string SelectSampleFromTable(string tableName)
        {
            string select = string.Format("select top 100 * from {0}", QuoteIdentifier(tableName));
            return select;
        }

        /// <summary>
        /// Encloses an object name in brackets unless it is already bracketed.
        /// </summary>
        /// <param name="name">database object name</param>
        /// <returns>bracketed object name</returns>
        private static string QuoteIdentifier(string name)
        {
            if (name == null) {
                return name;
            }

            // A name already wrapped in brackets with no closing bracket inside is returned
            // unchanged, e.g. "[Orders]" stays "[Orders]".
            if (name.Length > 1 && name.StartsWith("[") && name.EndsWith("]") &&
                name.IndexOf(']', 1, name.Length - 2) == -1) {
                return name;
            }

            // Inner closing brackets are doubled and the whole name wrapped: "Order]s" becomes
            // "[Order]]s]", and "[a]b]" becomes "[[a]]b]]]" because its inner bracket fails the
            // check above.
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Converts type to native database type.
        /// </summary>
        /// <param name="t">CLR type</param>
        /// <returns>native database type</returns>
        override protected string _convertFieldType(Type t, object val)
        {
            string strType = string.Empty;
            if (t == typeof(string)) {
                // The length is tripled and raised to at least 400, so the outcome is either
                // varchar(400) or text: "abc" gives 9, raised to 400, varchar(400); 200 characters
                // give 600, which is text.
                int maxlen = ((string)val).Length * 3;
                if (maxlen < 400)
                    maxlen = 400;
                if (maxlen > 400) {
                    strType = "text";
                }
                else {
                    strType = string.Format("varchar({0})", maxlen);
                }
            }
            else if (t == typeof(int)) {
                strType = "int";                
            }
            else if (t == typeof(short)) {
                strType = "smallint";                
            }
            else if (t == typeof(long)) {
                strType = "bigint";                
            }
            else if (t == typeof(byte)) {
                strType = "binary(1)";                
            }
            else if (t == typeof(char)) {
                strType = "char(1)";                
            }
            else if (t == typeof(byte[])) {
                // One byte maps to binary(1), up to 400 bytes to binary(n) with their exact
                // length, and longer arrays to image.
                int len = ((byte[])val).Length;
                if (len == 1) {
                    strType = "binary(1)";
                }
                else if (len > 400) {
                    strType = "image";
                }
                else {
                    strType = string.Format("binary({0})", len);                    
                }
            }
            else if (t == typeof(char[])) {
                // Same size rule as byte arrays: char(1), char(n) up to 400 characters, image
                // beyond that.
                int len = ((char[])val).Length;
                if (len == 1) {
                    strType = "char(1)";
                }
                else if (len > 400) {
                    strType = "image";
                }
                else {
                    strType = string.Format("char({0})", len);
                }
            }
            else if (t == typeof(bool)) {
                strType = "bit";
            }
            else if (t == typeof(DateTime)) {
                strType = "datetime";                
            }
            else if (t == typeof(double) ||
                     t == typeof(float)) {
                // Both floating-point types map to the same column type.
                strType = "real";
            }

            else {
                // Types not listed produce the literal type name "unknown".
                strType = "unknown";
            }

            return strType;
        }

        /// <summary>
        /// Encodes value to database supported format.
        /// </summary>
        /// <param name="t">CLR type</param>
        /// <param name="val">value</param>
        /// <returns>encoded value</returns>
        override protected string _formatFieldValue(Type t, object val)
        {
            string strVal = string.Empty;
            if (t == typeof(string)) {
                // Single quotes are doubled inside the literal, so O'Brien becomes 'O''Brien'.
                strVal = string.Format("'{0}'", ((string) val).Replace("'", "''"));
            }
            else if (t == typeof(int)) {
                strVal = ((int) val).ToString();
            }
            else if (t == typeof(short)) {
                strVal = ((short) val).ToString();
            }
            else if (t == typeof(long)) {
                strVal = ((long) val).ToString();                
            }
            else if (t == typeof(byte)) {
                strVal = ((byte) val).ToString();
            }
            else if (t == typeof(char)) {
                strVal = string.Format("'{0}'", ((char) val).ToString().Replace("'", "''"));                
            }
            else if (t == typeof(byte[])) {
                byte[] buf = (byte[]) val;
                // The bytes are read as ASCII text and placed in a convert(binary, ...) expression
                // with quotes doubled.
                string str = System.Text.Encoding.ASCII.GetString(buf);
                strVal = string.Format("convert(binary,'{0}')", str.Replace("'", "''"));
            }
            else if (t == typeof(char[])) {
                strVal = string.Format("'{0}'", new string((char[])val).Replace("'", "''"));
            }
            else if (t == typeof(bool)) {
                // Booleans are written as 1 or 0.
                strVal = ((bool)val == true) ? "1" : "0";
            }
            else if (t == typeof(DateTime)) {                
                DateTime dt = (DateTime) val;
                // Dates are written between # delimiters in a fixed year-month-day 24-hour format
                // with the invariant culture, so the output does not depend on the machine's
                // regional settings.
                strVal = string.Format("#{0}#", dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
            else if (t == typeof(Double)) {
                // The invariant culture keeps a dot as the decimal separator whatever the current
                // locale.
                strVal = ((double) val).ToString(CultureInfo.InvariantCulture);
            }
            else if (t == typeof(Single)) {
                strVal = ((float) val).ToString(CultureInfo.InvariantCulture);
            }
            else {
                // Types not listed become a quoted placeholder literal instead of raising an
                // error.
                strVal = "'<<UNKNOWN>>'";
            }

            return strVal;
        }
    }
}

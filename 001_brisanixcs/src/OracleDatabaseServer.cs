/*
 * Implements the DatabaseServer operations on Oracle through the managed ADO.NET provider.
 * StartConnection builds the connection string once and creates one connection with a set of
 * commands bound to it, and Open then opens that connection. For the prepare-execute path, a
 * caller picks a command with PrepareNonQuery or PrepareQuery, configures it with CommandText,
 * CommandType and ParametersAdd, and runs it with ExecuteNonQuery(call) or ExecuteQuery(object);
 * both attach the transaction from Begin, if one is active. CommitChanges derives insert, update
 * and delete commands from the adapter's current select and writes changed rows back. The
 * string-based ExecuteNonQuery, ExecuteQuery and ExecuteQueryDS build their own commands on the
 * shared connection and take parameters as "name=value" strings.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using GenericUtilities;

namespace DbServices
/// <summary>
/// OracleDatabaseServer
/// </summary>
{
    /// <summary>
    /// Each instance owns one connection, one set of commands and at most one open transaction, so
    /// separate instances are needed for independent work.
    /// </summary>
    public class OracleDatabaseServer : DatabaseServer
    {
        // use own member variables; Connection may be busy with query or transaction
        private OracleConnection _conn = null;
        /// <summary>
        /// Target of PrepareNonQuery, and so of ExecuteNonQuery(call).
        /// </summary>
        private OracleCommand _command = null;
        /// <summary>
        /// Becomes the adapter's SelectCommand, so it is the target of PrepareQuery and the command
        /// ExecuteQuery(object) fills from.
        /// </summary>
        private OracleCommand _select = null;
        /// <summary>
        /// These three start empty; _buildChangeCommands replaces the adapter's commands with
        /// generated ones, after which these fields no longer point at what the adapter uses.
        /// </summary>
        private OracleCommand _insert = null;
        private OracleCommand _delete = null;
        private OracleCommand _update = null;
        // which to use to perform execute
        private OracleCommand _cmdReady = null;
        // for insert, delete and update
        private OracleDataAdapter _da = null;
        // for transaction
        private OracleTransaction _trx = null;

        /// <summary>
        /// ExecuteNonQuery(call) reads the parameter of this name after running a stored procedure,
        /// and tolerates its absence.
        /// </summary>
        public override string RetCodeName
        {
            get
            {
                return "iv_retCode";
            }
        }

        /// <summary>
        /// Returns a new instance on each get; passed to ParametersAdd(DatabaseParameter), it
        /// becomes an output parameter of type RefCursor named cv_result.
        /// </summary>
        public override DatabaseParameter QueryParameter
        {
            get
            {
                DatabaseParameter par = new DatabaseParameter();
                par.Name = "cv_result";
                par.Output = true;
                par.Cursor = true;
                par.RetCode = false;
                return par;
            }
        }

        public OracleDatabaseServer()
        {
        }

        //
        // ADO.NET connection  functions
        //
        #region connections
        /// <summary>
        /// instantiates provider objects
        /// </summary>
        // instantiate provider specific objects, but not open the connection
        public override void StartConnection()
        {
            // A connection string already set is kept as is; otherwise it is composed from server
            // address (as host, on a fixed port) and catalog (as service name).
            if (_connectionString == null) {
                _connectionString = String.Format("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT=1521))(CONNECT_DATA=(SERVICE_NAME={1})))",
                    _serverAddress, _catalog);
                // A null username switches to integrated security; otherwise user id and password
                // are appended.
                if (_username != null)
                    _connectionString += String.Format(";User ID={0};Password={1}", _username, _password);
                else
                    _connectionString += ";Integrated Security=yes";
                // -1 means unset; any other value is written into the string as Connection
                // Lifetime.
                if (_connectionTimeout != -1)
                    _connectionString += String.Format(";Connection Lifetime={0}", _connectionTimeout.ToString());
            }
            // sometimes ready is called twice
            if (_conn == null) {
                // Because of the null check, repeated calls are no-ops; after Close nulls _conn,
                // the next call creates a fresh connection and commands but reuses the string
                // already built.
                _conn = new OracleConnection(_connectionString);
                _command = new OracleCommand();
                // respectively for respective "modes"
                _select = new OracleCommand();
                _insert = new OracleCommand();
                _update = new OracleCommand();
                _delete = new OracleCommand();
                // its fill and update method determines what command to use
                _da = new OracleDataAdapter();
                // Fill runs SelectCommand and Update runs the other three, so this wiring decides
                // which command each adapter call uses.
                _da.SelectCommand = _select;
                _da.InsertCommand = _insert;
                _da.DeleteCommand = _delete;
                _da.UpdateCommand = _update;
                // Every command shares this one connection, so a single Open serves all of them.
                _command.Connection = _conn;
                _select.Connection = _conn;
                _insert.Connection = _conn;
                _delete.Connection = _conn;
                _update.Connection = _conn;
            }
        }
        public override void Open()
        {
            // Requires StartConnection first, since _conn is only created there.
            _conn.Open();
        }

        public override void Close()
        {
            // After disposal, CleanUp nulls _conn so that the next StartConnection builds a new
            // connection instead of reusing the disposed one.
            if (_conn != null) {
                _conn.Close();
                _conn.Dispose();
            }
            _trx = null;        // closing the connection rolled it back
            CleanUp();
        }

        public override void CleanUp()
        {
            _conn = null;
        }
        #endregion // connections

        //
        // prepare for simple non-transactional operations
        // not for transaction yet
        //
        #region prepare
        public override void PrepareNonQuery()
        {
            // Later CommandText, CommandType and Parameters calls go to the command chosen here,
            // until the next Prepare call.
            _cmdReady = _command;
        }
        public override void PrepareQuery()
        {
            // Choosing the adapter's SelectCommand makes the text and parameters set up next the
            // ones ExecuteQuery(object) and _buildChangeCommands work with.
            _cmdReady = _da.SelectCommand;
        }
        #endregion // prepare

        //
        // begin/commit/rollback transaction; advanced
        //
        #region transaction
        public override bool IsTransactionActive()
        {
            // True from Begin until Commit, Rollback or Close.
            if (_trx == null)
                return false;
            return true;
        }
        public override void Begin()
        {
            // this is a bug prevention
            if (_trx != null)
                _trx.Rollback();
            // Needs an open connection; a second Begin discards the work of the first transaction.
            _trx = _conn.BeginTransaction();
        }
        public override void Commit()
        {
            // Commit and Rollback with no transaction are no-ops; clearing _trx afterwards makes
            // later executions run with a null transaction.
            if (_trx == null)
                return;
            _trx.Commit();
            _trx = null;
        }
        public override void Rollback()
        {
            if (_trx == null)
                return;
            _trx.Rollback();
            _trx = null;
        }
        #endregion    // transaction

        //
        // execute stored procedures or prepare-executed sql
        //
        #region execute
        public override DatabaseReturnValue ExecuteNonQuery(SpCallingSequence call)
        {
            // Requires PrepareNonQuery or PrepareQuery first; -1 leaves the provider's default
            // timeout in place.
            if (_commandTimeout != -1)
                _cmdReady.CommandTimeout = _commandTimeout;
            DatabaseReturnValue retVal = new DatabaseReturnValue();
            // Assigned on every call, so the command joins the current transaction or, after a
            // commit, leaves it.
            _cmdReady.Transaction = _trx;
            // Result holds the count the provider reports for the statement.
            retVal.Result = _cmdReady.ExecuteNonQuery();

            // for others that should not be here
            if (_storedProcedure) {
                // For stored procedures the iv_retCode value becomes ReturnValue; an
                // IndexOutOfRangeException is taken to mean no such parameter, and any other error
                // is reported in ErrorMessage instead of being thrown.
                try {
                    retVal.ReturnValue = _cmdReady.Parameters[RetCodeName].Value;
                }
                catch (UserCancelException) {
                    // UserCancelException is rethrown before the general catch so cancellation
                    // still propagates.
                    throw;
                }
                catch (IndexOutOfRangeException) {
                    // no return code parameter
                }
                catch (Exception e) {
                    retVal.ErrorMessage = "OracleExecuteNonQuery:retCode = " + e.Message;
                }
            }
            // Output values are copied back by name into the caller's DatabaseParameter objects,
            // only when OutputPresent is set; a failure on one parameter is swallowed and the loop
            // carries on with the rest.
            if (call != null) {
                if (call.OutputPresent) {
                    for (int i = 0; i < call.Count; i++) {
                        DatabaseParameter par = call[i];
                        if (par.Output)
                            try {
                                par.Value = _cmdReady.Parameters[par.Name].Value;
                            }
                            catch (UserCancelException) {
                                throw;
                            }
                            catch (Exception) {
                                // not to worry; probably use of output on non-output parameter
                            }
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Dispatch is on the exact runtime type: a DataTable or DataSet subclass matches none of
        /// the checks and, like any other type, returns 0 without running the query.
        /// </summary>
        public override int ExecuteQuery(object result)
        {
            if (_commandTimeout != -1)
                _da.SelectCommand.CommandTimeout = _commandTimeout;
            _da.SelectCommand.Transaction = _trx;
            if (result.GetType() == typeof(DataTable))
                return _da.Fill((DataTable)result);
            if (result.GetType() == typeof(DataSet))
                return _da.Fill((DataSet)result);
            // instead of DataView, move up to DataTable
            if (result.GetType() == typeof(DataView)) {
                DataView dv = (DataView)result;
                // For a DataView, its underlying Table is filled, and the view reflects the new
                // rows.
                return _da.Fill(dv.Table);
            }
            return 0;
        }

        // insert, update and delete are generated from the last query's select
        private void _buildChangeCommands()
        {
            // The builder derives its SQL from the select currently on the adapter, so the
            // generated commands target whatever that select read.
            OracleCommandBuilder builder = new OracleCommandBuilder(_da);
            _da.InsertCommand = builder.GetInsertCommand();
            _da.UpdateCommand = builder.GetUpdateCommand();
            _da.DeleteCommand = builder.GetDeleteCommand();
        }

        /// <summary>
        /// ReturnValue holds the row count that Update reports; errors other than cancellation end
        /// up in ErrorMessage instead of being thrown.
        /// </summary>
        public override DatabaseReturnValue CommitChanges(DataSet ds)
        {
            DatabaseReturnValue retVal = new DatabaseReturnValue();
            try {
                _buildChangeCommands();
                retVal.ReturnValue = _da.Update(ds);
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                retVal.ErrorMessage = "OracleCommitChanges error: " + e.Message;
            }
            return retVal;
        }
        /// <summary>
        /// Same as the DataSet overload, applied to a single table.
        /// </summary>
        public override DatabaseReturnValue CommitChanges(DataTable dt)
        {
            DatabaseReturnValue retVal = new DatabaseReturnValue();
            try {
                _buildChangeCommands();
                retVal.ReturnValue = _da.Update(dt);
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                retVal.ErrorMessage = "OracleCommitChanges error: " + e.Message;
            }
            return retVal;
        }
        #endregion // execute

        //
        // prepare-execute construct
        //

        #region prepare-execute
        public override void CommandText(string val)
        {
            // These setters act on whichever command the last Prepare call chose.
            _cmdReady.CommandText = val;
        }
        public override void CommandType(CommandType type)
        {
            _cmdReady.CommandType = type;
        }
        public override void ParametersClear()
        {
            // Parameters stay on the reused command between executions, so clear them before
            // adding a different set.
            _cmdReady.Parameters.Clear();
        }
        public override void ParametersAdd(string name, DbType type, object val)
        {
            // The provider infers the type from the value; DbType.Object means keep that inferred
            // type.
            OracleParameter par = new OracleParameter(name, val);
            if (type != DbType.Object)
                par.DbType = type;
            _cmdReady.Parameters.Add(par);
        }
        public override void ParametersAdd(string name, object val)
        {
            OracleParameter par = new OracleParameter(name, val);
            _cmdReady.Parameters.Add(par);
        }
        public override void ParametersAdd(DatabaseParameter par)
        {
            OracleParameter p = null;
            string parameterName = par.Name;
            // skip "@" prefix in name if given
            if (parameterName[0] == '@')
                parameterName = parameterName.Substring(1);
            if (par.Value != null) {
                // Float and double get explicit Single and Double types; other values go through
                // the DbType mapping below.
                if (par.Value.GetType() == typeof(float)) {
                    p = new OracleParameter(parameterName, OracleDbType.Single);
                    p.Value = par.Value;
                }
                else if (par.Value.GetType() == typeof(double)) {
                    p = new OracleParameter(parameterName, OracleDbType.Double);
                    p.Value = par.Value;
                }
                else {
                    p = new OracleParameter(parameterName, par.Value);
                    // String or undefined (0) types become Varchar2 sized to the value's text
                    // length: "abc" gives Size 3.
                    if (par.Type == DbType.String || (int)par.Type == 0) {            // 0 for undefined
                        p.OracleDbType = OracleDbType.Varchar2;
                        p.Size = par.Value.ToString().Length;
                    }
                    else if (par.Type == DbType.Object) {
                        // Object maps to Varchar2 but, unlike the string case, without a size.
                        p.OracleDbType = OracleDbType.Varchar2;
                    }
                    else
                        p.DbType = par.Type;
                }
            }
            else {
                // With a null value there is nothing to measure, so a string or undefined type
                // takes its size from par.Size.
                p = new OracleParameter(parameterName, par.Value);
                // Oracle does not know "Undefined"
                if (par.Type == DbType.String || (int)par.Type == 0) {            // 0 for undefined
                    p.OracleDbType = OracleDbType.Varchar2;
                    p.Size = par.Size;
                }
                else if (par.Type == DbType.Object)
                    p.OracleDbType = OracleDbType.Varchar2;
                else
                    p.DbType = par.Type;
            }
            if (par.Output) {
                // Output parameters become RefCursor when Cursor is set, as with QueryParameter;
                // string or undefined outputs get Varchar2 with par.Size, which sets the buffer
                // for the returned text.
                p.Direction = ParameterDirection.Output;
                if (par.Cursor)
                    p.OracleDbType = OracleDbType.RefCursor;
                // this is for Object; temporarily force conventional type, and size it
                else if (par.Type == DbType.String || (int)par.Type == 0) {
                    p.OracleDbType = OracleDbType.Varchar2;
                    p.Size = par.Size;
                }
            }
            
            // Set last, so a RetCode parameter gets ReturnValue direction even if Output is also
            // set.
            if (par.RetCode) {
                p.Direction = ParameterDirection.ReturnValue;
            }

            _cmdReady.Parameters.Add(p);
        }
        public override void ParameterValue(string name, object val)
        {
            // Looks the parameter up by name on the command chosen by the last Prepare call.
            _cmdReady.Parameters[name].Value = val;
        }
        #endregion // prepare-execute

        //
        // query functions
        //

        #region queries
        // query with non-query; individual method
        public override DatabaseReturnValue ExecuteNonQuery(string sql, params object[] list)
        {
            // IsStoredProcedure takes sql by ref and may rewrite it; its result sets the command
            // type.
            bool sp = IsStoredProcedure(ref sql);
            OracleCommand queryCmd = new OracleCommand();
            // A new command on the shared connection; the current transaction is not assigned to
            // it.
            queryCmd.Connection = _conn;
            queryCmd.CommandText = sql;
            queryCmd.CommandType = sp ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
            if (_commandTimeout != -1)
                queryCmd.CommandTimeout = _commandTimeout;
            if (list != null) {
                for (int q = 0; q < list.Length; q++) {
                    // Each item must be a string "name=value": "id = 5" gives name "id" and value
                    // "5", an item without '=' gets a null value, and anything after a second '='
                    // is dropped.
                    string[] strval = ((string)list[q]).Split('=');
                    queryCmd.Parameters.Add(new OracleParameter(strval[0].Trim(), strval.Length > 1 ? strval[1].Trim() : null));
                }
            }
            DatabaseReturnValue retVal = new DatabaseReturnValue();
            try {
                retVal.Result = queryCmd.ExecuteNonQuery();
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                // The error is both kept in _status and returned in ErrorMessage.
                _status = "non-query: error " + e.Message;
                retVal.ErrorMessage = _status;
            }
            return retVal;
        }

        // query table without pre-written text query
        public override DataTable ExecuteQuery(string sql, params object[] list)
        {
            // On failure the table comes back empty, and the error is kept only in _status.
            DataTable dt = new DataTable();
            // no writelog; the caller may call repeatedly - barrage of errors on screen
            bool sp = IsStoredProcedure(ref sql);
            // A local adapter, so the shared _da and its select, which _buildChangeCommands relies
            // on, stay untouched.
            OracleDataAdapter da = new OracleDataAdapter();
            da.SelectCommand = new OracleCommand();
            da.SelectCommand.Connection = _conn;
            da.SelectCommand.CommandText = sql;
            da.SelectCommand.CommandType = sp ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
            if (_commandTimeout != -1)
                da.SelectCommand.CommandTimeout = _commandTimeout;
            if (list != null) {
                for (int q = 0; q < list.Length; q++) {
                    string[] strval = ((string)list[q]).Split('=');
                    da.SelectCommand.Parameters.Add(new OracleParameter(strval[0].Trim(), strval.Length > 1 ? strval[1].Trim() : null));
                }
            }
            try {
                da.Fill(dt);
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _status = "ExecuteQuery table error " + e.Message;
            }
            return dt;
        }

        // query dataset without pre-written text query
        public override DataSet ExecuteQueryDS(string sql, params object[] list)
        {
            // The same as ExecuteQuery, but errors are logged through _writeLog instead of being
            // kept in _status.
            DataSet ds = new DataSet();
            bool sp = IsStoredProcedure(ref sql);
            OracleDataAdapter da = new OracleDataAdapter();
            da.SelectCommand = new OracleCommand();
            da.SelectCommand.Connection = _conn;
            da.SelectCommand.CommandText = sql;
            da.SelectCommand.CommandType = sp ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
            if (_commandTimeout != -1)
                da.SelectCommand.CommandTimeout = _commandTimeout;
            if (list != null) {
                for (int q = 0; q < list.Length; q++) {
                    string[] strval = ((string)list[q]).Split('=');
                    da.SelectCommand.Parameters.Add(new OracleParameter(strval[0].Trim(), strval.Length > 1 ? strval[1].Trim() : null));
                }
            }
            try {
                da.Fill(ds);
            }
            catch (UserCancelException) {
                throw;
            }
            catch (Exception e) {
                _writeLog("query dataset: error " + e.Message);
            }
            return ds;
        }

        public override string SelectSampleFromTable(string tableName)
        {
            // rownum <= 100 returns at most the first 100 rows; tableName is placed into the text
            // as given.
            return String.Format("select * from {0} where rownum <= 100", tableName);
        }

        #endregion // queries

        //
        // security and administration
        // dummy
        //

        #region security
        public override bool AdminGrantAccess()
        {
            // Returns true without checking anything.
            return true;
        }
        #endregion // security

        //
        // diagnostics
        // dummy
        public override bool IsObjectExisting(string name, string type)
        {
            // Returns true for any name and type.
            return true;
        }

    }
}

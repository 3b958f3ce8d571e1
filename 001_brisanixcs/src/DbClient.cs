/*
 * Wraps a database-engine-specific server object (SQL, Oracle or Access) behind one client that
 * opens connections, runs text or stored-procedure requests, and formats query results as XML,
 * JSON, CSV or key/value text. The constructors pick the engine, and _initialize creates the
 * matching server object, which then holds the connection settings, command and parameters. Every
 * execution path goes proxy method, then work method, then _connect, then parameter building, then
 * the server call. The work method connects on demand, so callers need not call Connect first.
 * Errors are mostly recorded in LastError, LastErrorCode and Status and written to a log rather
 * than thrown, but UserCancelException is always rethrown.
 */
using GenericUtilities;
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace DbServices
{
    public class DbClient : IDisposable
    {
        /// <summary>
        /// invalid is what the OLE DB type names map to, and _initialize rejects it, so no client
        /// can be built for that value.
        /// </summary>
        public enum DbClientType { invalid = 0, sql, oracle, access }

        /// <summary>
        /// -1 means no lock timeout is set: _connect then issues no "set lock_timeout" statement.
        /// </summary>
        private int _lockTimeout = -1;
        /// <summary>
        /// Fallback command timeout used by _setCommandTimeout when a call passes -1; -1 here means
        /// none is pushed to the server object.
        /// </summary>
        private int _commandTimeout = -1;
        /// <summary>
        /// Set by both _buildParameterList overloads; _parseRequest reads it to decide whether the
        /// request still needs setting up as plain command text.
        /// </summary>
        private bool _spRequest;
        /// <summary>
        /// Value returned by the server object's ExecuteQuery; the query proxies return a result
        /// only when it is above zero.
        /// </summary>
        private int _response;
        private bool _reportAllErrors = true;
        private DatabaseServer _dbServer;
        /// <summary>
        /// _text is a working copy of a text request that IsStoredProcedure may rewrite by
        /// reference; _lastSql holds only text requests and is null after a stored-procedure call
        /// sequence.
        /// </summary>
        private string _text, _lastSql;
        /// <summary>
        /// The latest status or error message; _writeLog always writes this field, so each path
        /// sets it before logging.
        /// </summary>
        private string _status = "";
        private string _lastError;
        private int _lastErrorCode;
        private Logger _logger;
        /// <summary>
        /// Set only by the DataTable query path; the DataSet and non-query paths leave it
        /// unchanged.
        /// </summary>
        private bool _emptySet;

        private string _isql = "ISQL";
        private bool _buildCustomErrors;
        private string _tableNameSelected = string.Empty;
        private DbClientType _dbType;
        /// <summary>
        /// Tracks connection state for _connect, which returns at once when it is already true.
        /// </summary>
        private bool _open;
        /// <summary>
        /// Used by every result formatter for DateTime values, e.g. 5 March 2021 14:07:09 becomes
        /// "2021/03/05 14:07:09".
        /// </summary>
        private string _dateTimeFormatter = "yyyy/MM/dd HH:mm:ss";

        /// <summary>
        /// Accepts a type name such as "sql", "Oracle" or " access "; the name is trimmed and
        /// lower-cased before matching.
        /// </summary>
        public DbClient(string type)
        {
            _dbType = _translateServerType(type);
            _initialize();
        }
        public DbClient(DbClientType dbType)
        {
            _dbType = dbType;
            _initialize();
        }
        /// <summary>
        /// Copies the connection settings and command timeout from another client into a new server
        /// object of the same engine; LockTimeout, Logger and ReportAllErrors start at their
        /// defaults.
        /// </summary>
        public DbClient(DbClient db)
            : this(db.ServerType)
        {
            this.ServerAddress = db.ServerAddress;
            this.Catalog = db.Catalog;
            this.Security = db.Security;
            this.Username = db.Username;
            this.Password = db.Password;
            this.ConnectionTimeout = db.ConnectionTimeout;
            this.CommandTimeout = db.CommandTimeout;
        }
        /// <summary>
        /// Takes engine type, address, catalog and credentials from the connection settings;
        /// Security and Trusted keep whatever the new server object gives them unless a username is
        /// present.
        /// </summary>
        public DbClient(ConnectionSettings conn)
            : this(conn.ConnInfo.Server.Type)
        {
            this.ServerAddress = conn.ConnInfo.Server.IpAddress;
            this.Catalog = conn.ConnInfo.Catalog;
            this.Username = conn.ConnInfo.Server.Username;
            this.Password = conn.ConnInfo.Server.Password;
            // A non-empty username switches the server object to login authentication, so
            // integrated security is turned off and Security cleared.
            if (Username.Length > 0)
                { Trusted = false; Security = null; }
        }

        /// <summary>
        /// Must run before any property is used, because nearly every property and method goes
        /// through _dbServer.
        /// </summary>
        protected void _initialize()
        {
            switch (_dbType)
            {
                case DbClientType.sql: _dbServer = new SqlDatabaseServer(); break;
                case DbClientType.oracle: _dbServer = new OracleDatabaseServer(); break;
                case DbClientType.access: _dbServer = new AccessDatabaseServer(); break;
                default: throw new ApplicationException("Unknown database engine type used");
            }
            // Keeps the server object's error-reporting flag in step with the client's; the
            // ReportAllErrors setter does the same later.
            _dbServer.ReportAllErrors = _reportAllErrors;
        }
        /// <summary>
        /// Throws for any unknown name. An empty or whitespace name throws too, because it matches
        /// no case.
        /// </summary>
        protected DbClientType _translateServerType(string type)
        {
            switch (type.Trim().ToLower())
            {
                // These names map to invalid, which makes _initialize throw, so "sqloledb" fails
                // as an unknown engine type in the end.
                case "sqloledb": case "oracleoledb": return DbClientType.invalid;
                case "sql": return DbClientType.sql;
                case "oracle": return DbClientType.oracle;
                case "access": return DbClientType.access;

                default: throw new ApplicationException("Unknown database engine type used");
            }
        }
        /// <summary>
        /// Closes the connection and drops the server object. Close errors are logged rather than
        /// thrown, except a user cancellation.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _dbServer.Close();
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _status = "Dispose: " + ex.Message;
                _writeLog(_reportAllErrors);
            }
            // After this, any property that delegates to _dbServer throws a
            // NullReferenceException; only the methods that check for null return false instead.
            _dbServer = null;
        }
        //************** properties ******************
        public int SPID => _dbServer.SPID;
        /// <summary>
        /// These properties read and write the server object directly, so set them after
        /// construction and before connecting.
        /// </summary>
        public string ConnectionString { get { return _dbServer.ConnectionString; } set { _dbServer.ConnectionString = value; } }
        public string ServerAddress { get { return _dbServer.ServerAddress; } set { _dbServer.ServerAddress = value; } }
        public string Username { get { return _dbServer.Username; } set { _dbServer.Username = value; } }
        public string Password { get { return _dbServer.Password; } set { _dbServer.Password = value; } }
        public string Catalog { get { return _dbServer.Catalog; } set { _dbServer.Catalog = value; } }
        public string Security { get { return _dbServer.Security; } set { _dbServer.Security = value; } }
        public bool Trusted { get { return _dbServer.Trusted; } set { _dbServer.Trusted = value; } }
        public int ConnectionTimeout { get { return _dbServer.ConnectionTimeout; } set { _dbServer.ConnectionTimeout = value; } }

        /// <summary>
        /// Read by _connect only, so changing it affects the next connection and not an open one.
        /// </summary>
        public int LockTimeout { get { return _lockTimeout; } set { _lockTimeout = value; } }
        public int CommandTimeout { get { return _commandTimeout; } set { _commandTimeout = value; } }

        public string Status { get { return _status; } set { _status = value; } }
        public string LastError { get { return _lastError; } set { _lastError = value; } }
        public int LastErrorCode { get { return _lastErrorCode; } set { _lastErrorCode = value; } }
        /// <summary>
        /// True when the last operation stored a non-zero error code. Each public operation clears
        /// the code first, so this reflects only the latest call.
        /// </summary>
        public bool IsError
        {
            get
            {
                if (_lastErrorCode != 0)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Becomes true only after a successful _connect and false again on any disconnect or
        /// failed connect.
        /// </summary>
        public bool Open => _open;

        public bool ReportAllErrors
        {
            get { return _reportAllErrors; }
            // Forwards the flag so the server object reports in the same way as the client.
            set { _reportAllErrors = value; _dbServer.ReportAllErrors = _reportAllErrors; }
        }
        public string ISQL { get { return _isql; } set { _isql = value; } }
        public string DateTimeFormatter { get { return _dateTimeFormatter; } set { _dateTimeFormatter = value; } }
        public bool BuildCustomErrors { get { return _buildCustomErrors; } set { _buildCustomErrors = value; } }
        /// <summary>
        /// Passes the logger on to the server object; while it is null, _writeLog falls back to the
        /// static LogMaster.
        /// </summary>
        public Logger Logger { get { return _logger; } set { _logger = value; _dbServer.Logger = _logger; } }
        /// <summary>
        /// Null after a call made with a stored-procedure calling sequence, because the proxies
        /// store only the text argument.
        /// </summary>
        public string LastSql { get { return _lastSql; } }
        public DbClientType ServerType => _dbType;
        public string TableNameSelected { get { return _tableNameSelected; } set { _tableNameSelected = value; } }
        /// <summary>
        /// True after a DataTable query that failed or returned a non-positive response; the
        /// DataSet and non-query paths do not update it.
        /// </summary>
        public bool EmptySet => _emptySet;
        /// <summary>
        /// Opens a connection to server and database
        /// </summary>
        public void Connect()
        {
            // The success flag is dropped; check Open or IsError afterwards. A connection that is
            // already open is kept as it is.
            _connect();
        }
        /// <summary>
        /// Opens a connection to server and database with connection string given
        /// </summary>
        public void Connect(string connStr)
        {
            // The new connection string only takes effect if the client is not open yet, since
            // _connect returns early when it is.
            _dbServer.ConnectionString = connStr;
            _connect();
        }
        /// <summary>
        /// Closes connection to server and database
        /// </summary>
        public void Disconnect()
        {
            // Failures are stored in LastError and Status rather than thrown, except
            // UserCancelException.
            _disconnect();
        }
        /// <summary>
        /// Begin transaction
        /// </summary>
        public void BeginTransaction()
        {
            // The transaction calls have no catch, so any exception from the server object reaches
            // the caller directly.
            _lastErrorCode = 0;
            _dbServer.Begin();
        }
        /// <summary>
        /// Commit transaction
        /// </summary>
        public void Commit()
        {
            _lastErrorCode = 0;
            _dbServer.Commit();
        }
        /// <summary>
        /// Rollback transaction
        /// </summary>
        public void Rollback()
        {
            _lastErrorCode = 0;
            _dbServer.Rollback();
        }
        /// <summary>
        /// Executes non-query command using string for execution
        /// </summary>
        public DatabaseReturnValue ExecuteNonQuery(string text) { return _proxyExecuteNonQuery(text, null, -1, -1, true); }
        /// <summary>
        /// The shorter overloads pass -1 for both timeouts, so _setCommandTimeout falls back to
        /// CommandTimeout, and reportError defaults to true.
        /// </summary>
        public DatabaseReturnValue ExecuteNonQuery(string text, bool reportError) { return _proxyExecuteNonQuery(text, null, -1, -1, reportError); }
        /// <summary>
        /// Executes non-query command using stored procedure call sequence
        /// </summary>
        public DatabaseReturnValue ExecuteNonQuery(SpCallingSequence call) { return _proxyExecuteNonQuery(null, call, -1, -1, true); }
        public DatabaseReturnValue ExecuteNonQuery(SpCallingSequence call, bool reportError) { return _proxyExecuteNonQuery(null, call, -1, -1, reportError); }
        public DatabaseReturnValue ExecuteNonQuery(string text, int lockTimeout, int cmdTimeout) { return _proxyExecuteNonQuery(text, null, lockTimeout, cmdTimeout, true); }
        public DatabaseReturnValue ExecuteNonQuery(string text, int lockTimeout, int cmdTimeout, bool reportError)
            { return _proxyExecuteNonQuery(text, null, lockTimeout, cmdTimeout, reportError); }
        public DatabaseReturnValue ExecuteNonQuery(SpCallingSequence call, int lockTimeout, int cmdTimeout)
            { return _proxyExecuteNonQuery(null, call, lockTimeout, cmdTimeout, true); }
        public DatabaseReturnValue ExecuteNonQuery(SpCallingSequence call, int lockTimeout, int cmdTimeout, bool reportError)
            { return _proxyExecuteNonQuery(null, call, lockTimeout, cmdTimeout, reportError); }

        /// <summary>
        /// Returns null for the invalid engine type; the other types get a manager bound to this
        /// client.
        /// </summary>
        public DDLmanagerBase CreateDDLmanager()
        {
            switch (_dbType)
            {
                case DbClientType.sql: return new DDLmanagerSql(this);
                case DbClientType.oracle: return new DDLmanagerOracle(this);
                case DbClientType.access: return new DDLmanagerAccess(this);
                default: return null;
            }
        }
        /// <summary>
        /// Returns true without changes when a table of that name already exists.
        /// </summary>
        public bool CreateTable( string name)
        {
            _lastErrorCode = 0;
            if (IsObjectExisting(name, "table"))
                return true;

            // The name is formatted straight into the statement, so it must already be a valid
            // table name for the engine.
            ExecuteNonQuery(string.Format("create table {0} (id int)", name));
            // Success is judged by LastError, which _executeNonQueryWork clears after connecting
            // and sets when the statement throws.
            if (this.LastError == null)
                return true;
            return false;
        }
        public bool CreateTableHibernate(object obj)
        {
            _lastErrorCode = 0;
            // After Dispose the server object is null, so this returns false instead of throwing;
            // DropTable and the other Hibernate methods check in the same way.
            if (_dbServer == null)
                return false;
            return _dbServer.CreateTableHibernate(obj);
        }
        public bool DropTable(string name)
        {
            _lastErrorCode = 0;
            if (_dbServer == null)
                return false;
            // Dropping a table that does not exist counts as success.
            if (!IsObjectExisting(name, "table"))
                return true;
            var ret = ExecuteNonQuery(string.Format("drop table {0}", name));
            if (!ret.IsError)
                return true;
            return false;
        }
        public bool AddToTable(string name, string id)
        {
            _lastErrorCode = 0;
            // The id is formatted in verbatim, so string ids must arrive with their own quotes.
            var ret = ExecuteNonQuery(string.Format("insert into {0}(ID) values({1})", name, id));
            if (!ret.IsError)
                return true;
            return false;
        }
        public bool AddToTableHibernate(object obj)
        {
            if (_dbServer == null)
                return false;
            return _dbServer.AddToTableHibernate(obj);
        }
        public bool UpdateTableHibernate(object obj)
        {
            if (_dbServer == null)
                return false;
            return _dbServer.UpdateTableHibernate(obj);
        }
        public bool RemoveFromTableHibernate(object obj)
        {
            if (_dbServer == null)
                return false;
            return _dbServer.RemoveFromTableHibernate(obj);
        }
        public bool ClearTable(string name)
        {
            // Deletes every row but keeps the table.
            var ret = ExecuteNonQuery(string.Format("delete from {0}", name));
            if (!ret.IsError)
                return true;
            return false;
        }
        public string SelectSampleFromTable(string tableName)
        {
            return _dbServer.SelectSampleFromTable(tableName);
        }
        public DataTable CollectMetadataForObject(string name)
        {
            // "U" is the default object type passed when the caller gives none.
            return CollectMetadataForObject(name, "U");
        }
        public DataTable CollectMetadataForObject(string name, string type)
        {
            return _dbServer.CollectMetadataForObject(name, type);
        }
        public SpInformation CollectMetadata(string name)
        {
            // Uses the same "U" default as CollectMetadataForObject(name).
            return _dbServer.CollectMetadata(name, "U");
        }
        public SpInformation CollectMetadata(string name, string type)
        {
            return _dbServer.CollectMetadata(name, type);
        }
        public string[] CollectObjectNames(string type)
        {
            return _dbServer.CollectObjectNames(type);
        }
        /// <summary>
        /// Executes query sql command with string
        /// </summary>
        public DataTable ExecuteQuery(string text) { return _proxyExecuteQuery(text, null, -1, -1, true); }
        public DataTable ExecuteQuery(string text, bool reportError) { return _proxyExecuteQuery(text, null, -1, -1, reportError); }
        /// <summary>
        /// Executes query command with stored procedure call sequence
        /// </summary>
        public DataTable ExecuteQuery(SpCallingSequence call) { return _proxyExecuteQuery(null, call, -1, -1, true); }
        public DataTable ExecuteQuery(SpCallingSequence call, bool reportError) { return _proxyExecuteQuery(null, call, -1, -1, reportError); }
        public DataTable ExecuteQuery(string text, int lockTimeout, int cmdTimeout) { return _proxyExecuteQuery(text, null, lockTimeout, cmdTimeout, true); }
        public DataTable ExecuteQuery(string text, int lockTimeout, int cmdTimeout, bool reportError)
            { return _proxyExecuteQuery(text, null, lockTimeout, cmdTimeout, reportError); }
        public DataTable ExecuteQuery(SpCallingSequence call, int lockTimeout, int cmdTimeout)
            { return _proxyExecuteQuery(null, call, lockTimeout, cmdTimeout, true); }
        public DataTable ExecuteQuery(SpCallingSequence call, int lockTimeout, int cmdTimeout, bool reportError)
            { return _proxyExecuteQuery(null, call, lockTimeout, cmdTimeout, reportError); }
        /// <summary>
        /// Executes query command with string and returns one or more data tables
        /// </summary>
        public DataSet ExecuteQueryDS(string text) { return _proxyExecuteQueryDS(text, null, -1, -1, true); }
        public DataSet ExecuteQueryDS(string text, bool reportError) { return _proxyExecuteQueryDS(text, null, -1, -1, reportError); }
        /// <summary>
        /// Executes query command with stored procedure call sequence and returns one or more data tables
        /// </summary>
        public DataSet ExecuteQueryDS(SpCallingSequence call) { return _proxyExecuteQueryDS(null, call, -1, -1, true); }
        public DataSet ExecuteQueryDS(SpCallingSequence call, bool reportError) { return _proxyExecuteQueryDS(null, call, -1, -1, reportError); }
        public DataSet ExecuteQueryDS(string text, int lockTimeout, int cmdTimeout) { return _proxyExecuteQueryDS(text, null, lockTimeout, cmdTimeout, true); }
        public DataSet ExecuteQueryDS(string text, int lockTimeout, int cmdTimeout, bool reportError)
            { return _proxyExecuteQueryDS(text, null, lockTimeout, cmdTimeout, reportError); }
        public DataSet ExecuteQueryDS(SpCallingSequence call, int lockTimeout, int cmdTimeout)
            { return _proxyExecuteQueryDS(null, call, lockTimeout, cmdTimeout, true); }
        public DataSet ExecuteQueryDS(SpCallingSequence call, int lockTimeout, int cmdTimeout, bool reportError)
            { return _proxyExecuteQueryDS(null, call, lockTimeout, cmdTimeout, reportError); }
        //************** utility functions ******************
        /// <summary>
        /// Returns a count of records in table with tableName
        /// </summary>
        public int GetRecordCount(string tableName)
        {
            // Counts through a column aliased "cnt" so GetIntegerValue can read it by name from
            // row 0.
            var dt = ExecuteQuery(string.Format("select count(*) as cnt from {0}", tableName));
            if (dt == null)
                return 0;
            // A failed or non-positive query gives a null table and so a count of 0; a table that
            // cannot be read also falls back to 0.
            return GetIntegerValue(dt, 0, "cnt", 0);
        }
        /// <summary>
        /// Returns an string value from result data table using either numerical or label reference for column
        /// </summary>
        public string GetStringValue(DataTable dt, int rowIndex, string colName)
        {
            if (dt == null)
                return string.Empty;
            // Out-of-range rows give an empty string, e.g. rowIndex 3 on a two-row table.
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                return string.Empty;
            var row = dt.Rows[rowIndex];
            return Utilities.GetStringValue(row, colName);
        }
        public string GetStringValue(DataTable dt, int rowIndex, int colIndex)
        {
            if (dt == null)
                return string.Empty;
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                return string.Empty;
            var row = dt.Rows[rowIndex];
            return Utilities.GetStringValue(row, colIndex);
        }
        /// <summary>
        /// Returns a number value from result data table using either numerical or label reference for column
        /// </summary>
        public int GetIntegerValue(DataTable dt, int rowIndex, string colName, int def)
        {
            // The caller's def is returned for a null table or a bad row index; the column lookup
            // itself is left to Utilities.
            if (dt == null)
                return def;
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                return def;
            var row = dt.Rows[rowIndex];
            return Utilities.GetNumericValue(row, colName, def);
        }
        public int GetIntegerValue(DataTable dt, int rowIndex, int colInx, int def)
        {
            if (dt == null)
                return def;
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                return def;
            var row = dt.Rows[rowIndex];
            return Utilities.GetNumericValue(row, colInx, def);
        }
        public double GetDoubleValue(DataTable dt, int rowIndex, string colName, double def)
        {
            if (dt == null)
                return def;
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                return def;
            var row = dt.Rows[rowIndex];
            return Utilities.GetDoubleValue(row, colName, def);
        }
        public double GetDoubleValue(DataTable dt, int rowIndex, int colInx, double def)
        {
            if (dt == null)
                return def;
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                return def;
            var row = dt.Rows[rowIndex];
            return Utilities.GetDoubleValue(row, colInx, def);
        }
        /// <summary>
        /// Returns a datetime value from result data table using either numerical or label reference for column
        /// </summary>
        public DateTime GetDatetimeValue(DataTable dt, int rowIndex, string colName)
        {
            // DateTime.MinValue stands for "no value" when the table is null or the row is out of
            // range.
            if (dt == null)
                return DateTime.MinValue;
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                return DateTime.MinValue;
            var row = dt.Rows[rowIndex];
            return Utilities.GetDatetimeValue(row, colName);
        }
        public DateTime GetDatetimeValue(DataTable dt, int rowIndex, int colIndex)
        {
            if (dt == null)
                return DateTime.MinValue;
            if (rowIndex < 0 || rowIndex >= dt.Rows.Count)
                return DateTime.MinValue;
            var row = dt.Rows[rowIndex];
            return Utilities.GetDatetimeValue(row, colIndex);
        }
        /// <summary>
        /// Delegates the saving of DataSet changes to the engine-specific server object.
        /// </summary>
        public DatabaseReturnValue CommitChanges(DataSet ds)
        {
            return _dbServer.CommitChanges(ds);
        }
        public DatabaseReturnValue CommitChanges(DataTable dt)
        {
            return _dbServer.CommitChanges(dt);
        }
        //******************** protected and private functions **********************
        private bool _connect()
        {
            // Clears the error code first so IsError after a successful connect is false.
            _lastErrorCode = 0;
            // Lets every execution path call this on each request without reopening an open
            // connection.
            if(_open) 
                return true;
            // Runs before the try block, so an exception here reaches the caller and is not
            // recorded in LastError.
            _dbServer.StartConnection();
            try
            {
                _status = "attempting to connect ...";
                _dbServer.Open();
                _open = true;
                _lastError = null;
                // For server "db01" and catalog "sales" the status reads "connected to DB01,
                // database SALES"; an empty catalog leaves off the database part.
                _status = string.Format("connected to {0}{1}", _dbServer.ServerAddress.ToUpper(),
                   _dbServer.Catalog != "" ? string.Format(", database {0}", _dbServer.Catalog.ToUpper()) : "");
                // Fetches the server process ID that _formatID puts in front of log lines.
                _dbServer.GetSPID();
                _writeLog(_reportAllErrors);
                // Applies the stored LockTimeout once per connection, not per command.
                _setLockTimeout(_lockTimeout);
            }
            catch (ObjectDisposedException oe)
            {
                // A disposed connection is cleaned up but not passed through _disconnect.
                _lastError = oe.Message;
                _lastErrorCode = oe.HResult;
                _status = string.Format("ERROR: db_connect_error_disposed: {0}", oe.Message);
                _writeLog(_reportAllErrors);
                _dbServer.CleanUp();
                _open = false;
            }
            catch (UserCancelException)
            {
                // User cancellation always goes up to the caller, so a cancelled connect leaves no
                // error text behind.
                throw;
            }
            catch (Exception e1)
            {
                _lastError = e1.Message;
                _lastErrorCode = e1.HResult;
                _status = string.Format("ERROR: db_connect_error_generic: {0}", e1.Message);
                _writeLog(_reportAllErrors);
                // _disconnect resets _lastErrorCode to 0, so the code is stored again on the next
                // line to keep IsError true.
                _disconnect();
                _lastErrorCode = e1.HResult;
                _open = false;
            }
            return _open;
        }
        /// <summary>
        /// Close the connection to the server database
        /// </summary>
        private void _disconnect()
        {
            // Marks the client closed before trying Close, so Open is false even if Close fails.
            _lastErrorCode = 0;
            _open = false;
            try
            {
                try
                {
                    _dbServer.Close();
                    _status = string.Format("connection to database {0} is closed !!!", this.ServerAddress);
                }
                catch (NullReferenceException ne)
                {
                    _lastError = ne.Message;
                    _lastErrorCode = ne.HResult;
                    _status = string.Format("db_disconnect_error_null_reference: {0}", ne.Message);
                    _writeLog(_reportAllErrors);
                }
                catch (UserCancelException)
                {
                    throw;
                }
                catch (Exception e2)
                {
                    _lastError = e2.Message;
                    _lastErrorCode = e2.HResult;
                    _status = string.Format("db_disconnect_error_generic: {0}", e2.Message);
                    _writeLog(_reportAllErrors);
                }
            }
            finally
            {
                // CleanUp runs even when a UserCancelException is rethrown.
                _dbServer.CleanUp();
            }
        }
        /// <summary>
        /// Returns the filled DataTable only when execution succeeded and the server reported a
        /// response above zero; otherwise it returns null and sets EmptySet.
        /// </summary>
        private DataTable _proxyExecuteQuery(string sql, SpCallingSequence call, int lockTimeout, int cmdTimeout, bool reportError)
        {
            _lastErrorCode = 0;
            _lastSql = sql;
            // With neither text nor call sequence given, it logs the problem and returns null
            // without connecting.
            if (sql == null && call == null)
            {
                _status = "proxyExecuteQuery: null SQL statement specified"; _writeLog(reportError);
                return null;
            }
            // The empty table is passed by reference as an object so _executeQuery can fill a
            // DataTable or a DataSet through the same code.
            object obj = new DataTable();
            bool ret = false;
            try
            {
                if (sql == null)
                    ret = _executeQuery(null, call, ref obj, lockTimeout, cmdTimeout, reportError);
                else
                    ret = _executeQuery(sql, null, ref obj, lockTimeout, cmdTimeout, reportError);
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception e1)
            {
                _status = string.Format("proxyExecuteQuery: {0}", e1.Message); _writeLog(reportError);
            }
            // A response of 0 gives null even when execution succeeded, so callers cannot tell "no
            // rows" from an error without checking IsError.
            if (ret && _response > 0)
            {
                _emptySet = false;
                return (DataTable)obj;
            }
            else
            {
                _emptySet = true;
                return null;
            }
        }
        /// <summary>
        /// The same flow as _proxyExecuteQuery, but with a DataSet so a request returning several
        /// result sets keeps them all.
        /// </summary>
        private DataSet _proxyExecuteQueryDS(string sql, SpCallingSequence call, int lockTimeout, int cmdTimeout, bool reportError)
        {
            _lastErrorCode = 0;
            _lastSql = sql;
            object obj = new DataSet();
            bool ret = false;
            try
            {
                if (sql == null)
                    ret = _executeQuery(null, call, ref obj, lockTimeout, cmdTimeout, reportError);
                else
                    ret = _executeQuery(sql, null, ref obj, lockTimeout, cmdTimeout, reportError);
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception e1)
            {
                _status = string.Format("_proxyExecuteQueryDS: {0}", e1.Message); _writeLog(reportError);
            }
            // Like the DataTable path, a non-positive response gives null.
            if (ret && _response > 0)
                return (DataSet)obj;
            return null;
        }
        /// <summary>
        /// A null text means the call sequence path is taken.
        /// </summary>
        private DatabaseReturnValue _proxyExecuteNonQuery(string sql, SpCallingSequence call, int lockTimeout, int cmdTimeout, bool reportError)
        {
            _lastErrorCode = 0;
            _lastSql = sql;
            DatabaseReturnValue ret = null;
            try
            {
                if (sql == null)
                    ret = _executeNonQueryWork(call, lockTimeout, cmdTimeout, reportError);
                else
                    ret = _executeNonQueryWork(sql, lockTimeout, cmdTimeout, reportError);
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception e1)
            {
                _status = string.Format("proxyExecuteNonQuery: {0}", e1.Message); _writeLog(reportError);
                // Exceptions become a return value with Result and ReturnValue of -1 and the
                // status text as ErrorMessage, so callers always get a non-null result.
                ret = new DatabaseReturnValue(); ret.ErrorMessage = _status; ret.Result = -1; ret.ReturnValue = -1;
                return ret;
            }
            return ret;
        }
        /// <summary>
        /// Connects, prepares the server object for a non-query, sets the timeout, builds the
        /// command from text or call sequence, then executes it.
        /// </summary>
        private DatabaseReturnValue _executeNonQueryWork( string text, SpCallingSequence call, int cmdTimeout, bool reportError)
        {
            _lastErrorCode = 0;
            DatabaseReturnValue ret = null;
            // A failed connect returns -1 with the connect error code and message, taken from the
            // fields _connect has just set.
            if (!_connect()) { return new DatabaseReturnValue(-1, _lastErrorCode, _lastError); }
            _lastError = null;
            // Must come before the command text and parameters are set, as these are built on the
            // prepared command.
            _dbServer.PrepareNonQuery();
            _setCommandTimeout(cmdTimeout);
            // build parameter list
            if (text != null)
            {
                // A parse failure returns a default DatabaseReturnValue whose values come from
                // that class; the failure is only visible in Status.
                if (!_parseRequest(text, false))
                    return new DatabaseReturnValue();
            }
            else
            {
                if (!_buildParameterList(call, false))
                    return new DatabaseReturnValue();
            }
            // ready to execute non-query
            try
            {
                // The call sequence is passed along as given, so it is null for text requests.
                ret = _dbServer.ExecuteNonQuery(call);
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception e1)
            {
                ret = new DatabaseReturnValue();
                _lastError = e1.Message;
                _lastErrorCode = e1.HResult;
                _status = string.Format("db_nonquery_error: {0}", e1.Message);
                ret.ErrorMessage = _status;
                _writeLog(reportError);
            }
            return ret;
        }
        /// <summary>
        /// Both overloads pass only cmdTimeout on; the lock timeout used is the stored LockTimeout
        /// applied in _connect.
        /// </summary>
        private DatabaseReturnValue _executeNonQueryWork(string text, int lockTimeout, int cmdTimeout, bool reportError)
        {
            _lastErrorCode = 0;
            return _executeNonQueryWork(text, null, cmdTimeout, reportError);
        }
        private DatabaseReturnValue _executeNonQueryWork(SpCallingSequence call, int lockTimeout, int cmdTimeout, bool reportError)
        {
            _lastErrorCode = 0;
            return _executeNonQueryWork(null, call, cmdTimeout, reportError);
        }
        /// <summary>
        /// Returns true only when the server's ExecuteQuery did not throw; the proxy also checks
        /// _response before using the result.
        /// </summary>
        private bool _executeQuery(string text, SpCallingSequence call, ref object result, int cmdTimeout, bool reportError)
        {
            _lastErrorCode = 0;
            if (!_connect()) { return false; }
            _lastError = null;
            _dbServer.PrepareQuery();
            _setCommandTimeout(cmdTimeout);
            // build parameter list
            if (text != null)
            {
                if (!_parseRequest(text, true))
                    return false;
            }
            else
            {
                if (!_buildParameterList(call, true))
                    return false;
            }
            // ready to execute
            try
            {
                // Stores the server's response in the shared field read by both proxies.
                _response = _dbServer.ExecuteQuery(result);
                return true;
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception e1)
            {
                _lastError = e1.Message;
                _lastErrorCode = e1.HResult;
                _status = string.Format("db_query_error: {0}", e1.Message);
                _writeLog(reportError);
            }
            return false;
        }
        /// <summary>
        /// Passes text, call, result and command timeout on to the five-argument overload.
        /// </summary>
        private bool _executeQuery(string text, SpCallingSequence call, ref object result, int lockTimeout, int cmdTimeout, bool reportError)
        {
            _lastErrorCode = 0;
            return _executeQuery(text, call, ref result, cmdTimeout, reportError);
        }
        /// <summary>
        /// Decides whether a text request is a stored-procedure call or plain SQL and sets up the
        /// server command to match.
        /// </summary>
        private bool _parseRequest(string text, bool query)
        {
            _spRequest = false;
            _text = text;
            // The server object may rewrite _text by reference, e.g. to strip a call keyword,
            // before it is split into name and parameters.
            if (_dbServer.IsStoredProcedure(ref _text))
            {
                if (!_buildParameterList(query))
                    return false;
            }
            // Reached as plain text when the server object did not see a stored procedure; a
            // successful _buildParameterList sets _spRequest and skips this.
            if (!_spRequest)
            {
                _dbServer.CommandText(_text);
                _dbServer.CommandType(CommandType.Text);
                _dbServer.ParametersClear();
            }
            return true;
        }
        private bool _buildParameterList(bool query)
        {
            string spName = null, parms = null;
            // Only the first space splits; "MYPROC 10, 'abc'" gives spName "MYPROC" and parms "10,
            // 'abc'", and text with no space is a call with no arguments.
            int inx = _text.IndexOf(" ");
            if (inx != -1)
            {
                spName = _text.Substring(0, inx).Trim().ToUpper();
                parms = _text.Substring(inx + 1);
            }
            else
                spName = _text.Trim().ToUpper();
            //----------------
            if (spName != null)
            {
                // lookup already registered list
                SpInformation spInfo = _dbServer.FindStoredProcedure(spName);
                // The cached procedure list is checked first, and metadata is fetched from the
                // server only on a miss.
                if (spInfo == null)
                    spInfo = _dbServer.CollectMetadata(spName);
                // Information without Metadata set is treated as unknown, so the arguments are
                // added as untyped DbType.Object parameters.
                if (spInfo != null && !spInfo.Metadata)
                    spInfo = null;
                _dbServer.CommandText(spName);
                _dbServer.CommandType(CommandType.StoredProcedure);
                _dbServer.ParametersClear();
                if (spInfo != null)
                {
                    // Non-query calls get a return-code parameter first, so it comes before the
                    // declared parameters in the list.
                    if (!query)
                    {
                        var p = new DatabaseParameter();
                        p.Name = _dbServer.RetCodeName;
                        p.RetCode = true;
                        _dbServer.ParametersAdd(p);
                    }
                    inx = 0;
                    while (inx < spInfo.Count)
                    {
                        _dbServer.ParametersAdd(spInfo[inx]);
                        inx++;
                    }
                }
                // Arguments are split on commas and handled in order; inx counts every argument,
                // named or not.
                if (parms != null)
                {
                    var list = _splitParameterList(parms);
                    inx = 0;
                    while (inx < list.Length)
                    {
                        // Each argument is split on '=': more than one token means a name=value
                        // pair, otherwise a positional value.
                        var pv = new TokenString(list[inx]);
                        pv.CaseSensitive = true;
                        pv.Split("=");
                        string value = pv[0];
                        // Named values are trimmed. With metadata the value is given to the
                        // declared parameter of that name; without it a new named parameter is
                        // added.
                        if (pv.Count > 1)
                        {
                            value = pv[1].Trim();
                            if (spInfo != null)
                                _dbServer.ParameterValue(pv[0], value);
                            else
                                _dbServer.ParametersAdd(pv[0], DbType.Object, value);
                        }
                        else
                        {
                            // Positional values lose one pair of matching single or double quotes,
                            // so 'abc' becomes abc.
                            if ((value.StartsWith("'") && value.EndsWith("'")) ||
                                (value.StartsWith("\"") && value.EndsWith("\"")))
                                value = value.Substring(1, value.Length - 2);
                            // With metadata, the value at position inx fills the declared
                            // parameter at the same index, e.g. the second argument fills
                            // spInfo[1]; without metadata an unnamed parameter is added.
                            if (spInfo != null)
                            {
                                var p = spInfo[inx];
                                _dbServer.ParameterValue(p.Name, value);
                            }
                            else
                                _dbServer.ParametersAdd(null, DbType.Object, value);
                        }
                        inx++;
                    }
                }
                // Tells _parseRequest that the command is already set up as a stored procedure.
                _spRequest = true;
                return true;
            }
            _status = "wrong syntax when using stored procedures"; _writeLog(_reportAllErrors);
            return false;
        }
        /// <summary>
        /// Commas are separator characters, so a quoted value containing a comma is split into
        /// separate arguments.
        /// </summary>
        private string[] _splitParameterList(string parms)
        {
            var list = new TokenString(parms);
            list.CaseSensitive = true;
            list.Split(",");
            return list.Items.ToArray();
        }
        /// <summary>
        /// Builds a stored-procedure command from a structured call sequence, so no text parsing or
        /// metadata lookup is needed.
        /// </summary>
        private bool _buildParameterList(SpCallingSequence call, bool query)
        {
            // Marks the server object for stored-procedure use; the text path does not set this
            // flag.
            _dbServer.StoredProcedure = true;
            _dbServer.CommandText(call.Name);
            _dbServer.CommandType(CommandType.StoredProcedure);
            _dbServer.ParametersClear();
            // Non-query calls get a return-code parameter typed and sized from the call sequence,
            // added before the caller's parameters.
            if (!query)
            {
                var p = new DatabaseParameter();
                p.Name = _dbServer.RetCodeName;
                p.RetCode = true;
                p.Type = call.ReturnValueType;
                p.Size = call.ReturnValueSize;
                _dbServer.ParametersAdd(p);
            }
            foreach (DatabaseParameter par in call.List)
            {
                _dbServer.ParametersAdd(par);
            }
            // Query calls end with the server object's QueryParameter when it supplies one, after
            // all the caller's parameters.
            if (query)
            {
                DatabaseParameter p = _dbServer.QueryParameter;
                if(p != null)
                    _dbServer.ParametersAdd(p);
            }
            _spRequest = true;
            return true;
        }
        /// <summary>
        /// Builds the command line arguments for running an SQL script
        /// </summary>
        public void RunSqlScript(string fullPathToScript)
        {
            if (!_connect())
                return;
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            buf.Append("-S"); buf.Append(_dbServer.ServerAddress);
            // Trusted or SSPI security selects -E; otherwise the username and password go in as -U
            // and -P.
            if (_dbServer.Trusted || _dbServer.Security == "SSPI")
                buf.Append(" -E");
            else
            {
                buf.Append(" -U"); buf.Append(_dbServer.Username);
                buf.Append(" -P"); buf.Append(_dbServer.Password);
            }
            // -d is added only when a catalog is set, and the script path is quoted so paths with
            // spaces stay one argument.
            if (_dbServer.Catalog != string.Empty)
            {
                buf.Append(" -d"); buf.Append(_dbServer.Catalog);
            }
            buf.Append(" -i\"");
            buf.Append(fullPathToScript);
            buf.Append("\"");
        }
        /// <summary>
        /// Builds the osql command line arguments for running an SQL script
        /// </summary>
        public void RunSqlScriptOsql(string fullPathToScript)
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            buf.Append("-S"); buf.Append(_dbServer.ServerAddress);
            if (_dbServer.Trusted || _dbServer.Security == "SSPI")
                buf.Append(" -E");
            else
            {
                buf.Append(" -U"); buf.Append(_dbServer.Username);
                buf.Append(" -P"); buf.Append(_dbServer.Password);
            }
            if (_dbServer.Catalog != string.Empty)
            {
                buf.Append(" -d"); buf.Append(_dbServer.Catalog);
            }
            buf.Append(" -i\"");
            buf.Append(fullPathToScript);
            buf.Append("\"");
        }
        public bool AdminGrantAccess()
        {
            return true;
        }
        /// <summary>
        /// Checks to see if an object exists based on name and type
        /// </summary>
        public bool IsObjectExisting(string name, string type)
        {
            // Clears LastError only; the error code and Status stay as they were unless the object
            // is missing.
            _lastError = null;
            if (_dbServer != null)
            {
                if (_dbServer.IsObjectExisting(name, type))
                    return true;
                // When the object is missing, the server's status is copied to Status and logged,
                // but only while the server object's ReportAllErrors is on.
                if (_dbServer.ReportAllErrors)
                {
                    _status = _dbServer.Status;
                    _writeLog(_reportAllErrors);
                }
            }
            return false;
        }
        public string FormatResultXml(DataTable dt, bool includeFormatting)
        {
            return FormatResultXml(dt, includeFormatting, string.Empty);
        }
        public string FormatResultXml(DataTable dt, bool includeFormatting, string attributes)
        {
            var buf = new System.Text.StringBuilder();
            string lineBreak = includeFormatting ? "\r\n" : "";
            string indent1 = includeFormatting ? "\t" : "";
            string indent2 = includeFormatting ? "\t\t" : "";
            // The root element carries the table name, row count and the caller's attributes as
            // raw text inserted into the tag.
            buf.AppendFormat("<result status=\"success\" table=\"{0}\" count=\"{1}\" {2}>", dt.TableName, dt.Rows.Count, attributes);
            int cnt = 0;
            foreach (DataRow row in dt.Rows)
            {
                cnt++;
                buf.AppendFormat("{0}{1}<row id='{2}'>", lineBreak, indent1, cnt);
                foreach (DataColumn col in dt.Columns)
                {
                    var val = string.Empty;
                    string typeStr = "text";
                    object obj = row[col.ColumnName];
                    // Types are matched exactly by GetType, so values such as double or short fall
                    // through to "text" with Convert.ToString.
                    if (obj.GetType() == typeof(DateTime)) {
                        val = ((DateTime)obj).ToString(_dateTimeFormatter); typeStr = "datetime";
                    } else if (obj.GetType() == typeof(int)) {
                        val = obj.ToString(); typeStr = "int";
                    } else if (obj.GetType() == typeof(long)) {
                        val = obj.ToString(); typeStr = "long";
                    } else if (obj.GetType() == typeof(bool)) {
                        val = obj.ToString(); typeStr = "bool";
                    } else if (obj.GetType() == typeof(DBNull)) {
                        val = "(null)"; typeStr = "null";
                    } else if (obj.GetType() == typeof(decimal)) {
                        // Decimal values are labelled "double" in the output.
                        val = obj.ToString(); typeStr = "double";
                    } else if (obj.GetType() == typeof(byte[])) {
                        // Binary columns are decoded as ASCII text rather than encoded.
                        val = Encoding.ASCII.GetString((byte[])obj); typeStr = "binary";
                    } else {
                        val = Convert.ToString(obj);
                    }
                    // Only the value is escaped for XML; e.g. name "A&B" in row 1 gives <name
                    // type="text">A&amp;B</name> inside <row id='1'>.
                    buf.AppendFormat("{0}{1}<{2} type=\"{3}\">{4}</{2}>", lineBreak, indent2, col.ColumnName, typeStr, System.Security.SecurityElement.Escape(val));
                }
                buf.AppendFormat("{0}{1}</row>", lineBreak, indent1);
            }
            buf.AppendFormat("{0}</result>", lineBreak);
            return buf.ToString();
        }
        public string FormatResultJson(DataTable dt, bool includeFormatting, string attributes = "")
        {
            var buf = new StringBuilder();
            string lineBreak = includeFormatting ? "\r\n" : "";
            string indent1 = includeFormatting ? "\t" : "";
            string indent2 = includeFormatting ? "\t\t" : "";
            string indent3 = includeFormatting ? "\t\t\t" : "";
            int cnt = 0;
            buf.Append("[");
            foreach (DataRow row in dt.Rows)
            {
                // The post-increment writes a comma before every row but the first, and cnt is
                // already 1 for the first row, so rows are numbered from 1.
                if (cnt++ > 0)
                    buf.Append(",");
                // Doubled braces are literal; this opens a row object with its "row" number and a
                // "columns" array.
                buf.AppendFormat("{0}{1}{{{0}{2}\"row\":{3},{0}{2}\"columns\": [", lineBreak, indent1, indent2, cnt);
                int cntc = 0;
                foreach (DataColumn col in dt.Columns)
                {
                    if (cntc++ > 0)
                        buf.Append(",");
                    var val = string.Empty;
                    var typeStr = "text";
                    object obj = row[col.ColumnName];
                    if (obj.GetType() == typeof(DateTime)) {
                        val = ((DateTime)obj).ToString(_dateTimeFormatter); typeStr = "datetime";
                    } else if (obj.GetType() == typeof(int)) {
                        val = obj.ToString(); typeStr = "int";
                    } else if (obj.GetType() == typeof(long)) {
                        val = obj.ToString(); typeStr = "long";
                    } else if (obj.GetType() == typeof(bool)) {
                        val = obj.ToString(); typeStr = "bool";
                    } else if (obj.GetType() == typeof(DBNull)) {
                        val = "(null)"; typeStr = "null";
                    } else if (obj.GetType() == typeof(decimal)) {
                        val = obj.ToString(); typeStr = "double";
                    } else if (obj.GetType() == typeof(byte[])) {
                        val = Encoding.ASCII.GetString((byte[])obj); typeStr = "binary";
                    } else {
                        val = Convert.ToString(obj);
                    }
                    buf.AppendFormat("{0}{1}{{\"colName\":\"{2}\", \"type\":\"{3}\", \"value\":\"{4}\"}}",
                        lineBreak, indent3, col.ColumnName, typeStr, Regex.Replace(val.Replace("\\", "\\\\").Replace("\"", "\\\""), "[\x00-\x1f]", m => string.Format("\\u{0:x4}", (int)m.Value[0])));
                }
                // Closes the columns array and then the row object.
                buf.AppendFormat("{0}{2}]{0}{1}}}", lineBreak, indent1, indent2);
            }
            buf.AppendFormat("{0}]", lineBreak);
            return buf.ToString();
        }
        public string FormatResultCSV(DataTable dt, string attributes = "", string delimiter = ",")
        {
            // A header row is written only when attributes contains "includeHeader"; column names
            // are quoted.
            var buf = new StringBuilder();
            // build header
            if (attributes.IndexOf("includeHeader") != -1) {
                int cnt = 0;
                foreach (DataColumn col in dt.Columns)
                {
                    if (cnt++ > 0)
                        buf.Append(delimiter);
                    buf.AppendFormat("\"{0}\"", col.ColumnName);
                }
            }
            // build data rows
            foreach (DataRow row in dt.Rows)
            {
                // Each data row starts with CRLF, so the header and the first row are separated,
                // and output without a header starts with a line break.
                buf.Append("\r\n");
                int cnt = 0;
                foreach (DataColumn col in dt.Columns)
                {
                    if (cnt++ > 0)
                        buf.Append(delimiter);
                    var val = string.Empty;
                    object obj = row[col.ColumnName];
                    if (obj.GetType() == typeof(DateTime)) {
                        val = ((DateTime)obj).ToString(_dateTimeFormatter);
                    } else if (obj.GetType() == typeof(int)) {
                        val = obj.ToString();
                    } else if (obj.GetType() == typeof(long)) {
                        val = obj.ToString();
                    } else if (obj.GetType() == typeof(bool)) {
                        val = obj.ToString();
                    } else if (obj.GetType() == typeof(DBNull)) {
                        val = "(null)";
                    } else if (obj.GetType() == typeof(decimal)) {
                        val = obj.ToString();
                    } else if (obj.GetType() == typeof(byte[])) {
                        val = Encoding.ASCII.GetString((byte[])obj);
                    } else {
                        // Only the fallback branch replaces double quotes, with "&#34;", so a
                        // value like say "hi" is written as "say &#34;hi&#34;".
                        val = Convert.ToString(obj); if (val.IndexOf("\"") != -1) val = val.Replace("\"", "&#34;");
                    }
                    buf.AppendFormat("\"{0}\"", val);
                }
            }
            // Ends the output with CRLF after the last row, or after the header when there are no
            // rows.
            buf.Append("\r\n");
            return buf.ToString();
        }
        public string FormatResultKeyValue(DataTable dt, bool includeFormatting)
        {
            var buf = new System.Text.StringBuilder();
            string lineBreak = includeFormatting ? "\r\n" : "";
            int cnt = 0;
            foreach (DataRow row in dt.Rows)
            {
                int cntc = 0;
                // Writes comma-separated objects with no enclosing brackets, e.g.
                // {"id":"7","name":"x"},{...}; every value is a quoted string.
                if (cnt++ > 0)
                    buf.Append(",");
                buf.AppendFormat("{0}{{", lineBreak);
                foreach (DataColumn col in dt.Columns)
                {
                    var val = string.Empty;
                    object obj = row[col.ColumnName];
                    // Unlike the other formatters, long and bool go to Convert.ToString here,
                    // which gives the same text as their ToString.
                    if (obj.GetType() == typeof(DateTime)) {
                        val = ((DateTime)obj).ToString(_dateTimeFormatter);
                    } else if (obj.GetType() == typeof(int)) {
                        val = obj.ToString();
                    } else if (obj.GetType() == typeof(DBNull)) {
                        val = "(null)";
                    } else if (obj.GetType() == typeof(decimal)) {
                        val = obj.ToString();
                    } else if (obj.GetType() == typeof(byte[])) {
                        val = Encoding.ASCII.GetString((byte[])obj);
                    } else {
                        val = Convert.ToString(obj);
                    }
                    if (cntc++ > 0) {
                        buf.AppendFormat(",{0}", lineBreak);
                    }
                    // Backslashes and quotes are escaped, but control characters are not, unlike
                    // FormatResultJson.
                    buf.AppendFormat("\"{0}\":\"{1}\"", col.ColumnName, val.Replace("\\", "\\\\").Replace("\"", "\\\""));
                }
                buf.AppendFormat("{0}}}", lineBreak);
            }
            return buf.ToString();
        }
        public string FormatResultKeyValue(DataTable dt, int rowInx, bool includeFormatting, bool includeFieldSep)
        {
            // A row index past the end gives an empty string.
            if (rowInx >= dt.Rows.Count)
                return string.Empty;
            var buf = new StringBuilder();
            string lineBreak = includeFormatting ? "\r\n" : "";
            int cntc = 0;
            var row = dt.Rows[rowInx];
            foreach (DataColumn col in dt.Columns)
            {
                var val = string.Empty;
                object obj = row[col.ColumnName];
                if (obj.GetType() == typeof(DateTime)) {
                    val = ((DateTime)obj).ToString(_dateTimeFormatter);
                } else if (obj.GetType() == typeof(int)) {
                    val = obj.ToString();
                } else if (obj.GetType() == typeof(DBNull)) {
                    val = "(null)";
                } else if (obj.GetType() == typeof(decimal)) {
                    val = obj.ToString();
                } else if (obj.GetType() == typeof(byte[])) {
                    val = Encoding.ASCII.GetString((byte[])obj);
                } else {
                    val = Convert.ToString(obj);
                }
                if (cntc > 0) {
                    buf.AppendFormat(",{0}", lineBreak);
                }
                // includeFieldSep picks ':' or ',' between name and value, e.g. "id":"7" or
                // "id","7"; no braces are added.
                buf.AppendFormat("\"{0}\"{1}\"{2}\"", col.ColumnName, includeFieldSep ? ":" : ",", val.Replace("\\", "\\\\").Replace("\"", "\\\""));
                 cntc++;
            }
            return buf.ToString();
        }

        /// <summary>
        /// Formats the server process ID prefix used when writing to log
        /// </summary>
        private string _formatID()
        {
            // An SPID of -1 gives no prefix; otherwise log lines start with "(SPID: n ".
            if (_dbServer.SPID == -1)
                return string.Empty;
            return string.Format("(SPID: {0} ", _dbServer.SPID.ToString());
        }
        private void _writeLog(bool reportError)
        {
            // Nothing is written when reporting is off, even though Status has already been
            // updated.
            if (!reportError)
                return;
            if (_logger == null)
            {
                LogMaster.Write(this._formatID() + _status);
            }
            else
            {
                _logger.Write(this._formatID() + _status);
            }
        }
        private void _forceClose()
        {
            // Marks the client closed first so the state is right even if Close fails.
            _open = false;
            try
            {
                _dbServer.Close();
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception e1)
            {
                _status = string.Format("forceClose: {0}", e1.Message); _writeLog(_reportAllErrors);
            }
            // Runs after Close for both success and non-cancellation failure.
            _dbServer.CleanUp();
        }
        private void _setLockTimeout(int timeout)
        {
            // Sent straight to the server object, so it goes through no parsing and leaves LastSql
            // unchanged; LockTimeout 5000 sends "set lock_timeout 5000".
            if (timeout != -1)
                _dbServer.ExecuteNonQuery(string.Format("set lock_timeout {0}", timeout.ToString()));
        }
        private void _setCommandTimeout(int timeout)
        {
            // if no timeout passed, use stored command timeout
            // if no stored command timeout, use -1
            if (timeout != -1) {
                _dbServer.CommandTimeout = timeout;
            }
            else {
                // E.g. a per-call -1 with CommandTimeout 30 gives 30, and a per-call 10 gives 10
                // whatever CommandTimeout is.
                if (_commandTimeout != -1) {
                    _dbServer.CommandTimeout = _commandTimeout;
                }
                else
                    _dbServer.CommandTimeout = -1;
            }
        }

    }

}

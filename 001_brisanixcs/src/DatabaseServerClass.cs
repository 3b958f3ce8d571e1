/*
 * Abstract base for provider-specific database servers. It stores connection settings, a Hashtable
 * of SpInformation read by FindStoredProcedure, logging choices and the SPID, and it declares the
 * connection, transaction, command and parameter operations that subclasses implement. Assigning
 * ConnectionString also parses its key=value pairs into the separate settings. IsStoredProcedure
 * classifies a command by its first word and records the result in _storedProcedure and _ddl. The
 * Hibernate methods use reflection to turn an object's instance fields into create, insert, update
 * and delete statements, using _convertFieldType and _formatFieldValue for the text, and run them
 * with the abstract ExecuteNonQuery.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;
using System.Collections;
using GenericUtilities;

namespace DbServices
{
    // This is generic abstract base class for connecting into different database servers in a generic way.
    //
    // GENERIC use of class implemented:
    // 1) Create Metadata for new server here, in class
    // 2) Create profile for new server in app.config
    // 3) Always call StartConnection to submit server username/pwd
    // 4) Can alter metadata for current object by calling CollectMetadata()


	public abstract class DatabaseServer
	{
		protected	string					_connectionString = null;
		protected	string					_catalog = null;
		protected	string					_username = null;
		protected	string					_password = null;
		/// <summary>
		/// _status is the text _writeLog() writes after the SPID. Status has no setter, so only
		/// this class and its subclasses can change it.
		/// </summary>
		protected   string                  _status = null;
        protected   bool                    _storedProcedure = false;
        protected   bool                    _ddl = false;
        protected   Logger                  _logger = null;
        /// <summary>
        /// Looked up by exact key in FindStoredProcedure.
        /// </summary>
        protected   Hashtable               _storedProcs = null;
        protected	bool					_accessGranted = false;
        protected   string                  _serverAddress = "localhost";
        protected   string                  _security = "SSPI";
        protected   bool                    _trusted = true;
        protected   int                     _connectionTimeout = 3;
        protected   int                     _commandTimeout = 3;
        /// <summary>
        /// Stays -1 until set, and is prefixed to every line written by _writeLog().
        /// </summary>
        protected   int                     _spid = -1;
        protected   bool                    _reportAllErrors = true;



        public DatabaseServer() {
            _storedProcs = new Hashtable();
        }

        public string ServerAddress {
            // A null address reads as localhost, and the ConnectionString setter also treats null
            // as unset.
            get { if (_serverAddress == null) return "localhost"; return _serverAddress; }
            set { _serverAddress = value; }
        }

        public string Username {
            get { return _username; }
            set { _username = value; }
        }

        public string Password {
            get { return _password; }
            set { _password = value; }
        }

        public string Catalog {
            get {
                // An unset catalog reads as the text UNKNOWN rather than null.
                if (_catalog == null) return "UNKNOWN";
                return _catalog;
            }
            set { _catalog = value; }
        }

        public string Security {
            get { return _security; }
            set { _security = value; }
        }

        public bool  Trusted {
            get { return _trusted; }
            set { _trusted = value; }
        }

        public int  ConnectionTimeout {
            get { return _connectionTimeout; }
            set { _connectionTimeout = value; }
        }

        public int CommandTimeout {
            get { return _commandTimeout; }
            set { _commandTimeout = value; }
        }

        // This ID is being set after any connection made to database
        public int SPID {
            get { return _spid; }
            set { _spid = value; }
        }

        /// <summary>
        /// ProcessID and QueryParameter return null in this class and are virtual for providers to
        /// override.
        /// </summary>
        public virtual DataTable ProcessID { 
            get { return null; } 
        }

        public string  ConnectionString {
            get { return _connectionString; }
            set { 
                // Parsing happens only while the address is null or still localhost. A connection
                // string assigned after an explicit address leaves every other field untouched.
                _connectionString = value;
                // OK to set local parameters from given connection string (if local fields not set: the address is its default)
                if (_serverAddress == null || _serverAddress == "localhost") {
                    // Each ";"-separated part must split into exactly two pieces on "=", so a
                    // value that itself contains "=" is skipped. Keys are lower-cased but not
                    // trimmed: "Data Source=srv1" sets ServerAddress to srv1, while " Data
                    // Source=srv1" with a leading space matches no case.
                    string [] pars = _connectionString.Split(';');
                    foreach (string p in pars) {
                        string [] par = p.Split('=');
                        if (par.Length == 2) {
                            switch (par[0].ToLower()) {
                                case "data source" : ServerAddress = par[1]; break;
                                case "user id" : Username = par[1]; break;
                                case "password" : Password = par[1]; break;
                                case "initial catalog" : Catalog = par[1]; break;
                                case "integrated security": Security = par[1]; break;
                                // Parsed as a double and then truncated, so "15.9" gives 15. A
                                // non-numeric value makes Double.Parse throw a FormatException.
                                case "connect timeout" : ConnectionTimeout = (int)Double.Parse(par[1]); break;
                                case "trusted connection":
                                    string tmp = par[1].ToLower();
                                    // Only "true" or "yes", in any letter case, give true; any
                                    // other value, "1" included, gives false.
                                    Trusted = (tmp == "true" || tmp == "yes"); 
                                    break;

                            }
                        }
                    }
                }
            }
        }

        public string Status {
            get { return _status; }
        }

        public bool  ReportAllErrors {
            get { return _reportAllErrors; }
            set { _reportAllErrors = value; }
        }

        public bool  StoredProcedure {
            get { return _storedProcedure; }
            set { _storedProcedure = value; }
        }

        public Logger Logger  {
            get { return _logger; }
            set { _logger = value; }
        }

        public virtual string RetCodeName {
            get {
                return "@retCode";
            }
        }

        public virtual DatabaseParameter QueryParameter {
            get { return null; }
        }

        // ************* base class instance methods **********************
        public bool IsStoredProcedure(ref string sql)
        {
            // Splits at the first space, tab, CR or LF and resets _ddl on every call. A leading
            // EXEC, EXECUTE or CALL is stripped through the ref parameter, so "EXEC dbo.p 1"
            // becomes "dbo.p 1" and the call returns true. Text with no delimiter, like "dbo.p",
            // is taken as a bare procedure name and also returns true. A command that starts with
            // whitespace gives an empty first word and returns false.
            _ddl = false;
            char [] delimiters = new char [] { ' ', '\t', '\r', '\n' };
            int txtDelimiter = sql.IndexOfAny(delimiters);
            if (txtDelimiter != -1) {
                string cmd = sql.Substring(0, txtDelimiter).Trim().ToUpper();
                if (cmd == "EXEC" || cmd == "EXECUTE" || cmd == "CALL") {
                    // Only the one delimiter is skipped; any further spaces stay at the front of
                    // sql.
                    sql = sql.Substring(txtDelimiter + 1);
                    _storedProcedure = true;
                    return true;
                } else {
                    if (cmd == "CREATE" || cmd == "DROP" || cmd == "BULK") _ddl = true;
                    _storedProcedure = false;
                    return false;
                }
            } else {
                _storedProcedure = true;
                return true;
            }
        }

        public virtual SpInformation FindStoredProcedure(string name)
        {
            // The Hashtable indexer returns null for a missing key, so an unknown name gives null
            // rather than an exception.
            SpInformation info =  (SpInformation)_storedProcs[name];
            return info;
        }

        public virtual SpInformation CollectMetadata(string proc)
        {
            // Passes a null type to the two-argument overload, which returns null in this class.
            return CollectMetadata(proc, null);
        }


        public virtual SpInformation CollectMetadata(string proc, string type)
        {
            return null;
        }

        public virtual DataTable CollectMetadataForObject(string name)
        {
            return null;
        }

        public virtual DataTable CollectMetadataForObject(string name, string type)
        {
            return null;
        }

        /// <summary>
        /// Returns -1 here, the same value SPID starts with.
        /// </summary>
        public virtual int GetSPID()
        {
            return -1;
        }

        public virtual string [] CollectObjectNames()
        {
            // The default object type filter is "U"; the overload it calls returns null in this
            // class.
            return CollectObjectNames("U");
        }

        public virtual string [] CollectObjectNames(string type)
        {
            return null;
        }

        /// <summary>
        /// Writes "&lt;SPID&gt;: &lt;Status&gt;" only when ReportAllErrors is true. An assigned
        /// Logger is used in place of the static LogMaster.
        /// </summary>
        protected void _writeLog()
        {
            if (_reportAllErrors) {
                if (_logger == null) {
                    LogMaster.Write(string.Format("{0}: {1}", SPID, _status));
                } else {
                    // if this logger assigned, use it instead of global log master
                    _logger.Write(string.Format("{0}: {1}", SPID, _status));
                }
            }
        }

        /// <summary>
        /// Routes output the same way as _writeLog(), but writes the caller's text with no SPID
        /// prefix.
        /// </summary>
        protected void _writeLog(string txt)
        {
            if (_reportAllErrors) {
                if (_logger == null) {
                    LogMaster.Write(txt);
                } else {
                    _logger.Write(txt);
                }
            }
        }

        // ************* override virtual classes are required  **********************
        public abstract void StartConnection();
        public abstract void Open();
        public abstract void Close();
        public abstract void CleanUp();
        public abstract void PrepareNonQuery();
        public abstract void PrepareQuery();
        public abstract void Begin();
        public abstract void Commit();
        public abstract void Rollback();
        public abstract bool IsTransactionActive();
        public abstract DatabaseReturnValue ExecuteNonQuery(SpCallingSequence call);
        public abstract DatabaseReturnValue ExecuteNonQuery(string sql, params object[] list);
        public abstract int ExecuteQuery(Object result);
        public abstract DataTable ExecuteQuery(string sql, params object[] list);
        public abstract DataSet ExecuteQueryDS(string sql, params object[] list);
        public abstract void CommandText(string val);
        public abstract void CommandType(CommandType type);
        public abstract void ParametersClear();
        public abstract void ParametersAdd(string name, DbType type, object val);
        public abstract void ParametersAdd(string name, object val);
        public abstract void ParametersAdd(DatabaseParameter	 p);
        public abstract void ParameterValue(string name, object val);
        public abstract DatabaseReturnValue CommitChanges(DataSet ds);
        public abstract DatabaseReturnValue CommitChanges(DataTable dt);
        public abstract string SelectSampleFromTable(string tableName);
        public abstract bool IsObjectExisting(string name, string type);
        public abstract bool AdminGrantAccess();

        //
        // Hibernate support, which uses generic type names instead of specific SQL types, e.x. varchar/nvarchar
        //

        protected virtual string _convertFieldType(Type t, object val) {return String.Empty;}
        /// <summary>
        /// In this class both formatters return an empty string. Overrides supply the column type
        /// text used by CreateTableHibernate and the literal text used by the other three methods.
        /// </summary>
        protected virtual string _formatFieldValue(Type t, object val) { return String.Empty; }

        /// <summary>
        /// Uses the runtime type name as the table name and returns true without changes when
        /// IsObjectExisting finds it, so an existing table with different fields is left as it is.
        /// Otherwise every instance field, public or not, becomes a bracketed column: a field _id
        /// on type Person yields "create table Person ([id] ..." followed by the _convertFieldType
        /// text.
        /// </summary>
        public bool CreateTableHibernate(object obj)
        {
            Type t = obj.GetType();
            string tableName = t.Name;
            if (IsObjectExisting(tableName, "table")) return true; // no exception if table existed

            StringBuilder bld = new StringBuilder(string.Format("create table {0} (", tableName));
           
            //
            // Grab table fields using reflection
            //
            FieldInfo[] fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            // Reflection does not promise declaration order for GetFields. UpdateTableHibernate
            // treats whichever field comes first as the key, so that order matters across all four
            // methods.
            int cnt = 0;
            foreach (FieldInfo f in fields) {
                if (cnt++ > 0) bld.Append(",");
                string name = f.Name;
                // Only one leading underscore is removed, so "__x" becomes "_x".
                if (name.StartsWith("_")) name = name.Substring(1);
                Type ft = f.FieldType;
                object val = f.GetValue(obj);
                //
                // Create field description
                //
                bld.Append(string.Format("[{0}] ", name));
                bld.Append(_convertFieldType(ft, val));
            }
            bld.Append(")");

            // Returns false on IsError; the returned value holding the error detail is not kept.
            DatabaseReturnValue ret = ExecuteNonQuery(bld.ToString());
            if (ret.IsError) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds "insert into T ([a],[b]) values (va,vb)" in two builders that grow in step, so
        /// each column name and its literal line up by position. The table has to exist already.
        /// </summary>
        public bool AddToTableHibernate(object obj)
        {
            Type t = obj.GetType();
            string tableName = t.Name;

            StringBuilder bld1 = new StringBuilder(string.Format("insert into {0} (", tableName));
            StringBuilder bld2 = new StringBuilder(") values (");

            FieldInfo[] fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            int cnt = 0;
            foreach (FieldInfo f in fields) {
                if (cnt++ > 0) {
                    bld1.Append(",");
                    bld2.Append(",");
                }

                string name = f.Name;
                if (name.StartsWith("_")) name = name.Substring(1);
                Type ft = f.FieldType;
                object val = f.GetValue(obj);
                //
                // Create field description
                //
                bld1.Append(string.Format("[{0}]", name));
                bld2.Append(_formatFieldValue(ft, val));
            }
            bld2.Append(")");
            //
            // Execute SQL
            //
            string str = bld1.ToString() + bld2.ToString();
            DatabaseReturnValue ret = ExecuteNonQuery(str);
            if (ret.IsError) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first field from reflection acts as the key: it goes into the set list and also
        /// forms the where clause. Fields _id = 7 and _name = "Ann" give "update T set [id] =
        /// 7,[name] = 'Ann' where [id] = 7", provided _formatFieldValue renders those literals.
        /// </summary>
        public bool UpdateTableHibernate(object obj)
        {
            Type t = obj.GetType();
            string tableName = t.Name;

            StringBuilder bld1 = new StringBuilder(string.Format("update {0} set ", tableName));
            StringBuilder bld2 = new StringBuilder(" where ");  // the first field is the key

            FieldInfo[] fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            int cnt = 0;
            foreach (FieldInfo f in fields) {
                if (cnt++ > 0) {
                    bld1.Append(",");
                }

                string name = f.Name;
                if (name.StartsWith("_")) name = name.Substring(1);
                Type ft = f.FieldType;
                object val = f.GetValue(obj);
                //
                // Create field description
                //
                bld1.Append(string.Format("[{0}] = {1}", name, _formatFieldValue(ft, val)));
                // cnt was already post-incremented, so it equals 1 only while the first field is
                // processed.
                if (cnt == 1) bld2.Append(string.Format("[{0}] = {1}", name, _formatFieldValue(ft, val)));
            }
            //
            // Execute SQL
            //
            string str = bld1.ToString() + bld2.ToString();
            DatabaseReturnValue ret = ExecuteNonQuery(str);
            if (ret.IsError) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches on every field, joined with and, so a row is deleted only when all its columns
        /// equal the object's current values.
        /// </summary>
        public bool RemoveFromTableHibernate(object obj)
        {
            Type t = obj.GetType();
            string tableName = t.Name;

            StringBuilder bld = new StringBuilder(string.Format("delete from {0} where ", tableName));

            FieldInfo[] fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            int cnt = 0;
            foreach (FieldInfo f in fields) {
                if (cnt++ > 0) {
                    bld.Append(" and ");
                }

                string name = f.Name;
                if (name.StartsWith("_")) name = name.Substring(1);
                Type ft = f.FieldType;
                object val = f.GetValue(obj);
                //
                // Create field description
                //
                bld.Append(string.Format("[{0}] = {1}", name, _formatFieldValue(ft, val)));
            }
            //
            // Execute SQL
            //
            DatabaseReturnValue ret = ExecuteNonQuery(bld.ToString());
            if (ret.IsError) {
                return false;
            }
            return true;
        }

    }

}

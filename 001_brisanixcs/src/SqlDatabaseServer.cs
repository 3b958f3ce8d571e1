using System;
using System.Globalization;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using GenericUtilities;

namespace DbServices
{
	/// <summary>
	/// SQL Server implementation over SqlClient, holding the same set of connection, command and
	/// adapter objects as the Oracle version.
	/// </summary>
	public class SqlDatabaseServer : DatabaseServer
	{
		// the current SQL objects
		SqlConnection _conn;
		SqlCommand _command;
		SqlCommand _select;
		SqlCommand _insert;
		SqlCommand _delete;
		SqlCommand _update;
		SqlCommand _cmdReady;	// selected in advance, not null
		SqlDataAdapter _da;
		SqlTransaction _trx;
		
		
		#region methods
		
		public SqlDatabaseServer()
		{
		}
		
		
		/// <summary>
		/// Create objects needed for access to a further database instance and
		/// initialize them.
		/// </summary>
		public override void StartConnection()
		{
			if (_connectionString == null)
			{
				StringBuilder sb = new StringBuilder();
				
				sb.AppendFormat("server={0}", _serverAddress);
				// Every option that is set is appended; _security is passed through as written.
				if (_security != null)
				{
					sb.AppendFormat(";integrated security={0}", _security);
				}
				if (_trusted)
				{
					sb.AppendFormat(";trusted_connection=yes");
				}
				if (_username != null)
				{
					sb.AppendFormat(";user id={0};password={1}", _username, _password);
				}
				if (_catalog != null)
				{
					sb.AppendFormat(";database={0}", _catalog);
				}
				// -1 means not configured; otherwise it becomes the connect timeout.
				if (_connectionTimeout != -1)
				{
					sb.AppendFormat(";connection timeout={0}", _connectionTimeout.ToString());
				}

				sb.AppendFormat(";MultipleActiveResultSets=True");	// so that several result sets may be active on one connection
				
				_connectionString = sb.ToString();
			}
			
			if (_conn == null)
			{
				// Created only while _conn is null, so repeated StartConnection calls keep the
				// same objects.
				_conn = new SqlConnection(_connectionString);

				_command = new SqlCommand();
				_select = new SqlCommand();
				_insert = new SqlCommand();
				_update = new SqlCommand();
				_delete = new SqlCommand();
				
				_da = new SqlDataAdapter();
				_da.SelectCommand = _select;
				_da.InsertCommand = _insert;
				_da.DeleteCommand = _delete;
				_da.UpdateCommand = _update;
				
				_command.Connection = _conn;
				_select.Connection = _conn;
				_insert.Connection = _conn;
				_delete.Connection = _conn;
				_update.Connection = _conn;
			}
		}
		
		
		/// <summary>
		/// Open the connection to a database.
		/// </summary>
		public override void Open()
		{
			_conn.Open();
		}
		
		
		/// <summary>
		/// Close the connection to a database.  No matter whether and
		/// how this method may be invoked, it will execute all cleanup
		/// necessary, with database connection and objects, as well as
		/// internal objects of our superclass.  No exception may occur.
		/// </summary>
		public override void Close()
		{
			if (_conn != null)
			{
				_conn.Close();
				_conn.Dispose();
			}
			_trx = null;		// closing the connection rolled it back
			
			CleanUp();
		}


		/// <summary>
		///  Clean up only internal objects, but not actually close database connection.
		/// </summary>
		public override void CleanUp()
		{
			_conn = null;
		}
		
		
		/// <summary>
		/// Preparation for commands that are non-queries.
		/// </summary>
		public override void PrepareNonQuery()
		{
			_cmdReady = _command;
		}
		
		
		/// <summary>
		/// Preparation for queries, in order to get a DataTable, DataView, or DataSet.
		/// </summary>
		public override void PrepareQuery()
		{
			_cmdReady = _da.SelectCommand;
		}


		public override bool IsTransactionActive()
		{
			if (_trx == null)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		
		
		/// <summary>
		/// Begin a transaction.
		/// </summary>
		public override void Begin()
		{
			// Transactions never nest; a pending one is rolled back first.
			if (_trx != null)
			{
				_trx.Rollback();
			}
			
			_trx = _conn.BeginTransaction();
		}


		/// <summary>
		/// Commit a transaction.
		/// </summary>
		public override void Commit()
		{
			if (_trx == null)
			{
				return;
			}
			
			_trx.Commit();
			_trx = null;
		}


		/// <summary>
		/// Rollback a transaction.
		/// </summary>
		public override void Rollback()
		{
			if (_trx == null)
			{
				return;
			}
			
			_trx.Rollback();
			_trx = null;
		}
		
		
		/// <summary>
		/// Non-query with specific command.  <c>CommandText</c> <c>CommandType</c> and
		/// the <c>parameters</c> need to be present, for the moment, allowing the user to
		/// add to a list of previously set parameters.
		/// </summary>
		/// <returns>The return value is structured (see class).</returns>
		public override DatabaseReturnValue ExecuteNonQuery(SpCallingSequence call)
		{
			if (_commandTimeout != -1)
			{
				_cmdReady.CommandTimeout = _commandTimeout;
			}
			
			DatabaseReturnValue ret = new DatabaseReturnValue();
			
			// Assigned on every call, so a null after Commit or Rollback runs the command without
			// a transaction.
			_cmdReady.Transaction = _trx;

			ret.Result = _cmdReady.ExecuteNonQuery();

			if (_storedProcedure)
			{
				try
				{
					// A missing return parameter or a null or non-int value ends up in
					// ErrorMessage; the execution result is still returned.
					ret.ReturnValue = (int) _cmdReady.Parameters[RetCodeName].Value;
				}
				catch (UserCancelException)
				{
					throw;
				}
				catch (Exception e)
				{
					ret.ErrorMessage = "SqlExecuteNonQuery:retCode = " + e.Message;
				}
			}
			
			if (call != null && call.OutputPresent)
			{
				for (int i = 0; i < call.Count; ++i)
				{
					DatabaseParameter p = call[i];
					
					if (p.Output)
					{
						try
						{
							// Output values are copied back by name; failures for single
							// parameters are ignored.
							p.Value = _cmdReady.Parameters[p.Name].Value;
						}
						catch (UserCancelException)
						{
							throw;
						}
						catch (Exception)
						{
						}
					}
				}
			}
				
			return ret;		// users may check ret.ReturnValue and ret.ErrorMessage
		}


		/// <summary>
		/// Query.  Results may be DataTable, DataView, or DataSet.
		/// </summary>
		public override int ExecuteQuery(object result)
		{
			if (_commandTimeout != -1)
			{
				_da.SelectCommand.CommandTimeout = _commandTimeout;
			}
			
			_da.SelectCommand.Transaction = _trx;
			
			// Exact type match, so derived table or set types return 0 without filling.
			if (result.GetType() == typeof(DataTable))
			{
				return _da.Fill((DataTable) result);
			}
			else if (result.GetType() == typeof(DataSet))
			{
				return _da.Fill((DataSet) result);
			}
			else if (result.GetType() == typeof(DataView))
			{
				return _da.Fill(((DataView) result).Table);
			}
			
			return 0;
		}


		// insert, update and delete are generated from the last query's select
		private void _buildChangeCommands()
		{
			// The builder works from _da.SelectCommand. Update and delete statements need that
			// select to return a key or unique column.
			SqlCommandBuilder builder = new SqlCommandBuilder(_da);
			_da.InsertCommand = builder.GetInsertCommand();
			_da.UpdateCommand = builder.GetUpdateCommand();
			_da.DeleteCommand = builder.GetDeleteCommand();
		}

		/// <summary>
		/// Method for updating the underlying database via a DataSet.
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		public override DatabaseReturnValue CommitChanges(DataSet ds)
		{
			DatabaseReturnValue ret = new DatabaseReturnValue();
			
			try
			{
				_buildChangeCommands();
				ret.ReturnValue = _da.Update(ds);
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				ret.ErrorMessage = "SqlCommitChanges error: " + e.Message;
			}
			
			return ret;
		}


		public override DatabaseReturnValue CommitChanges(DataTable dt)
		{
			DatabaseReturnValue ret = new DatabaseReturnValue();
			
			try
			{
				_buildChangeCommands();
				ret.ReturnValue = _da.Update(dt);
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				ret.ErrorMessage = "SqlCommitChanges error: " + e.Message;
			}
			
			return ret;
		}


		
		public override void CommandText(string val)
		{
			_cmdReady.CommandText = val;
		}


		public override void CommandType(CommandType type)
		{
			_cmdReady.CommandType = type;
		}


		public override void ParametersClear()
		{
			_cmdReady.Parameters.Clear();
		}
		
		
		public override void ParametersAdd(string name, DbType type, object val)
		{
			SqlParameter p = new SqlParameter(name, val);
			
			if (type != DbType.Object)
			{
				p.DbType = type;
			}
			
			_cmdReady.Parameters.Add(p);
		}


		public override void ParametersAdd(string name, object val)
		{
			SqlParameter p = new SqlParameter(name, val);
			
			_cmdReady.Parameters.Add(p);
		}
		
		
		/// <summary>
		/// Add a new parameter to the current list of parameters, including typing
		/// and whether input/output.  For output parameters, the user may specify
		/// a format using the <c>val</c> tag for strings, e.g.: <c>DatabaseParameter("@ID",
		/// DbType.String, false, true, "ABC")</c> will store into the <c>ID</c> parameter
		/// up to 3 characters.  In this case, the VarChar with SqlDbType will also be set.
		/// 
		/// Treatment of DataType: Object.  This type is to inform the request that there is
		/// no value needed.  But for Sql when there are methods defined for parameters with
		/// a specific type, and regardless whether the parameter is input or turns out to be
		/// an output parameter, it has to have a type defined.  Options are:
		/// 	(val == null) & (Output = true):  define type (default string)
		/// 	(val != null) & (Output = false): define type as DbType
		/// </summary>
		/// <param name="par">Database parameter.</param>
		public override void ParametersAdd(DatabaseParameter par)
		{
			SqlParameter p = null;
			
			if (par.Value != null)
			{
				if (par.Value.GetType() == typeof(float) || par.Value.GetType() == typeof(double))
				{
					// float and double are bound as Decimal, not as float.
					p = new SqlParameter(par.Name, SqlDbType.Decimal);
					p.Value = par.Value;
				}
				else
				{
					p = new SqlParameter(par.Name, par.Value);
					
					if (par.Type != DbType.Object)
					{
						p.DbType = par.Type;
					}
				}
			}
			else  //(par.Value == null)
			{
				// With a null value the type comes only from par.Type; DbType.Object leaves it
				// unset.
				p = new SqlParameter(par.Name, par.Value);	//with null value you need to supply type!
				
				if (par.Type != DbType.Object)
				{
					p.DbType = par.Type;
				}
			}
			
			if (par.Output)
			{
				p.Direction = ParameterDirection.Output;
				
				if (par.Type == DbType.String || par.Type == DbType.AnsiString)
				{
					p.SqlDbType = SqlDbType.VarChar;
					// An int Value gives the size directly; otherwise the size is the text length
					// or par.Size. Value "ABC" gives VarChar(3) and Value 50 gives VarChar(50).
					// The caller's Value is then cleared.
					p.Size = par.Value is int ? (int) par.Value : par.Value == null ? par.Size : par.Value.ToString().Length;
					par.Value = null;
				}
				else if (par.Type == DbType.Int32 || par.Type == DbType.Int64)
				{
					// Both Int32 and Int64 outputs are typed as Int.
					p.SqlDbType = SqlDbType.Int;
				}
			}
			
			if (par.RetCode)
			{
				// Applied last, so RetCode wins over Output.
				p.Direction = ParameterDirection.ReturnValue;
			}
				
			_cmdReady.Parameters.Add(p);
		}


		public override void ParameterValue(string name, object val)
		{
			_cmdReady.Parameters[name].Value = val;
		}


		/// <summary>
		/// Executes a non-query SQL command on the database.
		/// </summary>
		/// <param name="sql">A valid stored procedure name or SQL inline string.</param>
		/// <param name="list">A list of parameter values to be included in the SP call.</param>
		/// <returns>A DatabaseReturnValue instance, for details see class DatabaseReturnValue.</returns>
		public override DatabaseReturnValue ExecuteNonQuery(string sql, params object[] list)
		{
			bool saveStoredProcedure;
			
			saveStoredProcedure = IsStoredProcedure(ref sql);
			
			SqlCommand sco = new SqlCommand();
			
			sco.Connection = _conn;
			// SqlClient rejects a command on a connection with a pending local transaction unless
			// the command is given that transaction.
			sco.Transaction = _trx;
			sco.CommandText = sql;
			sco.CommandType = saveStoredProcedure ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
			if (_commandTimeout != -1)
			{
				sco.CommandTimeout = _commandTimeout;
			}
			
			if (list != null)
			{
				for (int i = 0; i < list.Length; ++i)
				{
					// Each item must be a string "name=value", e.g. "@id=42" binds "@id" to "42".
					// Without "=" the value is null, and a non-string item throws before
					// execution.
					string[] vals = ((string) list[i]).Split('=');
					
					sco.Parameters.Add(new SqlParameter(vals[0].Trim(), vals.Length > 1 ? vals[1].Trim() : null));
				}
			}

			DatabaseReturnValue ret = new DatabaseReturnValue();

			try
			{
				ret.Result = sco.ExecuteNonQuery();
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				_status = "non-query: error " + e.Message;
				ret.ErrorMessage = _status;
			}
			
			return ret;
		}


		/// <summary>
		/// Executes a query SQL command on the database.
		/// </summary>
		/// <param name="sql">A valid stored procedure name or SQL inline string.</param>
		/// <param name="list">A list of parameter values to be included in the SP call.</param>
		/// <returns>A DataTable instance, for details see Class DataTable.</returns>
		public override DataTable ExecuteQuery(string sql, params object[] list)
		{
			DataTable retTable = new DataTable();
			bool saveStoredProcedure;
			
			saveStoredProcedure = IsStoredProcedure(ref sql);
			
			SqlDataAdapter sda = new SqlDataAdapter();
			
			sda.SelectCommand = new SqlCommand();
			sda.SelectCommand.Connection = _conn;
			sda.SelectCommand.Transaction = _trx;
			sda.SelectCommand.CommandText = sql;
			sda.SelectCommand.CommandType = saveStoredProcedure ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
			if (_commandTimeout != -1)
			{
				sda.SelectCommand.CommandTimeout = _commandTimeout;
			}
			
			if (list != null)
			{
				for (int i = 0; i < list.Length; ++i)
				{
					string[] vals = ((string) list[i]).Split('=');
					
					sda.SelectCommand.Parameters.Add(new SqlParameter(vals[0].Trim(), vals.Length > 1 ? vals[1].Trim() : null));
				}
			}
			
			try
			{
				sda.Fill(retTable);
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				_status = "ExecuteQuery table error " + e.Message;
			}
			
			return retTable;
		}


		/// <summary>
		/// Executes a query SQL command on the database.
		/// </summary>
		/// <param name="sql">A valid stored procedure name or SQL inline string.</param>
		/// <param name="list">A list of parameter values to be included in the SP call.</param>
		/// <returns>A DataSet instance, for details see Class DataSet.</returns>
		public override DataSet ExecuteQueryDS(string sql, params object[] list)
		{
			DataSet retDataset = new DataSet();
			bool saveStoredProcedure;
			
			saveStoredProcedure = IsStoredProcedure(ref sql);
			
			SqlDataAdapter sda = new SqlDataAdapter();
			
			sda.SelectCommand = new SqlCommand();
			sda.SelectCommand.Connection = _conn;
			sda.SelectCommand.Transaction = _trx;
			sda.SelectCommand.CommandText = sql;
			sda.SelectCommand.CommandType = saveStoredProcedure ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
			if (_commandTimeout != -1)
			{
				sda.SelectCommand.CommandTimeout = _commandTimeout;
			}
			
			if (list != null)
			{
				for (int i = 0; i < list.Length; ++i)
				{
					string[] vals = ((string) list[i]).Split('=');
					
					sda.SelectCommand.Parameters.Add(new SqlParameter(vals[0].Trim(), vals.Length > 1 ? vals[1].Trim() : null));
				}
			}
			
			try
			{
				sda.Fill(retDataset);
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				_writeLog("query dataset: error " + e.Message);
			}
			
			return retDataset;
		}
		
		
		/// <summary>
		/// Name of the return value of the last stored procedure executed.
		/// </summary>
		public override string RetCodeName
		{
			get
			{
				return "@RETURN_VALUE";
			}
		}


		/// <summary>
		/// Retrieve the server's SPID.
		/// </summary>
		/// <returns></returns>
		public override int GetSPID()
		{
			int spid = -1;
			// The result is -1 whenever no id can be read, and it is also stored in _spid.
			DataTable t = ExecuteQuery("select @@spid as id");
			
			if (t == null)
			{
				return _spid = spid;
			}
			
			try
			{
				if (t.Rows.Count > 0)
				{
					DataRow r = t.Rows[0];
					
					// @@spid is a smallint, so the boxed value is a short and must be unboxed as
					// one.
					spid = (short) r["id"];
				}
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				_status = "GetSPID: " + e.Message;
			}
			
			return _spid = spid;
		}
	
		
		public override SpInformation CollectMetadata(string name, string type)
		{
			// Only type "U" or "table" returns ElementName and DataTypeName columns. With any
			// other type no parameters are read.
			DataTable t = CollectMetadataForObject(name, type);
			
			if (t == null)
			{
				return null;
			}
			
			try
			{
				SpInformation spi = new SpInformation(name);
				
				// Cached before filling, so a failure part-way leaves a partial entry in
				// _storedProcs.
				_storedProcs[name] = spi;
				
				if (t == null)
				{
					return spi;
				}
				
				for (int i = 0; i < t.Rows.Count; ++i)
				{
					DataRow r = t.Rows[i];
					string s;
					DbType dbt = DbType.Object;

					s = (string) r["DataTypeName"];
					// Type names not listed stay DbType.Object.
					switch (s)
					{
						case "text":
							dbt = DbType.String;
							break;
						case "ntext":
							dbt = DbType.String;
							break;
						case "varchar":
							dbt = DbType.String;
							break;
						case "datetime":
							dbt = DbType.DateTime;
							break;
						case "nvarchar":
							dbt = DbType.String;
							break;
						case "money":
							dbt = DbType.Currency;
							break;
						case "int":
							dbt = DbType.Int32;
							break;
						case "smallint":
							dbt = DbType.Int16;
							break;
						case "bigint":
							dbt = DbType.Int64;
							break;
					}
					
					// SpInformation.Set stores the column name upper-cased.
					spi.Set((string) r["ElementName"], dbt, null);
				}
				
				spi.Metadata = true;
				
				return spi;
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				_status = "collectMetadata_2: " + e.Message;
				return null;
			}
		}


		/// <summary>
		/// Collect metadata for a table.
		/// </summary>
		/// <param name="name">The name of the table (object).</param>
		/// <returns></returns>
		public override DataTable CollectMetadataForObject(string name)
		{
			return CollectMetadataForObject(name, "U");	// U = User table
		}
		
		
		public override DataTable CollectMetadataForObject(string name, string type)
		{
			DataTable dt = null;
			StringBuilder sb = new StringBuilder();
			
			try
			{
				switch (type)
				{
					case "tables":
						// Only table names are returned here. A type not matched below leaves the
						// statement empty, and ExecuteQuery then returns an empty table.
						sb.AppendFormat("select O.name as ObjectName from sysobjects O where O.xtype = 'U' order by O.name");

						break;
						
					case "U":
					case "table":
						sb.AppendFormat("select O.name as ObjectName,");
						
						sb.AppendFormat("\tO.xtype as ObjectType,");
						
						sb.AppendFormat("\tC.name as ElementName,");
						sb.AppendFormat("\tC.xtype as DataType,");
						sb.AppendFormat("\tT.name as DataTypeName,");
						sb.AppendFormat("\tC.length as DataSize,");
						sb.AppendFormat("\tC.cdefault as ElementDefault,");
						sb.AppendFormat("\tC.autoval as AutoValue,");
						sb.AppendFormat("\tC.colorder as SeqNo,");
						sb.AppendFormat("  C.isnullable as IsNullable");
						
						sb.AppendFormat(" from");
						sb.AppendFormat("\tsysobjects O inner join syscolumns C on O.id = C.id");
						sb.AppendFormat("\t\t\tinner join systypes T on T.xtype = C.xtype");
								
						sb.AppendFormat(" where");
						// The name is escaped to stay one literal.
						sb.AppendFormat("\tO.name = '{0}'", _escapeLiteral(name));
						sb.AppendFormat("  and O.xtype = 'U'");
						
						// colorder keeps the columns in declaration order.
						sb.AppendFormat(" order by C.id, C.colorder");
						
						break;
				}
				
				dt = ExecuteQuery(sb.ToString());
				
				return dt;
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				_status = "CollectMetadataForObject: " + e.Message;
				return null;
			}
		}


		/// <summary>
		/// Retrieve all object names of a type, where types are defined by the
		/// native catalog table.
		/// </summary>
		/// <param name="type">The type of the objects in the catalog.</param>
		/// <returns></returns>
		public override string[] CollectObjectNames(string type)
		{
			string[] names = null;
			DataTable dt = null;
		
			try
			{
				string sql = string.Format("select\tO.name from sysobjects O where O.xtype = '{0}' order by O.name", _escapeLiteral(type));
				
				dt = ExecuteQuery(sql);
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				_status = "collectObjectNames_1: " + e.Message;
				return null;
			}
			
			try
			{
				names = new string[dt.Rows.Count];
				
				int x = 0;
				foreach (DataRow r in dt.Rows)
				{
					names[x++] = (string) r["name"];
				}
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				_status = "collectObjectNames_2: " + e.Message;
				return null;
			}
			
			return names;
		}


		/// <summary>
		/// SQL does not have the access limitation, typical for Oracle.  Any connection established
		/// enables access to all other objects in its database.
		/// </summary>
		/// <returns></returns>
		public override bool AdminGrantAccess()
		{
			return true;
		}
		
		
		/// <summary>
		/// Checks whether an object exists in the database.  Objects may be one of:
		/// 	table, procedure, trigger
		/// </summary>
		/// <param name="type"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public override bool IsObjectExisting(string name, string type)
		{
			DataTable t = null;
			string sql;
			
			try
			{
				// Friendly names map to sysobjects type codes. Any other string is used as the
				// code itself, e.g. "V".
				switch (type.ToLower())
				{
					case "table":
						type = "U";
						break;
					case "procedure":
						type = "P";
						break;
					case "trigger":
						type = "TR";
						break;
				}
								
				// Both values are escaped to stay one literal each.
				sql = string.Format("SELECT name FROM sysobjects WHERE name = '{0}' AND type = '{1}'", _escapeLiteral(name), _escapeLiteral(type));
								
				t = ExecuteQuery(sql);
				
				if (t == null)
				{
					return false;
				}
				
				if (t.Rows.Count == 0)
				{
					return false;
				}
				
				return true;
			}
			catch (UserCancelException)
			{
				throw;
			}
			catch (Exception e)
			{
				_status = "IsObjectExisting: " + e.Message;
				return false;
			}
		}
		
		
		/// <summary>
		/// Create an SQL statement to select a sample from the specified table.
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public override string SelectSampleFromTable(string tableName)
		{
			// tableName is inserted as given; top limits the result to 100 rows.
			return string.Format("select top 100 * from {0}", tableName);
		}


		protected override string _convertFieldType(Type t, object val)
		{
			string ret = string.Empty;
			
			if (t == typeof(string))
			{
				// Three times the length, at least 400. Only varchar(400) or text can result: 100
				// chars gives 300, raised to varchar(400); 150 chars gives 450, which becomes
				// text.
				int ilength = ((string) val).Length * 3;
				
				if (ilength < 400)
				{
					ilength = 400;
				}
				if (ilength > 400)
				{
					ret = "text";
				}
				else
				{
					ret = string.Format("varchar({0})", ilength);
				}
			}
			else if (t == typeof(int))
			{
				ret = "int";
			}
			else if (t == typeof(Int16))
			{
				ret = "smallint";
			}
			else if (t == typeof(Int64))
			{
				ret = "bigint";
			}
			else if (t == typeof(byte))
			{
				ret = "binary(1)";
			}
			else if (t == typeof(char))
			{
				ret = "char(1)";
			}
			else if (t == typeof(byte[]))
			{
				// A single byte gives binary(1) and more than 400 bytes give image; otherwise the
				// size matches, e.g. 20 bytes give binary(20).
				int ilength = ((byte[]) val).Length;
				
				if (ilength == 1)
				{
					ret = "binary(1)";
				}
				else if (ilength > 400)
				{
					ret = "image";
				}
				else
				{
					ret = string.Format("binary({0})", ilength);
				}
			}
			else if (t == typeof(char[]))
			{
				int ilength = ((char[]) val).Length;
				
				if (ilength == 1)
				{
					ret = "char(1)";
				}
				else if (ilength > 400)
				{
					ret = "image";
				}
				else
				{
					ret = string.Format("char({0})", ilength);
				}
			}
			else if (t == typeof(bool))
			{
				ret = "bit";
			}
			else if (t == typeof(DateTime))
			{
				ret = "datetime";
			}
			else if (t == typeof(Double) || t == typeof(Single))
			{
				// double and float both map to real.
				ret = "real";
			}
			else
			{
				ret = "unknown";
			}
			
			return ret;
		}
		
		
		protected override string _formatFieldValue(Type t, object val)
		{
			string ret = string.Empty;
			
			if (t == typeof(string))
			{
				ret = string.Format("'{0}'", _escapeLiteral((string) val));
			}
			else if (t == typeof(int))
			{
				ret = ((int) val).ToString();
			}
			else if (t == typeof(Int16))
			{
				ret = ((Int16) val).ToString();
			}
			else if (t == typeof(Int64))
			{
				ret = ((Int64) val).ToString();
			}
			else if (t == typeof(byte))
			{
				byte[] buff = new byte[1] {(byte) val};
				
				// One byte as a hex literal, e.g. 255 gives 0xFF.
				ret = "0x" + BitConverter.ToString(buff).Replace("-", "");
			}
			else if (t == typeof(char))
			{
				ret = string.Format("'{0}'", _escapeLiteral(((char) val).ToString()));
			}
			else if (t == typeof(byte[]))
			{
				byte[] buff = (byte[]) val;

				ret = "0x" + BitConverter.ToString(buff).Replace("-", "");
			}
			else if (t == typeof(char[]))
			{
				ret = string.Format("'{0}'", _escapeLiteral(new string((char[]) val)));
			}
			else if (t == typeof(bool))
			{
				ret = (bool) val ? "1" : "0";
			}
			else if (t == typeof(DateTime))
			{
				DateTime d = (DateTime) val;

				// Style 126 reads the ISO 8601 text the same way under any server language or date
				// format setting.
				ret = string.Format("convert(datetime,'{0}',126)", d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
			}
			else if (t == typeof(Double))
			{
				// Invariant culture always writes "." as the decimal separator.
				ret = ((Double) val).ToString(CultureInfo.InvariantCulture);
			}
			else if (t == typeof(Single))
			{
				ret = ((Single) val).ToString(CultureInfo.InvariantCulture);
			}
			else
			{
				ret = "'<<UNKNOWN>>'";
			}
			
			return ret;
		}


		/// <summary>
		/// Double single quotes, so that a value may be placed inside an SQL string literal.
		/// </summary>
		private static string _escapeLiteral(string s)
		{
			// null passes through as null.
			return s == null ? null : s.Replace("'", "''");
		}
		#endregion
	}
}

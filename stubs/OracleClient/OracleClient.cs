// Stand-in for Oracle.ManagedDataAccess.Client: no Oracle server runs here. It holds only the members that
// DbServices' OracleDatabaseServer calls and hands the work on to Npgsql and a PostgreSQL server:
// HOST, PORT and SERVICE_NAME (the database), User ID and Password are read from the Oracle connection
// string, and a stored procedure is called as a PostgreSQL function whose OUT columns fill output parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Varchar2, Single, Double, RefCursor }

    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Inner;

        public OracleConnection(string connectionString)
        {
            var builder = new NpgsqlConnectionStringBuilder();
            builder.Host = _find(connectionString, @"HOST=([^)]+)");
            builder.Port = int.Parse(_find(connectionString, @"PORT=(\d+)") ?? "1521");
            builder.Database = _find(connectionString, @"SERVICE_NAME=([^)]+)");
            builder.Username = _find(connectionString, @"User ID=([^;]*)");
            builder.Password = _find(connectionString, @"Password=([^;]*)");
            // Pooling is switched off here, whereas the Oracle client pools connections unless the
            // connection string turns pooling off.
            builder.Pooling = false;
            Inner = new NpgsqlConnection(builder.ConnectionString);
        }

        private static string _find(string text, string pattern)
        {
            Match m = Regex.Match(text, pattern, RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        public void Open() { Inner.Open(); }
        public void Close() { Inner.Close(); }
        public void Dispose() { Inner.Dispose(); }
        public OracleTransaction BeginTransaction() { return new OracleTransaction(Inner.BeginTransaction()); }
    }

    public class OracleTransaction
    {
        internal readonly NpgsqlTransaction Inner;
        internal OracleTransaction(NpgsqlTransaction trx) { Inner = trx; }
        public void Commit() { Inner.Commit(); }
        public void Rollback() { Inner.Rollback(); }
    }

    public class OracleParameter
    {
        private OracleDbType _oracleDbType;

        public OracleParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public OracleParameter(string name, OracleDbType type)
        {
            ParameterName = name;
            OracleDbType = type;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
        public DbType? DbType { get; set; }
        public int Size { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public OracleDbType OracleDbType
        {
            get { return _oracleDbType; }
            set
            {
                _oracleDbType = value;
                DbType = value == OracleDbType.Single ? System.Data.DbType.Single
                    : value == OracleDbType.Double ? System.Data.DbType.Double : System.Data.DbType.String;
            }
        }

        internal bool IsInput
        {
            get { return Direction == ParameterDirection.Input || Direction == ParameterDirection.InputOutput; }
        }
    }

    public class OracleParameterCollection
    {
        private readonly List<OracleParameter> _list = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter par) { _list.Add(par); return par; }
        public void Clear() { _list.Clear(); }
        internal IEnumerable<OracleParameter> Items { get { return _list; } }

        public OracleParameter this[string name]
        {
            get
            {
                OracleParameter par = _list.FirstOrDefault(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase));
                if (par == null)
                    throw new IndexOutOfRangeException(string.Format("parameter {0} not found", name));
                return par;
            }
        }
    }

    public class OracleCommand
    {
        internal readonly NpgsqlCommand _generated;

        public OracleCommand()
        {
        }

        internal OracleCommand(NpgsqlCommand generated)
        {
            _generated = generated;
        }

        public OracleConnection Connection { get; set; }
        public string CommandText { get; set; } = string.Empty;
        public CommandType CommandType { get; set; } = CommandType.Text;
        /// <summary>
        /// The default timeout is 30 seconds here; the Oracle client's OracleCommand defaults to 0,
        /// which means no limit.
        /// </summary>
        public int CommandTimeout { get; set; } = 30;
        public OracleTransaction Transaction { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        // a stored procedure becomes "select * from name(inputs in order)"
        internal NpgsqlCommand Build()
        {
            if (_generated != null)
                return _generated;
            var cmd = new NpgsqlCommand();
            cmd.Connection = Connection == null ? null : Connection.Inner;
            cmd.Transaction = Transaction == null ? null : Transaction.Inner;
            cmd.CommandTimeout = CommandTimeout;
            var inputs = Parameters.Items.Where(p => p.IsInput).ToList();
            var names = new List<string>();
            for (int i = 0; i < inputs.Count; i++)
            {
                var np = new NpgsqlParameter("p" + i, inputs[i].Value ?? DBNull.Value);
                if (inputs[i].DbType.HasValue && inputs[i].Value != null)
                    np.DbType = inputs[i].DbType.Value;
                else if (inputs[i].Value is string)
                    np.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;   // the server infers the type, as Oracle converts text
                cmd.Parameters.Add(np);
                names.Add("@p" + i);
            }
            cmd.CommandText = CommandType == CommandType.StoredProcedure
                ? string.Format("select * from {0}({1})", CommandText, string.Join(", ", names))
                : _bindNames(CommandText, inputs);
            return cmd;
        }

        // Oracle's ":name" placeholders become the numbered ones above
        private static string _bindNames(string text, List<OracleParameter> inputs)
        {
            // Placeholders are matched to parameters by name here; the Oracle client binds by
            // position unless BindByName is set.
            for (int i = 0; i < inputs.Count; i++)
                if (!string.IsNullOrEmpty(inputs[i].ParameterName))
                    text = Regex.Replace(text, "[:@]" + Regex.Escape(inputs[i].ParameterName.TrimStart(':', '@')) + @"\b", "@p" + i);
            return text;
        }

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand cmd = Build())
            {
                if (CommandType != CommandType.StoredProcedure)
                    return cmd.ExecuteNonQuery();
                using (var reader = cmd.ExecuteReader())
                    if (reader.Read())      // the first row's columns fill the output parameters of their names
                        foreach (OracleParameter p in Parameters.Items.Where(p => !p.IsInput && p.ParameterName != null))
                            for (int i = 0; i < reader.FieldCount; i++)
                                if (string.Equals(reader.GetName(i), p.ParameterName, StringComparison.OrdinalIgnoreCase))
                                    p.Value = reader.GetValue(i);
                return -1;
            }
        }
    }

    public class OracleDataAdapter
    {
        public OracleCommand SelectCommand { get; set; }
        public OracleCommand InsertCommand { get; set; }
        public OracleCommand UpdateCommand { get; set; }
        public OracleCommand DeleteCommand { get; set; }

        private NpgsqlDataAdapter _adapter()
        {
            var da = new NpgsqlDataAdapter(SelectCommand.Build());
            da.InsertCommand = _build(InsertCommand);
            da.UpdateCommand = _build(UpdateCommand);
            da.DeleteCommand = _build(DeleteCommand);
            return da;
        }

        private static NpgsqlCommand _build(OracleCommand cmd)
        {
            return cmd == null || (string.IsNullOrEmpty(cmd.CommandText) && cmd._generated == null) ? null : cmd.Build();
        }

        public int Fill(DataTable table) { using (var da = _adapter()) return da.Fill(table); }
        public int Fill(DataSet set) { using (var da = _adapter()) return da.Fill(set); }
        public int Update(DataTable table) { using (var da = _adapter()) return da.Update(table); }
        public int Update(DataSet set) { using (var da = _adapter()) return da.Update(set); }
    }
}

namespace Oracle.ManagedDataAccess.Client
{
    // Generates insert, update and delete from the adapter's select (the table needs a primary key).
    public class OracleCommandBuilder
    {
        private readonly NpgsqlCommandBuilder _builder;

        public OracleCommandBuilder(OracleDataAdapter adapter)
        {
            _builder = new NpgsqlCommandBuilder(new NpgsqlDataAdapter(adapter.SelectCommand.Build()));
        }

        public OracleCommand GetInsertCommand() { return new OracleCommand(_builder.GetInsertCommand(true)); }
        public OracleCommand GetUpdateCommand() { return new OracleCommand(_builder.GetUpdateCommand(true)); }
        public OracleCommand GetDeleteCommand() { return new OracleCommand(_builder.GetDeleteCommand(true)); }
    }
}

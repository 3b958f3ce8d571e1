/*
 * Builds create-table and drop-table statements from DatabaseParameter column descriptions and
 * runs them through the DbClient passed to the constructor. CreateTable puts one column definition
 * per parameter into the statement. Each definition comes from the subclass override of
 * _translateDbType, which picks a type name and size from the parameter's DbType and passes them
 * to the shared _formatCommand. Once the table statement succeeds, a separate create index
 * statement runs for each parameter marked Indexed. SQL and RetValue keep the last statement run
 * and its result, so after a false return they describe the step that failed.
 */
using System;
using System.Text;
using System.Data;

namespace DbServices
{
    // This is a DDL generator for all types of databases. It converts SP values into DB types and 
    // translates into SQL create statements. Supported SQL generations: MS SQL, Oracle, Access

    // Usage: This class allows to define structures in provider-specific way. It is responsibility of user
    // to find out what SQL type he wants to use to create such structures.

    // For instance, if user wants to use varchar as indexed object, he may pay attention to the index string size
    // otherwise, a foul will be generated.

    public abstract class DDLmanagerBase
    {
        /// <summary>
        /// _sql and _retValue are overwritten by every statement executed, so they hold only the
        /// most recent one.
        /// </summary>
        private string _sql = String.Empty;
        private DatabaseReturnValue _retValue;
        private DbClient _dbClient;

        public DDLmanagerBase(DbClient db)
        {
            _dbClient = db;
        }

        public string SQL { get { return _sql; } }
        public DatabaseReturnValue RetValue { get { return _retValue; } }

        /// <summary>
        /// Returns false as soon as any statement reports IsError. The method does not undo a table
        /// or indexes already created before that point.
        /// </summary>
        public bool CreateTable(string name, params DatabaseParameter [] list)
        {
            StringBuilder bld = new StringBuilder();
            bld.AppendFormat("create table {0}(", name);

            int i = 0;
            foreach (DatabaseParameter o in list)
            {
                // i++ > 0 puts a comma before every column except the first, so parameters a, b
                // and c give "a ...,b ...,c ...".
                if (i++ > 0) bld.Append(",");
                bld.Append(_translateDbType(o));
            }
            bld.Append(")");
            _sql = bld.ToString();

            // Indexes are attempted only after the table statement succeeds; if it fails, nothing
            // else runs.
            _retValue = _dbClient.ExecuteNonQuery(_sql);
            if (_retValue.IsError) return false;
            foreach (DatabaseParameter o in list)
            {
                if (o.Indexed) {
                    string opt = String.Empty;
                    if (o.Unique) opt += "unique";
                    // The index is named after the table and column joined by an underscore: table
                    // Users with column Email gives "create unique index Users_Email on Users
                    // (Email)". Without Unique the option is empty, which leaves two spaces
                    // between create and index.
                    _sql = String.Format("create {2} index {0}_{1} on {0} ({1})", name, o.Name, opt);
                    _retValue = _dbClient.ExecuteNonQuery(_sql);
                    if (_retValue.IsError) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when the drop reports IsError; SQL and RetValue then hold the statement
        /// and its error.
        /// </summary>
        public bool DropTable(string name)
        {
            StringBuilder bld = new StringBuilder();
            bld.AppendFormat("drop table {0}", name);

            _sql = bld.ToString();
            _retValue = _dbClient.ExecuteNonQuery(_sql);
            if (_retValue.IsError) return false;
            return true;
        }

        /// <summary>
        /// Each provider subclass turns one parameter into a column definition. includeNullFlag
        /// decides whether NULL or NOT NULL is appended.
        /// </summary>
        protected abstract string _translateDbType(DatabaseParameter p, bool includeNullFlag = true);

        /// <summary>
        /// Renders "name type (size) NULL|NOT NULL". A size of 0 leaves out the bracketed size,
        /// which is how the translators suppress it for fixed-width types. Example: Name Code, type
        /// varchar, size 20, NullAllowed false gives "Code varchar (20) NOT NULL".
        /// </summary>
        protected virtual string _formatCommand(DatabaseParameter p, string type, int size, bool includeNullFlag = true)
        {
            string nullFlag = String.Empty;
            if (includeNullFlag) nullFlag = p.NullAllowed ? " NULL" : " NOT NULL";
            string cmd = string.Format("{0} {1}{2}{3}", p.Name, type,
                size == 0 ? "" : string.Format(" ({0})", size.ToString()),
                nullFlag);
            return cmd;
        }
    }

    public class DDLmanagerSql : DDLmanagerBase
    {
        public DDLmanagerSql(DbClient db) : base(db)
        {
        }

        /// <summary>
        /// A string of size -1 becomes text with no size, and any other string becomes varchar with
        /// its size. Every other type handled here clears size to 0. Types missing from the switch
        /// keep the literal type name UNKNOWN and their original size.
        /// </summary>
        protected override string _translateDbType(DatabaseParameter p, bool includeNullFlag = true)
        {
            string cmd = "UNKNOWN";
            int size = p.Size;
            switch (p.Type) {
                case DbType.String:
                    if (size == -1) {
                        cmd = "text";
                        size = 0;
                    } else cmd = "varchar";
                    break;
                case DbType.Int16:
                    cmd = "smallint"; size = 0;
                    break;
                case DbType.Int32:
                    cmd = "int"; size = 0;
                    break;
                case DbType.Int64:
                    cmd = "bigint"; size = 0;
                    break;
                case DbType.Byte:
                    cmd = "char"; size = 0;
                    break;
                case DbType.Boolean:
                    cmd = "bit"; size = 0;
                    break;
                case DbType.DateTime:
                    cmd = "datetime"; size = 0;
                    break;
                case DbType.Currency:
                    cmd = "money"; size = 0;
                    break;
                case DbType.Single:
                    cmd = "float"; size = 0;
                    break;
                case DbType.Double:
                    cmd = "float"; size = 0;
                    break;
            }
            return _formatCommand(p, cmd, size, includeNullFlag);
        }
    }

    public class DDLmanagerOracle : DDLmanagerBase
    {
        public DDLmanagerOracle(DbClient db)
            : base(db)
        {
        }

        /// <summary>
        /// Maps types the same way as DDLmanagerSql, except that DateTime becomes timestamp.
        /// </summary>
        protected override string _translateDbType(DatabaseParameter p, bool includeNullFlag = true)
        {
            string cmd = "UNKNOWN";
            int size = p.Size;
            switch (p.Type) {
                case DbType.String:
                    if (size == -1) {
                        cmd = "text";
                        size = 0;
                    } else cmd = "varchar";
                    break;
                case DbType.Int16:
                    cmd = "smallint"; size = 0;
                    break;
                case DbType.Int32:
                    cmd = "int"; size = 0;
                    break;
                case DbType.Int64:
                    cmd = "bigint"; size = 0;
                    break;
                case DbType.Byte:
                    cmd = "char"; size = 0;
                    break;
                case DbType.Boolean:
                    cmd = "bit"; size = 0;
                    break;
                case DbType.DateTime:
                    cmd = "timestamp"; size = 0;
                    break;
                case DbType.Currency:
                    cmd = "money"; size = 0;
                    break;
                case DbType.Single:
                    cmd = "float"; size = 0;
                    break;
                case DbType.Double:
                    cmd = "float"; size = 0;
                    break;
            }
            return _formatCommand(p, cmd, size, includeNullFlag);
        }
    }

    public class DDLmanagerAccess : DDLmanagerBase
    {
        public DDLmanagerAccess(DbClient db)
            : base(db)
        {
        }

        /// <summary>
        /// Strings of size -1 or above 250 become memo with no size, so size 250 stays "varchar
        /// (250)" and 251 becomes memo. Every other type maps as in DDLmanagerSql.
        /// </summary>
        protected override string _translateDbType(DatabaseParameter p, bool includeNullFlag = true)
        {
            string cmd = "UNKNOWN";
            int size = p.Size;
            switch (p.Type) {
                case DbType.String:
                    if (size == -1 || size > 250) {
                        cmd = "memo";
                        size = 0;
                    } else cmd = "varchar";
                    break;
                case DbType.Int16:
                    cmd = "smallint"; size = 0;
                    break;
                case DbType.Int32:
                    cmd = "int"; size = 0;
                    break;
                case DbType.Int64:
                    cmd = "bigint"; size = 0;
                    break;
                case DbType.Byte:
                    cmd = "char"; size = 0;
                    break;
                case DbType.Boolean:
                    cmd = "bit"; size = 0;
                    break;
                case DbType.DateTime:
                    cmd = "datetime"; size = 0;
                    break;
                case DbType.Currency:
                    cmd = "money"; size = 0;
                    break;
                case DbType.Single:
                    cmd = "float"; size = 0;
                    break;
                case DbType.Double:
                    cmd = "float"; size = 0;
                    break;
            }
            return _formatCommand(p, cmd, size, includeNullFlag);
        }
    }

}

/*
 * Assembles SQL text piece by piece. Keyword methods such as Select, Where or Set prepend their
 * keyword and pass their arguments to Add, which appends to one shared StringBuilder with single
 * spaces between pieces. An argument list is a format string followed by values, and PrepareValue
 * turns each value into a SQL literal before substitution. Inserts need a fixed call order:
 * InsertInto, Col for each column, Values, Val for each value, then End to close the bracket and
 * reset the counter. Set also depends on End before the next statement, and SQL returns all the
 * text so far, which End does not clear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DbServices
{
    // This class creates SQL statements or stored procedure
    // It simulates C# syntax and supports most common T-SQL constructs (select update delete insert values where etc.)
    // For more complex cases function can be used for better readability


    public class DbInterface
    {
        private StringBuilder _bld = null;
        /// <summary>
        /// Counts the items in the current list to decide when a comma is needed. Values() and
        /// End() reset it.
        /// </summary>
        private int _cnt = 0;
        private string _cmd = String.Empty;
        private bool _values = false;
        
        public DbInterface()
        {
            _bld = new StringBuilder();
        }

        // this is the main interface, the builder of all other
        public void Add(string str, params object [] args)
        {
            // A null piece is ignored, and a separating space is added only when text already
            // exists.
            if (str == null) return;
            if (_bld.Length > 0) _bld.Append(" ");
            _bld.Append(str);

            // The first argument is the format string and the rest are its values: Where("id = {0}
            // and name = {1}", 5, "O'Neil") appends "where id = 5 and name = 'O''Neil'". If the
            // first argument is not a string, the cast throws InvalidCastException.
            if (args.Length == 0) return;

            _bld.Append(" ");
            string fmt = null;
            int i = 0;
            List<string> array = new List<string>();
            foreach (object o in args) {
                if (i++ == 0) { fmt = (string)o; continue; }
                array.Add(PrepareArgument(o));
            }
            _bld.AppendFormat(fmt, array.ToArray());
            
        }

        // this should be always called after statement complete, it finishes some collections 
        // and provides clear cache
        public void End() 
        {
            // Values() closed the column list and opened the value list, so only an insert needs
            // this closing bracket.
            if (_cmd == "insert") { _bld.Append(")"); }
            _cmd = String.Empty;
            _cnt=0;
        }

        public void Select(params object[] args) 
        {
            Add ("select", args);
        }

        public void InsertInto(params object[] args)
        {
            _cmd = "insert";
            Add("insert into", args);
            Add("(");
        }

        public void Col(string val)
        {
            // Commas go through Add's spacing too, so columns a and b, then values 1 and "x",
            // produce "( a , b ) values ( 1 , 'x' )".
            if (_cnt++ > 0) { Add(","); }
            Add(val);
        }

        public void Val(object val)
        {
            if (_cnt++ > 0) { Add(","); }
            // Val formats with PrepareArgument itself, so strings are quoted and escaped without a
            // format string.
            Add(PrepareArgument(val));
        }

        public void Values()
        {
            Add(") values (");
            _values = true;
            // Resetting _cnt lets the first Val skip its comma.
            _cnt = 0;
        }

        public void Update(params object[] args)
        {
            Add("update", args);
        }

        public void DeleteFrom(params object[] args)
        {
            Add("delete from", args);
        }

        public void  From(params object[] args)
        {
            Add("from", args);
        }

        public void Where(params object[] args)
        {
            Add("where", args);
        }

        public void Order(params object[] args)
        {
            Add("order by", args);
        }

        public void Group(params object[] args)
        {
            Add("group by", args);
        }

        public void And(params object[] args)
        {
            Add("and", args);
        }

        public void Or(params object[] args)
        {
            Add("or", args);
        }

        public void Set(params object[] args)
        {
            // The first Set in a statement emits "set" and later calls emit a comma: Set("a =
            // {0}", 1) then Set("b = {0}", 2) gives "set a = 1 , b = 2". The counter is shared
            // with Col and Val, and only End resets it.
            if (_cnt++ == 0) { Add("set", args); return; }
            Add(",", args);
        }

        public string SQL {
            get { return _bld.ToString(); }
        }

        /// <summary>
        /// A non-null def replaces a null obj; both paths end in PrepareValue.
        /// </summary>
        public static string PrepareArgument(object obj, string def = null)
        {
            if (def != null) {
                if (obj == null) return PrepareValue(def);
                return PrepareValue(obj);
            }
            return PrepareValue(obj);
        }

        public static string PrepareValue(object obj)
        {
            // A null reference gives lower-case null, while the string "null" in any letter case
            // gives unquoted upper-case NULL.
            if (obj == null) { return "null";}

            Type t = obj.GetType();
            if (t == typeof(string)) {
                string val = (string)obj;
                if (val.ToUpper() == "NULL") {
                    return "NULL";
                }
                // Single quotes are doubled, so O'Neil becomes 'O''Neil'.
                return String.Format("'{0}'", val.Replace("'", "''")); 
            }
            if (t == typeof(int)) { return ((int)obj).ToString(); }
            if (t == typeof(long)) { return ((long)obj).ToString(); }
            // The invariant culture keeps "." as the decimal separator, so 1.5 renders as 1.5
            // under any locale.
            if (t == typeof(decimal) || t == typeof(double) || t == typeof(float)) { return Convert.ToString(obj, CultureInfo.InvariantCulture); }
            if (t == typeof(Guid)) { return String.Format("'{0}'", obj); }
            // Rendered in quotes as year/month/day with slashes, a 24-hour time and milliseconds,
            // independent of the current culture.
            if (t == typeof(DateTime)) { DateTime dt = (DateTime)obj; return String.Format("'{0}'", dt.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture)); }
            if (t == typeof(bool)) { bool val = (bool)obj; if (!val) return "0"; return "1"; }
            // Types with no branch above, such as short, byte or char, render as null.
            return "null";
        }
    }
}

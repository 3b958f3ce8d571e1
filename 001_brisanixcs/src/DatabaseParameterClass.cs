/*
 * Holds one named value with its DbType and flags. It serves both as a stored-procedure call
 * parameter (Value, Output, RetCode, Cursor) and as a column description for table creation (Size,
 * NullAllowed, Indexed, Unique). The constructors preset different combinations of these fields,
 * and every field can be changed afterwards through its property.
 */
using System;
using System.Data;

namespace DbServices
{
    public class DatabaseParameter
    {
        public enum Direction {
            input,
            output
        }

        private string _name = null;
        private object _value = null;
        private DbType _type = DbType.Object;
        private bool _output = false;
        private bool _retCode = false;
        private bool _cursor = false;
        private int _size = 0;
        private bool _nullAllowed = false;
        private bool _indexed = false;
        private bool _unique = false;

        public DatabaseParameter() {
        }

        /// <summary>
        /// The name-only form marks the parameter as output, with Value 0 and type Object.
        /// </summary>
        public DatabaseParameter(string name)
        {
            _name = name;
            _output = true;
            _value = 0;
            _type = DbType.Object;
        }

        /// <summary>
        /// Output form. For String or AnsiString, Value is preset to the integer 100, while Size
        /// stays 0.
        /// </summary>
        public DatabaseParameter(string name, DbType type)
        {
            _name = name;
            _output = true;
            _type = type;
            if (type == DbType.String || type == DbType.AnsiString) _value = 100;
        }

        /// <summary>
        /// Column-description form read by DDLmanagerBase.CreateTable. It also sets Output to true,
        /// and Value stays null.
        /// </summary>
        public DatabaseParameter(string name, DbType type, int size, bool nullAllowed, bool indexed = false, bool unique = false)
        {
            _name = name;
            _output = true;
            _type = type;
            _size = size;
            _nullAllowed = nullAllowed;
            _indexed = indexed;
            _unique = unique;
        }

        /// <summary>
        /// Input form: Output stays false and the type stays Object.
        /// </summary>
        public DatabaseParameter(string name, object val)
        {
            _name = name;
            _value = val;
        }

		public DatabaseParameter(string name, DbType type, object val)
		{
			_name = name;
			_type = type;
			_value = val;
		}

        /// <summary>
        /// Only Direction.output sets Output; Direction.input leaves it false.
        /// </summary>
        public DatabaseParameter(string name, DbType type, Direction dir, object val)
        {
            _name = name;
            _type = type;
            _value = val;
            if (dir == Direction.output) _output = true;
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public object Value {
            get { return _value; }
            set { _value = value; }
        }

        public DbType Type {
            get { return _type; }
            set { _type = value; }
        }

        public bool Output {
            get { return _output; }
            set { _output = value; }
        }

        public bool RetCode {
            get { return _retCode; }
            set { _retCode = value; }
        }

        public bool Cursor {
            get { return _cursor; }
            set { _cursor = value; }
        }

        public int Size {
            get { return _size; }
            set { _size = value; }
        }

        public bool NullAllowed {
            get { return _nullAllowed; }
            set { _nullAllowed = value; }
        }

        public bool Indexed {
            get { return _indexed; }
            set { _indexed = value; }
        }

        public bool Unique {
            get { return _unique; }
            set { _unique = value; }
        }

    }
}

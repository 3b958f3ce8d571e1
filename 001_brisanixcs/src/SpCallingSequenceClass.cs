/*
 * Describes one stored-procedure call: its name, an ordered list of DatabaseParameter objects, and
 * the expected return value type and size. OutputPresent becomes true when a parameter with Output
 * set is added through a constructor or Add, and it is never set back to false. Parameters can be
 * reached by position or by name, and an out-of-range or unknown lookup gives null instead of
 * throwing.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace DbServices
{
	public class SpCallingSequence
	{
        private string  _name = null;
        private List<DatabaseParameter> _list = null;
        /// <summary>
        /// Worked out as parameters are added. Later changes to a parameter's Output flag, or a
        /// list assigned through the List property, do not update it.
        /// </summary>
        private bool    _outputPresent = false;
        private int _retValueSize = 0;
        /// <summary>
        /// Decimal is the default return type; apart from the setter, only the retType constructor
        /// changes it.
        /// </summary>
        private DbType _retValueType = DbType.Decimal;

        public SpCallingSequence() {
            _list = new List<DatabaseParameter>();
        }

		public SpCallingSequence(string name, params DatabaseParameter [] list)
		{
			// Initialize and populate object 
			_name = name;
			_list = new List<DatabaseParameter>();
			if (list != null) {
				foreach (DatabaseParameter l in list) {
					if (l.Output) _outputPresent = true;
					_list.Add(l);
				}
			}
		}

        public SpCallingSequence(string name, DbType retType, params DatabaseParameter[] list)
		{
			// Initialize and populate object 
			_name = name;
			_list = new List<DatabaseParameter>();
            _retValueType = retType;
            // String and AnsiString return types get size 1000; all other types keep 0.
            if (_retValueType == DbType.String || _retValueType == DbType.AnsiString) _retValueSize = 1000;
            if (list != null) {
				foreach (DatabaseParameter l in list) {
					if (l.Output) _outputPresent = true;
					_list.Add(l);
				}
			}
		}

        public string Name {
			get { return _name; }
			set { _name = value; }
        }

        public List<DatabaseParameter> List {
            get { return _list; }
            set { _list = value; }
        }

        public DatabaseParameter this[int x] {
            get { 
                if (x >= 0 && x < _list.Count) return _list[x]; 
                return null;
            }
            set { 
                // Writes outside the range are ignored without any error.
                if (x >= 0 && x < _list.Count) _list[x] = value; 
            }
        }

        /// <summary>
        /// Names match exactly and case-sensitively. The getter returns the first match, while the
        /// setter replaces every parameter with that name, does nothing when none match, and does
        /// not update OutputPresent.
        /// </summary>
        public DatabaseParameter this[string name] {
            get {
                foreach (DatabaseParameter p in _list) {
                    if (p.Name == name) return p;
                }
                return null;
            }
            set {
                for (int i = 0; i < _list.Count; i++) {
                    if (_list[i].Name == name) _list[i] = value;
                }
            }
        }

        public int Count {
			get { return _list.Count;}
		}

		public bool OutputPresent {
			get { return _outputPresent;}
        }

        public DbType ReturnValueType {
            get { return _retValueType; }
            set { _retValueType = value; }
        }

        public int ReturnValueSize {
            get { return _retValueSize; }
            set { _retValueSize = value; }
        }

        public void Add(DatabaseParameter p)
		{
			// Recreates the list if the List setter left it null.
			if (_list == null) _list = new List<DatabaseParameter>();
			if (p.Output) _outputPresent = true;
			_list.Add(p);
		}

		/// <summary>
		/// Only the values become null; the parameters, their names and OutputPresent stay as they
		/// were.
		/// </summary>
		public void Clear()
		{
			// Clear values of parameters
			if (_list == null) _list = new List<DatabaseParameter>();

			foreach (DatabaseParameter p in _list) {
                p.Value = null;
            }
		}
	}
}

/*
 * Holds stored-procedure parameters in two views of the same DatabaseParameter objects: a
 * Hashtable keyed by upper-cased name for lookups and an ArrayList in insertion order for
 * positional access. Set creates a parameter the first time a name is used and afterwards updates
 * its type and value in place, so both views stay in step. Every name lookup upper-cases its
 * argument, so "id" and "ID" reach the same entry.
 */
using System;
using System.Data;
using System.Collections;

namespace DbServices
{
    // This class holds IN/OUT paramaters of Store Procedure and their names


	public class SpInformation
	{
        private string _name = null;
        private Hashtable _params = null;
        private ArrayList _paramArr = null;
        private bool _metadata = false;

        public SpInformation() {
            _params = new Hashtable();
            _paramArr = new ArrayList();
        }

        public SpInformation(string name)
            : this() {
                _name = name;
        }

        public string Name {
            get {return _name;}
            set { _name = value; }
        }

        public int Count {
            get { return _params.Count; }
        }

        public bool Metadata {
            get { return _metadata; }
            set { _metadata = value; }
        }

        /// <summary>
        /// Returns the value rather than the parameter, so an unknown name and a stored null both
        /// give null. A null name throws when it is upper-cased.
        /// </summary>
        public object this[string name] {
            get { 
                string _name = name.ToUpper();
                DatabaseParameter par = (DatabaseParameter)_params[_name];
                return par == null ? null : par.Value;
            }
        }

        public System.Data.DbType Type(string name) {
            string _name = name.ToUpper();
            DatabaseParameter par = (DatabaseParameter)_params[_name];
            // Unknown names give DbType.Object.
            return par == null ? DbType.Object : par.Type;
        }

        public DatabaseParameter this[int inx] {
            get { 
                if (inx < 0 || inx >= _paramArr.Count) return null;
                return (DatabaseParameter)_paramArr[inx]; 
            }
        }

        /// <summary>
        /// Enumerates the Hashtable, which does not follow insertion order; the int indexer keeps
        /// that order.
        /// </summary>
        public IDictionaryEnumerator Dictionary {
            get { return _params.GetEnumerator();}
        }

        public void Set(string name, DbType type, object val) 
        {
            // Example: Set("Id", Int32, 1) followed by Set("ID", Int64, 2) leaves one parameter
            // named ID, at index 0, with type Int64 and value 2.
            string _name = name.ToUpper();
            DatabaseParameter par = (DatabaseParameter)_params[_name];
            if (par == null) {
                par = new DatabaseParameter();
                par.Name = _name;
                par.Type = type;
                par.Value = val;
                _params.Add(_name, par);
                _paramArr.Add(par);
                return;
            }
            par.Type = type;
            par.Value = val;
        }
	}
}

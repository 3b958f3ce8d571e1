/*
 * Represents one named value shown as a property. It carries read-only and visible flags, entry
 * and exit rule texts, a tag, and the GenericItem it belongs to. Setting Value keeps the previous
 * value in OldValue, one step deep.
 */
using System;
using System.Windows.Forms;

namespace GenericUtilities
{
    public class CustomProperty
    {
        string _name = string.Empty;
        string _type = string.Empty;
        object _value;
        object _oldValue;
        bool _readOnly;
        bool _visible = true;
        string _isPrimaryKey = string.Empty;
        bool _ready;
        string _ruleOnEntry = string.Empty;
        string _ruleOnExit = string.Empty;
        object _tag;
        GenericItem _parent;

        /// <summary>
        /// Type is always set to "Keyword" here and has no setter, so every property built this way
        /// reports that type.
        /// </summary>
        public CustomProperty(string name, object val, bool readOnly, bool visible, GenericItem parent = null, object tag = null)
        {
            _name = name;
            _type = "Keyword";
            _value = val;
            _readOnly = readOnly;
            _visible = visible;
            _parent = parent;
            _tag = tag;
        }

        /// <summary>
        /// Copies every field. The value, old value, tag and parent are reference assignments, so
        /// the copy shares those objects with the source.
        /// </summary>
        public CustomProperty(CustomProperty src)
        {
            _name = src._name;
            _type = src._type;
            _value = src._value;
            _oldValue = src._oldValue;
            _readOnly = src._readOnly;
            _visible = src._visible;
            _isPrimaryKey = src._isPrimaryKey;
            _ready = src._ready;
            _ruleOnEntry = src._ruleOnEntry;
            _ruleOnExit = src._ruleOnExit;
            _tag = src._tag;
            _parent = src._parent;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Type
        {
            get { return _type; }
        }

        public object Value
        {
            get { return _value; }
            // Only one earlier value is kept: setting 1, then 2, then 3 leaves OldValue at 2 and
            // Value at 3.
            set { _oldValue = _value; _value = value; }
        }

        public object OldValue
        {
            get { return _oldValue; }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        /// <summary>
        /// Held as a string rather than a bool, and starts as an empty string.
        /// </summary>
        public string IsPrimaryKey
        {
            get { return _isPrimaryKey; }
            set { _isPrimaryKey = value; }
        }

        public bool Ready
        {
            get { return _ready; }
            set { _ready = value; }
        }

        public string RuleOnEntry
        {
            get { return _ruleOnEntry; }
            set { _ruleOnEntry = value; }
        }

        public string RuleOnExit
        {
            get { return _ruleOnExit; }
            set { _ruleOnExit = value; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// A plain back reference: setting it does not register the property on the item.
        /// </summary>
        public GenericItem Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
    }
}

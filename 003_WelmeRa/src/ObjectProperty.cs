/*
 * Holds one named property of an object description: a name, type and reference strings, a
 * required flag, a declaration flag and an optional MemoryObjectMorph value. Every constructor
 * marks the property as declared and generic. The copy constructor carries over the name, the
 * flags and the internal type, but it leaves the value object null and does not copy Type or
 * Reference.
 */
using System;

namespace WelmeRa
{
    public class ObjectProperty
    {
        /// <summary>
        /// Internal classification of a property; all three constructors set objPropGeneric and
        /// take no other value.
        /// </summary>
        public enum ObjectPropertyType
        {
            objPropInvalid = 0,
            objPropGeneric = 1,
            objPropWork = 2
        }

        private string _name;
        private string _type;
        private string _reference;
        private MemoryObjectMorph _object;
        private bool _declaration;
        private bool _required;
        ObjectPropertyType _internalType;

        public ObjectProperty(string name, bool bRequired)
        {
            _name = name;
            _declaration = true;
            _required = bRequired;
            _object = null;
            _internalType = ObjectPropertyType.objPropGeneric;
        }

        public ObjectProperty(string name, MemoryObjectMorph obj, bool bRequired)
        {
            _name         = name;
            _declaration  = true;
            _required     = bRequired;
            _object       = obj;
            _internalType = ObjectPropertyType.objPropGeneric;
        }

        /// <summary>
        /// Copies only the declaration shape of prop. Object must be assigned again, and Type and
        /// Reference set again, if the copy needs them.
        /// </summary>
        public ObjectProperty(ObjectProperty prop)
        {
            _name         = prop._name;
            _declaration  = prop._declaration;
            _required     = prop._required;
            _object       = null;
            _internalType = prop._internalType;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Reference
        {
            get { return _reference; }
            set { _reference = value; }
        }

        public MemoryObjectMorph Object
        {
            get { return _object; }
            set { _object = value; }
        }

        public bool Declaration
        {
            get { return _declaration; }
            set { _declaration = value; }
        }

        public bool Required
        {
            get { return _required; }
            set { _required = value; }
        }

        private ObjectPropertyType InternalType
        {
            get { return _internalType; }
            set { _internalType = value; }
        }

    }
}

/*
 * Parses JSON text character by character into a tree of JSONObject nodes, each holding an ordered
 * list of JSONObjectProperty entries, and also indexes each named key by a slash-separated path.
 * Load or LoadJSON resets the parser, copies the file or string into a char buffer and calls
 * _parse. _parse recurses on '{' for nested objects and, through _collectArrayItems, calls itself
 * once per array item. All recursion levels share one cursor (_inx), the brace counters and the
 * count of non-blank characters, so each call resumes where the inner call stopped. Named keys go
 * through _register into a path dictionary and an ordered list that FindProperty and GetAt read;
 * fatal syntax errors make the load return null, while duplicate keys are only added to Errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace GenericUtilities
{
    /// <summary>
    /// Local objects
    /// </summary>
    /// 
    #region JSONObjectBase

    public class JSONObjectBase
    {
        /// <summary>
        /// Kind of value a node holds: textValue carries a string with escapes already resolved,
        /// numericValue a double, symbolValue the raw letters of a bare word such as true, false or
        /// null, objectValue a nested JSONObject, and arrayOfValues keeps its items in the
        /// property's Values list. The parser leaves a property undefined when no value was read
        /// for it, for example the key of an empty array.
        /// </summary>
        public enum ValueType
        {
            undefined,
            textValue,
            numericValue,
            symbolValue,
            objectValue,
            arrayOfValues,
            arrayOfObjects
        }

        /// <summary>
        /// Slash-separated location used as the lookup key: the root object has an empty path, so
        /// its key a gets /a, and a key c inside the object under key b gets /b/c.
        /// </summary>
        protected string _path = string.Empty;
        protected string _name;
        protected int _id;
        /// <summary>
        /// Set by the parser when a nested object is opened under this property's path, which makes
        /// GetObject return the containing object instead of the property.
        /// </summary>
        protected bool _objectPath = false;
        protected object _value;
        /// <summary>
        /// Position in the parser's PropertiesList, assigned when the property is registered;
        /// properties that are never registered keep 0.
        /// </summary>
        protected int _index;
        /// <summary>
        /// Stays true while more items may follow; the parser clears it on an object when it meets
        /// ']' or reaches the end of the buffer, and _collectArrayItems stops its loop on it.
        /// </summary>
        protected bool _data = true;
        protected JSONObjectBase.ValueType _type;

        public JSONObjectBase()
        {
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int ID
        {
            get { return _id; }
        }

        public ValueType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public bool ObjectPath
        {
            get { return _objectPath; }
            set { _objectPath = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool Data
        {
            get { return _data; }
            set { _data = value; }
        }


        /// <summary>
        /// Callable only on a JSONObjectProperty, since the explicit cast throws
        /// InvalidCastException for a JSONObject. Returns Parent, the object the property was added
        /// to, when ObjectPath was set, otherwise the property itself.
        /// </summary>
        public JSONObjectBase GetObject()
        {
            JSONObjectProperty property = (JSONObjectProperty)this;
            if (ObjectPath)
            {
                return property.Parent;
            }

            return property;
        }
    }

    #endregion JSONObjectBase

    #region JSONObject
    /// <summary>
    /// A parsed object: properties in the order they appear in the text, a path copied from the
    /// parse call that made it, and a generated name built from its id.
    /// </summary>
    public class JSONObject : JSONObjectBase
    {
        private JSONParser _parser;

        /// <summary>
        /// The id comes from the parser's running object counter, so a fresh parser numbers its
        /// first object 1; an id of 7 gives the name no_name_7.
        /// </summary>
        public JSONObject(int id, JSONParser parser)
        {
            _id = id;
            _parser = parser;
            _name = string.Format("no_name_{0}", _id);
        }

        /// <summary>
        /// A list, not a dictionary, so two properties with the same name can both sit here; only
        /// the parser's path index rejects the second one.
        /// </summary>
        private List<JSONObjectProperty> _properties = new List<JSONObjectProperty>();

        public List<JSONObjectProperty> Properties
        {
            get { return _properties; }
        }

        public int Count
        {
            get { return _properties.Count; }
        }

        /// <summary>
        /// Builds the child's path from this object's current _path, so Path must be set before
        /// properties are added, as _parse does right after construction; with _path /b and name c
        /// the path is /b/c. Returns the new property every time, never null.
        /// </summary>
        public JSONObjectProperty Add(string name, object val, JSONObjectBase.ValueType type)
        {
            JSONObjectProperty property = new JSONObjectProperty(this);
            property.Name = name;
            property.Value = val;
            property.Type = type;
            property.Path = string.Format("{0}/{1}", _path, name);
            _properties.Add(property);
            return property;
        }

        /// <summary>
        /// Adds a property built elsewhere without touching its Name or Path; the parser uses it
        /// for the unnamed holder of a top-level array, whose Path stays empty.
        /// </summary>
        public JSONObjectProperty Add(JSONObjectProperty prop)
        {
            _properties.Add(prop);
            return prop;
        }
    }

    #endregion JSONObject


    #region JSONObjectProperty

    /// <summary>
    /// One key/value entry of an object. Scalars and nested objects live in Value, while array
    /// items are kept as further properties in Values.
    /// </summary>
    public class JSONObjectProperty : JSONObjectBase
    {
        private List<JSONObject> _objects;
        private List<JSONObjectProperty> _values;
        private JSONObject _parent;

        private bool _array = false;

        public JSONObjectProperty(JSONObject parent)
        {
            _parent = parent;
        }

        public List<JSONObject> Objects
        {
            get { return _objects; }
        }

        public List<JSONObjectProperty> Values
        {
            get { return _values; }
        }

        public JSONObject Parent
        {
            get { return _parent; }
        }

        public bool Array
        {
            get { return _array; }
            set { _array = value; }
        }

        /// <summary>
        /// Number of values held: one for text, numbers and objects, the list size for an array of
        /// values, and 0 for an array whose list was never created, for symbolValue and for
        /// undefined.
        /// </summary>
        public int Count
        {
            get
            {
                switch (_type)
                {
                    case ValueType.textValue:
                        return 1;
                    case ValueType.numericValue:
                        return 1;
                    case ValueType.objectValue:
                        return 1;
                    case ValueType.arrayOfObjects:
                        {
                            if (_objects == null)
                                return 0;

                            return _objects.Count;
                        }
                    case ValueType.arrayOfValues:
                        {
                            if (_values == null)
                                return 0;

                            return _values.Count;
                        }

                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Appends an array item and creates the list on first use; items typed arrayOfObjects or
        /// undefined are ignored.
        /// </summary>
        public void Add(JSONObjectProperty prop)
        {
            switch (prop.Type)
            {
                case ValueType.textValue:
                case ValueType.numericValue:
                case ValueType.symbolValue:
                case ValueType.objectValue:
                case ValueType.arrayOfValues:
                    {
                        if (_values == null)
                            _values = new List<JSONObjectProperty>();
                        _values.Add(prop);
                        _array = true;
                        break;
                    }
                default:
                    break;
            }
        }
    }

    #endregion JSONObjectProperty

    public enum JSONOption
    {
        undefined,
        normalize
    }

    #region JSON parser

    /// <summary>
    /// Holds the state of one document at a time: a new Load or LoadJSON leaves an earlier returned
    /// tree untouched but clears and refills Properties, PropertiesList, Errors and Messages.
    /// </summary>
    public class JSONParser
    {
        /// <summary>
        /// Kind of the top-level value, decided by the first non-blank character: '{' gives
        /// jsonObjectType, while '[', a quote, or a leading bare number or word gives arrayType.
        /// </summary>
        public enum ObjectKind
        {
            undefined,
            jsonObjectType,
            arrayType
        }

        /// <summary>
        /// parsingArray makes a _parse call read exactly one array item into a placeholder property
        /// and return after the ',' or ']' that ends it; parsingObject makes a nested call return
        /// as soon as its own '}' is seen.
        /// </summary>
        public enum ActionType
        {
            undefined,
            parsingArray,
            parsingObject
        }

        /// <summary>
        /// readingName is active between the quotes of a key, readingValue from the first character
        /// of a value until it ends; undefined covers the gaps between tokens.
        /// </summary>
        private enum ParserState
        {
            undefined,
            readingName,
            readingValue
        }

        /// <summary>
        /// Whole input as characters; every recursive _parse call reads it through the shared _inx
        /// cursor.
        /// </summary>
        private char[] _buffer;
        private string _fileName = string.Empty;

        private List<string> _messages = new List<string>();
        private List<string> _errors = new List<string>();

        /// <summary>
        /// Path index of registered keys; the list below holds the same entries in registration
        /// order, which is their order in the text, parents before the keys of their object values.
        /// </summary>
        private Dictionary<string, JSONObjectBase> _properties = new Dictionary<string, JSONObjectBase>();
        private List<JSONObjectBase> _propertiesList = new List<JSONObjectBase>();

        private JSONObject _jsonObject;

        private TimeSpan _elapsed;

        /// <summary>
        /// Neither counter is reset by _load, so generated object ids and unknown_N item names keep
        /// rising across loads with the same parser.
        /// </summary>
        private int _objectCount = 0;
        private int _nameCount = 0;

        /// <summary>
        /// Shared across recursion: _inx is the cursor, _brackets and _sqBrackets count open braces
        /// and brackets, and _nonSpaces counts non-blank characters seen so far, so a value of 1
        /// marks the document's first significant character.
        /// </summary>
        private int _inx, _brackets, _sqBrackets, _nonSpaces;

        private bool _array = false;
        private bool _debugging = false;
        private bool _verbose = false;

        private JSONParser.ObjectKind _objectKind = ObjectKind.undefined;

        public JSONParser()
        {
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public List<string> Messages
        {
            get { return _messages; }
        }

        public List<string> Errors
        {
            get { return _errors; }
        }

        public TimeSpan Elapsed
        {
            get { return _elapsed; }
        }

        public bool AnyErrors
        {
            get
            {
                if (_errors.Count > 0)
                    return true;

                return false;
            }
        }

        public Dictionary<string, JSONObjectBase> Properties
        {
            get { return _properties; }
        }

        public List<JSONObjectBase> PropertiesList
        {
            get { return _propertiesList; }
        }

        public bool Debugging
        {
            get { return _debugging; }
            set { _debugging = value; }
        }

        public bool Verbose
        {
            get { return _verbose; }
            set { _verbose = value; }
        }

        public JSONParser.ObjectKind Kind
        {
            get { return _objectKind; }
        }

        /// <summary>
        /// Parses a string; Load below parses a file, and both run through _load.
        /// </summary>
        public JSONObject LoadJSON(string text)
        {
            return _load(null, text);
        }

        public JSONObject Load(string fileName)
        {
            return _load(fileName, null);
        }

        /// <summary>
        /// Resets per-document state, fills the buffer from the file when a name is given (the file
        /// wins over text), parses and records timing. Returns the root object, or null when
        /// reading failed, neither input was given or _parse hit a fatal error; non-fatal errors
        /// still yield a root object and show only through AnyErrors.
        /// </summary>
        private JSONObject _load(string fileName, string text)
        {
            _fileName = fileName;

            _messages.Clear();
            _errors.Clear();
            _properties.Clear();
            _propertiesList.Clear();

            _inx = 0;
            _brackets = 0;
            _sqBrackets = 0;
            _nonSpaces = 0;
            _objectKind = ObjectKind.undefined;

            _jsonObject = null;

            DateTime start = DateTime.Now;
            _addMessage(string.Format("Loading started at {0}", start.ToString("yyyy/MM/dd HH:mm:ss.fff")));

            // load string
            if (fileName != null)
            {
                try
                {
                    // Any exception while reading, such as a missing file, becomes an error entry
                    // and a null result instead of leaving the method.
                    _buffer = File.ReadAllText(fileName).ToCharArray();
                }
                catch (Exception)
                {
                    _addError(string.Format("exception occurred while loading file [{0}]", fileName));
                    return null;
                }
            }
            else if (text != null)
            {
                _buffer = text.ToCharArray();
            }
            else
            {
                _addError("either file name or JSON text are expected");
                return null;
            }

            _addMessage(string.Format("Parsing started at {0}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff")));

            // start parsing
            _jsonObject = _parse(JSONParser.ActionType.undefined, JSONParser.ParserState.undefined, "");

            DateTime end = DateTime.Now;
            _elapsed = end - start;

            // These summary lines reach Messages only when Verbose is set, since _addMessage drops
            // them otherwise; the key count is the number of registered paths.
            if (_jsonObject != null)
            {
                _addMessage(
                    string.Format("SUCCESS: loaded {0} object{1} of '{2}' kind, {3} key{4}",
                                  _jsonObject.Count,
                                  _jsonObject.Count == 1 ? "" : "s",
                                  _objectKind.ToString(),
                                  _properties.Count,
                                  _properties.Count == 1 ? "" : "s"
                        ));
                // For a top-level array the single unnamed holder property carries the items, so
                // its Count is the array length.
                if (_objectKind == ObjectKind.arrayType)
                {
                    _addMessage(
                        string.Format("   array size = {0}",
                                      _jsonObject.Properties[0].Count
                            ));
                }
                _addMessage(string.Format("Time elapsed {0:g}", _elapsed));
            }
            else
            {
                _addMessage(string.Format("FAILURE: failed to load [{0}], time elapsed {1:g}", fileName, _elapsed));
            }

            return _jsonObject;
        }

        public JSONObject Object
        {
            get { return _jsonObject; }
        }

        /// <summary>
        /// Exact match on the full path, such as /b/c, or /list/unknown_3/x for a key inside an
        /// object stored in array list; placeholder array items are never registered, so their own
        /// paths return null.
        /// </summary>
        public JSONObjectBase FindProperty(string path)
        {
            JSONObjectBase p = null;
            if (!_properties.TryGetValue(path, out p))
                return null;

            return p;
        }

        /// <summary>
        /// Position-based access in registration order; any index outside 0..Count-1 gives null
        /// instead of throwing.
        /// </summary>
        public JSONObjectBase GetAt(int inx)
        {
            if (inx < 0 || inx >= _propertiesList.Count)
                return null;

            return _propertiesList[inx];
        }

        public JSONObjectBase SetAt(string name, string val, JSONObjectBase.ValueType type = JSONObjectBase.ValueType.textValue)
        {
            return null;
        }


        /// <summary>
        /// Adds a named property to both indexes and records its position in Index. A second key
        /// with the same path, such as two a keys in one object, is reported as an error and left
        /// out of the indexes, but it stays in its object's property list and parsing goes on.
        /// </summary>
        private void _register(JSONObjectBase obj)
        {
            JSONObjectBase p = null;
            if (_properties.TryGetValue(obj.Path, out p))
            {
                _addError(string.Format("attempting to register duplicate property [{0}]", obj.Path));
                return;
            }

            obj.Index = _propertiesList.Count;

            _properties.Add(obj.Path, obj);
            _propertiesList.Add(obj);
        }

        /// <summary>
        /// Reads the root (action undefined), one nested object (parsingObject) or one array item
        /// (parsingArray) from the shared cursor, returning the object it filled or null on a fatal
        /// syntax error. A value is stored into its property when the ',' after it is read or, for
        /// the last one, after the loop. For {"a": 1.5}: '{' opens the root, the quotes around a
        /// create and register /a, ':' resets the count, the digits and '.' build 1.5, and '}' ends
        /// the loop, after which the number is parsed and stored.
        /// </summary>
        private JSONObject _parse(JSONParser.ActionType action, JSONParser.ParserState state, string parentPath)
        {
            JSONObjectProperty prop = null;

            // charCount is the length of the key or value being read, counted from start; quote
            // remembers which quote character opened it, so only the same one can close it.
            int charCount = 0;
            int start = 0;
            char quote = '\0';

            string path = parentPath;

            string name = null;
            string value = null;

            bool objectClosed = false;

            JSONObjectBase.ValueType valueType = JSONObjectBase.ValueType.undefined;

            // Each call, including each array item, makes a new object and takes the next id.
            JSONObject obj = new JSONObject(++_objectCount, this);
            obj.Path = path;

            // Progress through one key/value pair: 0 before a key, 1 inside the key, 2 after the
            // key while waiting for ':' and the value, 3 inside the value, 4 after a quoted value
            // closed. An array item call starts at 2 because it has no key.
            int stage = 0;

            if (state == JSONParser.ParserState.readingValue)
                stage = 2;


            // An array item has no key, so a placeholder property named unknown_N receives its
            // value; _collectArrayItems later moves it into the array's Values.
            if (action == ActionType.parsingArray)
            {
                name = string.Format("unknown_{0}", ++_nameCount);
                prop = obj.Add(name, null, JSONObjectBase.ValueType.undefined);
            }
            else if (path.Length > 0)
            {
                // if already there - it is an object
                JSONObjectBase e = FindProperty(path);
                // A nested call whose path was already registered is opening the object value of
                // that key, so the key is flagged through ObjectPath.
                if (e != null)
                {
                    e.ObjectPath = true;
                }

                if (_debugging)
                    Console.WriteLine("path: [{0}]", path);
            }

            int spaces = 0;

            bool exit = false;

            char ch;
            while (_inx < _buffer.Length)
            {
                ch = _buffer[_inx];

                // Tested before the next character is handled, so the loop leaves with _inx one
                // past the character that set exit, because that pass still ran the increment at
                // the bottom.
                if (exit)
                    break;

                // Because the counter is shared, the comparisons with 1 further down succeed only
                // for the document's first significant character, never for the first one of a
                // nested call.
                if (ch != ' ' && ch != '\t' && ch != '\r' && ch != '\n')
                    _nonSpaces++;

                // ==========================================================================================================================================
                switch (ch)
                {
                    // marks the end of attribute name
                    case ':':
                        {
                            // Inside quoted text or inside a key a colon is plain content;
                            // elsewhere it is accepted only right after a complete key.
                            if (state == ParserState.readingValue && valueType == JSONObjectBase.ValueType.textValue)
                            {
                                charCount++;
                                break;
                            }
                            else if (state == ParserState.readingName)
                            {
                                charCount++;
                                break;
                            }
                            else if (stage != 2)
                            {
                                _addError(String.Format("invalid use of key-value separator ':' at offset {0}", _inx));
                                return null;
                            }

                            // The key's length is still in charCount; zeroing it lets the value's
                            // first character pass the start tests, which require a count of 0.
                            charCount = 0;
                            valueType = JSONObjectBase.ValueType.undefined;
                            break;
                        }
                    case '{':
                        {
                            if (state == ParserState.readingValue && valueType == JSONObjectBase.ValueType.textValue)
                            {
                                charCount++;
                                break;
                            }
                            else if (state == ParserState.readingName)
                            {
                                _addError(String.Format("invalid use of object marker '{{' at offset {0}", _inx));
                                return null;
                            }

                            // A brace as first significant character marks the document as an
                            // object; that outermost brace is read into the current object instead
                            // of recursing.
                            if (_nonSpaces == 1)
                                _objectKind = JSONParser.ObjectKind.jsonObjectType;

                            _brackets++;

                            // A brace after the outer one, or any brace inside an array item,
                            // starts an object value for the current property. The counter is
                            // shared, so in [{...}] the inner brace is the first one and only the
                            // parsingArray test sends it into recursion.
                            if (_brackets > 1 || action == ActionType.parsingArray)
                            {
                                // read complex object
                                if (prop == null)
                                {
                                    _addError(String.Format("property is missing at offset {0}", _inx));
                                    return null;
                                }

                                state = ParserState.readingValue;
                                valueType = JSONObjectBase.ValueType.objectValue;

                                stage = 3;

                                // The cursor moves past '{' so the nested call does not see the
                                // brace again.
                                _inx++;
                                JSONObject obj1 = this._parse(ActionType.parsingObject, ParserState.undefined, string.Format("{0}/{1}", path, prop.Name));
                                if (obj1 == null)
                                    return null;
                                // The nested object becomes the property's value; stage goes back
                                // to 0 so a later ',' stores nothing more for it.
                                prop.Value = obj1;
                                prop.Type = JSONObjectBase.ValueType.objectValue;

                                stage = 0;
                                valueType = JSONObjectBase.ValueType.undefined;
                            }

                            break;
                        }

                    case '}':
                        {
                            if (state == ParserState.readingValue && valueType == JSONObjectBase.ValueType.textValue)
                            {
                                charCount++;
                                break;
                            }
                            else if (state == ParserState.readingName)
                            {
                                _addError(String.Format("invalid use of object marker '}}' at offset {0}", _inx));
                                return null;
                            }

                            // A closing brace ends this call, whether it closes the root or a
                            // nested object.
                            _brackets--;
                            exit = true;
                            objectClosed = true;
                            break;
                        }

                    case '[':
                        {
                            if (state == ParserState.readingValue && valueType == JSONObjectBase.ValueType.textValue)
                            {
                                charCount++;
                                break;
                            }
                            else if (state == ParserState.readingName)
                            {
                                _addError(String.Format("invalid use of array marker '[' for name at offset {0}", _inx));
                                return null;
                            }

                            // A leading '[' makes the whole document an array, held by one unnamed
                            // property of the root object.
                            if (_nonSpaces == 1)
                            {
                                _objectKind = JSONParser.ObjectKind.arrayType;
                                if (prop == null)
                                    prop = obj.Add(new JSONObjectProperty(obj));
                            }
                            _sqBrackets++;

                            // An array may only start where no key or value characters are
                            // pending, such as right after ':' or as an item; after a key with no
                            // ':' the key length is still counted and this is fatal.
                            if (charCount == 0)
                            {
                                // read complex object
                                if (prop == null)
                                {
                                    _addError(String.Format("property is missing at offset {0}", _inx));
                                    return null;
                                }

                                state = ParserState.readingValue;
                                valueType = JSONObjectBase.ValueType.arrayOfValues;

                                stage = 3;

                                _inx++;

                                // Reads items until one ends with ']' or the input runs out,
                                // filling prop.Values.
                                if (!_collectArrayItems(path, prop))
                                    return null;
                                _inx--;     // the items end past the ']', the loop steps on
                                stage = 0;
                                valueType = JSONObjectBase.ValueType.undefined;
                            }
                            else
                            {
                                _addError(String.Format("invalid use of array marker '[' at offset {0}", _inx));
                                return null;
                            }

                            break;
                        }

                    case ']':
                        {
                            if (state == ParserState.readingValue && valueType == JSONObjectBase.ValueType.textValue)
                            {
                                charCount++;
                                break;
                            }
                            else if (state == ParserState.readingName)
                            {
                                _addError(String.Format("invalid use of array marker ']' at offset {0}", _inx));
                                return null;
                            }

                            _sqBrackets--;
                            // A ']' ends the current array item call and clears Data, telling
                            // _collectArrayItems this was the last item.
                            obj.Data = false;
                            exit = true;
                            break;
                        }

                    case ',':
                        {
                            if (state == ParserState.readingValue && valueType == JSONObjectBase.ValueType.textValue)
                            {
                                charCount++;
                                break;
                            }
                            else if (state == ParserState.readingName)
                            {
                                _addError(String.Format("invalid use of object separator ',' at offset {0}", _inx));
                                return null;
                            }

                            if (prop == null)
                            {
                                _addError(String.Format("property is missing at offset {0}", _inx));
                                return null;
                            }

                            // Stage 3 or more means a value was started for this key. Text was
                            // already unescaped at its closing quote, numbers are parsed here with
                            // the invariant culture so 1.5 reads as one and a half under any
                            // current culture, bare words are stored as read, and objects and
                            // arrays were stored when their calls returned.
                            if (stage >= 3)
                            {
                                // took care of during parsing
                                switch (valueType)
                                {
                                    case JSONObjectBase.ValueType.textValue:
                                        {
                                            prop.Value = value;
                                            prop.Type = JSONObjectBase.ValueType.textValue;
                                            break;
                                        }
                                    case JSONObjectBase.ValueType.numericValue:
                                        {
                                            value = new string(_buffer, start, charCount);
                                            prop.Value = double.Parse(value, CultureInfo.InvariantCulture);
                                            prop.Type = JSONObjectBase.ValueType.numericValue;
                                            break;
                                        }
                                    case JSONObjectBase.ValueType.symbolValue:
                                        {
                                            prop.Value = new string(_buffer, start, charCount);
                                            prop.Type = JSONObjectBase.ValueType.symbolValue;
                                            break;
                                        }
                                    case JSONObjectBase.ValueType.objectValue:
                                        {
                                            break;
                                        }
                                    case JSONObjectBase.ValueType.arrayOfValues:
                                        {
                                            break;
                                        }
                                    case JSONObjectBase.ValueType.arrayOfObjects:
                                        {
                                            break;
                                        }
                                }
                                state = JSONParser.ParserState.undefined;
                            }

                            // Clears the pair for the next key; charCount is left as it is until
                            // the next key's opening quote zeroes it.
                            prop = null;
                            stage = 0;
                            name = null;
                            value = null;

                            state = ParserState.undefined;
                            valueType = JSONObjectBase.ValueType.undefined;

                            // In an array item call the comma ends the item: the call returns with
                            // the cursor past the comma and Data still true, so _collectArrayItems
                            // asks for another item.
                            if (action == ActionType.parsingArray)
                                exit = true;
                            break;
                        }

                    // white space and line separators
                    case ' ':
                    case '\t':
                    case '\r':
                    case '\n':
                        {
                            // Blanks inside quoted text are counted as content, inside numbers and
                            // bare words they are passed over without counting, and inside a key
                            // they are fatal.
                            if (state == ParserState.readingValue)
                            {
                                if (valueType == JSONObjectBase.ValueType.textValue)
                                    charCount++;
                                break;
                            }
                            else if (state == ParserState.readingName)
                            {
                                _addError(string.Format("invalid use of line separator at offset {0}", _inx));
                                return null;
                            }

                            // Only spaces and tabs between tokens raise this counter; any other
                            // character clears it at the bottom of the loop.
                            if (ch == ' ' || ch == '\t')
                                spaces++;
                            break;
                        }

                    // decimal point
                    case '.':
                        {
                            // A dot belongs to a number, quoted text or a key; in a bare word, or
                            // where an array item's value has not started, it is fatal, and
                            // between tokens it is ignored.
                            if (state == ParserState.readingValue)
                            {
                                if (valueType == JSONObjectBase.ValueType.textValue || valueType == JSONObjectBase.ValueType.numericValue)
                                {
                                    charCount++;
                                    break;
                                }

                                _addError(string.Format("invalid character detected at offset {0}", _inx));
                                return null;
                            }
                            else if (state == ParserState.readingName)
                            {
                                charCount++;
                            }
                            break;
                        }

                    // quote - start or end of quoted string
                    case '\'':
                    case '\"':
                        {
                            // Inside quoted text only the quote that opened it closes it, so a
                            // single quote inside a double-quoted value is plain content; inside a
                            // key a different quote is fatal.
                            if (state == ParserState.readingValue && valueType == JSONObjectBase.ValueType.textValue)
                            {
                                // a matching quote closes the value, any other one is part of it
                                if (quote != ch)
                                {
                                    charCount++;
                                    break;
                                }
                            }
                            else if (state == ParserState.readingName && quote != ch)
                            {
                                _addError(string.Format("invalid use of quotes at offset {0}", _inx));
                                return null;
                            }

                            // A quote as first significant character means the document is a list
                            // of values without brackets; it is read as an array into an unnamed
                            // property until ']' or the end of input. The item call sees the same
                            // quote again, but by then _nonSpaces has passed 1.
                            if (_nonSpaces == 1)
                            {
                                _objectKind = JSONParser.ObjectKind.arrayType;
                                valueType = JSONObjectBase.ValueType.arrayOfValues;
                                stage = 3;
                                if (prop == null) prop = obj.Add(new JSONObjectProperty(obj));
                                if (!_collectArrayItems(path, prop))
                                    return null;

                                exit = true;
                                break;
                            }
                            // 1) check if it is a quote mark at the beginning or end of the name
                            switch (stage)
                            {
                                // Stage 0: an opening quote starts a key, and start points at the
                                // first character after it.
                                case 0:
                                    {
                                        quote = ch;
                                        start = _inx + 1;
                                        charCount = 0;
                                        valueType = JSONObjectBase.ValueType.undefined;
                                        state = ParserState.readingName;
                                        break;
                                    }
                                case 1:
                                    {
                                        if (charCount == 0)
                                        {
                                            _addError(String.Format("name field is empty at offset {0}", _inx));
                                            return null;
                                        }

                                        // Stage 1: the closing quote of a key. For "ab", start is
                                        // just after the opening quote and charCount is 2, giving
                                        // the name ab.
                                        name = new string(_buffer, start, charCount);

                                        prop = obj.Add(name, null, JSONObjectBase.ValueType.undefined);

                                        if (prop == null)
                                        {
                                            _addError(String.Format("attempting to add duplicate property [{0}] at offset {1}", name, _inx));
                                            return null;
                                        }
                                        // Keys are indexed as soon as their name closes, so a
                                        // parent key is registered before the keys of its object
                                        // value.
                                        _register(prop);

                                        state = ParserState.undefined;
                                        break;
                                    }
                                case 2:
                                    {
                                        if (prop == null)
                                        {
                                            _addError(String.Format("property is missing at offset {0}", _inx));
                                            return null;
                                        }

                                        // Stage 2: a quote after a key, or at the start of an
                                        // array item, opens a text value.
                                        value = "";
                                        quote = ch;
                                        start = _inx + 1;
                                        charCount = 0;
                                        valueType = JSONObjectBase.ValueType.textValue;
                                        state = ParserState.readingValue;
                                        break;
                                    }
                                case 3:
                                    {
                                        // Stage 3: the matching closing quote. Regex.Unescape
                                        // turns backslash escapes such as \n or \t into their
                                        // characters, and the result is stored into the property
                                        // by the next ',' or after the loop.
                                        value = Regex.Unescape(new string(_buffer, start, charCount));
                                        state = ParserState.undefined;
                                        break;
                                    }
                            }
                            stage++;
                            break;
                        }
                    case '|':
                    case '\\':
                    default:
                        {
                            if (state == ParserState.readingName)
                            {
                                // Key characters are limited to ASCII letters, digits, '_', '-'
                                // and '$'; '.' and ':' are accepted by their own cases, anything
                                // else is fatal.
                                if ((ch >= '0' && ch <= '9') ||
                                    (ch >= 'A' && ch <= 'Z') ||
                                    (ch >= 'a' && ch <= 'z') ||
                                    ch == '_' || ch == '-' || ch == '$')
                                {
                                    charCount++;
                                }
                                else
                                {
                                    _addError(string.Format("invalid characters detected in name field at offset {0}", _inx));
                                    return null;
                                }
                            }
                            else if (state == ParserState.readingValue)
                            {
                                if (valueType == JSONObjectBase.ValueType.textValue || valueType == JSONObjectBase.ValueType.symbolValue)
                                {
                                    if (ch == '\\' && valueType == JSONObjectBase.ValueType.textValue)
                                    {   // an escaped character is taken with its backslash
                                        charCount++;
                                        _inx++;
                                    }
                                    charCount++;
                                }
                                else if (valueType == JSONObjectBase.ValueType.numericValue)
                                {
                                    // Numbers accept digits, e, E, + and - here and '.' in its own
                                    // case; any other character is fatal.
                                    if ((ch < '0' || ch > '9') && "eE+-".IndexOf(ch) == -1)
                                    {
                                        _addError(string.Format("invalid numeric characters detected in value field at offset {0}", _inx));
                                        return null;
                                    }

                                    if (charCount > 0 && spaces > 0)
                                    {
                                        _addError(
                                            string.Format("invalid use of spaces detected in value field at offset {0}",
                                                          _inx));
                                        return null;
                                    }

                                    charCount++;
                                }
                                else if (charCount == 0)
                                {
                                    if ((ch >= '0' && ch <= '9') || ch == '-' || char.IsLetter(ch))    // true, false and null are symbols
                                    {
                                        state = ParserState.readingValue;
                                        valueType = char.IsLetter(ch) ? JSONObjectBase.ValueType.symbolValue : JSONObjectBase.ValueType.numericValue;
                                        stage++;
                                        start = _inx;
                                        charCount++;
                                    }
                                }
                            }
                            else
                            {
                                // A bare number or word as first significant character is read as
                                // a list of values without brackets, the same way as the quoted
                                // case above.
                                if (_nonSpaces == 1)
                                {
                                    _objectKind = JSONParser.ObjectKind.arrayType;
                                    valueType = JSONObjectBase.ValueType.arrayOfValues;
                                    stage = 3;
                                    if (prop == null) prop = obj.Add(new JSONObjectProperty(obj));
                                    if (!_collectArrayItems(path, prop))
                                        return null;

                                    exit = true;
                                    break;
                                }

                                // Between tokens a value can start only when nothing is pending.
                                // With no current property, as for a bare word where a key is
                                // expected at the start of an object, this is fatal.
                                if (charCount == 0)
                                {
                                    if (prop == null)
                                    {
                                        _addError(String.Format("property is missing at offset {0}", _inx));
                                        return null;
                                    }

                                    // A digit or '-' starts a number, an ASCII letter starts a
                                    // bare word such as true; the stage moves from 2 to 3 and the
                                    // value begins at this character.
                                    if ((ch >= '0' && ch <= '9') || ch == '-')
                                    {
                                        state = ParserState.readingValue;
                                        valueType = JSONObjectBase.ValueType.numericValue;
                                        stage++;
                                        start = _inx;
                                        charCount++;
                                    }
                                    else if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z'))
                                    {
                                        state = ParserState.readingValue;
                                        valueType = JSONObjectBase.ValueType.symbolValue;
                                        stage++;
                                        start = _inx;
                                        charCount++;
                                    }
                                }
                            }
                            break;
                        }
                }

                // A nested object, or an object inside an array item, returns here with the cursor
                // still on its '}', which the caller's own increment then passes; the root object
                // skips this, steps past its brace and leaves on the next pass.
                if (objectClosed && (_brackets > 0 || action == ActionType.parsingObject))
                    break;
                // ==========================================================================================================================================

                // reset spaces count
                if (ch != ' ' && ch != '\t')
                    spaces = 0;

                _inx++;
            }

            // set object end of data flag to false
            if (_inx >= _buffer.Length)
            {
                // Running out of input also ends any enclosing array, since Data false stops the
                // item loop in _collectArrayItems.
                obj.Data = false;
            }

            // if value is missing, like in and array/sequence
            if (state == ParserState.readingValue && value == null && stage >= 3)
            {
                // The last value before '}', ']' or the end of input is not followed by a ',', so
                // numbers and bare words are cut from the buffer here; quoted text already set
                // value at its closing quote and skips this.
                switch (valueType)
                {
                    case JSONObjectBase.ValueType.objectValue:
                        break;
                    case JSONObjectBase.ValueType.arrayOfValues:
                        break;
                    case JSONObjectBase.ValueType.arrayOfObjects:
                        break;
                    case JSONObjectBase.ValueType.textValue:
                        {
                            value = new string(_buffer, start, charCount);
                            break;
                        }
                    case JSONObjectBase.ValueType.numericValue:
                        {
                            value = new string(_buffer, start, charCount);
                            break;
                        }
                    case JSONObjectBase.ValueType.symbolValue:
                        {
                            value = new string(_buffer, start, charCount);
                            break;
                        }
                    default:
                        break;
                }
            }

            // Stores the pending value of the last pair; the number is cut from the buffer again
            // and parsed with the invariant culture.
            if (prop != null && value != null && stage >= 3)
            {
                switch (valueType)
                {
                    case JSONObjectBase.ValueType.textValue:
                        {
                            prop.Value = value;
                            prop.Type = JSONObjectBase.ValueType.textValue;
                            break;
                        }
                    case JSONObjectBase.ValueType.numericValue:
                        {
                            value = new string(_buffer, start, charCount);
                            prop.Value = double.Parse(value, CultureInfo.InvariantCulture);
                            prop.Type = JSONObjectBase.ValueType.numericValue;
                            break;
                        }
                    case JSONObjectBase.ValueType.symbolValue:
                        {
                            prop.Value = value;
                            prop.Type = JSONObjectBase.ValueType.symbolValue;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return obj;
        }


        private void _addMessage(string txt)
        {
            // Progress messages are kept only in verbose mode, while errors below go to both lists
            // with an ERROR: prefix every time.
            if (_verbose)
                _messages.Add(txt);
        }

        private void _addError(string txt)
        {
            string msg = string.Format("ERROR: {0}", txt);
            _messages.Add(msg);
            _errors.Add(msg);
        }

        /// <summary>
        /// Reads array items one call at a time until an item call returns with Data cleared. Each
        /// call wraps its item in a separate object whose placeholder property, if it got a value,
        /// moves into prop.Values and makes prop an arrayOfValues. For [1, "x"] the first call
        /// stops after the comma with 1.0, the second stops at ']' with x, so Count is 2. A fatal
        /// error in any item returns false.
        /// </summary>
        private bool _collectArrayItems(string path, JSONObjectProperty prop)
        {
            JSONObject subObj;
            do
            {
                subObj = _parse(ActionType.parsingArray, ParserState.readingValue, string.Format("{0}/{1}", path, prop.Name));
                if (subObj == null)
                    return false;

                if (subObj.Count > 0)
                {
                    JSONObjectProperty p = subObj.Properties[0];
                    // Only typed items are kept; an item left undefined, such as the only slot of
                    // [] or the one after a trailing comma, is dropped.
                    switch (p.Type)
                    {
                        case JSONObjectBase.ValueType.textValue:
                        case JSONObjectBase.ValueType.numericValue:
                        case JSONObjectBase.ValueType.symbolValue:
                        case JSONObjectBase.ValueType.objectValue:
                        case JSONObjectBase.ValueType.arrayOfValues:
                            {
                                prop.Add(p);
                                prop.Type = JSONObjectBase.ValueType.arrayOfValues;
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            while (subObj.Data);

            return true;
        }
    }

    #endregion JSON parser
}

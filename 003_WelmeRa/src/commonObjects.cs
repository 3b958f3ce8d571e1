/*
 * Holds a script-level object built either from JSON text or from CSV text. JSON properties become
 * MemoryObjectMorph values. CSV text is indexed into rows, and its fields are read on demand.
 * SetObjectValue or Parse load the data through ParseStatic or ParseDynamic. For JSON these fill
 * _properties and _propertiesList; for CSV they fill the row offset lists and the heading map.
 * _typeOfData then steers GetAt, SetAt and the loop methods to the matching branch, and Execute
 * dispatches the parse, stringify and search built-ins. _recordNumber is a shared cursor:
 * ResetIndex starts it, NextIndex advances it, and GetAt and SetAt move it, so loops and lookups
 * must agree on its meaning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;

using GenericUtilities;

namespace WelmeRa
{
    public class SilBuiltInObject : SilBuiltInBase
    {
        protected JSONParser _hdl;                                      // used to parse JSON object
        protected JSONObject _json;                                     // what is returned when we parse the JSON object above
        /// <summary>
        /// Property values by name. _propertiesList holds the same MemoryObjectMorph instances in
        /// position order, so numeric indexes and NextIndex can walk them. Both must change
        /// together, as _createProperties and SetAt do.
        /// </summary>
        protected Dictionary<string, MemoryObjectMorph> _properties = new Dictionary<string, MemoryObjectMorph>();
        protected List<MemoryObjectMorph> _propertiesList = new List<MemoryObjectMorph>();
        /// <summary>
        /// Token split of the CSV row numbered _lastRecordNumber, kept so that repeated field reads
        /// on one row split it only once.
        /// </summary>
        protected TokenString _tok;
        /// <summary>
        /// When true, SetObjectValue parses the name of its symbol argument as JSON instead of
        /// reading a data string and a data type. Parse and nested JSON objects create instances
        /// with this set.
        /// </summary>
        protected bool _staticData;
        /// <summary>
        /// Start offset in _data and length of each CSV data row, kept in parallel. Index 0 is the
        /// first row after the heading line.
        /// </summary>
        protected List<int> _recordStartIndex = new List<int>();
        protected List<int> _recordLength = new List<int>();
        /// <summary>
        /// CSV heading text mapped to its zero-based column number.
        /// </summary>
        protected Dictionary<string, int> _fieldNames = new Dictionary<string, int>();
        /// <summary>
        /// Selects the branch in ParseDynamic, GetAt and SetAt: "json" or "csv". "jsonfile" is
        /// turned into "json" once loaded, and any other value parses nothing and makes GetAt
        /// return null.
        /// </summary>
        protected string _typeOfData = "json";
        protected string _data = String.Empty;
        /// <summary>
        /// Row or property cursor, -1 before the first CSV row. _lastRecordNumber names the row
        /// currently held in _tok, or -1 when none is.
        /// </summary>
        protected int _recordNumber = -1;
        protected int _lastRecordNumber = -1;

        public SilBuiltInObject(int id, SilRuntimeBase runtime, bool staticData = false)
            : base(id, runtime)
        {
            _objectType = TokenType.type_json_object;
            int rn = HouseKeeping.RandomNumber();
            _registeredKey = String.Format("object_{0}", rn);
            SetLock();

            _staticData = staticData;
        }

        public Dictionary<string, MemoryObjectMorph> Properties
        {
            get { return _properties; }
        }

        public List<MemoryObjectMorph> PropertiesList
        {
            get { return _propertiesList; }
        }

        /// <summary>
        /// Unrecognized function types do nothing and still report true.
        /// </summary>
        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            switch (funcType)
            {
                case BuiltInFunctionType.jsonParse:
                    Parse(nArgs, pRes);
                    break;

                case BuiltInFunctionType.jsonStringify:
                    Stringify(nArgs, pRes);
                    break;

                case BuiltInFunctionType.jsonSearch:
                    Search(nArgs, pRes);
                    break;
            }

            return true;
        }

        public override void SetObjectValue(int nArgs, SilSymbol res, SilSymbol sym)
        {
            // Clears every CSV index and the row cache first, so reloading an object never mixes
            // old rows or a stale _tok with the new data.
            _recordStartIndex.Clear();
            _recordLength.Clear();
            _fieldNames.Clear();
            _recordNumber = -1;
            _lastRecordNumber = -1;
            _data = String.Empty;

            if (nArgs > 0)
            {
                if (_staticData)
                {
                    SilToken argSym = _getTokenArgument(nArgs--);           // this better be a symbol that is an object type
                    String objectName = argSym.Token.sym.Name;              // now, get the JSON as a STRING

                    ParseStatic(objectName);
                }
                else
                {
                    _data = _getStringArgument(nArgs--);

                    // The data type argument is optional. An empty or absent one keeps the current
                    // _typeOfData, which is "json" for a new object. Any other value is
                    // lowercased, so "CSV" selects the CSV branch.
                    String typeOfData = String.Empty;
                    if (nArgs > 0)
                    {
                        typeOfData = _getStringArgument(nArgs--);
                    }

                    if (typeOfData.Length > 0)
                    {
                        _typeOfData = typeOfData.ToLower();
                    }

                    ParseDynamic(_data, _typeOfData);
                }
            }
        }

        /// <summary>
        /// Builds a separate static object from the JSON text argument and puts it in the result,
        /// leaving this object's own properties untouched. Parse errors surface as the
        /// ApplicationException thrown by ParseStatic.
        /// </summary>
        public void Parse(int nArgs, SilSymbol res)
        {
            string objectName = _getStringArgument(nArgs--);

            SilBuiltInObject obj = new SilBuiltInObject(_runtime.SymbolCount, _runtime, true);
            obj.ParseStatic(objectName);

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(obj);
            }
            else
            {
                res.ValueObject.Value(obj);
            }
        }

        /// <summary>
        /// Turns the object held by the argument symbol into JSON text through the instance
        /// Stringify and stores that string in the result.
        /// </summary>
        public void Stringify(int nArgs, SilSymbol res)
        {
            SilSymbol obj = _getArgument(nArgs--);

            if (obj.ValueObject.MorphType != SymbolDataType.sym_dattyp_object)
            {
                string errorMsg = String.Format("LINE {0}: invalid JSON object\r\n", _runtime.LineNumber);
                _runtime.SetError(SilRuntimeBase.ErrorCodes.errcode_inv_object, errorMsg, false, true);
                _runtime.SendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED, errorMsg, null, false);
                _runtime.CloseEverything(true);
            }

            SilBuiltInObject jsonObject = (SilBuiltInObject)obj.ValueObject.GetObject();
            string jsonString = jsonObject.Stringify();

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(jsonString);
            }
            else
            {
                res.ValueObject.Value(jsonString);
            }
        }

        /// <summary>
        /// Writes properties in the order the dictionary enumerates them, with names quoted and
        /// entries separated by commas with no spaces. For example, text properties a holding x and
        /// b holding y give {"a":"x","b":"y"}.
        /// </summary>
        public string Stringify()
        {
            StringBuilder sb = new StringBuilder("{");
            int i = 0;
            foreach (KeyValuePair<string, MemoryObjectMorph> kvp in _properties)
            {
                if (i++ > 0) sb.Append(",");

                sb.AppendFormat("{0}:{1}", Quote(kvp.Key), _stringify(kvp.Value));
            }
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Strings and dates become quoted JSON strings. Arrays are written as [..] by recursing
        /// over their items, and nested objects recurse through Stringify. Every other type is
        /// emitted unquoted, as GetString(false) renders it.
        /// </summary>
        private static string _stringify(MemoryObjectMorph prop)
        {
            if (prop.MorphType == SymbolDataType.sym_dattyp_str ||
                prop.MorphType == SymbolDataType.sym_dattyp_date)
            {
                return Quote(prop.GetString(true));
            }
            if (prop.MorphType == SymbolDataType.sym_dattyp_object)
            {
                SilBuiltInArrayObject array = prop.GetObject() as SilBuiltInArrayObject;
                if (array != null)
                    return "[" + string.Join(",", array.Items.Select(_stringify)) + "]";
                // Any object that is not an array is taken to be a SilBuiltInObject; otherwise the
                // cast throws InvalidCastException.
                SilBuiltInObject obj = (SilBuiltInObject)prop.GetObject();
                return obj.Stringify();
            }
            return prop.GetString(false);
        }

        // text as a JSON string: double quotes, with quotes, backslashes and control characters escaped
        public static string Quote(string text)
        {
            return "\"" + Regex.Replace(text.Replace("\\", "\\\\").Replace("\"", "\\\""), "[\x00-\x1f]",
                m => m.Value == "\n" ? "\\n" : m.Value == "\r" ? "\\r" : m.Value == "\t" ? "\\t" : string.Format("\\u{0:x4}", (int)m.Value[0])) + "\"";
        }

        /// <summary>
        /// Parses in-memory JSON text and rebuilds _properties from the parser's root object. On
        /// failure it throws an ApplicationException whose message numbers each parser error from
        /// 1, and the properties stay as they were.
        /// </summary>
        public void ParseStatic(String symValue)
        {
            _hdl = new JSONParser();
            _json = _hdl.LoadJSON(symValue);
            if (_json == null)
            {
                StringBuilder sb = new StringBuilder("Failed to parse JSON object\r\nDetails: ");
                int i = 0;
                foreach (String err in _hdl.Errors)
                {
                    sb.AppendFormat("{0}: {1}\r\n", ++i, err);
                }
                throw new ApplicationException(sb.ToString());
            }

            _createProperties(_hdl.Object);
        }

        /// <summary>
        /// Loads data by type. "json" parses the text; "jsonfile" loads through JSONParser.Load and
        /// then switches _typeOfData to "json", so later GetAt and SetAt take the JSON branch;
        /// "csv" only indexes the text. A null typeOfData keeps the current type.
        /// </summary>
        public void ParseDynamic(String data, String typeOfData=null)
        {
            _data = data;
            if (typeOfData != null)
                _typeOfData = typeOfData;

            switch (_typeOfData)
            {
                case "jsonfile":
                case "json":

                    _hdl = new JSONParser();
                    if (_typeOfData == "jsonfile")
                    {
                        _typeOfData = "json";
                        _json = _hdl.Load(_data);
                    }
                    else
                    {
                        _json = _hdl.LoadJSON(_data);
                    }
                    if (_json == null)
                    {
                        StringBuilder sb = new StringBuilder("Failed to parse JSON object\r\nDetails: ");
                        int i = 0;
                        foreach (String err in _hdl.Errors)
                        {
                            sb.AppendFormat("{0}: {1}\r\n", ++i, err);
                        }
                        throw new ApplicationException(sb.ToString());
                    }

                    _createProperties(_hdl.Object);
                    break;

                case "csv":
                    // The CSV pass records offsets only; _fetchCSVData splits fields later.
                    // _recordNumber starts at 0, so GetAt by name reads the first row before any
                    // loop. Traced on a,b\r\n1,2\n3,4: the first newline is at 4, and the \r
                    // before it moves the end to 3 with a skip of 2. The heading is a,b (a->0,
                    // b->1) and the next start is 5. The newline at 8 gives row 0 at 5 with length
                    // 3. No newline remains, so row 1 is at 9 with length 12 - 9 = 3, and the loop
                    // ends on offset -1.
                    _recordNumber = 0;
                    int recCount = 0;
                    int offset = 0;
                    int lastOffset = 0;
                    for (; offset != -1; )
                    {
                        String line = String.Empty;
                        int nextLinePad = 1;
                        offset = _data.IndexOf("\n", lastOffset);
                        if (offset > 0)
                        {
                            // Stepping back over a \r keeps it out of the line and makes the next
                            // start skip both characters of a CRLF ending.
                            if (_data[offset - 1] == '\r')
                            {
                                offset--;
                                nextLinePad = 2;
                            }
                            if (recCount == 0)
                            {
                                line = _data.Substring(lastOffset, offset - lastOffset);
                            }
                        }
                        else
                        {
                            if (recCount == 0)
                            {
                                line = _data.Substring(lastOffset);
                            }
                        }

                        if (recCount == 0)              // first row contains field headings
                        {
                            if (line.Length == 0)       // skip blank lines
                            {
                                // A blank line before the heading is skipped without being
                                // counted, so the first non-blank line becomes the heading. With
                                // empty data, offset is -1 and the loop ends with no fields and no
                                // rows.
                                lastOffset = offset + nextLinePad;
                                continue;
                            }

                            TokenString ts = new TokenString(line, false, false);       // so we can alter the case
                            ts.CaseSensitive = true;
                            // Columns are numbered by their position after the split. A repeated
                            // heading makes Dictionary.Add throw ArgumentException.
                            int noOfFields = ts.Split(",|");

                            for (int i = 0; i < noOfFields; i++)
                            {
                                _fieldNames.Add(ts[i], i);
                            }
                        }
                        else if (lastOffset < _data.Length)     // everything else is records; none after a trailing newline
                        {
                            _recordStartIndex.Add(lastOffset);
                            // The last line has no newline, so it runs to the end of _data.
                            _recordLength.Add((offset == -1 ? _data.Length : offset) - lastOffset);
                        }

                        recCount++;
                        // After the last line offset is -1, so this sets lastOffset to 0, but the
                        // loop test then stops.
                        lastOffset = offset + nextLinePad;
                    }

                    break;
            }
        }

        /// <summary>
        /// Replaces the property map with one entry per property of the parsed object. It then
        /// rebuilds _propertiesList from the map's values, so positions match dictionary order. A
        /// repeated property name makes Dictionary.Add throw.
        /// </summary>
        private void _createProperties(JSONObject json)
        {
            _properties.Clear();
            foreach (JSONObjectProperty prop in json.Properties)
            {
                MemoryObjectMorph morphObj = _createMorphObject(prop);

                _properties.Add(prop.Name, morphObj);
            }
            _propertiesList = _properties.Values.ToList();
        }

        /// <summary>
        /// Maps one parsed JSON value to a morph named after it. Text becomes a string and numbers
        /// a double; the symbols true and false become a bool, and null and undefined an undefined
        /// value. Arrays become a SilBuiltInArrayObject filled recursively, and nested objects a
        /// static SilBuiltInObject built from their properties. Any other symbol text, and any
        /// other value type, gives null.
        /// </summary>
        private MemoryObjectMorph _createMorphObject(JSONObjectBase o)
        {
            MemoryObjectMorph morphObj = null;
            switch (o.Type)
            {
                case JSONObjectBase.ValueType.textValue:
                    morphObj = new MemoryObjectMorph((String)o.Value);
                    morphObj.SetObjectName(o.Name);
                    break;

                case JSONObjectBase.ValueType.numericValue:
                    double dbl = (Double)o.Value;
                    morphObj = new MemoryObjectMorph(dbl, SpecialLanguageValues.specialValueInvalid);
                    morphObj.SetObjectName(o.Name);
                    break;

                case JSONObjectBase.ValueType.symbolValue:
                    String str = (String)o.Value;
                    if (str == "true" || str == "false")
                    {
                        bool boolValue = (str == "true");
                        morphObj = new MemoryObjectMorph(boolValue);
                    }
                    else if (str == "null" || str == "undefined")
                    {
                        morphObj = new MemoryObjectMorph((object)null, SpecialLanguageValues.specialValueUndefined);
                    }

                    if (morphObj != null)
                    {
                        morphObj.SetObjectName(o.Name);
                    }
                    break;

                case JSONObjectBase.ValueType.arrayOfValues:
                    SilBuiltInArrayObject array = new SilBuiltInArrayObject(_runtime.SymbolCount, _runtime);
                    foreach (JSONObjectProperty item in ((JSONObjectProperty)o).Values)
                    {
                        array.Items.Add(_createMorphObject(item));
                    }
                    morphObj = new MemoryObjectMorph(array);
                    morphObj.SetObjectName(o.Name);
                    break;

                case JSONObjectBase.ValueType.objectValue:
                    // The nested object builds its properties directly without parsing text, and
                    // its default type "json" lets GetAt and SetAt work on it.
                    SilBuiltInObject obj = new SilBuiltInObject(_runtime.SymbolCount, _runtime, true);
                    JSONObject jsonObj = (JSONObject)o.Value;
                    obj._createProperties(jsonObj);
                    morphObj = new MemoryObjectMorph(obj);
                    morphObj.SetObjectName(o.Name);
                    break;
            }

            return morphObj;
        }

        /// <summary>
        /// Walks a dot path one name at a time; for example a.b looks up a here, then b inside the
        /// object a holds. A missing name, or a segment reached through a value that is not a
        /// SilBuiltInObject, ends the walk with an undefined value. Otherwise the last value found
        /// goes into the result. An empty search string looks up the empty name.
        /// </summary>
        public void Search(int nArgs, SilSymbol res)
        {
            string search = _getStringArgument(nArgs--);

            MemoryObjectMorph morphObj = null;
            SilBuiltInObject obj = this;
            foreach (string name in search.Split('.'))         // search is in dot notation, in the properties held now
            {
                if (obj == null || !obj._properties.TryGetValue(name, out morphObj))
                {
                    morphObj = new MemoryObjectMorph();
                    morphObj.SetUndefined();
                    break;
                }
                obj = morphObj.GetObject() as SilBuiltInObject;
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(morphObj);
            }
            else
            {
                res.ValueObject.Value(morphObj);
            }
        }

        /// <summary>
        /// For JSON, string keys look up by name and numeric key types look up by position. A
        /// numeric name must parse as an integer, or int.Parse throws. Unknown names and
        /// out-of-range positions give an undefined value, and other key types give null. For CSV
        /// the name is a column heading read from the row at the cursor.
        /// </summary>
        public MemoryObjectMorph GetAt(String name, SymbolDataType t = SymbolDataType.sym_dattyp_str)
        {
            switch (_typeOfData)
            {
                case "json":
                    MemoryObjectMorph value = null;
                    switch (t)
                    {
                        case SymbolDataType.sym_dattyp_str:
                            if (!_properties.TryGetValue(name, out value))
                            {
                                value = new MemoryObjectMorph();
                                value.SetUndefined();
                            }
                            break;

                        case SymbolDataType.sym_dattyp_con:
                        case SymbolDataType.sym_dattyp_dec:
                        case SymbolDataType.sym_dattyp_int:
                        case SymbolDataType.sym_dattyp_long:
                            int inx = int.Parse(name);
                            if (inx >= 0 && inx < _properties.Count)
                            {
                                value = _propertiesList[inx];
                            }
                            else
                            {
                                value = new MemoryObjectMorph();
                                value.SetUndefined();
                            }
                            break;
                    }

                    return value;

                case "csv":
                    return _fetchCSVData(_recordNumber, name);
            }

            return null;
        }

        /// <summary>
        /// For JSON, returns the property at position inx and moves the cursor there. For CSV,
        /// returns the first column of row inx. Outside the range the result is undefined and the
        /// JSON cursor stays put.
        /// </summary>
        public MemoryObjectMorph GetAt(int inx)
        {
            switch (_typeOfData)
            {
                case "json":
                    MemoryObjectMorph value;
                    if (inx < 0 || inx >= _propertiesList.Count)
                    {
                        value = new MemoryObjectMorph();
                        value.SetUndefined();
                    }
                    else
                    {
                        _recordNumber = inx;
                        value = _propertiesList[inx];
                    }

                    return value;

                case "csv":
                    return _fetchCSVData(inx);
            }

            return null;
        }

        /// <summary>
        /// Returns the named field of row inx as a string, or column 0 when no name is given; an
        /// out-of-range row or unknown heading gives undefined. A valid row moves the cursor to it
        /// even when the field is missing. Splitting is cached, so reading columns b then a of row
        /// 2 splits that row only once. A row shorter than the heading gives undefined for the
        /// columns it lacks.
        /// </summary>
        private MemoryObjectMorph _fetchCSVData(int inx, string name = null)
        {
            MemoryObjectMorph value;

            if (inx >= 0 && inx < _recordStartIndex.Count)
            {
                _recordNumber = inx;

                int fieldNumber = 0;
                if (name != null)
                {
                    if (!_fieldNames.TryGetValue(name, out fieldNumber))
                    {
                        fieldNumber = -1;
                    }
                }

                if (fieldNumber != -1)
                {
                    if (_lastRecordNumber != _recordNumber)
                    {
                        int recOffset = _recordStartIndex[_recordNumber];
                        int recEnd = _recordLength[_recordNumber];
                        String line = _data.Substring(recOffset, recEnd);
                        _tok = new TokenString(line, false, false);       // so we can alter the case
                        _tok.CaseSensitive = true;
                        _tok.Split(",|");
                        _lastRecordNumber = _recordNumber;
                    }

                    if (fieldNumber >= 0 && fieldNumber < _tok.Count)
                    {
                        String val = _tok[fieldNumber];
                        value = new MemoryObjectMorph(val);
                        return value;
                    }
                }
            }

            value = new MemoryObjectMorph();
            value.SetUndefined();

            return value;
        }

        /// <summary>
        /// For JSON, an unknown name appends a new named property to both the map and
        /// _propertiesList, keeping existing positions stable. A known name has its existing morph
        /// updated through Value. CSV data is not written, and the result is true in every case.
        /// </summary>
        public bool SetAt(String name, MemoryObjectMorph value)
        {
            switch (_typeOfData)
            {
                case "json":
                    MemoryObjectMorph oldValue = null;
                    if (!_properties.TryGetValue(name, out oldValue))
                    {
                        oldValue = new MemoryObjectMorph(value);
                        oldValue.SetObjectName(name);
                        _properties.Add(name, oldValue);
                        _propertiesList.Add(oldValue);
                    }
                    else
                    {
                        oldValue.Value(value);
                    }
                    break;

                case "csv":
                    // can't do anything for CSV files as value is read only
                    break;
            }

            return true;
        }

        /// <summary>
        /// Only writes an existing position, and moves the cursor there. An out-of-range index
        /// builds an undefined value that is never stored, so nothing changes. CSV data is not
        /// written, and the result is always true.
        /// </summary>
        public bool SetAt(int inx, MemoryObjectMorph value)
        {
            MemoryObjectMorph oldValue;
            switch (_typeOfData)
            {
                case "json":
                    if (inx < 0 || inx >= _propertiesList.Count)
                    {
                        oldValue = new MemoryObjectMorph();
                        oldValue.SetUndefined();
                    }
                    else
                    {
                        _recordNumber = inx;
                        oldValue = _propertiesList[inx];
                        oldValue.Value(value);
                    }
                    break;

                case "csv":
                    // can't do anything for CSV files as value is read only
                    break;
            }

            return true;
        }

        /// <summary>
        /// Resets the cursor before a loop. JSON iteration starts at position 0, because NextIndex
        /// reads the entry at the cursor before advancing it.
        /// </summary>
        public void ResetIndex()
        {
            _recordNumber = _typeOfData == "csv" ? -1 : 0;      // a CSV loop moves to its first row
        }

        /// <summary>
        /// Puts zero in the result, creating the morph if needed, and then marks it NaN.
        /// </summary>
        private void Func(int nArgs, SilSymbol pRes)
        {
            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(0, SpecialLanguageValues.specialValueInvalid);
            }
            else
            {
                pRes.ValueObject.Value((byte)0);
            }

            pRes.ValueObject.SetNaN();
        }

        /// <summary>
        /// Advances a loop, stores the next key in symInx, and returns false at the end. For CSV
        /// the cursor is the current row, so from -1 it yields 0, 1 and so on up to the last row.
        /// For JSON the cursor is the next position to read. Entries whose type is undefined are
        /// stepped over, the name of the first defined one goes into symInx, and the cursor moves
        /// past it.
        /// </summary>
        public bool NextIndex(SilSymbol symInx)
        {
            if (_typeOfData == "csv")           // a turn for each row: the loop variable is the row number, the row is read
            {
                if (_recordNumber + 1 >= _recordStartIndex.Count)
                {
                    return false;
                }
                _recordNumber++;
                if (symInx.ValueObject == null)
                {
                    symInx.ValueObject = new MemoryObjectMorph(_recordNumber, SpecialLanguageValues.specialValueInvalid);
                }
                else
                {
                    symInx.ValueObject.Value(_recordNumber, SpecialLanguageValues.specialValueInvalid);
                }
                return true;
            }

            MemoryObjectMorph value = null;
            // A cursor outside the list leaves value null, which ends the loop.
            while (_recordNumber >= 0 && _recordNumber < _propertiesList.Count)
            {
                value = _propertiesList[_recordNumber];
                if (value.MorphType != SymbolDataType.sym_dattyp_undef)
                {
                    break;
                }
                else
                {
                    _recordNumber++;
                }
            }

            if (value == null)         // end of data
            {
                return false;
            }

            if (symInx.ValueObject == null)
            {
                symInx.ValueObject = new MemoryObjectMorph(value.GetObjectName());
            }
            else
            {
                symInx.ValueObject.Value(value.GetObjectName());
            }

            _recordNumber++;
            return true;
        }
    }
}

/*
 * Runtime symbol of the rule interpreter. It wraps a SYMBOL record of name, type and layout
 * fields, an optional MemoryObjectMorph value, the links used for reference parameters, and
 * optional named children for structured values. Format writes the record as an elem element with
 * one sym child per field. UnFormat reads such elements back and normalises the name before
 * storing it. SetName keeps _name and the SYMBOL's name and length in step and flags names of the
 * form ${...} as external. Delete restores an operand that had been redirected in an
 * intermediate-code token, and ClearValue releases the value object's reference before dropping
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Web;

using GenericUtilities;
using DbServices;

namespace WelmeRa
{

    public class SilSymbol : MemoryObjectBase
    {
        /// <summary>
        /// Record holding the name, length, type and layout values that Format writes and UnFormat
        /// reads; it is never null after construction.
        /// </summary>
        protected SYMBOL _symbol;
        protected int _id;
        protected string _name;
        /// <summary>
        /// Holds the first name under which the symbol was recognised as external; SetName writes
        /// it only once.
        /// </summary>
        protected string _name2;
        /// <summary>
        /// Function and object reference names, which UnFormat reads from data_ptr and stat_ptr.
        /// When either is non-empty, Format writes the matching SYMBOL pointer's name.
        /// </summary>
        protected string _funcRef;
        protected string _objectRef;
        protected bool _backEndActive;
        /// <summary>
        /// True when the current name has the ${...} form. _externalSymbolRegistered stops later
        /// renames from overwriting _name2.
        /// </summary>
        protected bool _externalSymbol;
        protected bool _externalSymbolRegistered;

        protected bool _localSymbol;
        protected SilToken _icode;
        /// <summary>
        /// Token whose operand was redirected to this symbol. _symbolSaved is the operand to put
        /// back, and _typeOfSymbolSaved picks the slot: 1 op1, 2 op2, 3 res, 4 sym.
        /// </summary>
        protected SilToken _icodeSwitchedToLocal;
        protected SilSymbol _symbolSaved;
        protected int _typeOfSymbolSaved;
        protected bool _streamFromReadFile;

        // Used for REFERENCE parameters
        protected SilSymbol _referenceToSource;
        protected SilSymbol _referenceToIndex;
        protected SilSymbol _referenceToResult;
        protected bool _reference;
        /// <summary>
        /// Counts reads of Reference made while it is true; the setter resets the count to zero.
        /// </summary>
        protected int _referenceUsed;

        /// <summary>
        /// Set by UnFormat when a conv entry equals 1; the loaded name is then HTML-decoded.
        /// </summary>
        protected bool _convertedHttp;
        protected MemoryObjectMorph _valueObject;

        protected bool _mathVariable;
        protected bool _declared;
        protected Dictionary<string, SilSymbol> _children; // Needed to handle a structured issue

        /// <summary>
        /// Starts with empty names, no value and no external flag. The SYMBOL is a new empty
        /// record, or a copy made with new SYMBOL(sym) when sym is given.
        /// </summary>
        public SilSymbol(int id, SYMBOL sym = null, bool backEndActive = false): base()
        {
            _id                      = id;
            _name                    = string.Empty;
            _name2                   = string.Empty;
            _funcRef                 = string.Empty;
            _objectRef               = string.Empty;
            _backEndActive           = backEndActive;

            _externalSymbol          = false;
            _externalSymbolRegistered= false;
            _localSymbol             = false;
            _icode                   = null;
            _icodeSwitchedToLocal    = null;
            _symbolSaved             = null;
            _typeOfSymbolSaved       = 0;
            _streamFromReadFile      = false;

            _referenceToSource       = null;
            _referenceToIndex        = null;
            _referenceToResult       = null;
            _reference               = false;

            _convertedHttp           = false;
            _valueObject             = null;

            _mathVariable            = false;
            _declared                = false;

            _symbol = sym == null ? new SYMBOL() : new SYMBOL(sym);
        }

        /// <summary>
        /// Builds a new MemoryObjectMorph from the source's value and a new SYMBOL from its record.
        /// Tokens and reference links are shared with the source. Children, the Reference read
        /// count and the HTML flag are not carried over.
        /// </summary>
        public SilSymbol(int id, SilSymbol sym, bool backEndActive = false)
        {
            _id                     = id;
            _valueObject            = sym._valueObject == null ? null : new MemoryObjectMorph(sym._valueObject);
            _backEndActive          = sym._backEndActive;
            _externalSymbol         = sym._externalSymbol;
            _externalSymbolRegistered = sym._externalSymbolRegistered;
            _icode                  = sym._icode;
            _localSymbol            = sym._localSymbol;
            _icodeSwitchedToLocal   = sym._icodeSwitchedToLocal;
            _symbolSaved            = sym._symbolSaved;
            _typeOfSymbolSaved      = sym._typeOfSymbolSaved;
            _streamFromReadFile     = sym._streamFromReadFile;
            _referenceToSource      = sym._referenceToSource;
            _referenceToIndex       = sym._referenceToIndex;
            _referenceToResult      = sym._referenceToResult;
            _reference              = sym._reference;
            _symbol                 = new SYMBOL(sym._symbol);
            _name                   = sym._name;
            _name2                  = sym._name2;
            _funcRef                = sym._funcRef;
            _objectRef              = sym._objectRef;
            _mathVariable           = sym._mathVariable;
            _declared               = sym._declared;
        }

        public void Delete()
        {
            if (_icodeSwitchedToLocal != null)
            {
                // Any other _typeOfSymbolSaved value leaves the token as it is.
                switch(_typeOfSymbolSaved)
                {
                    case 1:
                        _icodeSwitchedToLocal.Token.op1 = _symbolSaved;
                        break;
                    case 2:
                        _icodeSwitchedToLocal.Token.op2 = _symbolSaved;
                        break;
                    case 3:
                        _icodeSwitchedToLocal.Token.res = _symbolSaved;
                        break;
                    case 4:
                        _icodeSwitchedToLocal.Token.sym = _symbolSaved;
                        break;
                }
            }

            // Only drops this symbol's value; unlike ClearValue, it does not call RemoveRef.
            _valueObject = null;
        }

        public int ID
        {
            get
            {
                return _id;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetName(value);
            }
        }

        public string Name2
        {
            get
            {
                return _name2;
            }
            set
            {
                _name2 = value;
            }
        }

        public bool Declared
        {
            get
            {
                return _declared;
            }
            set
            {
                _declared = value;
            }
        }

        /// <summary>
        /// name must not be null. With resetName true, only the names are updated and the current
        /// external flag is kept. Example: ${a} has length 4 and is external, while ${} has length
        /// 3 and is not. Renaming ${a} to ${b} leaves _name2 as ${a}, because the first
        /// registration is kept.
        /// </summary>
        public void SetName(string name, bool resetName = false)
        {
            _name             = name;
            _symbol.sym_name  = name;
            _symbol.sym_len   = name.Length;

            if (!resetName)
            {
                _externalSymbol = name.StartsWith("${") && name.EndsWith("}") && name.Length > 3;
                if (_externalSymbol && !_externalSymbolRegistered)
                {
                    _name2 = _name;
                    _externalSymbolRegistered = true;
                }
            }
        }

        public string FunctionReference
        {
            get
            {
                return _funcRef;
            }
        }

        public string ObjectReference
        {
            get
            {
                return _objectRef;
            }
            set
            {
                _objectRef = value;
            }
        }

        public MemoryObjectMorph ValueObject
        {
            get
            {
                return _valueObject;
            }
            set
            {
                _valueObject = value;
            }
        }

        public SYMBOL Symbol
        {
            get
            {
                return _symbol;
            }
        }

        public int DataType
        {
            get
            {
                return _symbol.sym_data_type;
            }
            set
            {
                _symbol.sym_data_type = value;
            }
        }

        public int SymbolType
        {
            get
            {
                return _symbol.sym_type;
            }
        }

        public bool BackEndActive
        {
            get 
            { 
                return _backEndActive; 
            }
            set 
            {
                _backEndActive = value; 
            }
        }

        public SilToken Icode
        {
            get
            {
                return _icode;
            }
            set
            {
                _icode = value;
            }
        }

        public bool LocalSymbol
        {
            get
            {
                return _localSymbol;
            }
            set
            {
                _localSymbol = value;
            }
        }

        public bool ExternalSymbol
        {
            get
            {
                return _externalSymbol;
            }
            set
            {
                _externalSymbol = value;
            }
        }

        /// <summary>
        /// Reading this property while it is true increments _referenceUsed, so even a plain check
        /// changes the count.
        /// </summary>
        public bool Reference
        {
            get
            {
                if (_reference)
                {
                    _referenceUsed++;
                    return true;
                }
                else
                    return false;
            }
            set
            {
                _referenceUsed = 0;
                _reference     = value;
            }
        }

        public SilSymbol ReferenceToSource
        {
            get
            {
                return _referenceToSource;
            }
            set
            {
                _referenceToSource = value;
            }
        }

        public SilSymbol ReferenceToIndex
        {
            get
            {
                return _referenceToIndex;
            }
            set
            {
                _referenceToIndex = value;
            }
        }

        public SilSymbol ReferenceToResult
        {
            get
            {
                return _referenceToResult;
            }
            set 
            {
                _referenceToResult = value;
            }
        }

        public bool MathVariable
        {
            get
            {
                return _mathVariable;
            }
            set 
            {
                _mathVariable = value;
            }
        }

        public Dictionary<string, SilSymbol> Children
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
            }
        }

        /// <summary>
        /// The value attribute of elem is always 0x00000000. data_ptr and stat_ptr appear only when
        /// the matching reference string is non-empty. The value sym has no value attribute when
        /// the symbol holds no value.
        /// </summary>
        public void Format(StringBuilder bld, string title)
        {
            bld.AppendFormat("<elem name=\"{0}\" value=\"0x00000000\">", title);
            bld.AppendFormat("<sym name=\"name\" value=\"{0}\"/>", _name);
            bld.AppendFormat("<sym name=\"len\" value=\"{0}\"/>", _symbol.sym_len);
            bld.AppendFormat("<sym name=\"type\" value=\"{0}\"/>", _symbol.sym_type);
            bld.AppendFormat("<sym name=\"elem_num\" value=\"{0}\"/>", _symbol.sym_elem_num);
            bld.AppendFormat("<sym name=\"elem_num2\" value=\"{0}\"/>", _symbol.sym_elem_num2);
            bld.AppendFormat("<sym name=\"data_type2\" value=\"{0}\"/>", _symbol.sym_data_type2);
            bld.AppendFormat("<sym name=\"elem_size\" value=\"{0}\"/>", _symbol.sym_elem_size);
            bld.AppendFormat("<sym name=\"addr\" value=\"{0}\"/>", _symbol.sym_addr);
            bld.AppendFormat("<sym name=\"rec_off\" value=\"{0}\"/>", _symbol.sym_rec_off);
            bld.AppendFormat("<sym name=\"def_off\" value=\"{0}\"/>", _symbol.sym_def_off);
            bld.AppendFormat("<sym name=\"field_num\" value=\"{0}\"/>", _symbol.sym_field_num);
            bld.AppendFormat("<sym name=\"label\" value=\"{0}\"/>", _symbol.sym_label);
            bld.AppendFormat("<sym name=\"flags\" value=\"{0}\"/>", _symbol.sym_flags);
            bld.AppendFormat("<sym name=\"data_type\" value=\"{0}\"/>", _symbol.sym_data_type);
            bld.AppendFormat("<sym name=\"data_struc\" value=\"{0}\"/>", (int)_symbol.sym_data_struc);
            if (_funcRef.Length > 0)
                bld.AppendFormat("<sym name=\"data_ptr\" value=\"{0}\"/>", _symbol.sym_data_ptr.sym_name);
            if (_objectRef.Length > 0)
                bld.AppendFormat("<sym name=\"stat_ptr\" value=\"{0}\"/>", _symbol.sym_stat_ptr.sym_name);
            if (_valueObject == null)
                bld.AppendFormat("<sym name=\"value\"/>", (char)(SymbolDataType)SymbolDataType.sym_dattyp_invalid);
            else
                bld.AppendFormat("<sym name=\"value\" value=\"{0}\"/>", _valueObject.GetString(true));
            bld.Append("</elem>");
        }

        /// <summary>
        /// Reads each sym child of elem by its name attribute. Unknown keys are ignored, and a
        /// missing attribute reads as an empty string. Numeric keys go through int.Parse, which
        /// throws on text that is not an integer. Returns false, with nothing changed, when elem
        /// has no sym children.
        /// </summary>
        public bool UnFormat(XmlNode elem, SilToken icode, bool convertName = false)
        {
            XmlNodeList symList = elem.SelectNodes("sym");

            if (symList.Count > 0)
            {
                string name = string.Empty;

                foreach(XmlNode sym  in symList)
                {
                    string key   = _getAttribute(sym, "name");
                    string value = _getAttribute(sym, "value");

                    switch (key)
                    {
                        case "name":
                            name = value;
                            break;
                        case "len":
                            _symbol.sym_len = int.Parse(value);
                            break;
                        case "type":
                            _symbol.sym_type = int.Parse(value);
                            break;
                        case "elem_num":
                            _symbol.sym_elem_num = int.Parse(value);
                            break;
                        case "elem_num2":
                            _symbol.sym_elem_num2 = int.Parse(value);
                            break;
                        case "data_type2":
                            _symbol.sym_data_type2 = int.Parse(value);
                            break;
                        case "elem_size":
                            _symbol.sym_elem_size = int.Parse(value);
                            break;
                        case "addr":
                            _symbol.sym_addr = int.Parse(value);
                            break;
                        case "rec_off":
                            _symbol.sym_rec_off = int.Parse(value);
                            break;
                        case "def_off":
                            _symbol.sym_def_off = int.Parse(value);
                            break;
                        case "field_num":
                            _symbol.sym_field_num = int.Parse(value);
                            break;
                        case "label":
                            _symbol.sym_label = int.Parse(value);
                            break;
                        case "flags":
                            _symbol.sym_flags = int.Parse(value);
                            break;
                        case "data_type":
                            _symbol.sym_data_type = int.Parse(value);
                            break;
                        case "data_struc":
                            _symbol.sym_data_struc = (SymbolRecStruct)int.Parse(value);
                            break;
                        case "data_ptr":
                            _funcRef = value;
                            break;
                        case "stat_ptr":
                            _objectRef = value;
                            break;
                        case "conv":
                            _convertedHttp = int.Parse(value) == 1;
                            break;
                    }
                }

                // NULL is lowered to null. Otherwise, when convertName is set and the token is not
                // an exception, the name goes through Utilities.ConvertSymbolName, unless it is
                // one of the listed reserved names or starts with MTH$ or REL$. icode is read only
                // when convertName is true and the name is not NULL.
                if (name.Equals("NULL"))
                {
                    name = "null";
                }
                else if (convertName   && 
                         icode.Token.type != TokenType.type_exception     && 
                         !name.Equals("SQLERRM") && 
                         !name.Equals("SYSTIMESTAMP") && 
                         !name.Equals("DBMS_OUTPUT") && 
                         !name.Equals("UNKNOWN") &&
                         !name.Equals("NO_DATA_FOUND") && 
                         !name.Equals("OTHERS") && 
                         !name.Equals("SQL") &&
                         !name.Equals("SYSDATE") &&
                         !name.StartsWith("MTH$") &&
                         !name.StartsWith("REL$"))
                {
                    name = Utilities.ConvertSymbolName(name);
                }

                // Set name
                SetName(name);
                _symbol.sym_name = _name;

                // HTML decoding runs after SetName. The external-name test, _name2 and sym_len
                // therefore reflect the encoded form, while _name and the SYMBOL's name get the
                // decoded one.
                if (_convertedHttp)
                {
                    _name = HttpUtility.HtmlDecode(_name);
                    _symbol.sym_name = _name;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The first value is wrapped in a new MemoryObjectMorph built from val. After that, val is
        /// passed to Value on the existing object instead of replacing that object.
        /// </summary>
        public void SetValue(MemoryObjectMorph val)
        {
            if (_valueObject == null)
                _valueObject = new MemoryObjectMorph(val);
            else
                _valueObject.Value(val);
        }

        /// <summary>
        /// Calls RemoveRef on the MemoryObjectBase that GetObject returns, if there is one, and
        /// then drops the value. The explicit cast throws if GetObject returns an object not
        /// derived from MemoryObjectBase.
        /// </summary>
        public void ClearValue()
        {
            if (_valueObject != null)
            {
                MemoryObjectBase obj = (MemoryObjectBase)_valueObject.GetObject();
                if (obj != null)
                    obj.RemoveRef();
            }

            _valueObject = null;
        }

        /// <summary>
        /// Children are keyed by the part after the first dot: rec.amount is stored as amount,
        /// a.b.c as b, and a name without a dot as itself. Dictionary.Add throws ArgumentException
        /// if the key is already present.
        /// </summary>
        public void AddChild(SilSymbol sym)
        {
            if (_children == null)
            {
                _children = new Dictionary<string, SilSymbol>();
            }

            string[] parts = sym.Name.Split('.');

            if (parts.Length > 1)
                _children.Add(parts[1], sym);
            else
                _children.Add(parts[0], sym);
        }

        /// <summary>
        /// Returns null both when no child was ever added and when the key is absent.
        /// </summary>
        public SilSymbol FindChild(string name)
        {
            if (_children == null)
            {
                return null;
            }

            SilSymbol sym = null;
            if (_children.TryGetValue(name, out sym))
            {
                return sym;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns an empty string when node lacks the attribute.
        /// </summary>
        private string _getAttribute(XmlNode node, string key)
        {
            XmlAttribute attr = node.Attributes[key];
            if (attr == null)
                return string.Empty;

            else
                return attr.Value;
        }

        /// <summary>
        /// A symbol without a value is not constant.
        /// </summary>
        public bool IsConstant()
        {
            if (ValueObject == null)
                return false;

            return ValueObject.Constant;
        }
    }
}

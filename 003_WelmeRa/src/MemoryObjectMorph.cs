/*
 * Holds one dynamically typed value for an expression evaluator and converts, compares and
 * combines it by a type tag. Each Value overload stores the raw data in the field for its kind and
 * sets the inherited tags _morphType, _type, _sType, _size and _specialValue together. Every Get,
 * comparison and arithmetic method then switches on _morphType to pick which field to read. Get
 * methods write their answer into a per-kind converted field before returning it, so a kind they
 * do not handle returns whatever an earlier call left there. Binary operations read this instance
 * and an operand and write into a caller-supplied result object, setting its kind through the
 * MorphType property; unparsable input is mostly reported as NaN or undefined in _specialValue,
 * except where a Parse method is called directly and throws.
 */
using GenericUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Xml;
using System.Web;

namespace WelmeRa
{
    /// <summary>
    /// Represents a single data item to use in an expression. 
    /// </summary>
    public class MemoryObjectMorph : MemoryObjectBase
    {
        /// <summary>
        /// Flag exposed through Constant; none of the Value overloads or operations in this class
        /// read it, so any read-only rule is enforced by callers.
        /// </summary>
        protected bool _constant = false;
        /// <summary>
        /// Name exposed through Key; Value(MemoryObjectMorph) does not copy it, so a copied value
        /// keeps its own key.
        /// </summary>
        protected string _key;

        /// <summary>
        /// Raw storage, one field per kind; only the field matching _morphType is meaningful, and
        /// switching kind leaves the other fields holding their old data unless Reset or
        /// Value(object) clears them. _sValue also carries the text "NaN" or "undefined" for the
        /// undef kind, which GetString returns unchanged.
        /// </summary>
        protected string _sValue;
        protected double _fValue;
        protected byte _byteValue;
        protected char _cValue;
        protected DateTime _tValue;
        protected bool _bValue;
        protected byte[] _bytesValue;
        protected char[] _charsValue;
        /// <summary>
        /// Shared slot for both built-in language objects (object kind, a SilBuiltInBase) and
        /// arbitrary host objects (userObject kind); GetString and GetDate cast it according to the
        /// kind, so the kind and the stored type must agree.
        /// </summary>
        protected object _objectValue;

        /// <summary>
        /// References to the XML node or node list passed to Value; Value(MemoryObjectMorph) shares
        /// these references, so both instances see the same live XML tree.
        /// </summary>
        protected XmlNode _xmlNodeVaue;
        protected XmlNodeList _xmlNodeListValue;
        /// <summary>
        /// Child items counted by Count; while empty, the value counts as a single item.
        /// </summary>
        protected List<object> _elements = new List<object>();

        /// <summary>
        /// Caches written by the Get methods just before they return. A kind that a Get method does
        /// not handle leaves its cache untouched, so the method returns the result of an earlier
        /// call, or the type's default on a fresh instance. GetDouble and GetFloat share
        /// _fConvertedValue.
        /// </summary>
        protected int _nConvertedValue;
        protected double _fConvertedValue;
        protected byte _byteConvertedValue;
        protected char _cConvertedValue;
        protected long _iConvertedValue;
        protected bool _bConvertedValue;
        protected DateTime _tConvertedValue;
        protected XmlDocument _xdConvertedValue;
        protected XmlNode _xnConvertedValue;
        protected XmlNodeList _xnlConvertedValue;

        protected MemoryObjectMorph _pDefault;
        /// <summary>
        /// Starts empty so that GetString and ConvertToHTTP return an empty string for kinds they
        /// do not convert on a fresh instance.
        /// </summary>
        protected string _sConvertedValue = string.Empty;

        #region CreateConstructors

        /// <summary>
        /// Each typed constructor forwards to the matching Value overload, so the tag-setting rules
        /// live in one place.
        /// </summary>
        public MemoryObjectMorph(string value)
        {
            Value(value);
        }

        /// <summary>
        /// An int is widened to double and stored as the number kind; every int fits exactly. The
        /// optional special value lets a caller build a NaN or undefined number directly.
        /// </summary>
        public MemoryObjectMorph(int value, SpecialLanguageValues v = SpecialLanguageValues.specialValueInvalid)
        {
            Value((double)value, v);
        }

        public MemoryObjectMorph(double value, SpecialLanguageValues v = SpecialLanguageValues.specialValueInvalid)
        {
            Value(value, v);
        }

        public MemoryObjectMorph(byte value)
        {
            Value(value);
        }

        /// <summary>
        /// A char becomes a one-character string, not a byte or a number; GetChar reads it back as
        /// the first character.
        /// </summary>
        public MemoryObjectMorph(char value)
        {
            Value(value);
        }

        /// <summary>
        /// A long is widened to double, so values beyond 2^53 lose precision: 9007199254740993 is
        /// stored as 9007199254740992.
        /// </summary>
        public MemoryObjectMorph(long value, SpecialLanguageValues v = SpecialLanguageValues.specialValueInvalid)
        {
            Value((double)value, v);
        }

        public MemoryObjectMorph(DateTime value, SpecialLanguageValues v = SpecialLanguageValues.specialValueInvalid)
        {
            Value(value, v);
        }

        public MemoryObjectMorph(bool value)
        {
            Value(value);
        }

        /// <summary>
        /// Marks the instance as the pointer kind; no value field is set, so conversions of this
        /// instance see only the pointer tag.
        /// </summary>
        public MemoryObjectMorph(HeapMemoryBase value)
        {
            _morphType = SymbolDataType.sym_dattyp_pointer;
        }

        /// <summary>
        /// Copies another instance field by field through Value(MemoryObjectMorph).
        /// </summary>
        public MemoryObjectMorph(MemoryObjectMorph elem)
        {
            Value(elem);
        }

        /// <summary>
        /// Parses text into the requested kind; the two-argument Value decides which texts are
        /// accepted and which throw.
        /// </summary>
        public MemoryObjectMorph(string value, SymbolDataType type)
        {
            Value(value, type);
        }

        public MemoryObjectMorph(SilBuiltInBase value)
        {
            Value(value);
        }

        public MemoryObjectMorph(System.Xml.XmlNode value)
        {
            Value(value);
        }

        public MemoryObjectMorph(System.Xml.XmlNodeList value)
        {
            Value(value);
        }

        /// <summary>
        /// Dispatches on the exact runtime type: only string, int, double and DateTime are unpacked
        /// into their own kinds. Anything else, including bool, long, byte or a SilBuiltInBase
        /// passed as object, is stored as a userObject because the remaining call binds to
        /// Value(object). A null argument becomes a userObject holding null with the undefined
        /// special value.
        /// </summary>
        public MemoryObjectMorph(object value, SpecialLanguageValues v = SpecialLanguageValues.specialValueInvalid)
        {
            if (value != null)
            {
                Type type = value.GetType();
                if (type == typeof(string))
                {
                    Value((string)value);
                }
                else if (type == typeof(int))
                {
                    Value((double)(int)value, SpecialLanguageValues.specialValueInvalid);
                }
                else if (type == typeof(double))
                {
                    Value((double)value, SpecialLanguageValues.specialValueInvalid);
                }
                else if (type == typeof(DateTime))
                {
                    Value((DateTime)value, SpecialLanguageValues.specialValueInvalid);
                }
                else
                {
                    Value(value);
                }
                // Applied after the Value call, which resets the special value, so the caller's v
                // wins for every unpacked type.
                _specialValue = v;
            }
            else
            {
                Value((object)null);
                // Set after Value(object), which would otherwise leave the special value invalid.
                _specialValue = SpecialLanguageValues.specialValueUndefined;
            }
        }

        /// <summary>
        /// Leaves every field at its default until a Value overload or the MorphType setter assigns
        /// a kind.
        /// </summary>
        public MemoryObjectMorph()
        {
        }
        #endregion

        #region Get
     /// <summary>
     /// Renders the value as text by kind and caches it in _sConvertedValue. Numbers use
     /// double.ToString under the current culture, so 3.5 may appear as "3,5" in some cultures,
     /// unless the special value is NaN or undefined. The format flag only matters for a null
     /// userObject, choosing "(null)" when true and "null" when false. Kinds with an empty case,
     /// such as asc, pointer, segment, group, table and element, return the text of the previous
     /// conversion.
     /// </summary>
     public string GetString(bool format = true)
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    _sConvertedValue = _sValue;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    // Lower-case literals, the same texts GetBoolean accepts back, so a boolean
                    // survives a round trip through text.
                    _sConvertedValue = _bValue ? "true" : "false";
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    // The special value takes priority over the stored number, which is why SetNaN
                    // followed by MorphType = double still prints "NaN".
                    switch (_specialValue)
                    {
                        case SpecialLanguageValues.specialValueNaN:
                            _sConvertedValue = "NaN";
                            break;

                        case SpecialLanguageValues.specialValueUndefined:
                            _sConvertedValue = "Undefined";
                            break;

                        default:
                        _sConvertedValue = _fValue.ToString();
                            break;
                    }
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    switch (_specialValue)
                    {
                        case SpecialLanguageValues.specialValueNaN:
                            _sConvertedValue = "NaN";
                            break;

                        case SpecialLanguageValues.specialValueUndefined:
                            _sConvertedValue = "Undefined";
                            break;

                        default:
                        _sConvertedValue = _byteValue.ToString();
                            break;
                    }
                    break;

                // Only the invalid-date special value is checked; a date flagged NaN or undefined
                // still prints its stored DateTime.
                case SymbolDataType.sym_dattyp_date:
                    switch (_specialValue)
                    {
                        case SpecialLanguageValues.specialInvalidDate:
                            _sConvertedValue = "Invalid";
                            break;

                        default:
                        _sConvertedValue = _tValue.ToString();
                            break;
                    }
                    break;

                case SymbolDataType.sym_dattyp_object:
                    // The cast assumes the object kind holds a SilBuiltInBase, as
                    // Value(SilBuiltInBase) stores it. Wrappers of plain values render their own
                    // contents; any other built-in object renders as "[ObjectType:RegisteredKey]".
                    SilBuiltInBase sbObject = (SilBuiltInBase)_objectValue;
                    switch (sbObject.ObjectType)
                    {
                        case TokenType.type_number_object:
                        case TokenType.type_date_object:
                        case TokenType.type_string_object:
                        case TokenType.type_error_object:
                        case TokenType.type_boolean_object:
                        case TokenType.type_array_object:
                            _sConvertedValue = sbObject.GetString();
                            break;

                        default:
                            _sConvertedValue = string.Format("[{0}:{1}]", sbObject.ObjectType, sbObject.RegisteredKey);
                            break;
                    }
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    if (_objectValue == null)
                    {
                        if (format == true)
                        {
                            _sConvertedValue = "(null)";
                        }
                        else
                        {
                            _sConvertedValue = "null";
                        }
                    }
                    else
                    {
                        // A non-null host object shows only its full type name in brackets, such
                        // as "[System.Text.StringBuilder]", not its contents.
                        _sConvertedValue = string.Format("[{0}]", _objectValue.GetType().ToString());
                    }
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    // Nodes render their full markup including the element's own tags, whereas
                    // Value stored only InnerXml in _sValue.
                    _sConvertedValue = _xmlNodeVaue.OuterXml;
                    break;

                case SymbolDataType.sym_dattyp_xmlnodelist:
                    // Shows a count with a plural suffix: one node gives "[1 node]", zero or three
                    // give "[0 nodes]" and "[3 nodes]".
                    _sConvertedValue = string.Format("[{0} node{1}]", _xmlNodeListValue.Count, _xmlNodeListValue.Count == 1 ? "" : "s");
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    _sConvertedValue = _sValue;     // "NaN" or "undefined"
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;

            }

             return _sConvertedValue;
        }

        /// <summary>
        /// Converts to int by kind. Numbers are truncated toward zero by the cast, so 3.9 gives 3
        /// and -3.9 gives -3; strings and node text are parsed first and become 0 with the NaN
        /// special value when parsing fails. Kinds that cannot be numbers set the special value to
        /// NaN and return the cached _nConvertedValue, so callers must check the special value
        /// rather than trust the returned integer.
        /// </summary>
        public int GetInteger()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    // Parsing through _getNumericValue marks this instance NaN on failure, so
                    // reading an integer can change the value's special state as a side effect.
                    _nConvertedValue = (int)_getNumericValue(_sValue);
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    // true counts as 1 and false as 0, the same mapping the other numeric getters
                    // use.
                    _nConvertedValue = _bValue ? 1 : 0;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    _nConvertedValue = (int)_fValue;
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    _nConvertedValue = _byteValue;
                    break;

                case SymbolDataType.sym_dattyp_date:
                    _nConvertedValue = (int)_tValue.Ticks;
                    break;


                case SymbolDataType.sym_dattyp_pointer:
                    _specialValue = SpecialLanguageValues.specialValueNaN;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    _specialValue = SpecialLanguageValues.specialValueNaN;
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    _specialValue = SpecialLanguageValues.specialValueNaN;
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    // Uses the node's InnerText, so a node <n>42</n> gives 42.
                    _nConvertedValue = (int)_getNumericValue(_xmlNodeVaue.InnerText);
                    break;



                case SymbolDataType.sym_dattyp_xmlnodelist:
                    _specialValue = SpecialLanguageValues.specialValueNaN;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;
            }

            return _nConvertedValue;
        }

        /// <summary>
        /// Converts to double without truncation; dates become their tick count. Unlike GetInteger,
        /// non-numeric kinds set the special value to undefined rather than NaN, and return the
        /// cached _fConvertedValue left by the previous GetDouble or GetFloat call.
        /// </summary>
        public double GetDouble()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    // Text "12.5" parses to 12.5; "abc" gives 0 and flags NaN. Parsing follows the
                    // current culture's decimal separator.
                    _fConvertedValue = _getNumericValue(_sValue);
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    _fConvertedValue = _bValue ? 1 : 0;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    _fConvertedValue = _fValue;
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    try
                    {
                        _fConvertedValue = (double)_byteValue;
                    }
                    catch (Exception e)
                    {
                        _fConvertedValue = 0;
                        _specialValue = SpecialLanguageValues.specialValueNaN;
                    }
                    break;

                case SymbolDataType.sym_dattyp_date:
                    // Ticks count 100-nanosecond intervals from DateTime.MinValue, so dates
                    // compare numerically in chronological order.
                    _fConvertedValue = _tValue.Ticks;
                    break;


                case SymbolDataType.sym_dattyp_pointer:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    _fConvertedValue = _getNumericValue(_xmlNodeVaue.InnerText);
                    break;
                case SymbolDataType.sym_dattyp_xmlnodelist:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;
            }

            return _fConvertedValue;
        }

        /// <summary>
        /// Follows the same conversion table as GetDouble and writes the same _fConvertedValue
        /// cache, then narrows to float, so 0.1 comes back rounded to single precision and large
        /// tick counts lose their lower digits.
        /// </summary>
        public float GetFloat()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    _fConvertedValue = _getNumericValue(_sValue);
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    _fConvertedValue = _bValue ? 1 : 0;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    _fConvertedValue = _fValue;
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    try
                    {
                        _fConvertedValue = (double)_byteValue;
                    }
                    catch (Exception e)
                    {
                        _fConvertedValue = 0;
                        _specialValue = SpecialLanguageValues.specialValueNaN;
                    }
                    break;

                case SymbolDataType.sym_dattyp_date:
                    _fConvertedValue = _tValue.Ticks;
                    break;


                case SymbolDataType.sym_dattyp_pointer:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    _fConvertedValue = _getNumericValue(_xmlNodeVaue.InnerText);
                    break;
                case SymbolDataType.sym_dattyp_xmlnodelist:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;
            }

            return (float)_fConvertedValue;
        }

        /// <summary>
        /// Narrows to byte. Strings go through _getNumericValue and are cast, while XML node text
        /// goes through Byte.Parse, which throws FormatException for non-numeric text and
        /// OverflowException outside 0 to 255 instead of flagging NaN.
        /// </summary>
        public byte GetByte()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    _byteConvertedValue = (byte)_getNumericValue(_sValue);
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    _byteConvertedValue = _bValue ? (byte)1 : (byte)0;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    // The cast truncates the fraction, so 7.8 gives 7; no range check is made
                    // before the cast.
                    _byteConvertedValue = (byte)_fValue;
                    break;


                case SymbolDataType.sym_dattyp_byte:
                    _byteConvertedValue =_byteValue;
                    break;

                case SymbolDataType.sym_dattyp_date:
                    _byteConvertedValue = (byte)_tValue.Ticks;
                    break;


                case SymbolDataType.sym_dattyp_pointer:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    _byteConvertedValue = Byte.Parse(_xmlNodeVaue.InnerText);
                    break;
                case SymbolDataType.sym_dattyp_xmlnodelist:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;
            }

            return _byteConvertedValue;
        }

        /// <summary>
        /// Produces a single character. Strings yield their first character, or '\0' when empty;
        /// numbers and dates pass through a byte first, so only codes 0 to 255 arise and 65 gives
        /// 'A'. Booleans map to U+0001 and U+0000.
        /// </summary>
        public char GetChar()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    if (_sValue.Length > 0)
                    {
                        _cConvertedValue = _sValue[0];
                    }
                    else
                    {
                        _cConvertedValue = '\0';
                    }
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    _cConvertedValue = _bValue ? '\x01' : '\0';
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                _cConvertedValue = (char)(byte)_fValue;
                    break;


                case SymbolDataType.sym_dattyp_byte:
                    _cConvertedValue = (char)_byteValue;
                    break;

                case SymbolDataType.sym_dattyp_date:
                    _cConvertedValue = (char)(byte)_tValue.Ticks;
                    break;


                case SymbolDataType.sym_dattyp_pointer:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    // Node text is parsed as a byte number, not taken as a character: text "65"
                    // gives 'A', while text "A" makes Byte.Parse throw FormatException.
                    _cConvertedValue = (char)(Byte.Parse(_xmlNodeVaue.InnerText));
                    break;
                case SymbolDataType.sym_dattyp_xmlnodelist:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;
            }

            return _cConvertedValue;
        }

        /// <summary>
        /// Converts to long. Numbers are truncated toward zero; dates give their full tick count
        /// without narrowing, making this the lossless integer view of a date. Node text uses
        /// Int64.Parse, which throws on text such as "1.5", whereas string values are parsed as
        /// double and then truncated, so "1.5" gives 1.
        /// </summary>
        public long GetBignumber()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    _iConvertedValue = (long)_getNumericValue(_sValue);
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    _iConvertedValue = _bValue ? 1 : 0;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                _iConvertedValue = (long)_fValue;
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    _iConvertedValue = (long)_byteValue;
                    break;

                case SymbolDataType.sym_dattyp_date:
                    _iConvertedValue = _tValue.Ticks;
                    break;


                case SymbolDataType.sym_dattyp_pointer:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    _iConvertedValue = Int64.Parse(_xmlNodeVaue.InnerText);
                    break;
                case SymbolDataType.sym_dattyp_xmlnodelist:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;
            }

            return _iConvertedValue;
        }

        /// <summary>
        /// Converts to DateTime. Text is parsed with DateTime.Parse under the current culture and
        /// throws FormatException when unreadable, so unlike the numeric getters a bad string is
        /// not reported through the special value. Numbers and bytes are taken as tick counts, so 0
        /// gives DateTime.MinValue.
        /// </summary>
        public DateTime GetDate()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    _tConvertedValue = DateTime.Parse(_sValue);
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    _tConvertedValue = new DateTime(_bValue ? 1 : 0);
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                // A negative number or one above DateTime.MaxValue.Ticks makes the DateTime
                // constructor throw ArgumentOutOfRangeException.
                _tConvertedValue = new DateTime((long)_fValue);
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    _tConvertedValue = new DateTime((long)_byteValue);
                    break;

                case SymbolDataType.sym_dattyp_date:
                    _tConvertedValue = _tValue;
                    break;


                case SymbolDataType.sym_dattyp_pointer:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    // The object kind must hold a SilBuiltInDateObject here, any other built-in
                    // object makes the cast throw InvalidCastException. The date is also written
                    // back into _tValue, so this read updates the stored date field.
                    SilBuiltInDateObject dObject = (SilBuiltInDateObject)_objectValue;
                    _tValue = dObject.GetDate();
                    _tConvertedValue = _tValue;
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    _tConvertedValue = DateTime.Parse(_xmlNodeVaue.InnerText);
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;

                case SymbolDataType.sym_dattyp_xmlnodelist:
                    break;
            }

            return _tConvertedValue;
        }

        /// <summary>
        /// Returns the stored object for both the object and userObject kinds without checking the
        /// kind; for other kinds it returns whatever _objectValue last held, null after Reset.
        /// </summary>
        public object GetObject()
        {
            return _objectValue;
        }

        /// <summary>
        /// Converts to bool. Text and node text are true only when they equal "true" ignoring case,
        /// so "1" and "yes" are false; numbers and bytes are true only when exactly 1, so 2 and -1
        /// are false; dates are true unless MinValue; objects are true when non-null and node lists
        /// when non-empty.
        /// </summary>
        public bool GetBoolean()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    // ToLower uses the current culture, so the match follows that culture's casing
                    // rules.
                    if (_sValue.ToLower() == "true")
                    {
                        _bConvertedValue = true;
                    }
                    else
                    {
                        _bConvertedValue = false;
                    }
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    _bConvertedValue = _bValue;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    // Exact comparison with 1: 1.0 is true, 0.999 and 2 are false.
                    if (_fValue == 1)
                    {
                        _bConvertedValue = true;
                    }
                    else
                    {
                        _bConvertedValue = false;
                    }
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    if (_byteValue == 1)
                    {
                        _bConvertedValue = true;
                    }
                    else
                    {
                        _bConvertedValue = false;
                    }
                    break;


                case SymbolDataType.sym_dattyp_date:
                    // MinValue is what Reset and Value(object) leave in _tValue, so a cleared date
                    // reads as false.
                    if (_tValue != DateTime.MinValue)
                    {
                        _bConvertedValue = true;
                    }
                    else
                    {
                        _bConvertedValue = false;
                    }
                    break;


                // An undef value sets the undefined special value and returns the cached
                // _bConvertedValue from the previous call.
                case SymbolDataType.sym_dattyp_undef:
                    _specialValue = SpecialLanguageValues.specialValueUndefined;
                    break;

                case SymbolDataType.sym_dattyp_object:
                case SymbolDataType.sym_dattyp_userObject:
                    if (_objectValue == null)
                    {
                        _bConvertedValue = false;
                    }
                    else
                    {
                        _bConvertedValue = true;
                    }
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    if (_xmlNodeVaue.InnerText.ToLower() == "true")
                    {
                        _bConvertedValue = true;
                    }
                    else
                    {
                        _bConvertedValue = false;
                    }
                    break;

                case SymbolDataType.sym_dattyp_xmlnodelist:
                    // Zero nodes gives false, one or more gives true.
                    if (_xmlNodeListValue.Count > 0)
                    {
                        _bConvertedValue = true;
                    }
                    else
                    {
                        _bConvertedValue = false;
                    }
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;
            }

            return _bConvertedValue;
        }

        /// <summary>
        /// Returns the node for the node kind, or the first node of a node list. Any other kind
        /// returns the previously cached node, null on a fresh instance.
        /// </summary>
        public XmlNode GetXmlNode()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_xmlnode:
                    _xnConvertedValue = _xmlNodeVaue;
                    break;
                case SymbolDataType.sym_dattyp_xmlnodelist:
                    // XmlNodeList.Item returns null for an index past the end, so an empty list
                    // yields null here rather than an exception.
                    _xnConvertedValue = _xmlNodeListValue.Item(0);
                    break;
            }

            return _xnConvertedValue;
        }

        /// <summary>
        /// Only a node list is returned as is; a single node is not wrapped into a list, so the
        /// node kind returns the cached list, null unless an earlier call set it.
        /// </summary>
        public XmlNodeList GetXmlNodeList()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_xmlnodelist:
                    _xnlConvertedValue = _xmlNodeListValue;
                    break;

                case SymbolDataType.sym_dattyp_xmlnode:
                    break;
            }

            return _xnlConvertedValue;
        }
        #endregion





        #region SetElement

        /// <summary>
        /// Stores text as the string kind with size equal to its length and clears any special
        /// value. The length is read from the argument, so a null string throws
        /// NullReferenceException.
        /// </summary>
        public void Value(string value)
        {
            _morphType = SymbolDataType.sym_dattyp_str;
            _type = MemoryObjectDataType.memDataString;
            _sType = "string";
            _sValue = value;
            _size = value.Length;
            _specialValue = SpecialLanguageValues.specialValueInvalid;
        }

        /// <summary>
        /// Parses text into the given kind. Numbers use Double.Parse, bytes Byte.Parse and dates
        /// DateTime.Parse, all under the current culture, and these throw on unreadable or
        /// out-of-range text. Kinds with empty cases change only _morphType and leave _type,
        /// _sType, _size and the data fields as they were.
        /// </summary>
        public void Value(string sValue, SymbolDataType type)
        {
            _morphType = type;
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    _sValue = sValue;
                    _type = MemoryObjectDataType.memDataString;
                    _sType = "string";
                    _size = _sValue.Length;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    // Only the exact text "1" is true: "1" gives true, while "0", "true" and ""
                    // give false. This case also fills _fValue, _byteValue and a normalised
                    // _sValue of "1" or "0".
                    _bValue = (sValue == "1" ? 1 : 0) == 1;
                    _fValue = _bValue ? 1 : 0;
                    _byteValue = _bValue ? (byte)1 : (byte)0;
                    _sValue = _bValue ? "1" : "0";
                    _type = MemoryObjectDataType.memDataBoolean;
                    _sType = "boolean";
                    _size = 1;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    // Double.Parse throws FormatException on text like "abc", unlike
                    // _getNumericValue, which returns 0 and flags NaN instead.
                    _fValue = Double.Parse(sValue);
                    _type = MemoryObjectDataType.memDataDouble;
                    _sType = "number";
                    _size = 8;
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    _byteValue = Byte.Parse(sValue);
                    _type = MemoryObjectDataType.memDataByte;
                    _sType = "byte";
                    _size = 1;
                    break;


                case SymbolDataType.sym_dattyp_date:
                    _tValue = DateTime.Parse(sValue);
                    _type = MemoryObjectDataType.memDataDatetime;
                    _sType = "dateTime";
                    _size = 8;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;

                case SymbolDataType.sym_dattyp_object:
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    break;
            }

            // Cleared for every kind, so a value parsed here never carries NaN or undefined from
            // its earlier state.
            _specialValue = SpecialLanguageValues.specialValueInvalid;
        }

        /// <summary>
        /// Stores a number of the double kind. _sValue is set only for NaN and undefined, matching
        /// SetNaN and SetUndefined; for an ordinary number it keeps whatever text it held before,
        /// which GetString does not read for numbers.
        /// </summary>
        public void Value(double value, SpecialLanguageValues v = SpecialLanguageValues.specialValueInvalid)
        {
            _morphType = SymbolDataType.sym_dattyp_double;
            _type = MemoryObjectDataType.memDataDouble;
            _sType = "number";
            _fValue = value;
            _size = 8;
            _specialValue = v;
            if (_specialValue == SpecialLanguageValues.specialValueNaN) {
                _sValue = "NaN";
            } else if (_specialValue == SpecialLanguageValues.specialValueUndefined) {
                _sValue = "undefined";
            }
        }

        /// <summary>
        /// Stores a byte; _fValue is not touched, so code that reads _fValue directly sees the
        /// previous number rather than this byte.
        /// </summary>
        public void Value(byte value)
        {
            _morphType = SymbolDataType.sym_dattyp_byte;
            _type = MemoryObjectDataType.memDataByte;
            _sType = "byte";
            _byteValue = value;
            _size = 1;
            _specialValue = SpecialLanguageValues.specialValueInvalid;
        }

        /// <summary>
        /// Stored as the string kind so that string comparison and concatenation apply to it.
        /// </summary>
        public void Value(char value)
        {
            _morphType = SymbolDataType.sym_dattyp_str;
            _type = MemoryObjectDataType.memDataString;
            _sType = "string";
            _sValue = new string(new char[] { value });
            _size = 1;
            _specialValue = SpecialLanguageValues.specialValueInvalid;
        }


        /// <summary>
        /// Stores a boolean; _fValue and _byteValue are not set here, unlike the boolean case of
        /// Value(string, SymbolDataType).
        /// </summary>
        public void Value(bool value)
        {
            _morphType = SymbolDataType.sym_dattyp_boolean;
            _type = MemoryObjectDataType.memDataBoolean;
            _sType = "boolean";
            _bValue = value;
            _size = 1;
            _specialValue = SpecialLanguageValues.specialValueInvalid;
        }


        /// <summary>
        /// Stores a date with an optional special value, such as the invalid-date value that
        /// GetString shows as "Invalid".
        /// </summary>
        public void Value(DateTime value, SpecialLanguageValues v = SpecialLanguageValues.specialValueInvalid)
        {
            _morphType = SymbolDataType.sym_dattyp_date;
            _type = MemoryObjectDataType.memDataDatetime;
            _sType = "datetime";
            _tValue = value;
            _size = 8;
            _specialValue = v;
        }

        /// <summary>
        /// Clears the instance to the invalid kind through Reset.
        /// </summary>
        public void Value(HeapMemoryBase value)
        {

            Reset(false);
        }

        /// <summary>
        /// Copies another instance's tags, data fields and special value. Reference-type fields are
        /// shared rather than cloned, and _cValue, the converted caches, _elements, _key and
        /// _constant are not copied.
        /// </summary>
        public void Value(MemoryObjectMorph elem)
        {
            // A con kind becomes double, so a copy of a literal no longer carries the con tag.
            _morphType = (elem._morphType == SymbolDataType.sym_dattyp_con ? SymbolDataType.sym_dattyp_double : elem._morphType);
            _type = elem._type;
            _sType = elem._sType;
            _sValue = elem._sValue;
            _tValue = elem._tValue;
            _fValue = elem._fValue;
            _byteValue = elem._byteValue;
            _bValue = elem._bValue;
            _objectValue = elem._objectValue;
            _xmlNodeVaue = elem._xmlNodeVaue;
            _xmlNodeListValue = elem._xmlNodeListValue;
            _size = elem._size;
            _specialValue = elem._specialValue;
        }

        /// <summary>
        /// Stores a node; _sValue and _size come from InnerXml, so a null node throws
        /// NullReferenceException. GetString renders OuterXml instead, so the two texts differ by
        /// the node's own tags.
        /// </summary>
        public void Value(System.Xml.XmlNode value)
        {
            _morphType = SymbolDataType.sym_dattyp_xmlnode;
            _type = MemoryObjectDataType.memDataNode;
            _sType = "xmlNode";
            _xmlNodeVaue = value;
            _sValue = value.InnerXml;
            _size = _sValue.Length;
            _specialValue = SpecialLanguageValues.specialValueInvalid;
        }

        /// <summary>
        /// Stores a node list with _size set to its node count. _sValue receives value.ToString()
        /// rather than the nodes' text; GetString builds its own count text instead of reading
        /// _sValue.
        /// </summary>
        public void Value(System.Xml.XmlNodeList value)
        {
            _morphType = SymbolDataType.sym_dattyp_xmlnodelist;
            _type = MemoryObjectDataType.memDataNodeList;
            _sType = "xmlNodeList";
            _xmlNodeListValue = value;
            _sValue = value.ToString();
            _size = value.Count;
            _specialValue = SpecialLanguageValues.specialValueInvalid;
        }

        /// <summary>
        /// Stores a built-in language object with size 0; GetString and GetDate later cast
        /// _objectValue back according to the object's ObjectType.
        /// </summary>
        public void Value(SilBuiltInBase value)
        {
            _morphType = SymbolDataType.sym_dattyp_object;
            _type = MemoryObjectDataType.memDataObject;
            _sType = "object";
            _objectValue = value;
            _size = 0;
            _specialValue = SpecialLanguageValues.specialValueInvalid;
        }

        /// <summary>
        /// Stores any host object as a userObject and zeroes the string, date, number and boolean
        /// fields, so conversions reading those fields see neutral values. Overload resolution
        /// picks this method whenever the argument's static type is object, whatever its runtime
        /// type.
        /// </summary>
        public void Value(object value)
        {
            _morphType = SymbolDataType.sym_dattyp_userObject;
            _type = MemoryObjectDataType.memDataUserObject;
            _sType = "userObject";
            _objectValue = value;
            _size = 0;
            _specialValue = SpecialLanguageValues.specialValueInvalid;
            _sValue = string.Empty;
            _tValue = DateTime.MinValue;
            _fValue = 0;
            _bValue = false;
        }

        #endregion


        /// <summary>
        /// Returns the instance to the invalid kind, clearing text, date, number, boolean, object,
        /// size and special value. _byteValue, _cValue, the XML references, _elements and the
        /// converted caches keep their contents.
        /// </summary>
        public void Reset(bool bInitializing)
        {
            _morphType = SymbolDataType.sym_dattyp_invalid;
            _type = MemoryObjectDataType.memDataInvalid;
            _sType = "invalid";
            _sValue = string.Empty;
            _tValue = DateTime.MinValue;
            _fValue = 0;
            _bValue = false;
            _objectValue = null;
            _size = 0;
            _specialValue = SpecialLanguageValues.specialValueInvalid;
        }

        public void ResetToDefault()
        {
        }

        /// <summary>
        /// Makes the value NaN: Reset first, then the undef kind with the NaN special value and
        /// text "NaN". _sType stays "invalid" from Reset; the arithmetic methods follow this with
        /// MorphType = double, which turns _sType into "number" while the NaN special value keeps
        /// GetString printing "NaN".
        /// </summary>
        public void SetNaN()
        {
            Reset(true);
            _morphType = SymbolDataType.sym_dattyp_undef;
            _specialValue = SpecialLanguageValues.specialValueNaN;
            _sValue = "NaN";
        }

        /// <summary>
        /// Like SetNaN but with the undefined special value and "undefined" as both text and
        /// _sType, so Typeof reports "undefined".
        /// </summary>
        public void SetUndefined()
        {
            Reset(true);
            _morphType = SymbolDataType.sym_dattyp_undef;
            _specialValue = SpecialLanguageValues.specialValueUndefined;
            _sValue = "undefined";
            _sType = "undefined";
        }

        /// <summary>
        /// An instance without elements counts as one item, so 0 is never returned.
        /// </summary>
        public int Count()
        {
            if (_elements.Count() > 0)
            {
                return _elements.Count();
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Maps a comparison operator to the matching method, with not-equal as the negation of
        /// IsEqual. Any other operator returns false, and so do the comparisons for kinds they do
        /// not handle, so false means either the relation failed or it was not defined for these
        /// kinds.
        /// </summary>
        public bool Evaluate(MemoryObjectMorph p, SymbolDataValue oper)
        {

            switch (oper)
            {
                case SymbolDataValue.val_eq:
                    return IsEqual(p);

                case SymbolDataValue.val_ge:
                    return IsGreaterThanOrEqual(p);

                case SymbolDataValue.val_le:
                    return IsLessThanOrEqual(p);

                case SymbolDataValue.val_ne:
                    return !IsEqual(p);

                case SymbolDataValue.val_gt:
                    return IsGreaterThan(p);

                case SymbolDataValue.val_lt:
                    return IsLessThan(p);

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Equality is decided by this instance's kind, so a == b and b == a can differ. A string
        /// compares against the operand's GetString text, so "5" equals the number 5 because 5
        /// renders as "5".
        /// </summary>
        public bool IsEqual(MemoryObjectMorph p)
        {

            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    if (p.MorphType != SymbolDataType.sym_dattyp_str)
                    {
                        return _sValue.Equals(p.GetString());
                    }
                    else
                    {
                        // String.Equals is an ordinal comparison, so case matters and "A" differs
                        // from "a".
                        return _sValue.Equals(p._sValue);
                    }

                case SymbolDataType.sym_dattyp_boolean:
                    return _bValue == p._bValue;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    // Booleans are matched by truthiness: 0 equals false and any non-zero number,
                    // such as 2, equals true.
                    if (p.MorphType == SymbolDataType.sym_dattyp_boolean)
                    {
                        return p._bValue ? _fValue != 0 : _fValue == 0;
                    }
                    else
                    {
                        // For any other operand kind the raw _fValue fields are compared without
                        // converting the operand.
                        return _fValue == p._fValue;
                    }

                case SymbolDataType.sym_dattyp_byte:
                    if (p.MorphType == SymbolDataType.sym_dattyp_boolean)
                    {
                        return (p._bValue ? _fValue != 0 : _fValue == 0);
                    }
                    else
                    {
                        return _byteValue == p._byteValue;
                    }

                // A date never equals a boolean; against any other kind it compares the raw
                // _tValue fields.
                case SymbolDataType.sym_dattyp_date:
                    if ( p._morphType == SymbolDataType.sym_dattyp_boolean) {
                        return false;
                    } else { 
                        return _tValue == p._tValue;
                    }

                // Undefined, NaN, built-in objects and XML never compare equal, not even to
                // themselves, so != is true for them.
                case SymbolDataType.sym_dattyp_undef:
                    return false;

                case SymbolDataType.sym_dattyp_object:
                    return false;

                case SymbolDataType.sym_dattyp_xmlnode:
                    return false;

                case SymbolDataType.sym_dattyp_xmlnodelist:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Ordering is defined only when the left side is a string, number, byte or date; every
        /// other left kind returns false. Numbers, bytes and dates compare their raw field with the
        /// same field of the operand without converting it, while a string on the left is converted
        /// toward the operand's kind.
        /// </summary>
        public bool IsLessThan(MemoryObjectMorph p)
        {

            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_asc:
                                break;

                            case SymbolDataType.sym_dattyp_con:
                            case SymbolDataType.sym_dattyp_dec:
                            case SymbolDataType.sym_dattyp_int:
                            case SymbolDataType.sym_dattyp_long:
                            case SymbolDataType.sym_dattyp_double:
                            case SymbolDataType.sym_dattyp_bigint:
                                // The string is parsed to double: "10" < 9 becomes 10 < 9, false.
                                // Unparsable text counts as 0 and marks this instance NaN.
                                return (double)this.GetDouble() < (double)p._fValue;

                            case SymbolDataType.sym_dattyp_byte:
                                return (byte)this.GetByte() < (byte)p._byteValue;

                            case SymbolDataType.sym_dattyp_date:
                                // The string goes through GetDate and DateTime.Parse, which throws
                                // on unreadable text.
                                return (DateTime)this.GetDate() < (DateTime)p._tValue;
                        }
                    }
                    else
                    {
                        // String.CompareTo is culture-sensitive, so ordering follows the current
                        // culture rather than raw character codes.
                        return (_sValue.CompareTo(p._sValue) < 0);
                    }
                    // Reached when a string meets a kind it has no rule for, such as boolean or
                    // object, and ends in false.
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    return (double)_fValue < (double)p._fValue;

                case SymbolDataType.sym_dattyp_byte:
                    return (byte)_byteValue < (byte)p._byteValue;

                case SymbolDataType.sym_dattyp_date:
                    return (DateTime)_tValue < (DateTime)p._tValue;


                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;

                case SymbolDataType.sym_dattyp_object:
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    break;


                case SymbolDataType.sym_dattyp_xmlnode:
                    break;

                case SymbolDataType.sym_dattyp_xmlnodelist:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Mirrors IsLessThan with &lt;=, including the same conversions and side effects; for
        /// unhandled kinds both this and IsGreaterThan return false at once.
        /// </summary>
        public bool IsLessThanOrEqual(MemoryObjectMorph p)
        {

            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_asc:
                                break;

                            case SymbolDataType.sym_dattyp_con:
                            case SymbolDataType.sym_dattyp_dec:
                            case SymbolDataType.sym_dattyp_int:
                            case SymbolDataType.sym_dattyp_long:
                            case SymbolDataType.sym_dattyp_double:
                            case SymbolDataType.sym_dattyp_bigint:
                                return (double)this.GetDouble() <= (double)p._fValue;

                            case SymbolDataType.sym_dattyp_byte:
                                return (byte)this.GetByte() <= (byte)p._byteValue;

                            case SymbolDataType.sym_dattyp_date:
                                return (DateTime)this.GetDate() <= (DateTime)p._tValue;
                        }
                    }
                    else
                    {
                        // Equal strings give CompareTo 0, so "abc" <= "abc" is true.
                        return (_sValue.CompareTo(p._sValue) <= 0);
                    }
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    return (double)_fValue <= (double)p._fValue;

                case SymbolDataType.sym_dattyp_byte:
                    return (byte)_byteValue <= (byte)p._byteValue;

                case SymbolDataType.sym_dattyp_date:
                    return (DateTime)_tValue <= (DateTime)p._tValue;


                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;

                case SymbolDataType.sym_dattyp_object:
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    break;


                case SymbolDataType.sym_dattyp_xmlnode:
                    break;

                case SymbolDataType.sym_dattyp_xmlnodelist:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Mirrors IsLessThan with &gt;; a string on the left is converted toward the operand's
        /// kind in the same way.
        /// </summary>
        public bool IsGreaterThan(MemoryObjectMorph p)
        {

            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_asc:
                                break;

                            case SymbolDataType.sym_dattyp_con:
                            case SymbolDataType.sym_dattyp_dec:
                            case SymbolDataType.sym_dattyp_int:
                            case SymbolDataType.sym_dattyp_long:
                            case SymbolDataType.sym_dattyp_double:
                            case SymbolDataType.sym_dattyp_bigint:
                                return (double)this.GetDouble() > (double)p._fValue;

                            case SymbolDataType.sym_dattyp_byte:
                                return (byte)this.GetByte() > (byte)p._byteValue;

                            case SymbolDataType.sym_dattyp_date:
                                return (DateTime)this.GetDate() > (DateTime)p._tValue;
                        }
                    }
                    else
                    {
                        return (_sValue.CompareTo(p._sValue) > 0);
                    }
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    return (double)_fValue > (double)p._fValue;

                case SymbolDataType.sym_dattyp_byte:
                    return (byte)_byteValue > (byte)p._byteValue;

                case SymbolDataType.sym_dattyp_date:
                    return (DateTime)_tValue > (DateTime)p._tValue;


                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;

                case SymbolDataType.sym_dattyp_object:
                    break;

                case SymbolDataType.sym_dattyp_userObject:
                    break;


                case SymbolDataType.sym_dattyp_xmlnode:
                    break;

                case SymbolDataType.sym_dattyp_xmlnodelist:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Mirrors IsLessThan with &gt;=, returning false for every left kind it does not list.
        /// </summary>
        public bool IsGreaterThanOrEqual(MemoryObjectMorph p)
        {
             switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_asc:
                                break;

                            case SymbolDataType.sym_dattyp_con:
                            case SymbolDataType.sym_dattyp_dec:
                            case SymbolDataType.sym_dattyp_int:
                            case SymbolDataType.sym_dattyp_long:
                            case SymbolDataType.sym_dattyp_double:
                            case SymbolDataType.sym_dattyp_bigint:
                                return (double)this.GetDouble() >= (double)p._fValue;

                            case SymbolDataType.sym_dattyp_byte:
                                return (byte)this.GetByte() >= (byte)p._byteValue;

                            case SymbolDataType.sym_dattyp_date:
                                return (DateTime)this.GetDate() >= (DateTime)p._tValue;
                        }
                    }
                    else
                    {
                        return (_sValue.CompareTo(p._sValue) >= 0);
                    }
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    return (double)_fValue >= (double)p._fValue;

                case SymbolDataType.sym_dattyp_byte:
                    return (byte)_byteValue >= (byte)p._byteValue;

                case SymbolDataType.sym_dattyp_date:
                    return (DateTime)_tValue >= (DateTime)p._tValue;


                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;

                case SymbolDataType.sym_dattyp_object:
                    break;
            }

            return false;
        }

         /// <summary>
         /// Routes an arithmetic or bitwise operator to the method that fills result, with this
         /// instance as the left operand and op2 as the right. It returns false only for an
         /// operator it does not route; the operation methods always return true, so failures show
         /// up as NaN in result rather than in the return value.
         /// </summary>
         public bool Math(SymbolDataValue2 oper, MemoryObjectMorph op2, MemoryObjectMorph result)
        {
            switch (oper)
            {
                case SymbolDataValue2.val_add:
                    Add(op2, result);
                    break;

                case SymbolDataValue2.val_sub:
                    Subtract(op2, result);
                    break;

                case SymbolDataValue2.val_mul:
                    Multiply(op2, result);
                    break;

                case SymbolDataValue2.val_div:
                    Divide(op2, result);
                    break;

                case SymbolDataValue2.val_mod:
                    Modulo(op2, result);
                    break;

                case SymbolDataValue2.val_bit_or:
                    BitOr(op2, result);
                    break;

                case SymbolDataValue2.val_bit_and:
                    BitAnd(op2, result);
                    break;

                default:
                    return false;
            }

            return true;
        }

       /// <summary>
       /// Adds or concatenates into result, chosen by the left kind: a string concatenates the
       /// operand's text, a number or byte concatenates when the operand is a string and otherwise
       /// adds numerically, a boolean ORs. Only the fields for the chosen outcome and the kind are
       /// written, so result keeps its other fields and its special value from before.
       /// </summary>
       public bool Add(MemoryObjectMorph p, MemoryObjectMorph result)
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    if (p._morphType != _morphType)
                    {
                        // Non-string operands are rendered with GetString: "a" + 1 gives "a1" and
                        // "a" + true gives "atrue".
                        result._sValue = _sValue + p.GetString();
                    }
                    else
                    {
                        result._sValue = _sValue + p._sValue;
                    }
                    // The result is text whenever the left side is text, whatever the operand's
                    // kind.
                    result.MorphType = SymbolDataType.sym_dattyp_str;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result._sValue = GetString() + p._sValue;
                                result.MorphType = SymbolDataType.sym_dattyp_str;
                                break;

                            default:
                            // Boolean plus non-string is logical OR through GetBoolean, so true +
                            // 0 is true and false + 1 is true.
                            result._bValue = _bValue || p.GetBoolean();
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                    result._bValue = _bValue || p._bValue;
                    }
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                // The number is rendered first: 1 + "a" gives "1a", so mixing with
                                // text produces text.
                                result._sValue = GetString() + p._sValue;
                                result.MorphType = SymbolDataType.sym_dattyp_str;
                                break;

                            default:
                                // The operand goes through GetDouble: 1 + true gives 2, and a date
                                // operand contributes its ticks.
                                result._fValue = _fValue + p.GetDouble();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                        }
                    }
                    else
                    {
                        // Two numbers of the same tag add as doubles, so 0.1 + 0.2 gives
                        // 0.30000000000000004.
                        result._fValue = _fValue + p._fValue;
                        result.MorphType = SymbolDataType.sym_dattyp_double;
                    }
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result._sValue = GetString() + p._sValue;
                                result.MorphType = SymbolDataType.sym_dattyp_str;
                                break;

                            default:
                            // Byte sums wrap in an unchecked context: 200 + 100 gives 300, stored
                            // as 44.
                            result._byteValue = (byte)(_byteValue + p.GetByte());
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                    result._byteValue = (byte)(_byteValue + p._byteValue);
                    result.MorphType = _morphType;
                    }
                    break;

                case SymbolDataType.sym_dattyp_date:
                    // Dates, pointers and built-in objects on the left cannot be added; result
                    // becomes NaN typed as a number.
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;


                case SymbolDataType.sym_dattyp_element:
                    break;

            }

            return true;
        }

        /// <summary>
        /// Subtracts into result. A string on either side, or a boolean on the left, yields NaN;
        /// there is no text-to-number conversion, so "5" - 1 is NaN even though "5" parses.
        /// </summary>
        public bool Subtract(MemoryObjectMorph p, MemoryObjectMorph result)
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                            default:
                                // Other operand kinds go through GetDouble, so 5 - true gives 4
                                // and a date operand contributes its ticks.
                                result._fValue = _fValue - p.GetDouble();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;
                        }
                    }
                    else
                    {
                        result._fValue = _fValue - p._fValue;
                        result.MorphType = SymbolDataType.sym_dattyp_double;
                    }
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                            default:
                                // Byte differences wrap: 5 - 10 gives -5, stored as 251.
                                result._byteValue = (byte)(_byteValue - p.GetByte());
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                        result._byteValue = (byte)(_byteValue - p._byteValue);
                        result.MorphType = _morphType;
                    }
                    break;


                case SymbolDataType.sym_dattyp_date:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;

                case SymbolDataType.sym_dattyp_element:
                    break;

            }

            return true;
        }

        /// <summary>
        /// Multiplies into result: booleans combine with logical AND, numbers as doubles and bytes
        /// with wrap-around. A string on either side gives NaN, and left kinds with no case, such
        /// as object or undef, leave result untouched.
        /// </summary>
        public bool Multiply(MemoryObjectMorph p, MemoryObjectMorph result)
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                            default:
                                result._bValue = _bValue && p.GetBoolean();
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                    result._bValue = _bValue && p._bValue;
                    }
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                            default:
                                result._fValue = _fValue * p.GetDouble();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                        }
                    }
                    else
                    {
                        result._fValue = _fValue * p._fValue;
                        result.MorphType = SymbolDataType.sym_dattyp_double;
                    }
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    switch (p._morphType)
                    {
                        case SymbolDataType.sym_dattyp_str:
                            result.SetNaN();
                            result.MorphType = SymbolDataType.sym_dattyp_double;
                            break;

                        default:
                        // Byte products wrap: 16 * 16 gives 256, stored as 0. The operand's byte
                        // field is read as stored.
                        result._byteValue = (byte)(_byteValue * p._byteValue);
                        result.MorphType = _morphType;
                            break;

                    }
                    break;

                case SymbolDataType.sym_dattyp_date:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;


            }

            return true;
        }

        /// <summary>
        /// Divides into result. Double division by zero follows IEEE rules, giving infinity or NaN
        /// rather than throwing, so 1 / 0 gives positive infinity.
        /// </summary>
        public bool Divide(MemoryObjectMorph p, MemoryObjectMorph result)
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    // The text is parsed with Double.TryParse into this instance's own _fValue, so
                    // the left operand keeps the parsed number afterwards; "10" / 4 gives 2.5 and
                    // unparsable text gives NaN.
                    if (Double.TryParse(_sValue, out _fValue))
                    {
                        // The divisor goes through GetDouble, so "10" / true gives 10 and "10" /
                        // "4" gives 2.5.
                        result._fValue = _fValue / p.GetDouble();
                    }
                    else
                    {
                        result.SetNaN();
                    }
                    // Set after either branch so the result is typed as a number even when
                    // TryParse failed and SetNaN ran.
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;
                            default:
                                result._fValue = _fValue / p.GetDouble();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                        }
                    }
                    else
                    {
                        result._fValue = _fValue / p._fValue;
                        result.MorphType = SymbolDataType.sym_dattyp_double;
                    }
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    // Byte division by zero throws DivideByZeroException, so a zero divisor of any
                    // non-string kind turns result into NaN first. GetByte converts the divisor,
                    // so a number 0.4 also counts as zero.
                    if (p._morphType != SymbolDataType.sym_dattyp_str && p.GetByte() == 0)
                    {                                       // no integer division by zero
                        result.SetNaN();
                        result.MorphType = SymbolDataType.sym_dattyp_double;
                    }
                    else if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;
                            default:
                                // Integer division truncates: 7 / 2 gives 3.
                                result._byteValue = (byte)(_byteValue / p.GetByte());
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                        result._byteValue = (byte)(_byteValue / p._byteValue);
                        result.MorphType = _morphType;
                    }
                    break;

                case SymbolDataType.sym_dattyp_date:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;


                case SymbolDataType.sym_dattyp_element:
                    break;

            }

            return true;
        }

        /// <summary>
        /// Computes the remainder into result. Doubles use %, whose sign follows the dividend, so
        /// -7 % 3 gives -1 and 5.5 % 2 gives 1.5; a zero divisor gives NaN without throwing.
        /// Strings and booleans on the left give NaN.
        /// </summary>
        public bool Modulo(MemoryObjectMorph p, MemoryObjectMorph result)
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                            default:
                                result._fValue = _fValue % p.GetDouble();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                        }
                    }
                    else
                    {
                        result._fValue = _fValue % p._fValue;
                        result.MorphType = SymbolDataType.sym_dattyp_double;
                    }
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    // Same zero-divisor guard as Divide, since a byte remainder by 0 throws
                    // DivideByZeroException.
                    if (p._morphType != SymbolDataType.sym_dattyp_str && p.GetByte() == 0)
                    {                                       // no integer division by zero
                        result.SetNaN();
                        result.MorphType = SymbolDataType.sym_dattyp_double;
                    }
                    else if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                            default:
                                // Integer remainder: 7 % 3 gives 1.
                                result._byteValue = (byte)(_byteValue % p.GetByte());
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                    result._byteValue = (byte)(_byteValue % p._byteValue);
                    result.MorphType = _morphType;
                    }
                    break;

                case SymbolDataType.sym_dattyp_date:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;


            }

            return true;
        }

        /// <summary>
        /// Bitwise or logical OR into result. Booleans use the non-short-circuit |, so the
        /// operand's GetBoolean always runs. A string on either side gives NaN tagged as the string
        /// kind, which GetString still shows as "NaN" because SetNaN stored that text in _sValue.
        /// </summary>
        public bool BitOr(MemoryObjectMorph p, MemoryObjectMorph result)
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_str;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_str;
                                break;

                            default:
                                result._bValue = _bValue | p.GetBoolean();
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                    result._bValue = _bValue | p._bValue;
                    }
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_str;
                                break;

                            default:
                                // Both sides are truncated to long before OR, so 5.9 | 2 gives 5 |
                                // 2 = 7; the long result is stored back as a double, exact up to
                                // 2^53.
                                result._fValue = (long)_fValue | (long)p.GetDouble();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                        }
                    }
                    else
                    {
                        result._fValue = (long)_fValue | (long)p._fValue;
                        result.MorphType = SymbolDataType.sym_dattyp_double;
                    }
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_str;
                                break;

                            default:
                                // Bytes OR bitwise after converting the operand with GetByte: 12 |
                                // 3 gives 15.
                                result._byteValue = (byte)(_byteValue | p.GetByte());
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                    result._byteValue = (byte)(_byteValue | p._byteValue);
                    }
                    break;

                case SymbolDataType.sym_dattyp_date:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;


                case SymbolDataType.sym_dattyp_element:
                    break;

            }

            return true;
        }

        /// <summary>
        /// Mirrors BitOr with AND: numbers truncate to long, so 6.7 &amp; 3 gives 6 &amp; 3 = 2,
        /// booleans use the non-short-circuit &amp;, and a string on either side gives NaN tagged
        /// as a string.
        /// </summary>
        public bool BitAnd(MemoryObjectMorph p, MemoryObjectMorph result)
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_str;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_str;
                                break;

                            default:
                                result._bValue = _bValue & p.GetBoolean();
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                    result._bValue = _bValue & p._bValue;
                    }
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_str;
                                break;

                            default:
                                result._fValue = (long)_fValue & (long)p.GetDouble();
                                result.MorphType = SymbolDataType.sym_dattyp_double;
                                break;

                        }
                    }
                    else
                    {
                        result._fValue = (long)_fValue & (long)p._fValue;
                        result.MorphType = SymbolDataType.sym_dattyp_double;
                    }
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    if (p._morphType != _morphType)
                    {
                        switch (p._morphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                result.SetNaN();
                                result.MorphType = SymbolDataType.sym_dattyp_str;
                                break;

                            default:
                                // Bytes AND bitwise after converting the operand: 12 & 10 gives 8.
                                result._byteValue = (byte)(_byteValue & p.GetByte());
                                result.MorphType = _morphType;
                                break;

                        }
                    }
                    else
                    {
                    result._byteValue = (byte)(_byteValue & p._byteValue);
                    }
                    break;

                case SymbolDataType.sym_dattyp_date:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;


                case SymbolDataType.sym_dattyp_element:
                    break;

            }

            return true;
        }

        /// <summary>
        /// Adds val to this instance in place, so 1 increments and -1 decrements. Strings, dates
        /// and pointers become NaN typed as a number, booleans become NaN on the undef kind, and
        /// kinds without a case are left unchanged. It returns true in every case.
        /// </summary>
        public bool IncrDecr(int val)
        {

            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    SetNaN();
                    MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    SetNaN();
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                    // val is added to the stored double, so 2.5 with val 1 gives 3.5; the special
                    // value is left as is.
                    _fValue += val;
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    // Bytes wrap: 0 with val -1 gives 255, and 255 with val 1 gives 0.
                    _byteValue = (byte)(_byteValue + val);
                    break;

                case SymbolDataType.sym_dattyp_date:
                    SetNaN();
                    MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    SetNaN();
                    MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

            }

            return true;

        }

        /// <summary>
        /// Writes the negation into result: booleans flip, numbers change sign, and strings, dates,
        /// pointers and built-in objects give NaN typed as a number.
        /// </summary>
        public bool Negate(MemoryObjectMorph result)
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    if (_bValue == true)
                    {
                        result._bValue = false;
                    }
                    else
                    {
                        result._bValue = true;
                    }
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                // result.Value sets the double kind and carries this value's special state, so
                // negating NaN stays NaN and 3 gives -3.
                result.Value(_fValue * -1, _specialValue);
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    // Bytes wrap: 1 gives -1, stored as 255, and 0 stays 0.
                    result._byteValue = (byte)(_byteValue * -1);
                    break;

                case SymbolDataType.sym_dattyp_date:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_object:
                    result.SetNaN();
                    result.MorphType = SymbolDataType.sym_dattyp_double;
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;


                case SymbolDataType.sym_dattyp_element:
                    break;

            }

            return true;
        }

        /// <summary>
        /// Writes this value's type name into result as a string, such as "number", "string" or
        /// "boolean", or "undefined" after SetUndefined.
        /// </summary>
        public bool Typeof(MemoryObjectMorph result)
        {
            result._sValue = _sType;
            result._type = MemoryObjectDataType.memDataString;
            result._morphType = SymbolDataType.sym_dattyp_str;
            return true;
        }

        /// <summary>
        /// Renders the value for HTML output: strings are HTML-encoded, so "&lt;b&gt;" becomes
        /// "&amp;lt;b&amp;gt;", while numbers, bytes, dates and booleans use the same texts as
        /// GetString. Special values are not consulted here. Kinds without a case return the
        /// previous text from _sConvertedValue, which GetString shares.
        /// </summary>
        public string ConvertToHTTP()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                _sConvertedValue = HttpUtility.HtmlEncode(_sValue);
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    _sConvertedValue = _bValue ? "true" : "false";
                    break;

                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                _sConvertedValue = _fValue.ToString();
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    _sConvertedValue = _byteValue.ToString();
                    break;

                case SymbolDataType.sym_dattyp_date:
                    _sConvertedValue = _tValue.ToString();
                    break;

                case SymbolDataType.sym_dattyp_object:
                    // Object kinds show the object's ToString and GetObjectName in brackets.
                    _sConvertedValue = string.Format("[{0}:{1}]", GetObject().ToString(), GetObjectName());
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;


                case SymbolDataType.sym_dattyp_element:
                    break;

            }

            return _sConvertedValue;
        }



        /// <summary>
        /// Stores pValue1 through Value(string) as the string kind.
        /// </summary>
        public override void SetValue(string pValue1, string pValue2 = null, string pValue3 = null)
        {
            Value(pValue1);
        }

        /// <summary>
        /// Binds to Value(object) because val is statically object, so even a number or string
        /// passed here becomes a userObject; the type-dispatching object constructor is the path
        /// that unpacks them.
        /// </summary>
        public override void SetValue(object val)
        {
            Value(val);
        }

        /// <summary>
        /// Every case is empty, so the switch has no effect and the method ends in Reset(true),
        /// leaving the invalid kind.
        /// </summary>
        public override void ClearValue()
        {
            switch (_morphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    break;

                case SymbolDataType.sym_dattyp_con:
                    break;

                case SymbolDataType.sym_dattyp_asc:
                    break;

                case SymbolDataType.sym_dattyp_dec:
                    break;

                case SymbolDataType.sym_dattyp_int:
                    break;

                case SymbolDataType.sym_dattyp_long:
                    break;

                case SymbolDataType.sym_dattyp_double:
                    break;

                case SymbolDataType.sym_dattyp_byte:
                    break;

                case SymbolDataType.sym_dattyp_bigint:
                    break;

                case SymbolDataType.sym_dattyp_date:
                    break;

                case SymbolDataType.sym_dattyp_pointer:
                    break;

                case SymbolDataType.sym_dattyp_boolean:
                    break;

                case SymbolDataType.sym_dattyp_undef:
                    break;

                case SymbolDataType.sym_dattyp_segment:
                    break;

                case SymbolDataType.sym_dattyp_group:
                    break;

                case SymbolDataType.sym_dattyp_table:
                    break;


                case SymbolDataType.sym_dattyp_element:
                    break;

                case SymbolDataType.sym_dattyp_object:
                    break;
            }

            Reset(true);
        }

        public void SetDefault(MemoryObjectMorph p)
        {
        }
        #region Properties

        public bool Constant
        {
            set
            {
                _constant = value;
            }
            get
            {
                return _constant;
            }
        }

        /// <summary>
        /// Setting the kind also sets the matching _type and _sType, which is how the arithmetic
        /// methods keep result's tags consistent; the data fields are not touched. Kinds without a
        /// case, including pointer and undef, map to "invalid", and setting a number kind after
        /// SetNaN is what gives a NaN result the "number" name.
        /// </summary>
        public SymbolDataType MorphType
        {
            set
            {
                _morphType = value;
                switch (_morphType)
                {
                    case SymbolDataType.sym_dattyp_str:
                        _sType = "string";
                        _type = MemoryObjectDataType.memDataString;
                        break;

                    case SymbolDataType.sym_dattyp_con:
                    case SymbolDataType.sym_dattyp_dec:
                    case SymbolDataType.sym_dattyp_int:
                    case SymbolDataType.sym_dattyp_long:
                    case SymbolDataType.sym_dattyp_double:
                    case SymbolDataType.sym_dattyp_bigint:
                        _sType = "number";
                        _type = MemoryObjectDataType.memDataDouble;
                        break;

                    case SymbolDataType.sym_dattyp_date:
                        _sType = "dateTime";
                        _type = MemoryObjectDataType.memDataDatetime;
                        break;

                    case SymbolDataType.sym_dattyp_userObject:
                        _sType = "userObject";
                        _type = MemoryObjectDataType.memDataUserObject;
                        break;

                    case SymbolDataType.sym_dattyp_object:
                        _sType = "object";
                        _type = MemoryObjectDataType.memDataObject;
                        break;

                    case SymbolDataType.sym_dattyp_xmlnode:
                        _sType = "xmlNode";
                        _type = MemoryObjectDataType.memDataNode;
                        break;

                    case SymbolDataType.sym_dattyp_xmlnodelist:
                        _sType = "xmlNodeList";
                        _type = MemoryObjectDataType.memDataNodeList;
                        break;

                    case SymbolDataType.sym_dattyp_boolean:
                        _sType = "boolean";
                        _type = MemoryObjectDataType.memDataBoolean;
                        break;

                    case SymbolDataType.sym_dattyp_byte:
                        _sType = "byte";
                        _type = MemoryObjectDataType.memDataByte;
                        break;

                    default:
                        _sType = "invalid";
                        _type = MemoryObjectDataType.memDataInvalid;
                        break;
                }
            }
            get
            {
                return _morphType;
            }
        }

        /// <summary>
        /// The size recorded by the last Value call: text length for strings and nodes, 8 for
        /// numbers and dates, 1 for bytes, booleans and chars, the node count for lists, 0 for
        /// objects and after Reset.
        /// </summary>
        public int Size
        {
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// Settable name, not used by any conversion, comparison or operation in this class.
        /// </summary>
        public string Key
        {
            set
            {
                _key = value;
            }
            get
            {
                return _key;
            }
        }
        /// <summary>
        /// Parses text as a double under the current culture. On failure it returns 0 and sets this
        /// instance's special value to NaN; success leaves the special value untouched, so an
        /// earlier NaN flag persists. "3.25" gives 3.25, while "" and "abc" give 0 with NaN.
        /// </summary>
        private double _getNumericValue(string txt)
        {
            double fNewValue = 0;
            if (Double.TryParse(txt, out fNewValue) == false)
            {
                fNewValue = 0;
                _specialValue = SpecialLanguageValues.specialValueNaN;
            }
            return fNewValue;
        }
        #endregion
    }
}

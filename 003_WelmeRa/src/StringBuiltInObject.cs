/*
 * Implements the script-callable string methods, whose argument handling follows JavaScript's
 * string methods: substring swaps reversed bounds, and substr and slice count negative positions
 * back from the end. The object works in one of two modes: built with a symbol, it holds its own
 * string in _object, which SetObjectValue fills; built without one, each method reads its target
 * string from argument 0 of the symbol it is called on. Execute maps each BuiltInFunctionType to
 * one method. Each method reads its further arguments starting at index nArgs and lowering the
 * count after each read, then writes its outcome into res.
 */
using System;
using System.CodeDom;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using GenericUtilities;

namespace WelmeRa
{
    public class SilBuiltInStringObject : SilBuiltInBase
    {
        /// <summary>
        /// In object form the methods read this string in place of argument 0; it stays empty until
        /// SetObjectValue stores a value.
        /// </summary>
        protected MemoryObjectMorph _object = new MemoryObjectMorph(string.Empty);
        protected bool _objectActive = false;
        /// <summary>
        /// Object form: _objectActive is set, so every method works on _object, and the registry
        /// key gets a suffix from a newly created Random.
        /// </summary>
        public SilBuiltInStringObject(int id, SilRuntimeBase runtime, SilSymbol sym) : base(id, runtime)
        {
            _objectType = TokenType.type_string_object;
            _objectActive = true;
            Random rNumber = new Random();
            _registeredKey = string.Format("string_object_{0}", rNumber.Next());
        }
        /// <summary>
        /// Method form: _objectActive stays false, so each method takes its target string from
        /// argument 0 of the symbol it is called on, and no registry key is set here.
        /// </summary>
        public SilBuiltInStringObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_string_object;
            _objectActive = false;
        }
        /// <summary>
        /// Each function type goes to exactly one method; a type not listed leaves res untouched,
        /// and Execute returns true in every case.
        /// </summary>
        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol res, SilSymbol sym)
        {
            switch (funcType)
            {
                case BuiltInFunctionType.stringLength:
                    Length(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringSubstring:
                    Substring(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringSubstr:
                    Substr(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringIndexOf:
                    IndexOf(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringLastIndexOf:
                    LastIndexOf(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringUpperCase:
                    UpperCase(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringLowerCase:
                    LowerCase(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringCharAt:
                    CharAt(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringCharCodeAt:
                    CharCodeAt(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringFromCharCode:
                    FromCharCode(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringIncludes:
                    Includes(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringLocaleCompare:
                    LocaleCompare(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringMatch:
                    Match(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringReplace:
                    Replace(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringConcat:
                    Concat(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringSearch:
                    Search(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringTrim:
                    Trim(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringStartsWith:
                    StartsWith(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringEndsWith:
                    EndsWith(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringSlice:
                    Slice(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.stringSplit:
                    Split(nArgs, res, sym);
                    break;

            }
            return true;
        }
        /// <summary>
        /// Stores the text of the argument at index nArgs in _object and then puts _object into
        /// res; with no arguments neither _object nor res changes.
        /// </summary>
        public override void SetObjectValue(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (nArgs > 0)
            {
                val = _getStringArgument(nArgs--);

                _object.SetValue(val, null, null);

                res.SetValue(_object);
            }
        }
        /// <summary>
        /// Reads _object whichever mode the object is in, so in method form this gives the held
        /// string, which stays empty unless SetObjectValue has set it.
        /// </summary>
        public override string GetString()
        {
            return _object.GetString(true);
        }
        /// <summary>
        /// Gives the length as an integer result: from the string in argument 0 in method form, or
        /// from _object.Size in object form.
        /// </summary>
        public void Length(int nArgs, SilSymbol res, SilSymbol sym)
        {
            int len = 0;

            if (!_objectActive)
            {
                string val = _getStringArgument(0, sym);
                len = val.Length;
            }
            else
            {
                len = _object.Size;
            }

            // When res has no value object yet a new one is made, otherwise the existing one is
            // updated in place; every method below ends the same way, and integer results pass
            // specialValueInvalid alongside the number.
            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(len, SpecialLanguageValues.specialValueInvalid);
            }
            else
            {
                res.ValueObject.Value(len, SpecialLanguageValues.specialValueInvalid);
            }
        }
        /// <summary>
        /// Returns the part between two positions, or from one position to the end when only one is
        /// given; all positions are clamped into the string rather than raising an error.
        /// </summary>
        public void Substring(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            int first = _getIntArgument(nArgs--);

            string targetVal = string.Empty;
            if (nArgs > 0)
            {
                int last = _getIntArgument(nArgs--);
                // Reversed bounds are swapped: last becomes the start and first the end, each
                // clamped to 0..val.Length, so "hello" with 4 and 1 gives Substring(1, 3), which
                // is "ell"; a start at the very end gives an empty string.
                if (first > last)
                {
                    if (last < 0)
                    {
                        last = 0;
                    }
                    if (first < 0)
                    {
                        first = 0;
                    }
                    if (first > val.Length)
                    {
                        first = val.Length;
                    }
                    if (last < val.Length)
                    {
                        targetVal = val.Substring(last, first - last);
                    }
                }
                else
                {
                    // Ordered bounds: both are raised to at least 0 and last is cut to the length,
                    // so "hello" with 1 and 99 gives last 5 and the result "ello"; equal bounds
                    // give an empty string.
                    if (first < 0)
                    {
                        first = 0;
                    }
                    if (last < 0)
                    {
                        last = 0;
                    }
                    if (last > val.Length)
                    {
                        last = val.Length;
                    }
                    if (first < val.Length)
                    {
                        targetVal = val.Substring(first, last - first);
                    }
                }

            }
            else
            {
                // With one position, a negative one reads as 0, and a position at or beyond the
                // end gives an empty string.
                if (first < 0) { first = 0; }
                if (first < val.Length) { targetVal = val.Substring(first); }
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(targetVal);
            }
            else
            {
                res.ValueObject.Value(targetVal);
            }
        }
        /// <summary>
        /// Returns up to a count of characters from a start position; a negative start counts back
        /// from the end and stops at 0, so "hello" with -3 and 10 starts at 2, the count is cut to
        /// 3 and the result is "llo".
        /// </summary>
        public void Substr(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            int start = _getIntArgument(nArgs--);
            if (start < 0)
            {
                start = val.Length + start;
                if (start < 0)
                {
                    start = 0;
                }
            }

            string targetVal = string.Empty;
            if (nArgs > 0)
            {
                int length = _getIntArgument(nArgs--);
                // A count of zero or less, or a start at or past the end, leaves the result empty
                // instead of calling Substring.
                if (length > 0 && start < val.Length)
                {
                    if ((start + length) > val.Length)
                    {
                        length = val.Length - start;
                    }
                    targetVal = val.Substring(start, length);
                }
            }
            else
            {
                if (start < val.Length) { targetVal = val.Substring(start); }
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(targetVal);
            }
            else
            {
                res.ValueObject.Value(targetVal);
            }
        }
        /// <summary>
        /// Finds the first position of the search text, or -1. One further argument is read as a
        /// case flag when it is boolean and as a start position otherwise; two are read as start
        /// and then case flag. Any start is clamped to 0..val.Length.
        /// </summary>
        public void IndexOf(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string search = _getStringArgument(nArgs--);

            int idx = -1;
            int start = 0;
            bool caseSens = true;

            SilSymbol argument;
            switch (nArgs)
            {
                // A boolean argument sets case sensitivity and leaves start at 0; any other type
                // is taken as the start. An argument without a value object changes neither.
                case 1:
                    argument = _getArgument(nArgs--);
                    if (argument.DataType == (int)SymbolDataType.sym_dattyp_boolean)
                    {
                        if (argument.ValueObject != null)
                        {
                            caseSens = argument.ValueObject.GetBoolean();
                        }
                    }
                    else if (argument.ValueObject != null)
                    {
                        start = argument.ValueObject.GetInteger();
                    }
                    if (start < 0)
                    {
                        start = 0;
                    }
                    else if (start > val.Length)
                    {
                        start = val.Length;
                    }

                    // The ignore-case path compares under the current culture; the case-sensitive
                    // overload used beside it is also culture-based.
                    if (!caseSens)
                    {
                        idx = val.IndexOf(search, start, StringComparison.CurrentCultureIgnoreCase);
                    }
                    else
                    {
                        idx = val.IndexOf(search, start);
                    }
                    break;
                case 2:
                    start = _getIntArgument(nArgs--);
                    caseSens = _getBooleanArgument(nArgs--);
                    if (start < 0)
                    {
                        start = 0;
                    }
                    else if (start > val.Length)
                    {
                        start = val.Length;
                    }

                    if (!caseSens)
                    {
                        idx = val.IndexOf(search, start, StringComparison.CurrentCultureIgnoreCase);
                    }
                    else
                    {
                        idx = val.IndexOf(search, start);
                    }
                    break;
                // With no further argument, or with more than two, the search runs from index 0
                // with case sensitivity, and any extra arguments are not read.
                default:
                    idx = val.IndexOf(search);
                    break;
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(idx, SpecialLanguageValues.specialValueInvalid);
            }
            else
            {
                res.ValueObject.Value(idx, SpecialLanguageValues.specialValueInvalid);
            }
        }
        /// <summary>
        /// Finds the last position of the search text, or -1; an optional start limits the result
        /// to matches beginning at or before it.
        /// </summary>
        public void LastIndexOf(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string search = _getStringArgument(nArgs--);

            int start = 0;
            int idx = -1;
            if (nArgs > 0)
            {
                start = _getIntArgument(nArgs--);
                if (start < 0)
                {
                    start = 0;
                }
                // The backward search index is start + search.Length - 1, so that a match
                // beginning exactly at start still fits, clamped to 0..val.Length-1: for "abcabc"
                // and "bc", start 3 gives index 4 and result 1, while start 4 gives index 5 and
                // result 4.
                idx = val.LastIndexOf(search, Math.Max(0, Math.Min(start + search.Length - 1, val.Length - 1)));
            }
            else
            {
                idx = val.LastIndexOf(search);
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(idx, SpecialLanguageValues.specialValueInvalid);
            }
            else
            {
                res.ValueObject.Value(idx, SpecialLanguageValues.specialValueInvalid);
            }
        }
        /// <summary>
        /// ToUpper and ToLower apply the casing rules of the current culture.
        /// </summary>
        public void UpperCase(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }
            val = val.ToUpper();

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(val);
            }
            else
            {
                res.ValueObject.Value(val);
            }
        }
        public void LowerCase(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }
            val = val.ToLower();

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(val);
            }
            else
            {
                res.ValueObject.Value(val);
            }
        }
        /// <summary>
        /// Returns the single character at the position as a string, or an empty string when the
        /// position is outside 0..Length-1.
        /// </summary>
        public void CharAt(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            int idx = _getIntArgument(nArgs--);
            string targetVal;

            if (idx >= 0 && idx < val.Length)
            {
                targetVal = new string(val[idx], 1);
            }
            else
            {
                targetVal = string.Empty;
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(targetVal);
            }
            else
            {
                res.ValueObject.Value(targetVal);
            }
        }
        /// <summary>
        /// Returns the UTF-16 code unit at the position as an integer, so "A" at 0 gives 65.
        /// Outside the string the number stays 0 and specialValueNaN is passed with it, which is
        /// the one case here that passes a special value other than specialValueInvalid.
        /// </summary>
        public void CharCodeAt(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            int idx = _getIntArgument(nArgs--);
            int targetVal = 0;
            SpecialLanguageValues specialValue = SpecialLanguageValues.specialValueInvalid;

            if (idx >= 0 && idx < val.Length)
            {
                char c = val[idx];
                targetVal = (int)c;
            }
            else
            {
                specialValue = SpecialLanguageValues.specialValueNaN;
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(targetVal, specialValue);
            }
            else
            {
                res.ValueObject.Value(targetVal, specialValue);
            }
        }
        /// <summary>
        /// Builds a string with one character per argument, each cast to char, reading from index
        /// nArgs down to 1, so characters are appended in that order; argument 0 is not read, and
        /// with no arguments the result is an empty string.
        /// </summary>
        public void FromCharCode(int nArgs, SilSymbol res, SilSymbol sym)
        {
            StringBuilder val = new StringBuilder();

            while (nArgs > 0)
            {
                int code = _getIntArgument(nArgs--);
                char c = (char)code;
                val.Append(c);
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(val.ToString());
            }
            else
            {
                res.ValueObject.Value(val.ToString());
            }
        }
        /// <summary>
        /// Returns whether the search text occurs in the string, from a start clamped to
        /// 0..val.Length when one is given; the comparison is case sensitive and culture-based, as
        /// in IndexOf.
        /// </summary>
        public void Includes(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string search = _getStringArgument(nArgs--);
            bool targetVal = false;

            if (nArgs > 0)
            {
                int start = _getIntArgument(nArgs--);
                if (start < 0)
                {
                    start = 0;
                }
                else if (start > val.Length)
                {
                    start = val.Length;
                }
                targetVal = ((val.IndexOf(search, start) != -1));
            }
            else
            {
                targetVal = ((val.IndexOf(search) != -1));
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(targetVal);
            }
            else
            {
                res.ValueObject.Value(targetVal);
            }
        }
        /// <summary>
        /// Compares with case sensitivity under the invariant culture rather than the current one,
        /// giving a negative, zero or positive integer; "a" against "b" gives a negative number.
        /// </summary>
        public void LocaleCompare(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string val2 = _getStringArgument(nArgs--);

            CultureInfo culture = CultureInfo.InvariantCulture;

            int targetVal = String.Compare(val, val2, false, culture);

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(targetVal, SpecialLanguageValues.specialValueInvalid);
            }
            else
            {
                res.ValueObject.Value(targetVal, SpecialLanguageValues.specialValueInvalid);
            }
        }
        /// <summary>
        /// Collects every regular-expression match of the pattern into a new array object, one
        /// string item per match, with _runtime.SymbolCount as the array's id. When nothing
        /// matches, the result symbol's value is cleared instead of holding an empty array.
        /// </summary>
        public void Match(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string pattern = _getStringArgument(nArgs--);

            // Initialize a new SilBuiltInArrayObject
            SilBuiltInArrayObject arrayObj = new SilBuiltInArrayObject(_runtime.SymbolCount, _runtime);

            // Iterate over matches
            foreach (Match match in Regex.Matches(val, pattern))
            {
                // Create and add a new MemoryObjectMorph for each match to the array
                arrayObj.Items.Add(new MemoryObjectMorph(match.Value));
            }

            // If no matches found, clear the result
            if (arrayObj.Items.Count == 0)
            {
                res.ClearValue();
                return;
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(arrayObj);
            }
            else
            {
                res.ValueObject.Value(arrayObj);
            }
        }

        /// <summary>
        /// Replaces every occurrence of the literal text with the replacement; unlike Match and
        /// Search, the pattern here is not a regular expression.
        /// </summary>
        public void Replace(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string pattern = _getStringArgument(nArgs--);
            string replacement = _getStringArgument(nArgs--);

            val = val.Replace(pattern, replacement);

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(val);
            }
            else
            {
                res.ValueObject.Value(val);
            }
        }
        /// <summary>
        /// Joins the target string and every further argument, read from index nArgs down to 1,
        /// into one builder; the ref overload of _getStringArgument writes each argument's text
        /// into val, with null passed instead of sym for the further arguments.
        /// </summary>
        public void Concat(int nArgs, SilSymbol res, SilSymbol sym)
        {
            StringBuilder val;
            if (!_objectActive)
            {
                val = new StringBuilder();
                _getStringArgument(ref val, 0, sym);
            }
            else
            {
                val = new StringBuilder(_object.GetString(true));
            }

            while (nArgs > 0)
            {
                _getStringArgument(ref val, nArgs--, null);
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(val.ToString());
            }
            else
            {
                res.ValueObject.Value(val.ToString());
            }
        }
        /// <summary>
        /// Returns the index of the first regular-expression match, or -1. An optional boolean
        /// argument turns case sensitivity off when false; an argument of any other type is read
        /// and then ignored.
        /// </summary>
        public void Search(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            int idx = -1;

            string search = _getStringArgument(nArgs--);

            bool caseSens = true;

            Match match = null;

            if (nArgs > 0)
            {
                SilSymbol argument = _getArgument(nArgs--);
                if (argument.DataType == (int)SymbolDataType.sym_dattyp_boolean)
                {
                    if (argument.ValueObject != null)
                    {
                        caseSens = argument.ValueObject.GetBoolean();
                    }
                }
            }

            if (!caseSens)
            {
                match = Regex.Match(val, search, RegexOptions.IgnoreCase);
            }
            else
            {
                match = Regex.Match(val, search);
            }

            if (match.Success)
            {
                idx = match.Index;
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(idx, SpecialLanguageValues.specialValueInvalid);
            }
            else
            {
                res.ValueObject.Value(idx, SpecialLanguageValues.specialValueInvalid);
            }
        }
        /// <summary>
        /// Removes white space from both ends of the string.
        /// </summary>
        public void Trim(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            val = val.Trim();

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(val);
            }
            else
            {
                res.ValueObject.Value(val);
            }
        }
        /// <summary>
        /// StartsWith and EndsWith use the current culture with case sensitivity.
        /// </summary>
        public void StartsWith(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string search = _getStringArgument(nArgs--);

            bool targetVal = val.StartsWith(search);

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(targetVal);
            }
            else
            {
                res.ValueObject.Value(targetVal);
            }
        }
        public void EndsWith(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string search = _getStringArgument(nArgs--);

            bool targetVal = val.EndsWith(search);

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(targetVal);
            }
            else
            {
                res.ValueObject.Value(targetVal);
            }
        }
        /// <summary>
        /// Returns the part from one position up to, but not including, another; negative positions
        /// count back from the end and stop at 0, so "hello" with -4 and -1 gives 1 and 4 and the
        /// result "ell".
        /// </summary>
        public void Slice(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string targetVal = string.Empty;

            int from = _getIntArgument(nArgs--);
            if (from < 0) from = Math.Max(0, val.Length + from);    // negative counts from the end

            if (nArgs > 0)
            {
                int to = _getIntArgument(nArgs--);
                if (to < 0) to = Math.Max(0, val.Length + to);
                to = Math.Min(to, val.Length);
                // An end at or before the start gives an empty string instead of swapping as
                // Substring does, and a start at or past the end gives an empty string too.
                if (from < val.Length && to > from && to <= val.Length)
                {
                    targetVal = val.Substring(from, to - from);
                }
            }
            else
            {
                if (from < val.Length)
                {
                    targetVal = val.Substring(from);
                }
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(targetVal);
            }
            else
            {
                res.ValueObject.Value(targetVal);
            }
        }
        /// <summary>
        /// Splits on the literal separator and puts each part into a new array object as a string
        /// item; empty parts are kept, so "a,,b" split on "," gives "a", "" and "b".
        /// </summary>
        public void Split(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val;
            if (!_objectActive)
            {
                val = _getStringArgument(0, sym);
            }
            else
            {
                val = _object.GetString(true);
            }

            string separator = _getStringArgument(nArgs--);

            // Perform the split
            string[] parts = val.Split(new[] { separator }, StringSplitOptions.None);

            // Initialize a new SilBuiltInArrayObject
            SilBuiltInArrayObject arrayObj = new SilBuiltInArrayObject(_runtime.SymbolCount, _runtime);

            // Add each part to the array
            foreach (string part in parts)
            {
                arrayObj.Items.Add(new MemoryObjectMorph(part));
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(arrayObj);
            }
            else
            {
                res.ValueObject.Value(arrayObj);
            }
        }
    }
}

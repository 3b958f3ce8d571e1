/*
 * Implements the script language's array object as a list of MemoryObjectMorph elements. Execute
 * routes each array built-in to a method named after the matching JavaScript array method. Each
 * method reads its arguments from index nArgs downward, so the highest index is the first
 * argument, and writes its result through res. Push, Pop, Shift, Unshift, Reverse, Sort and Splice
 * change _items in place, while Concat and Slice build a new array object through _newArray.
 * ResetIndex and NextIndex share _loopIndex to step through the element positions and skip
 * undefined elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GenericUtilities;

namespace WelmeRa
{
    public class SilBuiltInArrayObject : SilBuiltInBase
    {
        protected int _loopIndex; //reset with ResetIndex
        /// <summary>
        /// Set true by ResetIndex and cleared by NextIndex once NextIndex has handed out an index.
        /// </summary>
        protected bool _justReset;
        /// <summary>
        /// Element storage used by every method; Items hands out this same list, so changes made
        /// through it show up here.
        /// </summary>
        protected List<MemoryObjectMorph> _items = new List<MemoryObjectMorph>();

        //////////////////////////////
        //
        public SilBuiltInArrayObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_array_object;
            Random rand = new Random();
            _registeredKey = String.Format("array_object_{0}", rand.Next());
        }

        //////////////////////////////
        //
        public override bool
        Execute(BuiltInFunctionType funcType,int nArgs,SilSymbol res,SilSymbol sym)
        {
            // Function types with no case here do nothing, and Execute still reports true.
            switch (funcType)
            {
                case BuiltInFunctionType.arrayLength:
                    this.Length(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayIndexOf:
                    this.IndexOf(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayLastIndexOf:
                    this.LastIndexOf(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayConcat:
                    this.Concat(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayPush:
                    this.Push(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayPop:
                    this.Pop(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arraySlice:
                    this.Slice(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayJoin:
                    this.Join(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayReverse:
                    this.Reverse(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayShift:
                    this.Shift(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arraySort:
                    this.Sort(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arraySplice:
                    this.Splice(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayToString:
                    this.ToString(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayUnshift:
                    this.Unshift(nArgs,res,sym);
                    break;

                case BuiltInFunctionType.arrayValueOf:
                    this.ValueOf(nArgs,res,sym);
                    break;
            }
            // Always true; failures reach the caller as exceptions thrown by the called methods.
            return(true);
        }

        //////////////////////////////
        //
        public override void
        SetObjectValue(int nArgs,SilSymbol res,SilSymbol sym)
        {
            if (nArgs == 0) { return; }                     // nothing to post

            // The post-decrement leaves nArgs counting only the arguments after the first.
            SilToken token = _getTokenArgument(nArgs--);    // first arg is at end of stack
            string text = _getStringArgument(0, token.Token.sym);

            // A first argument that starts with "[" is parsed as a JSON array literal; otherwise
            // every argument becomes one element. Both paths append to any existing items and do
            // not clear them first.
            if (text.StartsWith("["))
            {                                               // it's a JSON document
                JSONParser parser = new JSONParser();
                JSONObject obj = parser.LoadJSON(text);
                // A failed parse gathers the parser's errors as numbered lines into the exception
                // text.
                if (obj == null)
                {
                    var builder = new System.Text.StringBuilder("Failed to load JSON object\r\nDetails: ");
                    var inx = 0;
                    foreach (var error in parser.Errors)
                    {
                        builder.AppendFormat("{0}: {1}\r\n",++inx,error);
                    }
                    throw new ApplicationException(builder.ToString());
                }

                //the literal must be an array
                if (parser.Kind != JSONParser.ObjectKind.arrayType)
                {
                    throw new ApplicationException("Object type specified is not an array");
                }

                // Only the top-level values are used; nested collections are not walked.
                foreach (JSONObjectProperty prop in obj.Properties[0].Values)
                {                                           // we only care about the first level collection for now
                    // Only text and numeric values are added, and values of any other type are
                    // dropped without error, so the array can have fewer elements than the
                    // literal.
                    switch (prop.Type)
                    {
                        case JSONObjectBase.ValueType.textValue:
                            var str = new MemoryObjectMorph((string)prop.Value);
                            _items.Add(str);
                            break;

                        case JSONObjectBase.ValueType.numericValue:
                            // Numbers are stored as doubles with specialValueInvalid, the marker
                            // the other numeric results here use for an ordinary value.
                            var mom = new MemoryObjectMorph((double)prop.Value, SpecialLanguageValues.specialValueInvalid);
                            _items.Add(mom);
                            break;
                    }
                }
            }
            else
            {                                       // it's comma delimited
                // The first argument is added, then each later one in call order; a null value
                // becomes an undefined element through _copyOf.
                _items.Add(_copyOf(token.Token.sym));
                while (nArgs > 0)
                {
                    token = _getTokenArgument(nArgs--);
                    _items.Add(_copyOf(token.Token.sym));
                }
            }
        }

        //////////////////////////////
        //
        public void
        SetObjectValue(string txt)
        {
            // Splits on commas and keeps each piece as a string with no number conversion, so
            // "1,2" gives the strings "1" and "2". The pieces are appended to any existing items.
            TokenString tokenstring = new TokenString(txt,false,false);
            tokenstring.CaseSensitive = true;
            tokenstring.Split(",");

            foreach (string str0 in tokenstring.Items)
            {
                var str = new MemoryObjectMorph(str0);
                _items.Add(str);
            }
        }

        //////////////////////////////
        //
        public List<MemoryObjectMorph>
        Items
        {
            get => _items;
        }

        //////////////////////////////
        //
        public void
        Concat(int nArgs,SilSymbol res,SilSymbol sym)
        {
            // New element objects are built for this array's items, so the result is a separate
            // array and this one is not changed.
            var items = new List<MemoryObjectMorph>(_items.Select(item => new MemoryObjectMorph(item)));
            while (nArgs > 0)
            {
                SilSymbol arg = _getArgument(nArgs--);
                // An argument that holds an array is flattened one level and anything else is
                // appended as one element; for example [1].concat([2,3],4) gives [1,2,3,4].
                var other = arg.ValueObject == null ? null : arg.ValueObject.GetObject() as SilBuiltInArrayObject;
                if (other != null)
                    items.AddRange(other._items.Select(item => new MemoryObjectMorph(item)));
                else
                    items.Add(_copyOf(arg));
            }
            _result(res, _newArray(items));
        }

        // the argument's value, or undefined
        private MemoryObjectMorph
        _copyOf(SilSymbol arg)
        {
            var mom = new MemoryObjectMorph();
            if (arg.ValueObject == null)
                mom.SetUndefined();
            else
                mom.Value(arg.ValueObject);
            return mom;
        }

        /// <summary>
        /// A null res means the caller drops the result, but any change to _items has already been
        /// made.
        /// </summary>
        private void
        _result(SilSymbol res, MemoryObjectMorph value)
        {
            if (res != null)
                res.ValueObject = value;
        }

        private MemoryObjectMorph
        _newArray(IEnumerable<MemoryObjectMorph> items)
        {
            // The new array takes the runtime's SymbolCount as its id. The items are added as
            // given, so callers that need separate element objects must build them first.
            var array = new SilBuiltInArrayObject(_runtime.SymbolCount, _runtime);
            array._items.AddRange(items);
            return new MemoryObjectMorph(array);
        }

        // a start or end index; negative counts from the end, as in JavaScript
        private int
        _position(int nArgs, int def)
        {
            // An argument index of zero or less means the argument is absent. For example, with 5
            // items, -2 becomes 3, -9 becomes -4 and is raised to 0, and 8 is lowered to 5.
            if (nArgs <= 0)
                return def;
            int pos = _getIntArgument(nArgs);
            if (pos < 0)
                pos += _items.Count;
            return Math.Max(0, Math.Min(pos, _items.Count));
        }

        //////////////////////////////
        //
        public void
        IndexOf(int nArgs,SilSymbol res,SilSymbol sym)
        {
            SilSymbol symValue = _getArgument(nArgs--);
            int index = -1;
            // A null search value matches nothing, and the result is -1.
            if (symValue.ValueObject != null)
            {
                int start = 0;
                if (nArgs > 0)
                {
                    start = _getIntArgument(nArgs--);
                    // A negative start is raised to 0 and does not count from the end as _position
                    // would; a start at or past Count finds nothing.
                    if (start < 0) { start = 0; }
                }
                for (var i = start;i < _items.Count;i++)
                {
                    var obj = _items[i];
                    if (obj.IsEqual(symValue.ValueObject))
                    {
                        index = i;
                        break;
                    }
                }
            }
            
            // res is used directly here, unlike _result, so it must not be null; an existing value
            // object is overwritten in place.
            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(index, SpecialLanguageValues.specialValueInvalid);
            }
            else
            {
                res.ValueObject.Value(index, SpecialLanguageValues.specialValueInvalid);
            }
        }

        //////////////////////////////
        //
        public void
        Join(int nArgs,SilSymbol res,SilSymbol rym)
        {
            // The separator defaults to ","; each element is rendered with GetString(true).
            string separator = nArgs > 0 ? _getStringArgument(nArgs) : ",";
            _result(res, new MemoryObjectMorph(string.Join(separator, _items.Select(item => item.GetString(true)))));
        }

        public override string GetString()
        {
            // Gives the same text as Join with the default separator.
            return string.Join(",", _items.Select(item => item.GetString(true)));
        }

        //////////////////////////////
        //
        public void
        LastIndexOf(int nArgs,SilSymbol res,SilSymbol sym)
        {
            SilSymbol symValue = _getArgument(nArgs--);
            // A given fromIndex goes through _position, so negative values count from the end;
            // with no fromIndex the search starts at the last element.
            int from = nArgs > 0 ? _position(nArgs, 0) : _items.Count - 1;
            int index = -1;
            // Math.Min is needed because _position can return Count. For example, with 4 items,
            // from -1 gives 3 and from 10 gives 4, which is lowered to 3. On an empty array, or
            // with a null search value, the loop does not run and the result is -1.
            for (var i = Math.Min(from, _items.Count - 1); i >= 0 && symValue.ValueObject != null; i--)
            {
                if (_items[i].IsEqual(symValue.ValueObject))
                {
                    index = i;
                    break;
                }
            }
            _result(res, new MemoryObjectMorph(index, SpecialLanguageValues.specialValueInvalid));
        }

        //////////////////////////////
        //
        public void
        Length(int nArgs,SilSymbol res,SilSymbol sym)
        {
            int count = _items.Count;
            // res must not be null; an existing value object is updated in place.
            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(count, SpecialLanguageValues.specialValueInvalid);
            }
            else
            {
                res.ValueObject.Value(count, SpecialLanguageValues.specialValueInvalid);
            }           
        }

        //////////////////////////////
        //
        public void
        Pop(int nArgs,SilSymbol res,SilSymbol sym)
        {
            int count = _items.Count;
            // When the array is empty, res is left holding its previous value instead of being set
            // to undefined.
            if (count == 0) { return; }             //no elements to pop;
            var last = _items[count - 1];
            _items.RemoveAt(count - 1);
            // The removed element object itself goes to res.
            _result(res, last);
        }

        //////////////////////////////
        //
        public void
        Push(int nArgs,SilSymbol res,SilSymbol sym)
        {
            while (nArgs > 0)
            {
                // Arguments are appended in call order; the result is the new length.
                _items.Add(_copyOf(_getArgument(nArgs--)));
            }
            _result(res, new MemoryObjectMorph(_items.Count, SpecialLanguageValues.specialValueInvalid));
        }

        //////////////////////////////
        //
        public void
        Reverse(int nArgs,SilSymbol res,SilSymbol sym)
        {
            _items.Reverse();
            // The result wraps this same array object, not a copy.
            _result(res, new MemoryObjectMorph(this));
        }

        //////////////////////////////
        //
        public void
        Shift(int nArgs,SilSymbol res,SilSymbol sym)
        {
            // As with Pop, an empty array leaves res untouched.
            if (_items.Count == 0) { return; }      //no elements to shift
            var first = _items[0];
            _items.RemoveAt(0);
            _result(res, first);
        }

        //////////////////////////////
        //
        public void
        Slice(int nArgs,SilSymbol res,SilSymbol sym)
        {
            // start comes from the first argument and end from the second; with one argument,
            // _position(0, ...) gives Count. For example, [a,b,c,d].slice(1,-1) gives start 1 and
            // end 3, so the result is [b,c]; an end at or before start gives an empty array.
            int start = _position(nArgs, 0);
            int end = _position(nArgs - 1, _items.Count);
            _result(res, _newArray(_items.Skip(start).Take(Math.Max(0, end - start)).Select(item => new MemoryObjectMorph(item))));
        }

        //////////////////////////////
        //
        public void
        Sort(int nArgs,SilSymbol res,SilSymbol sym)
        {
            // Sorts by string form with ordinal comparison, so 10 comes before 9 and uppercase
            // comes before lowercase. OrderBy keeps equal items in their original order.
            var sorted = _items.OrderBy(item => item.GetString(true), StringComparer.Ordinal).ToList();
            _items.Clear();
            // The same list is refilled, so anyone holding Items sees the sorted order.
            _items.AddRange(sorted);
            _result(res, new MemoryObjectMorph(this));
        }

        //////////////////////////////
        //
        public void
        Splice(int nArgs,SilSymbol res,SilSymbol sym)
        {
            // With no arguments, start is 0 and count covers every element, so the whole array is
            // removed.
            int start = _position(nArgs--, 0);
            // deleteCount is clamped to the range 0 to Count - start. For example, with 5 items,
            // splice(1,2,x) removes the items at 1 and 2 and inserts x at 1.
            int count = nArgs > 0 ? Math.Max(0, Math.Min(_getIntArgument(nArgs--), _items.Count - start)) : _items.Count - start;
            // The removed range is captured before RemoveRange so that it can be returned.
            var removed = _items.GetRange(start, count);
            _items.RemoveRange(start, count);
            var inserted = new List<MemoryObjectMorph>();
            while (nArgs > 0)
            {
                inserted.Add(_copyOf(_getArgument(nArgs--)));
            }
            // Inserting the collected list in one step keeps the arguments in call order.
            _items.InsertRange(start, inserted);
            _result(res, _newArray(removed));
        }

        //////////////////////////////
        //
        public void
        ToString(int nArgs,SilSymbol res,SilSymbol sym)
        {
            // Always joins with ","; the arguments are ignored.
            Join(0, res, sym);
        }

        //////////////////////////////
        //
        public void
        Unshift(int nArgs,SilSymbol res,SilSymbol sym)
        {
            var inserted = new List<MemoryObjectMorph>();
            while (nArgs > 0)
            {
                inserted.Add(_copyOf(_getArgument(nArgs--)));
            }
            // For example, unshift(a,b) on [c] gives [a,b,c], and the result is the new length 3.
            _items.InsertRange(0, inserted);
            _result(res, new MemoryObjectMorph(_items.Count, SpecialLanguageValues.specialValueInvalid));
        }

        //////////////////////////////
        //
        public void
        ValueOf(int nArgs,SilSymbol res,SilSymbol sym)
        {
            _result(res, new MemoryObjectMorph(this));
        }

        //////////////////////////////
        //
        public void
        Set(int nArgs,SilSymbol res,SilSymbol sym)
        {
            // Only the first argument is used; it is appended as a new element, or as a default
            // MemoryObjectMorph when it has no value.
            SilSymbol symValue = _getArgument(nArgs--);
            MemoryObjectMorph mom = null;
            if (symValue.ValueObject == null)
            {
                mom = new MemoryObjectMorph();
            }
            else
            {
                mom = new MemoryObjectMorph(symValue.ValueObject);
            }
            _items.Add(mom);
        }

        //////////////////////////////
        //
        public void
        SetAt(int inx, MemoryObjectMorph value)
        {
            int count = _items.Count;
            // The list grows with default elements up to inx, so setting index 5 on 2 items adds
            // positions 2 through 5. inx must not be negative.
            for (var i = count;i <= inx;i++)
            {
                _items.Add(new MemoryObjectMorph());
            }
            var mom = _items[inx];
            // A null slot gets a new object; an existing element is updated in place, so anyone
            // holding that element object sees the change.
            if (mom == null)
            {
                mom = new MemoryObjectMorph(value);
                _items[inx] = mom;
            }
            else
            {
                mom.Value(value);
            }       
        }

        //////////////////////////////
        //
        public MemoryObjectMorph
        GetAt(int inx)
        {
            // An out-of-range index returns null instead of throwing.
            if ((inx < 0) || (inx >= _items.Count))
            {
                return null;
            }

            var value = _items[inx];
            return(value);
        }

        //////////////////////////////
        //
        public void
        ResetIndex()
        {
            // Must be called before a run of NextIndex calls.
            _loopIndex = 0;
            _justReset = true;
        }

        //////////////////////////////
        //
        public bool 
        NextIndex(SilSymbol symInx)
        {
            MemoryObjectMorph mom = null;
            // Undefined elements are skipped, starting at _loopIndex.
            while ((_loopIndex >= 0)&&(_loopIndex < _items.Count))
            {
                mom = _items[_loopIndex];
                if (mom.MorphType != SymbolDataType.sym_dattyp_undef)
                {
                    break;
                }
                _loopIndex++;
            }

            // False when no element was examined, or when the last one examined was undefined at
            // the end of the list. For example, [a, undefined, b] yields 0, then 2, then false.
            if ((mom == null) || (mom.MorphType == SymbolDataType.sym_dattyp_undef))
            {
                return(false);                          // loop terminates
            }

            if (symInx.ValueObject == null)
            {
                symInx.ValueObject = new MemoryObjectMorph(_loopIndex,SpecialLanguageValues.specialValueInvalid);
            }
            else
            {
                symInx.ValueObject.Value(_loopIndex,SpecialLanguageValues.specialValueInvalid);
            }
            // Moves past the yielded element so the next call continues after it.
            _loopIndex++;
            _justReset = false;
            return(true);                               //loop continues        
        }
    }
}

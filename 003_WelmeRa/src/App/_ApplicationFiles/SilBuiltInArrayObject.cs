using System;
using System.Collections.Generic;
using GenericUtilities;

namespace WelmeRa
{
    public class SilBuiltInArrayObject : SilBuiltInBase
    {
        protected int _loopIndex; //reset with ResetIndex
        protected bool _justReset;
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
            }
            return(true);
        }

        //////////////////////////////
        //
        public override void
        SetObjectValue(int nArgs,SilSymbol res,SilSymbol sym)
        {
            if (nArgs == 0) { return; }                     // nothing to post

            SilToken token = _getTokenArgument(nArgs--);    // first arg is at end of stack
            string text = token.Token.sym.Name;

            if (text.StartsWith("["))
            {                                               // it's a JSON document
                JSONParser parser = new JSONParser();
                JSONObject obj = parser.LoadJSON(text);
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

                foreach (JSONObjectProperty prop in obj.Properties[0].Values)
                {                                           // we only care about the first level collection for now
                    switch (prop.Type)
                    {
                        case JSONObjectBase.ValueType.textValue:
                            var str = new MemoryObjectMorph((string)prop.Value);
                            _items.Add(str);
                            break;

                        case JSONObjectBase.ValueType.numericValue:
                            var mom = new MemoryObjectMorph((double)prop.Value, SpecialLanguageValues.specialValueInvalid);
                            _items.Add(mom);
                            break;
                    }
                }
            }
            else
            {                                       // it's comma delimited
                var str = new MemoryObjectMorph(text);
                _items.Add(str);
                while (nArgs > 0)
                {
                    token = _getTokenArgument(nArgs--);
                    text = token.Token.sym.Name;
                    str = new MemoryObjectMorph(text);
                    _items.Add(str);
                }
            }
        }

        //////////////////////////////
        //
        public void
        SetObjectValue(string txt)
        {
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
        }

        //////////////////////////////
        //
        public void
        IndexOf(int nArgs,SilSymbol res,SilSymbol sym)
        {
            SilSymbol symValue = _getArgument(nArgs--);
            int index = -1;
            if (symValue.ValueObject != null)
            {
                int start = 0;
                if (nArgs > 0)
                {
                    start = _getIntArgument(nArgs--);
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
        }

        //////////////////////////////
        //
        public void
        LastIndexOf(int nArgs,SilSymbol res,SilSymbol sym)
        {
        }

        //////////////////////////////
        //
        public void
        Length(int nArgs,SilSymbol res,SilSymbol sym)
        {
            int count = _items.Count;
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
            if (count == 0) { return; }             //no elements to pop;
            var last = _items[count - 1];
            _items.RemoveAt(count - 1);
        }

        //////////////////////////////
        //
        public void
        Push(int nArgs,SilSymbol res,SilSymbol sym)
        {
            while (nArgs > 0)
            {
                string value = _getStringArgument(nArgs--);
                var str = new MemoryObjectMorph(value);
                _items.Add(str);
            }
        }

        //////////////////////////////
        //
        public void
        Reverse(int nArgs,SilSymbol res,SilSymbol sym)
        {
        }

        //////////////////////////////
        //
        public void
        Shift(int nArgs,SilSymbol res,SilSymbol sym)
        {
        }

        //////////////////////////////
        //
        public void
        Slice(int nArgs,SilSymbol res,SilSymbol sym)
        {
        }

        //////////////////////////////
        //
        public void
        Sort(int nArgs,SilSymbol res,SilSymbol sym)
        {
        }

        //////////////////////////////
        //
        public void
        Splice(int nArgs,SilSymbol res,SilSymbol sym)
        {
        }

        //////////////////////////////
        //
        public void
        ToString(int nArgs,SilSymbol res,SilSymbol sym)
        {
        }

        //////////////////////////////
        //
        public void
        Unshift(int nArgs,SilSymbol res,SilSymbol sym)
        {
        }

        //////////////////////////////
        //
        public void
        ValueOf(int nArgs,SilSymbol res,SilSymbol sym)
        {
        }

        //////////////////////////////
        //
        public void
        Set(int nArgs,SilSymbol res,SilSymbol sym)
        {
            SilSymbol symValue = _getArgument(nArgs--);
            MemoryObjectMorph mom = null;
            if (sym.ValueObject == null)
            {
                mom = new MemoryObjectMorph();
            }
            else
            {
                mom = new MemoryObjectMorph(sym.ValueObject);
            }
            _items.Add(mom);
        }

        //////////////////////////////
        //
        public void
        SetAt(int inx, MemoryObjectMorph value)
        {
            int count = _items.Count;
            for (var i = count;i <= inx;i++)
            {
                _items.Add(new MemoryObjectMorph());
            }
            var mom = _items[inx];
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
            _loopIndex = 0;
            _justReset = true;
        }

        //////////////////////////////
        //
        public bool 
        NextIndex(SilSymbol symInx)
        {
            MemoryObjectMorph mom = null;
            while ((_loopIndex >= 0)&&(_loopIndex < _items.Count))
            {
                mom = _items[_loopIndex];
                if (mom.MorphType != SymbolDataType.sym_dattyp_undef)
                {
                    break;
                }
                _loopIndex++;
            }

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
            _loopIndex++;
            _justReset = false;
            return(true);                               //loop continues        
        }
    }
}

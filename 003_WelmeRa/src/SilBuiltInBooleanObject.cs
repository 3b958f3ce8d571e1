/*
 * Wraps a boolean value for the script language. SetObjectValue turns its first argument into true
 * or false by the value's type: non-empty strings, non-zero non-NaN numbers, and dates, objects
 * and XML nodes count as true. Execute answers only booleanValueOf, and GetString renders "true"
 * or "false".
 */
using System;

namespace WelmeRa
{
    class SilBuiltInBooleanObject : SilBuiltInBase
    {
        /// <summary>
        /// False until SetObjectValue assigns it.
        /// </summary>
        bool _value;

        //////////////////////////////
        //
        public SilBuiltInBooleanObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_boolean_object;
            var value = _runtime.RandomNumbers.Next();
            _registeredKey = String.Format("boolean_object_{0}", value); 
        }

        //////////////////////////////
        //
        public override void
        SetObjectValue(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            // Only the first argument is read; with no arguments the value counts as undefined and
            // becomes false.
            MemoryObjectMorph arg = nArgs > 0 ? _getArgument(nArgs).ValueObject : null;
            switch (arg == null ? SymbolDataType.sym_dattyp_undef : arg.MorphType)
            {
                case SymbolDataType.sym_dattyp_str:
                    // Any non-empty string is true, even "false".
                    _value = arg.GetString(false).Length > 0;
                    break;
                case SymbolDataType.sym_dattyp_boolean:
                    _value = arg.GetBoolean();
                    break;
                case SymbolDataType.sym_dattyp_con:
                case SymbolDataType.sym_dattyp_dec:
                case SymbolDataType.sym_dattyp_int:
                case SymbolDataType.sym_dattyp_long:
                case SymbolDataType.sym_dattyp_double:
                case SymbolDataType.sym_dattyp_bigint:
                case SymbolDataType.sym_dattyp_byte:
                    // Zero and NaN are false.
                    _value = !arg.IsNaN() && arg.GetDouble() != 0;
                    break;
                case SymbolDataType.sym_dattyp_date:
                case SymbolDataType.sym_dattyp_object:
                case SymbolDataType.sym_dattyp_userObject:
                case SymbolDataType.sym_dattyp_xmlnode:
                case SymbolDataType.sym_dattyp_xmlnodelist:
                    _value = true;
                    break;
                default:    // undefined
                    _value = false;
                    break;
            }
        }

        //////////////////////////////
        //
        public override bool
        Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            // Other function types are ignored and still return true.
            if (funcType == BuiltInFunctionType.booleanValueOf)
                ValueOf(nArgs, pRes, pSym);
            return (true);
        }

        //////////////////////////////
        //
        private void
        ValueOf(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            // pRes must not be null; its value object is replaced, not updated.
            pRes.ValueObject = new MemoryObjectMorph(_value);
        }

        public override string GetString()
        {
            return _value ? "true" : "false";
        }
    }
}

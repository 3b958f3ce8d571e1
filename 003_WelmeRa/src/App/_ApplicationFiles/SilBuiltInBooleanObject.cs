using System;

namespace WelmeRa
{
    class SilBuiltInBooleanObject : SilBuiltInBase
    {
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
            _value = nArgs > 0 && _getBooleanArgument(nArgs);
        }

        //////////////////////////////
        //
        public override bool
        Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            if (funcType == BuiltInFunctionType.booleanValueOf)
                ValueOf(nArgs, pRes, pSym);
            return (true);
        }

        //////////////////////////////
        //
        private void
        ValueOf(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            pRes.ValueObject = new MemoryObjectMorph(_value);
        }

        public override string GetString()
        {
            return _value ? "true" : "false";
        }
    }
}

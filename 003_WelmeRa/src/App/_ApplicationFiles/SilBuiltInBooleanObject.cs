using System;

namespace WelmeRa
{
    class SilBuiltInBooleanObject : SilBuiltInBase
    {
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
        private void
        SetObjectValue(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
        }

        //////////////////////////////
        //
        private bool
        Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            return (true);
        }

        //////////////////////////////
        //
        private void
        ValueOf(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
        }
    }
}

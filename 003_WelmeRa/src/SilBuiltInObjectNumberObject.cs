namespace WelmeRa
{
    using System;

    /// <summary>
    /// Methods within the number object.
    /// </summary>
    public class SilBuiltInNumberObject : SilBuiltInBase
    {
        /// <summary>
        /// Holds the value written by SetObjectValue and read by GetString; it starts at 0.
        /// </summary>
        MemoryObjectMorph _object = new MemoryObjectMorph(0d, SpecialLanguageValues.specialValueInvalid);

        /// <summary>
        /// This constructor registers the number object.
        /// </summary>
        /// <param name="id">The object identifier.</param>
        /// <param name="runtime">A reference to the SIL runtime engine instance.</param>
        public SilBuiltInNumberObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_number_object;
            int nRandom = _runtime.RandomNumbers.Next();
            _registeredKey = string.Format("number_object_{0}", nRandom);
        }

        /// <summary>
        /// Executes methods within the number object.
        /// </summary>
        /// <param name="funcType">The method to be called.</param>
        /// <param name="nArgs">The number of passed arguments.</param>
        /// <param name="res">The return results.</param>
        /// <param name="sym">This symbol.</param>
        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol res, SilSymbol sym)
        {
            switch (funcType)
            {
                case BuiltInFunctionType.isNaNFunction:
                    IsNANFunction(nArgs, res);
                    break;

                case BuiltInFunctionType.numericIsNaN:
                    NumberIsNAN(nArgs, res);
                    break;

                case BuiltInFunctionType.numberFunction:
                    Number(nArgs, res);
                    break;
            }
            return true;
        }

        /// <summary>
        /// This method sets the numbers object value.
        /// </summary>
        /// <param name="nArgs">The number of arguments.</param>
        /// <param name="pRes">The return results.</param>
        /// <param name="pSym">This symbol.</param>
        public override void SetObjectValue(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            SilSymbol arg;
            string sValue;
            double dValue, d;
            switch (nArgs)
            {
                case 0: /* empty parameter. */
                    _object.Value(0d, SpecialLanguageValues.specialValueInvalid);
                    return;

                case 1:
                    arg = _getArgument(nArgs--);
                    if (arg.ValueObject != null)
                    {
                        switch (arg.ValueObject.MorphType)
                        {
                            case SymbolDataType.sym_dattyp_str:
                                sValue = arg.ValueObject.GetString(true);
                                dValue = 0;
                                // Parsing uses the current culture. Text that does not parse
                                // becomes 0, so "abc" gives 0.
                                if (!double.TryParse(sValue, out dValue))
                                {
                                    dValue = 0;
                                }
                                _object.Value(dValue, SpecialLanguageValues.specialValueInvalid);
                                return;

                            case SymbolDataType.sym_dattyp_con:
                            case SymbolDataType.sym_dattyp_double:
                                d = arg.ValueObject.GetDouble();
                                _object.Value(d, SpecialLanguageValues.specialValueInvalid);
                                return;
                        }
                        // Value types other than string, con and double leave _object unchanged.
                        return;
                    }
                    // An argument without a value resets the value to 0.
                    _object.Value(0d, SpecialLanguageValues.specialValueInvalid);
                    return;

                default:
                    // Two or more arguments also reset the value to 0.
                    _object.Value(0d, SpecialLanguageValues.specialValueInvalid);
                    return;
            }
        }

        /// <summary>
        /// Return the property.
        /// </summary>
        /// <returns>The property.</returns>
        public override string GetString()
        {
            return _object.GetString(true);
        }

        /// <summary>
        /// Executes the numeric isNaN method.
        /// </summary>
        /// <param name="nArgs">The number of arguments.</param>
        /// <param name="res">The results.</param>
        public void IsNANFunction(int nArgs, SilSymbol res)
        {
            // The result is whatever flag _getDoubleArgument reports through its ref parameter;
            // with no argument it stays false.
            bool bRes = false;
            if (nArgs > 0)
            {
                _getDoubleArgument(nArgs--, ref bRes, null);
            }
            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(bRes);
                return;
            }
            res.ValueObject.Value(bRes);
        }

        /// <summary>
        /// Executes the number isNaN method.
        /// </summary>
        /// <param name="nArgs">The number of arguments.</param>
        /// <param name="res">The results.</param>
        public void NumberIsNAN(int nArgs, SilSymbol res)
        {
            bool bValue = false;
            if (nArgs > 0)
            {
                SilSymbol sym = _getArgument(nArgs--);
                // Only a value that reports IsNaN counts; an argument without a value gives false.
                if (sym.ValueObject != null && sym.ValueObject.IsNaN())
                {
                    bValue = true;
                }
            }
            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(bValue);
                return;
            }
            res.ValueObject.Value(bValue);
        }

        /// <summary>
        /// Executes the number method.
        /// </summary>
        /// <param name="nArgs">The number of arguments.</param>
        /// <param name="res">The results.</param>
        public void Number(int nArgs, SilSymbol res)
        {
            double d = 0;
            bool bWasNumber = false;
            bool wasDate = false;

            // With no argument d stays 0 and the flag stays false, so the result is 0 with
            // specialValueInvalid.
            if (nArgs > 0)
            {
                SilSymbol arg = _getArgument(nArgs);
                if (arg.ValueObject != null && arg.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                {
                    // Any object-typed value must wrap a SilBuiltInBase, or this cast throws
                    // InvalidCastException.
                    SilBuiltInBase b = (SilBuiltInBase)arg.ValueObject.GetObject();
                    // An exact type match, so a subclass of SilBuiltInDateObject takes the general
                    // path below.
                    if (b.GetType() == typeof(SilBuiltInDateObject))
                    {
                        d = ((SilBuiltInDateObject)b).GetDouble();
                        wasDate = true;
                    }
                }
                // A date never reaches _getDoubleArgument, so bWasNumber stays false and the
                // date's number is stored with specialValueInvalid.
                if (!wasDate)
                {
                    d = _getDoubleArgument(nArgs--, ref bWasNumber, null);
                }
            }

            SpecialLanguageValues special = SpecialLanguageValues.specialValueInvalid;
            // The ref flag from _getDoubleArgument alone decides whether the value is stored with
            // specialValueNaN.
            if (bWasNumber)
            {
                special = SpecialLanguageValues.specialValueNaN;
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(d, special);
                return;
            }

            res.ValueObject.Value(d, special);
        }
    }
}

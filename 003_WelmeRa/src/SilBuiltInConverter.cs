/*
 * Implements parseInt and parseFloat for the script language. Each method reads a string argument
 * and produces a double. On failure the result is 0 marked specialValueNaN; otherwise the marker
 * is specialValueInvalid. The result is written into pRes's existing value object, or into a new
 * one when none exists.
 */
using System;
using System.Globalization;

namespace WelmeRa
{
	public class SilBuiltInConverter : SilBuiltInBase
    {
        //////////////////////////////
        //
        public SilBuiltInConverter(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_converter_object;
            var value = _runtime.RandomNumbers.Next();
            _registeredKey = String.Format("converter_object_{0}", value); 
        }

        //////////////////////////////
        //
        public override bool
        Execute(BuiltInFunctionType funcType, int nArgs,SilSymbol res,SilSymbol sym)
        {
            switch (funcType)
            {
                case BuiltInFunctionType.parseInt:
                    this.ParseInt(nArgs,res);
                    break;

                case BuiltInFunctionType.parseFloat:
                    this.ParseFloat(nArgs,res);
                    break;
            }
            return(true);
        }

        //////////////////////////////
        //
        private void
        ParseInt(int nArgs, SilSymbol pRes)
        {
            // The first argument is the text; the post-decrement leaves nArgs pointing at an
            // optional radix.
            string value = this._getStringArgument(nArgs--);
            SpecialLanguageValues specValue = SpecialLanguageValues.specialValueInvalid;
            double dValue = 0.00;

            //get Radix
            int radix = 10;
            // An explicit radix outside 2 to 36 throws, where bad text gives NaN instead.
            if (nArgs > 0)
            {
                radix = _getIntArgument(nArgs--);
                if ((radix < 2)||(radix > 36))
                {
                    throw new ApplicationException("Invalid radix specified for parseInt conversion");
                }
            }
            else
            {
                // A "0x" prefix selects base 16 only when no radix is given; an uppercase "0X" is
                // not matched.
                if (value.StartsWith("0x"))
                {
                    radix = 16;
                    value = value.Substring(2);
                }
            }

            if (radix == 10)
            {
                // In base 10 the text is cut at the first ".", so "12.7" becomes 12. Any other
                // stray character makes the whole parse fail and gives NaN.
                int end = value.IndexOf(".");
                if (end != -1)
                {
                    value = value.Substring(0, end);
                }
                if (!(Double.TryParse(value, out dValue)))
                {
                    dValue = 0.00;
                    specValue = SpecialLanguageValues.specialValueNaN;
                }
            }
            else
            {
                try
                {
                    // Bases 2, 8 and 16 go through Convert.ToInt64.
                    if ((radix == 2)||(radix == 8)||(radix == 16))
                    {
                        dValue = System.Convert.ToInt64(value, radix);
                    }
                    else
                    {                               // the bases Convert does not take: digit by digit
                        if (value.Length == 0)
                        {
                            // Empty text goes to the NaN path.
                            throw new FormatException();
                        }
                        foreach (char c in value.ToLowerInvariant())
                        {
                            // Each character's position in this digit string is its value. For
                            // example, in base 36, "1z" gives 1*36 + 35 = 71. A sign or an
                            // out-of-range digit gives NaN.
                            int digit = "0123456789abcdefghijklmnopqrstuvwxyz".IndexOf(c);
                            if ((digit < 0)||(digit >= radix))
                            {
                                throw new FormatException();
                            }
                            dValue = dValue * radix + digit;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, including a format error or overflow from Convert, ends as
                    // NaN.
                    dValue = 0.00;
                    specValue = SpecialLanguageValues.specialValueNaN;
                }
            }

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(dValue, specValue);
            }
            else
            {
                pRes.ValueObject.Value(dValue,specValue);
            }
        }     

        //////////////////////////////
        //
        private void
        ParseFloat(int nArgs, SilSymbol pRes)
        {
            string value = this._getStringArgument(nArgs--);
            SpecialLanguageValues specValue = SpecialLanguageValues.specialValueInvalid;
            double dValue = 0.00;

            // Uses the invariant culture, so "1,234.5" gives 1234.5. The whole string must parse,
            // so "3.5abc" gives NaN.
            if (!(Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dValue)))
            {
                dValue = 0.00;
                specValue = SpecialLanguageValues.specialValueNaN;
            }

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(dValue, specValue);
            }
            else
            {
                pRes.ValueObject.Value(dValue, specValue);
            }
        }     
    }
}

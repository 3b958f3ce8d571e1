/*
 * Provides the script-level math object for the SIL runtime. Execute maps each built-in function
 * identifier to a private method. That method reads its numeric arguments, computes with
 * System.Math or the runtime's random generator, and writes a double into the result symbol.
 * Arguments are fetched by index counting down from nArgs, so the first value read is the one at
 * position nArgs. Each computing method stores its result the same way: it creates a
 * MemoryObjectMorph when the result symbol has none, otherwise it overwrites the existing one in
 * place. The constant members ignore their arguments, except LN2 and LN10, which accept an
 * optional operand.
 */
namespace WelmeRa
{
    using GenericUtilities;
    using System;

    /// <summary>
    /// This class implements processing for the math object.
    /// </summary>
    public class SilBuiltInMathObject : SilBuiltInBase
    {
        /// <summary>
        /// This constructor registers the math object.
        /// </summary>
        /// <param name="id">The object identifier.</param>
        /// <param name="runtime">A reference to the SIL runtime engine instance.</param>
        public SilBuiltInMathObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            // The registration key is "math_object_" followed by a number from
            // HouseKeeping.RandomNumber, so it is not a fixed string shared by every instance;
            // SetLock runs only after the type and key are assigned.
            _objectType = TokenType.type_math_object;
            int rand = HouseKeeping.RandomNumber();
            _registeredKey = string.Format("math_object_{0}", rand);
            SetLock();
        }

        /// <summary>
        /// This method executes functions within the math  object. The method called is based on the
        /// numeric identifier of the built-in function.
        /// </summary>
        /// <param name="funcType">The built-in functions numeric identifier.</param>
        /// <param name="nArgs">The number of arguments.</param>
        /// <param name="pRes">The results symbol.</param>
        /// <param name="pSym">This object.</param>
        /// <returns>true if processing completes successfully.</returns>
        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            // An identifier with no case here writes nothing to pRes, yet the method still returns
            // true, so callers cannot detect an unhandled function from the return value.
            switch (funcType)
            {
                case BuiltInFunctionType.mathAbs:
                    Abs(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathAcos:
                    Acos(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathAsin:
                    Asin(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathAtan:
                    Atan(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathAtan2:
                    Atan2(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathCeil:
                    Ceil(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathCos:
                    Cos(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathExp:
                    Exp(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathFloor:
                    Floor(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathLog:
                    Log(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathMax:
                    Max(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathMin:
                    Min(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathPow:
                    Pow(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathRandom:
                    Random(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathSin:
                    Sin(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathSqrt:
                    Sqrt(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathTan:
                    Tan(nArgs, pRes);
                    break;

                // From here on the cases are constants; only LN2 and LN10 read an argument.
                case BuiltInFunctionType.mathE:
                    E(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathLN2:
                    LN2(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathLN10:
                    LN10(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathLOG2E:
                    LOG2E(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathLOG10E:
                    LOG10E(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathPI:
                    PI(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathSQRT1_2:
                    SQRT1_2(nArgs, pRes);
                    break;

                case BuiltInFunctionType.mathSQRT2:
                    SQRT2(nArgs, pRes);
                    break;
            }
            return true;
        }

        private void Abs(int nArgs, SilSymbol pRes)
        {
            // Only the argument at index nArgs is read; Math.Abs turns -3.5 into 3.5.
            double d = _getDoubleArgument(nArgs--, null);
            d = Math.Abs(d);

            // The result symbol's existing value object is reused when present, and only a symbol
            // with no value object gets a fresh MemoryObjectMorph; the methods below repeat this
            // step or delegate it to _setConstant.
            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Acos(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // Math.Acos returns radians in [0, π]; an input outside [-1, 1] such as 2 yields NaN
            // rather than an error.
            d = Math.Acos(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Asin(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // Math.Asin returns radians in [-π/2, π/2] and, like Acos, yields NaN for inputs
            // outside [-1, 1].
            d = Math.Asin(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Atan(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // The result lies in (-π/2, π/2), so the quadrant of a point is lost; Atan2 below
            // keeps it.
            d = Math.Atan(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Atan2(int nArgs, SilSymbol pRes)
        {
            double d, d1;
            d = _getDoubleArgument(nArgs--, null);
            d1 = _getDoubleArgument(nArgs--, null);
            // Math.Atan2 takes (y, x), so the argument at index nArgs is y and the one at nArgs-1
            // is x; y = 1, x = -1 gives 3π/4 ≈ 2.356, whereas Atan(-1) gives -π/4.
            double d2 = Math.Atan2(d, d1);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d2, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d2, SpecialLanguageValues.specialValueInvalid);
        }

        private void Ceil(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // Ceiling rounds toward positive infinity: 1.2 becomes 2 and -1.5 becomes -1.
            d = Math.Ceiling(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Cos(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // The input is in radians, so Cos(π) gives -1.
            d = Math.Cos(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Exp(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // Large inputs overflow to positive infinity, for example Exp(710).
            d = Math.Exp(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d,SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Floor(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // Floor rounds toward negative infinity: 1.8 becomes 1 and -1.5 becomes -2.
            d = Math.Floor(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Log(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // Natural logarithm: Log(0) gives negative infinity and any negative input gives NaN.
            d = Math.Log(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Max(int nArgs, SilSymbol pRes)
        {
            // The running maximum is seeded with the argument at index nArgs, then each lower
            // index is folded in until nArgs reaches 0; with three arguments read as 4, 9, 2 the
            // result is 9. Math.Max propagates NaN, so a single NaN argument makes the result NaN.
            double d2 = _getDoubleArgument(nArgs--, null);
            while (nArgs > 0)
            {
                d2 = Math.Max(d2, _getDoubleArgument(nArgs--, null));
            }

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d2, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d2, SpecialLanguageValues.specialValueInvalid);
        }

        private void Min(int nArgs, SilSymbol pRes)
        {
            // Same countdown fold as Max; values read as 4, 9, 2 give 2, and a NaN argument makes
            // the result NaN.
            double d2 = _getDoubleArgument(nArgs--, null);
            while (nArgs > 0)
            {
                d2 = Math.Min(d2, _getDoubleArgument(nArgs--, null));
            }

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d2, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d2, SpecialLanguageValues.specialValueInvalid);
        }

        private void Pow(int nArgs, SilSymbol pRes)
        {
            double d;
            double nNum;

            // The base is the argument at index nArgs and the exponent the one at nArgs-1; base 2
            // and exponent 10 give 1024, while a negative base with a fractional exponent gives
            // NaN.
            d = _getDoubleArgument(nArgs--, null);
            nNum = _getDoubleArgument(nArgs--, null);

            double d2 = Math.Pow(d, nNum);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d2, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d2, SpecialLanguageValues.specialValueInvalid);
        }

        private void Random(int nArgs, SilSymbol pRes)
        {
            // Arguments are ignored; NextDouble returns a value in [0, 1) from the runtime's
            // shared generator, so every math object draws from the same sequence.
            double nNum = _runtime.RandomNumbers.NextDouble();

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(nNum, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value((double)nNum, SpecialLanguageValues.specialValueInvalid);
        }

        private void Sin(int nArgs, SilSymbol pRes)
        {
            // The input is in radians, so Sin(π/2) gives 1.
            double d = _getDoubleArgument(nArgs--, null);
            d = Math.Sin(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Sqrt(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // Sqrt(9) gives 3, and a negative input gives NaN.
            d = Math.Sqrt(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void Tan(int nArgs, SilSymbol pRes)
        {
            double d = _getDoubleArgument(nArgs--, null);
            // Near π/2 the result is a very large finite magnitude rather than infinity, because
            // π/2 has no exact double representation.
            d = Math.Tan(d);

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void E(int nArgs, SilSymbol pRes)
        {
            // Exp(1) ≈ 2.718281828, the same value as Math.E.
            double d = Math.Exp(1);
            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void LN2(int nArgs, SilSymbol pRes)
        {
            // The operand defaults to 2 when no argument is passed; any argument replaces it, so
            // LN2 called with 8 returns ln 8 ≈ 2.079 instead of the constant.
            double d = 2;
            if (nArgs != 0)
            {
                d = _getDoubleArgument(nArgs--, null);
            }
            double L1 = Math.Log(d);
            // Math.Log(Math.E) evaluates to 1, so L3 is the natural logarithm of d; with no
            // argument that is ln 2 ≈ 0.6931.
            double L2 = Math.Log(Math.E);
            double L3 = L1 / L2;
            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(L3, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(L3, SpecialLanguageValues.specialValueInvalid);
        }

        private void LN10(int nArgs, SilSymbol pRes)
        {
            // Same shape as LN2 with a default of 10: no argument gives ln 10 ≈ 2.302585, and an
            // argument of 100 gives ≈ 4.6052.
            double d = 10;
            if (nArgs != 0)
            {
                d = _getDoubleArgument(nArgs--, null);
            }
            double L1 = Math.Log(d);
            double L2 = Math.Log(Math.E);
            double L3 = L1 / L2;
            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(L3, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(L3, SpecialLanguageValues.specialValueInvalid);
        }

        private void LOG2E(int nArgs, SilSymbol pRes)
        {
            // 1 / ln 2 ≈ 1.442695, the base-2 logarithm of e.
            _setConstant(pRes, 1 / Math.Log(2));
        }

        private void LOG10E(int nArgs, SilSymbol pRes)
        {
            // log10(e) ≈ 0.434294, equal to 1 / ln 10.
            _setConstant(pRes, Math.Log10(Math.E));
        }

        /// <summary>
        /// Shared by LOG2E, LOG10E, SQRT1_2 and SQRT2; it performs the same reuse-or-create store
        /// that the other methods write out inline.
        /// </summary>
        private void _setConstant(SilSymbol pRes, double d)
        {
            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void PI(int nArgs, SilSymbol pRes)
        {
            // Math.PI ≈ 3.14159265; arguments are ignored.
            double d = Math.PI;

            if (pRes.ValueObject == null)
            {
                pRes.ValueObject = new MemoryObjectMorph(d, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            pRes.ValueObject.Value(d, SpecialLanguageValues.specialValueInvalid);
        }

        private void SQRT1_2(int nArgs, SilSymbol pRes)
        {
            // √0.5 ≈ 0.707107, which equals 1/√2.
            _setConstant(pRes, Math.Sqrt(0.5));
        }

        private void SQRT2(int nArgs, SilSymbol pRes)
        {
            // √2 ≈ 1.414214.
            _setConstant(pRes, Math.Sqrt(2));
        }
    }
}

/*
 * Base for the built-in functions of the rule language. Subclasses override Execute and the other
 * virtual hooks, whose defaults report failure or return empty values. The protected helpers read
 * argument x from the runtime call stack, x slots below CallSP, and convert that symbol's value
 * object to a string, integer, long, double, boolean or date. Each helper also accepts an
 * already-resolved symbol, which skips the stack lookup, and substitutes a default when the symbol
 * holds no value object. The overloads taking bNaN also report whether the value was not a number.
 */
using System;
using System.Text;
using System.Collections.Concurrent;

using GenericUtilities;

namespace WelmeRa
{
    public class SilBuiltInBase : SilObject
    {
        /// <summary>
        /// Runtime whose call stack, stack pointer and line number the argument helpers read; it is
        /// set once in the constructor.
        /// </summary>
        protected SilRuntimeBase _runtime;
        protected bool _initialized = false;

        public SilBuiltInBase(int id, SilRuntimeBase runtime) : base(id)
        {
            _runtime = runtime;
        }

        /// <summary>
        /// Returns false, so a built-in that does not override Execute reports failure to its
        /// caller.
        /// </summary>
        public virtual bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol res, SilSymbol sym)
        {
            return false;
        }

        public virtual void SetObjectValue(int nArgs, SilSymbol res, SilSymbol sym)
        {

        }

        public virtual string ErrorMessage()
        {
            return "*** UNKNOWN ***";
        }

        public virtual void ReleaseResources()
        {

        }

        public virtual string GetString()
        {
            return string.Empty;
        }

        public bool Initialized
        {
            get
            {
                return _initialized;
            }
        }

        protected SilSymbol _getArgument(int x)
        {
            SilToken token = _getTokenArgument(x);
            return token.Token.sym;
        }

        /// <summary>
        /// Example: with CallSP 10 and x 3 the token comes from CallStack[7]. An x of zero or less
        /// throws an ApplicationException that names the current source line.
        /// </summary>
        protected SilToken _getTokenArgument(int x)
        {
            if (x <= 0)
                throw new ApplicationException(string.Format("LINE {0}: an argument of the built-in function is missing", _runtime.LineNumber));
            return _runtime.CallStack[_runtime.CallSP - x];
        }

        /// <summary>
        /// Returns an empty string when the symbol has no value object; otherwise returns the value
        /// object's GetString(true) form.
        /// </summary>
        protected string _getStringArgument(int x, SilSymbol argSym = null)
        {
            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
                return argSym.ValueObject.GetString(true);
            else
                return string.Empty;
        }

        /// <summary>
        /// Appends to bld instead of returning a string; nothing is appended when the symbol has no
        /// value object.
        /// </summary>
        protected void _getStringArgument(ref StringBuilder bld, int x, SilSymbol argSym = null)
        {
            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
            {
                string val = argSym.ValueObject.GetString(true);
                bld.Append(val);
            }
        }

        /// <summary>
        /// bNaN is cleared first, so it reads true only when a value object exists and IsNaN
        /// reports it. A missing value yields 0 with bNaN false.
        /// </summary>
        protected int _getIntArgument(int x, ref bool bNaN, SilSymbol argSym = null)
        {
            int val = 0;
            bNaN    = false;

            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
            {
                val = argSym.ValueObject.GetInteger();
                bNaN = argSym.ValueObject.IsNaN();
            }

            return val;
        }
 
        /// <summary>
        /// Same result as the bNaN overload, but without the flag; a missing value yields 0.
        /// </summary>
        protected int _getIntArgument(int x, SilSymbol argSym = null)
        {
            int val = 0;

            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
            {
                val = argSym.ValueObject.GetInteger();
            }

            return val;
        }

        /// <summary>
        /// Long counterpart of _getIntArgument, read through GetBignumber, with the same defaults
        /// and bNaN handling.
        /// </summary>
        protected long _getLongArgument(int x, ref bool bNaN, SilSymbol argSym = null)
        {
            long val = 0;
            bNaN = false;

            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
            {
                val = argSym.ValueObject.GetBignumber();
                bNaN = argSym.ValueObject.IsNaN();
            }

            return val;
        }

        protected long _getLongArgument(int x, SilSymbol argSym = null)
        {
            long val = 0;

            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
            {
                val = argSym.ValueObject.GetBignumber();
            }

            return val;
        }
        /// <summary>
        /// Double counterpart of _getIntArgument, read through GetDouble; a missing value yields 0
        /// with bNaN false.
        /// </summary>
        protected double _getDoubleArgument(int x, ref bool bNaN, SilSymbol argSym = null)
        {
            double val = 0;
            bNaN = false;

            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
            {
                val  = argSym.ValueObject.GetDouble();
                bNaN = argSym.ValueObject.IsNaN();
            }

            return val;
        }

        protected double _getDoubleArgument(int x, SilSymbol argSym = null)
        {
            double val = 0;

            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
            {
                val = argSym.ValueObject.GetDouble();
            }

            return val;
        }

        /// <summary>
        /// A symbol without a value object reads as false.
        /// </summary>
        protected bool _getBooleanArgument(int x, SilSymbol argSym = null)
        {
            bool val = false;

            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
            {
                val = argSym.ValueObject.GetBoolean();
            }

            return val;
        }

        /// <summary>
        /// A symbol without a value object yields the current local time, so two calls on the same
        /// argument can return different values.
        /// </summary>
        protected DateTime _getDateTimeArgument(int x, SilSymbol argSym = null)
        {
            DateTime val = DateTime.Now;

            if (argSym == null)
            {
                SilToken token = _getTokenArgument(x);
                argSym = token.Token.sym;
            }

            if (argSym.ValueObject != null)
            {
                val = argSym.ValueObject.GetDate();
            }
            else
            {
                val = DateTime.Now;
            }

            return val;
        }
    }
}

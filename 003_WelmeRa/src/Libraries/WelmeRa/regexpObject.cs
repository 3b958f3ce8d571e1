using System;
using System.Text.RegularExpressions;

using GenericUtilities;

namespace WelmeRa
{
    public class SilBuiltInRegExpObject : SilBuiltInBase
    {
        private Regex _obj;
        private bool _global;
        private String _source = String.Empty;
        private String _options = String.Empty;

        public SilBuiltInRegExpObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_regexp_object;
            Random rn = new Random();
            _registeredKey = String.Format("regexp_object_{0}", rn.Next());
        }

        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol res, SilSymbol sym)
        {
            return true;
        }

        public override void SetObjectValue(int nArgs, SilSymbol res, SilSymbol sym)
        {
            if (nArgs > 0)
            {
                String pattern = _getStringArgument(nArgs--);
                if (nArgs > 0)
                {
                    _options = _getStringArgument(nArgs--);

                    long lOptions = 0;
                    char[] optsList = _options.ToCharArray();
                    foreach (char opt in optsList)
                    {
                        switch (opt)
                        {
                            case 'i':
                                lOptions |= (long)RegexOptions.IgnoreCase;
                                break;
                            case 'm':
                                lOptions |= (long)RegexOptions.Multiline;
                                break;
                            case 'g':
                                _global = true;
                                break;
                            case 's':
                                lOptions |= (long)RegexOptions.Singleline;
                                break;
                            case 'w':
                                lOptions |= (long)RegexOptions.IgnorePatternWhitespace;
                                break;
                            case 'r':
                                lOptions |= (long)RegexOptions.RightToLeft;
                                break;
                        }
                    }
                    _obj = new Regex(pattern, (RegexOptions)lOptions);
                }
                else
                {
                    _obj = new Regex(pattern);
                }
            }
        }
    }
}

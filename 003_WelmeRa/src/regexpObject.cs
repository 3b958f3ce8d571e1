/*
 * Wraps a .NET Regex as a script object exposing source, flags, test, search, replace, match and
 * exec. SetObjectValue must run first: it stores the pattern and flag text and builds _obj, which
 * every matching operation uses. It also records the g flag in _global, since Regex has no such
 * option. Execute then reads the text argument, plus the replacement for replace. It stores a
 * bool, an index, a string or an array, or clears the result when nothing matched.
 */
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

        // the receiver is the regular expression; the text is the first argument
        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol res, SilSymbol sym)
        {
            MemoryObjectMorph value = null;
            switch (funcType)
            {
                case BuiltInFunctionType.regexpSource:
                    value = new MemoryObjectMorph(_source);
                    break;
                case BuiltInFunctionType.regexpFlags:
                    value = new MemoryObjectMorph(_options);
                    break;
                case BuiltInFunctionType.regexpTest:
                    value = new MemoryObjectMorph(_obj.IsMatch(_getStringArgument(nArgs--)));
                    break;
                case BuiltInFunctionType.regexpSearch:
                    Match found = _obj.Match(_getStringArgument(nArgs--));
                    // The index is zero-based, with -1 for no match; for example, pattern b(an) on
                    // cabana gives 2.
                    value = new MemoryObjectMorph(found.Success ? found.Index : -1, SpecialLanguageValues.specialValueInvalid);
                    break;
                case BuiltInFunctionType.regexpReplace:
                    string text = _getStringArgument(nArgs--);
                    string replacement = _getStringArgument(nArgs--);
                    // A count of -1 replaces every match and 1 replaces only the first. So pattern
                    // a on banana with replacement o gives bonono with g and bonana without. The
                    // replacement follows .NET substitution syntax, such as $1.
                    value = new MemoryObjectMorph(_obj.Replace(text, replacement, _global ? -1 : 1));
                    break;
                case BuiltInFunctionType.regexpMatch:
                case BuiltInFunctionType.regexpExec:
                    Match match = _obj.Match(_getStringArgument(nArgs--));
                    if (!match.Success)
                        break;
                    SilBuiltInArrayObject array = new SilBuiltInArrayObject(_runtime.SymbolCount, _runtime);
                    // Only match with g collects every whole match. Exec, and match without g,
                    // return the first match followed by its groups, so b(an) on cabana gives
                    // [ban, an].
                    if (_global && funcType == BuiltInFunctionType.regexpMatch)
                    {   // every match
                        for (; match.Success; match = match.NextMatch())
                            array.Items.Add(new MemoryObjectMorph(match.Value));
                    }
                    else
                    {   // the match and its groups
                        foreach (Group group in match.Groups)
                            array.Items.Add(new MemoryObjectMorph(group.Value));
                    }
                    value = new MemoryObjectMorph(array);
                    break;
            }
            if (value == null)
                res.ClearValue();       // no match: null
            else
                res.ValueObject = value;
            return true;
        }

        public override void SetObjectValue(int nArgs, SilSymbol res, SilSymbol sym)
        {
            if (nArgs > 0)
            {
                String pattern = _getStringArgument(nArgs--);
                _source = pattern;
                _options = String.Empty;
                _global = false;
                if (nArgs > 0)
                {
                    _options = _getStringArgument(nArgs--);

                    // Letters map to RegexOptions: i, m, s, w and r. The letter g sets _global
                    // instead, and unknown letters are ignored.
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

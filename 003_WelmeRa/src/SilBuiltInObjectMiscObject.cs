/*
 * Runs the typeof function and produces the NaN and undefined values, writing each result into
 * res.
 */
namespace WelmeRa
{
    /// <summary>
    /// typeof(x), NaN and undefined.
    /// </summary>
    public class SilBuiltInMiscObject : SilBuiltInBase
    {
        public SilBuiltInMiscObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _registeredKey = string.Format("misc_object_{0}", _runtime.RandomNumbers.Next());
        }

        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol res, SilSymbol sym)
        {
            switch (funcType)
            {
                case BuiltInFunctionType.typeofFunction:
                    SilSymbol arg = nArgs > 0 ? _getArgument(nArgs) : null;
                    // A result symbol with no value yet gets one first, since both branches below
                    // write into res.ValueObject.
                    if (res.ValueObject == null)
                        res.ValueObject = new MemoryObjectMorph("undefined");
                    // A missing argument, or one whose symbol holds no value, reports "undefined";
                    // otherwise the argument's value writes its own type name into the result.
                    if (arg == null || arg.ValueObject == null)
                        res.ValueObject.SetValue("undefined", (string)null, (string)null);
                    else
                        arg.ValueObject.Typeof(res.ValueObject);
                    break;

                case BuiltInFunctionType.NaNValue:
                    res.ValueObject = new MemoryObjectMorph(0d, SpecialLanguageValues.specialValueNaN);
                    break;

                case BuiltInFunctionType.undefinedValue:
                    res.ValueObject = new MemoryObjectMorph();
                    res.ValueObject.SetUndefined();
                    break;
            }
            // Every function type reports true, including ones this switch does not handle, which
            // leave res unchanged.
            return true;
        }
    }
}

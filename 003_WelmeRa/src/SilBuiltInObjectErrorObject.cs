/*
 * Backs the script's Error object: SetObjectValue stores a string argument as the message, and
 * GetString prints it after "Error: ".
 */
namespace WelmeRa
{
    /// <summary>
    /// new Error(message): its text is the message.
    /// </summary>
    public class SilBuiltInErrorObject : SilBuiltInBase
    {
        string _message = string.Empty;

        public SilBuiltInErrorObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_error_object;
            _registeredKey = string.Format("error_object_{0}", _runtime.RandomNumbers.Next());
        }

        public override void SetObjectValue(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            // Without arguments the message stays as it was, which is empty for a new object, so
            // the text is just "Error: ".
            if (nArgs > 0)
                _message = _getStringArgument(nArgs);
        }

        public override string GetString()
        {
            return "Error: " + _message;
        }
    }
}

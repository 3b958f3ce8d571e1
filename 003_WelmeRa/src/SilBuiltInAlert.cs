/*
 * Built-in that shows one argument as text in a modal OK message box and returns true.
 */
using System.Windows.Forms;

namespace WelmeRa
{
    public class SilBuiltInAlert : SilBuiltInBase
    {
        public SilBuiltInAlert(int id, SilRuntime runtime) : base(id, runtime)
        {
            int num       = _runtime.RandomNumbers.Next(); 
            _registeredKey = string.Format("alert_object_{0}", num);
        }

        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            string data = "null";

            // With no arguments the box shows the text null; otherwise only the argument nArgs
            // slots below the call-stack pointer is shown.
            if (nArgs > 0)
            {
                data = _getStringArgument(nArgs--);
            }

            MessageBox.Show(null, data, "[Rules Engine] User Defined Message", MessageBoxButtons.OK);

            return true;
        }

    }
}

/*
 * Prints each argument's string form through the runtime's message output.
 */
using GenericUtilities;

namespace WelmeRa
{
    public class SilBuiltInConsole : SilBuiltInBase
    {
        //////////////////////////////
        //
        int _outputType = -1;

        //////////////////////////////
        //
        public
        SilBuiltInConsole(int id, SilRuntimeBase runtime, int outputType) 
            : base(id, runtime)
        {
            _outputType = outputType;
        }

        //////////////////////////////
        //
        public void
        WriteText(int nArgs)
        {
            int nargs = 0;
            int inx = nArgs;
            // inx starts at the first argument and counts down, so arguments print in call order;
            // empty strings are skipped.
            while (nargs < nArgs)
            {
                string output = _getStringArgument(inx);
                if (output.Length != 0)
                {
                    _runtime.ShowMessage(output, false);
                }
                nargs++;
                inx--;
            }
        }
    }
}

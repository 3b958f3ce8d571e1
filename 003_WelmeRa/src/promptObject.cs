/*
 * Shows a modal prompt dialog and returns the text the user enters. Execute reads an optional
 * message and an optional default value, fills the dialog with them, and on OK puts the entered
 * text in the result. Any other dialog result clears the result.
 */
using System;

namespace WelmeRa
{
    public class SilBuiltInPrompt : SilBuiltInBase
    {
        public SilBuiltInPrompt(int id, SilRuntime runtime) : base(id, runtime)
        {
            int rn = _runtime.RandomNumbers.Next();
            _registeredKey = String.Format("prompt_object_{0}", rn);
        }

        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            // With no arguments, the dialog shows the text null as its message.
            string promptMessage = "null";
            string defaultValue = String.Empty;
            if (nArgs > 0)
            {
                promptMessage = _getStringArgument(nArgs--);
                if (nArgs > 0)
                {
                    defaultValue = _getStringArgument(nArgs--);
                }
            }

            frmPrompt dlg = new frmPrompt();
            dlg.Prompt = promptMessage;
            dlg.Value = defaultValue;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                pRes.ValueObject = new MemoryObjectMorph(dlg.Value);
            }
            else
            {
                pRes.ClearValue();
            }

            return true;
        }
    }
}

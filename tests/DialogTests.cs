/*
 * Runs a small script program on its own thread while the test thread watches for the windows it
 * opens, answers each one through a callback, and checks the window titles and the script's
 * output. The assertions expect a message window and then a prompt with a default. The script's
 * output is expected to be the answer, a bar and the answer's type.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WelmeRa.Tests
{
    // alert and prompt open real windows (run under Xvfb); the test answers them as a person would
    public class DialogTests
    {
        const string Program = @"80 op1='t.sil' sym=t
            61 sym='Hello from SIL'
            23 num_of_arg=1
            61 sym='Your name?'
            61 sym='default'
            71 funcType=138 num_of_arg=2 res=answer
            226 sym=answer res=kind
            61 sym=answer
            61 sym='|'
            61 sym=kind
            71 funcType=4 num_of_arg=3
            34";

        // runs the program, answering each window in turn; returns what the script wrote and the window titles seen
        static string Run(Action<Form> answer, out string titles)
        {
            string output = null;
            // Windows Forms dialogs need a single-threaded apartment, so the script thread is set
            // to STA before it starts.
            Thread script = new Thread(() => output = Icode.Run(Program));
            script.SetApartmentState(ApartmentState.STA);
            script.Start();
            titles = string.Empty;
            // Polls for up to 300 rounds of 100 ms and stops once the script thread ends.
            for (int wait = 0; wait < 300 && script.IsAlive; wait++)
            {
                Thread.Sleep(100);
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (form == null)
                    continue;
                titles += form.Text + ";";
                // The answer runs on the form's own thread through Invoke, and the loop then waits
                // until that form has closed, so each window is answered once.
                form.Invoke((Action)(() => answer(form)));
                while (Application.OpenForms.Cast<Form>().Contains(form))
                    Thread.Sleep(50);
            }
            script.Join();
            return output;
        }

        [Fact]
        public void AlertShowsTheMessageAndPromptGivesTheTypedText()
        {
            string titles;
            string output = Run(form =>
            {
                frmPrompt prompt = form as frmPrompt;
                if (prompt != null)
                {
                    Assert.Equal("Your name?", prompt.Prompt);
                    Assert.Equal("default", prompt.Value);
                    prompt.Value = "Ann";
                }
                form.DialogResult = DialogResult.OK;
            }, out titles);
            Assert.Equal("[Rules Engine] User Defined Message;[Rules Engine] Prompt;", titles);
            Assert.Equal("Ann|string", output);
        }

        [Fact]
        public void CancelClearsThePromptsResult()
        {
            string titles;
            string output = Run(form => form.DialogResult = form is frmPrompt ? DialogResult.Cancel : DialogResult.OK, out titles);
            // Cancelling the prompt leaves an empty answer whose type is undefined.
            Assert.Equal("|undefined", output);
        }
    }
}

/*
 * Tests starting and driving the runtime: a full run with its printed output, exit code and return
 * value, reloading icode into a runtime already used, the exit code 2 for files that can't run,
 * and debugging commands sent on standard input to WelmeRa.exe in its own process.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace WelmeRa.Tests
{
    public class RuntimeStartTests
    {
        /// <summary>
        /// This Module has no trailing line break, so each program appended to it starts with one.
        /// </summary>
        const string Module = "80 op1='t.sil' sym=t";

        [Fact]
        public void RunsAProgramAndReportsItsReturnValue()
        {
            int exitCode;
            // Traced: 7 + 5 is 12, 12 with 2 gives 24, the return value, and 24 with 5 gives 4. a
            // is raised to 8 and its negation is -8, and the incrDecr print shows 8 but leaves a
            // at 7. a with itself gives 0 and 1, replacing the texts in r and q.
            string output = Icode.Run(Module + @"
                59 op1=a op2=#7
                58 op=1 op1=a op2=#5 res=MTH$1
                58 op=3 op1=MTH$1 op2=#2 res=MTH$2
                58 op=5 op1=MTH$2 op2=#5 res=MTH$3
                58 op=1 op1='x=' op2=MTH$3 res=MTH$4
                22 sym=a
                93 op1=a res=MTH$5
                61 sym=MTH$4
                61 sym=' a='
                61 sym=a incrDecr=9
                61 sym=' '
                61 sym=MTH$5
                71 funcType=4 num_of_arg=5
                61 sym=' '
                61 sym=a
                71 funcType=4 num_of_arg=2
                59 op1=r op2='abc'
                58 op=2 op1=a op2=a res=r
                59 op1=q op2='abc'
                58 op=4 op1=a op2=a res=q
                61 sym=' '
                61 sym=r
                61 sym=q
                71 funcType=4 num_of_arg=3
                34 sym=MTH$2", out exitCode);
            Assert.Equal(0, exitCode);
            Assert.Contains("x=4 a=8 -8 7 01", output);
            Assert.EndsWith("Return value: 24" + System.Environment.NewLine, output);

            // a host that loads new icode into a runtime it ran before runs the new code
            SilRuntime runtime = Program.CreateRuntime(new StringWriter());
            XmlDocument icode = new XmlDocument();
            // One runtime runs both rounds, so the second return value shows the new tokens
            // replaced the old ones; Execute runs only if Initialize succeeds.
            foreach (string value in new[] { "1", "2" })
            {
                icode.LoadXml(Icode.Xml(Module + "\n59 op1=a op2=#" + value + "\n34 sym=a"));
                runtime.LoadIcode(icode.SelectNodes("//tokens/token"));
                Assert.True(runtime.Initialize() && runtime.Execute());
                Assert.Equal(value, runtime.ReturnValue.GetString(true));
            }
        }

        [Fact]
        public void ReportsMissingFileBadXmlEmptyProgramAndRunningOffTheEnd()
        {
            StringWriter output = new StringWriter();
            // A missing file, unfinished XML and an empty token list each make RunFile return 2.
            Assert.Equal(2, Program.RunFile(Program.CreateRuntime(output), "/no/such/file.xml", output));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<icode><tokens>");
            Assert.Equal(2, Program.RunFile(Program.CreateRuntime(output), file, output));
            File.WriteAllText(file, "<icode><tokens/></icode>");
            Assert.Equal(2, Program.RunFile(Program.CreateRuntime(output), file, output));
            int exitCode;
            // A program with no final return token runs off its end.
            string offTheEnd = Icode.Run(Module + "\n59 op1=a op2=#1", out exitCode);
            Assert.Equal(1, exitCode);
            Assert.Contains("Error # 161", offTheEnd);
        }

        [Fact]
        public void DebuggingCommandsStopAtBreakpointsStepAndWatch()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Icode.Xml(Module + @"
                59 op1=i op2=#0 line_n=2
                22 sym=i line_n=3
                22 sym=i line_n=4
                22 sym=i line_n=5
                34 sym=i line_n=6"));
            string thrower = Path.GetTempFileName();
            File.WriteAllText(thrower, Icode.Xml(Module + "\n199 sym='say \"hi\" & <go>'\n34"));
            // The run stops at token 4 with i at 1, steps to token 5, and after the breakpoint is
            // cleared ends with i at 3; the thrower's message holds quotes, an ampersand and angle
            // brackets.
            string commands = string.Join("\n", "loadFile " + file, "setBreakpoint 4", "execute", "addToWatchList 3",
                "singleStep", "clearBreakpoint 4", "execute", "reexecute", "compile", "cleanUp", "execute", "loadFile " + thrower, "execute");
            // the start runs in its own process: System.Web, which the status XML uses, hides the test host's settings
            ProcessStartInfo start = new ProcessStartInfo("mono", "WelmeRa.exe") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            Process process = Process.Start(start);
            process.StandardInput.Write(commands);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            // Singleline lets a match span lines, and the lazy .*? limits each match to one
            // compiler element. Answers are checked by content, not order.
            var answers = Regex.Matches(output, "<compiler>.*?</compiler>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Value);
            Assert.Contains(answers, a => a.Contains("name=\"breakpointTrigger\" icode=\"4\" line=\"4\"")
                && a.Contains("<symbol name=\"i\" type=\"18\">1</symbol>"));
            // The watch list arrives as escaped XML inside the answer, hence &lt; and &gt;.
            Assert.Contains(answers, a => a.Contains("name=\"variablesToAddToWatch\"") && a.Contains("&lt;sym name=\"value\" value=\"1\"/&gt;"));
            Assert.Contains(answers, a => a.Contains("name=\"singleStepTrigger\" icode=\"5\" line=\"5\""));
            Assert.Contains(answers, a => a.Contains("name=\"endOfExecution\"") && a.Contains("<code>SUCCESS</code>") && a.Contains("<symbol name=\"i\" type=\"18\">3</symbol>"));
            Assert.Contains(answers, a => a.Contains("name=\"cannotProcessRequest\"") && a.Contains("compile"));
            Assert.Contains(answers, a => a.Contains("name=\"executionCannotBegin\""));
            Assert.Contains(answers, a => a.Contains("name=\"exceptionThrown\" icode=\"2\" line=\"2\" callSP=\"0\" execIP=\"2\" errMsg=\"LINE 2: exception 'say &quot;hi&quot; &amp; &lt;go&gt;' has been thrown"));
        }
    }
}

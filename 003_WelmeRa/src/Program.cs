/*
 * Runs an icode program once from a file, or drives one runtime through a line-based debugging
 * protocol read from stdin. Main builds a single runtime wired to host events and passes it to
 * RunFile when an argument is given, otherwise to RunCommands. RunFile goes load, Initialize,
 * Execute, prints the errors and the return value, and turns the outcome into an exit code.
 * RunCommands answers each nonblank line with the runtime's Status XML.
 */
using System;
using System.IO;
using GenericUtilities;

namespace WelmeRa
{
    // The start: "WelmeRa.exe program.xml" runs an icode file; with no file, debugging commands are read from stdin.
    public static class Program
    {
        public static int Main(string[] args)
        {
            SilRuntime runtime = CreateRuntime(Console.Out);
            return args.Length > 0 ? RunFile(runtime, args[0], Console.Out) : RunCommands(runtime, Console.In, Console.Out);
        }

        // the runtime with the host events: what the script writes goes to output; new User() is the system user
        public static SilRuntime CreateRuntime(TextWriter output)
        {
            SilRuntime runtime = new SilRuntime();
            // The "newLine" kind appends the platform line break; any other kind writes the text
            // unchanged. Returning null gives the script no reply value.
            runtime.ConsoleEvent = (kind, text) => { output.Write((string)kind == "newLine" ? text + Environment.NewLine : (string)text); return null; };
            runtime.GetUserEvent = (request, name) => { UserProfile user = new UserProfile(); user.GetSystemUser(); return user; };
            return runtime;
        }

        public static int RunFile(SilRuntime runtime, string path, TextWriter output)
        {
            if (!File.Exists(path))
                return Fail(string.Format("Cannot find the program file {0}", path));
            if (!runtime.LoadIcodeFromText(File.ReadAllText(path)))
                return Fail(string.Format("The program file {0} is not valid icode XML", path));
            // A failed Initialize only stops here when no errors were recorded. If errors were
            // recorded, the run goes on so those errors are printed below.
            if (!runtime.Initialize() && runtime.Result.Errors.Items.Count == 0)
                return Fail(string.Format("The program file {0} holds no instructions", path));
            // Short-circuit: when the result flag is false, Execute is not called and ok stays
            // false.
            bool ok = runtime.Result.CallResult && runtime.Execute();
            output.WriteLine();
            foreach (ErrorManagerItem error in runtime.Result.Errors.Items)
                output.WriteLine("Error {0}: {1}", error.Code, error.Text);
            output.WriteLine("Return value: {0}", runtime.ReturnValue == null ? "none" : runtime.ReturnValue.GetString(true));
            // Exit code 0 needs a successful Execute and an empty error list; anything else gives
            // 1. Load problems have already returned 2 through Fail.
            return ok && runtime.Result.Errors.Items.Count == 0 ? 0 : 1;
        }

        static int Fail(string text)
        {
            Console.Error.WriteLine(text);
            return 2;
        }

        // one command a line, answered with the runtime's status XML
        public static int RunCommands(SilRuntime runtime, TextReader input, TextWriter output)
        {
            runtime.FormatResultXml = true;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                // A count of 2 splits only at the first space. "load some text here" gives cmd
                // "load" and keeps the spaces inside the argument.
                string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                string cmd = parts[0], arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                if (cmd.Length == 0)
                    continue;
                // Cleared so the XML printed at the end of the loop is the status this command
                // produced.
                runtime.Status = null;
                int n;
                // A non-numeric argument leaves n at 0, so "setBreakpoint x" acts on 0.
                int.TryParse(arg, out n);
                if (cmd == SilRuntimeBase.ELLEVO_LOAD_FILE || cmd == SilRuntimeBase.ELLEVO_LOAD_TEXT)
                {
                    // Loading text needs no file check; loading a file fails early when the path
                    // is missing.
                    bool loaded = cmd == SilRuntimeBase.ELLEVO_LOAD_TEXT || File.Exists(arg);
                    // Initialize runs only after a successful load, and either failure sends the
                    // failure notification.
                    loaded = loaded && runtime.LoadIcodeFromText(cmd == SilRuntimeBase.ELLEVO_LOAD_TEXT ? arg : File.ReadAllText(arg)) && runtime.Initialize();
                    runtime.SendNotification(loaded ? SilRuntimeBase.ELLEVO_SOURCE_CODE_LOADED_SUCCESSFULLY : SilRuntimeBase.ELLEVO_FAILED_TO_LOAD_SOURCE_CODE);
                }
                else if (cmd == SilRuntimeBase.ELLEVO_EXECUTE)
                {
                    runtime.SetSingleStep(false, false);
                    runtime.Execute();
                }
                else if (cmd == SilRuntimeBase.ELLEVO_RE_EXECUTE)
                {
                    // Initialize is called again first, and Execute runs only when it succeeds.
                    if (runtime.Initialize())
                        runtime.Execute();
                }
                else if (cmd == SilRuntimeBase.ELLEVO_SINGLE_STEP)
                {
                    // The second argument is false only when the argument is exactly "icode".
                    runtime.SetSingleStep(true, arg != "icode", true);
                    runtime.Execute();
                }
                else if (cmd == SilRuntimeBase.ELLEVO_SET_BREAKPOINT)
                    runtime.SetBreakpoint(n, false);
                else if (cmd == SilRuntimeBase.ELLEVO_CLEAR_BREAKPOINT)
                    runtime.ClearBreakpoint(n);
                else if (cmd == SilRuntimeBase.ELLEVO_ADD_TO_WATCH_LIST)
                    runtime.AddToWatchList(n);
                else if (cmd == SilRuntimeBase.ELLEVO_CLEAR_WATCH_LIST)
                    runtime.ClearWatchList();
                else if (cmd == SilRuntimeBase.ELLEVO_REFRESH_WATCH_LIST)
                    runtime.RefreshWatchList();
                else if (cmd == SilRuntimeBase.ELLEVO_CLEAN_UP)
                {
                    runtime.CleanUp();
                    runtime.Reset();
                }
                else
                    runtime.SendNotification(SilRuntimeBase.ELLEVO_CANNOT_PROCESS_REQUEST,
                        string.Format("{0} is not processed by this runtime", cmd));
                output.WriteLine(runtime.Status.OuterXml);
            }
            return 0;
        }
    }
}

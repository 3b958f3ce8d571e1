/*
 * Builds icode XML test programs from a compact line-per-token text and runs them through the real
 * program entry. Xml numbers the tokens and turns each key=value pair into an elem. Symbol-valued
 * keys go through Symbol, which picks the symbol's type and data type from its spelling. Print
 * appends the tokens for a console line that labels each variable. Run writes the XML to a temp
 * file, lets a host callback adjust the runtime, runs it and returns its output. The second Run
 * keeps only the script's own text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace WelmeRa.Tests
{
    // Writes icode XML (see ICODE.md) from one line a token: "<type> key=value ...".
    // op1, op2, res and sym take a symbol: name (variable), #12.5 (number), 'text' (\n for a newline),
    // a trailing @flags or :data_type; jump=T/F sets jump_TF_label; any other key is an elem.
    // icode_record_n is the token's position; line_n is the position too unless line= is given.
    public static class Icode
    {
        public static string Xml(string program)
        {
            // The record count starts at 0, so the first token kept gets icode_record_n 1.
            StringBuilder xml = new StringBuilder("<icode><tokens>");
            int record = 0;
            foreach (string raw in program.Split('\n'))
            {
                // Lines are trimmed, so programs can be indented inside verbatim strings, and a
                // trailing \r from \r\n input is dropped.
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("//"))
                    continue;
                // Only kept lines are counted, so blank and // lines do not shift the token
                // numbers.
                record++;
                // Each match is an optional key= prefix followed by a quoted text, where '' stands
                // for a quote, or a run of non-spaces. The quoted form lets a value contain
                // spaces.
                MatchCollection parts = Regex.Matches(line, @"(\w+=)?('([^']|'')*'|\S+)");
                // The first match is the token type with no key.
                xml.AppendFormat("<token><elem name=\"type\" value=\"{0}\"/><elem name=\"icode_record_n\" value=\"{1}\"/>", parts[0].Value, record);
                bool hasLine = false;
                for (int i = 1; i < parts.Count; i++)
                {
                    string key = parts[i].Groups[1].Value.TrimEnd('=');
                    string value = parts[i].Groups[2].Value;
                    // These four keys carry symbols and are expanded into sym children by Symbol.
                    if (key == "op1" || key == "op2" || key == "res" || key == "sym")
                        xml.AppendFormat("<elem name=\"{0}\">{1}</elem>", key, Symbol(value));
                    else if (key == "jump")
                        xml.AppendFormat("<elem name=\"jump_TF_label\" value=\"0\" true=\"{0}\" false=\"{1}\"/>", value.Split('/')[0], value.Split('/')[1]);
                    else
                    {
                        // An explicit line= value replaces the default line number for that token
                        // only.
                        hasLine |= key == "line_n";
                        xml.AppendFormat("<elem name=\"{0}\" value=\"{1}\"/>", key, value);
                    }
                }
                if (!hasLine)
                    xml.AppendFormat("<elem name=\"line_n\" value=\"{0}\"/>", record);
                xml.Append("</token>");
            }
            return xml.Append("</tokens></icode>").ToString();
        }

        static string Symbol(string spec)
        {
            // A bare name gets type 53 and data type 0 unless changed below.
            int type = 53, dataType = 0;
            long flags = 0;
            // The quoted alternative is tried first, so a quoted text may contain @ or :. An
            // unquoted name stops at the first @ or :.
            Match m = Regex.Match(spec, @"^(?<name>'([^']|'')*'|[^@:]+)(@(?<flags>\d+))?(:(?<dt>\d+))?$");
            string name = m.Groups["name"].Value;
            if (name.StartsWith("'"))
            {
                type = 108;
                dataType = 1;
                // The quotes are stripped, '' becomes ', and the two characters \n become a
                // newline. For example, 'it''s' gives it's.
                name = name.Substring(1, name.Length - 2).Replace("''", "'").Replace("\\n", "\n");
                if (name.Length == 0)
                    name = "$EMPTY_STRING$";
            }
            else if (name.StartsWith("#"))
            {
                type = 101;
                dataType = 18;
                name = name.Substring(1);
            }
            // A trailing :dt overrides the data type chosen above. For example, true:23 is a bare
            // name true with data type 23.
            if (m.Groups["flags"].Success)
                flags = long.Parse(m.Groups["flags"].Value);
            if (m.Groups["dt"].Success)
                dataType = int.Parse(m.Groups["dt"].Value);
            return string.Format("<sym name=\"name\" value=\"{0}\"/><sym name=\"type\" value=\"{1}\"/><sym name=\"data_type\" value=\"{2}\"/><sym name=\"flags\" value=\"{3}\"/>",
                SecurityElement.Escape(name).Replace("\n", "&#10;"), type, dataType, flags);
        }

        // console.log("|a=", a, "|b=", b, ...) and return
        public static string Print(params string[] names)
        {
            // The leading newline puts the first pushed token on its own line after a program that
            // ends without one.
            StringBuilder args = new StringBuilder("\n");
            foreach (string name in names)
                args.AppendFormat("61 sym='|{0}='\n61 sym={0}\n", name);
            // Each name pushes two arguments, so num_of_arg is twice the count. The final 34 token
            // ends the program.
            return args.AppendFormat("71 funcType=4 num_of_arg={0}\n34", names.Length * 2).ToString();
        }

        // runs the program from a file as the start does; returns what it printed
        public static string Run(string program, out int exitCode, Action<SilRuntime> host = null)
        {
            // Program.RunFile reads from a path, so the XML is written to a temp file first.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Xml(program));
            StringWriter output = new StringWriter();
            SilRuntime runtime = Program.CreateRuntime(output);
            // The host callback runs after the runtime is created and before the file runs, so it
            // can register things the script uses.
            if (host != null)
                host(runtime);
            exitCode = Program.RunFile(runtime, file, output);
            File.Delete(file);
            return output.ToString();
        }

        // what the script wrote, with the runtime's own progress lines left out
        public static string Run(string program, Action<SilRuntime> host = null)
        {
            int exitCode;
            string output = Run(program, out exitCode, host);
            // The script's text lies between the "Running instructions" marker and the last
            // "Return value: " line. Surrounding line breaks are trimmed, so a test compares only
            // what the script printed.
            int start = output.IndexOf("Running instructions") + "Running instructions".Length;
            int end = output.LastIndexOf("Return value: ");
            return output.Substring(start, end - start).Trim('\r', '\n');
        }
    }
}

/*
 * Gathers static helpers for a Windows Forms program: expansion of ${name} and %name% tokens, file
 * and folder operations, process launching, typed reads from DataRow, grid and XML values, and
 * registry, config and color settings. Token expansion links most of it. TranslateText finds a
 * token and hands its name to GetSymbolValue. That method tries prefixed names (logical:, env:)
 * and clock values, then local tables, the global user table and finally GetSystemSymbol. The two
 * static Hashtables behind those lookups are filled by SetUserSymbol and SetSystemSymbol, so
 * symbols must be set before text that uses them is expanded. Most file helpers pass their paths
 * through TranslateText first, and the typed readers turn DBNull, a wrong type or an exception
 * into a caller-given default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml;
using System.Management;
using System.Threading;
using System.DirectoryServices.AccountManagement;
using Microsoft.Win32;
using System.Drawing;
using System.Configuration;

namespace GenericUtilities
{
    public static class Utilities
    {
        /// <summary>
        /// Process-wide name-to-value table read by GetSystemSymbol and searched first by
        /// MatchSymbol; SetSystemSymbol keeps empty values out of it.
        /// </summary>
        static Hashtable _systemSymbols = new Hashtable();
        /// <summary>
        /// Global user scope, read by GetUserSymbol after any local tables and searched second by
        /// MatchSymbol; SetUserSymbol removes a name instead of storing an empty value.
        /// </summary>
        static Hashtable _userSymbols = new Hashtable();

        public enum PurchaseType { none, purchased, trial }

        static Utilities()
        {
        }

        /// <summary>
        /// Formats once, then sends the line to the callback with an empty second argument when one
        /// is given, or to the console otherwise. The text is always used as a composite format
        /// string, so literal braces must be doubled even when no args are passed.
        /// </summary>
        public static void WriteToConsole(EventNotification evt, string text, params object[] args)
        {
            string line = string.Format(text, args);
            if (evt != null)
            {
                evt(line, "");
                return;
            }
            Console.WriteLine(line);
        }

        /// <summary>
        /// Expands tokens one at a time until none is left. A ${name} token is handled first. A
        /// %name% token is tried only when the text holds no "${" at all and includeDosFormat is
        /// set, and it reads straight from the process environment. Names may hold letters, digits,
        /// underscore, period, colon and slash. With a node given, ${xml:path} runs path as an
        /// XPath query on that node and takes the InnerText of match number inx. localSymbols is
        /// passed on to GetSymbolValue and searched before the global tables.
        /// </summary>
        public static string TranslateText(string text, XmlNode node = null, int inx = 0, bool required = false, bool includeDosFormat = false, params Hashtable[] localSymbols)
        {
            // A null input yields an empty string, so callers never get null back.
            if (text == null)
                return string.Empty;

            while (true)
            {
                bool dosEnvvarFormat = false;
                int prefixLen = 2;
                string pattern = @"\$\{([A-Za-z0-9_\.:/]+)\}";
                // Only the presence of the opening marker is checked here; the regex below finds
                // the first complete token, which may sit later in the text.
                int inx1 = text.IndexOf("${");
                if (inx1 == -1)
                {
                    if (includeDosFormat)
                    {
                        // Any percent sign enables the DOS pattern, but a lone one, as in "50%",
                        // finds no match below and ends the loop.
                        inx1 = text.IndexOf("%");
                        if (inx1 != -1)
                        {
                            pattern = @"\%([A-Za-z0-9_\.:/]+)\%";
                            dosEnvvarFormat = true;
                            prefixLen = 1;
                        }
                    }
                }
                if (inx1 == -1)
                    break;

                // If the text holds "${" that never forms a valid token, for example "${a b}", the
                // match fails and the loop stops, leaving every later token unexpanded, DOS ones
                // included.
                Match match = Regex.Match(text, pattern);
                if (!match.Success)
                    break;

                string value = match.Captures[0].Value;
                // Strips the prefix and the closing character: "${abc}" (length 6) gives
                // Substring(2, 3) = "abc", and "%PATH%" (length 6) gives Substring(1, 4) = "PATH".
                string varName = value.Substring(prefixLen, value.Length - (prefixLen + 1));

                string tranText = string.Empty;
                // The xml: prefix is honored only when a node is given; without one the whole
                // name, prefix included, goes to GetSymbolValue.
                if (node != null && varName.StartsWith("xml:"))
                {
                    varName = varName.Substring(4);
                    XmlNodeList refNodes = node.SelectNodes(varName);
                    // Both a query with no hits and an inx past the last hit throw, so an XML
                    // reference cannot quietly become empty text.
                    if (refNodes.Count == 0)
                        throw new ApplicationException(string.Format("TranslateText: can't locate node {0}", varName));
                    if (inx >= refNodes.Count)
                        throw new ApplicationException(string.Format(
                            "TranslateText: specified index {0} is out of scope in regards to '{1}'", inx.ToString(), varName));
                    XmlNode refNode = refNodes[inx];
                    tranText = refNode.InnerText;
                }
                else if (dosEnvvarFormat)
                {
                    // An unset variable gives null here; string.Replace with a null replacement
                    // removes the token, so unset DOS variables vanish from the text.
                    tranText = Environment.GetEnvironmentVariable(varName);
                }
                else
                {
                    tranText = GetSymbolValue(varName, required, "TranslateText", localSymbols);
                }

                // Every occurrence of this token is replaced at once. The loop then rescans the
                // whole new text, so a substituted value that itself holds tokens is expanded too.
                text = text.Replace(value, tranText);
            }
            return text;
        }

        /// <summary>
        /// Shortcut with no XML node, index 0 and no local tables.
        /// </summary>
        public static string TranslateText(string text, bool required, bool includeDosFormat)
        {
            return TranslateText(text, null, 0, required, includeDosFormat);
        }

        /// <summary>
        /// Resolves one name in a fixed order: logical: paths, env: values, the GUID and CDT_ clock
        /// names, then local tables, the global user table and GetSystemSymbol. A null result means
        /// undefined: with required set it throws an ApplicationException naming caller and
        /// variable, otherwise it becomes an empty string. caller only labels that message and
        /// defaults to this method's name.
        /// </summary>
        public static string GetSymbolValue(string varName, bool required, string caller, params Hashtable[] localSymbols)
        {
            if (caller == null)
                caller = "GetSymbolValue";

            string tranText = string.Empty;
            if (varName.StartsWith("logical:"))
            {
                varName = varName.Substring(8);
                tranText = TranslateLogicalName(varName);
            }
            else if (varName.StartsWith("env:"))
            {
                varName = varName.Substring(4);

                switch (varName)
                {
                    case "MachineName":
                        tranText = Environment.MachineName;
                        break;
                    case "UserName":
                        UserDetails ud = new UserDetails();
                        tranText = ud.Username;
                        break;
                    case "CurrentDrive":
                        // "C:\" becomes "C:"; a UNC root has no colon at index 1 and is returned
                        // whole.
                        tranText = Path.GetPathRoot(Environment.CurrentDirectory);
                        if (tranText.Length > 1 && tranText[1] == ':')
                            tranText = tranText.Substring(0, 2);
                        break;
                    case "CurrentNetworkDrive":
                        // Turns a local drive into its administrative share on this machine: "C:\"
                        // gives "C", then "\\MACHINE\C$" with MACHINE the machine name. A current
                        // directory already on a UNC path returns its root unchanged.
                        tranText = Path.GetPathRoot(Environment.CurrentDirectory);
                        if (!tranText.StartsWith(@"\\"))
                        {
                            if (tranText.Length > 1 && tranText[1] == ':')
                                tranText = tranText.Substring(0, 1);
                            tranText = string.Format(@"\\{0}\{1}$", Environment.MachineName, tranText);
                        }
                        break;
                    case "CurrentDirectory":
                        tranText = Environment.CurrentDirectory;
                        break;
                    default:
                        // Any other env: name reads the environment variable; an unset one yields
                        // null, which the required check below handles.
                        tranText = Environment.GetEnvironmentVariable(varName);
                        break;
                }
            }
            else if (varName == "GUID")
                tranText = Guid.NewGuid().ToString();
            else if (varName == "CDT_Date")
            {
                // The CDT_ names read the clock on every call, so two different clock tokens in
                // one text can disagree if a second passes between their expansions.
                DateTime date = DateTime.Now;
                tranText = date.ToString("MM/dd/yyyy");
            }
            else if (varName == "CDT_Date2")
            {
                DateTime date = DateTime.Now;
                tranText = date.ToString("yyyyMMdd");
            }
            else if (varName == "CDT_Time")
            {
                DateTime date = DateTime.Now;
                tranText = date.ToString("HH:mm:ss");
            }
            else if (varName == "CDT_Time2")
            {
                DateTime date = DateTime.Now;
                tranText = date.ToString("HHmmss");
            }
            else if (varName == "CDT_Time3")
            {
                // CDT_Time3 adds milliseconds, giving nine digits.
                tranText = DateTime.Now.ToString("HHmmssfff");
            }
            else
            {
                // A symbol that resolves to an empty string counts as undefined, so an empty user
                // value lets the lookup fall through to the system table.
                tranText = GetUserSymbol(varName, localSymbols);
                if (tranText.Length == 0)
                    tranText = GetSystemSymbol(varName);
                if (tranText.Length == 0)
                    tranText = null;        // not defined
            }

            if (tranText == null)
            {
                if (required)
                    throw new ApplicationException(string.Format("{0}: environment variable '{1}' is not defined", caller, varName));
                else
                    tranText = string.Empty;
            }
            return tranText;
        }

        /// <summary>
        /// Maps a path of the form \\machine\disk\rest to a path on one of that machine's fixed
        /// disks, where disk is a volume label or a drive share such as C$. The machine is asked
        /// over WMI for its Win32_LogicalDisk entries with DriveType 3. Example: \\srv\c$\data\x is
        /// upper-cased to \\SRV\C$\DATA\X, C$ gives the alternate form C:, a disk named C: matches,
        /// and the result is C:\DATA\X. The whole result is upper case.
        /// </summary>
        public static string TranslateLogicalName(string logName)
        {
            // Both slash kinds are normalized and the path upper-cased, because the volume labels
            // below are upper-cased before comparison.
            logName = logName.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar).ToUpper();

            if (!logName.StartsWith(@"\\"))
                return logName;

            string[] parts = logName.Split(Path.DirectorySeparatorChar);
            if (parts.Length < 4)
                return logName;

            string machine = parts[2];
            string diskInfo = parts[3];
            string altDiskInfo = diskInfo;
            // A share like "D$" also matches the drive named "D:"; any other segment only matches
            // a volume label.
            if (diskInfo.Length > 1 && diskInfo[1] == '$')
                altDiskInfo = string.Format("{0}:", Char.ToUpper(diskInfo[0]));

            StringBuilder sb = new StringBuilder();
            int partIndex = 1;              // with no disk matched, parts[1] is empty: the path starts with \\ again
            ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\CIMV2", machine), null);
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType=3");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mo in queryCollection)
            {
                string volumeLabel = string.Empty;
                // A disk without a label is compared as "LOCAL DISK", so a path segment with that
                // text selects the first unlabeled fixed disk returned by the query.
                if (string.IsNullOrEmpty(Convert.ToString(mo["VolumeName"])))
                    volumeLabel = "Local Disk";
                else
                    volumeLabel = Convert.ToString(mo["VolumeName"]);
                volumeLabel = volumeLabel.ToUpper();

                string nodeName = Convert.ToString(mo["SystemName"]);
                string driveName = Convert.ToString(mo["Name"]);

                // The first disk matching by label or drive name wins; its drive name replaces the
                // machine and disk segments, and copying resumes at parts[4].
                if (diskInfo == volumeLabel || altDiskInfo == driveName)
                {
                    sb.Append(driveName);
                    partIndex = 4;
                    break;
                }
            }
            // Segments are joined with a backslash, whatever separator was used for splitting.
            for (; partIndex < parts.Length; partIndex++)
            {
                sb.Append(@"\");
                sb.Append(parts[partIndex]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the absolute form of path, resolved against the current directory when relative.
        /// On any failure, such as illegal characters, it shows a message box and returns null, so
        /// callers must handle null.
        /// </summary>
        public static string ConvertFilePath(string path)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                return dir.FullName;
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format("Failed to obtain physical directory path"));
            }
            return null;
        }

        /// <summary>
        /// Parses a "key:value" or "key=value" argument and returns value when the key part equals
        /// key exactly, case included, otherwise an empty string. A colon is searched before an
        /// equals sign, so "log=C:\a.txt" splits at the colon into "log=C" and returns empty for
        /// key log, while "log:C:\a.txt" returns "C:\a.txt".
        /// </summary>
        public static string GetArgument(string arg, string key)
        {
            int inx = arg.IndexOf(':');
            if (inx == -1)
                inx = arg.IndexOf('=');
            if (inx == -1)
                return string.Empty;

            string comparand = arg.Substring(0, inx);
            string value = arg.Substring(inx + 1);
            if (comparand == key)
                return value;

            return string.Empty;
        }

        /// <summary>
        /// Prefix test only, and case-sensitive. Unlike GetArgument it checks ':' and '='
        /// independently, so "log=C:\a.txt" passes here yet yields an empty value there.
        /// </summary>
        public static bool IsArgument(string arg, string key)
        {
            bool res = arg.StartsWith(key + ":");
            if (!res)
                res = arg.StartsWith(key + "=");

            return res;
        }

        /// <summary>
        /// Creates every missing folder on the directory part of fileName, one segment at a time;
        /// fileName itself is never created. Both slash kinds split segments, and empty segments
        /// from leading separators turn back into separators. For "C:\a\b\f.txt" it checks C:, C:\a
        /// and C:\a\b in turn, creating each one that is absent.
        /// </summary>
        public static void CheckFolders(string fileName)
        {
            string dirName = System.IO.Path.GetDirectoryName(fileName);
            // A bare file name has no directory part, so nothing is created.
            if (string.IsNullOrEmpty(dirName))
                return;

            bool funnyCasePath = false;    // to account for instances of creating new folder in network paths of something like '//server/share/Test'
            if (dirName.StartsWith(@"\\") || dirName.StartsWith(@"//"))
                funnyCasePath = true;
            int countOut = 0;
            StringBuilder folderBuilder = new StringBuilder();
            string[] folders = dirName.Split(new char[] { '\\', '/' });
            foreach (string folder in folders)
            {
                if (folder.Length == 0)
                    folderBuilder.Append(Path.DirectorySeparatorChar);
                else
                {
                    // A separator is added only after a named segment has been written; the
                    // empty-segment branch has already put the leading separators in place.
                    if (folderBuilder.Length > 0 && countOut > 0)
                        folderBuilder.Append(Path.DirectorySeparatorChar);
                    folderBuilder.Append(folder);
                    countOut++;
                    if (!funnyCasePath || countOut != 1)
                    {
                        if (!Directory.Exists(folderBuilder.ToString()))
                            Directory.CreateDirectory(folderBuilder.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Token-expands the name, then reports whether the folder exists; any exception from the
        /// check counts as absent.
        /// </summary>
        public static bool CheckFolder(string folderName)
        {
            folderName = TranslateText(folderName);

            try
            {
                return Directory.Exists(folderName);
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Check existance of a file
        /// </summary>
        /// <param name="fileName">Name of a file. May contain symbols when checking file and folder
        /// existance</param>
        /// <returns>True if file exists</returns>
        public static bool CheckFile(string fileName)
        {
            // Any exception during the test is treated as absent, so a malformed path returns
            // false rather than throwing.
            fileName = TranslateText(fileName);
            try
            {
                return File.Exists(fileName);
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Check if a folder is empty
        /// </summary>
        /// <param name="name">Folder's name</param>
        /// <returns>True if folder is empty or does not exist</returns>
        public static bool IsDirectoryEmpty(string name)
        {
            // Only files directly in the folder count. A folder holding just subfolders reports
            // empty, and a missing or unreadable folder also reports true.
            try
            {
                string[] allFiles = Directory.GetFiles(name, "*.*");
                return allFiles.Length == 0;
            }
            catch (Exception)
            {
            }

            return true;
        }
        /// <summary>
        /// Delete file. Exceptions are bubbled up to the caller
        /// </summary>
        /// <param name="fileName">File's un-qualified name</param>
        public static void DeleteFile(string fileName)
        {
            // Tokens are expanded first. Nothing here catches errors, so a missing folder or a
            // locked file surfaces to the caller; File.Delete itself accepts a missing file in an
            // existing folder.
            fileName = TranslateText(fileName);
            File.Delete(fileName);
        }

        /// <summary>
        /// Copies src to every comma-separated destination first and deletes it only afterwards, so
        /// a copy that throws leaves the source in place.
        /// </summary>
        public static void MoveFile(string src, string dest, bool required)
        {
            // dest can be comma separated
            foreach (string d in dest.Split(new char[] { ',' }))
                _copyFile(src, d, required);
            DeleteFile(src);
        }

        /// <summary>
        /// Unlike CopyFileEx and MoveFile, dest is used whole, so a comma in it stays part of the
        /// path.
        /// </summary>
        public static void CopyFile(string src, string dest, bool required)
        {
            _copyFile(src, dest, required);
        }

        public static void CopyFileEx(string src, string dest, bool required)
        {
            // dest can be comma separated
            foreach (string d in dest.Split(new char[] { ',' }))
                _copyFile(src, d, required);
        }

        /// <summary>
        /// Shared worker for the copy helpers. Both paths are token-expanded, the destination's
        /// folders are created, and an existing target is overwritten. A missing source file or
        /// folder is silent unless required, in which case it becomes an ApplicationException
        /// naming the source; every other error propagates unchanged.
        /// </summary>
        private static void _copyFile(string src, string dest, bool required)
        {
            src = TranslateText(src);
            dest = TranslateText(dest);
            // Folders are created before the copy, so a missing source can still leave new empty
            // destination folders behind.
            CheckFolders(dest);
            try
            {
                File.Copy(src, dest, true);
            }
            catch (FileNotFoundException )
            {
                if (required)
                    throw new ApplicationException(string.Format("the required source file '{0}'" +
                        " was not found, can't continue", src));
            }
            catch (DirectoryNotFoundException)
            {
                if (required)
                    throw new ApplicationException(string.Format("the required source file's folder '{0}'" +
                        " was not found, can't continue", src));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies src to each comma-separated destination that does not already hold the file,
        /// never overwriting. A destination ending in a separator names a folder: "C:\out\" has an
        /// empty file name, so the target becomes C:\out plus the source file name. These copies
        /// are required, so a missing source throws.
        /// </summary>
        public static void CopyWhenNoTarget(string src, string dest)
        {
            foreach (string d in dest.Split(','))
            {
                string srcDir = Path.GetDirectoryName(src);
                string srcName = Path.GetFileName(src);
                string destDir = Path.GetDirectoryName(d);
                string destName = Path.GetFileName(d);
                string target = d;
                if (destName.Length == 0)
                    target = Path.Combine(destDir, srcName);
                // CheckFile expands tokens itself, so tokens in the destination work for this test
                // as well as for the copy.
                if (CheckFile(target))
                    continue;

                _copyFile(src, target, true);
            }
        }

        /// <summary>
        /// Creates any missing folders, then writes the text, replacing an existing file. No token
        /// expansion is done here, so fileName must already be a real path.
        /// </summary>
        public static void CreateFile(string fileName, string output)
        {
            CheckFolders(fileName);
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                sw.Write(output);
                sw.Close();
            }
        }

        /// <summary>
        /// Same folder handling as the text overload; FileMode.Create truncates an existing file
        /// before the bytes are written.
        /// </summary>
        public static void CreateFile(string fileName, byte[] output)
        {
            CheckFolders(fileName);

            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(output);
                    bw.Close();
                }
                fs.Close();
            }
        }

        /// <summary>
        /// Returns baseFolder combined with subFolderName, or with a new GUID when subFolderName is
        /// empty. An existing folder is deleted and recreated empty only when both overwrite and
        /// clearIfExists are true. In every other case an existing folder is returned with its
        /// contents kept, and a missing one is created.
        /// </summary>
        public static string CreateTempFolder(string baseFolder, string subFolderName, bool overwrite, bool clearIfExists)
        {
            if (subFolderName.Length == 0)
                subFolderName = Guid.NewGuid().ToString();

            string target = Path.Combine(baseFolder, subFolderName);

            if (overwrite)
            {
                if (Directory.Exists(target))
                {
                    if (clearIfExists)
                        Directory.Delete(target, true);
                }
            }
            else
            {
                if (Directory.Exists(target))
                    return target;
            }
            Directory.CreateDirectory(target);
            return target;
        }

        /// <summary>
        /// Token-expands src and deletes it. A missing file or folder raises an
        /// ApplicationException only when required; other errors, such as a locked file, propagate.
        /// </summary>
        public static void DeleteFile(string src, bool required)
        {
            src = TranslateText(src);
            try
            {
                File.Delete(src);
            }
            catch (FileNotFoundException )
            {
                if (required)
                    throw new ApplicationException(string.Format("the required file '{0}'" +
                        " was not found, can't continue", src));
            }
            catch (DirectoryNotFoundException)
            {
                if (required)
                    throw new ApplicationException(string.Format("the required file's folder '{0}'" +
                        " was not found, can't continue", src));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the folder and everything in it after token expansion. A missing folder is
        /// ignored unless required. Any other error is rethrown when noUI is set; otherwise a
        /// Retry/Cancel box appears, where Retry runs the delete again and Cancel rethrows. The
        /// loop therefore ends only on success, a tolerated miss or a throw.
        /// </summary>
        public static void DeleteFolder(string src, bool required, bool noUI)
        {
            src = TranslateText(src);
            while (true)
            {
                try
                {
                    Directory.Delete(src, true);
                }
                catch (FileNotFoundException)
                {
                    if (required)
                        throw new ApplicationException(string.Format("the required folder '{0}'" +
                            " was not found, can't continue", src));
                }
                catch (DirectoryNotFoundException)
                {
                    if (required)
                        throw new ApplicationException(string.Format("the required folder '{0}'" +
                            " was not found, can't continue", src));
                }
                catch (Exception ex)
                {
                    if (noUI)
                        throw ex;

                    if (MessageBox.Show(string.Format("Error occured\r\n[{0}]", ex.Message), "DeleteFolder error",
                        MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                        continue; 
                    throw ex;
                }

                // Reached after a successful delete or a tolerated missing folder.
                break;
            }
        }

        /// <summary>
        /// Starts the token-expanded command with its own folder as working directory and waits up
        /// to five minutes. stdout is used, or stderr when stdout is empty. An empty logFileName
        /// discards the output, "-returnLog" returns it, and any other name writes it to that file
        /// through CreateFile. Every other path returns an empty string, including a process still
        /// running at the deadline, which is left running and unlogged.
        /// </summary>
        public static string RunProcess(string cmd, string logFileName, bool provideInput, params string[] args)
        {
            cmd = TranslateText(cmd);
            string folder = Path.GetDirectoryName(cmd);
            ProcessStartInfo startInfo = new ProcessStartInfo(cmd);
            StringBuilder argList = new StringBuilder();
            // Arguments are joined with single spaces and no quoting, so an argument containing
            // spaces must carry its own quotes.
            foreach (string arg in args)
            {
                if (argList.Length > 0)
                    argList.Append(" ");
                argList.Append(arg);
            }
            startInfo.Arguments = argList.ToString();
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = folder;
            // When set, standard input is redirected and a single empty line is written to it
            // after the start.
            if (provideInput)
                startInfo.RedirectStandardInput = true;
            Process p = Process.Start(startInfo);
            StreamReader outStream = p.StandardOutput;
            StreamReader errorStream = p.StandardError;
            // read while the process runs: a full pipe would stop it
            System.Threading.Tasks.Task<string> outText = outStream.ReadToEndAsync();
            System.Threading.Tasks.Task<string> errorText = errorStream.ReadToEndAsync();

            if (provideInput)
            {
                StreamWriter sw = p.StandardInput;
                sw.WriteLine();
            }

            // wait for up to 5 minutes
            p.WaitForExit(300 * 1000);
            // HasExited separates a finished run from a timeout; only a finished run reads the
            // output tasks, so Result never waits on a live process.
            if (p.HasExited)
            {
                string result = outText.Result;
                if (result.Length == 0)
                    result = errorText.Result;
                if (logFileName.Length > 0)
                {
                    if (logFileName == "-returnLog")
                        return result;
                    CreateFile(logFileName, result);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies the file into backupFolder under its own name, overwriting any earlier copy; a
        /// missing source is skipped without error.
        /// </summary>
        public static void DoBackup(string fileName, string backupFolder)
        {
            fileName = TranslateText(fileName);
            string name = Path.GetFileName(fileName);
            string target = Path.Combine(TranslateText(backupFolder), name);
            CopyFile(fileName, target, false);
        }

        /// <summary>
        /// Copies fileName into targetFolder under the same name; unlike DoBackup the copy is
        /// required, so a missing source throws.
        /// </summary>
        public static void DoRestore(string fileName, string targetFolder)
        {
            fileName = TranslateText(fileName);
            string name = Path.GetFileName(fileName);
            string target = Path.Combine(TranslateText(targetFolder), name);
            CopyFile(fileName, target, true);
        }
        /// <summary>
        /// Create a table
        /// </summary>
        /// <param name="columns">Columns specs in the form of "colName;size"</param>
        /// <returns>DataTable as the result</returns>
        public static DataTable CreateTable(params string[] columns)
        {
            // Each spec is "name" or "name;size", e.g. "Code;10" gives a column Code with
            // MaxLength 10. Split always returns at least one part, so every spec adds a column,
            // and a non-numeric size makes int.Parse throw. Columns keep the default string type.
            DataTable tab = new DataTable();
            foreach (string col in columns)
            {
                string[] parts = col.Split(';');
                if (parts.Length > 0)
                {
                    DataColumn dc = new DataColumn();
                    dc.ColumnName = parts[0];
                    if (parts.Length > 1)
                    {
                        int len = int.Parse(parts[1]);
                        dc.MaxLength = len;
                    }
                    tab.Columns.Add(dc);
                }
            }
            return tab;
        }
        /// <summary>
        /// Locate cell by cell's header name
        /// </summary>
        /// <param name="dv">Grid view</param>
        /// <param name="headerText">Cell's header name</param>
        /// <returns>Cell's actual name or empty string</returns>
        public static string FindCellByHeaderName(DataGridView dv, string headerText)
        {
            // Matches header text exactly and returns the first matching column's Name, which is
            // what row.Cells indexes by; an empty result means no header matched.
            foreach (DataGridViewColumn col in dv.Columns)
            {
                if (col.HeaderText == headerText)
                    return col.Name;
            }
            return string.Empty;
        }
        /// <summary>
        /// Retrieve cell's value by header name
        /// </summary>
        /// <param name="row">Grid view row</param>
        /// <param name="headerText">Header name</param>
        /// <returns>Cell's value or null</returns>
        public static object GetCellValueByHeaderName(DataGridViewRow row, string headerText)
        {
            // Resolves the column through the row's owning grid, so the row must belong to a grid.
            DataGridView dv = row.DataGridView;
            string colName = FindCellByHeaderName(dv, headerText);
            if (colName.Length == 0)
                return null;
            DataGridViewCell cell = row.Cells[colName];
            return cell.Value;
        }
        /// <summary>
        /// Locate column value in a grid
        /// </summary>
        /// <param name="dv">Grid view</param>
        /// <param name="colName">Column's name</param>
        /// <param name="val">Value to look for</param>
        /// <returns>True if found</returns>
        public static bool FindColumnValue(DataGridView dv, string colName, string val)
        {
            // Comparison goes through GetStringValue, which turns a null cell or unknown column
            // into an empty string, so searching for "" matches such rows.
            foreach (DataGridViewRow row in dv.Rows)
            {
                if (GetStringValue(row, colName) == val)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Populate grid
        /// </summary>
        /// <param name="dv">Grid view</param>
        /// <param name="dt">Data</param>
        /// <param name="columnSpecs">Column specifications in the form of "targetCol=sourceCol". Alternatively numeric or
        /// bool or datetime source columns can be formatted in the form of "targetCol=sourceCol:[expanded]"</param>
        public static void PopulateGrid(DataGridView dv, DataTable dt, params string[] columnSpecs)
        {
            // Clears the grid and adds one row per table row, filling only the columns named in
            // the specs parsed by GenericGridItem. "Created=CreatedOn:expanded" writes a DateTime
            // as MM/dd/yyyy HH:mm:ss.fff text, "Status='New'" writes the literal New in every row,
            // and "Name=Name" copies the value as is. A null table leaves the grid cleared.
            dv.Rows.Clear();
            if (dt == null)
                return;

            List<GenericGridItem> items = new List<GenericGridItem>();
            foreach (string colSpec in columnSpecs)
            {
                items.Add(new GenericGridItem(colSpec));
            }

            // AddRange(o1, o2, ...) approach of grid population doesn't work if grid has more columns than
            // the length of the supplied object array - it just truncates the grid to the length of the object
            // array

            foreach (DataRow row in dt.Rows)
            {
                // Rows are added empty and filled cell by cell, so grid columns without a spec
                // stay blank.
                int dr = dv.Rows.Add();
                foreach (GenericGridItem item in items)
                {
                    if (item.Literal)
                        dv.Rows[dr].Cells[item.GridColName].Value = item.TabColName;
                    else
                    {
                        // An unknown source column makes the DataRow indexer throw, which stops
                        // the fill part way with the rows added so far kept.
                        object obj = row[item.TabColName];
                        if (obj.GetType() == typeof(DateTime))
                        {
                            if (item.Format == GenericGridItem.GridItemFormat.expanded)
                            {
                                DateTime date = (DateTime)obj;
                                dv.Rows[dr].Cells[item.GridColName].Value = date.ToString("MM/dd/yyyy HH:mm:ss.fff");
                            }
                            else
                                dv.Rows[dr].Cells[item.GridColName].Value = obj;
                        }
                        else
                            dv.Rows[dr].Cells[item.GridColName].Value = obj;
                    }
                }
            }
            // Selects the first cell of the last row; the grid must hold at least one row here,
            // which a grid that allows adding rows supplies through its new-row line.
            dv.CurrentCell = dv.Rows[dv.Rows.Count - 1].Cells[0];
        }

        /// <summary>
        /// Populate grid with user object (properties of an object). Multi dimensional arrays are not supported
        /// </summary>
        /// <param name="dv">Grid view</param>
        /// <param name="userObj">Object</param>
        /// <param name="clearGrid">True = clear grid first</param>
        public static void PopulateGrid(DataGridView dv, object userObj, bool clearGrid = true)
        {
            // Shows one row per public property of the object, with the property name in the first
            // grid column and its value as text in the second, so the grid needs at least two
            // columns. Types not handled below, such as enums or nested objects, show an empty
            // value. With clearGrid false the rows are appended after existing ones.
            if (clearGrid)
                dv.Rows.Clear();
            if (userObj == null)
                return;

            Type ty = userObj.GetType();

            PropertyInfo[] props = ty.GetProperties();

            foreach (PropertyInfo prop in props)
            {
                int dr = dv.Rows.Add();
                string strVal = string.Empty;
                Type vty = prop.PropertyType;

                if (vty == typeof(string))
                    strVal = (string)prop.GetValue(userObj);
                else if (vty == typeof(int) || vty == typeof(short) || vty == typeof(long))
                {
                    // All three integer widths are widened to Int64, so none of them can overflow.
                    long intVal = Convert.ToInt64(prop.GetValue(userObj));
                    strVal = intVal.ToString();
                }
                else if (vty == typeof(double))
                {
                    double dblVal = (double)prop.GetValue(userObj);
                    strVal = dblVal.ToString();
                }
                else if (vty == typeof(float))
                {
                    float fltVal = (float)prop.GetValue(userObj);
                    strVal = fltVal.ToString();
                }
                else if (vty == typeof(byte))
                {
                    byte byteVal = (byte)prop.GetValue(userObj);
                    strVal = byteVal.ToString();
                }
                else if (vty == typeof(char))
                {
                    char charVal = (char)prop.GetValue(userObj);
                    strVal = new string(new char[] { charVal });
                }
                else if (vty == typeof(bool))
                {
                    bool boolVal = (bool)prop.GetValue(userObj);
                    strVal = boolVal.ToString();
                }
                else if (vty == typeof(byte[]))
                {
                    // Bytes are written as two-digit lowercase hex joined by commas: {1, 255}
                    // gives "01,ff".
                    byte[] bArr = (byte[])prop.GetValue(userObj);
                    StringBuilder sb = new StringBuilder();
                    foreach (byte bb in bArr)
                    {
                        if (sb.Length > 0)
                            sb.Append(",");
                        sb.AppendFormat("{0:x2}", bb);
                    }
                    strVal = sb.ToString();
                }
                else if (vty == typeof(char[]))
                {
                    char[] cArr = (char[])prop.GetValue(userObj);
                    StringBuilder sb = new StringBuilder();
                    foreach (char cc in cArr)
                    {
                        if (sb.Length > 0)
                            sb.Append(",");
                        sb.AppendFormat("{0}", cc);
                    }
                    strVal = sb.ToString();
                }
                else if (vty == typeof(DateTime))
                {
                    DateTime date = (DateTime)prop.GetValue(userObj);
                    // Year first with slashes and milliseconds, unlike the month-first expanded
                    // format of the table overload.
                    strVal = date.ToString("yyyy/MM/dd HH:mm:ss.fff");
                }

                dv.Rows[dr].Cells[0].Value = prop.Name;
                dv.Rows[dr].Cells[1].Value = strVal;
            }
            // As in the table overload, the grid must hold at least one row for this selection.
            dv.CurrentCell = dv.Rows[dv.Rows.Count - 1].Cells[0];
        }
        /// <summary>
        /// Populate a combo box
        /// </summary>
        /// <param name="cb">Combo box</param>
        /// <param name="dt">Data</param>
        /// <param name="columnSpecs">Names of the source columns whose values are added</param>
        public static void PopulateComboBox(ComboBox cb, DataTable dt, params string[] columnSpecs)
        {
            // Every row adds one item per listed column, in column order within row order, so two
            // columns yield two separate items per row rather than a combined text. Items are the
            // raw cell objects, DBNull included.
            cb.Items.Clear();
            if (dt == null)
                return;

            foreach (DataRow row in dt.Rows)
            {
                foreach (string spec in columnSpecs)
                {
                    cb.Items.Add(row[spec]);
                }
            }
        }
        /// <summary>
        /// Populate a combo box
        /// </summary>
        /// <param name="cb">Combo box</param>
        /// <param name="dt">Data</param>
        /// <param name="columnSpecs">Names of the source columns whose values are added</param>
        public static void PopulateComboBox(ToolStripComboBox cb, DataTable dt, params string[] columnSpecs)
        {
            // Same filling as the ComboBox overload, for a toolbar combo box.
            cb.Items.Clear();
            if (dt == null)
                return;

            foreach (DataRow row in dt.Rows)
            {
                foreach (string spec in columnSpecs)
                {
                    cb.Items.Add(row[spec]);
                }
            }
        }
        /// <summary>
        /// Populate a list box
        /// </summary>
        /// <param name="lb">List box</param>
        /// <param name="dt">Data</param>
        /// <param name="columnSpecs">Names of the source columns whose values are added</param>
        public static void PopulateListBox(ListBox lb, DataTable dt, params string[] columnSpecs)
        {
            // Same filling rule: one raw item per listed column per row.
            lb.Items.Clear();
            if (dt == null)
                return;

            foreach (DataRow row in dt.Rows)
            {
                foreach (string spec in columnSpecs)
                {
                    lb.Items.Add(row[spec]);
                }
            }
        }

        /// <summary>
        /// Returns the zero-based position of the first row whose value, read as text through
        /// GetStringValue, equals value exactly, or -1. A missing column reads as empty text, so
        /// searching for "" then matches row 0.
        /// </summary>
        public static int FindString(DataTable tab, string colName, string value)
        {
            int inx = 0;
            foreach (DataRow row in tab.Rows)
            {
                string strVal = GetStringValue(row, colName);
                if (strVal == value)
                    return inx;
                inx++;
            }

            return -1;
        }

        /// <summary>
        /// Grid version returning row.Index of the first match; null cells read as "", so an empty
        /// search value matches the first such row.
        /// </summary>
        public static int FindString(DataGridView grid, string colName, string value)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                string strVal = GetStringValue(row, colName);
                if (strVal == value)
                    return row.Index;
            }

            return -1;
        }

        /// <summary>
        /// Return string value of the data row's column specified by name
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colName">Column's name</param>
        /// <returns>Value</returns>
        public static string GetStringValue(DataRow r, string colName)
        {
            // DBNull and a missing column give an empty string; byte arrays are decoded as UTF-8,
            // and any other value goes through Convert.ToString.
            try
            {
                object obj = r[colName];
                if (obj.GetType() == typeof(DBNull))
                    return string.Empty;
                if (obj.GetType() == typeof(byte[]))
                    return Encoding.UTF8.GetString((byte[])obj);
                return Convert.ToString(obj);
            }
            catch (Exception )
            {
            }

            return string.Empty;
        }
        /// <summary>
        /// Return string value of the data row's column specified by index
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colIndex">Column's index</param>
        /// <returns>Value</returns>
        public static string GetStringValue(DataRow r, int colIndex)
        {
            // Index variant; an index out of range also ends in an empty string.
            try
            {
                object obj = r[colIndex];
                if (obj.GetType() == typeof(DBNull))
                    return string.Empty;
                if (obj.GetType() == typeof(byte[]))
                    return Encoding.UTF8.GetString((byte[])obj);
                return Convert.ToString(obj);
            }
            catch (Exception )
            {
            }

            return string.Empty;
        }
        /// <summary>
        /// Return DateTime value of the data row's column specified by name
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colName">Column's name</param>
        /// <returns>Value</returns>
        public static DateTime GetDatetimeValue(DataRow r, string colName)
        {
            // DBNull, a missing column and any non-DateTime value, date text included, all give
            // DateTime.MinValue, so callers cannot tell them apart.
            try
            {
                object obj = r[colName];
                if (obj.GetType() == typeof(DBNull))
                    return DateTime.MinValue;
                return (DateTime)obj;
            }
            catch (Exception )
            {
            }

            return DateTime.MinValue;
        }
        /// <summary>
        /// Return DateTime value of the data row's column specified by index
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colIndex">Column's index</param>
        /// <returns>Value</returns>
        public static DateTime GetDatetimeValue(DataRow r, int colIndex)
        {
            // Same results as the name overload, by column index.
            try
            {
                object obj = r[colIndex];
                if (obj.GetType() == typeof(DBNull))
                    return DateTime.MinValue;
                return (DateTime)obj;
            }
            catch (Exception )
            {
            }

            return DateTime.MinValue;
        }
        /// <summary>
        /// Return string value of the grid column specified by name
        /// </summary>
        /// <param name="r">Grid row</param>
        /// <param name="colName">Column's name</param>
        /// <returns>Value</returns>
        public static string GetStringValue(DataGridViewRow r, string colName)
        {
            // A null cell value makes GetType throw and the catch returns an empty string, as it
            // does for an unknown column name.
            string strVal;
            try
            {
                object obj = r.Cells[colName].Value;
                if (obj.GetType() == typeof(int))
                    strVal = obj.ToString();
                else
                    strVal = Convert.ToString(obj);
            }
            catch (Exception)
            {
                strVal = string.Empty;
            }
            return strVal;
        }
        /// <summary>
        /// Return string value of the grid column specified by index
        /// </summary>
        /// <param name="r">Grid row</param>
        /// <param name="colIndex">Column's index</param>
        /// <returns>Value</returns>
        public static string GetStringValue(DataGridViewRow r, int colIndex)
        {
            // Index variant with the same empty-string results for null cells or bad indexes.
            string strVal;
            try
            {
                object obj = r.Cells[colIndex].Value;
                if (obj.GetType() == typeof(int))
                    strVal = obj.ToString();
                else
                    strVal = Convert.ToString(obj);
            }
            catch (Exception)
            {
                strVal = string.Empty;
            }
            return strVal;
        }
        /// <summary>
        /// Return numeric value of the data row's column specified by name
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colName">Column's name</param>
        /// <returns>Value</returns>
        public static int GetNumericValue(DataRow r, string colName, int def)
        {
            // Accepts int, long, bool (true 1, false 0) and decimal, which is truncated toward
            // zero: 3.9 gives 3 and -3.9 gives -3. A long outside the int range overflows in
            // Convert.ToInt32 and the catch returns def; double, short, string and DBNull also
            // give def.
            try
            {
                object obj = r[colName];
                if (obj.GetType() == typeof(DBNull))
                    return def;
                if (obj.GetType() == typeof(int) || obj.GetType() == typeof(long))
                    return Convert.ToInt32(obj);
                if (obj.GetType() == typeof(bool))
                    return (bool)obj ? 1 : 0;
                if (obj.GetType() == typeof(decimal))
                    return decimal.ToInt32((decimal)obj);
                return def;
            }
            catch (Exception)
            {
            }
            return def;
        }
        /// <summary>
        /// Return numeric value of the data row's column specified by index
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colIndex">Column's index</param>
        /// <returns>Value</returns>
        public static int GetNumericValue(DataRow r, int colIndex, int def)
        {
            // Index variant of the same conversion rules.
            try
            {
                object obj = r[colIndex];
                if (obj.GetType() == typeof(DBNull))
                    return def;
                if (obj.GetType() == typeof(int) || obj.GetType() == typeof(long))
                    return Convert.ToInt32(obj);
                if (obj.GetType() == typeof(bool))
                    return (bool)obj ? 1 : 0;
                if (obj.GetType() == typeof(decimal))
                    return decimal.ToInt32((decimal)obj);
                return def;
            }
            catch (Exception)
            {
            }
            return def;
        }
        /// <summary>
        /// Return numeric value of the data row's column specified by index
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colIndex">Column's index</param>
        /// <returns>Value</returns>
        public static double GetDoubleValue(DataRow r, int colIndex, double def)
        {
            // decimal, int, long, double and float are converted; short, string and any other type
            // return def, as do DBNull and a bad index.
            try
            {
                object obj = r[colIndex];
                if (obj.GetType() == typeof(DBNull))
                    return def;
                if (obj.GetType() == typeof(decimal))
                    return decimal.ToDouble((decimal)obj);
                if (obj.GetType() == typeof(int) || obj.GetType() == typeof(long) || obj.GetType() == typeof(double) || obj.GetType() == typeof(float))
                    return Convert.ToDouble(obj);
                return def;
            }
            catch (Exception)
            {
            }
            return def;
        }
        /// <summary>
        /// Return numeric value of the data row's column specified by name
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colName">Column's name</param>
        /// <returns>Value</returns>
        public static double GetDoubleValue(DataRow r, string colName, double def)
        {
            // Name variant of the same conversion rules.
            try
            {
                object obj = r[colName];
                if (obj.GetType() == typeof(DBNull))
                    return def;
                if (obj.GetType() == typeof(decimal))
                    return decimal.ToDouble((decimal)obj);
                if (obj.GetType() == typeof(int) || obj.GetType() == typeof(long) || obj.GetType() == typeof(double) || obj.GetType() == typeof(float))
                    return Convert.ToDouble(obj);
                return def;
            }
            catch (Exception)
            {
            }
            return def;
        }
        /// <summary>
        /// Return boolean value of the data row's column specified by index
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colIndex">Column's index</param>
        /// <returns>Value</returns>
        public static bool GetBooleanValue(DataRow r, int colIndex, bool def)
        {
            // An int counts as true only when it equals 1, so 2 is false; a bool is taken as is,
            // and long, string and other types return def.
            try
            {
                object obj = r[colIndex];
                if (obj.GetType() == typeof(DBNull))
                    return def;
                if (obj.GetType() == typeof(int))
                    return (int)obj == 1;
                if (obj.GetType() == typeof(bool))
                    return (bool)obj;
                return def;
            }
            catch (Exception)
            {
            }
            return def;
        }
        /// <summary>
        /// Return boolean value of the data row's column specified by name
        /// </summary>
        /// <param name="r">Data row</param>
        /// <param name="colName">Column's name</param>
        /// <returns>Value</returns>
        public static bool GetBooleanValue(DataRow r, string colName, bool def)
        {
            // Name variant of the same rules.
            try
            {
                object obj = r[colName];
                if (obj.GetType() == typeof(DBNull))
                    return def;
                if (obj.GetType() == typeof(int))
                    return (int)obj == 1;
                if (obj.GetType() == typeof(bool))
                    return (bool)obj;
                return def;
            }
            catch (Exception)
            {
            }
            return def;
        }
        /// <summary>
        /// Invoke a windows control
        /// </summary>
        /// <param name="ctrl">Control to invoke</param>
        /// <param name="evt">Event to run</param>
        /// <param name="list">Event's arguments</param>
        /// <returns>Event's result or null</returns>
        public static object InvokeWindowsControl(Control ctrl, Delegate evt, params object[] list)
        {
            // Control.Invoke runs the delegate on the control's UI thread and waits for it. Any
            // exception, from the delegate or from Invoke itself, is swallowed and reported as
            // null, which is also a legal delegate result.
            try
            {
                return ctrl.Invoke(evt, list);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Reads a value under HKEY_CURRENT_USER. A missing subkey throws an ApplicationException,
        /// while a missing value yields def and a non-string value fails the cast and yields def
        /// too.
        /// </summary>
        public static string ReadRegistryStringKey(string path, string key, string def)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(path);
            if (rk == null)
                throw new ApplicationException(string.Format("Registry path [{0}] can't be located", path));
            try
            {
                return (string)rk.GetValue(key, def);
            }
            catch (Exception)
            {
            }

            return def;
        }
        /// <summary>
        /// Only a DWORD, stored as int, casts successfully. A missing value comes back null and
        /// fails the unboxing, and that case, a QWORD or a string value all yield def; a missing
        /// subkey throws.
        /// </summary>
        public static int ReadRegistryNumericKey(string path, string key, int def)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(path);
            if (rk == null)
                throw new ApplicationException(string.Format("Registry path [{0}] can't be located", path));
            try
            {
                return (int)rk.GetValue(key);
            }
            catch (Exception)
            {
            }

            return def;
        }
        /// <summary>
        /// Creates the subkey path under HKEY_CURRENT_USER when absent and opens it for writing.
        /// SetValue picks the registry kind from the value's .NET type, so an int is stored as a
        /// DWORD that ReadRegistryNumericKey can read back.
        /// </summary>
        public static void WriteRegistryKey(string path, string key, object val)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(path))
            {
                rk.SetValue(key, val);
            }
        }
        /// <summary>
        /// True only for text that parses as an Int32 in the current culture: "1.5" and
        /// "3000000000" both fail.
        /// </summary>
        public static bool IsNumeric(string str)
        {
            if (str == null)
                return false;
            if (str.Length == 0)
                return false;
            int dummy;
            return int.TryParse(str, out dummy);
        }
        /// <summary>
        /// Parses with double.Parse in the current culture. Null, empty or unparsable text returns
        /// -1, which cannot be told apart from the text "-1".
        /// </summary>
        public static double GetNumericValue(string value)
        {
            if (value == null || value.Length == 0)
                return -1;
            try
            {
                return double.Parse(value);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Strict parse that trims and ignores case, so " True " is true. Null or empty is false,
        /// and anything else, "yes" included, throws; IsValidBoolean is the lenient counterpart.
        /// </summary>
        public static bool GetBooleanValue(string value)
        {
            if (value == null || value.Length == 0)
                return false;
            string newVal = value.Trim().ToLower();
            if (newVal == "true")
                return true;
            if (newVal == "false")
                return false;
            throw new ApplicationException(string.Format(
                "GetBooleanValue: invalid value '{0}' has been encountered, can't proceed",
                newVal));
        }

        /// <summary>
        /// Detects a sharing violation by the wording of the exception message, so it only
        /// recognizes messages containing both of these English phrases.
        /// </summary>
        public static bool IsResourceLocked(Exception ex)
        {
            if (ex.Message.IndexOf("The process cannot access the") != -1 &&
                ex.Message.IndexOf("because it is being used by another process") != -1)
                return true;
            return false;
        }

        private static Mutex _singleInstance;       // held while the program runs

        /// <summary>
        /// Returns true for the first caller of a given mutex name. If OpenExisting finds the name,
        /// another holder exists and the result is false. If opening throws, a mutex owned by this
        /// thread is created and kept in _singleInstance. Any exception from OpenExisting, not only
        /// a missing name, takes that first-instance path.
        /// </summary>
        public static bool IsSingleInstance(string name)
        {
            try
            {
                Mutex.OpenExisting(name);
            }
            catch
            {
                _singleInstance = new Mutex(true, name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses with DateTime.Parse in the current culture; empty text returns false without
        /// parsing.
        /// </summary>
        public static bool IsDateTime(string txt)
        {
            if (txt.Length == 0)
                return false;
            try
            {
                DateTime dt = DateTime.Parse(txt);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Builds a target name from a source name and a rename pattern of the command-line copy
        /// kind. Literal pattern characters are copied and consume one source character, but a
        /// source period is consumed only by a pattern period. '?' copies one source character and
        /// skips any period but the last. '*' copies until the next pattern character matches or a
        /// second period is met. Example: "report.txt" with "*.bak" copies "report", stops at the
        /// last period, and gives "report.bak".
        /// </summary>
        public static string TranslateWildcard(string sourceFileNameString, string destFileNameString)
        {
            char[] destFileNameChars = destFileNameString.ToCharArray();
            char[] sourceFileNameChars = sourceFileNameString.ToCharArray();
            StringBuilder generatedFileNameBuilder = new StringBuilder();
            int sourcePeriodIndex = sourceFileNameString.LastIndexOf(".");
            int destPeriodIndex = destFileNameString.LastIndexOf(".");

            int periodCount = 0;
            int inputIndex = 0;
            int destIndex = 0;
            while (destIndex < destFileNameChars.Length)
            {
                char destChar = destFileNameChars[destIndex++];
                if (destChar == '?')
                {
                    if (inputIndex < sourceFileNameChars.Length)
                    {
                        if (sourceFileNameChars[inputIndex] == '.')
                        {
                            if (inputIndex == sourcePeriodIndex)
                                generatedFileNameBuilder.Append(sourceFileNameChars[inputIndex++]);
                        }
                        else
                            generatedFileNameBuilder.Append(sourceFileNameChars[inputIndex++]);
                    }
                }
                else if (destChar == '*')
                {
                    while (true)
                    {
                        if (inputIndex >= sourceFileNameChars.Length)
                            break;

                        // Stops before copying when the source character equals the next pattern
                        // character; if that is the pattern's last period, the source position
                        // must also be its last period. So "a.b.txt" with "*.x" keeps "a.b" and
                        // gives "a.b.x".
                        if (destIndex < destFileNameChars.Length && sourceFileNameChars[inputIndex] == destFileNameChars[destIndex] &&
                            (destIndex != destPeriodIndex || inputIndex == sourcePeriodIndex))
                            break;
                        if (sourceFileNameChars[inputIndex] == '.')
                        {
                            // A second period met inside one star run ends it; periodCount is
                            // reset so a later star starts afresh.
                            if (periodCount > 0)
                            {
                                periodCount = 0;
                                break;
                            }
                            periodCount++;
                            generatedFileNameBuilder.Append(sourceFileNameChars[inputIndex++]);
                        }

                        generatedFileNameBuilder.Append(sourceFileNameChars[inputIndex++]);
                    }
                }
                else
                {
                    // Literal characters replace source characters one for one, but only a pattern
                    // period steps over a source period, which keeps name and extension aligned.
                    generatedFileNameBuilder.Append(destChar);
                    if (inputIndex < sourceFileNameChars.Length)
                    {
                        if (sourceFileNameChars[inputIndex] == '.')
                        {
                            if (destChar == '.')
                            {
                                inputIndex++;
                                periodCount++;
                            }
                        }
                        else
                            inputIndex++;
                    }
                }
            }
            return generatedFileNameBuilder.ToString();
        }

        /// <summary>
        /// Built-in names are computed from the clock or a new GUID on each call and win over a
        /// table entry of the same name; other names come from _systemSymbols, and an unknown name
        /// gives an empty string. GetSymbolValue reaches this method only after the user tables
        /// come back empty, and its own GUID and CDT_ names are handled before that.
        /// </summary>
        public static string GetSystemSymbol(string name)
        {
            if (name == "Guid")
                return Guid.NewGuid().ToString();

            if (name == "Date1")
            {
                DateTime date = DateTime.Now;
                return date.ToString("MM/dd/yyyy");
            }

            if (name == "Date2")
            {
                DateTime date = DateTime.Now;
                return date.ToString("yyyyMMdd");
            }

            if (name == "Time1")
            {
                DateTime date = DateTime.Now;
                return date.ToString("HH:mm:ss");
            }

            if (name == "Time2")
            {
                DateTime date = DateTime.Now;
                return date.ToString("HHmmss");
            }

            if (name == "DateTime1")
            {
                DateTime date = DateTime.Now;
                return date.ToString("MM/dd/yyyy HH:mm:ss");
            }

            // DateTime2 joins date and time with an underscore, a form usable in file names.
            if (name == "DateTime2")
                return DateTime.Now.ToString("yyyyMMdd_HHmmss");

            string symVal = (string)_systemSymbols[name];
            if (symVal == null)
                return string.Empty;
            return symVal;
        }
        /// <summary>
        /// A null or empty value removes the name, so the table never stores empty text and
        /// GetSymbolValue sees the name as undefined.
        /// </summary>
        public static void SetSystemSymbol(string name, string val)
        {
            if (val == null || val.Length == 0)
            {
                _systemSymbols.Remove(name);
                return;
            }

            _systemSymbols[name] = val;
        }
        /// <summary>
        /// Reverse of expansion: replaces every occurrence of the first symbol value found in str
        /// with its ${name} token, searching system symbols before user symbols. Only one symbol is
        /// substituted per call, and because Hashtable order is unspecified, which of several
        /// contained values wins is not fixed. With a system symbol Root set to C:\work,
        /// "C:\work\a.txt" becomes "${Root}\a.txt". The setters keep empty values out, so no entry
        /// matches every string.
        /// </summary>
        public static string MatchSymbol(string str)
        {
            foreach (string name in _systemSymbols.Keys)
            {
                string val = (string)_systemSymbols[name];
                if (str.Contains(val))
                {
                    return str.Replace(val, string.Format("${{{0}}}", name));
                }
            }
            foreach (string name in _userSymbols.Keys)
            {
                string val = (string)_userSymbols[name];
                if (str.Contains(val))
                {
                    return str.Replace(val, string.Format("${{{0}}}", name));
                }
            }
            return str;
        }

        /// <summary>
        /// Passing null as the params array leaves only the global table to search.
        /// </summary>
        public static string GetUserSymbol(string name)
        {
            return GetUserSymbol(name, null);
        }
        /// <summary>
        /// Local tables are tried in the given order and the first non-null entry wins, even an
        /// empty one; only when all of them miss is the global user table consulted. A name found
        /// nowhere gives an empty string.
        /// </summary>
        public static string GetUserSymbol(string name, params Hashtable[] localSymbols)
        {
            string symVal = null;

            // check local symbols first
            if (localSymbols != null && localSymbols.Length > 0)
            {
                foreach (Hashtable symbs in localSymbols)
                {
                    symVal = (string)symbs[name];
                    if (symVal != null)
                        break;
                }
            }

            // then check global scope
            if (symVal == null)
                symVal = (string)_userSymbols[name];

            if (symVal == null)
                return string.Empty;

            return symVal;
        }
        /// <summary>
        /// Null or empty removes the global entry, as SetSystemSymbol does for its table.
        /// </summary>
        public static void SetUserSymbol(string name, string val)
        {
            if (val == null || val.Length == 0)
            {
                _userSymbols.Remove(name);
                return;
            }

            _userSymbols[name] = val;
        }

        /// <summary>
        /// Reads an appSettings value through AppSettingsReader, which throws when the key is
        /// absent. With required true, the default, that exception is rethrown; def is returned
        /// only when required is false.
        /// </summary>
        public static string GetConfigString(string key, string def = null, bool required = true)
        {
            try
            {
                AppSettingsReader asr = new AppSettingsReader();
                return (string)asr.GetValue(key, typeof(string));
            }
            catch (Exception ex)
            {
                if (required)
                    throw ex;
            }
            return def;
        }

        /// <summary>
        /// A missing key or a value that does not convert to bool throws when required and
        /// otherwise yields false.
        /// </summary>
        public static bool GetConfigBoolean(string key, bool required)
        {
            try
            {
                AppSettingsReader asr = new AppSettingsReader();
                return (bool)asr.GetValue(key, typeof(bool));
            }
            catch (Exception ex)
            {
                if (required)
                    throw ex;
            }
            return false;
        }

        /// <summary>
        /// The value must convert to Int32; failure rethrows when required, otherwise def is
        /// returned.
        /// </summary>
        public static int GetConfigNumeric(string key, int def, bool required)
        {
            try
            {
                AppSettingsReader asr = new AppSettingsReader();
                return (int)asr.GetValue(key, typeof(int));
            }
            catch (Exception ex)
            {
                if (required)
                    throw ex;
            }
            return def;
        }
        /// <summary>
        /// Returns the text between the first st and the first end after it, markers excluded: body
        /// "&lt;a&gt;x&lt;/a&gt;" with "&lt;a&gt;" and "&lt;/a&gt;" gives "x". A missing marker
        /// gives an empty string, the same result as an empty span.
        /// </summary>
        public static string ExtractText(string body, string st, string end)
        {
            int stInx = body.IndexOf(st);
            if (stInx == -1)
                return string.Empty;
            // The end search begins after the whole start marker, so the two markers never
            // overlap.
            int endInx = body.IndexOf(end, stInx + st.Length);
            if (endInx == -1)
                return string.Empty;
            return body.Substring(stInx + st.Length, endInx - stInx - st.Length);
        }

        /// <summary>
        /// Splits on the last slash of either kind. Unlike Path.GetDirectoryName, a string with no
        /// separator is returned whole: "a/b\c" gives "a/b" and "file.txt" gives "file.txt".
        /// </summary>
        public static string GetDirectoryName(string str)
        {
            int inx = str.LastIndexOfAny(new char[] { '\\', '/' });
            if (inx == -1)
                return str;
            return str.Substring(0, inx);
        }

        /// <summary>
        /// Counterpart of GetDirectoryName: "a/b\c" gives "c", and a trailing separator gives an
        /// empty string.
        /// </summary>
        public static string GetFileName(string str)
        {
            int inx = str.LastIndexOfAny(new char[] { '\\', '/' });
            if (inx == -1)
                return str;
            return str.Substring(inx + 1);
        }

        /// <summary>
        /// Accepts ASCII letters, digits and underscore, plus any whitespace, tabs and line breaks
        /// included, when allowSpace is set. The pattern uses '*', so an empty name also passes.
        /// </summary>
        public static bool IsProperSymbolName(string name, bool allowSpace = false)
        {
            string pattern = "^[a-zA-Z0-9_]*$";
            if (allowSpace)
                pattern = "^[a-zA-Z0-9_\\s]*$";
            Regex regex = new Regex(pattern);
            if (regex.IsMatch(name))
                return true;
            return false;
        }

        /// <summary>
        /// Applies a spec such as "sel-bg:Navy|sel-fg:White|rw-bg:Beige" to the grid, passing each
        /// color text to Color.FromName. Each part must contain exactly one colon or it is ignored.
        /// ro-bg and rw-bg both set the cell background and the grid background; unknown keys and
        /// foreground keys change nothing here.
        /// </summary>
        public static void SetGridColors(DataGridView grid, string colors)
        {
            if (colors.Length == 0)
                return;
            string[] parts = colors.Split(new char[] { '|' });
            foreach (string part in parts)
            {
                string[] args = part.Split(new char[] { ':' });
                if (args.Length == 2)
                {
                    Color cc = System.Drawing.Color.FromName(args[1]);
                    switch (args[0])
                    {
                        case "sel-bg":
                            grid.DefaultCellStyle.SelectionBackColor = cc;
                            break;
                        case "sel-fg":
                            grid.DefaultCellStyle.SelectionForeColor = cc;
                            break;
                        case "ro-bg":
                        case "rw-bg":
                            grid.DefaultCellStyle.BackColor = cc;
                            grid.BackgroundColor = cc;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Expects exactly two parts, e.g. "rw-bg:White|rw-fg:Black"; any other count changes
        /// nothing. Background keys set BackColor and foreground keys set ForeColor. A part without
        /// a colon makes args[1] throw, and the exception reaches the caller.
        /// </summary>
        public static void SetControlColors(Control ctrl, string colors)
        {
            if (colors.Length == 0)
                return;
            string[] parts = colors.Split(new char[] { '|' });

            if (parts.Length != 2)
                return;

            foreach (string part in parts)
            {
                string[] args = part.Split(new char[] { ':' });
                Color cc = System.Drawing.Color.FromName(args[1]);
                switch (args[0])
                {
                    case "ro-bg":
                    case "rw-bg":
                        ctrl.BackColor = cc;
                        break;
                    case "ro-fg":
                    case "rw-fg":
                        ctrl.ForeColor = cc;
                        break;
                }
            }
        }

        /// <summary>
        /// Takes a single "key:color" spec and returns the color for any of the four ro/rw bg/fg
        /// keys, or def for an empty spec or another key. A spec without a colon throws.
        /// </summary>
        public static Color GetColor(string colors, Color def)
        {
            if (colors.Length == 0)
                return def;
            string[] args = colors.Split(new char[] { ':' });
            Color cc = System.Drawing.Color.FromName(args[1]);
            switch (args[0])
            {
                case "ro-bg":
                case "rw-bg":
                    return cc;
                case "ro-fg":
                case "rw-fg":
                    return cc;
            }
            return def;
        }

        /// <summary>
        /// Runs path as an XPath query from node and returns the InnerText of the first match, or
        /// the named attribute's value when type is given. A missing node, a missing attribute and
        /// an invalid query all give null; only UserCancelException is let through.
        /// </summary>
        public static string FindValue(XmlNode node, string path, string type)
        {
            string value = null;

            try
            {
                XmlNode tn = node.SelectSingleNode(path);

                if (type == null)
                    value = tn.InnerText;
                else
                {
                    XmlAttribute xa = tn.Attributes[type];
                    if (xa != null)
                        value = xa.Value;
                }
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            return value;
        }

        /// <summary>
        /// Same lookup on node itself, without a query.
        /// </summary>
        public static string FindValue(XmlNode node, string type)
        {
            string value = null;

            try
            {
                if (type == null)
                    value = node.InnerText;
                else
                {
                    XmlAttribute xa = node.Attributes[type];
                    if (xa != null)
                        value = xa.Value;
                }
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            return value;
        }

        /// <summary>
        /// An XmlDocument is an XmlNode, so this calls the three-argument FindValue. Missing values
        /// and text that int.Parse rejects both return def.
        /// </summary>
        public static int FindValueNumber(XmlDocument xml, string path, string type, int def)
        {
            int n = -1;
            try
            {
                string val = FindValue(xml, path, type);
                if (val != null)
                    n = int.Parse(val);
                else
                    n = def;
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception)
            {
                n = def;
            }
            return n;
        }

        /// <summary>
        /// Node variant with the same def rules.
        /// </summary>
        public static int FindValueNumber(XmlNode node, string type, int def)
        {
            int n = -1;
            try
            {
                string val = FindValue(node, type);
                if (val != null)
                    n = int.Parse(val);
                else
                    n = def;
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception)
            {
                n = def;
            }
            return n;
        }
        /// <summary>
        /// Accepts the yes/no/true/false forms of IsValidBoolean after trimming; unrecognized text
        /// leaves false. A missing value makes FindValue return null, Trim then throws, and the
        /// catch also leaves false.
        /// </summary>
        public static bool FindValueBoolean(XmlDocument xml, string path, string type)
        {
            bool b = false;
            try
            {
                string s = FindValue(xml, path, type).Trim();
                IsValidBoolean(s, ref b);
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            return b;
        }

        /// <summary>
        /// Node variant with the same results.
        /// </summary>
        public static bool FindValueBoolean(XmlNode node, string type)
        {
            bool b = false;
            try
            {
                string s = FindValue(node, type).Trim();
                IsValidBoolean(s, ref b);
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            return b;
        }
        // returns true if val is a valid xml/html value ("[no]", "no", "[false]", "false", "[yes], "yes" etc..., returns related
        // value in 'b' and true. If invalid, returns false and doesn't affect 'b'. 
        public static bool IsValidBoolean(string val, ref bool b)
        {
            // Compares case-insensitively but does not trim, so callers trim first; " yes" is
            // rejected.
            if (val != null)
            {
                val = val.ToLower();
                if (val == "[no]" || val == "no" || val == "[false]" || val == "false")
                {
                    b = false;
                    return true;
                }
                else if (val == "[yes]" || val == "yes" || val == "[true]" || val == "true")
                {
                    b = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the trimmed value with DateTime.Parse in the current culture. A missing value
        /// throws at Trim and, like unparsable text, leaves DateTime.MinValue.
        /// </summary>
        public static DateTime FindValueDate(XmlDocument xml, string path, string type)
        {
            DateTime date = DateTime.MinValue;
            try
            {
                string s = FindValue(xml, path, type).Trim();
                if (s != null)
                    date = DateTime.Parse(s);
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            return date;
        }
        /// <summary>
        /// Node variant with the same MinValue results.
        /// </summary>
        public static DateTime FindValueDate(XmlNode node, string type)
        {
            DateTime date = DateTime.MinValue;
            try
            {
                string s = FindValue(node, type).Trim();
                if (s != null)
                    date = DateTime.Parse(s);
            }
            catch (UserCancelException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            return date;
        }

        /// <summary>
        /// Expands tokens in the name and returns the whole file as text. Any failure, including a
        /// missing file, returns an empty string unless required, in which case the exception is
        /// rethrown; an empty file also returns an empty string.
        /// </summary>
        public static string GetFileData(string fName, bool required = false)
        {
            try
            {
                string fileName = TranslateText(fName);
                using (StreamReader sr = new StreamReader(fileName))
                {
                    string data = sr.ReadToEnd();
                    sr.Close();
                    return data;
                }
            }
            catch (Exception ex)
            {
                if (required)
                    throw ex;
            }
            return string.Empty;
        }

        // given an all upper case or an all lower case name, convert it to sentence case:
        //   SOME_NAME -> SomeName
        //   some_name -> SomeName
        public static string ConvertSymbolName(string name)
        {
            // Lower-cases the name, then upper-cases the first letter of each word. newUpperCount
            // counts characters since a word start and underscoreCount counts characters seen; an
            // underscore after other characters is dropped and starts a new word. So "a__b" gives
            // "AB". A leading underscore is kept and the letter after it stays lower: "_ab" gives
            // "_ab".
            StringBuilder sb = new StringBuilder();

            char[] cc = name.ToLower().ToArray();
            int newUpperCount = 0;
            int underscoreCount = 0;

            foreach (char c in cc)
            {
                if (c == '_')
                {
                    if (underscoreCount++ == 0)
                    {
                        sb.Append(c);
                        newUpperCount++;
                    }
                    else
                        newUpperCount = 0;
                    continue;
                }

                if (newUpperCount++ == 0)
                    sb.Append(char.ToUpper(c));
                else
                    sb.Append(c);
                underscoreCount++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// One parsed PopulateGrid column spec of the form "gridColumn=source". The source is a
        /// table column name, optionally followed by ":expanded", or a literal in single or double
        /// quotes whose inner text is written into every row. The colon test comes first, so a
        /// quoted literal holding a colon, as in "T='12:00'", is read as column '12 with format 00'
        /// and not as a literal.
        /// </summary>
        private class GenericGridItem
        {
            public bool Literal;
            public GridItemFormat Format;
            public string GridColName = string.Empty;
            public string TabColName = string.Empty;

            public GenericGridItem(string colSpec)
            {
                // A spec without '=' makes parts[1] throw; text after a second '=' is dropped.
                string[] parts = colSpec.Split('=');
                GridColName = parts[0];
                TabColName = parts[1];
                if (TabColName.IndexOf(":") != -1)
                {
                    parts = TabColName.Split(':');
                    TabColName = parts[0];
                    string format = parts[1].Trim().ToLower();
                    // Any suffix other than expanded leaves Format at its default, invalid, so the
                    // value is written unformatted.
                    if (format == "expanded")
                        Format = GridItemFormat.expanded;
                }
                else if (TabColName.StartsWith("'") || TabColName.StartsWith("\""))
                {
                    // Removes the first and last characters, whatever the last one is.
                    TabColName = TabColName.Substring(1, TabColName.Length - 2);
                    Literal = true;
                }
            }

            /// <summary>
            /// invalid is the zero default and means the value is written as it comes from the
            /// table.
            /// </summary>
            public enum GridItemFormat
            {
                invalid = 0,
                expanded = 1,
            }
        }
    }
}

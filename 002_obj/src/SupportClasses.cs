/*
 * Shared helpers used across the program: server and path settings, base64 text conversion, and a
 * timestamped file log. ResourceHelper picks either a local root or a server drive plus root
 * folder, then joins the relative path onto it. LogMaster sends each message to whichever Logger
 * is set, or to Trace when none is. The two profile classes only pass their fields to the base and
 * set their item type name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace GenericUtilities
{
    public delegate object EventNotification(object sender, object data);

    public class UserCancelException : Exception
    {
        public UserCancelException(string message = "Cancelled by user") : base(message)
        {
        }
    }

    public class ServerInfo
    {
        public ServerInfo()
        {
        }

        /// <summary>
        /// Copies the four strings one by one; a null src throws NullReferenceException.
        /// </summary>
        public ServerInfo(ServerInfo src)
        {
            Type = src.Type;
            IpAddress = src.IpAddress;
            Username = src.Username;
            Password = src.Password;
        }

        // "access", "sql", "oracle" or "xengine"
        public string Type { get; set; } = string.Empty;
        public string IpAddress { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }

    public class ResourceHelper
    {
        public enum ReferenceType { ipAddress, aliasName }

        public ResourceHelper(ReferenceType refType)
        {
            RefType = refType;
        }

        public ReferenceType RefType { get; set; }
        public ConnectionInfo ConnInfo { get; } = new ConnectionInfo();
        public string LocalRoot { get; set; } = string.Empty;
        public string XESRoot { get; set; } = string.Empty;
        public string DrivePath { get; set; } = string.Empty;
        public string RootFolder { get; set; } = string.Empty;

        // local: under LocalRoot; otherwise under the server's DrivePath + RootFolder
        public string BuildPath(bool local, string relPath)
        {
            // DrivePath and RootFolder are joined by plain concatenation, so the separator must
            // come from one of them: "/mnt/" + "xes" with relPath "a.xml" gives "/mnt/xes/a.xml".
            // A rooted relPath makes Path.Combine return relPath alone.
            return Path.Combine(local ? LocalRoot : DrivePath + RootFolder, relPath);
        }

        public string BuildPathEx(bool local, string tag, string root, string relPath)
        {
            // Unlike BuildPath, the tag becomes a folder between the root and relPath, and root is
            // ignored when local is true: LocalRoot "/home/u", tag "rules" and relPath "a.xml"
            // give "/home/u/rules/a.xml".
            return Path.Combine(local ? LocalRoot : root, tag, relPath);
        }
    }

    public class Security
    {
        public string Decode(string text)
        {
            return ConvertFromBase64(text);
        }

        public static string ConvertToBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static string ConvertFromBase64(string text)
        {
            // Null counts as empty and gives an empty string; text that is not valid base64 throws
            // FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(text ?? string.Empty));
        }
    }

    public class Logger
    {
        string _fileName;

        public Logger(string fileName)
        {
            _fileName = fileName;
        }

        public void Write(string text)
        {
            // Each call opens the file, appends one line and closes it, creating the file if
            // needed; the "/" in the format is the current culture's date separator.
            File.AppendAllText(_fileName, string.Format("{0:yyyy/MM/dd HH:mm:ss} {1}{2}", DateTime.Now, text, Environment.NewLine));
        }
    }

    public static class LogMaster
    {
        public static Logger Logger { get; set; }

        public static void Write(string text)
        {
            if (Logger != null)
                Logger.Write(text);
            else
                Trace.WriteLine(text);
        }
    }
}

namespace DatabaseUtilities
{
    public class RightProfile : GenericUtilities.GenericProfile
    {
        public RightProfile(string id, string name, bool removed = false)
            : base(id, name, removed)
        {
            _itemTypeName = "Right";
        }
    }

    public class RoleProfile : GenericUtilities.GenericProfile
    {
        public RoleProfile(string id, string name, bool admin = false, bool removed = false)
            : base(id, name, removed)
        {
            _itemTypeName = "Role";
            Admin = admin;
        }

        public bool Admin { get; set; }
    }
}

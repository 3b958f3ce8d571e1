/*
 * Holds the current and previous database connection descriptions. Initialize fills the current
 * one from configuration keys when none was assigned, then stores a new ConnectionInfo built from
 * it as the previous one.
 */
using System;
using System.Linq;
using GenericUtilities;

namespace DbServices
{
    public class ConnectionSettings
    {
        private ConnectionInfo _connInfo;
        /// <summary>
        /// Set at the end of Initialize from _connInfo, so it reflects the values present when
        /// Initialize last ran.
        /// </summary>
        private ConnectionInfo _oldConnInfo;

        private bool _changed = true;

        public ConnectionSettings()
        {
        }

        public ConnectionInfo ConnInfo
        {
            get { return _connInfo; }
            set { _connInfo = value; }
        }
        public ConnectionInfo OldConnInfo
        {
            get { return _oldConnInfo; }
            set { _oldConnInfo = value; }
        }

        /// <summary>
        /// An info assigned through ConnInfo before this call is kept as is, and the configuration
        /// is not read.
        /// </summary>
        public void Initialize()
        {
            // if the connection info does not exist, get it from file
            if (null == _connInfo) // get info from config file
            {
                _connInfo = new ConnectionInfo();
                _connInfo.Server.Type = Utilities.TranslateText(Utilities.GetConfigString("db_type"));
                _connInfo.Server.IpAddress = Utilities.TranslateText(Utilities.GetConfigString("db_server"));
                // Catalog and credentials use the three-argument overload, unlike type and server.
                // Every string value passes through TranslateText before it is stored.
                _connInfo.Catalog = Utilities.TranslateText(Utilities.GetConfigString("db_catalog", "", false));
                _connInfo.Server.Username = Utilities.TranslateText(Utilities.GetConfigString("db_username", "", false));
                _connInfo.Server.Password = Utilities.TranslateText(Utilities.GetConfigString("db_password", "", false));
                _connInfo.Trusted = Utilities.GetConfigBoolean("db_trusted", false);
                Security securityInstance = new Security();

            }
            // save the old value
            _oldConnInfo = new ConnectionInfo(_connInfo);

        }
    }
}

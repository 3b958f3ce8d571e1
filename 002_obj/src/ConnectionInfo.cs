/*
 * Holds the settings for one database connection: a ServerInfo, an alias, a catalog, a
 * trusted-login flag and purchase and product flags. From these it derives a display reference
 * name. Reading RefName both returns that name and stores it in RefNameUsed, so RefNameUsed holds
 * the result of the last read that matched a known server type.
 */
using System;

namespace GenericUtilities
{
    public class ConnectionInfo
    {
        ServerInfo _server;
        string _aliasName = string.Empty;
        string _catalog = string.Empty;
        bool _trusted = false;
        string _refNameUsed = string.Empty;
        bool _productSpecific;
        Utilities.PurchaseType _purchaseType;

        /// <summary>
        /// With a source, this builds a new ServerInfo from the source's server and takes the
        /// source's alias, catalog, trusted flag and stored reference name. Without a source, it
        /// starts from an empty ServerInfo.
        /// </summary>
        public ConnectionInfo(ConnectionInfo src = null)
        {
            if (src != null)
            {
                _server = new ServerInfo(src._server);
                _aliasName = src._aliasName;
                _catalog = src._catalog;
                _trusted = src._trusted;
                _refNameUsed = src._refNameUsed;
            }
            else
                _server = new ServerInfo();
        }

        public Utilities.PurchaseType Purchase
        {
            get { return _purchaseType; }
            set { _purchaseType = value; }
        }

        public ServerInfo Server
        {
            get { return _server; }
        }

        public string AliasName
        {
            get { return _aliasName; }
            set { _aliasName = value; }
        }

        public string Catalog
        {
            get { return _catalog; }
            set { _catalog = value; }
        }

        public bool Trusted 
        {
            get { return _trusted; }
            set { _trusted = value; }
        }

        public string RefNameUsed
        {
            get { return _refNameUsed; }
            // A null is stored as an empty string, so callers can read Length without a null
            // check.
            set { _refNameUsed = (value == null ? string.Empty : value); }
        }

        public bool ProductSpecific
        {
            get { return _productSpecific; }
            set { _productSpecific = value; }
        }

        /// <summary>
        /// Picks a format by the server type string, matched case-sensitively. For example, type
        /// "sql" with alias "Main", address "srv1" and catalog "Sales" gives "Main: srv1_Sales".
        /// Any other type returns "UNKNOWN" and leaves RefNameUsed as it was.
        /// </summary>
        public string RefName
        {
            get
            {
                string s;

                switch (_server.Type)
                {
                    case "access":
                        // For "access", the address field is passed through
                        // Utilities.TranslateText and only the file-name part of the result is
                        // shown.
                        s = Utilities.TranslateText(_server.IpAddress);
                        return _refNameUsed = string.Format("{0}: {1}", _aliasName, System.IO.Path.GetFileName(s));

                    case "sql":
                        return _refNameUsed = string.Format("{0}: {1}_{2}", _aliasName, _server.IpAddress, _catalog);

                    case "oracle":
                        return _refNameUsed = string.Format("{0}: {1}_{2}", _aliasName, _server.IpAddress, _server.Username);

                    case "xengine":
                        return _refNameUsed = string.Format("{0}: {1}", _aliasName, _server.IpAddress);

                    default:
                        return "UNKNOWN";
                }
            }
        }
    }
}

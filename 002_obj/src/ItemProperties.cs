using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace GenericUtilities
{
    /// <summary>
    ///     Wrapper class for XML nodes that are presumed to hold name/value pairs
    ///     <para>
    ///         These are properties accessible by name/key and carry string values
    ///     </para>
    ///     <para>
    ///         The base node name/path is configurable, default base node name is properties
    ///     </para>
    /// </summary>
    public class ItemProperties : XmlHelper
    {
        protected bool _useProperties = true;
        // base nodes
        protected string _folder = string.Empty;
        protected XmlNode _packageNode;
        // nodes under base
        protected XmlNode _rootNode;

        // properties/data
        protected Dictionary<string, string> _properties = new Dictionary<string, string>();
        protected XmlNode _navigationNode;
        protected XmlNode _debuggingNode;
        protected string _baseNodePath;
        protected string _baseNodeName;

        /// <summary>
        /// Creates the wrapper with the given base node name
        /// </summary>
        /// <param name="baseNodeName">properties</param>
        public ItemProperties(string baseNodeName = "properties")
        {
            // Name and path start the same; the path is what the lookups use.
            _baseNodeName = baseNodeName;
            _baseNodePath = baseNodeName;
        }

        public string BaseNodePath
        {
            get { return _baseNodePath; }
            set { _baseNodePath = value; }
        }

        public string BaseNodeName
        {
            get { return _baseNodeName; }
            set { _baseNodeName = value; }
        }

        #region accessors

        /// <summary>
        ///     Get/set string value for the given key
        /// </summary>
        /// <value>property value</value>
        public string this[string key]
        {
            get
            {
                string val = null;
                if (_properties.TryGetValue(key, out val))
                    return val;

                return null;
            }
            // A null value removes the key. Any non-null assignment marks the set changed, even
            // when the value is the same.
            set
            {
                string val = null;
                // if invalid (i.e. null value) key is given - remove the key from properties
                if (value == null)
                {
                    if (_properties.TryGetValue(key, out val))
                    {
                        _properties.Remove(key);
                        _changed = true;
                    }
                }
                else
                {
                    if (!_properties.TryGetValue(key, out val))
                    {
                        _properties.Add(key, value);
                        _changed = true;
                    }
                    else
                    {
                        // delete first
                        _properties.Remove(key);

                        // now assign
                        _properties.Add(key, value);
                        _changed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Replacing the dictionary does not mark the set changed.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        /// <summary>
        /// Containing folder
        /// </summary>
        public string Folder
        {
            get { return _folder; }
        }

        public bool UseProperties
        {
            get { return _useProperties; }
            set { _useProperties = value; }
        }

        #endregion accessors

        // Higher level functions

        #region main

        /// <summary>
        ///     Loads a given file - Load Item Properties into memory
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>true if all OK</returns>
        public override bool Load(string fileName)
        {
            string newFile = Utilities.TranslateText(fileName);
            string newFolder = Path.GetDirectoryName(newFile);
            if (!newFolder.EndsWith("/") && !newFolder.EndsWith("\\"))
                newFolder += "/";
            Utilities.CheckFolders(newFolder);

            _fileName = newFile;

            _folder = Path.GetDirectoryName(_fileName);

            if (base.Load(_fileName))
            {
                _getProperties();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both null text and text that throws while parsing give an empty document and return
        /// true. Only a false result from the base loader returns false.
        /// </summary>
        public override bool LoadXml(string text = null)
        {
            try
            {
                if (text != null)
                {
                    if (!base.LoadXml(text))
                        return false;
                }
                else
                {
                    _xml = new XmlDocument();
                }
            }
            catch (Exception)
            {
                _xml = new XmlDocument();
            }

            _getProperties();
            return true;
        }

        /// <summary>
        /// Writes the pending changes into the XML but leaves _changed set, so a later Save still
        /// writes them.
        /// </summary>
        public string GetText()
        {
            if (_changed)
                _setProperties();

            return XML.OuterXml;
        }

        /// <summary>
        /// Writes only when something changed.
        /// </summary>
        public virtual void Save(string fileName = null)
        {
            if (_changed)
            {
                _setProperties();
                Update(fileName);
            }
            _changed = false;
        }

        public virtual void GetProperties()
        {
            _getProperties();
        }

        /// <summary>
        /// A missing key reads as an empty string here, where the indexer returns null.
        /// </summary>
        public string GetValue(string key)
        {
            string val = this[key];
            if (val == null)
                return "";

            return val;
        }

        #endregion main

        /// <summary>
        /// Rebuilds the dictionary from the XML. If the base node is missing, it is created,
        /// appended to the document (becoming its root when the document is empty) and written
        /// through Update at once. Loading always leaves _changed false.
        /// </summary>
        protected void _getProperties()
        {
            // if not set to use properties - exit
            if (!_useProperties)
                return;

            _properties.Clear();

            // get root node and its children
            _rootNode = _xml.SelectSingleNode(_baseNodePath);
            // Looks first from the document itself, then relative to the root element.
            if (_rootNode == null && _xml.DocumentElement != null)
                _rootNode = _xml.DocumentElement.SelectSingleNode(_baseNodePath);    // under another root element
            if (_rootNode == null)
            {
                _rootNode = _xml.CreateElement(_baseNodePath);
                (_xml.DocumentElement ?? (XmlNode)_xml).AppendChild(_rootNode);
                // save the document
                Update(null);
            }
            else
            {
                string key, val;
                foreach (XmlNode n in _rootNode.SelectNodes("*"))   // elements; a comment is no property
                {
                    key = n.Name;
                    val = n.InnerText;
                    if (!_properties.ContainsKey(key))      // the first of two, as SetItemNode writes it
                        _properties.Add(key, val);
                }
            }

            _changed = false;
        }

        /// <summary>
        /// Relies on _rootNode, which is set only by loading, so the properties must have been
        /// loaded first.
        /// </summary>
        protected void _setProperties()
        {
            // if not set to use properties - exit
            if (!_useProperties)
                return;

            foreach (KeyValuePair<string, string> kvp in _properties)
                SetItemNode(_rootNode, kvp.Key, kvp.Value);

            // the keys removed from the properties leave the file too
            for (int i = _rootNode.ChildNodes.Count - 1; i >= 0; i--)
                if (_rootNode.ChildNodes[i].NodeType == XmlNodeType.Element && !_properties.ContainsKey(_rootNode.ChildNodes[i].Name))
                    _rootNode.RemoveChild(_rootNode.ChildNodes[i]);
        }
    }
}

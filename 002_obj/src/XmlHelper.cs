/*
 * Wraps an XmlDocument and a current node to read typed values and attributes by XPath, and to
 * write values back while creating missing elements along a slash-separated path. Readers take an
 * explicit node or fall back on the current node. The key-only overloads set the current node from
 * the document on first use, so later calls start there. Writes set Changed, and Update saves to
 * the remembered file name. Each load clears XmlResolver, so external references are not resolved.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

namespace GenericUtilities
{
  public class XmlHelper
  {
    #region Member Variables
    protected XmlNode _node;
    protected XmlDocument _xml;
    protected bool _changed = false;
    protected string _fileName = string.Empty;
    protected string _errorMessage = string.Empty;
    #endregion

    #region Constructors
    public XmlHelper() {}

    /// <summary>
    /// Unlike LoadXml, this throws when the text is not well-formed.
    /// </summary>
    public XmlHelper(string xmlText)
    {
      _xml = new XmlDocument();
      _xml.XmlResolver = null;
      _xml.LoadXml(xmlText);
    }
    #endregion

    #region Properties
    public bool Changed
    {
      get{return _changed;}
      set{_changed = value;}
    }
    #endregion

    /// <summary>
    /// The file name is stored before loading, so it is kept even if loading fails. Any failure
    /// returns false with no message.
    /// </summary>
    public virtual bool Load(string fileName)
    {
      bool rc = false;
      _xml = new XmlDocument();
      _xml.XmlResolver = null;
      try
      {
        _xml.Load(_fileName = fileName);
        rc = true;
      }
      catch (Exception) {}

      return rc;
    }

    public virtual bool LoadXml(string text)
    {
      _xml = new XmlDocument();
      _xml.XmlResolver = null;
      try
      {
        _xml.LoadXml(text);
        return true;
      }
      catch (Exception) {}

      return false;
    }

    public XmlNode Node
    {
      get { return _node; }
      set { _node = value; }
    }

    public XmlDocument XML
    {
      get { return _xml; }
      set { _xml = value; }
    }

    public string FileName
    {
      get { return _fileName; }
      set { _fileName = value; }
    }

    public string ErrorMessage
    {
      get { return _errorMessage; }
      set { _errorMessage = value; }
    }

    public string GetStringValue(bool required)
    {
      if (_node == null)
      {
        if (required) throw new System.ApplicationException("XmlNode element is null, GetStringValue(1) can't proceed");
        return string.Empty;
      }
      else
      {
        return _node.InnerText;
      }
    }

    /// <summary>
    /// Without a current node, key runs against the document and its match becomes the current
    /// node, which lasts for later calls; the value is then that node's own text. With a current
    /// node, key is a path relative to it.
    /// </summary>
    public string GetStringValue(string key, bool required)
    {
      if (_node == null)
      {
        if (key == null || key.Length == 0)
        {
          throw new System.ApplicationException("XmlNode element is null, GetStringValue(2) can't proceed");
        }
      }

      if (_node == null)
      {
        _node = _xml.SelectSingleNode(key);
        if (_node == null)
        {
          if (required) throw new System.ApplicationException("XmlNode element is null, GetStringValue(2) can't proceed");
          return "";
        }
        return GetStringValue(_node,"",required);     // the key found the node already
      }

      return GetStringValue(_node,key,required);
    }

    /// <summary>
    /// An empty key reads the node itself. A missing node gives an empty string, or throws when
    /// required.
    /// </summary>
    public string GetStringValue(XmlNode node, string key, bool required)
    {
      XmlNode tempNode = key.Length > 0 ? node.SelectSingleNode(key) : node;
      if (tempNode == null) 
      {
        if (required)
        {
          throw new System.ApplicationException(string.Format("GetStringValue: can't locate node {0}",key));
        }
        return string.Empty;
      }
      else
      {
        return tempNode.InnerText;
      }
    }

    public bool GetBooleanValue(XmlNode node, string key, bool required)
    {
      // Empty text gives false. Any other text must be a word GetBoolean accepts, or it throws.
      string tempValue = GetStringValue(node,key,required).Trim();
      return (tempValue.Length > 0 && GetBoolean(tempValue));
    }

    /// <summary>
    /// Parses with the invariant culture and thousands separators, so "1,234.5" reads as 1234.5.
    /// Empty or unparsable text gives -1, the same as a stored -1.
    /// </summary>
    public double GetNumericValue(XmlNode node, string key, bool required)
    {
      string tempValue = GetStringValue(node,key,required).Trim();
      if (tempValue.Length > 0)
      {
        double rc = -1;
        if (double.TryParse(tempValue,NumberStyles.Float | NumberStyles.AllowThousands,CultureInfo.InvariantCulture,out rc))
        {
          return rc;
        }
      }
      return -1;
    }

    public double GetNumericAttr(XmlNode node, string key, string attr, bool required)
    {
      return GetNumericAttr(node,key,attr,-1,required);
    }
    /// <summary>
    /// Returns def for a missing node or attribute, for blank text, or for text that does not
    /// parse.
    /// </summary>
    public double GetNumericAttr(XmlNode node, string key, string attr, int def, bool required)
    {
      string val = GetStringAttr(node,key,attr,required).Trim();
      if (val.Length > 0)
      {
        double dVal = def;
        if (double.TryParse(val,NumberStyles.Float | NumberStyles.AllowThousands,CultureInfo.InvariantCulture,out dVal))
        {
          return dVal;
        }
      }
      return def;
    }

    /// <summary>
    /// Same current-node behaviour as GetStringValue(key, required), but returns the named
    /// attribute.
    /// </summary>
    public string GetStringAttr(string key, string attr, bool required)
    {
      if (_node == null)
      {
        if (key == null || key.Length == 0)
        {
          throw new System.ApplicationException("XmlNode element is null, GetStringAttr(3) can't proceed");
        }
      }

      if (_node == null)
      {
        _node = _xml.SelectSingleNode(key);
        if (_node == null)
        {
          if (required) throw new System.ApplicationException("XmlNode element is null, GetStringAttr(3) can't proceed");
          return string.Empty;
        }
        return GetStringAttr(_node,"",attr,string.Empty,required);     // the key found the node already
      }

      return GetStringAttr(_node,key,attr,string.Empty,required);
    }

    public string GetStringAttr(XmlNode node, string key, string attr, bool required)
    {
      return GetStringAttr(node,key,attr,string.Empty,required);
    }
    /// <summary>
    /// A missing node or attribute yields def, or throws when required. An attribute that is
    /// present but empty returns empty, not def.
    /// </summary>
    public string GetStringAttr(XmlNode node, string key, string attr, string def, bool required)
    {
      XmlNode tempNode = key.Length > 0 ? node.SelectSingleNode(key) : node;
      if (tempNode == null) 
      {
        if (required)
        {
          throw new System.ApplicationException(string.Format("Can't locate node [{0}]",key));
        }
        else
        {
          return def;
        }
      }

      XmlAttribute tempAttr = tempNode.Attributes[attr];
      if (tempAttr == null)
      {
        if (required)
        {
          throw new System.ApplicationException(string.Format("Can't locate attribute [{0}] for node [{1}]",attr,key));
        }
        else 
        {
          return def;
        }
      }

      return tempAttr.Value;
    }

    public bool IsAttr(XmlNode node, string key, string attr)
    {
      XmlNode tempNode = key.Length > 0 ? node.SelectSingleNode(key) : node;
      if (tempNode == null) 
      {
        return false;
      }

      XmlAttribute tempAttr = tempNode.Attributes[attr];
      if (tempAttr == null)
      {
        return false;
      }

      return true;
    }

    public bool IsValue(XmlNode node, string key)
    {
      XmlNode tempNode = key.Length > 0 ? node.SelectSingleNode(key) : node;
      if (tempNode == null) 
      {
        return false;
      }

      return true;
    }

    public bool GetBooleanAttr(string key, string attr, bool required, bool def = false)
    {
      return GetBooleanAttr(_node,key,attr,required,def);
    }

    /// <summary>
    /// A missing or blank attribute gives def. Any other text goes through GetBoolean.
    /// </summary>
    public bool GetBooleanAttr(XmlNode node, string key, string attr, bool required, bool def = false)
    {
      string tempValue = GetStringAttr(node,key,attr,required).Trim();
      if (tempValue.Length > 0) return GetBoolean(tempValue);
      return def;
    }

    /// <summary>
    /// Case-insensitive: accepts true, 1 and yes, and false, 0 and no. Anything else throws
    /// ApplicationException.
    /// </summary>
    public bool GetBoolean(string val)
    {
      val = val.ToLower();
      if (val == "true" || val == "1" || val == "yes")
      {
        return true;
      }
      else if (val == "false" || val == "0" || val == "no")
      {
        return false;
      }
      else 
      {
        throw new System.ApplicationException(string.Format("Invalid boolean value {0} detected",val));
      }
    }

    /// <summary>
    /// DateTime.Parse follows the current culture and throws on bad text. Empty text gives
    /// DateTime.MinValue.
    /// </summary>
    public DateTime GetDateTime(XmlNode node, string key, bool required)
    {
      string tempVal = GetStringValue(node,key,required).Trim();

      if (tempVal.Length > 0)
      {
        return DateTime.Parse(tempVal);
      }

      return DateTime.MinValue;
    }

    public XmlNode SetItemNode(string itemName,string val)
    {
      return SetItemNode(_node,itemName,string.Empty,val);
    }

    public XmlNode SetItemNode(XmlNode tempNode, string itemName,string val)
    {
      return SetItemNode(tempNode,itemName,string.Empty,val);
    }

    public XmlNode SetItemNode(XmlNode tempNode, string itemName,string attr, string val, bool forceAdd = false)
    {
      itemName = _adjustItemName(tempNode,itemName);

      XmlAttribute tempAttr;

      if (itemName.Length > 0)
      {
        string name;
        string[] tokens;
        int count;
        int index;
        bool adding;


        name = itemName;
        tokens = name.Split(new char[] {'/'});
        count = tokens.Count(t => t.Length > 0);     // index counts the same tokens
        index = 0;

        foreach(string token in tokens)
        {
          if (token.Length == 0) continue;
          index++;
          if (tempNode == null) tempNode = _node;
          if (tempNode == null) tempNode = _xml.DocumentElement;
          
          adding = false;
          if (forceAdd && index == count) adding = true;

          tempNode = GetNode(tempNode,token,index == count ? attr : null,val,adding);     // the attribute is the last element's
        }
      }

      if (attr == null || attr.Length == 0)
      {
        tempNode.InnerText = val;
      }
      else
      {
        tempAttr = tempNode.Attributes[attr];
        if (tempAttr == null && _xml != null)
        {
          tempAttr = _xml.CreateAttribute(attr);
          tempNode.Attributes.Append(tempAttr);
        }
        if (tempAttr != null)
        {
          tempAttr.Value = val;
        }
      }

      _changed = true;
      return tempNode;
    }

    /// <summary>
    /// Hook that lets a subclass rewrite the path before SetItemNode walks it. The base returns it
    /// unchanged.
    /// </summary>
    protected virtual string _adjustItemName(XmlNode node,string itemName)
    {
      return itemName;
    }

    public void SetItemNode(string val)
    {
      _node.InnerText = val;
    }

    /// <summary>
    /// A null node means the current node. When nothing matches, or forceAdd skips the search, a
    /// new element called name is appended and returned. The attribute filter is only matched here;
    /// SetItemNode sets the attribute afterwards.
    /// </summary>
    public XmlNode GetNode(XmlNode node, string name, string attr = null, string val = null, bool forceAdd = false)
    {
      if (node == null) node = _node;

      XmlNode tempNode = null;

      if (!forceAdd)
      {
        if (attr == null || attr.Length == 0)
        {
          tempNode = node.SelectSingleNode(name);
        }
        else
        {
          tempNode = node.SelectSingleNode(string.Format("{0}[@{1}={2}]",name,attr,_xpathLiteral(val)));
        }
      }

      if (tempNode == null && _xml != null)
      {
        tempNode = _xml.CreateElement(name);
        node.AppendChild(tempNode);
      }
      return tempNode;
    }

    /// <summary>
    /// Quotes val as an XPath string literal: single quotes normally, and double quotes when val
    /// holds a single quote. When val holds both, it splits on each single quote, so a'b"c becomes
    /// concat('a',"'",'b"c').
    /// </summary>
    private static string _xpathLiteral(string val)
    {
      if (val == null) return "''";
      if (val.IndexOf('\'') == -1) return "'" + val + "'";
      if (val.IndexOf('"') == -1) return "\"" + val + "\"";
      return "concat('" + val.Replace("'", "',\"'\",'") + "')";
    }

    /// <summary>
    /// A given file name replaces the stored one. With no file name nothing is written, yet true is
    /// returned. A save error stores its message in ErrorMessage and returns false. Changed is not
    /// reset.
    /// </summary>
    public bool Update(string fileName = null)
    {
      try
      {
        if (fileName != null) _fileName = fileName;
        if (_fileName.Length > 0)
        {
          _xml.Save(_fileName);
        }
        return true;
      }
      catch (System.Exception ex)
      {
        _errorMessage = ex.Message;
        return false;
      }
    }
  }
}

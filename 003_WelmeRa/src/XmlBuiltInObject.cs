/*
 * Wraps one XmlDocument so scripts can load XML from a file or from text, select nodes by XPath,
 * look up elements by tag and read their text. Execute works on the document itself or, when the
 * symbol it is called on holds an XML node, on that node, so a selection can continue from an
 * earlier result. Load failures are caught, their message is kept in _status for GetErrorMessage,
 * and a false result is reported.
 */
using System;
using System.Linq;
using System.Xml;

namespace WelmeRa
{
    public class SilBuiltInXmlDocumentObject : SilBuiltInBase
    {
        private XmlDocument _xml;
        private string _status = string.Empty;

        public SilBuiltInXmlDocumentObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_xml_document_object;
            int rNumber = _runtime.RandomNumbers.Next();
            _registeredKey = string.Format("xml_document_object_{0}", rNumber);

            // With XmlResolver set to null, external resources referenced inside the loaded XML,
            // such as DTDs, are not fetched.
            _xml = new XmlDocument();
            _xml.XmlResolver = null;
        }

        /// <summary>
        /// Returns the message of the last failed load, held in _status; it starts empty and is
        /// overwritten by each later failure but not cleared by a success. ErrorMessage() is used
        /// only when no document exists.
        /// </summary>
        public string GetErrorMessage()
        {
            if (_xml == null)
            {
                return ErrorMessage();
            }
            else
            {
                return _status;
            }
        }
        public override void SetObjectValue(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
        }
        /// <summary>
        /// pSym.ValueObject is read before the switch for every function type, so it must be set
        /// whatever is called.
        /// </summary>
        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            string uriName;
            bool success;
            string xmlDoc;
            // what a selection starts from: this document, or the node the function is called on
            XmlNode context = pSym.ValueObject.MorphType == SymbolDataType.sym_dattyp_xmlnode ? pSym.ValueObject.GetXmlNode() : _xml;

            switch (funcType)
            {
                case BuiltInFunctionType.xmlLoadFromFile:
                    uriName = _getStringArgument(nArgs--);
                    success = false;
                    // success stays false when Load throws; the exception is not passed on, and
                    // its message is left in _status.
                    try
                    {
                        _xml.Load(uriName);
                        success = true;
                    }
                    catch (Exception e)
                    {
                        _status = e.Message;
                    }
                    if (pRes.ValueObject == null)
                    {
                        pRes.ValueObject = new MemoryObjectMorph(success);
                    }
                    else
                    {
                        pRes.ValueObject.Value(success);
                    }
                    break;
                // Unlike the other cases this returns the load outcome itself, so a failed parse
                // also makes Execute return false.
                case BuiltInFunctionType.xmlLoadFromText:
                    xmlDoc = _getStringArgument(nArgs--);
                    bool s = LoadXml(xmlDoc);

                    if (pRes.ValueObject == null)
                    {
                        pRes.ValueObject = new MemoryObjectMorph(s);
                    }
                    else
                    {
                        pRes.ValueObject.Value(s);
                    }
                    return s;
                case BuiltInFunctionType.selectSingleNode:
                    string xPath = _getStringArgument(nArgs--);
                    // A missing match clears pRes rather than storing a null node.
                    XmlNode node = context.SelectSingleNode(xPath);
                    if (node == null)
                    {
                        pRes.ClearValue();      // not found: null
                        break;
                    }

                    if (pRes.ValueObject == null)
                    {
                        pRes.ValueObject = new MemoryObjectMorph(node);
                    }
                    else
                    {
                        pRes.ValueObject.Value(node);
                    }
                    break;
                case BuiltInFunctionType.selectNodes:
                    string xPaths = _getStringArgument(nArgs--);
                    // The node list is stored as it comes, so no matches give an empty list rather
                    // than a cleared value.
                    XmlNodeList nodes = context.SelectNodes(xPaths);

                    if (pRes.ValueObject == null)
                    {
                        pRes.ValueObject = new MemoryObjectMorph(nodes);
                    }
                    else
                    {
                        pRes.ValueObject.Value(nodes);
                    }
                    break;
                // The result is this object itself, stored whether or not the text parsed, and the
                // parse outcome is returned; here and in getElementsByTagName a new value object
                // always replaces the one in pRes.
                case BuiltInFunctionType.parseFromString:
                    success = LoadXml(_getStringArgument(nArgs--));
                    pRes.ValueObject = new MemoryObjectMorph(this);
                    return success;
                case BuiltInFunctionType.getElementsByTagName:
                    string tag = _getStringArgument(nArgs--);
                    // Only an element context limits the search to its descendants; a document
                    // context, or any other kind of node, searches the whole document.
                    XmlElement element = context as XmlElement;
                    pRes.ValueObject = new MemoryObjectMorph(element != null ? element.GetElementsByTagName(tag) : _xml.GetElementsByTagName(tag));
                    break;
                // For a node list whose nodes hold "a" and "b" the text is "a,b"; otherwise it is
                // the context's InnerText, which is the whole document's text when called on the
                // document.
                case BuiltInFunctionType.getText:
                    // a node list gives the texts of its nodes, joined as an array's are
                    string txt = pSym.ValueObject.MorphType == SymbolDataType.sym_dattyp_xmlnodelist
                        ? string.Join(",", pSym.ValueObject.GetXmlNodeList().Cast<XmlNode>().Select(n => n.InnerText))
                        : context.InnerText;

                    if (pRes.ValueObject == null)
                    {
                        pRes.ValueObject = new MemoryObjectMorph(txt);
                    }
                    else
                    {
                        pRes.ValueObject.Value(txt);
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// Replaces the document's content with the parsed text; on a parse error the message goes
        /// to _status and false is returned.
        /// </summary>
        public bool LoadXml(string txt)
        {
            try
            {
                _xml.LoadXml(txt);
                return true;
            }
            catch (Exception e)
            {
                _status = e.Message;
            }
            return false;
        }

        #region Properties
        public XmlDocument XML { get { return _xml; } }
        #endregion
    }
}

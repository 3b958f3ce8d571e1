using System;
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

            _xml = new XmlDocument();
            _xml.XmlResolver = null;
        }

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
        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            string uriName;
            bool success;
            string xmlDoc;

            switch (funcType)
            {
                case BuiltInFunctionType.xmlLoadFromFile:
                    uriName = _getStringArgument(nArgs--);
                    success = false;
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
                    XmlNode node = _xml.SelectSingleNode(xPath);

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
                    XmlNodeList nodes = _xml.SelectNodes(xPaths);

                    if (pRes.ValueObject == null)
                    {
                        pRes.ValueObject = new MemoryObjectMorph(nodes);
                    }
                    else
                    {
                        pRes.ValueObject.Value(nodes);
                    }
                    break;
                case BuiltInFunctionType.getText:
                    XmlNode elem = pSym.ValueObject.GetXmlNode();
                    string txt = elem.InnerText;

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

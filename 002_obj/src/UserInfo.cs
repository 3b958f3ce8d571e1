//@BUILD
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;



/*! 

------------------------
Technical Overview
------------------------

|GenericUtilities| |UserInfo|




*/

// ************************************************************
// ** primary UserInfo class

/*! 
.. |UserInfo| replace:: :code:`UserInfo`
*/
namespace GenericUtilities
{
	/*! 
	==========================
	CLASS: UserInfo
	==========================
	*/
	//! *Main class for user data*.
	//!
	//! *Is derived from the UserInfoBase class which is derived from ItemProrperties. Extensions include a user preferences include which is't tied to specific modules*
	//! *Primarily focused in in the keeping track of what the users own person set up is.  The interface is different per user and needs to be stored with the users preferences*.

	public class UserInfo : UserInfoBase
	{
		// member variables
		protected XmlNode _itemNode = null; // default item key/property node
		protected XmlNode _itemPropNode = null; // default item key/property node

		// names of the item keys, default only
		protected string _itemName = "key"; // most common item node name for xml installs
		protected string _itemPropName = "prop"; // most common item property node name for xml installs

        //! *Constructor*.
		public UserInfo(string moduleName, ResourceHelper resource, string baseNodeName = "userInfo")
			: base(moduleName, resource, baseNodeName)
		{
			_useProperties = false;

			// try to load/preload node using file first          
			if (baseNodeName != null && baseNodeName.Length != 0 && Load() == true)
			{ // able to load from file
				// init data collection so it's faster to access without searching
				_rootNode = _xml.SelectSingleNode(_baseNodePath);
				// This must follow the _rootNode lookup. It adds the server element under
				// _rootNode, then repoints BaseNodePath and _node at it before the three values
				// below are written.
				_setServerItemNode();

				// tried variations of these settings, so they get saved
				SetItemNode(null, "name", _resource.ConnInfo.AliasName); // save incase change
				// Stored as DrivePath followed directly by RootFolder with no separator added. For
				// example, "D:" and "\apps" give "D:\apps".
				SetItemNode(null, "root", string.Format("{0}{1}", _resource.DrivePath, _resource.RootFolder)); // save incase change
				SetItemNode(null, "address", _resource.ConnInfo.Server.IpAddress);
			}
			else 
			{
				// Reached when the node name is null or empty, or when Load() returned false.
				LoadXml(); // empty load

				// init data collection so it's faster to access without searching
				_rootNode = _xml.SelectSingleNode(_baseNodePath);
				// Same sequence as the loaded branch, applied to the single empty root element
				// that LoadXml builds from the base node name.
				_setServerItemNode();

				// tried variations of these settings, so they get saved
				SetItemNode(null, "name", _resource.ConnInfo.AliasName); // save incase change
				SetItemNode(null, "root", string.Format("{0}{1}", _resource.DrivePath, _resource.RootFolder)); // save incase change
				SetItemNode(null, "address", _resource.ConnInfo.Server.IpAddress);
			}
		}

		//---------------------------------------------------------------------- 
		// properties below are custom for this class and aren't part of the base class
		// internal properties if you just want the node rather than the node + name
		// base node path, containing this data, (e.g., /config/environment[@name='x'][@info='abc'])
		// how to find the node despective to this object, (e.g., abc_name)

		// 'server ip addersss'
		public string ServerAddress
		{
			get { return _resource.ConnInfo.Server.IpAddress; }
			set 
			{ 
				_resource.ConnInfo.Server.IpAddress = value; 

				// save changes, and reorganize if needed
				SetItemNode(null, "address", _resource.ConnInfo.Server.IpAddress); // save incase change
				// Re-finds or re-adds the server element by RefName, not by address, and repoints
				// BaseNodePath at it.
				_setServerItemNode(); // use name to reorder if adress change
			}
		}
		// 'alias name' for ip address
		public string AliasName
		{
			get { return _resource.ConnInfo.AliasName; }
			set 
			{ 
				_resource.ConnInfo.AliasName = value; 

				// save changes
				SetItemNode(null, "name", _resource.ConnInfo.AliasName); // save incase change
			}
		}
		// 'root installation folder'
		public string RootFolder
		{
			get { return _resource.RootFolder; }
			set 
			{ 
				_resource.RootFolder = value; 

				// save changes
				SetItemNode(null, "root", _resource.RootFolder); // save incase change
			}
		}


		// read/write path node in the environment xml file
		//! *Path within file to base node*.
		//! Files are organized based on folder structure and element structure. The :code:`BaseNodePath` is able to determine 
		//! which grouping of elements.
		public override string BaseNodePath { get { return _baseNodePath; } set { _baseNodePath = value; _node = _xml.SelectSingleNode(_baseNodePath); } }

		// name of key in nodes; most are 'key', but it can be overriden (e.g., ssid name)
		//! *Key name*.
		//! This value changes per node type and sets what is being looked for in that hierarchy.
		public string ItemName { get { return _itemName; } set { _itemName = value; } }

		//! *Item node*.
		//! This derived node is based on the element being retrieved and what is being stored.
		public object ItemNode { get { return _itemNode; } }

		// name of prop node; most are 'prop', but they can be overriden
		//! *Item Property Name*.
		//! This value is used to find 'prop' within the current node hierarchy.  It then gets stored
		//! in the ItemPropertyName property.  It could be a different value based on the hierarchy.
		public string ItemPropertyName { get { return _itemPropName; } set { _itemPropName = value; } }
		//! *Item Property Node*.
		public object ItemPropertyNode { get { return _itemPropNode; } }

		// init server node to speed up retrieval
		//! *Sets up the server property items*.
		private void _setServerItemNode()
		{ 
			// it doesn't exist, add it
			SetItemNode(_rootNode, "server", "id", _resource.ConnInfo.RefName, false);
			// For example, base node "userInfo" and RefName "srv1" give
			// "/userInfo/server[@id='srv1']". RefName must not contain a single quote, which would
			// end the quoted literal.
			BaseNodePath = string.Format("/{0}/server[@id='{1}']", _baseNodeName, _resource.ConnInfo.RefName);
		}



		// add a specific item (must have additional specialization members, below, to hold things like name/type/etc to use specificially
		//! *Add item to list*
		//! Items are generic key/property entities within the component, but this is important because
		//! It is a wrapper class in which more specialized items are interfacing with it as a base class.  Like a factory pattern.  
		//! A item is similar to an IP address or a wi-fi SSID.  A property item for this would be password, username perhaps.
		//! This provides a generic way to track unknown items in a agnostic way — nice since this shouldn't be the responsiblity of
		//! interface systems such as a remote networking program.
		//! AddItem() is used to add an item key to the list of other object keys.

		public bool AddItem(string name, bool okToSave = true)
		{
			// On success the new item becomes the current _itemNode. The SetItemProperty,
			// GetItemProperty and GetItemPropertyItems methods then work on it.
			_itemNode = SetItemNode(null, "item", "name", name, false);

			if (_itemNode != null)
			{
				if (okToSave)
				{
					Save(); // save now?
				}

				return true;
			}

			return false;
		}

		// setting an individual prop
		//! *Sets the item properties from the item factory keys*
		//! This takes the base item added and appends to it any additional properties that are setup similar to key/value element in rest api.  
		//! Each node can have one or many of these properties.  The same mechanism is utilized in XEN Dataspace while XES is system/object based
		public bool SetItemProperty(string propName, string keyValue, bool okToSave = false, bool forceAdd = false)
		{
			// The single value is stored as a child element named "value", the element
			// FindItemProperty matches on.
			return SetItemProperty(propName, okToSave, forceAdd, "value=" + keyValue);
		}

		// setting a list of props
		//! *Sets any additional properties for items in a list*.
		//! Same as the SetItemProperty() call above.
		public bool SetItemProperty(string propName, bool okToSave = false, bool forceAdd = false, params string[] list)
		{
			// Needs a current item from AddItem or FindItem. The property found or created becomes
			// the current _itemPropNode.
			_itemPropNode = SetItemNode(_itemNode, "property", "name", propName, forceAdd);
			if (_itemPropNode == null)
			{
				return false; // failed
			}

			foreach (string anItem in list)
			{
				// Splits at the first '=' only, so "value=a=b" gives key "value" and value "a=b".
				// An entry with no '=' has no second element and throws IndexOutOfRangeException.
				string[] keyValue = anItem.Split(new char[] { '=' }, 2);
				SetItemNode(_itemPropNode, keyValue[0], null, keyValue[1], false);
			}

			if (okToSave)
			{
				Save(); // save now?
			}

			return true;
		}

		// get single item which is a string
		//! *Find an item property picking up the string of the value.
		public string GetItemProperty(string name)
		{
			return GetStringValue(_itemNode, name, false);
		}

		// get multiple items from one hiearchy; (e.g., recent stuff)
		//! *Find an item property picking up the property items*.
		//! This is similar to this the previous method but will return a list of properties where multiple
		//! properties or values are used like port or path.
		public List<string> GetItemPropertyItems(string name)
		{
			List<string> list = new List<string>();

			// Throws NullReferenceException when no current item is set. Returns an empty list
			// when nothing matches the relative path in name.
			XmlNodeList nodes = _itemNode.SelectNodes(name);
			foreach (XmlNode node in nodes)
			{
				string result = node.InnerText;
				list.Add(result);
			}

			return list;
		}


		// find a sspecific item key without setting _itemPropNode
		public bool FindItem(string name, string key)
		{
			// Matches an item by its name attribute and by the text of its child element named
			// ItemName. With name "wifi", key "home" and ItemName "key" this gives
			// item[@name='wifi'][key='home']. A miss leaves the current item null.
			_itemNode = Node.SelectSingleNode(string.Format("item[@name='{0}'][{1}='{2}']", name, _itemName, key)); // look for ssid name
			// if failed, check base definition, otherwise better have one
			if (_itemNode != null)
			{
				return true;
			}
			return false;
		}

		// find an item property pulling up node to be used like 'password'
		//! *Find an item property picking up the property node*.
		public bool FindItemProperty(string propName, string propNameValue, string keyName = null, string keyValue = null)
		{
			// The extra condition applies only when both keyName and keyValue are non-empty.
			// Otherwise both are ignored.
			if (keyValue == null || keyValue.Length == 0 || keyName == null || keyName.Length == 0)
			{ // search for simple single property
				_itemPropNode = _itemNode.SelectSingleNode(string.Format("property[@name='{0}'][value='{1}']", propName, propNameValue));
			}
			else
			{ // search for matching with additional property -- e.g. radio_type, radio_band, etc.
				_itemPropNode = _itemNode.SelectSingleNode(string.Format("property[@name='{0}'][value='{1}'][{2}='{3}']", propName, propNameValue, keyName, keyValue));
			}

			// if failed, check base definition, otherwise better have one
			if (_itemPropNode != null)
			{
				return true;
			}
			return false;
		}

		// remove a specific key reference
		public bool RemoveItem(string name, string key, bool okToSave = true)
		{
			// get node we need to remove
			if (FindItem(name, key) == true)
			{
				// After removal _itemNode still refers to the detached node until the next find or
				// add.
				XmlNode parent = _itemNode.ParentNode;
				parent.RemoveChild(_itemNode);

				if (okToSave)
				{
					Save(); // save now?
				}

				return true;
			}

			return false;
		}

		// rename an oldname -- new name is a standard method if you change the name value of any attribute using SetAttribute(name, value,save)
		//! *Rename an item property*.
		public bool RenameItem(string oldName, string newName, string key, bool okToSave = true)
		{
			// get node we need to rename
			if (FindItem(oldName, key) == true)
			{
				// get to attribute
				XmlAttribute att = _itemNode.Attributes["name"];
				// FindItem matched on @name, so the attribute is present here.
				att.Value = newName;

				if (okToSave)
				{
					Save(); // save now?
				}

				return true;
			}

			return false;
		}
	}
}

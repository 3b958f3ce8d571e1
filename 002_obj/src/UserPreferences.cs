//@BUILD
using System;
using System.Linq;
using System.Collections;  // ArrayList
using System.Xml; // XmlDocument
using System.Windows.Forms; //Messagebox
using System.Diagnostics; // debugging/trace

/*! 
--------------------
Technical Overview
--------------------

|GenericUtilities| |UserPreferences|




*/
// ************************************************************
// ** primary UserPreferences class

/*! 
.. |UserPreferences| replace:: :code:`UserPreferences`
*/
namespace GenericUtilities
{
	//! *Holds user preferences*
	//! 
	//! *Derived from ItemProperties; loads and saves the user's preferences file*
	public class UserPreferences : ItemProperties
	{
		//Constructor
		public UserPreferences()
			: base("properties")
		{
			this._baseNodePath = "preferences";
		}

		//! *Use this for managed loading.
		public override bool Load(string moduleName)
		{
			// The file is always preferences.xml under LocalApplicationData\moduleName. Unlike
			// UserInfoBase.Load, no folder check is made first.
			string filename = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), moduleName, "preferences.xml");
			return base.Load(filename);
		}

		//! *Call to load the initial XML for use.
		public override bool LoadXml(string text = null)
		{
			// is it preloaded text, or load from file
			if (text == null)
			{
				text = "<preferences/>";
			}
			else
			{
				// make sure we have security framework wrapper
				if (text.IndexOf("<preferences") != 0)
				{ // add security header/footer if not included in text
					// For example, "<theme/>" becomes "<preferences><theme/></preferences>".
					text = string.Format("<preferences>{0}</preferences>", text); // add top and bottom "prefs"
				}
			}

			return base.LoadXml(text);
		}
		// we override this function so the node paths are correct
		protected override string _adjustItemName(XmlNode node, string itemName)
		{
			// strip off preferences path since we have node
			string match = "/preferences";
			int index = itemName.IndexOf(match);
			if (index != -1 && node == null)
			{
				// Applies only without a context node: "/preferences/theme" becomes "/theme".
				itemName = itemName.Substring(index + match.Length);
			}

			return itemName;
		}
	} //End Class

}//End namespace

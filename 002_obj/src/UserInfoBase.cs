//@BUILD
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


/*! 

--------------------
Technical Overview
--------------------

|GenericUtilities| |UserInfoBase|




*/

// ************************************************************
// ** primary UserInfoBase class

/*! 
.. |UserInfoBase| replace:: :code:`UserInfoBase`
*/
namespace GenericUtilities
{
	//! *Base class for user data.
	/*! Derived from ItemProperties class. Holds list of user's server information. At the moment deals mostly with server
		information, but will be extended to other areas over time. Is used by UserInfo and UserEnvironment
	*/
	public class UserInfoBase : ItemProperties
	{
	//------------------------------------------------------------------------------------------- 
		// ** data members
		protected List<CustomImage> _imageList = null;
		protected ResourceHelper _resource;
		protected string _moduleName = string.Empty;
		protected string _basePathName = string.Empty;
		protected string _controlFileName = string.Empty;

		// data for images
		protected Dictionary<string, CustomImage> _images = new Dictionary<string, CustomImage>();

		// connection info for this server
		protected string _connectionPath = string.Empty; // folder path for data

		//! *Constructor.

		public UserInfoBase(string moduleName, ResourceHelper resource = null, string baseNodeName = "environment")
			: base("properties")
		{
			// init
			_baseNodeName = baseNodeName;
			// Starts as the bare node name. Subclasses may repoint it later.
			_baseNodePath = baseNodeName;

			_moduleName = moduleName;
			if (resource != null)
			{
				_resource = resource;

				// get folder path name for data; base path is in AppData
				// Filename is environment.xml(Env from baseNodeName), stored under application base, Server ref then alias
				string serverFolderName = _resource.ConnInfo.RefNameUsed;
				if (serverFolderName.Length == 0) {
					serverFolderName = _resource.ConnInfo.RefName.Replace('.', '_').Replace(':', '_').Replace(" ", "");
				} else {
					serverFolderName = serverFolderName.Replace('.', '_').Replace(':', '_').Replace(" ", "");
				}
                // Published with the cleaned folder name before the data path is built.
                Utilities.SetUserSymbol("XT_ServerInFocus", serverFolderName);

                _basePathName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _moduleName, serverFolderName);
				// e.g., c:\\Users\\userid\\AppData\\Local\\(module name)\\(server ref name)
			}
			else
			{
				// Without a resource, a new ipAddress-type helper is made and no server subfolder
				// is added to the path.
				_resource = new ResourceHelper(ResourceHelper.ReferenceType.ipAddress);

				// get folder path name for data; base path is in AppData
				// Filename is environment.xml(Env from baseNodeName), stored under application base
				_basePathName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _moduleName);
				// e.g., c:\\Users\\userid\\AppData\\Local\\(module name)
			}

			_resource.LocalRoot = _basePathName;

            string baseName = String.Format("{0}", _baseNodeName);
            // For example, base node "environment" gives <base folder>\environment.xml.
            _controlFileName = Path.Combine(_basePathName, string.Format("{0}.xml", baseName)); //e.g., environment.xml
		}

		// read/write access to resource
		public ResourceHelper Resource { get { return _resource; } set { _resource = value; } }

		// list of images for this object
		public Dictionary<string, CustomImage> Images { get { return _images; } }

		// access to list of images we can use; must call class function SetUpList() first
		public List<CustomImage> ImageList { get { return _imageList; } }

		// returns base path folder name
		public string BasePathName { get { return _basePathName; } }

		// read/write path node in the environment xml file
		//! *Path within file to base node*.
		//! Files are organized based on folder structure and element structure. The :code:`BaseNodePath` is able to determine 
		//! which grouping of elements.
		public virtual string BaseNodePath { get { return _baseNodePath; } set { _baseNodePath = value; } }

		// return filename that holds load/save data for osc node names
		public string ControlFileName { get { return _controlFileName; } }


		//! *Check that folder path exists*.
		public bool CheckFolders(string path)
		{
			// base path is in AppData
			// e.g. \\AppData\\Local\\(module name)\\x_x_x_x\\...
			string filename = Path.Combine(_basePathName, path, "temp.xml");

			// temp.xml only gives Utilities.CheckFolders a file path inside the folder. The result
			// is always true.
			Utilities.CheckFolders(filename);
			return true;
		}

		// make copies from a folder location; check last modified dates and only copy if changed in source folder
		//! *Check files for last modified*.
		public bool CheckFiles(string destPath, string srcPath, string mask = "*.*", bool versioning = false)
		{
			// make sure path exists
			string temp = Path.Combine(_basePathName, destPath, "temp.xml");
			Utilities.CheckFolders(temp);

			try
			{
				// get file details
				DirectoryInfo destDir = new DirectoryInfo(Path.Combine(_basePathName, destPath));
				// The destination listing is taken once, before any copy, so version numbers
				// within this call come from that snapshot.
				FileInfo[] destFiles = destDir.GetFiles(mask);

				DirectoryInfo dir = new DirectoryInfo(srcPath);
				FileInfo[] files = dir.GetFiles(mask);

				// loop through all files in src path
				foreach (FileInfo file in files)
				{
					// get data to check
					DateTime fileLastWrite = file.LastWriteTime;
					long fileSize = file.Length;
					bool copyFile = false;

					// get dest file info
					int ver = -1;
					FileInfo destFile = FindFileWithVersion(destFiles, file.Name, out ver);

					if (destFile == null)
					{ // does not exist in dest
						copyFile = true;
					}
					else
					{
						// see if need overwrite
						DateTime destLastWrite = destFile.LastWriteTime;
						long destFileSize = destFile.Length;

						// Any difference in write time or size triggers a copy, including a source
						// older than the destination.
						if (destLastWrite != fileLastWrite || destFileSize != fileSize)
						{ // need new file; either new version or overwrite
							copyFile = true;
						}
					}

					// copy if needed
					if (copyFile)
					{
						// setup the names
						string destFileName = file.Name;
						if (versioning)
						{
							int fileVer = -1;
							// With versioning the copy gets the next version name and earlier
							// copies remain. Without it, the same name is overwritten.
							destFileName = GetFileNameWithVersion(destFileName, destFiles, true, out fileVer); //set file name with next version#
						}

						string sourceName = Path.Combine(srcPath, file.Name);
						string destName = Path.Combine(_basePathName, destPath, destFileName);

						Utilities.CopyFile(sourceName, destName, true);
						// The copy gets the source's write time so the comparison above sees the
						// pair as equal on the next run.
						File.SetLastWriteTime(destName, fileLastWrite); // need to forceset date since file is a copy
					}
				}
			}
			catch (Exception)
			{
				// Any failure ends the loop and returns false. Files already copied stay.
				return false;
			}
				
			return true;
		}

		// make a filename with version number; if 'getNext=true' then will return next version number
		public string GetFileNameWithVersion(string fname, FileInfo[] files, bool nextVersion, out int ver)
		{
			//assume naming of "filename_[ver#]" or "filename_TYPE_[ver#]", where filename includes "."
			// for example, True version = twe_0_1_1_[5].exe, basic name = twe_0_1_1_

			string basicName = Path.GetFileNameWithoutExtension(fname); // includes "."
			string extName = Path.GetExtension(fname);

			int maxVer = -1;
			ver = -1; // preset not found
			foreach (FileInfo file in files)
			{
				if (file.Name.StartsWith(basicName) && file.Name.EndsWith(extName))
				{ // found a match; see if contains a version number
					string checkName = Path.GetFileNameWithoutExtension(file.Name);
					string checkExt = Path.GetExtension(file.Name);

					// get ver if there is one    
					if (checkName.EndsWith("]"))
					{ // get rid of "[x]" at end
						int len = checkName.IndexOf("_[");
						if (len != -1)
						{
							// Takes the text between "_[" and the final "]". For "app_[12]", len
							// is 3 and Substring(5, 2) gives "12". A non-numeric version makes
							// Int32.Parse throw.
							string strVer = checkName.Substring(len + 2, checkName.Length - len - 3);
							maxVer = Int32.Parse(strVer);

							checkName = checkName.Substring(0, len);
						}
					}


					// compare potential matches                   
					if (basicName == checkName)
					{ // found matching name
						if (maxVer > ver)
						{
							ver = maxVer;
						}
					}
				}
			}

			// if need new version, assume from max found
			if (ver == -1)
			{
				// Example: "app.exe" with "app_[2].exe" and "app_[5].exe" present gives 5, or 6
				// with nextVersion, i.e. "app_[6].exe". With no versioned match the result is
				// "app_[1].exe" for next, else "app_[0].exe".
				ver = 0;
			}
			if (nextVersion)
			{
				ver = ver + 1;
			}

			// put together new name w/ version#
			return string.Format("{0}_[{1}]{2}", basicName, ver, extName);
		}

		// search for a specific file and if version#, pass it back
		public FileInfo FindFileWithVersion(FileInfo[] files, string nameToFind, out int ver)
		{
			// build base name
			string searchBaseName = Path.GetFileNameWithoutExtension(nameToFind);
			string searchExtName = Path.GetExtension(nameToFind);

			int maxVer = -1;
			FileInfo maxMaxFile = null;
			ver = -1; // default not found

			// e.g., "1.4.0_[2].exe"
			foreach (FileInfo file in files)
			{
				if (file.Name.StartsWith(searchBaseName) && file.Name.EndsWith(searchExtName))
				{ // found a match; see if contains a version number
					string fileName = Path.GetFileNameWithoutExtension(file.Name);    

					// get ver if there is one    
					if (fileName.EndsWith("]"))
					{ // get rid of "[x]" at end
						int len = fileName.IndexOf("_[");
						if (len != -1)
						{ // has version
							string strVer = fileName.Substring(len + 2, fileName.Length - len - 3);
							maxVer = Int32.Parse(strVer);

							fileName = fileName.Substring(0, len);
						}
					}

					// compare potential matches                   
					if (searchBaseName == fileName)
					{ // found correct name (e.g., ver not included in name)
                        // The first name match is taken even without a version. Later matches
                        // replace it only with a higher number.
                        if (maxVer > ver || maxMaxFile == null)
						{ // the highest version found so far
							ver = maxVer;
							maxMaxFile = file;
						}
					}
				}
			}

			return maxMaxFile;
		}


		// add list of server/client images to local sets to use w/ property menus
		//! *Check mapping of images*.  Sets up combined list of server + client connection images and path to
		//! where they are located for fast loading.
		public bool CheckImage(CustomImage info)
		{
			try
			{
				// build local location to use
				string toPath = _resource.BuildPathEx(true, "mapLocalImages", _resource.XESRoot, info.ImagePath); // e.g., c:\Users\userid\...\map.bmp

				// create folder if needed
				if (File.Exists(toPath) == false)
				{
					if (Directory.Exists(toPath) == false)
					{
						Utilities.CheckFolders(toPath);
					}

					string fromPath = _resource.BuildPath(false, info.ImagePath);
					// Copies only when the local file is missing and never overwrites, so a
					// changed source image is not fetched again.
					File.Copy(fromPath, toPath); // copy to local image folder
				}

				// load it for use
				info.Image = Image.FromFile(toPath);

				// save for use
				_images.Add(info.CompType, info);
			}
			catch (Exception e)
			{
				// Network path failures go back to the caller. Anything else, including a repeated
				// CompType rejected by Dictionary.Add, yields false.
				if (e.Message.IndexOf("The network path was not found") != -1)
				{
					throw e; // send back
				}

				return false;
			}

			return true;
		}

		// get list that can be bound to a combobox; e.g. cb.DataSource = objectname.ImageList;
		//! *Set up combined list of property images*.
		//! This function is called after the images are gathered with CheckImage(); it builds the ImageList from them.
		public void SetUpList()
		{
			// A snapshot of the dictionary values. Images added later appear only after another
			// call.
			_imageList = _images.Values.ToList();
		}

		//! *Complete loading process for despective object*.
		//! Calls the :code:`ItemsProperties::Load()` method which will process the database or XML data store as need.
		public bool Load()
		{
			// make sure path exists
			Utilities.CheckFolders(_controlFileName);

			// The control file's folder is ensured before the base class reads it.
			return base.Load(_controlFileName);
		}

		//! *LoadXML override virtual method*.
		//! When preloading items with an XML string to load, uses the base node name and the passed text to determine
		//! which elements are being passed and then creates a collection of nodes based on these elements.
		public override bool LoadXml(string text = null)
		{
			string locator = string.Format("<{0}", _baseNodeName);

			if (text == null)
			{
				text = string.Format("<{0}/>", _baseNodeName);
			}
			else
			{
				if (text.IndexOf(locator) != 0)
				{ // add security header/footer if not included in text
					// With base node "environment", "<a/>" becomes
					// "<environment><a/></environment>". Text already starting with "<environment"
					// passes unchanged.
					text = string.Format("{0}>{1}</{2}>", locator, text, _baseNodeName); // add top "<environment>"
				}
			}

			return base.LoadXml(text);
		}
		// we override this function so the node paths are correct
		protected override string _adjustItemName(XmlNode node, string itemName)
		{
			// strip off environment path since we have node
			string match = String.Format("/{0}", _baseNodePath);
			int index = itemName.IndexOf(match);
			// Applies only to lookups without a context node. Everything through "/" plus the base
			// path is cut, so "/environment/server" becomes "/server".
			if (index != -1 && node == null)
			{
				itemName = itemName.Substring(index + match.Length);
			}

			return itemName;
		}


	}// end class --------------------------------------------------------------------------------

}

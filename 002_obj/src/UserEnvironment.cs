//@BUILD
using System.Linq;



/*! 

------------------------
Technical Overview
------------------------

|GenericUtilities| |UserEnvironment|



*/

// ************************************************************
// ** primary UserEnvironment class

/*! 
.. |UserEnvironment| replace:: :code:`UserEnvironment`
*/
namespace GenericUtilities
{
	/*! 
	==============================
	CLASS: UserEnvironment
	==============================
	*/
	//! *Main class for environment details*
	//! 
	//! *Is derived from the UserInfoBase class.  One primary difference is the UserEnvironment is typically the top of the data holder and is setup for that initially as a base node while the UserInfo() is under the environment stub
	public class UserEnvironment : UserInfoBase
	{

		//! *Constructor*.
		public UserEnvironment(string moduleName, ResourceHelper resource, string baseNodePath = "environment")
			: base(moduleName, resource, baseNodePath)
		{
			// Sets LocalRoot again to the AppData folder the base constructor built from the
			// module name and, when a resource was given, the server folder name.
			_resource.LocalRoot = _basePathName;
		}
	}
}

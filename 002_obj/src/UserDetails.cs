//@BUILD
using System;
using System.DirectoryServices.AccountManagement;

/*! 

-------------------
Technical Overview
-------------------

|GenericUtilities| |UserDetails|




*/

// ************************************************************
// ** primary UserDetails class

/*! 
.. |UserDetails| replace:: :code:`UserDetails`
*/
namespace GenericUtilities
{
	//! *Class that defines type of user system is using*.
	/*!
	This class contains the needed information on a user of a component. The active user is the machine/person using the
		system.
	*/
	public class UserDetails : UserProfile
	{
		//! *Defines the type of user related to this object*.
		/// <summary>
		/// Define the type of user this object is describing.
		/// </summary>
		public enum UserType
		{
			system, // operating user of system
			client, // client/server user
			monitor, // client/server special user for monitoring needs
			fake //A fake user for unit testing purposes
		}

		// last login times
		private DateTime _clientLastLogin; // for client/server
		private DateTime _fakeLastLogin; // for fake user

		// misc
		private UserType _userType; // type of user this object represents
		private DateTime _lastLogin;
		private string _userAccountName = string.Empty;
		private string _userEmailAddress = string.Empty;
		private string _systemUserHostMachine = string.Empty;

		// client and client/server user info
		private string _clientUser = string.Empty;
		private string _clientUserFullName = string.Empty;
		private string _clientUserEmail = string.Empty;
		private string _clientHostMachine = string.Empty;

		// fake user data for unit testing
		private string _fakeUsername = string.Empty;
		private string _fakeFullName = string.Empty;
		private string _fakeUserEmail = string.Empty;
		private string _fakeHostMachine = string.Empty;

		private string _appName = string.Empty;
		private string _uniqueAppId = string.Empty;

		//! *Constructor*. 
		//! Will call :code:`GetSystemUser()` which initializes 
		//! variables using data from the system the code is running on.
		/// <summary>
		/// Constructor. Will call GetSystemUser() which initializes 
		/// variables using data from the system the code is running on.
		///
		/// </summary>
		public UserDetails()
		{
			// A fresh identifier per instance. Callers may replace it through UniqueAppId.
			_uniqueAppId = Guid.NewGuid().ToString();
			GetSystemUser(); // gather system user info
			// This is read after GetSystemUser() and kept apart from the per-type host fields, so
			// a system user always reports this machine.
			_systemUserHostMachine = System.Environment.MachineName;
		}
		//! *Constructor*. 
		//! Calls 'UserDetails()' constructor and then sets the client object to type :code:`t`.
		public UserDetails(UserType t) : this()
		{
			this.Type = t;
		}

		//! *Defines the type of user related to this object*.
		/// <summary>
		/// Define the type of user this object is describing from UserType class enum.
		/// </summary>
		public UserType Type
		{
			get { return _userType; }
			set
			{
				// The type must be stored first. Every setter below routes by _userType, so these
				// copies land in the fields of the new type.
				_userType = value;
				// For client, monitor and fake users this seeds both the username and the full
				// name from the base profile's Name. For a system user the writes are ignored.
				this.Username = this.Name;
				this.FullName = this.Name;
				this.Email = this.EmailAddress;

				// Seeds the per-type host with the local machine name captured in the constructor.
				// A different client host has to be set afterwards.
				this.HostMachine = _systemUserHostMachine;

				// Local time of the type change, stored in the field for the new type.
				this.LastLogin = System.DateTime.Now;
			}
		}

		// username for user
		//! *returns username (crossplatform friendly account name)"
		public string Username
		{
			get 
			{ 
				// Reading throws ApplicationException until LoggedIn is true. The setters,
				// including Type, work before that.
				if (this.LoggedIn == false)
				{
					throw new ApplicationException("System user object hasn't been initialized");
				}

				// Client and monitor users share the same backing fields, so switching between
				// those two types keeps the values.
				switch (_userType) 
				{ 
					case UserType.system: 
						return this.AccountName; 

					case UserType.client: 
					case UserType.monitor: 
						return _clientUser; 

					case UserType.fake:
						return _fakeUsername;

					// Reached only for a UserType value outside the four declared members.
					default: 
						return string.Empty; 
				} 
			}

			set 
			{
				// There is no system case, so writes for a system user are dropped. LastLogin is
				// the only property with system storage.
				switch (_userType) 
				{ 
					case UserType.client: 
						_clientUser = value; 
						break; 
					case UserType.monitor: 
						_clientUser = value; 
						break; 
					case UserType.fake: 
						_fakeUsername = value; 
						break; 
				} 
			}
		}

		// full name for user
		public string FullName
		{
			get 
			{ 
				if (this.LoggedIn == false)
				{
					throw new ApplicationException("System user object hasn't been initialized");
				}

				switch (_userType) 
				{
					case UserType.system: 
						return this.Name; 

					case UserType.client: 
					case UserType.monitor: 
						return _clientUserFullName; 

					case UserType.fake:
						return _fakeFullName; 

					default: 
						return string.Empty; 
				} 
			}
				
			set 
			{
				switch (_userType) 
				{ 
					case UserType.client: 
						_clientUserFullName = value; 
						break; 
					case UserType.monitor: 
						_clientUserFullName = value; 
						break; 
					case UserType.fake: 
						_fakeFullName = value; 
						break; 
				} 
			}
		}		

		// email address for user
		public string Email
		{
			get 
			{ 
				if (this.LoggedIn == false)
				{
					throw new ApplicationException("System user object hasn't been initialized");
				}

				switch (_userType) 
				{ 
					case UserType.system: 
						return this.EmailAddress; 

					case UserType.client: 
					case UserType.monitor: 
						return _clientUserEmail; 

					case UserType.fake:
						return _fakeUserEmail; 

					default: 
						return string.Empty; 
				} 
			}
				
			set 
			{
				switch (_userType) 
				{ 
					case UserType.client: 
						_clientUserEmail = value; 
						break; 
					case UserType.monitor: 
						_clientUserEmail = value; 
						break; 
					case UserType.fake: 
						_fakeUserEmail = value; 
						break; 
				} 
			}
		}		

		// machine that user is working on
		//! *returns machine the system is being run on*.
		public string HostMachine
		{
			get 
			{ 
				if (this.LoggedIn == false)
				{
					throw new ApplicationException("System user object hasn't been initialized");
				}

				switch (_userType) 
				{ 
					case UserType.system: 
						return _systemUserHostMachine; 

					case UserType.client: 
					case UserType.monitor: 
						return _clientHostMachine; 

					case UserType.fake:
						return _fakeHostMachine; 

					default: 
						return string.Empty; 
				} 
			}
				
			set 
			{
				switch (_userType) 
				{ 
					case UserType.client: 
						_clientHostMachine = value; 
						break; 
					case UserType.monitor: 
						_clientHostMachine = value; 
						break; 
					case UserType.fake: 
						_fakeHostMachine = value; 
						break; 
				} 
			}
		}

		// last time this user logged in
		public DateTime LastLogin
		{
			get 
			{ 
				if (this.LoggedIn == false)
				{
					throw new ApplicationException("System user object hasn't been initialized");
				}

				switch (_userType) 
				{
					case UserType.system: 
						return _lastLogin; 

					case UserType.client: 
					case UserType.monitor: 
						return _clientLastLogin; 

					case UserType.fake:
						return _fakeLastLogin; 

					default: 
						// MinValue marks an undeclared type, just as the string getters return an
						// empty string.
						return DateTime.MinValue; 
				} 
			}
				
			set 
			{
				switch (_userType) 
				{ 
					case UserType.system: 
						_lastLogin = value; 
						break; 
					case UserType.client: 
						_clientLastLogin = value; 
						break; 
					case UserType.monitor: 
						_clientLastLogin = value; 
						break; 
					case UserType.fake: 
						_fakeLastLogin = value; 
						break; 
				}
			}
		}

		// vars for app name; can be overriden (e.g, driving target app)
		public string AppName
		{
			get { return _appName; }
			set { _appName = value; }
		}

		public string UniqueAppId
		{
			get { return _uniqueAppId; }
			set { _uniqueAppId = value; }
		}


	}// end class --------------------------------------------------------------------------------- 
}

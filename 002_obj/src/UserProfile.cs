/*
 * Represents a user record built on GenericProfile, adding password and login flags, an account
 * name and an email address. GetSystemUser fills the name fields from the current Windows account
 * and marks the user logged in. TestPassword compares a typed password with the decoded stored
 * password and sets the logged-in flag from the result. Admin is derived from the user's roles,
 * and HasAccessRight grants everything to admin or core users while deferring to the base class
 * for everyone else.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using DatabaseUtilities;

namespace GenericUtilities
{
    public class UserProfile : GenericProfile
    {
        /// <summary>
        /// These hold the result of the last GetSystemUser call; which one gets filled depends on
        /// _directoryServicesEnabled.
        /// </summary>
        UserPrincipal _sysUser = null;
        WindowsIdentity _ident = null;
        bool _directoryServicesEnabled = false;

        /// <summary>
        /// Password changes are allowed by default; every other flag starts false.
        /// </summary>
        private bool _needToChangePassword = false,
        _windowsAccount = false,
        _core = false,
        _needToResetPassword = false,
        _loggedIn = false,
        _canChangePassword = true;
        private String _password = string.Empty;

        private string _userAccountName = string.Empty;

        private string _userEmailAddress = string.Empty;

        public UserProfile(string id, string name, bool removed = false)
            : base(id, name, removed)
        {
            _itemTypeName = "User";
        }

        /// <summary>
        /// Copies the password and state flags, but not the Windows lookup objects or the
        /// directory-services switch.
        /// </summary>
        public UserProfile(UserProfile user)
            : base(user.ID, user.Name, user.Removed)
        {
            _needToChangePassword = user._needToChangePassword;
            _canChangePassword = user._canChangePassword;
            _password = user._password;
            _core = user._core;
            _needToResetPassword = user._needToResetPassword;
            _loggedIn = user._loggedIn;
            _userAccountName = user._userAccountName;
            _userEmailAddress = user._userEmailAddress;  
            _windowsAccount = user._windowsAccount;       
        }

        public UserProfile()
        {
            _itemTypeName = "User";
        }

        /// <summary>
        /// True as soon as any assigned role is an admin role; a user with no roles is not an
        /// admin.
        /// </summary>
        public bool Admin
        {
            get
            {
                foreach (RoleProfile role in _roles.Values)
                {
                    if (role.Admin)
                        return true;
                }
                return false;
            }
        }

        public bool NeedToChangePassword
        {
            get
            {
                return _needToChangePassword;
            }
            set
            {
                _needToChangePassword = value;
            }
        }

        public bool CanChangePassword
        {
            get
            {
                return _canChangePassword;
            }
            set
            {
                _canChangePassword = value;
            }
        }

        public bool WindowsAccount
        {
            get
            {
                return _windowsAccount;
            }
            set
            {
                _windowsAccount = value;
            }
        }

        public bool NeedToResetPassword
        {
            get
            {
                return _needToResetPassword;
            }
            set
            {
                _needToResetPassword = value;
            }
        }

        public String Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        public bool LoggedIn
        {
            get
            {
                return _loggedIn;
            }
            set
            {
                _loggedIn = value;
            }
        }

        public string AccountName
        {
            get
            {
                return _userAccountName;
            }
        }

        public string EmailAddress
        {
            get
            {
                return _userEmailAddress;
            }
        }

        /// <summary>
        /// Copies only the logged-in state from the other profile.
        /// </summary>
        public void ChangeState(UserProfile user)
        {
            _loggedIn = user.LoggedIn;
        }

        /// <summary>
        /// Always returns true and marks the user logged in; the directory branch also supplies the
        /// email address, which the other branch leaves unchanged.
        /// </summary>
        public bool GetSystemUser()
        {
            if (_directoryServicesEnabled)
            {
                _sysUser = UserPrincipal.Current;
                _name = _sysUser.Name;
                _userAccountName = _sysUser.SamAccountName;
                _userEmailAddress = _sysUser.EmailAddress;
            }
            else
            {
                _ident = WindowsIdentity.GetCurrent();
                int idx = _ident.Name.LastIndexOf("\\");
                if (idx != -1)
                {
                    _name = _ident.Name.Substring(idx + 1);
                }
                else
                {
                    _name = _ident.Name;
                }
                _userAccountName = _name;
            }

            _loggedIn = true;
            return true;
        }

        /// <summary>
        /// Admin or core users pass every check without consulting the base class.
        /// </summary>
        public override bool HasAccessRight(String rightNames, bool showError = false)
        {
            if (Admin || Core)
            {
                return true;
            }

            return base.HasAccessRight(rightNames, showError);
        }

        public bool TestPassword(String pwd)
        {
            // Cleared first, so a failed attempt also logs out a user who was logged in.
            _loggedIn = false;
            Security security = new Security();
            String str = security.Decode(_password);
            if (str == pwd)
            {
                _loggedIn = true;
                return true;
            }

            return false;
        }

        public bool Core
        {
            get
            {
                return _core;
            }
            set
            {
                _core = value;
            }
        }
    }
}

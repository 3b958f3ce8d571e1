/*
 * Gives scripts the name, role names and right names of a user profile fetched from the host
 * through the runtime's GetUserEvent callback with the key "get_user_object". SetObjectValue asks
 * for the current user (null argument) or a named one. Each getter first fetches the current user
 * if none is held yet, so a getter called before SetObjectValue works on the current user. With no
 * callback registered nothing is fetched: the name comes back empty and the role and right arrays
 * keep their earlier values.
 */
using GenericUtilities;

namespace WelmeRa
{
    public class SilBuiltInUserObject : SilBuiltInBase
    {
        private UserProfile _user = null;
        private SilBuiltInArrayObject _roles;
        private SilBuiltInArrayObject _rights;
        
        public SilBuiltInUserObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_user_object;
            int rNumber = HouseKeeping.RandomNumber();
            _registeredKey = string.Format("user_object_{0}", rNumber);

            SetLock();
        }
        /// <summary>
        /// Unknown function types leave res untouched; Execute returns true in every case.
        /// </summary>
        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol res, SilSymbol sym)
        {
            switch (funcType)
            {
                case BuiltInFunctionType.userName:
                    GetName(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.userRoles:
                    GetRoles(nArgs, res, sym);
                    break;
                case BuiltInFunctionType.userRights:
                    GetRights(nArgs, res, sym);
                    break;
                default:
                    break;
            }
            return true;
        }
        public override void SetObjectValue(int nArgs, SilSymbol pRes, SilSymbol pSym)
        {
            string userName;

            // No argument asks the callback for the current user, one argument for the user with
            // that name; any other count leaves the held profile as it was. A null reply replaces
            // any profile held before.
            switch (nArgs)
            {
                case 0:
                    if (_runtime.GetUserEvent != null)
                    {
                        _user = (UserProfile)_runtime.GetUserEvent("get_user_object", null);
                    }
                    break;
                case 1:
                    userName = _getStringArgument(nArgs--);

                    if (_runtime.GetUserEvent != null)
                    {
                        _user = (UserProfile)_runtime.GetUserEvent("get_user_object", userName);
                    }
                    break;
                default:
                    break;
            }
        }
        
        #region Get Methods
        public void GetName(int nArgs, SilSymbol res, SilSymbol sym)
        {
            string val = string.Empty;

            if (_user == null)
            {
                if (_runtime.GetUserEvent != null)
                {
                    _user = (UserProfile)_runtime.GetUserEvent("get_user_object", null);
                }
            }

            if (_user != null)
            {
                val = _user.Name;
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(val);
            }
            else
            {
                res.ValueObject.Value(val);
            }
        }
        public void GetRoles(int nArgs, SilSymbol res, SilSymbol sym)
        {
            if (_user == null)
            {
                if (_runtime.GetUserEvent != null)
                {
                    _user = (UserProfile)_runtime.GetUserEvent("get_user_object", null);
                }
            }

            // A fresh array is built from RoleNames on each call, so later changes to the profile
            // show up. Without a profile, _roles keeps its earlier value, which is null until
            // first set, and that is what goes into res.
            if (_user != null)
            {
                _roles = new SilBuiltInArrayObject(_runtime.SymbolCount, _runtime);
                _roles.SetObjectValue(_user.RoleNames);
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(_roles);
            }
            else
            {
                res.ValueObject.Value(_roles);
            }
        }
        public void GetRights(int nArgs, SilSymbol res, SilSymbol sym)
        {
            if (_user == null)
            {
                if (_runtime.GetUserEvent != null)
                {
                    _user = (UserProfile)_runtime.GetUserEvent("get_user_object", null);
                }
            }

            // Built the same way as the roles, from RightNames; without a profile the earlier
            // _rights value is what goes into res.
            if (_user != null)
            {
                _rights = new SilBuiltInArrayObject(_runtime.SymbolCount, _runtime);
                _rights.SetObjectValue(_user.RightNames);
            }

            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(_rights);
            }
            else
            {
                res.ValueObject.Value(_rights);
            }
        }
        #endregion
    }
}

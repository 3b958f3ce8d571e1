/*
 * Base for a profile that holds named roles, named rights and rule set databases, and tracks its
 * edit state through the added, changed, removed and restored flags. The local _roles and _rights
 * hold what this profile has. AllRoles and AllRights are catalogs set from outside, and ResetRoles
 * and ResetRights draw from them when rebuilding from a comma-separated list. HasAccessRight
 * checks a right expression against the local rights only. Roles and rights are keyed and matched
 * by Name, and rule sets by RuleSetInfo.ItemID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using DatabaseUtilities;

namespace GenericUtilities
{
  public abstract class GenericProfile
  {
    #region Property Variables
    protected bool _originalRemoved = false;
    protected bool _removed = false;
    protected bool _added = false;
    protected bool _changed = false;
    protected bool _restored = false;
    protected bool _protected = false;

    /// <summary>
    /// These catalogs stay null until assigned through AllRoles and AllRights. The Reset methods
    /// return without change while they are null.
    /// </summary>
    protected Dictionary<string,RoleProfile> _allRoles;
    protected Dictionary<string,RightProfile> _allRights;
    #endregion

    protected string _id = string.Empty;
    protected string _name = string.Empty;
    protected string _description = string.Empty;
    protected bool _enabled = true;
    protected string _itemTypeName = "item";

    protected Dictionary<string,RoleProfile> _roles = new Dictionary<string, RoleProfile>();
    protected Dictionary<string,RightProfile> _rights = new Dictionary<string, RightProfile>();
    protected Dictionary<string,GenericItemDatabase> _allDatabases = new Dictionary<string, GenericItemDatabase>();
    protected Dictionary<string,GenericItemDatabase> _rulesets = new Dictionary<string, GenericItemDatabase>();

    #region Constructors
    public GenericProfile(string id, string name, bool removed = false)
    {
      _id = id;
      _name = name;
      // Both flags start equal, so a profile created as removed still reports Removed as false.
      _originalRemoved = _removed = removed;
    }

    public GenericProfile()
    {
      //
      // Don't remove because xml de-serialization needs it.
      //
    }
    #endregion

    #region Properties
    public string ID
    {
      get { return _id; }
    }

    public string Name
    {
      get { return _name;}
      set { _name = value;}
    }

    public string Description
    {
      get { return _description; }
      set { _description = value; }
    }

    public string ItemTypeName
    {
      get { return _itemTypeName; }
      set { _itemTypeName = value; }
    }

    public bool IsEnabled
    {
      get { return _enabled; }
      set { _enabled = value; }
    }

    public bool IsProtected
    {
      get { return _protected; }
      set { _protected = value; }
    }

    public bool Removed
    {
      // True only for a removal made since loading: removed now but not originally. Setting it
      // true clears _restored.
      get { if (_removed && !_originalRemoved) return true; else return false; }
      set 
      { 
        _removed = value; 
        if (_removed) _restored = false;
      }
    }

    public bool OriginalRemoved
    {
      get { return _originalRemoved; }
      set { _originalRemoved = value; }
    }

    public bool Restored
    {
      // True only when the profile was originally removed and has since been restored. Setting it
      // true clears _removed.
      get { if (_originalRemoved && _restored) return true; else return false; }
      set 
      { 
        _restored = value; 
        if (_restored) _removed = false;
      }
    }

    public bool Added
    {
      get { return _added; }
      set { _added = value; }
    }

    public bool Changed
    {
      get { return _changed; }
      // Setting it to false also clears Added and Restored, but leaves Removed alone.
      set 
      { 
        _changed = value; 
        if (!_changed)
        {
          _added = false;
          _restored = false;
        }
      }
    }

    public Dictionary<string,RoleProfile> AllRoles
    {
      get { return _allRoles; }
      set { _allRoles = value; }
    }

    public Dictionary<string,RightProfile> AllRights
    {
      get { return _allRights; }
      set { _allRights = value; }
    }

    public Dictionary<string, RightProfile> Rights
    {
      get { return _rights; }
    }

    public Dictionary<string, GenericItemDatabase> RuleSets
    {
      get { return _rulesets; }
    }

    public Dictionary<string,GenericItemDatabase> AllDatabases
    {
      get { return _allDatabases; }
      set { _allDatabases = value; }
    }

    /// <summary>
    /// Joins the names with ", " in dictionary enumeration order, and gives an empty string when
    /// there are no roles.
    /// </summary>
    public string RoleNames
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        foreach (RoleProfile role in _roles.Values)
        {
          if (sb.Length > 0) sb.Append(", ");
          sb.Append(role.Name);
        }
        return sb.ToString();
      }
    }

    public string RightNames
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        foreach (RightProfile right in _rights.Values)
        {
          if (sb.Length > 0) sb.Append(", ");
          sb.Append(right.Name);
        }
        return sb.ToString();
      }
    }

    public string ListOfRuleSets
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        foreach (GenericItemDatabase rsDB in _rulesets.Values)
        {
          if (sb.Length > 0) sb.Append(", ");
          sb.Append(rsDB.RuleSetInfo.ItemID);
        }
        return sb.ToString();
      }
    }


    #endregion

    #region Role List Management
    /// <summary>
    /// Ignores null and any role whose name is already held. With expandRights, each of the role's
    /// rights is also added, skipping names already present. A duplicate role brings no rights.
    /// </summary>
    public void AddRole(RoleProfile role, bool expandRights = false)
    {
      RoleProfile rol;

      if (role != null)
      {
        if (!_roles.TryGetValue(role.Name,out rol))
        {
          _roles.Add(role.Name,role);
          if (expandRights)
          {
            foreach (RightProfile right in role.Rights.Values)
            {
              AddRight(right);              
            }
          }
        }
      }
    }

    public void RemoveRole(RoleProfile role)
    {
      if (role != null)
      {
        _roles.Remove(role.Name);
      }
    }

    public RoleProfile FindRole(string name)
    {
      // Searches only the roles this profile holds, not the catalog.
      return FindRoleByName(name,true);
    }

    public void ClearRoles()
    {
      _roles.Clear();
    }

    /// <summary>
    /// Rebuilds the held roles from a list such as "Admin,Editor" looked up in AllRoles, and drops
    /// names that are not found. A null catalog returns before clearing, so the roles and the
    /// changed flag stay as they were.
    /// </summary>
    public void ResetRoles(string setOfRoles)
    {
      if (_allRoles == null)
      {
        return;
      }

      _roles.Clear();

      TokenString ts = new TokenString(setOfRoles,false,true);
      ts.CaseSensitive = true;
      ts.Split(",");

      RoleProfile role;

      foreach (string item in ts.Items)
      {
        role = FindRoleByName(item,false);
        if (role != null)
        {
          _roles.Add(role.Name,role);
        }
      }
      // Marks the profile changed even if the rebuilt set equals the old one.
      _changed = true;
    }
    #endregion

    #region Right List Management
    public void AddRight(RightProfile right)
    {
      RightProfile rt;

      if (right != null)
      {
        if (!_rights.TryGetValue(right.Name,out rt))
        {
          _rights.Add(right.Name,right);
        }
      }
    }

    public void RemoveRight(RightProfile right)
    {
      if (right != null)
      {
        _rights.Remove(right.Name);
      }
    }

    public RightProfile FindRight(string name)
    {
      return FindRightByName(name,true);
    }
    #endregion
    #region Ruleset List Management
    /// <summary>
    /// The database must have RuleSetInfo set, since its ItemID is the key. A second database with
    /// the same ID is ignored.
    /// </summary>
    public void AddRuleSet(GenericItemDatabase rulesetDB)
    {
      GenericItemDatabase xrulesetDB;

      if (rulesetDB != null)
      {
        if (!_rulesets.TryGetValue(rulesetDB.RuleSetInfo.ItemID,out xrulesetDB))
        {
          _rulesets.Add(rulesetDB.RuleSetInfo.ItemID,rulesetDB);
        }
      }
    }

    public void RemoveRuleSet(GenericItemDatabase rulesetDB)
    {
      if (rulesetDB != null)
      {
        _rulesets.Remove(rulesetDB.RuleSetInfo.ItemID);
      }
    }

    public GenericItemDatabase FindRuleSet(string id)
    {
      GenericItemDatabase rulesetDB;
      if (_rulesets.TryGetValue(id,out rulesetDB))
      {
        return rulesetDB;
      }
      return null;
    }
    #endregion

    /// <summary>
    /// Stores the caller's dictionary reference, so later changes made through either side are seen
    /// by both.
    /// </summary>
    public void ResetRuleSets(Dictionary<string,GenericItemDatabase> rulesets)
    {
      _rulesets = rulesets;
    }

    /// <summary>
    /// A '|' anywhere switches to any-of mode, split on '|'. Otherwise all-of mode splits on ','. A
    /// mixed string like "A,B|C" is therefore read as the names "A,B" and "C". Only rights held
    /// locally count, and blank input returns false without a message.
    /// </summary>
    public virtual bool HasAccessRight(string rightNames, bool showError = false)
    {
      if (rightNames.Trim().Length == 0) return false;
      bool isAnd = true;

      if (rightNames.IndexOf("|") != -1) isAnd = false;

      TokenString ts = new TokenString(rightNames,false,false);
      ts.CaseSensitive = true;
      ts.Split(isAnd ? "," : "|");

      bool hasRight = true;
      int count = 0;
      RightProfile right;

      foreach (string name in ts.Items)
      {
        right = FindRightByName(name,true);
        if (right != null)
        {
          count++;
          // All-of mode keeps checking, while any-of mode succeeds at the first right found.
          if (isAnd) continue;
          return true;
        }
        else
        {
          if (isAnd)
          {
            hasRight = false;
            break;
          }
        }
      }
      // Example: "Edit,Delete" with only Edit held stops at Delete with hasRight false.
      // "Edit|Delete" with neither held ends with count 0 against 2 tokens. Both fail here, and
      // with showError the message names the item type, the profile name and the original
      // expression.
      if (!hasRight || count != ts.Items.Count)
      {
        if (showError)
        {
          MessageBox.Show(string.Format("{0} [{1}] has no required access right{2} [{3}]",_itemTypeName,_name,ts.Items.Count == 1 ? "" : "s",rightNames));
        }
        return false;
      }
      return true;
    }

    public void ClearRights()
    {
      _rights.Clear();
    }

    /// <summary>
    /// Same rebuild as ResetRoles, drawing the names from AllRights.
    /// </summary>
    public void ResetRights(string setOfRights)
    {
      if (_allRights == null) return;

      _rights.Clear();

      TokenString ts = new TokenString(setOfRights,false,true);
      ts.CaseSensitive = true;
      ts.Split(",");

      RightProfile right;

      foreach (string item in ts.Items)
      {
        right = FindRightByName(item,false);
        if (right != null)
        {
          _rights.Add(right.Name,right);
        }
      }
      _changed = true;
    }

    #region Name-based methods
    /// <summary>
    /// local selects either the held roles or the AllRoles catalog. Matching is an exact,
    /// case-sensitive scan over the values, not a key lookup.
    /// </summary>
    public RoleProfile FindRoleByName(string roleName, bool local)
    {
      Dictionary<string,RoleProfile> roles = local ? _roles : _allRoles;

      foreach (RoleProfile role in roles.Values)
      {
        if (role.Name == roleName)
        {
          return role;
        }
      }
      return null;
    }

    public RightProfile FindRightByName(string rightName, bool local)
    {
      Dictionary<string,RightProfile> rights = local ? _rights : _allRights;

      foreach (RightProfile right in rights.Values)
      {
        if (right.Name == rightName)
        {
          return right;
        }
      }
      return null;
    }
    #endregion
    
  }
}

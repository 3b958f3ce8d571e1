/*
 * Keeps one rule set's folders and items in dictionaries keyed by ID, and a second folder index
 * keyed by each folder's ItemPath for path lookups. A loader calls Initialize to empty it, adds
 * entries with AddFolder and AddItem, then calls FinishInitialization to attach folders and items
 * to their parents. RefreshFolderPaths rebuilds the path index after paths change. AddFolder and
 * RemoveFolder keep that index in step one folder at a time.
 */
using System.Collections.Generic;
using System.Linq;

namespace GenericUtilities
{
  public class GenericItemDatabase
  {
    #region Member Variables
    private Dictionary<string,GenericItem> _folders = new Dictionary<string, GenericItem>();
    private Dictionary<string,GenericItem> _items = new Dictionary<string, GenericItem>();
    /// <summary>
    /// Holds the same folder objects as _folders, indexed by ItemPath for FindFolderByPath.
    /// </summary>
    private Dictionary<string,GenericItem> _folderPaths = new Dictionary<string, GenericItem>();
    private GenericItem _rootItem;
    private GenericItem _appInfo;
    private bool _protected;
    private bool _isNew;
    #endregion

    #region Properties
    /// <summary>
    /// Setting this replaces the dictionary but leaves _folderPaths as it was until
    /// RefreshFolderPaths runs.
    /// </summary>
    public Dictionary<string,GenericItem> Folders
    {
      get { return _folders; }
      set { _folders = value; }
    }
    public Dictionary<string,GenericItem> Items
    {
      get { return _items; }
      set { _items = value; }
    }
    public GenericItem RootItem
    {
      get { return _rootItem; }
    }
    public GenericItem RuleSetInfo
    {
      get {return _appInfo;}
      set {_appInfo = value;}
    }
    public bool Protected
    {
      get { return _protected; }
      set { _protected = value; }
    }
    public bool IsNew
    {
      get { return _isNew; }
      set { _isNew = value; }
    }
    #endregion

    /// <summary>
    /// Walks the folder tree depth first and recomputes ItemPath and ItemFullPath on each folder.
    /// ItemFullPath is the owning database's RuleSetInfo.ItemName in brackets, then a colon, then
    /// the path. If two folders share a path, the first one reached keeps the index entry. The
    /// TryGetValue check also keeps Dictionary.Add from throwing when a folder is visited both at
    /// top level and as a child.
    /// </summary>
    private void _refreshFolderPaths(Dictionary<string,GenericItem> folders)
    {
      GenericItem folder;
      foreach (GenericItem fld in folders.Values)
      {
        fld.ItemPath = fld.GetPath();
        fld.ItemFullPath = string.Format("[{0}]:{1}",fld.Database.RuleSetInfo.ItemName,fld.ItemPath);

        folder = null;
        if (!_folderPaths.TryGetValue(fld.ItemPath,out folder))
        {
          _folderPaths.Add(fld.ItemPath,fld);
        }

        if (fld.ChildFolders.Count > 0)
        {
          _refreshFolderPaths(fld.ChildFolders);
        }
      }
    }

    /// <summary>
    /// RuleSetInfo, Protected and IsNew are kept.
    /// </summary>
    public void Clear()
    {
      _folders.Clear();
      _folderPaths.Clear();
      _items.Clear();

      _rootItem = null;
    }

    /// <summary>
    /// Returns false and changes nothing when the ID is already present and replace is false. With
    /// replace, the old folder's path entry is dropped as well. The indexer then lets the new
    /// folder take over a path held by any other folder.
    /// </summary>
    public bool AddFolder(string id, GenericItem fld, bool replace = false)
    {
      GenericItem xfld = null;

      if (_folders.TryGetValue(id,out xfld))
      {
        if (!replace) return false;
        _folders.Remove(id);
        _folderPaths.Remove(xfld.ItemPath);
      }

      _folders.Add(id,fld);
      _folderPaths[fld.ItemPath] = fld;

      if (fld.IsRootType)
      {
        _rootItem = fld;
      }
      return true;
    }

    public bool AddItem(string id, GenericItem item, bool replace = false)
    {
      GenericItem xitem = null;

      if (_items.TryGetValue(id,out xitem))
      {
        if (!replace) return false;
        _items.Remove(id);
      }
      _items.Add(id,item);
      return true;
    }

    public GenericItem FindFolder(string id)
    {
      GenericItem item = null;

      if (_folders.TryGetValue(id,out item))
      {
        return item;
      }
      return null;
    }

    public GenericItem FindFolderByPath(string path)
    {
      GenericItem item = null;

      // Only the query is lower-cased, so a match needs a stored ItemPath that is already lower
      // case.
      if (_folderPaths.TryGetValue(path.ToLower(),out item))
      {
        return item;
      }
      return null;
    }

    public GenericItem FindItem(string id)
    {
      GenericItem item = null;

      if (_items.TryGetValue(id,out item))
      {
        return item;
      }
      return null;
    }

    /// <summary>
    /// Linear scan that returns the first item whose name matches exactly, case included.
    /// </summary>
    public GenericItem FindItemByName(string name)
    {
      foreach (GenericItem item in _items.Values)
      {
        if (item.ItemName == name)
        {
          return item;
        }
      }
      return null;
    }

    public bool RemoveFolder(string id)
    {
      GenericItem fld = null;
      if (_folders.TryGetValue(id,out fld))
      {
        _folderPaths.Remove(fld.ItemPath);
      }
      return _folders.Remove(id);
    }

    public bool RemoveItem(string id)
    {
      return _items.Remove(id);
    }

    public int ItemCount()
    {
      return _items.Count<KeyValuePair<string, GenericItem>>();
    }

    public int FolderCount()
    {
      return _folders.Count<KeyValuePair<string, GenericItem>>();
    }

    public bool Initialize()
    {
      Clear();
      return true;
    }
    /// <summary>
    /// Call this after every folder and item has been added. A root-type folder becomes RootItem,
    /// and each other folder or item is handed to the folder named by its ParentID. One whose
    /// parent ID is not in _folders stays unattached, with no error.
    /// </summary>
    public bool FinishInitialization()
    {
      GenericItem parent;

      foreach (GenericItem fld in _folders.Values)
      {
        if (fld.IsRootType)
        {
          _rootItem = fld;
        }
        else
        {
          parent = FindFolder(fld.ParentID);
          if (parent != null) parent.AddChild(fld);
        }
      }

      GenericItem folder;

      foreach (GenericItem item in _items.Values)
      {
        // An empty ParentID aborts the pass with an ApplicationException, and children already
        // attached stay attached.
        if (item.ParentID.Length == 0) throw new System.ApplicationException(string.Format("Item [{0}] has no parent",item.ItemID));
        folder = FindFolder(item.ParentID);
        if (folder != null) folder.AddChild(item);
      }
      return true;
    }

    /// <summary>
    /// Clearing first drops the entries for old paths before the rebuild.
    /// </summary>
    public void RefreshFolderPaths()
    {
      _folderPaths.Clear();
      _refreshFolderPaths(_folders);
    }
  }
}

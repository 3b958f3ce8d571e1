/*
 * Models a node in a tree of folders, objects and root rule sets. Child folders and child objects
 * sit in separate dictionaries keyed by item ID, and each child links back to its parent and
 * shares its database. Name, parent and script changes are pushed on stacks, so they can be undone
 * and so Changed can report unsaved edits; ResetItemProperties clears those stacks to mark the
 * current state as saved. Override links are kept both as item dictionaries and as ID hashtables.
 * OverridesChanged reports a change whenever their counts differ, until ResetItemProperties
 * rebuilds the ID tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace GenericUtilities
{
    public class GenericItem
    {
        /// <summary>
        /// Declared in this order, so invalid is 0 and is the type of any item whose ItemType has
        /// not been set.
        /// </summary>
        public enum ItemTypes { invalid, folderItem, objectItem, rootItem, ruleSetItem, userItem, }

        #region Variables
        // Starting with the easiest:
        protected object _tag;
        /// <summary>
        /// The baseline for DescriptionChanged: null until the first Description assignment, and
        /// reset to the current description by ResetItemProperties.
        /// </summary>
        protected string _oldDescription;
        protected bool _removed;                    // If true, the item was removed and probably will need deletion
        protected bool _originalRemoved;            // If true, there is no need to save the item
        protected bool _restored;                   // Restore replaceable items: only have sense in repodb (proposal]
        protected bool _newItem;                    // If true then this is a new item
        protected bool _changingState;              // if true, it is currently replacing / modifying 'this' (proposal]
        protected bool _itemWasPersisted;           // if true, then it has being already stored in the DB

        // These next two, are workarounds for RuleSets since it is not obvious they are equivalent to 'root' item
        protected bool _protected;                  // if true, the item was marked as protected (protected RuleSets? Then cannot removex)
        protected bool _core;                       // if true, the item is part of the core RuleSets (core? Then cannot rename)

        protected bool _replaceable;                // if true, the item was marked as REPLACEABLE
        protected DateTime _created;
        protected DateTime _modified;

        // Next set of data are important because they are the objects that really are need to be re-considered
        protected string _itemName = string.Empty;                      // Name of the item being stored

        protected string _displayName = string.Empty;                   // Name of the item being stored in gui
        protected string _itemID = string.Empty;                        // The guid that uniquely identifies this item
        protected string _parentID = string.Empty;                      // The ID of the parent
        protected string _rootID = string.Empty;                        // The ID of the top most parent
        protected string _description = string.Empty;                   // If it is an rule, then there is a put a text here
        protected string _notes = string.Empty;                         // If it is an rule, then there is a put a text here
        protected string _itemPath = string.Empty;                      // The complete path to the item
        protected string _itemFullPath = string.Empty;                  // The path including the item name + extention
        protected bool _enabled = true;
        protected int _version = -1;                                    // Only for _objects: version is stored here 
        protected ItemTypes _itemType;                                  // 1 folderItem, 2 objectItem, 3 rootItem, 4 ruleSetItem, 5 userItem
        protected string _dbParameters = string.Empty;                  // Special connection information
        protected string _dataType = string.Empty;                      // The type of data this item represents
        protected string _scriptText = string.Empty;                    // The current set of instructions
        protected string _objectTypeName = string.Empty;
        protected Stack<string> _historyOfNames = new Stack<string>();  // Keep track of changes
        /// <summary>
        /// Pushed and popped in step with _historyOfParentItems by Move and UndoMove, so both
        /// stacks must keep the same depth.
        /// </summary>
        protected Stack<string> _historyOfParentIDs = new Stack<string>(); // Keep track of changes
        /// <summary>
        /// Holds earlier scripts in their Base64 form, as they are stored in _scriptText.
        /// </summary>
        protected Stack<string> _historyOfScripts = new Stack<string>();    // Keep track of changes
        protected Stack<GenericItem> _historyOfParentItems = new Stack<GenericItem>(); // Keep track of changes
        /// <summary>
        /// Keyed by item ID. objectItem children go here and folderItem children go in
        /// _childFolders, which is why the ItemID setter re-keys the item in its parent.
        /// </summary>
        protected Dictionary<string, GenericItem> _childItems = new Dictionary<string, GenericItem>();
        protected Dictionary<string, GenericItem> _childFolders = new Dictionary<string, GenericItem>();
        // Next two sets are the CRITICAL parts of the entire thing: without them, we won't be able to sync
        protected Dictionary<string, GenericItem> _itemsThatOverride = new Dictionary<string, GenericItem>();
        /// <summary>
        /// The Add and Remove methods that take an item change only these dictionaries. The ID
        /// hashtables below change only through the string overloads and ResetItemProperties.
        /// </summary>
        protected Dictionary<string, GenericItem> _itemsToOverride = new Dictionary<string, GenericItem>();
        // We need to keep track of those writing in the hashtable: the dictionary is only to get the data (at display time you get to the lists)
        protected Hashtable _itemsThatOverrideIdentifiers = new Hashtable();
        /// <summary>
        /// Used as sets: each known ID maps to true, and a missing key reads as null.
        /// </summary>
        protected Hashtable _itemsToOverrideIdentifiers = new Hashtable();

        protected GenericItem _parentItem;
        protected GenericItemDatabase _database;
        #endregion

        #region Constructors
        /// <summary>
        /// The item type stays invalid until ItemType is set, and AddChild stores only objectItem
        /// and folderItem children in its dictionaries.
        /// </summary>
        public GenericItem(string itemID, string rootID, string itemName)
        {
            _itemID = itemID;
            _rootID = rootID;
            _itemName = itemName;
        }

        /// <summary>
        /// Without needCopy this gives an empty item and the argument is not used. With needCopy,
        /// the scalar fields, parent link and database come from the argument, while the histories,
        /// children and override collections start empty.
        /// </summary>
        public GenericItem(GenericItem parent, bool needCopy = false)
        {
            if (needCopy)
            {
                _itemName = parent._itemName;
                _displayName = parent._displayName;
                _tag = parent._tag;
                _itemID = parent._itemID;
                _parentID = parent._parentID;
                _rootID = parent._rootID;
                _description = parent._description;
                _oldDescription = parent._oldDescription;
                _notes = parent._notes;
                _itemPath = parent._itemPath;
                _itemFullPath = parent._itemFullPath;
                _removed = parent._removed;
                _originalRemoved = parent._originalRemoved;
                _enabled = parent._enabled;
                _restored = parent._restored;
                _newItem = parent._newItem;
                _changingState = parent._changingState;
                _itemWasPersisted = parent._itemWasPersisted;
                _protected = parent._protected;
                _core = parent._core;
                _replaceable = parent._replaceable;
                _version = parent._version;
                _dbParameters = parent._dbParameters;
                _dataType = parent._dataType;
                _scriptText = parent._scriptText;
                _created = parent._created;
                _modified = parent._modified;
                _itemType = parent._itemType;
                _objectTypeName = parent._objectTypeName;
                _parentItem = parent._parentItem;
                _database = parent._database;
            }
        }

        public GenericItem() {;}
        #endregion

        #region Public properties

        public string ItemName
        {
            get
            {
                return _itemName;
            }
            set
            {
                // Empty or unchanged names are ignored. The previous name is pushed only if it was
                // not empty, so naming a new item from "" to "A" records nothing, while "A" to "B"
                // pushes "A" and makes Renamed true.
                if ((_itemName != value) && (value.Length > 0))
                {
                    if (_itemName.Length > 0) _historyOfNames.Push(_itemName);
                    _itemName = value;
                }
            }
        }

        /// <summary>
        /// Returns the name before the most recent rename, or an empty string when there is none.
        /// </summary>
        public string LastItemName
        {
            get
            {
                if (_historyOfNames.Count == 0) return string.Empty;
                return _historyOfNames.Peek();
            }
        }

        public string FormattedName
        {
            get
            {
                // For example, a removed item named "Rules" with a pending rename shows as "[Rules
                // *]".
                string s = ((Changed || OverridesChanged || DescriptionChanged) ? " *" : string.Empty);
                if (Removed) return string.Format("[{0}{1}]", _itemName, s);
                return string.Format("{0}{1}", _itemName, s);
            }
        }

        public int Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public bool Renamed
        {
            get
            {
                if (_historyOfNames.Count > 0) return true;
                return false;
            }
        }

        public string ParentID
        {
            get { return _parentID; }
            // Setting this directly records no history; Move and UndoMove maintain the stack that
            // Moved and LastParentID read.
            set { _parentID = value; }
        }

        public string LastParentID
        {
            get
            {
                if (_historyOfParentIDs.Count == 0) return string.Empty;
                return _historyOfParentIDs.Peek();
            }
        }

        public string RootID
        {
            get { return _rootID; }
            set { _rootID = value; }
        }

        /// <summary>
        /// Compares RootID with this item's own ID. It does not depend on IsRootType or on the
        /// parent links that RootItem follows.
        /// </summary>
        public bool IsRoot
        {
            get
            {
                if ((_rootID != null) && (_rootID == ItemID)) return true;
                return false;
            }
        }

        public bool Moved
        {
            get
            {
                if (_historyOfParentIDs.Count > 0) return true;
                return false;
            }
        }

        public string ItemID
        {
            get { return _itemID; }
            set
            {
                // No needed for new items
                if ((_itemID.Length > 0) && (_itemID != value) && (_parentItem != null))
                {
                    // Kept in a local because RemoveChild clears _parentItem. Re-adding the item
                    // under its new ID restores the link, the database and ParentID, since the
                    // parent's dictionaries are keyed by ID.
                    GenericItem parent = _parentItem;
                    parent.RemoveChild(this);
                    _itemID = value;
                    parent.AddChild(this);
                }
                // Covers items with no parent or no previous ID, which need no re-keying.
                _itemID = value;
            }
        }

        public string ItemPath
        {
            get { return _itemPath; }
            // Lowercased when stored, so comparisons against these paths should use lowercase
            // text.
            set { _itemPath = value.ToLower(); }
        }

        public string ItemFullPath
        {
            get { return _itemFullPath; }
            set { _itemFullPath = value.ToLower(); }
        }

        public DateTime Created
        {
            get { return _created; }
            set { _created = value; }
        }

        public DateTime Modified
        {
            get { return _modified; }
            set { _modified = value; }
        }

        public ItemTypes ItemType
        {
            get { return _itemType; }
            set { _itemType = value; }
        }

        public bool IsRootType
        {
            get
            {
                if (_itemType == ItemTypes.rootItem) return true;
                return false;
            }
        }

        public bool Protected
        {
            get { return _protected; }
            set { _protected = value; }
        }

        public bool Replaceable
        {
            get { return _replaceable; }
            set { _replaceable = value; }
        }

        public bool Core
        {
            get { return _core; }
            set { _core = value; }
        }

        public bool ChangingState
        {
            get { return _changingState; }
            set { _changingState = value; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public bool Removed
        {
            get { return _removed; }
            set { _removed = value; }
        }

        public bool OriginalRemoved
        {
            get { return _originalRemoved; }
            set { _originalRemoved = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool Restored
        {
            get { return _restored; }
            set { _restored = value; }
        }

        public bool NewItem
        {
            get { return _newItem; }
            set { _newItem = value; }
        }

        public string ObjectTypeName
        {
            get { return _objectTypeName; }
            set { _objectTypeName = value; }
        }

        public string Description
        {
            get
            {
                // A null description is read as an empty string.
                if (_description == null) return string.Empty;
                return _description;
            }
            set
            {
                // The baseline is set only when none exists; later assignments leave it alone. For
                // example, setting "a" then "b" leaves the baseline at "a" and the description at
                // "b", so DescriptionChanged is true.
                if (_oldDescription == null) _oldDescription = value;
                _description = value;
            }
        }

        public string Notes
        {
            get
            {
                return _notes;
            }
            set
            {
                _notes = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// A new, moved, renamed or script-edited item counts as changed. The setter does nothing,
        /// so the flag clears only through the undo methods or ResetItemProperties.
        /// </summary>
        public virtual bool Changed
        {
            get
            {
                if (_newItem || Moved || Renamed || ScriptChanged) return true;
                return false;
            }
            set {; }
        }

        public virtual bool OverridesChanged
        {
            get
            {
                // Only counts are compared. After AddItemThatOverrides(item) with no matching ID
                // entry, the dictionary holds one more entry and this returns true.
                if (_itemsThatOverrideIdentifiers.Count != _itemsThatOverride.Count) return true;
                if (_itemsToOverrideIdentifiers.Count != _itemsToOverride.Count) return true;
                return false;
            }
        }

        public virtual bool DescriptionChanged
        {
            get
            {
                // Need to keep track of any change within the same session
                if (_description != null)       // the current description is not null
                {
                    if (_oldDescription == null) return true;   // if oldDescription was empty then they changed
                    return (_oldDescription != _description);   // if they were different, they changed
                }
                return false;
            }
        }

        public bool ItemWasPersisted
        {
            get
            {
                return _itemWasPersisted;
            }
            set
            {
                _itemWasPersisted = value;
            }
        }

        public virtual string TypeName
        {
            get
            {
                switch (_itemType)
                {
                    case ItemTypes.folderItem: return "Folder";
                    case ItemTypes.objectItem: return "Object";
                    // A core root reports CoreRuleSet even if it is also protected. ruleSetItem,
                    // userItem and invalid all fall to "<UNKNOWN>".
                    case ItemTypes.rootItem:
                        {
                            if (_core) return "CoreRuleSet";
                            if (_protected) return "ProductRuleSet";
                            return "CustomerRuleSet";
                        }

                    default: return "<UNKNOWN>";
                }
            }
        }

        public GenericItem Parent
        {
            get { return _parentItem; }
        }

        public List<CustomProperty> Properties
        {
            get
            {
                // A new list of new CustomProperty objects is built on each read, holding copies
                // of the item's values, so editing them does not change the item. _database must
                // be set, because the Application entry reads RuleSetInfo from it.
                List<CustomProperty> l = new List<CustomProperty>();

                l.Add(new CustomProperty("Type", TypeName, true, true, this));
                l.Add(new CustomProperty("Name", ItemName, true, true, this));
                l.Add(new CustomProperty("ID", ItemID, true, true, this));
                // _version starts at -1, so Version appears only after a positive value has been
                // set on an object.
                if ((_itemType == ItemTypes.objectItem) && (_version > 0))
                    l.Add(new CustomProperty("Version", _version.ToString(), true, true, this));
                l.Add(new CustomProperty("Created", _created.ToString("MM/dd/yyyy HH:mm:ss"), true, true, this));
                l.Add(new CustomProperty("Modified", _modified.ToString("MM/dd/yyyy HH:mm:ss"), true, true, this));
                // "Is Deleted" is the only entry created as not read-only, and only objects and
                // folders get it.
                if ((_itemType == ItemTypes.objectItem) || (_itemType == ItemTypes.folderItem))
                    l.Add(new CustomProperty("Is Deleted", Removed ? "Y" : "N", false, true, this));

                // This property displays the RuleSet that was used to load this item
                l.Add(new CustomProperty("Application", _database.RuleSetInfo.ItemName, true, true, this));

                return l;
            }
        }

        public int ChildrentCount
        {
            get
            {
                // Counts direct children only; children of child folders are not included.
                return _childFolders.Count + _childItems.Count;
            }
        }

        public Dictionary<string, GenericItem> ChildItems
        {
            get { return _childItems; }
        }

        public Dictionary<string, GenericItem> ChildFolders
        {
            get { return _childFolders; }
        }

        public GenericItem RootItem
        {
            get
            {
                // Follows parent links to the topmost item, which may differ from the item that
                // RootID names.
                GenericItem itm = this;
                while (itm._parentItem != null) itm = itm._parentItem;
                return itm;
            }
        }

        public GenericItemDatabase Database
        {
            get { return _database; }
            set { _database = value; }
        }

        public string DbParameters
        {
            get { return _dbParameters; }
            set { _dbParameters = value; }
        }

        public Hashtable ItemsThatOverrideIdentifiers
        {
            get { return _itemsThatOverrideIdentifiers; }
        }

        public Hashtable ItemsToOverrideIdentifiers
        {
            get { return _itemsToOverrideIdentifiers; }
        }

        public Dictionary<string, GenericItem> ItemsThatOverride
        {
            get { return _itemsThatOverride; }
        }

        public Dictionary<string, GenericItem> ItemsToOverride
        {
            get { return _itemsToOverride; }
        }

        public string ListOfRequesters
        {
            get
            {
                // IDs are joined with commas and no spaces, in dictionary enumeration order, for
                // example "a,b". With no overriding items the result is an empty string.
                StringBuilder sb = new StringBuilder();

                foreach (GenericItem itm in _itemsThatOverride.Values)
                {
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(itm.ItemID);
                }

                return sb.ToString();
            }
        }

        public string ListOfTargets
        {
            get
            {
                // Uses the same format as ListOfRequesters, built from the items this one
                // overrides.
                StringBuilder sb = new StringBuilder();

                foreach (GenericItem itm in _itemsToOverride.Values)
                {
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(itm.ItemID);
                }

                return sb.ToString();
            }
        }

        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public virtual string ScriptText
        {
            get
            {
                // The script is stored Base64-encoded through Security and decoded on read.
                return Security.ConvertFromBase64(_scriptText);
            }
            set
            {
                // Compared in encoded form, and an empty encoded value is ignored. A previous
                // non-empty script is pushed, so UndoScriptChange can restore it.
                string sNew = Security.ConvertToBase64(value);
                if ((_scriptText != sNew) && (sNew.Length > 0))
                {
                    if (_scriptText.Length > 0) _historyOfScripts.Push(_scriptText);
                    _scriptText = sNew;
                }
            }
        }

        public string LastScript
        {
            get
            {
                if (_historyOfScripts.Count == 0) return string.Empty;
                // Returns the stored Base64 form, not the decoded text that ScriptText gives.
                return _historyOfScripts.Peek();
            }
        }

        public bool ScriptChanged
        {
            get
            {
                if (_historyOfScripts.Count > 0) return true;
                return false;
            }
        }
        #endregion

        #region Public methods
        public bool UndoRename()
        {
            // Pops without pushing the current name, so an undo cannot be redone. Renamed turns
            // false once the stack is empty.
            if (_historyOfNames.Count == 0) return false;
            _itemName = _historyOfNames.Pop();
            return true;
        }

        public bool UndoScriptChange()
        {
            if (_historyOfScripts.Count == 0) return false;
            // The popped value is already encoded, so it goes straight into the field rather than
            // through the setter.
            _scriptText = _historyOfScripts.Pop();
            return true;
        }

        public bool UndoMove()
        {
            if (_historyOfParentIDs.Count == 0) return false;
            // Leaves the current parent's dictionary first, then pops both stacks together and
            // rejoins the earlier parent. AddChild also sets ParentID and the database again.
            if (_parentItem != null) _parentItem.RemoveChild(this);
            _parentID = _historyOfParentIDs.Pop();
            _parentItem = _historyOfParentItems.Pop();
            if (_parentItem != null) _parentItem.AddChild(this);
            return true;
        }

        public void Move(GenericItem newParent)
        {
            string sNewParentID = newParent.ItemID;

            // A null ID is treated as empty, which blocks the move.
            if (sNewParentID == null) sNewParentID = string.Empty;

            // No changes if they are the same
            // Also if we don't have an ID we cannot perform a move
            if ((_parentID != sNewParentID) && (sNewParentID.Length > 0))
            {
                // Save the previous parent (allow undo)
                if (_parentID.Length > 0)
                {
                    // The first placement of an item with no parent ID is not recorded, so Moved
                    // stays false. Each later move pushes the old ID and the old parent item
                    // together for UndoMove.
                    _historyOfParentIDs.Push(_parentID);
                    _historyOfParentItems.Push(_parentItem);
                }
                if (_parentItem != null) _parentItem.RemoveChild(this);     // keep the parents' child lists current
                _parentID = newParent.ItemID;
                _parentItem = newParent;
                // AddChild also copies the new parent's database onto this item and sets ParentID.
                newParent.AddChild(this);
            }
        }

        /// <summary>
        /// Marks the current state as the saved baseline. With the histories cleared and NewItem
        /// false, Changed becomes false. Because the description baseline and the ID tables are
        /// rebuilt from current values, DescriptionChanged and OverridesChanged also read false.
        /// </summary>
        public virtual void ResetItemProperties(string resetSpecificInformation = null)
        {
            // Clear history 
            _historyOfNames.Clear();
            _historyOfParentIDs.Clear();
            _historyOfParentItems.Clear();
            _historyOfScripts.Clear();

            // Default states
            NewItem = false;
            Removed = false;

            _oldDescription = _description;

            _itemsThatOverrideIdentifiers.Clear();
            // The string overload is chosen because ItemID is a string, so each ID table is
            // rebuilt from its dictionary and the dictionaries stay as they are.
            foreach (GenericItem itm in _itemsThatOverride.Values) AddItemThatOverrides(itm.ItemID);
            _itemsToOverrideIdentifiers.Clear();
            foreach (GenericItem itm in _itemsToOverride.Values) AddItemToOverride(itm.ItemID);
        }

        // Search this item and its folders recursively for the given child
        public bool FindChild(GenericItem item)
        {
            GenericItem itm = null;
            // Checks the matching dictionary at this level first, then descends only into child
            // folders. Items of any other type can never match.
            if (item.ItemType == ItemTypes.objectItem)
            {
                if (_childItems.TryGetValue(item.ItemID, out itm)) return true;
            }
            else if (item.ItemType == ItemTypes.folderItem)
            {
                if (_childFolders.TryGetValue(item.ItemID, out itm)) return true;
            }

            // Descend recursively the folder hierarchy
            foreach (GenericItem itmChild in _childFolders.Values)
                if (itmChild.FindChild(item)) return true;
            return false;
        }

        public GenericItem FindChildItemByName(string name)
        {
            // A linear, case-sensitive scan of direct children only. When names repeat, the first
            // one in enumeration order is returned.
            foreach (GenericItem itm in _childItems.Values)
                if (itm._itemName == name) return itm;
            return null;
        }

        public GenericItem FindChildFolderByName(string name)
        {
            foreach (GenericItem itm in _childFolders.Values)
                if (itm._itemName == name) return itm;
            return null;
        }

        public GenericItem FindChildItem(string itemID)
        {
            GenericItem itm = null;
            if (_childItems.TryGetValue(itemID, out itm)) return itm;
            return null;
        }

        public GenericItem FindChildFolder(string itemID)
        {
            GenericItem itm = null;
            if (_childFolders.TryGetValue(itemID, out itm)) return itm;
            return null;
        }

        public bool AddChild(GenericItem item)
        {
            GenericItem itm = null;

            // A duplicate ID returns false and changes nothing. Types other than object and folder
            // are not stored, but they still get the parent link, database and ParentID, and the
            // call returns true.
            if (item.ItemType == ItemTypes.objectItem)
            {
                if (_childItems.TryGetValue(item.ItemID, out itm)) return false;
                _childItems.Add(item.ItemID, item);
            }
            else if (item.ItemType == ItemTypes.folderItem)
            {
                if (_childFolders.TryGetValue(item.ItemID, out itm)) return false;
                _childFolders.Add(item.ItemID, item);
            }

            // The child takes this item's database and ID, so a subtree added under a node carries
            // that node's database.
            item._parentItem = this;
            item._database = _database;
            item.ParentID = ItemID;

            return true;
        }

        public bool RemoveChild(GenericItem item)
        {
            GenericItem itm = null;

            // IF we are requestd to delete, we search for children at this (physical) level
            if (item.ItemType == ItemTypes.objectItem)
            {
                // Returns false if the item is not a direct child. On removal only the back link
                // is cleared; the item keeps its ParentID and database.
                if (!_childItems.TryGetValue(item.ItemID, out itm)) return false;
                if (_childItems.Remove(item.ItemID))
                {
                    item._parentItem = null;
                    return true;
                }
            }
            else if (item.ItemType == ItemTypes.folderItem)
            {
                if (!_childFolders.TryGetValue(item.ItemID, out itm)) return false;
                if (_childFolders.Remove(item.ItemID))
                {
                    item._parentItem = null;
                    return true;
                }
            }
            return false;
        }

        public bool RemoveAll()
        {
            // Clears the child dictionaries depth first through the folders; it always returns
            // true.
            _removeAll();
            return true;
        }

        public void DetachAll()
        {
            // Sets Tag to null on every descendant but not on this item. FindParents treats a
            // non-null Tag as attached.
            _detach();
        }

        public Stack<GenericItem> FindParents(bool includeAttached)
        {
            Stack<GenericItem> stk = new Stack<GenericItem>();

            // Starting from this item, each parent is pushed, so the topmost ancestor ends up on
            // top: for X in F in R, popping gives R, then F. With includeAttached false, the walk
            // stops at the first item whose Tag is set, this one included, so an attached item
            // gives an empty stack.
            for (GenericItem item = this; item._parentItem != null; item = item._parentItem)
            {
                // Only return not attached
                if (!includeAttached && (item.Tag != null)) break;
                stk.Push(item._parentItem);
            }
            return stk;
        }

        public bool AddItemThatOverrides(String id)
        {
            // The Hashtable indexer returns null for a missing key. The stored true is only a
            // marker, and a repeated ID returns false.
            if (_itemsThatOverrideIdentifiers[id] == null)
            {
                _itemsThatOverrideIdentifiers[id] = true;
                return true;
            }
            return false;
        }

        public bool AddItemThatOverrides(GenericItem item)
        {
            GenericItem itm;
            // Keyed by the other item's ID. The ID table is left alone, so OverridesChanged turns
            // true until the matching ID is added or ResetItemProperties runs.
            if (_itemsThatOverride.TryGetValue(item._itemID, out itm)) return false;
            _itemsThatOverride.Add(item.ItemID, item);
            return true;
        }

        public bool RemoveItemThatOverrides(GenericItem item)
        {
            GenericItem itm;
            // Removing also leaves the ID table alone, so its count and the dictionary's differ
            // afterwards as well.
            if (!_itemsThatOverride.TryGetValue(item._itemID, out itm)) return false;
            _itemsThatOverride.Remove(item.ItemID);
            return true;
        }

        public GenericItem FindItemThatOverrides(string id)
        {
            GenericItem itm;
            if (_itemsThatOverride.TryGetValue(id, out itm)) return itm;
            return null;
        }

        public bool AddItemToOverride(String id)
        {
            if (_itemsToOverrideIdentifiers[id] == null)
            {
                _itemsToOverrideIdentifiers[id] = true;
                return true;
            }
            return false;
        }

        public bool AddItemToOverride(GenericItem item)
        {
            GenericItem itm;
            // Follows the same rules as AddItemThatOverrides, applied to the items this one
            // overrides.
            if (_itemsToOverride.TryGetValue(item._itemID, out itm)) return false;
            _itemsToOverride.Add(item.ItemID, item);
            return true;
        }

        public bool RemoveItemToOverride(GenericItem item)
        {
            GenericItem itm;
            if (!_itemsToOverride.TryGetValue(item._itemID, out itm)) return false;
            _itemsToOverride.Remove(item.ItemID);
            return true;
        }

        public GenericItem FindItemToOverride(string id)
        {
            GenericItem itm;
            if (_itemsToOverride.TryGetValue(id, out itm)) return itm;
            return null;
        }

        public string GetPath()
        {
            string path = string.Empty;
            // Walks from this item up to, but not including, the topmost item. R > F > X gives
            // "\F\X", and the topmost item itself gives "\".
            for (GenericItem itm = this; itm.Parent != null; itm = itm.Parent)
            {
                if (path.Length > 0)
                {
                    path = String.Format("{0}\\{1}", itm.ItemName, path);
                }
                else
                {
                    path = itm.ItemName;
                }
            }
            if (path.Length > 0) return string.Format("\\{0}", path);
            return "\\";
        }
        #endregion

        #region Private methods
        private void _removeAll()
        {
            // Only folders are recursed; object children are dropped from the dictionary without
            // their own collections being cleared.
            foreach (GenericItem itm in _childFolders.Values)
            {
                itm._removeAll();
            }

            _childFolders.Clear();
            _childItems.Clear();
        }

        private void _detach()
        {
            foreach (GenericItem itm in _childFolders.Values)
            {
                // Recurses only into folders that have children, then clears each folder's tag;
                // object children only have their tag cleared.
                if (itm.ChildrentCount > 0) itm._detach();
                itm.Tag = null;
            }

            foreach (GenericItem itm in _childItems.Values)
            {
                itm.Tag = null;
            }
        }
        #endregion
    }
}

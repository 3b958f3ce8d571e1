namespace GenericUtilities
{
  /// <summary>
  /// Base for heap objects with an optional reference count and lock flag, used as a debugging aid
  /// for tracking what is still referenced.
  /// </summary>
  public class HeapMemoryBase
  {
    #region Constructors
    public HeapMemoryBase() {}
    public HeapMemoryBase(HeapMemoryBase parent)
    {
      _parent = parent;
    }
    #endregion

    #region Member Variables
    protected HeapMemoryBase _parent = null;
    protected int _refCount  = 0;
    protected bool _everUsed = false;
    protected bool _locked = false;
    #endregion

    public virtual string GetName()
    {
      return "unknown";
    }

    public virtual HeapMemoryBase GetParent()
    {
      return _parent;
    }
    public virtual void SetParent(HeapMemoryBase parent)
    {
      _parent = parent;
    }

    // the following are optional depending on the application using these these is some debugging help in order to reduce memory footprints by eliminating memory leaks

    public void AddRef()
    {
      _everUsed = true;
      _refCount++;
    }
    /// <summary>
    /// An extra release never drives the count below zero. The returned value is the count that
    /// remains.
    /// </summary>
    public int RemoveRef()
    {
      _refCount--;
      if (_refCount < 0)
      {
        _refCount = 0;
      }
      return _refCount;
    }

    public int GetRef()
    {
      return _refCount;
    }
    public void SetLock()
    {
      _locked = true;
    }

    public void ReleaseLock()
    {
      _locked = false;
    }
  }
}

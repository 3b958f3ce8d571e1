using System;
using System.Text;
using GenericUtilities;
using System.Xml;

namespace WelmeRa {
  /// <summary>
  /// This is the base class object for all memory object classes. It is designed 
  /// around the specific needs of the Ellevo language, but could be used for other
  /// applications.
  /// </summary>
  public class MemoryObjectBase : HeapMemoryBase {
    protected bool _okToSerialize;
    protected MemoryObjectDataType _type;
    protected SymbolDataType _morphType;
    protected SpecialLanguageValues _specialValue;
    protected StackFrame _ownerFrame;
    protected StackFrame _objectOwnerFrame;
    protected int _size;
    protected string _sType = string.Empty;
    protected string _sObjectName = string.Empty;

    /// <summary>
    /// Constructor that sets _okToSerialize to true.
    /// </summary>
    public MemoryObjectBase () {
      _sType = "Invalid";
      _okToSerialize = true;
    }

    /// <summary>
    /// Only the value-describing fields are copied. Both owner frames stay unset, so the copy
    /// belongs to no frame until OwnerFrame is assigned.
    /// </summary>
    public MemoryObjectBase (MemoryObjectBase obj) {
      _type = obj._type;
      _morphType = obj._morphType;
      _size = obj._size;
      _sType = obj._sType;
      _okToSerialize = obj._okToSerialize;
      _sObjectName = obj._sObjectName;
      _specialValue = obj._specialValue;
    }

    /// <summary>
    /// Setting the tag here changes only _morphType. MemoryObjectMorph declares its own MorphType
    /// that also updates _sType and _type, and which one runs depends on the static type of the
    /// reference used.
    /// </summary>
    public SymbolDataType MorphType {
      get { return _morphType; }
      set { _morphType = value; }
    }

    public StackFrame OwnerFrame {
      get { return _ownerFrame; }
      set { _ownerFrame = value; }
    }

    /// <summary>
    /// True only when frame compares equal (==) to the frame stored through OwnerFrame.
    /// </summary>
    public bool IsWithinFrame(StackFrame frame) {
      if (_ownerFrame == frame) {
        return true;
      }
      return false;
    }
  


    /// <summary>
    /// Given a string with a '.' as part of the string, this sets the first
    /// and only object to be set when you get to the end of the string.
    /// This should not be used for processing. That is done with the Icode tokens.
    /// </summary>
    /// <param name="sKey">A key string (separated with '.')</param>
    public virtual MemoryObjectBase GetFirst(string sKey) {
      // Null means there is no entry; the base class never holds children.
      return null;
    }

    /// <summary>
    /// We have an object created with a '.' in the string and the first one is set.
    /// This will get the next one. They are ordered with depth for PrepareData.
    /// This should not be used for processing. That is done with the Icode tokens.
    /// </summary>
    public virtual MemoryObjectBase GetNext(string sKey) {
      return null;
    }
    /// <summary>
    /// Enumerates through all the created objects. This should be used in programs
    /// other than Ellevo.exe.
    /// </summary>
    public virtual HeapMemoryBase GetFirst() {
      return null;
    }

    /// <summary>
    /// Enumerates through all the created objects. This should be used in programs
    /// other than Ellevo.exe.
    /// </summary>
    public virtual HeapMemoryBase GetNext() {
      return null;
    }

    /// <summary>
    /// Sets a value in a memory object. When used with map objects the pValue2 and pValue3 are
    /// set for index (and secondary index). With strings, these values control the start and 
    /// stop of the string to set.
    /// </summary>
    public virtual void SetValue(string pValue1, string pValue2 = null, string pValue3 = null) {
    }

    /// <summary>
    /// Sets the objects value from a generic object (object). That object can be of type
    /// string, IntPtr, or StringBuilder. This is an external interface for dbServices
    /// memory areas.
    /// </summary>
    public virtual void SetValue(object val) {
    }

    /// <summary>
    /// Clears all data (i.e. resets it to the default state).
    /// </summary>
    public virtual void ClearValue() {
    }

    /// <summary>
    /// This optional function can be used by overrides to set up for 
    /// serialization processes.
    /// </summary>
    public virtual void PrepareData(StringBuilder pBld = null, bool bDebugging = false) {
    }

    /// <summary>
    /// Serializes an object to an XML file.
    /// </summary>
    /// <param name="sXml">File name for serialized output.</param>
    /// <param name="pHeader">XML header (optional).</param>
    public virtual bool Serialize(string sXml, string pHeader = null) {
      // False tells the caller that nothing was written. MemoryObjectMorph overrides neither
      // Serialize nor Unserialize, so it keeps these results.
      return false;
    }

    /// <summary>
    /// Serializes an object to a stringBuilder variable.
    /// </summary>
    /// <param name="bld">StringBuilder variable to store XML output.</param>
    /// <param name="pHeader">XML header (optional).</param>
    public virtual bool Serialize(StringBuilder bld, string pHeader = null) {
      return false;
    }

    /// <summary>
    /// Reverses the serialization process.
    /// </summary>
    /// <param name="pData">An XML string of serialized data.</param>
    public virtual bool Unserialize(string pData) {
      return false;
    }

    /// <summary>
    /// Reverse the serialization process.
    /// </summary>
    /// <param name="pXml">An XML document variable.</param>
    public virtual bool Unserialize(XmlDocument pXml) {
      return false;
    }

    /// <summary>
    /// Returns a name uniquely describing the object.
    /// </summary>
    public virtual string GetMemoryObjectTypeName() {
      // GetTypeName calls this, so overriding it changes both.
      return string.Empty;
    }

    /// <summary>
    /// Returns true if the class is using map implementation that allows dynamic
    /// indexing into string arrays.
    /// </summary>
    public virtual bool IsUsingMap() {
      return false;
    }

    /// <summary>
    /// Type returns a string indicating the data type of the class.
    /// </summary>
    public virtual string Type {
      get { return _sType; }
    }

    public virtual void SetObjectName(string pName) {
      _sObjectName = pName;
    }

    /// <summary>
    /// Returns the name of the object.
    /// </summary>
    public virtual string GetObjectName() {
      return _sObjectName;
    }

    public virtual string GetTypeName() {
      return GetMemoryObjectTypeName();
    }

    public virtual bool IsNaN() {
      // Reads only _specialValue and never the tag, so a number-tagged object flagged NaN still
      // reports true here.
      return (_specialValue == SpecialLanguageValues.specialValueNaN);
    }

    public virtual bool IsUndefined() {
      return (_specialValue == SpecialLanguageValues.specialValueUndefined);
    }

    /// <summary>
    /// Compares two objects for being the same. Because of the look and feel of a
    /// scripting language, we support the idea of comparing an integer to a character
    /// and not having a type conflict. This is the same with characters and strings.
    /// </summary>
    /// <returns>true if they are equal.</returns>
    public virtual bool IsEqual(MemoryObjectBase pObj) {
      // MemoryObjectMorph adds an IsEqual(MemoryObjectMorph) overload instead of overriding this
      // one. A call made through a MemoryObjectBase reference therefore lands here and returns
      // false. The same holds for the other comparisons and for Add and Subtract.
      return false;
    }

    /// <summary>
    /// See description above. IsGreaterThanOrEqual will test to see if this object is greater
    /// than or equal to pObj. It uses 'default ascii sequence' to determine the outcome.
    /// </summary>
    public virtual bool IsGreaterThanOrEqual(MemoryObjectBase pObj) {
      return false;
    }

    /// <summary>
    /// See description above.
    /// </summary>
    public virtual bool IsLessThanOrEqual(MemoryObjectBase pObj) {
      return false;
    }

    /// <summary>
    /// See description above
    /// </summary>
    public virtual bool IsGreaterThan(MemoryObjectBase pObj) {
      return false;
    }

    /// <summary>
    /// See description above.
    /// </summary>
    public virtual bool IsLessThan(MemoryObjectBase pObj) {
      return false;
    }

    /// <summary>
    /// Adds to variables. If either is a string, it does string concatenation. 
    /// If either is a float, it does math and returns a float. Otherwise it returns an integer.
    /// </summary>
    /// <param name="pObj">Object to be added to 'this' and returned in pRes'.</param>
    /// <param name="pRes">Object result of addition.</param>
    public virtual bool Add(MemoryObjectBase pObj, MemoryObjectBase pRes) {
      return false;
    }

    /// <summary>
    /// Subtracts two variables. If either is a string, it does string copying. 
    /// If either is a float, it does math and returns a float. Otherwise it returns an integer.
    /// </summary>
    /// <param name="pObj">Object to subtract from 'this' and returned in pRes.</param>
    /// <param name="pRes">Object result of subtraction.</param>
    public virtual bool Subtract(MemoryObjectBase pObj, MemoryObjectBase pRes) {
      return false;
    }

    public static MemoryObjectBase CreateObject(string pValue1, string pValue2, string pValue3) {
      // Static members cannot be overridden, only hidden. Calling CreateObject on this class
      // always yields null.
      return null;
    }

    public static MemoryObjectBase CreateObject(MemoryObjectBase pObj) {
      return null;
    }
  }
}

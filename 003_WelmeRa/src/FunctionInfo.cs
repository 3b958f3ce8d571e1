using System;
using System.Collections.Generic;

namespace WelmeRa {
  /// <summary>
  /// Creates object to hold information about a function in the code file.
  /// </summary>
  public class FunctionInfo {
    string _name;
    string _uniqueName;
    SilToken _icode;
    StackFrame _frame;
    SilObject _ownerObject;
    int _startingIndex;
    int _endingIndex;
    int _parameterIndex;
    int _numberOfCalls = 0;

    Dictionary<string, SilSymbol> _symbols = new Dictionary<string, SilSymbol>();
    Dictionary<string, SilSymbol> _mathVariables = new Dictionary<string, SilSymbol>();
    Dictionary<string, SilSymbol> _parameters = new Dictionary<string, SilSymbol>();


    /// <summary>
    /// Constructor for object.
    /// </summary>
    /// <param name="icode">Token object that initiated the call. Used to get the address of the first token.</param>
    /// <param name="stackIndex">Where to start counting tokens to get to the last token, if needed.</param>
    /// <param name="ownerObject">The object that owns the function.</param>
    public FunctionInfo(SilToken icode, int stackIndex, SilObject ownerObject) {
      _icode = icode;
      _startingIndex = stackIndex;
      _ownerObject = ownerObject;
      // The new frame stays only in _frame. Pop runs right after the allocation so the owner's
      // stack does not keep it.
      _frame = _ownerObject.StackFrames.AllocateStackFrame(true);
      _ownerObject.StackFrames.Pop();
      // Functions with the same name but a different argument count get distinct keys, e.g. "add"
      // with 2 arguments gives "add_2".
      _uniqueName = string.Format("{0}_{1}", _icode.Token.sym.Name, _icode.Token.num_of_arg);
      _name = _icode.Token.sym.Name;
    }

    /// <summary>
    /// Name of the function as indicated in the code file.
    /// </summary>
    public string Name {
      get { return _name; }
    }

    /// <summary>
    /// Unique name for the function as indicated in the code file. This will normally be
    /// the same as name, but can be different because of differences in the number of
    /// parameters in the call.
    /// </summary>
    public string UniqueName {
      get { return _uniqueName; }
    }

    /// <summary>
    /// Returns a dictionary containing symbols that are defined within the function.
    /// </summary>
    public Dictionary<string, SilSymbol> Symbols {
      get { return _symbols; }
    }

    /// <summary>
    /// Returns a dictionary containing parameters that are defined within the function.
    /// </summary>
    public Dictionary<string, SilSymbol> Parameters {
      get { return _parameters; }
    }

    /// <summary>
    /// Index into the token array of the first token for the function.
    /// </summary>
    public int StartingIndex {
      get { return _startingIndex; }
    }

    /// <summary>
    /// Index into the token array of the last token for the function. 
    /// Set in the object and only updated when required.
    /// </summary>
    public int EndingIndex {
      get { return _endingIndex; }
      set { _endingIndex = value; }
    }

    /// <summary>
    /// Reading this has a side effect: it returns the current index and then advances it, so reads
    /// give 0, 1, 2 and so on.
    /// </summary>
    public int NextParameterIndex {
      get { return _parameterIndex++; }
    }

    /// <summary>
    /// Returns the token that caused this call to be saved.
    /// </summary>
    public SilToken Icode {
      get { return _icode; }
    }

    /// <summary>
    /// Returns the stack frame where symbol information is saved.
    /// </summary>
    public StackFrame FunctionFrame {
      get {  return _frame; }
    }

    /// <summary>
    /// Counts a call to the function and returns the number of calls so far.
    /// </summary>
    public int NumberOfCalls {
      // Every read counts as a call. The first read returns 1.
      get { return ++_numberOfCalls; }
    }

    /// <summary>
    /// Searches the dictionary of symbols for the one with the passed name.
    /// </summary>
    /// <param name="sym">The symbol to search for.</param>
    public SilSymbol FindSymbol(SilSymbol sym) {
      SilSymbol localSymbol = null;
      // The match is by name only, so a different SilSymbol instance with the same name is found.
      // Returns null when the name is absent.
      if (_symbols.TryGetValue(sym.Name, out localSymbol)) {
        return localSymbol;
      }
      return null;
    }

    /// <summary>
    /// Used to copy a variable that is not defined in the local symbol list from a
    /// parent list that is defined.
    /// </summary>
    public void AllocateVariable(SilSymbol symbol) {
      // Dictionary.Add throws on a duplicate name. If the frame already holds the name, _symbols
      // has been updated and the frame has not.
      _symbols.Add(symbol.Name, symbol);
      _frame.Symbols.Add(symbol.Name, symbol);

      // The prefix check is case-sensitive. Matching symbols are also tracked as math variables,
      // here and in the frame.
      if (symbol.Name.StartsWith("MTH$")) {
        symbol.MathVariable = true;
        _mathVariables.Add(symbol.Name, symbol);
        _frame.MathVariables.Add(symbol.Name, symbol);
      }
    }
  }
}

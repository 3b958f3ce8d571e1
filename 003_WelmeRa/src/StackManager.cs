/*
 * Manages a call stack of StackFrame objects held in a list whose last element is the top.
 * AllocateStackFrame numbers and pushes a new frame, Initialize fills it with the symbols of one
 * function, and ReleaseStackFrame calls Delete on the top frame before handing back the next one.
 * A frame also keeps a stack of try/catch records and a stack of saved symbol values:
 * SaveVariables pushes the current values, and each Delete pops one snapshot and writes it back,
 * after first clearing all values when CleanUpSymbols is set.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelmeRa
{
    #region StackFrame and StackFrameManager

    public class StackFrame
    {
        public StackFrame(SilObject ownerObject, int id)
        {
            _ownerObject = ownerObject;
            _id = id;
        }

        public void ShowSymbols()
        { 
        
        }

        /// <summary>
        /// Clearing runs before restoring, so a saved snapshot wins over the cleanup: a symbol
        /// holding 5 that was saved as 3 ends at 3. Each call pops at most one snapshot, so nested
        /// SaveVariables calls unwind one per Delete.
        /// </summary>
        public void Delete(bool remove = true)
        {
            if(_cleanUpSymbols == true)
            {
                // delete all the tmp symbols here
                foreach (SilSymbol sym in _symbols.Values)
                {
                    sym.ValueObject = null;
                }
            }
            if (_savedValues.Count > 0)
            {
                foreach (KeyValuePair<SilSymbol, MemoryObjectMorph> saved in _savedValues.Pop())
                    saved.Key.ValueObject = saved.Value;
            }
        }

        // a recursive call keeps its caller's values here until it returns
        public void SaveVariables()
        {
            // The snapshot is keyed by the SilSymbol objects themselves, so restoring writes back
            // into the same objects even if the name dictionary is refilled meanwhile.
            _savedValues.Push(_symbols.Values.ToDictionary(sym => sym, sym => sym.ValueObject));
        }

        /// <summary>
        /// The new record becomes current and sits above any enclosing one.
        /// </summary>
        public StackTryCatch BeginTryCatch()
        {
            _tryCatch = new StackTryCatch();
            _tryCatchList.Push(_tryCatch);
            return _tryCatch;
        }

        /// <summary>
        /// Must pair with an earlier BeginTryCatch, since Stack.Pop throws
        /// InvalidOperationException when no record is open. After the pop the enclosing record, if
        /// any, becomes current again; otherwise the current one is null.
        /// </summary>
        public StackTryCatch EndTryCatch()
        {
            // destroy the current _tryCatch
            StackTryCatch cat = _tryCatchList.Pop();
            if(cat != null)
                cat.Delete();
            if(_tryCatchList.Count > 0)
            {
                _tryCatch = _tryCatchList.Peek();
                return _tryCatch;
            }
            _tryCatch = null;
            return null;
        }

        /// <summary>
        /// Returns null for an unknown name; a null key makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public SilSymbol FindSymbol(string key)
        {
            SilSymbol sym = null;
            if (_symbols.TryGetValue(key, out sym) == false)
                return null;
            return sym;
        }

        /// <summary>
        /// Replaces the frame's contents with the symbols of info, keyed by Name and sharing the
        /// same SilSymbol objects; those flagged MathVariable are also listed separately. Two
        /// symbols with the same Name make Dictionary.Add throw ArgumentException.
        /// </summary>
        public void Initialize(FunctionInfo info)
        {
            _symbols.Clear();
            _mathVariables.Clear();

            foreach (SilSymbol sym in info.Symbols.Values)
            {
                _symbols.Add(sym.Name, sym);
                if (sym.MathVariable)
                {
                    _mathVariables.Add(sym.Name, sym);
                }
            }
        }

        /// <summary>
        /// Resets only the MathVariable subset, leaving other symbols' values and reference flags
        /// as they are.
        /// </summary>
        public void ResetMathVariables()
        {
            foreach (SilSymbol sym in _mathVariables.Values)
            {
                sym.Reference = false;
                sym.ValueObject = null;
            }
        }

        /// <summary>
        /// Resets every symbol in the frame, math variables included, since those sit in both
        /// dictionaries.
        /// </summary>
        public void ResetVariables()
        {
            foreach (SilSymbol sym in _symbols.Values)
            {
                sym.Reference = false;
                sym.ValueObject = null;
            }
        }

        public Dictionary<string, SilSymbol> Symbols
        {
            get { return _symbols; }
        }

        public Dictionary<string, SilSymbol> MathVariables
        {
            get { return _mathVariables; }
        }

        public SilObject CallerObject
        {
            get { return _callerObject; }
            set { _callerObject = value; }
        }

        public SilObject OwnerObject
        {
            get { return _ownerObject; } 
            set { _ownerObject = value; }
        }

        public bool CleanUpSymbols
        {
            get { return _cleanUpSymbols; }
            set { _cleanUpSymbols = value; }
        }

        public bool Root
        {
            get { return _root; }
            set { _root = value; }
        }

        public int ID
        {
            get { return _id; }
        }

        public StackTryCatch TryCatch
        {
            get { return _tryCatch; }
        }

        public int StartIndex
        {
            get { return _startInx; }
            set { _startInx = value; }
        }

        public int EndIndex
        {
            get { return _endInx; }
            set { _endInx = value; }
        }

        /// <summary>
        /// False by default here, but AllocateStackFrame turns it on unless told otherwise.
        /// </summary>
        private bool _cleanUpSymbols = false;
        private int _startInx = 0;
        private int _endInx = 0;
        private bool _root = false;
        private string _objectName = string.Empty;
        private int _id = -1;

        private Dictionary<string, SilSymbol> _symbols = new Dictionary<string,SilSymbol>();
        private Stack<StackTryCatch> _tryCatchList = new Stack<StackTryCatch>();
        private Stack<Dictionary<SilSymbol, MemoryObjectMorph>> _savedValues = new Stack<Dictionary<SilSymbol, MemoryObjectMorph>>();
        private Dictionary<string, SilSymbol> _mathVariables = new Dictionary<string, SilSymbol>();
        private SilObject _callerObject = null;
        private SilObject _ownerObject = null;
        private StackTryCatch _tryCatch = null;
        private int _symbolCount = 0;
    }

    public class StackManager
    {
        #region Public.Interface

        public List<StackFrame> Frames
        {
            get { return _stack; }
        }

        public bool Push(StackFrame frame)
        {
           _stack.Add(frame);
            return true;
        }

        /// <summary>
        /// Returns null instead of throwing when the stack is empty.
        /// </summary>
        public StackFrame Pop()
        {
            int inx = _stack.Count - 1;
            if (inx < 0)
                return null;
            StackFrame frame = _stack.ElementAt(inx);

            _stack.RemoveAt(inx);

            return frame;
        }

        /// <summary>
        /// -1 means the top; any other negative index returns null, and an index at or past Count
        /// makes ElementAt throw ArgumentOutOfRangeException.
        /// </summary>
        public StackFrame Peek(int inx = -1)
        {
            int index = (inx == -1 ? _stack.Count - 1 : inx);
            if (index < 0)
                return null;
            return _stack.ElementAt(index);
        }

        /// <summary>
        /// The id is incremented before use, so the first frame gets 1 and ids keep rising across
        /// releases. The frame's owner is the manager's owner at this moment; a later
        /// SetOwnerObject does not change frames already made.
        /// </summary>
        public StackFrame AllocateStackFrame(bool cleanUpSymbols = true)
        {
            _frameID++;
            StackFrame frame = new StackFrame(_ownerObject, _frameID);
            frame.CleanUpSymbols = cleanUpSymbols;

            Push(frame);
            return frame;
        }

        /// <summary>
        /// Pushes an existing frame as it is: no new id, and its CleanUpSymbols setting is kept.
        /// </summary>
        public void AttachStackFrame(StackFrame frame)
        {
            Push(frame); 
        }

        /// <summary>
        /// With remove true the top frame is popped and deleted; with false it is deleted but stays
        /// on the stack. Either way the new top is returned: for [A, B], Release() deletes B and
        /// returns A, Release(false) deletes B and returns B. An empty stack returns null.
        /// </summary>
        public StackFrame ReleaseStackFrame(bool remove = true)
        {
            StackFrame frame = (remove == true ? Pop() : Peek());
            if(frame != null)
                frame.Delete(remove);
            frame = Peek();
            return frame;
        }

        public int Count
        {
            get
            {
                return _stack.Count;
            }
        }

        public void CleanUp()
        {
        }

        public void SetOwnerObject(SilObject ownerObject)
        {
            _ownerObject = ownerObject;
        }

        #endregion Public.Interface

        /// <summary>
        /// Index 0 is the bottom of the stack and the last element is the top.
        /// </summary>
        private List<StackFrame> _stack = new List<StackFrame>();
        int _frameID = 0;
        private SilObject _ownerObject = null;
    }

    /// <summary>
    /// Three positions for one try/catch level, each -1 until a caller sets it.
    /// </summary>
    public class StackTryCatch
    {
        public int _try = -1;
        public int _catch = -1;
        public int _sp = -1;

        public StackTryCatch()
        {
        }

        public void Delete()
        {
        } 
    }
    #endregion StackFrame and StackFrameManager
}

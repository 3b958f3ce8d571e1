/*
 * A symbol that owns its own stack of frames, so the body of a called function or object keeps its
 * local symbols apart from its caller's. InitializeStackFrame opens either a fresh frame or the
 * function's own frame and records the calling object. CloseStackFrame moves back to the frame the
 * manager returns, and ReturnToCaller hands back the caller while clearing the link. DumpSymbols
 * writes every frame's symbols, plus a return value, as XML-like text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;

namespace WelmeRa
{
    public class SilObject : SilSymbol
    {
        protected StackFrame _objectFrame;              // Stack Frame for the object; everything lookup will happen in it
        protected StackManager _stackFrames = new StackManager();  // Holds the collection of frames available for an object
        protected bool _bObject = true;

        protected string _registeredKey   = string.Empty;
        protected string _sourceFileName  = string.Empty;
        protected int _lineNumber         = -1;
        protected TokenType _objectType   = TokenType.type_illegal;

        public SilObject(int id, SilSymbol sym, bool backEndActive = false) : base(id, sym, backEndActive)
        {
            _stackFrames.SetOwnerObject(this);
            _objectFrame = null;

            Random rand   = new Random();
            // The key is the name set by the base constructor, an underscore, and a random
            // non-negative int.
            _registeredKey = string.Format("{0}_{1}", _name, rand.Next());
        }

        public SilObject(int id, SYMBOL sym, bool backEndActive = false) : base(id, sym, backEndActive)
        {
            _stackFrames.SetOwnerObject(this);
            _objectFrame = null;

            Random rand    = new Random();
            _registeredKey = string.Format("{0}_{1}", _name, rand.Next());
        }

        /// <summary>
        /// Leaves _objectFrame null and _registeredKey empty; subclasses such as SilBuiltInAlert
        /// assign the key themselves.
        /// </summary>
        public SilObject(int id) : base(id, (SYMBOL)null, false)
        {
            _stackFrames.SetOwnerObject(this);
        }

        public StackManager StackFrames
        {
            get 
            {
                return _stackFrames;
            }
        }

        public StackFrame ObjectFrame
        {
            get
            {
                return _objectFrame;
            }
            set
            {
                _objectFrame = value;
            }
        }

        public string SourceFileName
        {
            get
            {
                return _sourceFileName;
            }
            set
            {
                _sourceFileName = value;
            }
        }

        public int LineNumber
        {
            get
            {
                return _lineNumber;
            }
            set
            {
                _lineNumber = value;
            }
        }

        public TokenType ObjectType
        {
            get
            {
                return _objectType;
            }
        }

        public string RegisteredKey
        {
            get
            {
                return _registeredKey;
            }
        }

        public SilObject GetCaller()
        {
            if (_objectFrame != null)
                return _objectFrame.CallerObject;
            else
                return null;
        }

        /// <summary>
        /// Without funcInfo, a new frame is allocated through the stack manager. With funcInfo, the
        /// function's own frame is reused. If that frame is already among this object's frames, the
        /// call is recursive and its variables are saved before the frame is attached again. If the
        /// function has been called before and the call is not recursive, its variables and math
        /// variables are reset, so values from the earlier call do not carry into this one.
        /// </summary>
        public void InitializeStackFrame(FunctionInfo funcInfo, SilObject callerObject = null)
        {
            if (funcInfo == null)
            {
                _objectFrame = _stackFrames.AllocateStackFrame(true);
            }
            else
            {
                bool recursive = _stackFrames.Frames.Contains(funcInfo.FunctionFrame);
                if (recursive)
                    funcInfo.FunctionFrame.SaveVariables();
                _stackFrames.AttachStackFrame(funcInfo.FunctionFrame);
                _objectFrame = funcInfo.FunctionFrame;

                if (funcInfo.NumberOfCalls > 1 && !recursive)
                {
                    _objectFrame.ResetVariables();
                    _objectFrame.ResetMathVariables();
                }
            }

            // The caller, which may be null, is recorded on whichever frame became current.
            _objectFrame.CallerObject = callerObject;
        }

        /// <summary>
        /// The frame that ReleaseStackFrame returns becomes current, so each call should pair with
        /// an earlier InitializeStackFrame.
        /// </summary>
        public void CloseStackFrame()
        {
            _objectFrame = _stackFrames.ReleaseStackFrame(true);
        }

        /// <summary>
        /// Unlike GetCaller, this clears the caller link on the current frame, so a second call on
        /// the same frame returns null.
        /// </summary>
        public SilObject ReturnToCaller()
        {
            if (_objectFrame != null)
            {
                SilObject callerObject    = _objectFrame.CallerObject;
                _objectFrame.CallerObject = null;

                return callerObject;
            }
            else
                return null;
        }

        /// <summary>
        /// Writes one frame element per frame, holding each symbol's name, numeric morph type and
        /// HTTP-converted value. A symbol without a value is written as sym_dattyp_invalid with
        /// **UNDEFINED**. The ret value is appended as a *RETURN* symbol inside every frame, not
        /// only the last one.
        /// </summary>
        public void DumpSymbols(StringBuilder bld, MemoryObjectMorph ret)
        {
            foreach (StackFrame frame in _stackFrames.Frames)
            {
                bld.AppendFormat("<frame id=\"{0}\">", frame.ID);

                foreach (SilSymbol sym in frame.Symbols.Values.ToList())
                {
                    bld.AppendFormat("<symbol name=\"{0}\" type=\"{1}\">{2}</symbol>", 
                        sym.Name,
                        sym.ValueObject == null ? (int)SymbolDataType.sym_dattyp_invalid : (int)sym.ValueObject.MorphType, 
                        sym.ValueObject == null ? "**UNDEFINED**" : sym.ValueObject.ConvertToHTTP());
                }

                if (ret == null)
                {
                    bld.AppendFormat("<symbol name=\"*RETURN*\" type=\"0\">**UNDEFINED**</symbol>");
                }
                else
                {
                    bld.AppendFormat("<symbol name=\"*RETURN*\" type=\"{0}\">{1}</symbol>", (int)ret.MorphType, ret.GetString(true));
                }

                bld.Append("</frame>");
            }
        }
    }
}

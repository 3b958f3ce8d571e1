/*
 * Runs the interpreter's intermediate code one token at a time: _caseObj routes the current token
 * in _icode to a handler, and the handler resolves operand symbols, updates their
 * MemoryObjectMorph values, calls built-in helpers or moves execution with _jumpToNextIcode. Calls
 * share one call stack in a fixed order. Argument tokens are pushed first, then _objCall or
 * _objNew pushes a five-entry frame and jumps, _objFunction and _objParameter read that frame, and
 * _objReturn pops all of it and jumps back. Try blocks, rule clauses and for-in loops keep their
 * state on the running object's frame, on runtime flags or on the enumerated object. Most errors
 * follow one pattern: SetError, an execution-stopped notification, then CloseEverything.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using GenericUtilities;
using DbServices;


namespace WelmeRa
{
    /// <summary>
    /// Step handlers for the icode interpreter, built on SilRuntimeBase. Fields such as _icode,
    /// _execIP, _callSP, _runningObject and the cached built-in helpers come from the base class
    /// and are shared by every handler here. Each handler signals failure by returning false.
    /// </summary>
    public class SilRuntime : SilRuntimeBase
    {
        /// <summary>
        /// Token value that marks an increment. Every handler below applies any other non-zero
        /// incrDecr value as a decrement of 1.
        /// </summary>
        private const int IncrementOperator = (int)TokenType.type_incr;
        /// <summary>
        /// Operator code that makes _objIfNull test for a missing or undefined value. With any
        /// other operator code, _objIfNull tests for a present, defined value instead.
        /// </summary>
        private const int UndefinedCheckOperator = (int)SymbolDataValue.val_eq;
        /// <summary>
        /// Token flag that makes _objIf and _objIfNull negate their condition before they store it
        /// and choose the jump.
        /// </summary>
        private const long InvertResultFlag = (long)SymbolFlags.sym_dattyp_not;
        /// <summary>
        /// Symbol flag that sends _objCall through the dotted object.method lookup, which also
        /// covers objects registered in _externalObjects.
        /// </summary>
        private const long RefStatExtern = (long)SymbolFlags.sym_dattyp_xref;
        /// <summary>
        /// Symbol flag that makes _objCall look the function up in _functions by its name and
        /// argument count.
        /// </summary>
        private const long RefStatPredefinedLocal = (long)SymbolFlags.sym_dattyp_func;
        /// <summary>
        /// Symbol flag tested by _objDelete. A symbol that carries it keeps its value when it is
        /// deleted.
        /// </summary>
        private const long RefStatConst = 8388608L;
        /// <summary>
        /// Symbol flag that makes _objTypeof report "object" without looking at the symbol's value.
        /// </summary>
        private const long RefStatNull = (long)SymbolFlags.sym_dattyp_null;

        public SilRuntime()
        {
        }

        /// <summary>
        /// Routes the current token to its handler by token type and returns that handler's result.
        /// Structural markers (switch start and end, no-op, finally) need no work and return true.
        /// All eleven object-construction types share _objNewObject, which receives the type so it
        /// can pick the built-in class.
        /// </summary>
        protected override bool _caseObj()
        { 
            string strErrorMessage;

            switch(_icode.Token.type)
            {
                case TokenType.type_alert:
                    return _objAlert();


                case TokenType.type_argument:
                    return _objArgument();


                case TokenType.type_assign:
                    return _objAssign();


                case TokenType.type_break:
                    return _objBreak();


                case TokenType.type_built_in:
                    return _objBuiltInFunction();


                case TokenType.type_call:
                    return _objCall();


                case TokenType.type_case:
                    return _objCase();


                case TokenType.type_catch:
                    return _objCatch();


                case TokenType.type_clear:
                    return _objClear();


                case TokenType.type_close_try:
                    return _objCloseTry();


                case TokenType.type_continue:
                    return _objContinue();


                case TokenType.type_decr:
                    return _objDecr();


                case TokenType.type_default:
                    return _objDefault();


                case TokenType.type_delete:
                    return _objDelete();


                case TokenType.type_end:
                    return _objEnd();


                case TokenType.type_for_in:
                    return _objForIn();


                case TokenType.type_function:
                    return _objFunction();


                case TokenType.type_goto:
                    return _objGoto();


                case TokenType.type_if:
                    return _objIf();


                case TokenType.type_if_null:
                    return _objIfNull();


                case TokenType.type_incr:
                    return _objIncr();


                case TokenType.type_jump:
                    return _objJump();


                case TokenType.type_module:
                    return _objModule();


                case TokenType.type_math:
                    return _objMath();


                case TokenType.type_new:
                    return _objNew();


                case TokenType.type_negate:
                    return _objNegate();


                case TokenType.type_parameter:
                    return _objParameter();


                case TokenType.type_return:
                    return _objReturn();


                case TokenType.type_switch:
                    return _objSwitch();


                case TokenType.type_switch_start:
                    return true;


                case TokenType.type_switch_end:
                    return true;


                case TokenType.type_sub_index:
                    return _objSubIndex();


                case TokenType.type_then:
                    return _objThen();


                case TokenType.type_throw:
                    return _objThrow();


                case TokenType.type_try:
                    return _objTry();


                case TokenType.type_when:
                    return _objWhen();


                case TokenType.type_rule:
                    return _objRule();


                case TokenType.type_no_op:
                case TokenType.type_finally:
                    return true;


                case TokenType.type_object_property:
                    return _objObjectProperty();


                case TokenType.type_typeof:
                    return _objTypeof();


                case TokenType.type_array_object:
                case TokenType.type_boolean_object:
                case TokenType.type_string_object:
                case TokenType.type_date_object:
                case TokenType.type_xml_document_object:
                case TokenType.type_database_object:
                case TokenType.type_user_object:
                case TokenType.type_regexp_object:
                case TokenType.type_json_object:
                case TokenType.type_error_object:
                case TokenType.type_number_object:
                    return _objNewObject(_icode.Token.type);


                // Any token type not routed above ends the run. The message is shown only when
                // debugging, but the execution-stopped notification and CloseEverything always
                // happen, and false is returned.
                default:
                    strErrorMessage = string.Format("Wrong icode ({0} at line {1}) -- aborting",
                                                    _icode.Token.type, _icode.Token.line_n);
                    if(_debugging)
                        ShowMessage(string.Format("\r\n{0}\r\n",strErrorMessage), true);
                    _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                      strErrorMessage, null, false);
                    CloseEverything(true);
                    return false;
            }
        }

        /// <summary>
        /// Runs an alert through a new SilBuiltInAlert created on each call. Only the argument
        /// count is passed, with no result symbol, so an alert never yields a value.
        /// _cleanUpCallStack then runs, and a failure there is the only case that returns false.
        /// </summary>
        protected bool _objAlert()
        {
            SilBuiltInAlert    prompt = new SilBuiltInAlert(SymbolCount, this);

            prompt.Execute(BuiltInFunctionType.funcTypeInvalid, _icode.Token.num_of_arg, null, null);
            // clean up call stack if executing last argument token
            if(!_cleanUpCallStack())
                return false;

            return true;
        }

        /// <summary>
        /// Handles one argument of a pending call. It resolves the argument symbol, applies a
        /// prefix ++ or -- right away and pushes this argument token onto the call stack.
        /// _objParameter later reads these entries below the frame that _objCall or _objNew pushes
        /// on top, and _objReturn pops them. A postfix operator on an argument is not applied here.
        /// </summary>
        protected bool _objArgument()
        {
            string         strErrorMessage;

            // A null argument symbol is reported as a function error and stops the run.
            if(_icode.Token.sym == null)
            {
                strErrorMessage = string.Format("LINE {0}: function argument is null\r\n",_icode.Token.line_n);
                SetError(ErrorCodes.errcode_function, strErrorMessage, false, true);
                _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                  strErrorMessage, null, false);
                CloseEverything(true);
            }

            // A null from _checkSymbol ends the handler with true, and nothing is pushed.
            SilSymbol sym = _checkSymbol(ref _icode.Token.sym, 4);
            if(sym == null)
                return true;

             // if incrDecr operator was detected, evaluate it now
            if(_icode.Token.incrDecr != 0 && _icode.Token.prefix != 0)
            {
                // Example: for f(++i) with i = 3, i becomes 4 before the token is pushed, so the
                // argument's value is already 4 when it is bound.
                if(!sym.ValueObject.IncrDecr(_icode.Token.incrDecr == IncrementOperator ? 1 : -1))
                    return false;
            }

            // The whole icode is pushed, not a value. _objParameter reads
            // FormalArg.Token.sym.ValueObject when the parameter is bound, so the value is taken
            // at that moment.
            _pushToCallStack(_icode);

            return true;
        }

        protected bool _objAssign()
        {
            // The target op1 is checked with an extra false argument and the source op2 without
            // it. If either resolves to null, the assignment is skipped and true is returned.
            // Otherwise PerformAssignment decides the result.
            SilSymbol var1 = _checkSymbol(ref _icode.Token.op1, 1, false);
            if(var1 == null)
                return true;

            SilSymbol var2 = _checkSymbol(ref _icode.Token.op2, 2);
            if(var2 == null)
                return true;

            return PerformAssignment(var1, var2);
        }

        protected bool _objBreak()
        {
            // break reuses _objJump, so only the token's jump_TF_label decides where execution
            // goes.
            return _objJump();
        }

        /// <summary>
        /// Runs a built-in function call in two passes. The first switch turns generic names such
        /// as length, indexOf, slice, concat, search, count or name into a type-specific function
        /// by looking at the object in op1. It keeps that symbol in objValue so the second pass
        /// need not resolve it again. The second switch hands the call to the matching helper, most
        /// of them created once and cached in fields. Finally _cleanUpCallStack runs, and its
        /// failure is the only case that returns false.
        /// </summary>
        protected bool _objBuiltInFunction()
        {
            bool bRetVal = true;
            string strErrorMessage;
            SilSymbol objValue = null;
            // eType starts as the token's function and may be replaced in the first switch. The
            // second switch dispatches on the replaced value.
            BuiltInFunctionType eType = _icode.Token.funcType;

            switch(eType)
            {
                // Example: with op1 holding the string "abc", eType becomes stringLength; with an
                // array object it becomes arrayLength. Any other value leaves functionLength,
                // which the second switch does not list, so it ends in the not-recognized error.
                case BuiltInFunctionType.functionLength:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_str)
                    {
                        eType = BuiltInFunctionType.stringLength;
                    }
                    else if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        // An object morph is cast to SilBuiltInBase only to read its ObjectType.
                        // In this case only an array object changes eType.
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_array_object)
                        {
                            eType = BuiltInFunctionType.arrayLength;
                        }
                    }
                    break;


                case BuiltInFunctionType.functionIndexOf:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_str)
                    {
                        eType = BuiltInFunctionType.stringIndexOf;
                    }
                    else if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_array_object)
                        {
                            eType = BuiltInFunctionType.arrayIndexOf;
                        }
                    }
                    break;


                case BuiltInFunctionType.functionLastIndexOf:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_str)
                    {
                        eType = BuiltInFunctionType.stringLastIndexOf;
                    }
                    else if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_array_object)
                        {
                            eType = BuiltInFunctionType.arrayLastIndexOf;
                        }
                    }
                    break;


                case BuiltInFunctionType.functionSlice:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_str)
                    {
                        eType = BuiltInFunctionType.stringSlice;
                    }
                    else if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_array_object)
                        {
                            eType = BuiltInFunctionType.arraySlice;
                        }
                    }
                    break;


                case BuiltInFunctionType.functionConcat:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_str)
                    {
                        eType = BuiltInFunctionType.stringConcat;
                    }
                    else if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_array_object)
                        {
                            eType = BuiltInFunctionType.arrayConcat;
                        }
                    }
                    break;


                // name, roles and rights are specialized only for a user object. objValue stays
                // set so the user case in the second switch can run on that object.
                case BuiltInFunctionType.functionName:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_user_object)
                        {
                            eType = BuiltInFunctionType.userName;
                        }
                    }
                    break;


                case BuiltInFunctionType.functionRoles:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_user_object)
                        {
                            eType = BuiltInFunctionType.userRoles;
                        }
                    }
                    break;


                case BuiltInFunctionType.functionRights:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_user_object)
                        {
                            eType = BuiltInFunctionType.userRights;
                        }
                    }
                    break;


                // count without an object (op1 null) counts local storage. With op1 it becomes a
                // string length, an array length or a storage count, depending on the value's
                // type.
                case BuiltInFunctionType.functionCount:
                    if(_icode.Token.op1 != null)
                    {
                        objValue = _checkSymbol(ref _icode.Token.op1, 4, false);
                        if(objValue == null)
                            return true;

                        if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_str)
                        {
                            eType = BuiltInFunctionType.stringLength;
                        }
                        else if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                        {
                            SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                            if(objRef.ObjectType == TokenType.type_array_object)
                            {
                                eType = BuiltInFunctionType.arrayLength;
                            }
                            else if(objRef.ObjectType == TokenType.type_localStorage)
                            {
                                eType = BuiltInFunctionType.storageCount;
                            }
                        }
                    }
                    else
                    {
                        eType = BuiltInFunctionType.storageCount;
                    }
                    break;


                // items follows the same pattern as count, but only a local storage object is
                // recognized.
                case BuiltInFunctionType.functionItems:
                    if(_icode.Token.op1 != null)
                    {
                        objValue = _checkSymbol(ref _icode.Token.op1, 4, false);
                        if(objValue == null)
                            return true;

                        if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                        {
                            SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                            if(objRef.ObjectType == TokenType.type_localStorage)
                            {
                                eType = BuiltInFunctionType.storageItems;
                            }
                        }
                    }
                    else
                    {
                        eType = BuiltInFunctionType.storageItems;
                    }
                    break;


                // search has three targets: a string, a regular expression object or a JSON
                // object. replace and match below know only strings and regular expression
                // objects.
                case BuiltInFunctionType.functionSearch:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_str)
                    {
                        eType = BuiltInFunctionType.stringSearch;
                    }
                    else if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_regexp_object)
                        {
                            eType = BuiltInFunctionType.regexpSearch;
                        }
                        else if(objRef.ObjectType == TokenType.type_json_object)
                        {
                            eType = BuiltInFunctionType.jsonSearch;
                        }
                    }
                    break;


                case BuiltInFunctionType.functionReplace:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_str)
                    {
                        eType = BuiltInFunctionType.stringReplace;
                    }
                    else if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_regexp_object)
                        {
                            eType = BuiltInFunctionType.regexpReplace;
                        }
                    }
                    break;


                case BuiltInFunctionType.functionMatch:
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_str)
                    {
                        eType = BuiltInFunctionType.stringMatch;
                    }
                    else if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        if(objRef.ObjectType == TokenType.type_regexp_object)
                        {
                            eType = BuiltInFunctionType.regexpMatch;
                        }
                    }
                    break;
            }

            // Second pass, where eType names one concrete operation. Most cases skip the work when
            // the token has no result symbol (res is null), so a call whose value is unused does
            // nothing. The exceptions are array methods, console output, and local storage set and
            // remove.
            switch(eType)
            {
                case BuiltInFunctionType.typeofFunction:
                case BuiltInFunctionType.NaNValue:
                case BuiltInFunctionType.undefinedValue:
                    // The misc helper is created on first use and reused by every later typeof,
                    // NaN and undefined call.
                    if(_builtInMiscObject == null)
                        _builtInMiscObject = new SilBuiltInMiscObject(SymbolCount, this);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    _builtInMiscObject.Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;


                case BuiltInFunctionType.consoleLog:
                case BuiltInFunctionType.consoleDebug:
                case BuiltInFunctionType.consoleError:
                case BuiltInFunctionType.consoleWarn:
                case BuiltInFunctionType.consoleInfo:
                    // Console output is written from the argument count alone and needs no result
                    // symbol, so it runs even when res is null.
                    if(_builtInConsole == null)
                        _builtInConsole = new SilBuiltInConsole(SymbolCount, this, 1);
                    _builtInConsole.WriteText(_icode.Token.num_of_arg);
                    break;


                case BuiltInFunctionType.stringLength:
                case BuiltInFunctionType.stringSubstring:
                case BuiltInFunctionType.stringSubstr:
                case BuiltInFunctionType.stringIndexOf:
                case BuiltInFunctionType.stringLastIndexOf:
                case BuiltInFunctionType.stringUpperCase:
                case BuiltInFunctionType.stringLowerCase:
                case BuiltInFunctionType.stringCharAt:
                case BuiltInFunctionType.stringCharCodeAt:
                case BuiltInFunctionType.stringIncludes:
                case BuiltInFunctionType.stringLocaleCompare:
                case BuiltInFunctionType.stringMatch:
                case BuiltInFunctionType.stringReplace:
                case BuiltInFunctionType.stringConcat:
                case BuiltInFunctionType.stringSearch:
                case BuiltInFunctionType.stringTrim:
                case BuiltInFunctionType.stringStartsWith:
                case BuiltInFunctionType.stringEndsWith:
                case BuiltInFunctionType.stringSlice:
                case BuiltInFunctionType.stringSplit:
                    // objValue is already set when the first pass mapped a generic name to this
                    // string function. For string functions named directly, the string is resolved
                    // from op1 here.
                    if(objValue == null)
                    {
                        objValue = _checkSymbol(ref _icode.Token.op1, 4);
                        if(objValue == null)
                            return true;
                    }
                    // A value that is an object is handled by its own built-in through Execute.
                    // Any other value goes to the shared SilBuiltInStringObject, which receives
                    // the value as its last argument.
                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        if (_icode.Token.res == null)
                            break;
                        SilSymbol sym = _checkSymbol(ref _icode.Token.res, 3, false);
                        if(sym == null)
                            return true;
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        objRef.Execute(eType, _icode.Token.num_of_arg, sym, objValue);
                    }
                    else
                    {
                        if(_builtInStringObject == null)
                            _builtInStringObject = new SilBuiltInStringObject(SymbolCount, this);
                        if (_icode.Token.res == null)
                            break;
                        SilSymbol sym = _checkSymbol(ref _icode.Token.res, 3, false);
                        if(sym == null)
                            return true;
                        _builtInStringObject.Execute(eType, _icode.Token.num_of_arg, sym, objValue);
                    }
                    break;


                // fromCharCode needs no string operand, so only the result symbol is passed to the
                // shared string helper.
                case BuiltInFunctionType.stringFromCharCode:
                    if(_builtInStringObject == null)
                        _builtInStringObject = new SilBuiltInStringObject(SymbolCount, this);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    _builtInStringObject.Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;


                case BuiltInFunctionType.arrayConcat:
                case BuiltInFunctionType.arrayIndexOf:
                case BuiltInFunctionType.arrayJoin:
                case BuiltInFunctionType.arrayLastIndexOf:
                case BuiltInFunctionType.arrayLength:
                case BuiltInFunctionType.arraySlice:
                case BuiltInFunctionType.arraySplice:
                case BuiltInFunctionType.arrayPop:
                case BuiltInFunctionType.arrayPush:
                case BuiltInFunctionType.arrayReverse:
                case BuiltInFunctionType.arrayShift:
                case BuiltInFunctionType.arraySort:
                case BuiltInFunctionType.arrayToString:
                case BuiltInFunctionType.arrayUnshift:
                case BuiltInFunctionType.arrayValueOf:
                    // The array must be an object value. Any other value stops the run with the
                    // array-missing error.
                    if(objValue == null)
                    {
                        objValue = _checkSymbol(ref _icode.Token.op1, 4);
                        if(objValue == null)
                            return true;
                    }
                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        // push, pop and the others change the array even when their result is not used
                        SilSymbol sym = _icode.Token.res == null ? null : _checkSymbol(ref _icode.Token.res, 3, false);
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        objRef.Execute(eType, _icode.Token.num_of_arg, sym, objValue);
                    }
                    else
                    {
                        strErrorMessage = string.Format("LINE {0}: array object is missing\r\n",_icode.Token.line_n);
                        SetError(ErrorCodes.errcode_function, strErrorMessage, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          strErrorMessage, null, false);
                        CloseEverything(true);
                    }
                    break;


                // parseInt and parseFloat share one cached converter that receives only the
                // argument count and the result symbol.
                case BuiltInFunctionType.parseInt:
                case BuiltInFunctionType.parseFloat:
                    if(_builtInConverter == null)
                        _builtInConverter = new SilBuiltInConverter(SymbolCount, this);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    _builtInConverter.Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;


                // Unlike the cached helpers, a new SilBuiltInPrompt is created on every prompt
                // call, even when no result symbol will be filled.
                case BuiltInFunctionType.promptFunction:
                    SilBuiltInPrompt prompt = new SilBuiltInPrompt(SymbolCount, this);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    prompt.Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;


                // All math functions and constants such as mathPI take the same path through one
                // cached helper that writes into the result symbol.
                case BuiltInFunctionType.mathAbs:
                case BuiltInFunctionType.mathAcos:
                case BuiltInFunctionType.mathAsin:
                case BuiltInFunctionType.mathAtan:
                case BuiltInFunctionType.mathAtan2:
                case BuiltInFunctionType.mathCeil:
                case BuiltInFunctionType.mathCos:
                case BuiltInFunctionType.mathExp:
                case BuiltInFunctionType.mathFloor:
                case BuiltInFunctionType.mathLog:
                case BuiltInFunctionType.mathMax:
                case BuiltInFunctionType.mathMin:
                case BuiltInFunctionType.mathPow:
                case BuiltInFunctionType.mathRandom:
                case BuiltInFunctionType.mathSin:
                case BuiltInFunctionType.mathSqrt:
                case BuiltInFunctionType.mathTan:
                case BuiltInFunctionType.mathE:
                case BuiltInFunctionType.mathLN2:
                case BuiltInFunctionType.mathLN10:
                case BuiltInFunctionType.mathLOG2E:
                case BuiltInFunctionType.mathLOG10E:
                case BuiltInFunctionType.mathPI:
                case BuiltInFunctionType.mathSQRT1_2:
                case BuiltInFunctionType.mathSQRT2:
                    if(_builtInMathObject == null)
                        _builtInMathObject = new SilBuiltInMathObject(SymbolCount, this);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    _builtInMathObject.Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;


                // XML calls resolve both op1 (the document, node or node list) and res before
                // checking them. A missing value object on op1 stops the run.
                case BuiltInFunctionType.xmlLoadFromFile:
                case BuiltInFunctionType.xmlLoadFromText:
                case BuiltInFunctionType.selectSingleNode:
                case BuiltInFunctionType.selectNodes:
                case BuiltInFunctionType.getText:
                case BuiltInFunctionType.parseFromString:
                case BuiltInFunctionType.getElementsByTagName:
                    objValue = _checkSymbol(ref _icode.Token.op1, 3, false);
                    SilSymbol objRes = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue.ValueObject == null)
                    {
                        strErrorMessage = string.Format("LINE {0}: reference to XML object is missing\r\n",_icode.Token.line_n);
                        SetError(ErrorCodes.errcode_invalid_object_ref, strErrorMessage, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          strErrorMessage, null, false);
                        CloseEverything(true);
                    }
                    // Only object, XML node and XML node list values are accepted. A user object
                    // or any other type stops the run with the incorrect-type error.
                    switch(objValue.ValueObject.MorphType)
                    {
                        case SymbolDataType.sym_dattyp_object:
                        case SymbolDataType.sym_dattyp_xmlnode:
                        case SymbolDataType.sym_dattyp_xmlnodelist:
                            // a node or a node list is served by a document object of its own
                            SilBuiltInXmlDocumentObject    xmlObject = 
                                   objValue.ValueObject.GetObject() as SilBuiltInXmlDocumentObject ?? new SilBuiltInXmlDocumentObject(SymbolCount, this);
                            // The helper's Execute result is the success signal. On failure, the
                            // helper's own error text goes into the stop message.
                            if(!xmlObject.Execute(eType, _icode.Token.num_of_arg, objRes, objValue))
                            {
                                strErrorMessage = string.Format("LINE {0}: XML parser failed [{1}]\r\n", 
                                                                _icode.Token.line_n, xmlObject.GetErrorMessage());
                                SetError(ErrorCodes.errcode_db_operation_failed, strErrorMessage, false, true);
                                _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                                  strErrorMessage, null, false);
                                CloseEverything(true);
                            }
                            break;

                        case SymbolDataType.sym_dattyp_userObject:
                        default:
                            strErrorMessage = string.Format("LINE {0}: incorrect data type is used when refering XML object\r\n",_icode.Token.line_n);
                            SetError(ErrorCodes.errcode_invalid_object_ref, strErrorMessage, false, true);
                            _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                              strErrorMessage, null, false);
                            CloseEverything(true);
                            break;
                    }
                    break;


                // Database calls require op1 to hold exactly a SilBuiltInDatabaseObject. The
                // GetType comparison rejects every other built-in, derived types included.
                case BuiltInFunctionType.databaseQuery:
                case BuiltInFunctionType.databaseNonQuery:
                    objValue = _checkSymbol(ref _icode.Token.op1, 3, false);
                    objRes = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue.ValueObject == null)
                    {
                        strErrorMessage = string.Format("LINE {0}: reference to Database object is missing\r\n",_icode.Token.line_n);
                        SetError(ErrorCodes.errcode_invalid_object_ref, strErrorMessage, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          strErrorMessage, null, false);
                        CloseEverything(true);
                    }
                    bool    bObject = (objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object);
                    if(bObject)
                        bObject = (((SilBuiltInBase)objValue.ValueObject.GetObject()).GetType() == typeof(SilBuiltInDatabaseObject));
                    if(!bObject)
                    {
                        strErrorMessage = string.Format("LINE {0}: variable [{1}] is not Database object\r\n",_icode.Token.line_n, objValue.Symbol.sym_name);
                        SetError(ErrorCodes.errcode_invalid_object_ref, strErrorMessage, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          strErrorMessage, null, false);
                        CloseEverything(true);
                    }
                    SilBuiltInDatabaseObject dbObject = 
                           (SilBuiltInDatabaseObject)objValue.ValueObject.GetObject();
                    // A failed query or non-query stops the run, and the database object's
                    // ErrorMessage is placed inside the reported text.
                    if(!dbObject.Execute(eType, _icode.Token.num_of_arg, objRes, objValue))
                    {
                        strErrorMessage = string.Format("LINE {0}: database operation failed [{1}]\r\n", 
                                                        _icode.Token.line_n, dbObject.ErrorMessage());
                        SetError(ErrorCodes.errcode_db_operation_failed, strErrorMessage, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          strErrorMessage, null, false);
                        CloseEverything(true);
                    }
                    break;


                // isNaN, Number.isNaN and Number() share one cached number helper that writes into
                // the result symbol.
                case BuiltInFunctionType.isNaNFunction:
                case BuiltInFunctionType.numericIsNaN:
                case BuiltInFunctionType.numberFunction:
                    if (_builtInNumberObject == null)
                        _builtInNumberObject = new SilBuiltInNumberObject(SymbolCount, this);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    _builtInNumberObject.Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;


                case BuiltInFunctionType.dateGetDate:
                case BuiltInFunctionType.dateGetDay:
                case BuiltInFunctionType.dateGetFullYear:
                case BuiltInFunctionType.dateGetHours:
                case BuiltInFunctionType.dateGetMilliseconds:
                case BuiltInFunctionType.dateGetMinutes:
                case BuiltInFunctionType.dateGetMonth:
                case BuiltInFunctionType.dateGetSeconds:
                case BuiltInFunctionType.dateGetTime:
                case BuiltInFunctionType.dateGetTimezoneOffset:
                case BuiltInFunctionType.dateGetUTCDate:
                case BuiltInFunctionType.dateGetUTCDay:
                case BuiltInFunctionType.dateGetUTCFullYear:
                case BuiltInFunctionType.dateGetUTCHours:
                case BuiltInFunctionType.dateGetUTCMilliseconds:
                case BuiltInFunctionType.dateGetUTCMinutes:
                case BuiltInFunctionType.dateGetUTCMonth:
                case BuiltInFunctionType.dateGetUTCSeconds:
                case BuiltInFunctionType.dateGetYear:
                case BuiltInFunctionType.dateSetDate:
                case BuiltInFunctionType.dateSetFullYear:
                case BuiltInFunctionType.dateSetHours:
                case BuiltInFunctionType.dateSetMilliseconds:
                case BuiltInFunctionType.dateSetMinutes:
                case BuiltInFunctionType.dateSetMonth:
                case BuiltInFunctionType.dateSetSeconds:
                case BuiltInFunctionType.dateSetTime:
                case BuiltInFunctionType.dateSetUTCDate:
                case BuiltInFunctionType.dateSetUTCFullYear:
                case BuiltInFunctionType.dateSetUTCHours:
                case BuiltInFunctionType.dateSetUTCMilliseconds:
                case BuiltInFunctionType.dateSetUTCMinutes:
                case BuiltInFunctionType.dateSetUTCMonth:
                case BuiltInFunctionType.dateSetUTCSeconds:
                case BuiltInFunctionType.dateSetYear:
                case BuiltInFunctionType.dateToDateString:
                case BuiltInFunctionType.dateToGMTString:
                case BuiltInFunctionType.dateToISOString:
                case BuiltInFunctionType.dateToJSON:
                case BuiltInFunctionType.dateToLocaleDateString:
                case BuiltInFunctionType.dateToLocaleTimeString:
                case BuiltInFunctionType.dateToLocaleString:
                case BuiltInFunctionType.dateToString:
                case BuiltInFunctionType.dateToTimeString:
                case BuiltInFunctionType.dateToUTCString:
                case BuiltInFunctionType.dateValueOf:
                case BuiltInFunctionType.booleanValueOf:
                    // Date instance methods and Boolean valueOf always resolve op1 here, because
                    // the first pass never maps a generic name to them. A value that is not an
                    // object stops the run with the date-missing error.
                    objValue = _checkSymbol(ref _icode.Token.op1, 4);
                    if(objValue == null)
                        return true;

                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        if (_icode.Token.res == null)
                            break;
                        SilSymbol sym = _checkSymbol(ref _icode.Token.res, 3, false);
                        if(sym == null)
                            return true;
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        objRef.Execute(eType, _icode.Token.num_of_arg, sym, objValue);
                    }
                    else
                    {
                        strErrorMessage = string.Format("LINE {0}: date object is missing\r\n",_icode.Token.line_n);
                        SetError(ErrorCodes.errcode_function, strErrorMessage, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          strErrorMessage, null, false);
                        CloseEverything(true);
                    }
                    break;


                // Date.parse and Date.UTC need no date instance and use the cached date helper.
                case BuiltInFunctionType.dateParse:
                case BuiltInFunctionType.dateUTC:
                    if (_builtInDateObject == null)
                        _builtInDateObject = new SilBuiltInDateObject(SymbolCount, this);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    _builtInDateObject.Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;


                // Example: for u.name where u holds a user object, the first pass set objValue to
                // u, so Execute runs on that object. When objValue is null or is not a user
                // object, the cached _builtInUserObject runs instead.
                case BuiltInFunctionType.userName:
                case BuiltInFunctionType.userRoles:
                case BuiltInFunctionType.userRights:
                    // the user object the function is called on, else the current user
                    SilBuiltInUserObject userObject = objValue == null ? null : objValue.ValueObject.GetObject() as SilBuiltInUserObject;
                    if(_builtInUserObject == null)
                        _builtInUserObject = new SilBuiltInUserObject(SymbolCount, this);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    (userObject ?? _builtInUserObject).Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;


                // Setting or removing an item produces no value, so no result symbol is resolved
                // and null is passed in its place.
                case BuiltInFunctionType.storageSetItem:
                case BuiltInFunctionType.storageRemoveItem:
                    if (_builtInLocalStorageObject == null)
                        _builtInLocalStorageObject = new SilBuiltInLocalStorageObject(SymbolCount, this);
                    _builtInLocalStorageObject.Execute(eType, _icode.Token.num_of_arg, null, null);
                    break;

                // Getting an item, counting and listing items write into the result symbol, and
                // are skipped when there is none.
                case BuiltInFunctionType.storageGetItem:
                case BuiltInFunctionType.storageCount:
                case BuiltInFunctionType.storageItems:
                    if (_builtInLocalStorageObject == null)
                        _builtInLocalStorageObject = new SilBuiltInLocalStorageObject(SymbolCount, this);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    _builtInLocalStorageObject.Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;

                case BuiltInFunctionType.regexpSearch:
                case BuiltInFunctionType.jsonSearch:
                case BuiltInFunctionType.regexpTest:
                case BuiltInFunctionType.regexpSource:
                case BuiltInFunctionType.regexpReplace:
                case BuiltInFunctionType.regexpMatch:
                case BuiltInFunctionType.regexpFlags:
                case BuiltInFunctionType.regexpExec:
                    // Regular expression calls and JSON search run on the object in op1, which the
                    // first pass may already have resolved. A value that is not an object stops
                    // the run with the message built below.
                    if(objValue == null)
                    {
                        objValue = _checkSymbol(ref _icode.Token.op1, 4);
                        if(objValue == null)
                            return true;
                    }
                    if(objValue.ValueObject.MorphType == SymbolDataType.sym_dattyp_object)
                    {
                        if (_icode.Token.res == null)
                            break;
                        SilSymbol sym = _checkSymbol(ref _icode.Token.res, 3, false);
                        if(sym == null)
                            return true;
                        SilBuiltInBase objRef = (SilBuiltInBase)objValue.ValueObject.GetObject();
                        objRef.Execute(eType, _icode.Token.num_of_arg, sym, objValue);
                    }
                    else
                    {
                        strErrorMessage = string.Format("LINE {0}: array object is missing\r\n",_icode.Token.line_n);
                        SetError(ErrorCodes.errcode_function, strErrorMessage, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          strErrorMessage, null, false);
                        CloseEverything(true);
                    }
                    break;

                // JSON.parse and JSON.stringify share one SilBuiltInObject created with false as
                // its third argument, the same value _objNewObject passes when back_ref is zero.
                case BuiltInFunctionType.jsonParse:
                case BuiltInFunctionType.jsonStringify:
                    if(_builtInJsonObject == null)
                        _builtInJsonObject = new SilBuiltInObject(SymbolCount, this, false);
                    if (_icode.Token.res == null)
                        break;
                    objValue = _checkSymbol(ref _icode.Token.res, 3, false);
                    if(objValue == null)
                        return true;
                    _builtInJsonObject.Execute(eType, _icode.Token.num_of_arg, objValue, null);
                    break;

                // do nothing on the server
                case BuiltInFunctionType.consoleProfile:
                    break;
                // do nothing on the server
                case BuiltInFunctionType.consoleProfileEnd:
                    break;


                // Any function type not handled above stops the run. This includes a generic name
                // that the first pass could not specialize.
                default:
                    strErrorMessage = string.Format("LINE {0}: built-in function [{1}] is not recognized\r\n",
                                                    _icode.Token.line_n, eType.ToString());
                    SetError(ErrorCodes.errcode_function, strErrorMessage, false, true);
                    _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                      strErrorMessage, null, false);
                    CloseEverything(true);
                    break;
            }

            // clean up call stack if executing last argument token
            if(!_cleanUpCallStack())
                return false;

            return bRetVal;
        }

        protected bool _objClear()
        {
            // get variable to modify
            SilSymbol varSource = _checkSymbol(ref _icode.Token.sym, 4);
            // Rewinds the enumeration position of a JSON or array object with ResetIndex, the
            // counterpart of the NextIndex calls in _objForIn. Values of other types are left
            // alone, and the handler always returns true.
            switch(varSource.ValueObject.MorphType)
            {
                case SymbolDataType.sym_dattyp_object:
                    SilBuiltInBase objRef = (SilBuiltInBase)varSource.ValueObject.GetObject();
                    switch(objRef.ObjectType)
                    {
                        case TokenType.type_json_object:
                            SilBuiltInObject    objEnum = (SilBuiltInObject)objRef;
                            objEnum.ResetIndex();
                            break;

                        case TokenType.type_array_object:
                            SilBuiltInArrayObject    arrEnum = (SilBuiltInArrayObject)objRef;
                            arrEnum.ResetIndex();
                            break;

                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }

            if(_debugging)
                ShowMessage(string.Format("\t______ CLEAR {0}",varSource.Name), true);

            return true;
        }

        /// <summary>
        /// Starts a call to a script function. It first settles which function symbol to run: a
        /// method of an object for dotted extern names, or an overload keyed by argument count for
        /// predefined locals. Then it pushes a five-entry frame and jumps to the function's entry
        /// icode. Calls on objects found in _externalObjects are not run here; they return true
        /// after the checks.
        /// </summary>
        protected bool _objCall()
        {
            bool bCallToExtern = false;
            string strErrorMessage;
            SilObject objCalling = null;
            SilSymbol varFunction = _icode.Token.sym;

            // Only extern names containing a dot take this path. An extern name without a dot goes
            // straight to the Icode check below.
            if((varFunction.Symbol.sym_flags & RefStatExtern) != 0)
            {
                // nDot splits the name: the part before the first dot names the object, and the
                // rest names the method.
                int nDot = varFunction.Name.IndexOf(".");
                if(nDot != -1)
                {
                    string strName = varFunction.Name.Substring(0, nDot);
                    ObjectProperty objProp = null;
                    // Objects in _externalObjects take precedence over script variables with the
                    // same name. The external object is wrapped in a new SilSymbol so the checks
                    // below apply to it too.
                    if(_externalObjects != null)
                        _externalObjects.TryGetValue(strName, out objProp);
                    SilSymbol symbol = null;
                    if(objProp != null)
                    {
                        symbol = new SilSymbol(SymbolCount);
                        symbol.ValueObject = objProp.Object;
                    }
                    if(symbol == null)
                        symbol = _findSymbol(_runningObject, strName);
                    else
                        bCallToExtern = true;
                    if(symbol == null)
                    {
                        string str = string.Format("LINE {0}: variable [{1}] is undefined within the current scope\r\n",_icode.Token.line_n, strName);
                        SetError(ErrorCodes.errcode_function, str, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          str, null, false);
                        CloseEverything(true);
                    }
                    // The object variable must hold a value. An unassigned variable stops the run
                    // with the not-initialized error.
                    if(symbol.ValueObject == null)
                    {
                        _lineNumber = _icode.Token.line_n;
                        string str = string.Format("LINE {0}: [{1}] has not been initialized\r\n", _icode.Token.line_n, varFunction.Name);
                        SetError(ErrorCodes.errcode_variable_undefined, str, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          str, null, false);
                        CloseEverything(true);
                    }
                    if(bCallToExtern)
                        return true;
                    // The variable's value must be a SilObject, whose scope is searched for the
                    // method.
                    objCalling = (SilObject)symbol.ValueObject.GetObject();
                    if(objCalling == null)
                    {
                        if(varFunction.GetName().IndexOf(".") == -1)
                            strErrorMessage = string.Format("LINE {0}: reference to object [{1}] is undefined within the current scope\r\n",
                                                            _icode.Token.line_n, varFunction.GetName());
                        else
                            strErrorMessage = string.Format("LINE {0}: reference to method [{1}] is undefined within the current scope\r\n",
                                                            _icode.Token.line_n, varFunction.GetName());
                        SetError(ErrorCodes.errcode_function, strErrorMessage, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          strErrorMessage, null, false);
                        CloseEverything(true);
                    }

                    // construct new method name
                    string    name = string.Format("{0}.this.{1}", objCalling.Name, varFunction.Name.Substring(nDot+1));
                    // Example: a call x.run where x holds an object whose Name is obj1 looks for
                    // obj1.this.run inside that object's scope.
                    SilSymbol    fun = _findSymbol(objCalling, name);
                    if(fun == null)
                    {
                        string str = string.Format("LINE {0}: method [{1}] is undefined within the scope of object [{2}]\r\n",_icode.Token.line_n, name, strName);
                        SetError(ErrorCodes.errcode_function, str, false, true);
                        _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                          str, null, false);
                        CloseEverything(true);
                    }
                    varFunction = fun;
                }
            }
            else if((varFunction.Symbol.sym_flags & RefStatPredefinedLocal) != 0)
            {
                // construct new method name
                string    name = string.Format("{0}_{1}", varFunction.Name, _icode.Token.num_of_arg);
                // Example: calling sum with two arguments looks up sum_2, so functions with the
                // same name but different argument counts stay apart.
                FunctionInfo    fun = null;
                if(!_functions.TryGetValue(name, out fun))
                {
                    string str = string.Format("LINE {0}: function [{1}] is undefined within the current scope\r\n",_icode.Token.line_n, varFunction.Name);
                    SetError(ErrorCodes.errcode_function, str, false, true);
                    _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                      str, null, false);
                    CloseEverything(true);
                }
                // The function's own symbol, taken from its definition token, replaces the
                // call-site symbol so that its Icode supplies the entry point.
                varFunction = fun.Icode.Token.sym;
            }

            // Whichever path was taken, the final function symbol must have an Icode (its entry
            // token), or the run stops.
            if(varFunction.Icode == null)
            {
                string str = string.Format("LINE {0}: unknown function [{1}] is referenced\r\n",_icode.Token.line_n, varFunction.Name);
                SetError(ErrorCodes.errcode_function, str, false, true);
                _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                  str, null, false);
                CloseEverything(true);
            }

            if(_debugging)
                ShowMessage(string.Format("\t______ CALL {0}", varFunction.Name), true);
            // This resume token is pushed first, so it sits deepest in the frame, directly above
            // the argument tokens pushed earlier. _objReturn pops it fifth.
            SilToken tokenCalled   = _icodeStack[_execIP];	// gets icode after the call

            _pushToCallStack(tokenCalled);
			_pushToCallStack(_icode);						// to check # of arguments when evaluating <return>
			_pushToCallStack(_icode.Token.num_of_arg);

			// After these pushes the frame reads, from the top: call kind, calling object (null
			// for plain calls), argument count, this call token, resume token. _objParameter peeks
			// at slots 3 and 4, and _objReturn pops in the same order.
			_pushToCallStack(objCalling);
			// Kind 1 marks an ordinary call, while _objNew pushes 2. _objFunction and _objReturn
			// both branch on this value.
			_pushToCallStack(1);
            _jumpToNextIcode(varFunction.Icode.Token.icode_record_n, true);

            return true;
        }

        /// <summary>
        /// This set of symbols is processed when switch stateme is encountered
        /// </summary>
        protected bool _objCase()
        {
            // Case labels do no work at run time, because matching happens in _objSwitch. This
            // handler only prints the label's value when debugging.
            SilSymbol var = _icode.Token.sym;


            if(_debugging)
                ShowMessage(string.Format("\t______ {0}",var.ValueObject.GetString(true)), true);

            return true;
        }

        protected bool _objCatch()
        {
            return true;
        }

        protected bool _objCloseTry()
        {
            // Leaves a try block. The try/catch record opened by _objTry is ended first, then
            // execution jumps to the true target, or to the false target when that is zero. Zero
            // for both means execution falls through.
            SilJump objJump = _icode.Token.jump_TF_label;

            // shortcut out
            _runningObject.ObjectFrame.EndTryCatch();

            if(objJump != null)
            {
                int nLabel = objJump.jumpToTrue != 0 ? objJump.jumpToTrue : objJump.jumpToFalse;

                // jump out to the end
                if(nLabel != 0)
                {
                    _jumpToNextIcode(nLabel, true);

                    if(_debugging)
                        ShowMessage(string.Format("\t______ jump to {0}", nLabel), true);
                }
            }

            return true;
        }

        protected bool _objContinue()
        {
            // continue is the same plain jump as break, taken from the token's jump_TF_label.
            return _objJump();
        }

        protected bool _objDecr()
        {
            // Subtracts one from the resolved value in place. IncrDecr's result is returned, so a
            // value that cannot be decremented makes this handler return false.
            SilSymbol objVar = _checkSymbol(ref _icode.Token.sym, 4);
            if(objVar == null)
                return true;

            bool    bRetVal = objVar.ValueObject.IncrDecr(-1);

            if(_debugging)
                ShowMessage(string.Format("\t______ {0} ({1})", 
                                          objVar.Name, objVar.ValueObject.GetString(true)), true);

            return bRetVal;
        }

        /// <summary>
        /// This set of symbols is processed when switch stateme s encountered
        /// </summary>
        protected bool _objDefault()
        {
            return true;
        }

        protected bool _objDelete()
        {
            // Clears a symbol's value unless the symbol carries RefStatConst. An unresolved symbol
            // is ignored.
            SilSymbol varSource = _checkSymbol(ref _icode.Token.sym, 4, false);

            if(varSource == null)
                return true;

            // if variable is marked as constant, do not delete its value
            if((varSource.Symbol.sym_flags & RefStatConst) == 0)
                varSource.ClearValue();

            return true;
        }

        protected bool _objEnd()
        {
            // Sends the end-of-execution notification. The handler stops nothing itself and
            // returns true.
            _sendNotification(SilRuntimeBase.ELLEVO_END_OF_EXECUTION, 
                              null, null, false);

            return true;
        }

        protected bool _objForIn()
        {
            // Advances a for-in loop over a JSON or array object. NextIndex moves the object's
            // position and receives the control variable op1. When NextIndex returns true,
            // execution jumps to the token's false target; otherwise it falls through. Values of
            // other types never jump.
            SilSymbol controBy = _checkSymbol(ref _icode.Token.op1, 1, false);
            SilSymbol enumObj = _checkSymbol(ref _icode.Token.sym, 4);
            int nJump = 0;
            SilJump jump = _icode.Token.jump_TF_label;

            switch (enumObj.ValueObject.MorphType)
            {
                case SymbolDataType.sym_dattyp_object:
                    SilBuiltInBase objRef = (SilBuiltInBase)enumObj.ValueObject.GetObject();
                    switch (objRef.ObjectType)
                    {
                        case TokenType.type_json_object:
                            SilBuiltInObject objEnum = (SilBuiltInObject)objRef;
                            if (objEnum.NextIndex(controBy))
                            {
                                nJump = jump.jumpToFalse;
                            }
                            break;

                        case TokenType.type_array_object:
                            SilBuiltInArrayObject arrEnum = (SilBuiltInArrayObject)objRef;
                            if (arrEnum.NextIndex(controBy))
                            {
                                nJump = jump.jumpToFalse;
                            }
                            break;

                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }

            if (nJump != 0)
            {
                _jumpToNextIcode(nJump, true);
            }

            return true;
        }

	    protected bool _objFunction()
	    {
            // Runs at a function's entry token. The top call-stack entry is the call kind pushed
            // by _objCall or _objNew. Only kind 1 opens a stack frame on the running object from
            // this token's FunctionInfo; any other kind stops the run with the not-supported
            // error.
            string strErrorMessage;
            int nItem = 1;
            int nCalledBy = _peekIntoCallStack(nItem++).NumericValue;
            int nArgs = _peekIntoCallStack(nItem).NumericValue;
            nItem += nArgs + 3;

            switch(nCalledBy)
            {
                case 1:     // regular function call
                    _runningObject.InitializeStackFrame(_icode.FunctionInfo, null);
                    break;

                default:
                    strErrorMessage = string.Format("LINE {0}: this feature is not yet supported\r\n", _icode.Token.line_n);
                    SetError(ErrorCodes.errcode_new_statement, strErrorMessage, false, true);
                    _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                      strErrorMessage, null, false);
                    CloseEverything(true);
                    break;
            }

            return true;
	    }

        protected bool _objGoto()
        {
            return true;
        }

        protected bool _objIf()
        {
            // Evaluates a comparison, stores the Boolean in the token's result symbol and branches
            // on it. A prefix ++ or -- on either operand is applied before the comparison and a
            // postfix one after it.
            SilJump jump = _icode.Token.jump_TF_label;

            SilSymbol oper1 = _checkSymbol(ref _icode.Token.op1, 1);
            if(oper1 == null)
                return true;
            SilSymbol oper2 = _checkSymbol(ref _icode.Token.op2, 2);
            if(oper2 == null)
                return true;

            if(_icode.Token.incrDecrOp1 != 0 && _icode.Token.prefixOp1 != 0)
            {
                if(!oper1.ValueObject.IncrDecr(_icode.Token.incrDecrOp1 == IncrementOperator ? 1 : -1))
                    return false;
            }
            if(_icode.Token.incrDecrOp2 != 0 && _icode.Token.prefixOp2 != 0)
            {
                if(!oper2.ValueObject.IncrDecr(_icode.Token.incrDecrOp2 == IncrementOperator ? 1 : -1))
                    return false;
            }

            // Example: for x++ < 5 with x = 4, the comparison is 4 < 5 (true) and x becomes 5
            // afterwards. For ++x < 5, x becomes 5 first and the comparison is false.
            bool bCond = oper1.ValueObject.Evaluate(oper2.ValueObject, (SymbolDataValue)_icode.Token.op);

            // operator <!> means invert result
            if((_icode.Token.tok_flags & InvertResultFlag) != 0)
            {
                bCond = !bCond;
            }

            // set variable with Boolean result of operator in if-statement
            SilSymbol res = _icode.Token.res;
            // The result symbol gets a new MemoryObjectMorph on first use and is updated in place
            // after that.
            if(res.ValueObject == null)
                res.ValueObject = new MemoryObjectMorph(bCond);
            else
                res.ValueObject.Value(bCond);

            // Operator codes start at 1, hence the index op-1 into the name table.
            if(_debugging)
                ShowMessage(string.Format("\t\t______ op1: {0} ({1})  op2: {2} ({3})  oper: {4}  result: {5}",
                                          oper1.Name, oper1.ValueObject.GetString(true),
                                          oper2.Name, oper2.ValueObject.GetString(true),
                                          SilToken.LogicalOperNames[_icode.Token.op-1],
                                          bCond ? "true" : "false"), true);

            if(_icode.Token.incrDecrOp1 != 0 && _icode.Token.prefixOp1 == 0)
            {
                if(!oper1.ValueObject.IncrDecr(_icode.Token.incrDecrOp1 == IncrementOperator ? 1 : -1))
                    return false;
            }
            if(_icode.Token.incrDecrOp2 != 0 && _icode.Token.prefixOp2 == 0)
            {
                if(!oper2.ValueObject.IncrDecr(_icode.Token.incrDecrOp2 == IncrementOperator ? 1 : -1))
                    return false;
            }

            // get address to jump
            int nJump = 0;
            // A true condition takes jumpToTrue and a false one takes jumpToFalse. A false target
            // of -1 also calls _jumpToEnd, and a target of 0 means no jump.
            if(bCond)
                nJump = jump.jumpToTrue;
            else
            {
                nJump = jump.jumpToFalse;
                if(nJump == -1)
                    _jumpToEnd();
            }

            // jump if necessary -- there may be nothing to jump because this is the fall-through logic
            if(nJump != 0)
                _jumpToNextIcode(nJump, true);

            return true;
        }

        protected bool _objIfNull()
        {
            // Tests op1 for presence instead of comparing two values. Inversion, the result symbol
            // and the jump then work exactly as in _objIf, but there are no ++ or -- operands.
            SilJump jump = _icode.Token.jump_TF_label;

            SilSymbol oper1 = _checkSymbol(ref _icode.Token.op1, 1);
            if(oper1 == null)
                return true;

            bool bCond = false;

            // Example: with the check operator, a symbol that never got a value gives true; with
            // any other operator code the same symbol gives false, and a defined value gives true.
            if(_icode.Token.op == UndefinedCheckOperator)
            {
                if(oper1.ValueObject == null)
                    bCond = true;
                else if(oper1.ValueObject.IsUndefined())
                    bCond = true;
            }
            else if(oper1.ValueObject != null && !oper1.ValueObject.IsUndefined())
                bCond = true;

            // operator <!> means invert result
            if((_icode.Token.tok_flags & InvertResultFlag) != 0)
            {
                bCond = !bCond;
            }

            // set variable with Boolean result of operator in if-statement
            SilSymbol res = _icode.Token.res;
            if(res.ValueObject == null)
                res.ValueObject = new MemoryObjectMorph(bCond);
            else
                res.ValueObject.Value(bCond);

            if(_debugging)
                ShowMessage(string.Format("\t\t______ op1: {0} ({1})  oper: {2}  result: {3}",
                                          oper1.Name, oper1.ValueObject.GetString(true),
                                          SilToken.LogicalOperNames[_icode.Token.op-1],
                                          bCond ? "true" : "false"), true);

            // get address to jump
            int nJump = 0;
            if(bCond)
                nJump = jump.jumpToTrue;
            else
            {
                nJump = jump.jumpToFalse;
                if(nJump == -1)
                    _jumpToEnd();
            }

            // jump if necessary -- there may be nothing to jump because this is the fall-through logic
            if(nJump != 0)
                _jumpToNextIcode(nJump, true);

            return true;
        }

        protected bool _objIncr()
        {
            // Adds one to the resolved value in place and returns IncrDecr's result, mirroring
            // _objDecr.
            SilSymbol objVar = _checkSymbol(ref _icode.Token.sym, 4);
            if(objVar == null)
                return true;

            bool    bRetVal = objVar.ValueObject.IncrDecr(1);

            if(_debugging)
                ShowMessage(string.Format("\t______ {0} ({1})", 
                                          objVar.Name, objVar.ValueObject.GetString(true)), true);

            return bRetVal;
        }

        protected bool _objJump()
        {
            // Unconditional jump shared by break and continue. jumpToTrue is used when non-zero,
            // otherwise jumpToFalse. If both are zero, no jump is made.
            SilJump jump = _icode.Token.jump_TF_label;

            // get address to jump
            int nLabel = jump.jumpToTrue != 0 ? jump.jumpToTrue : jump.jumpToFalse;

            // jump out to the end
            if(nLabel != 0)
            {
                _jumpToNextIcode(nLabel, true);

                if(_debugging)
                    ShowMessage(string.Format("\t______ to {0}", nLabel), true);
            }

            return true; 
        }

        protected bool _objModule()
        {
            return true;
        }

        protected bool _objMath()
        {
            // Computes op1 <op> op2 into the result symbol by calling Math on op1's value, which
            // receives the operator, op2's value and the result's value object. Prefix and postfix
            // ++ or -- on the operands are applied around the operation, as in _objIf.
            SilSymbol var1 = _checkSymbol(ref _icode.Token.op1, 1);
            if(var1 == null)
                return true;
            SilSymbol var2 = _checkSymbol(ref _icode.Token.op2, 2);
            if(var2 == null)
                return true;
            SilSymbol res = _checkSymbol(ref _icode.Token.res, 3, false);
            if(res == null)
                return true;
            // A result without a value is first given 0 marked specialValueInvalid, so Math always
            // has an object to write into.
            if(res.ValueObject == null)
                res.ValueObject = new MemoryObjectMorph(0, SpecialLanguageValues.specialValueInvalid);

             // if incrDecr operator was detected, evaluate it now
            if(_icode.Token.incrDecrOp1 != 0 && _icode.Token.prefixOp1 != 0)
            {
                if(!var1.ValueObject.IncrDecr(_icode.Token.incrDecrOp1 == IncrementOperator ? 1 : -1))
                    return false;
            }
            if(_icode.Token.incrDecrOp2 != 0 && _icode.Token.prefixOp2 != 0)
            {
                if(!var2.ValueObject.IncrDecr(_icode.Token.incrDecrOp2 == IncrementOperator ? 1 : -1))
                    return false;
            }
            // Example: for i++ + 1 with i = 2, the result is computed from 2 and 1, and i becomes
            // 3 only after the result is stored.
            bool    bRetVal = var1.ValueObject.Math((SymbolDataValue2)_icode.Token.op, var2.ValueObject, res.ValueObject);

            if(_debugging)
                ShowMessage(string.Format("\t______ op1: {0} ({1})  op2: {2} ({3})  oper: {4}   result: {5} ({6})",
                                          var1.Name, var1.ValueObject.GetString(true), 
                                          var2.Name, var2.ValueObject.GetString(true),
                                          SilToken.MathOperNames[_icode.Token.op-1],
                                          res.Name, res.ValueObject.GetString(true)), true);

            if(_icode.Token.incrDecrOp1 != 0 && _icode.Token.prefixOp1 == 0)
            {
                if(!var1.ValueObject.IncrDecr(_icode.Token.incrDecrOp1 == IncrementOperator ? 1 : -1))
                    return false;
            }
            if(_icode.Token.incrDecrOp2 != 0 && _icode.Token.prefixOp2 == 0)
            {
                if(!var2.ValueObject.IncrDecr(_icode.Token.incrDecrOp2 == IncrementOperator ? 1 : -1))
                    return false;
            }

            return bRetVal;
        }

        protected bool _objNew()
        {
            // Creates a script object for new. A SilObject for the class symbol is registered in
            // the running object's frame, then the class body is entered like a function. The
            // frame matches _objCall's except that it carries the new object and kind 2, so
            // _objReturn hands back the object.
            string strErrorMessage;
            SilSymbol symClass = _icode.Token.sym;

            if(symClass.Icode == null)
            {
                strErrorMessage = string.Format("LINE {0}: class '{1}' is undefined within the current scope\r\n",_icode.Token.line_n, symClass.Name);
                SetError(ErrorCodes.errcode_new_statement, strErrorMessage, false, true);
                _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                  strErrorMessage, null, false);
                CloseEverything(true);
            }

            if(_debugging)
                ShowMessage(string.Format("\t\t______ NEW {0}", symClass.Name), true);

            // initialize object and call class as a function using class name as a function
            SilObject    objNew = new SilObject(SymbolCount, symClass, false);

            // assign object's owner
            objNew.OwnerFrame = _runningObject.ObjectFrame;
            // OwnerFrame links the new object to the current frame, and registration under
            // RegisteredKey makes it one of that frame's symbols.
            _runningObject.ObjectFrame.Symbols.Add(objNew.RegisteredKey, objNew);

            // As in _objCall, the token at _execIP is pushed first as the point where execution
            // resumes.
            SilToken    tokenCalled = _icodeStack[_execIP];	// gets icode after the call

            _pushToCallStack(tokenCalled);
			_pushToCallStack(_icode);						// to check # of arguments when evaluating <return>
			_pushToCallStack(_icode.Token.num_of_arg);

			_pushToCallStack(objNew);
			_pushToCallStack(2);							// this value indicates <new> call
            _jumpToNextIcode(symClass.Icode.Token.icode_record_n, true);

            return true;
        }

        protected bool _objObjectProperty()
        {
            // Resolves the object in op1 and pushes this token on the call stack the same way
            // _objArgument does. An unresolved object pushes nothing.
            SilSymbol    varObject = null;

            varObject = _checkSymbol(ref _icode.Token.op1, 1);
            if(varObject == null)
                return true;

            _pushToCallStack(_icode);
            return true;
        }

        protected bool _objNewObject(TokenType type)
        {
            // Creates a built-in object of the given type and stores it in the result symbol.
            // SetObjectValue then initializes it from the argument count, the result symbol and
            // the token's symbol, and the call stack cleanup result is returned. Every type except
            // the database gets a new instance.
            SilBuiltInBase    objBuiltIn = null;
            SilSymbol    resObject = _checkSymbol(ref _icode.Token.res, 3, false);
            if(resObject == null)
                return true;

            SilSymbol    varObject = _icode.Token.sym;

            switch(type)
            {
                case TokenType.type_string_object:
                    objBuiltIn = new SilBuiltInStringObject(SymbolCount, this);
                    break;

                case TokenType.type_array_object:
                    objBuiltIn = new SilBuiltInArrayObject(SymbolCount, this);
                    break;

                case TokenType.type_date_object:
                    objBuiltIn = new SilBuiltInDateObject(SymbolCount, this);
                    break;

                case TokenType.type_json_object:
                    // A non-zero back_ref passes true to the SilBuiltInObject constructor, and
                    // zero passes false.
                    objBuiltIn = new SilBuiltInObject(SymbolCount, this, _icode.Token.back_ref == 0 ? false : true);
                    break;

                case TokenType.type_boolean_object:
                    objBuiltIn = new SilBuiltInBooleanObject(SymbolCount, this);
                    break;

                case TokenType.type_number_object:
                    objBuiltIn = new SilBuiltInNumberObject(SymbolCount, this);
                    break;

                // Error objects record the running object's source file name and the script line
                // of this token.
                case TokenType.type_error_object:
                    objBuiltIn = new SilBuiltInErrorObject(SymbolCount, this);
                    objBuiltIn.SourceFileName = _runningObject.SourceFileName;
                    objBuiltIn.LineNumber = _icode.Token.line_n;
                    break;

                case TokenType.type_xml_document_object:
                    objBuiltIn = new SilBuiltInXmlDocumentObject(SymbolCount, this);
                    break;

                case TokenType.type_database_object:
                    // If an access-rights handler is set, it must return true for database use;
                    // otherwise a script exception is raised through _processExceptionAndThrow and
                    // false is returned. With no handler set, no check is made.
                    if(_checkAccessRightsEvent != null && !(bool)_checkAccessRightsEvent.Invoke("database", "can_use_database_object"))
                    {
                        _lineNumber = _icode.Token.line_n;
                        string strMessage = string.Format("LINE {0}: access to the database object is restricted",_icode.Token.line_n);
                        _processExceptionAndThrow(strMessage, null, true, false);
                        return false;
                    }
                    // Every new database object gets the same cached instance. It is created and
                    // checked for initialization on first use only, and ReleaseResources runs on
                    // it before each reuse, so all database variables share one object.
                    if(_builtInDatabaseObject == null)
                    {
                        _builtInDatabaseObject = new SilBuiltInDatabaseObject(SymbolCount, this);
                        if(!_builtInDatabaseObject.IsInitialized())
                        {
                            string    strError = string.Format("LINE {0}: initialization of the database object failed [{1}]\r\n", 
                                                               _icode.Token.line_n, _builtInDatabaseObject.ErrorMessage());
                            SetError(ErrorCodes.errcode_failed_to_initialize, strError, false, true);
                            _sendNotification(SilRuntimeBase.ELLEVO_EXECUTION_STOPPED,
                                              strError, null, false);
                            CloseEverything(true);
                        }
                    }
                    _builtInDatabaseObject.ReleaseResources();
                    objBuiltIn = _builtInDatabaseObject;
                    break;

                case TokenType.type_user_object:
                    objBuiltIn = new SilBuiltInUserObject(SymbolCount, this);
                    break;

                case TokenType.type_regexp_object:
                    objBuiltIn = new SilBuiltInRegExpObject(SymbolCount, this);
                    break;

                default:
                    break;
            }


            // The result symbol gets a new MemoryObjectMorph wrapping the object on first use, or
            // has its existing value replaced.
            if(resObject.ValueObject == null)
                resObject.ValueObject = new MemoryObjectMorph(objBuiltIn);
            else
                resObject.ValueObject.Value(objBuiltIn);

            objBuiltIn.SetObjectValue(_icode.Token.num_of_arg, resObject, varObject);
            return _cleanUpCallStack();
        }

        protected bool _objNegate()
        {
            // Writes the negation of op1's value into the result symbol through Negate. A result
            // without a value is first given a MemoryObjectMorph carrying the result symbol's
            // declared name and data type.
            SilSymbol var1 = _checkSymbol(ref _icode.Token.op1, 1);
            if(var1 == null)
                return true;
            SilSymbol res = _checkSymbol(ref _icode.Token.res, 3, false);
            if(res == null)
                return true;
            if(res.ValueObject == null)
            {
                SYMBOL    sym = res.Symbol;
                res.ValueObject = new MemoryObjectMorph(sym.sym_name, (SymbolDataType)sym.sym_data_type);
            }
            var1.ValueObject.Negate(res.ValueObject);

            if(_debugging)
                ShowMessage(string.Format("\t______ op1: {0} [{1}]  result: {2} [{3}]",
                                          var1.Name, var1.ValueObject.GetString(true), 
                                          res.Name, res.ValueObject.GetString(true)), true);
            return true;
        }

        protected bool _objTypeof()
        {
            // Writes a type name into the result symbol, which starts as "undefined" on first use.
            // A symbol flagged RefStatNull gives "object", as typeof null does in JavaScript. A
            // symbol without a value object gives "undefined", and any other value reports its own
            // type through Typeof.
            SilSymbol var1 = _checkSymbol(ref _icode.Token.sym, 1);
            if(var1 == null)
                return true;
            SilSymbol var2 = _checkSymbol(ref _icode.Token.res, 3, false);
            if(var2 == null)
                return true;
            if(var2.ValueObject == null)
            {
                var2.ValueObject = new MemoryObjectMorph("undefined");
            }
            if((var1.Symbol.sym_flags & RefStatNull) != 0)
	            var2.ValueObject.SetValue("object", (string)null, (string)null);
			else if(var1.ValueObject == null)
	            var2.ValueObject.SetValue("undefined", (string)null, (string)null);
            else
                var1.ValueObject.Typeof(var2.ValueObject);

            if(_debugging)
                ShowMessage(string.Format("\t______ op1: {0} [{1}]  result: {2} [{3}]",
                                          var1.Name, var1.ValueObject.GetString(true),
                                          var2.Name, var2.ValueObject.GetString(true)), true);
            return true;
        }

	    protected bool _objParameter()
	    {
            // Binds one formal parameter from the call stack. The frame from _objCall or _objNew
            // sits on top, with slot 3 holding the argument count and argument tokens below the
            // frame. argsNo = 1 + 3 + 1 + args is the depth of the deepest argument, and the
            // token's NumericValue is subtracted from it to pick one.
            SilSymbol var = _checkSymbol(ref _icode.Token.sym, 1, false);
            if(var == null)
                return true;

		    // need to find argument's value in the call stack
		    SilToken	FunctionCallArgs	= _peekIntoCallStack(3);
		    SilToken	FunctionCall		= _peekIntoCallStack(4);
		    int		args				= FunctionCallArgs.NumericValue, 
				    argsNo				= 1 + 3 + 1 + args;
		    // Example: with two arguments argsNo is 7. NumericValue 0 reads slot 7, the argument
		    // pushed first, and NumericValue 1 reads slot 6, the argument pushed last.
		    SilToken	FormalArg			= _peekIntoCallStack(argsNo - _icode.NumericValue);

            // The parameter gets its own MemoryObjectMorph built from the argument's value object,
            // or null when the argument has no value.
            var.ValueObject = FormalArg.Token.sym.ValueObject == null ? null : new MemoryObjectMorph(FormalArg.Token.sym.ValueObject);
            return true;
	    }

        protected bool _objReturn()
        {
            // Ends a function or constructor call. Otherwise it pops the frame and the argument
            // tokens, builds the return value, jumps back to the resume token and restores the
            // running object. Finally it stores the value in the call token's result symbol.
            SilSymbol retVar = _icode.Token.sym;

            // With _callSP at or below zero this is a top-level return: the value goes to
            // _returnValue, _return is set, and nothing is popped. A bare return leaves
            // _returnValue null.
            if(_callSP <= 0)
            {
                if(_debugging)
                    ShowMessage("\t______ RETURN", true);
                _returnValue = retVar == null ? null : retVar.ValueObject;
                _return = true;
                return true;
            }

            // The caller is read while the callee is still the running object.
            SilObject    objFrom = _runningObject.GetCaller();
            // These pops mirror the pushes in _objCall and _objNew: kind, calling object
            // (discarded), argument count, call token, resume token.
            int			argFlag			= _popFromCallStack().NumericValue;
            _popFromCallStack();
            int			args	= _popFromCallStack().NumericValue;
            SilToken	preFun	= _popFromCallStack();
            SilToken	preFunArg = _popFromCallStack();
            // remove arguments from the call stack
            for(int i = 0; i < args; i++)
            {
                // Example: with three arguments, three more entries are popped after the five
                // frame entries, eight in all.
                _popFromCallStack();
            }

            // put return value back into result, once the function's frame is closed
            SilSymbol    res = preFun.Token.res;
            // For kind 2, an existing value in the call's result symbol is cleared before the new
            // object is stored there.
            if(argFlag == 2 && res != null && res.ValueObject != null)
                res.ClearValue();
            MemoryObjectMorph retValue = new MemoryObjectMorph();
            // Example: y = f() with return x gives y x's value, and a bare return gives undefined.
            // A constructor reached through new returns the running object, the instance _objNew
            // created, whatever retVar holds.
            if(argFlag != 1)
                retValue.Value(_runningObject);
            else if(retVar == null || retVar.ValueObject == null)
                retValue.SetUndefined();
            else
                retValue.Value(retVar.ValueObject);

            // return execution back to the icode list
            _jumpToNextIcode(preFunArg.Token.icode_record_n, true);

            if(_debugging)
                ShowMessage(string.Format("\t______ back to {0}", preFunArg.Token.icode_record_n), true);

		    // For an ordinary call, the function's stack frame is closed and the caller becomes
		    // the running object again; with no caller, the running object stays. For new,
		    // ReturnToCaller alone switches back.
		    if(argFlag == 1)
		    {
			    if(objFrom != null)
				    objFrom		= _runningObject.ReturnToCaller();
                else
                    objFrom = _runningObject;

			    _runningObject.CloseStackFrame();
			    _runningObject = objFrom;
		    }
            else
            {
			    _runningObject = _runningObject.ReturnToCaller();
            }
            // The value is stored only after the running object has been switched back to the
            // caller.
            if(res != null)
                res.ValueObject = retValue;

            return true;
        }

        /// <summary>
        /// This is a form of return when an exception is thrown in try-catech block
        /// </summary>
        protected bool _objReturn(int arg)
        {
            _return = true;
            return true;
        }

        protected bool _objSwitch()
        {
            // Chooses the branch of a switch. The top call-stack entry is discarded before
            // comparing.
            SilSwitchStatement mask = _icode.Token.mask;
            SilJump jump = _icode.Token.jump_TF_label;

            int nLabel = jump.jumpToTrue != 0 ? jump.jumpToTrue : jump.jumpToFalse;

            if(mask.Default != null)
            {
                nLabel = mask.Default.Token.icode_record_n;
            }

            _popFromCallStack();

            SilSymbol var = mask.Argument;

            var = _checkSymbol(ref var, 1);
            if(_debugging)
                ShowMessage(string.Format("\t______ {0} [{1}]", mask.Argument.GetName(),
                                          mask.Argument.ValueObject.GetString(true)), true);

            for(int i = 0; i < mask.Cases.Count; i++)
            {
                SilToken caseTok = mask.Cases[i];
                SilSymbol caseVar = caseTok.Token.sym;	// icode -- in the case statement

                // Example: switch (n) with n = 2 and cases 1, 2, 2 jumps to the first case 2. With
                // n = 5 it jumps to default, or to the token's jump target when there is no
                // default.
                if(caseVar.ValueObject.IsEqual(var.ValueObject))	// check for ===
                {
                    nLabel = caseTok.Token.icode_record_n;
                    break;
                }
            }

            if(nLabel != 0)
                _jumpToNextIcode(nLabel, true);

            return true;
        }

        /// <summary>
        /// Array[subIndex]; returns refence to the specified sub-item in the array
        /// </summary>
        protected bool _objSubIndex()
        {
            // Does not read the item. When the token carries the sym_dattyp_subinx flag, the
            // destination symbol becomes a reference to source[index] holding the source, the
            // index and itself, and _subIndexUsed counts it. Without the flag nothing changes.
            SilSymbol varSource	= _checkSymbol(ref _icode.Token.op1, 1);		// Array
            SilSymbol varIndex	= _checkSymbol(ref _icode.Token.op2, 2, false);		// Index
            SilSymbol varDest	= _checkSymbol(ref _icode.Token.sym, 4, false);		// Item[Index]
	
            if((_icode.Token.tok_flags & (long)SymbolFlags.sym_dattyp_subinx) != 0)
            {
                varDest.Reference					= true;
                varDest.ReferenceToSource			= varSource;
                varDest.ReferenceToIndex			= varIndex;
                varDest.ReferenceToResult			= varDest;
                _subIndexUsed++;
            }
            return true;
        }

        protected bool _objTry()
        {
            // Opens a try block. Label N names the token at index N-1 of _icodeStack, here the
            // catch token. A new try/catch record on the running object's frame stores the try and
            // catch record numbers and the current call-stack depth _callSP. With no target
            // nothing is recorded.
            SilJump jump = _icode.Token.jump_TF_label;
            int nLabel = jump.jumpToTrue != 0 ? jump.jumpToTrue : jump.jumpToFalse;
            if(nLabel != 0)
            {
                SilToken	tokCatch	= _icodeStack[nLabel-1];
                SilSymbol	varAssign	= tokCatch.Token.sym;

                StackTryCatch objStack = _runningObject.ObjectFrame.BeginTryCatch();
                objStack._try = _icode.Token.icode_record_n;
                objStack._catch = tokCatch.Token.icode_record_n;
                objStack._sp = _callSP;
            }
            return true;
        }

        /// <summary>
        /// This set of symbols is processed when rule statme is encountered
        /// </summary>
        protected bool _objRule()
        {
            return true;
        }

        /// <summary>
        /// This set of symbols is processed when rule statme is encountered
        /// </summary>
        protected bool _objThen()
        {
            // Switches from the when clause to the then clause and raises the rule event with
            // then_triggered when a handler is set.
            _whenClauseActive = false;
            _thenClauseActive = true;
            if(_ruleExecutionEvent != null)
                _ruleExecutionEvent("then_triggered", this);
            return true;
        }

        /// <summary>
        /// This set of symbols is processed when rule statme is encountered
        /// </summary>
        protected bool _objWhen()
        {
            // Marks the start of a rule's when clause, sets the rule result to true, and raises
            // the rule event with when_triggered when a handler is set.
            _whenClauseActive = true;
            _thenClauseActive = false;
            _result.RuleResult = true;
            if(_ruleExecutionEvent != null)
                _ruleExecutionEvent("when_triggered", this);
            return true;		
        }

        /// <summary>
        /// This statement points to exception
        /// </summary>
        protected bool _objThrow()
        {
            // Builds the exception text from the thrown value and hands both to
            // _processExceptionAndThrow, whose result this handler returns.
            SilSymbol objArg = _checkSymbol(ref _icode.Token.sym, 4);

            string objMessage = string.Format("LINE {0}: exception '{1}' has been thrown\r\n",_icode.Token.line_n, 
                                              objArg.ValueObject.GetString(true));

            return _processExceptionAndThrow(objMessage, objArg, true, false);
        }

        protected bool _processXcall()
        {
            return true;
        }

        protected int _processExterRef(string p, int opt)
        {
            return 0;
        }

        protected int _processCall(string name, int sub)
        {
            return 0;
        }
    }
}

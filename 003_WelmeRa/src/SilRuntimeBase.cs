/*
 * Runs a pre-compiled instruction list (icode) that arrives as XML. LoadIcodeFromText or
 * InitializeBackEnd fills _icodeStack. Initialize prepares it once by binding operands to shared
 * symbols, folding constants and linking switch blocks. Execute then fetches tokens one by one and
 * hands each to the virtual _caseObj, pausing for single-step or breakpoints and resuming on the
 * next call. The current token, instruction pointer, call stack, running object and SilResult are
 * shared fields that the execution, debugger and exception paths all read and change. Aborts are
 * raised as ApplicationException through CloseEverything, and Execute tries to route each one to a
 * script try/catch frame before reporting it.
 */
namespace WelmeRa {
using System;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.Web;
using GenericUtilities;

/*!
\brief Main Back-End Class

*/
public class SilRuntimeBase
{
	/// <summary>
	/// Command names carried by _sendNotification. When XML formatting is off, eight of them
	/// (single step, breakpoint, end of execution, exception thrown, execution stopped and the
	/// three rule results) select Result.ResultType. Comparison there uses string ==, which
	/// compares content, so a literal such as "executionStopped" passed elsewhere in this class
	/// matches the same command.
	/// </summary>
	public static string ELLEVO_SOURCE_CODE_LOADED_SUCCESSFULLY = "sourceCodeLoadedSuccessfuly";
	public static string ELLEVO_FAILED_TO_LOAD_SOURCE_CODE = "sourceCodeLoadFailed";
	public static string ELLEVO_SOURCE_CODE_LISTING = "sourceCodeListing";
	public static string ELLEVO_SINGLE_STEP_TRIGGER = "singleStepTrigger";
	public static string ELLEVO_BREAKPOINT_TRIGGER = "breakpointTrigger";
	public static string ELLEVO_BREAKPOINT_HAS_BEEN_SET = "breakpointSet";
	public static string ELLEVO_BREAKPOINT_HAS_BEEN_CLEARED = "breakpointCleared";
	public static string ELLEVO_END_OF_EXECUTION = "endOfExecution";
	public static string ELLEVO_RULE_THEN_EXECUTED = "ruleThenExecuted";
	public static string ELLEVO_RULE_WHEN_FALSE = "ruleWhenIsFalse";
	public static string ELLEVO_RULE_WHEN_TRUE = "ruleWhenIsTrue";
	public static string ELLEVO_EXECUTION_STOPPED = "executionStopped";
	public static string ELLEVO_EXECUTION_CANNOT_BEGIN = "executionCannotBegin";
	public static string ELLEVO_CANNOT_PROCESS_REQUEST = "cannotProcessRequest";
	public static string ELLEVO_VARIABLES_TO_ADD_WATCH = "variablesToAddToWatch";
	public static string ELLEVO_REFRESH_SOURCE_CODE = "refreshSourceCode";
	public static string ELLEVO_SINGLE_STEP = "singleStep";
	public static string ELLEVO_EXECUTE = "execute";
	public static string ELLEVO_RE_EXECUTE = "reexecute";
	public static string ELLEVO_COMPILE = "compile";
	public static string ELLEVO_COMPILE_AND_EXECUTE = "compileAndExecute";
	public static string ELLEVO_LOAD_FILE = "loadFile";
	public static string ELLEVO_LOAD_TEXT = "loadText";
	public static string ELLEVO_SET_BREAKPOINT = "setBreakpoint";
	public static string ELLEVO_CLEAR_BREAKPOINT = "clearBreakpoint";
	public static string ELLEVO_ADD_TO_WATCH_LIST = "addToWatchList";
	public static string ELLEVO_CLEAR_WATCH_LIST = "clearWatchList";
	public static string ELLEVO_REFRESH_WATCH_LIST = "refreshWatchList";
	public static string ELLEVO_AUTO_TEST = "autoTest";
	public static string ELLEVO_CLEAN_UP = "cleanUp";
	public static string ELLEVO_EXCEPTION_THROWN = "exceptionThrown";

	/// <summary>
	/// Description text for each error code, read by SetError as
	/// _errorDescriptions[(int)errorCode]. Positions must stay in step with ErrorCodes: adding a
	/// code means adding a string at the same index. A code beyond the array's end makes SetError
	/// throw IndexOutOfRangeException.
	/// </summary>
	protected static string[] _errorDescriptions = new string [] {
		"no_error",
		"no_more_nested_files",
		"string_missing",
		"invalid_syntax",
		"accept",
		"cond_call",
		"call",
		"close",
		"decrement",
		"display",
		"verb_usage",
		"cond_goto",
		"goto",
		"increment",
		"onerror",
		"open",
		"read",
		"dupl_name_declared",
		"screen",
		"stop",
		"write",
		"xcall",
		"subarg_comma_usage",
		"dupl_label_declared",
		"data_type_decl",
		"subarg_declared",
		"data_declared",
		"no_saper_for_statics",
		"static_declared",
		"relop_expression",
		"math_expression",
		"poor_math_expression",
		"ident_not_declared",
		"subscript_usage",
		"wrong_math_data_type",
		"label_unresolved",
		"expecting_ident",
		"spec_char_bad",
		"arglist_not_complete",
		"bad_char",
		"assignment_not_complete",
		"bad_destination",
		"expecting_decimal",
		"mask_usage",
		"name_not_array",
		"object_property_use",
		"expecting_alpha",
		"invalid_assignment",
		"no_declaration_in_proc",
		"if_statement",
		"if_then_else_statement",
		"while_statement",
		"repeat_statement",
		"for_statement",
		"delete",
		"clear",
		"if_start",
		"locase",
		"lpque",
		"recv",
		"send",
		"sleep",
		"store",
		"unlock",
		"upcase",
		"exter_name_problem",
		"wrong_argument_size",
		"wrong_rec_relation",
		"expecting_record",
		"bad_endc",
		"bad_ifdef",
		"input",
		"output",
		"is",
		"execute",
		"rollback",
		"ident_redeclared",
		"sort_in_data_div",
		"unbalanced_paran",
		"union_wrong_size",
		"alternative",
		"exec",
		"window",
		"token_stack_limit",
		"icode_stack_limit",
		"help",
		"cant_use_label",
		"query_statement",
		"order_statement",
		"proc_missing",
		"security",
		"function",
		"inv_function_usage",
		"function_nested",
		"function_without_proc",
		"calls_to_external",
		"xcalls_to_local",
		"inv_object",
		"object",
		"inv_func_invoke",
		"inv_using_block",
		"retrieve",
		"color",
		"break",
		"continue",
		"open_window",
		"close_window",
		"frame_window",
		"shadow_window",
		"title_window",
		"set_window",
		"format",
		"get_window",
		"clear_window",
		"get",
		"list",
		"bad_begin_end",
		"gets",
		"puts",
		"save",
		"restore",
		"set_key",
		"cancel",
		"array_object",
		"set_event",
		"set_alarm",
		"clear_event",
		"label_name_conflict",
		"join_statement",
		"link_statement",
		"package",
		"cancel_alarm",
		"get_query",
		"bad_format_usage",
		"stack_overflow",
		"class_nested",
		"class",
		"class_comma_usage",
		"message_missing",
		"invalid_object_ref",
		"bad_compiler",
		"invalid_object_type",
		"invalid_inheretence",
		"queue",
		"queue_bad_reference",
		"invalid_class_ref",
		"invalid_record_ref",
		"compilation_stopped",
		"execution_stopped",
		"invalid_language",
		"switch_statement",
		"new_statement",
		"delete_obj",
		"case_statement",
		"default_statement",
		"try_statement",
		"catch_statement",
		"finally_statement",
		"throw_statement",
		"variable_undefined",
		"normal_completion",
		"outside_execution_scope",
		"return_statement",
		"stack_violation",
		"built_in_function",
		"icode_element_null",
		"failed_to_initialize",
		"db_operation_failed",
		"incorrect_use_of_rules",
		"unhandled_exception_occurred",
		"internal_problem",
		"icode_stack_problem",
		"inv_function_parameter",
		"inv_function_variable",
		"inv_exception_syntax",
		"inv_cursor_syntax",
		"inv_create",
		"inv_type",
		"inv_variable_type_qual",
		"table_syntax",
		"loop_syntax",
		"exit_syntax",
	};

	/// <summary>
	/// Error numbers stored in the result's error list by SetError. The value in each trailing
	/// comment is also the index into _errorDescriptions and the number printed in the 'Error # n'
	/// status line.
	/// </summary>
	public enum ErrorCodes
	{
		errcode_no_error,                               // 0
		errcode_no_more_nested_files,                   // 1
		errcode_string_missing,                         // 2
		errcode_invalid_syntax,                         // 3
		errcode_accept,                                 // 4
		errcode_cond_call,                              // 5
		errcode_call,                                   // 6
		errcode_close,                                  // 7
		errcode_decrement,                              // 8
		errcode_display,                                // 9
		errcode_verb_usage,                             // 10
		errcode_cond_goto,                              // 11
		errcode_goto,                                   // 12
		errcode_increment,                              // 13
		errcode_onerror,                                // 14
		errcode_open,                                   // 15
		errcode_read,                                   // 16
		errcode_dupl_name_declared,                     // 17
		errcode_screen,                                 // 18
		errcode_stop,                                   // 19
		errcode_write,                                  // 20
		errcode_xcall,                                  // 21
		errcode_subarg_comma_usage,                     // 22
		errcode_dupl_label_declared,                    // 23
		errcode_data_type_decl,                         // 24
		errcode_subarg_declared,                        // 25
		errcode_data_declared,                          // 26
		errcode_no_saper_for_statics,                   // 27
		errcode_static_declared,                        // 28
		errcode_relop_expression,                       // 29
		errcode_math_expression,                        // 30
		errcode_poor_math_expression,                   // 31
		errcode_ident_not_declared,                     // 32
		errcode_subscript_usage,                        // 33
		errcode_wrong_math_data_type,                   // 34
		errcode_label_unresolved,                       // 35
		errcode_expecting_ident,                        // 36
		errcode_spec_char_bad,                          // 37
		errcode_arglist_not_complete,                   // 38
		errcode_bad_char,                               // 39
		errcode_assignment_not_complete,                // 40
		errcode_bad_destination,                        // 41
		errcode_expecting_decimal,                      // 42
		errcode_mask_usage,                             // 43
		errcode_name_not_array,                         // 44
		errcode_object_property_use,                    // 45
		errcode_expecting_alpha,                        // 46
		errcode_invalid_assignment,                     // 47
		errcode_no_declaration_in_proc,                 // 48
		errcode_if_statement,                           // 49
		errcode_if_then_else_statement,                 // 50
		errcode_while_statement,                        // 51
		errcode_repeat_statement,                       // 52
		errcode_for_statement,                          // 53
		errcode_delete,                                 // 54
		errcode_clear,                                  // 55
		errcode_if_start,                               // 56
		errcode_locase,                                 // 57
		errcode_lpque,                                  // 58
		errcode_recv,                                   // 59
		errcode_send,                                   // 60
		errcode_sleep,                                  // 61
		errcode_store,                                  // 62
		errcode_unlock,                                 // 63
		errcode_upcase,                                 // 64
		errcode_exter_name_problem,                     // 65
		errcode_wrong_argument_size,                    // 66
		errcode_wrong_rec_relation,                     // 67
		errcode_expecting_record,                       // 68
		errcode_bad_endc,                               // 69
		errcode_bad_ifdef,                              // 70
		errcode_input,                                  // 71
		errcode_output,                                 // 72
		errcode_keys,                                   // 73
		errcode_execute,                                // 74
		errcode_rollback,                               // 75
		errcode_ident_redeclared,                       // 76
		errcode_sort_in_data_div,                       // 77
		errcode_unbalanced_paran,                       // 78
		errcode_union_wrong_size,                       // 79
		errcode_alternative,                            // 80
		errcode_exec,                                   // 81
		errcode_window,                                 // 82
		errcode_token_stack_limit,                      // 83
		errcode_icode_stack_limit,                      // 84
		errcode_help,                                   // 85
		errcode_cant_use_label,                         // 86
		errcode_query_statement,                        // 87
		errcode_order_statement,                        // 88
		errcode_proc_missing,                           // 89
		errcode_security,                               // 90
		errcode_function,                               // 91
		errcode_inv_function_usage,                     // 92
		errcode_function_nested,                        // 93
		errcode_function_without_proc,                  // 94
		errcode_calls_to_external,                      // 95
		errcode_xcalls_to_local,                        // 96
		errcode_inv_object,                             // 97
		errcode_object,                                 // 98
		errcode_inv_func_invoke,                        // 99
		errcode_inv_using_block,                        // 100
		errcode_retrieve,                               // 101
		errcode_color,                                  // 102
		errcode_break,                                  // 103
		errcode_continue,                               // 104
		errcode_open_window,                            // 105
		errcode_close_window,                           // 106
		errcode_frame_window,                           // 107
		errcode_shadow_window,                          // 108
		errcode_title_window,                           // 109
		errcode_set_window,                             // 110
		errcode_format,                                 // 111
		errcode_get_window,                             // 112
		errcode_clear_window,                           // 113
		errcode_get,                                    // 114
		errcode_list,                                   // 115
		errcode_bad_begin_end,                          // 116
		errcode_gets,                                   // 117
		errcode_puts,                                   // 118
		errcode_save,                                   // 119
		errcode_restore,                                // 120
		errcode_set_key,                                // 121
		errcode_cancel,                                 // 122
		errcode_array_object,                           // 123
		errcode_set_event,                              // 124
		errcode_set_alarm,                              // 125
		errcode_clear_event,                            // 126
		errcode_label_name_conflict,                    // 127
		errcode_join_statement,                         // 128
		errcode_link_statement,                         // 129
		errcode_package,                                // 130
		errcode_cancel_alarm,                           // 131
		errcode_get_query,                              // 132
		errcode_bad_format_usage,                       // 133
		errcode_stack_overflow,                         // 134
		errcode_class_nested,                           // 135
		errcode_class,                                  // 136
		errcode_class_comma_usage,                      // 137
		errcode_message_missing,                        // 138
		errcode_invalid_object_ref,                     // 139
		errcode_bad_compiler,                           // 140
		errcode_invalid_object_type,                    // 141
		errcode_invalid_inheretence,                    // 142
		errcode_queue,                                  // 143
		errcode_queue_bad_reference,                    // 144
		errcode_invalid_class_ref,                      // 145
		errcode_invalid_record_ref,                     // 146
		errcode_compilation_stopped,                    // 147
		errcode_execution_stopped,                      // 148
		errcode_invalid_language,                       // 149
		errcode_switch_statement,                       // 150
		errcode_new_statement,                          // 151
		errcode_delete_obj,                             // 152
		errcode_case_statement,                         // 153
		errcode_default_statement,                      // 154
		errcode_try_statement,                          // 155
		errcode_catch_statement,                        // 156
		errcode_finally_statement,                      // 157
		errcode_throw_statement,                        // 158
		errcode_variable_undefined,                     // 159
		errcode_normal_completion,                      // 160
		errcode_outside_execution_scope,                // 161
		errcode_return_statement,                       // 162
		errcode_stack_violation,                        // 163
		errcode_built_in_function,                      // 164
		errcode_icode_element_null,                     // 165
		errcode_failed_to_initialize,                   // 166
		errcode_db_operation_failed,                    // 167
		errcode_incorrect_use_of_rules,                 // 168
		errcode_unhandled_exception_occurred,           // 169
		errcode_internal_problem,                       // 170
		errcode_icode_stack_problem,                    // 171
		errcode_inv_function_parameter,                 // 172
		errcode_inv_function_variable,                  // 173
		errcode_inv_exception_syntax,                   // 174
		errcode_inv_cursor_syntax,                      // 175
		errcode_inv_create,                             // 176
		errcode_inv_type,                               // 177
		errcode_inv_variable_type_qual,                 // 178
		errcode_table_syntax,                           // 179
		errcode_loop_syntax,                            // 180
		errcode_exit_syntax,                            // 181
	}

	/// <summary>
	/// Names of the four operand slots of a token. _checkSymbol indexes this array with symType -
	/// 1, so symType 1 to 4 names op1, op2, res and sym in its 'icode element is null' message.
	/// </summary>
	protected static string[] _elementName = new string[] { "op1", "op2", "res", "sym" };

#region private / protected members 

	protected bool _bRuntimeOnly = true;
	/// <summary>
	/// Index of the next token to fetch from _icodeStack; _advanceToNextIcode reads it and then
	/// increments it. Token numbers are 1-based, so a jump to token n stores n - 1 here.
	/// </summary>
	protected int _execIP;
	/// <summary>
	/// Depth of _callStack, kept equal to its Count by the push and pop helpers and compared
	/// against _callStackSize.
	/// </summary>
	protected int _callSP;
	/// <summary>
	/// Tokens fetched so far. Zero makes the next _execute start a fresh run from the first token
	/// instead of resuming where it paused.
	/// </summary>
	protected int _executedCount;
	/// <summary>
	/// Incremented by every Execute call; ShowPassInfo prints pass headers only while it equals 1.
	/// </summary>
	protected int _invocationNumber;
	/// <summary>
	/// Source line of the last token that actually ran. Line-by-line stepping compares it with
	/// _lineNumber so that it pauses only when the line changes.
	/// </summary>
	protected int _lastLineNumber;
	protected int _lineNumber;
	protected bool _debugging;
	/// <summary>
	/// Stepping controls set by SetSingleStep. _singleStep pauses after each fetch,
	/// _singleStepByLine limits pauses to new source lines, and _addSymbols adds the operands of
	/// the token just run to the watch list at each pause.
	/// </summary>
	protected bool _singleStep;
	protected bool _singleStepByLine;
	protected bool _addSymbols;
	/// <summary>
	/// True from a breakpoint pause until the paused token is run on the next Execute.
	/// </summary>
	protected bool _stoppedAtBreakpoint;
	/// <summary>
	/// True once _initialize has done the one-time preparation; later Initialize calls only rewind
	/// state. LoadIcode and LoadIcodeFromText clear it.
	/// </summary>
	protected bool _initialized;
	protected bool _loaded;
	/// <summary>
	/// Set by _jumpToEnd. _execute stops the loop when _caseObj returns true while this is set.
	/// </summary>
	protected bool _return;
	/// <summary>
	/// Set only by a successful _initialize. Debugger requests and ReturnValue refuse to act while
	/// it is false.
	/// </summary>
	protected bool _okToRun;
	/// <summary>
	/// True when the status document was built here rather than supplied by the caller; LoadIcode
	/// rebuilds the document only in that case.
	/// </summary>
	protected bool _ownInternalXml = true;
	protected bool _configProcessed;
	protected bool _formatResultXml;
	/// <summary>
	/// These two flags choose the notification sent when the run ends. While a when clause is
	/// active, an operand with no value ends the run with RuleResult false (see _checkSymbol and
	/// _jumpToEnd).
	/// </summary>
	protected bool _whenClauseActive;
	protected bool _thenClauseActive;
	protected int _newObjectCount;
	protected int _callStackSize = 1000;            // Default, could be altered via the configuration file
	protected int _error;
	/// <summary>
	/// ID source for new symbols and objects. It is incremented before use, so after _initialize
	/// zeroes it the first ID handed out is 1.
	/// </summary>
	protected int _symbolCount;
	protected bool _ruleStudio;
	
	protected Random _random = new Random();
	protected SilResult _result = new SilResult();
	protected MemoryObjectMorph _returnValue;
	protected SilToken _icode;
	protected SilToken _lastIcode;	
	/// <summary>
	/// Shared constant pools keyed by the literal's text: numeric and boolean literals in the
	/// first, string literals in the second. Equal literals anywhere in the program therefore
	/// resolve to one symbol.
	/// </summary>
	protected Dictionary<string, SilSymbol> _constantsNumeric = new Dictionary<string, SilSymbol>();
	protected Dictionary<string, SilSymbol> _constantsText = new Dictionary<string, SilSymbol>();
	/// <summary>
	/// Host-supplied values registered through SetSymbol, created on first use. _checkSymbol copies
	/// an entry into an external symbol that has no value yet.
	/// </summary>
	protected Dictionary<string, ObjectProperty> _externalObjects;
	/// <summary>
	/// Symbols reported with debugger notifications, keyed by the symbol's ID as text so each
	/// symbol appears once.
	/// </summary>
	protected Dictionary<string, SilSymbol> _watchList = new Dictionary<string, SilSymbol>();
	/// <summary>
	/// Functions found while allocating, keyed by FunctionInfo.UniqueName; Dictionary.Add throws if
	/// two functions share a unique name.
	/// </summary>
	protected Dictionary<string, FunctionInfo> _functions = new Dictionary<string, FunctionInfo>();
	/// <summary>
	/// Loaded tokens in program order. The list index of a token is its record number minus one,
	/// and every jump and lookup here relies on that.
	/// </summary>
	protected List<SilToken> _icodeStack = new List<SilToken>();
	/// <summary>
	/// Entries pushed during execution: tokens, or int and heap values wrapped in new tokens.
	/// </summary>
	protected List<SilToken> _callStack = new List<SilToken>();
	protected SilObject _runningObject;

	/// <summary>
	/// Built-in object instances. Both _initialize and _reset set every one of them to null, so no
	/// instance carries over from an earlier run.
	/// </summary>
	protected SilBuiltInConsole _builtInConsole;
	protected SilBuiltInConverter _builtInConverter;
	protected SilBuiltInStringObject _builtInStringObject;
	protected SilBuiltInMathObject _builtInMathObject;
	protected SilBuiltInDatabaseObject _builtInDatabaseObject;
	protected SilBuiltInNumberObject _builtInNumberObject;
	protected SilBuiltInMiscObject _builtInMiscObject;
	protected SilBuiltInDateObject _builtInDateObject;
	protected SilBuiltInUserObject _builtInUserObject;
	protected SilBuiltInLocalStorageObject _builtInLocalStorageObject;
	protected SilBuiltInObject _builtInJsonObject;

	/// <summary>
	/// Status document and its /compiler/output node, used only when FormatResultXml is on;
	/// AddStatusOutput appends a line element to the output node.
	/// </summary>
	protected XmlDocument _statusXml;
	protected XmlNode _outputNode;
	/// <summary>
	/// When above zero at the start of a new statement, _execute resets the running frame's math
	/// variables and sets this back to 0.
	/// </summary>
	protected int _subIndexUsed;
	protected EventNotification _ruleExecutionEvent;
	/// <summary>
	/// Counter behind the 'Pass n:' headers; it is only ever incremented, so numbering goes on
	/// across calls.
	/// </summary>
	protected int _passNumber;
	protected EventNotification _checkAccessRightsEvent;
	protected EventNotification _getUserEvent;
	protected EventNotification _consoleEvent;
#endregion

#region Passing back notifications to the caller

	/// <summary>
	/// Host callback for access checks. It is called with an ObjectAccessRights attribute and the
	/// right being tested, and its result is cast to bool; false blocks reading or changing a
	/// property of a host object.
	/// </summary>
	public EventNotification CheckAccessRightsEvent {
		get { return _checkAccessRightsEvent; }
		set { _checkAccessRightsEvent = value; }
	}
	public EventNotification GetUserEvent {
		get { return _getUserEvent; }
		set { _getUserEvent = value; }
	}
	public EventNotification RuleExecutionEvent {
		get { return _ruleExecutionEvent; }
		set { _ruleExecutionEvent = value; }
	}
	/// <summary>
	/// When set, receives all console text as ("newLine", text) or ("text", text) instead of the
	/// text being written to System.Console.
	/// </summary>
	public EventNotification ConsoleEvent {
		get { return _consoleEvent; }
		set { _consoleEvent = value; }
	}
	/// <summary>
	/// Sends text to ConsoleEvent when one is set, otherwise to the console. newLine chooses
	/// between the line form and the inline form in both cases.
	/// </summary>
	public void ShowMessage(string txt, bool newLine = true)
	{
		if (newLine) {
			if (_consoleEvent != null) {
				_consoleEvent("newLine", txt);
			} else {
				Console.WriteLine(txt);
			}
		} else {
			if (_consoleEvent != null) {
				_consoleEvent("text", txt);
			} else {
				Console.Write(txt);
			}
		}
	}
	/// <summary>
	/// Prints a numbered header only during the first Execute. If Initialize runs inside that call,
	/// the headers read 'Pass 1: Configuring', 'Pass 2: Allocating variables', 'Pass 3: Fixing
	/// addresses', 'Pass 4: Running instructions'. If InitializeBackEnd ran earlier, its headers
	/// are skipped and 'Running instructions' becomes pass 1.
	/// </summary>
	public void ShowPassInfo(string s)
	{
		if (_invocationNumber == 1) {
			AddStatusOutput(string.Format("\r\nPass {0}: {1}", ++_passNumber, s));
		}
	}
	/// <summary>
	/// Echoes the text through ShowMessage, then records it. With XML formatting on, it becomes a
	/// line element under the output node; text starting with '&lt;' is parsed as markup, so it
	/// must be well-formed or InnerXml throws. Without XML formatting it goes into Result.Output.
	/// With formatting on but no status document or output node, the text is only echoed.
	/// </summary>
	public void AddStatusOutput(string text)
	{
		ShowMessage(text);
		
		if (_formatResultXml) {
			if (_statusXml != null && _outputNode != null) {
				XmlNode lineNode = _statusXml.CreateElement("line");
				if (text.StartsWith("<")) {
					lineNode.InnerXml = text;
				} else {
					lineNode.InnerText = text;
				}
				_outputNode.AppendChild(lineNode);
			}
		} else {
			_result.Output.Add(text);
		}
	}
	public void SetError(SilRuntimeBase.ErrorCodes errorCode, string text = null, bool bCreateException = false, bool bForceDefaultError = true)
	{
		if (bForceDefaultError) {
			string useText = text == null ? "unknown yet" : text;
			_result.Errors.SetError((int)errorCode, useText);
	 		AddStatusOutput(useText);
		}
		
		if (errorCode == ErrorCodes.errcode_normal_completion) {
			string txt = string.Format("Normal completion at line {0}", _lineNumber);
	 		AddStatusOutput(txt);
			
		} else {
			int intErrorCode = (int)errorCode;
			string txt = string.Format("Error # {0} occurred at line {1} ({2})", intErrorCode, _lineNumber, _errorDescriptions[intErrorCode]);
	 		AddStatusOutput(txt);
		}
		
		if (bCreateException) {
			string exceptionText = string.Format("USER_EXCEPTION: {0}", (text == null ? "unknown yet" : text));
			throw new ApplicationException(exceptionText);
		}
	}
	/// <summary>
	/// Public entry to _sendNotification with the same arguments and defaults.
	/// </summary>
	public void SendNotification(string cmd, string errorText = null, SilToken icode = null, bool addToWatchList = false)
	{
		_sendNotification(cmd, errorText, icode, addToWatchList);
	}
	
#endregion

#region Publicly available methods

	public SilRuntimeBase()
	{
		// empty
	}
	/// <summary>
	/// If code is already loaded, or xml is null, the text is ignored and only Initialize runs.
	/// Otherwise the XML is loaded first, and Initialize runs only if loading succeeded. Replacing
	/// code that is already loaded therefore needs LoadIcodeFromText before this call.
	/// </summary>
	public bool InitializeBackEnd(string xml)
	{
		if (_loaded)
			return Initialize();
			
		if (xml == null)
			return Initialize();
		
		if (LoadIcodeFromText(xml) == false)
			return false;
		
		return Initialize();
	}
	/// <summary>
	/// Malformed XML returns false and leaves the current program untouched. Otherwise every token
	/// element under any tokens element is loaded, and a document with no such elements loads an
	/// empty program, which Initialize then rejects.
	/// </summary>
	public bool LoadIcodeFromText(string xml)
	{
		XmlDocument icodeXml = new XmlDocument();
		try {
			icodeXml.LoadXml(xml);
		} catch (Exception) {
			return false;
		}
		
		_initialized = false;
		XmlNodeList tokenNodeList = icodeXml.SelectNodes("//tokens/token");
		return LoadIcode(tokenNodeList);
	}
	/// <summary>
	/// Replaces the whole program. Reset drops the old tokens, call stack, constants and functions,
	/// and the status document is rebuilt if it is owned here. Each node is then deserialized into
	/// a SilToken in list order. _loaded is set only after every node has been read, so an
	/// exception from DeSerialize leaves it false.
	/// </summary>
	public bool LoadIcode(XmlNodeList list)
	{
		CleanUp();
		if (_ownInternalXml) {
			// Assigning null builds a fresh status skeleton, but only when XML formatting is on;
			// otherwise the setter does nothing.
			Status = null;
		}
		Reset();
		_initialized = false;
		
		foreach (XmlNode node in list) {
			SilToken icode = new SilToken(this);
			icode.DeSerialize(node);

			_icodeStack.Add(icode);
		}
		_loaded = true;

		return true;
	}
	public void CleanUp()
	{
	}
	/// <summary>
	/// Clears the program and per-run data but keeps host values, the watch list, stepping flags
	/// and built-ins, which _reset handles. _initialized is not touched here, so callers clear it
	/// themselves, as LoadIcode does.
	/// </summary>
	public void Reset()
	{
		_loaded = false;
		_error = 0;
		_executedCount = 0;

		_icodeStack = null;
		_callStack = null;

		_lineNumber = 0;
		_lastLineNumber = 0;
		_whenClauseActive = false;
		_thenClauseActive = false;
		
		_result = new SilResult();
		
		_runningObject = null;
		
		_constantsNumeric = new Dictionary<string, SilSymbol>();
		_constantsText = new Dictionary<string, SilSymbol>();
		_functions = new Dictionary<string, FunctionInfo>();
		
		_icodeStack = new List<SilToken>();
		_callStack = new List<SilToken>();
	}
	/// <summary>
	/// With FormatResultXml off the setter ignores the value entirely, so FormatResultXml must be
	/// set before Status. Null builds the standard skeleton owned by this object. A supplied
	/// document is used as it is and needs a /compiler/output node for status lines to be recorded.
	/// </summary>
	public XmlDocument Status {
		get { return _statusXml; }
		set {
			if (_formatResultXml) {
				if (value == null) {
					_statusXml = new XmlDocument();
					_statusXml.LoadXml("<compiler><result><code/><errors/><icode/><data/></result><output/><symbols/></compiler>");
					_ownInternalXml = true;
				} else {
					_statusXml = value;
					_ownInternalXml = false;
				}
				_outputNode = _statusXml.SelectSingleNode("/compiler/output");
			}
		}
	}
	public bool Loaded {
		get { return _loaded; }
		set { _loaded = value; }
	}
	public bool Initialized {
		get { return _initialized; }
		set { _initialized = value; }
	}
	/// <summary>
	/// Every read increments the counter and returns the new value, so reading this property
	/// consumes an ID.
	/// </summary>
	public int SymbolCount {
		get { return ++_symbolCount; }
	}
	public int CallSP {
		get { return _callSP; }
	}
	public int ExecIP {
		get { return _execIP; }
	}
	public int LineNumber {
		get { return _lineNumber; }
	}
	public List<SilToken> CallStack {
		get { return _callStack; }
	}
	public SilToken Icode {
		get { return _icode; }
	}
	public bool FormatResultXml {
		get { return _formatResultXml; }
		set { _formatResultXml = value; }
	}
	public SilResult Result {
		get { return _result; }
	}
	public SilObject RunningObject {
		get { return _runningObject; }
	}
	public MemoryObjectMorph ReturnValue
	{
		get
		{
			// Null until a successful Initialize has enabled running.
			if (!_okToRun)
				return null;

			return _returnValue;
		}
	}
	public Random RandomNumbers {
		get { return _random; }
	}
	public bool RuleStudio {
		get { return _ruleStudio; }
		set { _ruleStudio = value; }
	}
	public List<SilToken> IcodeStack {
		get { return _icodeStack; }
	}
	/// <summary>
	/// Writes SUCCESS or FAILURE into /compiler/result/code and, when data is given, its
	/// HTML-encoded form into /compiler/result/data. It does nothing without XML formatting or
	/// without a code node, and with formatting on it needs a status document.
	/// </summary>
	public void SetStatusResultCode(bool res, string data)
	{
		if (_formatResultXml) {
			XmlNode codeNode = _statusXml.SelectSingleNode("/compiler/result/code");
			if (codeNode != null) {
				codeNode.InnerText = res ? "SUCCESS" : "FAILURE";
				if (data != null) {
					XmlNode dataNode = _statusXml.SelectSingleNode("/compiler/result/data");
					dataNode.InnerText = HttpUtility.HtmlEncode(data);
				}
			}
		}
	}

	/// <summary>
	/// Registers a host value by name, replacing any earlier value of that name. The wrapper is
	/// chosen by exact runtime type; any other type, including long or float, goes through the
	/// object constructor. A null val throws NullReferenceException at GetType. The value is used
	/// only when an external symbol without a value is read in _checkSymbol.
	/// </summary>
	public bool SetSymbol(string name, object val)
	{
		if (_externalObjects == null)
			_externalObjects = new Dictionary<string, ObjectProperty>();

		ObjectProperty obj = null;
		if (_externalObjects.TryGetValue(name, out obj))
			_externalObjects.Remove(name);

		MemoryObjectMorph mom = null;
		Type t = val.GetType();
		if (t == typeof(string))
			mom = new MemoryObjectMorph((string)val);
		else
		if (t == typeof(int))
			mom = new MemoryObjectMorph((int)val);
		else
		if (t == typeof(double))
			mom = new MemoryObjectMorph((double)val);
		else
		if (t == typeof(byte))
			mom = new MemoryObjectMorph((byte)val);
		else
		if (t == typeof(char))
			mom = new MemoryObjectMorph((char)val);
		else
		if (t == typeof(bool))
			mom = new MemoryObjectMorph((bool)val);
		else
		if (t == typeof(DateTime))
			mom = new MemoryObjectMorph((DateTime)val);
		else
			mom = new MemoryObjectMorph(val);
		
		obj = new ObjectProperty(name, mom, false);
		_externalObjects.Add(name, obj);
		return true;
	}
	/// <summary>
	/// An unknown name is not an error, and the method returns true when no values exist at all.
	/// The catch applies to a null name, for which Dictionary.Remove throws ArgumentNullException.
	/// </summary>
	public bool ClearSymbol(string name)
	{
		if (_externalObjects != null) {
			try {
				_externalObjects.Remove(name);
			} catch (Exception) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Drops every host value; the next SetSymbol creates a new dictionary.
	/// </summary>
	public bool ClearSymbols()
	{
		_externalObjects = null;
		return true;
	}
	/// <summary>
	/// Takes effect at the next fetch in _execute; _resetCallStack turns all three flags off again.
	/// </summary>
	public void SetSingleStep(bool b, bool bByLine, bool bAddSymbols = false)
	{
		_singleStep = b;
		_singleStepByLine = bByLine;
		_addSymbols = bAddSymbols;
	}
	/// <summary>
	/// Marks the first token on the given source line. It fails with a cannotProcessRequest
	/// notification when no token has that line, and returns false before initialization. bGoto is
	/// passed on to SilToken.SetBreakpoint and suppresses the breakpointSet notification.
	/// </summary>
	public bool SetBreakpoint(int line, bool bGoto)
	{
		if (!_okToRun)
			return false;
		
		SilToken icode = _findIcodeByLine(line);
		if (icode == null) {
			string errText = string.Format("Cannot locate a source line {0} to set a breakpoint", line);
			if (_debugging)
				ShowMessage(errText);
			_sendNotification(ELLEVO_CANNOT_PROCESS_REQUEST, errText);
			return false;
		}
		
		icode.SetBreakpoint(true, bGoto);
		if (!bGoto)  // Ignore GOTO location
			_sendNotification(ELLEVO_BREAKPOINT_HAS_BEEN_SET, null, icode);

		return true;
	}
	/// <summary>
	/// Clears the flag on the first token of the line, with the same lookup and failure handling as
	/// SetBreakpoint, and confirms with a breakpointCleared notification.
	/// </summary>
	public bool ClearBreakpoint(int line)
	{
		if (!_okToRun)
			return false;
		
		SilToken icode = _findIcodeByLine(line);
		if (icode == null) {
			string errText = string.Format("Cannot locate a source line {0} to clear a breakpoint", line);
			if (_debugging)
				ShowMessage(errText);
			_sendNotification(ELLEVO_CANNOT_PROCESS_REQUEST, errText);
			return false;
		}
		
		icode.SetBreakpoint(false, false);
		_sendNotification(ELLEVO_BREAKPOINT_HAS_BEEN_CLEARED, null, icode);
		return true;
	}
	/// <summary>
	/// The operands are collected inside _sendNotification because addToWatchList is true, and only
	/// when XML formatting is on and the code is initialized; without formatting nothing is added.
	/// </summary>
	public bool AddToWatchList(int line)
	{
		if (!_okToRun)
			return false;
		
		SilToken icode = _findIcodeByLine(line);
		if (icode == null) {
			string errText = string.Format("Cannot locate a source line {0} to add its variables to the watch window", line);
			if (_debugging)
				ShowMessage(errText);
			_sendNotification(ELLEVO_CANNOT_PROCESS_REQUEST, errText);
			return false;
		}

		_sendNotification(ELLEVO_VARIABLES_TO_ADD_WATCH, null, icode, true);
		return true;
	}
	/// <summary>
	/// Empties the watch list without sending a notification.
	/// </summary>
	public bool ClearWatchList()
	{
		_watchList.Clear();
		return true;
	}
	
	// Used at break point time.
	public bool RefreshWatchList()
	{
		if (!_okToRun)
			return false;
	
		// Reports the current watch list values without adding any symbols.
		_sendNotification(ELLEVO_VARIABLES_TO_ADD_WATCH);
		return true;
	}
	/// <summary>
	/// Aborts by throwing ApplicationException. Execute catches it and offers it to a script
	/// try/catch. Code after CloseEverything(true) never runs, and callers throughout this class
	/// rely on that to leave early. With bAbort false it does nothing.
	/// </summary>
	public void CloseEverything(bool bAbort)
	{
		if (bAbort) {
			throw new ApplicationException("Execution is being aborted");
		}
	}
	/// <summary>
	/// Appends the current token number and its source line, or a notice when nothing has run yet.
	/// </summary>
	public void ToString(StringBuilder bld)
	{
		if (_icode == null) {
			bld.AppendFormat("\r\nDEBUGGING: runtime data is not initialized yet !!!\r\n");
			return;
		}
		
		bld.AppendFormat("\r\nDEBUGGING: icode = {0}, line = {1} [{2}]", _icode.Token.icode_record_n, _icode.Token.line_n, _lineNumber);
	}
	public void DumpSymbols(ref StringBuilder bld)
	{
		// Writes the running object's symbols and the return value; without a running object
		// nothing is appended.
		if (_runningObject != null)
			_runningObject.DumpSymbols(bld, _returnValue);
	}
	public bool IsActive()
	{
		return true;
	}
	public int GetExecutionCount()
	{
		return _executedCount;
	}
	/// <summary>
	/// Hook that runs the current token _icode; true keeps the fetch loop in _execute going. This
	/// base version returns false, so the loop ends after the first token it reaches.
	/// </summary>
	protected virtual bool _caseObj()
	{
		return false;
	} // to be overwritten by child classes
#endregion

#region Private members related to the back-end section of the simulator

	/// <summary>
	/// Any exception from _initialize becomes a false CallResult with an unhandled-exception entry.
	/// The outcome is then written as SUCCESS or FAILURE to the status document and returned.
	/// </summary>
	public bool Initialize()
	{
		try {
			bool bRet = _initialize();
			_result.CallResult = bRet;
		} catch (Exception e) {
			_result.CallResult = false;
			_result.ResultType = SilResult.ExecutionResultType.exceptionThrown;
			_result.Errors.Items.Add(new ErrorManagerItem((int)ErrorCodes.errcode_unhandled_exception_occurred, e.Message));
		}
		SetStatusResultCode(_result.CallResult, null);
		return _result.CallResult;
	}
	/// <summary>
	/// The result, counters, return value and built-ins are always cleared first, and an empty
	/// program returns false. On the first call for loaded code, configuration is loaded, operands
	/// are bound and switch blocks are linked. Later calls keep the prepared tokens and only unwind
	/// frames left by the previous run, clear the watch list and rerun allocation in resetting
	/// mode. _okToRun is set only when this succeeds.
	/// </summary>
	private bool _initialize()
	{
		_result = new SilResult();
		_executedCount = 0;
		_returnValue = null;
		_return = false;
		_execIP = 0;

		_okToRun = false;
		
		_builtInConsole = null;
		_builtInConverter = null;
		_builtInStringObject = null;
		_builtInMathObject = null;
		_builtInDatabaseObject = null;
		_builtInNumberObject = null;
		_builtInMiscObject = null;
		_builtInDateObject = null;
		_builtInUserObject = null;
		_builtInLocalStorageObject = null;
		_builtInJsonObject = null;

		if (_icodeStack.Count == 0)
			return false;
		
		if (!_initialized) {
			_symbolCount = 0;
			
			string s = string.Format("\r\nPreparing to run the code ({0} instructions)", _icodeStack.Count);
			ShowMessage(s);
			
			ShowPassInfo("Configuring");
			loadConfiguration();
			
			ShowPassInfo("Allocating variables");
			_allocateVariables(false, 0, _icodeStack.Count);

			ShowPassInfo("Fixing addresses");
			_adjustSwitchStatements();

			_initialized = true;
		} else {
			_resetCallStack();
			ClearWatchList();
			// In resetting mode allocation stops at the module token and leaves _execIP pointing
			// at it; _execute sets the IP back to 0 when the fresh run starts.
			_allocateVariables(true, 0, _icodeStack.Count);
		}

		_okToRun = true;
		return true;
	}
	
	/// <summary>
	/// Runs or resumes the program and returns CallResult. An exception from _execute goes to
	/// _processExceptionAndThrow. If a script catch takes it, the IP already points at the catch
	/// target, and _execute runs again with skipAtStart false so it fetches that token instead of
	/// re-running the one that threw. Otherwise the call ends with exceptionThrown and an error
	/// entry, using errcode_unhandled_exception_occurred for ApplicationException and the
	/// exception's HResult for any other exception.
	/// </summary>
	public bool Execute(bool includeSymbols = true)
	{
		_invocationNumber++;
		bool bExceptionJump = false;
		bool bSkipAtStart = true;

		while (bExceptionJump == false) {
			bExceptionJump = true;
			try {
				_result.CallResult = _execute(bSkipAtStart);
			} catch (ApplicationException e) {
				if (_processExceptionAndThrow(e.Message, null, true, true)) {
					bSkipAtStart = false;
					bExceptionJump = false;
				} else {
					_result.CallResult = false;
					_result.ResultType = SilResult.ExecutionResultType.exceptionThrown;
					_result.Errors.Items.Add(new ErrorManagerItem((int)ErrorCodes.errcode_unhandled_exception_occurred, e.Message));
				}
				
			} catch (Exception e) {
				if (_processExceptionAndThrow(e.Message, null, true, true)) {
					bSkipAtStart = false;
					bExceptionJump = false;
				} else {
					_result.CallResult = false;
					_result.ResultType = SilResult.ExecutionResultType.exceptionThrown;
					_result.Errors.Items.Add(new ErrorManagerItem(e.HResult, e.Message));
				}
			}
		}

		// The symbol dump replaces the content of /compiler/symbols as markup when it starts with
		// '<', otherwise as text.
		if (includeSymbols && _formatResultXml) {
			if (_statusXml != null) {
				StringBuilder bld = new StringBuilder();
				XmlNode symbolsNode = _statusXml.SelectSingleNode("/compiler/symbols");
				
				DumpSymbols(ref bld);
				string s = bld.ToString();
				if (s.StartsWith("<")) {
					symbolsNode.InnerXml = s;
				} else {
					symbolsNode.InnerText = s;
				}
			}
		}

		SetStatusResultCode(_result.CallResult, null);
		return _result.CallResult;
	}
	/// <summary>
	/// On a fresh run (no tokens fetched yet), it initializes if needed, resets the IP and call
	/// stack, and runs the first token without any pause check. On a resume (skipAtStart true), the
	/// token that caused the pause runs first without being fetched or checked again. Each later
	/// fetch may pause for a step or breakpoint, returning true with all state kept for the next
	/// Execute. The loop ends when _caseObj returns false, or when it returns true with _return
	/// set, after a final notification.
	/// </summary>
	private bool _execute(bool skipAtStart)
	{
		_result.Reset();

		bool bSkipFirstLine = true;
		if (_executedCount == 0) {
			// Covers a fresh run after Initialize was skipped or failed; failure to initialize
			// here returns false.
			if (!_initialized && !Initialize())
				return false;
			
			if (_icodeStack.Count == 0) {
				_sendNotification(ELLEVO_EXECUTION_CANNOT_BEGIN, "The source code has not been compiled yet");
				CloseEverything(true);
			}
			
			ShowPassInfo("Running instructions");
			_execIP = 0;
			_callSP = 0;
			_callStack = new List<SilToken>();
			bSkipFirstLine = false;
			skipAtStart = false;
		}
		
		while (true) {
			if (!skipAtStart) {
				_advanceToNextIcode();

				if (bSkipFirstLine) {
					if (_singleStep) {
						bool bNotifyUs = true;
						if (_lastLineNumber == _lineNumber) {	// same line number
							if (_singleStepByLine)
								bNotifyUs = false;
						}
						if (bNotifyUs) {
							string s = string.Format("STEP: at icode {0} (line {1})", _icode.Token.icode_record_n, _icode.Token.line_n);
							if (_debugging)
								ShowMessage(s);
							
							// We skip the last type TokenType.type_module
							if (_addSymbols && _lastIcode != null && _lastIcode.Token.type != TokenType.type_module)
							{
								// These are the operands of the token that has just run, not of
								// the token now paused on.
								_addSymbolToWatchList(_lastIcode.Token.op1);
								_addSymbolToWatchList(_lastIcode.Token.op2);
								_addSymbolToWatchList(_lastIcode.Token.res);
								_addSymbolToWatchList(_lastIcode.Token.sym);
							}
								
							_sendNotification(ELLEVO_SINGLE_STEP_TRIGGER, s);
							return true;
						}
					}

					// This is checked after single-step, so a token that is both a step point and
					// a breakpoint is reported only as a step.
					if (_icode.IsBreakpoint()) {
						_stoppedAtBreakpoint = true;
						string s = string.Format("BREAK: at icode {0} (line {1})", _icode.Token.icode_record_n, _icode.Token.line_n);
						if (_debugging)
							ShowMessage(s);
						_sendNotification(ELLEVO_BREAKPOINT_TRIGGER, s);
						return true;
					}
				}
			}
			
			// From here the current token will run. Its line becomes the reference for the next
			// step comparison, and later iterations fetch and check normally.
			_stoppedAtBreakpoint = false;
			_lastLineNumber = _lineNumber;
			bSkipFirstLine = true;
			skipAtStart = false;
			
			// The math-variable reset happens only when _subIndexUsed was raised during the
			// previous statement.
			if (_icode.Token.new_statement) {
				if (_subIndexUsed > 0)
					_runningObject.ObjectFrame.ResetMathVariables();
				_subIndexUsed = 0;
			}
			// When _return is set, the clause kind picks the last notification: a when clause
			// reports its RuleResult, a then clause reports ruleThenExecuted, and anything else
			// reports endOfExecution.
			if (_caseObj()) {
				if (_return) {
					if (_whenClauseActive) {
						if (_result.RuleResult)
							_sendNotification(ELLEVO_RULE_WHEN_TRUE);
						else 
							_sendNotification(ELLEVO_RULE_WHEN_FALSE);
					} else 
					if (_thenClauseActive) {
						_sendNotification(ELLEVO_RULE_THEN_EXECUTED);
					} else {
						_sendNotification(ELLEVO_END_OF_EXECUTION);
					}
					break;
				}
			} else {
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// Stores p2's value in p1. A reference p1 writes into its container: a JSON object by key, an
	/// array by integer index, or a host object's property through reflection after an optional
	/// change-rights check. A plain p1 is cleared when p2 is the null literal or has no value, and
	/// otherwise is set through SetValue. Assigning to a constant aborts. Returns false only after
	/// a property problem has been routed to a catch block, because unhandled cases throw.
	/// </summary>
	public bool PerformAssignment(SilSymbol p1, SilSymbol p2)
	{
		if (p1.Reference) {
			SilSymbol p11 = p1.ReferenceToSource;
			SilSymbol p12 = p1.ReferenceToIndex;

			if (p11.ValueObject != null) {
				switch (p11.ValueObject.MorphType) {
				case SymbolDataType.sym_dattyp_object:
					SilObject obj = (SilObject)p11.ValueObject.GetObject();
					
					switch (obj.ObjectType) {
					case TokenType.type_json_object:
						// The key is p12's name, which is the literal member name, unless p12
						// holds a value; then that value's text is used, so obj[k] uses the
						// content of k.
						string index = p12.Name;
						if (p12.ValueObject != null)
							index = p12.ValueObject.GetString(true);

						SilBuiltInObject jobj = (SilBuiltInObject)obj;
						jobj.SetAt(index, p2.ValueObject);
						break;
						
					case TokenType.type_array_object:
						// Array indexing needs p12 to carry a value, which GetInteger converts to
						// the element index.
						int intIndex = p12.ValueObject.GetInteger();
						SilBuiltInArrayObject aobj = (SilBuiltInArrayObject)obj;
						aobj.SetAt(intIndex, p2.ValueObject);
						break;
					}
					break;
				
				case SymbolDataType.sym_dattyp_userObject:
					object o = p11.ValueObject.GetObject();

					Type t = o.GetType();
					// Type.GetProperty(string) finds a public property with exactly this name, so
					// p12.Name must match the host property's casing.
					System.Reflection.PropertyInfo pi = t.GetProperty(p12.Name);
					if (pi == null) {
						_lineNumber = _icode.Token.line_n;
						string exceptionText = string.Format("LINE {0}: user property [{1}] is missing", _icode.Token.line_n, p12.Name);
						_processExceptionAndThrow(exceptionText, null, true);
						return false;
					}
					
					if (_checkAccessRightsEvent != null) {
						// Every ObjectAccessRights attribute on the class must grant Change, and
						// the first refusal stops the assignment. Without a CheckAccessRightsEvent
						// no check is made.
						IEnumerable<Attribute> attributes = t.GetCustomAttributes(typeof(ObjectAccessRights));
						foreach (Attribute a in attributes) {
							ObjectAccessRights objRights = (ObjectAccessRights)a;
							if (!(bool)_checkAccessRightsEvent(objRights, objRights.Change)) {
								_lineNumber = _icode.Token.line_n;
								string exceptionText = string.Format("LINE {0}: user does not have 'change' rights to class [{1}]", _icode.Token.line_n, t.Name);
								_processExceptionAndThrow(exceptionText, null, true);
								return false;									
							}
						}
					}
					
					Type ptype = pi.PropertyType;
					if (ptype == typeof(string)) {
						string s = p2.ValueObject.GetString(true);
						pi.SetValue(o, s);
					} else
					if (ptype == typeof(int) || ptype == typeof(short) || ptype == typeof(long)) {
						int i = p2.ValueObject.GetInteger();
						pi.SetValue(o, Convert.ChangeType(i, ptype));
					} else
					if (ptype == typeof(byte)) {
						byte b = p2.ValueObject.GetByte();
						pi.SetValue(o, b);
					} else
					if (ptype == typeof(char)) {
						char c = p2.ValueObject.GetChar();
						pi.SetValue(o, c);
					} else
					if (ptype == typeof(double)) {
						double d = p2.ValueObject.GetDouble();
						pi.SetValue(o, d);
					} else
					if (ptype == typeof(float)) {
						float f = p2.ValueObject.GetFloat();
						pi.SetValue(o, f);
					} else
					if (ptype == typeof(bool)) {
						bool b = p2.ValueObject.GetBoolean();
						pi.SetValue(o, b);
					} else
					if (ptype == typeof(DateTime)) {
						DateTime d = p2.ValueObject.GetDate();
						pi.SetValue(o, d);
					} else {
						_lineNumber = _icode.Token.line_n;
						string exceptionText = string.Format("LINE {0}: user property [{1}] object type is not recognized", _icode.Token.line_n, p12.Name);
						_processExceptionAndThrow(exceptionText, null, true);
						return false;
					}
					break;
				}
			}
			
		} else {
			// Constants cannot be assignment targets. The error is recorded as
			// errcode_variable_undefined, and CloseEverything then throws, so nothing below runs.
			if (p1.ValueObject != null && p1.ValueObject.Constant) {
				_lineNumber = _icode.Token.line_n;
				string s = string.Format("LINE {0}: the value of [{1}] is a constant and cannot be altered\r\n", _icode.Token.line_n, p1.Name);
				SetError(ErrorCodes.errcode_variable_undefined, s, false);
				_sendNotification("executionStopped", s);
				CloseEverything(true);
			}
			
			// The null literal is recognized by its symbol flag rather than by its value, and it
			// clears p1.
			if ((p2.Symbol.sym_flags & (long)SymbolFlags.sym_dattyp_null) != 0) {
				p1.ClearValue();
			} else {
				if (p2.ValueObject == null) {
					p1.ClearValue();
				} else {
					p1.SetValue(p2.ValueObject);
				}
			}
		}

		// For a string literal the source operand's name is its text, so the debug line shows it
		// in quotes instead of a second value.
		if (p2.Symbol.sym_type == (int)TokenType.type_string_con) {
			if (_debugging) {
				if (p1.ValueObject != null) {
					ShowMessage(string.Format("\t______ {0} ({1}) = \"{2}\"", p1.Name, p1.ValueObject.GetString(true), p2.Name)); 
				} else {
					ShowMessage(string.Format("\t______ {0} (null)", p1.Name)); 
				}
			}
		} else {
			if (_debugging) {
				if (p1.ValueObject != null) {
					ShowMessage(string.Format("\t______ {0} ({1}) = {2} ({3})", p1.Name, p1.ValueObject.GetString(true), 
						p2.Name, p2.ValueObject.GetString(true))); 
				} else {
					ShowMessage(string.Format("\t______ {0} (null)", p1.Name)); 
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Fetches _icodeStack[_execIP], advances the IP, updates the current line and keeps the
	/// previous token in _lastIcode for step watches. Running off the end of the list aborts with
	/// errcode_outside_execution_scope, so the true return is reached only after a successful
	/// fetch.
	/// </summary>
	protected bool _advanceToNextIcode()
	{
		if (_execIP >= _icodeStack.Count) {
			SetError(ErrorCodes.errcode_outside_execution_scope);
			CloseEverything(true);
		
		} else {
			_executedCount++;

			_lastIcode = _icode;
			_icode = _icodeStack[_execIP++];
			_lineNumber = _icode.Token.line_n;
		}
		return true;
	}
	/// <summary>
	/// Ends the run once the current token finishes, because _execute checks _return after
	/// _caseObj. Inside a when clause it also marks the rule as false.
	/// </summary>
	protected void _jumpToEnd()
	{
		if (_whenClauseActive) {
			_result.RuleResult = false;
		}
		_return = true;
	}
	/// <summary>
	/// inx is a 1-based token number, and storing inx - 1 makes the next fetch return that token.
	/// For example, inx 328 makes the next fetch read list index 327. A number beyond the list
	/// count ends the run when defaultToEnd is true, and otherwise aborts.
	/// </summary>
	protected void _jumpToNextIcode(int inx, bool defaultToEnd = true)
	{
		if (inx > _icodeStack.Count) {
			if (defaultToEnd) {
				_jumpToEnd();
				return;
			}

			string s = string.Format("an attempt has been made to execute invalid code (icode @ {0})", inx);
			SetError(ErrorCodes.errcode_stack_overflow, s);
			_sendNotification("executionStopped", s);
			CloseEverything(true);
		}
		_execIP = inx - 1;
	}
	
	// CALL STACK
	protected void _pushToCallStack(SilToken icode)
	{
		// The limit is checked before pushing, so at most _callStackSize entries can exist;
		// overflow is reported with the current token's line and then aborts.
		if (_callSP >= _callStackSize) {
			string s = string.Format("LINE {0}: call stack overflow", _icode.Token.line_n);
			SetError(ErrorCodes.errcode_stack_overflow, s);
			_sendNotification("executionStopped", s);
			CloseEverything(true);
		}
		_callSP++;
		_callStack.Add(icode);
	}
	
	/// <summary>
	/// Wraps the integer in a new SilToken so the stack holds only tokens; the same limit applies.
	/// </summary>
	protected void _pushToCallStack(int val)
	{
		if (_callSP >= _callStackSize) {
			string s = string.Format("LINE {0}: call stack overflow", _icode.Token.line_n);
			SetError(ErrorCodes.errcode_stack_overflow, s);
			_sendNotification("executionStopped", s);
			CloseEverything(true);
		}
		_callSP++;
		_callStack.Add(new SilToken(this, val));
	}

	/// <summary>
	/// Wraps the heap value in a new SilToken, with the same limit check.
	/// </summary>
	protected void _pushToCallStack(HeapMemoryBase val)
	{
		if (_callSP >= _callStackSize) {
			string s = string.Format("LINE {0}: call stack overflow", _icode.Token.line_n);
			SetError(ErrorCodes.errcode_stack_overflow, s);
			_sendNotification("executionStopped", s);
			CloseEverything(true);
		}
		_callSP++;
		_callStack.Add(new SilToken(this, val));
	}

	/// <summary>
	/// Removes the top entry and returns it; popping an empty stack aborts with
	/// errcode_stack_violation.
	/// </summary>
	protected SilToken _popFromCallStack()
	{
		if (_callSP <= 0) {
			string s = string.Format("LINE {0}: call stack violation", _icode.Token.line_n);
			SetError(ErrorCodes.errcode_stack_violation, s);
			_sendNotification("executionStopped", s);
			CloseEverything(true);
		}
		
		_callSP--;
		SilToken t2 = _callStack[_callSP];
		_callStack.RemoveAt(_callSP);
		return t2;
	}
	/// <summary>
	/// x counts from the top without removing anything: 1 returns the top entry and 2 the one below
	/// it. An x deeper than the stack aborts.
	/// </summary>
	protected SilToken _peekIntoCallStack(int x = 1)
	{
		if ((_callSP - x) < 0) {
			string s = string.Format("LINE {0}: call stack violation", _icode.Token.line_n);
			SetError(ErrorCodes.errcode_stack_violation, s);
			_sendNotification("executionStopped", s);
			CloseEverything(true);
		}
		
		return _callStack[_callSP - x];
	}
	/// <summary>
	/// Pops one entry per argument of the current call token. An argument whose token records a
	/// pending increment or decrement with prefix 0 has it applied now: +1 for type_incr, otherwise
	/// -1. If an adjustment fails it returns false, and the remaining arguments stay on the stack.
	/// </summary>
	protected bool _cleanUpCallStack()
	{
		for (int i = 0; i < _icode.Token.num_of_arg; i++) {
			SilToken t2 = _popFromCallStack();
			if (t2.Token.incrDecr != 0 && t2.Token.prefix == 0) {
				SilSymbol func_p1 = t2.Token.sym;
				long v = t2.Token.incrDecr == (int)TokenType.type_incr ? 1 : -1;
				if (!func_p1.ValueObject.IncrDecr((int)v))
					return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Searches the running object's frames from the innermost outward. Symbols flagged as math,
	/// logic, parameter or variable are looked up only in the innermost frame. Other names go on to
	/// outer frames until no further frame is returned. Returns null when the object has no frames
	/// or the name is not found.
	/// </summary>
	protected SilSymbol _findSymbol(SilSymbol sym)
	{
		SilSymbol sympFound = null;
		int sp = _runningObject.StackFrames.Count;
		if (sp == 0)
			return null;
			
		StackFrame sf = _runningObject.StackFrames.Peek(--sp);
		while (true) {
			sympFound = sf.FindSymbol(sym.Name);
			if (sympFound != null)
				return sympFound;

			if ((sym.Symbol.sym_flags & (long)(SymbolFlags.sym_dattyp_math | SymbolFlags.sym_dattyp_logic | SymbolFlags.sym_dattyp_param | SymbolFlags.sym_dattyp_var)) != 0)
				break;
			
			sf = _runningObject.StackFrames.Peek(--sp);
			if (sf == null)
				break;
		}
		return null;
	}
	/// <summary>
	/// Like the overload above, but works on the given object and searches every frame regardless
	/// of symbol flags.
	/// </summary>
	protected SilSymbol _findSymbol(SilObject obj, string name)
	{
		SilSymbol sympFound = null;
		int sp = obj.StackFrames.Count;
		if (sp == 0)
			return null;
			
		StackFrame sf = obj.StackFrames.Peek(--sp);
		while (true) {
			sympFound = sf.FindSymbol(name);
			if (sympFound != null)
				return sympFound;

			sf = obj.StackFrames.Peek(--sp);
			if (sf == null)
				break;
		}
		return null;
	}

	/// <summary>
	/// Finds the nearest frame with an active try/catch: innermost frame first, then outward, then
	/// through each caller object in turn. Returns null when there is no running object, when it
	/// has no frames, or when no frame holds a try/catch.
	/// </summary>
	protected StackFrame _findTryCatchFrame(SilObject obj = null)
	{
		if (obj == null)
			obj = _runningObject;
		if (obj == null)	// nothing is loaded
			return null;
		
		int sp = obj.StackFrames.Count;
		if (sp == 0)
			return null;

		for (;obj != null; obj = obj.GetCaller()) {
			sp = obj.StackFrames.Count;
			StackFrame sf = obj.StackFrames.Peek(--sp);
			while (sf != null) {
				if (sf.TryCatch != null) {
					return sf;
				}
				sf = obj.StackFrames.Peek(--sp);
			}
		}
		return null;
	}
	
	/// <summary>
	/// Releases frames from the running object and then from each caller until the try/catch frame
	/// is on top, cleaning up every object it leaves completely. When the frame is found, its owner
	/// becomes the running object and the frame becomes that object's current frame.
	/// </summary>
	protected void _closeStackFramesBeforeCatch(StackFrame tryCatchFrame)
	{
		SilObject o;
		for (o = _runningObject; o != null; o = o.GetCaller()) {
			StackFrame sf = o.StackFrames.Peek(-1);
			while (sf != null) {
				if (sf == tryCatchFrame) {
					_runningObject = sf.OwnerObject;
					_runningObject.ObjectFrame = sf;
					return;
				}
				sf = o.StackFrames.ReleaseStackFrame(true);
			}
			o.StackFrames.CleanUp();
		}
	}

	/// <summary>
	/// Resolves an operand before use. A null operand aborts and names its slot. Inside a call, a
	/// global non-constant symbol is swapped for the running frame's local of the same name. A
	/// reference is read through into its result symbol, which is returned instead. With
	/// bCheckValue, an external symbol without a value takes the host value, and a missing value
	/// inside a when clause ends the run and returns null.
	/// </summary>
	protected SilSymbol _checkSymbol(ref SilSymbol symbol, int symType, bool bCheckValue = true)
	{
		if (symbol == null) {
			_lineNumber = _icode.Token.line_n;
			string s = string.Format("LINE {0}: icode element '{1}' is null", _icode.Token.line_n, _elementName[symType - 1]);
			SetError(ErrorCodes.errcode_variable_undefined, s);
			_sendNotification("executionStopped", s);
			CloseEverything(true);
		}
		
		if (_callSP > 0) {
			if (symbol.LocalSymbol == false) {
				if (symbol.Symbol.sym_type != (int)TokenType.type_const && symbol.Symbol.sym_type != (int)TokenType.type_string_con) {
					SilSymbol localSym = _runningObject.ObjectFrame.FindSymbol(symbol.Name);
					if (localSym != null) {
						symbol = localSym;
					} else {
						// A math, logic or variable symbol with no local yet gets a fresh local
						// copy registered in the frame, so later reads in the same call find that
						// copy instead of creating another.
						if ((symbol.Symbol.sym_flags & (long)(SymbolFlags.sym_dattyp_math | SymbolFlags.sym_dattyp_logic | SymbolFlags.sym_dattyp_var)) != 0) {
							localSym = new SilSymbol(++_symbolCount, symbol, false);
							localSym.LocalSymbol = true;
							_runningObject.ObjectFrame.Symbols.Add(localSym.Name, localSym);
							symbol = localSym;
						}
					}
				}
			}
		}
		
		if (symbol.Reference) {
			SilSymbol p11 = symbol.ReferenceToSource;
			SilSymbol p12 = symbol.ReferenceToIndex;
			SilSymbol p13 = symbol.ReferenceToResult;
			
			if (p11.ValueObject != null) {
				if (bCheckValue) {
					switch (p11.ValueObject.MorphType) {
						
					case SymbolDataType.sym_dattyp_object:
						SilObject obj = (SilObject)p11.ValueObject.GetObject();
						
						switch (obj.ObjectType) {
						case TokenType.type_json_object:
							// A literal key is looked up as a string. A key taken from a variable
							// passes that variable's morph type along, so a numeric key keeps its
							// numeric type.
							string index = p12.Name;
							SymbolDataType forcedType = SymbolDataType.sym_dattyp_str;
							if (p12.ValueObject != null) {
								index = p12.ValueObject.GetString(true);
								forcedType = p12.ValueObject.MorphType;
							}
							SilBuiltInObject jobj = (SilBuiltInObject)obj;
							p13.ValueObject = jobj.GetAt(index, forcedType);
							symbol = p13;
							break;
							
						case TokenType.type_array_object:
							int intIndex = p12.ValueObject.GetInteger();
							SilBuiltInArrayObject aobj = (SilBuiltInArrayObject)obj;
							p13.ValueObject = aobj.GetAt(intIndex);
							symbol = p13;
							break;
						}
						break;
					
					case SymbolDataType.sym_dattyp_userObject:
						object o = p11.ValueObject.GetObject();

						Type t = o.GetType();
						System.Reflection.PropertyInfo pi = t.GetProperty(p12.Name);
						if (pi == null) {
							_lineNumber = _icode.Token.line_n;
							string exceptionText = string.Format("LINE {0}: user property [{1}] is missing", _icode.Token.line_n, p12.Name);
							_processExceptionAndThrow(exceptionText, null, true);
							return null;
						}
						
						// Reading needs every ObjectAccessRights attribute on the class to grant
						// Read; without a callback no check is made.
						if (_checkAccessRightsEvent != null) {
							IEnumerable<Attribute> attributes = t.GetCustomAttributes(typeof(ObjectAccessRights));
							foreach (Attribute a in attributes) {
								ObjectAccessRights objRights = (ObjectAccessRights)a;
								if (!(bool)_checkAccessRightsEvent(objRights, objRights.Read)) {
									_lineNumber = _icode.Token.line_n;
									string exceptionText = string.Format("LINE {0}: user does not have 'read' rights to class [{1}]", _icode.Token.line_n, t.Name);
									_processExceptionAndThrow(exceptionText, null, true);
									return null;									
								}
							}
						}
						
						Type ptype = pi.PropertyType;
						if (ptype == typeof(string)) {
							string s = (string)pi.GetValue(o);
							p13.ValueObject = new MemoryObjectMorph(s);
						} else
						if (ptype == typeof(int) || ptype == typeof(short) || ptype == typeof(long)) {
							// Convert.ToInt32 throws OverflowException for a long property value
							// outside int range.
							int i = Convert.ToInt32(pi.GetValue(o));
							p13.ValueObject = new MemoryObjectMorph(i);
						} else
						if (ptype == typeof(byte)) {
							byte b = (byte)pi.GetValue(o);
							p13.ValueObject = new MemoryObjectMorph(b);
						} else
						if (ptype == typeof(char)) {
							char c = (char)pi.GetValue(o);
							p13.ValueObject = new MemoryObjectMorph(c);
						} else
						if (ptype == typeof(bool)) {
							bool b = (bool)pi.GetValue(o);
							p13.ValueObject = new MemoryObjectMorph(b);
						} else
						if (ptype == typeof(double)) {
							double d = (double)pi.GetValue(o);
							p13.ValueObject = new MemoryObjectMorph(d);
						} else
						if (ptype == typeof(float)) {
							float f = (float)pi.GetValue(o);
							p13.ValueObject = new MemoryObjectMorph(f);
						} else
						if (ptype == typeof(DateTime)) {
							DateTime d = (DateTime)pi.GetValue(o);
							p13.ValueObject = new MemoryObjectMorph(d);
						} else {
							_lineNumber = _icode.Token.line_n;
							string exceptionText = string.Format("LINE {0}: user property [{1}] object type is not recognized", _icode.Token.line_n, p12.Name);
							_processExceptionAndThrow(exceptionText, null, true);
							return null;
						}
						symbol = p13;
						break;
					}
				}
			}
		}
		
		if (bCheckValue) {
			// The host value is copied into a new MemoryObjectMorph when the symbol is read
			// without a value. A name the host never set leaves the symbol empty.
			if (symbol.ValueObject == null && symbol.ExternalSymbol) {
				ObjectProperty obj = null;
				if (_externalObjects != null) {
					if (!_externalObjects.TryGetValue(symbol.Name, out obj))
						obj = null;
				}
				if (obj != null) {
					MemoryObjectMorph mom = obj.Object;
					symbol.ValueObject = new MemoryObjectMorph(mom);
				}
			}
			
			// In a when clause an operand without a value makes the rule false and ends the run;
			// callers receive null.
			if (symbol.ValueObject == null && _whenClauseActive) {
				_jumpToEnd();
				return null;
			}
		}
		
		return symbol;
	}
	
	/// <summary>
	/// Clears stepping, run and built-in state, and clears _initialized and _configProcessed so the
	/// next Initialize repeats the full preparation. Unlike Reset it keeps the loaded tokens and
	/// constants.
	/// </summary>
	protected void _reset()
	{
		_bRuntimeOnly = false;
		_executedCount = 0;
		_singleStep = false;
		_addSymbols = false;
		_singleStepByLine = false;
		_stoppedAtBreakpoint = false;
		_initialized = false;
		_return = false;
		_returnValue = null;
		_icode = null;
		_newObjectCount = 0;
		_runningObject = null;

		_okToRun = false;
		_configProcessed = false;
		
		_builtInConsole = null;
		_builtInConverter = null;
		_builtInStringObject = null;
		_builtInMathObject = null;
		_builtInDatabaseObject = null;
		_builtInNumberObject = null;
		_builtInMiscObject = null;
		_builtInDateObject = null;
		_builtInUserObject = null;
		_builtInLocalStorageObject = null;
		_builtInJsonObject = null;
	}

	protected void _makePublicName(string p, long off, int seg, int comm)
	{
	}
	protected int _getLocalSymbol(SYMBOL local_sym)
	{
		return 0;
	}
	protected void _makeFunctionFrame(int func)
	{
	}
	protected void _formatTextObj(string pText, int len)
	{
	}
	protected int _fillInArgumentsObj(int func)
	{
		return 0;
	}
	protected int _fillInOperandObj(SYMBOL sym_p, int func)
	{
		return 0;
	}
	protected void _pushArgument(long v, int m)
	{
	}
	
	protected bool _generateCondJumpObj(int num, string str, int flag)
	{
		return true;
	}	
	protected void _makeJumpInstr(int instr, long addr)
	{
	}
	protected void _makeCallInstr(int instr, long addr)
	{
	}
	protected void _makePostCallObj(int num)
	{
	}
	protected void _decideOnMathObj(SYMBOL t, SYMBOL s)
	{
	}
	/// <summary>
	/// Walks tokens from startInx to endInx and binds every operand to a shared symbol. On the
	/// first pass it backs up each token, creates the module's running object and registers
	/// functions with their end index. Unless optimization is off, it also folds negated literals
	/// and rewrites comparisons with null. In resetting mode it stops at the module token. Every
	/// token it processes is marked BackEndActive.
	/// </summary>
	protected bool _allocateVariables(bool bResetting, int startInx, int endInx)
	{
		// Maps an MTH$ temporary to the negative constant that replaced it, so later tokens read
		// the constant directly. An entry is dropped as soon as a later token writes that
		// temporary again as its result.
		Dictionary<string,SilSymbol> constants = new Dictionary<string, SilSymbol>();
		// Optimization stays on unless the user symbol RE_Optimizer is exactly "OFF"; any other
		// value leaves it on.
		bool bOptimize = (Utilities.GetUserSymbol("RE_Optimizer") == "OFF" ? false : true);
		bool bOptimizeSum = false;
		bool bFoundReturn = false;
		FunctionInfo functionInfo = null;
		for (int inx = startInx; inx < endInx; inx++) {
			SilToken icode = _icodeStack[inx];
			
			if (!_initialized) {
				// Saves the token's original operands and type so _restoreIcodeState can undo the
				// rewrites below; this is done only on the first pass.
				icode.Backup();
				if (constants.Count > 0) {
					if (icode.Token.res != null && icode.Token.res.Name.StartsWith("MTH$")) {
						SilSymbol existing;
						if (constants.TryGetValue(icode.Token.res.Name, out existing)) {
							constants.Remove(icode.Token.res.Name);
						}
					}
				}
			}
			
			// Reset manually
			if (functionInfo != null && inx >= functionInfo.EndingIndex) {
				// Tokens from EndingIndex onward are outside the current function, so their
				// symbols go to object scope again.
				functionInfo = null;
			}
			
			switch (icode.Token.type) {
			case TokenType.type_module:
				_execIP = inx;	// Pretend that we are being executed from here !
				if (bResetting)
					return true;
				
				// The root object takes the module token's symbol and source file name. Its value
				// is marked constant, so the module cannot be an assignment target.
				_runningObject = new SilObject(++_symbolCount, icode.Token.sym, true);
				_runningObject.SourceFileName = icode.Token.op1.Name;
				_runningObject.BackEndActive = true;
				_runningObject.InitializeStackFrame(null);
				_runningObject.ObjectFrame.Root = true;
				_runningObject.ValueObject = new MemoryObjectMorph(_runningObject.Name, (SymbolDataType)icode.Token.sym.Symbol.sym_data_type);
				_runningObject.ValueObject.Constant = true;
				icode.Token.sym = _runningObject;
				break;
			
			case TokenType.type_rule:
				_runningObject.ValueObject.SetValue(icode.Token.sym.Name, (string)null);
				break;
				
			case TokenType.type_function:
				// The token just before a function header holds the jump over its body. The jump
				// target number minus one is the list index of the first token after the body; for
				// example, a jump to token 120 gives EndingIndex 119. A second function with the
				// same unique name throws at Add.
				functionInfo = new FunctionInfo(icode, inx, _runningObject);
				_functions.Add(functionInfo.UniqueName, functionInfo);
				icode.Token.sym.Icode = icode;
				icode.FunctionInfo = functionInfo;
				
				SilToken tEnd = _icodeStack[inx - 1];
				SilJump icodeN = tEnd.Token.jump_TF_label;
				functionInfo.EndingIndex = icodeN.jumpToTrue != 0 ? icodeN.jumpToTrue - 1 : icodeN.jumpToFalse - 1;
				break;
				
			case TokenType.type_parameter:
				// Numbers each parameter with the next parameter index of the enclosing function.
				icode.NumericValue = functionInfo.NextParameterIndex;
				break;
				
			case TokenType.type_no_op:
				break;
				
			case TokenType.type_jump:
				// This rewrite needs a first pass, optimization on and bFoundReturn set.
				if (_initialized)
					break;
				if (!bOptimize)
					break;
				if (!bFoundReturn)
					break;

				// Example:
				//		(#	323 [in_icodeLine 25] function NOAPPW [optimGrp 0] [ident MTH$SLASH_1] [missing 0] [skip 0] )
				//		(#	324 [in_icodeLine 25] LT ident [optm c0:r0:rn0] [optm c0:r0:rn0] ident [optimGrp 0] [MTH$PR_STAT_1] [ident MTH$RESULT_3] [T=325 F=327])
				//		(#	325 [in_icodeLine 25] return [function NOAPPW] [optimGrp 0] [YES] )
				//		(#	326 [in_icodeLine 25] end [function NOAPPW] [optimGrp 0])
				//		(#	327 [in_icodeLine 26] LT ident [optm c0:r0:rn0] [optm c0:r0:rn0] ident [optimGrp 0] [MTH$OFILE_2] [ident MTH$RESULT_4] [T=328 F=331])
				//		(#	328 [in_icodeLine 26] return [function NOAPPW] [optimGrp 0] [YES] )
				//		(#	329 [in_icodeLine 26] end [function NOAPPW] [optimGrp 0])
				//		(#	330 [in_icodeLine 26] SLASH ident [optm c0:r0:ru0] [optm c0:r0:rn0] NULL1 [optimGrp 0] [MTH$SLASH_1] [ident MTH$OFILE_2] [TRUE])
				// Added from icode  325:
				//		(#	331 [in_icodeLine 27] end [function NOAPPW] [optimGrp 0])
				//		(#	332 [in_icodeLine 27] SUM ident [optm c0:r0:ru0] [optm c0:r0:rn0] NULL1 [optimGrp 0] [MTH$SLASH_1] [ident MTH$OFILE_2] [ident MTH$RESULT_4])
				// Note: no 333 !!!
				
				SilJump jump = icode.Token.jump_TF_label;
				// The target comes from jumpToTrue, or from jumpToFalse when no true target is
				// set. The jump is turned into a return only when the token there is a return or
				// an end with no symbol.
				int jumpEND = jump.jumpToTrue != 0 ? jump.jumpToTrue : jump.jumpToFalse;
				SilToken tret = _icodeStack[jumpEND];
				if (tret.Token.type != TokenType.type_return && tret.Token.type != TokenType.type_end)
					break;
				if (tret.Token.sym != null)
					break;
				
				icode.Token.type = TokenType.type_return;
				break;
				
			default:
				if (!_initialized) {
					// A negate of a literal into an MTH$ temporary is folded. The literal's name
					// gains a leading minus and is bound as a new constant, so 5 becomes the
					// constant -5. Later uses of the temporary are pointed at that constant, and
					// the negate itself becomes a no-op.
					if (bOptimize && icode.Token.type == TokenType.type_negate) {
						SilSymbol p11 = icode.Token.op1;
						SilSymbol p13 = icode.Token.res;
						if (p13.Name.StartsWith("MTH$") && p11.Symbol.sym_type == (int)TokenType.type_const) {
							p11.Name = string.Format("-{0}", p11.Name);
							icode.Token.op1 = _allocateVariable(functionInfo, icode.Token.op1, icode);
							if (icode.Token.op1 != null)
								icode.Op1Backup.Constant = icode.Token.op1.IsConstant();
							
							SilSymbol existing;
							
							if (!constants.TryGetValue(p13.Name, out existing)) {
								constants.Add(p13.Name, icode.Token.op1);
							}
							
							icode.Token.type = TokenType.type_no_op;
							break;
						}
					}
				
					// Replaces any operand that names a folded temporary with the constant
					// recorded for it.
					if (constants.Count > 0) {
						if (icode.Token.op1 != null) {
							SilSymbol symValue;
							if (constants.TryGetValue(icode.Token.op1.Name, out symValue))
								icode.Token.op1 = symValue;
						}
						if (icode.Token.op2 != null) {
							SilSymbol symValue;
							if (constants.TryGetValue(icode.Token.op2.Name, out symValue))
								icode.Token.op2 = symValue;
						}
						if (icode.Token.res != null) {
							SilSymbol symValue;
							if (constants.TryGetValue(icode.Token.res.Name, out symValue))
								icode.Token.res = symValue;
						}
						if (icode.Token.sym != null) {
							SilSymbol symValue;
							if (constants.TryGetValue(icode.Token.sym.Name, out symValue))
								icode.Token.sym = symValue;
						}
					}
								
					if (bOptimize) {
						if (bOptimizeSum && icode.Token.res != null && icode.Token.res.Name.StartsWith("MTH$")) {
							if ((inx + 1) < endInx) {
								SilToken tnext = _icodeStack[inx + 1];
								if (tnext.Token.type == TokenType.type_assign && tnext.Token.op2 != null) {
									if (tnext.Token.op2.Name == icode.Token.res.Name) {
										icode.Token.res = tnext.Token.op1;
										tnext.Token.type = TokenType.type_no_op;
									}
								}
							}
						}
					}
						
					// An == or != test against the null literal becomes type_if_null, with the
					// other operand in op1 and op2 cleared; 'x == null' and 'null == x' both end
					// with x in op1.
					if (icode.Token.type == TokenType.type_if) {
						if (icode.Token.op == (int)SymbolDataValue.val_eq || icode.Token.op == (int)SymbolDataValue.val_ne) {
							if ((icode.Token.op2.Symbol.sym_flags & (long)SymbolFlags.sym_dattyp_null) != 0) {
								icode.Token.op2 = null;
								icode.Token.type = TokenType.type_if_null;
							} else {
								if ((icode.Token.op1.Symbol.sym_flags & (long)SymbolFlags.sym_dattyp_null) != 0) {
									icode.Token.op1 = icode.Token.op2;
									icode.Token.op2 = null;
									icode.Token.type = TokenType.type_if_null;
								}
							}
						}
					}
				}
				
				// A slot is bound unless its backup already marks it as constant, and the flag is
				// then taken from the bound symbol. Constants are therefore bound once, while
				// variables are resolved again on every pass.
				if (!icode.Op1Backup.Constant) {
					icode.Token.op1 = _allocateVariable(functionInfo, icode.Token.op1, icode);
					if (icode.Token.op1 != null)
						icode.Op1Backup.Constant = icode.Token.op1.IsConstant();
				}
				if (!icode.Op2Backup.Constant) {
					icode.Token.op2 = _allocateVariable(functionInfo, icode.Token.op2, icode);
					if (icode.Token.op2 != null)
						icode.Op2Backup.Constant = icode.Token.op2.IsConstant();
				}
				if (!icode.ResBackup.Constant) {
					icode.Token.res = _allocateVariable(functionInfo, icode.Token.res, icode);
					if (icode.Token.res != null)
						icode.ResBackup.Constant = icode.Token.res.IsConstant();
				}
				if (!icode.SymBackup.Constant) {
					icode.Token.sym = _allocateVariable(functionInfo, icode.Token.sym, icode);
					if (icode.Token.sym != null)
						icode.SymBackup.Constant = icode.Token.sym.IsConstant();
				}
				break;
			}
			icode.BackEndActive = true;
		}
		return true;
	}
	/// <summary>
	/// Returns the shared symbol for an operand, creating it on first sight. String literals go to
	/// _constantsText, and numeric or boolean constants to _constantsNumeric, each keyed by its
	/// text and given a constant value built from that text. Other names live in the current
	/// function's frame or, outside any function, in the running object's frame. A null operand
	/// returns null.
	/// </summary>
	protected SilSymbol _allocateVariable(FunctionInfo funcInfo, SilSymbol sym, SilToken icode)
	{
		if (sym == null)
			return null;
			
		bool bGlobalScope = false;
		Dictionary<string, SilSymbol> symbols = null;
		SilSymbol symp = null;
		
		if (sym.Symbol.sym_type == (int)TokenType.type_string_con) {
			bGlobalScope = true;
			symbols = _constantsText;
		} else
		if (sym.Symbol.sym_type == (int)TokenType.type_const || sym.Symbol.sym_data_type == (int)SymbolDataType.sym_dattyp_con || sym.Symbol.sym_data_type == (int)SymbolDataType.sym_dattyp_boolean) {
			bGlobalScope = true;
			symbols = _constantsNumeric;
		} else if (funcInfo != null) {
			symbols = funcInfo.FunctionFrame.Symbols;
		} else {
			symbols = _runningObject.ObjectFrame.Symbols;
		}
		
		string symName;
		if (sym.ExternalSymbol) {
			// The name keeps the characters between a two-character prefix and one trailing
			// character; a name of length 8 keeps the 5 characters starting at index 2. The symbol
			// is renamed to match.
			symName = sym.Name.Substring(2, sym.Name.Length - 3);
			sym.SetName(symName, true);
		} else {
			symName = sym.Name;
		}
		
		// Function symbols are keyed with their argument count, so f called with 2 arguments is
		// stored as f_2, and calls with different counts resolve to different entries.
		if ((sym.Symbol.sym_flags & (long)SymbolFlags.sym_dattyp_func) != 0) {
			symName = string.Format("{0}_{1}", sym.Name, icode.Token.num_of_arg);
		}
	
		if (funcInfo != null && !bGlobalScope) {
				symp = funcInfo.FindSymbol(sym);
				// a name the function does not hold, known globally or used by the top level, is that global
				if (symp == null && icode.Token.type != TokenType.type_parameter && !symName.StartsWith("MTH$") && !symName.StartsWith("REL$")
					&& (_runningObject.ObjectFrame.Symbols.TryGetValue(symName, out symp) || _usedAtTopLevel(symName))) {
					funcInfo = null;
					symbols = _runningObject.ObjectFrame.Symbols;
				}
		} else {
			// Outside a function, or for a constant, the pool or object frame is searched by the
			// computed key.
			if (!symbols.TryGetValue(symName, out symp)) {
				symp = null;
			}
		}
		
		if (symp == null) {
			// New symbols take the next ID. Variables are owned by the function or object frame
			// they were found for, and constants by no frame.
			symp = new SilSymbol(++_symbolCount, sym, true);
			symp.BackEndActive = true;
		
			if (!bGlobalScope) {
				if (funcInfo != null) {
					symp.OwnerFrame = funcInfo.FunctionFrame;
				} else {
					symp.OwnerFrame = _runningObject.ObjectFrame;
				}
			} else {
				// The literal $EMPTY_STRING$ becomes an empty string, and boolean literals true
				// and false become "1" and "0" before the constant value is built.
				string forcedValue = sym.Name;
				if (sym.Symbol.sym_type == (int)TokenType.type_string_con) {
					if (forcedValue == "$EMPTY_STRING$")
						forcedValue = string.Empty;
				} else {
					if (sym.Symbol.sym_data_type == (int)SymbolDataType.sym_dattyp_boolean) {
						forcedValue = forcedValue == "true" ? "1" : "0";
					}
				}

				if ((sym.Symbol.sym_flags & (long)SymbolFlags.sym_dattyp_null) != 0) {
					symp.ClearValue();
				
				} else {
					symp.ValueObject = new MemoryObjectMorph(forcedValue, (SymbolDataType)sym.Symbol.sym_data_type);
					symp.ValueObject.Constant = true;
				}
			}
			
			// Function-scoped names are allocated through FunctionInfo. All others are added to
			// the selected dictionary, and object-level MTH$ temporaries are also listed in the
			// frame's MathVariables.
			if (funcInfo != null && !bGlobalScope) {
				funcInfo.AllocateVariable(symp);
			} else {
				symbols.Add(symName, symp);
				if (symp.Name.StartsWith("MTH$")) {
					symp.MathVariable = true;
					_runningObject.ObjectFrame.MathVariables.Add(symName, symp);
				}
			}
		}
		return symp;
	}
	/// <summary>
	/// Scans tokens outside function bodies for a non-string operand with this name. At a function
	/// header it skips the body: the target number minus 2 plus the loop increment lands on the
	/// target's index. For example, a jump to token 80 sets inx to 78, and the next pass reads
	/// index 79, which is token 80.
	/// </summary>
	protected bool _usedAtTopLevel(string name)
	{
		for (int inx = 0; inx < _icodeStack.Count; inx++) {
			SilToken icode = _icodeStack[inx];
			if (icode.Token.type == TokenType.type_function) {	// skip to the end of the function
				SilJump icodeN = _icodeStack[inx - 1].Token.jump_TF_label;
				inx = (icodeN.jumpToTrue != 0 ? icodeN.jumpToTrue : icodeN.jumpToFalse) - 2;
				continue;
			}
			foreach (SilSymbol sym in new SilSymbol[] { icode.Token.op1, icode.Token.op2, icode.Token.res, icode.Token.sym })
				if (sym != null && sym.Symbol.sym_type != (int)TokenType.type_string_con && sym.Name == name)
					return true;
		}
		return false;
	}
	/// <summary>
	/// Restores each token in the range from the state saved by Backup.
	/// </summary>
	protected void _restoreIcodeState(int startInx, int endInx)
	{
		for (int inx = startInx; inx < endInx; inx++) {
			SilToken icode = _icodeStack[inx];
			icode.Restore();
		}
	}
	/// <summary>
	/// Unwinds what the earlier run left behind. Frames of the running object and of each caller
	/// are released in turn, keeping only the root frame of the object that has no caller, and that
	/// object becomes _runningObject. It then clears the watch list and the stepping, return and
	/// position state, and zeroing _executedCount makes the next Execute a fresh run.
	/// </summary>
	protected bool _resetCallStack()
	{
		// Release frames in all object before the initial one
		while (true) {
			SilObject objCaller = _runningObject.GetCaller();
			StackFrame sf = _runningObject.StackFrames.Peek(-1);
			while (sf != null) {
				SilObject objTarget = sf.OwnerObject;
				sf = objTarget.StackFrames.ReleaseStackFrame(objCaller != null);
				if (objCaller == null) {
					// Since no caller, we are in the initial frame
					if (objTarget.StackFrames.Count == 1)
						sf = null;
				}
			}
			_runningObject.StackFrames.CleanUp();
			if (objCaller == null)
				break;
			_runningObject = objCaller;
		}

		ClearWatchList();
		
		_executedCount = 0;
		_singleStep = false;
		_addSymbols = false;
		_singleStepByLine = false;
		_stoppedAtBreakpoint = false;
		_return = false;
		_returnValue = null;
		_icode = null;
		_newObjectCount = 0;
		_lastLineNumber = 0;
		_lineNumber = 0;
		return true;
	}
	
	/// <summary>
	/// Links each switch block to a SilSwitchStatement. After a switch_start, case and default
	/// tokens whose back_ref equals the open statement's SwitchIndex + 1 are collected. The switch
	/// token gets the statement in its mask and the preceding token's symbol as the argument.
	/// switch_end returns to the enclosing block. Only the innermost open statement is compared, so
	/// tokens of a nested switch never attach to the outer one.
	/// </summary>
	protected void _adjustSwitchStatements()
	{
		Stack<SilSwitchStatement> switches = new Stack<SilSwitchStatement>();
		SilSwitchStatement p = null;
		for (int i = 0; i < _icodeStack.Count; i++) {
			SilToken icode = _icodeStack[i];
			if (icode.Token.type == TokenType.type_switch_start) {
				p = new SilSwitchStatement(i);
				switches.Push(p);
				continue;
			}
			
			if (p == null || icode.Token.back_ref != p.SwitchIndex + 1)
				continue;
			
			switch (icode.Token.type) {
			case TokenType.type_case:
				p.Cases.Add(icode);
				break;
				
			case TokenType.type_default:
				p.Default = icode;
				break;
			
			case TokenType.type_switch:
				icode.Token.mask = p;
				SilToken tp = _icodeStack[i - 1];
				p.Argument = tp.Token.sym;
				break;
				
			case TokenType.type_switch_end:
				switches.Pop();
				if (switches.Count == 0)
					p = null;
				else
					p = switches.Peek();
				break;
			}
		}
	}
	
	protected void loadConfiguration()
	{
	}
	
	/// <summary>
	/// Without XML formatting, only the eight known commands set Result.ResultType and everything
	/// else is dropped. With formatting on, it appends an execution element holding the command,
	/// the token's number and line, call depth and IP, an optional attribute-encoded message and
	/// the watch list as escaped text. icode defaults to the current token.
	/// </summary>
	protected void _sendNotification(string cmd, string errorText = null, SilToken icode = null, bool addToWatchList = false)
	{
		if (!_formatResultXml) {
			if (cmd == ELLEVO_SINGLE_STEP_TRIGGER) {
				_result.ResultType = SilResult.ExecutionResultType.singleStepTrigger;
			} else if (cmd == ELLEVO_BREAKPOINT_TRIGGER) {
				_result.ResultType = SilResult.ExecutionResultType.breakpointTrigger;
			} else if (cmd == ELLEVO_END_OF_EXECUTION) {
				_result.ResultType = SilResult.ExecutionResultType.endOfExecution;
			} else if (cmd == ELLEVO_EXCEPTION_THROWN) {
				_result.ResultType = SilResult.ExecutionResultType.exceptionThrown;
			} else if (cmd == ELLEVO_EXECUTION_STOPPED) {
				_result.ResultType = SilResult.ExecutionResultType.executionStopped;
			} else if (cmd == ELLEVO_RULE_WHEN_FALSE) {
				_result.ResultType = SilResult.ExecutionResultType.ruleWhenIsFalse;
			} else if (cmd == ELLEVO_RULE_WHEN_TRUE) {
				_result.ResultType = SilResult.ExecutionResultType.ruleWhenIsTrue;
			} else if (cmd == ELLEVO_RULE_THEN_EXECUTED) {
				_result.ResultType = SilResult.ExecutionResultType.ruleThenExecuted;
			}
			return;
		}
		
		if (icode == null)
			icode = _icode;

		string icodeAttr = string.Empty;
		string lineAttr = string.Empty;
		string callSpAttr = string.Empty;
		string execIpAttr = string.Empty;
		if (icode != null) {
			icodeAttr = string.Format(" icode=\"{0}\"", icode.Token.icode_record_n);
			lineAttr = string.Format(" line=\"{0}\"", icode.Token.line_n);
			callSpAttr = string.Format(" callSP=\"{0}\"", _callSP);
			execIpAttr = string.Format(" execIP=\"{0}\"", _execIP);
			
			// Compute variables of interest here !!!
			if (addToWatchList && _initialized) {
				if (icode.Token.type != TokenType.type_module) {	// We skip this type
					for (int i = icode.Token.icode_record_n - 1; i < _icodeStack.Count; i++) {
						SilToken ic = _icodeStack[i];
						if (ic.Token.line_n != icode.Token.line_n)
							break;
						_addSymbolToWatchList(ic.Token.op1);
						_addSymbolToWatchList(ic.Token.op2);
						_addSymbolToWatchList(ic.Token.res);
						_addSymbolToWatchList(ic.Token.sym);
					}
				}
			}
		}

		StringBuilder sb = new StringBuilder();
		if (_watchList.Count > 0) {
			sb.Append("<watchList>");
			foreach (SilSymbol s in _watchList.Values) {
				s.Format(sb, s.Name);
			}
			sb.Append("</watchList>");
		}

		string errorTextAttr = string.Empty;
		if (errorText != null) {
			// HtmlAttributeEncode escapes quotes and ampersands so the message cannot break the
			// attribute.
			errorTextAttr = string.Format(" errMsg=\"{0}\"", HttpUtility.HtmlAttributeEncode(errorText));
		}
		
		string watchList = string.Empty;
		string watchListEncoded = HttpUtility.HtmlEncode(sb.ToString());
		
		AddStatusOutput(string.Format("<execution><cmd name=\"{0}\"{1}{2}{3}{4}{5}/>{6}{7}</execution>",
			cmd, icodeAttr, lineAttr, callSpAttr, execIpAttr, errorTextAttr, watchList, watchListEncoded));
	}
	
	/// <summary>
	/// Linear search that returns the first token on the line, or null when no token has it.
	/// </summary>
	protected SilToken _findIcodeByLine(int line)
	{
		for (int inx = 0; inx < _icodeStack.Count; inx++) {
			SilToken icode = _icodeStack[inx];
			if (icode.Token.line_n == line)
				return icode;
		}
		return null;
	}
	
	/// <summary>
	/// Only identifiers are watched, and constants are skipped. A symbol already present keeps its
	/// existing entry.
	/// </summary>
	protected void _addSymbolToWatchList(SilSymbol sym)
	{
		if (sym == null)
			return;

		if (sym.Symbol.sym_type == (int)TokenType.type_ident) {	// We skip constants
			string symID = sym.ID.ToString();
			SilSymbol watchedSym = null;
			if (!_watchList.TryGetValue(symID, out watchedSym)) {
				_watchList.Add(symID, sym);
			}
		}
	}
	
	/// <summary>
	/// Routes an error or a script throw to the nearest try/catch. Without one, it returns false
	/// when handling a runtime exception so Execute reports it; otherwise it records
	/// errcode_throw_statement, notifies and throws. With one, it ends that try block and unwinds
	/// to its frame. If a catch index exists, it trims the call stack, fills the catch variable and
	/// jumps. It returns true whenever a frame was found.
	/// </summary>
	protected bool _processExceptionAndThrow(string pText, SilSymbol symbol, bool bFindTryCatch, bool bHandlingException = false)
	{
		StackFrame sf = bFindTryCatch ? _findTryCatchFrame() : null;
		
		if (sf == null) {
			if (bHandlingException)		// This is a system exception !!!
				return false;
			
			SetError(ErrorCodes.errcode_throw_statement, pText);
			_sendNotification(ELLEVO_EXCEPTION_THROWN, pText);
			CloseEverything(true);
		}
		
		StackTryCatch eb = sf.TryCatch;
		int inx_try = eb._try;
		int inx_catch = eb._catch;
		int sp_call = eb._sp;
		
		MemoryObjectMorph thrown = symbol != null ? symbol.ValueObject : null;	// closing a function's frame clears its values
		sf.EndTryCatch();
		_closeStackFramesBeforeCatch(sf);
		if (inx_catch != -1) {
			// Pops entries until the call stack is back at the depth saved when the try block
			// began.
			while (_callSP > sp_call)
				_popFromCallStack();
			
			// The catch token's number is inx_catch, so its list index is inx_catch - 1, and its
			// symbol is the catch variable.
			SilToken icode = _icodeStack[inx_catch - 1];
			SilSymbol symBlock = icode.Token.sym;
			
			// The catch variable receives the thrown value when a symbol with a value was thrown.
			// Otherwise it receives the message text, either in a new value or written into the
			// existing one.
			if (symBlock != null) {
				if (symbol != null) {
					if (thrown != null) {
						if (symBlock.ValueObject == null) {
							symBlock.ValueObject = new MemoryObjectMorph(thrown);
						} else {
							symBlock.ValueObject.Value(thrown);
						}
					} else {
						if (symBlock.ValueObject == null) {
							symBlock.ValueObject = new MemoryObjectMorph(pText);
						} else {
							symBlock.ValueObject.Value(pText);
						}
					}
				} else {
					if (symBlock.ValueObject == null) {
						symBlock.ValueObject = new MemoryObjectMorph(pText);
					} else {
						symBlock.ValueObject.Value(pText);
					}
				}
			}
			// Jumping to inx_catch + 1 makes the next fetch return the token right after the catch
			// token.
			this._jumpToNextIcode(inx_catch + 1);
		}

		return true;
	}
#endregion
}

}

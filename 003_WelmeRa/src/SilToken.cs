/*
 * Wraps one TOKEN record for the runtime, adding a literal number or object value, a breakpoint
 * flag, and a save/restore mechanism for the token's four symbol operands. Serialize writes the
 * token as a <token> element with one <elem name value> child per field, and DeSerialize reads
 * such children back into the same TOKEN, building symbols through SilSymbol.Format and UnFormat.
 * Backup must run before Restore: the first Backup snapshots op1, op2, res and sym into
 * SilTokenBackup holders, and each later Restore puts copies of those snapshots back onto the
 * token. The static name tables turn numeric type and operator codes into the text attributes
 * Serialize writes, and SilSwitchStatement groups the argument, cases and default of one switch.
 */
#region Using directives
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows.Forms;
using GenericUtilities;
using System.Xml;
#endregion Using directives

namespace WelmeRa
{
    // Represents and IBMNative token
    //
    public class SilToken : HeapMemoryBase
    {
        /// <summary>
        /// Returns the wrapped TOKEN itself, not a copy, so changes made through it land in the
        /// record that Serialize, Backup and Restore work on.
        /// </summary>
        public TOKEN Token
        {
            get { return _token; }
        }

        /// <summary>
        /// Setting a number also marks the token as a literal; nothing in this class turns Literal
        /// back off, so Literal stays true even if the value is later set to 0.
        /// </summary>
        public int NumericValue
        {
            get { return _numericValue; }
            set { _numericValue = value; _literal = true; }
        }

        /// <summary>
        /// Setting an object value raises the private object flag the way NumericValue raises
        /// Literal; the two flags are separate, so one token can carry both.
        /// </summary>
        public HeapMemoryBase ObjectValue
        {
            get { return _objectValue; }
            set { _objectValue = value; _object = true; }
        }

        /// <summary>
        /// True only after the int constructor ran or NumericValue was assigned.
        /// </summary>
        public bool Literal
        {
            get { return _literal; }
        }

        /// <summary>
        /// Chooses how FormatSymbol writes operand symbols: when true the live symbol formats
        /// itself, when false a freshly built copy is formatted. Restore resets it to the value
        /// captured by Backup.
        /// </summary>
        public bool BackEndActive
        {
            get { return _backEndActive; }
            set { _backEndActive = value; }
        }

        /// <summary>
        /// Holds the BackEndActive value captured by the first Backup and written back by Restore;
        /// setting it directly changes what the next Restore applies.
        /// </summary>
        public bool BackEndActive_Backup
        {
            get { return _backEndActive_backup; }
            set { _backEndActive_backup = value; }
        }

        /// <summary>
        /// Guards Backup so only the first call takes a snapshot; setting it to false lets the next
        /// Backup replace the snapshots, and while it is false Restore does nothing.
        /// </summary>
        public bool BackupDone
        {
            get { return _backupDone; }
            set { _backupDone = value; }
        }

        /// <summary>
        /// The four backup holders are created with the token and never replaced here, so these
        /// getters do not return null; whether a holder carries a usable snapshot is told by its
        /// Active flag.
        /// </summary>
        public SilTokenBackup Op1Backup
        {
            get { return _op1_backup; }
        }

        public SilTokenBackup Op2Backup
        {
            get { return _op2_backup; }
        }

        public SilTokenBackup ResBackup
        {
            get { return _res_backup; }
        }

        public SilTokenBackup SymBackup
        {
            get { return _sym_backup; }
        }

        public FunctionInfo FunctionInfo
        {
            get { return _functionInfo; }
            set { _functionInfo = value; }
        }

        public bool Processed
        {
            get { return _processed; }
            set { _processed = value; }
        }

        /// <summary>
        /// Each constructor stores the runtime, whose SymbolCount is passed to every SilSymbol this
        /// token builds while formatting, parsing, backing up or restoring.
        /// </summary>
        public SilToken(SilRuntimeBase runtime)
        {
            _runtime = runtime;
            _token = new TOKEN();
        }

        /// <summary>
        /// Wraps the given TOKEN by reference, so the caller and this token share one record.
        /// </summary>
        public SilToken(SilRuntimeBase runtime, TOKEN tok)
        {
            _runtime = runtime;
            _token = tok;
        }

        /// <summary>
        /// Literal form: an empty TOKEN plus the number, flagged as literal directly rather than
        /// through NumericValue.
        /// </summary>
        public SilToken(SilRuntimeBase runtime, int val)
        {
            _runtime = runtime;
            _token = new TOKEN();
            _numericValue = val;
            _literal = true;
        }

        /// <summary>
        /// Object form: an empty TOKEN plus the object value; Literal stays false.
        /// </summary>
        public SilToken(SilRuntimeBase runtime, HeapMemoryBase obj)
        {
            _runtime = runtime;
            _token = new TOKEN();
            _object = true;
            _objectValue = obj;
        }

        /// <summary>
        /// Stores the breakpoint flag and a second flag passed with it; IsBreakpoint reports only
        /// the first.
        /// </summary>
        public void SetBreakpoint(bool b, bool bGoto)
        {
            _breakpoint = b;
            _goto = bGoto;
        }

        public bool IsBreakpoint()
        {
            return _breakpoint;
        }

        /// <summary>
        /// Appends one &lt;token&gt; element to bld, with fields written as &lt;elem name value&gt;
        /// children that DeSerialize matches by name, so reading back does not depend on their
        /// order. Values go out as numbers: char fields as their character code and the boolean
        /// new_statement as 1 or 0.
        /// </summary>
        public void Serialize(StringBuilder bld)
        {
            bld.Append("<token>");
             
            // ope_txt stays empty unless the token is a math or relational operator with a
            // positive val.
            string ope_txt = string.Empty;

            if (_token.type == TokenType.type_math)
            {
                // val is 1-based here: val 3 on a math token picks MathOperNames[2], "mul", while
                // val 0 leaves the text empty. A val past the table's 12 entries throws
                // IndexOutOfRangeException.
                if (_token.val > 0)
                    ope_txt = MathOperNames[_token.val - 1];
            }
            else if (_token.type == TokenType.type_relop)
            {
                // Same 1-based lookup in the 23 relational names: val 1 gives "eq", val 10 gives
                // "not". The chosen name becomes the text of the op element, whose value attribute
                // is the separate op field.
                if (_token.val > 0)
                    ope_txt = LogicalOperNames[_token.val - 1];
            }
            // TokenNameText is indexed by the type's integer value, so the text is whatever entry
            // sits at that position; a type value at or beyond the table's length throws
            // IndexOutOfRangeException.
            bld.AppendFormat("<elem name=\"type\" value=\"{0}\" text=\"{1}\"/>", (int)_token.type, TokenNameText[(int)_token.type]);    // [enum Token_names], enum
            bld.AppendFormat("<elem name=\"len\" value=\"{0}\"/>", _token.len);            // [long], number of leading positions to discard
            bld.AppendFormat("<elem name=\"val\" value=\"{0}\"/>", _token.val);            // [ushort], symbol table pointer for ident or lit
            bld.AppendFormat("<elem name=\"prec\" value=\"{0}\"/>", (int)_token.prec);       // [char], left paren precedence
            bld.AppendFormat("<elem name=\"equal\" value=\"{0}\"/>", (int)_token.equal);     // [char], treat as an assign if 1
            bld.AppendFormat("<elem name=\"incrDecrOp1\" value=\"{0}\"/>", _token.incrDecrOp1); // [int], increment op1 if 1, decrement if -1
            bld.AppendFormat("<elem name=\"prefixOp1\" value=\"{0}\"/>", (int)_token.prefixOp1);// [char], 1st char = ++, -- or !
            bld.AppendFormat("<elem name=\"incrDecrOp2\" value=\"{0}\"/>", _token.incrDecrOp2); // [int], increment op1 if 1, decrement if -1
            bld.AppendFormat("<elem name=\"prefixOp2\" value=\"{0}\"/>", (int)_token.prefixOp2);// [char], 1st char = ++, -- or !
            bld.AppendFormat("<elem name=\"incrDecr\" value=\"{0}\"/>", _token.incrDecr);   // [int], increment result if 1, decrement if -1
            bld.AppendFormat("<elem name=\"prefix\" value=\"{0}\"/>", (int)_token.prefix);     // [char], 1st char = ++, -- or ! for res

            // Note: new for __match__ Serialize
            bld.AppendFormat("<elem name=\"op\" value=\"{0}\" text=\"{1}\"/>", _token.op, ope_txt); // [ushort], logical operator for __match__

            bld.AppendFormat("<elem name=\"back_ref\" value=\"{0}\"/>", _token.back_ref); // [long], how many tokens to back up
            bld.AppendFormat("<elem name=\"num_of_arg\" value=\"{0}\"/>",_token.num_of_arg);// arg cnt, also used for BreakPoint data
            bld.AppendFormat("<elem name=\"line_n\" value=\"{0}\"/>", _token.line_n);     // [int], line number in source code
            bld.AppendFormat("<elem name=\"icode_record_n\" value=\"{0}\"/>", _token.icode_record_n); // [int], icode record this token came from
            bld.AppendFormat("<elem name=\"funcType\" value=\"{0}\"/>", (int)_token.funcType);// [BuiltInFunctionType], need to know this at runtime
            bld.AppendFormat("<elem name=\"tok_flags\" value=\"{0}\"/>", _token.tok_flags);// [long],  tok_exists, etc.
            bld.AppendFormat("<elem name=\"tok_data_type\" value=\"{0}\"/>", _token.tok_data_type);// [int], for chk_op_data
            bld.AppendFormat("<elem name=\"tok_data_struc\" value=\"{0}\"/>", _token.tok_data_struc);// [int], for chk_op_data

            // Written as 1 or 0 because DeSerialize compares the number against 1; any other
            // number would read back as false.
            bld.AppendFormat("<elem name=\"new_stm\" value=\"{0}\"/>", _token.new_statement ? "1" : "0");

            // symbol nodes
            FormatSymbol(bld, "op1", _token.op1);
            // Each operand goes through FormatSymbol, which writes a placeholder with type and
            // value 0 when the operand is null, so a missing operand still produces an element
            // under its name.
            FormatSymbol(bld, "op2", _token.op2);
            FormatSymbol(bld, "res", _token.res);
            FormatSymbol(bld, "sym", _token.sym);

               
            // valText adds true and false attributes only when a jump label exists.
            string valText = string.Empty;
            if (_token.jump_TF_label != null)
            {
                valText = string.Format(" true=\"{0}\" false=\"{1}\"", _token.jump_TF_label.jumpToTrue, _token.jump_TF_label.jumpToFalse);
            }

            // The value attribute is the label object's string form, and String.Format writes a
            // null argument as an empty string, so a token without a label still gets this element
            // with value="" and no true/false attributes.
            bld.AppendFormat("<elem name=\"jump_TF_label\" value=\"{0}\"{1}/>", _token.jump_TF_label, valText); // [SilJump *], used by if,while&switch

            bld.Append("</token>");
        }

        /// <summary>
        /// Writes one operand under the element name pSymTitle. The null case produces type 0 and
        /// value 0. With the back end active the symbol writes itself; otherwise a new SilSymbol is
        /// built from it with the runtime's current SymbolCount and that new object is written.
        /// </summary>
        public void FormatSymbol(StringBuilder bld, string pSymTitle, SilSymbol sym)
        {
            if (sym == null)
            {
                bld.AppendFormat("<elem name=\"{0}\" type=\"0\" value=\"0\"/>", pSymTitle);
                return;
            }

            if (_backEndActive)
            {
                sym.Format(bld, pSymTitle);
                return;
            }

            SilSymbol tsym = new SilSymbol(_runtime.SymbolCount, sym, false);
            tsym.Format(bld, pSymTitle);
        }

        /// <summary>
        /// Fills this token's existing TOKEN from the elem children of tokenNode, so fields without
        /// an element keep their current values and unknown names are skipped. convertNames is only
        /// passed on to symbol parsing. A missing or non-numeric value on a numeric field makes
        /// int.Parse throw, leaving the fields read before it already changed.
        /// </summary>
        public bool DeSerialize(XmlNode tokenNode, bool convertNames = false )
        {
            // The relative path "elem" matches direct children only, so elem nodes nested inside
            // another element are not read here.
            XmlNodeList children = tokenNode.SelectNodes("elem");
            if (children != null)
            {
                string name;
                string value;

                foreach (XmlNode elNode in children)
                {
                    // A missing name or value attribute comes back as an empty string; an empty
                    // name matches no case and the element is ignored.
                    name = _getAttribute(elNode, "name");
                    value = _getAttribute(elNode, "value");

                    switch (name)
                    {
                        case "type":
                            _token.type = (TokenType)int.Parse(value);
                            break;
                        case "len":
                            _token.len = int.Parse(value);
                            break;
                        case "val":
                            // The value passes through ushort before landing in the int field, so
                            // in an unchecked context it wraps into 0..65535: 70000 becomes 4464
                            // and -1 becomes 65535.
                            _token.val = (ushort)int.Parse(value);
                            break;
                        case "prec":
                            // Char fields arrive as the character code Serialize wrote and are
                            // cast back, so 43 becomes '+'.
                            _token.prec = (char)int.Parse(value);
                            break;
                        case "equal":
                            _token.equal = (char)int.Parse(value);
                            break;
                        case "incrDecrOp1":
                            _token.incrDecrOp1 = int.Parse(value);
                            break;
                        case "incrDecrOp2":
                            _token.incrDecrOp2 = int.Parse(value);
                            break;
                        case "prefixOp1":
                            _token.prefixOp1 = (char)int.Parse(value);
                            break;
                        case "prefixOp2":
                            _token.prefixOp2 = (char)int.Parse(value);
                            break;
                        case "incrDecr":
                            _token.incrDecr = int.Parse(value);
                            break;
                        case "prefix":
                            _token.prefix = (char)int.Parse(value);
                            break;
                        // str_ptr is taken as raw text; Serialize writes no element with this
                        // name, so reading a token it produced leaves str_ptr unchanged.
                        case "str_ptr":
                            _token.str_ptr = value;
                            break;
                        case "op":
                            _token.op = int.Parse(value);
                            break;
                        case "back_ref":
                            _token.back_ref = int.Parse(value);
                            break;
                        case "num_of_arg":
                            _token.num_of_arg = int.Parse(value);
                            break;
                        case "line_n":
                            _token.line_n = int.Parse(value);
                            break;
                        case "icode_record_n":
                            _token.icode_record_n = int.Parse(value);
                            break;
                        // tok_flags is a long but is read with int.Parse, so only values within
                        // the int range load; larger ones throw OverflowException.
                        case "tok_flags":
                            _token.tok_flags = int.Parse(value);
                            break;
                        case "tok_data_type":
                            _token.tok_data_type = int.Parse(value);
                            break;
                        case "tok_data_struc":
                            _token.tok_data_struc = int.Parse(value);
                            break;
                        case "new_stm":
                            // Only the number 1 gives true; 0 or any other number gives false, and
                            // non-numeric text throws.
                            _token.new_statement = (int.Parse(value) == 1);
                            break;
                        case "op1":
                            // Each operand element is parsed into a new symbol; if UnFormat
                            // reports failure the operand becomes null, replacing whatever was
                            // there.
                            _token.op1 = _unserializeSymbol(elNode, convertNames);
                            break;
                        case "op2":
                            _token.op2 = _unserializeSymbol(elNode, convertNames);
                            break;
                        case "res":
                            _token.res = _unserializeSymbol(elNode, convertNames);
                            break;
                        case "sym":
                            _token.sym = _unserializeSymbol(elNode, convertNames);
                            break;
                        case "funcType":
                            // The number is cast to BuiltInFunctionType without a range check, so
                            // any integer is accepted.
                            _token.funcType = (BuiltInFunctionType)int.Parse(value);
                            break;
                        case "jump_TF_label":
                            // A new SilJump is made whenever this element appears, including the
                            // one written for a null label: missing or unreadable true/false
                            // attributes fall back to 0, so a null label reads back as a label
                            // with 0 for both targets.
                            _token.jump_TF_label = new SilJump();
                            _token.jump_TF_label.jumpToTrue = _getIntAttribute(elNode, "true", 0);
                            _token.jump_TF_label.jumpToFalse = _getIntAttribute(elNode, "false", 0);
                            break;
                    }
                }
            }

            // Reached only when no parse threw; no path returns false.
            return true;
        }

        /// <summary>
        /// Takes the snapshot once: the first call copies the four operands and BackEndActive, and
        /// later calls only keep BackupDone true until it is set back to false. It has to run
        /// before the operands are changed if Restore is to bring them back.
        /// </summary>
        public void Backup()
        {
            if (_backupDone == false)
            {
				_backupSymbol(_token.op1, ref _op1_backup);
				_backupSymbol(_token.op2, ref _op2_backup);
				_backupSymbol(_token.res, ref _res_backup);
				_backupSymbol(_token.sym, ref _sym_backup);
                // Captured with the operands so Restore can return FormatSymbol's mode to the same
                // state.
                _backEndActive_backup = _backEndActive;
            }
            _backupDone = true;
        }

        /// <summary>
        /// Puts the snapshot back without clearing BackupDone, so it can run repeatedly against one
        /// snapshot. Operands whose backup is inactive or constant keep their current value, e.g. a
        /// non-identifier int op1 skipped by Backup keeps whatever was set since.
        /// </summary>
        public void Restore()
        {
            if (_backupDone == true)
            {
				// Each restore builds a new symbol from the backup, so the token never holds the
				// backup holder's own SilSymbol object.
				_restoreSymbol(_op1_backup, ref _token.op1);
				_restoreSymbol(_op2_backup, ref _token.op2);
				_restoreSymbol(_res_backup, ref _token.res);
				_restoreSymbol(_sym_backup, ref _token.sym);
                _backEndActive = _backEndActive_backup;
            }
        }

        /// <summary>
        /// Starts from a blank symbol made from a null SYMBOL source and lets UnFormat fill it from
        /// the element; returns null when UnFormat returns false.
        /// </summary>
        private SilSymbol _unserializeSymbol(XmlNode elem, bool convertName = false)
        {
            SilSymbol tsym = new SilSymbol(_runtime.SymbolCount, (SYMBOL)null, false);
            if (tsym.UnFormat(elem, this, convertName))
                return tsym;
            return null;
        }

        /// <summary>
        /// Returns an empty string rather than null when the attribute is absent, so the switch in
        /// DeSerialize never sees null.
        /// </summary>
        private string _getAttribute(XmlNode node, string key)
        {
            XmlAttribute attr = node.Attributes[key];
            if (attr == null) return string.Empty;
            return attr.Value;
        }

        /// <summary>
        /// Returns def both when the attribute is absent and when it is not an integer: "12" gives
        /// 12, while "abc" or a missing attribute gives def.
        /// </summary>
        private int _getIntAttribute(XmlNode node, string key, int def = -1)
        {
            XmlAttribute attr = node.Attributes[key];
            if (attr == null) return def;
            // TryParse sets inx to 0 on failure, which is why def is returned explicitly rather
            // than inx.
            int inx = def;
            if(int.TryParse(attr.Value, out inx) == false)
                return def;
            return inx;
        }

        /// <summary>
        /// Fills the existing holder rather than replacing it. A null operand, or a non-identifier
        /// whose data type is int, double or boolean, marks the holder inactive, leaving any older
        /// Symbol and Name in it unused. Every other operand is copied into a new SilSymbol and
        /// marked active.
        /// </summary>
        private void _backupSymbol(SilSymbol src, ref SilTokenBackup dest)
        {
            if (src == null)
            {
                dest.Active = false;
                return;
            }

            // Identifiers are copied whatever their data type; only non-identifiers are tested
            // against the three scalar types below.
            if (src.Symbol.sym_type != (int)TokenType.type_ident)
            {
                if ( (src.Symbol.sym_data_type == (int)SymbolDataType.sym_dattyp_int) ||
                    (src.Symbol.sym_data_type == (int)SymbolDataType.sym_dattyp_double) ||
                    (src.Symbol.sym_data_type == (int)SymbolDataType.sym_dattyp_boolean))
                {
                    dest.Active = false;
                    return;
                }
            }

            dest.Symbol = new SilSymbol(_runtime.SymbolCount, src, false);
            // The name is set on the copy after construction, so the copy carries the source's
            // Name whatever the constructor gave it.
            dest.Name = src.Name;
            dest.Symbol.Name = dest.Name;
            dest.Active = true;
        }

		/// <summary>
		/// Replaces the token's operand reference through ref only for an active, non-constant
		/// backup; otherwise dest keeps its current value.
		/// </summary>
		private void _restoreSymbol(SilTokenBackup src, ref SilSymbol dest)
		{
            if (src.Active == false)
                return; 

            // Nothing in this class sets Constant; it stays false unless set through the public
            // property.
            if (src.Constant == true)
                return;

            dest = new SilSymbol(_runtime.SymbolCount, src.Symbol, false);
            dest.Name = src.Name; 
        }

        /// <summary>
        /// Token type names looked up by Serialize with the integer value of TokenType; entry 0 is
        /// "-", entry 1 "illegal".
        /// </summary>
        public static string[] TokenNameText = new string[] {
            "-", 
            "illegal",
            "accept",
            "begin",
            "by",
            "call",
            "clear",
            "close",
            "common",
            "decr",
            "delete",
            "detach",
            "display",
            "do",
            "else",
            "end",
            "json_object",
            "for",
            "if_start",
            "from",
            "goto",
            "if",
            "incr",
            "alert",
            "prompt",
            "offerror",
            "onerror",
            "open",
            "proc",
            "read",
            "if_end",
            "record",
            "recv",
            "repeat",
            "return",
            "screen",
            "send",
            "select",
            "sleep",
            "start",
            "stop",
            "store",
            "subroutine",
            "then",
            "string_symbol",
            "unlock",
            "until",
            "upcase",
            "for_in",
            "while",
            "write",
            "body",
            "xcall",
            "ident",
            "label",
            "comma",
            "calls",
            "gotox",
            "math",
            "assign",
            "range",
            "argument",
            "subscr",
            "include",
            "colon",
            "jump",
            "define",
            "ifdef",
            "ifndef",
            "endc",
            "function",
            "built_in",
            "out",
            "number",
            "security",
            "format",
            "ob_property",
            "date",
            "input",
            "output",
            "module",
            "is",
            "detach2",
            "execute",
            "raise",
            "cursor",
            "type",
            "rowcount",
            "rollback",
            "commit",
            "sort",
            "loop",
            "stackoff",
            "negate",
            "clear1",
            "exec",
            "window",
            "help",
            "query",
            "order",
            "available",
            "const",
            "relop",
            "lpar",
            "rpar",
            "dot",
            "1_quot",
            "2_quot",
            "string_con",
            "math_res",
            "logic_res",
            "sq_lbrk",
            "sq_rbrk",
            "f_lbrk",
            "f_rbrk",
            "ang_lbrk",
            "ang_rbrk",
            "quest_mark",
            "excl_point",
            "at_sign",
            "carrot",
            "pount_sign",
            "percent",
            "dollar",
            "asterisk",
            "semicolon",
            "backslash",
            "math_round",
            "string2_con",
            "sub_index",
            "retrieve",
            "color",

            "break",
            "continue",
            "relop_and",
            "relop_or",
            "relop_not",

            "insert",
            "update",

            "frame",
            "rowtype",

            "title",
            "procedure",
            "return_2",
            "print",
            "concat",
            "get",
            "in",
            "replace",
            "list",
            "set",
            "next",
            "func_marker",
            "first",
            "as", 
            "create",
            "else_if",
            "puts",
            "save",
            "restore",
            "values",
            "key",
            "last",
            "local_var",
            "where",
            "varchar2", 
            "varchar",
            "exception",
            "forever",
            "cancel",
            "edit",
            "event",
            "setevent",
            "clearevent",
            "close_try",
            "component", 
            "pause", 
            "into",
            "join",
            "with",

            "package",
            "link",
            "math_object",
            "array_object",
            "boolean_object",
            "string_object",
            "date_object",
            "converter_object",
            "func_proc",

            "class",
            "char",
            "size",
            "queue",
            "error_object",
            "var",
            "string",
            "int",
            "float",
            "boolean",

            "throw",
            "catch",
            "finally",
            "try",
            "new",
            "case",
            "default",
            "switch",
            "comment_begin",
            "comment_end",
            "this",
            "document",
            "context",
            "true",
            "false",
            "parameter",
            "null",
            "parseInt",
            "parseFloat",
            "functionLength",
            "xml_document_object",
            "dom_parser_object",
            "database_object",
            "function_name",
            "number_object",
            "number_function",
            "valueOf",
            "typeOf",
            "isNaN",
            "NaN",
            "undefined",
            "when",
            "rule",
            "no_op",
            "object_property",
            "user_object",
            "date_function",
            "switch_start",
            "switch_end",
            "if_null",
            "between",
            "group",
            "union",
            "minus",
            "table",
            "alter",
            "comment",
            "index",
            "unique",
            "exit",
            "grant" ,
            "constant",
            "case_when_start",
            "case_when_end",
            "user_function",
            "functionName",
            "functionRoles",
            "functionRights",
            "functionCount",
            "functionItems",
            "localStorage",
            "regexp_function",
            "regexp_object",
            "functionSearch",
            "functionReplace",
            "functionMatch",
            "string_function",
            "json_function",
            "drop",
            "varray",
            "of",
            "simple_integer",
            };

        /// <summary>
        /// Math operator names in 1-based val order: val 1 is "add", val 12 is "bit_and".
        /// </summary>
        public static string[] MathOperNames = new string[] {
                "add",
                "sub",
                "mul",
                "div",
                "mod",
                "round",
                "clear",
                "format",
                "concat",
                "negate",
                "bit_or",
                "bit_and",
        };

        /// <summary>
        /// Relational and logical operator names, used with the same 1-based val lookup: val 7 is
        /// "or", val 23 is "bit_and".
        /// </summary>
        public static string[] LogicalOperNames = new string[] {
                "eq",
                "ge",
                "le",
                "ne",
                "gt",
                "lt",
                "or",
                "xor",
                "and",
                "not",
                "con",
                "ncon",
                "st",
                "nst",
                "end",
                "nend",
                "btw",
                "nsp",
                "nbtw",
                "incl",
                "nincl",
                "bit_or",
                "bit_and",
        };

        /// <summary>
        /// Entry 0 is "funcTypeInvalid"; Serialize writes funcType only as a number and does not
        /// read this table.
        /// </summary>
        public static string[] BuiltInFunctionNames = new string[]
        {
                "funcTypeInvalid",

                "typeofFunction",
                "NaNValue",
                "undefined",

                "consoleLog",
                "consoleDebug",
                "consoleError",
                "consoleWarn",
                "consoleInfo",
                "consoleProfile",
                "consoleProfileEnd",

                "parseInt",
                "parseFloat",

                "stringLength",
                "stringSubstring",
                "stringSubstr",
                "stringIndexOf",
                "stringLastIndexOf",
                "stringUpperCase",
                "stringLowerCase",
                "charAt",
                "charCodeAt",
                "fromCharCode",
                "includes",
                "localeCompare",
                "match",
                "replace",
                "concat",
                "search",
                "trim",
                "startsWith",
                "endsWith",
                "stringSlice",
                "stringSplit",

                "mathAbs",
                "mathAcos",
                "mathAsin",
                "mathAtan",
                "mathAtan2",
                "mathCeil",
                "mathCos",
                "mathExp",
                "mathFloor",
                "mathLog",
                "mathMax",
                "mathMin",
                "mathPow",
                "mathRandom",
                "mathSin",
                "mathSqrt",
                "mathTan",
                "mathE",
                "mathLN2",
                "mathLN10",
                "mathLOG2E",
                "mathLOG10E",
                "mathPI",
                "mathSQRT1_2",
                "mathSQRT2",

                "dateGetDate",
                "dateGetDay",
                "dateGetFullYear",
                "dateGetHours",
                "dateGetMilliseconds",
                "dateGetMinutes",
                "dateGetMonth",
                "dateGetSeconds",
                "dateGetTime",
                "dateGetTimezoneOffset",
                "dateGetUTCDate",
                "dateGetUTCDay",
                "dateGetUTCFullYear",
                "dateGetUTCHours",
                "dateGetUTCMilliseconds",
                "dateGetUTCMinutes",
                "dateGetUTCMonth",
                "dateGetUTCSeconds",
                "dateGetYear",
                "dateParse",
                "dateSetDate",
                "dateSetFullYear",
                "dateSetHours",
                "dateSetMilliseconds",
                "dateSetMinutes",
                "dateSetMonth",
                "dateSetSeconds",
                "dateSetTime",
                "dateSetUTCDate",
                "dateSetUTCFullYear",
                "dateSetUTCHours",
                "dateSetUTCMilliseconds",
                "dateSetUTCMinutes",
                "dateSetUTCMonth",
                "dateSetUTCSeconds",
                "dateSetYear",
                "dateToDateString",
                "dateToGMTString",
                "dateToISOString",
                "dateToJSON",
                "dateToLocaleDateString",
                "dateToLocaleTimeString",
                "dateToLocaleString",
                "dateToString",
                "dateToTimeString",
                "dateToUTCString",
                "dateUTC",
                "dateValueOf",

                "arrayConcat",
                "arrayIndexOf",
                "arrayJoin",
                "arrayLastIndexOf",
                "arrayLength",
                "arrayPop",
                "arrayPush",
                "arrayReverse",
                "arrayShift",
                "arraySlice",
                "arraySort",
                "arraySplice",
                "arrayToString",
                "arrayUnshift",
                "arrayValueOf",

                "booleanValueOf",

                "parseFromString",
                "getElementsByTagName",

                "xmlLoadFromFile",
                "xmlLoadFromText",
                "selectSingleNode",
                "selectNodes",

                "text",
                "query",
                "nonQuery",

                "isNaNFunction",
                "numericIsNaN",
                "numberFunction",
                "objectProperty",
                "dateFunction",
                "userFunction",
                "promptFunction",

                "functionSlice",
                "functionLength",
                "functionIndexOf",
                "functionLastIndexOf",
                "functionParse",
                "functionConcat",

                "functionName",
                "functionRoles",
                "functionRights",
                "functionCount",
                "functionItems",
                "functionSearch",
                "functionReplace",
                "functionMatch",
                
                "userName",
                "userRoles",
                "userRights",
                "storageSetItem",
                "storageGetItem",
                "storageRemoveItem",
                "storageCount",
                "storageItems",
    
                "regexpFunction",
                "regexpTest",
                "regexpSource",
                "regexpReplace",
                "regexpMatch",
                "regexpFlags",
                "regexpExec",
                "regexpSearch",
    
                "jsonParse",
                "jsonStringify",
                "jsonSearch",
        };

        private bool _backEndActive_backup = false;
        private bool _breakpoint = false;
        private bool _goto = false;
        private bool _clientSide = false;
        private SilTokenBackup _op1_backup = new SilTokenBackup(); // backup is a full copy of a symbol
        private SilTokenBackup _op2_backup = new SilTokenBackup();
        private SilTokenBackup _res_backup = new SilTokenBackup();
        private SilTokenBackup _sym_backup = new SilTokenBackup();
        /// <summary>
        /// Read by FormatSymbol to choose between formatting the live symbol and a copy.
        /// </summary>
        private bool _backEndActive = false;
        /// <summary>
        /// False until the first Backup; Restore checks it before touching any operand.
        /// </summary>
        private bool _backupDone = false;
   
        /// <summary>
        /// Replaced by every constructor, so it is non-null once construction finishes.
        /// </summary>
        private TOKEN _token = null;
        private bool _literal = false;
        private int _numericValue = 0;
        private bool _object = false;
        private HeapMemoryBase _objectValue = null;

        /// <summary>
        /// Used only for its SymbolCount when new SilSymbol objects are built.
        /// </summary>
        private SilRuntimeBase _runtime;
        private FunctionInfo _functionInfo;
        private bool _processed = false;

    }

    /// <summary>
    /// Holds one operand snapshot for SilToken.Backup and Restore: the copied symbol, its name, and
    /// flags telling Restore whether to apply it.
    /// </summary>
    public class SilTokenBackup
    {
        private SilSymbol _sym = null;
        private bool _active = false;
        private bool _constant = false;
        private string _name = string.Empty;

        public SilTokenBackup()
        {
        }

        public SilSymbol Symbol
        {
            get { return _sym; }
            set { _sym = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// True only while Symbol holds a current snapshot; Restore ignores the holder when false,
        /// even if Symbol is non-null.
        /// </summary>
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>
        /// When true Restore skips this holder just as it skips an inactive one.
        /// </summary>
        public bool Constant
        {
            get { return _constant; }
            set { _constant = value; }
        }
    }

    /// <summary>
    /// Collects one switch: the argument symbol, the case tokens in the order added, and the
    /// default token, identified by the index given at construction.
    /// </summary>
    public class SilSwitchStatement
    {
        private SilSymbol _argument = null;             // Switch(argument)
        private SilToken _default = null;               // default token
        private List<SilToken> _listOfCases = new List<SilToken>();
        /// <summary>
        /// -1 only until the constructor stores the given index.
        /// </summary>
        private int _switchIndex = -1;

        public SilSwitchStatement(int switchIndex)
        {
            _switchIndex = switchIndex;
        }

        public int Count
        {
            get
            {
                return _listOfCases.Count;
            }
        }

        /// <summary>
        /// Returns the live list, so callers add cases through it and Count reflects those
        /// additions.
        /// </summary>
        public List<SilToken> Cases
        {
            get
            {
                return _listOfCases;
            }
        }

        public SilSymbol Argument
        {
            get
            {
                return _argument;
            }
            set
            {
                _argument = value;
            }
        }

        /// <summary>
        /// Null until set, so a switch with no default keeps it null.
        /// </summary>
        public SilToken Default
        {
            get
            {
                return _default;
            }
            set
            {
                _default = value;
            }
        }

        public int SwitchIndex
        {
            get
            {
                return _switchIndex;
            }
        }
    }
}

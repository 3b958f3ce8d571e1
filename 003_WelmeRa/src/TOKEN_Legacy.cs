using GenericUtilities;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WelmeRa
{
    /// <summary>
    /// One token, with fields for many token kinds at once; most matter only for some kinds. The
    /// bracketed notes give the native type each field stood for.
    /// </summary>
    public class TOKEN
    {
#region LEGACY __NATIVE TOKEN DEFINITION__
        public TokenType type;      // [enum Token_names], enum
        public int len;             // [long], number of leading positions to discard
        public int val;             // [ushort], symbol table pointer for ident or lit
        public char prec;       // [char], left paren precedence
        public char equal;      // [char], treat as an assign if 1
        public int incrDecrOp1;     // [int], increment op1 if 1, decrement if -1
        public char prefixOp1;	// [char], 1st char = ++, -- or !
        public int incrDecrOp2;     // [int], increment op1 if 1, decrement if -1
        public char prefixOp2;      // [char], 1st char = ++, -- or !
        public int incrDecr;        // [int], increment result if 1, decrement if -1
        public char prefix;        // [char], 1st char = ++, -- or ! for res
        public String str_ptr;    // [char *], used by scanner only

        // Note: new for __match__ Serialize
        public int op;            // [ushort], logical operator for __match__

        public int back_ref;        // [long], how many tokens to back up
        public int num_of_arg;      // [int], member # in a list select statement
        public int line_n;          // [int], line number in source code
        public int icode_record_n;  // [int], icode record this token came from
        public BuiltInFunctionType funcType;    // [BuiltInFunctionType], need to know this at runtime

        public SilSymbol op1;       // [symbol *], for operator
        public SilSymbol op2;       // [symbol *], for operator
        public SilSymbol res;       // [symbol *], for operator
        public SilSymbol sym;       // [symbol *], for operator
        public SilJump jump_TF_label;   // [SilJump *], used by if,while&switch
        public SilSwitchStatement mask;        // [switch_stm *], used by switch

        public long tok_flags;      // [long],  tok_exists, etc.
        public int tok_data_type;   // [int], for chk_op_data
        public int tok_data_struc;  // [int], for chk_op_data
        public char relopTrue;	// [char], for logical relops
        public bool new_statement;
        #endregion LEGACY NATIVE TOKEN DEFINITION__

        /// <summary>
        /// No field is set here, so a new token holds CLR defaults: zero for counts and flags, '\0'
        /// for the char fields, null for strings and symbol, jump and switch references, and the
        /// zero value of TokenType and BuiltInFunctionType.
        /// </summary>
        public TOKEN()
        {
        }
    }
}

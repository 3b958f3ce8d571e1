/*
 * Holds the flat field record for one symbol, built either empty or as a field-by-field copy of
 * another record. A null source takes the same path as the parameterless constructor, so both give
 * the same cleared record. The copy is shallow: sym_data_ptr and sym_stat_ptr end up referring to
 * the same SYMBOL objects as the source.
 */
using GenericUtilities;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WelmeRa
{
    public class SYMBOL
    {
        #region LEGACY __NATIVE SYMBOL DEFINITION__
        public int sym_type;
        public long sym_elem_num;
        public long sym_elem_size;
        public long sym_elem_num2;
        public long sym_data_type2;
        public int sym_line_num;
        public long sym_addr;
        public long sym_rec_off;
        public long sym_def_off;
        public int sym_field_num;
        public long sym_label;
        public SYMBOL sym_data_ptr; // pointer to data in one of Database tables or Windows
        public SYMBOL sym_stat_ptr;
        public long sym_flags;
        public int sym_data_type;
        public SymbolRecStruct sym_data_struc;
        public int sym_len;
        public string sym_name;
        #endregion LEGACY _NATIVE SYMBOL DEFINITION__

        public SYMBOL()
        {
            _clear();
        }

        /// <summary>
        /// Copies every field one to one; a null src gives a cleared record instead of throwing.
        /// </summary>
        public SYMBOL(SYMBOL src)
        {
            if (src == null)
            {
                _clear();
                return;
            }
            sym_type = src.sym_type;
            sym_elem_num = src.sym_elem_num;
            sym_elem_size = src.sym_elem_size;
            sym_elem_num2 = src.sym_elem_num2;
            sym_data_type2 = src.sym_data_type2;
            sym_line_num = src.sym_line_num;
            sym_addr = src.sym_addr;
            sym_rec_off = src.sym_rec_off;
            sym_def_off = src.sym_def_off;
            sym_field_num = src.sym_field_num;
            sym_label = src.sym_label;
            // Only the reference is copied, so changes made inside the pointed-to SYMBOL are seen
            // through both records.
            sym_data_ptr = src.sym_data_ptr;
            sym_stat_ptr = src.sym_stat_ptr;
            sym_flags = src.sym_flags;
            sym_data_type = src.sym_data_type;
            sym_data_struc = src.sym_data_struc;
            sym_len = src.sym_len;
            sym_name = src.sym_name;
        }

        private void _clear()
        {
            sym_type = 0;
            sym_elem_num = 0;
            sym_elem_size = 0;
            sym_elem_num2 = 0;
            sym_data_type2 = 0;
            sym_line_num = 0;
            sym_addr = 0;
            sym_rec_off = 0;
            sym_def_off = 0;
            sym_field_num = 0;
            sym_label = 0;
            sym_data_ptr = null;
            sym_stat_ptr = null;
            sym_flags = 0;
            sym_data_type = 0;
            // sym_data_struc gets sym_data_struct_elem rather than its type's default, and
            // sym_name gets an empty string rather than null, which is why a new record still goes
            // through this method.
            sym_data_struc = SymbolRecStruct.sym_data_struct_elem;
            sym_len = 0;
            sym_name = string.Empty;
        }
    }
}

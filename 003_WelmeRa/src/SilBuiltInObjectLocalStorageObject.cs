namespace WelmeRa
{
    using System.Collections;
    using GenericUtilities;
    using System.Text;

    /// <summary>
    /// Built-in processing for localStorage objects.
    /// </summary>
    public class SilBuiltInLocalStorageObject : SilBuiltInBase
    {
        SilBuiltInObject _items;
        Hashtable _map = new Hashtable();

        /// <summary>
        /// This constructor registers the local storage object.
        /// </summary>
        /// <param name="id">The object identifier.</param>
        /// <param name="runtime">A reference to the SIL runtime engine instance.</param>
        public SilBuiltInLocalStorageObject(int id, SilRuntimeBase runtime) : base(id, runtime)
        {
            _objectType = TokenType.type_localStorage;
            int rand = HouseKeeping.RandomNumber();
            _registeredKey = string.Format("localStorage_object_{0}", rand);
            SetLock();
        }

        /// <summary>
        /// This method executes functions within the local storage object.
        /// The method called is based on the numeric identifier of the built-in function.
        /// </summary>
        /// <param name="funcType">The built-in functions numeric identifier.</param>
        /// <param name="nArgs">The number of arguments.</param>
        /// <param name="res">The results symbol.</param>
        /// <param name="sym">This object.</param>
        /// <returns>true if processing completes successfully.</returns>
        public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol res, SilSymbol sym)
        {
            switch (funcType)
            {
                case BuiltInFunctionType.storageSetItem:
                    SetItem(nArgs);
                    break;

                case BuiltInFunctionType.storageGetItem:
                    GetItem(nArgs, res);
                    break;

                case BuiltInFunctionType.storageRemoveItem:
                    RemoveItem(nArgs);
                    break;

                case BuiltInFunctionType.storageCount:
                    GetCount(nArgs, res);
                    break;

                case BuiltInFunctionType.storageItems:
                    GetItems(nArgs, res);
                    break;
            }
            return true;
        }

        /// <summary>
        /// This method sets a localStorage-item having the given key name to the given value.
        /// Nothing is stored when no value argument is passed.
        /// </summary>
        /// <param name="nArgs">The number of argments.</param>
        public void SetItem(int nArgs)
        {
            // Each fetch passes the current count and then decrements it, so the key and the value
            // come from different argument positions.
            string skey = _getStringArgument(nArgs--, null);
            // is there one more argument?
            if (nArgs > 0)
            {
                SilSymbol sValue = _getArgument(nArgs--);
                // A null value still stores the key with a null entry, so GetCount counts it and
                // GetItems writes it as null.
                _map[skey] = sValue.ValueObject == null ? null : new MemoryObjectMorph(sValue.ValueObject);     // a copy: the variable may change
            }
        }

        /// <summary>
        /// This method returns the value of the localStorage-item having the given key name.
        /// If the key does not exist, the results symbol is cleared.
        /// </summary>
        /// <param name="nArgs">The number of argments.</param>
        /// <param name="res">The results symbol.</param>
        public void GetItem(int nArgs, SilSymbol res)
        {
            MemoryObjectMorph objMorph;
            string skey = _getStringArgument(nArgs--, null);
            objMorph = (MemoryObjectMorph)_map[skey];
            // A missing key and a key stored with a null value both end here and clear the result.
            if( objMorph == null)
            {
                res.ClearValue();
                return;
            }
            res.SetValue(objMorph);
        }

        /// <summary>
        /// Counts every key, including keys stored with a null value. Reuses the result's value
        /// object when it has one and otherwise creates one.
        /// </summary>
        public void GetCount(int nArgs, SilSymbol res)
        {
            int nCount = _map.Count;
            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(nCount, SpecialLanguageValues.specialValueInvalid);
                return;
            }
            res.ValueObject.Value((double)nCount, SpecialLanguageValues.specialValueInvalid);
        }

        /// <summary>
        /// This method returns the localStorage items as a EllevoObj.
        /// </summary>
        /// <param name="nArgs">The number of argments.</param>
        /// <param name="res">The results symbol.</param>
        public void GetItems(int nArgs, SilSymbol res)
        {
            string val;
            MemoryObjectMorph mom;
            if (_map != null)
            {
                int nOffset = 0;
                // A new object is built on every call and replaces the one kept in _items.
                _items = new SilBuiltInObject(_runtime.SymbolCount, _runtime, false);
                StringBuilder sb = new StringBuilder("{");
                // Hashtable enumeration order is not insertion order, so the order of properties
                // in the text can differ from the order the items were set.
                foreach (DictionaryEntry st in _map)
                {
                    mom = (MemoryObjectMorph)st.Value;
                    if (mom == null)
                    {
                        val = "null";
                    }
                    else if (mom.MorphType == SymbolDataType.sym_dattyp_str || mom.MorphType == SymbolDataType.sym_dattyp_date)
                    {
                        val = SilBuiltInObject.Quote(mom.GetString(true));
                    }
                    else
                    {
                        val = mom.GetString(true);
                    }
                    // The comma goes before every entry except the first, giving {k1:v1,k2:v2} for
                    // two entries with each key quoted.
                    if (nOffset++ > 0)
                    {
                        sb.Append(",");
                    }
                    sb.AppendFormat("{0}:{1}", SilBuiltInObject.Quote((string)st.Key), val);
                }
                sb.Append("}");
                _items.ParseStatic(sb.ToString());
            }
            if (res.ValueObject == null)
            {
                res.ValueObject = new MemoryObjectMorph(_items);
                return;
            }
            res.ValueObject.Value(_items);
        }

        /// <summary>
        /// This method removes a specified item from the localStorage object.
        /// </summary>
        /// <param name="nArgs">The number of argments.</param>
        public void RemoveItem(int nArgs)
        {
            string skey = _getStringArgument(nArgs--, null);
            // Removing a key that is not present does nothing.
            if (_map.ContainsKey(skey))
            {
                _map.Remove(skey);
            }
        }
    }
}

using System.Linq;

using GenericUtilities;

namespace WelmeRa
{
    /// <summary>
    /// A node of a doubly linked list walked through GetNext and GetPrev.
    /// </summary>
    public class SilElementBase : HeapMemoryBase
    {
        protected bool _beingRemoved;
        protected SilElementBase _next;
        protected SilElementBase _prev;

        public SilElementBase() 
        { 
        }
        /// <summary>
        /// Method to Get the Next SIL Symbol. This allows for walking the 
        /// list of Siymbols for a SIL Block.
        /// </summary>
        /// <returns></returns>
        public SilElementBase GetNext()
        {
            return _next;
        }
        /// <summary>
        /// Method to Get the Previous SIL Symbol. This allows for walking the 
        /// list of Siymbols for a SIL Block.
        /// </summary>
        /// <returns></returns>
        public SilElementBase GetPrev()
        {
            return _prev;
        }
        /// <summary>
        /// Method to delete the SIL Symbols following this one. Each following Element
        /// is marked as being removed and unlinked from the list of SIL Symbols.
        /// </summary>
        public void Delete()
        {
            // A node already marked by an earlier Delete does nothing.
            if (!_beingRemoved)
            {
                // Only the nodes after this one are unlinked and marked; this node keeps its _prev
                // and stays unmarked.
                SilElementBase nextElem = _next;
                while (nextElem != null)
                {
                    nextElem._beingRemoved = true;
                    // The successor is read before _next is cleared, or the walk would stop after
                    // the first node.
                    SilElementBase next = nextElem._next;
                    nextElem._next = null;
                    nextElem._prev = null;
                    nextElem = next;
                }
                _next = null;
            }
        }
    }
}

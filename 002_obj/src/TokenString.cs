/*
 * Holds ASCII text in a raw byte buffer, builds a compressed copy of it, and splits that copy into
 * string items alongside a parallel list holding the character that ended each item. Compression
 * does several things: it folds whitespace runs outside quotes into one space, drops leading and
 * trailing whitespace, turns opening and closing quote characters into byte 127 markers, and folds
 * letter case unless case is kept. Splitting treats everything between two 127 markers as one
 * unit. SplitToSingle and the split methods build the compressed copy only on first use and then
 * reuse it, so any setting that steers compression must be in place before the first split. The
 * lookup and accessor methods that check for the compressed copy return empty, false, 0 or -1 when
 * it is missing or an index is out of range.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace GenericUtilities
{
    // This class parses text into tokens and can be used to analyze simple source code, scripts and input lines

	public class TokenString
    {
        /// <summary>
        /// Raw ASCII bytes of the input text, with _bufferSize as their count; compression reads
        /// from here and never changes it.
        /// </summary>
        byte[] _buffer = null;
        /// <summary>
        /// Compressed copy built by _doCompression, with _bufferSizeEx as its used length; the
        /// array is allocated at the raw size, so it can be longer than the data in it.
        /// </summary>
        byte[] _bufferEx = null;
        int _bufferSize = 0;
        int _bufferSizeEx = 0;
        /// <summary>
        /// Comment-start text; when it is non-empty, Compress and CompressN stop copying where it
        /// begins outside quotes, dropping the rest of the text.
        /// </summary>
        String _comments = string.Empty;
        /// <summary>
        /// Delimiter used by the parameterless Split(); it starts as a comma.
        /// </summary>
        String _delimiter = ",";
        /// <summary>
        /// When false, compression folds letters to one case, and split passes it on as the quote
        /// case flag, so quoted text is folded too.
        /// </summary>
        bool _caseSensitive = false;
        /// <summary>
        /// When true, compression copies the raw bytes unchanged: no whitespace folding, no 127
        /// markers, no case folding.
        /// </summary>
        bool _skipCompression = false;
        /// <summary>
        /// Folds to lower case instead of upper case when case folding applies.
        /// </summary>
        bool _lower = false;

        /// <summary>
        /// Keep the delimiter inside items: with "A,B,C" split on ",", items read "A,", "B," when
        /// the delimiter goes last, or "A", ",B", ",C" when _includeDelFirst puts it first.
        /// </summary>
        bool _includeDelimiter = false;
        bool _includeDelFirst = false;

        /// <summary>
        /// A byte that toggles the quoted state like 127 but stays in the item and does not end it;
        /// scanning stops at a zero byte, so the default value 0 never matches.
        /// </summary>
        byte _virtualDelimiter = (byte)0;
        /// <summary>
        /// Suppresses case folding even when _caseSensitive is false.
        /// </summary>
        bool _retainCase = false;

        /// <summary>
        /// When true, each of { } ( ) ends the current item; unless _includeDelimiter is set, the
        /// bracket shows up only in the delimiter list.
        /// </summary>
        bool _includeBrackets = false;

        /// <summary>
        /// Lets the multi-character split path add empty items at a delimiter or quote marker; the
        /// single-character path adds empty items regardless of this flag.
        /// </summary>
        bool _includeEmtpyItems = false;

        /// <summary>
        /// Filled in step by _updateResult, so index i in _items and _delimiters describe the same
        /// token; both are cleared at the start of every split.
        /// </summary>
        List<String> _items = new List<string>();
        List<String> _delimiters = new List<string>();

        /// <summary>
        /// No text is set, and _buffer stays null, so text must be supplied before splitting or
        /// compressing.
        /// </summary>
        public TokenString()
            : this(false, false, false, false)
        {
        }

        /// <summary>
        /// Passing the string length as size has the same effect as size 0: the whole string is
        /// copied.
        /// </summary>
        public TokenString(String pStr)
            : this(pStr, pStr.Length, false, false, false, false)
        {
        }

        /// <summary>
        /// Copies only the first size bytes, so ("HELLO", 3) holds "HEL"; size must not exceed the
        /// string length.
        /// </summary>
        public TokenString(String pStr, int size)
            : this(pStr, size, false, false, false, false)
        {
        }

        public TokenString(String pStr, bool bSkipCompression, bool bLower)
            : this(pStr, bSkipCompression, bLower, false, false)
        {
        }

        /// <summary>
        /// Sets only the compression and delimiter flags; no text buffer is created.
        /// </summary>
        public TokenString(bool bSkipCompression, bool bLower, bool bIncludeDel, bool bIncludeDelFirst)
        {
            _buffer = null;
            _bufferEx = null;
            _bufferSize = 0;
            _bufferSizeEx = 0;
            _comments = String.Empty;
            _delimiter = ",";
            _caseSensitive = false;
            _skipCompression = bSkipCompression;
            _lower = bLower;
            _includeDelimiter = bIncludeDel;
            _includeDelFirst = bIncludeDelFirst;
            _virtualDelimiter = (byte)0;
            _retainCase = false;
        }

        /// <summary>
        /// Set copies the buffers and most flags but not the items, so a clone must split again
        /// before items are readable; _delimiter, _caseSensitive and the bracket and empty-item
        /// flags keep their defaults.
        /// </summary>
        public TokenString(TokenString src)
        {
            _comments = String.Empty;
            _delimiter = ",";
            _caseSensitive = false;
            _lower = false;
            _includeDelimiter = false;
            _includeDelFirst = false;
            _virtualDelimiter = (byte)0;
            _retainCase = false;
            Set(src);
        }

        //Now follow the extended constructors
        public TokenString(String pStr, bool bSkipCompression, bool bLower, bool bIncludeDel, bool bIncludeDelFirst)
        {
            _buffer = null;
            _bufferEx = null;
            _bufferSizeEx = 0;
            _comments = String.Empty;
            _delimiter = ",";
            _caseSensitive = false;
            _skipCompression = bSkipCompression;
            _lower = bLower;
            _includeDelimiter = bIncludeDel;
            _includeDelFirst = bIncludeDelFirst;
            _virtualDelimiter = (byte)0;
            _retainCase = false;
            // _createBuffer also sets _bufferSize, which is why this constructor does not assign
            // it.
            _createBuffer(pStr, 0);
        }

        public TokenString(String pStr, int size, bool bSkipCompression, bool bLower, bool bIncludeDel, bool bIncludeDelFirst)
        {
            //Same as above except this too takes the size param.
            _buffer = null;
            _bufferEx = null;
            _bufferSizeEx = 0;
            _comments = String.Empty;
            _delimiter = ",";
            _caseSensitive = false;
            _skipCompression = bSkipCompression;
            _lower = bLower;
            _includeDelimiter = bIncludeDel;
            _includeDelFirst = bIncludeDelFirst;
            _virtualDelimiter = (byte)0;
            _retainCase = false;
            // Same as the constructor above; a nonzero size limits how many leading bytes are
            // kept.
            _createBuffer(pStr, size);
        }

        /// <summary>
        /// Changing this after the compressed copy exists has no effect on items until something
        /// recompresses, because split reuses _bufferEx.
        /// </summary>
        public bool CaseSensitive
        {
            get
            {
                return _caseSensitive;
            }
            set
            {
                _caseSensitive = value;
            }
        }

        public bool IncludeEmtpyItems
        {
            get
            {
                return _includeEmtpyItems;
            }
            set
            {
                _includeEmtpyItems = value;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made through it are seen by Count, Get and the Locate
        /// methods.
        /// </summary>
        public List<String> Items
        {
            get
            {
                return _items;
            }
        }

        public int Count
        {
            get
            {
                return _items.Count();
            }
        }

        /// <summary>
        /// Goes through Get, so an index out of range yields an empty string instead of throwing.
        /// </summary>
        public String this[int x]
        {
            get
            {
                return Get(x);
            }
        }

        public bool IncludeBrackets
        {
            get
            {
                return _includeBrackets;
            }
            set
            {
                _includeBrackets = value;
            }
        }

        /// <summary>
        /// Clears _items but leaves _delimiters; the next split clears both before adding to them.
        /// </summary>
        private void _cleanUp()
        {
            _buffer = null;
            _bufferSize = 0;

            _bufferEx = null;
            _bufferSizeEx = 0;

            _items.Clear();
        }

        /// <summary>
        /// Encoding.ASCII turns any non-ASCII character into '?'; a size larger than the encoded
        /// length makes Buffer.BlockCopy throw.
        /// </summary>
        private void _createBuffer(String pStr, int size)
        {
            if (size == 0)
            {
                _bufferSize = pStr.Length;
            }
            else
            {
                _bufferSize = size;
            }
            _buffer = new byte[_bufferSize];
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(pStr), 0, _buffer, 0, _bufferSize);
        }

        //Sometimes we need to clone a instance.
        public void Set(TokenString src)
        {
            // The existing items are dropped first; the buffers are then copied into fresh arrays
            // so that the two instances share no bytes.
            _cleanUp();
            if (src._buffer != null)
            {
                _buffer = new byte[_bufferSize = src._bufferSize];
                Buffer.BlockCopy(src._buffer, 0, _buffer, 0, _bufferSize);
            }
            // Copying _bufferEx means a later split on the clone reuses the source's compressed
            // text instead of compressing again.
            if (src._bufferEx != null)
            {
                _bufferEx = new byte[_bufferSizeEx = src._bufferSizeEx];
                Buffer.BlockCopy(src._bufferEx, 0, _bufferEx, 0, _bufferSizeEx);
            }

            _comments = src._comments;

            _skipCompression = src._skipCompression;
            _lower = src._lower;
            _retainCase = src._retainCase;

            _includeDelimiter = src._includeDelimiter;
            _includeDelFirst = src._includeDelFirst;

            _virtualDelimiter = src._virtualDelimiter;
        }

        private void Set(String pStr)
        {
            // Replaces only the text; the flags set earlier are kept.
            _cleanUp();
            _createBuffer(pStr, 0);
        }

        private void Set(String pStr, int size)
        {
            Set(pStr, size, false, false, false, false);
        }

        /// <summary>
        /// Unlike Set(String), this resets every flag to the given values and to defaults before
        /// loading the text.
        /// </summary>
        private void Set(String pStr, int size, bool bSkipCompression, bool bLower, bool bIncludeDel, bool bIncludeDelFirst)
        {
            _cleanUp();
            _buffer = null;
            _bufferEx = null;
            _bufferSizeEx = 0;
            _comments = String.Empty;
            _delimiter = ",";
            _caseSensitive = false;
            _skipCompression = bSkipCompression;
            _lower = bLower;
            _includeDelimiter = bIncludeDel;
            _includeDelFirst = bIncludeDelFirst;
            _virtualDelimiter = (byte)0;
            _createBuffer(pStr, size);
        }

        /// <summary>
        /// Stores the character as a single byte without a terminator; the compressed copy is built
        /// on the next split.
        /// </summary>
        public void Set(char ch)
        {
            _cleanUp();
            _bufferSize = 1;
            _buffer = new byte[_bufferSize];
            _buffer[0] = (byte)ch;
        }

        /// <summary>
        /// bRequired makes the result 0 unless every delimiter character was seen at least once;
        /// bMultiCharDel treats a multi-character delimiter as one sequence instead of a set of
        /// characters. The return value is the number of items added.
        /// </summary>
        public int Split(String pDelimiter, bool bRequired, bool bMultiCharDel)
        {
            return _doSplit(pDelimiter, bRequired, bMultiCharDel, false);
        }

        public int Split(String pDelimiter)
        {
            return _doSplit(pDelimiter, false, false, false);
        }

        /// <summary>
        /// Splits on _delimiter, which is a comma unless a copy changed it.
        /// </summary>
        public int Split()
        {
            return _doSplit(_delimiter, false, false, false);
        }

        //Not so useful. Take the whole string and put it into a single item;
        public void SplitToSingle()
        {
            if (_bufferEx == null)
            {
                _doCompression(Int16.MaxValue, true, true, _caseSensitive);
            }

            _items.Clear();
            _delimiters.Clear();
            // The single item is the whole compressed text, 127 quote markers included, and no
            // delimiter entry is added, so GetDelimiter(0) returns an empty string.
            _items.Add(Encoding.ASCII.GetString(_bufferEx, 0, _bufferSizeEx));
        }

        public int SplitByLine()
        {
            _skipCompression = true;    // compression would drop the line breaks
            // "\r\n" is matched as a pair, a bare "\n" also splits, and blank lines are kept as
            // empty items because skipping compression and a multi-character delimiter are both
            // on. If an earlier call already built _bufferEx, the flag has no effect and the line
            // breaks may already have been folded away.
            return _doSplit("\r\n", false, true, true);
        }

        /// <summary>
        /// Scans the compressed text once, cutting items at delimiter bytes outside 127-quoted
        /// regions, trimming each one with _elementReady, and recording it with _updateResult. It
        /// returns the number of items added, or 0 when bRequired is set and some delimiter
        /// character never appeared.
        /// </summary>
        private int _doSplit(String pDelimiterText, bool bRequired, bool bMultiCharDel, bool bSplitByLine)
        {
            int found = 0;
            byte ch, lastQuote;
            bool inQuote = false;
            bool bSingleQuote = false;
            int saveInx = -1;

            // A one-byte delimiter takes the single-character scan; a longer one is either a set
            // of alternative bytes or, with bMultiCharDel, one sequence.
            byte[] delidata = Encoding.ASCII.GetBytes(pDelimiterText);
            byte[] quiteDelimiter = null;
            int delimiterCount = 0;
            bool sawDelimiter = false;

            if (delidata.Length == 1)
            {
                bSingleQuote = true;
            }

            delimiterCount = delidata.Length;

            // A working copy whose entries are overwritten with 127 as the matching delimiter
            // characters are seen; the check after the scan looks for any entry left unmarked.
            if (bRequired)
            {
                quiteDelimiter = new byte[delimiterCount];
                Buffer.BlockCopy(delidata, 0, quiteDelimiter, 0, delimiterCount);  //Create a quite delimiter from the actual delimiter
            }

            // Compression runs only if no compressed copy exists yet; later splits reuse it.
            if (_bufferEx == null)
            {
                _doCompression(Int16.MaxValue, true, true, _caseSensitive);
            }

            //Buffer will already be there, compressed. 
            DataRef pPtr = new DataRef(_bufferEx, 0);
            // pPtr reads bytes, pB holds the start and length of the current item, and pE is
            // placed on a byte to test it against the delimiter.
            DataRef pB = new DataRef(_bufferEx, 0);
            DataRef pE = new DataRef(pPtr);

            _items.Clear();
            _delimiters.Clear();

            // Single-character scan example: compressed bytes 127 "A,B" 127 ",C" split on "," give
            // "A,B" and "C", because the comma inside the markers is not a delimiter.
            if (bSingleQuote)
            {
                lastQuote = delidata[0];
                while ((ch = pPtr.GetAdvance()) != (byte)0)
                {
                    // The marker is counted into the item and removed later by _elementReady if it
                    // sits at the item's start or end.
                    if (ch == 127 || ch == _virtualDelimiter)
                    {
                        if (inQuote)
                        {
                            inQuote = false;
                        }
                        else
                        {
                            inQuote = true;
                        }

                        pB.Length++;
                    }
                    else if (ch == lastQuote && !inQuote)
                    {
                        // A delimiter outside quotes ends the item even when it is empty, so
                        // "A,,B" gives "A", "" and "B".
                        if (quiteDelimiter != null)
                        {
                            quiteDelimiter[0] = 127;    // the delimiter was seen
                        }
                        // pB.Length++ makes the item cover the delimiter byte that follows it.
                        if (_includeDelimiter && !_includeDelFirst)
                        {
                            pB.Length++;
                        }

                        _elementReady(pB);
                        if (_updateResult(pB, lastQuote))
                        {
                            found++;
                        }

                        // The next item starts just after the delimiter; with _includeDelFirst, it
                        // is moved back one byte to begin with the delimiter.
                        pB.Length = 0;
                        pB.Index = pPtr.Index;
                        if (_includeDelimiter && _includeDelFirst)
                        {
                            pB.Index--;
                            pB.Length++;
                        }
                    }
                    else if (_includeBrackets && (ch == '{' || ch == '}' || ch == '(' || ch == ')'))
                    {
                        // A bracket ends the item just like the delimiter, and the bracket byte
                        // itself is recorded as that item's delimiter.
                        if (_includeDelimiter && !_includeDelFirst)
                        {
                            pB.Length++;
                        }

                        _elementReady(pB);
                        if (_updateResult(pB, ch))
                        {
                            found++;
                        }

                        pB.Length = 0;
                        pB.Index = pPtr.Index;
                        if (_includeDelimiter && _includeDelFirst)
                        {
                            pB.Index--;
                            pB.Length++;
                        }
                    }

                    else
                    {
                        // Any other byte, including quoted delimiters, extends the current item.
                        pB.Length++;
                    }
                }
            }
            else
            {
                // Multi-character scan, written as an endless loop so that an unterminated quote
                // can rewind the reader and keep going.
                while (true)
                {
                    ch = pPtr.GetAdvance();
                    // A zero byte ends the text, but inside an open quote it is not yet the end:
                    // the scan rewinds instead.
                    if (ch == (byte)0)
                    {
                        if (inQuote)
                        {
                            // Jumps back to just after the unclosed marker and rescans the rest as
                            // unquoted text, so delimiters inside it still split.
                            pPtr.Index = saveInx;
                            saveInx = -1;
                            inQuote = false;
                            continue;
                        }
                        else
                        {
                            // Text that ends right after a delimiter gets one trailing empty item,
                            // whose delimiter is the zero byte.
                            if (sawDelimiter)
                            {
                                _addEmptyElement(pB, ch);
                                found++;
                                break;
                            }
                            break;
                        }
                    }
                    // Cleared for every byte, so at the end it reflects only whether the last byte
                    // matched the delimiter.
                    sawDelimiter = false;
                    // Here a marker ends the current item, so quoted text becomes an item of its
                    // own. For example, compressed SET X= 127 "A B" 127 split on the set " ="
                    // gives "SET", "X" and "A B", with delimiters " ", "=" and byte 127.
                    if (ch == 127)
                    {
                        // Empty items pass only for line splitting without compression, or when
                        // IncludeEmtpyItems is set.
                        if (pB.Length > 0 || (pB.Length == 0 && ((_skipCompression && bMultiCharDel) || _includeEmtpyItems)))
                        {
                            if (_includeDelimiter && !_includeDelFirst)
                            {
                                pB.Length++;
                            }

                            _elementReady(pB);
                            if (_updateResult(pB, ch))
                            {
                                found++;
                            }
                        }
                        if (inQuote)
                        {
                            inQuote = false;
                            saveInx = -1;
                        }
                        else
                        {
                            inQuote = true;
                            // The reader position just after the opening marker is saved for the
                            // rewind at end of text.
                            saveInx = pPtr.Index;
                        }

                        pB.Length = 0;
                        pB.Index = pPtr.Index;
                        if (_includeDelimiter)
                        {
                            if (_includeDelFirst)
                            {
                                pB.Index--;
                                pB.Length++;
                            }
                        }
                    }
                    else if (ch == _virtualDelimiter)
                    {
                        // The virtual delimiter only toggles the quoted state; unlike 127, it
                        // neither ends the item nor is dropped from it.
                        if (inQuote)
                        {
                            inQuote = false;
                        }
                        else
                        {
                            inQuote = true;
                        }

                        pB.Length++;
                    }
                    else if (!inQuote)
                    {
                        //Now cost checking for a match to the delimiter
                        pE.Index = pPtr.Index - 1;
                        // pE was placed one byte before pPtr, on the byte just read; matchCh is
                        // how many bytes a match consumes, and matchIdx is where required-marking
                        // starts.
                        int matchCh = delimiterCount;
                        int matchIdx = 0;
                        // A "\r" counts only if followed by "\n"; a bare "\n" counts as a one-byte
                        // line end.
                        if (bSplitByLine) 
                        {
                            if (ch == delidata[0])
                                sawDelimiter = _match(ch, pE, delidata, bMultiCharDel);
                            else if (ch == delidata[1])
                            {
                                sawDelimiter = true;
                                matchCh = 1;    // always only match on \r
                                matchIdx = 1;   // and start at character 1, so check like \r instead of \n
                            }
                        }
                        else
                            sawDelimiter = _match(ch, pE, delidata, bMultiCharDel);
                        // A delimiter match ends the current item and updates the required-check
                        // copy.
                        if (sawDelimiter)
                        {
                            if (quiteDelimiter != null)
                            {
                                // Sequence mode marks every delimiter byte that lines up with the
                                // text at the match position.
                                if (bMultiCharDel)
                                {
                                    for (int j = matchIdx; j < quiteDelimiter.Length; j++)  //Mark the chars in the delimiter that are same as the chars in the current string - Therefore disable for the next run
                                    {
                                        if (quiteDelimiter[j] == pE.Get(j))
                                            quiteDelimiter[j] = 127;
                                    }
                                }
                                else
                                {
                                    // Set mode marks only the first unmarked entry equal to ch, so
                                    // each listed character needs its own occurrence. For example,
                                    // bRequired Split(";:") on "A;B" returns 0 because ':' never
                                    // appears.
                                    for (int j = matchIdx; j < quiteDelimiter.Length; j++)  //Mark the chars in the delimiter that are same as the chars in the current string - Therefore disable for the next run
                                    {
                                        if (quiteDelimiter[j] == ch)
                                        {
                                            quiteDelimiter[j] = 127;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (pB.Length > 0 || (pB.Length == 0 && ((_skipCompression && bMultiCharDel) || _includeEmtpyItems)))
                            {
                                if (_includeDelimiter && !_includeDelFirst)
                                {
                                    pB.Length++;
                                }

                                _elementReady(pB);
                                if (_updateResult(pB, ch))
                                {
                                    found++;
                                }
                            }
                            // Skips the rest of the matched sequence: pE sits on its first byte,
                            // so "\r\n" moves the reader two bytes past it.
                            if (bMultiCharDel)
                            {
                                pPtr.Index = pE.Index + matchCh;
                            }
                            pB.Length = 0;
                            pB.Index = pPtr.Index;
                            if (_includeDelimiter)
                            {
                                if (_includeDelFirst)
                                {
                                    pB.Index--;
                                    pB.Length++;
                                }
                            }
                        }
                        else if (_includeBrackets && (ch == '{' || ch == '}' || ch == '(' || ch == ')'))
                        {
                            // Same bracket handling as in the single-character scan.
                            if (_includeDelimiter && !_includeDelFirst)
                            {
                                pB.Length++;
                            }

                            _elementReady(pB);
                            if (_updateResult(pB, ch))
                            {
                                found++;
                            }

                            pB.Length = 0;
                            pB.Index = pPtr.Index;
                            if (_includeDelimiter && _includeDelFirst)
                            {
                                pB.Index--;
                                pB.Length++;
                            }
                        }
                        else
                        {
                            pB.Length++;
                        }
                    }
                    else
                    {
                        // Inside quotes every byte, delimiters included, belongs to the item.
                        pB.Length++;
                    }
                }
            }

            // Flushes the last item; ch is the zero byte here, so that item's recorded delimiter
            // is "\0". Empty tails pass only for line splitting without compression.
            if (pB.Length > 0 || (pB.Length == 0 && (_skipCompression && bMultiCharDel)))
            {
                if (_includeDelimiter && !_includeDelFirst)
                {
                    pB.Length++;
                }

                _elementReady(pB);
                if (_updateResult(pB, ch))
                {
                    found++;
                }
            }

            // Any delimiter character still unmarked means the required delimiter was not fully
            // seen, so the whole result is reported as 0, although the items stay filled.
            if (quiteDelimiter != null)
            {
                for (int j = 0; j < quiteDelimiter.Length; j++)
                {
                    if (quiteDelimiter[j] != 127)
                    {
                        found = 0;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Adds the item's text and its delimiter as a one-character string, unless the item starts
        /// beyond the data; only the first byte of a multi-character delimiter is stored.
        /// </summary>
        private bool _updateResult(DataRef p, byte chDel)
        {
            if (p.Index >= p.Data.Length)
            {
                return false;
            }

            string pStr = p.ToString();
            _items.Add(pStr);
            byte[] d = new byte[1];
            d[0] = chDel;
            _delimiters.Add(Encoding.ASCII.GetString(d));
            return true;
        }

        /// <summary>
        /// Adds an empty item without any position check, paired with the given delimiter byte.
        /// </summary>
        private void _addEmptyElement(DataRef p, byte chDel)
        {
            _items.Add("");
            byte[] d = new byte[1];
            d[0] = chDel;
            _delimiters.Add(Encoding.ASCII.GetString(d));
        }

        /// <summary>
        /// Three modes: with bMultiCharDel, the whole delimiter must appear starting at ptr;
        /// otherwise ch must equal any one delimiter byte; with no delimiter, any byte other than
        /// an ASCII letter, digit, quote, underscore or '@' counts as one.
        /// </summary>
        private bool _match(byte ch, DataRef ptr, byte[] pDelimiter, bool bMultiCharDel)
        {
            if (pDelimiter != null)
            {
                byte delch;

                if (bMultiCharDel)  //If its a multi-character delimiter
                {
                    for (int i = 0; i < pDelimiter.Length; i++)
                    {
                        delch = pDelimiter[i];
                        if (ptr.Get(i) != delch)
                        {
                            return false;
                        }
                    }
                    return true;
                }

                for (int i = 0; i < pDelimiter.Length; i++)
                {
                    delch = pDelimiter[i];
                    if (ch == delch)
                    {
                        return true;
                    }
                }

                return false;
            }

            if ((ch >= 48 && ch <= 57) || (ch >= 65 && ch <= 90) || (ch >= 97 && ch <= 122) || (ch == 39) || (ch == 34) || (ch == 95) || (ch == 64))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Trims at most one space from each end, then drops a leading 127 marker and, in that case
        /// only, a trailing one. For example, " " 127 "A B" 127 becomes "A B"; the single spaces
        /// are those left by compression around delimiters.
        /// </summary>
        private void _elementReady(DataRef p)
        {
            if (p.Length > 0)
            {
                if (p.Get() == ' ')
                {
                    p.Index++;
                    p.Length--;
                }
                if ((p.Length > 0) && (p.Get(p.Length - 1) == ' '))
                {
                    p.Length--;
                }
            }
            if ((p.Length > 0) && p.Get() == 127)
            {
                p.Index++;
                p.Length--;
                if ((p.Length > 0) && p.Get(p.Length - 1) == 127)
                {
                    p.Length--;
                }
            }
        }

        /// <summary>
        /// Returns a byte position in the compressed text, not an item index; it scans the whole
        /// array, which can run past _bufferSizeEx.
        /// </summary>
        public int Find(char ch)
        {
            if (_bufferEx == null)
            {
                return -1;
            }

            for (int i = 0; i < _bufferEx.Length; i++)
            {
                if (_bufferEx[i] == ch)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the index of the first item equal to pText, or -1 when nothing matches or
        /// nothing was compressed yet.
        /// </summary>
        public int Locate(String pText, bool bCaseSensitive)
        {
            if (_bufferEx == null)
            {
                return -1;
            }

            // For a case-insensitive search, both sides are upper-cased before comparing.
            string seekTherm = bCaseSensitive ? pText : pText.ToUpper();
            int count = (int)_items.Count();
            for (int i = 0; i < count; i++)
            {
                string item = _items[i];
                if (!bCaseSensitive)
                {
                    string upperCased = item.ToUpper();
                    if (upperCased.Equals(seekTherm))
                    {
                        return i;
                    }
                }
                else
                {
                    if (seekTherm.Equals(item))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// A one-character argument must equal an item; a longer argument is a set, and the first
        /// item equal to any one of its characters wins. Items hold a bracket only when a delimiter
        /// is kept inside items.
        /// </summary>
        public int LocateBracket(String bracket)
        {
            if (_bufferEx == null)
            {
                return -1;
            }

            if (bracket.Length == 1)
            {
                int count = _items.Count();
                for (int i = 0; i < count; i++)
                {
                    string item = _items[i];
                    if (item.Equals(bracket))
                    {
                        return i;
                    }
                }
            }
            else
            {
                char[] brackets = bracket.ToArray();
                int count = _items.Count();
                for (int i = 0; i < count; i++)
                {
                    string item = _items[i];
                    for (int k = 0; k < brackets.Length; k++)
                    {
                        if (item.Equals(brackets[k].ToString()))
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Like Locate, but matchType chooses equality, prefix, suffix or containment.
        /// </summary>
        public int LocateEx(String pText, bool bCaseSensitive, TokenMatchMethodType matchType)
        {
            if (_bufferEx == null)
            {
                return -1;
            }

            string seekTherm = bCaseSensitive ? pText : pText.ToUpper();
            int count = (int)_items.Count();
            for (int i = 0; i < count; i++)
            {
                string item = _items[i];
                // Items are upper-cased here only when the caller wants a case-insensitive search
                // and compression kept case. Otherwise an item is compared as stored against
                // seekTherm, which is upper-cased for insensitive searches, so this relies on
                // compression having upper-cased the items.
                if (!bCaseSensitive && _caseSensitive)
                {
                    string upperCased = item.ToUpper();
                    if (matchType == TokenMatchMethodType.matchEqual ? upperCased.Equals(seekTherm)
                        : matchType == TokenMatchMethodType.matchStartsWith ? upperCased.StartsWith(seekTherm)
                        : matchType == TokenMatchMethodType.matchEndsWith ? upperCased.EndsWith(seekTherm)
                        : matchType == TokenMatchMethodType.matchContains && upperCased.Contains(seekTherm))
                    {
                        return i;
                    }
                }
                else
                {
                    // matchInvalid has no case, so it never matches and the result is -1.
                    switch (matchType)
                    {
                        case TokenMatchMethodType.matchEqual:
                            if (item.Equals(seekTherm))
                            {
                                return i;
                            }
                            break;

                        case TokenMatchMethodType.matchStartsWith:
                            if (item.StartsWith(seekTherm))
                            {
                                return i;
                            }
                            break;

                        case TokenMatchMethodType.matchEndsWith:
                            if (item.EndsWith(seekTherm))
                            {
                                return i;
                            }
                            break;

                        case TokenMatchMethodType.matchContains:
                            if (item.Contains(seekTherm))
                            {
                                return i;
                            }
                            break;
                    }
                }
            }

            return -1;
        }

        public enum TokenMatchMethodType
        {
            matchInvalid = 0,
            matchEqual = 1,
            matchStartsWith = 2,
            matchEndsWith = 3,
            matchContains = 4
        }

        /// <summary>
        /// Returns the first x bytes of the compressed text; x may range from 0 to _bufferSizeEx,
        /// and anything else gives an empty string.
        /// </summary>
        public String Left(int x)
        {
            if (_bufferEx == null)
            {
                return string.Empty;
            }

            if (x < 0 || x > _bufferSizeEx)
            {
                return string.Empty;
            }

            return Encoding.ASCII.GetString(_bufferEx, 0, x);
        }

        /// <summary>
        /// Returns the last x bytes: with _bufferSizeEx 10, Right(3) starts at byte 7.
        /// </summary>
        public String Right(int x)
        {
            if (_bufferEx == null)
            {
                return string.Empty;
            }

            if (x < 0 || x > _bufferSizeEx)
            {
                return string.Empty;
            }

            return Encoding.ASCII.GetString(_bufferEx, _bufferSizeEx - x, x);
        }

        /// <summary>
        /// Works on the compressed text; a start past the end, or a range running past it, gives an
        /// empty string.
        /// </summary>
        public String Substring(int x, int cnt)
        {
            if (_bufferEx == null)
            {
                return "";
            }

            if (x < 0 || x > _bufferSizeEx)
            {
                return "";
            }

            // cnt 0 means "to the end": with _bufferSizeEx 10, Substring(4, 0) returns 6 bytes,
            // while Substring(8, 5) returns an empty string.
            if (cnt == 0)
            {
                return Encoding.ASCII.GetString(_bufferEx, x, _bufferSizeEx - x);
            }

            if ((x + cnt) > _bufferSizeEx)
            {
                return "";
            }

            return Encoding.ASCII.GetString(_bufferEx, x, cnt);
        }

        /// <summary>
        /// Returns an empty string before any compression or for an index out of range.
        /// </summary>
        public String Get(int x)
        {
            if (_bufferEx == null)
            {
                return string.Empty;
            }

            int cnt = _items.Count;
            if (cnt == 0)
            {
                return string.Empty;
            }

            if (x < 0 || x >= cnt)
            {
                return string.Empty;
            }

            return _items[x];
        }

        /// <summary>
        /// Returns 0 when no such item exists and -1 when the item is not an integer, so an item
        /// "-1" cannot be told apart from a parse failure.
        /// </summary>
        public int GetIntegerAt(int x)
        {
            if (_bufferEx == null)
            {
                return (0);
            }

            int cnt = _items.Count;
            if (cnt == 0)
            {
                return (0);
            }

            if (x < 0 || x >= cnt)
            {
                return (0);
            }

            string szValue = _items[x];
            int value = -1;
            if (Int32.TryParse(szValue, out value))
                return value;
            return -1;
        }

        /// <summary>
        /// Returns the one-character delimiter that ended item x: byte 127 for a quoted item, "\0"
        /// for the last item, "\r" or "\n" for line splits.
        /// </summary>
        public String GetDelimiter(int x)
        {
            if (_bufferEx == null)
            {
                return string.Empty;
            }

            int cnt = _delimiters.Count;
            if (cnt == 0)
            {
                return string.Empty;
            }

            if (x < 0 || x >= cnt)
            {
                return string.Empty;
            }

            return _delimiters[x];
        }

        public int GetDelimiterCount()
        {
            if (_bufferEx == null)
            {
                return 0;
            }

            return _delimiters.Count;
        }

        /// <summary>
        /// An exact, case-sensitive comparison of item x with pStr.
        /// </summary>
        public bool IsEqual(int x, String pStr)
        {
            if (_bufferEx == null)
            {
                return false;
            }

            int cnt = _items.Count;
            if (cnt == 0)
            {
                return false;
            }

            if (x < 0 || x >= cnt)
            {
                return false;
            }

            String item = _items[x];
            if (item.Equals(pStr))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the delimiter of item x contains any character of pStr.
        /// </summary>
        public bool IsDelimiterEqual(int x, string pStr, bool bUpper)
        {
            if (_bufferEx == null)
            {
                return false;
            }

            int cnt = _delimiters.Count;
            if (cnt == 0)
            {
                return false;
            }

            if (x < 0 || x >= cnt)
            {
                return false;
            }

            String item = _delimiters[x];
            // Trim also strips a space delimiter, so with bUpper set, a space never matches.
            if (bUpper)
            {
                item = item.ToUpper();
                item = item.Trim();
            }

            var delimiters = Encoding.ASCII.GetBytes(pStr);
            for (int i = 0; i < delimiters.Length; ++i)
            {
                if ((item.IndexOf((char)delimiters[i]) != -1))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// With bUpper set, the item is upper-cased and trimmed, so pText must be given in upper
        /// case to match.
        /// </summary>
        public bool IsCommand(int x, string pText, bool bUpper)
        {
            if (_bufferEx == null)
            {
                return false;
            }

            int cnt = _items.Count;
            if (cnt == 0)
            {
                return false;
            }

            if (x < 0 || x >= cnt)
            {
                return false;
            }

            String item = _items[x];
            if (bUpper)
            {
                item = item.ToUpper();
                item = item.Trim();
            }
            if (item.Equals(pText))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes item x and, when one exists, its delimiter, keeping both lists aligned by index;
        /// it returns true even if no delimiter was there.
        /// </summary>
        public bool Remove(int x)
        {
            if (_bufferEx == null)
            {
                return false;
            }

            int cnt = _items.Count;
            if (cnt == 0)
            {
                return false;
            }

            if (x < 0 || x >= cnt)
            {
                return false;
            }

            _items.RemoveAt(x);

            cnt = _delimiters.Count;
            if (cnt == 0)
            {
                return true;
            }

            if (x < 0 || x >= cnt)
            {
                return true;
            }

            _delimiters.RemoveAt(x);

            return true;
        }

        /// <summary>
        /// Comment detection is active here, and a zero terminator is written after the data.
        /// </summary>
        public int Compress()
        {
            return _doCompression(Int16.MaxValue, true, false, _caseSensitive);
        }

        /// <summary>
        /// Skips comment detection; the argument decides whether quoted text keeps its case.
        /// </summary>
        public int CompressS(bool bCaseSensitiveQuote)
        {
            return _doCompression(Int16.MaxValue, true, true, bCaseSensitiveQuote);
        }

        /// <summary>
        /// Stops after nn input bytes and writes no terminator.
        /// </summary>
        public int CompressN(int nn)
        {
            return _doCompression(nn, false, false, _caseSensitive);
        }

        /// <summary>
        /// Copies _buffer into a freshly allocated _bufferEx. nn caps how many input bytes are
        /// read, zz writes a zero terminator, ss turns comment detection off, and
        /// bCaseSensitiveQuote keeps quoted text from being folded. For example, ` say  "Hi there"
        /// ` compresses to "SAY " 127 "HI THERE" 127, with the trailing space dropped. The return
        /// value is the compressed length.
        /// </summary>
        private int _doCompression(int nn, bool zz, bool ss, bool bCaseSensitiveQuote)
        {
            int whites = 0;
            int putWhites = 0;
            byte ch;
            byte byteTemp;
            byte lastQuote;

            byte[] cd = Encoding.ASCII.GetBytes(_comments);
            int cmnIdx = -1;                        //To enforce case sensitive strings inside quotes
            int cmnLen = _comments.Length;

            // Each written byte, a pending space included, is paid for by at least one consumed
            // input byte, so the output fits in an array of the input's size.
            _bufferEx = new byte[_bufferSizeEx = _bufferSize];

            if (_skipCompression)
            {
                // The raw copy keeps the full input length as _bufferSizeEx.
                Buffer.BlockCopy(_buffer, 0, _bufferEx, 0, _bufferSize);
                return _bufferSizeEx;
            }

            DataRef pPtr = new DataRef(_buffer, 0);
            DataRef pB = new DataRef(_bufferEx, 0);

            whites = 0;
            putWhites = 0;
            lastQuote = 0;

            while ((ch = pPtr.GetAdvance()) != (byte)0)
            {
                // A tab is treated exactly like a space.
                if (ch == '\t')
                    ch = (byte)' ';

                // Bytes up to and including space are kept as-is inside quotes; outside quotes
                // they are only counted, and become at most one space before the next visible
                // byte.
                if (ch <= ' ')
                {
                    if (lastQuote != 0)
                    {
                        putWhites++;
                        pB.SetAdvance(ch);
                        if (--nn <= 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        whites++;
                        if (--nn <= 0)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    if (lastQuote == 0)
                    {
                        //Not inside a quioted string
                        if (!ss && cmnLen > 0 && ch == (byte)cd[0])   //Not inside a quoted string, and first characters of a comment start twith this char
                        {
                            // A one-character comment marker ends the copy at its first unquoted
                            // occurrence.
                            if (cmnLen == 1)
                            {
                                break;  //It's single character comment, so the full string is a comment
                            }

                            bool bMatched = true;
                            for (int i = 0; i < cmnLen; i++)
                            {
                                if ((byteTemp = pPtr.Get(i)) == (byte)0)
                                    break;

                                if (byteTemp != (byte)cd[i])
                                {
                                    bMatched = false;
                                    break;
                                }
                            }
                            if (bMatched)
                                break;
                        }

                        // An unquoted '!' is written without case folding and resets the pending
                        // whitespace counters.
                        if (ch == '!')
                        {
                            if (whites != 0)
                            {
                                if (putWhites != 0)
                                {
                                    pB.SetAdvance((byte)' ');
                                }

                                whites = 0;
                            }

                            putWhites = 0;

                            pB.SetAdvance(ch);
                            if (--nn <= 0)
                            {
                                break;
                            }
                            continue;
                        }
                    }

                    // Double quotes, single quotes and byte 127 all act as quote characters.
                    if (ch == 127 || ch == '\"' || ch == '\'')
                    {
                        if (lastQuote != ch)
                        {
                            // A different quote character inside an open quote is ordinary text,
                            // so "it's" keeps its apostrophe.
                            if (lastQuote != 0)
                            {
                                putWhites++;
                                pB.SetAdvance(ch);
                                if (--nn <= 0)
                                {
                                    break;
                                }
                                continue;
                            }

                            // An opening quote is written as a 127 marker, after any pending
                            // space.
                            lastQuote = ch;
                            ch = (byte)127;
                            if (whites != 0)
                            {
                                if (putWhites != 0)
                                {
                                    pB.SetAdvance((byte)' ');
                                }
                                whites = 0;
                            }

                            // Records where the open quote's marker is written, for the fix-up
                            // after the loop.
                            if (cmnIdx == -1)
                            {
                                cmnIdx = pB.Index;
                            }
                        }
                        else
                        {
                            //test for repeated quotes as text
                            if (ch == pPtr.Get())
                            {
                                // A doubled closing quote inside quotes is one literal quote
                                // character; the second copy is skipped.
                                pPtr.Index++;
                                putWhites++;
                                pB.SetAdvance(ch);
                                if (--nn <= 0)
                                {
                                    break;
                                }
                                continue;
                            }

                            // The matching quote closes the region and is also written as a 127
                            // marker.
                            lastQuote = 0;
                            ch = (byte)127;
                            cmnIdx = -1;
                        }
                    }
                    else
                    {
                        // The pending space is written only if something has been output before,
                        // which is how leading whitespace gets dropped.
                        if (whites != 0)
                        {
                            if (putWhites != 0)
                            {
                                pB.SetAdvance((byte)' ');
                            }
                            whites = 0;
                        }
                    }
                    // Folding applies outside quotes always, and inside quotes only when
                    // bCaseSensitiveQuote is false.
                    if (!_caseSensitive)
                    {
                        if (lastQuote == 0 || !bCaseSensitiveQuote)
                        {
                            if (!_retainCase)
                            {
                                if (_lower)
                                {
                                    ch = (byte)char.ToLower((char)ch);
                                }
                                else
                                {
                                    ch = (byte)char.ToUpper((char)ch);
                                }
                            }
                        }
                    }

                    putWhites++;
                    pB.SetAdvance(ch);
                    if (--nn <= 0)
                    {
                        break;
                    }
                }
            }

            //after compression, enforce casesensitiveness inside quotes
            if (cmnIdx != -1 && lastQuote != 0)
            {
                // A quote still open at the end gets its marker changed back to the quote
                // character, so split sees plain text: `SAY "HI` stays `SAY "HI`.
                _bufferEx[cmnIdx] = lastQuote;
            }
            if (zz)
            {
                // The terminator is written at the current output position without advancing, so
                // it is not counted in the length.
                pB.Set((byte)0);
            }

            return _bufferSizeEx = pB.Index;
        }

        /// <summary>
        /// Returns the index after the item at inx. For items "", "", "B": Next(0, true) steps inx
        /// from 0 to 1, then the loop moves it to 2, so "B" gives 3; Next(0, false) returns 1. An
        /// inx at or past Count comes back unchanged.
        /// </summary>
        private int Next(int inx, bool bAutoAdvance)
        {
            int cnt = Count;

            for (; inx < cnt; inx++)
            {
                String item = Get(inx);
                if ((item.Length == 0) && (bAutoAdvance == true))
                {
                    inx++;
                }
                else
                {
                    inx++;
                    break;
                }
            }

            return inx;
        }
        
    }
}

/*
 * Wraps a byte buffer with a cursor (_index) and a length, for reading and writing ASCII bytes.
 * Out-of-range reads return 0 or an empty string and out-of-range writes are ignored, so a real 0
 * byte looks the same as a miss. Text is set only by Setup or the copy constructor, so Find
 * searches the original string, not later byte edits.
 */
using System;
using System.Text;

namespace GenericUtilities
{
    public class DataRef
    {
        protected byte[] _dataRef;         // The bytes to store and work
        protected string _text;            // Text value of the bytes dataRef
        protected int _index;              // Where to start operations from
        protected int _length;             // Length of the operation

        public DataRef(byte[] r, int inx)
        {
            _dataRef = r;
            _index = inx;
        }
        /// <summary>
        /// The byte array is shared, not duplicated, so a Set on either instance is seen by both.
        /// </summary>
        public DataRef(DataRef src)
        {
            _dataRef = src._dataRef;
            _text = src._text;
            _index = src._index;
            _length = src._length;
        }

        public DataRef(string str)
        {
            Setup(str);
        }

        public DataRef(){;}

        public void Setup(string str)
        {
            _text = str;
            _dataRef = Encoding.ASCII.GetBytes(str);
            _length = _dataRef.Length;
        }

        // Public members
        public byte[] Data { get{ return _dataRef; } }

        public int Index { get { return _index; } set { _index = value; } }

        public int Length { get { return _length; } set { _length = value; } }

        public string Text { get { return _text; } }

        public byte Get()
        {
            if ((_index < 0) | (_index >= _dataRef.Length)) return (0);

            return _dataRef[_index];
        }

        /// <summary>
        /// i is relative to the cursor: with _index at 3, Get(2) reads byte 5.
        /// </summary>
        public byte Get(int i)
        {
            i += _index;
            if ((i < 0) | (i >= _dataRef.Length)) return (0);

            return _dataRef[i];
        }

        /// <summary>
        /// Unlike Get(int), off here is an absolute position and ignores _index. On "ABCDEF",
        /// Get(2, 3) returns "CDE".
        /// </summary>
        public string Get(int off, int len)
        {
            if ((off < 0) || (off >= _dataRef.Length)) return string.Empty;
            if ((off + len < 0) || (off + len > _dataRef.Length)) return string.Empty;
            return Encoding.ASCII.GetString(_dataRef, off, len);
        }

        /// <summary>
        /// The cursor moves only when a byte was read; at the end it stays where it is and 0 is
        /// returned.
        /// </summary>
        public byte GetAdvance()
        {
            if ((_index < 0) || (_index >= _dataRef.Length)) return (0);
            return _dataRef[_index++];
        }


        public void Set(byte ch)
        {
            if ((_index >= 0) && (_index < _dataRef.Length)) _dataRef[_index] = ch;
        }

        public void Set(int i, byte ch)
        {
            i += _index;
            if ((i >= 0) && (i < _dataRef.Length)) _dataRef[i] = ch;
        }

        public void SetAdvance(byte ch)
        {
            if ((_index >= 0) && (_index < _dataRef.Length)) _dataRef[_index++] = ch;
        }

        /// <summary>
        /// Only the cursor and length are zeroed; the bytes and Text are kept.
        /// </summary>
        public void Reset()
        {
            _index = 0;
            _length = 0;
        }

        public int Find(string s, int off)
        {
            if (_text == null) return (-1);
            int i = _text.IndexOf(s, off);
            return (i);
        }


        public bool IsNumeric(int i)
        {
            i += _index;
            if ((i < 0) || (i >= _dataRef.Length)) return (false);

            return (char.IsNumber((char)_dataRef[i]));
        }



        /// <summary>
        /// The length is clipped to the end of the buffer: with 6 bytes, _index 4 and _length 5,
        /// the last 2 bytes are returned.
        /// </summary>
        public override string ToString()
        {
            int i = _length;

            if ((_index + _length) > _dataRef.Length) i = _dataRef.Length - _index;

            return Encoding.ASCII.GetString(_dataRef, _index, i);
        }


        // Resize the buffer, keeping as much data as fits
        public void Resize(int newSize)
        {

            // Growing keeps every byte and pads with zeros, while shrinking drops the tail.
            // _index, _length and Text are not adjusted.
            int bytesToCopy = (newSize > _dataRef.Length) ? _dataRef.Length : newSize;



            byte[] tmp = new byte[newSize];

            Buffer.BlockCopy(_dataRef, 0, tmp, 0, bytesToCopy);

            _dataRef = tmp;
        }
    }
}

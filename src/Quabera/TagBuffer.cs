using System;
using System.Globalization;

namespace Quabera
{
    /// <summary>
    /// Low level access to the tag buffer of the reader
    /// </summary>
    public class TagBuffer
    {
        private readonly Reader _reader;

        internal TagBuffer(Reader reader)
        {
            _reader = reader;
        }

        public ushort GetItemCount()
        {
            return UInt16.Parse(_reader.StxEtxRequest("1080").Substring(4), NumberStyles.HexNumber);
        }

        /// <summary>
        /// Reads an item
        /// </summary>
        /// <returns>tag type (2 hex digits) followed by the tag value</returns>
        public string ReadItem(ushort index)
        {
            return _reader.StxEtxRequest("1081" + index.ToString("X4")).Substring(4);
        }

        public void AddItem(byte tagType, string value)
        {
            _reader.StxEtxRequest("1082" + tagType.ToString("X2") + value);
        }

        public void Clear()
        {
            _reader.StxEtxRequest("1083");
        }

        /// <summary>
        /// Stores the tag buffer so that it is kept after a reset.
        /// </summary>
        public void Freeze()
        {
            _reader.StxEtxRequest("1084");
        }
    }
}

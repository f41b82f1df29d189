/*
 * Wraps the reader's Fifo commands. The sizes are parsed as hex after the first four reply
 * characters are dropped. Read and Peek pass the limit as four hex digits, so 256 becomes "0100",
 * and they return the raw reply with its prefix. Write sends src unchanged after the command.
 */
using System;

namespace Quabera
{
    public class Fifo
    {
        private Reader _reader;


        internal Fifo(Reader reader)
        {
            _reader = reader;
        }



        public uint GetTotalSize()
        {
            string size = _reader.StxEtxRequest("1078").Substring(4);
            return uint.Parse(size, System.Globalization.NumberStyles.HexNumber);
        }

        public uint GetUsedSize()
        {
            string size = _reader.StxEtxRequest("1079").Substring(4);
            return uint.Parse(size, System.Globalization.NumberStyles.HexNumber);
        }

        public string Read(UInt16 limit)
        {
            string data = _reader.StxEtxRequest("107A" + limit.ToString("X4"));
            return data;
        }

        public void Write(string src)
        {
            _reader.StxEtxRequest("107B" + src);
        }

        public string Peek(UInt16 limit)
        {
            string data = _reader.StxEtxRequest("107C" + limit.ToString("X4"));
            return data;
        }

        public void Discard()
        {
            _reader.StxEtxRequest("107D");
        }
    }
}

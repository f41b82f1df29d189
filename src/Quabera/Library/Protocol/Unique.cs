/*
 * Requests 6100 through the reader and returns the response after four characters.
 */
using System;

namespace Quabera {
    public class Unique : TransponderProtocolBase
    {
        internal Unique(Reader reader) : base(reader) { }

        public String GetUid() {
            return _reader.StxEtxRequest("6100").Substring(4);
        }
    }
}

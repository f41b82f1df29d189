/*
 * Returns the Hitag1 UID as the reply text after its 4-character header, using command 6200.
 */
using System;
using LibStxEtx_Shared;


namespace Quabera {
    public class Hitag1 : TransponderProtocolBase
    {
        internal Hitag1(Reader reader) : base(reader) { }
		
		public String GetUid() {
            return _reader.StxEtxRequest("6200").Substring(4);
        }
    }
}

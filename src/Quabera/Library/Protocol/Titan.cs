/*
 * Requests a Titan tag UID by sending 4400s with the fixed values 20 and 21, and returns the reply
 * after its 4-character header.
 */
using System;
using LibStxEtx_Shared;

namespace Quabera
{


    public class Titan : TransponderProtocolBase {
        internal Titan(Reader reader) : base(reader) { }

        public String GetUid() {

            String sequence = "20";
            String space = "21";         

            return _reader.StxEtxRequest("4400s" + sequence + space).Substring(4);
        }
    }
}

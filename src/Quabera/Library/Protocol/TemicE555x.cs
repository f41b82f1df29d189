/*
 * Reads a UID with command 6200, and Recognize returns true only when the reply payload is exactly
 * 01.
 */
using System;
using LibStxEtx_Shared;


namespace Quabera {
	public class TemicE555x : TransponderProtocolBase
	{
		internal TemicE555x(Reader reader) : base(reader){}

		public String GetUid()
		{
			return (_reader.StxEtxRequest("6200").Substring(4));
		}

		public Boolean Recognize()
		{
			return _reader.StxEtxRequest("3600S").Substring(4) == "01";
		}
	}
}

/*
 * Issues ICode commands for inventory, ID ranges, block reads and the EAS check, and decodes the
 * reader's hex replies; block reads can be addressed to one tag by Uid.
 */
using System;
using LibStxEtx_Shared;

namespace Quabera {
    public class ICode : TransponderProtocolBase {
        internal ICode(Reader reader) : base(reader) { }
        public UInt16 CreateInventory(bool cumulative = false, bool hfreset = true) {
			return UInt16.Parse(_reader.StxEtxRequest("6A20" + Util.GetInventoryParam(cumulative, hfreset)).Substring(6), System.Globalization.NumberStyles.HexNumber);
        }

		public Inventory GetIdRange(UInt16 start, UInt16 length, InventoryGetMode mode = InventoryGetMode.Uid) {
            string str = _reader.StxEtxRequest("6A22" + start.ToString("X4") + (length - 1).ToString("X4") + (Char)mode);
            return Inventory.Parse(_reader, TagType.ICode, str.Substring(8), mode);
        }

		
        public UInt32 ReadBlock(int block, Uid uid = null) {
            // Only the first value of the converted reply is returned.
            return ((UInt32[])((StxEtxDataResponse)_reader.StxEtxRequest("4A20" + block.ToString("X2") + "n" + Util.GetTagAdressParam(uid)).Substring(4)))[0];
        }

        /// <summary>
        /// Makes two requests: first one carrying the tag address, then the read itself, whose
        /// blocks follow the 0y marker as eight hex characters each. first and length minus one are
        /// sent as single hex digits, so first 2 and length 3 send 22.
        /// </summary>
        public UInt32[] ReadBlocks(int first, int length, Uid uid = null) {
            string cmd = "6A26" + Util.GetTagAdressParam(uid);
            _reader.StxEtxRequest(cmd);
            cmd = "4A10" + first.ToString("X1") + (length-1).ToString("X1");
            String str = _reader.StxEtxRequest(cmd);
            int stpos = str.IndexOf("0y");
            str = str.Substring(stpos + 2, length * 8);
            UInt32[] blocks = new UInt32[length];
            for (Int32 i = 0; i < length; i++) {
                blocks[i] = UInt32.Parse(str.Substring(i * 8, 8), System.Globalization.NumberStyles.HexNumber);
            }
            return blocks;
        }


		public Boolean EASAlarm()
		{
			return EASAlarm("6A29");
		}
	}
}

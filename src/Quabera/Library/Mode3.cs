/*
 * Sends Mode3 inventory, block read and block write commands to a reader as hex command strings
 * and decodes the replies. Inventory replies are split into Mode3Tag objects by
 * ParseInventoryResponse, which sizes each tag from its leading word. GetIdRange instead goes
 * through Inventory.Parse with the chosen mode. Block reads and writes go to one tag when a Uid is
 * passed.
 */
using System;
using LibStxEtx_Shared;

namespace Quabera {

    public class Mode3 : TransponderProtocolBase {
        internal Mode3(Reader reader) : base(reader) {}

        public UInt16 CreateInventory(bool cumulative = false, bool hfreset = true) {
			// The count is the hex text from character 6 to the end of the reply.
			return UInt16.Parse(_reader.StxEtxRequest("6F8C" + Util.GetInventoryParam(cumulative, hfreset)).Substring(6), System.Globalization.NumberStyles.HexNumber);
        }

        public Inventory GetInventory(Boolean pc = true) {
            String str = _reader.StxEtxRequest("6F8D");
            return ParseInventoryResponse(str.Substring(8), pc);
        }

        public Mode3Tag GetSingleId(UInt16 index) {
            return new Mode3Tag(new Uid(_reader.StxEtxRequest("6F8E" + index.ToString("X4")).Substring(4)), _reader);
        }

        public Inventory GetIdRange(UInt16 start, UInt16 length, InventoryGetMode mode = InventoryGetMode.Uid) {
            // Start and count minus one are sent as four hex digits each, then the mode as a
            // single character, so a count of 1 goes out as 0000.
            string str = _reader.StxEtxRequest("6F8E" + start.ToString("X4") + (length - 1).ToString("X4") + (Char)mode);
            return Inventory.Parse(_reader, TagType.Mode3, str.Substring(8), mode);
        }


        public Inventory CreateAndGetInventory(bool cumulative = false, bool hfreset = true, Boolean pc = false) {
            string str = _reader.StxEtxRequest("6F8F" + Util.GetInventoryParam(cumulative, hfreset));
            // This reply has a 10-character header, two more than GetInventory's, before the tag
            // records; pc defaults to false here.
            return ParseInventoryResponse(str.Substring(10), pc);
        }

        public void StartRealTimeInventory(bool loop = true) {
            // The reader hands each reply to ParseRealTimeInventory, which parses without the
            // leading word.
            _reader.StartRealTimeInventory("8F8Cs", loop, ParseRealTimeInventory);
        }

        public void StopRealTimeInventory(bool force = false) {
            _reader.StopRealTimeInventory(force);
        }

        private Inventory ParseRealTimeInventory(string resp) {
            return ParseInventoryResponse(resp.Substring(10));
        }

        /// <summary>
        /// Each record starts with a 4-character word whose upper five bits count the 4-character
        /// words that follow. With pc the Uid keeps that leading word; otherwise it holds only the
        /// words after it. Either way (epcLength + 1) * 4 characters are consumed, for example 28
        /// for a count of 6.
        /// </summary>
        private Inventory ParseInventoryResponse(String src, bool pc = false) {
            Inventory inv = new Inventory();
            while (src.Length > 0) {
                Mode3Tag tag;
                Int32 epcLength = GetEpcLength(src);
                if (pc) {
                    tag = new Mode3Tag(new Uid(src.Substring(0, 4 + (4 * epcLength))), _reader);
                } else {
                    tag = new Mode3Tag(new Uid(src.Substring(4, 4 * epcLength)), _reader);
                }
                src = src.Substring((epcLength + 1) * 4);
                inv.Tags.Add(tag);
            }
            return inv;
        }

        public UInt16 ReadBlock(Gen2Bank bank, ushort block, Uid uid = null) {
            return ReadBlocks(bank, block, 1, uid)[0];
        }

        public UInt16[] ReadBlocks(Gen2Bank bank, UInt16 first, Byte length, Uid uid = null) {
            // The count goes out as length minus one in two hex digits, so one block is 00; the
            // data after the 4-character header is converted through StxEtxDataResponse.
            return (UInt16[])((StxEtxDataResponse)_reader.StxEtxRequest("4F88m" + bank.ToString("X").Substring(1) + first.ToString("X4") + (length - 1).ToString("X2") + Util.GetTagAdressParam(uid)).Substring(4));
        }

        public ReturnStatus WriteBlock(Gen2Bank bank, ushort block, UInt16 data, Uid uid = null) {
            // The fixed 00 is the count-minus-one field for a single block, matching WriteBlocks;
            // the status is the single hex digit at character 4 of the reply.
            return (ReturnStatus)Int32.Parse(_reader.StxEtxRequest("5F88m" + bank.ToString("X").Substring(1) + block.ToString("X4") + "00" + data.ToString("X4") + Util.GetTagAdressParam(uid)).Substring(4, 1), System.Globalization.NumberStyles.HexNumber);
        }

        public ReturnStatus WriteBlocks(Gen2Bank bank, ushort first, UInt16[] data, Uid uid = null) {
            System.Text.StringBuilder cmd = new System.Text.StringBuilder();
            cmd.Append("5F88m" + bank.ToString("X").Substring(1) + first.ToString("X4") + (data.Length - 1).ToString("X2"));
            foreach (UInt16 item in data) {
                cmd.Append(item.ToString("X4"));
            }
            cmd.Append(Util.GetTagAdressParam(uid));
            return (ReturnStatus)Int32.Parse(_reader.StxEtxRequest(cmd.ToString()).Substring(4, 1), System.Globalization.NumberStyles.HexNumber);
        }

        private int GetEpcLength(String src) {
            return UInt16.Parse(src.Substring(0, 4), System.Globalization.NumberStyles.HexNumber) >> 11;
        }

        public Boolean EASAlarm()
		{
			return EASAlarm("6F86");
		}
    }
}

/*
 * Wraps the reader's Gen2 commands: inventory creation and retrieval, per-tag block reads and
 * writes in a chosen bank, and three reader settings read and written by key. GetInventory and
 * GetIdRange hand their hex replies to Inventory.Parse. CreateAndGetInventory and the real-time
 * path use ParseInventoryResponse here instead. Settings go through RequestSetting and
 * EditSetting, which share one key-plus-value command format.
 */
using System;
using LibStxEtx_Shared;

namespace Quabera {
    public class Gen2 : TransponderProtocolBase {

        /// <summary>
        /// Setting keys, sent as two hex digits by RequestSetting and EditSetting.
        /// </summary>
        private static readonly byte G2S_QVAL_START = 9;
        private static readonly byte G2S_SESSION = 10;
        private static readonly byte G2S_RSSI_FILTER = 36;


        internal Gen2(Reader reader) : base(reader) {}

        public UInt16 CreateInventory(Boolean cumulative = false) {
            // The tag count is the four hex characters at positions 6 to 9 of the reply; unlike
            // Mode3, the second inventory flag is always passed as true.
            return (UInt16.Parse(
                _reader.StxEtxRequest(
                    "6F3C" + 
                    Util.GetInventoryParam(cumulative, true)).Substring(
                        6, 
                        4), 
                System.Globalization.NumberStyles.HexNumber));
        }

        public Inventory GetInventory(InventoryGetMode mode = InventoryGetMode.Uid) {
            // The mode is appended as one character and also tells Inventory.Parse which fields
            // come before each UID; the first 8 reply characters are skipped.
            String str = _reader.StxEtxRequest("6F3D" + (Char)mode);
            return Inventory.Parse(_reader, TagType.Gen2, str.Substring(8), mode);
        }

        public Gen2Tag GetSingleId(UInt16 index) {
            return new Gen2Tag(new Uid(_reader.StxEtxRequest("6F3E" + index.ToString("X4")).Substring(4)), _reader);
        }

        public Inventory GetIdRange(UInt16 index, UInt16 count, InventoryGetMode mode = InventoryGetMode.Uid) {
            // Count is sent minus one, so GetIdRange(0, 5) sends 0000 and 0004.
            string str = _reader.StxEtxRequest("6F3E" + index.ToString("X4") + (count - 1).ToString("X4") + (Char)mode);
            return Inventory.Parse(_reader, TagType.Gen2, str.Substring(8), mode);
        }

        public Inventory CreateAndGetInventory(Boolean cumulative, Boolean pc) {
            String str = _reader.StxEtxRequest("6F3F" + Util.GetInventoryParam(cumulative, true));
            // Drops the 10-character header before the tag records.
            str = str.Substring(10);
            return ParseInventoryResponse(str, pc);
        }

		public void StartRealTimeInventory(bool loop = true)
		{
			_reader.StartRealTimeInventory("8F3Cs", loop, ParseRealTimeInventory);
		}

		public void StopRealTimeInventory(bool force = false)
		{
            _reader.StopRealTimeInventory(force);
		}

		private Inventory ParseRealTimeInventory(string resp)
		{
			// Uses ParseInventoryResponse's default pc of true, so real-time tags keep their
			// leading word in the Uid, unlike Mode3's real-time path.
			return ParseInventoryResponse(resp.Substring(10));
		}

		/// <summary>
		/// Consumes one record per pass: a 4-character word whose upper five bits count the
		/// 4-character words that follow. With pc the Uid includes that word; otherwise it holds
		/// only the words after it. A leading 3000 gives 6 words, so 28 characters are consumed.
		/// </summary>
		public Inventory ParseInventoryResponse(String src, bool pc = true) {
            Inventory inv = new Inventory();
            while (src.Length > 0) {
                Gen2Tag tag;
                Int32 epcLength = GetEpcLength(src);
                if (pc) {
                    tag = new Gen2Tag(new Uid(src.Substring(0, 4 + (4 * epcLength))), _reader);
                } else {
                    tag = new Gen2Tag(new Uid(src.Substring(4, 4 * epcLength)), _reader);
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
            return (UInt16[])((StxEtxDataResponse)_reader.StxEtxRequest("4F38m" + bank.ToString("X").Substring(1) + first.ToString("X4") + (length-1).ToString("X2") + Util.GetTagAdressParam(uid)).Substring(4));
        }

        public ReturnStatus WriteBlock(Gen2Bank bank, ushort block, UInt16 data, Uid uid = null) {
            // The fixed 00 is the count-minus-one field for one block; the result is the hex digit
            // at reply character 4.
            return (ReturnStatus)Int32.Parse(_reader.StxEtxRequest("5F38m" + bank.ToString("X").Substring(1) + block.ToString("X4") + "00" + data.ToString("X4") + Util.GetTagAdressParam(uid)).Substring(4, 1), System.Globalization.NumberStyles.HexNumber);
        }


        public ReturnStatus WriteBlocks(Gen2Bank bank, ushort first, UInt16[] data, Uid uid = null) {
            System.Text.StringBuilder cmd = new System.Text.StringBuilder();
            // The header carries the first address and count minus one; each value then follows as
            // four hex digits, and the tag address comes last.
            cmd.Append("5F38m" + bank.ToString("X").Substring(1) + first.ToString("X4") + (data.Length-1).ToString("X2"));
            foreach (UInt16 item in data) {
                cmd.Append(item.ToString("X4"));
            }
            cmd.Append(Util.GetTagAdressParam(uid));
            return (ReturnStatus)Int32.Parse(_reader.StxEtxRequest(cmd.ToString()).Substring(4, 1), System.Globalization.NumberStyles.HexNumber);
        }

        private int GetEpcLength(String src) {
            return UInt16.Parse(src.Substring(0, 4), System.Globalization.NumberStyles.HexNumber) >> 11;
        }


        public short GetRssiFilter()
        {
            // The stored filter is a positive number and this returns its negation, so a stored 70
            // reads as -70.
            return (short)(RequestSetting(G2S_RSSI_FILTER) * -1);
        }


        public void SetRssiFilter(short value)
        {
            // Sends the negated value, so SetRssiFilter(-70) writes 0046 and GetRssiFilter then
            // returns -70.
            EditSetting(G2S_RSSI_FILTER, (ushort)-value);
        }

        public UInt16 GetSessionParameter()
        {
            return RequestSetting(G2S_SESSION);
        }

        public void SetSessionParameter(UInt16 value)
        {
            EditSetting(G2S_SESSION, value);
        }

        public UInt16 GetQValueStart()
        {
            return RequestSetting(G2S_QVAL_START);
        }

        public void SetQValueStart(UInt16 value)
        {
            EditSetting(G2S_QVAL_START, value);
        }

        private UInt16 RequestSetting(byte key)
        {
            string resp = _reader.StxEtxRequest("1F30" + key.ToString("X2"));
            // The setting value is the four hex characters after the 4-character reply header.
            return UInt16.Parse(resp.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
        }

        private void EditSetting(byte key, UInt16 value)
        {
            _reader.StxEtxRequest("1F31" + key.ToString("X2") + value.ToString("X4"));
        }
    }
}

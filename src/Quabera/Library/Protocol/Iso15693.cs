using System;
using System.Collections;
using System.Collections.Generic;
using LibStxEtx_Shared;


namespace Quabera
{
    public class Iso15693 : TransponderProtocolBase
    {
        internal Iso15693(Reader reader) : base(reader) { }

        public UInt16 CreateInventory(bool cumulative = false, bool hfreset = true) {
            return UInt16.Parse(_reader.StxEtxRequest("6C20" + Util.GetInventoryParam(cumulative, hfreset)).Substring(6), System.Globalization.NumberStyles.HexNumber);
        }

        public Inventory GetInventory(InventoryGetMode mode) {
            string str = _reader.StxEtxRequest("6C21" + (char)mode);
            return Inventory.Parse(_reader, TagType.Iso15693, str.Substring(8), mode);
        }

        public Iso15693Tag GetSingleId(UInt16 index) {
            return new Iso15693Tag(new Uid(_reader.StxEtxRequest("6C22" + index.ToString("X4")).Substring(4)), _reader);
        }


        /// <summary>
        /// If the reader rejects the mode character, the request is repeated without it. The
        /// response is then parsed as plain Uid records, since it has no prefix fields.
        /// </summary>
        public Inventory GetIdRange(UInt16 start, UInt16 length, InventoryGetMode mode = InventoryGetMode.Uid) {
            string str = "";
            try {
                str = _reader.StxEtxRequest("6C22" + start.ToString("X4") + (length - 1).ToString("X4") + (Char)mode);
            } catch (StxEtxException sxe) {
                if (sxe.Code == StxEtxError.InvalidParameterValue) {
                    mode = InventoryGetMode.Uid;
                    str = _reader.StxEtxRequest("6C22" + start.ToString("X4") + (length - 1).ToString("X4"));
                } else {
                    throw new StxEtxException(sxe.Code);
                }
            }
            return Inventory.Parse(_reader, TagType.Iso15693, str.Substring(8), mode);
        }

        public Inventory CreateAndGetInventory(bool cumulative = false, bool hfreset = true, InventoryGetMode mode = InventoryGetMode.Uid) {
            string str = _reader.StxEtxRequest("6C24" +
                Util.GetInventoryParam(cumulative, hfreset) + (char)mode);
            // This response has a 10-character header before the records.
            return Inventory.Parse(_reader, TagType.Iso15693, str.Substring(10), mode);        
        }

        public void StartRealTimeInventory(bool loop = true) {
            _reader.StartRealTimeInventory("6c23si", loop, ParseRealTimeInventory);
        }

        public void StopRealTimeInventory(bool force = false) {
            _reader.StopRealTimeInventory(force);
        }

        private Inventory ParseRealTimeInventory(string resp) {
            // Real-time records are parsed as Uid-only.
            return Inventory.Parse(_reader, TagType.Iso15693, resp.Substring(10), InventoryGetMode.Uid);
        }


        public UInt32 ReadBlock(int block, Uid uid = null) {
            return ((UInt32[])((StxEtxDataResponse)_reader.StxEtxRequest("4C20" + block.ToString("X2") + "n" + Util.GetTagAdressParam(uid)).Substring(4)))[0];
        }

        public UInt32[] ReadBlocks(int first, int length, Uid uid = null) {
            return (UInt32[])(StxEtxDataResponse)_reader.StxEtxRequest(
                "4C24" + first.ToString("X2") + (length - 1).ToString("X2") + "n" +
                Util.GetTagAdressParam(uid)).Substring(4);
        }

        /// <summary>
        /// Reads subsequent blocks of a Iso15693 tag.
        /// </summary>
        /// <param name="first">Address (index) of the first block. Starting with 0.</param>
        /// <param name="length">Amount of blocks in total to be read.</param>
        /// <param name="blockSize">The block size in Byte.</param>
        /// <param name="uid">
        /// If specified, the command is send to a TAG with this ID only.
        /// If not specified, the command is sent to the first tag the reader finds.
        /// </param>
        /// <returns>
        /// The data of the tag as retrieved by the reader.
        /// </returns>
        public IList<byte[]> ReadBlocks(int first, int length, int blockSize, Uid uid = null) {
            string result = _reader.StxEtxRequest(
                "4C24" + first.ToString("X2") + (length - 1).ToString("X2") + "n" +
                Util.GetTagAdressParam(uid));
            StxEtxDataResponse dataResponse = (StxEtxDataResponse)result.Substring(4);
            // The block size is in bytes and each byte is two hex characters. Example: 4-byte
            // blocks are split every 8 characters.
            return dataResponse.ParseToListOfByteArray(blockSize * 2);
        }

        public ReturnStatus WriteBlock(int block, uint data, Uid uid = null) {
            // The tag address precedes the data here, unlike the Gen2 and Mode3 write layout.
            return (ReturnStatus)Int32.Parse(_reader.StxEtxRequest("5C20" + block.ToString("X2") + Util.GetTagAdressParam(uid) + data.ToString("X8")).Substring(4, 1), System.Globalization.NumberStyles.HexNumber);
        }

        public ReturnStatus WriteBlocks(int first, uint[] data, Uid uid = null) {
            System.Text.StringBuilder cmd = new System.Text.StringBuilder();
            // Blocks follow the address in order, 8 hex digits each, so data must not be empty.
            cmd.Append("5C24" + first.ToString("X2") + (data.Length - 1).ToString("X2") +
                Util.GetTagAdressParam(uid));
            foreach (UInt32 item in data) {
                cmd.Append(item.ToString("X8"));
            }
            return (ReturnStatus)Int32.Parse(_reader.StxEtxRequest(cmd.ToString()).Substring(4, 1), System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Writes subsequent blocks of a Iso15693 tag.
        /// </summary>
        /// <param name="first">Address (index) of the first block. Starting with 0.</param>
        /// <param name="blocks">Each array contains the data for a subsequent block.</param>
        /// <param name="uid">
        /// If specified, the command is send to a TAG with this ID only.
        /// If not specified, the command is sent to the first tag the reader finds.
        /// </param>
        public ReturnStatus WriteBlocks(int first, IList<byte[]> blocks, Uid uid = null) {
            var resultHex = new System.Text.StringBuilder();
            resultHex.Append("5C24" + first.ToString("X2") +
                (blocks.Count - 1).ToString("X2") + Util.GetTagAdressParam(uid));
            // Each array is appended as hex in list order, and the list must hold at least one
            // block.
            foreach (Byte[] block in blocks) {
                StringUtil.AppendByteArrayAsHexString(resultHex, block);
            }

            return (ReturnStatus)Int32.Parse(
                _reader.StxEtxRequest(resultHex.ToString()).Substring(4, 1), System.Globalization.NumberStyles.HexNumber);
        }


        public Boolean EASAlarm()
		{
			return EASAlarm("6CAB");
        }

        /// <summary>
        /// Nullable fields stay null when their flag bit is clear, and BytesPerBlock falls back to
        /// 4.
        /// </summary>
        public struct SystemInformation {
            public Byte? DSFID { get; internal set; }
            public Byte? AFI { get; internal set; }
            public int? AvailableBlocks { get; internal set; }
            public int BytesPerBlock { get; internal set; }
            public Byte? ICReference { get; internal set; }
        }
        
        /// <summary>
        /// Execute a simple ISO-15693 command and retrieve tag system information.
        /// </summary>
        public SystemInformation GetSystemInformation(Uid uid)
        {
            SystemInformation SysInfo = new SystemInformation();

            string resultStr = _reader.StxEtxRequest("4C16" + Util.GetTagAdressParam(uid)).Substring(4);

            // Without the "0y" data marker, no field is set and only the block size default
            // applies.
            if(resultStr[0] == '0' && resultStr[1] == 'y')
            {
                int ptr = 2;

                if (resultStr.Length < 12)
                    throw new FormatException("The response contains invalid data.");

                // Optional fields appear in flag-bit order, so the checks below must keep that
                // order.
                byte infoFlags = ParseNextByte(resultStr, ref ptr);

                // consume block
                ptr += 16;

                if ((infoFlags & 0x01) != 0)
                    SysInfo.DSFID = ParseNextByte(resultStr, ref ptr);

                if ((infoFlags & 0x02) != 0)
                    SysInfo.AFI = ParseNextByte(resultStr, ref ptr);

                if ((infoFlags & 0x04) != 0)
                {
                    // The response holds both values minus one. Example: 0x1B means 28 blocks and
                    // 0x03 means 4 bytes.
                    SysInfo.AvailableBlocks = ParseNextByte(resultStr, ref ptr) + 1;
                    SysInfo.BytesPerBlock = ParseNextByte(resultStr, ref ptr) + 1;
                }

                if ((infoFlags & 0x08) != 0)
                    SysInfo.ICReference = ParseNextByte(resultStr, ref ptr);
            }

            // if the tag does not supply the block size, assume 4 bytes
            if (SysInfo.BytesPerBlock == 0)
                SysInfo.BytesPerBlock = 4;

            return SysInfo;
        }

        private static byte ParseNextByte(string resp, ref int startPos)
        {
            // Reads two hex characters and moves the position past them.
            byte value = byte.Parse(resp.Substring(startPos, 2), System.Globalization.NumberStyles.HexNumber);
            startPos += 2;
            return value;
        }
    }
}

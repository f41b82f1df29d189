/*
 * An Iso15693 tag whose block reads and writes forward to the reader's Iso15693 object with this
 * tag's Uid, using 32-bit block values.
 */
using System;
using LibStxEtx_Shared;

namespace Quabera {
    public class Iso15693Tag : Tag
    {
        /// <summary>
        /// Public field that the constructor does not set, so it stays 0 until assigned.
        /// </summary>
        public Byte Dsfid;

        public Iso15693Tag(Uid uid, Reader reader, UInt16 counter = 0, MuxStep mux = default(MuxStep), Int16 strength = 0, Byte sfr = 0)
            : base(uid, TagType.Iso15693, reader, counter, mux, strength, sfr) { }

        public UInt32 ReadBlock(Byte block) {
            return _reader.Iso15693.ReadBlock(block, _uid);
        }

        public UInt32[] ReadBlocks(Byte first, Byte length) {
            return _reader.Iso15693.ReadBlocks(first, length, _uid);
        }

        public ReturnStatus WriteBlock(Byte block, UInt32 data) {
            return _reader.Iso15693.WriteBlock(block, data, _uid);
        }

        public ReturnStatus WriteBlocks(Byte first, UInt32[] data) {
            return _reader.Iso15693.WriteBlocks(first, data, _uid);
        }
    }
}

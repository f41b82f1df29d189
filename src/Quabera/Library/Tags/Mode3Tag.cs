/*
 * A Mode3 tag whose block methods forward to the reader's Mode3 object with its own Uid. The base
 * constructor receives TagType.Gen2, so its stored type is Gen2.
 */
using LibStxEtx_Shared;
namespace Quabera {

    public class Mode3Tag : Tag {

        public Mode3Tag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = default(MuxStep), short strength = 0, byte sfr = 0)
            : base(uid, TagType.Gen2, reader, counter, mux, strength, sfr) { }

        public ushort ReadBlock(Gen2Bank bank, byte block) {
            return _reader.Mode3.ReadBlock(bank, block, _uid);
        }

        public ushort[] ReadBlocks(Gen2Bank bank, byte first, byte length) {
            return _reader.Mode3.ReadBlocks(bank, first, length, _uid);
        }

        public ReturnStatus WriteBlock(Gen2Bank bank, ushort block, ushort data) {
            return _reader.Mode3.WriteBlock(bank, block, data, _uid);
        }

        public ReturnStatus WriteBlocks(Gen2Bank bank, ushort first, ushort[] data) {
            return _reader.Mode3.WriteBlocks(bank, first, data, _uid);
        }
    }
}

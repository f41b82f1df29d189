/*
 * A tag of type Hitag1 that adds nothing beyond the base constructor and its defaults.
 */
namespace Quabera {
    public class Hitag1Tag : Tag {
        public Hitag1Tag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = default(MuxStep), short strength = 0, byte sfr = 0)
            : base(uid, TagType.Hitag1, reader, counter, mux, strength, sfr) { }
    }
}

/*
 * A tag of type Titan with only the base constructor and zero defaults.
 */
namespace Quabera {
    public class TitanTag : Tag {
        public TitanTag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = default(MuxStep), short strength = 0, byte sfr = 0)
            : base(uid, TagType.Titan, reader, counter, mux, strength, sfr) { }
    }
}

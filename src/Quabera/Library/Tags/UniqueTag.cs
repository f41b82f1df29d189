/*
 * A tag of type Unique with no members beyond the base constructor.
 */
namespace Quabera {
    public class UniqueTag : Tag {
        public UniqueTag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = default(MuxStep), short strength = 0, byte sfr = 0)
            : base(uid, TagType.Unique, reader, counter, mux, strength, sfr) { }
  
    }
}

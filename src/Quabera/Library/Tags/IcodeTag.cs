/*
 * A tag of type ICode with no operations of its own, only the base constructor.
 */
namespace Quabera {
    public class ICodeTag : Tag {
        public ICodeTag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = default(MuxStep), short strength = 0, byte sfr = 0)
            : base(uid, TagType.ICode, reader, counter, mux, strength, sfr) { }
  
    }
}

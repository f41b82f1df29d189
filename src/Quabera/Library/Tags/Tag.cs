namespace Quabera {

    /// <summary>
    /// A transponder found by an inventory, base of the protocol specific tag classes.
    /// </summary>
    public class Tag {

        protected readonly Reader _reader;
        protected readonly Uid _uid;
        private readonly short _strength;

        protected Tag(Uid uid, TagType type, Reader reader, ushort counter, MuxStep mux, short strength, byte sfr) {
            _uid = uid;
            _reader = reader;
            _strength = strength;
        }

        public Uid Uid {
            get {
                return _uid;
            }
        }

        /// <summary>
        /// Response signal strength as reported by the reader
        /// </summary>
        public short SignalStrength {
            get {
                return _strength;
            }
        }

        public override string ToString() {
            return _uid.ToString();
        }

        /// <summary>
        /// Creates the tag class that belongs to the given tag type.
        /// </summary>
        public static Tag Create(Uid uid, TagType type, Reader reader, ushort counter, MuxStep mux, short strength, byte sfr) {
            switch (type) {
                case TagType.Gen2: return new Gen2Tag(uid, reader, counter, mux, strength, sfr);
                case TagType.Mode3: return new Mode3Tag(uid, reader, counter, mux, strength, sfr);
                case TagType.Iso15693: return new Iso15693Tag(uid, reader, counter, mux, strength, sfr);
                case TagType.ICode: return new ICodeTag(uid, reader, counter, mux, strength, sfr);
                case TagType.Hitag1: return new Hitag1Tag(uid, reader, counter, mux, strength, sfr);
                case TagType.Titan: return new TitanTag(uid, reader, counter, mux, strength, sfr);
                case TagType.Unique: return new UniqueTag(uid, reader, counter, mux, strength, sfr);
                default: return new Tag(uid, type, reader, counter, mux, strength, sfr);
            }
        }
    }
}

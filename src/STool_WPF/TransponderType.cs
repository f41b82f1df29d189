using System.Collections.Generic;
using Quabera;

namespace STool_WPF
{
    /// <summary>
    /// a tag type the worker scans for: its inventory, or its EAS alarm (no ID, one record per type)
    /// </summary>
    public class TransponderType
    {
        // the tag types the worker scans for, in list order; the ones the reader offers EAS alarms for
        private static readonly TagType[] ScannedTypes = { TagType.Gen2, TagType.Mode3, TagType.Iso15693, TagType.ICode, TagType.Unique, TagType.Hitag1, TagType.Titan, TagType.TemicE555x };
        private static readonly TagType[] EASTypes = { TagType.Mode3, TagType.Iso15693, TagType.ICode };

        public TagType TagType { get; private set; }

        public bool IsEAS { get; private set; }

        public TransponderType(TagType tagType, bool isEAS = false)
        {
            TagType = tagType;
            IsEAS = isEAS;
        }

        public string GetDisplayString()
        {
            return TagType.GetDisplayString() + (IsEAS ? " EAS" : "");
        }

        public override string ToString()
        {
            return GetDisplayString();
        }

        /// <summary>
        /// Gen2 and Mode3 have the four banks, ISO 15693 and I-Code user memory only, the others (and EAS) none
        /// </summary>
        public bool HasMultipleMemoryBanks
        {
            get { return !IsEAS && (TagType == TagType.Gen2 || TagType == TagType.Mode3); }
        }

        /// <summary>
        /// An EAS entry never has a bank. ISO 15693 and I-Code answer only for User.
        /// </summary>
        public bool HasMemoryBank(Gen2Bank bank)
        {
            if (HasMultipleMemoryBanks)
                return true;
            return !IsEAS && bank == Gen2Bank.User && (TagType == TagType.Iso15693 || TagType == TagType.ICode);
        }

        /// <summary>
        /// the types to offer for the tag types a reader supports (SystemControl.GetSupportedTagTypes)
        /// </summary>
        public static List<TransponderType> GetTransponderTypes(TagType supported)
        {
            // supported is a flag set; a type is offered only when all its bits are set. Inventory
            // entries come first in ScannedTypes order, then the EAS entries.
            var types = new List<TransponderType>();
            foreach (TagType tagType in ScannedTypes)
                if ((supported & tagType) == tagType)
                    types.Add(new TransponderType(tagType));
            foreach (TagType tagType in EASTypes)
                if ((supported & tagType) == tagType)
                    types.Add(new TransponderType(tagType, true));
            return types;
        }
    }
}

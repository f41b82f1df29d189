/*
 * Holds a list of tags read from a reader and turns the reader's hex-string inventory replies into
 * Tag objects. Parse walks a reply one record at a time. It picks the fixed fields named by the
 * requested mode, sizes each UID through GetUidLength, and builds the tag with Tag.Create. Merge
 * and Contains compare tags only by Uid. The Tags list is exposed directly, so tags added through
 * it skip that duplicate check.
 */
using LibStxEtx_Shared;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quabera {

    public class Inventory : IEnumerable {

        /// <summary>
        /// Backing list kept in insertion order; it can hold tags with equal Uids when it is filled
        /// through Tags or Parse.
        /// </summary>
        private List<Tag> _tags;

        public Inventory() {
            _tags = new List<Tag>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers show up in this inventory.
        /// </summary>
        public List<Tag> Tags {
            get {
                return _tags;
            }
        }

        public IEnumerator GetEnumerator() {
            return _tags.GetEnumerator();
        }

        public bool Contains(Tag tag) {
            return Contains(tag.Uid);
        }

        /// <summary>
        /// Linear scan with Uid.Equals, so each call costs time in proportion to the number of tags
        /// held.
        /// </summary>
        public bool Contains(Uid uid) {
            foreach (Tag t in _tags) {
                if (t.Uid.Equals(uid)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends each incoming tag whose Uid is not yet present. Because _tags grows during the
        /// loop, a Uid repeated inside the incoming inventory is added once. Existing tags keep
        /// their order and new ones go to the end.
        /// </summary>
        public void Merge(Inventory inventory) {
            foreach (Tag tag in inventory) {
                if (!Contains(tag)) {
                    _tags.Add(tag);
                }
            }
        }

        /// <summary>
        /// One string per tag from Uid.ToString, in list order, with duplicates included.
        /// </summary>
        public string[] ToStringArray() {
            List<string> list = new List<string>();
            foreach (Tag tag in _tags) {
                list.Add(tag.Uid.ToString());
            }
            return list.ToArray();
        }

        /// <summary>
        /// Consumes src from the front: each pass parses one record and removes usedSrcChars
        /// characters, stopping when the string is empty. Offsets are in characters, written as
        /// bytes times two for hex text. In All mode a record is counter (chars 0-3), mux step
        /// (4-7), strength (8-11), special function byte (12-13), then the UID from 14. Each other
        /// mode keeps only its own field before the UID, and fields outside the mode stay at their
        /// zero defaults.
        /// </summary>
        public static Inventory Parse(Reader reader, TagType type, String src, InventoryGetMode mode = InventoryGetMode.Uid) {
            Inventory inv = new Inventory();

            while (src.Length > 0) {
                Tag t;
                UInt16 c = 0;
                MuxStep m = new MuxStep();
                Int16 s = 0;
                Byte f = 0;
                Uid u = new Uid("");
                int usedSrcChars = 0;
                switch (mode) {
                    case InventoryGetMode.All:                        
                        c = Util.GetUShort(src, 0);
                        m = new MuxStep(src.Substring(2 * 2, 2 * 2));
                        s = Util.GetShort(src, 4 * 2);
                        f = Util.GetByte(src, 6 * 2);
                        // The length is measured from the text that starts at the UID, because for
                        // Gen2 and Mode3 it is read from the UID's own first word.
                        Int32 uidLength = GetUidLength(type, src.Substring(7 * 2));
                        u = new Uid(src.Substring(7 * 2, uidLength));
                        usedSrcChars = 7*2 + uidLength;
                        break;
                    case InventoryGetMode.AntennaPorts:
                        m = new MuxStep(src.Substring(0, 2 * 2));
                        uidLength = GetUidLength(type, src.Substring(2*2));
                        u = new Uid(src.Substring(2*2, uidLength));
                        usedSrcChars = 2*2 + uidLength;
                        break;
                    case InventoryGetMode.Counter:
                        c = Util.GetUShort(src, 0);
                        uidLength = GetUidLength(type, src.Substring(2*2));
                        u = new Uid(src.Substring(2*2, uidLength));
                        usedSrcChars = 2*2 + uidLength;
                        break;
                    case InventoryGetMode.Localization:
                        m = new MuxStep(src.Substring(0, 2 * 2));
                        s = Util.GetShort(src, 2*2);
                        uidLength = GetUidLength(type, src.Substring(4*2));
                        u = new Uid(src.Substring(4*2, uidLength));
                        usedSrcChars = 4*2 + uidLength;
                        break;
                    case InventoryGetMode.ResponseSignal:
                        s = Util.GetShort(src, 0);
                        uidLength = GetUidLength(type, src.Substring(2*2));
                        u = new Uid(src.Substring(2*2, uidLength));
                        usedSrcChars = 2*2 + uidLength;
                        break;
                    case InventoryGetMode.SpecialFunction:
                        f = Util.GetByte(src, 0);
                        uidLength = GetUidLength(type, src.Substring(1*2));
                        u = new Uid(src.Substring(1*2, uidLength));
                        usedSrcChars = 1*2 + uidLength;
                        break;
                    case InventoryGetMode.Uid:
                        uidLength = GetUidLength(type, src.Substring(0));
                        u = new Uid(src.Substring(0, uidLength));
                        usedSrcChars = 0 + uidLength;
                        break;
                    default:
                        break;
                }
                t = Tag.Create(u, type, reader, c, m, s, f);
                inv.Tags.Add(t);
                src = src.Substring(usedSrcChars);
            }

            return inv;
        }

        /// <summary>
        /// Returns the UID length in characters: 16 for ICode and for Iso15693. For Mode3 and Gen2,
        /// the upper five bits of the first unsigned short give a word count. A leading 3000 hex
        /// shifts to 6, giving 4 + 4*6 = 28 characters with the leading word included in the UID.
        /// Any other type yields 0.
        /// </summary>
        private static Int32 GetUidLength(TagType type, String src) {
            switch (type) {
                case TagType.ICode:
                    return 8 * 2;

                case TagType.Iso15693:
                    return 16;

                case TagType.Mode3:
                    return 2*2 + 2*2 * (Util.GetUShort(src, 0) >> 11);

                case TagType.Gen2:
                    return 2*2 + 2*2 * (Util.GetUShort(src, 0) >> 11);

                default:
                    return 0;
            }
        }
    }
}

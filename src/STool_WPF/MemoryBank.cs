/*
 * View model for one Gen2 memory bank, whose Blocks collection is indexed by block address.
 * Entries before the first read block are null. Each SetBlocks overload replaces the whole
 * collection content from reader data, rebuilds the Ascii text and raises the updated flag. The
 * flag stays raised until ResetWasUpdatedFlag is called. The parent DataRecord supplies the block
 * size and is handed to each BlockRecord.
 */
using Quabera;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace STool_WPF
{
    public class MemoryBank : ViewModelBase
    {
        private DataRecord parent;
        public Gen2Bank Type { get; private set; }
        public int BlockCount { get; set; }
        private ObservableCollection<BlockRecord> blocks;
        public ObservableCollection<BlockRecord> Blocks 
        {
            get => blocks;
            set 
            {
                // Replacing the collection also raises Ascii so bindings re-read it, but the Ascii
                // text itself is not recomputed here.
                if (!ReferenceEquals(value, blocks))
                {
                    blocks = value;
                    NotifyPropertyChanged("Blocks");
                    NotifyPropertyChanged("Ascii");
                }
            }
        }
        bool blockWasUpdated;
        public bool BlocksUpdated { get => blockWasUpdated; set => blockWasUpdated = value; }
        private string ascii;
        public string Ascii
        {
            get => ascii;
            private set
            {
                if (value != ascii)
                {
                    ascii = value;
                    NotifyPropertyChanged("Ascii");
                }
            }
        }
         
        public MemoryBank(Gen2Bank type, DataRecord parent)
        {
            this.Type = type;
            this.BlockCount = 0;
            this.Blocks = new ObservableCollection<BlockRecord>();
            this.Ascii = string.Empty;
            this.parent = parent;
        }

        /// <summary>
        /// The copy makes new BlockRecord objects, keeping nulls in place, but shares the same
        /// parent. BlocksUpdated is not copied and starts false.
        /// </summary>
        public MemoryBank(MemoryBank other)
        {
            parent = other.parent;
            Type = other.Type;
            BlockCount = other.BlockCount;

            Blocks = new ObservableCollection<BlockRecord>();
            foreach (BlockRecord r in other.Blocks)
            {
                Blocks.Add(r != null ? new BlockRecord(r) : null);
            }
            Ascii = other.Ascii;
        }

        /// <summary>
        /// Returns |endBlock - startBlock| + 1 values read upward from startBlock. For example,
        /// start 2 and end 5 read indexes 2 to 5. Null records and empty hex both give 0.
        /// </summary>
        public ushort[] GetBlocksAsUshort(int startBlock, int endBlock)
        {
            int blockCount = CalcLength(startBlock, endBlock);
            ushort[] ushorts = new ushort[blockCount];
            for (int i = 0; i < blockCount; i++)
            {
                BlockRecord r = Blocks[startBlock + i];
                if (r != null)
                {
                    // Check if Hex-Value is empty before trying to convert, 
                    // otherwise 0 is given instead
                    // Can happen if memory bank is only partially filled
                    ushorts[i] = r.HexValue != "" ? Convert.ToUInt16(r.HexValue, 16) : (ushort)0;
                }
            }
            return ushorts;
        }

        /// <summary>
        /// Both ends are inclusive, and it returns an empty list when endBlock is less than
        /// startBlock.
        /// </summary>
        public IList<byte[]> GetBlocks(int startBlock, int endBlock)
        {
            List<byte[]> bytes = new List<byte[]>();
            for (int i = startBlock; i <= endBlock; i++)
            {
                bytes.Add(Blocks[i].GetBytes());
            }
            return bytes;
        }

        private static int CalcLength(int startBlock, int endBlock)
        {
            return Math.Abs(endBlock - startBlock) + 1;
        }

        /// <summary>
        /// Each word is formatted as hex padded to twice the parent's block size in bytes. With
        /// 2-byte blocks the format is "X4", so 0x1A becomes "001A". A null array leaves the bank
        /// and the flag unchanged.
        /// </summary>
        public void SetBlocks(ushort[] blocks, int startBlock)
        {
            if (blocks != null)
            {
                int stringLength = parent.BlockSizeInBytes * 2;

                Blocks.Clear();
                Ascii = "";
                for (int i = 0; i < startBlock; i++)
                {
                    Blocks.Add(null);
                }

                for (int i = 0; i < blocks.Length; i++)
                {
                    BlockRecord br = new BlockRecord((i + startBlock), blocks[i].ToString("X" + stringLength.ToString()), parent);
                    Blocks.Add(br);
                }
                UpdateAsciiStr();
                blockWasUpdated = true;
            }
        }

        /// <summary>
        /// Same as the ushort overload except that each value always gets 8 hex digits, whatever
        /// the parent's block size.
        /// </summary>
        public void SetBlocks(uint[] blocks, int startBlock)
        {
            if (blocks != null)
            {
                Blocks.Clear();
                Ascii = "";
                for (int i = 0; i < startBlock; i++)
                {
                    Blocks.Add(null);
                }

                for (int i = 0; i < blocks.Length; i++)
                {
                    BlockRecord br = new BlockRecord((i + startBlock), blocks[i].ToString("X8"), parent);
                    Blocks.Add(br);
                }
                UpdateAsciiStr();
                blockWasUpdated = true;
            }
        }

        /// <summary>
        /// blockAddress carries on from the null padding, so the first record gets address
        /// startBlock.
        /// </summary>
        public void SetBlocks(IList<byte[]> blocks, int startBlock)
        {
            if (blocks != null)
            {
                Blocks.Clear();
                Ascii = "";
                int blockAddress = 0;
                for (; blockAddress < startBlock; blockAddress++)
                {
                    Blocks.Add(null);
                }
                foreach (byte[] b in blocks)
                {
                    BlockRecord br = new BlockRecord(blockAddress, b, parent);
                    Blocks.Add(br);
                    blockAddress++;
                }
                UpdateAsciiStr();
                blockWasUpdated = true;
            }
        }

        /// <summary>
        /// Concatenates the ASCII text of every non-null block in address order. Padding entries
        /// add nothing.
        /// </summary>
        public void UpdateAsciiStr()
        {
            StringBuilder sb = new StringBuilder();
            foreach (BlockRecord b in Blocks)
            {
                if (b != null)
                {
                    sb.Append(b.AsciiValue);
                }
            }
            Ascii = sb.ToString();
        }

        internal void ResetWasUpdatedFlag()
        {
            blockWasUpdated = false;
        }
    }
}

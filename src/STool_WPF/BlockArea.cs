/*
 * Holds a block range within one memory bank, with -1 meaning an unset start or end. The
 * constructor orders the two bounds, and IsValid reports whether the range can be used.
 */
namespace STool_WPF
{
    using Quabera;
 			
    class BlockArea
    {
        public Gen2Bank Bank
        {
            get;
            private set;
        }

        public int StartBlock
        {
            get;
            set;
        }

        public int EndBlock
        {
            get;
            set;
        }

        public bool IsValid
        {
            get
            {
                // The default constructor leaves both bounds at -1, so such an area is never valid
                // until both bounds are set.
                return (StartBlock != -1) && (EndBlock != -1) && (StartBlock <= EndBlock);
            }
        }

        public BlockArea(Gen2Bank bank)
            : this(bank, -1, -1)
        {
        }

        public BlockArea(Gen2Bank bank, int start, int end)
        {
            Bank = bank;

            // Stores the smaller bound as StartBlock, so (bank, 7, 3) gives StartBlock 3 and
            // EndBlock 7.
            if (start < end)
            {
                this.StartBlock = start;
                this.EndBlock = end;
            }
            else
            {
                this.StartBlock = end;
                this.EndBlock = start;
            }
        }

    }
}

/*
 * Defines a fixed set of memory bank choices, each pairing a Gen2Bank value with a display name.
 * The private constructor means only the five static instances exist. GetAllItems hands out one of
 * two lists, which differ only in how the Epc bank is labelled.
 */
namespace STool_WPF
{
    using System.Collections.Generic;
    using System.Linq;
    using Quabera;

    public class BankType
    {
        public static readonly BankType Reserved = new BankType(Gen2Bank.Reserved, "Reserved");
        public static readonly BankType EPC = new BankType(Gen2Bank.Epc, "EPC");
        /// <summary>
        /// UII maps to the same Gen2Bank.Epc value as EPC; only the displayed name differs.
        /// </summary>
        public static readonly BankType UII = new BankType(Gen2Bank.Epc, "UII");
        public static readonly BankType TID = new BankType(Gen2Bank.Tid, "TID");
        public static readonly BankType User = new BankType(Gen2Bank.User, "User");

        private static BankType[] AllBanks = new[] {Reserved, EPC, TID, User};
        /// <summary>
        /// Same order as AllBanks, with UII in the slot where AllBanks has EPC.
        /// </summary>
        private static BankType[] AllBanksForMode3 = new[] {Reserved, UII, TID, User};
        
        public Gen2Bank Value
        {
            get;
            private set;
        }

        public string Name
        {
            get; 
            private set;
        }

        private BankType(Gen2Bank value, string name)
        {
            Value = value;
            Name = name;
        }

        /// <summary>
        /// Returns the display name, so a list that shows items through ToString shows Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// forMode3 true gives Reserved, UII, TID, User; false gives the same banks with EPC in
        /// place of UII.
        /// </summary>
        public static IEnumerable<BankType> GetAllItems(bool forMode3)
        {
            if (forMode3)
                return AllBanksForMode3.AsEnumerable();
            return AllBanks.AsEnumerable();
        }
    }
}

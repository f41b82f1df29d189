using System;
namespace Quabera
{
    /// <summary>
    /// Modulation schemes available for transponders of type EM4205.
    /// </summary>
    public enum Em4205Coding : byte
    {
        /// <summary>
        /// Manchester coding
        /// </summary>
        Manchester = 0x00,
        /// <summary>
        /// biphase space coding
        /// </summary>
        Biphase = 0x01,
    }
    /// <summary>
    /// Structure holding coding and datarate for the EM4205 transponders.
    /// </summary>
    public struct Em4205Config
    {
        /// <summary>
        /// the modulation scheme to be used to exchange data block written to or read from the transponder
        /// </summary>
        public Em4205Coding coding;
        /// <summary>
        /// Options: Data rates EM4205_DataRate.Rf64 or  EM4205_DataRate.Rf32
        /// </summary>
        public Em4205DataRate datarate;
        /// <summary>
        /// Options: 0 - no last transponder, 1 - last transponder
        /// </summary>
        public byte last;
    }
    /// <summary>
    ///  Data rates Em4205
    /// </summary>
    public enum Em4205DataRate : byte
    {
        /// <summary>
        /// Data rate for Em4205 of rf/64 (= 2000 baud (Manchester) or 4000 baud space (biphase))
        /// </summary>
        Rf64 = 0x40,
        /// <summary>
        /// Data rate for Em4205 of rf/32 (= 4000 baud (Manchester) or 8000 baud space (biphase))
        /// </summary>
        Rf32 = 0x20,
    }
    /// <summary>
    /// Write access protection bits for EM4205 transponders.
    /// </summary>
    [Flags]
    public enum Em4205Protection : ushort
    {
        /// <summary>
        /// Protection bit of block 0
        /// </summary>
        Word00 = 0x0001,
        /// <summary>
        /// Protection bit of block 1
        /// </summary>
      	Word01 = 0x0002,
        /// <summary>
        /// Protection bit of block 2
        /// </summary>
        Word02 = 0x0004,
        /// <summary>
        /// Protection bit of block 3
        /// </summary>
	    Word03 = 0x0008,
        /// <summary>
        /// Protection bit of block 4
        /// </summary>
	    Word04 = 0x0010,
        /// <summary>
        /// Protection bit of block 5
        /// </summary>
	    Word05 = 0x0020,
        /// <summary>
        /// Protection bit of block 6
        /// </summary>
	    Word06 = 0x0040,
        /// <summary>
        /// Protection bit of block 7
        /// </summary>
	    Word07 = 0x0080,
        /// <summary>
        /// Protection bit of block 8
        /// </summary>
	    Word08 = 0x0100,
        /// <summary>
        /// Protection bit of block 9
        /// </summary>
	    Word09 = 0x0200,
        /// <summary>
        /// Protection bit of block 10
        /// </summary>
	    Word10 = 0x0400,
        /// <summary>
        /// Protection bit of block 11
        /// </summary>
	    Word11 = 0x0800,
        /// <summary>
        /// Protection bit of block 12
        /// </summary>
	    Word12 = 0x1000,
        /// <summary>
        /// Protection bit of block 13
        /// </summary>
	    Word13 = 0x2000,
        /// <summary>
        /// Protection bit for all blocks 0 to 13
        /// </summary>
	    Protection = 0x4000
    }
}

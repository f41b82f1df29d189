using System;
using System.Linq;

namespace Quabera
{
    /// <summary>
    /// Defines the return status of Gen2WriteEpcId
    /// </summary>
    public enum ReturnStatus : byte
    {
        /// <summary>
        /// Call succeeded
        /// </summary>
        OK = 0,
        /// <summary>
        /// No transponder present
        /// </summary>
        NoLabel = 1,
        /// <summary>
        /// C4P CRC error
        /// </summary>
        CrcError = 2,
        /// <summary>
        /// Weak transponder signal
        /// </summary>
        WeakCollision = 3,
        /// <summary>
        /// Yes transponder activated
        /// </summary>
        NoActOk = 4,
        /// <summary>
        /// Wrong transponder ID
        /// </summary>
        WrongSnr = 5,
        /// <summary>
        /// Failure due to protection on transponder
        /// </summary>
        Protected = 6,
        /// <summary>
        /// Other failure in addition to 5 and 6
        /// </summary>
        Failes = 7,
        /// <summary>
        /// User memory block not present on transponder
        /// </summary>
        NoBlock = 8,
        /// <summary>
        /// No success receiving answer from transponder
        /// </summary>
        CmdError = 9,
        /// <summary>
        /// Internal error
        /// </summary>
        GenError = 10,
        /// <summary>
        /// Version of reader does not support STx/Etx commands
        /// </summary>
        VerError = 11
    }
	
    /// <summary>
    /// Button types used by Api.ShowMessageBox
    /// </summary>
    public enum STTMessageBoxButtons
    {
        /// <summary>
        /// No buttons - to implement your own
        /// </summary>
        None = -1, //Cannot be assigned 
        /// <summary>
        /// Abort - Retry - Ignore
        /// </summary>
        AbortRetryIgnore = 2,
        /// <summary>
        /// OK
        /// </summary>
        OK = 0,
        /// <summary>
        /// OK - Cancel
        /// </summary>
        OKCancel = 1,
        /// <summary>
        /// Retry - Cancel
        /// </summary>
        RetryCancel = 5,
        /// <summary>
        /// Yes - No
        /// </summary>
        YesNo = 4,
        /// <summary>
        /// Yes - No - Cancel
        /// </summary>
        YesNoCancel = 3
    }
	
    /// <summary>
    /// Transponder protocols that can be supported (i.e. an interface described in "ITransponderProtocol.cs" is implemented)
    /// </summary>
    [Flags]
    public enum TagType : uint
    {
        /// <summary>
        /// Philips Pcf 7930 (125KHz).
        /// </summary>
        Pcf7930 = 0x001,

        /// <summary>
        /// Hitag 1
        /// </summary>
        Hitag1 = 0x002,

        /// <summary>
        /// Unique
        /// </summary>
        Unique = 0x004,

        /// <summary>
        /// HITAGS_TTF
        /// </summary>
        Titan = 0x008,

        /// <summary>
        /// TEMIC E5550
        /// </summary>
        TemicE555x = 0x020,

        /// <summary>
        /// Hitag 2
        /// </summary>
        Hitag2 = 0x080,

        /// <summary>
        /// ICode
        /// </summary>
        ICode = 0x200,

        /// <summary>
        /// ISO 15693
        /// </summary>
        Iso15693 = 0x800,

        /// <summary>
        /// ISO 11784 - not implemented.
        /// </summary>
        Iso11784 = 0x1000,

        /// <summary>
        /// Gen 2
        /// </summary>
        Gen2 = 0x040000,

        /// <summary>
        /// EM4305
        /// </summary>
        Em4x05 = 0x1000000,

        /// <summary>
        /// Mode 3
        /// </summary>
        Mode3 = 0x4000000,
    }
    /// <summary>
    /// Initialization strategy of ISetupTransponder interfaces
    /// </summary>
    public enum InitStrategy : byte
    {
        /// <summary>
        /// Standard initialization only
        /// </summary>
        Default,
        /// <summary>
        /// Just assume that the transponder is setup to operate as desired for this protocol
        /// </summary>
        AssumeSelected,
        /// <summary>
        /// Detect if the transponder is setup for the current device and modulation and only setup the system if required
        /// (may cause setup mode to be selected if it is wrong)
        /// </summary>
        DetectCurrent,
        /// <summary>
        /// Find the fastest mode that can be used for communicating with the transponder
        /// </summary>
        FindFastest,
        /// <summary>
        /// Full STX/ETX initialization of a reader known to answer STX/ETX, without debug output
        /// </summary>
        FullStxEtxNoDebug
    }

    /// <summary>
    /// Defines the bit rates TOA/READID support
    /// </summary>
    public enum UniqueDataRate : byte
    {
        /// <summary>
        /// Forward link bitrate = baserate/64, reverse link bitrate = 2*basrate/64
        /// </summary>
        Rf64 = 0x40,

        /// <summary>
        /// Forward link bitrate = baserate/32, reverse link bitrate = 4*baserate/64
        /// </summary>
        Rf32 = 0x20
    }
}

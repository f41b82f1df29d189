namespace Quabera
{
    /// <summary>
    /// Error codes returned by STX/ETX protocol
    /// </summary>
    public enum StxEtxError : byte
    {
        /// <summary>unspecified error; no information available</summary>
        UnspecifiedError = 0x00,
        /// <summary>general reader system error</summary>
        CommonSystemError = 0x01,
        /// <summary>invalid host function number or response to a command without reader</summary>
        InvalidFunctionNumber = 0x02,
        /// <summary>host function number is known, but not supported</summary>
        FunctionNotSupported = 0x03,
        /// <summary>syntax error in parameter area</summary>
        SyntaxErrorInParameter = 0x04,
        /// <summary>syntax ok but invalid parameter value (e.g. big MB number)</summary>
        InvalidParameterValue = 0x05,
        /// <summary>host function successfully executed, but no log data available</summary>
        NoLogDataAvailable = 0x06,
        /// <summary>internal reader, device drivers not ready</summary>
        DeviceNotReady = 0x08,
        /// <summary>request exceeds buffer size</summary>
        BufferOverflow = 0x09,
        /// <summary>error writing data block</summary>
        TagWriteReadError = 0x10,
        /// <summary>password error to write to special blocks inside MOBY U Protocol</summary>
        PasswordError = 0x11,
        /// <summary>error executing specific function (not written or read data block), e.g. no output level available</summary>
        ErrorExecutingFunction = 0x12,
        /// <summary>antenna error (short circuit, overload)</summary>
        AntennaError = 0x13,
        /// <summary>heat sink overtemperature</summary>
        SystemOverheat = 0x14,
        /// <summary>no error</summary>
        None = 0xFF
    }
}

namespace Quabera
{
    /// <summary>
    /// Banks defined for GEN2 air protocol
    /// </summary>
    public enum Gen2Bank : byte
    {
        /// <summary>
        /// The reserved memory bank
        /// </summary>
        Reserved = 0x00,
        /// <summary>
        /// The EPC memory bank
        /// </summary>
        Epc = 0x01,
        /// <summary>
        /// The TID memory bank
        /// </summary>
        Tid = 0x02,
        /// <summary>
        /// The user memory bank
        /// </summary>
        User = 0x03,
    }
    /// <summary>
    /// Defines which fifo content is returned in API.ScmGetInventory
    /// </summary>
    public enum InventoryGetMode
    {
        /// <summary>
        ///  Returns all available blocks
        /// </summary>
        All = 'a',
        /// <summary>
        /// Returns antenna counter values blocks 
        /// </summary>
        Counter = 'c',
        /// <summary>
        ///  Returns special function blocks
        /// </summary>
        SpecialFunction = 'd',
        /// <summary>
        /// Returns UID blocks
        /// </summary>
        Uid = 'i',
        /// <summary>
        /// Returns localization blocks
        /// </summary>
        Localization = 'l',
        /// <summary>
        /// Returns antenna port with highest RSSI blocks
        /// </summary>
        AntennaPorts = 'p',
        /// <summary>
        /// Returns response signal blocks
        /// </summary>
        ResponseSignal = 'r',
    }
    /// <summary>
    /// Device types
    /// </summary>
    /// <remarks>
    /// The type of the reader can be obtained using Api.GetModuleId.
    /// </remarks>
    public enum ReaderType : ushort
    {
        /// <summary>
        /// Sec1500 Desktop Reader
        /// </summary>
        SEC1500 = 0x1,

        /// <summary>
        /// Sih2100 ISO15693 and ISO14443 A/B Handhelds
        /// </summary>
        SIH2100 = 0x3,

        /// <summary>
        /// Sht2002 Bluetooth ISO15693 and ISO14443 A R/W
        /// type unknown
        /// </summary>
        SHT2002 = 0x4,

        /// <summary>
        /// Sir5000 Integrated Antenna Laptop RFID-Reader13.56MHz ISO14443A, L-HITAG1, L-HITAG2, PCF79xx, ICODE
        /// </summary>
        SIR5000 = 0x5,

        /// <summary>
        /// Sih900 ISO14443 A/B, Tag-it, Tag-it HFI, ISO15693 Handhelds
        /// </summary>
        SIH900 = 0x7,

        /// <summary>
        /// Sec1400 Entry Level Desktop Reader 13.56 MHz ISO15693/ISO14443 A
        /// </summary>
        SEC1400 = 0x9,

        /// <summary>
        /// Stk2720 Mass Label Printer Stack UHF including Base station
        /// </summary>
        STK2720 = 0x0C,

        /// <summary>
        /// Stk2002 ISO15693/14443 R/W Mass Label Printer stack
        /// </summary>
        STK2002 = 0x0D,

        /// <summary>
        /// Sil9000 Industrial-Level Desktop Reader
        /// </summary>
        SIL9000 = 0x0E,

        /// <summary>
        /// Sir900 Integrated Antenna UHF handheld
        /// </summary>
        SIR900 = 0x0F,

        /// <summary>
        /// Stk2125 LF Mass Label Printer Stack 2009
        /// </summary>
        STK2125 = 0x10,

        /// <summary>
        /// Stk5200 Industrial Mass Label Printer Stack
        /// </summary>
        STK5200 = 0x11,

        /// <summary>
        /// Shl2100 ISO15693 and ISO14443 A/B enhanced memory hand-helds
        /// </summary>
        SHL2100 = 0x12,

        /// <summary>
        /// Sil9200 Outdoor RFID-Reader with Wiegand, UART, RS232 and Ethernet interface
        /// </summary>
        SIL9200 = 0x13,

        /// <summary>
        /// Stk2620 Stack printer UHF board built-in
        /// </summary>
        STK2620 = 0x14,

        /// <summary>
        /// Sil2300 Compact Desktop Reader
        /// </summary>
        SIL2300 = 0x17,

        /// <summary>
        /// Sec2000 Industrial-Level Desktop Reader for ISO15693 und ISO14443
        /// </summary>
        SEC2000 = 0x20,

        /// <summary>
        /// Sil9300 High-Performance Desktop Reader
        /// </summary>
        SIL9300 = 0x21,

        /// <summary>
        /// Sil1510 Mass Label Prunrt PCB
        /// </summary>
        SIL1510 = 0x22,

        /// <summary>
        /// Sil9100 Hand-Held Reader UHF RFID
        /// </summary>
        SIL9100 = 0x23,

        /// <summary>
        /// Sil2225 Mass Label Printer PCB
        /// </summary>
        SIL2225 = 0x24,

        /// <summary>
        /// Sbs2000 LF Base Station for Stack-Printer USB
        /// </summary>
        SBS2000 = 0x25,

        /// <summary>
        /// Sir9150I-before IF UHF
        /// </summary>
        SIR9150IF = 0x26,

        /// <summary>
        /// Sir9150 UHF Reader Board Integrated Antenna
        /// </summary>
        SIR9150 = 0x29,

        /// <summary>
        /// Stk2500 Generic UHF Mass Label Printer Stack USB or ETH
        /// </summary>
        STK2500 = 0x2A,

        /// <summary>
        /// Sbs1000 Base Station for stack printers
        /// </summary>
        SBS1000 = 0x31,

        /// <summary>
        /// Sim2500 OEM Module UHF RFID (Vendor neutral not for customer)
        /// </summary>
        SIM2500 = 0x33,

        /// <summary>
        /// Stk1300 Mass Label Printer Stack 13,56MHz
        /// </summary>
        STK1300 = 0x40,

        /// <summary>
        /// Sht9000 Handheld UHF 4W Reader
        /// </summary>
        SHT9000 = 0x32,

        /// <summary>
        /// defined as 0x8000 in STT
        /// </summary>
        QuaberaGenericBootloader = 0x8000,
    }
}

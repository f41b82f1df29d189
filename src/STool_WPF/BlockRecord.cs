/*
 * Holds one row of a memory bank's detail view as a pair of hex and ASCII strings that are kept in
 * step. SetHEX and SetASCII store the given text, cut to the parent record's BlockSizeInBytes, and
 * derive the other form. Each property change notifies bound views. The parent DataRecord supplies
 * the block size, so it must be assigned before either setter runs, as the constructors do.
 * GetBytes turns the hex text back into raw bytes.
 */
using System;
using LibStxEtx_Shared;

namespace STool_WPF
{
    // --------------------
    // this class represents one 'line' in the current detail view
    // (one tranaction at the end) - 16 bits wide
    // not 100% sure this auxiliary storage solution is the best
    // mvvm solution could get messy...
	// some automatic padding etc. should take place...
    public class BlockRecord : ViewModelBase
    {
        private int no;
        public int No
        {
            get { return no; }
            private set
            {
                if (value != no)
                {
                    no = value;
                    NotifyPropertyChanged(nameof(No));
                }
            }
        }

        private string hexValue;
        public string HexValue
        {
            get { return hexValue; }
            set 
            {
                if (value != hexValue)
                {
                    hexValue = value;
                    NotifyPropertyChanged(nameof(HexValue));
                }
            }
        }

        private string asciiValue;
        public string AsciiValue
        {
            get { return asciiValue; }
            set 
            {
                if (value != asciiValue)
                {
                    asciiValue = value;
                    NotifyPropertyChanged(nameof(AsciiValue));
                }
            }
        }

        public DataRecord parent { get; private set; }

        /// <summary>
        /// Parent is stored before SetHEX because the truncation and padding read
        /// parent.BlockSizeInBytes.
        /// </summary>
        public BlockRecord(int no, string hex_value, DataRecord parent)
        {
            No = no;
            this.parent = parent;
            SetHEX(hex_value);
        }
        public BlockRecord(int no, byte[] bytes, DataRecord parent)
            : this(no, StringUtil.ByteArrayToHexString(bytes), parent)
        {
        }

        /// <summary>
        /// Copies the backing fields directly, so no change notifications are raised for the new
        /// instance.
        /// </summary>
        public BlockRecord(BlockRecord other)
        {
            no = other.no;
            parent = other.parent;
            asciiValue = other.asciiValue;
            hexValue = other.hexValue;
        }

        public void SetASCII(string ascii)
        {
            if (ascii.Length > parent.BlockSizeInBytes)
                ascii = ascii.Substring(0, parent.BlockSizeInBytes);

            AsciiValue = ascii;
            HexValue = ASCIItoHEX(ascii);
        }
        public void SetHEX(string hex)
        {
            // There are two hex digits per byte: with a block size of 2, "414243" is cut to
            // "4142".
            if (hex.Length > parent.BlockSizeInBytes * 2)
                hex = hex.Substring(0, parent.BlockSizeInBytes * 2);
            
            HexValue = hex;
            AsciiValue = HEXtoASCII(hex);
        }

        private string HEXtoASCII(string hex)
        {
            string ascii = "";
            string ch = "";
            for (int i = 0; i + 2 <= hex.Length; i += 2) // a last half byte is no character
            {
                if (i + 2 <= hex.Length)
                    ch = hex.Substring(i, 2);

                // Zero bytes are dropped rather than turned into characters, so the left padding
                // added by ASCIItoHEX vanishes again: "0041" reads back as "A".
                if (ch != "00")
                    ascii += Convert.ToChar(Convert.ToInt32(ch, 16)).ToString();
            }

            return ascii;
        }
        private string ASCIItoHEX(string ascii)
        {
            string hex = "";

            for (int i = 0; i < ascii.Length; i++)
            {
                int chAscii = Convert.ToInt32(ascii[i]);
                hex += String.Format("{0:X2}", chAscii);
            }
            // Pads on the left with zeros to the full block width: with a block size of 2, "A"
            // becomes "41" and then "0041".
            return hex.PadLeft(parent.BlockSizeInBytes * 2, '0');
        }

        internal byte[] GetBytes()
        {
            return StringUtil.HexStrToByteArray(HexValue);
        }
    }
}

/*
 * MuxStep holds one antenna multiplexer setting as eight single-byte fields. It can be built from
 * explicit values or parsed from a hex string in which each character becomes one field, and
 * ToString turns it into readable text.
 */
using System.Globalization;


namespace Quabera
{ 
    public struct MuxStep
    {
        /// <summary>
        /// Power step (0x0*)
        /// </summary>
        public byte Power;

        /// <summary>
        /// Phase step (0x*0)
        /// </summary>
        public byte Phase;

        /// <summary>
        /// Primary port
        /// </summary>
        public byte PrimaryPort;

        /// <summary>
        /// Secondary / default port
        /// </summary>
        public byte SecondaryPort;

        /// <summary>
        /// Maximum power step
        /// </summary>
        public byte PwrstepMax;

        /// <summary>
        /// First level splitter
        /// </summary>
        public byte Splitter;

        /// <summary>
        /// Primary muliplexer count
        /// </summary>
        public byte PrimaryCnt;

        /// <summary>
        /// Second level multiplexer count for the secondary part
        /// </summary>
        public byte SecondaryCnt;


        /// <summary>
        /// Parameters take the primary port before the secondary port, whereas the string
        /// constructor reads the secondary port first.
        /// </summary>
        public MuxStep(byte power, byte phase, byte primary, byte secondary, byte pwrstepmax, byte splitter, byte primarycnt, byte secondarycnt)
        {
            Power = power;
            Phase = phase;
            PrimaryPort = primary;
            SecondaryPort = secondary;
            PwrstepMax = pwrstepmax;
            Splitter = splitter;
            PrimaryCnt = primarycnt;
            SecondaryCnt = secondarycnt;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="src">4 or 8 hex digits, e.g. 12E4 or 12E4F021</param>
        public MuxStep(string src)
        {
            // Each field comes from a single hex digit, so its value is 0–15. A string shorter
            // than four characters makes Substring throw, and a non-hex character makes byte.Parse
            // throw. For example, "12E4" gives Power 1, Phase 2, SecondaryPort 14 and PrimaryPort
            // 4.
            Power = byte.Parse(src.Substring(0, 1), System.Globalization.NumberStyles.HexNumber);
            Phase = byte.Parse(src.Substring(1, 1), System.Globalization.NumberStyles.HexNumber);
            SecondaryPort = byte.Parse(src.Substring(2, 1), System.Globalization.NumberStyles.HexNumber);
            PrimaryPort = byte.Parse(src.Substring(3, 1), System.Globalization.NumberStyles.HexNumber);

            // Strings of five to seven characters take the else branch, and characters past the
            // eighth are ignored. For "12E4F021", PwrstepMax is 15, Splitter 0, SecondaryCnt 2 and
            // PrimaryCnt 1, with the secondary count read before the primary count.
            if (src.Length >= 8)
            {
                PwrstepMax = byte.Parse(src.Substring(4, 1), System.Globalization.NumberStyles.HexNumber);
                Splitter = byte.Parse(src.Substring(5, 1), System.Globalization.NumberStyles.HexNumber);
                SecondaryCnt = byte.Parse(src.Substring(6, 1), System.Globalization.NumberStyles.HexNumber);
                PrimaryCnt = byte.Parse(src.Substring(7, 1), System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                // For four-digit input, the four extended fields are set to zero.
                PwrstepMax = 0;
                Splitter = 0;
                PrimaryCnt = 0;
                SecondaryCnt = 0;
            }
        }

        public override string ToString()
        {
            // Values are printed in decimal, one per line separated by CRLF. Phase and Splitter
            // are not included.
            return " Power step: " + Power.ToString() + "\r\n" +
                " Power step max: " + PwrstepMax.ToString() + "\r\n" +
                " PrimaryPort: " + PrimaryPort.ToString() + "\r\n" +
                " SecondaryPort: " + SecondaryPort.ToString() + "\r\n" +
                " Primary muliplexer count: " + PrimaryCnt.ToString() + "\r\n" +
                " Secondary muliplexer count: " + SecondaryCnt.ToString();

        }
    }
}

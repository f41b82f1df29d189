using System;
using System.Globalization;

namespace Quabera
{
    /// <summary>
    /// Helpers to build request parameters and to read values from hex responses.
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// Inventory parameter: 'c' cumulative or 's' single inventory, 'r' when the HF field is reset before.
        /// </summary>
        public static string GetInventoryParam(bool cumulative, bool hfreset)
        {
            return (cumulative ? "c" : "s") + (hfreset ? "r" : "");
        }

        /// <summary>
        /// Address parameter of a tag command: the UID of the addressed tag, empty for the first tag found.
        /// </summary>
        public static string GetTagAdressParam(Uid uid)
        {
            return uid == null ? "" : uid.ToString();
        }

        public static UInt16 GetUShort(string hex, int charOffset)
        {
            return UInt16.Parse(hex.Substring(charOffset, 4), NumberStyles.HexNumber);
        }

        public static Int16 GetShort(string hex, int charOffset)
        {
            return (Int16)GetUShort(hex, charOffset);
        }

        public static Byte GetByte(string hex, int charOffset)
        {
            return Byte.Parse(hex.Substring(charOffset, 2), NumberStyles.HexNumber);
        }

        public static string GetLibraryInfo()
        {
            return "Quabera v" + typeof(Util).Assembly.GetName().Version;
        }
    }
}

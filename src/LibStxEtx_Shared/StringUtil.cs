using System.Text;
using System;

namespace LibStxEtx_Shared
{
    public class StringUtil
    {

        /// <summary>
        /// Konvertiert ein Byte Array in den zukünftigen Hex-String.
        /// </summary>
        /// <param name="byteArr"></param>
        /// <returns>Hex-String mit Großbuchstaben</returns>
        public static string ByteArrayToHexString(byte[] byteArr)
        {
            // Each byte becomes two characters, so this capacity is exact. A null array throws
            // here.
            StringBuilder strBuilder = new StringBuilder(byteArr.Length * 2);
            AppendByteArrayAsHexString(strBuilder, byteArr);
            return strBuilder.ToString();
        }

        
        internal static void AppendByteArrayAsHexString(StringBuilder strBuilder, byte[] byteArr)
        {
            foreach (byte b in byteArr)
            {
                // X2 gives uppercase with zero padding, for example 10 becomes "0A".
                strBuilder.AppendFormat("{0:X2}", b);
            }
        }


        /// <summary>
        /// Wandelt einen Hex-String in ein Bytearray um.
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static Byte[] HexStrToByteArray(string hexStr)
        {
            // An odd-length string drops its last character, for example "ABC" gives {0xAB}. An
            // empty string gives an empty array.
            var len = hexStr.Length / 2;
            var arr = new Byte[len];
            var m = 0;
            for (var i = 0; i < len; i++)
            {
                // bei einem Hex-Wert ist ein Zeichen gleich 4 bit.
                arr[i] = Byte.Parse(hexStr.Substring(m, 2), System.Globalization.NumberStyles.HexNumber);
                m = m + 2;
            }
            return arr;
        }
    }
}

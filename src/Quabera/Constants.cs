namespace Quabera
{
    /// <summary>
    /// Framing characters of the STX/ETX protocol, as strings to be written and searched for.
    /// </summary>
    internal static class Constants
    {
        public const string STX = "\u0002";
        public const string ETX = "\u0003";
        public const string ACK = "\u0006";
        public const string SYN = "\u0016";
        public const string ESC = "\u001B";
    }
}

using System.Globalization;
using System.Net;

namespace Quabera
{
    /// <summary>
    /// Network configuration of the reader's Ethernet or WiFi interface
    /// </summary>
    public class NetworkInterfaceConfig
    {
        public bool IsDhcp { get; set; }
        public IPAddress IpAddress { get; private set; }
        public IPAddress NetworkMask { get; private set; }
        public IPAddress DefaultGateway { get; private set; }

        /// <summary>
        /// Parses response data: DHCP flag ('1' = DHCP), then IP address, network mask and default gateway as 8 hex digits each.
        /// </summary>
        public static NetworkInterfaceConfig CreateFromStxEtxRespData(string data)
        {
            return new NetworkInterfaceConfig()
            {
                IsDhcp = data.Substring(0, 1) == "1",
                IpAddress = ParseAddress(data, 1),
                NetworkMask = ParseAddress(data, 9),
                DefaultGateway = ParseAddress(data, 17)
            };
        }

        private static IPAddress ParseAddress(string data, int offset)
        {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
                bytes[i] = byte.Parse(data.Substring(offset + 2 * i, 2), NumberStyles.HexNumber);
            return new IPAddress(bytes);
        }
    }
}

/*
 * Reads and caches the name, version, author and build number of the running main and interface
 * firmware. Every property calls init, which sends the requests only until a call completes
 * without throwing. After that, the cached strings are returned. Both replies are parsed with the
 * same fixed hex layout, and any field that was not read stays an empty string.
 */
using System;
using System.Text;

namespace Quabera
{
    public class Firmware
    {
        private bool _HasRunningInterfaceFW = false;
        private bool isInit = false;
        private readonly Reader _reader;


        public String RunningMainName { get { init(); return _RunningMainName; } }
        public String RunningMainVersion { get { init(); return _RunningMainVersion; } }
        public String RunningMainAuthor { get { init(); return _RunningMainAuthor; } }
        public string RunningMainBuildNo { get { init(); return _RunningMainBuildNo; } }
        public String RunningInterfaceVersion { get { init(); return _RunningInterfaceVersion; } }
        public String RunningInterfaceName { get { init(); return _RunningInterfaceName; } }
        public String RunningInterfaceAuthor { get { init(); return _RunningInterfaceAuthor; } }
        public string RunningInterfaceBuildNo { get { init(); return _RunningInterfaceBuildNo; } }

        public Boolean HasRunningInterfaceFW { get { init(); return _HasRunningInterfaceFW; } }


        String _RunningMainName = "";
        String _RunningMainVersion = "";
        String _RunningMainAuthor = "";
        String _RunningMainBuildNo = "";
        String _RunningInterfaceVersion = "";
        String _RunningInterfaceName = "";
        String _RunningInterfaceAuthor = "";
        String _RunningInterfaceBuildNo = "";


        internal Firmware(Reader reader)
        {
            _reader = reader;
        }


        private void init()
        {
            if (isInit) return;

            String result;
            Boolean errorDetected = false;

            try
            {
                // The reply and any exception from this request are discarded; only the two
                // requests below are parsed.
                _reader.StxEtxRequest("0000");
            }
            catch { }

            try
            {
                result = _reader.StxEtxRequest("E028c");

                // The maingram has the interface flag => there is a running interface

                _HasRunningInterfaceFW = true;
                // The two hex bytes at characters 28 and 30 become decimal major and minor
                // numbers. For example, "020A" gives "2.10".
                _RunningInterfaceVersion = Convert.ToInt32(result.Substring(28, 2), 16) + "." + Convert.ToInt32(result.Substring(30, 2), 16);
                // Thirty-two hex characters from position 60 make 16 ASCII bytes for the name, and
                // 16 from position 196 make 8 bytes for the author. NUL characters are removed
                // from both.
                _RunningInterfaceName = System.Text.ASCIIEncoding.ASCII.GetString(HexToBytes(result.Substring(60, 32))).Replace("\0", "");
                _RunningInterfaceAuthor = System.Text.ASCIIEncoding.ASCII.GetString(HexToBytes(result.Substring(196, 16))).Replace("\0", "");
                // When bit 0x80 of the byte at character 24 is set, the two build-number bytes are
                // swapped before parsing. For example, "3412" then parses as 0x1234, giving 4660;
                // without the bit it parses as 0x3412, giving 13330.
                if ((Convert.ToInt32(result.Substring(24, 2), 16) & 0x80) != 0)
                {
                    _RunningInterfaceBuildNo = Convert.ToInt32(result.Substring(34, 2) + result.Substring(32, 2), 16).ToString();
                }
                else
                {
                    _RunningInterfaceBuildNo = Convert.ToInt32(result.Substring(32, 4), 16).ToString();
                }
            }
            catch (StxEtxException e)
            {
                // FunctionNotSupported leaves the interface fields empty and goes on to the main
                // firmware. DeviceNotReady skips the main request but still marks init done, so
                // all the values stay empty. Any other code is rethrown, and init runs again on
                // the next access.
                if (e.Code != StxEtxError.FunctionNotSupported)
                {
                    if (e.Code == StxEtxError.DeviceNotReady)
                    {
                        errorDetected = true;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            if (!errorDetected)
            {

                // Parsed with the same offsets as the interface reply. An exception here skips the
                // line that marks init done, so the next access retries.
                result = _reader.StxEtxRequest("E018c");


                _RunningMainVersion = Convert.ToInt32(result.Substring(28, 2), 16) + "." + Convert.ToInt32(result.Substring(30, 2), 16);
                _RunningMainName = System.Text.ASCIIEncoding.ASCII.GetString(HexToBytes(result.Substring(60, 32))).Replace("\0", "");
                _RunningMainAuthor = System.Text.ASCIIEncoding.ASCII.GetString(HexToBytes(result.Substring(196, 16))).Replace("\0", "");
                if ((Convert.ToInt32(result.Substring(24, 2), 16) & 0x80) != 0)
                {
                    _RunningMainBuildNo = Convert.ToInt32(result.Substring(34, 2) + result.Substring(32, 2), 16).ToString();
                }
                else
                {
                    _RunningMainBuildNo = Convert.ToInt32(result.Substring(32, 4), 16).ToString();
                }
            }
            isInit = true;
        }


        /// <summary>
        /// Converts each pair of characters to one byte. A trailing odd character is ignored
        /// because the length is halved with integer division.
        /// </summary>
        private static byte[] HexToBytes(string input)
        {
            byte[] result = new byte[input.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Convert.ToByte(input.Substring(2 * i, 2), 16);
            }
            return result;
        }
    }
}

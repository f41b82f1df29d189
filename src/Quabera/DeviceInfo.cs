/*
 * Parses a device identification reply into a name, a version and an interface flag. The
 * constructor picks the parser from the reply's first four characters, and any other prefix leaves
 * the name and version null and the flag false. Both parsers split the rest of the reply on '/'.
 */
using System;

namespace Quabera
{
    public class DeviceInfo
    {
        private bool _isinterface;
        private string _name = null;
        private string _version = null;


        internal DeviceInfo(string src)
        {
            if (src.StartsWith("102D")) {
                Parse102DResponse(src);
            }
            else if (src.StartsWith("1001")) {
                Parse1001Response(src);
            }
        }

        public bool IsInterface
        {

            get
            {
                return _isinterface;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
        }

        public override string ToString()
        {
            return _name + " (v" + _version + ")";
        }

        /// <summary>
        /// When the first field is four characters ending in "X", the name comes from the third
        /// field; otherwise it comes from the first. The version takes the first two digits without
        /// leading zeros, a dot, and the next two, so "0412" becomes "4.12".
        /// </summary>
        private void Parse1001Response(string src)
        {
            String[] val = src.Substring(4).Split('/');
            if (val[0].Substring(3) == "X")
            {
                _name = val[2];
            }
            else
            {
                _name = val[0];
            }
            _name = _name.Trim();
            _version = val[1].Substring(0, 2).TrimStart(
                '0') + "." + val[1].Substring(2, 2);
            _isinterface = false;            

            return;
        }

        /// <summary>
        /// The version is taken verbatim. The flag is set only when a third field exists and
        /// contains "INTF".
        /// </summary>
        private void Parse102DResponse(string src)
        {
            String[] val = src.Substring(4).Split('/');
            _name = val[0];
            _version = val[1];
            if (val.Length > 2)
            {
                _isinterface = val[2].Contains("INTF");
            }
            else
            {
                _isinterface = false;
            }
        }
    }
}

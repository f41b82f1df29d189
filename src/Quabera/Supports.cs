using System.Collections.Generic;

namespace Quabera
{
    /// <summary>
    /// Tells which functions the connected reader implements; each function is asked once.
    /// </summary>
    public class Supports
    {
        private readonly Reader _reader;
        private readonly Dictionary<ushort, bool> _functions = new Dictionary<ushort, bool>();

        internal Supports(Reader reader)
        {
            _reader = reader;
        }

        public bool Function(ushort function)
        {
            bool supported;
            if (!_functions.TryGetValue(function, out supported))
            {
                supported = _reader.SystemControl.IsSupportedFunction(function);
                _functions[function] = supported;
            }
            return supported;
        }

        /// <summary>
        /// Antenna multiplexer (GetAntennaMuxStatus)
        /// </summary>
        public bool Multiplexer { get { return Function(0x200C); } }

        /// <summary>
        /// SmartRead engine (query configuration)
        /// </summary>
        public bool SmartRead { get { return Function(0x1076); } }

        /// <summary>
        /// Tag buffer (item count)
        /// </summary>
        public bool Tagbuffer { get { return Function(0x1080); } }
    }
}

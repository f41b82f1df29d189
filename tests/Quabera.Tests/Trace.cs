using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quabera.Tests
{
    /// <summary>
    /// Opens readers as a user does: on a trace file (the library's simulator) or over TCP on a listener on 127.0.0.1.
    /// </summary>
    static class Trace
    {
        /// <summary>
        /// Every trace starts with this line; the tests take the name SIL9300 and version 1.05 from
        /// it.
        /// </summary>
        public const string DeviceInfo = "102D\t102DSIL9300/1.05/INTF";

        /// <summary>
        /// Reader on a trace file holding the device info and the given REQUEST\tANSWER lines.
        /// </summary>
        public static Reader Open(params string[] lines)
        {
            // Each reader gets its own temp file, so no two tests share a trace.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, DeviceInfo + "\n" + string.Join("\n", lines));
            return new Reader(path);
        }

        public static string Frame(string data)
        {
            string frame = "\u0006\u0002" + data + "\u0003";
            char sum = (char)0;
            foreach (char c in frame)
                sum ^= c;
            return frame + sum;
        }
    }
}

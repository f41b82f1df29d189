using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Quabera.Tests
{
    /// <summary>
    /// Reader on 127.0.0.1: answers each STX/ETX request from lines "REQUEST&lt;TAB&gt;ANSWER" as the stand-in does (a request
    /// listed several times is answered in turn, the last answer repeating; a request ending in * matches by prefix; unknown
    /// requests get error 03), sends an answer that starts with ACK or SYN as it stands and an empty one not at all,
    /// and records the requests.
    /// </summary>
    public class FakeReader : IDisposable
    {
        readonly TcpListener _listener;
        readonly string[][] _lines;
        readonly List<string> _requests = new List<string>();

        public FakeReader(params string[] lines) : this(0, lines) { }

        public FakeReader(int port, params string[] lines)
        {
            // A limit of 2 keeps later tabs inside the answer. A line without a tab has no l[1]
            // once it is matched.
            _lines = lines.Select(l => l.Split(new[] { '\t' }, 2)).ToArray();
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address { get { return "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>
        /// The copy is taken under the lock because Serve adds requests on its own thread.
        /// </summary>
        public string[] Requests { get { lock (_requests) return _requests.ToArray(); } }

        public Reader Open()
        {
            return new Reader(Address);
        }

        void Serve()
        {
            // Code page 28591 maps each char 0 to 255 to a single byte, so the checksum char goes
            // out as exactly that byte value.
            Encoding latin1 = Encoding.GetEncoding(28591);
            try
            {
                while (true)
                    using (TcpClient client = _listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        StringBuilder frame = null;
                        int b;
                        // ReadByte returns -1 when the client closes, which ends this connection.
                        // Clients are served one at a time.
                        while ((b = stream.ReadByte()) >= 0)
                        {
                            if (b == 2)
                                frame = new StringBuilder();
                            else if (frame != null && b != 3)
                                frame.Append((char)b);
                            else if (frame != null)
                            {
                                // The checksum byte is consumed but never compared.
                                stream.ReadByte();	// checksum
                                // Requests are upper-cased before matching and recording, so trace
                                // lines must spell requests in upper case.
                                byte[] reply = latin1.GetBytes(Answer(frame.ToString().ToUpper()));
                                stream.Write(reply, 0, reply.Length);
                                frame = null;
                            }
                        }
                    }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        string Answer(string cmd)
        {
            int used;
            lock (_requests)
            {
                // Counting earlier identical requests before adding this one makes the n-th repeat
                // take the n-th matching line. With two lines for "1005", the third call has used
                // 2, so Take(3) yields both answers and the second is returned again.
                used = _requests.Count(r => r == cmd);
                _requests.Add(cmd);
            }
            string answer = _lines.Where(l => l[0] == cmd || (l[0].EndsWith("*") && cmd.StartsWith(l[0].TrimEnd('*'))))
                .Select(l => l[1]).Take(used + 1).LastOrDefault();
            // An empty answer returns "", so zero bytes are written and the client gets no reply.
            if (answer == "" || (answer != null && (answer[0] == '\u0006' || answer[0] == '\u0016')))
                return answer;
            // An unknown request needs at least four characters, since the error answer echoes its
            // first four.
            string reply = answer != null ? "\u0006\u0002" + answer + "\u0003" : "\u0016\u0002" + cmd.Substring(0, 4) + "03\u0003";
            return reply + (char)reply.Aggregate(0, (sum, c) => sum ^ c);
        }

        public void Dispose()
        {
            // Stopping makes AcceptTcpClient throw, which ends Serve through its catch.
            _listener.Stop();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quabera.Tests
{
    /// <summary>
    /// Opens readers as a user does: on a trace file (the library's simulator) or over TCP on a listener on 127.0.0.1.
    /// </summary>
    static class Trace
    {
        public const string DeviceInfo = "102D\t102DSIL9300/1.05/INTF";

        /// <summary>
        /// Reader on a trace file holding the device info and the given REQUEST\tANSWER lines.
        /// </summary>
        public static Reader Open(params string[] lines)
        {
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

    /// <summary>
    /// Reader on 127.0.0.1: answers each framed request with the next of its raw answers, the last one repeating;
    /// requests without answers get none.
    /// </summary>
    class FakeReader : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Dictionary<string, Queue<string>> _answers = new Dictionary<string, Queue<string>>();
        public readonly List<string> Requests = new List<string>();

        public FakeReader(int port = 0)
        {
            Answer("102D", Trace.Frame("102DSIL9300/1.05/INTF"));
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public FakeReader Answer(string request, params string[] rawAnswers)
        {
            _answers[request] = new Queue<string>(rawAnswers);
            return this;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = _listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        StringBuilder frame = null;
                        int b;
                        while ((b = stream.ReadByte()) >= 0)
                        {
                            if (b == 2)
                                frame = new StringBuilder();
                            else if (b == 3 && frame != null)
                            {
                                stream.ReadByte();
                                string request = frame.ToString().ToUpper();
                                frame = null;
                                lock (Requests)
                                    Requests.Add(request);
                                Queue<string> answers;
                                if (_answers.TryGetValue(request, out answers))
                                {
                                    string answer = answers.Count > 1 ? answers.Dequeue() : answers.Peek();
                                    byte[] data = Encoding.GetEncoding(28591).GetBytes(answer);
                                    stream.Write(data, 0, data.Length);
                                }
                            }
                            else if (frame != null)
                                frame.Append((char)b);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}

/*
 * Carries the reader's text protocol over one TCP socket. The constructor only splits host and
 * port; Open connects and applies the stored timeouts. Reads pull single bytes from the network
 * stream as chars, turning socket timeouts into TimeoutException. Close drops client and stream,
 * so IsOpen turns false and the stream members need another Open first. Baud rate has no meaning
 * here, so those members report 0.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Quabera
{
    /// <summary>
    /// Connection to a reader over TCP/IP (Ethernet, WiFi)
    /// </summary>
    class TcpConnection : Connection
    {
        /// <summary>
        /// TCP port of the reader when none is given
        /// </summary>
        public const int DefaultPort = 10001;

        /// <summary>
        /// Shared by Write(string) and ReadExisting so that text turns into bytes and back the same
        /// way.
        /// </summary>
        private static readonly Encoding _encoding = Encoding.GetEncoding(28591);

        private readonly string _host;
        private readonly int _port;
        private TcpClient _client;
        private NetworkStream _stream;
        private int _readTimeout = 5000;
        private int _writeTimeout = 5000;

        /// <summary>
        /// Starts as an empty delegate so that Close can raise it without a null check.
        /// </summary>
        public event EventHandler TcpPortClosingEventHandler = delegate { };

        internal TcpConnection(IPAddress address) : this(address.ToString()) { }

        /// <summary>
        /// Connection to a host name or address, optionally followed by ":port"
        /// </summary>
        internal TcpConnection(string dst)
        {
            int colon = dst.LastIndexOf(':');
            if (colon > 0 && dst.IndexOf(':') == colon)
            {
                _host = dst.Substring(0, colon);
                _port = int.Parse(dst.Substring(colon + 1));
            }
            else
            {
                _host = dst;
                _port = DefaultPort;
            }
        }

        public override EventHandler PortClosingEventHandler
        {
            get { return TcpPortClosingEventHandler; }
            set { TcpPortClosingEventHandler = value; }
        }

        public override bool IsOpen
        {
            get { return _client != null && _client.Connected; }
        }

        public override bool CanNegotiate
        {
            get { return false; }
        }

        public override int ReadTimeout
        {
            get { return _readTimeout; }
            // Stored so that Open can apply it later; passed on at once only while a stream
            // exists.
            set
            {
                _readTimeout = value;
                if (_stream != null)
                    _stream.ReadTimeout = value;
            }
        }

        public override int WriteTimeout
        {
            get { return _writeTimeout; }
            set
            {
                _writeTimeout = value;
                if (_stream != null)
                    _stream.WriteTimeout = value;
            }
        }

        public override void Open()
        {
            _client = new TcpClient();
            _client.Connect(_host, _port);
            // Disables Nagle's algorithm so that short request frames go out at once instead of
            // being held back to be combined.
            _client.NoDelay = true;
            _stream = _client.GetStream();
            _stream.ReadTimeout = _readTimeout;
            _stream.WriteTimeout = _writeTimeout;
        }

        public override void Close()
        {
            // Only an open connection raises the closing event, so a second Close does nothing.
            if (_client != null)
            {
                _client.Close();
                _client = null;
                _stream = null;
                TcpPortClosingEventHandler(this, EventArgs.Empty);
            }
        }

        public override void Flush()
        {
            byte[] buf = new byte[256];
            // Discards bytes already received without waiting for more.
            while (_stream.DataAvailable)
                _stream.Read(buf, 0, buf.Length);
        }

        public override void Write(string src)
        {
            Write(_encoding.GetBytes(src));
        }

        public override void Write(byte[] src)
        {
            _stream.Write(src, 0, src.Length);
        }

        public override string ReadTo(string stop)
        {
            StringBuilder sb = new StringBuilder();
            // Appends one char at a time until the buffer ends with stop, then returns the text
            // before it: stop ETX and input "AB" + ETX give "AB". Nothing after the stop string is
            // consumed.
            while (sb.Length < stop.Length || sb.ToString(sb.Length - stop.Length, stop.Length) != stop)
                sb.Append(ReadChar());
            return sb.ToString(0, sb.Length - stop.Length);
        }

        public override char ReadChar()
        {
            int b;
            try
            {
                b = _stream.ReadByte();
            }
            catch (IOException ex)
            {
                // A read timeout arrives as an IOException wrapping a SocketException; only
                // TimedOut and WouldBlock become TimeoutException, other errors are rethrown
                // unchanged.
                SocketException se = ex.InnerException as SocketException;
                if (se != null && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
                    throw new TimeoutException("Timeout reading from " + Target, ex);
                throw;
            }
            // ReadByte gives -1 at end of stream, when the reader has closed its side.
            if (b < 0)
                throw new IOException("Connection closed by " + Target);
            return (char)b;
        }

        public override string ReadExisting()
        {
            // Takes only what has arrived so far, sized by Available at this moment.
            byte[] buf = new byte[_client.Available];
            int len = _stream.Read(buf, 0, buf.Length);
            return _encoding.GetString(buf, 0, len);
        }

        public override string Target
        {
            get { return _host; }
        }

        public override int BaudRate
        {
            // A TCP connection has no baud rate: reads give 0 and set does nothing.
            get { return 0; }
            set { }
        }

        public override int MaxBaudRate
        {
            get { return 0; }
        }

        public override ConnectionType Type
        {
            get { return ConnectionType.TcpIp; }
        }
    }
}

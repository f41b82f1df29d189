/*
 * Wraps a System.IO.Ports.SerialPort behind the Connection abstraction. The constructor closes the
 * port and applies fixed defaults before any use. Reads, writes, timeouts and baud rate are passed
 * straight through to the port. IsOpen compares the cached open flag with the port's real state
 * and raises the closing event when the port has gone closed on its own.
 */
using System;
using System.Text;
using System.IO.Ports;

namespace Quabera
{
    /// <summary>
    /// Wrapper class representing an arbitrary connection through the serial interface.
    /// </summary>
    class SerialConnection : Connection
    {
        private SerialPort _port;
        private int _maxbaud;
        private bool _isopen;

        /// <summary>
        /// A no-op handler is added in the constructor so the event is non-null by default.
        /// Assigning PortClosingEventHandler replaces the whole delegate, including that handler.
        /// </summary>
        public event EventHandler SerialPortClosingEventHandler;

        internal SerialConnection(string portname) : this(new SerialPort(portname)) { }

        internal SerialConnection(SerialPort port)
        {
            // The port is closed before configuration because properties such as ReadBufferSize
            // can't be changed on an open SerialPort. The start settings are 9600 baud, no parity,
            // one stop bit, no handshake, DTR on, a 16384-byte read buffer and a 5000 ms read
            // timeout.
            this._port = port;
            this._maxbaud = 115200;
            _port.Close();
            _port.ReadBufferSize = 16384;
            _port.DtrEnable = true;
            _port.Handshake = Handshake.None;
            _port.BaudRate = 9600;
            _port.Parity = Parity.None;
            _port.StopBits = StopBits.One;
            _port.ReadTimeout = 5000;
            _port.Encoding = Encoding.GetEncoding(28591);
            SerialPortClosingEventHandler += SerialPortClosingHandler;
        }

        public override EventHandler PortClosingEventHandler
        {
            get { return SerialPortClosingEventHandler; }
            set
            {
                SerialPortClosingEventHandler = value;
            }
        }

        private static void SerialPortClosingHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The event fires only on the transition from cached-open to actually-closed, and _isopen
        /// is synced first, so repeated reads of a closed port raise it only once. Close clears
        /// _isopen itself, so a deliberate close raises no event.
        /// </summary>
        override public bool IsOpen
        {
            get
            {
                if (_isopen != _port.IsOpen)
                {
                    if (!_port.IsOpen && SerialPortClosingEventHandler != null)
                    {
                        _isopen = _port.IsOpen;
                        SerialPortClosingEventHandler(this, EventArgs.Empty);
                    }
                    else
                    {
                        _isopen = _port.IsOpen;
                    }
                    _isopen = _port.IsOpen;

                }

                return _port.IsOpen;
            }
        }

        override public bool CanNegotiate
        {
            get { return true; }
        }

        override public int ReadTimeout
        {
            get
            {
                return _port.ReadTimeout;
            }
            set
            {
                _port.ReadTimeout = value;
            }
        }

        override public int WriteTimeout
        {
            get
            {
                return _port.WriteTimeout;
            }
            set
            {
                _port.WriteTimeout = value;
            }
        }

        override public void Open()
        {
            // DiscardInBuffer right after opening drops bytes left in the driver buffer, so the
            // first read sees only new data.
            _port.Open();
            _port.DiscardInBuffer();
            _isopen = true;
        }


        override public void Close()
        {
            _isopen = false;
            _port.Close();
        }

        override public void Flush()
        {
            _port.DiscardInBuffer();
        }

        override public void Write(string src)
        {
            _port.Write(src);
        }

        override public void Write(byte[] src)
        {
            _port.Write(src, 0, src.Length);
        }

        override public string ReadTo(string stop)
        {
            return _port.ReadTo(stop);
        }

        /// <summary>
        /// SerialPort.ReadChar returns an int, which is narrowed to char here. A timeout surfaces
        /// as the port's exception.
        /// </summary>
        override public char ReadChar()
        {
            return (char)_port.ReadChar();
        }

        override public string ReadExisting()
        {
            return _port.ReadExisting();
        }

        override public string Target
        {
            get { return _port.PortName; }
        }

        override public int BaudRate
        {
            get { return _port.BaudRate; }
            set { _port.BaudRate = value; }
        }

        /// <summary>
        /// A fixed ceiling of 115200 set in the constructor, independent of the current BaudRate.
        /// </summary>
        override public int MaxBaudRate
        {
            get { return _maxbaud; }
        }

        override public ConnectionType Type
        {
            get { return ConnectionType.Serial; }
        }
    }
}

/*
 * Defines the transport interface that serial, TCP and simulator links implement: open and close,
 * timeouts, string and byte writes, and character reads. The static Create overloads choose the
 * concrete class. An IPAddress always gives TCP, a SerialPort always gives serial, and a
 * destination string is classified by prefix, platform and file existence.
 */
using System;
using System.Net;
using System.IO.Ports;

namespace Quabera
{
    abstract class Connection
    {
        public abstract bool IsOpen { get; }
        public abstract bool CanNegotiate { get; }
        public abstract int ReadTimeout { get; set; }
        public abstract int WriteTimeout { get; set; }

        public abstract EventHandler PortClosingEventHandler {
            get;
            set;
        }
        
        public abstract void Open();

        public abstract void Close();
        public abstract void Flush();

        public abstract void Write(string src);

        public abstract void Write(byte[] src);
        public abstract string ReadTo(string stop);

        public abstract char ReadChar();

        public abstract string ReadExisting();



        public abstract string Target { get; }

        public abstract int BaudRate {

            get;
            set;
        }

        public abstract int MaxBaudRate { get; }

        public abstract ConnectionType Type { get; }

        internal static Connection Create(IPAddress address){
		    return new TcpConnection(address);
	    }

	    /// <summary>
	    /// Checks run in order. A "COM" prefix, in any letter case, on Windows NT gives serial. A
	    /// /dev/tty or /dev/rfcomm prefix on Unix gives serial. A path to an existing file gives
	    /// the simulator. Anything else gives TCP. For example, "COM3" on Unix is not matched as
	    /// serial and becomes a TcpConnection unless such a file exists.
	    /// </summary>
	    internal static Connection Create(string dst){
            PlatformID platform = Environment.OSVersion.Platform;

            if (dst.ToUpper().StartsWith("COM") && platform == PlatformID.Win32NT)
            {
                // windows com or bt
                return new SerialConnection(dst);
		    }
            if (dst.StartsWith("/dev/tty") || dst.StartsWith("/dev/rfcomm"))
            {
                if (platform == PlatformID.Unix)
                {
                    // linux com or bt
                    return new SerialConnection(dst);
                }
            }
            if (System.IO.File.Exists(dst))
            {
                // reader trace simulator
                return new SimulatorConnection(dst);
            }

            return new TcpConnection(dst);

        }


	    internal static Connection Create(SerialPort port){
		    return new SerialConnection(port);
	    }


        

    }
}

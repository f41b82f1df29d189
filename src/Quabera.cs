using LibStxEtx_Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Quabera
{
	/// <summary>
	/// Reader provides all high level interfaces for comunication with Quabera RFID hardware
	/// </summary>
	public class Reader
	{
		// protocol references
		private Connection _connection;                         // communication connection
		private Supports _supports;								// supports: which commands/protocols are implemented
			// device functions
		private SystemControl _systemcontrol;                   // system control stxetx commands
		private Bluetooth _bluetooth;                           // bluetooth control stxetx commands
		private PeripheryControl _peripherycontrol;             // peripheral control stxetx commands
		private Firmware _firmware;								// upload firmware
		private TagBuffer _tagbuffer;							// low level access for tagbuffer
		private SmartRead _smartread;							// configure and control SmartRead engine
		private Fifo _fifo;										// read fifo hardware
            // transpondercontrol
		private Iso15693 _iso15693;                             // iso15693 stxetx commands
		private ICode _icode;                                   // io code1 stxetx commands
		private Gen2 _gen2;                                     // EPC Gen2 stxetx commands
        private Em4205 _em4205;
        private Hitag1 _hitag1;                                 // Hitag1 stxetx commands
		private Titan _titan;                                   // Titan stxetx commands
        private Unique _unique;                                 // Unique stxetx commands
		private TemicE555x _temicE555x;                         // Temic E555x stxetx commands
		private Mode3 _mode3;                                   // Mode3 stxetx commands

		private int _delay;                                     // delay after response received (in ms)

        private DeviceInfo _devinfo;							// device information of connected reader

		private  static LogWriter _log;						// object for logging support

		public bool NoInit;

		private const int RETRIES = 2;							// max number of retries for initialize process
		private const char STX = '\u0002';
		private const char ETX = '\u0003';
		private const char ACK = '\u0006';
		private const char NAK = '\u0015';
		private const char SYN = '\u0016';
		private const char ESC = '\u001B';

        private static DeviceDiscovery _deviceDiscovery = DeviceDiscovery.Get();		// device search of the running operating system (Windows or Linux)

        /// <summary>
        /// Property to access current connected device
        /// </summary>
        public Device Device { get; private set; }

        /// <summary>
        /// Connect to a Serial port by specifying the devicename (like "COM1")
        /// </summary>
        /// <param name="dst">Devicename (like "COM1")</param>
        /// <param name="strategy">Initialization strategy, requires subsequent calls to Open</param>
        /// <param name="init">Initialization with device required when true</param>
        public Reader(string dst, InitStrategy strategy = InitStrategy.FindFastest, bool init = true, int selBaudrate = 9600) : this(dst, null, strategy, init, selBaudrate) { }
        /// <summary>
        /// Connect to a specific device
        /// </summary>
        /// <param name="dst">Device structure containing devicename and index</param>
        /// <param name="strategy">Initialization strategy, requires subsequent calls to Open</param>
        /// <param name="init">Initialization with device required when true</param>
        public Reader(Device dst, InitStrategy strategy = InitStrategy.FindFastest, bool init = true, int selBaudrate = 9600) : this(dst.Target, dst, strategy, init, selBaudrate) { }

        /// <summary>
        /// Connect to a specific device
        /// </summary>
        /// <param name="dst">Device structure containing devicename and index</param>
        /// <param name="strategy">Initialization strategy, requires subsequent calls to Open</param>
        /// <param name="init">Initialization with device required when true</param>
        public Reader(Device dst, int readTimeout, InitStrategy strategy = InitStrategy.FindFastest, bool init = true, int selBaudrate = 9600) : this(dst.Target, dst, strategy, init, selBaudrate, readTimeout) { }

        private InitStrategy _InitStrategy = InitStrategy.FindFastest;
		/// <summary>
		/// Connect to a specific device
		/// </summary>
		/// <param name="dst">Devicename (like "COM1")</param>
		/// <param name="strategy">Initialization strategy, requires subsequent calls to Open</param>
		/// <param name="init">Initialization with device required when true</param>
		private Reader(string dst, Device dev, InitStrategy strategy, bool init, int selBaudrate, int? readTimeout = null)
        {
            CreateLogWriter(dev);
			_log.WriteNewInstance(dst);
			_connection = Connection.Create(dst);
			// Set before Initialize so the initial reads use it. Negotiate replaces it with 500 ms
			// while probing.
			if (readTimeout.HasValue)
				_connection.ReadTimeout = readTimeout.Value;
			if (dev != null) {
				Device = dev;
			}
			else {
				if(_connection!=null)
					Device = new Device() { Type = _connection.Type };
			}
			Initialize(init, strategy, selBaudrate);
		}

		/// <summary>
		/// Connection to Ethernet adapter
		/// </summary>
		/// <param name="address">IP Address for connection</param>
		/// <param name="init">Initialization with device required when true</param>
		public Reader(IPAddress address, bool init = true)
        {
            Device = new Device() { Type = ConnectionType.TcpIp, Address = address };
            CreateLogWriter(Device);
            _log.WriteNewInstance(address.ToString());
            _connection = Connection.Create(address);
            Initialize(init, InitStrategy.FindFastest);
        }


		public static Device[] GetTcpIpPorts(int timeout = 1000)
        {
            return _deviceDiscovery.Search(ConnectionType.TcpIp, timeout);
        }

        public static Device[] GetBluetoothPorts(bool outgoing = true, bool ingoing = false, bool ingoingdefault = false)
        {
            // With no flag set, the search type stays Unknown.
            ConnectionType type = ConnectionType.Unknown;
            if (outgoing) type |= ConnectionType.Bluetooth;
            if (ingoing) type |= ConnectionType.BluetoothIn;
            if (ingoingdefault) type |= ConnectionType.BluetoothDefaultIn;
            return _deviceDiscovery.Search(type);
        }

        public static Device[] GetPorts(ConnectionType type = ConnectionType.All, int timeout = 1000)
        {
            return _deviceDiscovery.Search(type, timeout);
        }

		#region log stuff

		public LogWriter logwriter {
			get {
				return _log;
			}
		}

        /// <summary>
        /// The log writer is static and shared by all Reader instances; it is replaced only when
        /// the current one does not suit the device.
        /// </summary>
        private void CreateLogWriter(Device device) {
            // create new logwriter
            if (_log == null) {
                _log = new LogWriter(device);
            }
            else {
                // close old logwriter and create new
                if (!_log.IsSuitedFor(device)) {
                    _log.Close();
                    _log = new LogWriter(device);
                }
            }
        }

        #endregion

        /// <summary>
        /// Connect automatically to first detected USB port
        /// </summary>
        public Reader() : this(AutoPort()) { }

        /// <summary>
        /// Subclass providing command support
        /// </summary>
        public Supports Supports {
			get {
				return _supports;
			}
			set {
				_supports = value;
			}
		}

		/// <summary>
		/// Subclass providing System Control commands
		/// </summary>
		public SystemControl SystemControl {
			get {
				return _systemcontrol;
			}
		}
		/// <summary>
		/// Subclass providing Bluetooth commands
		/// </summary>
		public Bluetooth Bluetooth {
			get {
				return _bluetooth;
			}
		}

		/// <summary>
		/// Subclass providing Firmware upload
		/// </summary>
		public Firmware Firmware {
			get {
				return _firmware;
			}
		}
		/// <summary>
		/// Subclass providing Peripheral control commands
		/// </summary>
		public PeripheryControl PeripheryControl {
			get {
				return _peripherycontrol;
			}
		}

		/// <summary>
		/// Subclass providing low level Tagbuffer commands
		/// </summary>
		public TagBuffer Tagbuffer {
			get {
				return _tagbuffer;
			}
		}

		/// <summary>
		/// Subclass providing low level SmartRead commands
		/// </summary>
		public SmartRead SmartRead {
			get {
				return _smartread;
			}
		}

		/// <summary>
		/// Subclass providing low level fifo commands
		/// </summary>
		public Fifo Fifo {
			get {
				return _fifo;
			}
		}

		/// <summary>
		/// Subclass providing Iso15693 commands
		/// </summary>
		public Iso15693 Iso15693 {
			get {
				return _iso15693;
			}
		}

		/// <summary>
		/// Subclass providing ICode commands
		/// </summary>
		public ICode ICode {
			get {
				return _icode;
			}
		}

		/// <summary>
		/// Subclass providing Gen2 commands
		/// </summary>
		public Gen2 Gen2 {
			get {
				return _gen2;
			}
		}

		/// <summary>
		/// Subclass providing Hitag1 commands
		/// </summary>
		public Hitag1 Hitag1 {
			get {
				return _hitag1;
			}
		}

		/// <summary>
		/// Subclass providing Titan commands
		/// </summary>
		public Titan Titan
		{
			get
			{
				return _titan;
			}
		}

        /// <summary>
        /// Subclass providing Unique commands
        /// </summary>
        public Unique Unique
        {
            get
            {
                return _unique;
            }
        }

		/// <summary>
		/// Subclass providing Temic E555x commands
		/// </summary>
		public TemicE555x TemicE555x
		{
			get
			{
				return _temicE555x;
			}
		}

		/// <summary>
		/// Subclass providing EM420x commands
		/// </summary>
		public Em4205 Em4205 {
			get {
				return _em4205;
			}
		}

		/// <summary>
		/// Subclass providing Mode3 commands
		/// </summary>
		public Mode3 Mode3
		{
			get
			{
				return _mode3;
			}
		}

		/// <summary>
		/// Returns the specialized protocol for a specified type
		/// </summary>
		/// <param name="tagType"></param>
		/// <returns></returns>
		public ITransponderProtocol GetProtocolForTagType(TagType tagType)
		{
			// Unknown tag types throw rather than return null.
			switch (tagType) {
			case TagType.Iso15693: return Iso15693;
			case TagType.ICode: return ICode;
			case TagType.Gen2: return Gen2;
			case TagType.Hitag1: return Hitag1;
			case TagType.Titan: return Titan;
			case TagType.Unique: return Unique;
			case TagType.TemicE555x: return TemicE555x;
			case TagType.Em4x05: return Em4205;
			case TagType.Mode3: return Mode3;
			default: throw new NotImplementedException("Transponder protocol for " + tagType.GetDisplayString());
			}
		}

		/// <summary>
		/// Transmit the StxEtx request and return the response without STX ETX
		/// BBBB or 102C are cut from the beginning of cmd while checking the response function. 
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		public string StxEtxRequest(string cmd)
		{
			StxEtxTransmitRequest(cmd);
			string resp = StxEtxWaitResponse(true);

			// The device answers these prefixed commands with the inner function code, so the
			// prefix is removed before comparing. BBBB is matched case-sensitively and 102C is
			// not.
			if (cmd.StartsWith("BBBB") || cmd.ToUpper().StartsWith("102C")) {
				cmd = cmd.Substring(4);
			}
			// Only the first four characters, the function code, are compared, ignoring case. A
			// reply shorter than four characters makes Substring throw.
			if (resp.Substring(0, 4).ToUpper() != cmd.Substring(0, 4).ToUpper())
				throw new StxEtxFunctionMismatchException(cmd, resp);

			// The pause follows every request once the response is checked, so this per-model
			// delay applies to all commands.
			if (_delay > 0)
				Thread.Sleep(_delay);

			return resp;
		}
		/// <summary>
		/// Transmits the StxEtx request
		/// </summary>
		/// <param name="cmd"></param>
		public void StxEtxTransmitRequest(string cmd)
		{
			// discard all input
			_connection.Flush();
			// The flush just before this discards stale input, so a late reply to an earlier
			// command is not read as the reply to this one.
			_connection.Write(Constants.STX + cmd + Constants.ETX + Checksum(Constants.STX + cmd + Constants.ETX));

			_log.WriteTx(cmd);
		}

		/// <summary>
		/// Waits for the StxEtx response
		/// </summary>
		/// <returns></returns>
		public string StxEtxWaitResponse(bool ack)
		{
			string resp = "";

			try {
				// The first character is read separately because it is ACK or SYN, not part of the
				// STX…ETX body. ReadTo consumes the ETX without returning it, so it is put back
				// before the trailing checksum character is read.
				resp = _connection.ReadChar() + _connection.ReadTo(Constants.ETX);
				resp += Constants.ETX;
				resp += _connection.ReadChar();
			}
			catch (TimeoutException te) {
				_log.Write("Timeout", resp);
				throw te;
			}

			// SYN replaces ACK when the device reports an error; the error code is decoded from
			// the raw frame before any stripping.
			if (resp.StartsWith(Constants.SYN)) {
				_log.Write("SYN received", resp);
				throw new StxEtxException(resp);
			}

			if (ack) {
				if (!resp.StartsWith(Constants.ACK)) {
					_log.Write("Framing Error", resp);
					throw new StxEtxFramingException(resp);
				}
			}

			// The checksum XORs every character, so a frame that includes its own correct checksum
			// XORs to zero.
			if (Checksum(resp) != 0) {
				_log.Write("Checksum error", resp);
				throw new StxEtxChecksumException(resp);
			}

			// strip first two and last two characters
			_log.WriteRx(resp.Substring(2, resp.Length - 4));
			// The frame is read as ACK or SYN, STX, payload, ETX and checksum, so dropping two
			// characters at each end leaves only the payload.
			return resp.Substring(2, resp.Length - 4);
		}

		public char ReadChar()
		{
			return _connection.ReadChar();
		}
		public string ReadLine()
		{
			// Environment.NewLine depends on the host OS, so the expected line ending differs
			// between Windows and Linux.
			string resp = _connection.ReadTo(Environment.NewLine);
			if (resp.Length > 0)
				_log.WriteRx(resp);
			return resp;
		}
		public string ReadExisting()
		{
			string resp = _connection.ReadExisting();
			if (resp.Length > 0)
				_log.WriteRx(resp);
			return resp;
		}
		public EventHandler PortClosingEventHandler
		{
			get
			{
				return _connection.PortClosingEventHandler;
			}
			set
			{
				_connection.PortClosingEventHandler = value;
			}
		}

		public void Flush()
		{
			_connection.Flush();
		}

		/// <summary>
		/// XOR of every character. Example: STX (0x02), 'A' (0x41), ETX (0x03) gives 0x40, and
		/// XOR-ing 0x40 onto that frame gives 0.
		/// </summary>
		internal static char Checksum(string src)
		{
			char sum = (char)0;
			char[] d = src.ToCharArray();
			for (int i = 0; i < src.Length; i++)
				sum ^= d[i];
			return sum;
		}
		/// <summary>
		/// sends [ESC], not logged
		/// </summary>
		protected internal void StxEtxEsc()
		{
			// The 250 ms pause lets the device react to ESC. The flush then discards whatever it
			// sent back.
			_log.Write("TX > [ESC]");
			_connection.Write(Constants.ESC);
			Thread.Sleep(250);
			_connection.Flush();
		}
		public void TransmitRaw(byte[] data)
		{
			string d = "";
			foreach (var b in data)
				d += b.ToString("X2") + " ";
			d += " : ";
			d += Encoding.ASCII.GetString(data);
			_log.Write("TX Raw > " + d);
			try
			{
				_connection.Write(data);
			}
			catch (IOException ex)
			{
				// An IOException closes the connection and is not rethrown; callers see it only
				// through IsConnected.
				_log.Write("System.IO.IOException: " + ex.Message);
				try {
					this.Close();
				}
				catch { }
				_log.Write("Connection closed");
			}
		}

		/// <summary>
		/// closes connection
		/// </summary>
		public void Close()
		{
			if (_connection.IsOpen) {
				_log.Write("Closing Port " + _connection.Target);
				try {
					_connection.Close();
				}
				catch {
				}
			}
		}
		/// <summary>
		/// opens connection
		/// </summary>
		public void Open(InitStrategy strategy = InitStrategy.Default, int baud = 9600)
		{
			if (!_connection.IsOpen) {
				_log.Write("Opening Port " + _connection.Target);
				try {
					_connection.Open();
					// Negotiation only happens for a non-Default strategy on a connection that can
					// negotiate.
					if (strategy != InitStrategy.Default && _connection.CanNegotiate) {
						Negotiate(strategy, baud);
					}
				}
				catch (Exception ex) {
					_log.Write(ex.ToString());
					throw;
				}
			}
		}

		public bool IsConnected {
			get {
				return _connection.IsOpen;
			}
		}
		/// <summary>
		/// The Name of the port connected to
		/// </summary>
		public string TargetName
		{
			get
			{
				return _connection.Target;
			}
		}

		/// <summary>
		/// The type of connection
		/// </summary>
		public ConnectionType ConnectionType {
			get {
				return _connection.Type;
			}
		}

		/// <summary>
		/// Name of device (i.e. SIL130dm)
		/// </summary>
		public string Name {
			get {
				// Name, Version and ToString need _devinfo, which is only set by Initialize with
				// init true or by InitDeviceInfo.
				return _devinfo.Name;
			}
		}
		/// <summary>
		/// version of embedded firmware
		/// </summary>
		public string Version {
			get {
				return _devinfo.Version;
			}
		}
		/// <summary>
		/// current baudrate
		/// </summary>
		public int Baudrate {
			get {
				return _connection.BaudRate;
			}
		}

        /// <summary>
        /// read timeout
        /// </summary>
		public int ReadTimeout {
			get {
				return _connection.ReadTimeout;
			}
			set {
				_connection.ReadTimeout = value;
			}
		}

        /// <summary>
        /// write timeout
        /// </summary>
        public int WriteTimeout {
			get {
				return _connection.WriteTimeout;
			}
			set {
				_connection.WriteTimeout = value;
			}
		}

        /// <summary>
        /// Delay in Milliseconds to wait after a read cmd (required for Sil1500)
        /// </summary>
		public int Delay {
			get {
				return _delay;
			}
			set {
				_delay = value;
			}
		}

		public InitStrategy InitStrategy {
			get {
				return _InitStrategy;
			}
		}

		/// <summary>
		/// Return name and version
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return _devinfo.ToString();
		}

		/// <summary>
		/// Automatically detects good usb port
		/// </summary>
		/// <returns></returns>
		private static string AutoPort()
		{
            // Takes the first USB device found; throws IOException when there is none.
            Device[] dev = GetUsbPorts();
            if (dev.Length == 0) {
                throw new IOException();
			}
			return dev[0].Port;
		}
		public void Initialize(bool init, InitStrategy strategy = InitStrategy.FindFastest, int SelBaudrate = 9600)
		{
			// Resets any Delay set before, so only HandleDeviceIrregularities decides it after
			// each Initialize.
			_delay = 0;
			_InitStrategy = strategy;

			//retry at least once
			for (int i = 0; i < RETRIES; i++) {
				// Open is tried RETRIES times. Only the last failure is rethrown. Open uses the
				// Default strategy, so no negotiation happens here.
				try {
					Open();
					break;
				}
				catch {
					if (i + 1 == RETRIES)
						throw;
					continue;
				}
			}

			_systemcontrol = new SystemControl(this);
            _bluetooth = new Bluetooth(this);
			_peripherycontrol = new PeripheryControl(this);
			_tagbuffer = new TagBuffer(this);
			_smartread = new SmartRead(this);
			_firmware = new Firmware(this);
			_fifo = new Fifo(this);
			_iso15693 = new Iso15693(this);
			_icode = new ICode(this);
			_gen2 = new Gen2(this);
			_em4205 = new Em4205(this);
			_hitag1 = new Hitag1(this);
			_titan = new Titan(this);
            _unique = new Unique(this);
			_temicE555x = new TemicE555x(this);
			_mode3 = new Mode3(this);
			Thread.Sleep(250);

			// Baud negotiation runs only for serial devices, and only after the command objects
			// exist, because it sends commands through SystemControl.
			if (_connection.CanNegotiate && Device.Type==ConnectionType.Serial) {
				Negotiate(strategy, SelBaudrate);
			}

			if (init) {
				_log.Write("Initialize...");
				_log.Indent();
				StxEtxEsc();
				// i runs from 0 to RETRIES, giving three attempts to read the device info.
				for (int i = 0; i <= RETRIES; i++) {
					try {
						_devinfo = _systemcontrol.ReadDeviceInfo();
					}
					catch (TimeoutException) {
						//soft timeout manage
						this.Close();
						// After a timeout the port is reopened and ESC is sent before the next
						// attempt.
						this.Open();
						Thread.Sleep(250);
						StxEtxEsc();
						continue;
					}
					catch (StxEtxException ex) {
						if (ex.Code != StxEtxError.DeviceNotReady) {
							Close();
							_log.Unindent();
							_log.Write("Initialization finished with error");
							throw;
						}
						else if (ex.Code == StxEtxError.DeviceNotReady && i == RETRIES) {
							Close();
							_log.Unindent();
							_log.Write("Initialization finished with error: DeviceNotReady");
							throw;
						}
						else {
							StxEtxEsc();
							continue;
						}
					}
					catch (Exception ex) {
						_log.Write("Initialization error:" + ex.ToString());
						Close();
						Open();
						continue;
					}
					break;
				}
				// Also reached when every attempt timed out or failed with a non-StxEtx exception.
				if (_devinfo == null) {
					Close();
					_log.Unindent();
					_log.Write("Initialization finished with error");
					throw new StxEtxException("Initialization");
				}

				HandleDeviceIrregularities();
				// Supports is created only when init is true; otherwise it stays null unless
				// assigned, and SmartRead.GetConfiguration needs it.
				_supports = new Supports(this);

				_log.Unindent();
				_log.Write("Initialization finished.");
			}
		}

		private void HandleDeviceIrregularities() {
			if (_devinfo!=null) {
				// Exact, case-sensitive name match; this model gets 50 ms after every
				// StxEtxRequest.
				if (_devinfo.Name.Equals("SIL1500"))
					_delay = 50;
			}
		}

		/// <summary>
		/// The probing read timeout of 500 ms is restored at the end only when every step succeeds.
		/// </summary>
		private bool Negotiate(InitStrategy strategy, int selbaudrate)
		{
			// Timeout must be negotiated at Baudrate 9600. after that, higher timeout may required
			int capturedReadTimeout = _connection.ReadTimeout;
			_connection.ReadTimeout = 500;

			// Detection tries 9600 first, then the other rates, skipping any above MaxBaudRate.
			// The first rate at which InterfaceTest gets any answer is kept.
			if (strategy == InitStrategy.DetectCurrent || strategy == InitStrategy.FindFastest) {
				//supported by all
				int[] baud = new int[] { 9600, 230400, 115200, 57600, 38400, 28800, 19200, 14400, 4800 };
				_log.Write("Detecting baud rate...");
				_log.Indent();
				bool found = false;
				foreach (int b in baud) {
					try {
						if (b <= _connection.MaxBaudRate) {
							_log.Write("Setting Baud rate to " + b.ToString());
							_connection.BaudRate = b;
							StxEtxEsc();
							_connection.Flush();
							this.SystemControl.InterfaceTest();
							found = true;
							break;
						}
					}
					catch (StxEtxException ex) {
						// DeviceNotReady is still an answer, so the current baud rate counts as
						// found.
						if (ex.Code == StxEtxError.DeviceNotReady) {
							found = true;
							break;
						}
					}
					catch (Exception ex) {
						// Exceptions whose message starts with "Timeout" are expected while
						// probing the wrong rates and are not logged.
						if (!ex.Message.StartsWith("Timeout")) {
							_log.Write(ex.ToString());
						}
						continue;
					}
				}
				_log.Unindent();

				if (found) {
					_log.Write("Detected baud rate: " + _connection.BaudRate.ToString());
				}
				else {
					_log.Write("Error detecting baud rate");
					// error detecting baud rate
					_connection.Close();
					_log.Write("Connection closed");
					throw new Exception("Error detecting baud rate, no answer from device");
				}
			}
			if (strategy == InitStrategy.FindFastest) {
				//supported by all
				int[] baud = new int[] { 230400, 115200, 57600, 38400, 28800, 19200, 14400, 9600 };
				_log.Write("Negotiating baud rate...");
				_log.Indent();
				StxEtxEsc();
				// Tries the fastest rate first and stops at the first that passes InterfaceTest. A
				// rate the firmware rejects with InvalidParameterValue falls through to the next
				// lower one.
				foreach (int b in baud) {
					if (b <= _connection.MaxBaudRate) {
						_log.Write("Setting Baud rate to " + b.ToString());
						try {
							// The new rate is commanded at the old rate and only then is the local
							// port switched. The 250 ms pause and flush drop bytes garbled during
							// the switch.
							SystemControl.SetBaudRate(b);
							_connection.BaudRate = b;
							System.Threading.Thread.Sleep(250);
							_connection.Flush();
							this.SystemControl.InterfaceTest();
							_log.Unindent();
							_log.Write("Negotiated baud rate: " + _connection.BaudRate.ToString());
						}
						catch (StxEtxException ex) {
							if (ex.Code == StxEtxError.InvalidParameterValue) {
								// not all baud rates required on firmware, so do not throw exception here.
								_log.Write("Baud rate not supported!");
								continue;
							}
							else
								throw;
						}
						catch (Exception ex) {
							// error setting baud rate
							_log.Write("Error setting Baudrate to: " + _connection.BaudRate.ToString() + " Description: " + ex.Message);
							_connection.Close();
							_log.Write("Connection closed");
							throw;
						}
						break;
					}
				}
			}
			// Only the local port is switched here; the device is not told, so it must already use
			// selbaudrate.
			if(strategy== InitStrategy.AssumeSelected) {
				_log.Write("Setting Baud rate to " + selbaudrate.ToString());
				try {
					_connection.BaudRate = selbaudrate;
					System.Threading.Thread.Sleep(250);
					_connection.Flush();
					_log.Unindent();
					_log.Write("Negotiated baud rate: " + _connection.BaudRate.ToString());
				}
				catch (Exception ex) {
					// error setting baud rate
					_log.Write("Error setting Baudrate to: " + _connection.BaudRate.ToString() + " Description: " + ex.Message);
					_connection.Close();
					_log.Write("Connection closed");
					throw;
				}
			}
			// Baud rate set, restore capture Timeout
			_connection.ReadTimeout = capturedReadTimeout;

			return true;
		}

		public void InitDeviceInfo() {
			if (_devinfo==null) {
				_devinfo = _systemcontrol.ReadDeviceInfo();
			}
		}

		public delegate void RealTimeInventoryTagHandler(Tag tag);
		public event RealTimeInventoryTagHandler RealTimeInventoryTag;

		public delegate void RealTimeInventoryFinishedHandler(int count);
		public event RealTimeInventoryFinishedHandler RealTimeInventoryFinished;

		internal delegate Inventory RealTimeInventoryParse(string resp);

		internal void StartRealTimeInventory(string cmd, bool loop, RealTimeInventoryParse parse) {
			RealTimeInventoryParameters param = new RealTimeInventoryParameters();
			param.Command = cmd;
			param.Loop = loop;
			param.Parse = parse;

			_stop = false;
			_rtiThread = new Thread(RealTimeInventoryThread);
			_rtiThread.Start(param);
		}

		/// <summary>
		/// Join blocks until the background loop ends. Without force, that is only after the device
		/// sends a reply with no tags.
		/// </summary>
		internal void StopRealTimeInventory(bool force) {
			_force = force;
			_stop = true;
			_rtiThread.Join();
		}

		private class RealTimeInventoryParameters
		{
			public string Command;
			public bool Loop;
			public RealTimeInventoryParse Parse;
		}

		private Thread _rtiThread;
		private volatile bool _stop;
		private volatile bool _force;

		private void RealTimeInventoryThread(object inparam)
		{
			var param = inparam as RealTimeInventoryParameters;
			// One pass per inventory command. With Loop set, the command is sent again until a
			// stop is requested. The Finished event reports the total tag count for that pass.
			do {
				int count = 0;
				int newTags;
				StxEtxTransmitRequest(param.Command);
				// Collects replies until one carries zero tags. A timeout sets newTags to -1, so
				// waiting goes on. A stop without force still waits for that empty reply; only
				// stop plus force leaves early.
				do {
					newTags = -1;
					try {
						string resp = StxEtxWaitResponse(true);
						Inventory inventory = param.Parse(resp);
						// Both events are raised on the inventory thread, not on the caller's
						// thread.
						foreach (Tag tag in inventory) {
							if (RealTimeInventoryTag != null && tag != null)
								RealTimeInventoryTag(tag);
						}
						newTags = inventory.Tags.Count;

						count += newTags;
					}
					catch (TimeoutException) {
					}
				} while (newTags != 0 && (!_stop || !_force));

				if (RealTimeInventoryFinished != null)
					RealTimeInventoryFinished(count);
			} while (param.Loop && !_stop);
		}

		#region Constructors / Destructor

		/// <summary>
		/// Connect to a specific device
		/// </summary>
		/// <param name="dst">Device structure containing devicename and index</param>
		/// <param name="strategy">Initialization strategy, requires subsequent calls to Open</param>
		/// <param name="init">Initialization with device required when true</param>
		public Reader(SerialPort port, InitStrategy strategy = InitStrategy.FindFastest, bool init = true) {
			Device = new Device() { Type = ConnectionType.Serial };
			Device.Port = port.PortName;
			CreateLogWriter(Device);
			_log.WriteNewInstance(port.PortName);
			_connection = Connection.Create(port);
			Initialize(init, strategy);
		}

		/// <summary>
		/// Enumerate all installed serial ports of the hosting pc.
		/// </summary>
		/// <returns></returns>
		public static Device[] GetSerialPorts()
		{
			return _deviceDiscovery.Search(ConnectionType.Serial);
		}
		/// <summary>
		/// Enumerate all connected USB devices. uses USB Descriptors
		/// </summary>
		/// <returns></returns>
		public static Device[] GetUsbPorts()
		{
			return _deviceDiscovery.Search(ConnectionType.Usb);
		}

		#endregion
	}

	/// <summary>
	/// LibStxEtx internal simulator
	/// </summary>
	class SimulatorConnection : Connection {

		private Dictionary<string, Response> _command;
		private string _path;
		private StringBuilder _sb;
		private BlockingCollection<byte> _cmdbuf;

		public override EventHandler PortClosingEventHandler { get { return null; } set { } }

		public SimulatorConnection(string path) {
			_command = new Dictionary<string, Response>();
			_path = path;
			_cmdbuf = new BlockingCollection<byte>();
			_sb = new StringBuilder();
			Open();
		}

		/// <summary>
		/// The simulator counts as open only while the script has at least one entry, so an empty
		/// script file never opens.
		/// </summary>
		public override bool IsOpen { get { return _command.Count > 0; } }

		public override bool CanNegotiate { get { return false; } }

		public override int ReadTimeout {
			get {
				return 0;
			}
			set {

			}
		}
		public override int WriteTimeout {
			get {
				return 0;
			}
			set {
			}
		}
		/// <summary>
		/// Each script line is command, response and an optional third field, separated by tabs. A
		/// duplicate command makes Add throw; a line with fewer than two fields throws too.
		/// </summary>
		public override void Open() {
			char[] tab = new char[] { '\t' };
			using StreamReader sr = new StreamReader(_path);
			_command.Clear();
			while (sr.EndOfStream == false) {
				string[] args = sr.ReadLine().Split(tab);
				int delay = 0;
				if (args.Length > 2) {
					delay = int.Parse(args[2]);
				}
				_command.Add(args[0], new Response(args[1], delay));
			}
		}
		public override void Close() {
			_command.Clear();
		}
		public override void Flush() {
			// Clears only the partly written outgoing frame; reply bytes already queued stay.
			_sb.Clear();
		}
		public override void Write(string src) {
			_sb.Append(src);
			CheckStxEtx();
		}
		public override void Write(byte[] src) {
			_sb.Append(Encoding.ASCII.GetString(src));
			CheckStxEtx();
		}

		/// <summary>
		/// Only the first character of stop is matched.
		/// </summary>
		public override string ReadTo(string stop)
		{
			char c;
			string resp = "";
			do {
				c = ReadChar();
				resp += c.ToString();
			} while (c != stop[0]);
			return resp.Substring(0, resp.Length - 1);
		}
		public override char ReadChar()
		{
			// Take blocks without a timeout, so reading with nothing queued waits forever and
			// never throws TimeoutException.
			return (char)_cmdbuf.Take();
		}
		public override string ReadExisting()
		{
			// Always returns exactly one character and blocks like ReadChar.
			return ReadChar().ToString();
		}
		public override string Target {
			get {
				return "Simulator (" + _path + ")";
			}
		}

		public override int BaudRate {
			get {
				return 0;
			}
			set {
				//not supported
			}
		}
		public override int MaxBaudRate {
			get {
				return 0;
			}
		}

		private bool CheckStxEtx() {
			string cmd = _sb.ToString();
			// A frame is complete when the second-to-last character is ETX, because ETX is
			// followed by one checksum character.
			if (cmd.StartsWith(Constants.STX) && cmd.Substring(cmd.Length - 2, 1).Equals(Constants.ETX)) {

				// Strips STX at the start and ETX plus checksum at the end. The key is
				// upper-cased, so keys in the script must be upper case to match.
				string scmd = cmd.Substring(1, cmd.Length - 3).ToUpper();
				string resp;
				if (_command.ContainsKey(scmd)) {
					Response r = _command[scmd];
					resp = Constants.ACK + Constants.STX + r.Data + Constants.ETX;
				}
				else {
					// Unknown commands get a SYN frame with error code 03, which is placed where
					// StxEtxException reads the code.
					resp = Constants.SYN + Constants.STX + scmd.Substring(0, 4) + "03" + Constants.ETX;
				}
				// The checksum covers the leading ACK or SYN too, so the whole reply XORs to zero,
				// as StxEtxWaitResponse checks.
				resp = resp + Reader.Checksum(resp);
				foreach (byte d in Encoding.ASCII.GetBytes(resp)) {
					_cmdbuf.Add(d);
				}
				_sb.Clear();
			}
			return false;
		}

		public override ConnectionType Type {
			get { return ConnectionType.Unknown; }
		}

		struct Response
		{
			private string _data;
			private int _delay;
			public Response(string data, int delay)
			{
				_data = data;
				_delay = delay;
			}
			public string Data
			{
				get
				{
					return _data;
				}
			}
			public int Delay
			{
				get
				{
					return _delay;
				}
			}
		}
	}

	public class SmartRead
	{
		private readonly Reader _reader;

		internal SmartRead(Reader reader)
		{
			_reader = reader;
		}

		public string GetConfiguration(string cfgname = "")
		{
			if (_reader.Supports.Function(4200)) {
				return _reader.StxEtxRequest("1068").Substring(4);
			}
			else if (_reader.Supports.Function(4243)) {
				_reader.StxEtxRequest("1092SMART/" + cfgname + ".ini");
				var all = "";
				var read = "";
				int timeout = 0;
				// A reply holding only the function code counts as empty. The loop ends only after
				// eleven empty replies in a row.
				do {
					read = _reader.StxEtxRequest("1093");
					if (read.Length > 4) {
						all = all + read.Substring(4);
						timeout = 0;
					}
					else { // response error 
						timeout++;
						if (timeout > 10) {
							break;
						}
					}
				} while (true);
				return all;
			}
			else
				return "";
		}

		public bool SetConfiguration(string src)
		{
			ushort start = 0;
			ushort size = 8;
			string resp = "";
			bool success = false;

			while (start < src.Length) {
				if (start + size > src.Length) {
					size = (ushort)(src.Length - start);
				}
				Thread.Sleep(1);
				// Offset and length are sent as four hex digits, each half of the character count,
				// because two hex characters make one byte. Example: 20 characters go as
				// (0000,0004), (0004,0004) and (0008,0002).
				resp = _reader.StxEtxRequest("1069" + (start / 2).ToString("X4") + (size / 2).ToString("X4") + src.Substring(start, size));
				start += size;
			}

			// Only the reply to the last chunk is checked. An empty src sends nothing and returns
			// false.
			if (resp == "106900") {
				success = true;
			}

			return success;
		}

		public bool SetConfiguration(List<string> src) {
			bool success = false;
			string filename = src.Find(item => item.Contains("S_NAME"));
			if (filename == null) return success;
			// Expects the form S_NAME="abc": skipping "=" and the quote after it, then cutting at
			// the closing quote, gives "abc".
			filename = filename.Substring(filename.IndexOf("=") + 2);
			filename = filename.Remove(filename.IndexOf("\""));
			string resp = _reader.StxEtxRequest("1094SMART/" + filename + ".ini");
			if (resp == "1094") {
				success = true;
				// Every line is sent, the S_NAME line included. Sending stops at the first reply
				// other than "1095".
				foreach (string line in src) {
					resp = _reader.StxEtxRequest("1095" + line + "\n");
					if (resp!="1095") {
						 success = false;
						 break;
					}
				}
			}
			return success;
		}

		public void Suspend()
		{
			_reader.StxEtxEsc();
		}
		public void Resume()
		{
			_reader.StxEtxRequest("1074");
		}

		/// <summary>
		/// QueryConfiguration
		/// </summary>
		/// <returns>default value after SmartRead Init</returns>
		public string QueryConfiguration()
		{
			return _reader.StxEtxRequest("1076").Substring(4);
		}

        /// <summary>
        /// SwitchConfiguration, if not leave parameter, return response of the name of firt configuration.
        /// </summary>
		public String SwitchConfiguration(String name = "")
        {
            return _reader.StxEtxRequest("1077" + name).Substring(4);
        }

		public String[] GetConfigurations()
        {
			string first, current;
			List<String> gp = new List<string>();
			// SwitchConfiguration without a name steps to the next configuration. The loop stops
			// when it comes back to the first, which becomes the last entry.
			first = QueryConfiguration();
			do {
				current = SwitchConfiguration();
				gp.Add(current);
			} while (first != current);

			return gp.ToArray();
		}
    }

	internal class StxEtxDataResponse
	{
		private string _response;

		public StxEtxDataResponse(string response)
		{
			_response = response;
		}

		public static implicit operator string(StxEtxDataResponse response)
		{
			return response._response;
		}
		public static implicit operator StxEtxDataResponse(string response)
		{
			return new StxEtxDataResponse(response);
		}

		public static implicit operator ulong[](StxEtxDataResponse response)
		{
			return response.Parse(16);
		}

		public static implicit operator uint[](StxEtxDataResponse response)
		{
			var dataarr = response.Parse(8);
			uint[] retarr = new uint[dataarr.Length];
			for (var i = 0; i < dataarr.Length; i++)
				retarr[i] = (uint)dataarr[i];
			return retarr;
				
		}

		public static implicit operator ushort[](StxEtxDataResponse response)
		{
			var dataarr = response.Parse(4);
			ushort[] retarr = new ushort[dataarr.Length];
			for (var i = 0; i < dataarr.Length; i++)
				retarr[i] = (ushort)dataarr[i];
			return retarr;

		}

		/// <summary>
		/// Items are "0y" followed by size hex digits. Example: "0y1A2B0y00FF" with size 4 gives
		/// 0x1A2B and 0x00FF. An empty response gives an empty array; a truncated last item makes
		/// Substring throw.
		/// </summary>
		private ulong[] Parse(int size)
		{
			int i = 0;
			List<ulong> ret = new List<ulong>();
			while (_response.Length > i) {
				if (_response.Substring(i, 2) == "0y") {
					ret.Add(ulong.Parse(_response.Substring(i + 2, size),System.Globalization.NumberStyles.HexNumber));
					i += 2 + size;
				}
				else {
					throw new FormatException("The response contains invalid data.");
				}
			}
			return ret.ToArray();
		}

		internal IList<byte[]> ParseToListOfByteArray(int size)
		{
			var ret = new List<byte[]>();
			int i = 0;
			while (_response.Length > i) {
				if (_response.Substring(i, 2) == "0y") {
					i += 2;
					var tempUID = LibStxEtx_Shared.StringUtil.HexStrToByteArray(_response.Substring(i, size));
					i += size;
					ret.Add(tempUID);
				}
				else {
					throw new FormatException("The response contains invalid data.");
				}
			}
			return ret;
		}
	}

	/// <summary>
	/// Returned by Reader when an StxEtx error occured, corresponds StxEtxError
	/// </summary>
	public class StxEtxException : ApplicationException
	{
		private StxEtxError _code;
		private string _resp;

		/// <summary>
		/// In a raw SYN frame, index 0 is SYN, index 1 is STX and indexes 2 to 5 are the function
		/// code, so the error byte is the two hex digits at 6 and 7.
		/// </summary>
		internal StxEtxException(string resp) : base(((StxEtxError)byte.Parse(resp.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)).ToString())
		{
			_code = (StxEtxError)byte.Parse(resp.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
			_resp = resp;
		}

		internal StxEtxException() : base(StxEtxError.UnspecifiedError.ToString())
		{
			_code = StxEtxError.UnspecifiedError;
		}

		internal StxEtxException(StxEtxError code) : base(code.ToString())
		{
			_code = code;
			_resp = code.ToString();
		}

		/// <summary>
		/// StxEtxError code recevied response
		/// </summary>
		public StxEtxError Code
		{
			get
			{
				return _code;
			}
		}

		/// <summary>
		/// Entire response string
		/// </summary>
		public string Response
		{
			get
			{
				return _resp;
			}
		}
	}

	/// <summary>
	/// Returned by Reader when StxEtx framing error occured
	/// </summary>
	public class StxEtxFramingException : ApplicationException
	{
		private string _resp;

		internal StxEtxFramingException(string resp)
			: base("Invalid framing character received.")
		{
			_resp = resp;
		}

		/// <summary>
		/// Entire response string received
		/// </summary>
		public string Response
		{
			get
			{
				return _resp;
			}
		}
	}

	/// <summary>
	/// Returned by Reader when StxEtx checksum error occured
	/// </summary>
	public class StxEtxChecksumException : ApplicationException
	{
		private string _resp;
		private byte _expected;
		private byte _received;

		internal StxEtxChecksumException(string resp)
			: base("Checksum mismatch.")
		{
			_resp = resp;
			// Received is the last character; Expected is the XOR of everything before it.
			_received = (byte)resp.ToCharArray()[resp.Length - 1];
			_expected = (byte)Reader.Checksum(resp.Remove(resp.Length - 1));
		}

		/// <summary>
		/// Entire response string
		/// </summary>
		public string Response
		{
			get
			{
				return _resp;
			}
		}
		/// <summary>
		/// Checksum calculated for response
		/// </summary>
		public byte Expected
		{
			get
			{
				return _expected;
			}
		}

		/// <summary>
		/// Received checksum of response
		/// </summary>
		public byte Received
		{
			get
			{
				return _received;
			}
		}
	}

	/// <summary>
	/// Returned by Reader when StxEtx funtion mismatch error occured
	/// </summary>
	public class StxEtxFunctionMismatchException : ApplicationException
	{
		private ushort _expected;
		private ushort _received;
		private string _cmd;
		private string _resp;

		internal StxEtxFunctionMismatchException(string cmd, string resp)
			: base("The response does not match the command.")
		{
			_resp = resp;
			_cmd = cmd;
			// Both function codes are parsed as hex, so a non-hex code throws here.
			_expected = ushort.Parse(_cmd.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
			_received = ushort.Parse(_resp.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
		}

		/// <summary>
		/// Function Code of the Command issued
		/// </summary>
		public ushort Expected
		{
			get
			{
				return _expected;
			}
		}
		/// <summary>
		/// Received Function Code of the response
		/// </summary>
		public ushort Received
		{
			get
			{
				return _received;
			}
		}
		/// <summary>
		/// StxEtx Command issued including the function code (the first 4 digits)
		/// </summary>
		public string Command
		{
			get
			{
				return _cmd;
			}
		}
		/// <summary>
		/// StxEtx response received for the command including the function code (the first 4 digits)
		/// </summary>
		public string Response
		{
			get
			{
				return _resp;
			}
		}
	}

	/// <summary>
	/// Represents the Quabera serial number of the connected device
	/// </summary>
	public struct SerialNumber
	{
		private byte _year;
		private byte _week;
		private ushort _serial;

		/// <summary>
		/// Reads eight decimal digits YYWWSSSS. Example: "12340567" gives year 12, week 34 and
		/// serial 567. A field that fails to parse stays 0; fewer than eight characters throws.
		/// </summary>
		internal SerialNumber(string src)
		{
			byte.TryParse(src.Substring(0, 2), out _year);
			byte.TryParse(src.Substring(2, 2), out _week);
			ushort.TryParse(src.Substring(4, 4), out _serial);
		}

		/// <summary>
		/// Production year
		/// </summary>
		public byte Year { get { return _year; } }
		/// <summary>
		/// Production week
		/// </summary>
		public byte Week { get { return _week; } }
		/// <summary>
		/// Serial number
		/// </summary>
		public ushort Serial { get { return _serial; } }

		public override string ToString()
		{
			// Zero-padding restores the eight-digit form, so "12340567" round-trips.
			return _year.ToString("D2") + _week.ToString("D2") + _serial.ToString("D4");
		}
	}
}

/**********************************************************
*
* NetworkDiscovery
* 
* Class which detects readers on the local subnet
* 
* Request = "SCEM" = [0x53 0x43 0x45 0x4d], sent as UDP multicast
* 
* Reply (32 bytes) from TCP/IP devices:
* [MAC (6 bytes)   ..   Name (7 bytes, offset 8)   ...]
* Byte 3 of the MAC holds the reader type, bytes 4 and 5 are part of the S/N
* 
* NOTE: There might be a delay if the LAN connection is lost
*************************************************** */

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using System.Text;

namespace Quabera
{
	/// <summary>
	/// Class which searches the network for available Proximity readers
	/// does not work for HID devices, unless using the "shorted" version
	/// </summary>
	internal class NetworkDiscovery
	{
        /// <summary>
        /// send "SCEM" in multicast (ASCII representaion)
        /// </summary>
        private byte[] MULTICAST_DATA = new byte[] { 0x53, 0x43, 0x45, 0x4D, 0x00, 0x00, 0x00, 0x00 };

        //multicast settings
        private const ushort MULTICAST_PORT = 2362;
		private const string MULTICAST_IP = "224.0.5.128";
		private const int MULTICAST_TTL = 2;//Time to live
		private const string DISCOVERY_ADDRESS_SETTING = "QUABERA_DISCOVERY_ADDRESS";//environment variable: send the request to this address instead


        /// <summary>
        /// Timeout in miliseconds
        /// </summary>
        private int _timeout = 5000;

		/// <summary>
		/// Thread reading from the Socket
		/// </summary>
		private Thread _thread;

		/// <summary>
		/// Socket for network connection
		/// </summary>
		private Socket _socket;

		/// <summary>
		/// local adress we are using 
		/// </summary>
		private IPAddress _local;

		/// <summary>
		/// List of devices which were discovered
		/// </summary>
		private List<Device> _results;

		/// <summary>
		/// Delegate, if a new device is found this delegate will be invoked
		/// </summary>
		/// <param name="result"></param>
		private delegate void DeviceFoundHandler(Device result);

		/// <summary>
		/// Event, triggered when a new device was found
		/// </summary>
		private event DeviceFoundHandler DeviceFound;

		/// <summary>
		/// Intialises a new instance of NetworkDiscovery
		/// </summary>
		/// <param name="local">The local IP adress of the network to look for exitings"</param>
		/// <param name="timeout">Timeout in miliseconds</param>
		public NetworkDiscovery(IPAddress local, int timeout)
		{
			// Subscribed before StartSearch so that replies read by the thread are collected.
			DeviceFound += discovery_DeviceFound;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
			IPEndPoint localIPEndPoint = new IPEndPoint(local, MULTICAST_PORT);
			// Set before Bind so that the fixed port can be shared with other sockets bound to it.
			_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			try {
				_socket.Bind(localIPEndPoint);
				_timeout = timeout;
				// The receive thread ends when no reply arrives within this time, so a search
				// lasts until the network has been quiet for timeout ms.
				_socket.ReceiveTimeout = _timeout;
				_local = local;
				_results = new List<Device>();
				StartSearch();
			}
			catch {
				// Any failure, including an unparsable address in the environment variable, closes
				// the socket before rethrowing.
				_socket.Close();
				throw;
			}
		}

		/// <summary>
		/// Start the network seaarch, non-blocking
		/// </summary>
		private Thread StartSearch()
		{
			// When set, the environment variable must hold a literal IP address, which replaces
			// the multicast group.
			IPEndPoint mcastEndpoint = new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable(DISCOVERY_ADDRESS_SETTING) ?? MULTICAST_IP), MULTICAST_PORT);

			//unreliable transmission so we send it multiple times
			_socket.SendTo(MULTICAST_DATA, 0, MULTICAST_DATA.Length, SocketFlags.None, mcastEndpoint);
			_socket.SendTo(MULTICAST_DATA, 0, MULTICAST_DATA.Length, SocketFlags.None, mcastEndpoint);

			// Requests are sent before the thread starts, and replies wait in the socket buffer
			// until it reads them.
			_thread = new Thread(SearchWait);
			_thread.Name = "MulticastThread";
			_thread.Start();

			return _thread;
		}

		/// <summary>
		/// waiting function for listening to answers
		/// </summary>
		private void SearchWait()
		{
			while (true)
			{
                //we don't need to wait long on localnetwork, older devices have no fixed size output -> receive and throw away everything beyond 32 bytes
                EndPoint e = new IPEndPoint(IPAddress.Any, MULTICAST_PORT);
                // A zero Available blocks for a full 32-byte datagram. Larger input is cut to 32
                // bytes, and the resulting MessageSize error is ignored so the first 32 bytes are
                // still used.
                int len = _socket.Available;
                if (len == 0)
                    len = 32;
                if (len > 32)
                    len = 32;

                byte[] receiveBuffer = new byte[len];

                try {
                    _socket.ReceiveFrom(receiveBuffer, len, SocketFlags.None, ref e);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.MessageSize) { }
                catch
                {
                    //Exit gracefully when Socket is closed from outside, e.g. FinishSearch
                    break;
                }
                

                Device device = new Device();
                IPAddress deviceadr = ((IPEndPoint)e).Address;

                byte[] macaddr;
                byte[] name;
                
                // A buffer shorter than 32 bytes has been consumed from the socket and is dropped.
                if(receiveBuffer.Length == 32){

                    device.Address = deviceadr;
                    name = new byte[7];
                    Array.Copy(receiveBuffer, 8, name, 0, 7);
                    device.Name = Encoding.ASCII.GetString(name);
                    device.Name = device.Name.Trim();

                    //Extract MACAdress
                    macaddr = new byte[6];
                    Array.Copy(receiveBuffer, 0, macaddr, 0, 6);
                    device.Mac = new PhysicalAddress(macaddr);
                    // Example: name bytes "ABC    " with MAC bytes 4 and 5 of 0x12 and 0x3F give
                    // "ABC-123F".
                    device.Name = device.Name + "-" + macaddr[4].ToString("X2") + macaddr[5].ToString("X2"); //name is actually part of the S/N
                    device.ReaderType = (ReaderType)macaddr[3];

                    device.Type = ConnectionType.TcpIp;

                    // Runs on the receive thread, so _results must only be read after Join.
                    if (DeviceFound != null)
                        DeviceFound.Invoke(device);

                }
                //NOTE: remainder of the raw data is not used, as it is the same for all devices. 
			}

			//Do cleanup if we are not waiting for a response any longer (break from loop)
			_socket.Close();
		}

		/// <summary>
		/// Waits for the thread to finish, blocks main thread
		/// </summary>
		/// <returns>List of results</returns>
		private List<Device> FinishSearch()
		{
			_thread.Join();
			return _results;
		}

		/// <summary>
		/// New device was found, callback
		/// </summary>
		/// <param name="result">Device which has been discovered</param>
		private void discovery_DeviceFound(Device result)
		{
			// The request is sent twice, so a device usually answers twice. Only the first reply
			// per sender address is kept.
			bool isnew = true;
			foreach (var known in _results)
			{
				if (known.Address.Equals(result.Address))
				{
					isnew = false;
				}
			}
			if (isnew)
				_results.Add(result);
		}

		/// <summary>
		/// Searches the network
		/// </summary>
		/// <param name="timeout">Timeout in miliseconds</param>
		/// <returns>List of found readers</returns>
		public static List<NetworkDiscovery> SearchNetworkStart(int timeout = 1000)
		{
			// Creates one instance per IPv4 address of every Ethernet or Wi-Fi adapter that is up,
			// and each search starts at once.
			List<NetworkDiscovery> discoveries = new List<NetworkDiscovery>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
					nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				{

					if (nic.OperationalStatus == OperationalStatus.Up)
					{
						foreach (var ipinfo in nic.GetIPProperties().UnicastAddresses)
                            if (ipinfo.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                discoveries.Add(new NetworkDiscovery(ipinfo.Address, timeout));
                            }
                }
				}
			}

			return discoveries;
		}

		/// <summary>
		/// Blocks until every instance has timed out. Devices are not merged across instances, so
		/// one seen on two interfaces appears twice.
		/// </summary>
		public static List<Device> SearchNetworkEnd(List<NetworkDiscovery> discoveries)
		{
			List<Device> results = new List<Device>();
			foreach (var network in discoveries)
			{
				results.AddRange(network.FinishSearch());
			}
			return results;
		}
	}
}

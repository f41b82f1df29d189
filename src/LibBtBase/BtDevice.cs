using System.Collections.Generic;
using System.Globalization;
using Quabera;

namespace LibBtBase
{
	/// <summary>
	/// A Bluetooth device found by a Bluetooth base station.
	/// Search: 103A -> 103A + count (2 hex) + per device: MAC (12 hex) + name length (2 hex) + name.
	/// Connect: 103B + MAC -> 103B; the base station then passes the requests on to the device.
	/// </summary>
	public class BtDevice
	{
		private readonly Reader _baseStation;
		private readonly string _mac;
		private readonly string _name;

		private BtDevice(Reader baseStation, string mac, string name)
		{
			_baseStation = baseStation;
			_mac = mac;
			_name = name;
		}

		/// <summary>
		/// Lets the base station search for Bluetooth devices
		/// </summary>
		public static List<BtDevice> GetBtDevices(Reader baseStation)
		{
			List<BtDevice> devices = new List<BtDevice>();
			string data = baseStation.StxEtxRequest("103A").Substring(4);
			int count = int.Parse(data.Substring(0, 2), NumberStyles.HexNumber);
			int offset = 2;
			for (int i = 0; i < count; i++)
			{
				string mac = data.Substring(offset, 12);
				int length = int.Parse(data.Substring(offset + 12, 2), NumberStyles.HexNumber);
				devices.Add(new BtDevice(baseStation, mac, data.Substring(offset + 14, length)));
				offset += 14 + length;
			}
			return devices;
		}

		/// <summary>
		/// Connects the base station to this device
		/// </summary>
		public void Connect()
		{
			_baseStation.StxEtxRequest("103B" + _mac);
		}

		public override string ToString()
		{
			return _name + " (" + _mac + ")";
		}
	}
}

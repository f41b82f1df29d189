/*
 * Lists candidate reader connections on Linux by overriding the DeviceDiscovery search methods,
 * each returning a new list of Device records. The serial search takes every port name the runtime
 * reports. The USB search walks the sysfs USB device tree, keeps devices whose vendor ID equals a
 * fixed value, and maps each one to the tty node of its first interface. The Bluetooth search
 * returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization; 
using System.Linq;
using System.IO.Ports;

namespace Quabera
{
    class DeviceDiscoveryLinux : DeviceDiscovery
    {
		protected override List<Device> SearchSerial ()
		{
			Device device;
			List<Device> _devices = new List<Device> ();
			
			// Each reported port becomes a Device with only Port and Type set; Name stays unset.
			foreach (string item in SerialPort.GetPortNames())
			{
				device = new Device();
				device.Port = item;
				device.Type = ConnectionType.Serial;
				_devices.Add(device);				
			}
			return (_devices);
		}

		protected override List<Device> SearchUsb ()
        {
            Device device;
            List<Device> _devices = new List<Device>();
			
            string[] dirs = Directory.GetDirectories("/sys/bus/usb/devices");
            foreach (string dir in dirs)
            {
				// Entries with ':' are interface directories such as "1-1:1.0"; only whole-device
				// entries such as "1-1" are read for idVendor and product.
				if (!dir.Contains(':')) 
                {
					using (FileStream fs0 = File.OpenRead (dir + "/idVendor"))
                    using (StreamReader sr0 = new StreamReader(fs0)) 
                    {
                        // idVendor is parsed as hex text without a prefix, so "1986" parses to
                        // 0x1986.
                        UInt16 vid = UInt16.Parse(sr0.ReadLine(), NumberStyles.HexNumber);
                        if (vid == 0x1986)                       
                            using (FileStream fs = File.OpenRead(dir + "/product"))
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                device = new Device();
                                device.Name = sr.ReadLine();
                                device.Type = ConnectionType.Usb;
                                // For a device directory "1-1" this yields "1-1", so the next line
                                // lists "1-1/1-1:1.0/tty".
                                string dd = dir.Substring(dir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                string[] d = Directory.GetDirectories(dir + "/" + dd + ":1.0/tty");
                                if (d.Length == 1)
                                {
                                    // A tty entry named "ttyACM0" becomes the port "/dev/ttyACM0";
                                    // a device with zero or several tty entries is not added.
                                    device.Port = "/dev/" + d[0].Substring(d[0].LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                    _devices.Add(device);
                                }
                            }
					}
                }
            }
            return (_devices);
        }
        protected override List<Device> SearchBluetooth(ConnectionType type)
        {
            return (new List<Device>());
        }

    }
}

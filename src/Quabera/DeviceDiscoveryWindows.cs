/*
 * Builds the Windows-specific device lists for serial, USB and Bluetooth connections by reading
 * registry keys under HKEY_LOCAL_MACHINE. Each search method returns a fresh list of Device
 * objects and uses try/catch so that a missing key or a malformed value leaves an entry out or a
 * field at its default rather than failing the whole search. The USB and Bluetooth searches both
 * start from a service's Enum key, which holds a Count value and numbered values naming PnP
 * instance paths. Those paths are then resolved under CurrentControlSet\Enum to find the COM port
 * name, and for Bluetooth also the device address and friendly name.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Quabera
{
    class DeviceDiscoveryWindows : DeviceDiscovery
    {

        protected override List<Device> SearchSerial()
        {
            var serials = new List<Device>();
            // Ports whose registry device name starts with "BthModem" are skipped here, leaving
            // Bluetooth ports to SearchBluetooth, which enumerates the BTHMODEM service.
            foreach (var portName in System.IO.Ports.SerialPort.GetPortNames())
            {
                var d = new Device();
                d.Port = portName;
                d.Type = ConnectionType.Serial;
                d.Name = GetSerialComDeviceName(portName);
                if (!d.Name.StartsWith("BthModem", StringComparison.OrdinalIgnoreCase))
                    serials.Add(d);
            }
            return serials;
        }

        /// <summary>
        /// Scans the SERIALCOMM values, whose data is a port name, and returns the last backslash
        /// segment of the first value name whose data equals portname. If there is no match or the
        /// key can't be read, the exception is swallowed and "" is returned, so the port is still
        /// listed with an empty name.
        /// </summary>
        private string GetSerialComDeviceName(string portname)
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            string name = "";
            try
            {
                string[] valuenames = key.GetValueNames();
                for (int i = 0; i < valuenames.Count(); i++)
                {
                    if ((string)key.GetValue(valuenames[i]) == portname)
                    {
                        name = valuenames[i].Split('\\').Last();
                        break;
                    }
                }
            }
            catch { }
            return name;
        }

        /// <summary>
        /// Walks the numbered values "0" to Count-1 of the usbser Enum key and keeps only instance
        /// paths with the Vid_197e prefix. A failure on one entry skips just that entry, and a
        /// missing key gives an empty list.
        /// </summary>
        protected override List<Device> SearchUsb()
        {
            List<Device> serials = new List<Device>();
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\usbser\Enum");
                if (key == null)
                    return serials;

                // Count is read as a string and parsed as ushort, so a missing or non-numeric
                // value throws into the outer catch and the list comes back empty.
                ushort count = ushort.Parse(key.GetValue("Count").ToString());
                for (uint i = 0; i < count; i++)
                {
                    try
                    {
                        string usbSerial = (string)key.GetValue(i.ToString());
                        if (usbSerial.StartsWith("USB\\Vid_197e&", StringComparison.OrdinalIgnoreCase))
                        {
                            Device dev = GetUSBDeviceProperties(usbSerial);
                            if (dev != null)
                                serials.Add(dev);    
                        }
                    }
                    catch { }
                }

            }
            catch { }
            return serials;
        }

        /// <summary>
        /// Fills Port, Type, ReaderType, Name and SerialNumber from a USB instance path. The third
        /// path segment is taken as text in which characters 0 to 3 are a hex product value cast to
        /// ReaderType, characters 8 to 15 are the serial number, and characters 12 to 15 end the
        /// name. For example, a segment "ABCD1234DEADBEEF" gives ReaderType 0xABCD, serial
        /// "DEADBEEF" and a name ending in "-BEEF".
        /// </summary>
        private Device GetUSBDeviceProperties(string key)
        {
            Device device = new Device();
            device.Port = GetPortName(key);
            device.Type = ConnectionType.Usb;

            // Device Key Sample:
            // USB\Vid_197e&Pid_0001\19
            // USB\Vid_197e&Pid_0002&MI_00
            var keysplit = key.Split('\\');

            if (key.StartsWith(@"USB\Vid_197e&PID_0001", StringComparison.OrdinalIgnoreCase))
            {
                // ProductID is not unique, so we need the serial number to build a unique reader name
                try
                {
                    // If the segment is shorter than the offsets used, Substring throws. Fields
                    // assigned before the throw keep their values, and the later ones stay at
                    // their defaults.
                    device.ReaderType = (ReaderType)ushort.Parse(keysplit[2].Substring(0, 4), System.Globalization.NumberStyles.HexNumber);   // Product ID
                    device.Name = device.ReaderType.ToString() + "-" + keysplit[2].Substring(12, 4);                                             // ReaderType + last 4 charatcers of the serial number
                    device.SerialNumber = new SerialNumber(keysplit[2].Substring(8, 8));
                }
                catch { }
            }


            // An MI_00 path belongs to one interface of a composite device, so its own segment
            // holds no serial. The parent instance is found by matching its ParentIdPrefix against
            // the start of the interface's segment.
            if (key.StartsWith(@"USB\Vid_197e&PID_0002&MI_00", StringComparison.OrdinalIgnoreCase))
            {
                using var PIDkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\Vid_197e&Pid_0002");
                string[] subkeynames = PIDkey.GetSubKeyNames();
                for (int i = 0; i < PIDkey.SubKeyCount; i++)
                {
                    using var subkey = PIDkey.OpenSubKey(subkeynames[i]);
                    string parentIdPrefix = (string)subkey.GetValue("ParentIdPrefix");
                    if (keysplit[2].StartsWith(parentIdPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        // Index 6 of the full key name
                        // (HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\Vid…\instance) is
                        // the parent's instance name, which is parsed with the same offsets as the
                        // PID_0001 case.
                        string name = subkey.Name.Split('\\')[6];
                        try
                        {
                            device.ReaderType = (ReaderType)ushort.Parse(name.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                            device.Name = device.ReaderType.ToString() + "-" + name.Substring(12, 4);
                            device.SerialNumber = new SerialNumber(name.Substring(8, 8));
                        }
                        catch { }
                    }
                }
            }
            return device;
        }

        /// <summary>
        /// Returns the PortName value from the instance's Device Parameters key. It returns "" when
        /// the key is absent or reading it fails.
        /// </summary>
        private string GetPortName(string usb)
        {
            string name = "";
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + usb + @"\Device Parameters");
                if (key != null)
                {
                    name = key.GetValue("PortName").ToString();
                }
            }
            catch { }
            return name;
        }


        /// <summary>
        /// Lists Bluetooth COM ports from the BTHMODEM Enum key. An entry with a remote address in
        /// its Bluetooth_UniqueID counts as outgoing. Any other entry is incoming, and its remote
        /// address is looked up among the local service registrations. Only entries whose Type is
        /// contained in the flags passed in type are returned.
        /// </summary>
        protected override List<Device> SearchBluetooth(ConnectionType type)
        {
            List<Device> serials = new List<Device>();

            try
            {
                int count = 0;
                Device dev;

                // Key to determine PnPInstanceID of BT Serial COM Ports
                using var bthModemEnum = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BTHMODEM\Enum");

                if (bthModemEnum != null)
                    count = (int)bthModemEnum.GetValue("Count");

                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        string key = (string)bthModemEnum.GetValue(i.ToString());
                        byte[] mac = GetMac(key);

                        dev = new Device();
                        dev.Port = GetPortName(key);

                        // outgoing BT connection detected
                        if (IsOutgoing(key))
                        {
                            dev.Mac = new PhysicalAddress(mac);
                            dev.Type = ConnectionType.Bluetooth;
                            dev.Name = GetDeviceName(mac);
                        }
                        // incoming BT connection detected
                        else
                        {
                            mac = GetAssocMac(key);
                            // If no local service registration matched this port, GetAssocMac
                            // returns six zero bytes and the port is reported as the unbound
                            // "Default In" entry with no Mac.
                            if (mac.SequenceEqual(new byte[6]))
                            {
                                dev.Type = ConnectionType.BluetoothDefaultIn;
                                dev.Name = "Default In";
                            }
                            else
                            {
                                dev.Mac = new PhysicalAddress(mac);
                                dev.Type = ConnectionType.BluetoothIn;
                                dev.Name = GetDeviceName(mac);
                            }
                        }
                        if (type.HasFlag(dev.Type))
                            serials.Add(dev);
                    }
                    catch { }
                }

            }
            catch { }

            return serials;
        }

        /// <summary>
        /// Returns false when the address parsed from Bluetooth_UniqueID is six zero bytes, which
        /// marks the port as incoming.
        /// </summary>
        private bool IsOutgoing(string pnpid)
        {
            if (GetMac(pnpid).SequenceEqual(new byte[6]))
                return false;
            else return true;
        }

        /// <summary>
        /// Takes the 12 characters after the first '#' in Bluetooth_UniqueID and parses them as six
        /// hex pairs. For example, "…#001A2B3C4D5E…" gives {0x00,0x1A,0x2B,0x3C,0x4D,0x5E}.
        /// </summary>
        private byte[] GetMac(string pnpid)
        {
            using var comport = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + pnpid);
            using var serial = comport.OpenSubKey("Device Parameters");
            byte[] mac = new byte[6];
            string key = serial.GetValue("Bluetooth_UniqueID").ToString();
            string str = key.Substring(key.IndexOf('#') + 1, 12);
            for (int j = 0; j < 6; j++)
            {
                mac[j] = System.Convert.ToByte(str.Substring(2 * j, 2), 16);
            }
            return mac;
        }

        /// <summary>
        /// Matches each numbered subkey's PnpInstance, formatted as 8 hex digits, against the last
        /// 8 characters of pnpid. On a match it copies AssocBdAddr in reverse byte order, so that
        /// stored byte 5 becomes mac[0]. A later match overwrites an earlier one, and no match
        /// leaves all zeros.
        /// </summary>
        private byte[] GetAssocMac(string pnpid)
        {
            byte[] mac = new byte[6];
            using var bthport = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\LocalServices\{00001101-0000-1000-8000-00805f9b34fb}");
            for (int j = 0; j < bthport.SubKeyCount; j++)
            {
                using var bthport2 = bthport.OpenSubKey(j.ToString());
                if (((int)bthport2.GetValue("PnpInstance")).ToString("X8").Equals(pnpid.Substring(pnpid.Length - 8), StringComparison.OrdinalIgnoreCase))
                {
                    byte[] temp = (byte[])bthport2.GetValue("AssocBdAddr");
                    for (int k = 0; k < 6; k++)
                    {
                        mac[k] = temp[5 - k];
                    }
                }
            }
            return mac;
        }

        /// <summary>
        /// The device subkey is named by the address as uppercase hex with no separators, so
        /// {0x00,0x1A,…} looks up "001A…". Its binary Name value is decoded as ASCII with trailing
        /// NULs trimmed.
        /// </summary>
        private string GetDeviceName(byte[] mac)
        {
            using var bthdevices = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BTHPORT\Parameters\Devices");
            string str = "";
            for (int j = 0; j < 6; j++)
            {
                str += mac[j].ToString("X2");
            }
            str = System.Text.Encoding.ASCII.GetString((byte[])bthdevices.OpenSubKey(str).GetValue("Name")).Trim('\0');
            return str;
        }
    }
}

using System;
using System.Globalization;
using System.Threading;

namespace Quabera
{
    /// <summary>
    /// System control functions of the reader (function codes 0x10..)
    /// </summary>
    public class SystemControl
    {
        private readonly Reader _reader;

        internal SystemControl(Reader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Reads name and version of the device; readers without 102D answer the older 1001 form.
        /// </summary>
        public DeviceInfo ReadDeviceInfo()
        {
            try
            {
                return new DeviceInfo(_reader.StxEtxRequest("102D"));
            }
            catch (StxEtxException ex) when (ex.Code == StxEtxError.FunctionNotSupported)
            {
                return new DeviceInfo(_reader.StxEtxRequest("1001"));
            }
        }

        public SerialNumber ReadSerial()
        {
            return new SerialNumber(_reader.StxEtxRequest("1019").Substring(4));
        }

        /// <summary>
        /// Checks that the reader answers on the current connection settings.
        /// </summary>
        public void InterfaceTest()
        {
            _reader.StxEtxRequest("1000");
        }

        public void SetBaudRate(int baudrate)
        {
            _reader.StxEtxRequest("1002" + baudrate.ToString("X6"));
        }

        public bool IsSupportedFunction(ushort function)
        {
            return _reader.StxEtxRequest("1003" + function.ToString("X4")).Substring(4) == "01";
        }

        public TagType GetSupportedTagTypes()
        {
            return (TagType)uint.Parse(_reader.StxEtxRequest("1004").Substring(4), NumberStyles.HexNumber);
        }

        public void EditSystemSetting(byte key, ushort value)
        {
            _reader.StxEtxRequest("102B" + key.ToString("X2") + value.ToString("X4"));
        }

        /// <summary>
        /// Stores the current settings so that they are kept after a reset.
        /// </summary>
        public void FreezeCurrentSettings()
        {
            _reader.StxEtxRequest("1005");
        }

        public void RecoverFactorySettings()
        {
            _reader.StxEtxRequest("1006");
        }

        /// <summary>
        /// Resets the reader, closes the connection and waits for the reader to restart.
        /// </summary>
        /// <param name="delay">Time in ms to wait after the reset</param>
        public void Reset(int delay)
        {
            _reader.StxEtxRequest("1007");
            _reader.Close();
            Thread.Sleep(delay);
        }

        /// <summary>
        /// Resets the reader and searches the device again on its kind of connection.
        /// </summary>
        /// <param name="delay">Time in ms to wait after the reset</param>
        /// <param name="retries">Further searches when the device was not found</param>
        /// <param name="timeout">Time in ms of each search</param>
        /// <returns>The device found again, null if not found</returns>
        public Device ResetAndRediscoverDevice(int delay, int retries, int timeout)
        {
            Device device = _reader.Device;
            Reset(delay);
            for (int i = 0; i <= retries; i++)
            {
                foreach (Device found in Reader.GetPorts(device.Type, timeout))
                {
                    if ((device.Mac != null && device.Mac.Equals(found.Mac)) || found.Target == device.Target)
                        return found;
                }
            }
            return null;
        }

        public NetworkInterfaceConfig GetNetworkInterfaceConfiguration()
        {
            return NetworkInterfaceConfig.CreateFromStxEtxRespData(_reader.StxEtxRequest("10A4").Substring(4));
        }
    }
}

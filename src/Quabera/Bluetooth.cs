/*
 * Queries the base station and its Bluetooth link through Reader.StxEtxRequest. IsBaseStation
 * probes only once and caches the outcome. The probe builds a DeviceInfo from the identification
 * reply and reads the serial number, and any exception on the way makes the answer false. The
 * name, info, serial and enhanced-info members all go through IsBaseStation first. They therefore
 * see the cached outcome and return null or an empty list when the probe failed.
 */
using System;
using System.Collections.Generic;

namespace Quabera
{
    public class Bluetooth
    {
        private readonly Reader _reader;

        private bool _IsBaseStation;
        private bool _isInit_IsBaseStation;
        private DeviceInfo _BaseStationInfo;
        private SerialNumber _BaseStationSerialNumber;


        internal Bluetooth(Reader reader)
        {
            _reader = reader;
        }



        public bool IsConnected()
        {
            string data = _reader.StxEtxRequest("103ef");
            // Drops the first four reply characters. The link counts as connected only when the
            // remainder is exactly "01".
            data = data.Substring(4);
            return data.Equals("01");
        }

        public bool IsBaseStation()
        {
            // The flag is set before the request is sent, so a failed probe is never retried:
            // every later call returns the cached false.
            if (_isInit_IsBaseStation) return _IsBaseStation;

            _isInit_IsBaseStation = true;
            try
            {
                string data = _reader.StxEtxRequest("BBBB102D");
                // A reply of six characters or fewer leaves _BaseStationInfo null even though the
                // result is true. In that case BaseStationName and BaseStationInfo return null.
                if (data.Length > 6)
                {
                    _BaseStationInfo = new DeviceInfo(data);
                }
                _BaseStationSerialNumber = GetBaseStationSerialNumber();
                _IsBaseStation = true;
            }
            catch
            {
                return false;
            }
            return true;
        }

        public void ConnectionRelease()
        {
            _reader.StxEtxRequest("103d");
        }

        public String  BaseStationName
        {
	        get
	        {
                return BaseStationInfo()?.Name;
	        }
        }


        private SerialNumber GetBaseStationSerialNumber()
        {
            string result = _reader.StxEtxRequest("BBBB1019");
            return new SerialNumber(result.Substring(4));
        }

        public SerialNumber BaseStationSerialNumber
        {
            get
            {
                // Triggers the probe. The serial number stays null when the probe threw before
                // reading it.
                IsBaseStation();
                return _BaseStationSerialNumber;
            }
        }

        public DeviceInfo BaseStationInfo()
        {
            if (IsBaseStation())
            {
                
                return _BaseStationInfo;
            }
            return null;
        }

        /// <summary>
        /// Builds label/value rows. Any exception stops the filling and keeps the rows already
        /// added. For example, a null _BaseStationInfo throws on the first row and returns an empty
        /// list.
        /// </summary>
        public List<string[]> BaseStationEnhancedInfo()
        {
            List<string[]> result = new List<string[]>();
            if (IsBaseStation())
            {
                try
                {
                    result.Add(new string[] { "Name", _BaseStationInfo.Name });
                    result.Add(new string[] { "Serial No", _BaseStationSerialNumber.ToString() });
                    result.Add(new string[] { "SW-Version", _BaseStationInfo.Version });
                    bool isConnected = IsConnected();
                    result.Add(new string[] { "Connection Status", isConnected ? "connected" : "not connected" });

                    if (isConnected)
                    {
                        DeviceInfo devInfo = _reader.SystemControl.ReadDeviceInfo();
                        result.Add(new string[] { "Connected Device", devInfo.Name });
                    }
                }

                catch { }
            }
            return result;
        }
        
    }
}

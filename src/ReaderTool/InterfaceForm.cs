/*
 * Reads a reader's interface capabilities and communication settings through hex StxEtx requests,
 * lets the user edit them in a modal dialog, and writes them back. On load, two hardware-feature
 * bitmasks are read: one for interfaces and one for USB modes. When firmware rejects the query,
 * support is inferred from the settings themselves. The values read are kept in _settings and
 * decide which group boxes are shown, hidden or disabled. On OK the controls are validated and
 * copied into a fresh Settings value on the UI thread; a BackgroundWorker writes it, calls
 * FreezeCurrentSettings and optionally resets and reconnects, and the static Show methods hand
 * back the possibly replaced Reader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
namespace Quabera
{

    /// <summary>
    /// The constructor is private, so only the two static Show methods build this form. Every
    /// request goes through the caller's Reader, which the save path may replace or set to null.
    /// </summary>
    public class InterfaceForm : Form
    {
        #region private class HardwareInterface

        /// <summary>
        /// Fixed set of five interface kinds, each a single bit matching the HW_INTERFACE_*
        /// constants. Instances are compared by reference, so only the static fields may be used.
        /// </summary>
        private class HardwareInterface
        {
            /// <summary>
            /// Single-bit flag. ToConnectionType and AssumeInterfaceSupport treat this number and
            /// ConnectionType values as interchangeable.
            /// </summary>
            private ushort _numValue;
            private string _name;

            public static readonly HardwareInterface RS232 = new HardwareInterface(1, "RS232");
            public static readonly HardwareInterface USB = new HardwareInterface(2, "USB");
            public static readonly HardwareInterface Ethernet = new HardwareInterface(4, "Ethernet");
            public static readonly HardwareInterface Bluetooth = new HardwareInterface(8, "Bluetooth");
            public static readonly HardwareInterface WLAN = new HardwareInterface(16, "WLAN");
            /// <summary>
            /// The array order fixes the order in which GetSupported yields interfaces, and
            /// WirelessOpMode.GetSupported builds its list in that order.
            /// </summary>
            static readonly HardwareInterface[] interfaces = { RS232, USB, Ethernet, Bluetooth, WLAN };

            private HardwareInterface(ushort numValue, string name)
            {
                _numValue = numValue;
                _name = name;
            }

            /// <summary>
            /// True when every bit of this interface is set in the mask. With mask 0x13, WLAN (16)
            /// gives 16 &amp; 0x13 == 16, true, while Ethernet (4) gives 0, false.
            /// </summary>
            internal bool IsPartOfSupportedInterfaces(uint _supportedInterfaces)
            {
                return (_numValue & _supportedInterfaces) == _numValue;
            }

            public override string ToString()
            {
                return _name;
            }

            public static IEnumerable<HardwareInterface> GetAllInterfaces()
            {
                return interfaces.AsEnumerable();
            }

            /// <summary>
            /// Filtered lazily, so the mask is tested again each time the result is enumerated.
            /// </summary>
            public static IEnumerable<HardwareInterface> GetSupported(uint supportedInterfaces)
            {
                return interfaces.Where(i => i.IsPartOfSupportedInterfaces(supportedInterfaces));
            }

            /// <summary>
            /// Needs an exact value match, so a combined mask such as 3 matches no instance and the
            /// result is null.
            /// </summary>
            internal static HardwareInterface FromNumValue(ushort value)
            {
                return interfaces.Where(i => i._numValue == value).FirstOrDefault();
            }

            /// <summary>
            /// Only the three wired connection types map; any other, Bluetooth included, throws
            /// ArgumentException.
            /// </summary>
            internal static HardwareInterface FromConnectionType(ConnectionType connType)
            {
                switch (connType)
                {
                    case ConnectionType.Serial:
                        return RS232;
                    case ConnectionType.Usb:
                        return USB;
                    case ConnectionType.TcpIp:
                        return Ethernet;
                    default:
                        throw new ArgumentException();
                }
            }

            /// <summary>
            /// Plain numeric cast, correct only when the ConnectionType member carries the same
            /// number as this bit.
            /// </summary>
            internal ConnectionType ToConnectionType()
            {
                return (ConnectionType)_numValue;
            }
        }
        #endregion //private class HardwareInterface

        #region private class UsbMode
        /// <summary>
        /// One entry per USB mode the device setting accepts. The settings value is 1 to 7
        /// (GLS_USB_MODE_*), and the hardware-feature bit is derived as 1 &lt;&lt; (value - 1),
        /// matching HW_USB_MODE_*. Whether a mode carries HID or TCP/IP is read from its display
        /// text.
        /// </summary>
        private class UsbMode
        {
            private byte _hardwareFeatureMode;
            private byte _interfaceSettingMode;
            private string _displayStr;

            /// <summary>
            /// Widened to ushort so it can go straight to WriteSetting under GLS_USB_MODE.
            /// </summary>
            public ushort InterfaceSettingsValue { get { return _interfaceSettingMode; } }
            /// <summary>
            /// Substring test on the display text: true for "USB CDC + HID", "USB HID" and "USB
            /// TCP/IP + HID".
            /// </summary>
            public bool IncludesHID { get { return _displayStr.Contains("HID"); } }
            /// <summary>
            /// True for the three TCP/IP modes (values 5, 6, 7), which are the ones that enable the
            /// RNDIS address and port controls.
            /// </summary>
            public bool IncludesTcpIp { get { return _displayStr.Contains("TCP/IP"); } }

            /// <summary>
            /// The entry at index i must carry settings value i + 1. FromInterfaceSettingsValue
            /// indexes by that rule and throws if an entry breaks it.
            /// </summary>
            private static readonly UsbMode[] usbModes =
            {
                new UsbMode(1, "USB CDC"),
                new UsbMode(2, "USB CDC + HID"),
                new UsbMode(3, "USB HID"),
                new UsbMode(4, "USB CDC + MSD"),
                new UsbMode(5, "USB TCP/IP"),
                new UsbMode(6, "USB TCP/IP + HID"),
                new UsbMode(7, "USB TCP/IP + MSD"),
            };

            private UsbMode(byte interfaceMode, string displayStr)
            {
                _hardwareFeatureMode = InterfaceValue2HwValue(interfaceMode);
                _interfaceSettingMode = interfaceMode;
                _displayStr = displayStr;
            }

            /// <summary>
            /// Same subset test as for interfaces. "USB TCP/IP" (value 5, bit 0x10) is offered for
            /// mask 0x13 because 0x10 &amp; 0x13 == 0x10.
            /// </summary>
            public bool IsPartOfHardwareFeatures(uint supportedHardwareFeatures)
            {
                return (_hardwareFeatureMode & supportedHardwareFeatures) == _hardwareFeatureMode;
            }

            public override string ToString()
            {
                return _displayStr;
            }

            public static IEnumerable<UsbMode> GetAllModes()
            {
                return usbModes.AsEnumerable();
            }

            #region helpers

            /// <summary>
            /// Values 1 to 8 become one bit, e.g. 5 gives 1 &lt;&lt; 4 = 0x10. Anything else gives
            /// 0, and a zero bit would pass IsPartOfHardwareFeatures for every mask.
            /// </summary>
            internal static byte InterfaceValue2HwValue(int settingsValue)
            {
                if (settingsValue > 0 && settingsValue <= 8)
                {
                    return (byte)(1 << (settingsValue - 1));
                }

                return 0;
            }

            /// <summary>
            /// Looks the mode up by array position instead of searching. Zero, negative values and
            /// values above 7 return null, which ReadSettings treats as no valid USB mode, e.g.
            /// when the setting reads back as 0.
            /// </summary>
            internal static UsbMode FromInterfaceSettingsValue(int settingsValue)
            {
                int arrIdx = settingsValue - 1;
                if (arrIdx >= 0 && arrIdx < usbModes.Count())
                {
                    var retVal = usbModes[arrIdx];
                    if (retVal._interfaceSettingMode != settingsValue)
                    {
                        throw new System.ApplicationException("Invalid USB modes array definition.");
                    }
                    return retVal;
                }
                return null;
            }
            #endregion
        }
        #endregion //private class UsbMode

        /// <summary>
        /// Keyboard layout choice for HID modes. Code is the value written under GLS_USB_HID_CC,
        /// and ToString gives the combo text, e.g. "Deutsch (de-DE)".
        /// </summary>
        private class HidCC
        {
            public ushort Code;
            public string Lang;
            public string Cc;
            public HidCC(ushort code, string lang, string cc)
            {
                Code = code;
                Lang = lang;
                Cc = cc;
            }
            public override string ToString()
            {
                return Lang + " (" + Cc + ")";
            }
        }

        #region private class WirelessOpMode

        /// <summary>
        /// The four wireless operation modes, with the numbers read and written under
        /// KEY_WIRELESS_OP_MODE. As with HardwareInterface, they are compared by reference against
        /// the static instances.
        /// </summary>
        private class WirelessOpMode
        {
            public static readonly WirelessOpMode Off = new WirelessOpMode(0, "Off");
            public static readonly WirelessOpMode Bluetooth = new WirelessOpMode(1, "Bluetooth");
            public static readonly WirelessOpMode WlanStation = new WirelessOpMode(2, "WiFi Station");
            public static readonly WirelessOpMode WlanAccessPoint = new WirelessOpMode(3, "WiFi Access Point");

            /// <summary>
            /// Static fields initialize in textual order, so the four instances above already exist
            /// when this dictionary reads their NumValue. Moving it above them would throw during
            /// type initialization.
            /// </summary>
            static readonly Dictionary<byte, WirelessOpMode> allModes = new Dictionary<byte, WirelessOpMode>()
        {
            { Off.NumValue, Off },
            { Bluetooth.NumValue, Bluetooth },
            { WlanStation.NumValue, WlanStation },
            { WlanAccessPoint.NumValue, WlanAccessPoint }
        };

            private string _displayStr;

            /// <summary>
            /// Off is always offered; Bluetooth and the two WLAN modes follow only for supported
            /// interfaces. Mask 0x18 yields Off, Bluetooth, WiFi Station, WiFi Access Point; mask
            /// 0x03 yields just Off.
            /// </summary>
            public static IEnumerable<WirelessOpMode> GetSupported(uint supportedHardwareFeatures)
            {
                yield return Off;
                foreach (var ifc in HardwareInterface.GetSupported(supportedHardwareFeatures))
                {
                    if (ifc == HardwareInterface.Bluetooth)
                    {
                        yield return Bluetooth;
                    }
                    else if (ifc == HardwareInterface.WLAN)
                    {
                        yield return WlanStation;
                        yield return WlanAccessPoint;
                    }
                }
            }

            /// <summary>
            /// Values outside 0 to 3 throw, so an unexpected device reply propagates up through the
            /// form's Load.
            /// </summary>
            internal static WirelessOpMode FromNumValue(byte numValue)
            {
                if (allModes.ContainsKey(numValue))
                {
                    return allModes[numValue];
                }

                throw new ArgumentException("Invalid wireless op mode");
            }

            /// <summary>
            /// Sent as two hex digits by WriteSettingWirelessOpMode.
            /// </summary>
            public byte NumValue { get; private set; }

            private WirelessOpMode(byte numValue, string name)
            {
                NumValue = numValue;
                _displayStr = name;
            }

            public override string ToString()
            {
                return _displayStr;
            }
        }
        #endregion //private class WirelessOpMode

        #region Constants

        //HW features
        private const byte HW_USBMODES = 0x05;
        /// <summary>
        /// Feature key whose reply is the supported-interface bitmask. Its bits are the
        /// HW_INTERFACE_* values below, the same numbers HardwareInterface uses.
        /// </summary>
        private const byte HW_INTERFACES = 0x06;
        private const byte HW_INTERFACE_RS232 = 0x01;
        private const byte HW_INTERFACE_USB = 0x02;
        private const byte HW_INTERFACE_ETHERNET = 0x04;
        private const byte HW_INTERFACE_BT = 0x08;
        private const byte HW_INTERFACE_WLAN = 0x10;

        /// <summary>
        /// The bit for USB mode n is 1 &lt;&lt; (n - 1), so each of these pairs with the
        /// GLS_USB_MODE_* value of the same name below.
        /// </summary>
        private const byte HW_USB_MODE_CDC = 0x01;
        private const byte HW_USB_MODE_CDC_HID = 0x02;
        private const byte HW_USB_MODE_HID = 0x04;
        private const byte HW_USB_MODE_CDC_MSD = 0x08;
        private const byte HW_USB_MODE_TCPIP = 0x10;
        private const byte HW_USB_MODE_TCPIP_HID = 0x20;
        private const byte HW_USB_MODE_TCPIP_MSD = 0x40;

        //settings fiels
        private const byte GLS_UARTH_BAUD = 0x01;
        /// <summary>
        /// Each IP value spans two 16-bit settings at key and key + 1, the first holding the first
        /// two octets. ReadSettingIp and WriteSettingIp take only the MSW key and add one.
        /// </summary>
        private const byte GLS_IPADDR_MSW = 0x0E;
        private const byte GLS_IPADDR_LSW = 0x0F;	//Local host IP address
        private const byte GLS_NETMASK_MSW = 0x10;
        private const byte GLS_NETMASK_LSW = 0x11;	//Network mask
        private const byte GLS_GATEWAY_MSW = 0x12;
        private const byte GLS_GATEWAY_LSW = 0x13;	//Gateway IP address
        private const byte GLS_TCP_PORT = 0x14;	//Local host port for incoming messages
        private const byte GLS_DEFAULT_HOST = 0x16;
        private const byte GLS_USB_MODE = 0x28;	//Current USB mode
        private const byte GLS_USB_HID_CC = 0x31;    //USB keyboard (HID) country code
        /// <summary>
        /// Only this octet is stored; the form shows it between fixed "192.168." and ".0" labels.
        /// </summary>
        private const byte GLS_RNDIS_NETADDR = 0x52;    //Network address used for RNDIS (third segment)

        /// <summary>
        /// These equal the UsbMode array values, so UsbMode.FromInterfaceSettingsValue can index by
        /// them.
        /// </summary>
        private const int GLS_USB_MODE_CDC = 1;
        private const int GLS_USB_MODE_CDC_HID = 2;
        private const int GLS_USB_MODE_HID = 3;
        private const int GLS_USB_MODE_CDC_MSD = 4;
        private const int GLS_USB_MODE_RNDIS = 5;
        private const int GLS_USB_MODE_RNDIS_HID = 6;
        private const int GLS_USB_MODE_RNDIS_MSD = 7;

        //wifi settings fields
        private const byte KEY_WLAN_SSID = 0x01;
        /// <summary>
        /// Keys for the separate WiFi setting requests (10A0 to read, 10a1 to write), not for the
        /// general settings keys above.
        /// </summary>
        private const byte KEY_WLAN_PASSWORD = 0x02;
        private const byte KEY_WIRELESS_OP_MODE = 0x03;

        /// <summary>
        /// Fallback mask when firmware cannot report USB modes; only "USB CDC" (bit 0x01) is then
        /// offered.
        /// </summary>
        private const uint MINIMUM_USB_MODE_SUPPORT = HW_USB_MODE_CDC;

        #endregion

        /// <summary>
        /// Bitmask of HardwareInterface bits. It is read from the device, or built up bit by bit
        /// through AssumeInterfaceSupport when the device cannot report it.
        /// </summary>
        private uint _supportedInterfaces;
        /// <summary>
        /// Zero means the device reported interface support. When it could not, this is set to all
        /// ones, and AssumeInterfaceSupport then clears only the bits of the types it infers.
        /// </summary>
        private uint _unknownInterfaceSupport;
        /// <summary>
        /// Bitmask of HW_USB_MODE_* bits; it filters the USB mode combo and decides
        /// IsRndisSupported.
        /// </summary>
        private uint _supportedHwUsbModes;
        /// <summary>
        /// Replaced by a new Reader on reconnect and set to null after a reset. The static Show
        /// methods hand this field back to the caller.
        /// </summary>
        private Reader _reader;
        /// <summary>
        /// Set only when a reset with rediscovery found the device again. Null makes
        /// ReconnectToReader fall back to the connect dialog.
        /// </summary>
        private Device _restartedDevice;
        private Device _selectedDevice;

        /// <summary>
        /// Used in two roles. _settings holds what was read from the device, while CommitChanges
        /// fills a fresh copy in which a zero or null field means "do not write": baud 0, usbMode
        /// null, port 0, wirelessOpMode null, wlanSsid null or a null address.
        /// </summary>
        private struct Settings
        {
            public int baud;
            public UsbMode usbMode;
            public ushort hidcc;
            public bool haveStaticIpAddress;
            public IPAddress ipaddress;
            public IPAddress netmask;
            public IPAddress gateway;
            public ushort port;
            /// <summary>
            /// Signed so that -1 can mark a value the firmware could not report. When RNDIS is
            /// unsupported the setting is never read and this stays 0.
            /// </summary>
            public short rndisNetAddrSection3;
            public WirelessOpMode wirelessOpMode;
            public string wlanSsid;
            public string wlanPassword;
        }
        private Settings _settings;
        private NetworkInterfaceConfig _netConfig;
        private BackgroundWorker _worker;
        private MessageBoxAsync _msgBox;
        private GlobalSettings _globalSettings;
        /// <summary>
        /// The SSID and password currently chosen in the dialog. The password only comes from
        /// WlanForm, never from the device, so it stays null until a network is picked.
        /// </summary>
        private string _currWlanSsid;
        private string _currWlanPassword;

        /// <summary>
        /// Captured at construction so that a Reader rebuilt after rediscovery gets the same read
        /// timeout back.
        /// </summary>
        private int _readerUsualReadTimeout;
        /// <summary>
        /// Reconnecting happens only after a reset; the constructor forces _wantReconnect to false
        /// when no reset is wanted.
        /// </summary>
        private bool _wantReset;
        private bool _wantDeviceRediscovery;
        private bool _wantReconnect;

        bool AreSupportedInterfacesKnown { get { return _unknownInterfaceSupport == 0; } }
        /// <summary>
        /// True when the device supports any of the three TCP/IP USB modes (bits 0x10, 0x20, 0x40).
        /// </summary>
        bool IsRndisSupported { get { return (_supportedHwUsbModes & HW_USB_MODE_TCPIP) == HW_USB_MODE_TCPIP || (_supportedHwUsbModes & HW_USB_MODE_TCPIP_HID) == HW_USB_MODE_TCPIP_HID || (_supportedHwUsbModes & HW_USB_MODE_TCPIP_MSD) == HW_USB_MODE_TCPIP_MSD; } }
        /// <summary>
        /// True for 0 to 255. The -1 from a rejected read makes it false, and a value that was
        /// never read (0) counts as retrieved.
        /// </summary>
        bool HaveRndisNetAddrRetrieved { get { return _settings.rndisNetAddrSection3 >= 0 && _settings.rndisNetAddrSection3 < 256; } }

        /// <summary>
        /// Over Bluetooth the SSID select button is disabled, and WlanStationPanel_MouseMove
        /// explains why with a tooltip. The three HID layouts are fixed, with code 0 as the
        /// default.
        /// </summary>
        private InterfaceForm(GlobalSettings globalSettings, Reader reader, Device selectedDevice, bool wantReset, bool wantDeviceRediscovery, bool wantReconnect)
        {
            InitializeComponent();
            _globalSettings = globalSettings;
            _reader = reader;
            _readerUsualReadTimeout = _reader.ReadTimeout;
            _wantReset = wantReset;
            _selectedDevice = selectedDevice;
            if (_wantReset)
            {
                _wantReconnect = wantReconnect;
            }
            else
            {
                _wantReconnect = false;
            }
            _wantDeviceRediscovery = wantDeviceRediscovery;

            HidCcComboBox.Items.Add(new HidCC(0x0000, "English (default)", "en-US"));
            HidCcComboBox.Items.Add(new HidCC(0x0021, "Français", "fr-FR"));
            HidCcComboBox.Items.Add(new HidCC(0x0031, "Deutsch", "de-DE"));

            if (_reader.Device.Type == ConnectionType.Bluetooth)
            {
                SelectSsidButton.Enabled = false;
            }
        }

        /// <summary>
        /// Order matters. The masks and _settings must be read before the combo lists are filled,
        /// and the USB combo must hold its modes before FillUiWithReadSettings selects one. The
        /// visibility rules read _settings.wirelessOpMode, and the window is sized last, after
        /// boxes have been hidden.
        /// </summary>
        private void InterfaceForm_Load(object sender, EventArgs e)
        {
            ReadSupportedInterfacesAndSettings();
            FillComboBoxWithSupportedUsbModes();
            FillUiWithReadSettings();
            HideSettingsForInterfacesNotSupported();
            DisableSettingsForInterfacesWhereSupportIsUnknown();
            EnableControlsAccordingSelectedUsbMode();
            AdjustWindowSize();
        }

        /// <summary>
        /// A disabled button gets no mouse events, so the parent panel tracks the pointer over the
        /// button's bounds (in panel coordinates) and shows the tooltip itself. The position is
        /// mapped into button coordinates and shifted down by half the cursor height.
        /// </summary>
        private void WlanStationPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (!SelectSsidButton.Enabled)
            {
                if (SelectSsidButton.Bounds.Contains(e.Location))
                {
                    var panel = sender as Panel;
                    var btnLoc = SelectSsidButton.PointToClient(panel.PointToScreen(e.Location));
                    btnLoc.Y += Cursor.Current.Size.Height / 2;
                    SelectSsidButtonToolTip.Show("WiFi access point scanning is not possible, because the application is currently connected to the reader via Bluetooth.\r\nFor WiFi access point selection please connect the reader using USB port instead.", SelectSsidButton, btnLoc);
                }
                else
                {
                    SelectSsidButtonToolTip.Hide(SelectSsidButton);
                }
            }
        }

        /// <summary>
        /// The height follows the auto-sized flow panel, so hidden group boxes shrink the dialog;
        /// 40 pixels are added below it.
        /// </summary>
        private void AdjustWindowSize()
        {
            this.Height = flowLayoutPanel.Location.Y + flowLayoutPanel.Height + 40;
        }

        /// <summary>
        /// A rejected interface query (InvalidParameterValue) marks all support as unknown and
        /// assumes support for the connection in use; a successful USB-mode query then implies USB
        /// exists. If the USB-mode query is rejected, only the minimum mode is offered and a notice
        /// appears on the combo. Other StxEtx errors propagate out of this method.
        /// </summary>
        private void ReadSupportedInterfacesAndSettings()
        {
            _reader.SmartRead.Suspend();
            try
            {
                _supportedInterfaces = ReadHardwareFeature(HW_INTERFACES);
            }
            catch (StxEtxException ex) when (ex.Code == StxEtxError.InvalidParameterValue)
            {
                _unknownInterfaceSupport = uint.MaxValue;
                AssumeInterfaceSupport(_reader.Device.Type);
            }

            try
            {
                _supportedHwUsbModes = ReadHardwareFeature(HW_USBMODES);
                if (!AreSupportedInterfacesKnown)
                {
                    AssumeInterfaceSupport(ConnectionType.Usb);
                }
            }
            catch (StxEtxException ex) when (ex.Code == StxEtxError.InvalidParameterValue)
            {
                errorProvider.SetError(UsbInterfaceModeComboBox, "Current device firmware does not provide retrieving supported USB modes from device; a firmware update is required!\r\nOnly default modes are available for selection meanwhile.");
                _supportedHwUsbModes = MINIMUM_USB_MODE_SUPPORT;
            }

            ReadSettings();
            ReadCurrNetworkInterfaceConfig();
        }

        /// <summary>
        /// The net effect is _unknownInterfaceSupport &amp;= ~type, because OR-ing ~unknown into
        /// the flags only adds bits that are already clear. Starting from all ones with type bit t,
        /// every bit except t stays set. The same bits are then added to _supportedInterfaces.
        /// </summary>
        void AssumeInterfaceSupport(ConnectionType type)
        {
            uint unknownFlagsForThisType = (uint)type;
            unknownFlagsForThisType |= ~_unknownInterfaceSupport;
            _unknownInterfaceSupport &= ~unknownFlagsForThisType;
            _supportedInterfaces |= (uint)type;
        }

        /// <summary>
        /// Sends "1029" plus the key as two hex digits. Only an 8-character reply is parsed, using
        /// its last four hex characters, so a reply ending in "0013" gives 0x13 (RS232, USB and
        /// WLAN). A reply of any other length yields 0, meaning no features.
        /// </summary>
        private ushort ReadHardwareFeature(byte key)
        {
            string strHexRet;
            ushort retVal = 0;

            strHexRet = _reader.StxEtxRequest("1029" + key.ToString("X2"));
            if (strHexRet.Length == 8)
            {
                retVal = ushort.Parse(strHexRet.Substring(4), System.Globalization.NumberStyles.HexNumber);
            }
            return retVal;
        }

        /// <summary>
        /// A 16-bit setting cannot hold rates above 65535, so two markers are used instead: 0xFFFE
        /// means 230400 and 0xFFFF means 115200. Any other value is the rate itself, e.g. 9600 is
        /// 0x2580.
        /// </summary>
        private int ReadSettingBaudRate()
        {
            int baudRate = ReadSetting(GLS_UARTH_BAUD);
            if (baudRate == 0xFFFE)
            {
                baudRate = 230400;
            }
            else if (baudRate == 0xFFFF)
            {
                baudRate = 115200;
            }
            return baudRate;
        }

        /// <summary>
        /// Same reply rule as ReadHardwareFeature but with request "102a"; a reply of any other
        /// length reads as 0.
        /// </summary>
        private ushort ReadSetting(int key)
        {
            string strHexRet;
            ushort retVal = 0;
            strHexRet = _reader.StxEtxRequest("102a" + key.ToString("X2"));
            if (strHexRet.Length == 8)
            {
                retVal = ushort.Parse(strHexRet.Substring(4), System.Globalization.NumberStyles.HexNumber);
            }
            return retVal;
        }

        /// <summary>
        /// Reinterprets the 16-bit value as a short. Firmware that rejects the key gives -1, which
        /// HaveRndisNetAddrRetrieved treats as not retrieved.
        /// </summary>
        private short ReadSettingRndisNetAddr()
        {
            try
            {
                return (short)ReadSetting(GLS_RNDIS_NETADDR);
            }
            catch (StxEtxException ex) when (ex.Code == StxEtxError.InvalidParameterValue)
            {
                return -1;
            }
        }

        private IPAddress ReadSettingIpAsIPAddress(int key)
        {
            long retVal = ReadSettingIp(key);
            try
            {
                return new IPAddress(retVal);
            }
            catch (Exception)
            {
                return new IPAddress(0);
            }
        }

        /// <summary>
        /// The result is the MSW/LSW pair with its four bytes reversed, because IPAddress(long)
        /// takes the lowest byte as the first octet. MSW 0xC0A8 and LSW 0x0101 give 0xC0A80101,
        /// reversed to 0x0101A8C0, which IPAddress shows as 192.168.1.1.
        /// </summary>
        private long ReadSettingIp(int key)
        {
            long retVal = 0;
            long lval;
            ReadSetting(key);
            ReadSetting(key + 1);
            // The shift promotes the ushort to int, so an MSW of 0x8000 or more gives a negative
            // value that is sign-extended into lval. The loop masks each byte with 0xFF, so those
            // extra high bits never reach the result.
            lval = (ReadSetting(key) << 16) | ReadSetting(key + 1);
            for (int i = 0; i < 4; ++i)
            {
                retVal = (retVal << 8) | ((lval >> (8 * i)) & 0xFF);
            }
            return retVal;
        }

        private bool ReadCurrNetworkInterfaceConfig()
        {
            try
            {
                _netConfig = _reader.SystemControl.GetNetworkInterfaceConfiguration();
            }
            catch (StxEtxException ex) when (ex.Code == StxEtxError.FunctionNotSupported)
            {
                errorProvider.SetError(DhcpRadioButton, "A firmware update is required in order to retrieve DHCP network configuration.");
                _netConfig = null;
            }
            return _netConfig != null;
        }

        /// <summary>
        /// A reply that is not exactly two hex characters reads as 0 (Off); a two-character value
        /// outside 0 to 3 throws in FromNumValue.
        /// </summary>
        private WirelessOpMode ReadSettingWirelessOpMode()
        {
            string strHexRet;
            byte retVal = 0;
            strHexRet = ReadWifiSetting(KEY_WIRELESS_OP_MODE);
            if (strHexRet.Length == 2)
            {
                retVal = byte.Parse(strHexRet, System.Globalization.NumberStyles.HexNumber);
            }
            return WirelessOpMode.FromNumValue(retVal);
        }

        /// <summary>
        /// Sends "10A0" plus the key and returns the reply after its first four characters as
        /// unparsed text, which is how the SSID comes back. A reply shorter than four characters
        /// throws.
        /// </summary>
        private string ReadWifiSetting(byte key)
        {
            string strHexRet;
            strHexRet = _reader.StxEtxRequest("10A0" + key.ToString("X2"));
            return strHexRet.Substring(4);
        }

        /// <summary>
        /// Also infers interface support when the device could not report it: a valid USB mode
        /// implies USB, and a nonzero static IP implies TCP/IP. Wireless settings are read only
        /// when Bluetooth or WLAN is in the mask. The SSID is stored both as the baseline in
        /// _settings and as the current choice.
        /// </summary>
        private void ReadSettings()
        {
            _settings = new Settings();
            _settings.baud = ReadSettingBaudRate();
            var usbModeNumValue = ReadSetting(GLS_USB_MODE);
            _settings.usbMode = UsbMode.FromInterfaceSettingsValue(usbModeNumValue);

            if (_settings.usbMode != null && !AreSupportedInterfacesKnown)
            {
                AssumeInterfaceSupport(ConnectionType.Usb);
            }
            _settings.hidcc = ReadSetting(GLS_USB_HID_CC);
            _settings.ipaddress = ReadSettingIpAsIPAddress(GLS_IPADDR_MSW);
            _settings.netmask = ReadSettingIpAsIPAddress(GLS_NETMASK_MSW);
            _settings.gateway = ReadSettingIpAsIPAddress(GLS_GATEWAY_MSW);
            _settings.port = ReadSetting(GLS_TCP_PORT);
            if (IsRndisSupported)
            {
                _settings.rndisNetAddrSection3 = ReadSettingRndisNetAddr();
            }
            if (_settings.ipaddress != null && !_settings.ipaddress.ToString().Equals("0.0.0.0"))
            {
                _settings.haveStaticIpAddress = true;
                if (!AreSupportedInterfacesKnown)
                {
                    AssumeInterfaceSupport(ConnectionType.TcpIp);
                }
            }

            if (IsSupportedInterface(HardwareInterface.Bluetooth) || IsSupportedInterface(HardwareInterface.WLAN))
            {
                _settings.wirelessOpMode = ReadSettingWirelessOpMode();
                
                if (IsSupportedInterface(HardwareInterface.WLAN))
                {
                    _currWlanSsid = _settings.wlanSsid = ReadWifiSetting(KEY_WLAN_SSID);
                }
            }
        }

        /// <summary>
        /// Modes are added in array order, filtered by the hardware mask. When a single mode is
        /// left, as under the minimum fallback, it is selected at once.
        /// </summary>
        private void FillComboBoxWithSupportedUsbModes()
        {
            foreach (var usbMode in UsbMode.GetAllModes())
            {
                if (usbMode.IsPartOfHardwareFeatures(_supportedHwUsbModes))
                {
                    UsbInterfaceModeComboBox.Items.Add(usbMode);
                }
            }

            if (UsbInterfaceModeComboBox.Items.Count == 1)
            {
                UsbInterfaceModeComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// With unknown support, every box stays visible except RNDIS, whose support comes from the
        /// USB-mode mask; DisableSettingsForInterfacesWhereSupportIsUnknown then marks the doubtful
        /// ones. The network box stays whenever Ethernet, RNDIS or WiFi station mode needs it.
        /// </summary>
        private void HideSettingsForInterfacesNotSupported()
        {
            if (!AreSupportedInterfacesKnown)
            {
                RndisGroupBox.Visible = IsRndisSupported;
                AdjustNetworkGroupBoxHeight();
                return;
            }
            if (!IsSupportedInterface(HardwareInterface.RS232))
            {
                Rs232GroupBox.Visible = false;
            }
            if (!IsSupportedInterface(HardwareInterface.USB))
            {
                UsbGroupBox.Visible = false;
            }
            if (!IsSupportedInterface(HardwareInterface.Ethernet) && !IsRndisSupported && _settings.wirelessOpMode != WirelessOpMode.WlanStation)
            {
                NetworkGroupBox.Visible = false;
            }
            else
            {
                EthernetGroupBox.Visible = IsSupportedInterface(HardwareInterface.Ethernet) || _settings.wirelessOpMode == WirelessOpMode.WlanStation;
                RndisGroupBox.Visible = IsRndisSupported;
                AdjustNetworkGroupBoxHeight();
            }
            if (!IsSupportedInterface(HardwareInterface.Bluetooth) && !IsSupportedInterface(HardwareInterface.WLAN))
            {
                WirelessGroupBox.Visible = false;
            }
        }

        /// <summary>
        /// The group box height is tied to its inner auto-sized panel plus 25 pixels, and is
        /// recomputed whenever inner boxes change visibility.
        /// </summary>
        private void AdjustNetworkGroupBoxHeight()
        {
            NetworkGroupBox.Height = NetworkFlowLayoutPanel.Height + 25;
        }

        /// <summary>
        /// RNDIS is disabled whenever its address read was rejected, even if interface support is
        /// known. For unknown interfaces, the USB and Ethernet controls are disabled with a notice,
        /// while RS232 only gets a notice and stays editable.
        /// </summary>
        private void DisableSettingsForInterfacesWhereSupportIsUnknown()
        {
            if (!HaveRndisNetAddrRetrieved)
            {
                RndisGroupBox.Enabled = false;
                errorProvider.SetError(RndisNetAddrPanel, "A firmware update is required in order to retrieve RNDIS network address.");
            }
            if (AreSupportedInterfacesKnown)
            {
                return;
            }
            if (IsInterfaceSupportUnknown(ConnectionType.Serial))
            {
                errorProvider.SetError(Rs232GroupBox, "A firmware update is required in order to detect whether device supports connection via RS232. ");
            }
            if (IsInterfaceSupportUnknown(ConnectionType.Usb))
            {
                UsbGroupBox.Enabled = false;
                errorProvider.SetError(UsbGroupBox, "A firmware update is required in order to detect whether device supports connection via USB. ");
            }
            if (IsInterfaceSupportUnknown(ConnectionType.TcpIp))
            {
                EthernetGroupBox.Enabled = false;
                errorProvider.SetError(NetworkGroupBox, "A firmware update is required in order to detect whether device supports connection via TCP/IP. ");
            }
        }

        /// <summary>
        /// CheckedChanged also fires when the button becomes unchecked, so this call also disables
        /// the address boxes when switching to DHCP. Live addresses are copied only when the device
        /// currently runs a static configuration.
        /// </summary>
        private void StaticRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            ToggleEthernetControls(true);

            if(_netConfig != null && !_netConfig.IsDhcp)
            {
                IPTextBox.Text = _netConfig.IpAddress.ToString();
                NetmaskTextBox.Text = _netConfig.NetworkMask.ToString();
                GatewayTextBox.Text = _netConfig.DefaultGateway.ToString();
            }
        }

        /// <summary>
        /// The baud rate is selected by its string, matching the combo's string items. With both
        /// Ethernet and wireless support the network group is filled twice and its caption ends as
        /// "WiFi". Setting the USB combo's SelectedItem raises SelectedIndexChanged, which re-runs
        /// EnableControlsAccordingSelectedUsbMode.
        /// </summary>
        private void FillUiWithReadSettings()
        {
            if (IsSupportedInterface(HardwareInterface.RS232))
            {
                BaudRateComboBox.SelectedItem = _settings.baud.ToString();
            }
            if (_settings.usbMode != null)
            {
                UsbInterfaceModeComboBox.SelectedItem = _settings.usbMode;
                if(IsRndisSupported && HaveRndisNetAddrRetrieved)
                {
                    RndisNetAddrSection3TextBox.Text = _settings.rndisNetAddrSection3.ToString();
                }
            }
            if (IsSupportedInterface(HardwareInterface.Ethernet))
            {
                FillUiWithNetworkSettings("Ethernet");
            }
            if (IsSupportedInterface(HardwareInterface.Bluetooth) || IsSupportedInterface(HardwareInterface.WLAN))
            {
                foreach (var opMode in WirelessOpMode.GetSupported(_supportedInterfaces))
                {
                    WirelessOpModeComboBox.Items.Add(opMode);
                }
                WirelessOpModeComboBox.SelectedItem = _settings.wirelessOpMode;
                FillUiWithNetworkSettings("WiFi");
                if (_settings.wirelessOpMode == WirelessOpMode.WlanStation)
                {
                    WlanSsidTextBox.Text = _settings.wlanSsid;
                    WlanStationPanel.Visible = true;
                }
                else
                {
                    WlanStationPanel.Visible = false;
                }
            }
        }

        /// <summary>
        /// Picks Static with the stored addresses when a nonzero address was read, otherwise DHCP.
        /// The port is shown either way, and ToggleEthernetControls then decides which address
        /// boxes are editable.
        /// </summary>
        private void FillUiWithNetworkSettings(string groupBoxText)
        {
            EthernetGroupBox.Text = groupBoxText;

            if (_settings.haveStaticIpAddress)
            {
                StaticRadioButton.Select();
                IPTextBox.Text = _settings.ipaddress.ToString();
                NetmaskTextBox.Text = _settings.netmask.ToString();
                GatewayTextBox.Text = _settings.gateway.ToString();
            }
            else
            {
                DhcpRadioButton.Select();
            }
            PortTextBox.Text = _settings.port.ToString();

            ToggleEthernetControls(true);
        }

        /// <summary>
        /// Fills from the configuration WlanForm reported; when any of the three addresses is
        /// missing, all three boxes show 0.0.0.0.
        /// </summary>
        private void FillUiWithNetworkSettings(NetworkInterfaceConfig netConfig)
        {
            if (netConfig.IsDhcp)
            {
                DhcpRadioButton.Select();
            }
            else
            {
                StaticRadioButton.Select();
            }
            if (netConfig != null && netConfig.IpAddress != null && netConfig.NetworkMask != null && netConfig.DefaultGateway != null)
            {
                IPTextBox.Text = netConfig.IpAddress.ToString();
                NetmaskTextBox.Text = netConfig.NetworkMask.ToString();
                GatewayTextBox.Text = netConfig.DefaultGateway.ToString();
            }
            else
            {
                IPTextBox.Text = "0.0.0.0";
                NetmaskTextBox.Text = "0.0.0.0";
                GatewayTextBox.Text = "0.0.0.0";
            }
        }

        /// <summary>
        /// Checks against the current mask, which may include bits that were only assumed through
        /// AssumeInterfaceSupport.
        /// </summary>
        private bool IsSupportedInterface(HardwareInterface hwInterface)
        {
            return hwInterface.IsPartOfSupportedInterfaces(_supportedInterfaces);
        }

        /// <summary>
        /// True only if all bits of the type are still marked unknown.
        /// </summary>
        private bool IsInterfaceSupportUnknown(ConnectionType connType)
        {
            return ((_unknownInterfaceSupport & (uint)connType) == (uint)connType);
        }

        private void UsbInterfaceModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableControlsAccordingSelectedUsbMode();
        }

        /// <summary>
        /// Runs on load and on every USB mode change. A HID mode reselects the stored layout code
        /// and leaves the combo unchanged if no item has that code; other modes clear the
        /// selection. The port is editable for TCP/IP modes or Ethernet devices, and with no mode
        /// selected nothing changes.
        /// </summary>
        private void EnableControlsAccordingSelectedUsbMode()
        {
            var usbMode = UsbInterfaceModeComboBox.SelectedItem as UsbMode;
            bool enableRndis = false;
            bool enablePort = false;

            if (usbMode != null)
            {
                HidCcComboBox.Enabled = usbMode.IncludesHID;
                if (HidCcComboBox.Enabled)
                {
                    foreach (HidCC hidcc in HidCcComboBox.Items)
                    {
                        if (hidcc.Code == _settings.hidcc)
                        {
                            HidCcComboBox.SelectedItem = hidcc;
                            break;
                        }
                    }
                }
                else
                {
                    HidCcComboBox.SelectedIndex = -1;
                }

                enableRndis = usbMode.IncludesTcpIp;
                enablePort = enableRndis || IsSupportedInterface(HardwareInterface.Ethernet); 

                RndisGroupBox.Enabled = enableRndis && HaveRndisNetAddrRetrieved;
                PortPanel.Enabled = enablePort;
            }
        }

        /// <summary>
        /// Address boxes are editable only in static mode, whatever the value of enable, while the
        /// port panel follows enable alone.
        /// </summary>
        private void ToggleEthernetControls(bool enable)
        {
            EthernetGroupBox.Enabled = enable;
            IPTextBox.Enabled = enable && StaticRadioButton.Checked;
            NetmaskTextBox.Enabled = enable && StaticRadioButton.Checked;
            GatewayTextBox.Enabled = enable && StaticRadioButton.Checked;
            PortPanel.Enabled = enable;
        }

        /// <summary>
        /// Only the newly checked button acts. Live addresses are shown when the device currently
        /// uses DHCP, otherwise zeros, and TextChanged then recolors the boxes.
        /// </summary>
        private void DhcpRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (DhcpRadioButton.Checked)
            {
                if(_netConfig != null && _netConfig.IsDhcp)
                {
                    IPTextBox.Text = _netConfig.IpAddress.ToString();
                    NetmaskTextBox.Text = _netConfig.NetworkMask.ToString();
                    GatewayTextBox.Text = _netConfig.DefaultGateway.ToString();
                }
                else
                {
                    IPTextBox.Text = "0.0.0.0";
                    NetmaskTextBox.Text = "0.0.0.0";
                    GatewayTextBox.Text = "0.0.0.0";
                }
            }
        }

        private void PortTextBox_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only digits and control characters pass, and at five characters every key except
        /// backspace is blocked. The numeric range 0 to 65535 is checked later in CheckPortTextBox,
        /// so 99999 passes here.
        /// </summary>
        private void PortTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if ((!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)) ||
                tb.Text.Length >= 5 && !IsBackspace(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds the text as it would look after the key, replacing any selection, and blocks the
        /// key unless IsIncompleteIpPattern accepts that text. "192.168.1" plus "." is accepted,
        /// while "25" plus "9" gives "259" and is blocked. An empty box accepts any digit or dot.
        /// </summary>
        private void IPTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (char.IsControl(e.KeyChar) || IsBackspace(e.KeyChar))
            {
                e.Handled = false;
            }
            else if (!IsDigitOrDot(e.KeyChar))
            {
                e.Handled = true;
            }
            else
            {
                if (!string.IsNullOrEmpty(tb.Text))
                {
                    string fullNewText;
                    if (tb.SelectionLength == 0)
                    {
                        fullNewText = tb.Text.Insert(tb.SelectionStart, e.KeyChar.ToString());
                    }
                    else
                    {
                        fullNewText = tb.Text.Substring(0, tb.SelectionStart);
                        fullNewText += e.KeyChar.ToString();
                        fullNewText += tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);
                    }
                    if (!IsIncompleteIpPattern(fullNewText))
                    {
                        e.Handled = true;
                    }
                }
            }
        }
        /// <summary>
        /// Each pattern matches a dotted-quad prefix with one more complete octet: one to three
        /// octets may end with a dot, four may not. An octet is 0-199 (with optional leading
        /// digits), 200-249 or 250-255, so 255 passes and 256 does not, and leading zeros such as
        /// 055 are allowed.
        /// </summary>
        private static bool IsIncompleteIpPattern(string text)
        {
            const string validIpPattern000to255 = @"(^[0-1]?[0-9]?[0-9]\.?$)|(^[0-2][0-4][0-9]\.?$)|(^[0-2][0-5][0-5]\.?$)";
            const string bestMatchIpPattern001to254 = "((^[0-1]?[0-9]?[0-9]\\.)|(^[0-2][0-4][0-9]\\.)|(^[0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.?$)|([0-2][0-4][0-9]\\.?$)|([0-2][0-5][0-5]\\.?$))";
            const string bestMatchIpPattern0000to1999 = "((^[0-1]?[0-9]?[0-9]\\.)|(^[0-2][0-4][0-9]\\.)|(^[0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.)|([0-2][0-4][0-9]\\.)|([0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.?$)|([0-2][0-4][0-9]\\.?$)|([0-2][0-5][0-5]\\.?$))";
            const string bestMatchIpPattern00000to25599 = "((^[0-1]?[0-9]?[0-9]\\.)|(^[0-2][0-4][0-9]\\.)|(^[0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.)|([0-2][0-4][0-9]\\.)|([0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.)|([0-2][0-4][0-9]\\.)|([0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]$)|([0-2][0-4][0-9]$)|([0-2][0-5][0-5]$))";
            var validIpPatterns = new string[] { validIpPattern000to255, bestMatchIpPattern001to254, bestMatchIpPattern0000to1999, bestMatchIpPattern00000to25599 };

            foreach (string ipPattern in validIpPatterns)
            {
                Match m = Regex.Match(text, ipPattern);
                if (m.Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shared by the IP, netmask and gateway boxes; it colors the box green or red on every
        /// change.
        /// </summary>
        private void IPTextBox_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (IsValidIp(tb.Text))
            {
                tb.BackColor = System.Drawing.Color.LightGreen;
            }
            else
            {
                tb.BackColor = System.Drawing.Color.LightCoral;
            }
        }

        private void IPAddrSectionTextBox_TextChanged(object sender, EventArgs e)
        {
            var tb = sender as TextBox;
            if(IsValidIpAddrSection(tb.Text))
            {
                tb.BackColor = System.Drawing.Color.LightGreen;
            }
            else
            {
                tb.BackColor = System.Drawing.Color.LightCoral;
            }
        }

        /// <summary>
        /// Also wired to the gateway box, which therefore reports the IP address message. Neither
        /// validator sets e.Cancel, so focus may leave an invalid box.
        /// </summary>
        private void IPTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ValidateOnIpValue(sender as TextBox, "Invalid IP address value");
        }

        private void NetmaskTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ValidateOnIpValue(sender as TextBox, "Invalid netmask value");
        }

        private void ValidateOnIpValue(TextBox textBox, string errorMsg)
        {
            if (textBox == null)
            {
                return;
            }
            if (!IsValidIp(textBox.Text))
            {
                errorProvider.SetError(textBox, errorMsg);
                textBox.BackColor = System.Drawing.Color.LightCoral;
            }
            else
            {
                errorProvider.SetError(textBox, "");
                textBox.BackColor = System.Drawing.Color.LightGreen;
            }
        }

        /// <summary>
        /// Valid only with exactly four dot-separated parts, each a nonempty integer from 0 to 255;
        /// the loop stops at the first bad part. int.TryParse with its default style also accepts a
        /// leading sign or surrounding white space.
        /// </summary>
        private static bool IsValidIp(string src)
        {
            int validDigitsCnt = 0;
            char[] splitChar = { '.' };
            string[] splitSrc = src.Split(splitChar);

            if(splitSrc.Count() == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    int val;
                    if (splitSrc[i].Length > 0 && int.TryParse(splitSrc[i], out val) && val >= 0 && val <= 255)
                    {
                        validDigitsCnt++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return (validDigitsCnt == 4) ? true : false;
        }

        /// <summary>
        /// The error is shown on the surrounding panel rather than on the text box.
        /// </summary>
        private void IPAddrSectionTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var txtBox = sender as TextBox;
            if(IsValidIpAddrSection(txtBox.Text))
            {
                errorProvider.SetError(RndisNetAddrPanel, "");
                txtBox.BackColor = System.Drawing.Color.LightGreen;
            }
            else
            {
                errorProvider.SetError(RndisNetAddrPanel, "Invalid IP address section value.");
                txtBox.BackColor = System.Drawing.Color.LightCoral;
            }
        }

        /// <summary>
        /// Same prospective-text check as the IP boxes, but digits only and a value from 0 to 255,
        /// so "25" plus "6" is blocked.
        /// </summary>
        private void IPAddrSectionTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            var txtBox = sender as TextBox;
            if(char.IsControl(e.KeyChar) || IsBackspace(e.KeyChar))
            {
                e.Handled = false;
            }
            else if (!char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
            else
            {
                if (!string.IsNullOrEmpty(txtBox.Text))
                {
                    string fullNewText;
                    if (txtBox.SelectionLength == 0)
                    {
                        fullNewText = txtBox.Text.Insert(txtBox.SelectionStart, e.KeyChar.ToString());
                    }
                    else
                    {
                        fullNewText = txtBox.Text.Substring(0, txtBox.SelectionStart);
                        fullNewText += e.KeyChar.ToString();
                        fullNewText += txtBox.Text.Substring(txtBox.SelectionStart + txtBox.SelectionLength);
                    }
                    if (!IsValidIpAddrSection(fullNewText))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        private bool IsValidIpAddrSection(string text)
        {
            int val;
            return !string.IsNullOrEmpty(text) && int.TryParse(text, out val) && val >= 0 && val < 256;
        }

        /// <summary>
        /// Empty text fails. Zero passes here, but workerCommitChanges writes the port only when it
        /// is above 0.
        /// </summary>
        private bool CheckPortTextBox()
        {
            int portValue;
            if(int.TryParse(PortTextBox.Text, out portValue) && portValue >= 0 && portValue <= 65535)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Character code 8 is backspace.
        /// </summary>
        private static bool IsBackspace(char ch)
        {
            return ch == 8;
        }

        private static bool IsDigitOrDot(char ch)
        {
            return char.IsDigit(ch) || ch == '.';
        }

        /// <summary>
        /// Closes without writing anything to the device.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Disables the controls before the background save starts; workerFinished re-enables them.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            if (HaveValidSettings())
            {
                SetBusy(true);
                CommitChanges();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("At least one field contains an invalid value!", "Error", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Network fields are checked when Ethernet is supported or WiFi station is chosen.
        /// RndisNetAddrSection3TextBox.Enabled also reads false when its group box is disabled, so
        /// the RNDIS check follows that box.
        /// </summary>
        private bool HaveValidSettings()
        {
            if (IsSupportedInterface(HardwareInterface.Ethernet) || WirelessOpModeComboBox.SelectedItem == WirelessOpMode.WlanStation)
            {
                if (!IsValidIp(IPTextBox.Text) || !IsValidIp(NetmaskTextBox.Text) || !IsValidIp(GatewayTextBox.Text) || !CheckPortTextBox())
                {
                    return false;
                }
            }
            if (RndisNetAddrSection3TextBox.Enabled)
            {
                if (!IsValidIpAddrSection(RndisNetAddrSection3TextBox.Text) || !CheckPortTextBox())
                {
                    return false;
                }
            }
            if(WirelessOpModeComboBox.SelectedItem == WirelessOpMode.WlanStation)
            {
                //must select WLAN if not already selected
                if (string.IsNullOrEmpty(WlanSsidTextBox.Text) || (!WlanSsidTextBox.Text.Equals(_settings.wlanSsid) && string.IsNullOrEmpty(_currWlanPassword)))
                {
                    // A changed SSID needs a password from WlanForm. After any pick,
                    // SelectWlanButton_Click clears the baseline SSID, so the pick always counts
                    // as changed and an empty password fails here.
                    errorProvider.SetError(SelectSsidButton, "A WiFi access point needs to be chosen.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Disabling the outer flow panel disables every settings control and both buttons at once.
        /// </summary>
        private void SetBusy(bool busy)
        {
            flowLayoutPanel.Enabled = !busy;
        }

        private void CommitChanges()
        {
            Settings data = new Settings();
            
            if (IsSupportedInterface(HardwareInterface.RS232))
            {
                if(BaudRateComboBox.SelectedItem != null)
                {
                    data.baud = int.Parse(BaudRateComboBox.SelectedItem as string);
                }
            }
            if (IsSupportedInterface(HardwareInterface.USB))
            {
                data.usbMode = UsbInterfaceModeComboBox.SelectedItem as UsbMode;
                if (data.usbMode != null)
                {
                    if (data.usbMode.IncludesHID && HidCcComboBox.SelectedItem != null)
                    {
                        data.hidcc = (HidCcComboBox.SelectedItem as HidCC).Code;
                    }

                    if (data.usbMode.IncludesTcpIp && HaveRndisNetAddrRetrieved)
                    {
                        // This condition matches the one that enables RndisGroupBox, so
                        // HaveValidSettings has already checked that the text is a number from 0
                        // to 255.
                        data.rndisNetAddrSection3 = short.Parse(RndisNetAddrSection3TextBox.Text);
                    }
                }
            }
            if(IsSupportedInterface(HardwareInterface.Bluetooth) || IsSupportedInterface(HardwareInterface.WLAN))
            {
                data.wirelessOpMode = WirelessOpModeComboBox.SelectedItem as WirelessOpMode;
                // The SSID and password are filled only when the station SSID differs from the
                // baseline; otherwise both stay null and no SSID or password request is sent.
                if(data.wirelessOpMode == WirelessOpMode.WlanStation && !WlanSsidTextBox.Text.Equals(_settings.wlanSsid))
                {
                    data.wlanSsid = WlanSsidTextBox.Text;
                    data.wlanPassword = _currWlanPassword;
                }
            }
            if (IsSupportedInterface(HardwareInterface.Ethernet) || data.wirelessOpMode == WirelessOpMode.WlanStation)
            {
                if (DhcpRadioButton.Checked)
                {
                    data.ipaddress = IPAddress.Parse("0.0.0.0");
                    data.netmask = IPAddress.Parse("0.0.0.0");
                    data.gateway = IPAddress.Parse("0.0.0.0");
                }
                else if (StaticRadioButton.Checked)
                {
                    data.ipaddress = IPAddress.Parse(IPTextBox.Text);
                    data.netmask = IPAddress.Parse(NetmaskTextBox.Text);
                    data.gateway = IPAddress.Parse(GatewayTextBox.Text);
                }
                if (!string.IsNullOrEmpty(PortTextBox.Text))
                {
                    data.port = ushort.Parse(PortTextBox.Text);
                }
            }

            // A new worker is created for each save. DoWork runs on a pool thread, and
            // RunWorkerCompleted comes back on the UI thread because RunWorkerAsync is called from
            // it.
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(workerCommitChanges);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerFinished);
            _worker.RunWorkerAsync(data);
        }

        /// <summary>
        /// A failure in DoWork arrives as e.Error; the dialog then stays open and editable, so the
        /// user can retry or cancel. On success it closes with OK.
        /// </summary>
        private void workerFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            SetBusy(false);
            if (e.Error != null)
            {
                _msgBox.Close();
                System.Windows.Forms.MessageBox.Show("Failed to save the settings!\r\nDetails: " + e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
            _msgBox.Close();
            Close();
        }

        /// <summary>
        /// Writes in a fixed order, and a throw at any step skips the rest, including
        /// FreezeCurrentSettings and the reset. The reset and reconnect come after the freeze;
        /// after a reset _reader is null until ReconnectToReader replaces it.
        /// </summary>
        private void workerCommitChanges(object sender, DoWorkEventArgs e)
        {
            Settings data = (Settings)e.Argument;
            _msgBox = new MessageBoxAsync("Saving settings, please wait ...", "", MessageBoxIcon.Information, true);
            
            if (data.baud > 0)
            {
                WriteSettingBaudRate(data.baud);
            }
            if (data.usbMode != null)
            {
                WriteSetting(GLS_USB_MODE, data.usbMode.InterfaceSettingsValue);
                if (data.usbMode.IncludesHID)
                {
                    WriteSetting(GLS_USB_HID_CC, data.hidcc);
                }
                if (data.usbMode.IncludesTcpIp && HaveRndisNetAddrRetrieved)
                {
                    WriteSetting(GLS_RNDIS_NETADDR, (ushort)data.rndisNetAddrSection3);
                }
            }

            // WriteSettingIp skips a null address, i.e. when no network interface applied.
            WriteSettingIp(GLS_IPADDR_MSW, data.ipaddress);
            WriteSettingIp(GLS_NETMASK_MSW, data.netmask);
            WriteSettingIp(GLS_GATEWAY_MSW, data.gateway);
            if (data.port > 0)
            {
                WriteSetting(GLS_TCP_PORT, data.port);
            }
            
            if(data.wirelessOpMode != null)
            {
                WriteSettingWirelessOpMode(data.wirelessOpMode);
                if (data.wlanSsid != null)
                {
                    WriteWifiSetting(KEY_WLAN_SSID, data.wlanSsid);
                }
                if(data.wlanPassword != null)
                {
                    WriteWifiSetting(KEY_WLAN_PASSWORD, data.wlanPassword);
                }
            }
            _reader.SystemControl.FreezeCurrentSettings();
            _msgBox.Close();
            if (_wantReset)
            {
                if (_wantDeviceRediscovery)
                {
                    _msgBox = new MessageBoxAsync("Resetting and relocating device, please wait...", "", MessageBoxIcon.Information, true);
                    // The returned device decides how ReconnectToReader proceeds: a device
                    // rebuilds a Reader directly, null shows the connect dialog.
                    _restartedDevice = _reader.SystemControl.ResetAndRediscoverDevice(2000, 0, 1000);
                }
                else {
                    _msgBox = new MessageBoxAsync("Resetting, please wait ...", "", MessageBoxIcon.Information, true);
                    _reader.SystemControl.Reset(2000);
                }
                _reader = null;
                _msgBox.Close();
            }

            if (_wantReconnect)
            {
                _msgBox = new MessageBoxAsync("Reconnecting, please wait ...", "", MessageBoxIcon.Information, true);
                if (_restartedDevice == null)
                    Invoke((Action)ReconnectToReader);  // shows the connect dialog: on the UI thread
                else
                    ReconnectToReader();
                _msgBox.Close();
            }
        }

        /// <summary>
        /// On the connect-dialog path, the application exits if no Reader comes back, since no
        /// connection remains. On the rediscovered path, a Reader is rebuilt on the worker thread
        /// with the saved read timeout.
        /// </summary>
        private void ReconnectToReader()
        {
            if (_restartedDevice == null)
            {
                _msgBox.Close();
                ConnectionType connectionType = ConnectionType.Unknown;
                StxEtxError error = StxEtxError.None;
                DialogResult dialogResult = DialogResult.None;
                _reader = UiUtil.DisplayConnector(ref connectionType, ref _globalSettings, ref _selectedDevice, ref error, ref dialogResult, true, true, false, false);
                if (_reader == null)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to reopen the connection! Please restart the application!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }
            }
            else
            {
                _reader = new Reader(_restartedDevice, 20000, InitStrategy.FullStxEtxNoDebug);
                _reader.ReadTimeout = _readerUsualReadTimeout;
            }
        }

        /// <summary>
        /// Of the combo's rates only 115200 needs a marker (0xFFFF); all others fit in 16 bits. The
        /// 0xFFFE marker for 230400 is never written, since that rate is not offered.
        /// </summary>
        private void WriteSettingBaudRate(int baud)
        {
            if (baud == 115200)
            {
                baud = 0xFFFF;
            }
            WriteSetting(GLS_UARTH_BAUD, (ushort)baud);
        }

        private void WriteSettingIp(byte keyForIpMsw, IPAddress addr)
        {
            if (addr != null)
            {
                long lval;
                long val = BitConverter.ToUInt32(addr.GetAddressBytes(), 0);
                lval = ((val >> 8) & 0xFF) | ((val & 0xFF) << 8);
                _reader.StxEtxRequest("102b" + keyForIpMsw.ToString("X2") + lval.ToString("X4"));
                lval = ((val >> 24) & 0xFF) | ((val & 0xFF0000) >> 8);
                _reader.StxEtxRequest("102b" + (keyForIpMsw + 1).ToString("X2") + lval.ToString("X4"));
            }
        }

        /// <summary>
        /// The key goes out as two hex digits and the value as four, so key 0x14 with port 8080
        /// sends "102b141F90".
        /// </summary>
        private void WriteSetting(byte key, ushort value)
        {
            _reader.StxEtxRequest("102b" + key.ToString("X2") + value.ToString("X4"));
        }

        private void WriteSettingWirelessOpMode(WirelessOpMode wirelessOpMode)
        {
            WriteWifiSetting(KEY_WIRELESS_OP_MODE, wirelessOpMode.NumValue);
        }

        /// <summary>
        /// Sent as two hex digits, e.g. WiFi Station becomes "02" and the request "10a10302".
        /// </summary>
        private void WriteWifiSetting(byte key, byte value)
        {
            WriteWifiSetting(key, value.ToString("X2"));
        }

        /// <summary>
        /// The value is appended as given, so the SSID and password go out as plain text rather
        /// than hex.
        /// </summary>
        private void WriteWifiSetting(byte key, string value)
        {
            _reader.StxEtxRequest("10a1" + key.ToString("X2") + value);
        }

        /// <summary>
        /// wantReconnect is passed both as the rediscovery flag and as the reconnect flag. With
        /// wantReset true and wantReconnect false, a successful save resets the device and the
        /// caller's reader comes back null; after Cancel it comes back unchanged.
        /// </summary>
        public static DialogResult ShowDialogAndUpdateReader(ref GlobalSettings globalsettings, ref Reader reader, ref Device _selectedDevice, bool wantReset = true, bool wantReconnect = true)
        {
            InterfaceForm form = new InterfaceForm(globalsettings, reader, _selectedDevice, wantReset, wantReconnect, wantReconnect);
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowDialog();
            reader = form._reader;
            form.Dispose();
            return form.DialogResult;
        }

        /// <summary>
        /// Always resets with rediscovery but never reconnects, so after a successful save the
        /// caller gets a null reader and the rediscovered device instead. After Cancel,
        /// restartedDevice is null.
        /// </summary>
        public static DialogResult ShowDialogAndUpdateDevice(ref GlobalSettings globalsettings, ref Reader reader, ref Device selectedDevice, out Device restartedDevice)
        {
            InterfaceForm form = new InterfaceForm(globalsettings, reader, selectedDevice, true, true, false);
            form.ShowDialog();
            reader = form._reader;
            restartedDevice = form._restartedDevice;
            selectedDevice = form._selectedDevice;
            form.Dispose();
            return form.DialogResult;
        }

        /// <summary>
        /// Station mode shows the network group as "WiFi" and restores the current SSID choice.
        /// Other modes fall back to the visibility rules for Ethernet and RNDIS.
        /// </summary>
        private void WirelessOpModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedMode = WirelessOpModeComboBox.SelectedItem as WirelessOpMode;
            if(selectedMode != null && selectedMode == WirelessOpMode.WlanStation)
            {
                errorProvider.SetError(SelectSsidButton, "");
                WlanSsidTextBox.Text = _currWlanSsid;
                WlanStationPanel.Visible = true;
                EthernetGroupBox.Text = "WiFi";
                EthernetGroupBox.Visible = true;
                NetworkGroupBox.Visible = true;
                RndisGroupBox.Visible = IsRndisSupported;
                AdjustNetworkGroupBoxHeight();
            }
            else
            {
                WlanStationPanel.Visible = false;
                EthernetGroupBox.Visible = IsSupportedInterface(HardwareInterface.Ethernet);
                NetworkGroupBox.Visible = IsSupportedInterface(HardwareInterface.Ethernet) || IsRndisSupported;
                AdjustNetworkGroupBoxHeight();
            }
        }

        /// <summary>
        /// On OK, the picked SSID, password and network configuration replace the current ones. The
        /// baseline SSID is cleared so that validation and commit treat the pick as a change even
        /// if it matches the stored SSID.
        /// </summary>
        private void SelectWlanButton_Click(object sender, EventArgs e)
        {
            var selectWlanDialog = new WlanForm(_reader);
            if(selectWlanDialog.ShowDialog() == DialogResult.OK)
            {
                _currWlanSsid = WlanSsidTextBox.Text = selectWlanDialog.SelectedWlanSsid;
                _currWlanPassword = selectWlanDialog.WlanPassword;
                _netConfig = selectWlanDialog.NetworkInterfaceConfig;
                _settings.wlanSsid = null;
                FillUiWithNetworkSettings(selectWlanDialog.NetworkInterfaceConfig);
            }
            selectWlanDialog.Dispose();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Besides sizes it wires the event handlers: the gateway box shares the
        /// IP handlers, and the RNDIS text box uses the section handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flowLayoutPanel = new FlowLayoutPanel();
            this.Rs232GroupBox = new GroupBox();
            this.BaudRateComboBox = new ComboBox();
            this.label8 = new Label();
            this.UsbGroupBox = new GroupBox();
            this.UsbInterfaceModeComboBox = new ComboBox();
            this.label10 = new Label();
            this.label3 = new Label();
            this.HidCcComboBox = new ComboBox();
            this.WirelessGroupBox = new GroupBox();
            this.WlanStationPanel = new Panel();
            this.WlanSsidTextBox = new TextBox();
            this.SsidLabel = new Label();
            this.SelectSsidButton = new Button();
            this.WirelessOpModeComboBox = new ComboBox();
            this.label12 = new Label();
            this.NetworkGroupBox = new GroupBox();
            this.NetworkFlowLayoutPanel = new FlowLayoutPanel();
            this.EthernetGroupBox = new GroupBox();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.label1 = new Label();
            this.panel2 = new Panel();
            this.DhcpRadioButton = new RadioButton();
            this.StaticRadioButton = new RadioButton();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.IPTextBox = new TextBox();
            this.NetmaskTextBox = new TextBox();
            this.GatewayTextBox = new TextBox();
            this.RndisGroupBox = new GroupBox();
            this.RndisNetAddrPanel = new Panel();
            this.label11 = new Label();
            this.label2 = new Label();
            this.RndisNetAddrSection3TextBox = new TextBox();
            this.label9 = new Label();
            this.PortPanel = new Panel();
            this.label7 = new Label();
            this.PortTextBox = new TextBox();
            this.ButtonPanel = new Panel();
            this.IForm_CancelButton = new Button();
            this.OkButton = new Button();
            this.errorProvider = new ErrorProvider(this.components);
            this.SelectSsidButtonToolTip = new ToolTip(this.components);
            this.flowLayoutPanel.SuspendLayout();
            this.Rs232GroupBox.SuspendLayout();
            this.UsbGroupBox.SuspendLayout();
            this.WirelessGroupBox.SuspendLayout();
            this.WlanStationPanel.SuspendLayout();
            this.NetworkGroupBox.SuspendLayout();
            this.NetworkFlowLayoutPanel.SuspendLayout();
            this.EthernetGroupBox.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.RndisGroupBox.SuspendLayout();
            this.RndisNetAddrPanel.SuspendLayout();
            this.PortPanel.SuspendLayout();
            this.ButtonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.AutoSize = true;
            this.flowLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel.Controls.Add(this.Rs232GroupBox);
            this.flowLayoutPanel.Controls.Add(this.UsbGroupBox);
            this.flowLayoutPanel.Controls.Add(this.WirelessGroupBox);
            this.flowLayoutPanel.Controls.Add(this.NetworkGroupBox);
            this.flowLayoutPanel.Controls.Add(this.ButtonPanel);
            this.flowLayoutPanel.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanel.Location = new System.Drawing.Point(12, 12);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(341, 595);
            this.flowLayoutPanel.TabIndex = 0;
            // 
            // Rs232GroupBox
            // 
            this.Rs232GroupBox.Controls.Add(this.BaudRateComboBox);
            this.Rs232GroupBox.Controls.Add(this.label8);
            this.Rs232GroupBox.Location = new System.Drawing.Point(3, 3);
            this.Rs232GroupBox.Margin = new Padding(3, 3, 23, 3);
            this.Rs232GroupBox.Name = "Rs232GroupBox";
            this.Rs232GroupBox.Padding = new Padding(3, 9, 3, 3);
            this.Rs232GroupBox.Size = new System.Drawing.Size(313, 54);
            this.Rs232GroupBox.TabIndex = 1;
            this.Rs232GroupBox.TabStop = false;
            this.Rs232GroupBox.Text = "RS232";
            // 
            // BaudRateComboBox
            // 
            this.BaudRateComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.BaudRateComboBox.AutoCompleteCustomSource.AddRange(new string[] {
            "USB CDC + HID",
            "USB CDC + MSD",
            "USB TCP/IP",
            "USB TCP/IP + MSD"});
            this.BaudRateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.BaudRateComboBox.FormattingEnabled = true;
            this.BaudRateComboBox.Items.AddRange(new object[] {
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.BaudRateComboBox.Location = new System.Drawing.Point(152, 20);
            this.BaudRateComboBox.Margin = new Padding(3, 3, 15, 3);
            this.BaudRateComboBox.Name = "BaudRateComboBox";
            this.BaudRateComboBox.Size = new System.Drawing.Size(140, 21);
            this.BaudRateComboBox.TabIndex = 31;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 26);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(58, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Baud Rate";
            // 
            // UsbGroupBox
            // 
            this.UsbGroupBox.Controls.Add(this.UsbInterfaceModeComboBox);
            this.UsbGroupBox.Controls.Add(this.label10);
            this.UsbGroupBox.Controls.Add(this.label3);
            this.UsbGroupBox.Controls.Add(this.HidCcComboBox);
            this.UsbGroupBox.Location = new System.Drawing.Point(3, 63);
            this.UsbGroupBox.Margin = new Padding(3, 3, 23, 3);
            this.UsbGroupBox.Name = "UsbGroupBox";
            this.UsbGroupBox.Size = new System.Drawing.Size(313, 71);
            this.UsbGroupBox.TabIndex = 3;
            this.UsbGroupBox.TabStop = false;
            this.UsbGroupBox.Text = "USB";
            // 
            // UsbInterfaceModeComboBox
            // 
            this.UsbInterfaceModeComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.UsbInterfaceModeComboBox.AutoCompleteCustomSource.AddRange(new string[] {
            "USB CDC + HID",
            "USB CDC + MSD",
            "USB TCP/IP",
            "USB TCP/IP + MSD"});
            this.UsbInterfaceModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.UsbInterfaceModeComboBox.FormattingEnabled = true;
            this.UsbInterfaceModeComboBox.Location = new System.Drawing.Point(152, 15);
            this.UsbInterfaceModeComboBox.Margin = new Padding(3, 3, 15, 3);
            this.UsbInterfaceModeComboBox.Name = "UsbInterfaceModeComboBox";
            this.UsbInterfaceModeComboBox.Size = new System.Drawing.Size(140, 21);
            this.UsbInterfaceModeComboBox.TabIndex = 29;
            this.UsbInterfaceModeComboBox.SelectedIndexChanged += new EventHandler(this.UsbInterfaceModeComboBox_SelectedIndexChanged);
            // 
            // label10
            // 
            this.label10.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(7, 42);
            this.label10.Name = "label10";
            this.label10.Padding = new Padding(3);
            this.label10.Size = new System.Drawing.Size(93, 19);
            this.label10.TabIndex = 28;
            this.label10.Text = "Keyboard Layout";
            // 
            // label3
            // 
            this.label3.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 16);
            this.label3.Name = "label3";
            this.label3.Padding = new Padding(3);
            this.label3.Size = new System.Drawing.Size(85, 19);
            this.label3.TabIndex = 28;
            this.label3.Text = "Interface Mode";
            // 
            // HidCcComboBox
            // 
            this.HidCcComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.HidCcComboBox.Location = new System.Drawing.Point(152, 42);
            this.HidCcComboBox.Margin = new Padding(3, 3, 15, 3);
            this.HidCcComboBox.Name = "HidCcComboBox";
            this.HidCcComboBox.Size = new System.Drawing.Size(140, 21);
            this.HidCcComboBox.TabIndex = 30;
            // 
            // WirelessGroupBox
            // 
            this.WirelessGroupBox.AutoSize = true;
            this.WirelessGroupBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.WirelessGroupBox.Controls.Add(this.WlanStationPanel);
            this.WirelessGroupBox.Controls.Add(this.WirelessOpModeComboBox);
            this.WirelessGroupBox.Controls.Add(this.label12);
            this.WirelessGroupBox.Location = new System.Drawing.Point(3, 140);
            this.WirelessGroupBox.MinimumSize = new System.Drawing.Size(313, 0);
            this.WirelessGroupBox.Name = "WirelessGroupBox";
            this.WirelessGroupBox.Padding = new Padding(3, 6, 3, 0);
            this.WirelessGroupBox.Size = new System.Drawing.Size(313, 86);
            this.WirelessGroupBox.TabIndex = 18;
            this.WirelessGroupBox.TabStop = false;
            this.WirelessGroupBox.Text = "Wireless";
            // 
            // WlanStationPanel
            // 
            this.WlanStationPanel.Controls.Add(this.WlanSsidTextBox);
            this.WlanStationPanel.Controls.Add(this.SsidLabel);
            this.WlanStationPanel.Controls.Add(this.SelectSsidButton);
            this.WlanStationPanel.Location = new System.Drawing.Point(6, 41);
            this.WlanStationPanel.Margin = new Padding(0);
            this.WlanStationPanel.Name = "WlanStationPanel";
            this.WlanStationPanel.Size = new System.Drawing.Size(301, 32);
            this.WlanStationPanel.TabIndex = 34;
            this.WlanStationPanel.MouseMove += new MouseEventHandler(this.WlanStationPanel_MouseMove);
            // 
            // WlanSsidTextBox
            // 
            this.WlanSsidTextBox.Location = new System.Drawing.Point(107, 9);
            this.WlanSsidTextBox.Name = "WlanSsidTextBox";
            this.WlanSsidTextBox.ReadOnly = true;
            this.WlanSsidTextBox.Size = new System.Drawing.Size(141, 20);
            this.WlanSsidTextBox.TabIndex = 34;
            // 
            // SsidLabel
            // 
            this.SsidLabel.AutoSize = true;
            this.SsidLabel.Location = new System.Drawing.Point(4, 11);
            this.SsidLabel.Name = "SsidLabel";
            this.SsidLabel.Size = new System.Drawing.Size(59, 13);
            this.SsidLabel.TabIndex = 0;
            this.SsidLabel.Text = "Connect to";
            // 
            // SelectSsidButton
            // 
            this.SelectSsidButton.Location = new System.Drawing.Point(258, 7);
            this.SelectSsidButton.Margin = new Padding(3, 3, 20, 3);
            this.SelectSsidButton.Name = "SelectSsidButton";
            this.SelectSsidButton.Size = new System.Drawing.Size(29, 23);
            this.SelectSsidButton.TabIndex = 33;
            this.SelectSsidButton.Text = "...";
            this.SelectSsidButtonToolTip.SetToolTip(this.SelectSsidButton, "Scan for available WiFi access points and choose one to connect to.");
            this.SelectSsidButton.UseVisualStyleBackColor = true;
            this.SelectSsidButton.Click += new EventHandler(this.SelectWlanButton_Click);
            // 
            // WirelessOpModeComboBox
            // 
            this.WirelessOpModeComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.WirelessOpModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.WirelessOpModeComboBox.FormattingEnabled = true;
            this.WirelessOpModeComboBox.Location = new System.Drawing.Point(113, 17);
            this.WirelessOpModeComboBox.Margin = new Padding(3, 6, 15, 0);
            this.WirelessOpModeComboBox.MinimumSize = new System.Drawing.Size(180, 0);
            this.WirelessOpModeComboBox.Name = "WirelessOpModeComboBox";
            this.WirelessOpModeComboBox.Size = new System.Drawing.Size(180, 21);
            this.WirelessOpModeComboBox.TabIndex = 31;
            this.WirelessOpModeComboBox.SelectedIndexChanged += new EventHandler(this.WirelessOpModeComboBox_SelectedIndexChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(10, 20);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(83, 13);
            this.label12.TabIndex = 0;
            this.label12.Text = "Operation Mode";
            // 
            // NetworkGroupBox
            // 
            this.NetworkGroupBox.AutoSize = true;
            this.NetworkGroupBox.Controls.Add(this.NetworkFlowLayoutPanel);
            this.NetworkGroupBox.Location = new System.Drawing.Point(3, 232);
            this.NetworkGroupBox.Margin = new Padding(3, 3, 23, 6);
            this.NetworkGroupBox.Name = "NetworkGroupBox";
            this.NetworkGroupBox.Padding = new Padding(3, 3, 3, 0);
            this.NetworkGroupBox.Size = new System.Drawing.Size(315, 310);
            this.NetworkGroupBox.TabIndex = 2;
            this.NetworkGroupBox.TabStop = false;
            this.NetworkGroupBox.Text = "Network";
            // 
            // NetworkFlowLayoutPanel
            // 
            this.NetworkFlowLayoutPanel.AutoSize = true;
            this.NetworkFlowLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.NetworkFlowLayoutPanel.BackColor = System.Drawing.SystemColors.Control;
            this.NetworkFlowLayoutPanel.Controls.Add(this.EthernetGroupBox);
            this.NetworkFlowLayoutPanel.Controls.Add(this.RndisGroupBox);
            this.NetworkFlowLayoutPanel.Controls.Add(this.PortPanel);
            this.NetworkFlowLayoutPanel.FlowDirection = FlowDirection.TopDown;
            this.NetworkFlowLayoutPanel.Location = new System.Drawing.Point(6, 19);
            this.NetworkFlowLayoutPanel.Margin = new Padding(3, 3, 3, 6);
            this.NetworkFlowLayoutPanel.Name = "NetworkFlowLayoutPanel";
            this.NetworkFlowLayoutPanel.Size = new System.Drawing.Size(303, 272);
            this.NetworkFlowLayoutPanel.TabIndex = 3;
            // 
            // EthernetGroupBox
            // 
            this.EthernetGroupBox.AutoSize = true;
            this.EthernetGroupBox.Controls.Add(this.tableLayoutPanel2);
            this.EthernetGroupBox.Location = new System.Drawing.Point(3, 3);
            this.EthernetGroupBox.Name = "EthernetGroupBox";
            this.EthernetGroupBox.Padding = new Padding(0, 3, 3, 0);
            this.EthernetGroupBox.Size = new System.Drawing.Size(297, 168);
            this.EthernetGroupBox.TabIndex = 0;
            this.EthernetGroupBox.TabStop = false;
            this.EthernetGroupBox.Text = "Ethernet";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 48.45361F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 51.54639F));
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel2, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label5, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.label6, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.IPTextBox, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.NetmaskTextBox, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.GatewayTextBox, 1, 3);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(4, 19);
            this.tableLayoutPanel2.Margin = new Padding(0, 3, 3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 4;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 54.44444F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 45.55556F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 31F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 31F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(287, 133);
            this.tableLayoutPanel2.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Margin = new Padding(3);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(3);
            this.label1.Size = new System.Drawing.Size(133, 19);
            this.label1.TabIndex = 19;
            this.label1.Text = "Network Configuration";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.panel2.Controls.Add(this.DhcpRadioButton);
            this.panel2.Controls.Add(this.StaticRadioButton);
            this.panel2.Location = new System.Drawing.Point(139, 6);
            this.panel2.Margin = new Padding(0, 3, 0, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(148, 26);
            this.panel2.TabIndex = 21;
            // 
            // DhcpRadioButton
            // 
            this.DhcpRadioButton.AutoSize = true;
            this.DhcpRadioButton.Location = new System.Drawing.Point(75, 8);
            this.DhcpRadioButton.Name = "DhcpRadioButton";
            this.DhcpRadioButton.Size = new System.Drawing.Size(55, 17);
            this.DhcpRadioButton.TabIndex = 3;
            this.DhcpRadioButton.TabStop = true;
            this.DhcpRadioButton.Text = "DHCP";
            this.DhcpRadioButton.UseVisualStyleBackColor = true;
            this.DhcpRadioButton.CheckedChanged += new EventHandler(this.DhcpRadioButton_CheckedChanged);
            // 
            // StaticRadioButton
            // 
            this.StaticRadioButton.AutoSize = true;
            this.StaticRadioButton.Location = new System.Drawing.Point(3, 8);
            this.StaticRadioButton.Name = "StaticRadioButton";
            this.StaticRadioButton.Size = new System.Drawing.Size(52, 17);
            this.StaticRadioButton.TabIndex = 2;
            this.StaticRadioButton.TabStop = true;
            this.StaticRadioButton.Text = "Static";
            this.StaticRadioButton.UseVisualStyleBackColor = true;
            this.StaticRadioButton.CheckedChanged += new EventHandler(this.StaticRadioButton_CheckedChanged);
            // 
            // label4
            // 
            this.label4.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 44);
            this.label4.Name = "label4";
            this.label4.Padding = new Padding(3);
            this.label4.Size = new System.Drawing.Size(133, 19);
            this.label4.TabIndex = 22;
            this.label4.Text = "IP Address";
            // 
            // label5
            // 
            this.label5.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 75);
            this.label5.Name = "label5";
            this.label5.Padding = new Padding(3);
            this.label5.Size = new System.Drawing.Size(133, 19);
            this.label5.TabIndex = 23;
            this.label5.Text = "Netmask";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(3, 107);
            this.label6.Name = "label6";
            this.label6.Padding = new Padding(3);
            this.label6.Size = new System.Drawing.Size(133, 19);
            this.label6.TabIndex = 24;
            this.label6.Text = "Gateway";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // IPTextBox
            // 
            this.IPTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.IPTextBox.Location = new System.Drawing.Point(139, 43);
            this.IPTextBox.Margin = new Padding(0, 3, 15, 3);
            this.IPTextBox.Name = "IPTextBox";
            this.IPTextBox.Size = new System.Drawing.Size(133, 20);
            this.IPTextBox.TabIndex = 26;
            this.IPTextBox.TextChanged += new EventHandler(this.IPTextBox_TextChanged);
            this.IPTextBox.KeyPress += new KeyPressEventHandler(this.IPTextBox_KeyPress);
            this.IPTextBox.Validating += new CancelEventHandler(this.IPTextBox_Validating);
            // 
            // NetmaskTextBox
            // 
            this.NetmaskTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.NetmaskTextBox.Location = new System.Drawing.Point(139, 74);
            this.NetmaskTextBox.Margin = new Padding(0, 3, 15, 3);
            this.NetmaskTextBox.Name = "NetmaskTextBox";
            this.NetmaskTextBox.Size = new System.Drawing.Size(133, 20);
            this.NetmaskTextBox.TabIndex = 27;
            this.NetmaskTextBox.TextChanged += new EventHandler(this.IPTextBox_TextChanged);
            this.NetmaskTextBox.KeyPress += new KeyPressEventHandler(this.IPTextBox_KeyPress);
            this.NetmaskTextBox.Validating += new CancelEventHandler(this.NetmaskTextBox_Validating);
            // 
            // GatewayTextBox
            // 
            this.GatewayTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.GatewayTextBox.Location = new System.Drawing.Point(139, 106);
            this.GatewayTextBox.Margin = new Padding(0, 3, 15, 3);
            this.GatewayTextBox.Name = "GatewayTextBox";
            this.GatewayTextBox.Size = new System.Drawing.Size(133, 20);
            this.GatewayTextBox.TabIndex = 28;
            this.GatewayTextBox.TextChanged += new EventHandler(this.IPTextBox_TextChanged);
            this.GatewayTextBox.KeyPress += new KeyPressEventHandler(this.IPTextBox_KeyPress);
            this.GatewayTextBox.Validating += new CancelEventHandler(this.IPTextBox_Validating);
            // 
            // RndisGroupBox
            // 
            this.RndisGroupBox.Controls.Add(this.RndisNetAddrPanel);
            this.RndisGroupBox.Controls.Add(this.label9);
            this.RndisGroupBox.Location = new System.Drawing.Point(3, 177);
            this.RndisGroupBox.Name = "RndisGroupBox";
            this.RndisGroupBox.Padding = new Padding(0, 9, 3, 3);
            this.RndisGroupBox.Size = new System.Drawing.Size(295, 49);
            this.RndisGroupBox.TabIndex = 3;
            this.RndisGroupBox.TabStop = false;
            this.RndisGroupBox.Text = "RNDIS";
            // 
            // RndisNetAddrPanel
            // 
            this.RndisNetAddrPanel.Controls.Add(this.label11);
            this.RndisNetAddrPanel.Controls.Add(this.label2);
            this.RndisNetAddrPanel.Controls.Add(this.RndisNetAddrSection3TextBox);
            this.RndisNetAddrPanel.Location = new System.Drawing.Point(143, 10);
            this.RndisNetAddrPanel.Margin = new Padding(0);
            this.RndisNetAddrPanel.Name = "RndisNetAddrPanel";
            this.RndisNetAddrPanel.Size = new System.Drawing.Size(133, 30);
            this.RndisNetAddrPanel.TabIndex = 30;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(99, 9);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(17, 15);
            this.label11.TabIndex = 30;
            this.label11.Text = ".0";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(3, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 15);
            this.label2.TabIndex = 30;
            this.label2.Text = "192.168.";
            // 
            // RndisNetAddrSection3TextBox
            // 
            this.RndisNetAddrSection3TextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.RndisNetAddrSection3TextBox.Location = new System.Drawing.Point(61, 7);
            this.RndisNetAddrSection3TextBox.Margin = new Padding(0, 3, 0, 3);
            this.RndisNetAddrSection3TextBox.Name = "RndisNetAddrSection3TextBox";
            this.RndisNetAddrSection3TextBox.Size = new System.Drawing.Size(35, 20);
            this.RndisNetAddrSection3TextBox.TabIndex = 29;
            this.RndisNetAddrSection3TextBox.TextAlign = HorizontalAlignment.Center;
            this.RndisNetAddrSection3TextBox.TextChanged += new EventHandler(this.IPAddrSectionTextBox_TextChanged);
            this.RndisNetAddrSection3TextBox.KeyPress += new KeyPressEventHandler(this.IPAddrSectionTextBox_KeyPress);
            this.RndisNetAddrSection3TextBox.Validating += new CancelEventHandler(this.IPAddrSectionTextBox_Validating);
            // 
            // label9
            // 
            this.label9.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(10, 18);
            this.label9.Margin = new Padding(3, 6, 3, 0);
            this.label9.Name = "label9";
            this.label9.Padding = new Padding(0, 3, 3, 3);
            this.label9.Size = new System.Drawing.Size(91, 19);
            this.label9.TabIndex = 28;
            this.label9.Text = "Network Address";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PortPanel
            // 
            this.PortPanel.BackColor = System.Drawing.SystemColors.Control;
            this.PortPanel.Controls.Add(this.label7);
            this.PortPanel.Controls.Add(this.PortTextBox);
            this.PortPanel.Location = new System.Drawing.Point(3, 232);
            this.PortPanel.Name = "PortPanel";
            this.PortPanel.Size = new System.Drawing.Size(295, 37);
            this.PortPanel.TabIndex = 4;
            // 
            // label7
            // 
            this.label7.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(10, 8);
            this.label7.Name = "label7";
            this.label7.Padding = new Padding(3);
            this.label7.Size = new System.Drawing.Size(32, 19);
            this.label7.TabIndex = 30;
            this.label7.Text = "Port";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PortTextBox
            // 
            this.PortTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.PortTextBox.Enabled = false;
            this.PortTextBox.Location = new System.Drawing.Point(143, 7);
            this.PortTextBox.Margin = new Padding(3, 3, 15, 3);
            this.PortTextBox.Name = "PortTextBox";
            this.PortTextBox.ReadOnly = true;
            this.PortTextBox.Size = new System.Drawing.Size(131, 20);
            this.PortTextBox.TabIndex = 31;
            this.PortTextBox.TextChanged += new EventHandler(this.PortTextBox_TextChanged);
            this.PortTextBox.KeyPress += new KeyPressEventHandler(this.PortTextBox_KeyPress);
            // 
            // ButtonPanel
            // 
            this.ButtonPanel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.ButtonPanel.BackColor = System.Drawing.SystemColors.Control;
            this.ButtonPanel.Controls.Add(this.IForm_CancelButton);
            this.ButtonPanel.Controls.Add(this.OkButton);
            this.ButtonPanel.Location = new System.Drawing.Point(8, 554);
            this.ButtonPanel.Margin = new Padding(3, 6, 23, 3);
            this.ButtonPanel.Name = "ButtonPanel";
            this.ButtonPanel.Size = new System.Drawing.Size(310, 38);
            this.ButtonPanel.TabIndex = 17;
            // 
            // IForm_CancelButton
            // 
            this.IForm_CancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.IForm_CancelButton.Location = new System.Drawing.Point(130, 7);
            this.IForm_CancelButton.Name = "IForm_CancelButton";
            this.IForm_CancelButton.Size = new System.Drawing.Size(85, 23);
            this.IForm_CancelButton.TabIndex = 15;
            this.IForm_CancelButton.Text = "Cancel";
            this.IForm_CancelButton.UseVisualStyleBackColor = true;
            this.IForm_CancelButton.Click += new EventHandler(this.CancelButton_Click);
            // 
            // OkButton
            // 
            this.OkButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.OkButton.Location = new System.Drawing.Point(225, 7);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(85, 23);
            this.OkButton.TabIndex = 14;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new EventHandler(this.OkButton_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // InterfaceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(349, 609);
            this.Controls.Add(this.flowLayoutPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "InterfaceForm";
            this.Text = "Reader Settings";
            this.Load += new EventHandler(this.InterfaceForm_Load);
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.Rs232GroupBox.ResumeLayout(false);
            this.Rs232GroupBox.PerformLayout();
            this.UsbGroupBox.ResumeLayout(false);
            this.UsbGroupBox.PerformLayout();
            this.WirelessGroupBox.ResumeLayout(false);
            this.WirelessGroupBox.PerformLayout();
            this.WlanStationPanel.ResumeLayout(false);
            this.WlanStationPanel.PerformLayout();
            this.NetworkGroupBox.ResumeLayout(false);
            this.NetworkGroupBox.PerformLayout();
            this.NetworkFlowLayoutPanel.ResumeLayout(false);
            this.NetworkFlowLayoutPanel.PerformLayout();
            this.EthernetGroupBox.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.RndisGroupBox.ResumeLayout(false);
            this.RndisGroupBox.PerformLayout();
            this.RndisNetAddrPanel.ResumeLayout(false);
            this.RndisNetAddrPanel.PerformLayout();
            this.PortPanel.ResumeLayout(false);
            this.PortPanel.PerformLayout();
            this.ButtonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private FlowLayoutPanel flowLayoutPanel;
        private GroupBox UsbGroupBox;
        private ComboBox UsbInterfaceModeComboBox;
        private Label label3;
        private GroupBox NetworkGroupBox;
        private GroupBox Rs232GroupBox;
        private Panel ButtonPanel;
        private Button IForm_CancelButton;
        private Button OkButton;
        /// <summary>
        /// Shows the firmware-limit notices from load as well as validation messages.
        /// </summary>
        private ErrorProvider errorProvider;
        private Label label8;
        private ComboBox BaudRateComboBox;
        private ComboBox HidCcComboBox;
        private Label label10;
        private FlowLayoutPanel NetworkFlowLayoutPanel;
        private GroupBox EthernetGroupBox;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label1;
        private Panel panel2;
        private RadioButton DhcpRadioButton;
        private RadioButton StaticRadioButton;
        private Label label4;
        private Label label5;
        private Label label6;
        private TextBox IPTextBox;
        private TextBox NetmaskTextBox;
        private TextBox GatewayTextBox;
        private GroupBox RndisGroupBox;
        private Label label9;
        private TextBox RndisNetAddrSection3TextBox;
        private Panel PortPanel;
        private Label label7;
        private TextBox PortTextBox;
        private Panel RndisNetAddrPanel;
        private Label label11;
        private Label label2;
        private GroupBox WirelessGroupBox;
        private ComboBox WirelessOpModeComboBox;
        private Label label12;
        private Button SelectSsidButton;
        private Label SsidLabel;
        private Panel WlanStationPanel;
        private TextBox WlanSsidTextBox;
        /// <summary>
        /// Holds the button's usual scan hint and is also shown directly with the Bluetooth
        /// explanation.
        /// </summary>
        private ToolTip SelectSsidButtonToolTip;

        #endregion
    }
}

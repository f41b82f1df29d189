using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Quabera
{
    /// <summary>
    /// Source types
    /// </summary>
    [Flags]
    public enum ConnectionType : uint
    {
        /// <summary>
        /// Unknown connection type. Connect will be set to SLC and USB
        /// </summary>
        Unknown = 0x00,
        /// <summary>
        /// Connection via RS 232 (Serial port)
        /// </summary>
        Serial = 0x01,
        /// <summary>
        /// Connection via USB
        /// </summary>
        Usb = 0x02,
        /// <summary>
        /// Connetion via TcpIp
        /// </summary>
        TcpIp = 0x04,
        /// <summary>
        /// Connection via Bluetooth
        /// </summary>
        Bluetooth = 0x08,
        /// <summary>
        /// Connection via an incoming Bluetooth connection
        /// </summary>
        BluetoothIn = 0x10,
        /// <summary>
        /// Connection via an incoming Bluetooth connection with default device.
        /// </summary>
        BluetoothDefaultIn = 0x20,
        /// <summary>
        /// A combination of all connection types
        /// </summary>
        All = 0xFFFFFFFF,
        /// <summary>
        /// A combination of all connection types that can be established from the reader
        /// </summary>
        Outgoing = Serial | Usb | TcpIp | Bluetooth,
    }
}

/*
 * Runs a device search across transports chosen by flags in the type argument and returns one list
 * with no duplicate targets. Per-platform subclasses supply the serial, USB and Bluetooth
 * searches, and Get picks the subclass by operating system. The network search is started before
 * the others and joined after them.
 */
using System;
using System.Collections.Generic;

namespace Quabera
{
    abstract class DeviceDiscovery
    {
        public Device[] Search(ConnectionType type = ConnectionType.Outgoing, int timeout = 1000){
            List<Device> found = new List<Device>();

            // start searching for network devices in a non blocking(for now) way.
            List<NetworkDiscovery> search = null;
            // The network search is started here and only collected at the end, so it can proceed
            // while the serial, USB and Bluetooth searches run.
            if(type.HasFlag(ConnectionType.TcpIp)) {
                search = NetworkDiscovery.SearchNetworkStart(timeout);
            }

            if(type.HasFlag(ConnectionType.Serial)) {
                Merge(found, SearchSerial());
            }
            if(type.HasFlag(ConnectionType.Usb)) {
                Merge(found, SearchUsb());
            }
            if(type.HasFlag(ConnectionType.Bluetooth) || type.HasFlag(ConnectionType.BluetoothIn) || type.HasFlag(ConnectionType.BluetoothDefaultIn)) {
                Merge(found, SearchBluetooth(type));
            }

            // join the network discover.
            if(type.HasFlag(ConnectionType.TcpIp) && search != null) {
                Merge(found, NetworkDiscovery.SearchNetworkEnd(search));
            }

            return found.ToArray();

        }
	

	    protected abstract List<Device> SearchSerial();
	    protected abstract List<Device> SearchUsb();


	    protected abstract List<Device> SearchBluetooth (ConnectionType type);


        /// <summary>
        /// For each source device, an entry in dst with the same Target is replaced at its
        /// position, and a new Target is appended because pos then equals dst.Count. Later searches
        /// therefore override earlier ones. For example, dst [A(COM1), B(COM2)] merged with src
        /// [C(COM2)] gives [A, C]. dst is changed in place and also returned.
        /// </summary>
        protected List<Device> Merge(List<Device> dst, List<Device> src) {

            Device existing;
            int pos = 0;


            foreach (Device dev in src) {
                existing = null;

                for (pos = 0; pos < dst.Count; pos++) {
                    Device curr = dst[pos];
                    if (curr.Target == dev.Target) {
                        existing = curr;
                        break;
                    }
                }

                if (existing != null) {
                    dst.Remove(existing);
                }

                // insert the new dev at the original position.
                dst.Insert(pos, dev);
            }

            return dst;
        }

        /// <summary>
        /// Only Windows NT and Unix platforms get an instance; any other platform throws
        /// NotSupportedException.
        /// </summary>
        public static DeviceDiscovery Get() {
            DeviceDiscovery instance;
            switch (Environment.OSVersion.Platform) {
                case PlatformID.Win32NT:
                    instance = new DeviceDiscoveryWindows();
                    break;
                case PlatformID.Unix:
                    instance = new DeviceDiscoveryLinux();
                    break;
                default:
                    throw new NotSupportedException(Environment.OSVersion.Version + " is not supported!");

            }
            return instance;
        }
    }
}

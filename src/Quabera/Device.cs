/*
 * Holds a reader found by discovery as a value that can be sorted, compared and round-tripped
 * through XML. Its identity is Target, the first non-null of Port, Address and Mac in text form.
 * Equality, hashing and ordering all use Target alone, so two entries on the same port with
 * different names are equal. WriteXml emits one element per set field, and ReadXml assigns fields
 * back by element name.
 */
using System;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Net.NetworkInformation;
using System.Text;

namespace Quabera
{
    /// <summary>
    /// Serializable friendly description of a reader device obtained from a search.
    /// </summary>
    [Serializable]
    public class Device : IComparable, IEquatable<Device>, IXmlSerializable
    {
        /// <summary>
        /// Type of the device, i.e. how to connect.
        /// </summary>
		public ConnectionType Type;
        /// <summary>
        /// Physical hardware address.
        /// </summary>
        public PhysicalAddress Mac;
        /// <summary>
        /// IPv6 or IPv4 address.
        /// </summary>
        public IPAddress Address;
        /// <summary>
        /// Serial port to use for serial or USB connections.
        /// </summary>
        public string Port;

        /// <summary>
        /// Name as provided by the device. Can also be USB vendor/product name.
        /// </summary>
        public string Name;
        /// <summary>
        /// WriteXml always writes this, even when it was never set, so a round trip keeps the
        /// default value.
        /// </summary>
        public ReaderType ReaderType;
        public SerialNumber SerialNumber;

        /// <summary>
        /// Port/address value encoded as a string.
        /// </summary>
        public string Target{
			// The priority is Port, then Address, then Mac. For example, a device with both a Port
			// and a Mac reports the port name.
			get{
				if(Port != null)
					return Port;
				if(Address != null)
					return Address.ToString();
				if(Mac != null)
					return Mac.ToString();
				return null;
			}
		}

        /// <summary>
        /// Formats a friendly string.
        /// </summary>
        public override string ToString () {
            // A named device renders as "Name\t [Type]\t (Address) (Port)", with the type part
            // left out when Type is 0. An unnamed device renders as its address and port joined
            // with no separator.
            StringBuilder builder = new StringBuilder();
            if (Name != null) {
                builder.Append (Name + "\t");
                if (Type != 0) {
                    builder.Append (" [" + Type.ToString () + "]\t");
                }
                if (Address != null) {
                    builder.Append (" (" + Address.ToString () + ")");
                }
                if (Port != null) {
                    builder.Append (" (" + Port + ")");
                }
            } else {
                if (Address != null) {
                    builder.Append (Address.ToString ());
                }
                if (Port != null) {
                    builder.Append (Port);
                }
            }
            return builder.ToString ();
        }


        /// <summary>
        /// Null sorts before any device, and a non-Device argument throws. Otherwise the Target
        /// strings are compared with String.CompareTo, which is culture-sensitive.
        /// </summary>
        public int CompareTo(Object obj) {
			if(obj == null) {
				return 1;
			}

			Device dev = obj as Device;
			if(dev == null) {
				throw new ArgumentException("Object is no instance of the class Device");
			}
			return Target.CompareTo(dev.Target);
		}



	    XmlSchema IXmlSerializable.GetSchema(){
		    return null;
	    }
	
	    /// <summary>
	    /// The first Read steps past the wrapper's start tag. The loop then skips non-element nodes
	    /// and reads each child's text, which also advances past that child. It assigns the field
	    /// whose name matches and ignores unknown names. The first end tag it meets, the wrapper's,
	    /// is consumed and ends reading, so the reader is left after this object.
	    /// </summary>
	    void IXmlSerializable.ReadXml(XmlReader reader){
            reader.Read();
		    while(!reader.EOF){
                while (reader.NodeType != XmlNodeType.Element)
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        reader.ReadEndElement();
                        return;
                    }
                    reader.Read();
                }
                string element = reader.Name;
                string val = reader.ReadElementContentAsString();
                switch (element)
                {
                    case "Type":
                        Type = (ConnectionType)Enum.Parse(typeof(ConnectionType), val);
                        break;
                    case "Mac":
                        Mac = PhysicalAddress.Parse(val);
                        break;
                    case "Address":
                        Address = IPAddress.Parse(val);
                        break;
                    case "Port":
                        Port = val;
                        break;
                    case "Name":
                        Name = val;
                        break;
                    case "ReaderType":
                        ReaderType = (ReaderType)Enum.Parse(typeof(ReaderType), val);
                        break;
                    case "SerialNumber":
                        SerialNumber = new SerialNumber(val);
                        break;
                }
            }
	    }

	    /// <summary>
	    /// Element names match the ReadXml cases, so the output reads back into the same fields.
	    /// </summary>
	    void IXmlSerializable.WriteXml(XmlWriter writer){
		    writer.WriteElementString("Type", Type.ToString());
		    if(Mac != null){
			    writer.WriteElementString("Mac", Mac.ToString());
		    }
		    if(Address != null){
			    writer.WriteElementString("Address", Address.ToString());
		    }
		    if(Port != null){
			    writer.WriteElementString("Port", Port);
		    }
            if (Name != null)
            {
                writer.WriteElementString("Name", Name);
            }           
                writer.WriteElementString("ReaderType", ReaderType.ToString());
                writer.WriteElementString("SerialNumber", SerialNumber.ToString());               
	    }

	    /// <summary>
	    /// Compares Target with ordinal string equality, so two devices whose Targets are both null
	    /// are equal.
	    /// </summary>
	    public bool Equals(Device other){
		    return other != null && other.Target == Target;
	    }

	    public override bool Equals(object obj){
		    return Equals(obj as Device);
	    }

	    /// <summary>
	    /// Hashes Target alone, so the hash stays consistent with Equals.
	    /// </summary>
	    public override int GetHashCode(){
		    return Target.GetHashCode();
	    }
    }
}

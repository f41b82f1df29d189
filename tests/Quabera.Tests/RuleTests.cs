/*
 * Checks parsing rules directly: Inventory.Parse on raw hex in each get mode, merging inventories,
 * the older device-info answer, reading Device lists back from XML, and the error an unlisted
 * request raises.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace Quabera.Tests
{
    /// <summary>
    /// The rules the jobs rest on: inventory answers in each mode, device info forms, device lists in XML, failing initialization.
    /// </summary>
    public class RuleTests
    {
        private const string Epc = "3000E20000112233445566778899";

        /// <summary>
        /// In every mode the prefix is placed before each of the two ids, so the parser must step
        /// over that mode's extra fields. FFB5 is a signed 16-bit signal value, 65461 - 65536 =
        /// -75; modes without it leave 0.
        /// </summary>
        [Theory]
        [InlineData(InventoryGetMode.Uid, "", 0)]
        [InlineData(InventoryGetMode.All, "0003" + "12E4" + "FFB5" + "01", -75)]
        [InlineData(InventoryGetMode.AntennaPorts, "12E4", 0)]
        [InlineData(InventoryGetMode.Counter, "0003", 0)]
        [InlineData(InventoryGetMode.Localization, "12E4" + "FFB5", -75)]
        [InlineData(InventoryGetMode.ResponseSignal, "FFB5", -75)]
        [InlineData(InventoryGetMode.SpecialFunction, "01", 0)]
        public void InventoryParseInEachMode(InventoryGetMode mode, string prefix, short strength)
        {
            // Both ids are Gen2, whose PC word gives the EPC length in words in its top five bits.
            // 0x3000 gives 6 words, so 4 + 24 = 28 digits; 0x0800 gives 1 word, so 8 digits.
            Inventory inventory = Inventory.Parse(null, TagType.Gen2, prefix + Epc + prefix + "0800ABCD", mode);
            Assert.Equal(new[] { Epc, "0800ABCD" }, inventory.ToStringArray());
            Assert.Equal(strength, inventory.Tags[0].SignalStrength);
            Assert.IsType<Gen2Tag>(inventory.Tags[1]);
        }

        [Fact]
        public void InventoryParseIsoAndMerge()
        {
            Inventory inventory = Inventory.Parse(null, TagType.Iso15693, "E004010012345678E004010087654321");
            Assert.IsType<Iso15693Tag>(inventory.Tags[1]);
            // The first merged id differs from an existing one only in letter case and is not
            // added again; the new id is appended at the end.
            inventory.Merge(Inventory.Parse(null, TagType.Iso15693, "e004010012345678E004010000000001"));
            Assert.Equal(new[] { "E004010012345678", "E004010087654321", "E004010000000001" }, inventory.ToStringArray());
        }

        [Fact]
        public void DeviceInfoOldFormAndUnknownReader()
        {
            string path = Path.GetTempFileName();
            // The file has no "102D" line, so name and version come from the "1001" answer, where
            // the four digits 0105 show as v1.05.
            File.WriteAllText(path, "1001\t1001SIL9300/0105");
            Reader reader = new Reader(path);
            Assert.Equal("SIL9300 (v1.05)", reader.ToString());

            string unknown = Path.GetTempFileName();
            File.WriteAllText(unknown, "1019\t101922490042");
            // With no device-info answer at all, the constructor itself throws.
            Assert.Equal(StxEtxError.FunctionNotSupported, Assert.Throws<StxEtxException>(() => new Reader(unknown)).Code);
        }

        [Fact]
        public void DeviceListReadsBackFromXml()
        {
            // For this round trip, XmlSerializer needs Device to have a public parameterless
            // constructor and a public settable Port.
            XmlSerializer xml = new XmlSerializer(typeof(List<Device>));
            StringWriter text = new StringWriter();
            xml.Serialize(text, new List<Device> { new Device { Port = "COM1" }, new Device { Port = "COM2" } });
            List<Device> devices = (List<Device>)xml.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(new[] { "COM1", "COM2" }, devices.Select(d => d.Port));
        }

        [Fact]
        public void UnknownRequestAnswersFunctionNotSupported()
        {
            Reader reader = Trace.Open();
            Assert.Equal(StxEtxError.FunctionNotSupported, Assert.Throws<StxEtxException>(() => reader.Tagbuffer.Clear()).Code);
        }
    }
}

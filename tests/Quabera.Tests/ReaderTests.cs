/*
 * Checks each group of Reader jobs on a trace file. Trace.Open writes the device-info line and the
 * given REQUEST<TAB>ANSWER lines to a temporary file, and the Reader opened on that path answers
 * each request from them. Each test lists exactly the requests its calls should send, so a call
 * that builds a different request text finds no matching line and fails, as
 * UnknownRequestAnswersFunctionNotSupported shows. The assertions check the values the library
 * parses out of the listed answers. Calls without an assertion pass only if their request matches
 * a line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace Quabera.Tests
{
    /// <summary>
    /// The jobs of the core library, each through a Reader opened on a trace file.
    /// </summary>
    public class ReaderTests
    {
        /// <summary>
        /// Sixteen hex digits (eight bytes), used as the ISO 15693 and ICode tag id both in
        /// inventory answers and inside addressed requests.
        /// </summary>
        private const string Uid = "E004010012345678";
        /// <summary>
        /// Twenty-eight hex digits, of which the first four are the Gen2 PC word; calls that report
        /// the id without that word are expected to give Epc.Substring(4).
        /// </summary>
        private const string Epc = "3000E20000112233445566778899";

        [Fact]
        public void OpenReadsDeviceInfoAndSupports()
        {
            // Each "1003" request carries a four-digit function code and asks whether that
            // function is supported; the answer digits 01 mean yes and 00 mean no, which the two
            // Supports assertions read back.
            Reader reader = Trace.Open("10031001\t100301", "1003F002\t100300");
            // Name and version come from the slash-separated fields of the "102D" answer, which
            // Trace.Open always writes first.
            Assert.Equal("SIL9300", reader.Name);
            Assert.Equal("1.05", reader.Version);
            Assert.True(reader.Supports.Function(0x1001));
            Assert.False(reader.Supports.Function(0xF002));
            reader.Close();
            Assert.False(reader.IsConnected);
        }

        [Fact]
        public void SystemControl()
        {
            // The digits after the function code in the "1019" answer are the serial the next
            // assertion expects. The "10A4" answer is a flag digit followed by three groups of
            // eight hex digits, which the last assertion reads as address, mask and gateway.
            Reader reader = Trace.Open("1019\t101922490042", "10031001\t100301", "1004\t100400040800", "102B110001\t102B",
                "1005\t1005", "1006\t1006", "1007\t1007", "10A4\t10A41C0A80064FFFFFF00C0A80001");
            SystemControl sc = reader.SystemControl;
            Assert.Equal("22490042", sc.ReadSerial().ToString());
            Assert.True(sc.IsSupportedFunction(0x1001));
            Assert.Equal(TagType.Gen2 | TagType.Iso15693, sc.GetSupportedTagTypes());
            // EditSystemSetting(0x11, 1) must produce "102B110001": the setting as two hex digits,
            // then the value as four.
            sc.EditSystemSetting(0x11, 1);
            sc.FreezeCurrentSettings();
            sc.RecoverFactorySettings();
            sc.Reset(0);
            reader.Open();
            NetworkInterfaceConfig net = sc.GetNetworkInterfaceConfiguration();
            Assert.True(net.IsDhcp);
            Assert.Equal("192.168.0.100/255.255.255.0/192.168.0.1", net.IpAddress + "/" + net.NetworkMask + "/" + net.DefaultGateway);
        }

        [Fact]
        public void Inventories()
        {
            // The "6F3C" answer carries the count 2. The "6F3E" answer holds a count and then two
            // ids, the second made distinct by Epc.Replace, which changes only the final "99". The
            // "6CAB" and "6A29" answers end in the flags 01 and 00, which EASAlarm turns into true
            // and false.
            Reader reader = Trace.Open("6F3CSR\t6F3C000002", "6F3E00000001I\t6F3E0002" + Epc + Epc.Replace("99", "AA"),
                "6F3FSR\t6F3F000001" + Epc, "6C24SRI\t6C24000001" + Uid, "6A20SR\t6A20000001", "6A2200000000I\t6A220001" + Uid,
                "6F8FSR\t6F8F000001" + Epc, "6CAB\t6CAB01", "6A29\t6A2900");
            Assert.Equal(2, reader.Gen2.CreateInventory());
            // GetIdRange(0, 2) must parse both ids from one answer and keep the leading PC word,
            // unlike the CreateAndGetInventory calls below.
            Inventory range = reader.Gen2.GetIdRange(0, 2);
            Assert.Equal(new[] { Epc, Epc.Replace("99", "AA") }, range.ToStringArray());
            Assert.IsType<Gen2Tag>(range.Tags[0]);
            // The "6F3F" answer carries the full id, yet the expected value lacks its first four
            // digits, so this call drops the PC word; Mode3 below behaves the same way.
            Assert.Equal(new[] { Epc.Substring(4) }, reader.Gen2.CreateAndGetInventory(false, false).ToStringArray());
            Assert.Equal(new[] { Uid }, reader.Iso15693.CreateAndGetInventory().ToStringArray());
            Assert.Equal(1, reader.ICode.CreateInventory());
            Assert.IsType<ICodeTag>(reader.ICode.GetIdRange(0, 1).Tags[0]);
            Assert.Equal(new[] { Epc.Substring(4) }, reader.Mode3.CreateAndGetInventory().ToStringArray());
            Assert.True(reader.Iso15693.EASAlarm());
            Assert.False(reader.ICode.EASAlarm());
        }

        [Fact]
        public void TagMemory()
        {
            string epc = "E20000112233445566778899";
            // In the "5F38" answers the digit after the function code is the status: 0 gives
            // ReturnStatus.OK and A gives ReturnStatus.GenError, which is why the two block writes
            // below differ. The "4C16" answer is ISO 15693 system information, in which block
            // count and block size are sent less one: 1B gives 28 blocks and 03 gives 4 bytes.
            Reader reader = Trace.Open("4F38M3000001" + epc + "\t4F380y11110y2222", "5F38M3000100ABCD" + epc + "\t5F380", "5F38M3000200ABCD" + epc + "\t5F38A",
                "4F88M1000200" + epc + "\t4F880y3000", "5F88M1000200ABCD" + epc + "\t5F880", "4C240001N" + Uid + "\t4C240y112233440y55667788",
                "5C240001" + Uid + "1122334455667788\t5C240", "4C16" + Uid + "\t4C160y0F" + Uid + "00011B0301",
                "6A26" + Uid + "\t6A26", "6A26\t6A26", "4A1001\t4A100y1122334455667788");
            Gen2Tag gen2 = new Gen2Tag(new Uid(epc), reader);
            // ReadBlocks returns one ushort per Gen2 word, here the two four-digit words in the
            // "4F38" answer.
            Assert.Equal(new ushort[] { 0x1111, 0x2222 }, gen2.ReadBlocks(Gen2Bank.User, 0, 2));
            Assert.Equal(ReturnStatus.OK, gen2.WriteBlock(Gen2Bank.User, 1, 0xABCD));
            Assert.Equal(ReturnStatus.GenError, gen2.WriteBlock(Gen2Bank.User, 2, 0xABCD));
            Mode3Tag mode3 = new Mode3Tag(new Uid(epc), reader);
            Assert.Equal(0x3000, mode3.ReadBlock(Gen2Bank.Epc, 2));
            Assert.Equal(ReturnStatus.OK, mode3.WriteBlock(Gen2Bank.Epc, 2, 0xABCD));
            Iso15693Tag iso = new Iso15693Tag(new Uid(Uid), reader);
            Assert.Equal(new uint[] { 0x11223344, 0x55667788 }, iso.ReadBlocks(0, 2));
            // With a block size of 4, this ReadBlocks returns one raw byte array per block instead
            // of the uint values that Iso15693Tag.ReadBlocks gives.
            IList<byte[]> blocks = reader.Iso15693.ReadBlocks(0, 2, 4, new Uid(Uid));
            Assert.Equal(new byte[] { 0x55, 0x66, 0x77, 0x88 }, blocks[1]);
            // The two blocks just read go back in one request, their bytes concatenated after the
            // UID as the "5C24" line shows.
            Assert.Equal(ReturnStatus.OK, reader.Iso15693.WriteBlocks(0, blocks, new Uid(Uid)));
            Iso15693.SystemInformation info = reader.Iso15693.GetSystemInformation(new Uid(Uid));
            Assert.Equal((byte)1, info.AFI);
            Assert.Equal(28, info.AvailableBlocks);
            Assert.Equal(4, info.BytesPerBlock);
            // ICode reads are checked both addressed to a UID and unaddressed, and both must give
            // the same two values.
            Assert.Equal(new uint[] { 0x11223344, 0x55667788 }, reader.ICode.ReadBlocks(0, 2, new Uid(Uid)));
            Assert.Equal(new uint[] { 0x11223344, 0x55667788 }, reader.ICode.ReadBlocks(0, 2));
        }

        [Fact]
        public void LfTransponders()
        {
            // Only the Em4205 read is parsed below. The write, login, protect and configure calls
            // have no assertion and pass only if their request text matches one of these lines.
            Reader reader = Trace.Open("6100\t6100ABCDEF0123", "6200\t62001122334455", "4400S2021\t4400CAFE", "3600S\t360001",
                "4410S0001\t44101122334455667788", "5410050000BEEF\t54100", "641212345678\t6412", "64130003\t6413",
                "6416040FF\t6416");
            Assert.Equal("ABCDEF0123", new Uid(reader.Unique.GetUid()).ToString());
            Assert.Equal("1122334455", reader.Hitag1.GetUid());
            Assert.Equal("CAFE", reader.Titan.GetUid());
            Assert.True(reader.TemicE555x.Recognize());
            Assert.Equal(new uint[] { 0x11223344, 0x55667788 }, reader.Em4205.Read(0, 2));
            // Write(5, 0xBEEF) must produce "5410050000BEEF": the word address as two hex digits,
            // then the value padded to eight.
            reader.Em4205.Write(5, 0xBEEF);
            reader.Em4205.Login(0x12345678);
            // The two protection flags combine to 3, which is sent as "0003" in the "6413"
            // request.
            reader.Em4205.Protect(Em4205Protection.Word00 | Em4205Protection.Word01);
            reader.Em4205.ConfigureReader(Em4205Coding.Manchester, Em4205DataRate.Rf64, 0xFF);
        }

        [Fact]
        public void Periphery()
        {
            // The time is given in UTC so that the request WriteClock builds can be predicted from
            // the machine's own offset below.
            DateTime time = new DateTime(2026, 12, 10, 12, 15, 30, DateTimeKind.Utc);
            // The expected offset field is 128 plus the local UTC offset in whole hours, as four
            // hex digits. At UTC+1 it is 129, "0081"; at UTC-5 it is 123, "007B". This lets the
            // "102B45" line match on any machine.
            string offset = (128 + (int)TimeZone.CurrentTimeZone.GetUtcOffset(time).TotalHours).ToString("X4");
            Reader reader = Trace.Open("200305\t2003", "2004\t200403", "200800010001\t2008", "200900010000\t2009",
                "200A\t200A30151204101226", "200B30151204101226\t200B", "102B110000\t102B", "102B45" + offset + "\t102B", "E002\tE002",
                "200C\t200C12E4F021", "200D12E4\t200D", "1014\t1014000000000BB8", "200E00\t200E0127", "200F0064\t200F",
                "1026\t10260202010402006400C8");
            PeripheryControl pc = reader.PeripheryControl;
            pc.LedControl(5);
            Assert.Equal(3, pc.ReadDigitalInputs());
            // Output number and state each become four hex digits, so DigitalOutputControl(1, 1)
            // sends "200800010001" and RelayControl(1, 0) sends "200900010000".
            pc.DigitalOutputControl(1, 1);
            pc.RelayControl(1, 0);
            Assert.Equal(new DateTime(2026, 12, 10, 12, 15, 30), pc.ReadClock());
            pc.WriteClock(time);
            // SetAntennaMux sends back the first four digits of the "200C" answer, as "200D12E4".
            MuxStep step = pc.GetAntennaMuxStatus();
            Assert.Equal(2, step.SecondaryCnt);
            pc.SetAntennaMux(step);
            // The last digits of the "1014" answer, 0BB8, are 3000, which is read here as 3.0.
            Assert.Equal(3.0, pc.MeasureSWR());
            int temperature;
            Assert.True(pc.ReadSystemTemperature(out temperature));
            Assert.Equal(21, temperature);
            // Buzzer(100) sends 100 as four hex digits, "0064".
            pc.Buzzer(100);
            // The port configuration ends with the steps 0064 and 00C8, which MilliwatPerPWRStep
            // holds as the decimal texts 100 and 200.
            PortConfiguration ports = pc.GetPortConfiguration();
            Assert.Equal(4, ports.NoAntennas);
            Assert.Equal(new[] { "100", "200" }, ports.MilliwatPerPWRStep);
        }

        [Fact]
        public void TagBuffer()
        {
            // The "1081" answer for item 0 starts with the two digits A0, which ReadItem keeps;
            // hence Substring(2). AddItem takes that value as its first argument and sends
            // "1082A0E2001133".
            Reader reader = Trace.Open("1080\t10800001", "10810000\t1081A0E2001122", "1082A0E2001133\t1082", "1083\t1083", "1084\t1084");
            Assert.Equal(1, reader.Tagbuffer.GetItemCount());
            Assert.Equal("E2001122", reader.Tagbuffer.ReadItem(0).Substring(2));
            reader.Tagbuffer.AddItem(0xA0, "E2001133");
            reader.Tagbuffer.Clear();
            reader.Tagbuffer.Freeze();
        }

        [Fact]
        public void SmartReadSrpStyle()
        {
            // SetConfiguration writes the five bytes in chunks of at most four. Each write is
            // "1069", then offset and length as four hex digits each, then the data: first offset
            // 0000 with length 0004, then offset 0004 with length 0001 and the last byte 23.
            Reader reader = Trace.Open("10031068\t100301", "1068\t1068ABCDEF0123", "106900000004ABCDEF01\t106901",
                "10690004000123\t106900", "1076\t1076CFG1", "1077CFG2\t1077CFG2", "1074\t1074");
            Assert.Equal("ABCDEF0123", reader.SmartRead.GetConfiguration());
            Assert.True(reader.SmartRead.SetConfiguration("ABCDEF0123"));
            Assert.Equal("CFG1", reader.SmartRead.QueryConfiguration());
            Assert.Equal("CFG2", reader.SmartRead.SwitchConfiguration("CFG2"));
            reader.SmartRead.Suspend();
            reader.SmartRead.Resume();
        }

        [Fact]
        public void FifoFirmwareAndBluetooth()
        {
            // The name field is the two-hex-digit character codes of the firmware name,
            // zero-padded to 32 digits (16 bytes); the author field is padded the same way to 16
            // digits.
            string name = string.Concat("SIL9300".Select(c => ((int)c).ToString("X2"))).PadRight(32, '0');
            string author = string.Concat("QB".Select(c => ((int)c).ToString("X2"))).PadRight(16, '0');
            // The header, built field by field, is the whole "E018C" answer. Its zero runs are
            // fields left empty, and the assertions read name, version and author back out of it.
            string header = "E018" + new string('0', 20) + "00" + "00" + "0105" + "0042" + new string('0', 24) + name + new string('0', 104) + author;
            // Requests prefixed "BBBB" go to the Bluetooth base station; its "102D" and "1019"
            // answers give the name and serial asserted below.
            Reader reader = Trace.Open("1078\t107800000100", "1079\t10790000000A", "107A0010\t107AABCD", "107BAB\t107B", "107C0010\t107CABCD",
                "107D\t107D", "E018C\t" + header, "BBBB102D\t102DSBS1000/2.01", "BBBB1019\t101922010007", "103EF\t103E01");
            // The sizes are hex: "00000100" gives 256 and "0000000A" gives 10.
            Assert.Equal(256u, reader.Fifo.GetTotalSize());
            Assert.Equal(10u, reader.Fifo.GetUsedSize());
            // Read(16) sends the length as "0010" and returns the whole answer text, function code
            // included.
            Assert.Equal("107AABCD", reader.Fifo.Read(16));
            reader.Fifo.Write("AB");
            Assert.Equal("107CABCD", reader.Fifo.Peek(16));
            reader.Fifo.Discard();
            Assert.Equal("SIL9300", reader.Firmware.RunningMainName);
            Assert.Equal("1.5", reader.Firmware.RunningMainVersion);
            Assert.Equal("QB", reader.Firmware.RunningMainAuthor);
            Assert.False(reader.Firmware.HasRunningInterfaceFW);
            Assert.Equal("SBS1000", reader.Bluetooth.BaseStationName);
            Assert.Equal("22010007", reader.Bluetooth.BaseStationSerialNumber.ToString());
            Assert.True(reader.Bluetooth.IsConnected());
        }

        [Fact]
        public void BaseStationNameWithoutBaseStationInfo()
        {
            // A missing base-station answer, which fails as an unknown request, and an empty
            // "102D" answer must both give a null name rather than throw.
            Assert.Null(Trace.Open().Bluetooth.BaseStationName);
            Assert.Null(Trace.Open("BBBB102D\t102D", "BBBB1019\t101922010007").Bluetooth.BaseStationName);
        }

        [Fact]
        public void GetPortsListsSerialPorts()
        {
            Device[] ports = Reader.GetPorts(ConnectionType.Serial);
            // Both sides are sorted because GetPorts need not list ports in the order GetPortNames
            // gives them.
            Assert.Equal(System.IO.Ports.SerialPort.GetPortNames().OrderBy(p => p), ports.Select(d => d.Port).OrderBy(p => p));
            Assert.All(ports, d => Assert.Equal(ConnectionType.Serial, d.Type));
        }

        [Fact]
        public void LogHoldsRequestsAndAnswers()
        {
            // The log is expected on the Desktop; the folder is created first so that writing the
            // empty file cannot fail where no Desktop folder exists.
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string path = Path.Combine(desktop, "quabera.dll.log");
            Directory.CreateDirectory(desktop);
            File.WriteAllText(path, "");
            Reader reader = Trace.Open("1019\t101922490042");
            try
            {
                reader.logwriter.Clear();
                reader.SystemControl.ReadSerial();
                // ReadWrite sharing lets the file be read while the reader's log writer may still
                // hold it open. Because . does not match a line break, the pattern needs the RX
                // line with the whole answer to come right after the TX line.
                using (StreamReader log = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    Assert.Matches("TX > 1019\\n.*RX < 101922490042", log.ReadToEnd());
            }
            finally
            {
                // The file is deleted and the writer cleared even when the assertion fails.
                File.Delete(path);
                reader.logwriter.Clear();
            }
        }
    }
}

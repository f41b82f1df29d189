/*
 * Runs the Reader over TCP against FakeReader on the loopback address. FakeReader's lines can
 * answer a repeated request differently each time, carry several frames for one request, or hold
 * broken frames. It records each request uppercased, so tests check what was sent through
 * Requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Quabera.Tests
{
    /// <summary>
    /// Jobs over TCP, and those whose reader answers a repeated request differently each time.
    /// </summary>
    public class TcpTests
    {
        [Fact]
        public void OpenOverTcpWithAddressAndHostString()
        {
            // The IPAddress constructor takes no port, so the listener is put on 10001, the port
            // that constructor is expected to use. Tests in the assembly do not run in parallel,
            // which keeps the fixed port free.
            using (FakeReader fake = new FakeReader(10001, Trace.DeviceInfo))
            {
                Reader reader = new Reader(IPAddress.Loopback);
                Assert.Equal("SIL9300", reader.Name);
                Assert.Equal(ConnectionType.TcpIp, reader.ConnectionType);
                reader.Close();
                Assert.False(reader.IsConnected);
            }
            using (FakeReader fake = new FakeReader(Trace.DeviceInfo))
            {
                Reader reader = new Reader(fake.Address);
                Assert.Equal("1.05", reader.Version);
            }
        }

        [Fact]
        public void RealTimeInventoryReportsTagsThenCount()
        {
            string epc = "3000E20000112233445566778899";
            // One request is answered with two whole frames: first the tags, then a frame with a
            // zero count.
            using (FakeReader fake = new FakeReader(Trace.DeviceInfo,
                "8F3CS\t" + Trace.Frame("8F3C000002" + epc + epc.Replace("99", "AA")) + Trace.Frame("8F3C000000")))
            {
                Reader reader = fake.Open();
                List<string> tags = new List<string>();
                int finished = -1;
                reader.RealTimeInventoryTag += tag => tags.Add(tag.Uid.ToString());
                reader.RealTimeInventoryFinished += count => finished = count;
                // The assertions right after StopRealTimeInventory expect both events to have
                // fired by then, and finished to hold 2 although the closing frame carries 0.
                reader.Gen2.StartRealTimeInventory(false);
                reader.Gen2.StopRealTimeInventory();
                Assert.Equal(new[] { epc, epc.Replace("99", "AA") }, tags);
                Assert.Equal(2, finished);
            }
        }

        [Fact]
        public void SmartReadIniStyle()
        {
            // "10031068" answered 00 makes SmartRead use the INI file requests. The three "1093"
            // lines are answered in turn, the empty one last, and GetConfiguration joins their
            // contents. In SetConfiguration, CFG1 can only come from the S_NAME line, so the
            // "1094" file name is taken from the content. Later "1077" requests keep getting CFG1,
            // since the last answer repeats.
            using (FakeReader fake = new FakeReader(Trace.DeviceInfo, "10031068\t100300", "10031093\t100301", "1092SMART/CFG1.INI\t1092",
                "1093\t1093[ID]\n", "1093\t1093S_NAME=\"CFG1\"\n", "1093\t1093", "1094SMART/CFG1.INI\t1094", "1095*\t1095",
                "1076\t1076CFG1", "1077\t1077CFG2", "1077\t1077CFG1"))
            {
                Reader reader = fake.Open();
                Assert.Equal("[ID]\nS_NAME=\"CFG1\"\n", reader.SmartRead.GetConfiguration("CFG1"));
                Assert.True(reader.SmartRead.SetConfiguration(new List<string> { "[ID]", "S_NAME=\"CFG1\"" }));
                // Each line is written by its own "1095" request with "\n" appended.
                Assert.Contains("1095S_NAME=\"CFG1\"\n", fake.Requests);
                Assert.Equal(new[] { "CFG2", "CFG1" }, reader.SmartRead.GetConfigurations());
            }
        }

        [Fact]
        public void ErrorAnswers()
        {
            string syn = "\u0016\u0002101905\u0003";
            // FakeReader sends a SYN-led answer as it stands, so its checksum is added here; the
            // error code 05 is expected as InvalidParameterValue.
            using (FakeReader fake = new FakeReader(Trace.DeviceInfo, "1019\t" + syn + (char)syn.Aggregate(0, (sum, c) => sum ^ c),
                "1004\t" + Trace.Frame("100400040800").Remove(15) + "X", "1080\t10810001", "107D\t"))
            {
                Reader reader = fake.Open();
                Assert.Equal(StxEtxError.InvalidParameterValue, Assert.Throws<StxEtxException>(() => reader.SystemControl.ReadSerial()).Code);
                Assert.Throws<StxEtxChecksumException>(() => reader.SystemControl.GetSupportedTagTypes());
                StxEtxFunctionMismatchException mismatch = Assert.Throws<StxEtxFunctionMismatchException>(() => reader.Tagbuffer.GetItemCount());
                Assert.Equal(0x1081, mismatch.Received);
                // A short timeout makes the unanswered Discard fail quickly.
                reader.ReadTimeout = 300;
                Assert.Throws<TimeoutException>(() => reader.Fifo.Discard());
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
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
            using (FakeReader fake = new FakeReader(10001))
            {
                Reader reader = new Reader(IPAddress.Loopback);
                Assert.Equal("SIL9300", reader.Name);
                Assert.Equal(ConnectionType.TcpIp, reader.ConnectionType);
                reader.Close();
                Assert.False(reader.IsConnected);
            }
            using (FakeReader fake = new FakeReader())
            {
                Reader reader = new Reader("127.0.0.1:" + fake.Port);
                Assert.Equal("1.05", reader.Version);
            }
        }

        [Fact]
        public void RealTimeInventoryReportsTagsThenCount()
        {
            string epc = "3000E20000112233445566778899";
            using (FakeReader fake = new FakeReader())
            {
                fake.Answer("8F3CS", Trace.Frame("8F3C000002" + epc + epc.Replace("99", "AA")) + Trace.Frame("8F3C000000"));
                Reader reader = new Reader("127.0.0.1:" + fake.Port);
                List<string> tags = new List<string>();
                int finished = -1;
                reader.RealTimeInventoryTag += tag => tags.Add(tag.Uid.ToString());
                reader.RealTimeInventoryFinished += count => finished = count;
                reader.Gen2.StartRealTimeInventory(false);
                reader.Gen2.StopRealTimeInventory();
                Assert.Equal(new[] { epc, epc.Replace("99", "AA") }, tags);
                Assert.Equal(2, finished);
            }
        }

        [Fact]
        public void SmartReadIniStyle()
        {
            using (FakeReader fake = new FakeReader())
            {
                fake.Answer("10031068", Trace.Frame("100300")).Answer("10031093", Trace.Frame("100301"))
                    .Answer("1092SMART/CFG1.INI", Trace.Frame("1092"))
                    .Answer("1093", Trace.Frame("1093[ID]\n"), Trace.Frame("1093S_NAME=\"CFG1\"\n"), Trace.Frame("1093"))
                    .Answer("1094SMART/CFG1.INI", Trace.Frame("1094")).Answer("1095[ID]\n", Trace.Frame("1095"))
                    .Answer("1095S_NAME=\"CFG1\"\n", Trace.Frame("1095"))
                    .Answer("1076", Trace.Frame("1076CFG1")).Answer("1077", Trace.Frame("1077CFG2"), Trace.Frame("1077CFG1"));
                Reader reader = new Reader("127.0.0.1:" + fake.Port);
                string config = reader.SmartRead.GetConfiguration("CFG1");
                Assert.Equal("[ID]\nS_NAME=\"CFG1\"\n", config);
                Assert.True(reader.SmartRead.SetConfiguration(new List<string> { "[ID]", "S_NAME=\"CFG1\"" }));
                Assert.Equal(new[] { "CFG2", "CFG1" }, reader.SmartRead.GetConfigurations());
            }
        }

        [Fact]
        public void ErrorAnswers()
        {
            using (FakeReader fake = new FakeReader())
            {
                string syn = "\u0016\u00021019" + "05\u0003";
                fake.Answer("1019", syn + (char)syn.Aggregate(0, (sum, c) => sum ^ c))
                    .Answer("1004", Trace.Frame("100400040800").Remove(15) + "X")
                    .Answer("1080", Trace.Frame("10810001"));
                Reader reader = new Reader("127.0.0.1:" + fake.Port);
                Assert.Equal(StxEtxError.InvalidParameterValue, Assert.Throws<StxEtxException>(() => reader.SystemControl.ReadSerial()).Code);
                Assert.Throws<StxEtxChecksumException>(() => reader.SystemControl.GetSupportedTagTypes());
                StxEtxFunctionMismatchException mismatch = Assert.Throws<StxEtxFunctionMismatchException>(() => reader.Tagbuffer.GetItemCount());
                Assert.Equal(0x1081, mismatch.Received);
                reader.ReadTimeout = 300;
                Assert.Throws<TimeoutException>(() => reader.Fifo.Discard());
            }
        }
    }
}

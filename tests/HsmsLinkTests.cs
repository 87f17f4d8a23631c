/*
 * Exercises two lannonix_SECS over loopback, mostly through HsmsPair and its event logs. The tests
 * cover selection from either start order, a primary and its reply with T3 timing, and link tests
 * in both directions. They also cover framing of joined and split TCP writes from a raw socket
 * acting as host, disconnects, the log files, and the checks done at Initialize and Start. Bodies
 * are built with DataItemOut, and the timing tests change ReplyTimeout after the link is up.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using LANNONIX;
using Xunit;

namespace LANNONIX.Tests
{
    public class HsmsLinkTests
    {
        /// <summary>
        /// Builds L[2] &lt;A "abc"&gt; &lt;U4 5&gt;, with each DataItemOut appending one item
        /// header and its data to a body that starts as null.
        /// </summary>
        private static byte[] Body()
        {
            lannonix_SECS codec = new lannonix_SECS();
            object body = null, value = null;
            codec.DataItemOut(ref body, 2, SECSII_DATA_TYPE.LIST_TYPE, ref value);
            value = "abc";
            codec.DataItemOut(ref body, 3, SECSII_DATA_TYPE.ASCII_TYPE, ref value);
            value = new uint[] { 5 };
            codec.DataItemOut(ref body, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref value);
            return (byte[])body;
        }

        private static string TempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "hsms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        private static string ReadLog(string folder, string kind)
        {
            // Single demands exactly one log file of that kind in the folder. The file is opened
            // with ReadWrite sharing so reading works even if the writer still holds it open.
            string file = Directory.GetFiles(folder, "log_" + kind + "_*").Single();
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void BothSidesConnectThroughSelect()
        {
            using (HsmsPair pair = new HsmsPair())
            {
                // The host starts first: it retries until the equipment listens.
                Assert.Equal(1, pair.Host.Initialize());
                // Start returns 1 here although nothing is listening yet.
                Assert.Equal(1, pair.Host.Start());
                Thread.Sleep(500);
                Assert.Equal(1, pair.Equipment.Initialize());
                Assert.Equal(1, pair.Equipment.Start());
                pair.EquipmentEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_CONNECTED);
                pair.HostEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_CONNECTED);
            }
        }

        [Fact]
        public void PrimaryArrivesWholeAndItsReplyComesBack()
        {
            using (HsmsPair pair = new HsmsPair())
            {
                byte[] body = Body();
                int sb = 0;
                // Before Connect the send returns 0. After it the send returns 1 and sb is filled
                // with the system bytes the message was given.
                Assert.Equal(0, pair.Equipment.SendSECSIIMessage(1, 1, 1, ref sb, body));
                pair.Connect();
                // This is set after Start and still takes effect: a T3 of 1 s would fire within
                // the 2.5 s wait below unless the reply ends it.
                pair.Equipment.ReplyTimeout = 1;
                Assert.Equal(1, pair.Equipment.SendSECSIIMessage(1, 1, 1, ref sb, body));

                SecsEvent sent = pair.EquipmentEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_SEND_MSG);
                Assert.Equal(sb, sent.SystemBytes);
                SecsEvent got = pair.HostEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_RECV_MSG);
                Assert.Equal(new[] { 1, 1, 1, sb }, new[] { got.S, got.F, got.W, got.SystemBytes });
                Assert.Equal(body, got.Body);

                // Replying with the received system bytes makes this S1F2 the answer to the
                // pending primary, so the equipment side gets it with its own sb.
                int replySb = got.SystemBytes;
                pair.Host.SendSECSIIMessage(1, 2, 0, ref replySb, new byte[] { 0x01, 0x00 });
                SecsEvent reply = pair.EquipmentEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_RECV_MSG);
                Assert.Equal(new[] { 1, 2, 0, sb }, new[] { reply.S, reply.F, reply.W, reply.SystemBytes });
                Thread.Sleep(2500);
                Assert.False(pair.EquipmentEvents.Any(e => e.Id == EVENT_ID.QS_EVENT_REPLY_TIMEOUT));
            }
        }

        [Fact]
        public void PrimaryWithoutReplyTimesOutAfterT3()
        {
            using (HsmsPair pair = new HsmsPair())
            {
                pair.Connect();
                pair.Equipment.ReplyTimeout = 1;
                int sb = 0;
                DateTime sentAt = DateTime.UtcNow;
                pair.Equipment.SendSECSIIMessage(1, 1, 1, ref sb, null);

                SecsEvent timeout = pair.EquipmentEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_REPLY_TIMEOUT);
                Assert.Contains("[T3 Timeout] SystemBytes=" + sb, timeout.Text);
                // The event is stamped when recorded, and 900 ms leaves room for timer granularity
                // under the 1 s T3.
                Assert.True((timeout.At - sentAt).TotalMilliseconds >= 900);
            }
        }

        [Fact]
        public void LinkTestsPassBothWaysWithoutT6Timeout()
        {
            string folder = TempFolder();
            // A link test period of 1 s and a 3.5 s wait give each side several link tests, while
            // ControlTimeout is 5 s in HsmsPair.
            using (HsmsPair pair = new HsmsPair(1, folder))
            {
                pair.Connect();
                Thread.Sleep(3500);
                Assert.False(pair.EquipmentEvents.Any(e => e.Id == EVENT_ID.QS_EVENT_REPLY_TIMEOUT));
                Assert.False(pair.HostEvents.Any(e => e.Id == EVENT_ID.QS_EVENT_REPLY_TIMEOUT));
            }
            // The logs are read after Dispose has stopped both sides. Each side's log shows it
            // both sending link tests and answering them.
            foreach (string kind in new[] { "HSSS", "HSSC" })
            {
                string log = ReadLog(folder, kind);
                Assert.Contains("Send [LINKTEST.req]", log);
                Assert.Contains("Recieve [LINKTEST.req]", log);
                Assert.Contains("Send [LINKTEST.rsp]", log);
                Assert.Contains("Recieve [LINKTEST.rsp]", log);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MessagesJoinedOrSplitInTcpArriveWhole()
        {
            using (HsmsPair pair = new HsmsPair())
            using (TcpClient host = new TcpClient())
            {
                Assert.Equal(1, pair.Equipment.Initialize());
                Assert.Equal(1, pair.Equipment.Start());
                // The raw client acts as host, and a 5 s receive timeout makes Read fail instead
                // of hanging.
                host.ReceiveTimeout = 5000;
                host.Connect("127.0.0.1", pair.Port);
                NetworkStream stream = host.GetStream();
                // A 4-byte length of 10 and a header only: this is an HSMS Select request,
                // answered before data messages are taken. Byte 9, the header's session type, is 2
                // in the Select response.
                stream.Write(new byte[] { 0, 0, 0, 10, 0xFF, 0xFF, 0, 0, 0, 1, 0, 0, 0, 1 }, 0, 14);
                byte[] rsp = new byte[14];
                Assert.Equal(14, stream.Read(rsp, 0, 14));
                Assert.Equal(2, rsp[9]);

                // Two frames arrive in one write, each a 4-byte length and a 10-byte header whose
                // last four bytes are the system bytes (100 and 101). The second carries a 5-byte
                // body, so its length is 15. The stream byte's high bit is W, as the asserts show:
                // 0x81 gives S1 with W=1.
                byte[] joined = {
                    0, 0, 0, 10, 0, 0, 0x81, 1, 0, 0, 0, 0, 0, 100,
                    0, 0, 0, 15, 0, 0, 0x02, 3, 0, 0, 0, 0, 0, 101, 0x41, 3, (byte)'a', (byte)'b', (byte)'c' };
                stream.Write(joined, 0, joined.Length);
                SecsEvent first = pair.EquipmentEvents.WaitFor(e => e.SystemBytes == 100);
                SecsEvent second = pair.EquipmentEvents.WaitFor(e => e.SystemBytes == 101);
                Assert.Equal(new[] { 1, 1, 1 }, new[] { first.S, first.F, first.W });
                Assert.Equal(new[] { 2, 3, 0 }, new[] { second.S, second.F, second.W });
                Assert.Equal(new byte[] { 0x41, 3, (byte)'a', (byte)'b', (byte)'c' }, second.Body);

                byte[] split = { 0, 0, 0, 14, 0, 0, 0x86, 11, 0, 0, 0, 0, 0, 102, 0xA5, 2, 7, 8 };
                // The first write ends 5 bytes into the header. The 300 ms pause is far under the
                // 5 s InterCharacterTimeout, so the two parts arrive as one message.
                stream.Write(split, 0, 9);
                Thread.Sleep(300);
                stream.Write(split, 9, split.Length - 9);
                SecsEvent whole = pair.EquipmentEvents.WaitFor(e => e.SystemBytes == 102);
                Assert.Equal(new[] { 6, 11, 1 }, new[] { whole.S, whole.F, whole.W });
                Assert.Equal(new byte[] { 0xA5, 2, 7, 8 }, whole.Body);
                // The equipment side sees the socket closing as a disconnect.
                host.Close();
                pair.EquipmentEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_DISCONNECTED);
            }
        }

        [Fact]
        public void StopSeparatesAndThePeerDisconnects()
        {
            using (HsmsPair pair = new HsmsPair())
            {
                pair.Connect();
                // Stop is bounded so that a hang fails the test rather than stalling it.
                HsmsPair.Bounded(pair.Host.Stop);
                pair.EquipmentEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_DISCONNECTED);
            }
        }

        [Fact]
        public void CommunicationLogHoldsMessagesAndSml()
        {
            string folder = TempFolder();
            using (HsmsPair pair = new HsmsPair(60, folder))
            {
                pair.Connect();
                int sb = 0;
                pair.Host.SendSECSIIMessage(1, 1, 1, ref sb, Body());
                pair.EquipmentEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_RECV_MSG);
                // A 6-byte body makes a frame of 20 bytes, a whole number of log lines.
                pair.Equipment.SendSECSIIMessage(1, 2, 0, ref sb, new byte[] { 0x01, 0x02, 0x41, 0x00, 0x41, 0x00 });
                pair.HostEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_RECV_MSG);
            }
            // This is the equipment side's log, which shows the S1F1W it received and the S1F2 it
            // sent, each in SML form.
            string log = ReadLog(folder, "HSSS");
            Assert.Contains("Recieve SECS-II Message", log);
            Assert.Contains("S1F1W", log);
            Assert.Contains("<A [3] \"abc\">", log);
            Assert.Contains("<U4[1]  5>", log);
            Assert.Contains("Send SECS-II Message", log);
            Assert.Contains("S1F2", log);
            Assert.Contains("<L [2]  <A [0] \"\">  <A [0] \"\">>", log);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void InitializeNeedsTheAddressOfItsMode()
        {
            // Passive mode needs szLocalIP and active mode needs szRemoteIP. With only the other
            // address set, Initialize throws ArgumentNullException.
            lannonix_SECS passive = new lannonix_SECS { HSMS_Connect_Mode = HSMS_COMM_MODE.HSMS_PASSIVE_MODE, szRemoteIP = "127.0.0.1" };
            Assert.Throws<ArgumentNullException>(() => passive.Initialize());
            lannonix_SECS active = new lannonix_SECS { HSMS_Connect_Mode = HSMS_COMM_MODE.HSMS_ACTIVE_MODE, szLocalIP = "127.0.0.1" };
            Assert.Throws<ArgumentNullException>(() => active.Initialize());
        }

        [Fact]
        public void DisabledPassiveStartDoesNotListenUntilEnabled()
        {
            using (HsmsPair pair = new HsmsPair())
            {
                Assert.Equal(1, pair.Equipment.Initialize());
                // When disabled before Start, Start returns 0 and nothing listens, so a connect is
                // refused. After EnableComm the same initialized object starts and accepts.
                pair.Equipment.DisableComm();
                Assert.Equal(0, pair.Equipment.Start());
                using (TcpClient refused = new TcpClient())
                    Assert.Throws<SocketException>(() => refused.Connect("127.0.0.1", pair.Port));

                pair.Equipment.EnableComm();
                Assert.Equal(1, pair.Equipment.Start());
                using (TcpClient accepted = new TcpClient())
                    accepted.Connect("127.0.0.1", pair.Port);
            }
        }
    }
}

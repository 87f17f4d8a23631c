/*
 * Checks GemHost over a live HSMS link. GemLink wires it to the equipment side of an HsmsPair, so
 * a test can issue process-program commands and read the stream 7 primaries the host side
 * receives. A test can also have the host send stream 7 replies and collect the PPEvents they
 * raise. Other tests use a GemHost over a link that is never started, to see what
 * lannonixInitialize returns for different folders and what the message, SV and EC calls return.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using LANNONIX;
using Xunit;

namespace LANNONIX.Tests
{
    /// <summary>
    /// A GemHost joined to the passive side of an HsmsPair as an equipment application joins
    /// them, initialized on the shipped configuration, with the host side connected.
    /// </summary>
    public sealed class GemLink : IDisposable
    {
        public static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config") + Path.DirectorySeparatorChar;
        public readonly HsmsPair Pair = new HsmsPair();
        public readonly GemHost Gem;
        /// <summary>
        /// PPEvent can fire on another thread, so a blocking collection lets a test wait for it
        /// with TryTake.
        /// </summary>
        public readonly BlockingCollection<Tuple<PP_TYPE, string>> PPEvents = new BlockingCollection<Tuple<PP_TYPE, string>>();

        public GemLink()
        {
            Gem = new GemHost(Pair.Equipment);
            // Every equipment event goes to lannonixProcMessage, not only received messages, and
            // its result is dropped.
            Pair.Equipment.QSEvent += (lID, lMsgID, S, F, W_Bit, ulSystemBytes, RawData, Head, pEventText) =>
                Gem.lannonixProcMessage(lID, (int)lMsgID, S, F, W_Bit, ulSystemBytes, ref RawData, ref Head, pEventText);
            // Whatever GemHost sends leaves by the equipment side, so the host side receives it.
            Gem.CGEvent += (lID, S, F, W_Bit, SystemBytes, RawData, Length) =>
                Pair.Equipment.SendSECSIIMessage(S, F, W_Bit, ref SystemBytes, RawData);
            Gem.PPEvent += (MsgID, PPID) => PPEvents.Add(Tuple.Create(MsgID, PPID));
            // The shipped folder gives 149 in every test here. After it an S1F1W still gets
            // GEM_NOT_READY, yet the stream 7 commands and replies tested below work.
            Assert.Equal(149, Gem.lannonixInitialize(Shipped));
            Pair.Connect();
        }

        /// <summary>Runs a process-program command and returns the primary the host received.</summary>
        public SecsEvent Command(int cmdId, int function, string ppid = "SAMPLE")
        {
            object param = ppid;
            object unused;
            Assert.Equal(0, Gem.Command(cmdId, ref param, out unused));
            // WaitFor returns the first match ever recorded, so a second command with the same
            // function would get the first one's message back.
            return Pair.HostEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_RECV_MSG && e.S == 7 && e.F == function);
        }

        public object Item(byte[] body, ref int offset, SECSII_DATA_TYPE type)
        {
            object raw = body, value = null;
            int len = 0;
            // DataItemIn returns the offset after the item, or 0 when the item there is not of the
            // type asked for.
            offset = Pair.Host.DataItemIn(ref raw, offset, type, ref len, ref value);
            Assert.NotEqual(0, offset);
            return value;
        }

        public void Dispose()
        {
            Gem.lannonixClose();
            Pair.Dispose();
        }
    }

    public class GemHostTests
    {
        private static readonly string SampleProgram = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "PP", "SAMPLE.txt");

        [Fact]
        public void InitializeReadsTheShippedConfigurationUpToTheHiddenDataFiles()
        {
            GemHost gem = new GemHost(new lannonix_SECS());
            string folder = Path.Combine(Path.GetTempPath(), "gem-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The same GemHost is initialized three times: an empty folder gives 101, the
            // top-level shipped files without their subfolders give 120, and the shipped folder
            // itself gives 149.
            Assert.Equal(101, gem.lannonixInitialize(folder + Path.DirectorySeparatorChar));
            // With Spooling=1, the shipped files without Spool_Data fail the spool setup.
            foreach (string file in Directory.GetFiles(GemLink.Shipped))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            Assert.Equal(120, gem.lannonixInitialize(folder + Path.DirectorySeparatorChar));
            Directory.Delete(folder, true);
            Assert.Equal(149, gem.lannonixInitialize(GemLink.Shipped));
        }

        [Fact]
        public void NothingIsServedBeforeASuccessfulInitialization()
        {
            GemHost gem = new GemHost(new lannonix_SECS());
            Assert.Equal(149, gem.lannonixInitialize(GemLink.Shipped));
            object raw = null, head = null, value;
            SV_DATA_TYPE svFormat;
            EC_DATA_TYPE ecFormat;
            // On a link that is never started, an S1F1W gets GEM_NOT_READY and each SV and EC call
            // returns 10.
            Assert.Equal(PROCESS_MSG_RESULT.GEM_NOT_READY, gem.lannonixProcMessage(0, 1, 1, 1, 1, 0, ref raw, ref head, ""));
            Assert.Equal(10, gem.lannonixGetSV(3, out svFormat, out value));
            Assert.Equal(10, gem.lannonixUpdateSV(3, "x"));
            Assert.Equal(10, gem.lannonixUpdateEC(7, 1));
            Assert.Equal(10, gem.lannonixGetEC(7, out ecFormat, out value));
        }

        [Fact]
        public void DeviceIdCheckAnswersOnlyAnotherDevicesMessageWithS9F1()
        {
            string folder = Path.Combine(Path.GetTempPath(), "gem-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            foreach (string file in Directory.GetFiles(GemLink.Shipped, "*", SearchOption.AllDirectories))
            {
                // Cutting the shipped prefix off each path keeps the subfolder layout, so only the
                // device ID check differs from the shipped configuration.
                string copy = folder + file.Substring(GemLink.Shipped.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            File.WriteAllText(folder + "GEM_Para.ini", File.ReadAllText(folder + "GEM_Para.ini").Replace("CheckDeviceID=0", "CheckDeviceID=1"));
            GemHost gem = new GemHost(new lannonix_SECS());
            int s9f1 = 0;
            // Counts the S9F1 messages GemHost hands to CGEvent; the link is never started.
            gem.CGEvent += (lID, S, F, W_Bit, SystemBytes, RawData, Length) => s9f1 += S == 9 && F == 1 ? 1 : 0;
            Assert.Equal(149, gem.lannonixInitialize(folder));

            // Both are 10-byte HSMS headers of S1F1W that differ in the device ID in their first
            // two bytes (0 against 5) and in their system bytes. Device 0 gets GEM_NOT_READY and
            // no S9F1, while device 5 gets PROCESS_OK and one S9F1.
            object raw = null, own = new byte[] { 0, 0, 0x81, 1, 0, 0, 0, 0, 0, 1 }, other = new byte[] { 0, 5, 0x81, 1, 0, 0, 0, 0, 0, 2 };
            Assert.Equal(PROCESS_MSG_RESULT.GEM_NOT_READY, gem.lannonixProcMessage(0, 1, 1, 1, 1, 1, ref raw, ref own, ""));
            Assert.Equal(0, s9f1);
            Assert.Equal(PROCESS_MSG_RESULT.PROCESS_OK, gem.lannonixProcMessage(0, 1, 1, 1, 1, 2, ref raw, ref other, ""));
            Assert.Equal(1, s9f1);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoadInquireSendsS7F1WithTheProgramLength()
        {
            using (GemLink link = new GemLink())
            {
                SecsEvent inquire = link.Command(11, 1);
                Assert.Equal(1, inquire.W);
                // Offset 2 skips the list header, and the list's items are the PPID and the
                // program file's size in bytes.
                int at = 2;
                Assert.Equal("SAMPLE", link.Item(inquire.Body, ref at, SECSII_DATA_TYPE.ASCII_TYPE));
                Assert.Equal(new uint[] { (uint)new FileInfo(SampleProgram).Length }, link.Item(inquire.Body, ref at, SECSII_DATA_TYPE.UINT_4_TYPE));
            }
        }

        [Fact]
        public void UnformattedSendCarriesTheProgramOrRefusesAMissingOne()
        {
            using (GemLink link = new GemLink())
            {
                SecsEvent send = link.Command(12, 3);
                int at = 2;
                Assert.Equal("SAMPLE", link.Item(send.Body, ref at, SECSII_DATA_TYPE.ASCII_TYPE));
                // The whole file's text goes out as one ASCII item.
                Assert.Equal(File.ReadAllText(SampleProgram), link.Item(send.Body, ref at, SECSII_DATA_TYPE.ASCII_TYPE));

                object missing = "MISSING";
                object unused;
                // A PPID with no program file gives 1 rather than 0.
                Assert.Equal(1, link.Gem.Command(12, ref missing, out unused));
            }
        }

        [Theory]
        [InlineData(13, 5)]
        [InlineData(15, 25)]
        public void ProgramRequestSendsThePpid(int command, int function)
        {
            using (GemLink link = new GemLink())
            {
                SecsEvent request = link.Command(command, function);
                Assert.Equal(1, request.W);
                int at = 0;
                // For S7F5 and S7F25 the body is the bare PPID item, with no list around it.
                Assert.Equal("SAMPLE", link.Item(request.Body, ref at, SECSII_DATA_TYPE.ASCII_TYPE));
            }
        }

        [Theory]
        [InlineData(2, new byte[] { 0x21, 1, 4 }, PP_TYPE.PP_INQUIRE_GRANT, "4")]
        [InlineData(4, new byte[] { 0x21, 1, 2 }, PP_TYPE.PP_SEND_ACK, "2")]
        [InlineData(24, new byte[] { 0xA5, 1, 3 }, PP_TYPE.PP_SEND_ACK, "3")]
        [InlineData(6, new byte[] { 0x01, 2, 0x41, 6, 83, 65, 77, 80, 76, 69, 0x41, 1, 88 }, PP_TYPE.PP_REQUEST_RESULT, "")]
        [InlineData(26, new byte[] { 0x01, 4, 0x41, 6, 83, 65, 77, 80, 76, 69, 0x41, 0, 0x41, 0, 0x01, 0 }, PP_TYPE.PP_REQUEST_RESULT, "")]
        public void HostRepliesOfStream7BecomePPEvents(int function, byte[] body, PP_TYPE kind, string text)
        {
            using (GemLink link = new GemLink())
            {
                // The system bytes are arbitrary, and W is 0, as for a reply.
                int sb = 77;
                // A one-byte acknowledgement becomes its value as decimal text. F24 carries it in
                // another item format than F2 and F4, with the same result. The F6 and F26 results
                // give empty text.
                link.Pair.Host.SendSECSIIMessage(7, function, 0, ref sb, body);
                Tuple<PP_TYPE, string> raised;
                // Waits up to 5 s for the equipment side to process the message and raise the
                // event.
                Assert.True(link.PPEvents.TryTake(out raised, 5000), "no PPEvent");
                Assert.Equal(Tuple.Create(kind, text), raised);
            }
        }
    }
}

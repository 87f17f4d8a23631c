/*
 * Runs an equipment console program: a passive lannonix_SECS listens on the address and port from
 * the command line, and a GemHost built on it gets each of its events through QSEvent. GemHost's
 * own outgoing messages go back out through the same link via CGEvent. The GEM side is initialized
 * from the config folder beside the executable before the link is initialized and started. Enter
 * then stops and destroys the link and closes the GEM side.
 */
using System;
using System.IO;
using System.Threading;
using LANNONIX;

namespace Equipment
{
    /// <summary>
    /// A short equipment application: it joins lannonix_SECS (passive, on the address and port
    /// given on the command line) and GemHost as an application does, and prints their events.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // lannonix_SECS posts its events through the context it finds at construction.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // int.Parse throws on a non-numeric second argument, before anything starts.
            lannonix_SECS secs = new lannonix_SECS
            {
                HSMS_Connect_Mode = HSMS_COMM_MODE.HSMS_PASSIVE_MODE,
                szLocalIP = args.Length > 0 ? args[0] : "127.0.0.1",
                nLocalPort = args.Length > 1 ? int.Parse(args[1]) : 5000,
                ReplyTimeout = 45,
                ControlTimeout = 10,
                InterCharacterTimeout = 5,
                lLinkTestPeriod = 30,
                lLogEnable = 1,
                HSMS_LogPath = Path.Combine(Environment.CurrentDirectory, "Log")
            };
            GemHost gem = new GemHost(secs);
            secs.QSEvent += (lID, lMsgID, S, F, W_Bit, ulSystemBytes, RawData, Head, pEventText) =>
            {
                Console.WriteLine("{0} S{1}F{2} W={3} SB={4} {5}", lMsgID, S, F, W_Bit, ulSystemBytes, pEventText);
                PROCESS_MSG_RESULT result = gem.lannonixProcMessage(lID, (int)lMsgID, S, F, W_Bit, ulSystemBytes, ref RawData, ref Head, pEventText);
                Console.WriteLine("  lannonixProcMessage: {0}", result);
            };
            // Length is dropped here, because SendSECSIIMessage takes only the body array.
            gem.CGEvent += (lID, S, F, W_Bit, SystemBytes, RawData, Length) => secs.SendSECSIIMessage(S, F, W_Bit, ref SystemBytes, RawData);
            gem.PPEvent += (MsgID, PPID) => Console.WriteLine("PPEvent {0} {1}", MsgID, PPID);

            // The folder is passed with a trailing separator, as in each lannonixInitialize call
            // here.
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config") + Path.DirectorySeparatorChar;
            Console.WriteLine("lannonixInitialize: {0}", gem.lannonixInitialize(config));
            secs.Initialize();
            Console.WriteLine("Start: {0}, listening on {1}:{2}; press Enter to stop", secs.Start(), secs.szLocalIP, secs.nLocalPort);
            Console.ReadLine();

            secs.Stop();
            secs.Destroy();
            gem.lannonixClose();
        }
    }
}

/*
 * Test scaffolding shared by the link and GEM tests. HsmsPair builds a passive and an active
 * lannonix_SECS on one free loopback port, each feeding its QSEvent into its own EventLog of
 * SecsEvent records. WaitFor lets a test block until a matching event is recorded or 5 s pass.
 * Connect and Dispose give the usual start and teardown order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LANNONIX;
using Xunit;

namespace LANNONIX.Tests
{
    /// <summary>One event raised by a lannonix_SECS, as its QSEvent hands it on.</summary>
    public sealed class SecsEvent
    {
        public EVENT_ID Id;
        public int S, F, W, SystemBytes;
        public byte[] Body;
        public string Text;
        /// <summary>
        /// Stamped when the record is made, that is, when the handler runs; the T3 test measures
        /// from it.
        /// </summary>
        public DateTime At = DateTime.UtcNow;
    }

    /// <summary>Records the events of one side and waits, bounded, for the one a test needs.</summary>
    public sealed class EventLog
    {
        private readonly List<SecsEvent> events = new List<SecsEvent>();

        public void Add(SecsEvent e)
        {
            lock (events)
            {
                events.Add(e);
                // Wakes every waiter, since each one waits on its own predicate.
                Monitor.PulseAll(events);
            }
        }

        public void Handler(int lID, EVENT_ID lMsgID, int S, int F, int W_Bit, int ulSystemBytes, object RawData, object Head, string pEventText)
        {
            // RawData that is not a byte array gives a null Body.
            Add(new SecsEvent { Id = lMsgID, S = S, F = F, W = W_Bit, SystemBytes = ulSystemBytes, Body = RawData as byte[], Text = pEventText });
        }

        public SecsEvent WaitFor(Func<SecsEvent, bool> match, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            lock (events)
            {
                while (true)
                {
                    // Scans from the first event each time, so events are never consumed. The
                    // first match ever recorded is returned, even one from before the call.
                    SecsEvent found = events.FirstOrDefault(match);
                    if (found != null)
                        return found;
                    int left = milliseconds - (int)watch.ElapsedMilliseconds;
                    // Fails the test once the deadline passes. Monitor.Wait releases the lock so
                    // Add can record events meanwhile.
                    Assert.True(left > 0, "event not raised in time");
                    Monitor.Wait(events, left);
                }
            }
        }

        public bool Any(Func<SecsEvent, bool> match)
        {
            lock (events)
                return events.Any(match);
        }
    }

    /// <summary>
    /// Two lannonix_SECS on 127.0.0.1: a passive one (the equipment) and an active one (the
    /// host), each with its own event log. Dispose stops and destroys both, each call bounded.
    /// </summary>
    public sealed class HsmsPair : IDisposable
    {
        public readonly int Port = FreePort();
        public readonly lannonix_SECS Equipment;
        public readonly lannonix_SECS Host;
        public readonly EventLog EquipmentEvents = new EventLog();
        public readonly EventLog HostEvents = new EventLog();

        public HsmsPair(int linkTestPeriod = 60, string logPath = null)
        {
            // lannonix_SECS posts events through the context present at its construction. A plain
            // SynchronizationContext posts them to the thread pool, hence the locking in EventLog.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            Equipment = Create(HSMS_COMM_MODE.HSMS_PASSIVE_MODE, linkTestPeriod, logPath, EquipmentEvents);
            Host = Create(HSMS_COMM_MODE.HSMS_ACTIVE_MODE, linkTestPeriod, logPath, HostEvents);
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped so the passive
            // side can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Bounded(Func<int> call)
        {
            Assert.True(Task.Run(call).Wait(10000), "call did not return in time");
        }

        private lannonix_SECS Create(HSMS_COMM_MODE mode, int linkTestPeriod, string logPath, EventLog log)
        {
            // Both sides get the same port, since the passive side listens on nLocalPort and the
            // active one connects to nRemotePort. Logging is on only when a log folder is given.
            lannonix_SECS secs = new lannonix_SECS
            {
                HSMS_Connect_Mode = mode,
                szLocalIP = "127.0.0.1",
                szRemoteIP = "127.0.0.1",
                nLocalPort = Port,
                nRemotePort = Port,
                lLinkTestPeriod = linkTestPeriod,
                ReplyTimeout = 5,
                ControlTimeout = 5,
                InterCharacterTimeout = 5,
                lLogEnable = logPath == null ? 0 : 1,
                HSMS_LogPath = logPath ?? string.Empty
            };
            secs.QSEvent += log.Handler;
            return secs;
        }

        /// <summary>Initializes and starts both sides and waits until both are selected.</summary>
        public void Connect()
        {
            // The passive side starts first, though the active side also retries until it listens.
            Assert.Equal(1, Equipment.Initialize());
            Assert.Equal(1, Equipment.Start());
            Assert.Equal(1, Host.Initialize());
            Assert.Equal(1, Host.Start());
            EquipmentEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_CONNECTED);
            HostEvents.WaitFor(e => e.Id == EVENT_ID.QS_EVENT_CONNECTED);
        }

        public void Dispose()
        {
            // Both sides stop before either is destroyed, and each call is bounded to 10 s.
            Bounded(Host.Stop);
            Bounded(Equipment.Stop);
            Bounded(Host.Destroy);
            Bounded(Equipment.Destroy);
        }
    }
}

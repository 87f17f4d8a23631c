/*
 * Runs one HSMS (SECS over TCP) connection, either as a passive listener or an active client, and
 * encodes and decodes SECS-II data items through a native interop library and managed byte
 * conversions. Callers set the public fields, call Initialize (endpoint, log file name, seed for
 * the system-bytes counter) and then Start. Start launches an accept or connect thread, which in
 * turn starts StartSocket to read the socket. Incoming bytes go through ConcatenateReading, which
 * rebuilds whole frames, to ReceiveMessage, and results are posted to the SynchronizationContext
 * captured in the constructor, where CSEvent_callback raises CSEvent and QSEvent. Reaching the
 * connected state starts the link-test, T6 and T8 threads, and each send that expects a reply
 * starts a T3 thread. Shared counters, buffers and the log queue are guarded by four lock objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace LANNONIX
{

    // --------------- start LANNONIX_SECS class ---------------
    public partial class lannonix_SECS
    {
        // --------------- public delegate function ---------------
        public delegate void LogEventHandler(string Msg);

        // --------------- private DLL function ---------------
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetDataItemType(byte[] pRawData, int lCurOffset);

        /// <summary>
        /// Native encoder. The managed DataItemOut passes the shared ndx field by reference, so
        /// successive calls write one item after another into the same buffer; a return of 0 is
        /// treated as failure and passed back to the caller.
        /// </summary>
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DataItemOut(byte[] pRawData, ref int lCurOffset, int lLen, SECSII_DATA_TYPE lType, byte[] pData);

        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DataItemIn(byte[] pRawData, int lCurOffset, int lLen, SECSII_DATA_TYPE lType, ref int pLen, byte[] pData);

        /// <summary>
        /// Native skipper, called with the buffer length and a count of items; its return value is
        /// used as the offset of the next item to read, or 0 when the managed wrapper catches an
        /// exception.
        /// </summary>
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DataItemInSkip(byte[] pRawData, int DataLength, int lCurOffset, int lSkipItems);

        /// <summary>
        /// Joins two byte runs into the preallocated aResult; callers start aResLen at 0 and use it
        /// to build the 10-byte header from 6 leading bytes and 4 system bytes.
        /// </summary>
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MyConcat2(byte[] aResult, ref int aResLen, byte[] data1, int len1, byte[] data2, int len2);

        /// <summary>
        /// Joins three byte runs into aResult; SendSECSIIMessage uses it for length prefix, 10-byte
        /// header and body, in that order.
        /// </summary>
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MyConcat3(byte[] aResult, ref int aResLen, byte[] data1, int len1, byte[] data2, int len2, byte[] data3, int len3);

        /// <summary>
        /// Appends arrayToAdd into lpAppBuf at the running offset in lpAppBufLen; the encoders call
        /// it once per element so that the offset moves forward through the preallocated buffer.
        /// </summary>
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CombineArray(byte[] lpAppBuf, ref int lpAppBufLen, byte[] arrayToAdd, int lpAppBufLenAdd);

        /// <summary>
        /// Fills a 4-byte buffer from an int; the code uses it for the system-bytes field and for
        /// the frame length prefix.
        /// </summary>
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Int2FourBytes(byte[] aResult, int val);

        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Int2TwoBytes(byte[] aResult, int val);

        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr UInt2FourBytes(byte[] aResult, uint val);

        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr UShort2TwoBytes(byte[] aResult, ushort val);

        /// <summary>
        /// Started on a background thread by the constructor when CheckSECS_Licence returns 1.
        /// </summary>
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IsGetLicence();

        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CheckSECS_Licence();

        /// <summary>
        /// The returned int is cast straight to enumDriverType, so its values must match that
        /// enum's numbering.
        /// </summary>
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetLicenceType();

        /// <summary>
        /// DataItemOut passes the item's byte count and rejects any result above 3; the result is
        /// also added to the item size as the number of extra length bytes.
        /// </summary>
        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int HexCarry(long Len);

        // --------------- public LANNONIX_SECS enum ---------------
        public enum enumDriverType
        {
            NO_LICENCE,          // no license or license expired
            LANNONIX_SECS,
            LANNONIX_GEM_SMALL,
            LANNONIX_GEM_STANDARD,
            LANNONIX_GEM_FULL,
            /// <summary>
            /// The constructor treats any value from this one upward as a multi licence, so the
            /// multi variants must stay numbered above all single variants.
            /// </summary>
            LANNONIX_SECS_MULTI = 10,
            LANNONIX_GEM_SMALL_MULTI,
            LANNONIX_GEM_STANDARD_MULTI,
            LANNONIX_GEM_FULL_MULTI
        }

        /// <summary>
        /// Timeout_event takes the first two characters of the member name as the timer label, so
        /// "T3_reply" is logged as "T3"; every name must keep that two-character prefix.
        /// </summary>
        private enum TimeoutKind
        {
            T3_reply = 0,
            T5_separation = 1,
            T6_control = 2,
            T7_not_selected = 3,
            T8_inter_character = 4,
        }

        /// <summary>
        /// Chooses the layout LoggerOut writes. HB* values label link-test traffic in active mode
        /// and LT_* values in passive mode; FH_NONE writes the session and version line.
        /// </summary>
        private enum LogKind
        {
            FH_NONE, SL_REQ, SL_RSP, LT_REQ, LT_ACK, LT_SND, LT_RSP, HBREQ1, HBRSP1, HBREQ2, HBRSP2,
            CT_REQ, CT_RSP, FH_SND, FH_STOP, WT_IN, WT_RET
        }

        /// <summary>
        /// Encoding.ASCII replaces characters outside 7-bit ASCII with '?' when encoding, so such
        /// text in an ASCII item is sent as question marks.
        /// </summary>
        private static readonly Encoding ASCII_Encoding = Encoding.ASCII;

        /// <summary>
        /// Payload handed through SynchronizationContext.Post to CSEvent_callback. It is a struct,
        /// so the posted copy is boxed and later changes to the local value do not reach the
        /// handler; CSEvent_callback forwards every field except Frame and LogKind.
        /// </summary>
        private struct MessageEventData
        {
            public int DeviceId;

            /// <summary>
            /// Set to QS_EVENT_SEND_MSG, QS_EVENT_RECV_MSG, QS_EVENT_REPLY_TIMEOUT or the current
            /// hRet for control events.
            /// </summary>
            public EVENT_ID EventId;

            public int StreamNumber;

            public int FunctionNumber;

            /// <summary>
            /// 1 when the W-bit (top bit of the stream byte) is set, otherwise 0.
            /// </summary>
            public int ReplyExpected;

            /// <summary>
            /// For a received frame, bytes 10 to 13 of the frame; for a sent one, the value placed
            /// in the header.
            /// </summary>
            public int SystemBytes;

            /// <summary>
            /// SECS-II body without the 14 bytes of prefix and header; null for a received frame of
            /// 14 bytes or fewer.
            /// </summary>
            public object RawData;

            /// <summary>
            /// The 10-byte message header as a byte array.
            /// </summary>
            public object Header;

            /// <summary>
            /// Timestamp, stream and function, then the 10 header bytes in two-digit hex separated
            /// by spaces.
            /// </summary>
            public string Text;

            public object Frame;

            public LogKind LogKind;
        }

        /// <summary>
        /// Carries a sent message's data to its own T3 thread; Run uses only the system bytes,
        /// which T3_Responsetime looks for in replyList.
        /// </summary>
        private sealed class ReplyWaiter
        {
            public MessageEventData SndDataFormat;
            public lannonix_SECS Owner;

            public void Run()
            {
                Owner.T3_Responsetime(SndDataFormat.SystemBytes);
            }
        }

        // --------------- event delegate function ---------------
        public event _ICSWrapperEvents_CSEventEventHandler QSEvent;
        /// <summary>
        /// Raised just before QSEvent with the same arguments, both on the captured
        /// SynchronizationContext.
        /// </summary>
        public event _ICSWrapperEvents_CSEventEventHandler CSEvent;

        // --------------- private member variables ---------------

        private EVENT_ID QSEvent_hRet;
        /// <summary>
        /// Set by Initialize: the local listening endpoint in passive mode, the remote host in any
        /// other mode.
        /// </summary>
        private IPEndPoint ipEndPoint;
        /// <summary>
        /// Replaced by each new connection, both here and in bw; StartSocket sets bw to null after
        /// a separation, so later sends throw inside their try blocks and fail without writing.
        /// </summary>
        private NetworkStream ns;
        private BinaryWriter bw;
        /// <summary>
        /// Seeds and reseeds systemBytesCounter with a value in [0, 9 999 999]; the upper bound of
        /// Next is exclusive.
        /// </summary>
        private readonly Random ran = new Random();
        /// <summary>
        /// Created by Start in passive mode; Stop and Destroy stop it, which makes a blocked
        /// AcceptTcpClient throw and ends StartListener.
        /// </summary>
        private TcpListener tl;
        /// <summary>
        /// In passive mode the first live accepted client; in active mode a new TcpClient per
        /// connect attempt.
        /// </summary>
        private TcpClient tcpClient;

        /// <summary>
        /// Reader thread running StartSocket; Start and StartListener create it only when it is
        /// null or has ended, so there is one reader at a time.
        /// </summary>
        private Thread _ListenerThread;         // receive data thread
        private Thread LinkTest_thread;         // LinkTest thread
        private Thread T8_Thread;               // T8 inter character timeout thread
        private Thread T6_Thread;               // T6 control timeout thread
        private Thread Connect_thread;          // Active connection thread
        /// <summary>
        /// Reset and started when a message is sent or received with logging on; LoggerOut stops it
        /// and writes the elapsed seconds after that message's SML text.
        /// </summary>
        private readonly Stopwatch stopWatch = new Stopwatch(); // stopWatch timer
        /// <summary>
        /// Captured in the constructor; every event is posted through it, so the instance must be
        /// created on a thread that has a SynchronizationContext, such as a UI thread.
        /// </summary>
        private readonly SynchronizationContext QSyncCtxt;
        /// <summary>
        /// Serialises log writing; Monitor is reentrant, so callers that already hold it can still
        /// call LoggerOut, which takes it again.
        /// </summary>
        private readonly object log_Mutex = new object();       // log lock
        /// <summary>
        /// Guards systemBytesCounter, SystemBytes, LastSystemBytes and isSendLinkTest across the
        /// sending, link-test, timeout and reader threads.
        /// </summary>
        private readonly object systemBytes_Mutex = new object(); // system bytes lock
        /// <summary>
        /// Guards replyList between the reader, which adds reply system bytes, and T3 threads,
        /// which search and trim it.
        /// </summary>
        private readonly object replyList_Mutex = new object(); // reply list lock
        /// <summary>
        /// Held by SendSECSIIMessage for the whole send and by StartSocket while it processes each
        /// read, so a send never interleaves with handling received data.
        /// </summary>
        private readonly object sendReceive_Mutex = new object(); // send and receive lock

        private int Rcv_Size;
        /// <summary>
        /// Incremented when the separator line is written, so only the first Start after
        /// construction writes it.
        /// </summary>
        private int LogHeader_Cnt;            // number of log sessions started
        /// <summary>
        /// Seconds between LINKTEST.req messages. LinkTest_Send adds 1 each second and sends when
        /// the count reaches this value, so 0 or a negative value sends one every second.
        /// </summary>
        public int lLinkTestPeriod;       // LinkTest period in seconds

        public string szLocalIP;            // Local IP for EQ as server
        public string szRemoteIP;           // Remote Host IP for EQ as Client
        public int nLocalPort;              // Local Port for EQ as server
        public int nRemotePort;             // Remote Host Port for EQ as Client

        /// <summary>
        /// Backing fields start at 0. The setters below ignore a value equal to the current one, so
        /// assigning 0 to a fresh instance leaves 0 rather than clamping it to 1.
        /// </summary>
        private int T3_default;               // T3 Reply Timeout
        private int T5_default;               // T5 Connect Separation Time
        private int T6_default;               // T6 Control Timeout
        private int T7_default;               // T7 NOT Selected
        private int T8_default;               // T8 Network Inter Character Timeout

        /// <summary>
        /// Written as one byte into header byte 1 of sent messages, so only the low 8 bits are
        /// sent.
        /// </summary>
        public int lDeviceID;             //  Device ID
        public int lFlowControlEnable;        //  SECS-I Flow Control Enable
        /// <summary>
        /// Only the value 1 turns logging on; every other value leaves it off.
        /// </summary>
        public int lLogEnable;            // Log[1] or not Log[0]
        public HSMS_COMM_MODE HSMS_Connect_Mode;  // HSMS Connection Mode, Passive or Active
        public COMMMODE lCOMM_Mode;         // COMMModel
        /// <summary>
        /// Read from the native licence check in the constructor and printed after the version text
        /// in the log.
        /// </summary>
        public readonly enumDriverType DriverType;        // Current Driver Type
        public string HSMS_LogPath = string.Empty;         // Log File Location

        /// <summary>
        /// With a multi licence, Initialize throws once more than this many instances have been
        /// constructed in the process.
        /// </summary>
        public const int MAX_MULTI_NUM = 4;      // multi driver MAX number


        /// <summary>
        /// Built by LogHeader during Initialize; LogTemp appends to it, so logging must not run
        /// before Initialize has set it.
        /// </summary>
        private string logFilePath;           // Full Path  for log File
        private string logFileRecord;         // Log record time stamp
        private string versionText;           // Driver version text
        /// <summary>
        /// Scratch text reused by LoggerOut for the label of each log line.
        /// </summary>
        private string header;                // Log record message
        /// <summary>
        /// SML text built up by WriteSmlLog through NewLine and StrTemp, then written and cleared.
        /// </summary>
        private string Header_Data;           // SML text of the current message

        /// <summary>
        /// While true, Start will not create a listener, StartListener leaves its loop when the
        /// listener is not bound, and a received separation is not echoed back.
        /// </summary>
        private bool disableHSMS;           // Disable HSMS communication initial false
        /// <summary>
        /// Set by Destroy before it sends a separation; when a separation is then received, the
        /// "Active Socket Disconnecting" line is left out of the log.
        /// </summary>
        private bool isClientDisc;          // Driver is being destroyed
        private bool isNewLogSession;       // Write log session header on next start
        /// <summary>
        /// Backing field of isT8InterCharacterTimeoutStart.
        /// </summary>
        private bool isMsgIncomplete;       // Received message still incomplete
        private bool isLinkTestSent;        // LINKTEST.req sent, waiting for reply
        /// <summary>
        /// Whole frame being assembled: 4-byte length prefix plus messageLength bytes.
        /// </summary>
        private byte[] SSRBuf;              // Received message buffer
        /// <summary>
        /// Last frame written by SendSECSIIMessage: prefix, header and body.
        /// </summary>
        private byte[] TXtSSRBuf;           // Sent message buffer
        /// <summary>
        /// Holds a read shorter than 4 bytes, so the length prefix can be completed by the next
        /// read.
        /// </summary>
        private byte[] MultiRBuf;           // Buffer for a received length header shorter than 4 bytes
        private uint MsgLen;                // Logged message length
        private uint LineCnt;               // Logged message line count
        /// <summary>
        /// Value of the current frame's 4-byte length prefix, not counting the prefix itself.
        /// </summary>
        private int messageLength;          // Message length of the current message
        /// <summary>
        /// Next value to hand out as system bytes. Every allocation takes it and then increments it
        /// under systemBytes_Mutex.
        /// </summary>
        private int systemBytesCounter;     // System bytes counter
        /// <summary>
        /// Write offset kept across DataItemOut calls; it is reset only when a call starts a new
        /// buffer, so one instance can build only one message body at a time.
        /// </summary>
        private int ndx;                    // Current offset for DataItemOut
        /// <summary>
        /// Seconds since the last link test or received data message.
        /// </summary>
        private int lLinkTest;              // LinkTest Count time
        /// <summary>
        /// System bytes most recently allocated or used by any sender.
        /// </summary>
        private int SystemBytes;            // Last sent system bytes
        /// <summary>
        /// Bytes still missing before SSRBuf is complete.
        /// </summary>
        private int lFirst_Part_Len;        // Bytes still missing for the current message
        private int T8_Cnt;                 // T8 inter character counter
        /// <summary>
        /// System bytes of received messages with the W-bit clear, which T3 threads treat as
        /// replies.
        /// </summary>
        private readonly List<int> replyList = new List<int>(); // received reply system bytes
        /// <summary>
        /// Lines queued by LogTemp until a call with flush set writes them all.
        /// </summary>
        private List<string> Data_List = new List<string>(); // log lines not yet written
        /// <summary>
        /// System bytes of the last LINKTEST.req; a response carrying the same value ends the T6
        /// wait.
        /// </summary>
        private int LastSystemBytes;          // System bytes of the last LINKTEST.req
        private int T6_Cnt;                 // T6 control counter
        /// <summary>
        /// Polled by every worker loop. Stop and Destroy set it, Start clears it, and
        /// CSEvent_callback sets it when it runs while disconnected.
        /// </summary>
        private bool Quit_Thread_Flag = false;     // make threads quit
        /// <summary>
        /// Static, so it counts constructions in the whole process; the constructor is the only
        /// code shown here that changes it.
        /// </summary>
        private static int driverCount = 0;
        private bool isMultiLicence;            // Is Multi-Licence


        #region C# Property 

        /// <summary>
        /// Connection state and last event kind. The setter acts only when the value changes;
        /// because data messages set it to QS_EVENT_RECV_MSG, it is not always plain connected or
        /// disconnected.
        /// </summary>
        private EVENT_ID hRet
        {
            get => QSEvent_hRet;
            set
            {
                if (value != QSEvent_hRet)
                {
                    QSEvent_hRet = value;
                    if (value == EVENT_ID.QS_EVENT_DISCONNECTED)
                    {
                        // Waits on the caller's thread for the link-test loop, which re-checks
                        // this state after each 1-second sleep, so the wait can last about a
                        // second. The field is already updated, so that loop sees the disconnect.
                        if (LinkTest_thread != null && LinkTest_thread.IsAlive)
                        {
                            LinkTest_thread.Join();
                            return;
                        }
                    }
                    else if (value == EVENT_ID.QS_EVENT_CONNECTED)
                    {
                        // Each timer thread starts only if it is not already running, so repeated
                        // connects do not create duplicates; background threads do not keep the
                        // process alive.
                        if (T8_Thread == null || !T8_Thread.IsAlive)
                        {
                            T8_Thread = new Thread(T8_Responsetime) { IsBackground = true };
                            T8_Thread.Start();
                        }
                        if (LinkTest_thread == null || !LinkTest_thread.IsAlive)
                        {
                            LinkTest_thread = new Thread(LinkTest_Send) { IsBackground = true };
                            LinkTest_thread.Start();  //For Active & Passive
                        }
                        if (T6_Thread == null || !T6_Thread.IsAlive)
                        {
                            T6_Thread = new Thread(T6_ControlTimeout) { IsBackground = true };
                            T6_Thread.Start();
                        }
                    }
                }
            }
        }//property hRet end
        /// <summary>
        /// T3 reply timeout in seconds, clamped to 1..120: 300 is stored as 120 and -5 as 1.
        /// </summary>
        public int ReplyTimeout
        {
            get => T3_default;
            set
            {
                if (value != T3_default)
                {
                    if (value > 120)
                        T3_default = 120;
                    else if (value < 1)
                        T3_default = 1;
                    else
                        T3_default = value;
                }
            }
        }// block T3 end
        /// <summary>
        /// T5 in seconds, clamped to 1..240 in the same way as ReplyTimeout.
        /// </summary>
        public int SeparationTimeout
        {
            get => T5_default;
            set
            {
                if (value != T5_default)
                {
                    if (value > 240)
                        T5_default = 240;
                    else if (value < 1)
                        T5_default = 1;
                    else
                        T5_default = value;
                }
            }
        } // block T5 end

        /// <summary>
        /// T6 in seconds, clamped to 1..240; T6_ControlTimeout compares its per-second count
        /// against this value.
        /// </summary>
        public int ControlTimeout
        {
            get => T6_default;
            set
            {
                if (value != T6_default)
                {
                    if (value > 240)
                        T6_default = 240;
                    else if (value < 1)
                        T6_default = 1;
                    else
                        T6_default = value;
                }
            }
        } // block T6 end

        /// <summary>
        /// T7 in seconds, clamped to 1..240.
        /// </summary>
        public int NotSelectedTimeout
        {
            get => T7_default;
            set
            {
                if (value != T7_default)
                {
                    if (value > 240)
                        T7_default = 240;
                    else if (value < 1)
                        T7_default = 1;
                    else
                        T7_default = value;
                }
            }
        } // block T7 end

        /// <summary>
        /// T8 in seconds, clamped to 1..120; T8_Responsetime compares its per-second count against
        /// this value.
        /// </summary>
        public int InterCharacterTimeout
        {
            get => T8_default;
            set
            {
                if (value != T8_default)
                {
                    if (value > 120)
                        T8_default = 120;
                    else if (value < 1)
                        T8_default = 1;
                    else
                        T8_default = value;
                }
            }
        } // block T8 end

        /// <summary>
        /// True while a partial frame waits for more bytes. Any change resets T8_Cnt, so the T8
        /// count starts when the state flips, not when each later chunk arrives.
        /// </summary>
        private bool isT8InterCharacterTimeoutStart
        {
            get => isMsgIncomplete;
            set
            {
                if (value != isMsgIncomplete)
                {
                    isMsgIncomplete = value;
                    T8_Cnt = 0;
                }
            }
        } // property isT8InterCharacterTimeoutStart end

        /// <summary>
        /// True from sending a LINKTEST.req until a response with matching system bytes arrives;
        /// each change resets the T6 count.
        /// </summary>
        private bool isSendLinkTest
        {
            get => isLinkTestSent;
            set
            {
                if (value != isLinkTestSent)
                {
                    isLinkTestSent = value;
                    T6_Cnt = 0;
                }
            }
        } // property isSendLinkTest end

        #endregion C# Property end

        // Constructor for lannonixSECS
        public lannonix_SECS()
        {
            // A result of 1 starts the licence retrieval on a background thread, so the
            // constructor does not wait for it.
            if (CheckSECS_Licence() == 1)
            {
                Thread GetLicenceThread = new Thread(IsGetLicence) { IsBackground = true };
                GetLicenceThread.Start();
            }

            // The licence type is read after that thread starts, so it may reflect the state
            // before the thread has finished.
            DriverType = (enumDriverType)GetLicenceType();
            isMultiLicence = DriverType >= enumDriverType.LANNONIX_SECS_MULTI;
            driverCount++;
            // Null on threads with no context; the Post calls later in this class would then
            // throw.
            QSyncCtxt = SynchronizationContext.Current;

        }

        #region public Member Function block

        /// <summary>
        /// The lannonix* methods pass their arguments unchanged to the methods of the same name
        /// without the prefix.
        /// </summary>
        public int lannonixInitialize()
        {
            return Initialize();
        }

        public int lannonixStart()
        {
            return Start();
        }

        public int lannonixStop()
        {
            return Stop();
        }

        public int lannonixDestroy()
        {
            return Destroy();
        }

        public int lannonixDisableComm()
        {
            return DisableComm();
        }
        public int lannonixEnableComm()
        {
            return EnableComm();
        }

        public int lannonixItemIn(ref object pRawData, int lCurOffset, SECSII_DATA_TYPE lType, ref int pLen, ref object pData) // SECS-II type
        {
            return DataItemIn(ref pRawData, lCurOffset, lType, ref pLen, ref pData);
        }

        public SECSII_DATA_TYPE lannonixGetItemType(ref object pRawData, int lCurOffset)
        {
            return GetDataItemType(ref pRawData, lCurOffset);
        }

        public int lannonixItemInSkip(ref object pRawData, int lCurOffset, int lSkipItems)
        {
            return DataItemInSkip(ref pRawData, lCurOffset, lSkipItems);
        }

        public int lannonixItemOut(ref object pRawData, int lLen, SECSII_DATA_TYPE lType, ref object pData)
        {
            return DataItemOut(ref pRawData, lLen, lType, ref pData);
        }

        public int lannonixSendSECSMessage(int S, int F, int W_Bit, ref int ulSystemBytes, object RawData)
        {
            return SendSECSIIMessage(S, F, W_Bit, ref ulSystemBytes, RawData);
        }

        /// <summary>
        /// Validates the settings and prepares the log file name, endpoint and system-bytes
        /// counter; Start depends on all three. Empty addresses and the multi-licence limit throw,
        /// and IPAddress.Parse throws for text that is not an address.
        /// </summary>
        public int Initialize()
        {
            if (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_PASSIVE_MODE)  // ---hsms----
            {
                if (szLocalIP == null || szLocalIP == "")
                {
                    throw new ArgumentNullException("LocalIP");
                }
            }
            if (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE) // validation
            {
                if (szRemoteIP == null || szRemoteIP == "")
                {
                    throw new ArgumentNullException("szRemoteIP");
                }
            }

            // Under a multi licence, the fifth constructed instance (driverCount 5 > 4) makes this
            // throw.
            if ((isMultiLicence) && (driverCount > MAX_MULTI_NUM))
            {
                throw new ArgumentNullException(string.Format("Maximum number of driver is {0}", DriverType));
            }

            //Log setting
            if (lLogEnable == 1)
            {
                // An empty path skips directory creation here; LogHeader then uses a Log folder
                // under the current directory.
                if (HSMS_LogPath != "" && !Directory.Exists(HSMS_LogPath))
                    Directory.CreateDirectory(HSMS_LogPath);

                LogHeader(HSMS_LogPath);
            }

            //IPEndPoint setting
            if (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_PASSIVE_MODE)
            {
                ipEndPoint = new IPEndPoint(IPAddress.Parse(szLocalIP), nLocalPort);
            }
            else
            {
                ipEndPoint = new IPEndPoint(IPAddress.Parse(szRemoteIP), nRemotePort);
            }

            // Starts sending from a random point in [0, 9 999 999] so that a restarted driver does
            // not reuse recent system bytes straight away.
            systemBytesCounter = ran.Next(0, 10000000);

            return 1;
        }

        /// <summary>
        /// Returns 1 when listening or connecting has begun, 0 when the port is taken, when
        /// communication is disabled with no bound listener, or on any exception.
        /// </summary>
        public int Start()
        {
            try
            {
                Quit_Thread_Flag = false;
                if (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_PASSIVE_MODE)
                {
                    // Only the first Start after construction marks a new session; LoggerOut then
                    // writes the separator line once and increments LogHeader_Cnt.
                    if (LogHeader_Cnt == 0)
                        isNewLogSession = true;
                    LoggerOut(LogKind.FH_NONE, lLogEnable == 1);

                    // A listener that is already bound is reused, so calling Start again in
                    // passive mode returns 1 without rebinding.
                    bool TL_Bind = tl != null && tl.Server.IsBound;
                    if (!TL_Bind && !disableHSMS)
                    {
                        // Matches by port number only, across all local addresses, so a listener
                        // on another interface with the same port also blocks Start.
                        if (CheckPortInUse(nLocalPort))
                            return 0;

                        // hsms_passive
                        tl = new TcpListener(ipEndPoint);
                        tl.Start(); // 開始此監聽器
                        // The accept loop runs on a background thread, and Start returns without
                        // waiting for a client.
                        Thread listenerThread = new Thread(StartListener) { IsBackground = true };
                        listenerThread.Start();
                        return 1;
                    }
                    return TL_Bind ? 1 : 0;
                }

                //hsms_active
                if (LogHeader_Cnt == 0)
                    isNewLogSession = true;

                // In active mode a connect loop already in progress is left running instead of
                // being started twice.
                if (Connect_thread == null || !Connect_thread.IsAlive)
                {
                    Connect_thread = new Thread(ActiveConnection) { IsBackground = true };
                    Connect_thread.Start(); // Client Start Connection to Sever
                }

                LoggerOut(LogKind.FH_NONE, lLogEnable == 1);
                return 1;

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends SEPARATE.req first, while the writer still exists, then tells the threads to quit
        /// and waits up to 3 s each for the reader and the connect loop. SendSeparationMsg swallows
        /// its own errors, so Stop goes on when nothing is connected.
        /// </summary>
        public int Stop()
        {
            try
            {
                SendSeparationMsg();
                Quit_Thread_Flag = true;
                if (_ListenerThread != null && _ListenerThread.IsAlive)
                    _ListenerThread.Join(3000);

                // Stopping the listener makes a blocked AcceptTcpClient throw, and StartListener's
                // catch ends its loop.
                if (tl != null)
                    tl.Stop();

                if (Connect_thread != null && Connect_thread.IsAlive)
                    Connect_thread.Join(3000);
            }
            catch (Exception) {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Shuts everything down: sends a separation if a writer exists and the threads were not
        /// already told to quit, joins each worker for up to 3 s, then closes stream, client and
        /// listener. T3 threads are not joined; they leave on their next check of the quit flag.
        /// </summary>
        public int Destroy()
        {
            try
            {
                // Clears a previous DisableComm, so a new Start on this instance can listen again.
                disableHSMS = false;    //HSMS Idel
                if (bw != null && !Quit_Thread_Flag)
                {
                    isClientDisc = true;
                    SendSeparationMsg();
                }
                Quit_Thread_Flag = true;

                if (_ListenerThread != null && _ListenerThread.IsAlive)
                    _ListenerThread.Join(3000);

                if (LinkTest_thread != null && LinkTest_thread.IsAlive)
                    LinkTest_thread.Join(3000);

                if (T6_Thread != null && T6_Thread.IsAlive)
                    T6_Thread.Join(3000);

                if (T8_Thread != null && T8_Thread.IsAlive)
                    T8_Thread.Join(3000);

                if (Connect_thread != null && Connect_thread.IsAlive)
                    Connect_thread.Join(3000);

                if (ns != null)
                    ns.Close();

                if (tcpClient != null)
                    tcpClient.Close();

                if (tl != null)
                    tl.Stop();
            }
            catch (Exception)
            {
                return 0;
            }

            return 1;
        }

        public int DisableComm()
        {
            disableHSMS = true;
            return 1;
        }

        public int EnableComm()
        {
            disableHSMS = false;
            return 1;
        }

        /// <summary>
        /// Decodes one SECS-II item at lCurOffset and returns the offset just past it; for a list
        /// it returns the offset after the list header, so the caller walks into its members. It
        /// returns 0 when the offset is past the end, the type is 0 or does not match the byte, or
        /// more than 3 extra length bytes are indicated.
        /// </summary>
        public int DataItemIn(ref object pRawData, int lCurOffset, SECSII_DATA_TYPE lType, ref int pLen, ref object pData) // SECS-II type
        {
            byte[] data = (byte[])pRawData;
            // Cleared first, so every failure path leaves pLen at 0.
            pLen = 0;
            if (lCurOffset >= data.Length || (int)lType != GetDataItemType(data, lCurOffset) || (int)lType == 0) // error data OR wrong SECS-II type .
            {
                return 0;
            }

            // The format byte minus the type code gives the length bytes beyond the first: a byte
            // one above lType means two length bytes at offsets +1 and +2 and data from +3.
            int num_len_bytes = data[lCurOffset] - (int)lType;

            if (num_len_bytes > 3)
            {
                return 0;
            }

            // GetDatalen gives an element count, not a byte count, so the multi-byte cases below
            // multiply it back by element size.
            pLen = GetDatalen(data, lCurOffset, num_len_bytes, lType);

            switch (lType)
            {
                // pData is left untouched for a list; pLen holds the number of items the list
                // contains.
                case SECSII_DATA_TYPE.LIST_TYPE:
                    return lCurOffset + 2 + num_len_bytes;
                // Each byte is widened into a uint element, which is why WriteSmlLog casts binary
                // results to uint[].
                case SECSII_DATA_TYPE.BINARY_TYPE:
                    {
                        uint[] _data = new uint[pLen];
                        for (int i = 0; i < pLen; i++)
                            _data[i] = data[lCurOffset + 2 + i + num_len_bytes];

                        pData = _data;
                        return lCurOffset + 2 + pLen + num_len_bytes;
                    }
                case SECSII_DATA_TYPE.BOOLEAN_TYPE:
                    {
                        uint[] _data = new uint[pLen];
                        for (int i = 0; i < pLen; i++)
                            _data[i] = data[lCurOffset + 2 + i + num_len_bytes];
                        pData = _data;
                        return lCurOffset + 2 + pLen + num_len_bytes;
                    }
                case SECSII_DATA_TYPE.ASCII_TYPE:
                    {
                        byte[] _data = new byte[pLen];
                        for (int i = 0; i < pLen; i++)
                            _data[i] = data[lCurOffset + 2 + i + num_len_bytes];
                        pData = ASCIIBytesToString(_data);
                        return lCurOffset + 2 + pLen + num_len_bytes;
                    }
                // Signed one-byte values: 0xFF becomes -1 and 0x80 becomes -128.
                case SECSII_DATA_TYPE.INT_1_TYPE:
                    {
                        int[] _data = new int[pLen];
                        for (int i = 0; i < pLen; i++)
                            _data[i] = ConvertSByteToInt(data[lCurOffset + 2 + i + num_len_bytes]);
                        pData = _data;
                        return lCurOffset + 2 + pLen + num_len_bytes;
                    }
                // Big-endian pairs: 0xFF 0xFE gives 65534, then 65534 - 65536 = -2.
                case SECSII_DATA_TYPE.INT_2_TYPE:
                    {
                        int[] _data = new int[pLen];

                        for (int i = 0; i < pLen; i++)
                            _data[i] = ConvertShortToInt(data[lCurOffset + 2 + (i * 2) + num_len_bytes],
                              data[lCurOffset + 2 + 1 + (i * 2) + num_len_bytes]);
                        pData = _data;
                        return lCurOffset + 2 + (pLen * 2) + num_len_bytes;
                    }
                // Big-endian groups of four bytes, read as signed 32-bit values.
                case SECSII_DATA_TYPE.INT_4_TYPE:
                    {
                        int[] _data = new int[pLen];
                        for (int i = 0; i < pLen; i++)
                            _data[i] = ConvertIntToInt(data[lCurOffset + 2 + (4 * i) + num_len_bytes],
                              data[lCurOffset + 2 + 1 + (4 * i) + num_len_bytes],
                              data[lCurOffset + 2 + 2 + (4 * i) + num_len_bytes],
                              data[lCurOffset + 2 + 3 + (4 * i) + num_len_bytes]);
                        pData = _data;
                        return lCurOffset + 2 + (pLen * 4) + num_len_bytes;
                    }
                // The bytes are copied first because Convert_Array_To_Float_Double reverses its
                // input in place.
                case SECSII_DATA_TYPE.FT_8_TYPE:
                    {
                        byte[] data1;
                        data1 = new byte[pLen * 8];
                        for (int i = 0; i < pLen * 8; i++)
                            data1[i] = data[lCurOffset + 2 + i + num_len_bytes];
                        pData = Convert_Array_To_Float_Double(data1);
                        return lCurOffset + 2 + (pLen * 8) + num_len_bytes;
                    }
                case SECSII_DATA_TYPE.FT_4_TYPE:
                    {
                        byte[] data1;
                        data1 = new byte[pLen * 4];
                        for (int i = 0; i < pLen * 4; i++)
                            data1[i] = data[lCurOffset + 2 + i + num_len_bytes];
                        pData = Convert_Array_To_Float(data1);
                        return lCurOffset + 2 + (pLen * 4) + num_len_bytes;
                    }
                // The UINT cases mirror the INT ones, but keep values unsigned in uint[].
                case SECSII_DATA_TYPE.UINT_1_TYPE:
                    {
                        uint[] _data = new uint[pLen];

                        for (int i = 0; i < pLen; i++)
                            _data[i] = ConvertByteToUint(data[lCurOffset + 2 + i + num_len_bytes]);

                        pData = _data;

                        return lCurOffset + 2 + pLen + num_len_bytes;
                    }
                case SECSII_DATA_TYPE.UINT_2_TYPE:
                    {
                        uint[] _data = new uint[pLen];

                        for (int i = 0; i < pLen; i++)
                            _data[i] = ConvertShortToUint(data[lCurOffset + 2 + (2 * i) + num_len_bytes],
                              data[lCurOffset + 2 + 1 + (2 * i) + num_len_bytes]);
                        pData = _data;
                        return lCurOffset + 2 + (pLen * 2) + num_len_bytes;
                    }
                case SECSII_DATA_TYPE.UINT_4_TYPE:
                    {
                        uint[] _data = new uint[pLen];
                        for (int i = 0; i < pLen; i++)
                            _data[i] = ConvertIntToUint(data[lCurOffset + 2 + (4 * i) + num_len_bytes],
                              data[lCurOffset + 2 + 1 + (4 * i) + num_len_bytes],
                              data[lCurOffset + 2 + 2 + (4 * i) + num_len_bytes],
                              data[lCurOffset + 2 + 3 + (4 * i) + num_len_bytes]);

                        pData = _data;
                        return lCurOffset + 2 + (pLen * 4) + num_len_bytes;
                    }
                // A type with no case here gives 1 instead of an offset past the item.
                default:
                    return 1;
            }
        }

        /// <summary>
        /// An offset at or past the end gives type value 0 instead of throwing.
        /// </summary>
        public SECSII_DATA_TYPE GetDataItemType(ref object pRawData, int lCurOffset)
        {
            byte[] data = (byte[])pRawData;
            int iType = lCurOffset < data.Length ? GetDataItemType(data, lCurOffset) : 0;
            return (SECSII_DATA_TYPE)iType;
        }

        /// <summary>
        /// Any exception, including pRawData not being a byte[], gives 0.
        /// </summary>
        public int DataItemInSkip(ref object pRawData, int lCurOffset, int lSkipItems)
        {
            try
            {
                byte[] data = (byte[])pRawData;
                return DataItemInSkip(data, data.Length, lCurOffset, lSkipItems);
            }
            catch (Exception)
            {
                return 0;
            }

        }

        /// <summary>
        /// Appends one encoded item to pRawData, or starts a new buffer when it is null, and
        /// returns 1 on success or 0 on failure. Afterwards pRawData holds the grown array and
        /// pData holds the encoded payload bytes (null for a list given a null pData). Items go in
        /// order at ndx, so a message is built by calling this repeatedly on the same instance.
        /// </summary>
        public int DataItemOut(ref object pRawData, int lLen, SECSII_DATA_TYPE lType, ref object pData)
        {
            byte[] data = (byte[])pRawData;
            // The length bytes hold the item's byte count: for an array, its elements times their
            // size.
            int length = HexCarry(lType == SECSII_DATA_TYPE.FT_8_TYPE ? lLen * 8L
                : (lType == SECSII_DATA_TYPE.UINT_4_TYPE || lType == SECSII_DATA_TYPE.INT_4_TYPE || lType == SECSII_DATA_TYPE.FT_4_TYPE) ? lLen * 4L
                : (lType == SECSII_DATA_TYPE.UINT_2_TYPE || lType == SECSII_DATA_TYPE.INT_2_TYPE) ? lLen * 2L : lLen);
            if (length > 3)
            {
                return 0;
            }

            // A null buffer starts a new message: ndx goes back to 0 and the array is sized for
            // the format byte, the first length byte, the extra length bytes and the payload.
            if (pRawData == null)
            {
                ndx = 0;
                switch (lType)
                {
                    case SECSII_DATA_TYPE.ASCII_TYPE:    // String
                        data = new byte[2 + lLen + length];
                        break;
                    case SECSII_DATA_TYPE.BINARY_TYPE:   // unsigned int array
                        data = new byte[2 + lLen + length];
                        break;
                    case SECSII_DATA_TYPE.BOOLEAN_TYPE:    // unsigned int array
                        data = new byte[2 + lLen + length];
                        break;
                    case SECSII_DATA_TYPE.INT_1_TYPE:    // int array
                        data = new byte[2 + lLen + length];
                        break;
                    // A list's buffer holds only its header; its members are appended by later
                    // calls.
                    case SECSII_DATA_TYPE.LIST_TYPE:     // list header only
                        data = new byte[2 + length];
                        break;
                    case SECSII_DATA_TYPE.UINT_4_TYPE:   // unsigned int array
                        data = new byte[2 + (lLen * 4) + length];
                        break;
                    case SECSII_DATA_TYPE.INT_4_TYPE:   // int array
                        data = new byte[2 + (lLen * 4) + length];
                        break;
                    case SECSII_DATA_TYPE.FT_4_TYPE:    // float array
                        data = new byte[2 + (lLen * 4) + length];
                        break;
                    case SECSII_DATA_TYPE.FT_8_TYPE:    // double array
                        data = new byte[2 + (lLen * 8) + length];
                        break;
                    case SECSII_DATA_TYPE.UINT_1_TYPE:    // unsigned char array
                        data = new byte[2 + lLen + length];
                        break;
                    case SECSII_DATA_TYPE.UINT_2_TYPE:   // ushort array
                        data = new byte[2 + (lLen * 2) + length];
                        break;
                    case SECSII_DATA_TYPE.INT_2_TYPE:   // short array
                        data = new byte[2 + (lLen * 2) + length];
                        break;
                    default:
                        break;
                }

            }
            // Each listed type replaces this default; a list keeps it, and its contents are only
            // returned through pData.
            byte[] buff = new byte[1024];
            byte[] temp = new byte[0];
            int result = 0;
            int outLen = 0;

            switch (lType)
            {
                case SECSII_DATA_TYPE.ASCII_TYPE:
                    {
                        byte[] _data1;
                        _data1 = ASCII_Encoding.GetBytes((string)pData);
                        // For ASCII the element count becomes the encoded byte count; the caller's
                        // lLen affects only the HexCarry result and the size of a new buffer.
                        lLen = _data1.Length;
                        buff = _data1;
                        break;
                    }
                case SECSII_DATA_TYPE.BINARY_TYPE:
                    {
                        outLen = lLen;
                        // Accepts byte[] as given (same array, no copy), long[], and otherwise
                        // casts to uint[]; Convert.ToByte throws OverflowException for values
                        // outside 0..255.
                        if (pData.GetType() == typeof(byte[]))
                        {
                            byte[] _data = (byte[])pData;
                            buff = new byte[outLen];
                            buff = _data;
                        }
                        else if (pData.GetType() == typeof(long[]))
                        {
                            long[] _data = (long[])pData;
                            byte[] data1 = new byte[outLen];
                            for (int i = 0; i < data1.Length; i++)
                                data1[i] = Convert.ToByte(_data[i]);
                            buff = data1;
                        }
                        else
                        {
                            uint[] _data = (uint[])pData;
                            byte[] data1 = new byte[outLen];
                            for (int i = 0; i < data1.Length; i++)
                                data1[i] = Convert.ToByte(_data[i]);
                            buff = data1;
                        }
                    }
                    break;

                // Any int, long or uint element is narrowed to one byte, so values outside 0..255
                // throw instead of being coerced to 0 or 1.
                case SECSII_DATA_TYPE.BOOLEAN_TYPE:
                    {
                        outLen = lLen;
                        byte[] _data;

                        _data = new byte[outLen];
                        buff = new byte[_data.Length];
                        if (pData.GetType() == typeof(int[]))
                        {
                            int[] _bool_ = (int[])pData;
                            for (int i = 0; i < _data.Length; i++)
                                _data[i] = Convert.ToByte(_bool_[i]);
                        }
                        else if (pData.GetType() == typeof(long[]))
                        {
                            long[] _bool_ = (long[])pData;
                            for (int i = 0; i < _data.Length; i++)
                                _data[i] = Convert.ToByte(_bool_[i]);
                        }
                        else
                        {
                            uint[] _bool_ = (uint[])pData;
                            for (int i = 0; i < _data.Length; i++)
                                _data[i] = Convert.ToByte(_bool_[i]);
                        }
                        buff = _data;
                        break;
                    }
                case SECSII_DATA_TYPE.INT_1_TYPE:
                    {
                        outLen = lLen;
                        sbyte[] _data = new sbyte[lLen];
                        buff = new byte[outLen];
                        // Elements must fit in -128..127, or Convert.ToSByte throws; BlockCopy
                        // then copies the raw sbyte bits into buff.
                        if (pData.GetType() == typeof(long[]))
                        {
                            long[] _int = (long[])pData;
                            for (int i = 0; i < outLen; i++)
                                _data[i] = Convert.ToSByte(_int[i]);

                        }
                        else
                        {
                            int[] _int = (int[])pData;
                            for (int i = 0; i < outLen; i++)
                                _data[i] = Convert.ToSByte(_int[i]);
                        }

                        Buffer.BlockCopy(_data, 0, buff, 0, _data.Length);
                        break;
                    }
                case SECSII_DATA_TYPE.INT_2_TYPE:
                    {
                        outLen = lLen * 2;
                        short[] _data = new short[lLen];
                        buff = new byte[outLen];
                        temp = new byte[2];
                        if (pData.GetType() == typeof(long[]))
                        {
                            long[] _int = (long[])pData;
                            for (int i = 0; i < _data.Length; i++)
                                _data[i] = Convert.ToInt16(_int[i]);
                        }
                        else
                        {
                            int[] _int = (int[])pData;
                            for (int i = 0; i < _data.Length; i++)
                                _data[i] = Convert.ToInt16(_int[i]);
                        }
                        // result starts at 0 and moves forward 2 bytes per element, filling the
                        // outLen-byte buff in order.
                        for (int i = 0; i < _data.Length; i++)
                        {
                            Int2TwoBytes(temp, _data[i]);
                            CombineArray(buff, ref result, temp, 2);
                        }
                        break;
                    }
                case SECSII_DATA_TYPE.INT_4_TYPE:
                    {
                        outLen = lLen * 4;
                        int[] _data = new int[lLen];
                        buff = new byte[outLen];
                        temp = new byte[4];
                        if (pData.GetType() == typeof(long[]))
                        {
                            long[] _int = (long[])pData;
                            for (int i = 0; i < _data.Length; i++)
                                _data[i] = Convert.ToInt32(_int[i]);
                        }
                        else
                        {
                            int[] _int = (int[])pData;
                            for (int i = 0; i < _data.Length; i++)
                                _data[i] = Convert.ToInt32(_int[i]);
                        }
                        // Each int becomes 4 bytes appended at the running offset, so lLen
                        // elements fill lLen * 4 bytes.
                        for (int i = 0; i < _data.Length; i++)
                        {
                            Int2FourBytes(temp, _data[i]);
                            CombineArray(buff, ref result, temp, 4);
                        }
                        break;
                    }
                // A double[] is narrowed to float. Each float's BitConverter bytes are reversed,
                // which puts the most significant byte first on little-endian hosts.
                case SECSII_DATA_TYPE.FT_4_TYPE:
                    {
                        outLen = lLen * 4;
                        buff = new byte[0];
                        float[] _float;
                        if (pData.GetType() == typeof(float[]))
                        {
                            _float = (float[])pData;
                        }
                        else
                        {
                            double[] _double = (double[])pData;
                            _float = new float[lLen];
                            for (int i = 0; i < lLen; i++)
                                _float[i] = Convert.ToSingle(_double[i]);
                        }
                        for (int i = 0; i < lLen; i++)
                            buff = buff.Concat(BitConverter.GetBytes(_float[i]).Reverse()).ToArray();
                        break;
                    }
                // A float[] is widened to double before its bytes are reversed, so FT_8 accepts
                // either array type.
                case SECSII_DATA_TYPE.FT_8_TYPE:
                    {
                        outLen = lLen * 8;
                        buff = new byte[0];

                        if (pData.GetType() == typeof(float[]))
                        {
                            float[] _float = (float[])pData;
                            for (int i = 0; i < lLen; i++)
                                buff = buff.Concat(BitConverter.GetBytes(Convert.ToDouble(_float[i])).Reverse()).ToArray();
                        }
                        else
                        {
                            double[] _double = (double[])pData;
                            for (int i = 0; i < lLen; i++)
                                buff = buff.Concat(BitConverter.GetBytes(_double[i]).Reverse()).ToArray();
                        }
                        break;
                    }
                // A byte[] input is used as is, without a copy; long[] and uint[] inputs are
                // narrowed with range checks.
                case SECSII_DATA_TYPE.UINT_1_TYPE:
                    {
                        outLen = lLen;
                        byte[] _data;
                        buff = new byte[outLen];
                        Type _type = pData.GetType();
                        if (_type == typeof(byte[]))
                        {
                            byte[] uint1 = (byte[])pData;
                            _data = uint1;
                        }
                        else if (_type == typeof(long[]))
                        {
                            long[] _uint_ = (long[])pData;
                            byte[] uint1 = new byte[outLen];
                            for (int i = 0; i < uint1.Length; i++)
                                uint1[i] = Convert.ToByte(_uint_[i]);
                            _data = uint1;
                        }
                        else
                        {
                            uint[] _uint_ = (uint[])pData;
                            byte[] uint1 = new byte[outLen];
                            for (int i = 0; i < uint1.Length; i++)
                                uint1[i] = Convert.ToByte(_uint_[i]);
                            _data = uint1;
                        }

                        buff = _data;
                    }
                    break;
                // Values must fit in 0..65535 or Convert.ToUInt16 throws.
                case SECSII_DATA_TYPE.UINT_2_TYPE:
                    {
                        outLen = lLen * 2;
                        ushort[] _data0 = new ushort[lLen];
                        buff = new byte[outLen];
                        temp = new byte[2];
                        if (pData.GetType() == typeof(long[]))
                        {
                            long[] _uint = (long[])pData;
                            for (int i = 0; i < _data0.Length; i++)
                                _data0[i] = Convert.ToUInt16(_uint[i]);
                        }
                        else
                        {
                            uint[] _uint = (uint[])pData;
                            for (int i = 0; i < _data0.Length; i++)
                                _data0[i] = Convert.ToUInt16(_uint[i]);
                        }
                        for (int i = 0; i < _data0.Length; i++)
                        {
                            UShort2TwoBytes(temp, _data0[i]);
                            CombineArray(buff, ref result, temp, 2);
                        }
                    }
                    break;
                // Each element takes 4 bytes written by the native UInt2FourBytes; a long must fit
                // the uint range.
                case SECSII_DATA_TYPE.UINT_4_TYPE:    // unsigned int array
                    {
                        outLen = lLen * 4;
                        uint[] _data = new uint[lLen];
                        buff = new byte[outLen];
                        temp = new byte[4];
                        if (pData.GetType() == typeof(long[]))
                        {
                            long[] _uint = (long[])pData;
                            for (int i = 0; i < _data.Length; i++)
                                _data[i] = Convert.ToUInt32(_uint[i]);
                        }
                        else
                        {
                            uint[] _uint = (uint[])pData;
                            for (int i = 0; i < _data.Length; i++)
                                _data[i] = Convert.ToUInt32(_uint[i]);
                        }
                        for (int i = 0; i < _data.Length; i++)
                        {
                            UInt2FourBytes(temp, _data[i]);
                            CombineArray(buff, ref result, temp, 4);
                        }
                        break;
                    }
                default:
                    break;

            } //  End switch(lType)

            // Grows an existing buffer by this item's size: a 5-byte buffer plus a 6-byte payload
            // with one extra length byte becomes 5 + 6 + 2 + 1 = 14 bytes.
            if (pRawData != null && (lType != SECSII_DATA_TYPE.LIST_TYPE))
            {
                Array.Resize(ref data, data.Length + buff.Length + 2 + length);
            }
            else if (pRawData != null && (lType == SECSII_DATA_TYPE.LIST_TYPE))
            {
                Array.Resize(ref data, data.Length + 2 + length);
            }

            // Writes format, length and payload at ndx and advances ndx past them for the next
            // item.
            if (DataItemOut(data, ref ndx, lLen, lType, buff) == 0)
            {
                return 0;
            }

            pRawData = data;
            if (lType == SECSII_DATA_TYPE.LIST_TYPE && pData == null)
                buff = null;
            pData = buff;

            return 1;
        }

        /// <summary>
        /// Frames and writes one SECS-II message. It returns 0 if the state is disconnected or
        /// anything throws, otherwise 1. On success it may start a T3 thread, posts a send event
        /// and logs the frame. ulSystemBytes is both input (the system bytes to reply with) and
        /// output (newly allocated bytes).
        /// </summary>
        public int SendSECSIIMessage(int S, int F, int W_Bit, ref int ulSystemBytes, object RawData) // SECS-II message; 0 if it was not sent
        {
            try
            {
                bool sendReceive_MutexLock = false;
                try
                {
                    ReplyWaiter waiter = new ReplyWaiter();
                    waiter.Owner = this;
                    // Held until the end of the method, so StartSocket cannot process input while
                    // this frame is being built and written.
                    Monitor.Enter(sendReceive_Mutex, ref sendReceive_MutexLock);
                    if (hRet == EVENT_ID.QS_EVENT_DISCONNECTED)
                    {
                        return 0; // HSMS connection disconnected
                    }

                    if (lLogEnable == 1)
                    {
                        stopWatch.Reset();
                        stopWatch.Start();
                    }

                    byte[] bHSMSRaw = new byte[4];
                    byte[] bSSR = new byte[4];
                    byte[] body = RawData == null ? new byte[0] : (byte[])RawData;

                    bool systemBytes_MutexLock = false;
                    try
                    {
                        Monitor.Enter(systemBytes_Mutex, ref systemBytes_MutexLock);
                        // && binds tighter than ||, so new system bytes are allocated for a W-bit
                        // message, any stream 9 message, or S6F1. Other messages keep the caller's
                        // value, which lets a reply carry the primary's system bytes.
                        if ((W_Bit == 1) || (S == 9) || (S == 6) && (F == 1))
                        {
                            // A caller value of int.MaxValue reseeds the counter before
                            // allocation.
                            if (ulSystemBytes >= int.MaxValue)
                            {
                                systemBytesCounter = ran.Next(0, 10000000);
                            }
                            // Post-increment: with the counter at 500 this message gets 500 and
                            // the next gets 501.
                            ulSystemBytes = systemBytesCounter++;
                        }
                        SystemBytes = ulSystemBytes;
                    }
                    finally
                    {
                        if (systemBytes_MutexLock)
                            Monitor.Exit(systemBytes_Mutex);
                    }

                    object bSECSIIRaw = null;
                    byte[] bMessage = new byte[10];
                    int i = 0;
                    byte[] headerStart = new byte[6];
                    headerStart[0] = (byte)0x00;
                    headerStart[1] = (byte)lDeviceID;
                    // The W-bit is the top bit of the stream byte: S1 with W becomes 1 + 128 =
                    // 0x81. S must be 0..127, because ReceiveMessage splits that top bit off as
                    // the W-bit.
                    headerStart[2] = W_Bit == 1 ? (byte)(S + 128) : (byte)S;
                    headerStart[3] = (byte)F;
                    // Header bytes 4 and 5 stay 0; bytes 6 to 9 come from bSSR after the
                    // concatenation.
                    Int2FourBytes(bSSR, ulSystemBytes);

                    MyConcat2(bMessage, ref i, headerStart, 6, bSSR, 4);
                    bSECSIIRaw = bMessage;

                    string tmpStr = string.Format("{0} /Recieve[{1},{2}] : ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), S, F);
                    for (int iIdx = 0; iIdx < bMessage.Length; iIdx++)
                    {
                        if (iIdx == bMessage.Length - 1)
                            tmpStr = tmpStr + bMessage[iIdx].ToString("X2") + "\r\n";
                        else
                            tmpStr = tmpStr + bMessage[iIdx].ToString("X2") + " ";
                    }

                    // The length prefix counts the 10 header bytes plus the body but not itself: a
                    // 20-byte body gives 30.
                    int len = bMessage.Length + body.Length;
                    Int2FourBytes(bHSMSRaw, len);
                    TXtSSRBuf = new byte[bHSMSRaw.Length + bMessage.Length + body.Length];
                    int result = 0;
                    MyConcat3(TXtSSRBuf, ref result, bHSMSRaw, bHSMSRaw.Length, bMessage, bMessage.Length, body, body.Length);

                    waiter.SndDataFormat = new MessageEventData
                    {
                        EventId = EVENT_ID.QS_EVENT_SEND_MSG,
                        DeviceId = lDeviceID,
                        StreamNumber = S,
                        FunctionNumber = F,
                        ReplyExpected = W_Bit,
                        SystemBytes = ulSystemBytes,
                        RawData = RawData,
                        Header = bSECSIIRaw,
                        Text = tmpStr,
                        Frame = TXtSSRBuf,
                        LogKind = LogKind.WT_IN
                    };

                    // Throws when no connection has set bw or a separation has cleared it; the
                    // outer catch then returns 0.
                    bw.Write(TXtSSRBuf);
                    bw.Flush();

                    if (W_Bit == 1)
                    {
                        // One T3 thread per message that expects a reply, checking once a second
                        // for the matching system bytes.
                        Thread waiterThread = new Thread(waiter.Run) { IsBackground = true };
                        waiterThread.Start();
                    }

                    // The event is posted after the write, so handlers run later on the captured
                    // context and not inside this call.
                    QSyncCtxt.Post(new SendOrPostCallback(CSEvent_callback), waiter.SndDataFormat);

                    bool log_MutexLock = false;
                    try
                    {
                        Monitor.Enter(log_Mutex, ref log_MutexLock);
                        LoggerOut(LogKind.WT_IN, lLogEnable == 1, RawData, S, F, W_Bit, ulSystemBytes, TXtSSRBuf);
                    }
                    finally
                    {
                        if (log_MutexLock)
                            Monitor.Exit(log_Mutex);
                    }
                }
                finally
                {
                    if (sendReceive_MutexLock)
                        Monitor.Exit(sendReceive_Mutex);
                }
            }
            catch (Exception)
            {
                return 0;
            }
            return 1;
        }

        #endregion public Member Function end

        #region private Member Function

        /// <summary>
        /// Renders a SECS-II body as indented SML text in Header_Data and queues it to the log
        /// without flushing. _pcount is a stack of items still expected in each open list (at most
        /// 10 levels) and _count is its depth. Errors while parsing are swallowed, and the open
        /// lists are still closed afterwards.
        /// </summary>
        private void WriteSmlLog(object o) // Writes the SML text of a message to the log
        {
            if (lLogEnable == 0)
                return;
            int[] _pcount = new int[10];
            int _count = 0;
            int _itIndex = 0;
            int _pLen = 0;
            object _pData = null;
            SECSII_DATA_TYPE _type;
            string temp = "";  // String list for output command
            Array _array = o as Array;
            int _aryLen;
            if (_array != null)
                _aryLen = _array.Length;
            else
                return;
            if (_array.Length == 0)
                return;
            try
            {
                while (_itIndex < _aryLen) // Parse SML
                {
                    // Before each item, one is taken from the innermost list's remaining count. A
                    // count already at 0 means that list ended, so enclosing lists are closed
                    // until one still expects items. For L[2] { L[1] { U1 }, A }: after U1 the
                    // inner count is 0, so it is closed with ">", the outer count drops from 1 to
                    // 0, and A is written at depth 1.
                    if (_count > 0)
                    {
                        if (_pcount[_count - 1] > 0)
                            _pcount[_count - 1] -= 1;
                        else
                        {
                            --_count;
                            // Items left after the outermost list is complete: the text is closed
                            // with fixed lines and written, and the rest of the body is not read.
                            if (_count == 0)
                            {
                                NewLine(">");
                                NewLine("[104] SECS message data sml. S9F7 broadcast");

                                LogSmlText(Header_Data);
                                Header_Data = "";
                                return;
                            }
                            while (_pcount[_count] == 0)
                            {
                                StrTemp(_count);
                                NewLine(">");
                                --_count;
                            }

                            ++_count;
                            _pcount[_count - 1] -= 1;
                        }
                    }

                    _type = GetDataItemType(ref o, _itIndex);
                    // A list only opens a level; its members are read by the following loop
                    // passes, because DataItemIn returns the offset just after the list header.
                    if (_type == SECSII_DATA_TYPE.LIST_TYPE)
                    {
                        _pLen = 99;
                        object data = null;
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.LIST_TYPE, ref _pLen, ref data);
                        StrTemp(_count);
                        NewLine("<L [" + _pLen + "]");
                        _pcount[_count] = _pLen;
                        _count++;
                    }
                    else if (_type == SECSII_DATA_TYPE.ASCII_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.ASCII_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        NewLine("<A [" + _pLen + "] " + '"' + _pData + '"' + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.BINARY_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.BINARY_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        uint[] resultint = ((uint[])_pData);
                        byte[] bresult = new byte[resultint.Length];
                        for (int k = 0; k < resultint.Length; k++)
                        {
                            bresult[k] = (byte)resultint[k];
                        }
                        // Bytes 01 02 print as "0x010x02": each "-" from BitConverter becomes
                        // "0x".
                        string values = "0x" + BitConverter.ToString(bresult).Replace("-", "0x");
                        NewLine("<B [" + _pLen + "]" + " " + values + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.BOOLEAN_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.BOOLEAN_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        temp = "";
                        uint[] values = (uint[])_pData;
                        for (int k = 0; k <= _pLen - 1; k++)
                        {
                            // Each value is written as "0x" plus upper-case hex with no separator,
                            // so 1 and 0 print as "0x10x0".
                            temp = temp + "0x" + Convert.ToString(values[k], 16).ToUpper();
                        }

                        NewLine("<Boolean[" + _pLen + "] " + temp + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.UINT_1_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.UINT_1_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        temp = "";
                        uint[] values = (uint[])_pData;
                        for (int k = 0; k <= _pLen - 1; k++)
                        {
                            temp = temp + " " + (Convert.ToString(values[k]));
                        }

                        NewLine("<UB[" + _pLen + "] " + temp + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.UINT_2_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.UINT_2_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        temp = "";
                        uint[] values = (uint[])_pData;
                        for (int k = 0; k <= _pLen - 1; k++)
                        {
                            temp = temp + " " + (Convert.ToString(values[k]));
                        }

                        NewLine("<U2[" + _pLen + "] " + temp + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.UINT_4_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.UINT_4_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        temp = "";
                        uint[] values = (uint[])_pData;
                        for (int k = 0; k <= _pLen - 1; k++)
                        {
                            temp = temp + " " + (Convert.ToString(values[k]));
                        }

                        NewLine("<U4[" + _pLen + "] " + temp + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.INT_1_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.INT_1_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        temp = "";
                        int[] values = (int[])_pData;
                        for (int k = 0; k <= _pLen - 1; k++)
                        {
                            temp = temp + " " + (Convert.ToString(values[k]));
                        }

                        NewLine("<I1[" + _pLen + "] " + temp + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.INT_2_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.INT_2_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        temp = "";
                        int[] values = (int[])_pData;
                        for (int k = 0; k <= _pLen - 1; k++)
                        {
                            temp = temp + " " + (Convert.ToString(values[k]));
                        }

                        NewLine("<I2[" + _pLen + "] " + temp + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.INT_4_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.INT_4_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        temp = "";
                        int[] values = (int[])_pData;
                        for (int k = 0; k <= _pLen - 1; k++)
                        {
                            temp = temp + " " + (Convert.ToString(values[k]));
                        }

                        NewLine("<I4[" + _pLen + "] " + temp + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.FT_4_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.FT_4_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        temp = "";
                        float[] values = (float[])_pData;
                        for (int k = 0; k <= _pLen - 1; k++)
                        {
                            temp = temp + " " + (Convert.ToString(values[k]));
                        }

                        NewLine("<F4[" + _pLen + "] " + temp + ">");
                    }
                    else if (_type == SECSII_DATA_TYPE.FT_8_TYPE)
                    {
                        _itIndex = DataItemIn(ref o, _itIndex, SECSII_DATA_TYPE.FT_8_TYPE, ref _pLen, ref _pData);
                        StrTemp(_count);
                        temp = "";
                        double[] values = (double[])_pData;
                        for (int k = 0; k <= _pLen - 1; k++)
                        {
                            temp = temp + " " + (Convert.ToString(values[k]));
                        }
                        NewLine("<F8[" + _pLen + "] " + temp + ">");
                    }
                    else
                    {
                        // An unknown type is passed over with the native skipper so that parsing
                        // can go on.
                        _itIndex = DataItemInSkip(ref o, _itIndex, 1);
                    }
                }

            }
            catch (Exception)
            {
            }

            // Closes every list still open when the body ends or parsing failed, indenting each
            // ">" to its level.
            while (_count > 0)
            {
                _count--;
                StrTemp(_count);
                NewLine(">");
            }
            NewLine("<L [0]");
            LogSmlText(this.Header_Data);
            this.Header_Data = "";
        } //block

        /// <summary>
        /// Appends the text as given; no line separator is added between pieces.
        /// </summary>
        private void NewLine(string Msg)
        {
            Header_Data += Msg;
        }

        /// <summary>
        /// Queued without flushing; the next LogTemp call with flush set writes it.
        /// </summary>
        private void LogSmlText(string temp)
        {
            LogTemp(temp, false);
        }

        /// <summary>
        /// Two spaces of indent per nesting level.
        /// </summary>
        private void StrTemp(long temp)
        {
            for (long i = 0; i < temp; i++)
            {
                Header_Data += "  ";
            }
        }

        /// <summary>
        /// "0A-FF" becomes "0A FF", three characters per byte including the separator.
        /// </summary>
        private static string ConBytes(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", " ");
        }

        /// <summary>
        /// Big-endian: 00 00 01 02 gives 258. The double arithmetic is exact for every 32-bit
        /// value.
        /// </summary>
        private static uint ConvertIntToUint(byte a, byte b, byte c, byte d) // MSB First 
        {
            return Convert.ToUInt32((Math.Pow(256, 3) * a) + (Math.Pow(256, 2) * b) + (Math.Pow(256, 1) * c) + (Math.Pow(256, 0) * d));
        }

        private static uint ConvertShortToUint(byte a, byte b) // MSB first
        {
            return Convert.ToUInt32((Math.Pow(256, 1) * a) + (Math.Pow(256, 0) * b));
        }

        private static uint ConvertByteToUint(byte a)
        {
            return Convert.ToUInt32(Math.Pow(256, 0) * a);
        }

        /// <summary>
        /// Big-endian signed read: FF FF FF FE gives 4294967294, which maps to -2.
        /// </summary>
        private static int ConvertIntToInt(byte a, byte b, byte c, byte d, bool getNegative = false)
        {
            long rVal = (long)((Math.Pow(256, 3) * a) + (Math.Pow(256, 2) * b) + (Math.Pow(256, 1) * c) + (Math.Pow(256, 0) * d));
            if ((rVal > 2147483647) && (!getNegative))
            {
                return (int)(rVal - (long)4294967296);
            }
            else
            {
                return (int)rVal;
            }
        }

        /// <summary>
        /// Three big-endian bytes as an unsigned value in 0..16 777 215, used for a three-byte
        /// length field.
        /// </summary>
        private static int ConvertIntToInt3(byte a, byte b, byte c) // MSB First 
        {
            return Convert.ToInt32((Math.Pow(256, 2) * a) + (Math.Pow(256, 1) * b) + (Math.Pow(256, 0) * c));
        }

        /// <summary>
        /// With getNegative set, as GetDatalen uses it for lengths, 0x80 0x00 stays 32768; without
        /// it the result is -32768.
        /// </summary>
        private static int ConvertShortToInt(byte a, byte b, bool getNegative = false) // MSB first
        {
            int rVal = (int)((Math.Pow(256, 1) * a) + (Math.Pow(256, 0) * b));
            if ((rVal > 32767) && (!getNegative))
            {
                return rVal - 65536;
            }
            else
            {
                return rVal;
            }
        }

        /// <summary>
        /// Reads a byte as signed: 200 becomes 200 - 256 = -56.
        /// </summary>
        private static int ConvertSByteToInt(byte a)
        {
            int rVal = (int)(Math.Pow(256, 0) * a);
            if (rVal > 127)
            {
                return rVal - 256;
            }
            else
            {
                return rVal;
            }
        }

        private static string ASCIIBytesToString(byte[] data)
        {
            return ASCII_Encoding.GetString(data);
        }

        /// <summary>
        /// Reversing the whole buffer turns each big-endian double into host order on a
        /// little-endian machine, but also reverses the element order. Element j of the reversed
        /// buffer is therefore stored at index n-1-j, which restores the original order; the
        /// caller's array is reversed in place.
        /// </summary>
        private static double[] Convert_Array_To_Float_Double(byte[] data)
        {
            Array.Reverse(data);
            double[] value = new double[data.Length / 8];
            if (value.Length == 1)
            {
                value[0] = BitConverter.ToDouble(data, 0);
            }
            else
            {
                int j, k;
                j = 0;
                k = value.Length - 1;
                while (j < value.Length)
                {
                    value[k] = BitConverter.ToDouble(data, j * 8);
                    j++;
                    k--;
                }
            }
            return value;
        }

        /// <summary>
        /// Same element-order reversal as the double version, in 4-byte steps.
        /// </summary>
        private static float[] Convert_Array_To_Float(byte[] data)
        {
            Array.Reverse(data);
            float[] value = new float[data.Length / 4];
            if (value.Length == 1)
            {
                value[0] = BitConverter.ToSingle(data, 0);
            }
            else
            {
                int j, k;
                j = 0;
                k = value.Length - 1;
                while (j < value.Length)
                {
                    value[k] = BitConverter.ToSingle(data, j * 4);
                    j++;
                    k--;
                }
            }
            return value;
        }

        /// <summary>
        /// Reads the item's byte count from 1 to 4 bytes after the format byte and divides it by
        /// the element size, giving an element count. A U4 item with byte count 12 gives 3, and any
        /// remainder is dropped (13 also gives 3). The first branch relies on SECSII_DATA_TYPE
        /// numbering: values from LIST_TYPE through INT_1_TYPE, plus UINT_1_TYPE, are treated as
        /// one-byte elements.
        /// </summary>
        private int GetDatalen(byte[] data, int lCurOffset, int num_len_bytes, SECSII_DATA_TYPE type)
        {
            int len = 0;
            if ((type >= SECSII_DATA_TYPE.LIST_TYPE && type <= SECSII_DATA_TYPE.INT_1_TYPE) || type == SECSII_DATA_TYPE.UINT_1_TYPE) // according Type
            {
                if (num_len_bytes == 0)
                {
                    len = data[lCurOffset + 1];

                }
                else if (num_len_bytes == 1)
                {
                    len = ConvertShortToInt(data[lCurOffset + 1], data[lCurOffset + 2], true);
                }
                else if (num_len_bytes == 2)
                {
                    len = ConvertIntToInt3(data[lCurOffset + 1], data[lCurOffset + 2], data[lCurOffset + 3]);
                }
                else if (num_len_bytes == 3)
                {
                    len = ConvertIntToInt(data[lCurOffset + 1], data[lCurOffset + 2], data[lCurOffset + 3], data[lCurOffset + 4], true);
                }
            }
            else if (type == SECSII_DATA_TYPE.INT_2_TYPE || type == SECSII_DATA_TYPE.UINT_2_TYPE)
            {
                if (num_len_bytes == 0)
                {
                    len = data[lCurOffset + 1] / 2;

                }
                else if (num_len_bytes == 1)
                {
                    len = ConvertShortToInt(data[lCurOffset + 1], data[lCurOffset + 2], true) / 2;
                }
                else if (num_len_bytes == 2)
                {
                    len = ConvertIntToInt3(data[lCurOffset + 1], data[lCurOffset + 2], data[lCurOffset + 3]) / 2;
                }
                else if (num_len_bytes == 3)
                {
                    len = ConvertIntToInt(data[lCurOffset + 1], data[lCurOffset + 2], data[lCurOffset + 3], data[lCurOffset + 4], true) / 2;
                }
            }
            else if (type == SECSII_DATA_TYPE.FT_4_TYPE || type == SECSII_DATA_TYPE.INT_4_TYPE || type == SECSII_DATA_TYPE.UINT_4_TYPE)
            {
                if (num_len_bytes == 0)
                {
                    len = data[lCurOffset + 1] / 4;

                }
                else if (num_len_bytes == 1)
                {
                    len = ConvertShortToInt(data[lCurOffset + 1], data[lCurOffset + 2], true) / 4;
                }
                else if (num_len_bytes == 2)
                {
                    len = ConvertIntToInt3(data[lCurOffset + 1], data[lCurOffset + 2], data[lCurOffset + 3]) / 4;
                }
                else if (num_len_bytes == 3)
                {
                    len = ConvertIntToInt(data[lCurOffset + 1], data[lCurOffset + 2], data[lCurOffset + 3], data[lCurOffset + 4], true) / 4;
                }
            }
            else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
            {
                if (num_len_bytes == 0)
                {
                    len = data[lCurOffset + 1] / 8;

                }
                else if (num_len_bytes == 1)
                {
                    len = ConvertShortToInt(data[lCurOffset + 1], data[lCurOffset + 2], true) / 8;
                }
                else if (num_len_bytes == 2)
                {
                    len = ConvertIntToInt3(data[lCurOffset + 1], data[lCurOffset + 2], data[lCurOffset + 3]) / 8;
                }
                else if (num_len_bytes == 3)
                {
                    len = ConvertIntToInt(data[lCurOffset + 1], data[lCurOffset + 2], data[lCurOffset + 3], data[lCurOffset + 4], true) / 8;
                }
            }
            return len;
        }

        /// <summary>
        /// Builds the log file name from mode, address, port and a timestamp taken at Initialize,
        /// so each Initialize starts a new file. Each dotted part is padded to three digits (7
        /// becomes 007) and the port to five (5000 becomes H05000). The address must have four
        /// dotted parts or the indexing throws.
        /// </summary>
        private void LogHeader(string path)
        {
            string strType = HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE ? ("HSSC") : "HSSS";
            string[] available_IP_Address = HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE ? szRemoteIP.Split('.') : szLocalIP.Split('.');
            string strIP = String.Format("{0}.{1}.{2}.{3}", available_IP_Address[0].PadLeft(3, '0'),
                available_IP_Address[1].PadLeft(3, '0'),
                available_IP_Address[2].PadLeft(3, '0'),
                available_IP_Address[3].PadLeft(3, '0'));
            string strPort = HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE ? String.Format("H{0}",
                nRemotePort.ToString().PadLeft(5, '0')) : String.Format("H{0}", nLocalPort.ToString().PadLeft(5, '0'));

            string time, path2;
            time = DateTime.Now.ToString("_yyyyMMddHHmmss");
            // Paths are joined with backslashes, so the name assumes Windows path rules.
            path2 = path == "" ? String.Format("{0}\\Log", Environment.CurrentDirectory) : path;
            if (!Directory.Exists(path2))
                Directory.CreateDirectory(path2);

            logFilePath = String.Format("{0}\\log_{1}_{2}_{3}{4}.txt",
              path2, strType, strIP, strPort, time);
        }

        /// <summary>
        /// Writes one log entry under log_Mutex when logging is on; any exception inside is
        /// swallowed, so logging never stops a send or receive. For control kinds it writes a label
        /// line and then the frame in hex without its length prefix. For sent and received data
        /// messages it writes a header dump, the body in 20-byte lines, the S/F line, the SML text
        /// and the elapsed time.
        /// </summary>
        private void LoggerOut(LogKind pType, bool lLogEnable, object RawData = null, object ilS = null, object iF = null, object W_Bit = null, object ulSystemByte = null, byte[] rawD = null)
        {
            if (lLogEnable)
            {
                string tmp = String.Empty;
                byte[] SSR = new byte[10];
                // Bytes per line in the hex dump of a data message.
                int SSR_Len = 20;
                bool log_MutexLock = false;

                try
                {
                    Monitor.Enter(log_Mutex, ref log_MutexLock);
                    if ((rawD != null) && pType != LogKind.WT_IN && pType != LogKind.WT_RET && pType != LogKind.FH_NONE)
                        tmp = ConBytes(rawD);

                    switch (pType)
                    {
                        case LogKind.FH_NONE:
                            {
                                // Written once per session, before the first version line.
                                if (isNewLogSession)
                                {
                                    LogTemp("==================================================", false);
                                    LogHeader_Cnt++;
                                    isNewLogSession = false;
                                }
                                string strVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                                // Drops the last version component, so a.b.c.d is logged as a.b.c.
                                strVersion = strVersion.Substring(0, strVersion.LastIndexOf('.'));
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                versionText = String.Format("SECS Driver Ver.[{0}]{1}", strVersion, DriverType);
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, versionText), true);
                                break;
                            }
                        case LogKind.SL_REQ:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Recieve [CONNECT.req]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), true);
                                break;
                            }
                        case LogKind.SL_RSP:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Send [CONNECT.rsp]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), true);
                                break;
                            }
                        case LogKind.LT_REQ:
                        case LogKind.HBREQ1:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Recieve [LINKTEST.req]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), true);
                                break;
                            }
                        case LogKind.LT_ACK:
                        case LogKind.HBRSP1:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Send [LINKTEST.rsp]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), true);
                                break;
                            }
                        case LogKind.LT_SND:
                        case LogKind.HBREQ2:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Send [LINKTEST.req]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), true);
                                break;
                            }
                        case LogKind.LT_RSP:
                        case LogKind.HBRSP2:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Recieve [LINKTEST.rsp]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), true);
                                break;
                            }
                        case LogKind.CT_RSP:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Recieve [CONNECT.rsp]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), true);
                                break;
                            }
                        case LogKind.CT_REQ:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Send [CONNECT.req]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), true);
                                break;
                            }
                        case LogKind.FH_SND:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Send [SEPARATE.req]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), true);
                                break;
                            }
                        case LogKind.FH_STOP:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Recieve [SEPARATE.req]";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                LogTemp(tmp.Substring(12), false);
                                if (!isClientDisc)
                                {
                                    header = "Active Socket Disconnecting";
                                    LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), true);
                                }
                                break;
                            }
                        case LogKind.WT_RET:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Recieve SECS-II Message";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                // The first 10 bytes of the frame are logged: the 4-byte prefix
                                // and the first 6 header bytes.
                                Buffer.BlockCopy(rawD, 0, SSR, 0, SSR.Length);
                                LogTemp(BitConverter.ToString(SSR).Replace("-", " "), false);
                                header = String.Format("Receive Primary S{0}F{1}SB[{2}]", (int)ilS, (int)iF, (int)ulSystemByte);
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                // The dump length comes from the frame's own prefix, so it matches
                                // the received size.
                                if (rawD == null || rawD.Length < 4)
                                    MsgLen = (uint)messageLength;
                                else
                                    MsgLen = ConvertIntToUint(rawD[0], rawD[1], rawD[2], rawD[3]);
                                // Splits the dump into 20-byte lines: 30 bytes give 30 % 20 = 10,
                                // so 2 lines.
                                LineCnt = MsgLen % SSR_Len == 0 ? MsgLen / 20 : MsgLen / 20 + 1;
                                for (int i = 0; i < LineCnt; i++)
                                {
                                    string line;
                                    if (MsgLen % SSR_Len == 0 || i != LineCnt - 1)
                                    {
                                        byte[] lineBytes = new byte[SSR_Len];
                                        Buffer.BlockCopy(rawD, i * SSR_Len + 4, lineBytes, 0, lineBytes.Length);
                                        line = BitConverter.ToString(lineBytes).Replace("-", " ");
                                    }
                                    else
                                    {
                                        // Size of the last line from the frame length. A 34-byte
                                        // frame gives 34 % 20 - 4 = 10, and 20 + 10 covers the 30
                                        // bytes after the prefix. A 42-byte frame gives -2, so 20
                                        // - 2 = 18 bytes.
                                        int rest = rawD.Length % SSR_Len - 4;
                                        byte[] lineBytes = new byte[rest <= 0 ? SSR_Len + rest : rest];
                                        Buffer.BlockCopy(rawD, i * SSR_Len + 4, lineBytes, 0, lineBytes.Length);
                                        line = BitConverter.ToString(lineBytes).Replace("-", " ");
                                    }
                                    // Adds two spaces after the tenth byte of a line long enough
                                    // to have one, splitting each line into two halves.
                                    if (line.Length >= 32)
                                        LogTemp(line.Insert(29, "  "), false);
                                    else
                                        LogTemp(line, false);
                                }
                                LogTemp(String.Format("S{0}F{1}{2}", (int)ilS, (int)iF, ((int)W_Bit == 1 ? "W" : "")), false);
                                WriteSmlLog(RawData);
                                if (stopWatch.IsRunning)
                                {
                                    stopWatch.Stop();
                                    float elapsed = (float)stopWatch.Elapsed.TotalSeconds;
                                    LogTemp(String.Format("Elapsed Time: {0} sec", elapsed), true);
                                }
                                break;
                            }
                        case LogKind.WT_IN:
                            {
                                logFileRecord = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                header = "Send SECS-II Message";
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                Buffer.BlockCopy(rawD, 0, SSR, 0, SSR.Length);
                                LogTemp(BitConverter.ToString(SSR).Replace("-", " "), false);
                                header = String.Format("SendSECSIIMessage: [S={0},F={1},SB={2}] ", (int)ilS, (int)iF, (int)ulSystemByte);
                                LogTemp(String.Format("{0} [TYPE=0x00] {1}", logFileRecord, header), false);
                                // The dump length is body plus the 10 header bytes; the 4-byte
                                // prefix is skipped by the +4 offset in each copy.
                                MsgLen = (uint)(RawData == null ? 10 : ((byte[])RawData).Length + 10);
                                LineCnt = MsgLen % SSR_Len == 0 ? MsgLen / 20 : MsgLen / 20 + 1;
                                for (int i = 0; i < LineCnt; i++)
                                {
                                    string line;
                                    if (MsgLen % SSR_Len == 0 || i != LineCnt - 1)
                                    {
                                        byte[] lineBytes = new byte[SSR_Len];
                                        Buffer.BlockCopy(rawD, i * SSR_Len + 4, lineBytes, 0, lineBytes.Length);
                                        line = BitConverter.ToString(lineBytes).Replace("-", " ");
                                    }
                                    else
                                    {
                                        int rest = rawD.Length % SSR_Len - 4;
                                        byte[] lineBytes = new byte[rest <= 0 ? SSR_Len + rest : rest];
                                        Buffer.BlockCopy(rawD, i * SSR_Len + 4, lineBytes, 0, lineBytes.Length);
                                        line = BitConverter.ToString(lineBytes).Replace("-", " ");
                                    }
                                    if (line.Length >= 32)
                                        LogTemp(line.Insert(29, "  "), false);
                                    else
                                        LogTemp(line, false);
                                }
                                LogTemp(String.Format("S{0}F{1}{2}", (int)ilS, (int)iF, ((int)W_Bit == 1 ? "W" : "")), false);
                                WriteSmlLog(RawData);
                                if (stopWatch.IsRunning)
                                {
                                    stopWatch.Stop();
                                    float elapsed = (float)stopWatch.Elapsed.TotalSeconds;
                                    LogTemp(String.Format("Elapsed Time: {0} sec", elapsed), true);
                                }
                                break;
                            }

                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (log_MutexLock)
                        Monitor.Exit(log_Mutex);
                }
            }
        }//const function LoggerOut end

        /// <summary>
        /// Lines queue until a call with flush set, which writes everything queued in UTF-8 and
        /// empties the list. Any line written without flush waits for the next flushing entry.
        /// </summary>
        private void LogTemp(string temp, bool flush = false)
        {
            Data_List.Add(temp);
            if (flush)
            {
                File.AppendAllLines(logFilePath, Data_List, Encoding.UTF8);
                Data_List.Clear();
            }
        }

        /// <summary>
        /// Lists the TCP listeners active on the machine and returns true if any of them uses this
        /// port.
        /// </summary>
        private static bool CheckPortInUse(int port)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
            foreach (IPEndPoint ipEndPoint in ipEndPoints)
            {
                if (ipEndPoint.Port == port)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Sends a separation frame with freshly allocated system bytes and logs it as
        /// SEPARATE.req. Every exception, including a missing writer, is swallowed, so callers can
        /// use it during shutdown regardless of connection state.
        /// </summary>
        private void SendSeparationMsg()
        {
            try
            {
                byte[] resultByte = new byte[] { 0x00, 0x00, 0x00, 0x0a, 0xff, 0xff, 0x00, 0x00, 0x00, 0x09 };
                byte[] bSSR = new byte[4];
                // 10 fixed bytes plus 4 system bytes make 14.
                byte[] rawData = new byte[14];
                int i;

                bool systemBytes_MutexLock = false;
                try
                {
                    Monitor.Enter(systemBytes_Mutex, ref systemBytes_MutexLock);
                    // Reseeding depends on the last used value, not on the counter itself.
                    if (SystemBytes >= int.MaxValue)
                    {
                        systemBytesCounter = ran.Next(0, 10000000);
                    }
                    SystemBytes = systemBytesCounter++;
                }
                finally
                {
                    if (systemBytes_MutexLock)
                        Monitor.Exit(systemBytes_Mutex);
                }

                Int2FourBytes(bSSR, SystemBytes);
                i = 0;
                MyConcat2(rawData, ref i, resultByte, 10, bSSR, 4);
                bw.Write(rawData);
                bw.Flush();

                bool log_MutexLock = false;
                try
                {
                    Monitor.Enter(log_Mutex, ref log_MutexLock);
                    LoggerOut(LogKind.FH_SND, lLogEnable == 1, null, null, null, null, null, rawData);
                }
                finally
                {
                    if (log_MutexLock)
                        Monitor.Exit(log_Mutex);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion private Member Function end

        #region private Member Variable blockF
        /// <summary>
        /// Runs on the captured context for each posted event. It checks the state current at
        /// delivery time, not the event's own id: when disconnected it makes the worker loops quit
        /// and closes the client before raising both events.
        /// </summary>
        private void CSEvent_callback(object o)
        {
            MessageEventData eventData = (MessageEventData)o;
            if (hRet == EVENT_ID.QS_EVENT_DISCONNECTED)
            {
                this.Quit_Thread_Flag = true;
                tcpClient.Close();
            }

            if (CSEvent != null)
            {
                CSEvent(eventData.DeviceId, eventData.EventId, eventData.StreamNumber, eventData.FunctionNumber, eventData.ReplyExpected, eventData.SystemBytes, eventData.RawData, eventData.Header, eventData.Text);
            }
            if (QSEvent != null)
            {
                QSEvent(eventData.DeviceId, eventData.EventId, eventData.StreamNumber, eventData.FunctionNumber, eventData.ReplyExpected, eventData.SystemBytes, eventData.RawData, eventData.Header, eventData.Text);
            }
        }

        /// <summary>
        /// Accept loop for passive mode. It adopts an accepted client only when there is none or
        /// the current one is no longer connected, and closes extra clients at once, so one peer is
        /// served at a time. It ends on the quit flag, any exception, or an unbound listener while
        /// communication is disabled.
        /// </summary>
        private void StartListener()
        {
            while (!Quit_Thread_Flag)
            {
                try
                {
                    if (tl.Server.IsBound)
                    {
                        TcpClient client = tl.AcceptTcpClient();
                        // A connection accepted while shutting down is not adopted and the loop
                        // ends.
                        if (Quit_Thread_Flag) //make StartListener  and Connect Thread Break 
                        {
                            break;
                        }
                        else if (tcpClient == null || ((tcpClient != null) && !tcpClient.Connected))
                        {
                            tcpClient = client;
                            ns = tcpClient.GetStream();
                            bw = new BinaryWriter(ns);

                            if (_ListenerThread == null || (!_ListenerThread.IsAlive))
                            {
                                _ListenerThread = new Thread(StartSocket) { IsBackground = true };
                                _ListenerThread.Start();
                            }
                        }
                        else
                        {
                            client.Close();
                        }
                    }
                    else
                    {
                        if (disableHSMS)
                            break;
                    }
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Connect loop for active mode. It creates a new TcpClient per attempt and retries every
        /// 100 ms until connected or told to quit. On success it sends SELECT.req, starts the
        /// reader and ends; the reply is handled in ReceiveMessage.
        /// </summary>
        private void ActiveConnection()
        {
            while (!Quit_Thread_Flag)
            {
                try
                {
                    tcpClient = new TcpClient();
                    tcpClient.Connect(ipEndPoint);
                    if (tcpClient.Connected)
                    {
                        ns = tcpClient.GetStream();
                        bw = new BinaryWriter(ns);
                        byte[] head_SELECT = new byte[]{0x00, 0x00, 0x00, 0x0a, 0xff, 0xff,
            0x00, 0x00, 0x00, 0x01, // SELECT.req
            0x01, 0x41, 0xCD, 0x62};// fixed System bytes
                        bw.Write(head_SELECT);
                        bw.Flush();
                        // Logged as a sent CONNECT.req.
                        LoggerOut(LogKind.CT_REQ, lLogEnable == 1, null, null, null, null, null, head_SELECT);

                        if (_ListenerThread == null || (!_ListenerThread.IsAlive))
                        {
                            _ListenerThread = new Thread(StartSocket) { IsBackground = true };
                            _ListenerThread.Start();
                        }
                        break;
                    }
                }
                catch (Exception)
                {
                    // A failed attempt closes its client before the pause and the next try.
                    tcpClient.Close();
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Ticks once a second while neither disconnected nor quitting. When the count reaches
        /// lLinkTestPeriod it sends a LINKTEST.req with fresh system bytes and starts the T6 wait.
        /// Received data messages reset the count, so link tests are sent only after a quiet
        /// period. A failed write is swallowed and the loop goes on.
        /// </summary>
        private void LinkTest_Send() // sends LINKTEST.req every lLinkTestPeriod seconds
        {
            byte[] head_LINKTEST = new byte[]{0x00, 0x00, 0x00, 0x0A, 0xFF, 0xFF, 0x00, 0x00,
            0x00, 0x05}; // header for LINKTEST.req
            byte[] systemBytesBuf = new byte[4];
            byte[] linkTestMsg = new byte[14];
            lLinkTest = 0;
            int len;
            while ((hRet != EVENT_ID.QS_EVENT_DISCONNECTED) && !Quit_Thread_Flag)
            {
                lLinkTest += 1;

                if (lLinkTest >= lLinkTestPeriod)
                {
                    bool systemBytes_MutexLock = false;

                    try
                    {
                        Monitor.Enter(systemBytes_Mutex, ref systemBytes_MutexLock);
                        lLinkTest = 0;
                        len = 0;

                        if (SystemBytes >= int.MaxValue)
                        {
                            systemBytesCounter = ran.Next(0, 10000000);
                        }
                        SystemBytes = systemBytesCounter++;
                        Int2FourBytes(systemBytesBuf, SystemBytes);
                        MyConcat2(linkTestMsg, ref len, head_LINKTEST, 10, systemBytesBuf, 4);
                        LogKind reqType;
                        if (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_PASSIVE_MODE)
                            reqType = LogKind.LT_SND;
                        else
                            reqType = LogKind.HBREQ2;
                        bw.Write(linkTestMsg);
                        bw.Flush();
                        LoggerOut(reqType, lLogEnable == 1, null, null, null, null, null, linkTestMsg);
                        // Setting this starts T6_ControlTimeout counting, and LastSystemBytes lets
                        // ReceiveMessage recognise the matching response.
                        isSendLinkTest = true;
                        LastSystemBytes = SystemBytes;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (systemBytes_MutexLock)
                            Monitor.Exit(systemBytes_Mutex);
                    }
                }
                Thread.Sleep(1000);
            }
            return;
        }

        /// <summary>
        /// Reports a timeout as an S9F9 header with fresh system bytes, device byte 0 and no W-bit,
        /// posted as a QS_EVENT_REPLY_TIMEOUT event. A T6 timeout also sends a separation while
        /// systemBytes_Mutex is still held, which works because the lock is reentrant.
        /// </summary>
        private void Timeout_event(TimeoutKind kind, int sentSystemBytes = 0) // reports a timeout as S9F9
        {
            bool systemBytes_MutexLock = false;
            try
            {
                Monitor.Enter(systemBytes_Mutex, ref systemBytes_MutexLock);

                if (SystemBytes >= int.MaxValue)
                {
                    systemBytesCounter = ran.Next(0, 10000000);
                }
                SystemBytes = systemBytesCounter++;

                byte[] s9f9Header = new byte[10];
                byte[] headerStart = new byte[6];
                headerStart[2] = 9; // S9
                headerStart[3] = 9; // F9
                byte[] systemBytesBuf = new byte[4];
                Int2FourBytes(systemBytesBuf, SystemBytes);
                int k = 0;
                MyConcat2(s9f9Header, ref k, headerStart, headerStart.Length, systemBytesBuf, 4);

                // "T3_reply" gives "T3", "T8_inter_character" gives "T8".
                string timerName = kind.ToString().Substring(0, 2);
                string tmp;
                if (kind == TimeoutKind.T3_reply)
                    tmp = String.Format("{0} [{1} Timeout] SystemBytes={2}", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), timerName, sentSystemBytes);
                else
                    tmp = String.Format("{0} [{1} Timeout]", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), timerName);

                MessageEventData _cs_temp = new MessageEventData { EventId = EVENT_ID.QS_EVENT_REPLY_TIMEOUT, Header = s9f9Header, Text = tmp };
                QSyncCtxt.Post(new SendOrPostCallback(CSEvent_callback), _cs_temp);
                if (kind == TimeoutKind.T6_control)
                {
                    SendSeparationMsg();
                }
            }
            finally
            {
                if (systemBytes_MutexLock)
                    Monitor.Exit(systemBytes_Mutex);
            }
        }
        
        /// <summary>
        /// While a link-test response is outstanding, counts seconds and reports T6 once the count
        /// reaches ControlTimeout. The count resets but the wait flag stays set, so the report
        /// repeats every ControlTimeout seconds until a matching response arrives.
        /// </summary>
        private void T6_ControlTimeout()// block for T6 Timeout
        {
            while (!Quit_Thread_Flag)
            {
                if (isSendLinkTest)
                {
                    ++T6_Cnt;
                    if (T6_Cnt >= ControlTimeout)
                    {
                        Timeout_event(TimeoutKind.T6_control, 0);
                        T6_Cnt = 0;
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Waits for a reply to one sent message by polling replyList once a second. With
        /// ReplyTimeout 45 the first check is immediate and the 46th, about 45 s after the send,
        /// raises T3. The loop ends early on a reply or when the driver quits.
        /// </summary>
        private void T3_Responsetime(int iSendSB)  // block for T3 Timeout
        {
            int count = 0;
            while (!Quit_Thread_Flag)
            {
                ++count;
                bool replied;
                // Any received message with the W-bit clear and the same system bytes counts as
                // the reply; stream and function are not compared.
                lock (replyList_Mutex) replied = replyList.Contains(iSendSB);
                if (count > ReplyTimeout && !replied)
                {
                    Timeout_event(TimeoutKind.T3_reply, iSendSB);
                    return;
                }
                else if (replied)
                {
                    bool replyList_MutexLock = false;
                    try
                    {
                        Monitor.Enter(replyList_Mutex, ref replyList_MutexLock);
                        // Beyond 100 entries the oldest 10 are dropped, so the list stays bounded
                        // while threads keep waiting.
                        if (replyList.Count > 100)
                        {
                            replyList.RemoveRange(0, 10);
                        }
                    }
                    finally
                    {
                        if (replyList_MutexLock)
                            Monitor.Exit(replyList_Mutex);
                    }
                    break;
                }
                Thread.Sleep(1000);
            }
            return;
        }

        /// <summary>
        /// Counts seconds while a frame is incomplete. When the count reaches InterCharacterTimeout
        /// it drops the partial frame, clears the incomplete state and reports T8; continue skips
        /// the sleep so the next check follows at once.
        /// </summary>
        private void T8_Responsetime()  // block for T8 Timeout
        {
            while (!Quit_Thread_Flag)
            {
                if (isT8InterCharacterTimeoutStart)
                {
                    ++T8_Cnt;
                    if (T8_Cnt >= InterCharacterTimeout)
                    {
                        isT8InterCharacterTimeoutStart = false;
                        SSRBuf = null;
                        T8_Cnt = 0;
                        Timeout_event(TimeoutKind.T8_inter_character, 0);
                        continue;
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Handles one complete frame: 4-byte prefix, 10-byte header at bytes 4..13, then the body.
        /// Control frames (bytes 4 and 5 both 0xFF) are answered or used to update state according
        /// to byte 9 and the connection mode. Data frames are posted, noted as replies when the
        /// W-bit is clear, and logged. It returns true only after a separation, so the reader
        /// stops.
        /// </summary>
        private bool ReceiveMessage(byte[] data_SSR)
        {
            // The field is cleared, but the parameter still refers to the same array, so the frame
            // stays readable here.
            SSRBuf = null;
            MessageEventData tmp = default(MessageEventData);
            string _tmp;
            int i;
            if ((data_SSR[4] == 0xFF) && (data_SSR[5] == 0xFF)) // Control Message
            {
                if (data_SSR[9] == 0x01 && HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_PASSIVE_MODE) // Passive: SELECT.req received
                {
                    LoggerOut(LogKind.SL_REQ, lLogEnable == 1, null, null, null, null, null, data_SSR);
                    // The reply reuses the request frame and changes only byte 9, so the
                    // SELECT.rsp carries the request's system bytes.
                    data_SSR[9] = 0x02;
                    bw.Write(data_SSR);
                    bw.Flush();
                    // The change to connected starts the link-test, T6 and T8 threads through the
                    // hRet setter.
                    hRet = EVENT_ID.QS_EVENT_CONNECTED;
                    LoggerOut(LogKind.SL_RSP, lLogEnable == 1, null, null, null, null, null, data_SSR);
                }
                else if ((data_SSR[9] == 0x02) && (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE)) // Active: SELECT.rsp received
                {
                    hRet = EVENT_ID.QS_EVENT_CONNECTED;
                    LoggerOut(LogKind.CT_RSP, lLogEnable == 1, null, null, null, null, null, data_SSR);
                }
                else if ((data_SSR[9] == 0x05) && (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_PASSIVE_MODE)) // Passive: LINKTEST.req received
                {
                    LoggerOut(LogKind.LT_REQ, lLogEnable == 1, null, null, null, null, null, data_SSR);
                    // The response is the request with byte 9 changed, which echoes the peer's
                    // system bytes as required for matching.
                    data_SSR[9] = 0x06; // linktest respond 0x06
                    bw.Write(data_SSR);
                    bw.Flush();
                    LoggerOut(LogKind.LT_ACK, lLogEnable == 1, null, null, null, null, null, data_SSR);
                    return false;
                }
                else if ((data_SSR[9] == 0x06) && (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_PASSIVE_MODE))
                {
                    bool systemBytes_MutexLock = false;
                    try
                    {
                        Monitor.Enter(systemBytes_Mutex, ref systemBytes_MutexLock);
                        // Only a response carrying the system bytes of the last LINKTEST.req sent
                        // ends the T6 wait; any other value keeps it running.
                        isSendLinkTest = !((ConvertIntToInt(data_SSR[10], data_SSR[11], data_SSR[12], data_SSR[13])) == LastSystemBytes);
                        LoggerOut(LogKind.LT_RSP, lLogEnable == 1, null, null, null, null, null, data_SSR); // Receive: LINKTEST.rsp message
                    }
                    finally
                    {
                        if (systemBytes_MutexLock)
                            Monitor.Exit(systemBytes_Mutex);
                    }
                    return false;
                }
                else if ((data_SSR[9] == 0x05) && (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE)) // Active: LINKTEST.req received
                {
                    LoggerOut(LogKind.HBREQ1, lLogEnable == 1, null, null, null, null, null, data_SSR);
                    data_SSR[9] = 0x06; // linktest respond 0x06
                    bw.Write(data_SSR);
                    bw.Flush();
                    LoggerOut(LogKind.HBRSP1, lLogEnable == 1, null, null, null, null, null, data_SSR);
                    return false;
                }
                else if ((data_SSR[9] == 0x06) && (HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE))
                {
                    bool systemBytes_MutexLock = false;
                    try
                    {
                        Monitor.Enter(systemBytes_Mutex, ref systemBytes_MutexLock);
                        isSendLinkTest = !((ConvertIntToInt(data_SSR[10], data_SSR[11], data_SSR[12], data_SSR[13])) == LastSystemBytes);
                        LoggerOut(LogKind.HBRSP2, lLogEnable == 1, null, null, null, null, null, data_SSR); // Receive: LINKTEST.rsp message
                    }
                    finally
                    {
                        if (systemBytes_MutexLock)
                            Monitor.Exit(systemBytes_Mutex);
                    }
                    return false;
                }
                else if (data_SSR[9] == 0x09) // Receive Separation Message
                {
                    // The separation is echoed back unless communication is disabled; the
                    // disconnect below happens in both cases.
                    if (!this.disableHSMS)
                    {
                        bw.Write(data_SSR);
                        bw.Flush();
                        LoggerOut(LogKind.FH_STOP, lLogEnable == 1, null, null, null, null, null, data_SSR);
                    }
                    // The setter waits here for the link-test thread to finish, which can take up
                    // to its 1-second sleep.
                    hRet = EVENT_ID.QS_EVENT_DISCONNECTED;
                }
            }
            else
            {
                hRet = EVENT_ID.QS_EVENT_RECV_MSG;
            }

            // System bytes from header bytes 6 to 9 (frame bytes 10 to 13), big-endian.
            i = ConvertIntToInt(data_SSR[10], data_SSR[11], data_SSR[12], data_SSR[13]);

            if (hRet == EVENT_ID.QS_EVENT_RECV_MSG) // data message
            {
                // A received data message restarts the link-test interval.
                lLinkTest = 0;
                if (lLogEnable == 1)
                {
                    stopWatch.Reset();
                    stopWatch.Start();
                }
                if (data_SSR.Length == 0)
                    return false;

                // Stream byte 0x81 gives W-bit 1 and stream 1.
                int bwBit = (data_SSR[6] & 0x80) == 0x80 ? 1 : 0;           //W-bit
                int streamNumber = data_SSR[6] >= 0x80 ? (data_SSR[6] - 0x80) : data_SSR[6]; // stream
                int fValue = data_SSR[7];           //function
                byte[] tmppHSMSRaw = new byte[10];      //10 bytes HSMS header
                Array.Copy(data_SSR, 4, tmppHSMSRaw, 0, tmppHSMSRaw.Length);
                object pHSMSRaw = tmppHSMSRaw;
                object pSECSIIRaw = null;
                // Only frames longer than the 14 bytes of prefix and header carry a body.
                if (data_SSR.Length > 14)
                {
                    byte[] tmppHSMSRaw2 = new byte[data_SSR.Length - 14];
                    Array.Copy(data_SSR, 14, tmppHSMSRaw2, 0, tmppHSMSRaw2.Length);
                    pSECSIIRaw = tmppHSMSRaw2;
                }
                _tmp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                string tmpStr = string.Format("{0} /Recieve[{1},{2}] : ", _tmp, streamNumber, fValue);
                for (int iIdx = 0; iIdx < tmppHSMSRaw.Length; iIdx++)
                {
                    if (iIdx == tmppHSMSRaw.Length - 1)
                        tmpStr = tmpStr + tmppHSMSRaw[iIdx].ToString("X2") + "\r\n";
                    else
                        tmpStr = tmpStr + tmppHSMSRaw[iIdx].ToString("X2") + " ";
                }

                hRet = EVENT_ID.QS_EVENT_RECV_MSG;

                tmp.EventId = hRet;
                tmp.DeviceId = lDeviceID;
                tmp.StreamNumber = streamNumber;
                tmp.FunctionNumber = fValue;
                tmp.ReplyExpected = bwBit;
                tmp.SystemBytes = i;
                tmp.RawData = pSECSIIRaw;
                tmp.Header = pHSMSRaw;
                tmp.Text = tmpStr;

                QSyncCtxt.Post(new SendOrPostCallback(CSEvent_callback), tmp);


                // A message without the W-bit is taken as a reply, and its system bytes end a
                // waiting T3 thread.
                if (bwBit == 0)
                {
                    bool replyList_MutexLock = false;
                    try
                    {
                        Monitor.Enter(replyList_Mutex, ref replyList_MutexLock);
                        replyList.Add(i);
                    }
                    finally
                    {
                        if (replyList_MutexLock)
                            Monitor.Exit(replyList_Mutex);
                    }
                }

                bool log_MutexLock = false;
                try
                {
                    Monitor.Enter(log_Mutex, ref log_MutexLock);
                    LoggerOut(LogKind.WT_RET, lLogEnable == 1, tmp.RawData, streamNumber, fValue, bwBit, i, data_SSR);
                }
                finally
                {
                    if (log_MutexLock)
                        Monitor.Exit(log_Mutex);
                }
            }
            else                                                    // control events
            {
                // Control events carry only the id and the system bytes; the other fields keep
                // their defaults.
                tmp.EventId = hRet;
                tmp.SystemBytes = i;
                QSyncCtxt.Post(new SendOrPostCallback(CSEvent_callback), tmp);
                if (hRet == EVENT_ID.QS_EVENT_DISCONNECTED)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds frames from raw TCP reads, each frame being a 4-byte big-endian length plus
        /// that many bytes. It handles one exact frame, a first part, several frames in one read,
        /// later parts that finish a frame and may carry more, and a length prefix split across
        /// reads. Every complete frame goes to ReceiveMessage; true is returned as soon as one
        /// reports a separation.
        /// </summary>
        private bool ConcatenateReading(byte[] data1, int Len1) // Recieve Message and packeting
        {
            if (isT8InterCharacterTimeoutStart == false) // new message
            {
                if (SSRBuf == null || SSRBuf.Length == 0)
                {
                    // Fewer than 4 bytes cannot give a length, so they are kept in MultiRBuf and
                    // the incomplete state starts T8.
                    if (Len1 >= 4)
                    {
                        // A prefix 00 00 00 0A gives messageLength 10 and a 14-byte frame buffer.
                        messageLength = ConvertIntToInt(data1[0], data1[1], data1[2], data1[3]);
                        SSRBuf = new byte[messageLength + 4];
                        MultiRBuf = null;
                    }
                    else
                    {
                        MultiRBuf = data1.Take(Len1).ToArray();
                        isT8InterCharacterTimeoutStart = true;
                        return false;
                    }

                    // A short read keeps its bytes and records the shortfall: a 14-byte frame with
                    // 8 bytes read leaves lFirst_Part_Len 6.
                    if (Len1 < messageLength + 4) // first part of a message
                    {
                        lFirst_Part_Len = messageLength + 4 - Len1;
                        Array.Copy(data1, SSRBuf, Len1);
                        isT8InterCharacterTimeoutStart = true;
                        return false;
                    }

                    // Counts frames by following length prefixes. Len1 30 with a 14-byte first
                    // frame and a next prefix of 12 gives 14, then 14 + 16 = 30, so 2 frames that
                    // end exactly at the end of the read.
                    if (Len1 > messageLength + 4) // more than one message
                    {
                        int _StartPoint = 0, _FourBytes = 0, num = 0;
                        do
                        {// calculate how many message
                            if (_FourBytes == 0)
                                _FourBytes = messageLength + 4;
                            else
                                _FourBytes += ConvertIntToInt(data1[_FourBytes], data1[_FourBytes + 1], data1[_FourBytes + 2], data1[_FourBytes + 3]) + 4;
                            num++;

                        } while (_FourBytes < Len1);

                        if (Len1 == _FourBytes) // whole messages only
                        {
                            for (int i = 0; i < num; i++)
                            {
                                // The first frame's length is already in messageLength; later ones
                                // are read at each frame's start.
                                if (i != 0)
                                    messageLength = ConvertIntToInt(data1[_StartPoint], data1[_StartPoint + 1], data1[_StartPoint + 2], data1[_StartPoint + 3]);

                                SSRBuf = new byte[messageLength + 4];
                                Array.Copy(data1, _StartPoint, SSRBuf, 0, SSRBuf.Length);
                                _StartPoint += messageLength + 4;
                                if (ReceiveMessage(SSRBuf))
                                {
                                    return true;
                                }
                            }
                            return false;
                        }

                        if (_FourBytes <= Len1)
                            return false;

                        // last message is incomplete
                        num = num - 1;
                        for (int i = 0; i < num; i++)
                        {
                            if (i != 0)
                                messageLength = ConvertIntToInt(data1[_StartPoint], data1[_StartPoint + 1], data1[_StartPoint + 2], data1[_StartPoint + 3]);

                            SSRBuf = new byte[messageLength + 4];
                            Array.Copy(data1, _StartPoint, SSRBuf, 0, SSRBuf.Length);
                            _StartPoint += messageLength + 4;
                            if (ReceiveMessage(SSRBuf))
                            {
                                return true;
                            }

                        }
                        messageLength = ConvertIntToInt(data1[_StartPoint], data1[_StartPoint + 1], data1[_StartPoint + 2], data1[_StartPoint + 3]);

                        SSRBuf = new byte[messageLength + 4];
                        lFirst_Part_Len = messageLength + 4 - (Len1 - _StartPoint);
                        Array.Copy(data1, _StartPoint, SSRBuf, 0, Len1 - _StartPoint);

                        isT8InterCharacterTimeoutStart = true;
                        return false;
                    }

                    // exactly one message
                    Array.Copy(data1, SSRBuf, Len1);
                    isT8InterCharacterTimeoutStart = false;
                    if (ReceiveMessage(SSRBuf))
                    {
                        return true;
                    }
                    return false;
                }
            }

            if (isT8InterCharacterTimeoutStart == true) // rest of a message
            {
                if (MultiRBuf == null)
                {
                    int _StartPoint = 0;
                    // The read completes the frame exactly, so it is dispatched and the incomplete
                    // state ends.
                    if (Len1 == lFirst_Part_Len)
                    {
                        for (int i = SSRBuf.Length - lFirst_Part_Len; i < SSRBuf.Length; i++)
                        {
                            SSRBuf[i] = data1[_StartPoint];
                            _StartPoint++;
                        }
                        isT8InterCharacterTimeoutStart = false;
                        if (ReceiveMessage(SSRBuf))
                        {
                            return true;
                        }
                    }
                    else if (Len1 < lFirst_Part_Len)
                    {
                        int result = lFirst_Part_Len;
                        for (int i = SSRBuf.Length - result; i < SSRBuf.Length - result + Len1; i++)
                        {
                            SSRBuf[i] = data1[_StartPoint];
                            _StartPoint++;
                            lFirst_Part_Len--;
                        }

                    }
                    else if (Len1 > lFirst_Part_Len)
                    {                        // rest of the message and further messages
                        // Fills the rest of the frame, dispatches it, then treats the remaining
                        // bytes as new frames using the same counting as a fresh read.
                        int idx = SSRBuf.Length - lFirst_Part_Len;
                        do
                        {
                            SSRBuf[idx] = data1[_StartPoint];
                            _StartPoint++;
                            idx++;
                            lFirst_Part_Len--;
                        } while (lFirst_Part_Len > 0);

                        if (ReceiveMessage(SSRBuf))
                        {
                            return true;
                        }

                        // Further frames are parsed only when more than 4 bytes follow the
                        // completed frame.
                        if (Len1 > _StartPoint + 4)
                        {
                            messageLength = ConvertIntToInt(data1[_StartPoint], data1[_StartPoint + 1], data1[_StartPoint + 2], data1[_StartPoint + 3]);
                            int _spt = _StartPoint;
                            int replyMsgCount = 0;
                            int TotalLength = 0;
                            do
                            {// calculate how many message
                                if (TotalLength == 0)
                                    TotalLength = messageLength + 4 + _StartPoint;
                                else
                                    TotalLength += ConvertIntToInt(data1[TotalLength], data1[TotalLength + 1], data1[TotalLength + 2], data1[TotalLength + 3]) + 4;
                                replyMsgCount++;
                            } while (TotalLength < Len1);

                            // The remaining frames end exactly at the end of the read, so all are
                            // dispatched and the incomplete state ends.
                            if (Len1 == TotalLength)
                            {
                                for (int i = 0; i < replyMsgCount; i++)
                                {
                                    if (i != 0)
                                        messageLength = ConvertIntToInt(data1[_spt], data1[_spt + 1], data1[_spt + 2], data1[_spt + 3]);

                                    SSRBuf = new byte[messageLength + 4];
                                    Array.Copy(data1, _spt, SSRBuf, 0, SSRBuf.Length);
                                    _spt += messageLength + 4;
                                    if (ReceiveMessage(SSRBuf))
                                    {
                                        return true;
                                    }
                                }
                                isT8InterCharacterTimeoutStart = false;
                            }
                            else if (TotalLength > Len1) // last message is incomplete
                            {
                                // The last frame is partial: the whole ones are dispatched and the
                                // tail is kept, with its shortfall, for the next read.
                                replyMsgCount--;
                                for (int i = 0; i < replyMsgCount; i++)
                                {
                                    if (i != 0)
                                        messageLength = ConvertIntToInt(data1[_spt], data1[_spt + 1], data1[_spt + 2], data1[_spt + 3]);

                                    SSRBuf = new byte[messageLength + 4];
                                    Array.Copy(data1, _spt, SSRBuf, 0, SSRBuf.Length);
                                    _spt += messageLength + 4;

                                    if (ReceiveMessage(SSRBuf))
                                    {
                                        return true;
                                    }
                                }
                                messageLength = ConvertIntToInt(data1[_spt], data1[_spt + 1], data1[_spt + 2], data1[_spt + 3]);

                                SSRBuf = new byte[messageLength + 4];
                                lFirst_Part_Len = messageLength + 4 - (Len1 - _spt);
                                Array.Copy(data1, _spt, SSRBuf, 0, Len1 - _spt);
                            }
                        }
                    }
                }
                else // length header was split
                {
                    // Joins the stored prefix bytes with the new read. Only when the combined
                    // bytes are exactly one frame (2 bytes, then 12 more with prefix 10, makes 14)
                    // is it reprocessed as a fresh read; the state is cleared first so the
                    // new-message path is taken.
                    MultiRBuf = MultiRBuf.Concat(data1).ToArray();

                    if (ConvertIntToInt(MultiRBuf[0], MultiRBuf[1], MultiRBuf[2], MultiRBuf[3]) + 4 == MultiRBuf.Length)
                    {
                        isT8InterCharacterTimeoutStart = false;
                        ConcatenateReading(MultiRBuf, MultiRBuf.Length);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reader loop for one connection. It pauses 25 ms, reads up to 4096 bytes and passes them
        /// to ConcatenateReading while holding sendReceive_Mutex. It ends after a separation, or
        /// after an exception whose message marks a closed connection, posting a disconnect event
        /// in that case. Other exceptions drop any partial frame and the loop goes on.
        /// </summary>
        private void StartSocket()
        {
            while (!Quit_Thread_Flag)
            {
                try
                {
                    if (ns.CanRead)
                    {
                        Thread.Sleep(25);
                        byte[] receiveData = new byte[4096];                               //RecvByteArray
                        Rcv_Size = ns.Read(receiveData, 0, receiveData.Length);
                        // A 0-byte read means the peer closed; this message contains "closed", so
                        // the catch below treats it as a disconnect.
                        if (Rcv_Size == 0)
                            throw new IOException("The connection was closed by the peer.");

                        bool sendReceive_MutexLock = false;
                        try
                        {
                            Monitor.Enter(sendReceive_Mutex, ref sendReceive_MutexLock);
                            if (Rcv_Size > 0 && ConcatenateReading(receiveData, Rcv_Size))
                            {
                                // Separation received
                                bw = null;
                                // Stops reading after a separation; the writer has just been
                                // cleared, so later sends fail.
                                break;
                            }
                        }
                        finally
                        {
                            if (sendReceive_MutexLock)
                                Monitor.Exit(sendReceive_Mutex);
                        }
                        // Flush on a NetworkStream has no effect on received data.
                        ns.Flush();
                    }
                }
                catch (Exception ExError)
                {
                    // A partial frame cannot be continued after an error, so it is dropped along
                    // with the T8 state.
                    isT8InterCharacterTimeoutStart = false;
                    SSRBuf = null;
                    // Disconnects are recognised only by these words in the exception message
                    // text.
                    if (ExError.Message.Contains("closed") || ExError.Message.Contains("aborted") || ExError.Message.Contains("forcibly"))
                    {
                        // Setting this waits on the reader thread for the link-test loop to end
                        // before the event is posted.
                        hRet = EVENT_ID.QS_EVENT_DISCONNECTED;
                        MessageEventData tmp = new MessageEventData { EventId = EVENT_ID.QS_EVENT_DISCONNECTED };
                        QSyncCtxt.Post(new SendOrPostCallback(CSEvent_callback), tmp);
                        break;
                    }
                }
            }
        }

        #endregion private Member Variable block end
    }
    // --------------- end LANNONIX_SECS class ---------------
}

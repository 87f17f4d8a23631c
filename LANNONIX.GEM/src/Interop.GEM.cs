using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LANNONIX
{
    /// <summary>
    /// GEM Driver.
    /// </summary>
    public partial class GemHost
    {
        private _ICGWrapperEvents_CGEventEventHandler cgEventDelegate;

        /// <summary>
        /// Event for notifying the GEM events to host.
        /// </summary>
        public event _ICGWrapperEvents_CGEventEventHandler CGEvent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // The lock-free add loop reads the current delegate, builds the combined list and
                // publishes it with CompareExchange. The loop retries whenever another thread
                // changed the field in between, so concurrent subscribers are never lost.
                _ICGWrapperEvents_CGEventEventHandler handler = this.cgEventDelegate;
                _ICGWrapperEvents_CGEventEventHandler previous;
                do
                {
                    previous = handler;
                    _ICGWrapperEvents_CGEventEventHandler updated = (_ICGWrapperEvents_CGEventEventHandler)Delegate.Combine(previous, value);
                    handler = Interlocked.CompareExchange<_ICGWrapperEvents_CGEventEventHandler>(ref this.cgEventDelegate, updated, previous);
                }
                while (handler != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // This is the removal counterpart of the add loop above, retried until no
                // concurrent change intervenes. Removing a handler that was never added leaves the
                // list unchanged.
                _ICGWrapperEvents_CGEventEventHandler handler = this.cgEventDelegate;
                _ICGWrapperEvents_CGEventEventHandler previous;
                do
                {
                    previous = handler;
                    _ICGWrapperEvents_CGEventEventHandler updated = (_ICGWrapperEvents_CGEventEventHandler)Delegate.Remove(previous, value);
                    handler = Interlocked.CompareExchange<_ICGWrapperEvents_CGEventEventHandler>(ref this.cgEventDelegate, updated, previous);
                }
                while (handler != previous);
            }
        }

        private _ICGWrapperEvents_CGEventEventHandler cgEventBackupHandler;

        /// <summary>
        /// Event for notifying the GEM events to controller.
        /// </summary>
        public event _ICGWrapperEvents_CGEventEventHandler QGEvent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // This uses the same compare-and-swap pattern as CGEvent, but with its own backing
                // field, so host and controller subscribers stay in separate lists.
                _ICGWrapperEvents_CGEventEventHandler handler = this.cgEventBackupHandler;
                _ICGWrapperEvents_CGEventEventHandler previous;
                do
                {
                    previous = handler;
                    _ICGWrapperEvents_CGEventEventHandler updated = (_ICGWrapperEvents_CGEventEventHandler)Delegate.Combine(previous, value);
                    handler = Interlocked.CompareExchange<_ICGWrapperEvents_CGEventEventHandler>(ref this.cgEventBackupHandler, updated, previous);
                }
                while (handler != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                _ICGWrapperEvents_CGEventEventHandler handler = this.cgEventBackupHandler;
                _ICGWrapperEvents_CGEventEventHandler previous;
                do
                {
                    previous = handler;
                    _ICGWrapperEvents_CGEventEventHandler updated = (_ICGWrapperEvents_CGEventEventHandler)Delegate.Remove(previous, value);
                    handler = Interlocked.CompareExchange<_ICGWrapperEvents_CGEventEventHandler>(ref this.cgEventBackupHandler, updated, previous);
                }
                while (handler != previous);
            }
        }

        private _ICGWrapperEvents_PPEventEventHandler PpEventHandler;

        /// <summary>
        /// Event for notifying the process program events to host.
        /// </summary>
        public event _ICGWrapperEvents_PPEventEventHandler PPEvent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // The compare-and-swap subscription loop keeps concurrent adds from overwriting
                // each other.
                _ICGWrapperEvents_PPEventEventHandler handler = this.PpEventHandler;
                _ICGWrapperEvents_PPEventEventHandler previous;
                do
                {
                    previous = handler;
                    _ICGWrapperEvents_PPEventEventHandler updated = (_ICGWrapperEvents_PPEventEventHandler)Delegate.Combine(previous, value);
                    handler = Interlocked.CompareExchange<_ICGWrapperEvents_PPEventEventHandler>(ref this.PpEventHandler, updated, previous);
                }
                while (handler != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                _ICGWrapperEvents_PPEventEventHandler handler = this.PpEventHandler;
                _ICGWrapperEvents_PPEventEventHandler previous;
                do
                {
                    previous = handler;
                    _ICGWrapperEvents_PPEventEventHandler updated = (_ICGWrapperEvents_PPEventEventHandler)Delegate.Remove(previous, value);
                    handler = Interlocked.CompareExchange<_ICGWrapperEvents_PPEventEventHandler>(ref this.PpEventHandler, updated, previous);
                }
                while (handler != previous);
            }
        }

        private _ICGWrapperEvents_TerminalMsgReceiveEventHandler terminalMessageHandler;

        /// <summary>
        /// Event for notifying the terminal messages to host.
        /// </summary>
        public event _ICGWrapperEvents_TerminalMsgReceiveEventHandler TerminalMsgReceive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // The compare-and-swap subscription loop keeps concurrent adds from overwriting
                // each other.
                _ICGWrapperEvents_TerminalMsgReceiveEventHandler handler = this.terminalMessageHandler;
                _ICGWrapperEvents_TerminalMsgReceiveEventHandler previous;
                do
                {
                    previous = handler;
                    _ICGWrapperEvents_TerminalMsgReceiveEventHandler updated = (_ICGWrapperEvents_TerminalMsgReceiveEventHandler)Delegate.Combine(previous, value);
                    handler = Interlocked.CompareExchange<_ICGWrapperEvents_TerminalMsgReceiveEventHandler>(ref this.terminalMessageHandler, updated, previous);
                }
                while (handler != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                _ICGWrapperEvents_TerminalMsgReceiveEventHandler handler = this.terminalMessageHandler;
                _ICGWrapperEvents_TerminalMsgReceiveEventHandler previous;
                do
                {
                    previous = handler;
                    _ICGWrapperEvents_TerminalMsgReceiveEventHandler updated = (_ICGWrapperEvents_TerminalMsgReceiveEventHandler)Delegate.Remove(previous, value);
                    handler = Interlocked.CompareExchange<_ICGWrapperEvents_TerminalMsgReceiveEventHandler>(ref this.terminalMessageHandler, updated, previous);
                }
                while (handler != previous);
            }
        }

        [DllImport("kernel32.DLL")]
        private static extern void GetSystemTime(ref GemHost.SYSTEMTIME lpSystemTime);

        [DllImport("kernel32.DLL")]
        private static extern uint SetSystemTime(ref GemHost.SYSTEMTIME lpSystemTime);

        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IsGetLicence();

        [DllImport("LANNONIX.Interop.SECS.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CheckGEM_Licence();

        /// <summary>
        /// Constructor of GemHost class.
        /// </summary>
        /// <param name="QSWrapper">Object of lannonix_SECS.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GemHost(lannonix_SECS QSWrapper)
        {
            SV_List = new List<GemHost.structSVID>();
            Event_List = new List<GemHost.structCEID>();
            AL_List = new List<GemHost.structALID>();
            RP_List = new List<GemHost.structRPID>();
            EC_List = new List<GemHost.structECID>();
            LIST_SV = new List<GemHost.structLIST_SV>();
            SystemSV_List = new List<GemHost.structSVID>();
            SystemEvent_List = new List<GemHost.structCEID>();
            SystemEC_List = new List<GemHost.structECID>();
            SpoolArray = new List<GemHost.structSpoolData>();
            SpoolConfig = new GemHost.structSpoolConfig();
            TraceData = new GemHost.structTraceData();
            TraceStartDT = default(System.DateTime);
            objlock = new object();
            DefinePP_List = new List<GemHost.structDefinePP>();
            
            // The licence poll runs on a background thread only when the licence check returns 1.
            // Being a background thread, it never keeps the process alive.
            if (GemHost.CheckGEM_Licence() == 1)
            {
                Thread licenceThread = new Thread(new ThreadStart(GemHost.IsGetLicence))
                {
                    IsBackground = true
                };
                licenceThread.Start();
            }

            this.DriverType = QSWrapper.DriverType;
            // Driver types numbered 10 and above count as multi-driver instances. The static
            // counter is increased for every instance, whether or not it is multi-driver.
            this.MultiDriver = (this.DriverType >= lannonix_SECS.enumDriverType.LANNONIX_SECS_MULTI);
            GemHost.MultiCounter += 1;
            this.CSWrapper = QSWrapper;
            // Subscribing here means this instance receives stream 7 replies from the SECS object
            // from construction onward, even before Initialize is called.
            this.CSWrapper.CSEvent += this.CSWrapper_CSEvent;

            // This captures the context of the constructing thread, for example a UI thread. It is
            // null when the constructor runs on a thread without a context.
            this.m_SyncContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Synchronization context of the creating thread.
        /// </summary>
        private readonly System.Threading.SynchronizationContext m_SyncContext;

        /// <summary>
        /// "Secs Common Driver" object.
        /// </summary>
        private readonly lannonix_SECS CSWrapper;

        /// <summary>
        /// Variable for storing the configuration data.
        /// </summary>
        private GemHost.structGemConfig GemConfig;

        /// <summary>
        /// Variable for storing the result of an operation.
        /// </summary>
        public int g_lOperationResult;

        /// <summary>
        /// Variable for storing the driver connection status.
        /// </summary>
        public int ulConnectionStatus;

        /// <summary>
        /// Variable for storing the HSMS restart timer.
        /// </summary>
        public int g_iHSMSRestartTimer;

        /// <summary>
        /// Variable for storing the driver connection status.
        /// </summary>
        public int g_SECSConnStatus;

        /// <summary>
        /// Variable for storing the HSMS connection status.
        /// </summary>
        public bool g_iEstablished;

        /// <summary>
        /// Variable for storing the system byte information.
        /// </summary>
        private int g_SystemBytes;

        /// <summary>
        /// Variable for storing the supported count of SV.
        /// </summary>
        private int SV_Count;

        /// <summary>
        /// Variable for storing the supported count of DV.
        /// </summary>
        private int DV_Count;

        /// <summary>
        /// Object for storing the SV Data.
        /// </summary>
        private readonly List<GemHost.structSVID> SV_List;

        /// <summary>
        /// Object for storing the EVENT Data.
        /// </summary>
        private readonly List<GemHost.structCEID> Event_List;

        /// <summary>
        /// Object for storing the ALARM Data.
        /// </summary>
        private readonly List<GemHost.structALID> AL_List;

        /// <summary>
        /// Object for storing the REPORT Data.
        /// </summary>
        private readonly List<GemHost.structRPID> RP_List;

        /// <summary>
        /// Object for storing the EC Data.
        /// </summary>
        private readonly List<GemHost.structECID> EC_List;

        /// <summary>
        /// Object for storing the link report object data.
        /// </summary>
        private readonly List<GemHost.structLIST_SV> LIST_SV;

        /// <summary>
        /// Object for the maintain the system sv data.
        /// </summary>
        private readonly List<GemHost.structSVID> SystemSV_List;

        /// <summary>
        /// Object for the maintain the system event data.
        /// </summary>
        private readonly List<GemHost.structCEID> SystemEvent_List;

        /// <summary>
        /// Object for the maintain the system ec data.
        /// </summary>
        private readonly List<GemHost.structECID> SystemEC_List;

        /// <summary>
        /// Object for the maintain the spool data.
        /// </summary>
        private readonly List<GemHost.structSpoolData> SpoolArray;

        /// <summary>
        /// Object for the maintain the spool configuration data.
        /// </summary>
        private readonly GemHost.structSpoolConfig SpoolConfig;

        /// <summary>
        /// Object for the maintain the trace data.
        /// </summary>
        private GemHost.structTraceData TraceData;

        /// <summary>
        /// Object for the maintain the trace start datetime.
        /// </summary>
        private DateTime TraceStartDT;

        /// <summary>
        /// Object for the maintain the lock object.
        /// </summary>
        private readonly object objlock;

        /// <summary>
        /// Variable for the maintain the communication state.
        /// </summary>
        private COMM_STATE COMM_STATE;

        /// <summary>
        /// Variable for the maintain the control state.
        /// </summary>
        private CONTROL_STATE CONTROL_STATE;

        /// <summary>
        /// Object for the maintain the trace operation thread.
        /// </summary>
        private Thread TraceThread;

        /// <summary>
        /// Variable for the maintain the trace stop flag.
        /// </summary>
        private bool TraceStop;

        /// <summary>
        /// Variable for storeing the data id.
        /// </summary>
        private int dataID;

        /// <summary>
        /// Variable for storing the model information.
        /// </summary>
        private string modelName;

        /// <summary>
        /// Variable for storing the software version.
        /// </summary>
        private string SoftRev;

        /// <summary>
        /// Variable for storing the initialization state.
        /// </summary>
        private bool Initialized;

        /// <summary>
        /// Variable for storing the number writes of the spool.
        /// </summary>
        private int SpoolWriteCount;

        /// <summary>
        /// Variable for storing the inifile path.
        /// </summary>
        private string IniPath;

        /// <summary>
        /// Object for the maintain the GEM operation thread.
        /// </summary>
        private Thread GEM_Thread;

        /// <summary>
        /// Object for the maintain the pp data.
        /// </summary>
        private readonly List<GemHost.structDefinePP> DefinePP_List;

        /// <summary>
        /// Object for the maintain the current pp id in "Verification of ID" operation.
        /// </summary>
        private string cmd_PPID;

        /// <summary>
        /// Object for the maintain the secs driver type.
        /// </summary>
        private readonly lannonix_SECS.enumDriverType DriverType;

        /// <summary>
        /// Variable for maintain the multiple driver flag.
        /// </summary>
        private bool MultiDriver;

        /// <summary>
        /// Variable for the maintain the multi driver counter.
        /// </summary>
        private static int MultiCounter;

        /// <summary>
        /// These shared comparison delegates are static, so every GemHost instance uses the same
        /// ones.
        /// </summary>
        private static Comparison<GemHost.structSVID> svComparisonPrimary;

        private static Comparison<GemHost.structSVID> svComparisonSecondary;

        private static Comparison<GemHost.structECID> ecComparisonPrimary;

        private static Comparison<GemHost.structECID> ecComparisonSecondary;

        private static Comparison<GemHost.structALID> alarmComparison;

        private static Comparison<GemHost.structCEID> eventComparisonPrimary;

        private static Comparison<GemHost.structCEID> ceidComparison;

        /// <summary>
        /// The event that triggers the driver event processing.
        /// </summary>
        /// <param name="lID">Logical ID.</param>
        /// <param name="lMsgID">Event ID.</param>
        /// <param name="S">Stream number.</param>
        /// <param name="F">Func number.</param>
        /// <param name="W_Bit">Wait bit.</param>
        /// <param name="ulSystemBytes">System bytes.</param>
        /// <param name="RawData">Message data.</param>
        /// <param name="Head">Message header.</param>
        /// <param name="pEventText">Event details information.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CSWrapper_CSEvent(int lID, EVENT_ID lMsgID, int S, int F, int W_Bit, int ulSystemBytes, object RawData, object Head, string pEventText)
        {
            if (lMsgID == EVENT_ID.QS_EVENT_RECV_MSG)
            {
                int num = 0;
                object Value = null;
                int index = 0;
                // Only stream 7 replies are decoded here. All other received messages go through
                // lannonixProcMessage.
                if (S == 7)
                {
                    if (F == 2)
                    {
                        this.CSWrapper.DataItemIn(ref RawData, 0, SECSII_DATA_TYPE.BINARY_TYPE, ref num, ref Value);
                        // The decoded value is treated as an int array and only element 0 is
                        // passed on, so a reply whose value does not decode to an int array would
                        // fail the cast.
                        if (this.PpEventHandler != null && Value != null)
                        {
                            this.PpEventHandler(PP_TYPE.PP_INQUIRE_GRANT, ((int[])Value)[0].ToString());
                        }
                    }
                    else if (F == 4 || F == 24)
                    {
                        // S7F4 carries its acknowledge code as binary and S7F24 carries it as U1.
                        // Both reach subscribers as PP_SEND_ACK.
                        this.CSWrapper.DataItemIn(ref RawData, 0, F == 4 ? SECSII_DATA_TYPE.BINARY_TYPE : SECSII_DATA_TYPE.UINT_1_TYPE, ref num, ref Value);
                        if (this.PpEventHandler != null && Value != null)
                        {
                            this.PpEventHandler(PP_TYPE.PP_SEND_ACK, ((int[])Value)[0].ToString());
                        }
                    }
                    else if (F == 6 || F == 26)
                    {
                        // The reply must start with a list. An S7F6 reply needs 2 items and an
                        // S7F26 reply needs 4. The first item must be ASCII and must equal the
                        // PPID that was last requested (cmd_PPID).
                        index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref num, ref Value);
                        if (this.PpEventHandler != null)
                        {
                            // Resource 80 is the default result. It is replaced by 86 on a wrong
                            // list length, by 226 when the first item is not ASCII, and by 234
                            // when the PPID differs. The handler receives exactly one of these.
                            string text = ResourceStrings.Lookup.GetString(80);
                            if ((F == 6 && num != 2) || (F == 26 && num != 4))
                            {
                                text = ResourceStrings.Lookup.GetString(86);
                            }
                            else if (F == 6 || F == 26)
                            {
                                SECSII_DATA_TYPE dataItemType = this.CSWrapper.GetDataItemType(ref RawData, index);
                                if (dataItemType != SECSII_DATA_TYPE.ASCII_TYPE)
                                {
                                    text = ResourceStrings.Lookup.GetString(226);
                                }
                                else
                                {
                                    index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.ASCII_TYPE, ref num, ref Value);
                                    string Str = Value.ToString();
                                    if (Str != this.cmd_PPID)
                                    {
                                        text = ResourceStrings.Lookup.GetString(234);
                                    }
                                }
                            }
                            this.PpEventHandler(PP_TYPE.PP_REQUEST_RESULT, text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GEM initialization.
        /// </summary>
        /// <param name="InitPath">inifile path.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixInitialize(string InitPath)
        {
            return this.Initialize(InitPath);
        }

        /// <summary>
        /// GEM termination processing.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixClose()
        {
            return this.Close();
        }

        /// <summary>
        /// Process each message in the host, controller.
        /// </summary>
        /// <param name="lDeviceID">Logical ID.</param>
        /// <param name="MsgID">Receive message ID.</param>
        /// <param name="S">Stream number.</param>
        /// <param name="F">Func number.</param>
        /// <param name="W_Bit">Wait bit</param>
        /// <param name="SystemBytes">System byte information.</param>
        /// <param name="RawData">Message data.</param>
        /// <param name="Head">Message header.</param>
        /// <param name="EventText">Event detail information(Function format)</param>
        /// <returns>Process result value.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PROCESS_MSG_RESULT lannonixProcMessage(int lDeviceID, int MsgID, int S, int F, int W_Bit, int SystemBytes, ref object RawData, ref object Head, string EventText)
        {
            // Device ID checking applies only when it is enabled in the configuration and only to
            // data messages (MsgID 1). The first two header bytes carry the device ID, so Head
            // must be a byte array of at least two bytes.
            if (GemConfig.CheckDeviceID && MsgID == (int)EVENT_ID.QS_EVENT_RECV_MSG)
            {
                byte[] array = (byte[])Head;

                int iDeviceID = Convert2Int(array[0], array[1], false);
                // When the header ID differs from the logical ID, or is above 32767 (the top bit of
                // the 16-bit field is set), the message is answered with S9F1 and consumed. S1F14
                // is exempt, so an establish-communication reply still reaches ProcessMessage. A
                // message for this device goes on to normal processing.
                if (lDeviceID != iDeviceID || iDeviceID > 32767)
                {
                    if (S != 1 || F != 14)
                    {
                        ExeSendS9F1(Head);
                        return PROCESS_MSG_RESULT.PROCESS_OK;
                    }
                }
            }
            return ProcessMessage(MsgID, S, F, W_Bit, SystemBytes, ref RawData, ref Head, EventText);
        }

        /// <summary>
        /// Driver communication enable.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixEnableComm()
        {
            return this.EnableComm();
        }

        /// <summary>
        /// Driver communication disable.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixDisableComm()
        {
            return this.DisableComm();
        }

        /// <summary>
        /// Get the EC value.
        /// </summary>
        /// <param name="ECID">EC number.</param>
        /// <param name="Format">EC Request data type.</param>
        /// <param name="Value">EC data.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixGetEC(int ECID, out EC_DATA_TYPE Format, out object Value)
        {
            return this.GetEC(ECID, out Format, out Value);
        }

        /// <summary>
        /// Get the SV value.
        /// </summary>
        /// <param name="SVID">SV number.</param>
        /// <param name="Format">SV Request data type.</param>
        /// <param name="Value">SV data.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixGetSV(int SVID, out SV_DATA_TYPE Format, out object Value, bool OnlySV = false)
        {
            return this.GetSV(SVID, out Format, out Value, OnlySV);
        }


        /// <summary>
        /// Get the SV value.
        /// </summary>
        /// <param name="SVID">SV number.</param>
        /// <param name="Format">SV Request data type.</param>
        /// <param name="Value">SV data.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int lannonixGetSV(int SVID, out SECSII_DATA_TYPE Format, out object Value)
        {
            return this.GetSV(SVID, out Format, out Value);
        }


        /// <summary>
        /// Control state switched to offline.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixOffLine()
        {
            return this.OffLine();
        }

        /// <summary>
        /// Control state swiched to online request.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixOnLineReq()
        {
            return this.OnLineRequest();
        }

        /// <summary>
        /// Control state switched to online local.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixOnLineLocal()
        {
            return this.OnLineLocal();
        }

        /// <summary>
        /// Control state switched to online remote.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixOnLineRemote()
        {
            return this.OnLineRemote();
        }


        /// <summary>
        /// Updates the EC value in the GEM driver.
        /// </summary>
        /// <param name="ECID">EC number.</param>
        /// <param name="Value">EC data.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixUpdateEC(int ECID, object Value)
        {
            return this.UpdateEC(ECID, Value);
        }

        /// <summary>
        /// Updates the SV value in the GEM driver.
        /// </summary>
        /// <param name="SVID">SV number.</param>
        /// <param name="Value">SV data.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixUpdateSV(int SVID, object Value)
        {
            return this.UpdateSV(SVID, Value);
        }

        /// <summary>
        /// Send terminal message to host.
        /// </summary>
        /// <param name="Message">Terminal message.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixSendTermMessage(string Message)
        {
            return this.SendTerminalMessage(Message);
        }

        /// <summary>
        /// Send event report to host.
        /// </summary>
        /// <param name="EventID">Event number.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixSendEventReport(int EventID)
        {
            return this.EventReportSend(EventID);
        }

        /// <summary>
        /// Send alarm report to host.
        /// </summary>
        /// <param name="AlarmID">Alarm number.</param>
        /// <param name="AlarmCD">Alarm status.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int lannonixSendAlarmReport(int AlarmID, int AlarmCD)
        {
            return this.AlarmReportSend(AlarmID, AlarmCD);
        }

        /// <summary>
        /// Get communicating state.
        /// </summary>
        /// <returns>Current communication state.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public COMM_STATE lannonixGetCommState()
        {
            return this.GetCurrentCommState();
        }


        /// <summary>
        /// GEM initialization.
        /// </summary>
        /// <param name="InitPath">inifile path.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Initialize(string InitPath)
        {
            string str = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            str = str.Substring(0, str.LastIndexOf('.'));
            Logger.WriteLog(string.Format(ResourceStrings.Lookup.GetString(242), str));
            if (MultiDriver)
            {
                // When more than four GemHost instances have been constructed, a multi-driver
                // instance refuses to initialize with code 101. The count includes instances of
                // every type and is never decreased in this file.
                if (GemHost.MultiCounter > lannonix_SECS.MAX_MULTI_NUM)
                {
                    Logger.WriteLog(string.Format(ResourceStrings.Lookup.GetString(304), DriverType));
                    return 101;
                }
            }

            int result = 0;
            this.IniPath = InitPath;
            result = ReadGemConfig(InitPath);
            if (result != 0)
            {
                return result;
            }

            // The spool is set up only when spooling is enabled, and a failure stops
            // initialization before any file checks run.
            if (GemConfig.Config.Spooling)
            {
                result = Spool_Initialize();
                if (result != 0)
                {
                    return result;
                }
            }

            string dataFilePath1 = string.Format(ResourceStrings.Lookup.GetString(366), IniPath);
            string dataFilePath2 = string.Format(ResourceStrings.Lookup.GetString(420), IniPath);
            string dataFilePath3 = string.Format(ResourceStrings.Lookup.GetString(474), IniPath);
            string dataFilePath4 = string.Format(ResourceStrings.Lookup.GetString(534), IniPath);
            string dataFilePath5 = string.Format(ResourceStrings.Lookup.GetString(588), IniPath);
            string dataFilePath6 = string.Format(ResourceStrings.Lookup.GetString(642), IniPath);

            // All six data files derived from the ini path must exist, or initialization fails
            // with 149. The seventh file is checked separately and fails with 159.
            if (!File.Exists(dataFilePath2) || !File.Exists(dataFilePath1) || !File.Exists(dataFilePath3) || !File.Exists(dataFilePath4) ||
                !File.Exists(dataFilePath5) || !File.Exists(dataFilePath6))
            {
                return 149;
            }

            string dataFilePath7 = string.Format(ResourceStrings.Lookup.GetString(702), IniPath);
            if (!File.Exists(dataFilePath7))
            {
                return 159;
            }

            // The duplicate PPID check is optional and returns 160 before any VIDs are loaded.
            if (this.GemConfig.ProcessProgram.PPDuplicateCheck)
            {
                if (isDuplicatePPID())
                {
                    return 160;
                }
            }

            // Any load failure is reported as 1, and the specific code is not passed on.
            if (this.LoadVIDs() != 0)
            {
                return 1;
            }

            object value;
            EC_DATA_TYPE format;
            this.GetEC(7, out format, out value);
            // EC 7 selects the starting communication state: a value of 1 waits for the host to
            // send the establish request, any other value waits on the equipment's own request.
            // The cast assumes GetEC left an int in value, and it throws if the EC was not found
            // and value stayed null.
            this.COMM_STATE = (int)value == 1 ? COMM_STATE.NOT_COMMUNICATING : COMM_STATE.NOT_COMMUNICATING;
            this.GetEC(8, out format, out value);
            // EC 8 selects which EC supplies the starting control state: a value of 2 reads EC 51,
            // any other value reads EC 49. Whichever is read is cast straight to CONTROL_STATE, so
            // its stored number must match an enum member.
            if ((int)value == 2)
            {
                this.GetEC(51, out format, out value);
            }
            else
            {
                this.GetEC(49, out format, out value);
            }
            // This runs before the SV updates below, so SV 4 and SV 5 report the states that were
            // chosen from the ECs.
            this.CONTROL_STATE = (CONTROL_STATE)(int)value;
            this.UpdateSV(80, str);
            this.UpdateSV(5, (int)this.COMM_STATE);
            this.UpdateSV(4, (int)this.CONTROL_STATE);
            this.UpdateSV(46, 0);
            this.UpdateSV(40, 0);
            this.UpdateSV((int)structSV.SpoolState, this.SpoolConfig.Status.State);
            this.UpdateSV((int)structSV.SpoolCountActual, this.SpoolConfig.Status.CountActual);
            this.UpdateSV((int)structSV.SpoolCountTotal, this.SpoolConfig.Status.CountTotal);
            this.UpdateSV((int)structSV.SpoolFullTime, this.SpoolConfig.Status.FullTime);
            this.UpdateSV((int)structSV.SpoolStartTime, this.SpoolConfig.Status.StartTime);
            // SV 52 is initialized to a fixed value of 10000.
            this.UpdateSV(52, 10000);
            List<int> list = new List<int>();
            // SV 41 lists enabled system events first, then enabled equipment events, in list
            // order.
            foreach (GemHost.structCEID systemEvent in SystemEvent_List)
            {
                if (systemEvent.Enable)
                {
                    list.Add(systemEvent.ID);
                }
            }
            foreach (GemHost.structCEID equipmentEvent in Event_List)
            {
                if (equipmentEvent.Enable)
                {
                    list.Add(equipmentEvent.ID);
                }
            }
            UpdateSV(41, list.ToArray());
            list.Clear();
            foreach (GemHost.structALID alarm in AL_List)
            {
                // Alarms use an integer enable flag, where 1 means enabled, while events use a
                // bool.
                if (alarm.Enable == 1)
                {
                    list.Add(alarm.ID);
                }
            }
            UpdateSV(39, list.ToArray());
            // The worker thread starts last, after all SVs are seeded, and as a background thread
            // it does not block process exit.
            GEM_Thread = new Thread(Thread_Loop)
            {
                IsBackground = true
            };
            GEM_Thread.Start();
            Logger.WriteLog(ResourceStrings.Lookup.GetString(762));
            return 0;
        }

        /// <summary>
        /// GEM termination processing.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Close()
        {
            // Close refuses with 1 when the driver was never initialized or is already closed.
            if (!this.Initialized)
            {
                return 1;
            }
            // Clearing the flag makes new messages get GEM_NOT_READY. Close then waits up to 3
            // seconds for the worker and returns 1 on timeout, even though the driver already
            // counts as closed.
            this.Initialized = false;
            bool flag = this.GEM_Thread.Join(3000);
            if (!flag)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Process each message in the host, controller.
        /// </summary>
        /// <param name="MsgID">Receive message ID.</param>
        /// <param name="S">Stream number.</param>
        /// <param name="F">Func number.</param>
        /// <param name="W_Bit">Wait bit</param>
        /// <param name="SystemBytes">System byte information.</param>
        /// <param name="RawData">Message data.</param>
        /// <param name="Head">Message header.</param>
        /// <param name="EventText">Event detail information(Function format)</param>
        /// <returns>Process result value.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PROCESS_MSG_RESULT ProcessMessage(int MsgID, int S, int F, int W_Bit, int SystemBytes, ref object RawData, ref object Head, string EventText)
        {
            PROCESS_MSG_RESULT result = PROCESS_MSG_RESULT.PROCESS_OK;
            // Messages received before initialization finishes are refused without being parsed.
            if (!this.Initialized)
            {
                return PROCESS_MSG_RESULT.GEM_NOT_READY;
            }
            // MsgID 3 starts the establish-communication exchange only when the HSMS link is in
            // active mode. In passive mode the driver waits for the host's S1F13.
            if (MsgID == (int)EVENT_ID.QS_EVENT_CONNECTED && this.CSWrapper.HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE)
            {
                this.S1F13_EstablishComm(0);
            }
            else if (MsgID == (int)EVENT_ID.QS_EVENT_DISCONNECTED)
            {
                if (this.COMM_STATE != COMM_STATE.DISABLE)
                {
                    this.COMM_STATE = COMM_STATE.NOT_COMMUNICATING;
                    this.UpdateSV(5, (int)this.COMM_STATE);
                }
            }
            else if (MsgID == (int)EVENT_ID.QS_EVENT_RECV_MSG)
            {
                if (S == 1)
                {
                    if (F == 1)
                    {
                        result = this.S1F1_AreYouOnline(SystemBytes);
                    }
                    else if (F == 2)
                    {
                        result = this.S1F2_Rcv(RawData);
                    }
                    else if (F == 3)
                    {
                        result = this.S1F3_SV_Request(SystemBytes, RawData);
                    }
                    else if (F == 11)
                    {
                        result = this.S1F11_SV_NameListRequest(SystemBytes, RawData);
                    }
                    else if (F == 13)
                    {
                        result = this.S1F13_EstablishCommRequest(SystemBytes, RawData);
                    }
                    else if (F == 14)
                    {
                        result = this.S1F14_Recv(RawData);
                    }
                    else if (F == 15)
                    {
                        result = this.S1F15_OffLine(true, SystemBytes);
                    }
                    else if (F == 17)
                    {
                        result = this.S1F17_OnLine(SystemBytes);
                    }
                    else
                    {
                        result = PROCESS_MSG_RESULT.UNKNOWN_FUNCTION;
                    }
                }
                else if (S == 2)
                {
                    if (F == 13)
                    {
                        result = this.S2F13_EC_Request(SystemBytes, RawData);
                    }
                    else if (F == 15)
                    {
                        result = this.S2F15_NewEC(SystemBytes, RawData);
                    }
                    else if (F == 17)
                    {
                        result = this.S2F17_DateTimeRequest(SystemBytes);
                    }
                    else if (F == 23)
                    {
                        result = this.S2F23_TraceDataInit(SystemBytes, RawData);
                    }
                    else if (F == 25)
                    {
                        result = this.S2F25_LoopbackDiag(SystemBytes, RawData);
                    }
                    else if (F == 29)
                    {
                        result = this.S2F29_EC_NameListRequest(SystemBytes, RawData);
                    }
                    else if (F == 31)
                    {
                        result = this.S2F31_DateTimeSet(SystemBytes, RawData);
                    }
                    else if (F == 33)
                    {
                        result = this.S2F33_DefineReport(SystemBytes, RawData);
                    }
                    else if (F == 35)
                    {
                        result = this.S2F35_LinkEventReport(SystemBytes, RawData);
                    }
                    else if (F == 37)
                    {
                        result = this.S2F37_EnableDisable_Event_Report(SystemBytes, RawData);
                    }
                    else if (F == 43)
                    {
                        result = this.S2F43_ResetSpooling(SystemBytes, RawData);
                    }
                    else
                    {
                        result = PROCESS_MSG_RESULT.UNKNOWN_FUNCTION;
                    }
                }
                else if (S == 5)
                {
                    if (F == 2)
                    {
                        result = this.S5F2_Reply(RawData);
                    }
                    else if (F == 3)
                    {
                        result = this.S5F3_AlarmEnableDisable(SystemBytes, RawData);
                    }
                    else if (F == 5)
                    {
                        result = this.S5F5_ListAlarmRequest(SystemBytes, RawData);
                    }
                    else if (F == 7)
                    {
                        result = this.S5F7_ListEnableAlarmReport(SystemBytes);
                    }
                    else
                    {
                        // This branch returns at once, while the other unknown-function branches
                        // assign result and fall through. Both routes end with the same value,
                        // because UNKNOWN_FUNCTION never triggers the S9F7 check.
                        return PROCESS_MSG_RESULT.UNKNOWN_FUNCTION;
                    }
                }
                else if (S == 6)
                {
                    if (F == 1)
                    {
                        result = this.HandleTraceDataReceived(SystemBytes, RawData);
                    }
                    else if (F == 2)
                    {
                        result = PROCESS_MSG_RESULT.PROCESS_OK;
                    }
                    else if (F == 11)
                    {
                        result = this.S6F11_EventReportAck(SystemBytes);
                    }
                    else if (F == 12)
                    {
                        result = this.S6F12_EventReportAck(RawData);
                    }
                    else if (F == 15)
                    {
                        result = this.S6F15_EventReportRequest(SystemBytes, RawData);
                    }
                    else if (F == 19)
                    {
                        result = this.S6F19_IndivReportReq(SystemBytes, RawData);
                    }
                    else if (F == 23)
                    {
                        result = this.S6F23_ReqSpoolData(SystemBytes, RawData);
                    }
                    else
                    {
                        result = PROCESS_MSG_RESULT.UNKNOWN_FUNCTION;
                    }
                }
                else if (S == 7)
                {
                    if (F == 1)
                    {
                        result = this.S7F1_PPLoadInquire(SystemBytes, RawData);
                    }
                    else if (F == 3)
                    {
                        result = this.S7F3_PP_Send(SystemBytes, RawData);
                    }
                    else if (F == 5)
                    {
                        result = this.S7F5_PP_Request(SystemBytes, RawData);
                    }
                    else if (F == 17)
                    {
                        result = this.S7F17_DeletePP(SystemBytes, RawData);
                    }
                    else if (F == 19)
                    {
                        result = this.S7F19_CurrentPP_Request(SystemBytes, RawData);
                    }
                    else if (F == 23)
                    {
                        result = this.S7F23_FormattedPP_Send(SystemBytes, RawData);
                    }
                    else if (F == 25)
                    {
                        // No final else sits under stream 7, so an unlisted S7 function keeps
                        // PROCESS_OK and gets no unknown-function result.
                        result = this.S7F25_FormattedPP_Request(SystemBytes, RawData);
                    }
                }
                else if (S == 10)
                {
                    if (F == 2)
                    {
                        result = S10F2_Reply(RawData);
                    }
                    else if (F == 1 || F == 3)
                    {
                        result = this.S10F3_TerminalDisplaySingle(SystemBytes, RawData);
                    }
                    else if (F == 5)
                    {
                        result = this.S10F5_TerminalDisplayMultiLine(SystemBytes, RawData);
                    }
                    else
                    {
                        result = PROCESS_MSG_RESULT.UNKNOWN_FUNCTION;
                    }
                }
                else
                {
                    result = PROCESS_MSG_RESULT.UNKNOWN_STREAM;
                }
            }
            // A handler that finds malformed data replies ILLEGAL_DATA, and S9F7 goes back to the
            // sender using the received header. This happens once, here, for every stream, so
            // handlers should return ILLEGAL_DATA and not send S9F7 themselves.
            if (result == PROCESS_MSG_RESULT.ILLEGAL_DATA)
            {
                this.ExeSendS9F7(Head);
            }
            return result;
        }

        /// <summary>
        /// Driver communication enable.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int EnableComm()
        {
            // Returns 1 when not initialized, where DisableComm and GetEC return 10.
            if (!this.Initialized)
            {
                return 1;
            }
            // Only the DISABLE state is reset here, and any other state is left as it is. The
            // result of the SECS-layer enable decides the return code: 1 there means success here.
            if (COMM_STATE == COMM_STATE.DISABLE)
            {
                this.COMM_STATE = COMM_STATE.NOT_COMMUNICATING;
                this.UpdateSV(5, (int)this.COMM_STATE);
            }
            if (CSWrapper.lannonixEnableComm() == 1)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Driver communication disable.
        /// </summary>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int DisableComm()
        {
            if (!this.Initialized)
            {
                return 10;
            }
            // The state changes to DISABLE only after the SECS layer confirms the disable, so a
            // failed disable leaves the state untouched.
            if (CSWrapper.lannonixDisableComm() != 1)
            {
                return 1;
            }
            COMM_STATE = COMM_STATE.DISABLE;
            this.UpdateSV(5, (int)this.COMM_STATE);
            return 0;
        }

        /// <summary>
        /// Get the EC value.
        /// </summary>
        /// <param name="ECID">EC number.</param>
        /// <param name="Format">EC Request data type.</param>
        /// <param name="Value">EC data.</param>
        /// <returns>0: Success Or error code.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetEC(int ECID, out EC_DATA_TYPE Format, out object Value)
        {
            // The out parameters are set before the initialization check, so callers always
            // receive B and null on failure.
            Format = EC_DATA_TYPE.EC_BINARY_TYPE;
            Value = null;
            if (!this.Initialized)
            {
                return 10;
            }
            // The EC and SECS-II type enums are cast into each other, which relies on them sharing
            // numeric values.
            SECSII_DATA_TYPE format = (SECSII_DATA_TYPE)Format;
            int result = _GetEC(ECID, out format, out Value);
            // The type reported by _GetEC is converted back to the public EC type enum before
            // returning.
            Format = (EC_DATA_TYPE)format;
            return result;
        }
    }
}

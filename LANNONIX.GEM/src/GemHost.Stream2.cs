/*
 * Handles incoming SECS-II stream 2 requests for a GEM host and builds their replies. Each request
 * handler walks the raw message with CSWrapper, reading one item at a time with GetDataItemType
 * and DataItemIn while carrying a running index. It checks counts and types, applies the change to
 * shared state, and then calls a matching reply builder. Reply builders append items into one
 * Result buffer with DataItemOut and pass the finished bytes to RaiseEvent, together with the
 * request's system bytes and the reply's function number. Shape errors make a handler return
 * ILLEGAL_DATA before any reply is raised, while other outcomes go back as an acknowledge code.
 * State touched includes the constant, variable, report and event lists, the single trace thread
 * guarded by objlock, the system clock, and the report and event-link files under IniPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Linq;

namespace LANNONIX
{
    public partial class GemHost
    {
        /*   Stream_2 */

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F16_Reply(int SystemBytes, SecsGem_State.EquipmentConstantAck EAC)
        {
            // Acknowledge replies in this file share one shape. The enum value is cast to int and
            // encoded as a single binary item. RaiseEvent then sends it as stream 2 with the
            // reply's function number and the caller's system bytes. Result starts null and after
            // DataItemOut holds the encoded byte array whose length is passed along.
            object Result = null;
            object Data = new int[1] { (int)EAC };
            this.CSWrapper.DataItemOut(ref Result, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            this.RaiseEvent(0, 2, 16, 0, SystemBytes, Result, ((byte[])Result).Length);
        }

        /// <summary>
        /// Requires a list whose every element is a U4 ID present in EC_List. The first non-U4 or
        /// unknown ID returns ILLEGAL_DATA and no reply is sent. An empty list passes through as an
        /// empty ECIDs, which S2F30_Reply treats as a request for every constant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F29_EC_NameListRequest(int ulSystemBytes, object RawData)
        {
            int Qty = 0;
            int index = 0;
            object Data = null;
            object LengthInfo = null;
            List<int> ECIDs = new List<int>();
            SECSII_DATA_TYPE DataItemType = this.CSWrapper.GetDataItemType(ref RawData, index);
            if (DataItemType != SECSII_DATA_TYPE.LIST_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref LengthInfo);
            // The loop counter is copied from the list length before the loop starts, because
            // DataItemIn overwrites Qty with each element's own count inside it.
            for (int index1 = Qty; index1 > 0; --index1)
            {
                DataItemType = this.CSWrapper.GetDataItemType(ref RawData, index);
                if (DataItemType != SECSII_DATA_TYPE.UINT_4_TYPE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref Qty, ref Data);
                // Data comes back as an int array, and element 0 holds the ID.
                if (this.EC_List.Exists(l => l.ID == ((int[])Data)[0]))
                    ECIDs.Add(((int[])Data)[0]);
                else
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
            this.S2F30_Reply(ulSystemBytes, ECIDs);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Builds a list with one six-item entry per constant: U4 ID, then ASCII name, minimum,
        /// maximum, default and unit. Every DataItemOut call appends to the same Result, so the
        /// outer list header goes first with its count and the entries follow in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F30_Reply(int SystemBytes, List<int> ECIDs)
        {
            // The catch is empty, so any exception while building, such as a null Name reaching
            // its Length, ends the method with no reply raised.
            try
            {
                object Result = null;
                object Data = null;
                long[] PassData = new long[10];
                // Example: with ECIDs empty and 3 entries in EC_List, CountOfECID is 3 and the
                // loop walks EC_List by position. With ECIDs [7, 9] the count is 2 and the loop
                // walks ECIDs.
                int CountOfECID = ECIDs.Count == 0 ? this.EC_List.Count : ECIDs.Count;
                structECID TempPecid1 = new structECID();
                this.CSWrapper.DataItemOut(ref Result, CountOfECID, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                for (int index = 0; index < CountOfECID; ++index)
                {
                    int TempID = ECIDs.Count == 0 ? this.EC_List[index].ID : ECIDs[index];
                    // GetEC fills TempPecid1 for the ID. S2F29 has already checked every requested
                    // ID against EC_List before this runs.
                    this.GetEC(TempID, out TempPecid1);
                    // Each entry opens with a six-element list header, and the next six
                    // DataItemOut calls fill it.
                    this.CSWrapper.DataItemOut(ref Result, 6, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                    PassData[0] = TempPecid1.ID;
                    Data = PassData;
                    this.CSWrapper.DataItemOut(ref Result, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref Data);
                    Data = TempPecid1.Name;
                    this.CSWrapper.DataItemOut(ref Result, TempPecid1.Name.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
                    // Minimum, maximum and default are sent as ASCII text from ToString. The
                    // length passed is the character count of that same text.
                    Data = TempPecid1.Min_Value.ToString();
                    this.CSWrapper.DataItemOut(ref Result, TempPecid1.Min_Value.ToString().Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
                    Data = TempPecid1.Max_Value.ToString();
                    this.CSWrapper.DataItemOut(ref Result, TempPecid1.Max_Value.ToString().Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
                    Data = TempPecid1.Default_Value.ToString();
                    this.CSWrapper.DataItemOut(ref Result, TempPecid1.Default_Value.ToString().Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
                    // A null Unit is sent as an empty ASCII item, so the entry still has exactly
                    // six elements.
                    string Unit = TempPecid1.Unit != null ? TempPecid1.Unit : "";
                    Data = Unit;
                    this.CSWrapper.DataItemOut(ref Result, Unit.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
                }
                this.RaiseEvent(0, 2, 30, 0, SystemBytes, Result, ((byte[])Result).Length);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loopback: a single binary item is read and its values are handed unchanged to
        /// S2F26_Reply. Any other first item type returns ILLEGAL_DATA without a reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F25_LoopbackDiag(int ulSystemBytes, object RawData)
        {
            int Qty = 0;
            int index = 0;
            object Data = null;
            SECSII_DATA_TYPE DataItemType = this.CSWrapper.GetDataItemType(ref RawData, index);
            if (DataItemType == SECSII_DATA_TYPE.BINARY_TYPE)
            {
                index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.BINARY_TYPE, ref Qty, ref Data);
                this.S2F26_Reply(ulSystemBytes, (int[])Data, null);
            }
            else
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F26_Reply(int SystemBytes, int[] Data, object RawData = null)
        {
            // RawData is null from the only caller here, so Result starts empty and the reply
            // holds just the echoed binary item of Data.Length elements.
            object Result = RawData;
            int[] pDataIn = Data;
            object pDataOut = pDataIn;
            this.CSWrapper.DataItemOut(ref Result, Data.Length, SECSII_DATA_TYPE.BINARY_TYPE, ref pDataOut);
            this.RaiseEvent(0, 2, 26, 0, SystemBytes, Result, ((byte[])Result).Length);
        }

        /// <summary>
        /// The request carries no body to read, so it is answered at once with the current clock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F17_DateTimeRequest(int ulSystemBytes)
        {
            this.S2F18_Reply(ulSystemBytes);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F18_Reply(int SystemBytes)
        {
            object Result = null;
            // Formats local time with a resource format string. This is the same format that
            // S2F31_DateTimeSet applies to 16-character input.
            string TimeString = DateTime.Now.ToString(ResourceStrings.Lookup.GetString(5538));
            object Data = TimeString;
            this.CSWrapper.DataItemOut(ref Result, TimeString.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
            this.RaiseEvent(0, 2, 18, 0, SystemBytes, Result, ((byte[])Result).Length);
        }

        /// <summary>
        /// Expects a five-item list: U4 trace ID, ASCII sample period, U4 total sample count, U4
        /// group size and a list of U4 SVIDs. Item types after the outer list are not checked. A
        /// wrong cast or a failed period parse throws, and the catch returns ILLEGAL_DATA without a
        /// reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F23_TraceDataInit(int ulSystemBytes, object RawData)
        {
            try
            {
                int Qty = 0;
                int index = 0;
                object Data = null;
                SecsGem_State.TIAACK lTIAACK = SecsGem_State.TIAACK.ok;
                structTraceData lTRID = new structTraceData();
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                if (Qty != 5)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref Qty, ref Data);
                lTRID.ID = ((int[])Data)[0];
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.ASCII_TYPE, ref Qty, ref Data);
                DateTime Temp = DateTime.ParseExact(Data.ToString(), ResourceStrings.Lookup.GetString(5694), (IFormatProvider)CultureInfo.InvariantCulture);
                // The parsed time of day becomes a period in seconds, and the date part is
                // ignored. Hour 1, Minute 2, Second 3 gives 3600 + 120 + 3 = 3723.
                lTRID.Period = Temp.Hour * 60 * 60 + Temp.Minute * 60 + Temp.Second;
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref Qty, ref Data);
                lTRID.Qty = ((int[])Data)[0];
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref Qty, ref Data);
                lTRID.ReportGroupSize = ((int[])Data)[0];
                // A group size above 100 is rejected before the SVID list is read. That list is
                // then left unparsed and no trace state changes.
                if (lTRID.ReportGroupSize > 100)
                    lTIAACK = SecsGem_State.TIAACK.bad_REPGSZ;
                else
                {
                    index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                    // Qty here is the SVID list length. The first SVID missing from SV_List sets
                    // unknown_SVID and stops the loop, leaving later IDs unread.
                    for (int index1 = Qty; index1 > 0; --index1)
                    {
                        structSVID TempSVID = new structSVID();
                        index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref Qty, ref Data);
                        TempSVID.ID = ((int[])Data)[0];
                        if (SV_List.Exists(s => s.ID == TempSVID.ID))
                            lTRID.SVID.Add(TempSVID.ID);
                        else
                        {
                            lTIAACK = SecsGem_State.TIAACK.unknown_SVID;
                            break;
                        }
                    }
                    // The count limit is checked only after every ID was accepted, so an unknown
                    // ID takes precedence over too many IDs.
                    if (lTIAACK == SecsGem_State.TIAACK.ok && lTRID.SVID.Count > 100)
                        lTIAACK = SecsGem_State.TIAACK.too_many_SVIDs;
                    if (lTIAACK == SecsGem_State.TIAACK.ok)
                    {
                        // Checking TraceThread and writing TraceData, TraceStartDT, TraceStop and
                        // TraceThread happen under objlock as one step.
                        lock (this.objlock)
                        {
                            // A zero sample count or a zero period means stop. A stop with no live
                            // thread does nothing and still acks ok. A stop with a live thread
                            // sets TraceStop instead of ending the thread here. A start with no
                            // live thread launches RunTraceTick. A start while a thread is alive
                            // answers no_more_traces_allowed, so only one trace runs at a time.
                            bool stopTrace = lTRID.Qty == 0 || lTRID.Period == 0;
                            if (!(stopTrace && (TraceThread == null || !TraceThread.IsAlive)))
                            {
                                if (stopTrace && TraceThread != null && TraceThread.IsAlive)
                                    TraceStop = true;
                                else if (TraceThread == null || !TraceThread.IsAlive)
                                {
                                    // SentCount, TraceData and TraceStartDT are set before Start,
                                    // so they are already in place when RunTraceTick begins.
                                    lTRID.SentCount = 0;
                                    TraceData = lTRID;
                                    TraceStartDT = DateTime.Now;
                                    TraceThread = new Thread(RunTraceTick);
                                    TraceThread.Start();
                                }
                                else
                                    lTIAACK = SecsGem_State.TIAACK.no_more_traces_allowed;
                            }
                        }
                    }
                }
                // Every path that gets this far replies, and its result travels in TIAACK rather
                // than in the return value.
                this.S2F24_Reply(ulSystemBytes, lTIAACK);
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Same single binary acknowledge shape as S2F16_Reply, sent as function 24.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F24_Reply(int SystemBytes, SecsGem_State.TIAACK lTIAACK)
        {
            object Result = null;
            object Data = new int[1] { (int)lTIAACK };
            this.CSWrapper.DataItemOut(ref Result, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            this.RaiseEvent(0, 2, 24, 0, SystemBytes, Result, ((byte[])Result).Length);
        }

        /// <summary>
        /// Sets the machine clock from an ASCII time string. The string length picks one of four
        /// resource formats: 19 characters containing a dash, or 12, 14 or 16 characters. Any other
        /// length, or text that does not parse exactly, returns ILLEGAL_DATA without a reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F31_DateTimeSet(int ulSystemBytes, object RawData)
        {
            try
            {
                SecsGem_State.TIACK TempTIACK = SecsGem_State.TIACK.ok;
                int Qty = 0;
                int index = 0;
                object Data = null;
                SECSII_DATA_TYPE DataItemType = this.CSWrapper.GetDataItemType(ref RawData, index);
                if (DataItemType != SECSII_DATA_TYPE.ASCII_TYPE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.ASCII_TYPE, ref Qty, ref Data);
                string RecvDateTimeStr = Data.ToString();
                string FMT = "";
                // The dash test applies only to 19-character input. A 19-character string without
                // a dash matches no branch and is rejected.
                if (RecvDateTimeStr.Contains('-') && RecvDateTimeStr.Length == 19)
                    FMT = ResourceStrings.Lookup.GetString(5710);
                else if (RecvDateTimeStr.Length == 12)
                    FMT = ResourceStrings.Lookup.GetString(5752);
                else if (RecvDateTimeStr.Length == 14)
                    FMT = ResourceStrings.Lookup.GetString(5780);
                else if (RecvDateTimeStr.Length == 16)
                    FMT = ResourceStrings.Lookup.GetString(5538);
                else
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                DateTime recvDT;
                // AssumeLocal treats the parsed value as local time, which ToUniversalTime then
                // shifts by the machine's current offset.
                if (!DateTime.TryParseExact(RecvDateTimeStr, FMT, (IFormatProvider)CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out recvDT))
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                // SetSystemTime takes its SYSTEMTIME fields in UTC, so the local value is
                // converted first. Each field is narrowed to ushort, which holds every valid
                // calendar part.
                DateTime utc = recvDT.ToUniversalTime();
                SYSTEMTIME lpSystemTime = new SYSTEMTIME();
                lpSystemTime.wYear = (ushort)utc.Year;
                lpSystemTime.wMonth = (ushort)utc.Month;
                lpSystemTime.wDay = (ushort)utc.Day;
                lpSystemTime.wHour = (ushort)utc.Hour;
                lpSystemTime.wMinute = (ushort)utc.Minute;
                lpSystemTime.wSecond = (ushort)utc.Second;
                lpSystemTime.wMilliseconds = (ushort)utc.Millisecond;
                // Its return value is not used. Success is judged below by reading the clock back.
                SetSystemTime(ref lpSystemTime);
                // Success means the local clock now matches the received value to the second. Each
                // term reads DateTime.Now again, so passing a second boundary between the set and
                // the check also yields not_done.
                bool done = DateTime.Now.Year == recvDT.Year
                    && DateTime.Now.Month == recvDT.Month
                    && DateTime.Now.Day == recvDT.Day
                    && DateTime.Now.Hour == recvDT.Hour
                    && DateTime.Now.Minute == recvDT.Minute
                    && DateTime.Now.Second == recvDT.Second;
                if (!done)
                    TempTIACK = SecsGem_State.TIACK.not_done;
                this.S2F32_Reply(ulSystemBytes, TempTIACK);
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Same single binary acknowledge shape as S2F16_Reply, sent as function 32.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F32_Reply(int SystemBytes, SecsGem_State.TIACK _TIACK)
        {
            object Result = null;
            object Data = new int[1] { (int)_TIACK };
            this.CSWrapper.DataItemOut(ref Result, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            this.RaiseEvent(0, 2, 32, 0, SystemBytes, Result, ((byte[])Result).Length);
        }

        /// <summary>
        /// Defines reports in a text file and then reloads them. Expects a two-item list: a DATAID
        /// read with whatever type it has, and a list of reports. Each report is a two-item list of
        /// a U4 RPTID and a list of U4 VIDs. VIDs are not checked against any variable list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F33_DefineReport(int ulSystemBytes, object RawData)
        {
            try
            {
                int Qty = 0;
                int index = 0;
                object Data = null;
                SecsGem_State.DRACK TempDRACK = SecsGem_State.DRACK.ok;
                List<string> TempbufferList = new List<string>();
                // Path of the report definition file, built from IniPath and a resource file name.
                // This method writes each report there as a header line carrying its id and count,
                // followed by one prefixed line per VID.
                string path = string.Format(ResourceStrings.Lookup.GetString(1494), this.IniPath, ResourceStrings.Lookup.GetString(2704));
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                if (Qty != 2)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                SECSII_DATA_TYPE DataItemType = this.CSWrapper.GetDataItemType(ref RawData, index);
                index = this.CSWrapper.DataItemIn(ref RawData, index, DataItemType, ref Qty, ref Data);
                int dataId = ((int[])Data)[0];
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                int CountOfRPTID = Qty;
                // An empty report list deletes every definition. Event links are cleared in
                // memory, RP_List is emptied, and both the report file and the event-link file
                // written by S2F35 are truncated.
                if (CountOfRPTID == 0)
                {
                    foreach (structCEID ceid in Event_List)
                        ceid.RPID.Clear();
                    RP_List.Clear();
                    File.WriteAllText(path, string.Empty);
                    string path2 = string.Format(ResourceStrings.Lookup.GetString(1494), this.IniPath, ResourceStrings.Lookup.GetString(2098));
                    File.WriteAllText(path2, string.Empty);
                }
                else
                {
                    List<string> buf = new List<string>();
                    // Each report is parsed in full before anything is written. It is then stored
                    // through one of three paths, chosen by whether RP_List is empty, whether its
                    // RPTID is known, and what the file holds.
                    for (int index1 = 0; index1 < CountOfRPTID; ++index1)
                    {
                        index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                        if (Qty != 2)
                            return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                        DataItemType = this.CSWrapper.GetDataItemType(ref RawData, index);
                        if (DataItemType != SECSII_DATA_TYPE.UINT_4_TYPE)
                            return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                        index = this.CSWrapper.DataItemIn(ref RawData, index, DataItemType, ref Qty, ref Data);
                        int currentRptId = ((int[])Data)[0];
                        index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                        int CountOfVID = Qty;
                        List<int> RPTTempbuffer = new List<int>();
                        if (CountOfVID > 0)
                        {
                            for (int index2 = 0; index2 < CountOfVID; ++index2)
                            {
                                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref Qty, ref Data);
                                int TempData = ((int[])Data)[0];
                                RPTTempbuffer.Add(TempData);
                            }
                        }

                        // While RP_List is empty, every report in the message is only gathered
                        // into TempbufferList, and the file is replaced once after the loop.
                        // Nothing in this path reloads RP_List, so the same path is taken for all
                        // remaining reports.
                        if (RP_List.Count == 0)
                        {
                            // The count in this header is what the parser below reads to know how
                            // many following lines belong to the report.
                            string RPTString = string.Format(ResourceStrings.Lookup.GetString(5812), currentRptId, RPTTempbuffer.Count);
                            TempbufferList.Add(RPTString);
                            foreach (int TempVID in RPTTempbuffer)
                            {
                                string VIDString = ResourceStrings.Lookup.GetString(172) + TempVID;
                                TempbufferList.Add(VIDString);
                            }
                            continue;
                        }
                        // When RP_List has entries but the file does not exist, nothing is written
                        // for this report.
                        if (File.Exists(path))
                        {
                            string[] readLines = File.ReadAllLines(path, GemConfig.TextEncoding);
                            // Every existing line is copied into buf, so a single header line is
                            // kept in what gets written back.
                            if (readLines.Length > 0)
                                buf = new List<string>((IEnumerable<string>)readLines);

                            // New RPTIDs are appended, and so is any report when the file is
                            // empty. For an empty file buf keeps growing across iterations and is
                            // written only at the last report. Otherwise the file is rewritten and
                            // Load_DefReport is called right away.
                            if (RP_List.Exists(l => l.ID == currentRptId) == false || readLines.Length == 0)
                            {
                                string RPTString = string.Format(ResourceStrings.Lookup.GetString(5812), currentRptId, RPTTempbuffer.Count);
                                buf.Add(RPTString);
                                foreach (int TempVID in RPTTempbuffer)
                                {
                                    string VIDString = ResourceStrings.Lookup.GetString(172) + TempVID;
                                    buf.Add(VIDString);
                                }
                                if (readLines.Length == 0 && index1 < CountOfRPTID - 1)
                                    continue;

                                File.WriteAllLines(path, (IEnumerable<string>)buf, GemConfig.TextEncoding);
                                this.Load_DefReport();
                                continue;
                            }

                            // An existing RPTID is redefined in place. buf lines up with readLines
                            // because it was just copied and not yet edited. Example: the header
                            // at position 4 reads count 3 and the new definition has 2 VIDs.
                            // Positions 5 to 7 are removed and two VID lines are inserted at 5 and
                            // 6, leaving later reports where they were.
                            for (int indexLine = 0; indexLine < readLines.Length; ++indexLine)
                            {
                                string str1 = readLines[indexLine];
                                if (str1.Contains(ResourceStrings.Lookup.GetString(2740)))
                                {
                                    // The header tag is cut off; the rest is "id,count", and count
                                    // says how many following lines belong to this entry and must
                                    // be removed before the new ones go in.
                                    string[] strArray = str1.Substring(str1.IndexOf(ResourceStrings.Lookup.GetString(2740)) + ResourceStrings.Lookup.GetString(2740).Length).Split(',');
                                    int RptId = 0;
                                    int ExistedCount = 0;
                                    // A header whose id or count is not an integer stops the scan
                                    // with invalid_format. Reports earlier in the message are
                                    // already saved by then. A header with no comma after the tag
                                    // throws at strArray[1] and becomes ILLEGAL_DATA through the
                                    // catch.
                                    if (!int.TryParse(strArray[0], out RptId))
                                    {
                                        TempDRACK = SecsGem_State.DRACK.invalid_format;
                                        break;
                                    }
                                    if (!int.TryParse(strArray[1], out ExistedCount))
                                    {
                                        TempDRACK = SecsGem_State.DRACK.invalid_format;
                                        break;
                                    }

                                    if (RptId == currentRptId)
                                    {
                                        string RPTString = string.Format(ResourceStrings.Lookup.GetString(5812), currentRptId, RPTTempbuffer.Count);
                                        buf[indexLine] = RPTString;
                                        for (int times = 0; times < ExistedCount; ++times)
                                            buf.RemoveAt(indexLine + 1);
                                        int num3 = 0;
                                        foreach (int TempV in RPTTempbuffer)
                                        {
                                            ++num3;
                                            buf.Insert(indexLine + num3, ResourceStrings.Lookup.GetString(172) + TempV);
                                        }
                                        break;
                                    }
                                }
                            }
                            // Breaking here skips the write, so the failing report changes nothing
                            // on disk.
                            if (TempDRACK != SecsGem_State.DRACK.ok)
                                break;
                            // If no header matched, buf is written back unchanged. The file is
                            // read again on the next iteration, so later reports build on this
                            // write.
                            File.WriteAllLines(path, (IEnumerable<string>)buf, GemConfig.TextEncoding);
                            this.Load_DefReport();
                        }
                    }
                    // Writes the reports gathered while RP_List was empty, replacing any earlier
                    // file content.
                    if (RP_List.Count == 0 && TempbufferList.Count > 0)
                    {
                        File.WriteAllLines(path, (IEnumerable<string>)TempbufferList, GemConfig.TextEncoding);
                        this.Load_DefReport();
                    }
                }
                // DRACK stays ok unless a header in the file failed to parse.
                this.S2F34_Reply(ulSystemBytes, TempDRACK);
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Same single binary acknowledge shape as S2F16_Reply, sent as function 34.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F34_Reply(int SystemBytes, SecsGem_State.DRACK DRACK)
        {
            object Result = null;
            object Data = new int[1] { (int)DRACK };
            this.CSWrapper.DataItemOut(ref Result, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            this.RaiseEvent(0, 2, 34, 0, SystemBytes, Result, ((byte[])Result).Length);
        }

        /// <summary>
        /// Links events to reports in a second text file and reloads it with Load_CEID(false).
        /// Expects a two-item list: a DATAID read with its own type and a list of links. Each link
        /// is a two-item list of a U4 CEID and a list of U4 RPTIDs. The CEID must exist in
        /// Event_List or SystemEvent_List, and every RPTID must exist in RP_List.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F35_LinkEventReport(int ulSystemBytes, object RawData)
        {
            try
            {
                int Qty = 0;
                int index = 0;
                object Data = null;
                SecsGem_State.LRACK TempLRACK = SecsGem_State.LRACK.ok;
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                if (Qty != 2)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                SECSII_DATA_TYPE DataItemType = this.CSWrapper.GetDataItemType(ref RawData, index);
                index = this.CSWrapper.DataItemIn(ref RawData, index, DataItemType, ref Qty, ref Data);
                int dataId = ((int[])Data)[0];
                index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                int CountOfCEID = Qty;
                // An empty link list clears RPID on each entry of Event_List and truncates the
                // link file. SystemEvent_List entries are not touched here.
                if (CountOfCEID == 0)
                {
                    foreach (structCEID structCeid in Event_List)
                        structCeid.RPID.Clear();
                    string str = string.Format(ResourceStrings.Lookup.GetString(1494), this.IniPath, ResourceStrings.Lookup.GetString(2098));
                    File.WriteAllText(str, string.Empty);
                }
                else
                {
                    List<string> buf = new List<string>();
                    for (int index1 = 0; index1 < CountOfCEID; ++index1)
                    {
                        index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                        if (Qty != 2)
                            return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                        index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref Qty, ref Data);
                        int currentCeid = ((int[])Data)[0];
                        bool flag = Event_List.Exists(ceid => ceid.ID == currentCeid) || SystemEvent_List.Exists(ceid => ceid.ID == currentCeid);

                        // A bad CEID or RPTID stops the whole message with the matching LRACK.
                        // Links handled earlier in the message were already written and stay in
                        // place.
                        if (!flag)
                        {
                            TempLRACK = SecsGem_State.LRACK.CEID_invalid;
                            break;
                        }
                        index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref Qty, ref Data);
                        int CountOfRPTID1 = Qty;
                        List<int> RPTTempbuffer = new List<int>();
                        for (int index2 = 0; index2 < CountOfRPTID1; ++index2)
                        {
                            index = this.CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref Qty, ref Data);
                            int linkRptId = ((int[])Data)[0];
                            flag = RP_List.Exists(rp => rp.ID == linkRptId);

                            // The first unknown RPTID ends this inner loop, and the LRACK check
                            // right after it ends the outer loop too.
                            if (!flag)
                            {
                                TempLRACK = SecsGem_State.LRACK.RPTID_invalid;
                                break;
                            }
                            RPTTempbuffer.Add(((int[])Data)[0]);
                        }
                        if (TempLRACK != SecsGem_State.LRACK.ok)
                            break;
                        string path = string.Format(ResourceStrings.Lookup.GetString(1494), this.IniPath, ResourceStrings.Lookup.GetString(2098));
                        // When the link file does not exist, nothing is written for this CEID.
                        if (File.Exists(path))
                        {

                            string[] readLines = File.ReadAllLines(path, GemConfig.TextEncoding);


                            // With an empty file, buf gathers links across iterations until the
                            // last CEID, when it is written and reloaded once.
                            if (readLines.Length > 0)
                                buf = new List<string>((IEnumerable<string>)readLines);
                            else
                            {
                                string str = string.Format(ResourceStrings.Lookup.GetString(5842), currentCeid, RPTTempbuffer.Count);
                                buf.Add(str);
                                foreach (int TempRPT in RPTTempbuffer)
                                {
                                    string RPTString = ResourceStrings.Lookup.GetString(172) + TempRPT;
                                    buf.Add(RPTString);
                                }
                                if (index1 >= CountOfCEID - 1)
                                {
                                    File.WriteAllLines(path, (IEnumerable<string>)buf, GemConfig.TextEncoding);
                                    this.Load_CEID(false);
                                    break;
                                }
                                else continue;
                            }

                            bool flag1 = false;
                            // Searches for this CEID's header. A match replaces the header and its
                            // ExistedCount following lines with the new RPTID lines, and no match
                            // appends a new block at the end. An empty RPTID list leaves just a
                            // header with count 0.
                            for (int indexLine = 0; indexLine < readLines.Length; ++indexLine)
                            {
                                string str1 = readLines[indexLine];
                                if (str1.Contains(ResourceStrings.Lookup.GetString(2140)))
                                {
                                    str1 = str1.Substring(str1.IndexOf(ResourceStrings.Lookup.GetString(2140)) + ResourceStrings.Lookup.GetString(2140).Length);
                                    string[] strArray = str1.Split(',');
                                    int CeId = 0;
                                    int ExistedCount = 0;
                                    // An unparsable id yields CEID_invalid and an unparsable count
                                    // yields invalid_format. Both stop before this CEID is
                                    // written.
                                    if (!int.TryParse(strArray[0], out CeId))
                                    {
                                        TempLRACK = SecsGem_State.LRACK.CEID_invalid;
                                        break;
                                    }
                                    if (!int.TryParse(strArray[1], out ExistedCount))
                                    {
                                        TempLRACK = SecsGem_State.LRACK.invalid_format;
                                        break;
                                    }

                                    if (CeId == currentCeid)
                                    {
                                        string str2 = string.Format(ResourceStrings.Lookup.GetString(5842), currentCeid, RPTTempbuffer.Count);
                                        buf[indexLine] = str2;
                                        for (int times = 0; times < ExistedCount; ++times)
                                            buf.RemoveAt(indexLine + 1);
                                        int num3 = 0;
                                        foreach (int TempRPT in RPTTempbuffer)
                                        {
                                            ++num3;
                                            buf.Insert(indexLine + num3, ResourceStrings.Lookup.GetString(172) + TempRPT);
                                        }
                                        flag1 = true;
                                        break;
                                    }
                                }
                            }
                            if (TempLRACK != SecsGem_State.LRACK.ok)
                                break;
                            if (!flag1)
                            {
                                string str = string.Format(ResourceStrings.Lookup.GetString(5842), currentCeid, RPTTempbuffer.Count);
                                buf.Add(str);
                                foreach (int TempRPT in RPTTempbuffer)
                                {
                                    string RPTString = ResourceStrings.Lookup.GetString(172) + TempRPT;
                                    buf.Add(RPTString);
                                }
                            }
                            // The file is rewritten and reloaded for each CEID and read again for
                            // the next one, so later links in the message see this one's changes.
                            File.WriteAllLines(path, (IEnumerable<string>)buf, GemConfig.TextEncoding);
                            this.Load_CEID(false);
                        }
                    }
                }
                this.S2F36_Reply(ulSystemBytes, TempLRACK);
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Same single binary acknowledge shape as S2F16_Reply, sent as function 36.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F36_Reply(int SystemBytes, SecsGem_State.LRACK LRACK)
        {
            object Result = null;
            object Data = new int[1] { (int)LRACK };
            this.CSWrapper.DataItemOut(ref Result, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            this.RaiseEvent(0, 2, 36, 0, SystemBytes, Result, ((byte[])Result).Length);
        }
    }
}

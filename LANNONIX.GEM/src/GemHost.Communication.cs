/*
 * Builds and parses SECS-II message bodies for a GEM connection: terminal display messages in
 * stream 10, event reports sent as S6F11, communication setup and online/offline requests in
 * stream 1, and equipment constant reads and writes in stream 2. Incoming handlers walk the raw
 * body with CSWrapper.DataItemIn, each call returning the position of the next item, and most
 * answer through a matching Reply method that passes the request's system bytes back. Outgoing
 * bodies are assembled by successive DataItemOut calls, a list header followed by exactly as many
 * items as it declares, and handed to RaiseEvent with stream and function numbers. COMM_STATE and
 * CONTROL_STATE are shared: S1F13 and S1F14 handling moves the link to COMMUNICATING, the online
 * and offline handlers act only in HSMS active mode and refuse while the link is DISABLE or
 * NOT_COMMUNICATING, and event reports are sent, spooled or refused according to that state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LANNONIX
{
    public partial class GemHost
    {
        /// <summary>
        /// Sends a terminal request (stream 10, function 1) whose body is a two-item list: a
        /// one-element binary terminal ID of 0, then the message as ASCII. Any exception, including
        /// a null Message failing at Message.Length, makes the result ILLEGAL_DATA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S10F1_TerminalRequest(string Message)
        {
            try
            {
                int systemBytes = 0;
                object rawData = null;
                object temp = null;
                int[] num1 = new int[1] { 0 };
                // The list header declares two items, so exactly two DataItemOut calls must follow
                // before the body is complete.
                this.CSWrapper.DataItemOut(ref rawData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                num1[0] = 0;
                temp = num1;
                this.CSWrapper.DataItemOut(ref rawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref temp);
                temp = Message;
                // The ASCII item's count is the string length, so "HELLO" is written with count 5.
                this.CSWrapper.DataItemOut(ref rawData, Message.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref temp);
                object ecValue;
                // The value passed after stream and function comes from equipment constant 23;
                // null yields 0, and a value outside the Int16 range throws OverflowException,
                // which ends as ILLEGAL_DATA.
                this.GetEC(23, out EC_DATA_TYPE _, out ecValue);
                int rptid = 0;
                byte ceid = 10;
                int v = 1;
                int num2;
                if (ecValue != null)
                {
                    num2 = Convert.ToInt16(ecValue);
                }
                else
                {
                    int num3 = 0;
                    num2 = num3;
                }
                // Arguments 10 and 1 are the stream and function, and systemBytes stays 0. The
                // assembled body is read back as a byte array for its length.
                this.RaiseEvent(rptid, ceid, v, num2, systemBytes, rawData, ((byte[])rawData).Length);
            }
            catch
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Handles a single-line terminal display: the body must be a two-item list whose first
        /// item is binary, and the item after it is read as ASCII text. The text goes to
        /// terminalMessageHandler when one is set, and S10F4_Reply is sent either way, so a missing
        /// handler still answers the host. There is no catch, so a failing cast on a malformed body
        /// throws to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S10F3_TerminalDisplaySingle(int ulSystemBytes, object RawData)
        {
            int nLen = 0;
            int nPointer = 0;
            object D = null;
            // DataItemIn returns the position of the next item to read (for a list header, its
            // first element) and sets nLen to the item's length or element count, so num1 points
            // at the first list element.
            int num1 = this.CSWrapper.DataItemIn(ref RawData, nPointer, SECSII_DATA_TYPE.LIST_TYPE, ref nLen, ref D);
            if (nLen != 2)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            if (this.CSWrapper.GetDataItemType(ref RawData, num1) != SECSII_DATA_TYPE.BINARY_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            int num2 = this.CSWrapper.DataItemIn(ref RawData, num1, SECSII_DATA_TYPE.BINARY_TYPE, ref nLen, ref D);
            // The binary item arrives as an int array; element 0 is the terminal ID.
            int num3 = ((int[])D)[0];
            int num4 = this.CSWrapper.DataItemIn(ref RawData, num2, SECSII_DATA_TYPE.ASCII_TYPE, ref nLen, ref D);
            SecsGem_State.ACKC10 ackC;
            if (this.terminalMessageHandler != null)
            {
                // D now holds the ASCII item read just above, and its string form is what the
                // handler receives.
                this.terminalMessageHandler(D.ToString());
                ackC = SecsGem_State.ACKC10.Accepted;
            }
            else
                ackC = SecsGem_State.ACKC10.Message_will_not_be_displayed;
            this.S10F4_Reply(ulSystemBytes, ackC);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Replies with a single binary item holding the ACKC10 code, sent as stream 10, function 4
        /// with the request's system bytes so the host can pair reply and request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S10F4_Reply(int SystemBytes, SecsGem_State.ACKC10 ACKC10)
        {
            object RawData = null;
            object obj = new long[1] { (long)ACKC10 };
            this.CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref obj);
            this.RaiseEvent(0, 10, 4, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }

        /// <summary>
        /// Handles a multi-line terminal display: a two-item list of a binary terminal ID and a
        /// nested list of ASCII lines. Lines are collected in order and joined into one string with
        /// a separator taken from the resource strings. Acceptance needs both a handler and at
        /// least one line, so an empty line list is answered with Message_will_not_be_displayed. A
        /// non-ASCII line returns ILLEGAL_DATA before any reply is sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S10F5_TerminalDisplayMultiLine(int ulSystemBytes, object RawData)
        {
            int nLen = 0;
            int nPointer = 0;
            object D = null;
            int num1 = this.CSWrapper.DataItemIn(ref RawData, nPointer, SECSII_DATA_TYPE.LIST_TYPE, ref nLen, ref D);
            if (nLen != 2)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            if (this.CSWrapper.GetDataItemType(ref RawData, num1) != SECSII_DATA_TYPE.BINARY_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            SecsGem_State.ACKC10 ackC;
            List<string> ptr = new List<string>((IEnumerable<string>)new string[0]);
            int num2 = this.CSWrapper.DataItemIn(ref RawData, num1, SECSII_DATA_TYPE.BINARY_TYPE, ref nLen, ref D);
            int num3 = ((int[])D)[0];
            int num4 = this.CSWrapper.DataItemIn(ref RawData, num2, SECSII_DATA_TYPE.LIST_TYPE, ref nLen, ref D);
            // The nested list's count is saved because each DataItemIn in the loop overwrites nLen
            // with the current line's length; for 3 lines the loop still runs 3 times even after a
            // 40-character line sets nLen to 40.
            int num5 = nLen;
            for (int index = 0; index < num5; ++index)
            {
                if (this.CSWrapper.GetDataItemType(ref RawData, num4) != SECSII_DATA_TYPE.ASCII_TYPE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                // num4 advances past each line so the next iteration checks the following item's
                // type.
                num4 = this.CSWrapper.DataItemIn(ref RawData, num4, SECSII_DATA_TYPE.ASCII_TYPE, ref nLen, ref D);
                ptr.Add(D.ToString());
            }
            if (this.terminalMessageHandler != null && ptr.Count > 0)
            {
                this.terminalMessageHandler(string.Join(ResourceStrings.Lookup.GetString(178), (IEnumerable<string>)ptr));
                ackC = SecsGem_State.ACKC10.Accepted;
            }
            else
                ackC = SecsGem_State.ACKC10.Message_will_not_be_displayed;
            this.S10F6_Reply(ulSystemBytes, ackC);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Same layout as S10F4_Reply, sent as function 6 to answer the multi-line display.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S10F6_Reply(int SystemBytes, SecsGem_State.ACKC10 ACKC10)
        {
            object RawData = null;
            object obj = new long[1] { (long)ACKC10 };
            this.CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref obj);
            this.RaiseEvent(0, 10, 6, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }

        /// <summary>
        /// Builds and sends an event report: a three-item list of DATAID (written as U2), CEID (U4)
        /// and a list with one entry per report linked to the event, each entry holding the report
        /// ID (U4) and a list of variable values. Unknown or disabled events return before anything
        /// is sent. After the body is built, equipment constants 22 and 66, the spooling
        /// configuration and COMM_STATE decide whether the report is sent, spooled or refused. Any
        /// exception is reported as UNKOWN_FAIL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private EVENT_REPORTSEND_RESULT S6F11_EventReportSend(int DATAID, int CEID)
        {
            try
            {
                object RawData = null;
                object temp = null;
                int[] num1 = new int[11];
                float[] numArray1 = new float[1];
                double[] numArray2 = new double[1];
                bool flag1 = false;
                this.CSWrapper.DataItemOut(ref RawData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                num1[0] = DATAID;
                temp = num1;
                this.CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_2_TYPE, ref temp);
                num1[0] = CEID;
                temp = num1;
                this.CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref temp);
                List<structCEID> ptr;
                // Event IDs of 100 and above are looked up in Event_List, lower IDs in
                // SystemEvent_List; CEID 22, for example, is searched in SystemEvent_List.
                if (CEID >= 100)
                    ptr = this.Event_List;
                else
                    ptr = this.SystemEvent_List;
                structCEID st = new structCEID() { ID = CEID };
                // BinarySearch depends on the chosen list being sorted in the order structCEID
                // compares; a negative index means the ID was not found.
                int index1 = ptr.BinarySearch(st);
                if (index1 < 0)
                    return EVENT_REPORTSEND_RESULT.EVENT_ID_NOT_FOUND;
                if (!ptr[index1].Enable)
                    return EVENT_REPORTSEND_RESULT.EVENTID_DISABLED;
                int num2 = ptr[index1].RPID.Count;
                // The outer report list is sized from the event's RPID count before the reports
                // are looked up. A report ID with no entry in RP_List is sent with an empty value
                // list, so the message keeps its declared structure.
                this.CSWrapper.DataItemOut(ref RawData, num2, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                for (int index2 = 0; index2 < ptr[index1].RPID.Count; ++index2)
                {
                    // Each report entry is a two-item list, the report ID then its value list;
                    // those two items are written either inside the RP_List scan or by the
                    // fallback after it.
                    this.CSWrapper.DataItemOut(ref RawData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                    int index3 = ptr[index1].RPID[index2];
                    // RP_List is scanned linearly and the first entry with a matching ID is used;
                    // the break after its values stops any later duplicate from being written.
                    for (int index4 = 0; index4 < this.RP_List.Count; ++index4)
                    {
                        if (index3 == this.RP_List[index4].ID)
                        {
                            num1[0] = index3;
                            temp = num1;
                            this.CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref temp);
                            // The value list count equals the report's SVID count, so every
                            // variable must write exactly one item.
                            this.CSWrapper.DataItemOut(ref RawData, this.RP_List[index4].SVID.Count, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                            foreach (int svid in this.RP_List[index4].SVID)
                            {
                                object obj = null;
                                SV_DATA_TYPE svType;
                                // GetSV returns the variable's type and current value; the type is
                                // cast straight to SECSII_DATA_TYPE, so the code relies on the two
                                // enums sharing numeric values.
                                this.GetSV(svid, out svType, out obj);
                                SECSII_DATA_TYPE dataType = (SECSII_DATA_TYPE)svType;
                                // flag1 is cleared for every variable and set only when a LIST_SV
                                // entry expanded the value, which keeps the write at the end of
                                // this loop from adding a second item.
                                flag1 = false;
                                // A variable type of 0 is treated as unknown and sent as an empty
                                // list, so its parent list keeps the count already written.
                                if (dataType == 0)
                                    dataType = SECSII_DATA_TYPE.LIST_TYPE;
                                // Numeric items carry a count of 1; ASCII items use the string
                                // length, so "ABC" is written with count 3 and a null ASCII value
                                // as an empty string with count 0.
                                int num3 = 1;
                                if (dataType == SECSII_DATA_TYPE.ASCII_TYPE)
                                {
                                    string str = obj == null ? "" : obj.ToString();
                                    temp = str;
                                    num3 = str.Length;
                                }
                                else if (dataType == SECSII_DATA_TYPE.FT_4_TYPE)
                                {
                                    // A null value is replaced with 0 before conversion, so it is
                                    // sent as 0.0.
                                    if (obj == null)
                                        obj = 0;
                                    numArray1[0] = Convert.ToSingle(obj);
                                    // The single-element buffers are reused for every variable;
                                    // each value is written by DataItemOut before the next
                                    // variable overwrites the element.
                                    temp = numArray1;
                                }
                                else if (dataType == SECSII_DATA_TYPE.FT_8_TYPE)
                                {
                                    if (obj == null)
                                        obj = 0;
                                    numArray2[0] = Convert.ToDouble(obj);
                                    temp = numArray2;
                                }
                                else if (dataType == SECSII_DATA_TYPE.LIST_TYPE)
                                {
                                    // A LIST variable is expanded through the LIST_SV table into
                                    // one flat level of child values. A child that is itself a
                                    // LIST is written as an empty list, so nesting never goes
                                    // deeper than one level. If no LIST_SV entry matches, an empty
                                    // list is written for this variable.
                                    foreach (structLIST_SV structLISTSv in this.LIST_SV)
                                    {
                                        if (structLISTSv.ID == svid)
                                        {
                                            // The child list count comes from the LIST_SV entry's
                                            // SVIDs, so each child must write one item: scalar
                                            // children through the write at the end of the child
                                            // loop, LIST children as an empty list.
                                            this.CSWrapper.DataItemOut(ref RawData, structLISTSv.SVIDs.Count, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                                            foreach (int svId in structLISTSv.SVIDs)
                                            {
                                                this.GetSV(svId, out svType, out obj);
                                                dataType = (SECSII_DATA_TYPE)svType;
                                                if (dataType == 0)
                                                    dataType = SECSII_DATA_TYPE.LIST_TYPE;
                                                if (dataType == SECSII_DATA_TYPE.ASCII_TYPE)
                                                {
                                                    string str1 = obj == null ? "" : obj.ToString();
                                                    temp = str1;
                                                    num3 = str1.Length;
                                                }
                                                else if (dataType == SECSII_DATA_TYPE.FT_4_TYPE)
                                                {
                                                    numArray1[0] = Convert.ToSingle(obj);
                                                    temp = numArray1;
                                                    num3 = 1;
                                                }
                                                else if (dataType == SECSII_DATA_TYPE.FT_8_TYPE)
                                                {
                                                    numArray2[0] = Convert.ToDouble(obj);
                                                    temp = numArray2;
                                                    num3 = 1;
                                                }
                                                else if (dataType == SECSII_DATA_TYPE.LIST_TYPE)
                                                {
                                                    this.CSWrapper.DataItemOut(ref RawData, 0, dataType, ref temp);
                                                }
                                                else
                                                {
                                                    // Integer types share the int buffer; a value beyond
                                                    // the Int32 range throws OverflowException, which
                                                    // the outer catch turns into UNKOWN_FAIL.
                                                    num1[0] = Convert.ToInt32(obj);
                                                    temp = num1;
                                                    num3 = 1;
                                                }
                                                // svType, obj and dataType are overwritten by the
                                                // child lookups, so after expansion dataType holds
                                                // the last child's type; flag1, set next, is what
                                                // stops the outer write.
                                                if (dataType != SECSII_DATA_TYPE.LIST_TYPE)
                                                    this.CSWrapper.DataItemOut(ref RawData, num3, dataType, ref temp);
                                            }
                                            flag1 = true;
                                            break;
                                        }
                                    }
                                    // Reached with flag1 still false only when no LIST_SV entry
                                    // has this variable's ID.
                                    if (!flag1)
                                        this.CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                                }
                                else
                                {
                                    if (obj == null)
                                        obj = 0;
                                    // Every remaining type goes through Convert.ToInt32 into the
                                    // int buffer, with null sent as 0, while the type code written
                                    // stays the variable's own.
                                    num1[0] = Convert.ToInt32(obj);
                                    temp = num1;
                                }
                                // This one write serves ASCII, float and integer values; LIST
                                // values were already written above.
                                if (!flag1 && dataType != SECSII_DATA_TYPE.LIST_TYPE)
                                    this.CSWrapper.DataItemOut(ref RawData, num3, dataType, ref temp);
                            }
                            break;
                        }
                    }
                    // The fallback pair is decided here, after the scan, so it is written once per
                    // report ID and never alongside a matched report.
                    if (!this.RP_List.Exists(rp => rp.ID == index3))
                    {
                        num1[0] = index3;
                        temp = num1;
                        this.CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref temp);
                        this.CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                    }
                }
                object temp1;
                // Constant 22 supplies the value passed after stream and function, or 1 when it is
                // null; constant 66 selects the spooling path.
                this.GetEC(22, out EC_DATA_TYPE _, out temp1);
                object temp2;
                this.GetEC(66, out EC_DATA_TYPE _, out temp2);
                // (int)temp2 unboxes, so constant 66 must hold a boxed int; null or another
                // numeric type throws and the method returns UNKOWN_FAIL. With constant 66 equal
                // to 1 and spooling configured, a report made while NOT_COMMUNICATING is spooled
                // if S6F11 is allowed or dropped with SUCCESS if not, and in any other
                // communication state it is sent directly.
                if ((int)temp2 == 1 && this.GemConfig.Config.Spooling)
                {
                    if (this.COMM_STATE == COMM_STATE.NOT_COMMUNICATING)
                    {
                        bool flag2 = false;
                        // Spooling is allowed only when SpoolConfig.FuncAllow has an entry for
                        // stream 6, function 11; the search stops at the first match.
                        foreach (structSpoolConfig.structFuncAllow structFuncAllow in this.SpoolConfig.FuncAllow)
                        {
                            if (structFuncAllow.StreamNumber == 6 && structFuncAllow.FunctionNumber == 11)
                            {
                                flag2 = true;
                                break;
                            }
                        }
                        if (flag2)
                        {
                            int s = 6;
                            int f = 11;
                            int num4 = temp1 != null ? Convert.ToInt16(temp1) : 1;
                            // WriteSpoolData receives the same body that would have been sent,
                            // together with the stream, function and constant 22 value.
                            this.WriteSpoolData(s, f, num4, RawData);
                        }
                    }
                    else
                        this.RaiseEvent(0, 6, 11, temp1 != null ? Convert.ToInt16(temp1) : 1, this.g_SystemBytes, RawData, ((byte[])RawData).Length);
                }
                else if (this.COMM_STATE == COMM_STATE.COMMUNICATING)
                    this.RaiseEvent(0, 6, 11, temp1 != null ? Convert.ToInt16(temp1) : 1, this.g_SystemBytes, RawData, ((byte[])RawData).Length);
                else
                    return EVENT_REPORTSEND_RESULT.NOT_COMMUNICATING;
            }
            catch (Exception)
            {
                return EVENT_REPORTSEND_RESULT.UNKOWN_FAIL;
            }
            return EVENT_REPORTSEND_RESULT.SUCCESS;
        }

        /// <summary>
        /// Sends an establish-communications request: a two-item list of the MDLN and SOFTREV
        /// variables as ASCII. Both strings are also stored in modelName and SoftRev, which
        /// S1F14_Reply reads outside passive mode instead of querying the variables again. There is
        /// no catch, so a null variable value throws at ToString to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S1F13_EstablishComm(int ulSystemBytes = 0)
        {
            object RawData = null;
            object temp = null;
            this.CSWrapper.DataItemOut(ref RawData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
            this.GetSV((int)structSV.MDLN, out SV_DATA_TYPE _, out temp);
            this.modelName = temp.ToString();
            string mdln = this.modelName;
            temp = mdln;
            this.CSWrapper.DataItemOut(ref RawData, this.modelName.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref temp);
            this.GetSV((int)structSV.SOFTREV, out SV_DATA_TYPE _, out temp);
            this.SoftRev = temp.ToString();
            string softRev = this.SoftRev;
            temp = softRev;
            this.CSWrapper.DataItemOut(ref RawData, this.SoftRev.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref temp);
            // The value 1 follows stream and function here, while every reply in this file passes
            // 0; ulSystemBytes defaults to 0.
            this.RaiseEvent(0, 1, 13, 1, ulSystemBytes, RawData, ((byte[])RawData).Length);
        }

        /// <summary>
        /// Accepts an establish-communications request whose body must be a list. In HSMS active
        /// mode the list must be empty, while in passive mode any length is accepted and its items
        /// are not read. On acceptance S1F14_Reply updates COMM_STATE and replies; any exception,
        /// including one from the reply, returns ILLEGAL_DATA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S1F13_EstablishCommRequest(
          int ulSystemBytes,
          object RawData)
        {
            try
            {
                int nLen = 0;
                int nPointer = 0;
                object D = null;
                if (this.CSWrapper.GetDataItemType(ref RawData, nPointer) != SECSII_DATA_TYPE.LIST_TYPE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                int num1 = this.CSWrapper.DataItemIn(ref RawData, nPointer, SECSII_DATA_TYPE.LIST_TYPE, ref nLen, ref D);
                if (nLen != 0 && this.CSWrapper.HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                this.S1F14_Reply(ulSystemBytes);
                return PROCESS_MSG_RESULT.PROCESS_OK;
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
        }

        /// <summary>
        /// Answers S1F13. Only NOT_COMMUNICATING passes the condition, so only that state moves to
        /// COMMUNICATING, with variable 5 updated. COMMACK is 0 when the link is COMMUNICATING
        /// after that step and 1 otherwise, so a request arriving in DISABLE is answered with 1 and
        /// the state stays DISABLE.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S1F14_Reply(int SystemBytes)
        {
            object RawData = null;
            int[] numArray = new int[1];
            object temp = null;
            if (this.COMM_STATE != COMM_STATE.DISABLE && this.COMM_STATE == COMM_STATE.NOT_COMMUNICATING)
            {
                this.COMM_STATE = COMM_STATE.COMMUNICATING;
                this.UpdateSV(5, (int)this.COMM_STATE);
            }
            this.CSWrapper.DataItemOut(ref RawData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
            numArray[0] = this.COMM_STATE == COMM_STATE.COMMUNICATING ? 0 : 1;
            temp = numArray;
            this.CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref temp);
            // In passive mode the second item is an empty list; otherwise it is a two-item list of
            // the stored model name and software revision, which must be non-null or Length
            // throws.
            if (this.CSWrapper.HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_PASSIVE_MODE)
            {
                this.CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
            }
            else
            {
                this.CSWrapper.DataItemOut(ref RawData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                string mdln = this.modelName;
                temp = mdln;
                this.CSWrapper.DataItemOut(ref RawData, this.modelName.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref temp);
                string softRev = this.SoftRev;
                temp = softRev;
                this.CSWrapper.DataItemOut(ref RawData, this.SoftRev.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref temp);
            }
            this.RaiseEvent(0, 1, 14, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }

        /// <summary>
        /// Handles the host's reply to S1F13: a two-item list of a binary COMMACK and a list. The
        /// inner list must be empty in active mode and hold two items otherwise, and its items are
        /// not read. COMMACK 0 switches COMM_STATE to COMMUNICATING and updates variable 5; any
        /// other value leaves the state as it was and still returns PROCESS_OK.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S1F14_Recv(object RawData)
        {
            int nLen = 0;
            int nPointer = 0;
            object D = null;
            int num1 = this.CSWrapper.DataItemIn(ref RawData, nPointer, SECSII_DATA_TYPE.LIST_TYPE, ref nLen, ref D);
            if (nLen == 2)
            {
                int num2 = this.CSWrapper.DataItemIn(ref RawData, num1, SECSII_DATA_TYPE.BINARY_TYPE, ref nLen, ref D);
                int num3 = ((int[])D)[0];
                int num4 = this.CSWrapper.DataItemIn(ref RawData, num2, SECSII_DATA_TYPE.LIST_TYPE, ref nLen, ref D);
                if (this.CSWrapper.HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE)
                {
                    if (nLen != 0)
                        return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                }
                else if (nLen != 2)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                if (num3 == 0)
                {
                    this.COMM_STATE = COMM_STATE.COMMUNICATING;
                    this.UpdateSV(5, (int)this.COMM_STATE);
                }
            }
            else
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Handles an offline request in HSMS active mode. While the link is DISABLE or
        /// NOT_COMMUNICATING the request is refused with no state change; otherwise the control
        /// state becomes host or equipment offline according to ByHost, and variable 4 is updated.
        /// When ByHost is false, EventReportSend is called with 22 after the reply, whether or not
        /// the change was made. In passive mode function 16 is raised with a null body and length 1
        /// and the state is left alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S1F15_OffLine(
          bool ByHost,
          int ulSystemBytes = 0)
        {
            if (this.CSWrapper.HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE)
            {
                bool ok;
                if (this.COMM_STATE == COMM_STATE.DISABLE || this.COMM_STATE == COMM_STATE.NOT_COMMUNICATING)
                {
                    ok = false;
                }
                else
                {
                    ok = true;
                    this.CONTROL_STATE = ByHost ? CONTROL_STATE.OFFLINE_HOSE_OFFLINE : CONTROL_STATE.OFFLINE_EQP_OFFLINE;
                    this.UpdateSV(4, (int)this.CONTROL_STATE);
                }
                this.S1F16_Reply(ulSystemBytes, ok);
                if (!ByHost)
                    this.EventReportSend(22);
            }
            else
            {
                this.RaiseEvent(0, 1, 16, 0, ulSystemBytes, null, 1);
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// OFLACK is a single binary item, 0 when accepted and 1 when refused.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S1F16_Reply(int SystemBytes, bool ok)
        {
            object RawData = null;
            object obj = new int[1] { ok ? 0 : 1 };
            this.CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref obj);
            this.RaiseEvent(0, 1, 16, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }

        /// <summary>
        /// Handles an online request in HSMS active mode: refused while the link is DISABLE or
        /// NOT_COMMUNICATING, already_online in ONLINE_LOCAL or ONLINE_REMOTE, otherwise the
        /// control state becomes ONLINE_LOCAL and variable 4 is updated. From OFFLINE_EQP_OFFLINE
        /// on a COMMUNICATING link, for example, the reply is ok. Passive mode raises function 18
        /// with a null body, as S1F15_OffLine does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S1F17_OnLine(int ulSystemBytes = 0)
        {
            if (this.CSWrapper.HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE)
            {
                SecsGem_State.ONLACK onlack;
                if (this.COMM_STATE == COMM_STATE.DISABLE || this.COMM_STATE == COMM_STATE.NOT_COMMUNICATING)
                {
                    onlack = SecsGem_State.ONLACK.refused;
                }
                else if (this.CONTROL_STATE == CONTROL_STATE.ONLINE_LOCAL || this.CONTROL_STATE == CONTROL_STATE.ONLINE_REMOTE)
                {
                    onlack = SecsGem_State.ONLACK.already_online;
                }
                else
                {
                    this.CONTROL_STATE = CONTROL_STATE.ONLINE_LOCAL;
                    onlack = SecsGem_State.ONLACK.ok;
                    this.UpdateSV(4, (int)this.CONTROL_STATE);
                }
                this.S1F18_Reply(ulSystemBytes, onlack);
            }
            else
            {
                this.RaiseEvent(0, 1, 18, 0, ulSystemBytes, null, 1);
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// The ONLACK enum value is sent as a one-element binary item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S1F18_Reply(int SystemBytes, SecsGem_State.ONLACK ONLACK)
        {
            object RawData = null;
            object obj = new int[1] { (int)ONLACK };
            this.CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref obj);
            this.RaiseEvent(0, 1, 18, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }

        /// <summary>
        /// Parses an equipment constant request: a list of U4 ECIDs, collected in order. An item of
        /// any other type returns ILLEGAL_DATA without a reply. An empty list gives an empty
        /// RequestEC, which S2F14_Reply answers with every constant in EC_List.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F13_EC_Request(
          int SystemBytes,
          object RawData)
        {
            int nLen = 0;
            int nPointer = 0;
            object D1 = null;
            object D2 = null;
            List<int> ptr = new List<int>();
            if (this.CSWrapper.GetDataItemType(ref RawData, nPointer) != SECSII_DATA_TYPE.LIST_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            int num1 = this.CSWrapper.DataItemIn(ref RawData, nPointer, SECSII_DATA_TYPE.LIST_TYPE, ref nLen, ref D2);
            // The count is kept because each DataItemIn in the loop overwrites nLen with the
            // current item's length.
            int num2 = nLen;
            for (int index = 0; index < num2; ++index)
            {
                if (this.CSWrapper.GetDataItemType(ref RawData, num1) != SECSII_DATA_TYPE.UINT_4_TYPE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                num1 = this.CSWrapper.DataItemIn(ref RawData, num1, SECSII_DATA_TYPE.UINT_4_TYPE, ref nLen, ref D1);
                ptr.Add(((int[])D1)[0]);
            }
            this.S2F14_Reply(SystemBytes, ptr);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Builds the reply as a list of values, one per requested ECID, or one per EC_List entry
        /// when the request was empty, in request or list order. Each value is written with its
        /// constant's own type; a type of 0 and LIST-typed constants are sent as empty lists, and
        /// null values as an empty string or zero. Any exception is swallowed, so in that case no
        /// reply is sent at all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F14_Reply(int SystemBytes, List<int> RequestEC)
        {
            try
            {
                object RawData = null;
                object temp = null;
                SECSII_DATA_TYPE dataType;
                long[] numArray1 = new long[10];
                float[] numArray2 = new float[1];
                double[] numArray3 = new double[1];
                int pbyInput_Length = 0;
                // An empty request with 25 constants in EC_List declares 25 items; a request for
                // IDs 3 and 7 declares 2.
                int num1 = RequestEC.Count == 0 ? this.EC_List.Count : RequestEC.Count;
                if (RequestEC.Count == 0)
                {
                    this.CSWrapper.DataItemOut(ref RawData, num1, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                    for (int index = 0; index < this.EC_List.Count; ++index)
                    {
                        this.GetEC(this.EC_List[index].ID, out dataType, out temp);
                        if (dataType == 0)
                            dataType = SECSII_DATA_TYPE.LIST_TYPE;
                        // A null value gets a typed default so the item count declared above still
                        // matches the items written.
                        if (temp == null)
                        {
                            if (dataType == SECSII_DATA_TYPE.ASCII_TYPE)
                            {
                                temp = "";
                                pbyInput_Length = 0;
                            }
                            else if (dataType == SECSII_DATA_TYPE.FT_4_TYPE)
                            {
                                numArray2[0] = 0.0f;
                                temp = numArray2;
                                pbyInput_Length = 1;
                            }
                            else if (dataType == SECSII_DATA_TYPE.FT_8_TYPE)
                            {
                                numArray3[0] = 0.0;
                                temp = numArray3;
                                pbyInput_Length = 1;
                            }
                            else if (dataType == SECSII_DATA_TYPE.LIST_TYPE)
                            {
                                this.CSWrapper.DataItemOut(ref RawData, 0, dataType, ref temp);
                            }
                            else
                            {
                                numArray1[0] = 0L;
                                temp = numArray1;
                                pbyInput_Length = 1;
                            }
                        }
                        else if (dataType == SECSII_DATA_TYPE.ASCII_TYPE)
                            pbyInput_Length = temp.ToString().Length;
                        else if (dataType == SECSII_DATA_TYPE.FT_4_TYPE)
                        {
                            numArray2[0] = Convert.ToSingle(temp);
                            temp = numArray2;
                            pbyInput_Length = 1;
                        }
                        else if (dataType == SECSII_DATA_TYPE.FT_8_TYPE)
                        {
                            numArray3[0] = Convert.ToDouble(temp);
                            temp = numArray3;
                            pbyInput_Length = 1;
                        }
                        else if (dataType == SECSII_DATA_TYPE.LIST_TYPE)
                        {
                            this.CSWrapper.DataItemOut(ref RawData, 0, dataType, ref temp);
                        }
                        else
                        {
                            // Integer values are converted through Int64, so a U4 value above the
                            // Int32 range, such as 3000000000, is sent as it is.
                            numArray1[0] = Convert.ToInt64(temp);
                            temp = numArray1;
                            pbyInput_Length = 1;
                        }
                        // The LIST branches have already written their empty list, so only scalar
                        // values are written here, with pbyInput_Length as the count.
                        if (dataType != SECSII_DATA_TYPE.LIST_TYPE)
                            this.CSWrapper.DataItemOut(ref RawData, pbyInput_Length, dataType, ref temp);
                    }
                }
                else
                {
                    // A repeated ECID in the request is answered once per occurrence, in request
                    // order.
                    this.CSWrapper.DataItemOut(ref RawData, num1, SECSII_DATA_TYPE.LIST_TYPE, ref temp);
                    for (int index = 0; index < num1; ++index)
                    {
                        this.GetEC(RequestEC[index], out dataType, out temp);
                        if (dataType == 0)
                            dataType = SECSII_DATA_TYPE.LIST_TYPE;
                        if (temp == null)
                        {
                            if (dataType == SECSII_DATA_TYPE.ASCII_TYPE)
                            {
                                temp = "";
                                pbyInput_Length = 0;
                            }
                            else if (dataType == SECSII_DATA_TYPE.FT_4_TYPE)
                            {
                                numArray2[0] = 0.0f;
                                temp = numArray2;
                                pbyInput_Length = 1;
                            }
                            else if (dataType == SECSII_DATA_TYPE.FT_8_TYPE)
                            {
                                numArray3[0] = 0.0;
                                temp = numArray3;
                                pbyInput_Length = 1;
                            }
                            else if (dataType == SECSII_DATA_TYPE.LIST_TYPE)
                            {
                                this.CSWrapper.DataItemOut(ref RawData, 0, dataType, ref temp);
                            }
                            else
                            {
                                numArray1[0] = 0L;
                                temp = numArray1;
                                pbyInput_Length = 1;
                            }
                        }
                        else if (dataType == SECSII_DATA_TYPE.ASCII_TYPE)
                            pbyInput_Length = temp.ToString().Length;
                        else if (dataType == SECSII_DATA_TYPE.FT_4_TYPE)
                        {
                            numArray2[0] = Convert.ToSingle(temp);
                            temp = numArray2;
                            pbyInput_Length = 1;
                        }
                        else if (dataType == SECSII_DATA_TYPE.FT_8_TYPE)
                        {
                            numArray3[0] = Convert.ToDouble(temp);
                            temp = numArray3;
                            pbyInput_Length = 1;
                        }
                        else if (dataType == SECSII_DATA_TYPE.LIST_TYPE)
                        {
                            this.CSWrapper.DataItemOut(ref RawData, 0, dataType, ref temp);
                        }
                        else
                        {
                            numArray1[0] = Convert.ToInt64(temp);
                            temp = numArray1;
                            pbyInput_Length = 1;
                        }
                        if (dataType != SECSII_DATA_TYPE.LIST_TYPE)
                            this.CSWrapper.DataItemOut(ref RawData, pbyInput_Length, dataType, ref temp);
                    }
                }
                // Sent as stream 2, function 14 with the request's system bytes.
                this.RaiseEvent(0, 2, 14, 0, SystemBytes, RawData, ((byte[])RawData).Length);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies new equipment constant values from a list of (ECID, value) pairs. Each value is
        /// read with its own wire type, turned into a string, then converted to the constant's
        /// configured type and checked against Min_Value and Max_Value before UpdateEC stores it.
        /// Processing stops at the first unknown ECID, out-of-range value or failed conversion, and
        /// earlier pairs stay stored: for pairs (10 = 5, 11 = 999) where constant 11 has a maximum
        /// of 100, constant 10 is updated and the reply is value_out_of_range. Structural errors
        /// return ILLEGAL_DATA with no reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F15_NewEC(
          int SystemBytes,
          object RawData)
        {
            int nLen = 0;
            int nPointer = 0;
            object D1 = null;
            object D2 = null;
            SECSII_DATA_TYPE dataType = this.CSWrapper.GetDataItemType(ref RawData, nPointer);
            if (dataType != SECSII_DATA_TYPE.LIST_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            nPointer = this.CSWrapper.DataItemIn(ref RawData, nPointer, SECSII_DATA_TYPE.LIST_TYPE, ref nLen, ref D2);
            int num2 = nLen;
            // An empty list is rejected as ILLEGAL_DATA instead of being acknowledged.
            if (num2 <= 0)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            SecsGem_State.EquipmentConstantAck eac = SecsGem_State.EquipmentConstantAck.ok;
            for (int index = 0; index < num2; ++index)
            {
                // matcher carries the ECID for the Predicate passed to EC_List.Exists.
                EcidMatcher matcher = new EcidMatcher();
                // Each pair must be a two-item list; nLen here is the pair's item count.
                nPointer = this.CSWrapper.DataItemIn(ref RawData, nPointer, SECSII_DATA_TYPE.LIST_TYPE, ref nLen, ref D2);
                if (nLen != 2)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                nPointer = this.CSWrapper.DataItemIn(ref RawData, nPointer, SECSII_DATA_TYPE.UINT_4_TYPE, ref nLen, ref D1);
                matcher.ECID = ((int[])D1)[0];
                dataType = this.CSWrapper.GetDataItemType(ref RawData, nPointer);
                // The value item is read with whatever type it arrives as, and nPointer then
                // points at the next pair.
                nPointer = this.CSWrapper.DataItemIn(ref RawData, nPointer, dataType, ref nLen, ref D1);
                string str;
                if (dataType == SECSII_DATA_TYPE.ASCII_TYPE)
                    str = D1.ToString();
                else if (dataType == SECSII_DATA_TYPE.FT_4_TYPE)
                    str = ((float[])D1)[0].ToString();
                else if (dataType == SECSII_DATA_TYPE.FT_8_TYPE)
                    str = ((double[])D1)[0].ToString();
                else
                    str = ((int[])D1)[0].ToString();
                structECID st = new structECID();
                try
                {
                    if (this.EC_List.Exists(new Predicate<structECID>(matcher.MatchesEcid)))
                    {
                        // The stored constant's Type, not the wire type, decides the conversion: a
                        // U4 value 7 sent for an FT_8 constant becomes "7" and then 7.0.
                        this.GetEC(matcher.ECID, out st);
                        if (st.Type == SECSII_DATA_TYPE.ASCII_TYPE)
                            this.UpdateEC(matcher.ECID, str);
                        else if (st.Type == SECSII_DATA_TYPE.FT_4_TYPE)
                        {
                            // ToString and Convert.ToSingle both use the current culture, so the
                            // string is parsed in the same format it was written.
                            float floatValue = Convert.ToSingle(str);
                            if (floatValue > (float)st.Max_Value || floatValue < (float)st.Min_Value)
                            {
                                eac = SecsGem_State.EquipmentConstantAck.value_out_of_range;
                                break;
                            }
                            this.UpdateEC(matcher.ECID, str);
                        }
                        else if (st.Type == SECSII_DATA_TYPE.FT_8_TYPE)
                        {
                            double doubleValue = Convert.ToDouble(str);
                            if (doubleValue > Convert.ToDouble(st.Max_Value) || doubleValue < Convert.ToDouble(st.Min_Value))
                            {
                                eac = SecsGem_State.EquipmentConstantAck.value_out_of_range;
                                break;
                            }
                            this.UpdateEC(matcher.ECID, str);
                        }
                        else
                        {
                            // Convert.ToInt32 on a string such as "1.5" throws FormatException,
                            // which the catch below reports as value_out_of_range.
                            int intValue = Convert.ToInt32(str);
                            if (intValue > (int)st.Max_Value || intValue < (int)st.Min_Value)
                            {
                                eac = SecsGem_State.EquipmentConstantAck.value_out_of_range;
                                break;
                            }
                            this.UpdateEC(matcher.ECID, str);
                        }
                    }
                    else
                    {
                        // An ECID absent from EC_List stops processing with constant_not_exist.
                        eac = SecsGem_State.EquipmentConstantAck.constant_not_exist;
                        break;
                    }
                }
                catch (Exception)
                {
                    eac = SecsGem_State.EquipmentConstantAck.value_out_of_range;
                    break;
                }
            }
            // S2F16_Reply answers with one acknowledge code for the whole list, ok only when every
            // pair was stored.
            this.S2F16_Reply(SystemBytes, eac);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
    }
}

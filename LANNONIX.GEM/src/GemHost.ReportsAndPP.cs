/*
 * Builds the equipment side of SECS-II exchanges: event and individual report replies (stream 6),
 * spool requests, stream 9 error messages, the stream 10 acknowledgement, and process program
 * inquire, download, upload, delete and directory requests (stream 7). Most handlers walk the
 * incoming body with a cursor through CSWrapper.GetDataItemType and DataItemIn, checking each
 * item's type before reading it. They then call a reply method that appends items with DataItemOut
 * into a buffer that ends up as a byte array. Replies leave through RaiseEvent with their stream,
 * function and system bytes. The process program handlers share the cmd_PPID field, which is
 * passed to PpEventHandler, and they resolve files under the configured program folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace LANNONIX
{
    public partial class GemHost
    {
        /// <summary>
        /// S6F16
        /// </summary>
        /// <param name="SystemBytes"></param>
        /// <param name="CEID"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S6F16_Reply(int SystemBytes, int CEID)
        {
            // iIndex holds the number of report IDs linked to the matched event and is used as the
            // count of the report list.
            int iIndex;
            object vData = null;
            object newData = null;

            // These one-slot buffers are reused for every item. Each value is written into slot 0
            // and the array is assigned to newData just before its DataItemOut call, so that order
            // must be kept for every item.
            int[] u4Temp = new int[11];
            Single[] r4Temp = new Single[1];
            Double[] r8Temp = new Double[1];

            bool isRecord = false;

            // Opens the reply body as L,3 holding DATAID, CEID and the report list. vData grows
            // with every later DataItemOut call in call order, so items must be appended exactly
            // in tree order.
            CSWrapper.DataItemOut(ref vData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref newData);
            u4Temp[0] = dataID;
            newData = u4Temp;
            CSWrapper.DataItemOut(ref vData, 1, SECSII_DATA_TYPE.UINT_2_TYPE, ref newData);//回傳DATAID

            // CEID goes out as a four-byte unsigned item, reusing the same int buffer as DATAID.
            u4Temp[0] = CEID;
            newData = u4Temp;
            CSWrapper.DataItemOut(ref vData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref newData);//回傳CEID
            List<structCEID> tempList = new List<structCEID>();

            // Event IDs of 100 and above are looked up in Event_List and lower ones in
            // SystemEvent_List. For example, CEID 250 uses Event_List and CEID 5 uses
            // SystemEvent_List.
            if (CEID >= 100)
                tempList = Event_List;
            else
                tempList = SystemEvent_List;

            // Only the first enabled event with this ID produces a reply. If no entry matches, or
            // the match is disabled, the partly built body is never raised and no S6F16 is sent.
            for (int i = 0; i < tempList.Count; i++)
            {
                if (CEID == tempList[i].ID && tempList[i].Enable == true)//有相同的CEID且要是啟用的狀態
                {
                    iIndex = tempList[i].RPID.Count;
                    // Report list L,a, where a is the number of report IDs linked to the event.
                    // Each pass of the loop below must add exactly one L,2, so the declared count
                    // holds.
                    CSWrapper.DataItemOut(ref vData, iIndex, SECSII_DATA_TYPE.LIST_TYPE, ref newData);

                    for (int k = 0; k < tempList[i].RPID.Count; k++)
                    {
                        // Each report is written as L,2: its RPTID, then its value list, taken
                        // either from RP_List or sent as an empty list further down.
                        CSWrapper.DataItemOut(ref vData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref newData);

                        int nRpt = tempList[i].RPID[k];

                        // Scans RP_List for the report definition. The break after the first match
                        // means a duplicated report ID only uses its first definition.
                        for (int j = 0; j < RP_List.Count; j++)
                        {
                            if (nRpt == RP_List[j].ID)//比較哪一個的ID
                            {
                                u4Temp[0] = nRpt;
                                newData = u4Temp;
                                CSWrapper.DataItemOut(ref vData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref newData);

                                // The value list length equals the report's SVID count, so every
                                // SVID in the loop must emit exactly one item, either a list or a
                                // scalar.
                                CSWrapper.DataItemOut(ref vData, RP_List[j].SVID.Count, SECSII_DATA_TYPE.LIST_TYPE, ref newData);

                                foreach (int svid in RP_List[j].SVID)
                                {
                                    object data = null;
                                    SV_DATA_TYPE svType;
                                    // isRecord is reset for each SVID. It marks that a list-typed
                                    // value was already written, so the generic scalar emit
                                    // further down is skipped for it.
                                    isRecord = false;

                                    // GetSV returns the value and its SV type. The type enum is
                                    // cast directly to the SECS-II item type, so both enums must
                                    // share numeric values for the branches below to match.
                                    GetSV(svid, out svType, out data);

                                    SECSII_DATA_TYPE itemType = (SECSII_DATA_TYPE)svType;

                                    // A NULL_TYPE value is sent as an empty list, so the value
                                    // list keeps its declared count.
                                    if (itemType != SECSII_DATA_TYPE.UNKNOWN_TYPE)
                                    {
                                        int nItemLen = 1;
                                        if (itemType == SECSII_DATA_TYPE.ASCII_TYPE)
                                        {
                                            // ASCII items use the string length as their item
                                            // length, and a null value becomes an empty string.
                                            // For example, "AB" is written with length 2 and null
                                            // with length 0.
                                            string strTemp = (data == null) ? "" : data.ToString();
                                            newData = strTemp;
                                            nItemLen = strTemp.Length;
                                        }
                                        else if (itemType == SECSII_DATA_TYPE.FT_4_TYPE)
                                        {
                                            // A missing float value is sent as 0 rather than left
                                            // null.
                                            data = data ?? 0;
                                            r4Temp[0] = Convert.ToSingle(data);
                                            newData = r4Temp;
                                        }
                                        else if (itemType == SECSII_DATA_TYPE.FT_8_TYPE)
                                        {
                                            data = data ?? 0;
                                            r8Temp[0] = Convert.ToDouble(data);
                                            newData = r8Temp;
                                        }
                                        else if (itemType == SECSII_DATA_TYPE.LIST_TYPE)
                                        {
                                            //此屬性即代表會回傳後面幾個不同的 SVID
                                            foreach (structLIST_SV lsv in LIST_SV)
                                            {
                                                //在每個LIST_SV裡找尋, 而不是呼叫 GetSV
                                                if (lsv.ID == svid)
                                                {
                                                    // Opens L,n with one entry per member SVID of the
                                                    // matching LIST_SV, then appends each member's value
                                                    // in order, so n must equal the number of items
                                                    // added.
                                                    CSWrapper.DataItemOut(ref vData, lsv.SVIDs.Count, SECSII_DATA_TYPE.LIST_TYPE, ref newData);
                                                    foreach (int lsvAdd in lsv.SVIDs)
                                                    {
                                                        GetSV(lsvAdd, out svType, out data);
                                                        itemType = (SECSII_DATA_TYPE)svType;
                                                        // A member with an unknown type is written as an
                                                        // empty list, which still counts as one of the n
                                                        // entries opened above.
                                                        if (itemType == SECSII_DATA_TYPE.UNKNOWN_TYPE) itemType = SECSII_DATA_TYPE.LIST_TYPE;

                                                        //組成 TAG 樹
                                                        if (itemType == SECSII_DATA_TYPE.ASCII_TYPE)
                                                        {
                                                            string strTemp = (data == null) ? "" : data.ToString();
                                                            newData = strTemp;
                                                            nItemLen = strTemp.Length;
                                                        }
                                                        else if (itemType == SECSII_DATA_TYPE.FT_4_TYPE)
                                                        {
                                                            // Float members are converted without a null guard,
                                                            // unlike the top-level float branches.
                                                            r4Temp[0] = Convert.ToSingle(data);
                                                            newData = r4Temp;
                                                            nItemLen = 1;
                                                        }
                                                        else if (itemType == SECSII_DATA_TYPE.FT_8_TYPE)
                                                        {
                                                            r8Temp[0] = Convert.ToDouble(data);
                                                            newData = r8Temp;
                                                            nItemLen = 1;
                                                        }
                                                        else if (itemType == SECSII_DATA_TYPE.LIST_TYPE)
                                                        {
                                                            // The empty list is written directly here, so the
                                                            // emit after the branches skips list members.
                                                            CSWrapper.DataItemOut(ref vData, 0, itemType, ref newData);
                                                        }
                                                        else
                                                        {
                                                            // Any other member type is coerced to int and sent
                                                            // as one item of its own type through the shared int
                                                            // buffer.
                                                            u4Temp[0] = Convert.ToInt32(data);
                                                            newData = u4Temp;
                                                            nItemLen = 1;
                                                        }

                                                        if (itemType != SECSII_DATA_TYPE.LIST_TYPE)
                                                        {
                                                            // Scalar members are appended with the length set in
                                                            // their branch: the string length for ASCII, 1
                                                            // otherwise.
                                                            CSWrapper.DataItemOut(ref vData, nItemLen, itemType, ref newData);
                                                        }

                                                    }

                                                    // Marks the value as written, so both the fallback
                                                    // empty list and the generic emit below are skipped.
                                                    isRecord = true;

                                                    break;
                                                }
                                            }
                                            // A list with no LIST_SV entry is sent empty.
                                            if (!isRecord)
                                                CSWrapper.DataItemOut(ref vData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref newData);
                                        }
                                        else
                                        {
                                            // Remaining types, such as integer types, go out as
                                            // one item. A null value is coerced to 0 before
                                            // conversion.
                                            nItemLen = 1;
                                            data = data ?? 0;

                                            if (itemType == SECSII_DATA_TYPE.FT_4_TYPE)
                                            {
                                                r4Temp[0] = Convert.ToSingle(data);
                                                newData = r4Temp;
                                            }
                                            else if (itemType == SECSII_DATA_TYPE.FT_8_TYPE)
                                            {
                                                r8Temp[0] = Convert.ToDouble(data);
                                                newData = r8Temp;
                                            }
                                            else if (itemType == SECSII_DATA_TYPE.LIST_TYPE)
                                            {
                                                CSWrapper.DataItemOut(ref vData, 0, itemType, ref newData);
                                            }
                                            else
                                            {
                                                // The value passes through Convert.ToInt32, so a
                                                // value outside the int range throws out of this
                                                // method and no reply is raised.
                                                u4Temp[0] = Convert.ToInt32(data);
                                                newData = u4Temp;
                                            }
                                        }

                                        // Writes the scalar prepared above with its length. List
                                        // values were already written in their own branch.
                                        if ((isRecord == false) && (itemType != SECSII_DATA_TYPE.LIST_TYPE))
                                        {
                                            CSWrapper.DataItemOut(ref vData, nItemLen, itemType, ref newData);
                                        }

                                    }
                                    else
                                        CSWrapper.DataItemOut(ref vData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref newData);

                                }
                                break;
                            }
                        }
                        // A report ID missing from RP_List is sent with an empty value list.
                        if (!RP_List.Exists(rp => rp.ID == nRpt))
                        {
                            // The RPTID is still written, so the L,2 opened for this report gets
                            // both of its children.
                            u4Temp[0] = nRpt;
                            newData = u4Temp;
                            CSWrapper.DataItemOut(ref vData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref newData);
                            CSWrapper.DataItemOut(ref vData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref newData);
                        }
                    }

                    // Function 0x10 is 16, so this raises S6F16 with the request's system bytes.
                    // The buffer is cast to byte[] to get its length.
                    RaiseEvent(0, 0x6, 0x10, 0, SystemBytes, vData, ((byte[])vData).Length);
                    break;
                }
            }

        }
        /// <summary>
        /// S6F20
        /// </summary>
        /// <param name="ulSystemBytes"></param>
        /// <param name="RawData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S6F19_IndivReportReq(int ulSystemBytes, object RawData)
        {
            // Any exception while parsing or building the reply is reported as ILLEGAL_DATA
            // instead of propagating.
            try
            {
                int iItemLen = 0;
                int iDataCnt = 0;
                object dataList = null;
                SECSII_DATA_TYPE itemType;

                // The body must start with a four-byte unsigned RPTID. Any other first item is
                // rejected before reading.
                itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
                if (itemType != SECSII_DATA_TYPE.UINT_4_TYPE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                // DataItemIn returns the cursor position after the item and puts the values into
                // dataList as an int array. Only its first element is used here.
                iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.UINT_4_TYPE, ref iItemLen, ref dataList);

                S6F20_Reply(ulSystemBytes, ((int[])dataList)[0]);
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        /// <summary>
        /// Replies with L,n holding the values of report RPTID, one item per SVID. Items are
        /// encoded as in S6F16_Reply, including LIST_SV expansion, an empty list for unknown types,
        /// and 0 for missing numbers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S6F20_Reply(int SystemBytes, int RPTID)
        {
            // vHead stays null until the first item is appended. The code after the loop uses this
            // to detect that no report matched.
            object vHead = null;
            object newHead = null;
            int[] u4Temp = new int[10];
            Single[] r4Temp = new Single[1];
            Double[] r8Temp = new Double[1];

            bool isRecord = false;
            // If no report has this RPTID, an empty list is sent.
            for (int i = 0; i < RP_List.Count; i++)
            {
                // The break at the end of the matched branch means only the first report with this
                // ID is sent.
                if (RPTID == RP_List[i].ID)
                {
                    // The list count equals the report's SVID count, so each SVID below must add
                    // exactly one item.
                    CSWrapper.DataItemOut(ref vHead, RP_List[i].SVID.Count, SECSII_DATA_TYPE.LIST_TYPE, ref newHead);

                    foreach (int svid in RP_List[i].SVID)
                    {
                        object data = null;
                        SV_DATA_TYPE svType;
                        isRecord = false;

                        GetSV(svid, out svType, out data);

                        SECSII_DATA_TYPE itemType = (SECSII_DATA_TYPE)svType;

                        if (itemType != SECSII_DATA_TYPE.UNKNOWN_TYPE)
                        {
                            int nItemLen = 1;
                            if (itemType == SECSII_DATA_TYPE.ASCII_TYPE)
                            {
                                string strTemp = (data == null) ? "" : data.ToString();
                                newHead = strTemp;
                                nItemLen = strTemp.Length;
                            }
                            else if (itemType == SECSII_DATA_TYPE.FT_4_TYPE)
                            {
                                data = data ?? 0;
                                r4Temp[0] = Convert.ToSingle(data);
                                newHead = r4Temp;
                            }
                            else if (itemType == SECSII_DATA_TYPE.FT_8_TYPE)
                            {
                                data = data ?? 0;
                                r8Temp[0] = Convert.ToDouble(data);
                                newHead = r8Temp;
                            }
                            else if (itemType == SECSII_DATA_TYPE.LIST_TYPE)
                            {
                                //此屬性即代表會回傳後面幾個不同的 SVID
                                foreach (structLIST_SV lsv in LIST_SV)
                                {
                                    //在每個LIST_SV裡找尋, 而不是呼叫 GetSV
                                    if (lsv.ID == svid)
                                    {
                                        // Expands a list-typed SVID into its LIST_SV members,
                                        // opening L,n with n equal to the member count.
                                        CSWrapper.DataItemOut(ref vHead, lsv.SVIDs.Count, SECSII_DATA_TYPE.LIST_TYPE, ref newHead);
                                        foreach (int lsvAdd in lsv.SVIDs)
                                        {
                                            GetSV(lsvAdd, out svType, out data);
                                            itemType = (SECSII_DATA_TYPE)svType;
                                            // As in S6F16_Reply, a member of unknown type becomes
                                            // an empty list so the count n still holds.
                                            if (itemType == SECSII_DATA_TYPE.UNKNOWN_TYPE) itemType = SECSII_DATA_TYPE.LIST_TYPE;

                                            if (itemType == SECSII_DATA_TYPE.ASCII_TYPE)
                                            {
                                                string strTemp = (data == null) ? "" : data.ToString();
                                                newHead = strTemp;
                                                nItemLen = strTemp.Length;
                                            }
                                            else if (itemType == SECSII_DATA_TYPE.FT_4_TYPE)
                                            {
                                                r4Temp[0] = Convert.ToSingle(data);
                                                newHead = r4Temp;
                                                nItemLen = 1;
                                            }
                                            else if (itemType == SECSII_DATA_TYPE.FT_8_TYPE)
                                            {
                                                r8Temp[0] = Convert.ToDouble(data);
                                                newHead = r8Temp;
                                                nItemLen = 1;
                                            }
                                            else if (itemType == SECSII_DATA_TYPE.LIST_TYPE)
                                            {
                                                CSWrapper.DataItemOut(ref vHead, 0, itemType, ref newHead);
                                            }
                                            else
                                            {
                                                u4Temp[0] = Convert.ToInt32(data);
                                                newHead = u4Temp;
                                                nItemLen = 1;
                                            }

                                            if (itemType != SECSII_DATA_TYPE.LIST_TYPE)
                                            {
                                                CSWrapper.DataItemOut(ref vHead, nItemLen, itemType, ref newHead);
                                            }
                                        }

                                        isRecord = true;

                                        break;
                                    }
                                }
                                // A list with no LIST_SV entry is sent empty.
                                if (!isRecord)
                                    CSWrapper.DataItemOut(ref vHead, 0, SECSII_DATA_TYPE.LIST_TYPE, ref newHead);
                            }
                            else
                            {
                                // Integer and other scalar types go out as a single item, with
                                // null coerced to 0.
                                nItemLen = 1;
                                data = data ?? 0;

                                if (itemType == SECSII_DATA_TYPE.FT_4_TYPE)
                                {
                                    r4Temp[0] = Convert.ToSingle(data);
                                    newHead = r4Temp;
                                }
                                else if (itemType == SECSII_DATA_TYPE.FT_8_TYPE)
                                {
                                    r8Temp[0] = Convert.ToDouble(data);
                                    newHead = r8Temp;
                                }
                                else if (itemType == SECSII_DATA_TYPE.LIST_TYPE)
                                {
                                    CSWrapper.DataItemOut(ref vHead, 0, itemType, ref newHead);
                                }
                                else
                                {
                                    u4Temp[0] = Convert.ToInt32(data);
                                    newHead = u4Temp;
                                }
                            }

                            // Only scalars not already written through the list path are appended
                            // here.
                            if ((isRecord == false) && (itemType != SECSII_DATA_TYPE.LIST_TYPE))
                            {
                                CSWrapper.DataItemOut(ref vHead, nItemLen, itemType, ref newHead);
                            }
                        }
                        else
                            CSWrapper.DataItemOut(ref vHead, 0, SECSII_DATA_TYPE.LIST_TYPE, ref newHead);

                    }

                    break;
                }

            }

            // No report matched, so the reply is an empty list, L,0.
            if (vHead == null)
                CSWrapper.DataItemOut(ref vHead, 0, SECSII_DATA_TYPE.LIST_TYPE, ref newHead);
            // 0x14 is function 20, raising S6F20.
            RaiseEvent(0, 0x6, 0x14, 0, SystemBytes, vHead, ((byte[])vHead).Length);

        }

        /// <summary>
        /// S6F24
        /// </summary>
        /// <param name="ulSystemBytes"></param>
        /// <param name="RawData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S6F23_ReqSpoolData(int ulSystemBytes, object RawData)
        {
            try
            {
                int iItemLen = 0;
                int iDataCnt = 0;
                object dataList = null;
                SECSII_DATA_TYPE itemType;

                // Starts as ok and only changes to no_spool_data when the spool value read below
                // is zero.
                SecsGem_State.RSDA _RSDA = SecsGem_State.RSDA.ok;

                // The request code must be a one-byte unsigned item: 0 selects transmit, 1 selects
                // purge, and any other value is illegal data with no reply.
                itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
                if (itemType != SECSII_DATA_TYPE.UINT_1_TYPE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.UINT_1_TYPE, ref iItemLen, ref dataList);

                SecsGem_State.SpoolOut _SpoolOut;
                if (((int[])dataList)[0] == 0)
                    _SpoolOut = SecsGem_State.SpoolOut.Transmit;
                else if (((int[])dataList)[0] == 1)
                    _SpoolOut = SecsGem_State.SpoolOut.Purge;
                else return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                SV_DATA_TYPE type;
                object sv = null;
                // Reads status variable 58 through GetSV and parses its string form as an integer.
                // A null value rejects the request, and a non-numeric one throws into the catch
                // below; both give ILLEGAL_DATA.
                GetSV(58, out type, out sv);
                if (sv != null)
                {
                    if (int.Parse(sv.ToString()) == 0)//no spool data
                    {
                        _RSDA = SecsGem_State.RSDA.no_spool_data;
                    }
                }
                else
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                // While spool data exists, a transmit request sends the stored data and a purge
                // request deletes it unsent.
                if (_RSDA == SecsGem_State.RSDA.ok && _SpoolOut == SecsGem_State.SpoolOut.Transmit)
                {
                    // ReadSpoolData always runs before ResetAllSpoolData. The two requests differ
                    // only in the flags passed to ResetAllSpoolData.
                    ReadSpoolData();
                    ResetAllSpoolData(true);
                }
                else if (_RSDA == SecsGem_State.RSDA.ok)
                {
                    ReadSpoolData();
                    ResetAllSpoolData(false, true);
                }

                // The acknowledgement is sent only after the spool handling above has finished.
                // With no spool data, it is sent without touching the spool.
                S6F24_Reply(ulSystemBytes, _RSDA);

            }
            catch (Exception)
            {

                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        /// <summary>
        /// Sends the spool acknowledgement as one binary byte. 0x18 is function 24.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S6F24_Reply(int SystemBytes, SecsGem_State.RSDA _RSDA)
        {
            object vHead = null;
            object newHead = null;
            newHead = new int[] { (int)_RSDA };
            CSWrapper.DataItemOut(ref vHead, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref newHead);

            RaiseEvent(0, 0x6, 0x18, 0, SystemBytes, vHead, ((byte[])vHead).Length);
        }

        /// <summary>
        /// S9特制
        /// </summary>
        /// <param name="Head"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExeSendS9F7(object Head)
        {
            // Wraps the 10-byte header of the message being reported as one binary item and sends
            // S9F7. It uses the stored g_SystemBytes rather than a value from the caller.
            object vData = null;

            CSWrapper.DataItemOut(ref vData, 10, SECSII_DATA_TYPE.BINARY_TYPE, ref Head);
            RaiseEvent(0, 0x9, 0x7, 0, g_SystemBytes, vData, ((byte[])vData).Length);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExeSendS9F1(object Head)
        {
            // Same layout as ExeSendS9F7 but raised as S9F1. Head must hold the bytes that fill
            // the 10-byte item length.
            object vData = null;

            CSWrapper.DataItemOut(ref vData, 10, SECSII_DATA_TYPE.BINARY_TYPE, ref Head);
            RaiseEvent(0, 0x9, 0x1, 0, g_SystemBytes, vData, ((byte[])vData).Length);
        }

        /// <summary>
        /// S10F2
        /// </summary>
        /// <param name="RawData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S10F2_Reply(object RawData)
        {
            // Checks a terminal display acknowledgement: a single binary item whose first value 0
            // means accepted. Any other code or item type gives ILLEGAL_DATA, and no reply is sent
            // by this method.
            int iItemLen = 0;
            int iDataCnt = 0;
            object dataList = null;
            SECSII_DATA_TYPE itemType;

            itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
            if (itemType != SECSII_DATA_TYPE.BINARY_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.BINARY_TYPE, ref iItemLen, ref dataList);

            if (((int[])dataList)[0] == 0x00)
                return PROCESS_MSG_RESULT.PROCESS_OK;
            else
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
        }

        /// <summary>
        /// 只要能收到訊息, 就會隨時此命令的訊息
        /// </summary>
        /// <param name="lID"></param>
        /// <param name="S"></param>
        /// <param name="F"></param>
        /// <param name="W_Bit"></param>
        /// <param name="SystemBytes"></param>
        /// <param name="RawData"></param>
        /// <param name="Length"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseEvent(int lID, int S, int F, int W_Bit, int SystemBytes, object RawData, int Length)
        {
            // The primary delegate takes precedence. The backup handler is used only when the
            // primary is null, and with neither set the message is dropped without error.
            if (cgEventDelegate != null)
            {
                cgEventDelegate(lID, S, F, W_Bit, SystemBytes, RawData, Length);
            }
            else
            {
                if (cgEventBackupHandler != null)
                {
                    cgEventBackupHandler(lID, S, F, W_Bit, SystemBytes, RawData, Length);
                }
            }
        }

        /// <summary>
        /// S7特制
        /// </summary>
        /// <param name="SystemBytes"></param>
        /// <param name="RawData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S7F1_PPLoadInquire(int SystemBytes, object RawData)
        {
            // Expects L,2 holding an ASCII PPID and a four-byte unsigned length. Each step checks
            // the item type at the cursor before reading it, and any mismatch returns ILLEGAL_DATA
            // with no reply.
            int iItemLen = 0;
            int iDataCnt = 0;
            object dataList = null;
            SECSII_DATA_TYPE itemType;

            itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
            if (itemType != SECSII_DATA_TYPE.LIST_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.LIST_TYPE, ref iItemLen, ref dataList);
            // After a list header is read, iItemLen holds the list's element count, so anything
            // other than two elements is rejected.
            if (iItemLen != 2)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
            if (itemType != SECSII_DATA_TYPE.ASCII_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.ASCII_TYPE, ref iItemLen, ref dataList);

            var PPID = dataList.ToString();

            itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
            if (itemType != SECSII_DATA_TYPE.UINT_4_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.UINT_4_TYPE, ref iItemLen, ref dataList);

            var len = ((int[])dataList)[0];//搜索到的資料長度


            // Only the PPID reaches the reply. The grant depends solely on whether a file for it
            // already exists.
            S7F2_Reply(SystemBytes, PPID);

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S7F2_Reply(int SystemBytes, string PPID)
        {
            object vData = null;
            object Data = null;

            // The grant code is placed in slot 0 and sent as one binary byte.
            long[] lAckc7 = new long[2];
            SecsGem_State.ProcessProgramGrant _PPGNT;

            string FilePath;

            // The path comes from isOtherFolderInProcessProgram when it reports a match. Otherwise
            // it is folder + PPID + extension by plain concatenation, e.g. folder "pp/", PPID "R1"
            // and extension ".rcp" give "pp/R1.rcp", so the folder setting must end with a
            // separator.
            if (!isOtherFolderInProcessProgram(PPID, out FilePath))
                FilePath = String.Format("{0}{1}{2}", GemConfig.ProcessProgram.PPFilePath, PPID, GemConfig.ProcessProgram.PPExtName);

            if (File.Exists(FilePath))//流程程式已存在_有同名稱的檔案存在
            {
                _PPGNT = SecsGem_State.ProcessProgramGrant.already_have;
            }
            else
            {
                _PPGNT = SecsGem_State.ProcessProgramGrant.ok;//批准下載流程程式
            }

            lAckc7[0] = (long)_PPGNT;
            Data = lAckc7;
            CSWrapper.DataItemOut(ref vData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);

            // 0x2 sends S7F2.
            RaiseEvent(0, 0x7, 0x2, 0, SystemBytes, vData, ((byte[])vData).Length);
        }

        /// <summary>
        /// S7F3
        /// </summary>
        /// <param name="uSystemBytes"></param>
        /// <param name="RawData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S7F3_PP_Send(int uSystemBytes, object RawData)
        {
            int iItemLen = 0;
            int iDataCnt = 0;

            object dataList = null;
            SECSII_DATA_TYPE itemType;
            var PPID = "";
            string FilePath;
            SecsGem_State.ACKC7 _ACKC7 = SecsGem_State.ACKC7.Accepted;
            // Downloads are only accepted in ONLINE_REMOTE. Otherwise the body is not parsed and
            // the reply carries Permission_not_granted with an empty PPID.
            if (CONTROL_STATE != CONTROL_STATE.ONLINE_REMOTE)
            {
                _ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
            }
            else
            {
                // Unlike most handlers, the list header and PPID are read without a type check
                // first. A body that is not L,2 returns ILLEGAL_DATA, and this method sends no
                // S7F4.
                iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.LIST_TYPE, ref iItemLen, ref dataList);
                if (iItemLen == 2)//LIST 0
                {
                    iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.ASCII_TYPE, ref iItemLen, ref dataList);
                    PPID = dataList.ToString();
                    // A PPID longer than 64 characters is rejected as illegal data with no reply.
                    // For example, 65 characters fail and 64 pass.
                    if (PPID.Length > 64) return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                    //if include \ / : * ? " < > |, return PP denied
                    if (PPID.Contains('?') || PPID.Contains('/') || PPID.Contains(@"\") || PPID.Contains('*') || PPID.Contains('|') ||
                        PPID.Contains('<') || PPID.Contains('>') || PPID.Contains(':') || PPID.Contains('\"'))
                    {
                        _ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                    }
                    else
                    {
                        // The path comes from isOtherFolderInProcessProgram, which falls back to
                        // the configured folder when the PPID is not found in a subfolder.
                        isOtherFolderInProcessProgram(PPID, out FilePath);

                        // With overwrite disabled, an existing file blocks the download. With
                        // overwrite enabled, the old file is deleted and rewritten below.
                        if (File.Exists(FilePath) && GemConfig.ProcessProgram.PPOverwriteEnable == false)//流程程式已存在
                        {
                            _ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                        }
                        else
                        {
                            itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
                            if (itemType == SECSII_DATA_TYPE.BINARY_TYPE)//如果是binary格式
                            {
                                // A binary body is only accepted when the configured body format
                                // is binary. Otherwise the download is refused and nothing is
                                // written.
                                if (GemConfig.ProcessProgram.PPBODYFormat != SECSII_DATA_TYPE.BINARY_TYPE)
                                {
                                    _ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                                }
                                else
                                {
                                    iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.BINARY_TYPE, ref iItemLen, ref dataList);

                                    //change int to byte;
                                    var templist = (int[])dataList;
                                    // The binary body arrives as an int array, so each value is
                                    // narrowed back to a byte before the file is written.
                                    byte[] PPBytes = new byte[templist.Length];
                                    for (int i = 0; i < templist.Length; i++)
                                    {
                                        PPBytes[i] = (byte)templist[i];
                                    }

                                    if (File.Exists(FilePath) && GemConfig.ProcessProgram.PPOverwriteEnable == false)//流程程式已存在
                                    {
                                        _ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                                    }
                                    else
                                    {
                                        if (File.Exists(FilePath))
                                            File.Delete(FilePath);

                                        //write file
                                        using (BinaryWriter writer = new BinaryWriter(File.Open(FilePath, FileMode.Create)))
                                        {
                                            writer.Write(PPBytes);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Any body item that is not binary is read as ASCII text.
                                iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.ASCII_TYPE, ref iItemLen, ref dataList);
                                string PPBODY = dataList.ToString();

                                if (File.Exists(FilePath) && GemConfig.ProcessProgram.PPOverwriteEnable == false)//流程程式已存在
                                {
                                    _ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                                }
                                else
                                {
                                    if (File.Exists(FilePath))
                                        File.Delete(FilePath);

                                    // A literal backslash followed by n (two characters, not a
                                    // newline) marks line breaks. Each pair becomes a CR and the
                                    // text is split there, so A\nB is written in UTF-8 as two
                                    // lines, A and B, each ending with a line terminator.
                                    if (PPBODY.Contains(@"\n"))
                                    {
                                        PPBODY = PPBODY.Replace(@"\n", "\r");
                                        string[] lines = System.Text.RegularExpressions.Regex.Split(PPBODY, "\r");
                                        System.IO.File.AppendAllLines(FilePath, lines, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        // Text without the marker is written unchanged with
                                        // WriteAllText's default encoding.
                                        System.IO.File.WriteAllText(FilePath, PPBODY);//write file
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                }
            }

            // Refusals still send S7F4 with the denial code and the PPID parsed so far.
            S7F4_Reply(uSystemBytes, PPID, _ACKC7);

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S7F4_Reply(int SystemBytes, string PPID, SecsGem_State.ACKC7 ACKC7)
        {
            object vData = null;
            object Data = null;

            // The ACKC7 value is sent as one binary byte.
            Data = new long[] { (int)ACKC7 };
            CSWrapper.DataItemOut(ref vData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);

            // PpEventHandler receives PP_SEND_ACK with the PPID only on acceptance, and this
            // happens before the S7F4 reply is raised.
            if ((int)ACKC7 == (int)SecsGem_State.ACKC7.Accepted)
                if (PpEventHandler != null && Data != null) PpEventHandler(PP_TYPE.PP_SEND_ACK, PPID);

            // 0x4 sends S7F4.
            RaiseEvent(0, 0x7, 0x4, 0x00, SystemBytes, vData, ((byte[])vData).Length);
        }

        /// <summary>
        /// S7F6
        /// </summary>
        /// <param name="uSystemBytes"></param>
        /// <param name="RawData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S7F5_PP_Request(int uSystemBytes, object RawData)
        {
            int iItemLen = 0;
            int iDataCnt = 0;
            object dataList = null;

            SECSII_DATA_TYPE itemType;

            // The body must be a single ASCII PPID. Any other type returns ILLEGAL_DATA with no
            // reply.
            itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
            if (itemType != SECSII_DATA_TYPE.ASCII_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.ASCII_TYPE, ref iItemLen, ref dataList);

            var PPID = dataList.ToString();
            string FilePath;
            // A name containing characters that are invalid in file names gets an empty path,
            // which File.Exists reports as missing, so the reply is L,0. Valid names resolve the
            // same way as in S7F2_Reply.
            if (!IsPPIDFileName(PPID))
                FilePath = String.Empty;
            else if (!isOtherFolderInProcessProgram(PPID, out FilePath))
                FilePath = String.Format("{0}{1}{2}", GemConfig.ProcessProgram.PPFilePath, PPID, GemConfig.ProcessProgram.PPExtName);
            S7F6_Reply(uSystemBytes, PPID, FilePath);

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// True only for a non-null PPID that contains none of the platform's invalid file-name
        /// characters. S7F5 and S7F18 call it before a PPID becomes part of a path.
        /// </summary>
        private static bool IsPPIDFileName(string ppid)
        {
            return ppid != null && ppid.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S7F6_Reply(int SystemBytes, string _PPID, string FilePath)
        {
            object vData = null;
            object Data = null;


            // If the file exists, the reply is L,2 of PPID and body, with the body read whole as
            // bytes or text depending on the configured format. If it is missing, the reply is
            // L,0.
            if (File.Exists(FilePath))//如果存在
            {
                CSWrapper.DataItemOut(ref vData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref Data);

                Data = _PPID;
                // cmd_PPID is the shared field later passed to PpEventHandler. When the file is
                // missing, it keeps whatever PPID an earlier handler set.
                cmd_PPID = _PPID;
                CSWrapper.DataItemOut(ref vData, _PPID.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);


                if (GemConfig.ProcessProgram.PPBODYFormat == SECSII_DATA_TYPE.BINARY_TYPE)
                {
                    var ByteData = File.ReadAllBytes(FilePath);
                    Data = ByteData;
                    CSWrapper.DataItemOut(ref vData, ByteData.Length, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
                }
                else
                {
                    var StringData = File.ReadAllText(FilePath);
                    Data = StringData;
                    CSWrapper.DataItemOut(ref vData, StringData.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
                }
            }
            else
            {
                CSWrapper.DataItemOut(ref vData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref Data);

            }


            // The upload event fires after the body is built and before the reply is raised. 0x6
            // sends S7F6.
            if (PpEventHandler != null && Data != null) PpEventHandler(PP_TYPE.PP_UPLOAD, cmd_PPID);
            RaiseEvent(0, 0x7, 0x6, 0, SystemBytes, vData, ((byte[])vData).Length);
        }

        /// <summary>
        /// S7F18
        /// </summary>
        /// <param name="ulSystemBytes"></param>
        /// <param name="RawData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S7F17_DeletePP(int ulSystemBytes, object RawData)
        {
            int iItemLen = 0;
            int iDataCnt = 0;
            object dataList = null;
            SECSII_DATA_TYPE itemType;

            List<string> DeletePPs = new List<string>();

            // The body must be a list. Each entry is checked as ASCII before being collected, so a
            // non-ASCII entry rejects the whole request before anything is deleted.
            itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
            if (itemType != SECSII_DATA_TYPE.LIST_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, SECSII_DATA_TYPE.LIST_TYPE, ref iItemLen, ref dataList);
            // The count is copied into i before the loop because iItemLen is reused for each
            // string's length. An L,0 request yields an empty list, which S7F18_Reply treats as
            // delete all.
            for (int i = iItemLen; i > 0; i--)
            {
                itemType = CSWrapper.GetDataItemType(ref RawData, iDataCnt);
                if (itemType != SECSII_DATA_TYPE.ASCII_TYPE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                iDataCnt = CSWrapper.DataItemIn(ref RawData, iDataCnt, itemType, ref iItemLen, ref dataList);
                DeletePPs.Add(dataList.ToString());
            }


            S7F18_Reply(ulSystemBytes, DeletePPs);

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S7F18_Reply(int SystemBytes, List<string> _DeletePPs)
        {
            object vData = null;
            object Data = null;

            int[] iAckc7 = new int[1];

            SecsGem_State.ACKC7 _ACKC7 = SecsGem_State.ACKC7.Accepted;

            // With deletion disabled, the reply is Accepted and no file is removed. cmd_PPID is
            // set to "all" for the event.
            if (GemConfig.ProcessProgram.PPDeleteDisable)
            {
                _ACKC7 = SecsGem_State.ACKC7.Accepted;
                cmd_PPID = "all";
            }
            else
            {
                // An empty PPID list deletes every file with the configured extension in the
                // folder and all its subfolders. cmd_PPID ends as the name of the last file
                // deleted.
                if (_DeletePPs.Count == 0)
                {
                    var path = String.Format(@"{0}", GemConfig.ProcessProgram.PPFilePath);
                    var files = Directory.GetFiles(path, "*" + GemConfig.ProcessProgram.PPExtName, SearchOption.AllDirectories);//搜尋資料夾針對每支檔案找出檔案名稱
                    foreach (var file in files)
                    {
                        File.Delete(file);//刪除檔案
                        cmd_PPID = Path.GetFileNameWithoutExtension(file);//會回傳xxx
                    }
                }

                // Files are deleted in request order, and the first invalid or missing PPID stops
                // the loop with PPID_not_found. For example, with A, B, C and B missing, A is
                // deleted, C is left, and the reply is PPID_not_found.
                for (int i = 0; i < _DeletePPs.Count; i++)
                {
                    string FilePath;
                    if (!IsPPIDFileName(_DeletePPs[i]))
                    {
                        _ACKC7 = SecsGem_State.ACKC7.PPID_not_found;
                        break;
                    }
                    // Each PPID resolves to a path the same way as in S7F2_Reply.
                    if (!isOtherFolderInProcessProgram(_DeletePPs[i], out FilePath))
                        FilePath = String.Format("{0}{1}{2}", GemConfig.ProcessProgram.PPFilePath, _DeletePPs[i], GemConfig.ProcessProgram.PPExtName);

                    if (File.Exists(FilePath))//刪除
                    {
                        File.Delete(FilePath);
                        cmd_PPID = Path.GetFileNameWithoutExtension(FilePath); //會回傳xxx
                    }
                    else
                    {
                        _ACKC7 = SecsGem_State.ACKC7.PPID_not_found;
                        break;
                    }
                }
            }


            // The acknowledgement is one binary byte. PpEventHandler then receives PP_DELETE with
            // cmd_PPID, and 0x12 (18) sends S7F18.
            iAckc7[0] = (int)_ACKC7;
            Data = iAckc7;
            CSWrapper.DataItemOut(ref vData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);

            if (PpEventHandler != null && Data != null) PpEventHandler(PP_TYPE.PP_DELETE, cmd_PPID);
            RaiseEvent(0, 0x7, 0x12, 0x00, SystemBytes, vData, ((byte[])vData).Length);

        }

        /// <summary>
        /// S7F20
        /// </summary>
        /// <param name="uSystemBytes"></param>
        /// <param name="RawData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S7F19_CurrentPP_Request(int uSystemBytes, object RawData)
        {
            // The request body is not read. The reply lists the folder contents at the time of the
            // call.
            S7F20_Reply(uSystemBytes);

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S7F20_Reply(int SystemBytes)
        {
            object vData = null;
            object Data = null;

            List<string> PPIDs = new List<string>();

            var path = String.Format(@"{0}", GemConfig.ProcessProgram.PPFilePath);
            // Searches the folder and every subfolder. Each PPID is the file name without its
            // extension, so sub/R2 with the extension becomes R2, and the same name in two folders
            // is listed twice.
            var files = Directory.GetFiles(path, "*" + GemConfig.ProcessProgram.PPExtName, SearchOption.AllDirectories);//搜尋資料夾針對每支檔案找出檔案名稱
            foreach (var file in files)
            {
                var pp = Path.GetFileNameWithoutExtension(file);
                PPIDs.Add(pp);

            }

            // The reply is L,n with one ASCII item per file, in the order Directory.GetFiles
            // returned them. An empty folder gives L,0.
            CSWrapper.DataItemOut(ref vData, PPIDs.Count, SECSII_DATA_TYPE.LIST_TYPE, ref Data);

            foreach (var item in PPIDs)
            {
                Data = item;
                CSWrapper.DataItemOut(ref vData, item.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
            }

            // 0x14 sends S7F20.
            RaiseEvent(0, 0x7, 0x14, 0, SystemBytes, vData, ((byte[])vData).Length);
        }
    }
}

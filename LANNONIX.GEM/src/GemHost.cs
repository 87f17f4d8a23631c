/*
 * Provides the equipment-side GEM functions of GemHost. These functions read and update status
 * variables (SVs) and equipment constants (ECs), switch the control state, send event, alarm,
 * terminal and process-program messages through the S1, S6 and S7 helpers, and load the INI files
 * that fill the variable, group and event lists. LoadVIDs has to run first: it fills the lists,
 * checks the SV and DV limits, sorts the lists and only then sets Initialized. Before that, most
 * public methods return 10, and the time loop stops as soon as it sees Initialized false. The
 * methods share SV_List and SystemSV_List, which are split at ID 100. They also share the dataID
 * report counter and the cmd_PPID field, which Command overwrites on each call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Text;

namespace LANNONIX
{
    /// <summary>
    /// LANNONIX GEM 類別
    /// 用於實現半導體/設備製造商的GEM（Generic Equipment Model）標準通訊
    /// </summary>
    public partial class GemHost
    {
        #region "功能 Function"
        /// <summary>
        /// 取得設備常數值
        /// </summary>
        /// <param name="ECID">設備常數ID</param>
        /// <param name="Format">輸出的數據格式</param>
        /// <param name="Value">輸出的數據值</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetEC(int ECID, out SECSII_DATA_TYPE Format, out object Value)
        {
            // The out parameters get their defaults first because C# requires them to be set on
            // every path, including the early return. A caller that gets 10 therefore sees
            // LIST_TYPE and null. After initialization, the result code, format and value all come
            // unchanged from _GetEC.
            Format = SECSII_DATA_TYPE.LIST_TYPE;
            Value = null;

            if (!Initialized)
            {
                return 10; // EC Fail!
            }

            return _GetEC(ECID, out Format, out Value);
        }

        /// <summary>
        /// 取得狀態變數值（非公開）
        /// </summary>
        /// <param name="SVID">狀態變數ID</param>
        /// <param name="Format">輸出的數據格式</param>
        /// <param name="Value">輸出的數據值</param>
        /// <param name="OnlySV">是否僅搜尋標準SVID</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetSV(int SVID, out SV_DATA_TYPE Format, out object Value, bool OnlySV = false)
        {
            // This linear-scan overload is reached only by passing the fourth argument. A call
            // with three arguments binds to the public overload below, because C# prefers the
            // candidate that needs no default value filled in. Command case 14 calls this one with
            // OnlySV set to true.
            Value = null;
            Format = SV_DATA_TYPE.SV_LIST_TYPE;

            if (!Initialized)
            {
                return 10; // SV Fail!
            }

            // IDs above 100 are looked up in SV_List and IDs of 100 or less in SystemSV_List, so
            // an ID of exactly 100 goes to SystemSV_List.
            List<structSVID> SearchList = (SVID > 100) ? SV_List : SystemSV_List;

            // The first entry with a matching ID wins and the loop breaks. If nothing matches, the
            // method still returns 0 with Format left at SV_LIST_TYPE and Value null, so a caller
            // can tell a miss only by the null value.
            for (int i = 0; i < SearchList.Count; i++)
            {
                if (OnlySV)
                {
                    // With OnlySV true, entries whose VID_Type is not SV are skipped before the ID
                    // is compared. An ID that exists only as a DV is therefore treated as not
                    // found.
                    if (SearchList[i].VID_Type != structSVID.enumVID_Type.SV)
                    {
                        continue; // 跳過非標準SV
                    }

                    if (SearchList[i].ID == SVID)
                    {
                        Format = SearchList[i].Type;

                        // An ASCII entry that has never been given a value is reported as an empty
                        // string instead of null. Entries of other types with no value come back
                        // as null from this overload.
                        if (Format == SV_DATA_TYPE.SV_ASCII_TYPE && SearchList[i].Value == null)
                        {
                            Value = "";
                        }
                        else
                        {
                            Value = SearchList[i].Value;
                        }

                        break; // 找到SV
                    }
                }
                else
                {
                    // Without OnlySV, the loop matches SVs and DVs alike, because the load step
                    // stores both kinds in the same list.
                    if (SearchList[i].ID == SVID)
                    {
                        Format = SearchList[i].Type;

                        if (Format == SV_DATA_TYPE.SV_ASCII_TYPE && SearchList[i].Value == null)
                        {
                            Value = "";
                        }
                        else
                        {
                            Value = SearchList[i].Value;
                        }

                        break; // 找到SV
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// 取得狀態變數值（優化後的公開方法）
        /// </summary>
        /// <param name="SVID">狀態變數ID</param>
        /// <param name="Format">輸出的數據格式</param>
        /// <param name="Value">輸出的數據值</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetSV(int SVID, out SV_DATA_TYPE Format, out object Value)
        {
            // Unlike the private scan, this overload looks the ID up with List.BinarySearch.
            // BinarySearch compares with structSVID's default comparer against a key whose only
            // set field is ID, so the searched list must be sorted in an order consistent with
            // that comparer.
            Value = null;
            Format = SV_DATA_TYPE.SV_LIST_TYPE;

            if (!Initialized)
            {
                return 10; // SV Fail!
            }

            List<structSVID> SearchList = (SVID > 100) ? SV_List : SystemSV_List;

            // 使用二分搜尋提高效率
            structSVID searchKey = new structSVID { ID = SVID };
            // A negative index means no match. The method then returns 0 with the default LIST
            // format and a null value, the same result the scan overload gives for an unknown ID.
            int index = SearchList.BinarySearch(searchKey);

            if (index >= 0)
            {
                Format = SearchList[index].Type;

                if (Format == SV_DATA_TYPE.SV_ASCII_TYPE && SearchList[index].Value == null)
                {
                    Value = "";
                }
                else if (SearchList[index].Value == null)
                {
                    Value = 0;
                }
                else
                {
                    Value = SearchList[index].Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// 取得狀態變數值（SECSII格式）
        /// </summary>
        /// <param name="SVID">狀態變數ID</param>
        /// <param name="Format">輸出的數據格式</param>
        /// <param name="Value">輸出的數據值</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetSV(int SVID, out SECSII_DATA_TYPE Format, out object Value)
        {
            // This overload does the same binary-search lookup as the public one but reports the
            // type as SECSII_DATA_TYPE, for code that builds SECS-II items directly.
            Value = null;
            Format = SECSII_DATA_TYPE.LIST_TYPE;

            if (!Initialized)
            {
                return 10; // SV Fail!
            }

            List<structSVID> SearchList = (SVID > 100) ? SV_List : SystemSV_List;

            structSVID searchKey = new structSVID { ID = SVID };
            int index = SearchList.BinarySearch(searchKey);

            if (index >= 0)
            {
                // The cast keeps the numeric value of the SV_DATA_TYPE member. The result, and the
                // ASCII check below it, are right only where both enums give the same type the
                // same number.
                Format = (SECSII_DATA_TYPE)SearchList[index].Type;

                if (Format == SECSII_DATA_TYPE.ASCII_TYPE && SearchList[index].Value == null)
                {
                    Value = "";
                }
                else if (SearchList[index].Value == null)
                {
                    Value = 0;
                }
                else
                {
                    Value = SearchList[index].Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// 離線請求
        /// </summary>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int OffLine()
        {
            // Any nonzero result from the S1F15 helper is turned into 1, so the helper's own code
            // is not passed on to the caller.
            if (S1F15_OffLine(false, 0) != 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// 上線請求
        /// </summary>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int OnLineRequest()
        {
            // As in OffLine, any nonzero result from the S1F17 helper becomes 1.
            if (S1F17_OnLine(0) != 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// 設定為本地上線模式
        /// </summary>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int OnLineLocal()
        {
            // Local control is refused while communication is disabled or not communicating. In
            // every other communication state the control state is switched, and no message is
            // exchanged before the switch.
            if (COMM_STATE == COMM_STATE.DISABLE || COMM_STATE == COMM_STATE.NOT_COMMUNICATING)
            {
                return 1;
            }

            // The field is set first, then copied into SV 4 as its integer value, and only then is
            // event 8 reported. The results of UpdateSV and EventReportSend are not checked, so
            // this method returns 0 once the communication check passes.
            CONTROL_STATE = CONTROL_STATE.ONLINE_LOCAL;

            UpdateSV(4, (int)CONTROL_STATE);
            EventReportSend(8);

            return 0;
        }

        /// <summary>
        /// 設定為遠端上線模式
        /// </summary>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int OnLineRemote()
        {
            // This follows the same rule and order as OnLineLocal. The only difference is that the
            // remote switch is reported with event 9 instead of 8.
            if (COMM_STATE == COMM_STATE.DISABLE || COMM_STATE == COMM_STATE.NOT_COMMUNICATING)
            {
                return 1;
            }

            CONTROL_STATE = CONTROL_STATE.ONLINE_REMOTE;

            UpdateSV(4, (int)CONTROL_STATE);
            EventReportSend(9);

            return 0;
        }

        /// <summary>
        /// 更新設備常數值
        /// </summary>
        /// <param name="ECID">設備常數ID</param>
        /// <param name="Value">要設定的值</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int UpdateEC(int ECID, object Value)
        {
            // Before initialization this returns 10. After that it returns _UpdateEC's result code
            // as is, unlike UpdateSV, which discards the result of its inner call.
            if (!Initialized)
            {
                return 10; // 模組未就緒
            }

            return _UpdateEC(ECID, Value);
        }

        /// <summary>
        /// 更新狀態變數值
        /// </summary>
        /// <param name="SVID">狀態變數ID</param>
        /// <param name="Value">要設定的值</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int UpdateSV(int SVID, object Value)
        {
            if (!Initialized)
            {
                return 10; // 模組未就緒
            }

            // Any result that _UpdateSV gives is dropped, so after initialization this method
            // reports 0 for every call that does not throw.
            _UpdateSV(SVID, Value);
            return 0;
        }

        /// <summary>
        /// 發送終端訊息
        /// </summary>
        /// <param name="Message">訊息內容</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int SendTerminalMessage(string Message)
        {
            if (!Initialized)
            {
                return 10; // 模組未就緒
            }

            // Any exception thrown while sending is caught and turned into 1, so the caller gets
            // no exception details.
            try
            {
                SendTerminalMsg(Message);
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// 發送事件報告
        /// </summary>
        /// <param name="EventID">事件ID</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int EventReportSend(int EventID)
        {
            // dataID is incremented before it is used, so the first report goes out with 1. After
            // a report is sent with 65535, the counter is reset to 0 and the next report uses 1
            // again. The counter also has no check for Initialized.
            dataID++;
            int result = (int)S6F11_EventReportSend(dataID, EventID);

            // 重置數據ID計數器
            if (dataID >= 65535)
            {
                dataID = 0;
            }

            // The counter has already advanced before the send, so a failed report still uses up a
            // data ID. The helper's result is cast to int and returned unchanged.
            return result;
        }

        /// <summary>
        /// 發送警報報告
        /// </summary>
        /// <param name="AlarmID">警報ID</param>
        /// <param name="AlarmCD">警報代碼</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int AlarmReportSend(int AlarmID, int AlarmCD)
        {
            // An alarm code with bit 8 (128) on counts as "set", whatever its category bits, so
            // for example 129 is a set and 1 a clear. No result from the inner call is passed
            // back, and the method always returns 0.
            AlarmReportSend(AlarmID, (AlarmCD & 128) == 128);
            return 0;
        }

        /// <summary>
        /// 獲取當前通訊狀態
        /// </summary>
        /// <returns>當前通訊狀態</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public COMM_STATE GetCurrentCommState()
        {
            // Before initialization this reports DISABLE whatever the COMM_STATE field holds, so a
            // state set during start-up is not visible to callers yet.
            if (!Initialized)
            {
                return COMM_STATE.DISABLE;
            }

            return COMM_STATE;
        }

        /// <summary>
        /// 執行製程程式相關命令
        /// </summary>
        /// <param name="CmdID">命令ID: 11=S7F1送出PP長度, 12=S7F3送出PP, 13=S7F5請求PP, 14=S7F23送出格式化PP, 15=S7F25請求格式化PP, 21=更新SV 40</param>
        /// <param name="Param1">參數1</param>
        /// <param name="Param2">參數2，輸出參數</param>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int Command(int CmdID, ref object Param1, out object Param2)
        {
            // Param1 is read with ToString, so it must not be null. Its text replaces any earlier
            // value of the cmd_PPID field, which every case below uses as the PPID. Param1 itself
            // is left unchanged, and Param2 stays null for every command.
            cmd_PPID = Param1.ToString();
            object VALUE_OUT = null;
            object MESSAGE = null;

            // Numeric items go to DataItemOut as one-element arrays with a count of 1. These three
            // arrays are reused for every numeric item, so each value is copied in right before
            // its DataItemOut call.
            long[] TempLong = new long[1];
            float[] TempFloat = new float[1];
            double[] TempDouble = new double[1];

            int sysbyte = 0;
            Param2 = null;

            switch (CmdID)
            {
                case 11: // 送出PP長度
                    {
                        // The S7F1 body is a list of two items: the PPID as ASCII and the program
                        // length as U4. MESSAGE is built up by the successive DataItemOut calls,
                        // so the order of the calls is the order of the items.
                        CSWrapper.DataItemOut(ref MESSAGE, 2, SECSII_DATA_TYPE.LIST_TYPE, ref VALUE_OUT);

                        // PPID
                        VALUE_OUT = cmd_PPID;
                        CSWrapper.DataItemOut(ref MESSAGE, cmd_PPID.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref VALUE_OUT);

                        // 程式長度
                        string path = string.Format(@"{0}{1}{2}", GemConfig.ProcessProgram.PPFilePath, cmd_PPID, GemConfig.ProcessProgram.PPExtName);
                        // If the file is missing, nothing is sent and 1 is returned, as in case 12.
                        if (File.Exists(path))
                        {
                            // The path joins the configured folder, the PPID and the extension
                            // with nothing in between, so PPFilePath must end with a separator.
                            // For example, folder PP\, PPID RCP1 and extension .TXT give
                            // PP\RCP1.TXT. The length is the character count of the file read as
                            // ASCII, where each byte becomes one character, so a file holding ABC
                            // plus CR LF gives 5.
                            string PPText = File.ReadAllText(path, Encoding.ASCII);
                            TempLong[0] = PPText.Length;
                            VALUE_OUT = TempLong;
                            CSWrapper.DataItemOut(ref MESSAGE, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref VALUE_OUT);

                            CSWrapper.SendSECSIIMessage(7, 1, 1, ref sysbyte, MESSAGE);
                        }
                        else
                        {
                            // The list header and PPID already written into MESSAGE are dropped
                            // here, and nothing is sent.
                            return 1; // 若PP未被找到，拒絕此請求
                        }
                    }
                    break;

                case 12: // 送出PP
                    {
                        CSWrapper.DataItemOut(ref MESSAGE, 2, SECSII_DATA_TYPE.LIST_TYPE, ref VALUE_OUT);

                        // PPID
                        VALUE_OUT = cmd_PPID;
                        CSWrapper.DataItemOut(ref MESSAGE, cmd_PPID.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref VALUE_OUT);

                        // PP檔案路徑
                        string path = string.Format(@"{0}{1}{2}", GemConfig.ProcessProgram.PPFilePath, cmd_PPID, GemConfig.ProcessProgram.PPExtName);
                        if (File.Exists(path))
                        {
                            // With a BINARY body format, the raw bytes are sent as a binary item
                            // with the file's byte length. Any other configured format sends the
                            // text as ASCII, read with File.ReadAllText's default encoding
                            // detection, with the length counted in characters.
                            if (GemConfig.ProcessProgram.PPBODYFormat == SECSII_DATA_TYPE.BINARY_TYPE)
                            {
                                byte[] PPBytes = File.ReadAllBytes(path);
                                VALUE_OUT = PPBytes;
                                CSWrapper.DataItemOut(ref MESSAGE, PPBytes.Length, SECSII_DATA_TYPE.BINARY_TYPE, ref VALUE_OUT);
                            }
                            else
                            {
                                string PPText = File.ReadAllText(path);
                                VALUE_OUT = PPText;
                                CSWrapper.DataItemOut(ref MESSAGE, PPText.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref VALUE_OUT);
                            }

                            // Unlike case 11 (S7F1, the program length), this is S7F3 and the
                            // second item is the program body.
                            CSWrapper.SendSECSIIMessage(7, 3, 1, ref sysbyte, MESSAGE);

                        }
                        else
                        {
                            return 1; // 若PP未被找到，拒絕此請求
                        }
                    }
                    break;

                case 13: // 請求PP
                    {
                        // PPID
                        VALUE_OUT = cmd_PPID;
                        // S7F5 carries only the PPID as a single ASCII item, with no surrounding
                        // list. It needs no local file, so this case never returns 1.
                        CSWrapper.DataItemOut(ref MESSAGE, cmd_PPID.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref VALUE_OUT);

                        CSWrapper.SendSECSIIMessage(7, 5, 1, ref sysbyte, MESSAGE);
                    }
                    break;

                case 14: // 送出格式化PP
                    {
                        // The S7F23 body is a list of four items: the PPID, the MDLN and SOFTREV
                        // status values, and a list of command blocks filled from the INI file.
                        CSWrapper.DataItemOut(ref MESSAGE, 4, SECSII_DATA_TYPE.LIST_TYPE, ref VALUE_OUT);

                        // PPID
                        VALUE_OUT = cmd_PPID;
                        CSWrapper.DataItemOut(ref MESSAGE, cmd_PPID.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref VALUE_OUT);

                        SV_DATA_TYPE FORMAT = new SV_DATA_TYPE();
                        object SV_VALUE = new object();

                        // MID
                        GetSV((int)structSV.MDLN, out FORMAT, out SV_VALUE, true);
                        // The call passes the OnlySV flag, so it binds to the private scanning
                        // overload, which looks only at SV entries. The value is then turned into
                        // text, so an ASCII SV that was never set is sent as an empty item of
                        // length 0.
                        string MID = SV_VALUE.ToString();
                        VALUE_OUT = MID;
                        CSWrapper.DataItemOut(ref MESSAGE, MID.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref VALUE_OUT);

                        // SOFTREV
                        GetSV((int)structSV.SOFTREV, out FORMAT, out SV_VALUE, true);
                        string SOFTREV = SV_VALUE.ToString();
                        VALUE_OUT = SOFTREV;
                        CSWrapper.DataItemOut(ref MESSAGE, SOFTREV.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref VALUE_OUT);

                        // PP檔案路徑
                        string path = string.Format(@"{0}{1}{2}", GemConfig.ProcessProgram.PPFilePath, cmd_PPID, GemConfig.ProcessProgram.PPExtName);
                        if (File.Exists(path))
                        {
                            // The parameter values come from a separate INI file in the program
                            // folder, named after the PPID plus .INI. The program file checked
                            // above is not read here, and each value is looked up by the command's
                            // CCODE_NAME and the parameter's PParmName.
                            IniFile CommentINI = new IniFile(GemConfig.ProcessProgram.PPFilePath, cmd_PPID + ".INI");

                            // The declared command count is the number of commands with at least
                            // one value in the INI; each of them is written with all its
                            // parameters.
                            List<structDefinePP> ValuedPP = DefinePP_List.FindAll(pp => pp.Params.Exists(p => CommentINI.GetIni(pp.CCODE_NAME, p.PParmName) != ""));
                            CSWrapper.DataItemOut(ref MESSAGE, ValuedPP.Count, SECSII_DATA_TYPE.LIST_TYPE, ref VALUE_OUT);

                            bool FoundPP = false;
                            // Commands are written in DefinePP_List order, and only those in
                            // ValuedPP. For such a command, the first parameter opens a two-item
                            // block: CCODE as U2, then a list of all its parameters. Every
                            // parameter is written, including ones with no INI value, so a command
                            // with three parameters of which one has a value still sends three
                            // items.
                            foreach (structDefinePP TempDefinePP in DefinePP_List)
                            {
                                foreach (structDefinePP.structPParm TempPParm in TempDefinePP.Params)
                                {
                                    // 判斷註解檔中是否有該命令的參數
                                    if (!FoundPP && ValuedPP.Contains(TempDefinePP))
                                    {
                                        // 開始傳輸
                                        CSWrapper.DataItemOut(ref MESSAGE, 2, SECSII_DATA_TYPE.LIST_TYPE, ref VALUE_OUT);
                                        TempLong[0] = TempDefinePP.CCODE;
                                        VALUE_OUT = TempLong;
                                        CSWrapper.DataItemOut(ref MESSAGE, 1, SECSII_DATA_TYPE.UINT_2_TYPE, ref VALUE_OUT);
                                        // The declared parameter count is the full Params.Count,
                                        // and the block opens at the first parameter.
                                        CSWrapper.DataItemOut(ref MESSAGE, TempDefinePP.Params.Count, SECSII_DATA_TYPE.LIST_TYPE, ref VALUE_OUT);

                                        FoundPP = true;
                                    }

                                    if (FoundPP)
                                    {
                                        if (TempPParm.TYPE == SECSII_DATA_TYPE.ASCII_TYPE)
                                        {
                                            string TempValue = CommentINI.GetIni(TempDefinePP.CCODE_NAME, TempPParm.PParmName);
                                            VALUE_OUT = TempValue;
                                            CSWrapper.DataItemOut(ref MESSAGE, TempValue.Length, TempPParm.TYPE, ref VALUE_OUT);
                                        }
                                        else if (TempPParm.TYPE == SECSII_DATA_TYPE.FT_4_TYPE || TempPParm.TYPE == SECSII_DATA_TYPE.FT_8_TYPE)
                                        {
                                            // An empty or non-numeric value is sent as 0. F8
                                            // values are parsed as double.
                                            string FloatText = CommentINI.GetIni(TempDefinePP.CCODE_NAME, TempPParm.PParmName);
                                            float.TryParse(FloatText, out TempFloat[0]);
                                            double.TryParse(FloatText, out TempDouble[0]);
                                            VALUE_OUT = TempPParm.TYPE == SECSII_DATA_TYPE.FT_8_TYPE ? (object)TempDouble : TempFloat;
                                            CSWrapper.DataItemOut(ref MESSAGE, 1, TempPParm.TYPE, ref VALUE_OUT);
                                        }
                                        else if (TempPParm.TYPE == SECSII_DATA_TYPE.BOOLEAN_TYPE)
                                        {
                                            string StrValue = CommentINI.GetIni(TempDefinePP.CCODE_NAME, TempPParm.PParmName);
                                            // Only the exact upper-case texts TRUE and FALSE, and
                                            // 1 and 0, are matched directly. Anything else, such
                                            // as lower-case true, falls back to GetIniInt on the
                                            // same key.
                                            if (StrValue == "TRUE" || StrValue == "1") TempLong[0] = 1;
                                            else if (StrValue == "FALSE" || StrValue == "0") TempLong[0] = 0;
                                            else TempLong[0] = CommentINI.GetIniInt(TempDefinePP.CCODE_NAME, TempPParm.PParmName);
                                            VALUE_OUT = TempLong;
                                            CSWrapper.DataItemOut(ref MESSAGE, 1, TempPParm.TYPE, ref VALUE_OUT);
                                        }
                                        else
                                        {
                                            // Every remaining type is read as an integer through
                                            // GetIniInt and sent as a single item of the
                                            // parameter's own type from the long array.
                                            TempLong[0] = CommentINI.GetIniInt(TempDefinePP.CCODE_NAME, TempPParm.PParmName);
                                            VALUE_OUT = TempLong;
                                            CSWrapper.DataItemOut(ref MESSAGE, 1, TempPParm.TYPE, ref VALUE_OUT);
                                        }
                                    }

                                }

                                // Every command with a value in the INI is sent; the next one
                                // opens its own block.
                                FoundPP = false;
                            }

                            // 沒有程式內容描述
                            if (ValuedPP.Count == 0)
                            {
                                // When no command has a value, the message built so far is dropped
                                // and 13 is returned, so S7F23 is sent only with at least one
                                // command block.
                                return 13;
                            }
                            else
                            {
                                CSWrapper.SendSECSIIMessage(7, 23, 1, ref sysbyte, MESSAGE);
                            }

                        }
                        else
                        {
                            return 1; // 若PP未被找到，拒絕此請求
                        }
                    }
                    break;

                case 15: // 請求格式化PP
                    {
                        // PPID
                        VALUE_OUT = cmd_PPID;
                        // S7F25 requests a formatted program. Like case 13, it sends only the PPID
                        // item and checks no local file.
                        CSWrapper.DataItemOut(ref MESSAGE, cmd_PPID.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref VALUE_OUT);

                        CSWrapper.SendSECSIIMessage(7, 25, 1, ref sysbyte, MESSAGE);
                    }
                    break;

                case 21: // 更新SV 40
                    {
                        // This sets SV 40 to 1 without checking the result. Param1 has still been
                        // converted into cmd_PPID before the switch.
                        UpdateSV(40, 1);
                    }
                    break;
            }
            // A CmdID not handled above does nothing and also returns 0, the same as a case that
            // sent its message.
            return 0;
        }

        /// <summary>
        /// 時間更新線程循環
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Thread_Loop()
        {
            while (Initialized)
            {
                // System.DateTime is written out in full because the local variable is named
                // DateTime. Local time as 14 digits, from year through second, goes into SV 3
                // about once a second. The loop exits at once if it starts before LoadVIDs sets
                // Initialized, and otherwise ends within about a second of Initialized turning
                // false.
                string DateTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                UpdateSV(3, DateTime);
                Thread.Sleep(1000);
            }
        }
        #endregion

        #region "讀取 Load"
        /// <summary>
        /// 載入所有變數ID配置
        /// </summary>
        /// <returns>0表示成功，其他值表示失敗</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int LoadVIDs()
        {
            // Order matters here. Each SV load clears its list before adding, and the DV load that
            // follows appends to the same list, so the SV call must come first. The same holds for
            // the system pair below. The count limits are checked right after the user SV and DV
            // files, before anything else is loaded.
            try
            {
                // 載入狀態變數
                Load_VID(true);
                Load_VID(false);

                // 檢查變數數量是否超過限制
                if (DriverType == lannonix_SECS.enumDriverType.LANNONIX_GEM_SMALL && (SV_Count + DV_Count > 100))
                {
                    Logger.WriteErrLog("SV與DV的總數，不能超出100！");
                    return 1;
                }
                else if (DriverType == lannonix_SECS.enumDriverType.LANNONIX_GEM_STANDARD)
                {
                    if (SV_Count > 6000 || DV_Count > 1000)
                    {
                        if (SV_Count > 6000)
                        {
                            Logger.WriteErrLog("SV總數，不能超出6000！");
                        }
                        else
                        {
                            Logger.WriteErrLog("DV總數，不能超出1000！");
                        }

                        return 1;
                    }
                }

                // 載入其他配置
                Load_LISTSV();
                Load_CEID(false);
                Load_ALID();
                Load_ALDisable();
                Load_ECID(false);

                // 載入系統Variable
                Load_VID(true, true);
                Load_VID(false, true);

                // 載入系統事件與設備常數
                Load_CEID(true);
                Load_ECID(true);

                // 載入定義報告與其他配置
                Load_DefReport();
                // Load_EventDisable looks IDs up in Event_List and SystemEvent_List, so it has to
                // follow both Load_CEID calls.
                Load_EventDisable();

                // 重新排序以加速搜尋
                SystemSV_List.Sort(CompareSvidById);
                SV_List.Sort(CompareSvidOrder);
                SystemEC_List.Sort(CompareEcidById);
                EC_List.Sort(CompareEcidOrder);
                AL_List.Sort(CompareAlidById);
                SystemEvent_List.Sort(CompareCeidById);
                Event_List.Sort(CompareCeidOrder);
            }
            catch (Exception)
            {
                // An exception from any step returns 1 and leaves Initialized unset, so the public
                // methods keep returning 10. Load_VID and Load_LISTSV catch their own errors and
                // only log them, so their bad lines do not reach this handler.
                return 1;
            }

            // Initialized is set only after every list is loaded and sorted. The guarded public
            // methods and the time loop all wait on this flag.
            Initialized = true;
            return 0;
        }

        /// <summary>
        /// 載入事件禁用設定
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Load_EventDisable()
        {
            string path = string.Format(@"{0}\{1}\{2}", IniPath, "lannonix_GEMINI", "EventDisable.INI");
            if (File.Exists(path))
            {
                // 讀取
                string[] Field = File.ReadAllLines(path, GemConfig.TextEncoding);
                foreach (string TempField in Field)
                {
                    // 跳過標題和父類別
                    if (!(TempField.Contains("[NAME]")) && TempField.Trim() != "")
                    {
                        // Blank lines are skipped. Processing stops at the first other line that
                        // is neither a header nor a number, and any lines after it are not
                        // applied.
                        if (int.TryParse(TempField, out int ID))
                        {
                            // An ID is looked up in the user event list first. If it is there,
                            // only that entry is disabled, even when the system list has the same
                            // ID. An ID found in neither list is logged and ends the whole file,
                            // so later lines are not applied.
                            bool isOwnCEID = Event_List.Exists(ACE => ACE.ID == ID);
                            bool isSystemCEID = SystemEvent_List.Exists(SCE => SCE.ID == ID);
                            
                            if (isOwnCEID)
                            {
                                for (int InnerCE = 0; InnerCE < Event_List.Count; InnerCE++)
                                {
                                    if (Event_List[InnerCE].ID == ID)
                                    {
                                        // The entry is changed in place through the list indexer.
                                        // C# allows this assignment only for class elements, so
                                        // the flag changed here is the same one the rest of the
                                        // class reads.
                                        Event_List[InnerCE].Enable = false;
                                        break;
                                    }
                                }
                            }
                            else if (isSystemCEID)
                            {
                                for (int SystemCE = 0; SystemCE < SystemEvent_List.Count; SystemCE++)
                                {
                                    if (SystemEvent_List[SystemCE].ID == ID)
                                    {
                                        SystemEvent_List[SystemCE].Enable = false;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                Logger.WriteErrLog($@"事件{ID}不存在！");
                                return;
                            }
                        }
                        else
                        {
                            Logger.WriteErrLog("讀取事件禁用設定錯誤！");
                            return;
                        }
                    }
                }
            }
            else
            {
                // A missing file is only logged, and every event keeps the Enable state it was
                // loaded with.
                Logger.WriteErrLog($@"{"EventDisable.INI"} 未找到！");
                return;
            }
        }

        /// <summary>
        /// 載入所有狀態變數配置
        /// </summary>
        /// <param name="SV">是否為狀態變數(true=SV, false=DV)</param>
        /// <param name="SystemVID">是否為系統級VID</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Load_VID(bool SV, bool SystemVID = false)
        {
            try
            {
                string path;
                // System files come from the lannonix_GEMINI folder and user files from the XXXI
                // folder under IniPath. The SV flag picks the SV or DV file name in either case.
                if (SystemVID)
                {
                    path = string.Format(@"{0}\lannonix_GEMINI\{1}", 
                        IniPath, 
                        SV ? "SystemSVID.INI" : "SystemDVID.INI");
                }
                else
                {
                    path = string.Format(@"{0}\XXXI\{1}", 
                        IniPath, 
                        SV ? "SVID.INI" : "DVID.INI");
                }

                if (File.Exists(path))
                {
                    // 清除非系統級的SV
                    if (!SystemVID)
                    {
                        // Only SV loads clear their list. A DV load appends to the list just
                        // filled, and the two kinds are told apart only by VID_Type.
                        if (SV && SV_List.Count > 0)
                        {
                            SV_List.Clear();
                        }
                    }
                    else
                    {
                        // 清除系統級的SV
                        if (SV && SystemSV_List.Count > 0)
                        {
                            SystemSV_List.Clear();
                        }
                    }

                    string[] Field = File.ReadAllLines(path, GemConfig.TextEncoding);
                    // isLOADING turns true at the first line containing [NAME] and stays true.
                    // Lines before that are ignored, except in the system SV file, which is read
                    // from its first line without any header. Header lines and empty lines are
                    // skipped in either case.
                    bool isLOADING = false;

                    foreach (string TempField in Field)
                    {
                        // 系統級SV不需要有父類別
                        if (isLOADING || (SV && SystemVID && !TempField.Contains("[NAME]")))
                        {
                            // 跳過父類別和空行
                            if (TempField.Contains("[NAME]") || TempField == "")
                            {
                                continue;
                            }

                            try
                            {
                                // Format: 定義指令說明,SVID(10進位),數據類型,值(預設無),單位
                                string[] FieldStr = TempField.Split(',');
                                // For example, the line Temp,1001,FT_4,,C gives Name Temp, ID
                                // 1001, type SV_FT_4_TYPE and unit C. A line with fewer than five
                                // fields throws on FieldStr[4] and is logged and skipped by the
                                // inner catch. A non-numeric ID is left at 0 by TryParse.
                                structSVID VIDTemp = new structSVID
                                {
                                    Name = FieldStr[0],
                                    Unit = FieldStr[4]
                                };

                                int.TryParse(FieldStr[1], out VIDTemp.ID);

                                // 解析數據類型
                                structSVID.enumType enumType = (structSVID.enumType)Enum.Parse(typeof(structSVID.enumType), FieldStr[2]);
                                
                                // Enum.Parse is case-sensitive here and throws on an unknown name;
                                // the inner catch logs that line and moves on. A parsed value not
                                // covered by the switch, such as a number outside the named
                                // members, instead logs and returns, which ends the load of the
                                // whole file.
                                switch (enumType)
                                {
                                    case structSVID.enumType.BINARY:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_BINARY_TYPE;
                                        break;
                                    case structSVID.enumType.BOOLEAN:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_BOOLEAN_TYPE;
                                        break;
                                    case structSVID.enumType.ASCII:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_ASCII_TYPE;
                                        break;
                                    case structSVID.enumType.INT_1:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_INT_1_TYPE;
                                        break;
                                    case structSVID.enumType.INT_2:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_INT_2_TYPE;
                                        break;
                                    case structSVID.enumType.INT_4:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_INT_4_TYPE;
                                        break;
                                    case structSVID.enumType.FT_4:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_FT_4_TYPE;
                                        break;
                                    case structSVID.enumType.FT_8:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_FT_8_TYPE;
                                        break;
                                    case structSVID.enumType.UINT_1:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_UINT_1_TYPE;
                                        break;
                                    case structSVID.enumType.UINT_2:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_UINT_2_TYPE;
                                        break;
                                    case structSVID.enumType.UINT_4:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_UINT_4_TYPE;
                                        break;
                                    case structSVID.enumType.LIST:
                                        VIDTemp.Type = SV_DATA_TYPE.SV_LIST_TYPE;
                                        break;
                                    default:
                                        Logger.WriteErrLog($@"讀取{VIDTemp.ID} 時數據類型錯誤！");
                                        return;
                                }

                                // 設定VID類型
                                VIDTemp.VID_Type = SV ? 
                                    structSVID.enumVID_Type.SV : 
                                    structSVID.enumVID_Type.DV;

                                // 增加計數（非系統級才計數）
                                if (!SystemVID)
                                {
                                    // Counting happens before the entry is added and only for user
                                    // files. These counters feed the limit checks in LoadVIDs.
                                    if (SV)
                                    {
                                        SV_Count++;
                                    }
                                    else
                                    {
                                        DV_Count++;
                                    }
                                }

                                // 加入對應列表
                                if (SystemVID)
                                {
                                    SystemSV_List.Add(VIDTemp);
                                }
                                else
                                {
                                    SV_List.Add(VIDTemp);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteErrLog("讀取格式錯誤：" + ex.Message);
                            }
                        }
                        else if (TempField.Contains("[NAME]"))
                        {
                            isLOADING = true;
                        }
                    }
                }
                else
                {
                    // A missing file is only logged. Because clearing happens only when the file
                    // exists, the list keeps whatever it already held.
                    if (SystemVID)
                    {
                        Logger.WriteErrLog($@"{(SV ? "SystemSVID.INI" : "SystemDVID.INI")} 未找到！");
                    }
                    else
                    {
                        Logger.WriteErrLog($@"{(SV ? "SVID.INI" : "DVID.INI")} 未找到！");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside a single line, such as a failure reading the file, are logged
                // here. The list keeps any entries that were added before the error.
                Logger.WriteErrLog("讀取格式錯誤：" + ex.Message);
            }
        }

        /// <summary>
        /// 載入狀態變數分組設定
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Load_LISTSV()
        {
            try
            {
                // A line holding [LISTSV_ followed by an ID and a count starts a group. The next
                // count lines are SVIDs, each of which must already be in SV_List, and the group
                // is stored once its count reaches 0.
                string path = string.Format(@"{0}\XXXI\{1}", IniPath, "LISTSV.INI");
                if (File.Exists(path))
                {
                    if (LIST_SV.Count > 0)
                    {
                        LIST_SV.Clear();
                    }

                    int BodyCount = 0;
                    int CurrentID = 0;
                    structLIST_SV TempLIST_SV = null;

                    // 讀取
                    string[] Field = File.ReadAllLines(path, GemConfig.TextEncoding);
                    foreach (string TempField in Field)
                    {
                        string TempSTR = TempField;
                        // A header is recognized only while no group is open. While BodyCount is
                        // above 0, a header line is parsed as an SVID instead.
                        if (BodyCount == 0 && TempSTR.Contains("[LISTSV_"))
                        {
                            TempLIST_SV = new structLIST_SV();
                            // Substring(8) drops the eight characters of [LISTSV_, so the prefix
                            // must start the line. The rest is split on commas into the group ID
                            // and the number of SVID lines that follow.
                            TempSTR = TempSTR.Substring(8);
                            string[] LIST_SV_STR = TempSTR.Split(',');

                            int.TryParse(LIST_SV_STR[0], out CurrentID);
                            int.TryParse(LIST_SV_STR[1], out BodyCount);
                        }
                        else if (BodyCount > 0 && CurrentID != 0)
                        {
                            // Lines are read as SVIDs only while a group with a nonzero ID is
                            // open, and a line that is not a number becomes 0. The first SVID
                            // missing from SV_List logs an error and ends the load, so the open
                            // group and all later groups are not stored.
                            int.TryParse(TempSTR, out int VID);
                            bool found = SV_List.Exists(A => A.ID == VID);
                            
                            if (!found)
                            {
                                Logger.WriteErrLog($@"SVID {VID} 分組異常！當中包含未定義的SVID。");
                                return;
                            }
                            else
                            {
                                TempLIST_SV.SVIDs.Add(VID);
                                BodyCount--;
                            }
                        }

                        // 檢查是否送出該資料
                        if (BodyCount == 0 && TempLIST_SV != null)
                        {
                            // This check also runs right after a header, so a header with a count
                            // of 0 stores an empty group at once. Resetting TempLIST_SV to null
                            // makes the next header start a fresh group.
                            TempLIST_SV.ID = CurrentID;
                            LIST_SV.Add(TempLIST_SV);
                            TempLIST_SV = null;
                        }
                    }
                }
                else
                {
                    // A missing file is only logged. Because the existing groups are cleared only
                    // when the file exists, they stay as they were.
                    Logger.WriteErrLog("LISTSV.INI 未找到！");
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-line checks, such as a short header with no count field,
                // are logged here. Groups stored before the error remain in LIST_SV.
                Logger.WriteErrLog("讀取錯誤：" + ex.Message);
            }
        }
        #endregion
    }
}

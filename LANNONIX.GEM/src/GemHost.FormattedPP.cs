/*
 * Handles formatted process programs that a host downloads and uploads, kept as INI files with one
 * section per command code. On download, S7F23_FormattedPP_Send first checks control state, PPID,
 * file location and overwrite permission. It then walks each command-code block, matches it
 * against DefinePP_List, range-checks each parameter and writes it under the definition's
 * CCODE_NAME section. S7F24_Reply encodes the acknowledge and raises the download event with
 * cmd_PPID, which the handler sets first. On upload, S7F25_FormattedPP_Request reads the PPID and
 * S7F26_Reply rebuilds the same list shape from the INI file. Below these sit ID comparers and the
 * nested record types both handlers read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace LANNONIX
{
    public partial class GemHost
    {
        #region SECS Message

        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S7F23_FormattedPP_Send(int uSystemBytes, object RawData)
        {
            // itemPos is the read cursor into RawData: each DataItemIn call returns the position
            // after the item it decoded. itemCnt receives that item's element count.
            int itemCnt = 0, itemPos = 0;
            object Data = null;
            SecsGem_State.ACKC7 ACKC7 = SecsGem_State.ACKC7.Accepted;
            string PPID = "";

            //Check State
            if (CONTROL_STATE != CONTROL_STATE.ONLINE_REMOTE)
            {
                // Jumping to Reply still sends an S7F24 carrying this code, unlike the
                // ILLEGAL_DATA returns, which send no reply from here.
                ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                goto Reply;
            }

            //  S7F23
            //      < L, 4
            //      1.   < A > [6]        PPID
            itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, SECSII_DATA_TYPE.LIST_TYPE, ref itemCnt, ref Data);
            // The outer list must hold exactly PPID, MDLN, SOFTREV and the code-body list. Any
            // other count returns ILLEGAL_DATA without a reply.
            if (itemCnt != 4)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, SECSII_DATA_TYPE.ASCII_TYPE, ref itemCnt, ref Data);
            PPID = Data.ToString();
            // Stored before any check passes, because S7F24_Reply reads cmd_PPID, not this local,
            // when it raises the download event.
            cmd_PPID = PPID;   //Temp PPID

            if (!IsPPIDFileName(PPID))
            {
                ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                goto Reply;
            }

            //Check PPID existence
            string IniPath;
            IniFile ppini;
            if (isOtherFolderInProcessProgram(PPID, out IniPath))
            {
                // Keeps the folder part of IniPath with its separator, for example "D:\PP\A.ini"
                // gives "D:\PP\", since IniFile adds none.
                // IniPath must contain a backslash or Substring throws.
                string Caption = IniPath.Substring(0, IniPath.LastIndexOf("\\") + 1);
                ppini = new IniFile(Caption, PPID + GemConfig.ProcessProgram.PPExtName);
            }
            else
            {
                // IniPath is built only for the File.Exists test below. For example, a PPFilePath
                // of "D:\PP", a PPID of "A" and an extension of ".ini" give "D:\PP\A.ini".
                IniPath = String.Format("{0}\\{1}{2}", GemConfig.ProcessProgram.PPFilePath, PPID, GemConfig.ProcessProgram.PPExtName);
                ppini = new IniFile(GemConfig.ProcessProgram.PPFilePath, PPID + GemConfig.ProcessProgram.PPExtName);
            }

            // A new PPID is always allowed. An existing file is replaced only when
            // PPOverwriteEnable is set.
            if (File.Exists(IniPath) && !GemConfig.ProcessProgram.PPOverwriteEnable)
            {
                ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                goto Reply;
            }
            
            //      2.   <A>[40]        Mdln
            itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, SECSII_DATA_TYPE.ASCII_TYPE, ref itemCnt, ref Data);
            Data.ToString();

            //      3.   <A>[20]        SOFTREV
            itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, SECSII_DATA_TYPE.ASCII_TYPE, ref itemCnt, ref Data);
            Data.ToString();

            //      4.   <L, n>         EPPD
            //          < L, 2
            itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, SECSII_DATA_TYPE.LIST_TYPE, ref itemCnt, ref Data);
            // i keeps the body-list count because itemCnt is overwritten by every DataItemIn call
            // inside the loop.
            for (int i = itemCnt, j = 0; j < i; j++)
            {
                itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, SECSII_DATA_TYPE.LIST_TYPE, ref itemCnt, ref Data);
                // Each body entry must be a pair of CCODE and parameter list.
                if (itemCnt != 2)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                // 1.   <U2[1]>        CCODE
                itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, SECSII_DATA_TYPE.UINT_2_TYPE, ref itemCnt, ref Data);
                int CCODE = ((int[]) Data)[0];
                structDefinePP PP = new structDefinePP();
                bool isCCODE_Flag = false;
                // Linear search over DefinePP_List in which the first definition with the same
                // CCODE wins. An unknown code rejects the whole message.
                foreach (structDefinePP t in DefinePP_List)
                {
                    if (t.CCODE != CCODE) continue;

                    PP = t;
                    isCCODE_Flag = true;
                    break;
                }
                if (!isCCODE_Flag)
                {
                    ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                    goto Reply;
                }

                // 2.   <L,n>          [PARM]
                //      < L, m // each PPARMm
                itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, SECSII_DATA_TYPE.LIST_TYPE, ref itemCnt, ref Data);
                // The received parameter count must equal the definition's Qty. For example, Qty 3
                // with two items is rejected.
                if (itemCnt != PP.Qty)
                {
                    ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                    goto Reply;
                }

                // The count is cached for the same reason as i above. The x-th received item is
                // decoded with the type of Params[x], so the host must send parameters in
                // definition order.
                int paramCnt = itemCnt;
                for (int x = 0; x < paramCnt; x++)
                {
                    SECSII_DATA_TYPE type = PP.Params[x].TYPE;
                    itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, type, ref itemCnt, ref Data);

                    if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                    {
                        // Parameters already written by SetIni are not undone when a later
                        // parameter or code block causes a rejection.
                        ppini.SetIni(PP.CCODE_NAME, PP.Params[x].PParmName, Data.ToString());
                    }
                    else if (type == SECSII_DATA_TYPE.FT_4_TYPE || type == SECSII_DATA_TYPE.FT_8_TYPE)
                    {
                        // DataItemIn gives float[] for FT_4 and double[] for FT_8; both are range
                        // checked and stored with float precision.
                        float temp = Convert.ToSingle(((Array)Data).GetValue(0));
                        // The bounds are inclusive: with Min 0 and Max 10, the value 10 is kept
                        // and 10.5 is rejected. The (float) casts unbox Min and Max, so they must
                        // be boxed floats or this line throws.
                        if (temp > (float) PP.Params[x].Max || temp < (float) PP.Params[x].Min)
                        {
                            // Overwrites the stored PPID with a message text. Because ACKC7 is no
                            // longer Accepted, no download event is raised with it.
                            cmd_PPID = "Parameter Exceeding range!";
                            ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                            goto Reply;
                        }
                        ppini.SetIni(PP.CCODE_NAME, PP.Params[x].PParmName, temp.ToString());
                    }
                    else if (type == SECSII_DATA_TYPE.BOOLEAN_TYPE)
                    {
                        int temp = ((int[]) Data)[0];
                        // Only 0 and 1 are accepted, and they are stored as "TRUE" and "FALSE",
                        // the spelling S7F26_Reply reads back.
                        if (temp != 0 && temp != 1)
                        {
                            cmd_PPID = "Parameter Exceeding range!";
                            ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                            goto Reply;
                        }
                        ppini.SetIni(PP.CCODE_NAME, PP.Params[x].PParmName, temp == 1 ? "TRUE" : "FALSE");
                    }
                    else
                    {
                        // Every other type is read as int[], and its Min and Max must be boxed
                        // ints for these unboxing casts to succeed.
                        int temp = ((int[]) Data)[0];
                        if (temp > (int) PP.Params[x].Max || temp < (int) PP.Params[x].Min)
                        {
                            cmd_PPID = "Parameter Exceeding range!";
                            ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                            goto Reply;
                        }
                        ppini.SetIni(PP.CCODE_NAME, PP.Params[x].PParmName, ((int[]) Data)[0].ToString());
                    }
                }
            }

            // Each rejection lands here, so the host gets exactly one S7F24 per message that got
            // past the early ILLEGAL_DATA checks.
            Reply:
            S7F24_Reply(uSystemBytes, ACKC7);
            // The result reports failure for any rejected message, even though the reply has
            // already been sent above.
            if (PPID == "" || ACKC7 != SecsGem_State.ACKC7.Accepted)
                return PROCESS_MSG_RESULT.CAN_NOT_REPLY_MESSAGE;

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S7F24_Reply(int SystemBytes, SecsGem_State.ACKC7 ACKC7)
        {
            //S7F24
            //      <B [1]>     PPGNT
            object CompressedData = null;
            object RawData = null;
            // The acknowledge code goes out as a single binary element.
            RawData = new long[] {(int) ACKC7};
            // DataItemOut encodes RawData into CompressedData, which is cast to byte[] below.
            CSWrapper.DataItemOut(ref CompressedData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref RawData);
            //Event
            if (ACKC7 == SecsGem_State.ACKC7.Accepted)
            {
                // Raised only for Accepted, so listeners see a download only after every parameter
                // has passed its check.
                if (PpEventHandler != null && RawData != null) PpEventHandler(PP_TYPE.PP_DOWNLOAD, cmd_PPID);
            }

            RaiseEvent(0, 7, 24, 0, SystemBytes, CompressedData, ((byte[]) CompressedData).Length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S7F25_FormattedPP_Request(int ulSystemBytes, object RawData)
        {
            int itemCnt = 0, itemPos = 0;
            object Data = null;

            //S7F25
            //      <A[6]>      PPID

            SECSII_DATA_TYPE dataItemType = CSWrapper.GetDataItemType(ref RawData,itemPos);

            // The request must be a bare ASCII item. Anything else returns ILLEGAL_DATA and no
            // S7F26 is sent.
            if (dataItemType != SECSII_DATA_TYPE.ASCII_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            itemPos = CSWrapper.DataItemIn(ref RawData,itemPos, dataItemType, ref itemCnt, ref Data);
            S7F26_Reply(Data.ToString(), ulSystemBytes);

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S7F26_Reply(string PPID, int SystemBytes)
        {
            //S7F26
            //      <L,4>       PPID            Process Program ID：確認此筆資料為哪個Process Program，
            //                                  格式(20 Char)(%s) => Pass.
            //                  Mdln            確認設備型號。
            //                  SOFTREV
            //                  <L,n>           EPPD，格式(20 Char)(%s)
            //                                  <L,2>
            //                                      CCODE：確認具PP下的哪個命令
            //                                      <L,n>   PARM：双方確認該PPID中下哪些參數。
            object CompressedData = null;
            object RawData = null;
            // I4 and FD are one-element scratch arrays reused for each numeric item encoded below.
            long[] I4 = new long[1];
            float[] FD = new float[1];
            SecsGem_State.ACKC7 ACKC7 = SecsGem_State.ACKC7.Accepted;

            //Check PPID exist.
            string IniPath = "";
            IniFile ppini = null;
            // When the PPID is not a valid file name, ppini stays null. The !isPPIDFileName test
            // below short-circuits before the file check, so ppini is never used on that path.
            bool isPPIDFileName = IsPPIDFileName(PPID);
            if (!isPPIDFileName)
            {
            }
            else if (isOtherFolderInProcessProgram(PPID, out IniPath))
            {
                string Caption = IniPath.Substring(0, IniPath.LastIndexOf("\\") + 1);
                ppini = new IniFile(Caption, PPID + GemConfig.ProcessProgram.PPExtName);
            }
            else
            {
                IniPath = String.Format("{0}\\{1}{2}", GemConfig.ProcessProgram.PPFilePath, PPID, GemConfig.ProcessProgram.PPExtName);
                ppini = new IniFile(GemConfig.ProcessProgram.PPFilePath, PPID + GemConfig.ProcessProgram.PPExtName);
            }

            // A missing or invalid program is answered with a single binary item holding the
            // acknowledge code, not an empty list.
            if (!isPPIDFileName || !File.Exists(IniPath))
            {
                ACKC7 = SecsGem_State.ACKC7.Permission_not_granted;
                I4[0] = (int) ACKC7;
                RawData = I4;
                CSWrapper.DataItemOut(ref CompressedData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref RawData);
            }
            else
            {
                //      <L,4>  
                CSWrapper.DataItemOut(ref CompressedData, 4, SECSII_DATA_TYPE.LIST_TYPE, ref RawData);

                // 1.   <A[6]>      PPID            
                RawData = PPID;
                CSWrapper.DataItemOut(ref CompressedData, PPID.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref RawData);

                // 2.   <A,40>      Mdln  
                SV_DATA_TYPE type;
                // MDLN and SOFTREV are taken from the system SV values (IDs 24 and 25 in
                // structSV), not from the file.
                GetSV((int)structSV.MDLN, out type, out RawData, true);
                string Mdln = RawData.ToString();
                RawData = Mdln;
                CSWrapper.DataItemOut(ref CompressedData, Mdln.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref RawData);

                // 3.   <A,20>      SOFTREV
                GetSV((int)structSV.SOFTREV, out type, out RawData, true);
                string SOFTREV = RawData.ToString();
                RawData = SOFTREV;
                CSWrapper.DataItemOut(ref CompressedData, SOFTREV.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref RawData);
                
                // 4.   <L,n>       EPPD            
                int n = 0;
                foreach (structDefinePP temp in DefinePP_List)
                {
                    bool isParmExist = false;
                    foreach (structDefinePP.structPParm t in temp.Params)
                    {
                        if (ppini.GetIni(temp.CCODE_NAME, t.PParmName) != "")
                        {
                            isParmExist = true;
                            break;
                        }
                    }
                    if (isParmExist) ++n;
                }
                CSWrapper.DataItemOut(ref CompressedData, n, SECSII_DATA_TYPE.LIST_TYPE, ref RawData);

                bool flag = false;
                // For example, with Params A="" and B="5", the Exists test succeeds at A, so the
                // block opens and both A and B are written.
                foreach (structDefinePP PP in DefinePP_List)
                {
                    foreach (structDefinePP.structPParm t in PP.Params)
                    {
                        // flag opens the CCODE block only once, at its first parameter, when any of
                        // its parameters is non-empty. Every parameter is then written, even an
                        // empty one.
                        if (!flag && PP.Params.Exists(p => ppini.GetIni(PP.CCODE_NAME, p.PParmName) != ""))
                        {
                            //      <L,2>
                            CSWrapper.DataItemOut(ref CompressedData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref RawData);

                            //          <U2,1>      CCODE
                            I4[0] = PP.CCODE;
                            RawData = I4;
                            CSWrapper.DataItemOut(ref CompressedData, 1, SECSII_DATA_TYPE.UINT_2_TYPE, ref RawData);

                            //          <L,n>       PARM  
                            CSWrapper.DataItemOut(ref CompressedData, PP.Params.Count, SECSII_DATA_TYPE.LIST_TYPE, ref RawData);
                            flag = true;
                        }

                        // Skips all parameters of a code whose values are all empty, so no item is
                        // written for it.
                        if (!flag) continue;
                        // Numeric and boolean items carry one element. ASCII items use the string
                        // length, which is 0 for an empty value.
                        int len = 1;
                        string temp1 = ppini.GetIni(PP.CCODE_NAME, t.PParmName);
                        if (t.TYPE == SECSII_DATA_TYPE.ASCII_TYPE)
                        {
                            RawData = temp1;
                            len = temp1.Length;
                        }
                        else if (t.TYPE == SECSII_DATA_TYPE.BOOLEAN_TYPE)
                        {
                            if (temp1 == "") temp1 = "FALSE";
                            // Only "FALSE" or "False" decode to 0. Any other stored text, such as
                            // "TRUE", becomes 1.
                            I4[0] = (temp1 == "FALSE" || temp1 == "False") ? 0 : 1;
                            RawData = I4;
                        }
                        else if (t.TYPE == SECSII_DATA_TYPE.FT_4_TYPE || t.TYPE == SECSII_DATA_TYPE.FT_8_TYPE)
                        {
                            // Empty numeric values are sent as zero instead of being skipped,
                            // because the PARM count is already fixed.
                            if (temp1 == "") temp1 = "0.0";
                            FD[0] = float.Parse(temp1);
                            RawData = FD;
                        }
                        else
                        {
                            if (temp1 == "") temp1 = "0";
                            I4[0] = int.Parse(temp1);
                            RawData = I4;
                        }
                        CSWrapper.DataItemOut(ref CompressedData, len, t.TYPE, ref RawData);
                    }
                    // Resets so that the next definition opens its own block.
                    flag = false;
                }

            }
            //Event
            if (ACKC7 == SecsGem_State.ACKC7.Accepted)
            {
                // Raised for Accepted only, which here means the file existed and the full list
                // was built.
                if (PpEventHandler != null && RawData != null) PpEventHandler(PP_TYPE.PP_UPLOAD, PPID);
            }

            RaiseEvent(0, 7, 26, 0, SystemBytes, CompressedData, ((byte[]) CompressedData).Length);
        }
    
        #endregion

        #region Private func

        /// <summary>
        /// Comparison delegate that orders SVID entries by ascending ID, as List.Sort expects
        /// (negative, zero or positive). The comparers below do the same for their types.
        /// </summary>
        private static int CompareSvidById(structSVID x, structSVID y)
        {
            return x.ID.CompareTo(y.ID);
        }

        private static int CompareSvidOrder(structSVID x, structSVID y)
        {
            return x.ID.CompareTo(y.ID);
        }

        private static int CompareEcidById(structECID x, structECID y)
        {
            return x.ID.CompareTo(y.ID);
        }

        private static int CompareEcidOrder(structECID x, structECID y)
        {
            return x.ID.CompareTo(y.ID);
        }

        private static int CompareAlidById(structALID x, structALID y)
        {
            return x.ID.CompareTo(y.ID);
        }

        private static int CompareCeidById(structCEID x, structCEID y)
        {
            return x.ID.CompareTo(y.ID);
        }

        private static int CompareCeidOrder(structCEID x, structCEID y)
        {
            return x.ID.CompareTo(y.ID);
        }

        private void RunTraceTick()
        {
            // Passes the shared TraceData collection to TraceTimer on each tick.
            TraceTimer(TraceData);
        }

        #endregion

        struct structSVID : IComparable<structSVID>
        {
            public enumVID_Type VID_Type;
            public string Name;
            public int ID;
            public string Unit;
            public SV_DATA_TYPE Type;
            public object Value;

            /// <summary>
            /// Orders by ID alone, so a default Sort puts entries in ascending ID order, and equal
            /// IDs compare as equal.
            /// </summary>
            public int CompareTo(structSVID SVID)
            {
                return ID.CompareTo(SVID.ID);
            }

            public enum enumType
            {
                LIST = 0,
                BINARY = 1,
                BOOLEAN = 2,
                ASCII = 3,
                INT_1 = 4,
                INT_2 = 5,
                INT_4 = 6,
                FT_4 = 7,
                FT_8 = 8,
                UINT_1 = 9,
                UINT_2 = 10,
                UINT_4 = 11
            };

            /// <summary>
            /// Tags a variable as SV or DV while both kinds share this one record type.
            /// </summary>
            public enum enumVID_Type
            {
                SV = 0,
                DV = 1
            }

        };

        /// <summary>
        /// IDs of the system SVs that the driver itself keeps up to date.
        /// </summary>
        private enum structSV
        {
            /// <summary>
            /// Values are the SV IDs passed to GetSV in S7F26_Reply and by the spooling code.
            /// </summary>
            MDLN = 24,
            SOFTREV = 25,
            SpoolCountActual = 53,
            SpoolCountTotal = 54,
            SpoolFullTime = 55,
            SpoolStartTime = 57,
            SpoolState = 58
        }

        private class structLIST_SV
        {
            public int ID;
            /// <summary>
            /// IDs of the SVs grouped under this list ID.
            /// </summary>
            public List<int> SVIDs = new List<int>();
        };

        private class structCEID : IComparable<structCEID>
        {
            public bool Enable;
            public int ID;
            public string Name;
            /// <summary>
            /// IDs of the reports linked to this event. Enable is a separate per-event flag.
            /// </summary>
            public List<int> RPID = new List<int>();

            public int CompareTo(structCEID CEID)
            {
                return ID.CompareTo(CEID.ID);
            }
        };

        private class structRPID
        {
            public int ID;
            public List<int> SVID = new List<int>();
        };

        struct structALID : IComparable<structALID>
        {
            public string Name;
            public int ID;
            public int CD;
            public int Enable;
            public string Text;

            public int CompareTo(structALID ALID)
            {
                return ID.CompareTo(ALID.ID);
            }
        };

        struct structECID : IComparable<structECID>
        {
            public string Name;
            public int ID;
            public SECSII_DATA_TYPE Type;
            /// <summary>
            /// Held as object, so the stored boxed type decides which cast can read the value back.
            /// </summary>
            public object Min_Value;
            public object Max_Value;
            public object Default_Value;
            public string Unit;

            public int CompareTo(structECID ECID)
            {
                return ID.CompareTo(ECID.ID);
            }
        };

        private class structTraceData
        {
            public int ID;
            public int Period;
            /// <summary>
            /// SVs sampled for this trace. The counters beside it are left to the trace code, which
            /// reads them through TraceData.
            /// </summary>
            public List<int> SVID = new List<int>();
            public int Qty;
            public int ReportGroupSize;
            public int SentCount;
        };

        private class structSpoolConfig
        {
            public structStatus Status;
            public List<structFuncAllow> FuncAllow = new List<structFuncAllow>();

            public struct structFuncAllow
            {
                public int StreamNumber;
                public int FunctionNumber;
            }

            public struct structStatus
            {
                public int State;
                public int InputPointer;
                public int OutP;
                public int CountActual;
                public int CountTotal;
                public string StartTime;
                public string FullTime;
                public int FullFlag;
            }
        }

        private class structResetSpooling
        {
            public int Stream;
            public List<int> Function = new List<int>();
        };

        /// <summary>
        /// One formatted-program command definition: CCODE is what the host sends, and CCODE_NAME
        /// is the INI section name. Qty is the parameter count S7F23 requires, and Params lists the
        /// parameters in the order expected on the wire.
        /// </summary>
        private class structDefinePP
        {
            public string CCODE_NAME;
            public int CCODE;
            public int Qty;
            public string Comment;
            public structPParm PParm;
            public List<structPParm> Params = new List<structPParm>();

            public struct structPParm
            {
                public string PParmName;
                public SECSII_DATA_TYPE TYPE;
                /// <summary>
                /// Min and Max are unboxed in S7F23_FormattedPP_Send as float for FT_4 or FT_8
                /// parameters and as int for the remaining non-ASCII, non-boolean ones, so they
                /// must be stored with exactly that boxed type.
                /// </summary>
                public object Min;
                public object Max;
                public string Comment;
            };
        }
    }
}

/*
 * Handles SECS-II stream 1 exchanges on the host side, along with the helpers they share. Incoming
 * handlers decode a body with CSWrapper.GetDataItemType and DataItemIn, collect the requested
 * variable IDs, and pass them to a reply builder. The builder appends items into one byte buffer
 * with DataItemOut and hands it to RaiseEvent with the request's system bytes. Malformed bodies
 * yield ILLEGAL_DATA. Values come from GetSV and the shared SV_List, SystemSV_List and LIST_SV
 * collections, and modelName and SoftRev cache the identity strings between S1F2 messages.
 */
using LANNONIX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LANNONIX
{
    /// <summary>
    /// GEM COMM
    /// </summary>
    public partial class GemHost
    {
        #region Private Func-命里註定
        /// <summary>
        /// Spools one outgoing message while the link is down. The header goes to Spool_N.ini,
        /// the body bytes to Spool_N, and the counters to SpoolInfo.ini, all in Spool_Data, where
        /// N is SpoolWriteCount. RawData must be a byte[], or the casts throw.
        /// </summary>
        private void WriteSpoolData(int S, int F ,int W_Bit, object RawData)
        {
            // IniPath is joined with a backslash, so it must not already end in one. The
            // Spool_Data folder must already exist, because File.Open creates files but not
            // folders.
            string FilePath = string.Format(@"{0}\Spool_Data", IniPath);
            string filename1 = string.Format(@"{0}\Spool_{1}.ini", FilePath, SpoolWriteCount);
            // The header file is plain text with one "key: value" line each for stream, function,
            // W bit and body length, so the body file can be read back with a known size.
            using (FileStream fsw = File.Open(filename1, FileMode.OpenOrCreate, FileAccess.Write))
            {
                using (StreamWriter swr = new StreamWriter(fsw))
                {
                    swr.WriteLine("S: " + S);
                    swr.WriteLine("F: " + F);
                    swr.WriteLine("W bit: " + W_Bit);
                    swr.WriteLine("Length: " + ((byte[])RawData).Length);
                }
            }

            // The body file has no extension and holds only the raw message bytes, written as-is
            // by BinaryWriter with no length prefix.
            string filename = string.Format(@"{0}\Spool_{1}", FilePath, SpoolWriteCount);
            using (FileStream stream = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((byte[])RawData);
                }
            }

            // The index is raised only after both files are written, so the header and body share
            // the same N. If a write throws, the next call reuses the same index.
            SpoolWriteCount++;

            
            // Decides whether this message starts a spool session. The SpoolState variable is read
            // back as an int, and any non-zero value means spooling is already active.
            var only = false;
            SV_DATA_TYPE type;
            object data = null;
            GetSV((int)structSV.SpoolState, out type, out data, true);
            only = (int)data != 0;
            // For the first spooled message, the state becomes 1, the start time becomes the
            // current local time in yyyyMMddHHmmss form, FullTime is reset, and all three values
            // are pushed into their status variables.
            if (!only)
            {
                SpoolConfig.Status.State = 1;
                SpoolConfig.Status.StartTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                SpoolConfig.Status.FullTime = "19700101000000";
                UpdateSV((int)structSV.SpoolState, SpoolConfig.Status.State);
                UpdateSV((int)structSV.SpoolFullTime, SpoolConfig.Status.FullTime);
                UpdateSV((int)structSV.SpoolStartTime, SpoolConfig.Status.StartTime);
                only = true;
            };
            // This block runs on every call, because only is either already true or has just been
            // set. For example, if SpoolWriteCount was 2 before the call, the files are
            // Spool_2.ini and Spool_2, and OutP, CountActual and CountTotal all become 3.
            if (only)
            {
                SpoolConfig.Status.OutP = SpoolWriteCount;
                SpoolConfig.Status.CountActual = SpoolWriteCount;
                SpoolConfig.Status.CountTotal = SpoolWriteCount;
                UpdateSV((int)structSV.SpoolCountActual, SpoolConfig.Status.CountActual);
                UpdateSV((int)structSV.SpoolCountTotal, SpoolConfig.Status.CountTotal);
            }

            // SpoolInfo.ini is rebuilt from scratch on each spooled message, so it always reflects
            // the status fields as they stand after this call. InP is written from InputPointer,
            // which this method does not change.
            string FilenamePath = FilePath + @"\SpoolInfo.ini";
            if (File.Exists(FilenamePath))
            {
                File.Delete(FilenamePath);
            }

            using (StreamWriter sw = new StreamWriter(FilenamePath))
            {
                sw.WriteLine("State:" + SpoolConfig.Status.State);
                sw.WriteLine("InP:" + SpoolConfig.Status.InputPointer);
                sw.WriteLine("OutP:" + SpoolConfig.Status.OutP);
                sw.WriteLine("CountActual:" + SpoolConfig.Status.CountActual);
                sw.WriteLine("CountTotal:" + SpoolConfig.Status.CountTotal);
                sw.WriteLine("StartTime:" + SpoolConfig.Status.StartTime);
                sw.WriteLine("FullTime:" + SpoolConfig.Status.FullTime);
                // The last line is a fixed text taken from the resource table rather than a status
                // field.
                sw.WriteLine(ResourceStrings.Lookup.GetString(5298));
            }

        }

        /// <summary>
        /// Runs on its own thread: sends one trace report under objlock, then sleeps Period
        /// seconds without it, so a stop request made through objlock does not wait for the
        /// sleep. TraceStop is cleared on the way out so the next trace starts unstopped.
        /// </summary>
        private void TraceTimer(structTraceData TraceData)
        {
            // The only ways out of this loop are the two breaks below. One is taken on a stop
            // request, the other once the planned number of reports has gone out.
            while (true)
            {
                // The stop check and the send share one lock, so a stop set under objlock is seen
                // before any further report is sent.
                lock (objlock)
                {
                    if (TraceStop == true)
                    {
                        TraceStop = false;
                        break;
                    }
                    else
                    {
                        // Each pass sends one S6F1 trace report built from ReportGroupSize
                        // samples.
                        S6F1_TraceDataSend(TraceData.ReportGroupSize);
                        // The count is checked right after the send. When SentCount reaches Qty,
                        // the loop ends without one more sleep.
                        if (TraceData.SentCount >= TraceData.Qty)
                            break;
                    }
                }

                // Period is given in seconds and Sleep takes milliseconds, so a Period of 5 waits
                // 5000 ms between reports.
                Thread.Sleep(TraceData.Period * 1000);
            }

            // This line is reached after either break. When the loop ended on the count, a stop
            // request set after the lock was released is cleared here so it does not carry over.
            // This read is outside objlock.
            if (TraceStop == true)
                TraceStop = false;
        }


        #endregion

        #region S7Fxx Mgn
        /// <summary>
        /// Finds the file for a process program ID across the whole PP folder tree. When PPFilePath
        /// has no subfolders, it returns false and gives the flat path. When subfolders exist, it
        /// returns true whether or not a match was found, and filePath is the matching file or,
        /// failing that, the flat path.
        /// </summary>
        private bool isOtherFolderInProcessProgram(string PPID, out string filePath)
        {
            // filePath is never left unset on return. An empty string here is also how the search
            // below signals that no file matched.
            filePath = "";
            string[] FolderNames = Directory.GetDirectories(GemConfig.ProcessProgram.PPFilePath);
            // With no subfolders, the tree is not searched at all. The flat path concatenates
            // PPFilePath, PPID and PPExtName directly, so PPFilePath must end with a separator.
            // For example, a PPFilePath ending in a backslash plus ID "RCP1" gives that folder's
            // RCP1 file with PPExtName appended.
            if (FolderNames.Length == 0)
            {
                filePath = string.Format(@"{0}{1}{2}", GemConfig.ProcessProgram.PPFilePath, PPID, GemConfig.ProcessProgram.PPExtName);
                return false;
            }

            // This search includes the top folder and every subfolder, and keeps files whose names
            // end in PPExtName.
            string[] info = Directory.GetFiles(GemConfig.ProcessProgram.PPFilePath, $"*{GemConfig.ProcessProgram.PPExtName}", SearchOption.AllDirectories);

            foreach (var f in info)
            {
                string f_id = Path.GetFileNameWithoutExtension(f);
                // The match is an exact, case-sensitive comparison of the file name without its
                // extension. The first hit in GetFiles order wins, so with duplicate IDs the
                // chosen file depends on enumeration order.
                if (PPID == f_id)
                {
                    filePath = f;
                    break;
                }
            }

            // This is the not-found case in a tree with subfolders. It falls back to the same flat
            // path as above, but still returns true.
            if (filePath == "")
                filePath = string.Format(@"{0}{1}{2}", GemConfig.ProcessProgram.PPFilePath, PPID, GemConfig.ProcessProgram.PPExtName);
            return true;
        }

        /// <summary>
        /// Reports whether two process-program files anywhere under PPFilePath share a name without
        /// extension. For example, files X in folder A and X in folder B, both with PPExtName, give
        /// true.
        /// </summary>
        private bool isDuplicatePPID()
        {
            string[] FolderNames = Directory.GetDirectories(GemConfig.ProcessProgram.PPFilePath);
            // With no subfolders, the check ends here as false, even though the top folder alone
            // cannot hold two files with the same name.
            if (FolderNames.Length == 0)
                return false;

            string[] info = Directory.GetFiles(GemConfig.ProcessProgram.PPFilePath, $"*{GemConfig.ProcessProgram.PPExtName}", SearchOption.AllDirectories);
            List<string> PPIDs = new List<string>();
            foreach (var f in info)
            {
                string f_id = Path.GetFileNameWithoutExtension(f);
                PPIDs.Add(f_id);
            }

            // No matching files means there is nothing to compare.
            if (PPIDs.Count == 0)
                return false;

            // Every ID is compared against every other position, so n files take about n squared
            // comparisons. The method returns on the first equal pair, and the comparison is
            // case-sensitive.
            for (int i = 0; i < PPIDs.Count; i++)
            {
                var ppid = PPIDs[i];
                for (int s = 0; s < PPIDs.Count; s++)
                {
                    if (i != s)
                    {
                        if (ppid == PPIDs[s])
                            return true;
                    }
                }
            }
            return false;
        }


        #endregion

        #region LANNONIX_GEM Func
        /// <summary>
        /// Joins a high byte and a low byte into one 16-bit value. Unless pLen is set, values above
        /// 32767 are read as signed.
        /// </summary>
        private static int Convert2Int(byte one, byte zero, bool pLen = false)
        {
            // Computes one times 256 plus zero. For example, bytes 0x01 and 0x2C give 256 + 44 =
            // 300.
            int integer = (int)(Math.Pow(256, 1) * one) + (int)(Math.Pow(256, 0) * zero);

            // Subtracting 65536 turns the range 32768 to 65535 into -32768 to -1. For example,
            // 0xFF and 0xFE give 65534, which becomes -2. With pLen true, the result stays 65534.
            if (integer > Int16.MaxValue && !pLen)
                return integer - (int)(Math.Pow(256, 2));

            return integer;
        }
        #endregion

        #region S1FX
        /// <summary>
        /// The request has no body to check, so the reply is sent and the message is always
        /// reported as processed.
        /// </summary>
        private PROCESS_MSG_RESULT S1F1_AreYouOnline(int ulSystemBytes)
        {
            //Are you online request
            S1F2_Reply(ulSystemBytes);
            return PROCESS_MSG_RESULT.PROCESS_OK; ;
        }

        /// <summary>
        /// In this method TxData is the buffer being built and RawData carries each value, which is
        /// the reverse of the other reply builders here. The reply is an empty list in active
        /// connect mode, and otherwise a two-item list of model name and software revision.
        /// </summary>
        private void S1F2_Reply(int ulSystemBytes)
        {
            object RawData = null;
            object TxData = null;
            if (CSWrapper.HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_ACTIVE_MODE)
            {
                CSWrapper.DataItemOut(ref TxData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref RawData);
            }
            else
            {
                // The list header declares two items, so exactly two ASCII items must follow.
                CSWrapper.DataItemOut(ref TxData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref RawData);
                // The name and revision are read from their status variables only when the cached
                // fields are empty. S1F2_Rcv fills the same fields, and once filled, they are
                // reused on later replies.
                SV_DATA_TYPE SVtype;
                //Model Name
                if (modelName == "" || modelName == null)
                {
                    GetSV((int)structSV.MDLN, out SVtype, out RawData);
                    modelName = RawData.ToString();
                }
                //Software Revision
                if (SoftRev == "" || SoftRev == null)
                {
                    GetSV((int)structSV.SOFTREV, out SVtype, out RawData);
                    SoftRev = RawData.ToString();
                }

                // Each ASCII item's length is its character count.
                RawData = modelName;
                CSWrapper.DataItemOut(ref TxData, modelName.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref RawData);
                RawData = SoftRev;
                CSWrapper.DataItemOut(ref TxData, SoftRev.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref RawData);
            }
            // The reply uses the request's system bytes so the peer can pair it with its S1F1.
            RaiseEvent(0, 1, 2, 0, ulSystemBytes, TxData, ((byte[])TxData).Length);

        }

        /// <summary>
        /// Accepts two body forms: a list of one-value U4 items, or a single U4 item holding any
        /// number of IDs. Any other shape, or any exception while decoding or replying, returns
        /// ILLEGAL_DATA.
        /// </summary>
        private PROCESS_MSG_RESULT S1F3_SV_Request(int ulSystemBytes, object RawData)
        {
            try
            {
                int dataLength = 0;
                int offset = 0;
                object raw = null;
                object type = null;
                List<int> RequestSV = new List<int>();

                // Only the item type at the start of the body decides which form is parsed.
                SECSII_DATA_TYPE RawDataType = CSWrapper.GetDataItemType(ref RawData, offset);
                if (RawDataType == SECSII_DATA_TYPE.LIST_TYPE)
                {
                    // After the list header, dataLength holds the number of list elements.
                    offset = CSWrapper.DataItemIn(ref RawData, offset, SECSII_DATA_TYPE.LIST_TYPE, ref dataLength, ref type);
                    // The element count is copied into loop because DataItemIn overwrites
                    // dataLength on each element. An empty list leaves RequestSV empty, and S1F4
                    // then replies with all status variables.
                    for (int loop = dataLength, i = 0; i < loop; i++)
                    {
                        RawDataType = CSWrapper.GetDataItemType(ref RawData, offset);
                        if (RawDataType != SECSII_DATA_TYPE.UINT_4_TYPE)
                            return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                        offset = CSWrapper.DataItemIn(ref RawData, offset, SECSII_DATA_TYPE.UINT_4_TYPE, ref dataLength, ref raw);
                        // Each list element must be a U4 holding exactly one ID. A U4 with two
                        // values is rejected rather than split.
                        if (dataLength != 1)
                            return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                        RequestSV.Add(((int[])raw)[0]);
                    }
                    // The list form always gets a list reply, even for one ID.
                    S1F4_Reply(ulSystemBytes, RequestSV, false);
                }
                else if (RawDataType == SECSII_DATA_TYPE.UINT_4_TYPE)
                {
                    RawDataType = CSWrapper.GetDataItemType(ref RawData, offset);
                    if (RawDataType != SECSII_DATA_TYPE.UINT_4_TYPE)
                        return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                    // A bare U4 item may carry several IDs in one array, and dataLength is that
                    // array's size.
                    offset = CSWrapper.DataItemIn(ref RawData, offset, SECSII_DATA_TYPE.UINT_4_TYPE, ref dataLength, ref raw);
                    // A zero-length U4 means all variables are requested.
                    if (dataLength == 0)
                    {
                        S1F4_Reply(ulSystemBytes, RequestSV, false);
                    }
                    else
                    {
                        foreach (var id in (int[])raw)
                        {
                            RequestSV.Add(id);
                        }
                        // One ID in a bare U4 gets a bare single item back, and several get a
                        // list. For example, U4 [5] gives one item, while U4 [5 7] gives L,2.
                        S1F4_Reply(ulSystemBytes, RequestSV, RequestSV.Count == 1 ? true : false);
                    }
                }
                else
                {
                    // Any other top-level type, such as ASCII, is not a valid request.
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                }
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Builds the S1F4 body in one of three shapes. Single gives one bare item for
        /// RequestSV[0]. An empty request gives a list of every status variable whose VID_Type is
        /// 0. Otherwise it gives a list with one entry per requested ID, in request order.
        /// </summary>
        private void S1F4_Reply(int SystemBytes, List<int> RequestSV, bool Single)
        {
            object RawData = null;
            object TxData = null;
            SECSII_DATA_TYPE type;
            SV_DATA_TYPE SVtype;
            // These scratch arrays are reused for every item. longData0 has ten slots, but only
            // slot 0 is filled, and every integer item is written with a length of 1.
            long[] longData0 = new long[10];
            float[] floatData = new float[1];
            double[] doubleData = new double[1];
            int dataLength = 0;

            if (Single)
            {
                GetSV(RequestSV[0], out SVtype, out TxData);
                // SV_DATA_TYPE is cast straight to SECSII_DATA_TYPE, so the two enums must use the
                // same numeric values. A type of 0 is then treated as a list.
                type = (SECSII_DATA_TYPE)SVtype;
                if (type == 0) type = SECSII_DATA_TYPE.LIST_TYPE;

                // A variable with no value still gets an item of its declared type: an empty ASCII
                // string, 0 for F4 or F8, integer 0 for other scalar types, or an empty list.
                if (TxData == null)
                {
                    if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                    {
                        TxData = "";
                        dataLength = 0;
                    }
                    else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                    {
                        floatData[0] = 0;
                        TxData = floatData;
                        dataLength = 1;
                    }
                    else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                    {
                        doubleData[0] = 0;
                        TxData = doubleData;
                        dataLength = 1;
                    }
                    else if (type != SECSII_DATA_TYPE.LIST_TYPE)
                    {
                        longData0[0] = 0;
                        TxData = longData0;
                        dataLength = 1;
                    }
                    else
                    {
                        // List-typed items are written right away as an empty list, and the check
                        // after the branches then skips them.
                        CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                    }
                }
                else if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                {
                    // ASCII values are sent as their string form, with length in characters.
                    dataLength = TxData.ToString().Length;
                }
                else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                {
                    floatData[0] = Convert.ToSingle(TxData);
                    TxData = floatData;
                    dataLength = 1;
                }
                else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                {
                    doubleData[0] = Convert.ToDouble(TxData);
                    TxData = doubleData;
                    dataLength = 1;
                }
                else if (type == SECSII_DATA_TYPE.LIST_TYPE)
                {
                    CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                }
                else
                {
                    // All non-float scalar types go through Convert.ToInt32, so a value outside
                    // the int range throws. This method has no catch, so the exception reaches its
                    // caller.
                    longData0[0] = Convert.ToInt32(TxData);
                    TxData = longData0;
                    dataLength = 1;
                }
                // Lists were already written inside the branches. Every other type is written here
                // with the length chosen above.
                if (type != SECSII_DATA_TYPE.LIST_TYPE)
                    CSWrapper.DataItemOut(ref RawData, dataLength, type, ref TxData);

            }
            else if (RequestSV.Count == 0)
            {
                // The list header must come before its items, so a first pass counts the VID_Type
                // 0 entries in both lists. A second pass then writes them in the same order, with
                // system variables first.
                int QTY = 0;
                foreach (var sv in SystemSV_List)
                {
                    if (sv.VID_Type == 0) QTY++;
                }

                foreach (var sv in SV_List)
                {
                    if (sv.VID_Type == 0) QTY++;
                }
                // For example, three qualifying system variables and four qualifying user
                // variables give a header of L,7.
                CSWrapper.DataItemOut(ref RawData, QTY, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                for (int i = 0; i < SystemSV_List.Count; i++)
                {
                    if (SystemSV_List[i].VID_Type == 0)
                    {
                        // Here the type and value come straight from the list entry rather than
                        // through GetSV.
                        type = (SECSII_DATA_TYPE)SystemSV_List[i].Type;
                        if (type == 0) type = SECSII_DATA_TYPE.LIST_TYPE;
                        TxData = SystemSV_List[i].Value;

                        if (TxData == null)
                        {
                            if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                            {
                                TxData = "";
                                dataLength = 0;
                            }
                            else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                            {
                                floatData[0] = 0;
                                TxData = floatData;
                                dataLength = 1;
                            }
                            else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                            {
                                doubleData[0] = 0;
                                TxData = doubleData;
                                dataLength = 1;
                            }
                            else if (type != SECSII_DATA_TYPE.LIST_TYPE)
                            {
                                longData0[0] = 0;
                                TxData = longData0;
                                dataLength = 1;
                            }
                            else
                            {
                                CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                            }
                        }
                        else if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                        {
                            dataLength = TxData.ToString().Length;
                        }
                        else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                        {
                            floatData[0] = Convert.ToSingle(TxData);
                            TxData = floatData;
                            dataLength = 1;
                        }
                        else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                        {
                            doubleData[0] = Convert.ToDouble(TxData);
                            TxData = doubleData;
                            dataLength = 1;
                        }
                        else if (type == SECSII_DATA_TYPE.LIST_TYPE)
                        {
                            CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                        }
                        else
                        {
                            // The conversion reads the entry's Value, which is the same object as
                            // TxData at this point.
                            longData0[0] = Convert.ToInt32(SystemSV_List[i].Value);
                            TxData = longData0;
                            dataLength = 1;
                        }
                        if (type != SECSII_DATA_TYPE.LIST_TYPE)
                            CSWrapper.DataItemOut(ref RawData, dataLength, type, ref TxData);
                    }
                }

                // This loop repeats the system-variable encoding for the user variable list.
                for (int i = 0; i < SV_List.Count; i++)
                {
                    if (SV_List[i].VID_Type == 0)
                    {
                        type = (SECSII_DATA_TYPE)SV_List[i].Type;
                        if (type == 0) type = SECSII_DATA_TYPE.LIST_TYPE;
                        TxData = SV_List[i].Value;

                        if (TxData == null)
                        {
                            if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                            {
                                TxData = "";
                                dataLength = 0;
                            }
                            else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                            {
                                floatData[0] = 0;
                                TxData = floatData;
                                dataLength = 1;
                            }
                            else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                            {
                                doubleData[0] = 0;
                                TxData = doubleData;
                                dataLength = 1;
                            }
                            else if (type != SECSII_DATA_TYPE.LIST_TYPE)
                            {
                                longData0[0] = 0;
                                TxData = longData0;
                                dataLength = 1;
                            }
                            else
                            {
                                CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                            }
                        }
                        else if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                        {
                            dataLength = TxData.ToString().Length;
                        }
                        else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                        {
                            floatData[0] = Convert.ToSingle(TxData);
                            TxData = floatData;
                            dataLength = 1;
                        }
                        else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                        {
                            doubleData[0] = Convert.ToDouble(TxData);
                            TxData = doubleData;
                            dataLength = 1;
                        }
                        else if (type == SECSII_DATA_TYPE.LIST_TYPE)
                        {
                            CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                        }
                        else
                        {
                            longData0[0] = Convert.ToInt32(SV_List[i].Value);
                            TxData = longData0;
                            dataLength = 1;
                        }
                        if (type != SECSII_DATA_TYPE.LIST_TYPE)
                            CSWrapper.DataItemOut(ref RawData, dataLength, type, ref TxData);
                    }
                }

            }
            else
            {
                // The header count equals the number of requested IDs, and each ID adds exactly
                // one top-level item below, either a scalar or a nested list.
                CSWrapper.DataItemOut(ref RawData, RequestSV.Count, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                for (int i = 0; i < RequestSV.Count; i++)
                {
                    // Each ID is resolved through GetSV, which supplies both the value and the
                    // declared type.
                    GetSV(RequestSV[i], out SVtype, out TxData);
                    type = (SECSII_DATA_TYPE)SVtype;
                    if (type == 0) type = SECSII_DATA_TYPE.LIST_TYPE;

                    if (TxData == null)
                    {
                        if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                        {
                            TxData = "";
                            dataLength = 0;
                        }
                        else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                        {
                            floatData[0] = 0;
                            TxData = floatData;
                            dataLength = 1;
                        }
                        else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                        {
                            doubleData[0] = 0;
                            TxData = doubleData;
                            dataLength = 1;
                        }
                        else if (type != SECSII_DATA_TYPE.LIST_TYPE)
                        {
                            longData0[0] = 0;
                            TxData = longData0;
                            dataLength = 1;
                        }
                        else
                        {
                            CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                        }
                    }
                    else if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                    {
                        dataLength = TxData.ToString().Length;
                    }
                    else if (type == SECSII_DATA_TYPE.LIST_TYPE)
                    {
                        // A list-typed ID that is defined in LIST_SV expands to a nested list of
                        // its member values. Otherwise, a list-typed system variable is encoded
                        // from its own value.
                        if (LIST_SV.Exists(item => item.ID == RequestSV[i]))
                        {
                            foreach (var ListSV in LIST_SV)
                            {
                                if (ListSV.ID == RequestSV[i])
                                {
                                    // The nested header carries the member count. A member that is
                                    // itself list-typed is written as an empty list rather than
                                    // expanded further.
                                    CSWrapper.DataItemOut(ref RawData, ListSV.SVIDs.Count, type, ref TxData);
                                    foreach (var lv in ListSV.SVIDs)
                                    {
                                        // Each member sends its own value.
                                        GetSV(lv, out SVtype, out TxData);
                                        type = (SECSII_DATA_TYPE)SVtype;
                                        if (type == 0) type = SECSII_DATA_TYPE.LIST_TYPE;

                                        if (TxData == null)
                                        {
                                            if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                                            {
                                                TxData = "";
                                                dataLength = 0;
                                            }
                                            else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                                            {
                                                floatData[0] = 0;
                                                TxData = floatData;
                                                dataLength = 1;
                                            }
                                            else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                                            {
                                                doubleData[0] = 0;
                                                TxData = doubleData;
                                                dataLength = 1;
                                            }
                                            else if (type != SECSII_DATA_TYPE.LIST_TYPE)
                                            {
                                                longData0[0] = 0;
                                                TxData = longData0;
                                                dataLength = 1;
                                            }
                                            else
                                            {
                                                CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                                            }
                                        }
                                        else if (type == SECSII_DATA_TYPE.ASCII_TYPE)
                                        {
                                            dataLength = TxData.ToString().Length;
                                        }
                                        else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                                        {
                                            floatData[0] = Convert.ToSingle(TxData);
                                            TxData = floatData;
                                            dataLength = 1;
                                        }
                                        else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                                        {
                                            doubleData[0] = Convert.ToDouble(TxData);
                                            TxData = doubleData;
                                            dataLength = 1;
                                        }
                                        else if (type == SECSII_DATA_TYPE.LIST_TYPE)
                                        {
                                            CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                                        }
                                        else
                                        {
                                            longData0[0] = Convert.ToInt32(TxData);
                                            TxData = longData0;
                                            dataLength = 1;
                                        }
                                        if (type != SECSII_DATA_TYPE.LIST_TYPE)
                                            CSWrapper.DataItemOut(ref RawData, dataLength, type, ref TxData);
                                    }
                                    // The member loop overwrites type, so it is set back to
                                    // LIST_TYPE here. This makes the check after the branches skip
                                    // writing one more item.
                                    type = SECSII_DATA_TYPE.LIST_TYPE;
                                    break;
                                }
                            }
                        }
                        else if (SystemSV_List.Exists(item => item.ID == RequestSV[i]))
                        {
                            int parInt;
                            bool result;

                            // Only the first system variable with the requested ID is used.
                            for (int j = 0; j < SystemSV_List.Count; j++)
                            {
                                if (RequestSV[i] == SystemSV_List[j].ID)
                                {
                                    // For a list-typed system variable, a value that parses as an
                                    // integer is sent as a list of one U4. Otherwise it must be an
                                    // int[], and each element is sent as its own one-element U4.
                                    result = int.TryParse(TxData.ToString(), out parInt);
                                    if (result)
                                    {
                                        TxData = parInt;
                                        // For example, a value of "7" becomes L,1 holding U4 7.
                                        CSWrapper.DataItemOut(ref RawData, 1, type, ref TxData);
                                        longData0[0] = parInt;
                                        TxData = longData0;
                                        CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref TxData);
                                        break;
                                    }

                                    // A value that does not parse is cast to int[], so any other
                                    // type throws here. For example, {3, 4} gives L,2 holding U4 3
                                    // and U4 4.
                                    int[] values = (int[])TxData;
                                    CSWrapper.DataItemOut(ref RawData, values.Length, type, ref TxData);
                                    foreach (var value in values)
                                    {
                                        longData0[0] = value;
                                        TxData = longData0;
                                        CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref TxData);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else if (type == SECSII_DATA_TYPE.FT_4_TYPE)
                    {
                        floatData[0] = Convert.ToSingle(TxData);
                        TxData = floatData;
                        dataLength = 1;
                    }
                    else if (type == SECSII_DATA_TYPE.FT_8_TYPE)
                    {
                        doubleData[0] = Convert.ToDouble(TxData);
                        TxData = doubleData;
                        dataLength = 1;
                    }
                    else if (type == SECSII_DATA_TYPE.LIST_TYPE)
                    {
                        CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                    }
                    else
                    {
                        longData0[0] = Convert.ToInt32(TxData);
                        TxData = longData0;
                        dataLength = 1;
                    }
                    if (type != SECSII_DATA_TYPE.LIST_TYPE)
                        CSWrapper.DataItemOut(ref RawData, dataLength, type, ref TxData);
                }
            }
            // The buffer is sent as the S1F4 reply under the request's system bytes.
            RaiseEvent(0, 1, 4, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }

        /// <summary>
        /// Reads the peer's S1F2 reply. In passive connect mode the body must be an empty list.
        /// Otherwise it must be a two-item list whose ASCII items are the model name and then the
        /// software revision.
        /// </summary>
        private PROCESS_MSG_RESULT S1F2_Rcv(object RawData)
        {
            int dataLength = 0;
            int offset = 0;
            object raw = null;

            SECSII_DATA_TYPE type = CSWrapper.GetDataItemType(ref RawData, offset);
            if (type == SECSII_DATA_TYPE.LIST_TYPE)
            {
                offset = CSWrapper.DataItemIn(ref RawData, offset, SECSII_DATA_TYPE.LIST_TYPE, ref dataLength, ref raw);
                // Each side expects the opposite shape from the one its own S1F2_Reply sends in
                // the same mode.
                if (CSWrapper.HSMS_Connect_Mode == HSMS_COMM_MODE.HSMS_PASSIVE_MODE)
                {
                    if (dataLength != 0)
                        return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                }
                else
                {
                    if (dataLength != 2)
                        return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                    // The first ASCII item is stored both as the MDLN status variable and in the
                    // modelName cache that S1F2_Reply reads.
                    offset = CSWrapper.DataItemIn(ref RawData, offset, SECSII_DATA_TYPE.ASCII_TYPE, ref dataLength, ref raw);
                    UpdateSV((int)structSV.MDLN, raw);
                    modelName = raw.ToString();
                    // The second ASCII item is the software revision, stored in the same two
                    // places.
                    offset = CSWrapper.DataItemIn(ref RawData, offset, SECSII_DATA_TYPE.ASCII_TYPE, ref dataLength, ref raw);
                    UpdateSV((int)structSV.SOFTREV, raw);
                    SoftRev = raw.ToString();
                }

            }
            else
            {
                // A body that is not a list is rejected without reading further.
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Accepts only a list of U4 items, and each one is expected to hold an ID. An empty list
        /// asks for every entry in SV_List. A non-list body, or any exception, gives ILLEGAL_DATA.
        /// </summary>
        private PROCESS_MSG_RESULT S1F11_SV_NameListRequest(int ulSystemBytes, object RawData)
        {
            try
            {
                int dataLength = 0;
                int offset = 0;
                object raw = null;
                object type = null;
                List<int> RequestSV = new List<int>();

                SECSII_DATA_TYPE RawDataType = CSWrapper.GetDataItemType(ref RawData, offset);
                if (RawDataType == SECSII_DATA_TYPE.LIST_TYPE)
                {
                    offset = CSWrapper.DataItemIn(ref RawData, offset, SECSII_DATA_TYPE.LIST_TYPE, ref dataLength, ref type);
                    // The count is copied into loop because DataItemIn overwrites dataLength on
                    // each element.
                    for (int loop = dataLength, i = 0; i < loop; i++)
                    {
                        RawDataType = CSWrapper.GetDataItemType(ref RawData, offset);
                        if (RawDataType != SECSII_DATA_TYPE.UINT_4_TYPE)
                            return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                        offset = CSWrapper.DataItemIn(ref RawData, offset, SECSII_DATA_TYPE.UINT_4_TYPE, ref dataLength, ref raw);
                        // Only the first value of each U4 is kept, and extra values are ignored.
                        // An empty U4 makes the index throw, and the catch turns that into
                        // ILLEGAL_DATA.
                        RequestSV.Add(((int[])raw)[0]);
                    }
                }
                else
                {
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                }
                // The reply is built only after the whole request parsed without error.
                S1F12_Reply(ulSystemBytes, RequestSV);
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }

        /// <summary>
        /// Each entry is a three-item list: the ID as U4, the name as ASCII and the unit as ASCII.
        /// For example, ID 1001 named "Temp" with unit "C" gives L,3 holding U4 1001, A "Temp" and
        /// A "C".
        /// </summary>
        private void S1F12_Reply(int SystemBytes, List<int> RequestSV)
        {
            object RawData = null;
            object TxData = null;
            long[] data = new long[1];

            // The count in the list header is written before matching. An unknown requested ID
            // gets an entry with an empty name and unit, so the header counts every entry.
            CSWrapper.DataItemOut(ref RawData, RequestSV.Count == 0 ? SV_List.Count : RequestSV.Count, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
            // An empty request lists every entry in SV_List, and SystemSV_List is not included.
            if (RequestSV.Count == 0)
            {
                foreach (var s in SV_List)
                {
                    CSWrapper.DataItemOut(ref RawData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                    data[0] = s.ID;
                    TxData = data;
                    CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref TxData);
                    TxData = s.Name;
                    CSWrapper.DataItemOut(ref RawData, s.Name.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref TxData);
                    TxData = s.Unit;
                    // A null unit is sent as a zero-length ASCII item. The name has no such check.
                    CSWrapper.DataItemOut(ref RawData, s.Unit == null ? 0 : s.Unit.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref TxData);
                }
            }
            else
            {
                // Entries follow the request order, and an ID requested twice appears twice.
                foreach (var id in RequestSV)
                {
                    foreach (var s in SV_List)
                    {
                        if (s.ID == id)
                        {
                            CSWrapper.DataItemOut(ref RawData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                            data[0] = id;
                            TxData = data;
                            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref TxData);
                            TxData = s.Name;
                            CSWrapper.DataItemOut(ref RawData, s.Name.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref TxData);
                            TxData = s.Unit;
                            CSWrapper.DataItemOut(ref RawData, s.Unit == null ? 0 : s.Unit.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref TxData);
                            break;
                        }
                    }
                    // Only SV_List is searched, so an ID held only in SystemSV_List also gets this
                    // empty entry.
                    if (!SV_List.Exists(item => item.ID == id))
                    {
                        CSWrapper.DataItemOut(ref RawData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref TxData);
                        data[0] = id;
                        TxData = data;
                        CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref TxData);
                        TxData = "";
                        CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.ASCII_TYPE, ref TxData);
                        CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.ASCII_TYPE, ref TxData);
                    }
                }
            }
            // The finished buffer goes out as the S1F12 reply under the request's system bytes.
            RaiseEvent(0, 1, 12, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }
        #endregion

    }
}

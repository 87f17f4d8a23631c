/*
 * Loads the host's GEM settings from GEM_Para.ini and then its process-program definitions from
 * DefinePP.csv. It also keeps spooled SECS messages in a Spool_Data folder, where each message is
 * a header .ini file plus a raw body file of the same name, and Spool_State.ini holds eight
 * counters by line position. Spool_Initialize and ReadSpoolData read that folder into SpoolConfig
 * and SpoolArray. The two reset methods resend or discard what SpoolArray holds, delete its files
 * and rewrite Spool_State.ini in the same eight-line layout. Alarm reports and terminal messages
 * are thin wrappers over the S5F1 and S10F1 senders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
#pragma warning disable 1591

namespace LANNONIX
{
    public partial class GemHost
    {
        /// <summary>
        /// Sends an S5F1 report only for alarms found in AL_List with Enable equal to 1. A set
        /// alarm goes out with code 128 and a cleared one with 0, using the alarm text stored in
        /// the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AlarmReportSend(int ID, bool Trigger)
        {
            GemHost.structALID structAlid = new GemHost.structALID()
            {
                ID = ID
            };
            // List.BinarySearch is only reliable when AL_List stays sorted in the order the
            // element type's default comparison defines. A negative index means the ID is unknown,
            // and the method then sends nothing.
            int index = this.AL_List.BinarySearch(structAlid);
            if (index < 0 || this.AL_List[index].Enable != 1)
                return;
            this.S5F1_AlarmReportSend(ID, Trigger ? 128 : 0, this.AL_List[index].Text);
        }

        /// <summary>
        /// Stores the S10F1 result, cast to int, in g_lOperationResult, so callers read the outcome
        /// there rather than from a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendTerminalMsg(string msg) => this.g_lOperationResult = (int)this.S10F1_TerminalRequest(msg);

        /// <summary>
        /// Returns 101 when GEM_Para.ini is missing from DirPath, and otherwise the 0 or 1 from
        /// ReadDefineProcessProgram. Enum.Parse throws on text that names no SECSII_DATA_TYPE
        /// member, and nothing here catches it, so the exception reaches the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ReadGemConfig(string DirPath)
        {
            if (!File.Exists(string.Format("{0}\\GEM_Para.ini", DirPath)))
                return 101;
            IniFile gemIni = new IniFile(DirPath, "GEM_Para.ini");
            // Each flag is true only when its value is exactly "1". Any other text, including an
            // empty value, makes it false.
            this.GemConfig.Config.EstCommunication = gemIni.GetIni("Config", "EstCommunication") == "1";
            this.GemConfig.Config.Control = gemIni.GetIni("Config", "Control") == "1";
            this.GemConfig.Config.DynamicEvRepCfg = gemIni.GetIni("Config", "DynamicEvRepCfg") == "1";
            this.GemConfig.Config.VarDataCollect = gemIni.GetIni("Config", "VarDataCollect") == "1";
            this.GemConfig.Config.TraceDataCollect = gemIni.GetIni("Config", "TraceDataCollect") == "1";
            this.GemConfig.Config.StatusDataCollect = gemIni.GetIni("Config", "StatusDataCollect") == "1";
            this.GemConfig.Config.Alarm = gemIni.GetIni("Config", "Alarm") == "1";
            this.GemConfig.Config.EqpConstants = gemIni.GetIni("Config", "EqpConstants") == "1";
            this.GemConfig.Config.ProcessProgram = gemIni.GetIni("Config", "ProcessProgram") == "1";
            this.GemConfig.Config.EqpTerminal = gemIni.GetIni("Config", "EqpTerminal") == "1";
            this.GemConfig.Config.Clock = gemIni.GetIni("Config", "Clock") == "1";
            this.GemConfig.Config.LimitsMonitoring = gemIni.GetIni("Config", "LimitsMonitoring") == "1";
            this.GemConfig.Config.Spooling = gemIni.GetIni("Config", "Spooling") == "1";
            this.GemConfig.Config.Event = gemIni.GetIni("Config", "Event") == "1";
            this.GemConfig.Config.VID_Sorting = gemIni.GetIni("Config", "VID_Sorting") == "1";
            this.GemConfig.Config.VValueFillSpaceChar = gemIni.GetIni("Config", "VValueFillSpaceChar") == "1";
            this.GemConfig.ProcessProgram.PPFilePath = gemIni.GetIni("ProcessProgram", "PPFilePath");
            // When the value contains CurrentDir, the first 12 characters are dropped (the 10 of
            // the marker plus two more), and the rest is appended to the working directory after a
            // backslash. For example, a 20-character value keeps its last 8 characters.
            if (this.GemConfig.ProcessProgram.PPFilePath.Contains("CurrentDir"))
            {
                int num = "CurrentDir".Length + 2;
                int length = this.GemConfig.ProcessProgram.PPFilePath.Length - num;
                string str = this.GemConfig.ProcessProgram.PPFilePath.Substring(num, length);
                this.GemConfig.ProcessProgram.PPFilePath = string.Format("{0}\\{1}", Environment.CurrentDirectory, str);
            }
            this.GemConfig.ProcessProgram.PPExtName = gemIni.GetIni("ProcessProgram", "PPExtName");
            this.GemConfig.ProcessProgram.PPIDWithExtName = gemIni.GetIni("ProcessProgram", "PPIDWithExtName") == "1";
            this.GemConfig.ProcessProgram.PPBODYFormat = (SECSII_DATA_TYPE)Enum.Parse(typeof(SECSII_DATA_TYPE), gemIni.GetIni("ProcessProgram", "PPBODYFormat"));
            this.GemConfig.ProcessProgram.PPFormat = gemIni.GetIni("ProcessProgram", "PPFormat");
            this.GemConfig.ProcessProgram.PParmRangeCheck = gemIni.GetIni("ProcessProgram", "PParmRangeCheck") == "1";
            this.GemConfig.ProcessProgram.PPIDLimitUseNumeric = gemIni.GetIni("ProcessProgram", "PPIDLimitUseNumeric") == "1";
            this.GemConfig.ProcessProgram.PPOverwriteEnable = gemIni.GetIni("ProcessProgram", "PPOverwriteEnable") == "1";
            this.GemConfig.ProcessProgram.PPDeleteDisable = gemIni.GetIni("ProcessProgram", "PPDeleteDisable") == "1";
            // The key is read under the spelling PPDuplicateCehck, so an ini entry must use that
            // exact name.
            this.GemConfig.ProcessProgram.PPDuplicateCheck = gemIni.GetIni("ProcessProgram", "PPDuplicateCehck") == "1";
            this.GemConfig.Alarm = (SECSII_DATA_TYPE)Enum.Parse(typeof(SECSII_DATA_TYPE), gemIni.GetIni("Alarm", "ALCD"));
            this.GemConfig.AutoLoadDefaultReport = gemIni.GetIni("DefaultReport", "AutoLoadDefaultReport") == "1";
            this.GemConfig.CheckDeviceID = gemIni.GetIni("Config", "CheckDeviceID") == "1";
            // Unknown or missing names fall back to UTF-8. The encoding has to be set before the
            // call below, because DefinePP.csv is read with it.
            string ini = gemIni.GetIni("Encoding", "TextEncoding");
            if (ini == "ANSI")
                this.GemConfig.TextEncoding = System.Text.Encoding.Default;
            else if (ini == "Unicode")
                this.GemConfig.TextEncoding = System.Text.Encoding.Unicode;
            else if (ini == "ASCII")
                this.GemConfig.TextEncoding = System.Text.Encoding.ASCII;
            else if (ini == "UTF_32")
                this.GemConfig.TextEncoding = System.Text.Encoding.UTF32;
            else if (ini == "UTF_7")
                this.GemConfig.TextEncoding = System.Text.Encoding.UTF7;
            else
                this.GemConfig.TextEncoding = System.Text.Encoding.UTF8;
            // DefinePP.csv is looked up under IniPath, not DirPath.
            return this.ReadDefineProcessProgram();
        }

        /// <summary>
        /// Returns 0 on success and 1 when the file is missing or any line fails to parse.
        /// Definitions added before a failure stay in DefinePP_List, and the list is never cleared,
        /// so repeated calls append.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ReadDefineProcessProgram()
        {
            try
            {
                string path = string.Format("{0}\\{1}", this.IniPath, "DefinePP.csv");
                if (File.Exists(path))
                {
                    GemHost.structDefinePP structDefinePp = null;
                    string[] strArray = File.ReadAllLines(path, this.GemConfig.TextEncoding);
                    // Counts the parameter lines still owed to the current definition. While it is
                    // nonzero, every line, even one containing Define, is read as a parameter
                    // line.
                    int num = 0;
                    for (int index = 0; index < strArray.Length; ++index)
                    {
                        string str1 = strArray[index];
                        // Blank lines, lines holding '#' anywhere, and lines without a comma are
                        // skipped.
                        if (str1 != "" && !str1.Contains("#") && str1.Contains(','))
                        {
                            if (str1.Contains("Define") && num == 0)
                            {
                                structDefinePp = new GemHost.structDefinePP();
                                string[] strArray1 = str1.Split(',');
                                // The bracket indexes come from the first field, which begins
                                // str1, so they are also valid positions in str1. For example,
                                // "[Recipe],1,3,desc" gives CCODE_NAME Recipe, CCODE 1 and Qty 3,
                                // and three parameter lines must follow.
                                int num1 = strArray1[0].IndexOf('[') + 1;
                                int num2 = strArray1[0].LastIndexOf(']');
                                structDefinePp.CCODE_NAME = str1.Substring(num1, num2 - num1);
                                // A header with fewer than four fields throws here or below, and
                                // the catch turns that into a return of 1.
                                if (!int.TryParse(strArray1[1], out structDefinePp.CCODE))
                                    return 1;
                                if (!int.TryParse(strArray1[2], out structDefinePp.Qty))
                                    return 1;
                                structDefinePp.Comment = strArray1[3];
                                num = structDefinePp.Qty;
                            }
                            else
                            {
                                // A parameter line must have exactly five fields: name, type, min,
                                // max and comment. A parameter line before any header finds
                                // structDefinePp null, and that also ends as a return of 1.
                                string[] strArray2 = str1.Split(',');
                                if (strArray2.Length == 5)
                                {
                                    structDefinePp.PParm.PParmName = strArray2[0].Trim();
                                    // The type text names a SECSII_DATA_TYPE member.
                                    structDefinePp.PParm.TYPE = (SECSII_DATA_TYPE)Enum.Parse(typeof(SECSII_DATA_TYPE), strArray2[1].Trim());
                                    // ASCII and BOOLEAN parameters carry no range, floating types
                                    // parse floats, and every other type parses integers.
                                    if (structDefinePp.PParm.TYPE == SECSII_DATA_TYPE.ASCII_TYPE || structDefinePp.PParm.TYPE == SECSII_DATA_TYPE.BOOLEAN_TYPE)
                                    {
                                        structDefinePp.PParm.Min = null;
                                        structDefinePp.PParm.Max = null;
                                    }
                                    else if (structDefinePp.PParm.TYPE == SECSII_DATA_TYPE.FT_4_TYPE || structDefinePp.PParm.TYPE == SECSII_DATA_TYPE.FT_8_TYPE)
                                    {
                                        structDefinePp.PParm.Min = float.Parse(strArray2[2].Trim());
                                        structDefinePp.PParm.Max = float.Parse(strArray2[3].Trim());
                                    }
                                    else
                                    {
                                        structDefinePp.PParm.Min = int.Parse(strArray2[2].Trim());
                                        structDefinePp.PParm.Max = int.Parse(strArray2[3].Trim());
                                    }
                                    structDefinePp.PParm.Comment = strArray2[4].Trim();
                                    structDefinePp.Params.Add(structDefinePp.PParm);
                                    --num;
                                }
                                else
                                    return 1;
                            }
                            // A definition is added once its last parameter is read. A header
                            // declaring Qty 0 is added at once with no parameters.
                            if (num == 0)
                                this.DefinePP_List.Add(structDefinePp);
                        }
                    }
                }
                else
                    return 1;
            }
            catch (Exception)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on success and 120 on any exception, keeping whatever fields were already set.
        /// FuncAllow is not cleared first, so repeated calls append.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int Spool_Initialize()
        {
            try
            {
                string path1 = string.Format("{0}\\Spool_Data\\", this.IniPath);
                string[] strArray1 = File.ReadAllLines(path1 + "Spool_State.ini");
                for (int index = 0; index < strArray1.Length; ++index)
                {
                    // Each line's value is the trimmed text after its last ']', so "[Total] 5"
                    // yields 5. Values are assigned by line position, in the order
                    // ResetAllSpoolData writes them, and lines past the eighth are ignored.
                    string str = strArray1[index].Substring(strArray1[index].LastIndexOf(']') + 1).Trim();
                    if (index == 0)
                        this.SpoolConfig.Status.State = int.Parse(str);
                    else if (index == 1)
                        this.SpoolConfig.Status.InputPointer = int.Parse(str);
                    else if (index == 2)
                        this.SpoolConfig.Status.OutP = int.Parse(str);
                    else if (index == 3)
                        this.SpoolConfig.Status.CountActual = int.Parse(str);
                    else if (index == 4)
                        this.SpoolConfig.Status.CountTotal = int.Parse(str);
                    else if (index == 5)
                        this.SpoolConfig.Status.StartTime = str;
                    else if (index == 6)
                        this.SpoolConfig.Status.FullTime = str;
                    else if (index == 7)
                        this.SpoolConfig.Status.FullFlag = int.Parse(str);
                }
                string[] strArray2 = File.ReadAllLines(path1 + "Spool_Condition.ini");
                for (int index = 0; index < strArray2.Length; ++index)
                {
                    // Only lines containing SF: and no '#' define an allowed stream and function.
                    if (!strArray2[index].Contains("#") && strArray2[index].Contains("SF:"))
                    {
                        GemHost.structSpoolConfig.structFuncAllow structFuncAllow;
                        // The stream lies between the first and last space, and the function lies
                        // after the last space. For "SF: 6 11", the spaces sit at 3 and 5, giving
                        // " 6" and " 11", which int.Parse reads as 6 and 11. A line with a single
                        // space yields an empty stream text, which throws and makes the method
                        // return 120.
                        int num1 = strArray2[index].IndexOf(' ');
                        int num2 = strArray2[index].LastIndexOf(' ');
                        structFuncAllow.StreamNumber = int.Parse(strArray2[index].Substring(num1, num2 - num1));
                        structFuncAllow.FunctionNumber = int.Parse(strArray2[index].Substring(num2, strArray2[index].Length - num2));
                        this.SpoolConfig.FuncAllow.Add(structFuncAllow);
                    }
                }
            }
            catch (Exception)
            {
                return 120;
            }
            return 0;
        }

        /// <summary>
        /// Loads spooled messages into SpoolArray, replacing its contents. There is no catch here,
        /// so a missing folder, an unreadable file or a bad number reaches the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadSpoolData()
        {
            string str1 = string.Format("{0}\\Spool_Data\\", this.IniPath);
            string[] files = Directory.GetFiles(str1);
            string[] strArray = File.ReadAllLines(str1 + "Spool_State.ini");
            // The message count is the fifth line of the state file, read as Spool_Initialize
            // reads it: the trimmed text after the last ']'.
            int num = int.Parse(strArray[4].Substring(strArray[4].LastIndexOf(']') + 1).Trim());
            this.SpoolArray.Clear();
            int index = 0;
            foreach (string path in files)
            {
                string extension = Path.GetExtension(path);
                // index advances only on a match, so Spool_0.ini must be enumerated before
                // Spool_1.ini and so on. A file met before its turn is skipped. The test is a
                // substring check, so for example Spool_10.ini also satisfies "Spool_1".
                if (path.Contains("Spool_" + index) && extension == ".ini")
                {
                    ++index;
                    GemHost.structSpoolData structSpoolData = new GemHost.structSpoolData();
                    structSpoolData.FileName = Path.GetFileNameWithoutExtension(path);
                    string[] strArray1 = File.ReadAllLines(path);
                    foreach (string str2 in strArray1)
                    {
                        // Header fields are read from fixed prefix lengths: 3 for "S: " and "F: ",
                        // 7 for "W bit: " and 8 for "Length: ".
                        if (str2.Contains("S: ") && str2.Length > 3)
                            structSpoolData.StreamNumber = int.Parse(str2.Substring(3));
                        else if (str2.Contains("F: ") && str2.Length > 3)
                            structSpoolData.FunctionNumber = int.Parse(str2.Substring(3));
                        else if (str2.Contains("W bit: ") && str2.Length > 7)
                            structSpoolData.W_Bit = int.Parse(str2.Substring(7));
                        else if (str2.Contains("Length: ") && str2.Length > 8)
                            structSpoolData.Length = int.Parse(str2.Substring(8));
                    }
                    // The message body lives in a file with the same name minus .ini. Exactly
                    // Length bytes are read from it, or fewer if the file is shorter.
                    string path1 = string.Format("{0}{1}", str1, Path.GetFileNameWithoutExtension(path));
                    using (FileStream input = File.Open(path1, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader binaryReader = new BinaryReader(input))
                        {
                            structSpoolData.RawData = binaryReader.ReadBytes(structSpoolData.Length);
                            this.SpoolArray.Add(structSpoolData);
                        }
                    }
                    if (num == index)
                        break;
                }
            }
        }

        /// <summary>
        /// With both flags false, every spooled message is resent and the spool is then wiped.
        /// Request alone resends but keeps all files and counters. Purge alone deletes without
        /// sending. Both true does nothing. Exceptions are swallowed, so a failure can leave some
        /// files deleted and the state unreset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetAllSpoolData(bool Request = false, bool Purge = false)
        {
            try
            {
                string str1 = string.Format("{0}\\Spool_Data\\", this.IniPath);
                for (int index = 0; index < this.SpoolArray.Count; ++index)
                {
                    // Unless purged, every message is resent with the current g_SystemBytes, in
                    // the order held in SpoolArray.
                    if (!Purge)
                        this.RaiseEvent(0, this.SpoolArray[index].StreamNumber, this.SpoolArray[index].FunctionNumber, this.SpoolArray[index].W_Bit, this.g_SystemBytes, this.SpoolArray[index].RawData, this.SpoolArray[index].RawData.Length);
                    // File.Delete does not throw when the file is already gone, so deleting a
                    // message twice is harmless.
                    if (!Request)
                    {
                        File.Delete(string.Format("{0}{1}.ini", str1, this.SpoolArray[index].FileName));
                        File.Delete(string.Format("{0}{1}", str1, this.SpoolArray[index].FileName));
                    }
                }
                if (!Request)
                {
                    // Rewrites the eight lines in the order Spool_Initialize reads them back by
                    // position.
                    string path = str1 + "Spool_State.ini";
                    File.Delete(path);
                    using (StreamWriter streamWriter = new StreamWriter(path))
                    {
                        streamWriter.WriteLine("[State] 0");
                        streamWriter.WriteLine("[InP] 0");
                        streamWriter.WriteLine("[OutP] 0");
                        streamWriter.WriteLine("[Actual] 0");
                        streamWriter.WriteLine("[Total] 0");
                        streamWriter.WriteLine("[StartTime] null");
                        streamWriter.WriteLine("[FullTime] null");
                        streamWriter.WriteLine("[FullFlag] 0");
                    }
                    this.SpoolWriteCount = 0;
                    this.SpoolConfig.Status.State = 0;
                    this.SpoolConfig.Status.InputPointer = 0;
                    this.SpoolConfig.Status.OutP = 0;
                    this.SpoolConfig.Status.CountActual = this.SpoolWriteCount;
                    this.SpoolConfig.Status.CountTotal = this.SpoolWriteCount;
                    this.SpoolConfig.Status.StartTime = "null";
                    this.SpoolConfig.Status.FullTime = "null";
                    // Pushes the cleared counters and times into the status variables so that
                    // reported values match the emptied spool.
                    this.UpdateSV((int)structSV.SpoolState, this.SpoolConfig.Status.State);
                    this.UpdateSV((int)structSV.SpoolCountActual, this.SpoolConfig.Status.CountActual);
                    this.UpdateSV((int)structSV.SpoolCountTotal, this.SpoolConfig.Status.CountTotal);
                    this.UpdateSV((int)structSV.SpoolStartTime, this.SpoolConfig.Status.StartTime);
                    this.UpdateSV((int)structSV.SpoolFullTime, this.SpoolConfig.Status.FullTime);
                    this.SpoolArray.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends and deletes only spooled messages whose stream matches an entry and whose function
        /// is in that entry's list. Each is sent with system bytes 0, and each match lowers
        /// SpoolWriteCount by one. A function repeated in a list matches twice, so it is sent twice
        /// and counted down twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetSpoolData(List<GemHost.structResetSpooling> SF)
        {
            try
            {
                int num1 = 0;
                string path1 = string.Format("{0}\\Spool_Data\\", this.IniPath);
                foreach (GemHost.structResetSpooling structResetSpooling in SF)
                {
                    for (int index1 = 0; index1 < this.SpoolArray.Count; ++index1)
                    {
                        if (this.SpoolArray[index1].StreamNumber == structResetSpooling.Stream)
                        {
                            for (int index2 = 0; index2 < structResetSpooling.Function.Count; ++index2)
                            {
                                if (structResetSpooling.Function[index2] == this.SpoolArray[index1].FunctionNumber)
                                {
                                    this.RaiseEvent(0, this.SpoolArray[index1].StreamNumber, this.SpoolArray[index1].FunctionNumber, this.SpoolArray[index1].W_Bit, num1, this.SpoolArray[index1].RawData, this.SpoolArray[index1].RawData.Length);
                                    File.Delete(string.Format("{0}{1}.ini", path1, this.SpoolArray[index1].FileName));
                                    File.Delete(string.Format("{0}{1}", path1, this.SpoolArray[index1].FileName));
                                    --this.SpoolWriteCount;
                                }
                            }
                        }
                    }
                }
                // The state file keeps the current State, resets both pointers and the times, and
                // records the remaining SpoolWriteCount as both the Actual and Total counts. Any
                // exception in this method is swallowed.
                string path2 = path1 + "Spool_State.ini";
                if (File.Exists(path2))
                    File.Delete(path2);
                using (StreamWriter streamWriter = new StreamWriter(path2))
                {
                    streamWriter.WriteLine(string.Format("[State] {0}", this.SpoolConfig.Status.State));
                    streamWriter.WriteLine("[InP] 0");
                    streamWriter.WriteLine("[OutP] 0");
                    streamWriter.WriteLine(string.Format("[Actual] {0}", this.SpoolWriteCount));
                    streamWriter.WriteLine(string.Format("[Total] {0}", this.SpoolWriteCount));
                    streamWriter.WriteLine("[StartTime] null");
                    streamWriter.WriteLine("[FullTime] null");
                    streamWriter.WriteLine("[FullFlag] 0");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

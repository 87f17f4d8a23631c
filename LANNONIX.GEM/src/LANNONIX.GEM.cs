/*
 * Reads GEM settings from text files under IniPath\GEM into lists of events, alarms, reports and
 * equipment constants (ECs), and reads or changes the loaded values at run time. event_info.xml
 * extends the event and report lists through "<Event id,count" and "<Report id,count" headers,
 * each followed by count lines that hold one ID each. Run-time lookups pick the normal list for
 * IDs above 100 and the System list otherwise. Most of them use List.BinarySearch, so an entry is
 * found only while its list stays sorted by its element type's comparison. An accepted EC change
 * is written to a five-digit-named .txt file that Load_ECID reads back on its next run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

namespace LANNONIX
{
    public partial class GemHost
    {
        /// <summary>
        /// Fills Event_List, or SystemEvent_List when SystemEvent is true, from event.xml or
        /// system_event.xml, whose lines read "name,id". For each event it re-reads event_info.xml
        /// in full and gathers the report IDs listed under every "&lt;Event" header with the same
        /// ID. A second pass over event_info.xml then merges further report lists. It appends
        /// events above 100 that are not yet in Event_List, or fills a system event of 100 or less
        /// that has no report IDs. Any exception ends the load and is logged, and the list keeps
        /// whatever was added before it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Load_CEID(bool SystemEvent = false)
        {
            try
            {
                string path;
                //load event id
                path = string.Format(@"{0}\GEM\{1}.xml", IniPath, SystemEvent ? "system_event" : "event");
                // The target list is cleared only when this file exists; a missing file leaves the
                // earlier contents in place and is logged at the final else.
                if (File.Exists(path))
                {
                    if (SystemEvent)
                    {
                        if (SystemEvent_List.Count > 0)
                        {
                            SystemEvent_List.Clear();
                        }
                    }
                    else
                    {
                        if (Event_List.Count > 0)
                        {
                            Event_List.Clear();
                        }
                    }
                    string[] EVNT = File.ReadAllLines(path, GemConfig.TextEncoding);
                    foreach (string LINE in EVNT)
                    {
                        // Any line containing "//" anywhere is skipped whole, so a name cannot
                        // contain that pair; empty lines are skipped next.
                        if (!LINE.Contains("//"))
                        {
                            if (LINE != "")
                            {
                                // ITEM[0] is the name and ITEM[1] the ID. A line without a comma
                                // throws at ITEM[1], which reaches the outer catch and stops the
                                // load. An ID that does not parse is kept as 0.
                                string[] ITEM = LINE.Split(',');
                                structCEID structEvent = new structCEID();
                                structEvent.Name = ITEM[0];
                                Int32.TryParse(ITEM[1], out structEvent.ID);

                                // event_info.xml is opened again for every event line, so the cost
                                // grows with the number of events times the size of that file.
                                path = string.Format(@"{0}\GEM\{1}", IniPath, "event_info.xml");
                                {
                                    // total_rp counts the report lines still owed to the current
                                    // matching header. While it is 0 only "<Event" headers are
                                    // examined, and while it is positive each line is read as one
                                    // report ID.
                                    int total_rp = 0;
                                    if (File.Exists(path))
                                    {
                                        using (StreamReader sr = File.OpenText(path))
                                        {
                                            string s = String.Empty;
                                            while ((s = sr.ReadLine()) != null)
                                            {
                                                if (total_rp == 0)
                                                {
                                                    if (s.Contains("<Event"))
                                                    {
                                                        try
                                                        {
                                                            // The "<Event" tag is cut off, leaving "id,count".
                                                            // The same cut is used for "<Report".
                                                            s = s.Substring(s.IndexOf("<Event") + "<Event".Length);
                                                            int CEID = 0;
                                                            string[] ITEM_INFO = s.Split(',');
                                                            Int32.TryParse(ITEM_INFO[0], out CEID);
                                                            // Headers for other IDs leave total_rp at 0, so
                                                            // their report lines are passed over. If several
                                                            // headers match, the IDs of each are appended.
                                                            // Example: for event 301 and the lines "<Event
                                                            // 301,2", "12", "13", total_rp becomes 2 and the
                                                            // next two lines add 12 and 13.
                                                            if (CEID == structEvent.ID)
                                                            {
                                                                Int32.TryParse(ITEM_INFO[1], out total_rp);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A header without a comma throws at ITEM_INFO[1];
                                                            // this catch logs it, and the scan goes on with the
                                                            // next line.
                                                            Logger.WriteErrLog(string.Format(@"Load CEID Information Fail, Check Event To ReportId Key Word <Event> {0}", ex.Message));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (total_rp > 0)
                                                    {
                                                        int tmp = 0;
                                                        // A report line that does not parse still adds 0 and
                                                        // still counts toward the header's total.
                                                        Int32.TryParse(s, out tmp);
                                                        structEvent.RPID.Add(tmp);
                                                        total_rp--;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Logger.WriteErrLog(@"Event To ReportId Load Fail, GEM\event_info.xml Not Exist");
                                    }
                                }
                                // Every event from the base file is enabled, whether or not any
                                // report IDs were found for it.
                                structEvent.Enable = true;
                                if (SystemEvent)
                                {
                                    SystemEvent_List.Add(structEvent);
                                }
                                else
                                {
                                    Event_List.Add(structEvent);
                                }
                            }
                        }
                    }

                    //override report id
                    path = string.Format(@"{0}\GEM\{1}", IniPath, "event_info.xml");
                    // The second pass keeps its own total_rp, and structEvent collects one
                    // accepted header's report IDs until that count runs out.
                    if (File.Exists(path))
                    {
                        int total_rp = 0;
                        // eventExist holds the result for the latest normal header. While it is
                        // true, the commit check below is skipped, and that header's report lines
                        // are ignored because total_rp stays 0.
                        bool eventExist = false;
                        int index = 0;
                        structCEID structEvent = new structCEID();
                        using (StreamReader sr = File.OpenText(path))
                        {
                            string s = String.Empty;
                            while ((s = sr.ReadLine()) != null)
                            {
                                if (total_rp == 0)
                                {
                                    if (s.Contains("<Event"))
                                    {
                                        // Unlike the first pass, a header without a comma throws
                                        // here into the outer catch, which ends the whole load.
                                        s = s.Substring(s.IndexOf("<Event") + "<Event".Length);
                                        int CEID = 0;
                                        string[] ITEM_INFO = s.Split(',');
                                        Int32.TryParse(ITEM_INFO[0], out CEID);

                                        // Only headers on the caller's side of the 100 split are
                                        // used: IDs of 100 or less when SystemEvent is true, and
                                        // IDs above 100 otherwise. All other headers are ignored.
                                        if (SystemEvent && CEID <= 100)
                                        {
                                            for (int i = 0; i < SystemEvent_List.Count; i++)
                                            {
                                                if (SystemEvent_List[i].ID == CEID)
                                                {
                                                    // A system event that already got report IDs in the
                                                    // first pass is left alone; one with none takes this
                                                    // header's list.
                                                    if (SystemEvent_List[i].RPID.Count == 0)
                                                    {
                                                        Int32.TryParse(ITEM_INFO[1], out total_rp);
                                                        structEvent.ID = CEID;
                                                        // index records which system event receives the list
                                                        // once the count runs out.
                                                        index = i;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        //Can't override
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else if (!SystemEvent && CEID > 100)
                                        {
                                            // A normal header whose ID is already in Event_List is
                                            // skipped, whether that ID came from event.xml or from
                                            // an earlier header. A new ID becomes an event of its
                                            // own.
                                            eventExist = Event_List.Exists(x => x.ID == CEID);
                                            if (!eventExist)
                                            {
                                                Int32.TryParse(ITEM_INFO[1], out total_rp);
                                                structEvent.ID = CEID;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (total_rp > 0)
                                    {
                                        int tmp = 0;
                                        Int32.TryParse(s, out tmp);
                                        structEvent.RPID.Add(tmp);
                                        total_rp--;
                                    }
                                }

                                // This check runs after every line. A header with count 0 commits
                                // at once with no report IDs, and one with a positive count
                                // commits right after its last report line. Example: "<Event
                                // 450,1" then "7" adds event 450 with report 7 when 450 is not in
                                // Event_List.
                                if (!eventExist && total_rp == 0)
                                {
                                    // structEvent.ID stays 0 until a header is accepted, so lines
                                    // outside an accepted block add nothing.
                                    if (structEvent.ID > 0)
                                    {
                                        structEvent.Enable = true;
                                        if (structEvent.ID > 100 && !SystemEvent)
                                        {
                                            Event_List.Add(structEvent);
                                        }
                                        else if (structEvent.ID <= 100)
                                        {
                                            if (SystemEvent)
                                            {
                                                SystemEvent_List[index].RPID = structEvent.RPID;
                                            }
                                        }
                                        // A fresh instance keeps the next header's report IDs out
                                        // of the list just committed, which the stored entry now
                                        // shares.
                                        structEvent = new structCEID();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Logger.WriteErrLog(@"Event To ReportId Load Fail, GEM\event_info.xml Not Exist");
                    }
                }
                else
                {
                    Logger.WriteErrLog(string.Format(@"Event ID Load Fail, GEM\{0}.xml Not Exist", SystemEvent ? "system_event" : "event"));
                }
            }
            catch (Exception e)
            {
                Logger.WriteErrLog(string.Format(@"Event ID Load Fail, {0}", e.Message));
            }

        }
        //Disable AL ID
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Load_ALDisable()
        {
            // Sets Enable to 0 for the alarms in AL_List whose IDs are listed one per line in
            // Alarm_Load_Disable.txt. Only entries already in AL_List are touched, so this has an
            // effect only after Load_ALID has filled it. An empty file, or one with no parsable
            // lines, returns without logging; a missing file is logged.
            string path = string.Format(@"{0}\GEM\{1}", IniPath, @"Alarm_Load_Disable.txt");
            if (File.Exists(path))
            {
                string[] disableIdsString = File.ReadAllLines(path, GemConfig.TextEncoding);
                if (disableIdsString.Length == 0)
                {
                    return;
                }
                List<int> disableIds = new List<int>();
                for (int i = 0; i < disableIdsString.Length; i++)
                {
                    string s = disableIdsString[i];
                    int output;
                    // Lines that are not whole integers are dropped silently; surrounding
                    // whitespace is accepted by TryParse.
                    if (int.TryParse(s, out output))
                    {
                        disableIds.Add(output);
                    }
                }
                if (disableIds.Count == 0)
                {
                    return;
                }
                for (int i = 0; i < disableIds.Count; i++)
                {
                    // The inner loop does not stop at the first match, so every alarm sharing a
                    // listed ID is disabled. A repeated ID only disables the same entries again.
                    for (int j = 0; j < AL_List.Count; j++)
                    {
                        if (disableIds[i] == AL_List[j].ID)
                        {
                            // The entry is replaced by a new instance that copies Name, ID, CD and
                            // Text and sets Enable to 0; any other field of structALID would take
                            // the new instance's default.
                            structALID structAL = new structALID();
                            structAL.Name = AL_List[j].Name;
                            structAL.ID = AL_List[j].ID;
                            structAL.CD = AL_List[j].CD;
                            structAL.Text = AL_List[j].Text;
                            structAL.Enable = 0;
                            AL_List[j] = structAL;
                        }
                    }
                }
            }
            else
            {
                Logger.WriteErrLog(string.Format(@"Error: GEM\Alarm_Load_Disable.txt Not Exist"));
            }
        }
        //Load AL ID
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Load_ALID()
        {
            // Appends one alarm to AL_List per line of alarm.xml, in the form
            // name,id,cd,enable,text, without clearing the list first. Lines containing "//" and
            // lines with fewer than five fields are skipped silently, and numbers that do not
            // parse become 0. A missing alarm.xml logs nothing and leaves AL_List as it was.
            try
            {
                string path = string.Format(@"{0}\GEM\{1}", IniPath, @"alarm.xml");
                if (File.Exists(path))
                {
                    string[] ALID = File.ReadAllLines(path, GemConfig.TextEncoding);
                    foreach (string LINE in ALID)
                    {
                        if (!LINE.Contains("//"))
                        {
                            string[] ITEM = LINE.Split(',');
                            if (ITEM.Length >= 5)
                            {
                                structALID structAL = new structALID();
                                structAL.Name = ITEM[0];
                                Int32.TryParse(ITEM[1], out structAL.ID);
                                Int32.TryParse(ITEM[2], out structAL.CD);
                                Int32.TryParse(ITEM[3], out structAL.Enable);
                                // Only the fifth field is kept as text, so any text after a
                                // further comma is dropped.
                                structAL.Text = ITEM[4];
                                AL_List.Add(structAL);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteErrLog(string.Format(@"Alarm ID Load Fail, {0}", e.Message));
            }

        }
        /// <summary>
        /// Rebuilds RP_List from report_id.xml, where each "&lt;Report id,count" header is followed
        /// by count SVID lines. It then appends the reports that event_info.xml defines and RP_List
        /// lacks. SVIDs are checked against SV_List and SystemSV_List, but a failed check only
        /// logs, so those lists should be loaded first for the messages to mean anything. A missing
        /// report_id.xml is logged and the event_info.xml pass still runs; any exception ends the
        /// method and is logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Load_DefReport()
        {
            try
            {
                string path = string.Format(@"{0}\GEM\{1}", IniPath, "report_id.xml");
                if (File.Exists(path))
                {
                    // RP_List is cleared only when report_id.xml exists.
                    if (RP_List.Count > 0)
                    {
                        RP_List.Clear();
                    }
                    int total_sv = 0;
                    int RPID = 0;
                    structRPID structRP = null;
                    string[] SVIDS = File.ReadAllLines(path, GemConfig.TextEncoding);
                    for (int i = 0; i < SVIDS.Length; i++)
                    {
                        string s = SVIDS[i];
                        // While total_sv is 0 only "<Report" headers are looked at, and each one
                        // starts a new structRP. A header without a comma after "<Report" throws
                        // into the outer catch.
                        if (total_sv == 0)
                        {
                            if (s.Contains("<Report"))
                            {
                                structRP = new structRPID();
                                s = s.Substring(s.IndexOf("<Report") + "<Report".Length);
                                string[] ITEM_INFO = s.Split(',');
                                Int32.TryParse(ITEM_INFO[0], out RPID);
                                Int32.TryParse(ITEM_INFO[1], out total_sv);
                            }
                        }
                        else
                        {
                            // SVID lines are taken only while the header's ID is nonzero.
                            if (total_sv > 0 && RPID != 0)
                            {
                                int tmp;
                                // A line that does not parse is logged and still added as 0, and
                                // it counts toward the header's total.
                                if (!int.TryParse(s, out tmp))
                                {
                                    Logger.WriteErrLog(string.Format(@"Cannot convert SVID to int in report {0}", RPID));
                                }
                                bool svExist = SV_List.Exists(x => x.ID == tmp) || SystemSV_List.Exists(x => x.ID == tmp);
                                if (!svExist)
                                {
                                    Logger.WriteErrLog(string.Format(@"SVID Not Found, SVID: {0}", tmp));
                                }
                                structRP.SVID.Add(tmp);
                                total_sv--;
                            }
                        }

                        // This check runs after each line, so a count of 0 adds an empty report at
                        // once, and a positive count adds the report after its last SVID line.
                        // Example: "<Report 9,2", "1001", "1002" adds report 9 with SVIDs 1001 and
                        // 1002.
                        if (total_sv == 0 && structRP != null)
                        {
                            structRP.ID = RPID;
                            RP_List.Add(structRP);
                            structRP = null;
                        }
                    }
                }
                else
                {
                    Logger.WriteErrLog(@"Report info Load Fail, GEM\report_id.xml Not Exist");
                }

                //override report
                path = string.Format(@"{0}\GEM\{1}", IniPath, "event_info.xml");
                // Only "<Report" headers are examined here while total_sv is 0, so the "<Event"
                // blocks in event_info.xml are passed over.
                if (File.Exists(path))
                {
                    int total_sv = 0;
                    bool reportExist = false;
                    structRPID structRP = null;
                    using (StreamReader sr = File.OpenText(path))
                    {
                        string s = String.Empty;
                        while ((s = sr.ReadLine()) != null)
                        {
                            if (total_sv == 0)
                            {
                                if (s.Contains("<Report"))
                                {
                                    structRP = new structRPID();
                                    s = s.Substring(s.IndexOf("<Report") + "<Report".Length);
                                    int RPID = 0;
                                    string[] ITEM_INFO = s.Split(',');
                                    Int32.TryParse(ITEM_INFO[0], out RPID);
                                    // A report already in RP_List, whether from report_id.xml or
                                    // from an earlier header, is kept as it is. total_sv stays 0,
                                    // so this header's SVID lines are passed over.
                                    reportExist = RP_List.Exists(x => x.ID == RPID);
                                    if (!reportExist)
                                    {
                                        Int32.TryParse(ITEM_INFO[1], out total_sv);
                                        structRP.ID = RPID;
                                    }
                                }
                            }
                            else
                            {
                                if (total_sv > 0)
                                {
                                    int tmp = 0;
                                    // Unlike report_id.xml, SVIDs here are neither checked nor
                                    // logged; an unparsable line adds 0.
                                    Int32.TryParse(s, out tmp);
                                    structRP.SVID.Add(tmp);
                                    total_sv--;
                                }
                            }
                            if (!reportExist && total_sv == 0)
                            {
                                // A header whose ID parses as 0 never commits, and its structRP is
                                // replaced at the next header.
                                if (structRP != null && structRP.ID > 0)
                                {
                                    RP_List.Add(structRP);
                                    structRP = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Logger.WriteErrLog(@"Report info Load Fail, GEM\event_info.xml Not Exist");
                }
            }
            catch (Exception e)
            {
                Logger.WriteErrLog(string.Format(@"Report info Load Fail, {0}", e.Message));
            }
        }
        /// <summary>
        /// Fills EC_List, or SystemEC_List when SystemEC is true, from ec.xml or system_ec.xml
        /// lines in the form name,id,type,min,max,default,unit. It converts the values by type and
        /// keeps only entries whose default passes the range rules. It then looks for a value file
        /// for each loaded EC and, when one exists, takes its first line as the current value. Any
        /// exception, such as an unknown type name or an empty number field on a numeric type, ends
        /// the load and is logged, keeping what was added before.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Load_ECID(bool SystemEC = false)
        {
            try
            {
                //Locad EC Setting
                string path1 = string.Format(@"{0}\GEM\{1}", IniPath, SystemEC ? "system_ec.xml" : "ec.xml");
                if (File.Exists(path1))
                {
                    if (SystemEC)
                    {
                        if (SystemEC_List.Count > 0)
                        {
                            SystemEC_List.Clear();
                        }
                    }
                    else
                    {
                        if (EC_List.Count > 0)
                        {
                            EC_List.Clear();
                        }
                    }
                    string[] EVNT = File.ReadAllLines(path1, GemConfig.TextEncoding);
                    foreach (string LINE in EVNT)
                    {
                        // Lines containing "//" are skipped. An empty line has only one field, so
                        // it is logged as a format error below.
                        if (!LINE.Contains("//"))
                        {
                            string[] ITEM = LINE.Split(',');
                            // A line with fewer than seven fields is logged and skipped, so the
                            // later lines still load.
                            if (ITEM.Length < 7)
                            {
                                Logger.WriteErrLog(SystemEC ? @"Error: GEM\system_ec.xml Format Error" : @"Error: GEM\ec.xml Format Error");
                                continue;
                            }
                            structECID structECValue = new structECID();
                            structECValue.Name = ITEM[0].Trim();
                            Int32.TryParse(ITEM[1], out structECValue.ID);
                            // The trimmed type field plus "_TYPE" must match a SECSII_DATA_TYPE
                            // member name exactly; for example, "INT_4" becomes INT_4_TYPE.
                            // Otherwise Enum.Parse throws and the outer catch ends the load.
                            string input = ITEM[2].Trim() + "_TYPE";
                            structECValue.Type = (SECSII_DATA_TYPE)Enum.Parse(typeof(SECSII_DATA_TYPE), input);
                            // Min and max stay strings until they are converted by type below; an
                            // empty default falls back to the min text.
                            structECValue.Min_Value = ITEM[3] == "" ? string.Empty : ITEM[3];
                            structECValue.Max_Value = ITEM[4] == "" ? string.Empty : ITEM[4];
                            structECValue.Default_Value = ITEM[5] == "" ? structECValue.Min_Value : ITEM[5];
                            structECValue.Unit = ITEM[6];
                            if (structECValue.Type == SECSII_DATA_TYPE.BOOLEAN_TYPE)
                            {
                                // A boolean EC needs integer text in min, max and default, and is
                                // kept only when its default is 0 or 1; min and max are parsed but
                                // not compared.
                                structECValue.Default_Value = int.Parse(structECValue.Default_Value.ToString());
                                structECValue.Min_Value = int.Parse(structECValue.Min_Value.ToString());
                                structECValue.Max_Value = int.Parse(structECValue.Max_Value.ToString());
                                if ((int)structECValue.Default_Value == 0 || (int)structECValue.Default_Value == 1)
                                {
                                    if (SystemEC)
                                    {
                                        SystemEC_List.Add(structECValue);
                                    }
                                    else
                                    {
                                        EC_List.Add(structECValue);
                                    }
                                }
                                else
                                {
                                    Logger.WriteErrLog(string.Format(@"ECID Value Over Range Max/Min.., ECID : {0}", structECValue.ID));
                                }
                            }
                            else if (structECValue.Type == SECSII_DATA_TYPE.FT_4_TYPE || structECValue.Type == SECSII_DATA_TYPE.FT_8_TYPE)
                            {
                                // Both float types are parsed with float.Parse, so an F8 value
                                // here keeps only single precision.
                                structECValue.Default_Value = float.Parse(structECValue.Default_Value.ToString());
                                structECValue.Min_Value = float.Parse(structECValue.Min_Value.ToString());
                                structECValue.Max_Value = float.Parse(structECValue.Max_Value.ToString());
                                // Min and max both 0 means no range check. Example: min 0, max 100
                                // and default 150 is logged and dropped, while min 0, max 0 and
                                // default 150 is kept.
                                if (((float)structECValue.Min_Value == 0 && (float)structECValue.Max_Value == 0) || ((float)structECValue.Default_Value >= (float)structECValue.Min_Value && (float)structECValue.Default_Value <= (float)structECValue.Max_Value))
                                {
                                    if (SystemEC)
                                    {
                                        SystemEC_List.Add(structECValue);
                                    }
                                    else
                                    {
                                        EC_List.Add(structECValue);
                                    }
                                }
                                else
                                {
                                    Logger.WriteErrLog(string.Format(@"ECID Value Over Range Max/Min.., ECID : {0}", structECValue.ID));
                                }
                            }
                            else if (structECValue.Type == SECSII_DATA_TYPE.ASCII_TYPE)
                            {
                                // ASCII ECs keep all three values as strings and are added without
                                // any range check.
                                if (SystemEC)
                                {
                                    SystemEC_List.Add(structECValue);
                                }
                                else
                                {
                                    EC_List.Add(structECValue);
                                }
                            }
                            else
                            {
                                // Every other type is parsed as int, with the same both-zero
                                // exception to the range rule. A number outside the Int32 range
                                // throws into the outer catch.
                                structECValue.Default_Value = int.Parse(structECValue.Default_Value.ToString());
                                structECValue.Min_Value = int.Parse(structECValue.Min_Value.ToString());
                                structECValue.Max_Value = int.Parse(structECValue.Max_Value.ToString());
                                if (((int)structECValue.Min_Value == 0 && (int)structECValue.Max_Value == 0) || ((int)structECValue.Default_Value >= (int)structECValue.Min_Value && (int)structECValue.Default_Value <= (int)structECValue.Max_Value))
                                {
                                    if (SystemEC)
                                    {
                                        SystemEC_List.Add(structECValue);
                                    }
                                    else
                                    {
                                        EC_List.Add(structECValue);
                                    }
                                }
                                else
                                {
                                    Logger.WriteErrLog(string.Format(@"ECID Value Over Range Max/Min.., ECID : {0}", structECValue.ID));
                                }
                            }
                        }
                    }

                    // For each loaded EC, a file named by its ID padded to five digits overrides
                    // the default with its first line; for example, ID 1203 gives "01203.txt".
                    // That value is parsed by type but not range-checked, and the entry is
                    // replaced by a rebuilt copy at the same index, so the count does not change
                    // during the loop.
                    for (int i = 0; i < ((SystemEC == true) ? SystemEC_List.Count : EC_List.Count); i++)
                    {
                        int id = (SystemEC == true) ? SystemEC_List[i].ID : EC_List[i].ID;
                        string ec_id = id.ToString(@"00000");
                        string path3 = string.Format(@"{0}\GEM\{1}.txt", IniPath, ec_id);
                        if (File.Exists(path3))
                        {
                            structECID tmpEC = new structECID();
                            tmpEC.ID = (SystemEC == true) ? SystemEC_List[i].ID : EC_List[i].ID;
                            tmpEC.Type = (SystemEC == true) ? SystemEC_List[i].Type : EC_List[i].Type;
                            tmpEC.Min_Value = (SystemEC == true) ? SystemEC_List[i].Min_Value : EC_List[i].Min_Value;
                            tmpEC.Max_Value = (SystemEC == true) ? SystemEC_List[i].Max_Value : EC_List[i].Max_Value;
                            tmpEC.Name = (SystemEC == true) ? SystemEC_List[i].Name : EC_List[i].Name;
                            tmpEC.Unit = (SystemEC == true) ? SystemEC_List[i].Unit : EC_List[i].Unit;
                            // The value file is read as UTF-8, which is the encoding
                            // File.CreateText uses when _UpdateEC writes it.
                            using (StreamReader reader1 = new StreamReader(path3, Encoding.UTF8))
                            {
                                if ((SystemEC == true) ? (SystemEC_List[i].Type == SECSII_DATA_TYPE.ASCII_TYPE) : (EC_List[i].Type == SECSII_DATA_TYPE.ASCII_TYPE))
                                {
                                    // An empty file makes ReadLine return null. An ASCII EC then
                                    // holds null, and the numeric parses below throw into the
                                    // outer catch.
                                    tmpEC.Default_Value = reader1.ReadLine();
                                }
                                else if ((SystemEC == true) ? (SystemEC_List[i].Type == SECSII_DATA_TYPE.FT_8_TYPE || SystemEC_List[i].Type == SECSII_DATA_TYPE.FT_4_TYPE) : (EC_List[i].Type == SECSII_DATA_TYPE.FT_8_TYPE || EC_List[i].Type == SECSII_DATA_TYPE.FT_4_TYPE))
                                {
                                    tmpEC.Default_Value = float.Parse(reader1.ReadLine());
                                }
                                else
                                {
                                    tmpEC.Default_Value = int.Parse(reader1.ReadLine());
                                }
                            }
                            if (SystemEC)
                            {
                                SystemEC_List[i] = tmpEC;
                            }
                            else
                            {
                                EC_List[i] = tmpEC;
                            }
                        }


                    }

                }
                else
                {
                    Logger.WriteErrLog(string.Format(@"EC Load Fail, GEM\{0} Not Exist", SystemEC ? "system_ec.xml" : "ec.xml"));
                }

            }
            catch (Exception e)
            {
                Logger.WriteErrLog(string.Format(@"EC Load Fail, {0}", e.Message));
            }

        }

        /// <summary>
        /// Replaces an SV's value, picking SV_List for IDs above 100 and SystemSV_List otherwise,
        /// and finding the entry with BinarySearch on a probe that carries only the ID. The entry
        /// is rebuilt with the new Value and the existing Name, Type, VID_Type and Unit, and Val is
        /// stored without a type check. An ID that is not found is ignored without logging.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _UpdateSV(int ID, object Val)
        {
            List<structSVID> tmp = new List<structSVID>();
            tmp = (ID > 100) ? SV_List : SystemSV_List;
            structSVID structSV = new structSVID();
            structSV.ID = ID;
            // BinarySearch returns a negative number when the ID is absent, and its result is
            // meaningful only while the list is sorted by the element type's comparison.
            int index = tmp.BinarySearch(structSV);
            if (index >= 0)
            {
                structSV = new structSVID();
                structSV.ID = ID;
                structSV.Value = Val;
                structSV.Name = tmp[index].Name;
                structSV.Type = tmp[index].Type;
                structSV.VID_Type = tmp[index].VID_Type;
                structSV.Unit = tmp[index].Unit;
                if (ID > 100)
                {
                    SV_List[index] = structSV;
                }
                else
                {
                    SystemSV_List[index] = structSV;
                }
            }

        }
        /// <summary>
        /// Validates and stores a new EC value. It returns 0 on success and 1, with a log entry,
        /// when the ID is not found, Val is a bool, or Val fails the type and range check. On
        /// success it rewrites the EC's value file. If the old and new values differ in string
        /// form, it also sets SVs and sends event 20. Exceptions that Convert raises on values it
        /// cannot convert are not caught here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int _UpdateEC(int ID, object Val)
        {
            List<structECID> tmp = new List<structECID>();
            object defval = null;
            int offsetID = ID;
            tmp = (offsetID > 100) ? EC_List : SystemEC_List;
            structECID structEC = new structECID();
            structEC.ID = ID;
            int index = tmp.BinarySearch(structEC);
            if (index >= 0)
            {
                bool isOK = false;
                // A bool is refused even for a BOOLEAN EC, which must be given 0 or 1 instead; a
                // null Val throws at GetType.
                if (Val.GetType() == typeof(bool))
                {        //如果value傳入為布林值，則判斷為錯誤
                    Logger.WriteErrLog(string.Format(@"Updste EC Value fail : the value type is bool want type is interger. ID : {0}", offsetID));
                    return 1;
                }
                // Unlike Load_ECID, min and max both 0 is not treated as unlimited here, so such
                // an integer EC accepts only 0.
                if (tmp[index].Type == SECSII_DATA_TYPE.INT_1_TYPE || tmp[index].Type == SECSII_DATA_TYPE.INT_2_TYPE ||
                    //判斷是否為整數型態，確認是否有符號
                    tmp[index].Type == SECSII_DATA_TYPE.UINT_1_TYPE ||
                   tmp[index].Type == SECSII_DATA_TYPE.INT_4_TYPE ||
                   tmp[index].Type == SECSII_DATA_TYPE.UINT_2_TYPE ||
                   tmp[index].Type == SECSII_DATA_TYPE.UINT_4_TYPE)
                {
                    // Four-byte types compare as Int64 so that UINT_4 values above Int32.MaxValue
                    // still convert, and shorter types compare as Int32. Example: a UINT_2 EC with
                    // min 0 and max 100 refuses 150.
                    if (tmp[index].Type == SECSII_DATA_TYPE.INT_4_TYPE ||
                        tmp[index].Type == SECSII_DATA_TYPE.UINT_4_TYPE)
                    {
                        long longtype = Convert.ToInt64(Val);
                        isOK = (longtype >= Convert.ToInt64(tmp[index].Min_Value)) && (longtype <= Convert.ToInt64(tmp[index].Max_Value));
                    }
                    else
                    {
                        int inttype = Convert.ToInt32(Val);
                        isOK = (inttype >= Convert.ToInt32(tmp[index].Min_Value)) && (inttype <= Convert.ToInt32(tmp[index].Max_Value));
                    }
                }
                else if (tmp[index].Type == SECSII_DATA_TYPE.BOOLEAN_TYPE)
                {
                    int boollen = Convert.ToInt32(Val);
                    isOK = (boollen == 0) || (boollen == 1);
                }
                else if (tmp[index].Type == SECSII_DATA_TYPE.FT_4_TYPE)
                {
                    float floattype = Convert.ToSingle(Val);
                    // These casts unbox Min_Value and Max_Value, which Load_ECID stores as float
                    // for both F4 and F8, so the F8 branch below reads them with Convert.ToDouble.
                    isOK = (floattype >= (float)tmp[index].Min_Value) && (floattype <= (float)tmp[index].Max_Value);
                }
                else if (tmp[index].Type == SECSII_DATA_TYPE.FT_8_TYPE)
                {
                    double doubletype = Convert.ToDouble(Val);
                    isOK = (doubletype >= Convert.ToDouble(tmp[index].Min_Value)) && (doubletype <= Convert.ToDouble(tmp[index].Max_Value));
                }
                else if (tmp[index].Type == SECSII_DATA_TYPE.ASCII_TYPE)
                {
                    string a_type = Convert.ToString(Val);
                    // An ASCII EC takes at most 100 characters. Any type not handled above leaves
                    // isOK false, so the update is refused.
                    isOK = a_type.Length <= 100;
                }
                if (isOK)
                {
                    // The old value is read before the list entry is overwritten, because the
                    // change event below needs it.
                    defval = (offsetID > 100) ? EC_List[index].Default_Value : SystemEC_List[index].Default_Value;
                    structEC = new structECID();
                    structEC.ID = offsetID;
                    structEC.Name = tmp[index].Name;
                    structEC.Type = tmp[index].Type;
                    structEC.Min_Value = tmp[index].Min_Value;
                    structEC.Max_Value = tmp[index].Max_Value;
                    // Val is stored as passed, not converted to the EC's type, so for example an
                    // F4 EC may now hold an int.
                    structEC.Default_Value = Val;
                    structEC.Unit = tmp[index].Unit;
                    if (offsetID > 100)
                    {
                        EC_List[index] = structEC;
                    }
                    else
                    {
                        SystemEC_List[index] = structEC;
                    }
                    //更檔案並更新舊值
                    string path3 = string.Format(@"{0}\GEM\{1}.txt", IniPath, offsetID.ToString(@"00000"));
                    // The file name is the ID padded to five digits, so ID 5 gives "00005.txt".
                    // This is the same file Load_ECID reads to restore the value on its next run.
                    if (File.Exists(path3))
                    {
                        File.Delete(path3);
                    }
                    using (StreamWriter writer = File.CreateText(path3))
                    {
                        // WriteLine saves Val's ToString text.
                        writer.WriteLine(Val);
                    }

                    // Values compare by their string forms, so replacing an int 10 with the string
                    // "10" raises no event. UpdateSV gives SV 46 the EC ID, SV 48 the previous
                    // value and SV 47 the new value before EventReportSend(20) is called.
                    if(defval.ToString() != Val.ToString())
                    {
                        UpdateSV(46, offsetID);
                        UpdateSV(48, defval ?? 0);
                        UpdateSV(47, Val ?? 0);
                        EventReportSend(20);
                    }

                    return 0;
                }
                Logger.WriteErrLog(string.Format(@"Updste EC Value Fail : Value Type or Value range fail.., ECID : {0}", ID));
                return 1;

            }
            Logger.WriteErrLog(string.Format(@"Updste EC Value Fail : ECID item Not Found.., ECID : {0}", ID));
            return 1;
        }
        /// <summary>
        /// Looks up an EC through the 100 split and BinarySearch. When found, it returns 0 with the
        /// stored value and SECS-II type; otherwise it returns 1 with Value null and the type's
        /// default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int _GetEC(int ID, out SECSII_DATA_TYPE DATA_TYPE, out object Value)
        {
            Value = null;
            DATA_TYPE = default(SECSII_DATA_TYPE);
            List<structECID> tmp = new List<structECID>();
            tmp = (ID > 100) ? EC_List : SystemEC_List;
            structECID structEC = new structECID();
            structEC.ID = ID;
            int index = tmp.BinarySearch(structEC);
            if (index >= 0)
            {
                Value = tmp[index].Default_Value;
                DATA_TYPE = tmp[index].Type;
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// Uses the same lookup as _GetEC but hands back the whole stored entry; when the ID is not
        /// found it returns 1 with default(structECID).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetEC(int ID, out structECID structEC)
        {
            structEC = default(structECID);
            List<structECID> tmp = new List<structECID>();
            tmp = (ID > 100) ? EC_List : SystemEC_List;
            structECID structEC_Value = new structECID();
            structEC_Value.ID = ID;
            int index = tmp.BinarySearch(structEC_Value);
            if (index >= 0)
            {
                structEC = tmp[index];
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// Returns the value and SV type of the first entry with this ID whose VID_Type is DV,
        /// scanning the chosen list in order, so sorting does not matter here. There is no status
        /// result: a missing or non-DV ID leaves Value null and DATA_TYPE SV_BINARY_TYPE.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetDV(int ID, out SV_DATA_TYPE DATA_TYPE, out object Value)
        {
            Value = null;
            DATA_TYPE = SV_DATA_TYPE.SV_BINARY_TYPE;
            List<structSVID> tmp = new List<structSVID>();

            tmp = (ID > 100) ? SV_List : SystemSV_List;

            for (int i = 0; i < tmp.Count; i++)
            {
                if ((tmp[i].VID_Type == structSVID.enumVID_Type.DV) && (tmp[i].ID == ID))
                {
                    Value = tmp[i].Value;
                    DATA_TYPE = tmp[i].Type;
                    return;
                }
            }
        }
    }
}

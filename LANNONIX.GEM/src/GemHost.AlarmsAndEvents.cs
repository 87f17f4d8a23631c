/*
 * Handles the SECS-II messages for enabling event reports, resetting spool data, alarms and trace
 * data on the equipment side of a GEM link. Each handler for an incoming message walks the encoded
 * body with CSWrapper.DataItemIn, carrying a running index so that every call reads the next item
 * in order, and returns ILLEGAL_DATA when a shape or type check fails. A valid request goes to a
 * matching reply method, which builds the answer with successive CSWrapper.DataItemOut calls (each
 * list header first, then its children in order) and passes the bytes to RaiseEvent or
 * CSWrapper.SendSECSIIMessage. The methods share the Event_List and AL_List collections, the spool
 * configuration, the trace settings in TraceData, and an alarm file under IniPath that holds the
 * IDs of disabled alarms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace LANNONIX
{
    public partial class GemHost
    {
        //[Start] - Host enables or disables event reports with S2F37.
        //Stream2, Function37, Enable/Disable Event Report, EDER
        //[SEMI E30-1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F37_EnableDisable_Event_Report(int ulSystemBytes, object RawData)
        {
            // Each DataItemIn call overwrites SecsItemType; after a list item it holds the element
            // count, which the checks below compare, and the returned index points past the item
            // just read.
            int SecsItemType = 0, index = 0;
            object RetItemData = null;
            // The acknowledge starts as ok and changes to denied only when the request names an
            // event ID that is not defined.
            SecsGem_State.ERACK _ERACK = SecsGem_State.ERACK.ok;
            // Holds the requested IDs that passed validation; the Enable flags are changed only
            // after every ID has been checked.
            List<int> CollectionEventIDList = new List<int>();

            //02
            index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref SecsItemType, ref RetItemData);
            // The body must be a two-element list: the enable boolean, then the list of event IDs.
            if (SecsItemType != 2) //Collect Event List
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            //Enable or Disable
            index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.BOOLEAN_TYPE, ref SecsItemType, ref RetItemData);
            // Any nonzero first boolean value enables the events and zero disables them.
            bool Enable = (((int[])RetItemData)[0] == 0) ? false : true;

            //Count of Event List
            index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref SecsItemType, ref RetItemData);
            // The inner list's element count decides how many U4 event IDs are read next; zero
            // means the request names no event.
            int CEID_List_Length = SecsItemType;

            if (CEID_List_Length > 0)
            {
                for (int i = 0; i < CEID_List_Length; i++)
                {
                    index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref SecsItemType, ref RetItemData);
                    int EVID = ((int[])RetItemData)[0];
                    // Each requested ID must match the ID of an entry already in Event_List.
                    if (Event_List.Exists(p => p.ID == EVID))
                    {
                        CollectionEventIDList.Add(EVID);
                    }
                    else //List contain undefined ID
                    {
                        // One unknown ID rejects the whole request before any flag changes. For
                        // IDs [100, 999] with 999 undefined, 100 is collected, 999 triggers
                        // denied, and event 100 keeps its old state. The method still returns
                        // PROCESS_OK because the message was parsed and answered.
                        _ERACK = SecsGem_State.ERACK.denied;
                        S2F38_Reply(ulSystemBytes, _ERACK);
                        return PROCESS_MSG_RESULT.PROCESS_OK;
                    }
                }
            }

            // An empty ID list applies the flag to every defined event.
            if (CollectionEventIDList.Count == 0) //if empty then Enable or Disable all event
            {
                foreach (structCEID Event_iter in Event_List)
                {
                    // Setting a member through a foreach variable compiles only when structCEID is
                    // a class, so this changes the list entries themselves.
                    Event_iter.Enable = Enable;
                }
            }
            else
            {
                // The cost is the number of defined events times the number of requested IDs; a
                // duplicate ID in the request sets the same flag again with no other effect.
                foreach (structCEID Event_iter in Event_List)
                {
                    // Only the events named in the request change; the others keep their state.
                    foreach (int CEID_iter in CollectionEventIDList)
                    {
                        if (CEID_iter == Event_iter.ID)
                        {
                            Event_iter.Enable = Enable;
                            break;
                        }
                    }
                }
            }

            // This point is reached only when every ID was known, so the reply carries ok.
            S2F38_Reply(ulSystemBytes, _ERACK);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        //[End] - Equipment responses to S2F37 with S2F38.
        //Stream2, Function38, EnableDisableEventReportAcknowledge, EAC
        //[SEMI E30-1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F38_Reply(int SystemBytes, SecsGem_State.ERACK _ERACK)
        {
            // The reply body is a one-element binary item holding the ERACK code.
            object RawData = null, Data = new int[] { (int)_ERACK };

            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            // The 2 and 38 passed here match the reply's stream and function; the last argument is
            // the length of the encoded bytes.
            RaiseEvent(0, 2, 38, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }
        //[Start] - Host sends S2F43 Reset Spooling Streams and Functions
        //Stream2, Function43, Reset Spooling Streams and Functions
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S2F43_ResetSpooling(int SystemBytes, object RawData)
        {
            int SecsItemType = 0, index = 0;
            object RetItemData = null;
            SecsGem_State.RSPACK _RSPACK = SecsGem_State.RSPACK.ok;
            List<structResetSpooling> SF = new List<structResetSpooling>();
            bool ClearAll = false;

            // The type is read at index 0 without moving the index, so the list is read again just
            // below.
            SECSII_DATA_TYPE TYPE = CSWrapper.GetDataItemType(ref RawData, index);
            if (TYPE != SECSII_DATA_TYPE.LIST_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            // 0: Empty List, <- Empty List: Clear all spooling streams and functions
            // n: Defined List
            index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref SecsItemType, ref RetItemData); 
            // A count of zero means an empty list, which asks for every spooled stream and
            // function to be cleared.
            if (SecsItemType == 0)
            {
                ClearAll = true;
            }
            else
            {
                // The loop counter is set once from the outer list's count, so the overwrites of
                // SecsItemType inside the loop don't change how many entries are read.
                for (int i = SecsItemType; i > 0; i--) //SF List
                {
                    //List
                    index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref SecsItemType, ref RetItemData);
                    // Each entry must be a pair: a U1 stream, then a list of U1 functions.
                    if (SecsItemType != 2)
                        return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                    structResetSpooling RPS = new structResetSpooling();

                    //Stream
                    index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_1_TYPE, ref SecsItemType, ref RetItemData);
                    RPS.Stream = ((int[])RetItemData)[0];

                    //Functions
                    index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref SecsItemType, ref RetItemData);
                    // The function count comes from the inner list; an empty list leaves this
                    // entry with no functions.
                    for (int n = SecsItemType; n > 0; n--)
                    {
                        index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_1_TYPE, ref SecsItemType, ref RetItemData);
                        RPS.Function.Add(((int[])RetItemData)[0]);
                    }

                    SF.Add(RPS);
                }
            }

            // RSPACK stays ok on this path, because every parse failure above returns ILLEGAL_DATA
            // without sending a reply.
            S2F44_Reply(SystemBytes, _RSPACK, ClearAll, SF);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        //[End] - Equipment responds to S2F43 with S2F44
        //Stream2, Function44, Reset Spooling Acknowledge
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S2F44_Reply(int SystemBytes, SecsGem_State.RSPACK _RSPACK, bool ClearAll, List<structResetSpooling> SF)
        {
            // The reply message is always sent. In spool state 1 the spool data is first read and
            // then reset, either all of it or per stream and function.
            if (SpoolConfig.Status.State == 1)
            {
                //SEMI E40-0709 ESPC-009-009-003
                ReadSpoolData();
                // With ClearAll set, every spool data file is dropped; otherwise only the
                // collected stream and function entries are reset.
                if (ClearAll)
                {
                    //Delete All Spool Data Files
                    ResetAllSpoolData(false);
                }
                else
                {
                    ResetSpoolData(SF);
                }
            }

            object RawData = null, Data = null;

            // The reply is L:2, made of the RSPACK binary item followed by an empty list.
            CSWrapper.DataItemOut(ref RawData, 2, SECSII_DATA_TYPE.LIST_TYPE, ref Data); 
            Data = new int[1] { (int)_RSPACK };
            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
            // This reply goes out directly through SendSECSIIMessage rather than RaiseEvent, and
            // SystemBytes is passed by reference.
            CSWrapper.SendSECSIIMessage(2, 44, 0, ref SystemBytes, RawData);
        }
        //[Start] - Equipment informs Host of an exception condition.
        //Stream5, Function1, Alarm Report Send, ARS
        //[SEMI E30 - 1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S5F1_AlarmReportSend(int ID, int CD, string Text)
        {
            // SystemBytes is 0 here because the equipment starts this message instead of answering
            // one.
            int SystemBytes = 0;
            object RawData = null, Data = null;

            //[Start] - S5F1 AlarmReportSend (L:3)
            CSWrapper.DataItemOut(ref RawData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref Data);

            //[Start] - Alarm Code (ALCD) (B)
            Data = new int[1] { CD };
            // The alarm code goes out as a one-element binary item, ahead of the alarm ID, as the
            // L:3 layout requires.
            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            //[End] - Alarm Code (ALCD) (B)

            //[Start] - Alarm ID (ALID) (U4)
            Data = new int[1] { ID };
            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref Data);
            //[End] - Alarm ID (ALID) (U4)

            //[Start] - Alarm Text (ALTX) (A120)
            Data = Text;
            // The ASCII item length is taken from Text.Length, so Text must not be null.
            CSWrapper.DataItemOut(ref RawData, Text.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
            //[End] - Alarm Text (ALTX) (A120)

            //[End] - S5F1 AlarmReportSend (L:3)

            EC_DATA_TYPE dType;
            object dValue;

            // Equipment constant 21 is passed to RaiseEvent as MaxAlarmClear; a null value gives
            // 0, and Convert.ToInt16 throws if the value cannot be converted or lies outside the
            // Int16 range.
            GetEC(21, out dType, out dValue);
            int MaxAlarmClear;
            MaxAlarmClear = (dValue != null) ? Convert.ToInt16(dValue) : 0;
            RaiseEvent(0, 5, 1, MaxAlarmClear, SystemBytes, RawData, ((byte[])RawData).Length);

            // Status variable 40 becomes 1 only when the alarm code is exactly 128. For example,
            // CD 128 gives 1, while CD 0 or 129 gives 0.
            Data = (CD == 128) ? 1 : 0;
            UpdateSV(40, Data);
        }
        //[Start] - Host responds to an Alarm Report with an S5F2.
        //Stream5, Function2, Alarm Report Acknowledge, A
        //[SEMI E5 6.9.2 S5F2]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S5F2_Reply(object RawData)
        {
            int SecsItemType = 0, index = 0;
            object RetItemData = null;

            // The acknowledge must be a binary item; the type is checked at index 0 before it is
            // read.
            SECSII_DATA_TYPE TYPE = CSWrapper.GetDataItemType(ref RawData, index);
            if (TYPE != SECSII_DATA_TYPE.BINARY_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.BINARY_TYPE, ref SecsItemType, ref RetItemData);

            // An acknowledge code of 0 counts as success, and any other value is reported as
            // ILLEGAL_DATA.
            if (((int[])RetItemData)[0] == 0)
                return PROCESS_MSG_RESULT.PROCESS_OK;
            else
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
        }
        //[Start] - Host enables/disables Alarms in the Equipment.
        //Stream5, Function3, Enable/Disable Alarm Send, EAS
        //[SEMI E30 - 1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S5F3_AlarmEnableDisable(int ulSystemBytes, object RawData)
        {
            try
            {
                int SecsItemType = 0, index = 0, ALID = 0;
                object RetItemData = null;

                // A missing alarm file rejects the request before the body is parsed, because the
                // reply rewrites that file.
                string path = string.Format("{0}\\{1}", IniPath, "AlarmList.txt");
                if (!File.Exists(path))
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref SecsItemType, ref RetItemData);
                // The body must be L:2: the ALED binary item, then the ALID U4 item.
                if (SecsItemType != 2)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.BINARY_TYPE, ref SecsItemType, ref RetItemData);
                int ALED = ((int[])RetItemData)[0];

                // The empty case 0 falls through into case 128, so both values share one path: 128
                // enables and 0 disables. Any other ALED value returns ILLEGAL_DATA and no reply
                // is sent.
                switch (ALED)
                {
                    case 0:
                        
                    case 128:
                        bool _Enable = (ALED == 128) ? true : false;
                        index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref SecsItemType, ref RetItemData); 
                        // A zero-length ALID item leaves ALID at 0, which S5F4_Reply treats as
                        // every alarm. For example, ALED 128 with an empty U4 enables all alarms.
                        if (SecsItemType > 0)
                        {
                            ALID = ((int[])RetItemData)[0];
                        }
                        S5F4_Reply(ulSystemBytes, ALID, _Enable);
                        break;

                    default:
                        return PROCESS_MSG_RESULT.ILLEGAL_DATA;
                }
            }
            catch (Exception)
            {
                // Any exception during parsing, or from the reply's file writes, turns into
                // ILLEGAL_DATA.
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        //[End] - Equipment responds to S5F3 Enable/Disable Alarm Send with S5F4
        //Stream5, Function4, Enable/Disable Alarm Acknowledge, A
        //[SEMI E30-1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S5F4_Reply(int SystemBytes, int ID, bool _Enable)
        {
            object RawData, Data;

            RawData = null;
            Data = new int[1];
            string path = string.Format("{0}\\{1}", IniPath, "AlarmList.txt");
            // An ID of 0 selects every alarm in AL_List.
            if (ID == 0)
            {
                // The file is emptied and then rewritten, so afterwards it holds only the IDs
                // written in this pass.
                File.WriteAllText(path, string.Empty);
                using (StreamWriter file = new StreamWriter(path))
                {
                    for (int i = 0; i < AL_List.Count; i++)
                    {
                        // Each entry is replaced by a copy of itself with Enable set to 1 or 0,
                        // then stored back at the same index.
                        structALID ALID = new structALID()
                        {
                            ID = AL_List[i].ID,
                            CD = AL_List[i].CD,
                            Name = AL_List[i].Name,
                            Text = AL_List[i].Text,
                            Enable = (_Enable) ? 1 : 0
                        };
                        AL_List[i]= ALID;
                        // Disabling all alarms writes every ID to the file; enabling all of them
                        // leaves the file empty.
                        if (!_Enable)
                        {
                            file.WriteLine(ALID.ID);
                        }
                    }
                }
                ((int[])Data)[0] = 0;
            }
            else
            {
                // An unknown ID changes neither the list nor the file, and the reply carries 1
                // instead of 0.
                if (AL_List.Exists(p => p.ID == ID))
                {
                    for (int i = 0; i < AL_List.Count; i++)
                    {
                        if (AL_List[i].ID == ID)
                        {
                            structALID ALID = new structALID()
                            {
                                ID = ID,
                                CD = AL_List[i].CD,
                                Name = AL_List[i].Name,
                                Text = AL_List[i].Text,
                                Enable = (_Enable) ? 1 : 0
                            };
                            AL_List[i] = ALID;
                            ((int[])Data)[0] = 0;
                            break;
                        }
                    }
                    // After the one change, the whole file is rebuilt from AL_List with every
                    // alarm whose Enable is 0, so the file matches the list. For example, with
                    // alarms 1, 2 and 3 where 2 is already disabled, disabling 3 leaves the file
                    // holding 2 and 3.
                    File.WriteAllText(path, string.Empty);
                    using (StreamWriter file = new StreamWriter(path))
                    {
                        for (int i = 0; i < AL_List.Count; i++)
                        {
                            if (AL_List[i].Enable == 0)
                            {
                                file.WriteLine(AL_List[i].ID);
                            }
                        }
                    }
                }
                else ((int[])Data)[0] = 1;
            }
            // The reply is a single binary acknowledge: 0 on success, 1 for an unknown ID.
            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            RaiseEvent(0, 5, 4, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }
        //[Start] - Host requests a list of specific or all Alarms.
        //Stream5, Function5, List Alarm Request, LAR
        //[SEMI E30 1103 6.10.2 List Alarm Request]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S5F5_ListAlarmRequest(int ulSystemBytes, object RawData)
        {
            int SecsItemType = 0, index = 0;
            object RetItemData = null;

            // The body must be a U4 item; it may have zero elements.
            SECSII_DATA_TYPE TYPE = CSWrapper.GetDataItemType(ref RawData, index);
            if (TYPE != SECSII_DATA_TYPE.UINT_4_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref SecsItemType, ref RetItemData);

            // The whole array is passed on, and an empty array asks for every alarm.
            S5F6_Reply(ulSystemBytes, (int[])RetItemData);

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        //[End] - Equipment respond to S5F5 List Alarm Request with S5F6 List Alarm Data
        //Stream5, Function6, List Alarm Data, LAD
        //[SEMI E30 1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S5F6_Reply(int SystemBytes, int[] ALID)
        {
            object RawData = null, Data = null;
            int[] _data = new int[1];
            // With no IDs requested, every alarm is listed as L:3 of ALCD, ALID and the alarm's
            // Text, in AL_List order.
            if (ALID.Length == 0)
            {
                CSWrapper.DataItemOut(ref RawData, AL_List.Count, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                for (int i = 0; i < AL_List.Count; i++)
                {
                    // ALID
                    CSWrapper.DataItemOut(ref RawData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                    _data[0] = AL_List[i].CD;
                    Data = _data;
                    CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);

                    _data[0] = AL_List[i].ID;
                    Data = _data;
                    CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref Data);

                    Data = AL_List[i].Text;
                    CSWrapper.DataItemOut(ref RawData, AL_List[i].Text.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);

                }
            }
            else
            {
                // With IDs requested, one entry is written per requested ID in request order, so a
                // duplicate ID appears twice.
                CSWrapper.DataItemOut(ref RawData, ALID.Length, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                for (int i = 0; i < ALID.Length; i++)
                {
                    bool _ok = false;
                    int _cd = 0;
                    string _name = "";
                    foreach (structALID iter in AL_List)
                    {
                        if (iter.ID == ALID[i])
                        {
                            _cd = iter.CD;
                            // The reply's text field is filled from Text, not Name.
                            _name = iter.Text;
                            _ok = true;
                            break;
                        }
                    }
                    if (_ok)
                    {
                        // ALID
                        CSWrapper.DataItemOut(ref RawData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                        _data[0] = _cd;
                        Data = _data;
                        CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);

                        _data[0] = ALID[i];
                        Data = _data;
                        CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref Data);

                        Data = _name;
                        CSWrapper.DataItemOut(ref RawData, _name.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
                    }
                    else
                    {
                        // ALID
                        CSWrapper.DataItemOut(ref RawData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                        _data[0] = 0;
                        Data = _data;
                        CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);

                        _data[0] = ALID[i];
                        Data = _data;
                        CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref Data);

                        Data = _name;
                        CSWrapper.DataItemOut(ref RawData, _name.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);
                    }
                }
            }
            RaiseEvent(0, 5, 6, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }
        //[Start] - Host requests a list of Alarms enabled in the Equipment.
        //Stream5, Function7, List Enabled Alarm Request, LEAR
        //[SEMI E30 1103 6.10.4 List Enable Alarm Request]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S5F7_ListEnableAlarmReport(int ulSystemBytes)
        {
            try
            {
                // An exception while building the reply is reported as ILLEGAL_DATA.
                S5F8_Reply(ulSystemBytes);
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        //[SEMI E30 1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S5F8_Reply(int SystemBytes)
        {
            object RawData = null, Data = null;
            int[] _data = new int[1];
            int En = 0;
            // The first pass counts the enabled alarms, because the list header with its count
            // must be written before the entries.
            for (int i = 0; i < AL_List.Count; i++)
            {
                if (AL_List[i].Enable == 1)
                    En++;
            }
            CSWrapper.DataItemOut(ref RawData, En, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
            for (int i = 0; i < AL_List.Count; i++)
            {
                // The same test as in the count pass keeps the number of entries equal to the
                // header.
                if (AL_List[i].Enable == 1)
                {
                    // ALID
                    CSWrapper.DataItemOut(ref RawData, 3, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                    _data[0] = AL_List[i].CD;
                    Data = _data;
                    CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);

                    _data[0] = AL_List[i].ID;
                    Data = _data;
                    CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref Data);

                    string text = AL_List[i].Text;
                    Data = text;
                    CSWrapper.DataItemOut(ref RawData, text.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref Data);

                }
            }
            RaiseEvent(0, 5, 8, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }
        //[Start] - Host sends S6F1 Trace Data Send.
        //Stream6, Function1, Trace Data Send, TDS
        //[SEMI E30 - 1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT HandleTraceDataReceived(int ulSystemBytes, object RawData)
        {
            try
            {
                List<int> SVID = new List<int>();
                int SecsItemType = 0, index = 0, Count = 0;
                object RetItemData = null;

                SECSII_DATA_TYPE TYPE = CSWrapper.GetDataItemType(ref RawData, index);

                // The message is rejected while HSMS reports NOT_CONNECT, or when the body is not
                // a list.
                if (CSWrapper.HSMS_Connect_Mode == HSMS_COMM_MODE.NOT_CONNECT || TYPE != SECSII_DATA_TYPE.LIST_TYPE)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                // n
                index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref SecsItemType, ref RetItemData);
                // The body must be L:4 of TRID, SMPLN, STIME and the SVID list.
                if (SecsItemType != 4)
                    return PROCESS_MSG_RESULT.ILLEGAL_DATA;

                // TRID
                index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.ASCII_TYPE, ref SecsItemType, ref RetItemData);
                RetItemData.ToString();

                // SMPLN
                index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref SecsItemType, ref RetItemData);
                Count = ((int[])RetItemData)[0];

                // STIME
                index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.ASCII_TYPE, ref SecsItemType, ref RetItemData);
                RetItemData.ToString();

                // SVID
                index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.LIST_TYPE, ref SecsItemType, ref RetItemData);
                for (int i = SecsItemType; i > 0; i--)
                {
                    // Each SVID is read as a U1 item.
                    index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_1_TYPE, ref SecsItemType, ref RetItemData);
                    SVID.Add(((int[])RetItemData)[0]);
                }

                // The acknowledge is sent only after the whole body has been read without an
                // exception.
                S6F2_Reply(ulSystemBytes);
            }
            catch (Exception)
            {
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
            }

            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        //[End] - Equipment accepts Trace Data Send with S6F2.
        //Stream6, Function2, Trace Data Acknowledge, ACKC6
        //[SEMI E30 - 1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S6F2_Reply(int SystemBytes)
        {
            object RawData = null, Data = null;

            // The acknowledge code is always 0.
            Data = new int[1] { 0 };
            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            RaiseEvent(0, 6, 2, 0, SystemBytes, RawData, ((byte[])RawData).Length);
        }
        //Stream6, Function1, Trace Data Send, TDS
        //[SEMI E30 - 1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void S6F1_TraceDataSend(int GroupSize)
        {
            //[SEMI E30-1103 Format S6F1]
            #region Format 6.3.1 Equipment - send Data Send (S6F1)
            object RawData = null, Data = null;
            SECSII_DATA_TYPE SecsDataType;
            SV_DATA_TYPE dType;
            int DataBytes = 0;
            int[] TempData = { 0 };
            float[] TempDataSingle = { 0 };
            double[] TempDataDouble = { 0 };

            // The message is L:4 of TRID, SMPLN, STIME and the list of sampled values.
            CSWrapper.DataItemOut(ref RawData, 4, SECSII_DATA_TYPE.LIST_TYPE, ref Data);

            //TRID	U4
            TempData[0] = TraceData.ID;
            Data = TempData;
            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref Data);

            //SMPLN             U4 
            TraceData.SentCount += GroupSize;
            TempData[0] = TraceData.SentCount;
            Data = TempData;
            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.UINT_4_TYPE, ref Data);

            //STIME		A16
            string now = DateTime.Now.ToString("yyyyMMddHHmmssff");
            object temp = now;
            CSWrapper.DataItemOut(ref RawData, now.Length, SECSII_DATA_TYPE.ASCII_TYPE, ref temp);

            //SV values		L
            CSWrapper.DataItemOut(ref RawData, TraceData.SVID.Count * GroupSize, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
            for (int n = 0; n < GroupSize; n++)
            {
                foreach (int svid in TraceData.SVID)
                {
                    GetSV(svid, out dType, out Data);
                    // The SV type is cast by number to the SECS-II type, so the two enums must
                    // share values.
                    SecsDataType = (SECSII_DATA_TYPE)dType;
                    // A null value is replaced by an empty or zero item of the declared type, so
                    // the number of items still matches the header.
                    if (Data == null)
                    {
                        if (SecsDataType == SECSII_DATA_TYPE.ASCII_TYPE)
                        {
                            Data = "";
                            DataBytes = 0;
                        }
                        else if (SecsDataType == SECSII_DATA_TYPE.FT_4_TYPE)
                        {
                            TempDataSingle[0] = 0;
                            Data = TempDataSingle;
                            DataBytes = 1;
                        }
                        else if (SecsDataType == SECSII_DATA_TYPE.FT_8_TYPE)
                        {
                            TempDataDouble[0] = 0;
                            Data = TempDataDouble;
                            DataBytes = 1;
                        }
                        else if (SecsDataType == SECSII_DATA_TYPE.LIST_TYPE) CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                        else
                        {
                            TempData[0] = 0;
                            Data = TempData;
                            DataBytes = 1;
                        }
                    }
                    else
                    {
                        // An ASCII value's length is the length of its string form.
                        if (SecsDataType == SECSII_DATA_TYPE.ASCII_TYPE)
                            DataBytes = Data.ToString().Length;
                        else if (SecsDataType == SECSII_DATA_TYPE.FT_4_TYPE)
                        {
                            TempDataSingle[0] = Convert.ToSingle(Data);
                            Data = TempDataSingle;
                            DataBytes = 1;
                        }
                        else if (SecsDataType == SECSII_DATA_TYPE.FT_8_TYPE)
                        {
                            TempDataDouble[0] = Convert.ToDouble(Data);
                            Data = TempDataDouble;
                            DataBytes = 1;
                        }
                        else if (SecsDataType == SECSII_DATA_TYPE.LIST_TYPE) CSWrapper.DataItemOut(ref RawData, 0, SECSII_DATA_TYPE.LIST_TYPE, ref Data);
                        else
                        {
                            TempData[0] = Convert.ToInt32(Data);
                            Data = TempData;
                            DataBytes = 1;
                        }
                    }
                    // List items were already written above, so only scalar and ASCII items are
                    // written here.
                    if (SecsDataType != SECSII_DATA_TYPE.LIST_TYPE)
                        CSWrapper.DataItemOut(ref RawData, DataBytes, SecsDataType, ref Data);
                }
            }

            // The message is posted to m_SyncContext, so RaiseEvent runs through that context
            // rather than directly on the calling thread.
            m_SyncContext.Post(Raise_S6F1_QGEvent, RawData);
            #endregion //Format 6.3.1 Equipment - send Data Send (S6F1)
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Raise_S6F1_QGEvent(object RawData)
        {
            // The system bytes are 0 because this is a primary message the equipment sends.
            RaiseEvent(0, 6, 1, 0, 0, RawData, ((byte[])RawData).Length);
        }
        //[End] - Equipment acknowledges S6F11 Event Report with S6F12.
        //Stream6, Function12, Event Report Acknowledge, ACKC6
        //[SEMI E30-1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S6F11_EventReportAck(int ulSystemBytes)
        {
            // The S6F12 acknowledge is built as one binary item and sent directly with the
            // received system bytes.
            object RawData = null, Data = new int[11];

            CSWrapper.DataItemOut(ref RawData, 1, SECSII_DATA_TYPE.BINARY_TYPE, ref Data);
            CSWrapper.SendSECSIIMessage(6, 12, 0, ref ulSystemBytes, RawData);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
        //[End] - Host acknowledges S6F11 Event Report with S6F12.
        //Stream6, Function12, Event Report Acknowledge, ACKC6
        //[SEMI E30-1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S6F12_EventReportAck(object RawData)
        {
            int SecsItemType = 0, index = 0;
            object RetItemData = null;

            SECSII_DATA_TYPE TYPE = CSWrapper.GetDataItemType(ref RawData, index);
            if (TYPE != SECSII_DATA_TYPE.BINARY_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.BINARY_TYPE, ref SecsItemType, ref RetItemData);

            // An acknowledge code of 0 counts as success, and any other value is reported as
            // ILLEGAL_DATA.
            if (((int[])RetItemData)[0] == 0)
                return PROCESS_MSG_RESULT.PROCESS_OK;
            else
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;
        }
        //[Start] - Host sends S6F15 Event Report Request
        //Stream6, Function15, Event Report Request, ERR
        //[SEMI E30-1103]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PROCESS_MSG_RESULT S6F15_EventReportRequest(int ulSystemBytes, object RawData)
        {
            int SecsItemType = 0, index = 0;
            object RetItemData = null;

            SECSII_DATA_TYPE TYPE = CSWrapper.GetDataItemType(ref RawData, index);
            // The body must be a U4 item carrying the event ID.
            if (TYPE != SECSII_DATA_TYPE.UINT_4_TYPE)
                return PROCESS_MSG_RESULT.ILLEGAL_DATA;

            index = CSWrapper.DataItemIn(ref RawData, index, SECSII_DATA_TYPE.UINT_4_TYPE, ref SecsItemType, ref RetItemData);

            // Only the first value of the U4 item is passed to the reply.
            S6F16_Reply(ulSystemBytes, ((int[])RetItemData)[0]);
            return PROCESS_MSG_RESULT.PROCESS_OK;
        }
    }
}

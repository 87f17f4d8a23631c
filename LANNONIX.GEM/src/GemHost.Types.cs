/*
 * Declares private data shapes used inside GemHost. These are a sequential-layout time record,
 * configuration settings split into feature switches and process program options, a spooled
 * message record, and three small classes. Each class matches a record by comparing that record's
 * ID with one stored integer. The integer field must be set before the match method is called,
 * because an unset entry holds 0 and so matches records whose ID is 0.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Concurrent;

namespace LANNONIX
{
    public partial class GemHost
    {
        /// <summary>
        /// Sequential layout keeps the eight ushort fields in their declared order, so reordering
        /// them changes the memory layout that any native caller sees.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }
        /// <summary>
        /// Config holds on/off switches per capability, while the nested process program struct
        /// carries file naming and body-handling options.
        /// </summary>
        private struct structGemConfig
        {
            public struct structConfig
            {
                public bool EstCommunication;
                public bool Control;
                public bool DynamicEvRepCfg;
                public bool VarDataCollect;
                public bool TraceDataCollect;
                public bool StatusDataCollect;
                public bool Alarm;
                public bool EqpConstants;
                public bool ProcessProgram;
                public bool EqpTerminal;
                public bool Clock;
                public bool LimitsMonitoring;
                public bool Spooling;
                public bool Event;
                public bool VID_Sorting;
                public bool VValueFillSpaceChar;
            }
            public struct structProcessProgram
            {
                public string PPFilePath;
                public string PPExtName;
                public bool PPIDWithExtName;
                public SECSII_DATA_TYPE PPBODYFormat;
                public string PPFormat;
                public bool PParmRangeCheck;
                public bool PPIDLimitUseNumeric;
                public bool PPOverwriteEnable;
                public bool PPDeleteDisable;
                public bool PPDuplicateCheck;
            }
            public structConfig Config;
            public structGemConfig.structProcessProgram ProcessProgram;
            /// <summary>
            /// Unlike the bool Config.Alarm switch of the same name, this field holds a
            /// SECSII_DATA_TYPE.
            /// </summary>
            public SECSII_DATA_TYPE Alarm;

            public bool AutoLoadDefaultReport;
            public bool CheckDeviceID;
            /// <summary>
            /// Encoding is a reference type, so a default-constructed config leaves this null until
            /// it is assigned.
            /// </summary>
            public Encoding TextEncoding;

        }

        private struct structSpoolData
        {
            public Int32 StreamNumber;
            public Int32 FunctionNumber;
            /// <summary>
            /// Length is stored apart from RawData, and nothing here keeps the two in agreement.
            /// </summary>
            public int W_Bit;
            public Int32 Length;
            public Byte[] RawData;
            public String FileName;
        }

        private sealed class EventEntry {
            public int EVID;
            public EventEntry() {}
            /// <summary>
            /// Equality on ID alone: with EVID 5, any structCEID whose ID is 5 matches.
            /// </summary>
            public bool MatchesEvent(GemHost.structCEID structCEID) {
                return structCEID.ID == EVID;
            }
        }

        private sealed class AlarmEntry {
            public int AlarmId;
            public AlarmEntry() {}
            public bool MatchesAlarm(GemHost.structALID structALID) {
                return structALID.ID == AlarmId;
            }
        }

        /// <summary>
        /// Mirrors EventEntry and AlarmEntry, but for equipment constant identifiers.
        /// </summary>
        private sealed class EcidMatcher {
            public int ECID;
            public EcidMatcher() {}
            /// <summary>
            /// Compares only the identifier, so every entry with a duplicate ECID matches the same
            /// constant.
            /// </summary>
            public bool MatchesEcid(GemHost.structECID structECID) {
                return structECID.ID == ECID;
            }
        }
    }
}

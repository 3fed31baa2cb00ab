/*
 * Turns decoded alarm and status blocks into readable output. DiagnosisAlarm looks up GSD texts
 * for an alarm's description bytes. ModuleStatus decodes a status description into 2-bit entries,
 * one per module, each with a fixed English text.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus {
    internal class DiagnosisAlarm {
        private ExtDiagnosisAlarm alarm;
        internal byte Alarm_Type_Number;

        internal DiagnosisAlarm(ExtDiagnosisAlarm alarm) {
            this.alarm = alarm;
            // The whole second byte is the lookup key. For alarms built by Create its top bit is
            // always 0.
            Alarm_Type_Number = alarm.block.data[1];
        }

        /// <summary>
        /// Unlike StatusMessage, there is no fallback to the GSD-wide tables, so an unknown type or
        /// a null gsd gives an empty list.
        /// </summary>
        internal List<DiagMessage> GetResourceTxt(GsdFile gsd) {
            if (gsd != null) {
                byte diagTypeNumber = Alarm_Type_Number;
                UnitDiagType diagType = null;
                if (gsd._unitDiagTypes.TryGetValue(diagTypeNumber, out diagType)) {
                    return DiagMessageFactory.GetMessages(diagType, alarm.Alarm_Data_Description);
                }

            }
            return new List<DiagMessage>();
        }
    }
    internal class ModuleStatus {
        private ExtDiagnosisStatus diagStatus;
        private List<ModuleStatusEntry> entries = new List<ModuleStatusEntry>();

        internal ModuleStatus(ExtDiagnosisStatus diagStatus) {
            this.diagStatus = diagStatus;
            Entries = CreateStatusEntries(diagStatus.Status_Data_Description);
        }

        internal List<ModuleStatusEntry> Entries {
            get { return entries; }
            private set { entries = value; }

        }

        /// <summary>
        /// Reads four 2-bit fields per byte, least significant first, numbers modules from 1 and
        /// skips zero fields. Byte 0x0D gives module 1 with status 1 and module 2 with status 3;
        /// modules 3 and 4 are 0 and are left out. An empty array gives no entries.
        /// </summary>
        private List<ModuleStatusEntry> CreateStatusEntries(byte[] Modul_Status_Array) {
            List<ModuleStatusEntry> entries = new List<ModuleStatusEntry>();
            for (int i = 0; i < Modul_Status_Array.Length; i++) {
                for (int j = 0; j < 4; j++) {
                    byte status_entry = (byte)((Modul_Status_Array[i] >> j * 2) & 3);
                    if (status_entry != 0) {
                        ModuleStatusEntry entry = new ModuleStatusEntry();
                        entry.ModuleNr = i * 4 + j + 1;
                        entry.status_entry = status_entry;
                        entries.Add(entry);
                    }
                }
            }
            return entries;
        }

        internal class ModuleStatusEntry {
            private int moduleNr;
            internal byte status_entry;

            internal int ModuleNr {
                get { return moduleNr; }
                set { moduleNr = value; }
            }

            public string Status {
                get { return GetStatusText(status_entry); }
            }

            /// <summary>
            /// CreateStatusEntries never stores 0, so the default case is reached only by values
            /// set on status_entry from outside.
            /// </summary>
            private static string GetStatusText(byte status_entry) {
                switch (status_entry) {
                    case 1:
                        return "Module correct, data invalid due to fault";
                    case 2:
                        return "Wrong module in use, data invalid";
                    case 3:
                        return "No module in use, data invalid";
                    default:
                        return string.Empty;
                }
            }
        }
    }
}

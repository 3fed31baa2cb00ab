/*
 * Splits a raw extended-diagnosis byte buffer into blocks, turns each block into a typed record,
 * and later maps the decoded numbers to texts from a GsdFile. GetDiagBlocks walks the buffer and
 * uses the top two bits of each header byte to pick the block kind and length. Create passes each
 * block to ExtDiagnosisStatus, ExtDiagnosisAlarm, IdentifierRelatedDiag or ChannelRelatedDiag, or
 * keeps its raw bytes. StatusMessage and ChannelRelatedDiag.GetResourceTxt then look up texts.
 * DiagMessageFactory reads single bits and bit ranges of a description array against GSD bit and
 * area tables whose numbering starts at a given offset.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PELTELOR.ElreVia.DeviceEditorProfibus;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus {
    /// <summary>
    /// Result of Create. The lists get one entry per block of their kind. deviceRelated and
    /// identDiag keep only the last such block and stay null when there is none.
    /// </summary>
    internal class ExtDiag {
        internal List<ExtDiagnosisStatus> status = new List<ExtDiagnosisStatus>();
        internal List<ExtDiagnosisAlarm> alarms = new List<ExtDiagnosisAlarm>();
        internal List<ChannelRelatedDiag> channelDiags = new List<ChannelRelatedDiag>();
        internal byte[] deviceRelated;
        internal IdentifierRelatedDiag identDiag;

        /// <summary>
        /// Parses only the first extDiagLen bytes of extDiag. A block whose constructor throws is
        /// dropped and parsing goes on with the next block; a status or alarm block shorter than
        /// four bytes is one such case. Blocks of selection 3 are split out but not stored.
        /// </summary>
        internal static ExtDiag Create(byte extDiagLen, byte[] extDiag, bool dpv1) {
            List<DiagBlock> blocks = GetDiagBlocks(extDiagLen, extDiag);
            ExtDiag extDiagStruct = new ExtDiag();
            foreach (DiagBlock block in blocks) {
                try {
                    if (block.selection == 0) {
                        if (dpv1) {
                            // For dpv1 selection-0 blocks, the top bit of the second byte tells
                            // status (1) from alarm (0). A second byte of 0x81 gives a status, and
                            // 0x01 gives an alarm.
                            if ((block.data[1] >> 7) == 1) {
                                ExtDiagnosisStatus status = new ExtDiagnosisStatus(block);
                                extDiagStruct.status.Add(status);
                            }
                            else {
                                ExtDiagnosisAlarm alarm = new ExtDiagnosisAlarm(block);
                                extDiagStruct.alarms.Add(alarm);
                            }
                        }
                        else {
                            // Without dpv1 the block is kept as raw bytes minus its header byte,
                            // and a later selection-0 block replaces an earlier one.
                            extDiagStruct.deviceRelated = new byte[block.length - 1];
                            Array.Copy(block.data, 1, extDiagStruct.deviceRelated, 0, block.length - 1);
                        }
                    }
                    else if (block.selection == 1) {
                        // A later selection-1 block replaces any earlier one.
                        extDiagStruct.identDiag = new IdentifierRelatedDiag(block);                        
                    }
                    else if (block.selection == 2) {
                        ChannelRelatedDiag diag = new ChannelRelatedDiag(block);
                        extDiagStruct.channelDiags.Add(diag);
                    }
                }
                catch (Exception) { }
            }
            return extDiagStruct;
        }
        /// <summary>
        /// Each block's length counts its header byte. Header 0x45 gives selection 0x45 &gt;&gt; 6
        /// = 1 and length 0x45 &amp; 0x3f = 5, so the block spans the header and the next four
        /// bytes, and the walk resumes five bytes on. Selection 2 blocks are always three bytes
        /// long and selection 3 blocks one byte.
        /// </summary>
        internal static List<DiagBlock> GetDiagBlocks(byte extDiagLen, byte[] extDiag) {
            List<DiagBlock> blocks = new List<DiagBlock>();
            int i = 0;
            while (i < extDiagLen) {
                DiagBlock block = new DiagBlock();
                block.selection = (byte)(extDiag[i] >> 6);
                switch (block.selection) {
                    case 0:
                    case 1:
                        block.length = (byte)(extDiag[i] & 0x3f);
                        break;
                    case 2:
                        block.length = 3;
                        break;
                    case 3:
                        block.length = 1;
                        break;
                    default:
                        break;
                }
                // Stops at a zero length, which is a selection 0 or 1 header with its low six bits
                // clear, or at a block that would run past extDiagLen. Blocks read before that
                // point are returned and the rest of the buffer is ignored.
                if (block.length <= 0 || (i + block.length) > extDiagLen) {
                    //Abbruch in ungültigem Block
                    break;
                }
                block.data = new byte[block.length];
                Array.Copy(extDiag, i, block.data, 0, block.data.Length);
                blocks.Add(block);
                i += block.length;
            }

            return blocks;
        }
    }

    /// <summary>
    /// One block as cut from the buffer. data holds length bytes starting with the header, so
    /// data[0] is always the header byte.
    /// </summary>
    internal class DiagBlock {
        internal byte selection;
        internal byte length;
        internal byte[] data;
    }
    internal class ExtDiagnosisStatus {
        internal DiagBlock block;
        internal byte status_type;
        internal byte slot_number;
        internal byte status_specifier;
        internal byte[] Status_Data_Description;

        /// <summary>
        /// Reads bytes 1 to 3 and copies everything from byte 4 on. The block needs at least four
        /// bytes, and a four-byte block gives an empty Status_Data_Description. Shorter blocks
        /// throw here, and Create catches that.
        /// </summary>
        internal ExtDiagnosisStatus(DiagBlock block) {
            this.block = block;
            // Masking drops the top bit that Create used to choose status over alarm.
            status_type = (byte)(block.data[1] & 0x7f);
            slot_number = block.data[2];
            status_specifier = (byte)(block.data[3] & 3);
            Status_Data_Description = new byte[block.data.Length - 3 - 1];
            Array.Copy(block.data, 4, Status_Data_Description, 0, block.data.Length - 3 - 1);
        }
    }
    internal class ExtDiagnosisAlarm {
        internal DiagBlock block;
        internal byte Alarm_Type;
        internal byte slot_number;
        internal byte Alarm_Specifier;
        internal bool Additional_Acknowledge;
        internal byte Sequence_Number;
        internal byte[] Alarm_Data_Description;

        /// <summary>
        /// Same layout as the status block, except that byte 3 also carries an acknowledge flag in
        /// bit 2 and a sequence number in bits 3 to 7. Byte 3 = 0x1D gives specifier 1, acknowledge
        /// true and sequence 3.
        /// </summary>
        internal ExtDiagnosisAlarm(DiagBlock block) {
            this.block = block;
            Alarm_Type = (byte)(block.data[1] & 0x7f);
            slot_number = block.data[2];
            Alarm_Specifier = (byte) (block.data[3] & 3);
            Additional_Acknowledge = (block.data[3] & 4) > 0;
            Sequence_Number = (byte)(block.data[3] >> 3);
            Alarm_Data_Description = new byte[block.data.Length - 3 - 1];
            Array.Copy(block.data, 4, Alarm_Data_Description, 0, block.data.Length - 3 - 1);
        }
    }

    internal class IdentifierRelatedDiag {
        private DiagBlock block;
        //aufbereitete Daten
        internal List<int> diagEntries = new List<int>();
        internal byte[] Identifier_Diagnosis_Data_Array;

        internal IdentifierRelatedDiag(DiagBlock block) {
            this.block = block;
            Identifier_Diagnosis_Data_Array = new byte[block.data.Length - 1];
            Array.Copy(block.data, 1, Identifier_Diagnosis_Data_Array, 0, block.data.Length - 1);      
            // Replaces the empty list from the field initializer with the decoded one.
            diagEntries = CreateDiagEntries(Identifier_Diagnosis_Data_Array);
        }

        /// <summary>
        /// Turns each set bit into a 1-based number, taking the least significant bit first within
        /// each byte. Bytes {0x05, 0x80} give 1 and 3 from the first byte and 16 from bit 7 of the
        /// second. An empty array gives an empty list.
        /// </summary>
        private List<int> CreateDiagEntries(byte[] identifierArray) {
            List<int> diagEntries = new List<int>();
            for (int i = 0; i < identifierArray.Length; i++) {
                for (int b = 0; b < 8; b++) {
                    bool isSet = ((identifierArray[i] >> b) & 1) == 1;
                    if (isSet) diagEntries.Add(i * 8 + b + 1);
                }
            }
            return diagEntries;
        }
    }

    internal class ChannelRelatedDiag {
        private DiagBlock block;
        //aufbereitete Daten
        internal byte Identifier_Number;
        internal byte Channel_Number;
        internal byte Input_Output_Selection;
        internal byte Error_Type;
        internal byte Channel_Type;
        internal string diagTxt = String.Empty;
        internal string diagHelp = String.Empty;

        /// <summary>
        /// Splits the three fixed bytes: the low six bits of the header and of byte 1, then the top
        /// two bits of byte 1. Byte 2 gives a five-bit error type (0 to 31) and a three-bit channel
        /// type.
        /// </summary>
        internal ChannelRelatedDiag(DiagBlock block) {
            this.block = block;
            Identifier_Number = (byte)(block.data[0] & 0x3f);
            Channel_Number = (byte)(block.data[1] & 0x3f);
            Input_Output_Selection = (byte)(block.data[1] >> 6);
            Error_Type = (byte)(block.data[2] & 0x1f);
            Channel_Type = (byte)(block.data[2] >> 5);
        }

        /// <summary>
        /// Error types 16 to 31 take their texts from the GSD. The module whose Reference equals
        /// module_ref is tried first; if that module is missing or has no entry, the GSD-wide
        /// channel table is used. With a null gsd both strings stay empty. All other types get a
        /// fixed English text.
        /// </summary>
        internal void GetResourceTxt(GsdFile gsd, long module_ref) {
            if (Error_Type >= 16 && Error_Type <= 31) {
                //manufacturer specific -> resource handling
                if (gsd != null) {
                    Module module = gsd.Modules.Find(match => match.Reference == module_ref);
                    if (module != null && TryGetDiag(module.ChannelDiag)) {
                        return;
                    }

                    TryGetDiag(gsd._channelDiag);
                }
            }
            else {
                //common diag -> hard code text
                diagTxt = GetErrorTxt(Error_Type);
            }
        }

        /// <summary>
        /// Returns true only when a text exists for Error_Type. Help is filled only together with a
        /// text, so a help entry on its own is ignored. A false result lets the caller try the next
        /// table.
        /// </summary>
        private bool TryGetDiag(ChannelDiag channelDiag) {
            if (channelDiag != null) {
                
                string errorTxt=string.Empty;
                if (channelDiag._htValueText.TryGetValue(Error_Type, out errorTxt)) {
                    diagTxt = errorTxt;
                    string errorHelp = string.Empty;
                    if (channelDiag._htValueHelp.TryGetValue(Error_Type, out errorHelp)) {
                        diagHelp = errorHelp;
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Type 0 and types 10 to 15 fall to the default case and give an empty string.
        /// </summary>
        private static string GetErrorTxt(byte errorType) {
            switch (errorType) {
                case 1:
                    return "Short circuit";
                case 2:
                    return "Undervoltage";
                case 3:
                    return "Overvoltage";
                case 4:
                    return "Overload";
                case 5:
                    return "Overtemperature";
                case 6:
                    return "Line break";
                case 7:
                    return "Upper limit value exceeded";
                case 8:
                    return "Lower limit value underrun";
                case 9:
                    return "Error";
                default:
                    return String.Empty;
            }
        }
    }

    internal class StatusMessage {
        private ExtDiagnosisStatus status;
        internal byte Diag_Type_Number;
        internal StatusMessage(ExtDiagnosisStatus status) {
            this.status = status;
            // Keeps the whole second byte, top bit included, as the key for _unitDiagTypes. For
            // status blocks built by Create that bit is always 1, so the key is 0x83 rather than
            // 3.
            Diag_Type_Number = status.block.data[1];
        }
        

        internal List<DiagMessage> GetResourceTxt(GsdFile gsd){
            if (gsd != null) {
                byte diagTypeNumber = Diag_Type_Number;
                UnitDiagType diagType = null;
                // When no unit diag type matches, falls back to the GSD-wide bit and area tables
                // and treats desc bit 0 as table bit 24.
                if (gsd._unitDiagTypes.TryGetValue(diagTypeNumber, out diagType)) {
                    return DiagMessageFactory.GetMessages(diagType, status.Status_Data_Description);
                }
                else return DiagMessageFactory.GetMessages(24, status.Status_Data_Description, gsd._alDiagAreas, gsd._htDiagBits);
            }
            // A null gsd yields an empty list.
            return new List<DiagMessage>();
        }
    }

    class DiagMessage{
        internal string diagTxt=string.Empty;
        internal string diagHelp=string.Empty;

    }

    class DiagMessageFactory{
        /// <summary>
        /// A unit diag type is read with offset 24, the same numbering that StatusMessage uses for
        /// its GSD-wide fallback.
        /// </summary>
        internal static List<DiagMessage> GetMessages(UnitDiagType diagType, byte[] desc) {
            return GetMessages(24, desc, diagType.diagAreas, diagType.diagBits);
        }
        /// <summary>
        /// Offset 0 numbers the table bits from the first bit of desc.
        /// </summary>
        internal static List<DiagMessage> GetMessages(GsdFile gsd, byte[] desc) {
            return GetMessages(0, desc, gsd._alDiagAreas, gsd._htDiagBits);
        }
        /// <summary>
        /// Bit i of desc (byte i / 8, bit i % 8, least significant first) is looked up as key i +
        /// offset. A single bit gives a message only when its matching on or off text exists, and
        /// an area gives one when its text or its help exists. In the result, all bit messages come
        /// before all area messages.
        /// </summary>
        internal static List<DiagMessage> GetMessages(ushort offset, byte[] desc, List<DiagArea> diagAreas, Dictionary<ushort, DiagBit> diagBits) {
            List<DiagMessage> diagnoses = new List<DiagMessage>();
            //status
            for (ushort i = 0; i < desc.Length*8; i++) {
                DiagBit diagBit = null;
                if (diagBits.TryGetValue((ushort)(i + offset), out diagBit)) {
                    byte descItem = desc[i / 8];
                    bool isSet = ((descItem >> (i % 8)) & 1) == 1;
                    DiagMessage diag = GetDiagMessage(diagBit, isSet);
                    if (diag != null) {
                        diagnoses.Add(diag);
                    }
                }
            }
            //areas
            foreach (DiagArea diagArea in diagAreas) {
                // Areas starting before offset or ending at or past offset plus desc.Length*8 are
                // skipped.
                if (diagArea.lFirstBit >= offset && diagArea.lLastBit < offset + desc.Length * 8) {
                    ushort value = GetValue(offset, diagArea, desc);
                    DiagMessage diag = new DiagMessage();
                    diag.diagTxt = diagArea.GetText(value);
                    diag.diagHelp = diagArea.GetHelp(value);
                    if (!String.IsNullOrEmpty(diag.diagTxt) || !String.IsNullOrEmpty(diag.diagHelp)) {
                        // Null or empty strings are set to String.Empty, so callers never see a
                        // null field on an area message.
                        if (String.IsNullOrEmpty(diag.diagTxt)) diag.diagTxt = String.Empty;
                        if (String.IsNullOrEmpty(diag.diagHelp)) diag.diagHelp = String.Empty;
                        diagnoses.Add(diag);
                    }
                }
            }
            return diagnoses;
        }
        /// <summary>
        /// Uses the on texts for a set bit and the off texts for a cleared one. Returns null when
        /// the chosen text is empty, even if help exists, so help alone never produces a message.
        /// </summary>
        private static DiagMessage GetDiagMessage(DiagBit diagBit, bool isSet) {
            bool hasText = false;
            DiagMessage diag = new DiagMessage();


            if (isSet) {
                if (!String.IsNullOrEmpty(diagBit.stTextOn)) {
                    diag.diagTxt = diagBit.stTextOn;
                    hasText = true;
                }
                if (!String.IsNullOrEmpty(diagBit.stHelpOn)) {
                    diag.diagHelp = diagBit.stHelpOn;
                }
            }
            else {
                if (!String.IsNullOrEmpty(diagBit.stTextOff)) {
                    diag.diagTxt = diagBit.stTextOff;
                    hasText = true;
                }
                if (!String.IsNullOrEmpty(diagBit.stHelpOff)) {
                    diag.diagHelp = diagBit.stHelpOff;
                }
            }
            if (hasText) {
                return diag;
            }
            return null;
        }
        /// <summary>
        /// Packs bits lFirstBit to lLastBit, shifted down by offset, into a number with the first
        /// bit as least significant. With offset 24 and bits 26 to 28, indices 2 to 4 are read. If
        /// data[0] = 0x14, bits 2 and 4 are set, giving 1 + 4 = 5. BitArray orders bits the same
        /// way as the single-bit loop above.
        /// </summary>
        private static ushort GetValue(ushort offset, DiagArea diagArea, byte[] data) {
            int firstIndex = diagArea.lFirstBit - offset;
            int lastIndex = diagArea.lLastBit - offset;
            BitArray bits = new BitArray(data);
            ushort value = 0;
            for (int i = firstIndex; i <= lastIndex; ++i) {
                if (bits.Get(i)) {
                    value += (ushort)(1 << (i - firstIndex));
                }
            }
            return value;
        }


    }
}

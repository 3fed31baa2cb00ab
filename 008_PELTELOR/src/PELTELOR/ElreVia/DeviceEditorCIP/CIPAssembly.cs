/*
 * Parses one assembly entry of an EDS file into a name, a link path, a byte size, a descriptor and
 * a flat list of parameter objects with bit offsets. ParseAssemblyLine reads the split entries by
 * position. The first four fill the header fields, entries 4 and 5 are skipped, and from entry 6
 * on the entries alternate between a member bit size and a member reference. Each reference is
 * looked up through the CIPEDSFile passed in, both as an assembly and as a parameter. Only members
 * that this file can already return end up in AssemblyParameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    public class CIPAssembly
    {
        public string stName = string.Empty;
        public EPath LinkPath = null;

        /// <summary>
        /// Set from the parse of the size entry, and set to true once any member bit size parses.
        /// </summary>
        public bool bSizeValid = false;
        /// <summary>
        /// Size in bytes; after parsing it is at least the member bits rounded up to whole bytes.
        /// </summary>
        public uint uiSize = 0;
        public uint uiDescriptor = 0;

        /// <summary>
        /// Flattened members in line order; the contents of a nested assembly are inserted where
        /// its reference appears.
        /// </summary>
        public List<CIPParameter> AssemblyParameters;

        /// <summary>
        /// Lowercased member reference names in line order, empty ones excluded; names that resolve
        /// to nothing are kept as well.
        /// </summary>
        public List<string> stListMemberReference;

        public CIPAssembly()
        {
            AssemblyParameters = new List<CIPParameter>();
            stListMemberReference = new List<string>();
        }

        /// <summary>
        /// Fills this object from one assembly line; stKey is used only to build a path when the
        /// path entry is empty.
        /// </summary>
        public bool ParseAssemblyLine(string stKey, string stLine, CIPEDSFile edsfile)
        {
            string[] stSplitLine = CIPHelper.SplitLine(stLine);
            int nLinecount = 0;
            uint uiSumBitSize = 0; //Maximum possibly Bitfield line size
            uint uiParamOffset = 0;     // Actual Parameter Offset
            NumberStyles style = NumberStyles.None;
            for (int i = 0; i < stSplitLine.Length; i++, nLinecount++)
            {
                // The original entry keeps its case for the name and the path, while readString is
                // trimmed and lowercased for numbers and references.
                string readStringOriginal = stSplitLine[i];
                string readString = readStringOriginal.Trim().ToLowerInvariant();

                // The number style is chosen per entry, so a hex size or descriptor does not
                // affect the entries after it.
                if (readString.StartsWith("0x"))
                {
                    style = NumberStyles.HexNumber;
                    readString = readString.Replace("0x", "");
                }
                else
                    style = NumberStyles.Integer;
                switch (nLinecount)
                {
                    case 0:
                        stName = readStringOriginal.Replace("\"", ""); break;
                    case 1:
                        LinkPath = new EPath();
                        // Only an entry of exactly two quotes counts as empty. The key's number
                        // gives the instance, so Assem100 yields 100, written as hex 64. If no
                        // number is left after assem is removed, LinkPath stays a new, unset
                        // EPath.
                        if (readStringOriginal.Trim().Equals("\"\""))
                        {
                            // Empty Assembly Path name
                            uint iAssemblyid = 0;
                            if (uint.TryParse(stKey.Trim().ToLowerInvariant().Replace("assem", ""), out iAssemblyid))
                            {
                                //Class Segment: Assembly Object class (4)
                                //Instance segment: iAssemblyid to match the assembly
                                //Atrrib: 03 attribute id 03 (Data)
                                string stEmptyAssemblyPath = "20 04 24 ";
                                stEmptyAssemblyPath += iAssemblyid.ToString("X");
                                stEmptyAssemblyPath += " 30 03";

                                LinkPath.SetEPath(stEmptyAssemblyPath, true);
                            }
                        }
                        else
                        {
                            // Normal Value
                            LinkPath.SetEPath(readStringOriginal.Replace("\"", ""), true);
                        }
                        break;
                    case 2:
                        // Member bits that need more bytes than this replace uiSize below.
                        bSizeValid = edsfile.TryParseValue(readString, style, ref uiSize, false);
                        break;
                    case 3:
                        // A value that fails to parse sets uiDescriptor to 0, because TryParse
                        // always writes its out value.
                        uint.TryParse(readString, style, null, out uiDescriptor); break;

                    default: //Line 6 (Index 5) heißt Anzahl der Pfade = Membercount (wird nicht ausgewertet), die restlichen Pfade sollen geparst werden
                        // Entries 4 and 5 pass through here without effect.
                        if (nLinecount >= 6)
                        {
                            // Odd entries from 7 on are references, and each uses the bit sum that
                            // includes the even entry before it. Example: 16, param1, 8, param2
                            // give param1 offset 0 with 16 bits and param2 offset 16 with 8 bits,
                            // for a total of 24 bits.
                            if (nLinecount % 2 != 0)
                            {
                                if (readString != string.Empty)
                                    stListMemberReference.Add(readString);
                                // The same name is tried both as an assembly and as a parameter,
                                // so a name known as both contributes both.
                                CIPAssembly RefAssembly = edsfile.GetAssembly(readString);
                                if (RefAssembly != null)
                                {
                                    // Same Assembly nested -> Add Content to current List of Members
                                    // Assembly of Assemblies
                                    AssemblyParameters.AddRange(RefAssembly.AssemblyParameters);
                                }
                                CIPParameter RefParam = edsfile.GetParam(readString);
                                if (RefParam != null)
                                {
                                    // These values are written on the object that GetParam
                                    // returns; no copy is made here.
                                    RefParam.uiOffset = uiParamOffset;
                                    RefParam.uiBitSize = (uint)(uiSumBitSize - uiParamOffset);
                                    AssemblyParameters.Add(RefParam);
                                }
                                // This advances even when nothing matched, so an empty or unknown
                                // reference leaves its bits as a gap before the next member.
                                uiParamOffset = uiSumBitSize;
                            }
                            else // parse Assembly member bitsize
                            {
                                uint uiMemberSize;
                                // A size that fails to parse adds nothing, so the reference that
                                // follows gets a bit size of 0.
                                if (uint.TryParse(readString, style, null, out uiMemberSize))
                                {
                                    uiSumBitSize += uiMemberSize;
                                    bSizeValid = true;
                                }
                            }
                        }
                        break;
                }
            }
            if (stSplitLine.Length > 0)
            {
                // Member bits are rounded up to whole bytes. For example, 12 member bits give
                // uiSize 2, and a line without members keeps its size field.
                uiSize = Math.Max(uiSize, (uiSumBitSize + 7) / 8);

                // True whenever the line split into at least one entry, even if no member was
                // resolved.
                return true;
            }
            else
                return false;
        }
    }
}

/*
 * Converts CIP paths between text (space-separated hex bytes, or an IEC array such as
 * "[16#20,16#04]") and a list of segments, and reads class, instance and attribute objects back
 * out of them. The string form of SetEPath walks the bytes in order: each header byte is split
 * into a 3-bit segment type and a 5-bit format, and the format decides how many following bytes
 * belong to that segment. ToString and GetIECArray write the same header and data bytes back out,
 * so their text can be parsed again. Segments can also be built with AppendLogicalSegment,
 * AppendEPath or the CIPObject form of SetEPath, and GetCIPObjects turns logical segments back
 * into CIPObject values. Every one of these reads the shared padding mode, which only the
 * constructor or Clone sets.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using PELTELOR.ElreVia.Controls;
using System.Globalization;


namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    /// <summary>
    /// A path is held as a Segments list plus a padding mode; both are public to the code around it
    /// through Segments, bIsPadded, Length and IsZero.
    /// </summary>
    public class EPath
    {
        #region Constructors

        /// <summary>
        /// Leaves the path empty and packed, so Length is 0 and IsZero is true until a SetEPath or
        /// Append call fills Segments.
        /// </summary>
        public EPath()
        {
            Segments = null;           
        }

        /// <summary>
        /// user can specify the format of EPath
        /// </summary>
        /// <param name="ePathType"></param>
        public EPath(EPathType ePathType)
        {
            // Only the padding mode is set here; Segments stays null, which Length, IsZero,
            // ToString and GetCIPObjects all treat as an empty path.
            this.ePathType = ePathType;
        }

        #endregion Constructors

        #region Attributes

        /// <summary>
        /// Defaults to packed; SetEPath(string) reads but never changes it, so it is fixed once the
        /// object is built or Clone has run.
        /// </summary>
        private EPathType ePathType = EPathType.PACKED;

        /// <summary>
        /// Counts one header byte per segment plus every data byte after it, pad and length bytes
        /// included, e.g. "20 04 24 01" gives 2 + 1 + 1 = 4; null or empty Segments gives 0.
        /// </summary>
        public uint Length
        {
            get
            {
                uint Length = 0;

                if (Segments != null)
                {
                    if (Segments.Count == 0)
                    {
                        return 0;
                    }
                    
                    //packed logical segment is 2 bytes for short type so add number of Logical Segments                   
                    Length = (uint)(Segments.Count);
                    foreach (CIPSegment Segment in Segments)
                    {
                        Length += (uint)Segment.astSegment.Length;
                    }

                }
                else
                {
                    return 0;
                }
                return Length;
            }
        }

        /// <summary>
        /// Each entry is one header byte with its trailing bytes; the list is replaced as a whole
        /// by the SetEPath overloads and grown in place by the Append methods.
        /// </summary>
        public List<CIPSegment> Segments;

        /// <summary>
        /// In padded mode the logical parser and AppendLogicalSegment put a zero byte after the
        /// header of 16- and 32-bit logical values, and GetCIPObjects skips that byte when it reads
        /// them.
        /// </summary>
        public bool bIsPadded
        {
            get
            {
                return (ePathType == EPathType.PADDED);
            }
        }

        #endregion Attributes

        #region CIP_Constants

        /// <summary>
        /// The value is the top three bits of a header byte, so 0x20 gives LOGICAL_SEGMENT and 0x80
        /// gives DATA_SEGMENT; a header of 0xE0 or above gives 7, which is not defined and makes
        /// the parser return false.
        /// </summary>
        public enum CIPSegmentType : byte
        {
            PORT_SEGMENT = 0x00,//SEGMENT_TYPE_PORT
            LOGICAL_SEGMENT = 0x01,//SEGMENT_TYPE_LOGICAL
            NETWORK_SEGMENT = 0x02,
            SYMBOLIC_SEGMENT = 0x03,
            DATA_SEGMENT = 0x04,//SEGMENT_TYPE_DATA
            CONSTRUCTED_DATATYPE = 0x05, //SEGMENT_TYPE_TYPE_CONSTRUCTED
            ELEMENTARY_DATATYPE = 0x06,//SEGMENT_TYPE_TYPE_ELEMENTARY
        }

        /// <summary>
        /// The value sits in bits 2 to 4 of byFormat, e.g. INSTANCE in byFormat 0x04 makes header
        /// byte 0x24, and ATTRIBUTE makes 0x30.
        /// </summary>
        public enum LogicalSegmentType : byte
        {
            CLASS = 0x00,//LOGICAL_TYPE_CLASS
            INSTANCE = 0x01,//LOGICAL_TYPE_INSTANCE
            CONNECTIONPOINT = 0x03,
            ATTRIBUTE = 0x04,
        }

        /// <summary>
        /// Only logical segments and ANSI data segments are affected by this choice in the parser;
        /// port segments are padded to an even length in both modes.
        /// </summary>
        public enum EPathType
        {
            PADDED = 0x00,
            PACKED = 0x01,
        }

        #endregion CIP_Constants

        #region Methods

        /// <summary>
        /// Converts EPath into object 
        /// </summary>
        /// <returns>Returns false if string Format is wrong</returns>
        public bool SetEPath(string stLine, bool bPacked)
        {           
            // Parses the whole line into a new list first and assigns Segments only when every
            // byte has been used, so any false return leaves the path as it was; j keeps its value
            // after each copy loop so that i can be moved past the copied bytes.
            int j = 0;
            List<CIPSegment> EPath_Segments = new List<CIPSegment>();
            List<string> stlstLine = new List<string>();            
            try
            {
                // Only outer spaces are removed; the bracket test that follows decides between the
                // IEC array form and the space-separated hex form.
                stLine = stLine.Trim();
                //IEC Array format
                if (stLine.StartsWith("[") && stLine.EndsWith(@"]"))
                {                
                    stLine = stLine.TrimStart('[').TrimEnd(']');
                    // Commas are the only separators in this form, so "[16#20,16#04]" gives the
                    // items "16#20" and "16#04".
                    stlstLine = new List<string>(stLine.Split(','));                                               
                    // A single item, or the empty text inside "[]", is refused here, so an IEC
                    // path needs at least two bytes.
                    if (stlstLine.Count > 1)
                    {
                        //edit list
                        for (int i = 0; i < stlstLine.Count; i++)
                        {
                            stlstLine[i] = stlstLine[i].Trim(); 
                            // Items with the 16# prefix keep their hex digits as written; they are
                            // checked only later by the hex byte.Parse, whose exception returns
                            // false through the catch.
                            if (stlstLine[i].StartsWith("16#"))
                            {                            
                                stlstLine[i] = stlstLine[i].Remove(0, 3).TrimStart();                            
                            }
                            else
                            {
                                byte byLine = 0;
                          
                                // Items without the prefix are read as decimal, e.g. "36" becomes
                                // "24"; an item that does not parse as a byte leaves byLine at 0
                                // and becomes "00".
                                byte.TryParse(stlstLine[i], out byLine);
                                stlstLine[i] = byLine.ToString("X2");
                            }                        
                        }                    
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // try ElreVia manner
                    foreach (string Part in stLine.Split(' '))
                    {
                        byte b = 0;

                        // Repeated spaces make empty parts, which are skipped, so "20  04" reads
                        // the same as "20 04".
                        if (Part != "")
                        {
                            if (byte.TryParse(Part, NumberStyles.AllowHexSpecifier, null, out b))
                            {
                                // Each token must be one or two hex digits, e.g. "4" is stored as
                                // "04"; "004" is refused even though it would parse as a byte.
                                if (Part.Length == 2)
                                {
                                    stlstLine.Add(Part);
                                }
                                else if (Part.Length == 1)
                                {
                                    stlstLine.Add("0" + Part);
                                }
                                else
                                {                                
                                    return false;
                                }
                            }
                            else
                            {
                           
                                return false;
                            }
                        }
                    }
                }

                // Input holding only spaces ends here with no bytes, and an empty path is refused.
                if (stlstLine.Count == 0)
                {             
                    return false;
                }
           
                List<string> stSegments = new List<string>();
                for (int i = 0; i < stlstLine.Count; i++)
                {
                    // i always points at a header byte here; each segment case moves i to its own
                    // last byte so that the loop's increment lands on the next header.
                    byte byValue = byte.Parse(stlstLine[i], NumberStyles.AllowHexSpecifier);
                    CIPSegment Segment = new CIPSegment();                
                    byte byFormattedLength = 0;                
                    stSegments.Clear();
                    // Example: header 0x25 splits into type 1 (logical) and format 0x05.
                    Segment.eType = (CIPSegmentType)((byValue & 0xE0) >> 5);

                    // Types 0 to 6 are defined and pass; only 7 is refused.
                    if (Enum.IsDefined(typeof(CIPSegmentType), Segment.eType))
                    {
                        //copy byte by byte because of length information                   
                        Segment.byFormat = (byte)(byValue &0x1F);
                    }
                    else
                    {
                        return false;
                    }

                    switch (Segment.eType)
                    {
                        // A port segment holds one link address byte, or a size byte followed by
                        // that many address bytes when format bit 0x10 is set, plus two
                        // port-number bytes when the low four bits are all ones.
                        case CIPSegmentType.PORT_SEGMENT:
                            {
                                //extended link address: next byte is the length of the link address
                                if ((Segment.byFormat & 0x10) != 0)
                                {
                                    // The size byte itself is copied with the address, hence the
                                    // +1; e.g. "12 03 AA BB CC" gives 4 bytes to copy.
                                    byFormattedLength = byte.Parse(stlstLine[i + 1], NumberStyles.AllowHexSpecifier);
                                    byFormattedLength++;
                                }
                                else
                                {
                                    byFormattedLength = 1;
                                }

                                //extended port identifier
                                if ((Segment.byFormat & 0x0F) == 0x0F)
                                {
                                    byFormattedLength += 2;
                                }

                                // Runs out of input means a short path, which returns false rather
                                // than storing a partial segment.
                                for (j = i + 1; j < i + 1 + byFormattedLength; j++)
                                {
                                    if ((stlstLine.Count == 0) || (j > stlstLine.Count - 1))
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        stSegments.Add(stlstLine[j]);
                                    }
                                }
                                // Leaves i on the last copied byte, for the loop increment to step
                                // past it.
                                i = j - 1;

                                // Header plus body must be even, so an odd total reads one more
                                // byte that has to be zero; in the example above 1 + 4 = 5, so a
                                // sixth byte "00" is expected and stored.
                                if ((byFormattedLength + 1) % 2 != 0)
                                {
                                    i++;
                                    // The pad is read as decimal, so only text that reads as zero
                                    // passes; a missing pad or a hex letter throws and returns
                                    // false through the catch.
                                    if (byte.Parse(stlstLine[i]) != 0)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        stSegments.Add("00");
                                    }
                                }

                                Segment.astSegment = stSegments.ToArray();
                            }
                            break;

                        // The format bits 2 to 4 give the logical type and bits 0 to 1 give the
                        // value size; types 5 and 6 have their own sizes and are checked first.
                        case CIPSegmentType.LOGICAL_SEGMENT:
                            {
                                //FormatID 10,11 with value , 00.01 with 1,2 or 4 byte                            
                                byte ByteFormat = (byte)((Segment.byFormat & 0x1C) >> 2);
                                //Adress bits
                                byFormattedLength = (byte)(Segment.byFormat & 0x03);

                                //check special format with numeric symbol type(class&member with symbol)
                                if (ByteFormat == 5)
                                {
                                    if ((byFormattedLength == 0))
                                    {
                                        //get special data type
                                        byte SpecialType = 0;
                                    
                                        // Type 5 needs its next byte to be 4; that byte and the
                                        // eight after it, nine bytes in all, are copied, e.g.
                                        // header 0x34 followed by 04 and eight more bytes.
                                        SpecialType = byte.Parse(stlstLine[i + 1], NumberStyles.AllowHexSpecifier);
                                        if (SpecialType == 4)//symbol with numeric identifier
                                        {
                                            //formatted is like Network segment, next byte is the length
                                            byFormattedLength = 0x09;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (ByteFormat == 6)
                                {
                                    // Type 6 (header 0x38) takes one value byte and accepts no
                                    // other size bits.
                                    if ((byFormattedLength == 0))
                                    {
                                        byFormattedLength = 0x01;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }                           
                                else
                                {
                                    // Size 0, 1 and 2 map to 1, 2 and 4 value bytes; size 3 is
                                    // refused.
                                    switch (byFormattedLength)//Format ID 0: 8-bit logical address, 1: 16-bit logical address, 2: 32-bit logical address
                                    {
                                        case 0x00:
                                            {
                                                byFormattedLength = 1;
                                            }
                                            break;
                                        case 0x01:
                                            {
                                                byFormattedLength = 2;

                                            }
                                            break;
                                        case 0x02:
                                            {
                                                byFormattedLength = 4;

                                            }
                                            break;
                                        default:
                                            {
                                                return false;
                                            }
                                    }
                                }

                                // In padded mode a 2- or 4-byte value makes header plus value odd,
                                // so a zero pad is read and stored before the value, e.g. "25 00
                                // 34 12" gives astSegment 00 34 12, while packed "25 34 12" gives
                                // 34 12.
                                if (bIsPadded)
                                {
                                    if ((byFormattedLength + 1) % 2 != 0)
                                    {                                 
                                        i++;
                                        if (byte.Parse(stlstLine[i]) != 0)
                                        {                                       
                                            return false;
                                        }
                                        else
                                        {
                                            stSegments.Add("00");
                                        }
                                    }
                                }

                                //extract length from segment length(byte 2-5)
                                for (j = i + 1; j < i + 1 + byFormattedLength; j++)
                                {                           
                                    // The copy starts after the pad when there is one, because i
                                    // was moved onto the pad above.
                                    if ((stlstLine.Count == 0)||(j  > stlstLine.Count - 1))
                                    {                               
                                        return false;
                                    }
                                    else
                                    {
                                        stSegments.Add(stlstLine[j]);
                                    }
                                }                          

                                // i now rests on the last value byte, ready for the next header.
                                i = j - 1;
                                Segment.astSegment = stSegments.ToArray();
                            }
                            break;
                        // Without format bit 0x10 a network segment carries a single data byte;
                        // with it, the next byte counts 16-bit words.
                        case CIPSegmentType.NETWORK_SEGMENT: 
                            {
                                //1 Byte NSegment type + length + physical byte
                                //len, max 0xff for Type DevNetData with inactive checksum can be 1                            
                                byte Checksum = (byte)(Segment.byFormat&0x10);
                                if(Checksum == 0)//if inactive checksum byte is not included
                                {
                                    byFormattedLength = 1;
                                }
                                else
                                {
                                    // The word count becomes a byte count plus one for the count
                                    // byte itself, e.g. "50 02 AA BB CC DD" copies 5 bytes, 02
                                    // through DD.
                                    byFormattedLength = byte.Parse(stlstLine[i + 1], NumberStyles.AllowHexSpecifier);
                                    byFormattedLength *= 2;
                                    byFormattedLength ++;
                                }

                                //extract length from segment length(byte 2)
                                for (j = i + 1; j < i + 1 + byFormattedLength; j++)
                                {                               
                                    if ((stlstLine.Count == 0) || (j  > stlstLine.Count - 1))
                                    {                                 
                                        return false;
                                    }
                                    else
                                    {                                   
                                        stSegments.Add(stlstLine[j]);
                                    }                                
                                }                            
                                i = j - 1;
                                Segment.astSegment = stSegments.ToArray();
                            }
                            break;

                        // Format 0 (header 0x60) marks an extended symbol whose next byte gives a
                        // kind and a size; any other format is the number of symbol characters,
                        // e.g. "63 41 42 43" copies three bytes.
                        case CIPSegmentType.SYMBOLIC_SEGMENT:
                            {
                                if (Segment.byFormat == 0)
                                {
                                    //one byte is missing so I extract length from data
                                    byte SymbolLine = byte.Parse(stlstLine[i + 1], NumberStyles.AllowHexSpecifier);
                                    //1110 0000
                                    byte SymbolType = (byte)((SymbolLine  &0xE0) >> 5);
                                    //0001 1111
                                    byFormattedLength = (byte)(SymbolLine & 0x1F);

                                    // Kind 1 doubles the size and kind 2 triples it; kinds 3, 4
                                    // and 5 and undefined kinds are refused.
                                    switch (SymbolType)
                                    {
                                        case 1://Extended String
                                            byFormattedLength *= 2;//One char is two byteswide
                                            break;

                                        case 2://Datetime Sring
                                            byFormattedLength *= 3;
                                            break;

                                        case 3://Simple Network String:
                                               //there should be no such thing in IEC Strings
                                            return false;

                                        case 4://Extended Network String
                                            return false;

                                        case 5://Safety Short String
                                            return false;

                                        // Kind 6 is a numeric symbol whose size code 6, 7 or 8
                                        // means 1, 2 or 4 value bytes, e.g. "60 C6 05" copies C6
                                        // 05.
                                        case 6://ANSI Extended Symbol Segment
                                            switch (byFormattedLength)
                                            {
                                                case 6:
                                                    byFormattedLength = 1;
                                                    break;

                                                case 7:
                                                    byFormattedLength = 2;
                                                    break;

                                                case 8:
                                                    byFormattedLength = 4;
                                                    break;

                                                default:
                                                    return false;
                                            }
                                            break;

                                        default:
                                            return false;
                                    }

                                    // Counts the kind/size byte, which is copied along with the
                                    // symbol data.
                                    byFormattedLength++;//Charache byte
                                }
                                else
                                {
                                    //extended string with length
                                    byFormattedLength = Segment.byFormat;
                                }

                                //extract length from segment length(byte 2)
                                for (j = i + 1; j < i + 1 + byFormattedLength; j++)
                                {                                
                                    if ((stlstLine.Count == 0) || (j  > stlstLine.Count - 1))
                                    {                                   
                                        return false;
                                    }
                                    else
                                    {                                   
                                        stSegments.Add(stlstLine[j]);
                                    }
                                }
                           
                                i = j - 1;
                                Segment.astSegment = stSegments.ToArray();
                            }
                            break;

                        case CIPSegmentType.DATA_SEGMENT:
                            {
                                bool bUseandOptionalpad = false;

                                // The byte after the header is a count, so a path that ends at the
                                // header throws here and returns false through the catch.
                                byFormattedLength = byte.Parse(stlstLine[i + 1], NumberStyles.AllowHexSpecifier);

                                //byte Array
                                if (Segment.byFormat == 0)
                                {
                                    // Format 0 (header 0x80) counts 16-bit words, so the count is
                                    // doubled; format 0x11 (header 0x91) counts bytes.
                                    byFormattedLength *= 2;
                                }
                                //ANSI symbol
                                else if (Segment.byFormat == 0x11)
                                {
                                    bUseandOptionalpad = true;
                                }
                                else
                                {
                                    return false;
                                }

                                //length byte
                                byFormattedLength++;

                                //extract length from segment length(byte 2)
                                for (j = i + 1; j < i + 1 + byFormattedLength; j++)
                                {                                
                                    // The copy includes the count byte, e.g. "80 01 AA BB" copies
                                    // 01 AA BB.
                                    if ((stlstLine.Count == 0)  || (j > stlstLine.Count - 1))
                                    {                                   
                                        return false;
                                    }
                                    else
                                    {                                    
                                        stSegments.Add(stlstLine[j]);
                                    }
                                }                            
                                i = j - 1;
                            
                                //paddy & ANSI
                                if (bUseandOptionalpad)
                                {
                                    if (Segment.byFormat == 0x11)
                                    {
                                        // Only the byte-counted form gets a pad: "91 03 61 62 63"
                                        // has 1 + 4 = 5 bytes, so a zero sixth byte must follow
                                        // and is stored.
                                        if ((byFormattedLength + 1) % 2 != 0)
                                        {                                          
                                            i ++;
                                            if (byte.Parse(stlstLine[i]) != 0)
                                            {                                              
                                                return false;
                                            }
                                            else
                                            {
                                                stSegments.Add("00");
                                            }
                                        }
                                    }
                                }

                                Segment.astSegment = stSegments.ToArray();
                            }

                            break;

                        // Both data type segment kinds are refused, as is anything the switch does
                        // not list.
                        case CIPSegmentType.CONSTRUCTED_DATATYPE:
                            return false;

                        case CIPSegmentType.ELEMENTARY_DATATYPE:
                            return false;

                        default:
                            return false;
                    }
               
                    EPath_Segments.Add(Segment);
                }
            }
            catch
            {
                // Index and format exceptions from reading past the input or from bad hex end up
                // here, so a malformed line is reported as false instead of throwing.
                return false;
            }
            // Only reached when every byte was consumed into some segment.
            Segments = EPath_Segments;
            // Assigns the mode back to itself; the padding mode is never taken from the text.
            ePathType = bIsPadded ? EPathType.PADDED : EPathType.PACKED;
            return true;
        }

        /// <summary>
        /// one byte cofigurationObj, one byte consumingObj and producingObj
        /// </summary>
        public bool SetEPath(CIPObject ConfigObj, CIPObject ConsumingObj, CIPObject ProducingObj)
        {
            // Replaces any existing segments; each non-null, non-zero object adds its own path in
            // the order config, consuming, producing.
            this.Segments = new List<CIPSegment>();
            bool bLogicSegment = false;//Only support class before instance
            uint uiLogicClass = 0;

            #region ConfigObj
            if ((ConfigObj != null) && (!ConfigObj.IsZero))
            {
                // The second argument is true here because no class has been written yet.
                this.AppendEPath(ConfigObj.GetEPath(bIsPadded, true, false));
                bLogicSegment = true;
                uiLogicClass = ConfigObj.usClass;
            }
            #endregion ConfigObj           

            #region ConsumingObj
            // The class is written again only when it differs from the last one written, e.g.
            // config and consuming both in class 4 give class 4, instance A, instance B.
            if ((ConsumingObj != null) && (!ConsumingObj.IsZero))
            {
                //if Class exist and did not chang append only instance else append class&instance
                if ((bLogicSegment) && ((uiLogicClass == ConsumingObj.usClass)))
                {
                    this.AppendEPath(ConsumingObj.GetEPath(bIsPadded, false, false));
                }
                else
                {
                    this.AppendEPath(ConsumingObj.GetEPath(bIsPadded, true, false));
                    bLogicSegment = true;
                    uiLogicClass = ConsumingObj.usClass;
                }
            }
            #endregion ConsumingObj

            #region ProducingObj
            // Compares with the last class written by either earlier object, but does not update
            // it since nothing follows.
            if ((ProducingObj != null) && (!ProducingObj.IsZero))
            {
                //if Class exist and did not chang append only instance else append class&instance
                if ((bLogicSegment) && ((uiLogicClass == ProducingObj.usClass)))
                {
                    this.AppendEPath(ProducingObj.GetEPath(bIsPadded, false, false));
                }
                else
                {
                    this.AppendEPath(ProducingObj.GetEPath(bIsPadded, true, false));
                }
            }
            #endregion ProducingObj

            // Returns true even when all three objects are null or zero, leaving an empty list.
            return true;
        }

        /// <summary>
        /// Appends a Logical Part
        /// </summary>        
        public bool AppendLogicalSegment(LogicalSegmentType eLogicalType, int iValue)
        {
            // Picks the smallest size that holds the value, stores the bytes least significant
            // first as two-digit upper-case hex, and puts the logical type into bits 2 to 4 of
            // byFormat.
            CIPSegment Segment = new CIPSegment();
            string stValue = string.Empty;
            // Lets this be the first call on a new path whose Segments is still null.
            if (this.Segments == null)
            {
                this.Segments = new List<CIPSegment>();
            }
            Segment.eType = CIPSegmentType.LOGICAL_SEGMENT;
            List<string> liststValue = new List<string>();
            //Data Format is lsb first
            if (iValue <= 0xFF)
            {
                // Values up to 0xFF use one byte and never get a pad, e.g. 0x64 gives "64".
                Segment.byFormat = 0x00;
                stValue = System.Convert.ToString(iValue, 16).ToUpperInvariant();
                if (stValue.Length == 1)
                {
                    stValue = "0" + stValue;
                }
                liststValue.Add(stValue);
            }
            else if (iValue <= 0xFFFF)
            {
                stValue = string.Empty;
                Segment.byFormat = 0x01;
                // The pad goes before the value bytes, matching what the string parser stores,
                // e.g. 0x1234 padded gives 00 34 12.
                if (this.bIsPadded)
                {
                    liststValue.Add("00");
                }

                // Shifting by 0 then 8 bits and casting to byte takes the low byte first.
                for (int i = 0; i < 2; i++)
                {
                    stValue = System.Convert.ToString((byte)(iValue >> (i * 8)), 16).ToUpperInvariant();
                    if (stValue.Length == 1)
                    {
                        stValue = "0" + stValue;
                    }
                    liststValue.Add(stValue);

                }
            }
            else if ((eLogicalType== LogicalSegmentType.INSTANCE)||(eLogicalType == LogicalSegmentType.CONNECTIONPOINT))
            {
                // Only instance and connection point values above 0xFFFF get four bytes, e.g.
                // 0x12345 gives 45 23 01 00.
                Segment.byFormat = 0x02;
                if (this.bIsPadded)
                {
                    liststValue.Add("00");
                }

                for (int i = 0; i < 4; i++)
                {
                    stValue = System.Convert.ToString((byte)(iValue >> (i * 8)), 16).ToUpperInvariant();
                    if (stValue.Length == 1)
                    {
                        stValue = "0" + stValue;
                    }
                    liststValue.Add(stValue);
                }
            }
            else
            {                
                // Class and attribute values above 0xFFFF are refused and nothing is added.
                return false;
            }
            // Example: instance 0x1234 has format 0x01, and adding 1 << 2 makes byFormat 0x05,
            // written as header 0x25.
            Segment.byFormat = (byte)(Segment.byFormat | ((byte)eLogicalType << 2));
            Segment.astSegment = liststValue.ToArray();
            this.Segments.Add(Segment);
            return true;
        }

        /// <summary>
        /// Appends EPath to this EPath
        /// </summary>        
        public bool AppendEPath(EPath Path)
        {
            // Paths of different padding modes are never joined; the caller gets false and this
            // path is left unchanged.
            if (this.bIsPadded != Path.bIsPadded)
            {
                return false;
            }
            // The CIPSegment structs are copied, but their astSegment arrays are shared with the
            // other path.
            this.Segments.AddRange(Path.Segments);
            return true;
        }
            
        /// <summary>
        /// Format EPath  for Editor/Settings
        /// </summary>
        public override string ToString()
        {
            // Writes each header as (type << 5) | format in two upper-case hex digits, followed by
            // its stored bytes, with single spaces between, e.g. "20 04 24 01"; SetEPath(string)
            // reads this form back.
            string EPath = string.Empty;

            if (this.Segments == null)
            {
                return "";
            }

            foreach (CIPSegment Segment in this.Segments)
            {
                // The shift rebuilds the original header byte, e.g. type 1 and format 0x05 give
                // 0x25.
                string Seg = System.Convert.ToString((((byte)Segment.eType << 5) | (byte)Segment.byFormat), 16).ToUpperInvariant();
                if (Seg.Length == 1)
                {
                    Seg = "0" + Seg;
                }

                EPath += Seg;
                EPath += " ";

                foreach (string strByte in Segment.astSegment)
                {
                    EPath += strByte;
                    EPath += " ";
                }

            }
            // Removes the space left after the last byte.
            EPath= EPath.Trim();
            return EPath;
        }
        /// <summary>
        /// Compares to EPaths
        /// </summary>
        /// <returns>true if they are equal</returns>
        public override bool Equals(Object obj)
        {          
            // Two paths are equal when they have the same length and write the same text, so pad
            // bytes count but the padding mode itself is not compared.
            EPath ePath = null;
            try
            {
                ePath = obj as EPath;
            }
            catch
            {
                return false;
            }
            if (ePath == null)
            {
                return false;
            }
            // A length mismatch rules out equality without building either string.
            if (this.Length != ePath.Length)
            {
                return false;
            }

            // Text comparison is exact, so it also depends on the case of stored hex strings.
            return this.ToString().Equals(ePath.ToString());
        }
        /// <summary>
        /// Gets the Hashcode for this EPath
        /// </summary>
        /// <returns>Hashcode of the EPathformat output</returns>
        public override int GetHashCode()
        {
            // Built from the same text as Equals, so paths that compare equal give the same hash.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Writes the path as an IEC array literal with every byte prefixed by 16#, e.g.
        /// "[16#20,16#04,16#24,16#01]", and returns the byte count through uiLength.
        /// </summary>
        public string GetIECArray(out uint uiLength)
        {            
            string IECArray = string.Empty;
            IECArray = "";
            // A null or empty path gives length 0 and an empty string, not "[]".
            uiLength = this.Length;
            if (uiLength == 0)
            {
                return IECArray;
            }
            bool bComma = false;

            IECArray= "[";
            foreach (CIPSegment Segment in this.Segments)
            {
                // A comma goes before every segment except the first; the bytes inside a segment
                // bring their own commas.
                if (bComma)
                {
                    bComma = false;
                    IECArray += ",";
                }
                //pack segment & adress bytes
                string Seg = System.Convert.ToString(((Byte)Segment.eType << 5) | Segment.byFormat, 16).ToUpperInvariant();

                if (Seg.Length == 1)
                {
                    Seg = "0" + Seg;
                }
                // The header byte is built the same way as in ToString, so both outputs hold the
                // same bytes.
                IECArray += "16#" + Seg;

                //data is a array of bytes (2ibyteformatted, actual data (adress or symbol)
                if (Segment.astSegment.Length > 0)
                {
                    foreach (string strByte in Segment.astSegment)
                    {
                        IECArray += ",16#" + strByte;
                    }
                }
                bComma = true;
            }

            IECArray += "]";

            return IECArray;
        }

        public void Clone(EPath original)
        {
            // Takes the mode and the very same Segments list, so later appends on either path show
            // in both.
            this.ePathType = original.ePathType;
            this.Segments = original.Segments;
        }

        /// <summary>
        /// convert a EPath object in a CIPObject[] array        
        /// </summary>        
        public CIPObject[] GetCIPObjects()
        {
            // Walks the segments in order, remembering the latest class segment, and makes one
            // object per instance or connection point that follows a class; the attribute is taken
            // from an attribute segment right after it, or defaults to 3.
            List<CIPObject> outCIPObject = new List<CIPObject>();
            bool bLogicSegment = false;
            UInt16 usLogicClass = 0;

            if (this.Segments == null)
            {
                return outCIPObject.ToArray();
            }

            for (int i = 0; i < this.Segments.Count; i++)
            {
                CIPSegment Segment = this.Segments[i];

                // Any non-logical segment ends the current class, so an instance after it makes no
                // object until a new class appears.
                if (Segment.eType != CIPSegmentType.LOGICAL_SEGMENT)
                {
                    bLogicSegment = false;
                    continue;
                }                

                byte bySegmentType = 0;
                // byFormat is only five bits, so this shift leaves the logical type, e.g. 0x05
                // gives 1 (instance).
                bySegmentType = (byte)(Segment.byFormat >> 2);

                // A new class resets the value first, so each class segment stands alone.
                if (bySegmentType == (byte)LogicalSegmentType.CLASS)
                {
                    usLogicClass = 0;
                    bLogicSegment = false;
                    for (int j = 0; j < Segment.astSegment.Length; j++)
                    {
                        // In padded form a leading zero byte is the pad and is skipped. Values are
                        // stored least significant byte first.
                        if ((j == 0) && bIsPadded)
                        {
                            // In padded form only multi-byte values have a zero first byte; a
                            // one-byte value such as "04" has no pad and is taken whole from its
                            // only byte.
                            if (byte.Parse(Segment.astSegment[0], NumberStyles.AllowHexSpecifier)==0)
                            {
                                continue;
                            }
                            else
                            {
                                usLogicClass |= (UInt16)(byte.Parse(Segment.astSegment[(Segment.astSegment.Length) - j - 1], NumberStyles.AllowHexSpecifier) << (j * 2));
                                break;
                            }
                        }
                        else
                        {
                            // After the pad, byte j is shifted by (j - 1) * 8 bits, so padded 00
                            // 34 12 and packed 34 12 both give 0x1234.
                            usLogicClass |= (UInt16)(byte.Parse(Segment.astSegment[j], NumberStyles.AllowHexSpecifier) << ((bIsPadded ? j - 1 : j) * 8));
                        }
                    }
                    // The class now applies to every following instance or connection point until
                    // another class or a non-logical segment.
                    bLogicSegment = true;
                }

                // Class segments pass this test but make no object, because their type matches
                // neither branch below.
                if (bLogicSegment)
                {
                    if ((bySegmentType == (byte)LogicalSegmentType.CONNECTIONPOINT) || (bySegmentType == (byte)LogicalSegmentType.INSTANCE))
                    {
                        uint iInstance = 0;
                        UInt16 usAttribute = 0;
                        bool bAttribute = false;

                        for (int j = 0; j < Segment.astSegment.Length; j++)
                        {
                            if ((j == 0) && bIsPadded)
                            {
                                if (byte.Parse(Segment.astSegment[0], NumberStyles.AllowHexSpecifier) == 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    iInstance |= (uint)(byte.Parse(Segment.astSegment[(Segment.astSegment.Length) - j - 1], NumberStyles.AllowHexSpecifier) << (j * 2));
                                    break;
                                }
                            }
                            else
                            {
                                iInstance |= ((uint)byte.Parse(Segment.astSegment[j], NumberStyles.AllowHexSpecifier) << ((bIsPadded ? j - 1 : j) * 8));
                            }
                        }
                        
                        //check for next segment
                        if (((i + 1) < this.Segments.Count) && (Segments[i + 1].eType == CIPSegmentType.LOGICAL_SEGMENT) && ((Segments[i + 1].byFormat >> 2) == (byte)LogicalSegmentType.ATTRIBUTE))
                        {
                            // Reads the attribute with the same byte rules as the class; the
                            // attribute segment is visited again by the outer loop, where it
                            // matches nothing and is skipped.
                            for (int j = 0; j < Segments[i + 1].astSegment.Length; j++)
                            {
                                if ((j == 0) && bIsPadded)
                                {
                                    if (byte.Parse(Segments[i + 1].astSegment[0], NumberStyles.AllowHexSpecifier) == 0)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        usAttribute |= (UInt16)(byte.Parse(Segments[i + 1].astSegment[(Segments[i + 1].astSegment.Length) - j - 1], NumberStyles.AllowHexSpecifier) << (j * 2));
                                        break;
                                    }
                                }
                                else
                                {
                                    usAttribute |= (UInt16)(byte.Parse(Segments[i + 1].astSegment[j], NumberStyles.AllowHexSpecifier) << ((bIsPadded ? j - 1 : j) * 8));
                                }
                            }
                            bAttribute = true;
                        }

                        CIPObject NewCIPObject;
                        
                        if (bySegmentType == (byte)LogicalSegmentType.CONNECTIONPOINT)
                        {
                            NewCIPObject = new CIPObject(CIPObject.CIPObjectType.CONNECTION_POINT);
                        }
                        else
                        {
                            //LogicalSegmentType.INSTANCE
                            NewCIPObject = new CIPObject(CIPObject.CIPObjectType.GENERIC_OBJECT);
                        }

                        NewCIPObject.usClass = usLogicClass;
                        NewCIPObject.uiInstance = iInstance;
                        if (bAttribute)
                        {
                            NewCIPObject.usAttribute = usAttribute;
                        }
                        else
                        {
                            // Without an attribute segment, 3 is stored.
                            NewCIPObject.usAttribute = 3;
                        }
                        outCIPObject.Add(NewCIPObject);                        
                    }
                }
            }

            return outCIPObject.ToArray();
        }
        #endregion Methods

        #region Properties

        /// <summary>
        /// True for both a null and an empty Segments list, so a freshly built path counts as zero.
        /// </summary>
        public bool IsZero
        {
            get
            {
                if (this.Segments == null)
                {
                    return true;
                }

                if (this.Segments.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion Properties

        #region Structs and Classes


        /// <summary>
        /// One segment: the header byte is split into eType (top three bits) and byFormat (low five
        /// bits), and astSegment holds every byte after the header as two-character hex text,
        /// including size, count and pad bytes; copying the struct shares the array.
        /// </summary>
        public struct CIPSegment
        {
            /// <summary>
            /// Shifted left by five and combined with byFormat to rebuild the header byte for
            /// ToString and GetIECArray.
            /// </summary>
            public CIPSegmentType eType;
            /// <summary>
            /// contents dependes on segment type used for length or value
            /// </summary>
            public byte byFormat;
            /// <summary>
            /// data for the segment
            /// </summary>
            public string[] astSegment;
        }

        #endregion Structs and Classes            
    }
}

/*
 * Splits a Profibus DP slave's configuration bytes into one IdentifierFormat per identifier and
 * turns each into a short text for the scan table. GetIOChannels walks the buffer left to right. A
 * normal identifier byte stands alone, while a special one is followed by length octets and
 * manufacturer-specific bytes, which with extended support are read as DPV1 data types. Each entry
 * keeps its raw bytes, and IsEqual compares these with module configurations from the device
 * catalogue. Parsing stops at the first identifier that cannot be read, and the rest of the buffer
 * is returned as the invalid entry.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorProfibus.ExternalConverter.Config;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{

    /// <summary>
    /// IOChannelDescription part of resonse diagnosis up to ProfibusDP V1
    /// </summary>
    internal class IdentifierFormat
    {
        /// <summary>
        /// ConfigIdentifier format conversion 
        /// </summary>
        internal ConfigIdentifier cfg;

        /// <summary>
        /// SpecialConfigIdentifier format conversion
        /// </summary>
        internal SpecialConfigIdentifier scfg;

        /// <summary>
        /// Input Lenght
        /// </summary>
        internal LengthOctet inputLen;

        /// <summary>
        /// Output Lenght
        /// </summary>
        internal LengthOctet outputLen;

        /// <summary>
        /// InputDataTypes
        /// </summary>
        internal byte[] inputDataTypes;

        /// <summary>
        /// outputDataTypes
        /// </summary>
        internal byte[] outputDataTypes;

        /// <summary>
        /// ManufacturedData
        /// </summary>
        internal byte[] manufacturedData;


        /// <summary>
        /// True for a single zero byte; a fresh instance has an empty array and is not empty.
        /// </summary>
        internal bool IsEmpty
        {
            get
            { 
                return bytes.Length == 1 && bytes[0] == 0;
            }
        }
       
            
        /// <summary>
        /// A standard identifier gives text such as "2 word in/out ", with trailing spaces kept. A
        /// special identifier gives "empty", its length octets, or data type names such as "Int16
        /// Int16 in, UInt8 out", followed by any manufacturer bytes in hex.
        /// </summary>
        internal string GetDescription()
        {
            string description = string.Empty;
            if (cfg != null)
            {
                //Standard mode
                string formatIndication = cfg.WordStructureUsed ? "word" : "byte";
                if(cfg.HasInputs && cfg.HasOutputs)
                    description += cfg.DataLength + " " + formatIndication + " in/out ";
                else {
                  if(cfg.HasInputs)
                       description += cfg.DataLength + " " + formatIndication + " in ";
                  if(cfg.HasOutputs)
                       description += cfg.DataLength + " " + formatIndication + " out ";
                }
            }
            else
            {
                // Manufacturer bytes are still appended after "empty". Null type arrays mean the
                // entry was parsed without the extended format, so only the length octets are
                // described.
                if (!scfg.HasInputs && !scfg.HasOutputs)
                {
                    description = "empty";
                }
                else if (inputDataTypes == null && outputDataTypes == null)
                {
                    //Not DPV1 format
                    if (scfg.HasInputs)
                    {
                        string formatIndication = inputLen.WordStructure ? "word" : "byte";
                        description += inputLen.Length + " " + formatIndication + " in ";
                    }
                    if (scfg.HasOutputs)
                    {
                        string formatIndication = outputLen.WordStructure ? "word" : "byte";
                        description += outputLen.Length + " " + formatIndication + " out ";
                    }
                }
                else 
                {
                    //DPV1 M1 M2 format
                    if (inputDataTypes != null && inputDataTypes.Length > 0)
                    {
                        // Each type byte is printed by its enum name, in the order it was read.
                        foreach (byte dataType in inputDataTypes)
                        {
                            DPDataTypes dataTypeEnum = (DPDataTypes)dataType;
                            description += dataTypeEnum.ToString() + " ";
                        }
                        description += "in";
                    }
                    if (outputDataTypes != null && outputDataTypes.Length > 0)
                    {
                        // The comma appears only when both input and output types are present.
                        if(inputDataTypes != null && inputDataTypes.Length > 0)
                            description += ", ";

                        foreach (byte dataType in outputDataTypes)
                        {
                            DPDataTypes dataTypeEnum = (DPDataTypes)dataType;
                            description += dataTypeEnum.ToString() + " ";
                        }
                        description += "out";
                    }
                }
                if (manufacturedData != null && manufacturedData.Length > 0)
                    description += " + " + CreateArrayHex(manufacturedData);
               
            }
            return description;
        }

        /// <summary>
        /// Formats {10, 255} as "0x0A, 0xFF"; an empty array gives an empty string.
        /// </summary>
        internal static string CreateArrayHex(byte[] data)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sb.AppendFormat("0x{0:X2}", data[i]);
                if (i < data.Length - 1)
                        sb.Append(", ");
            }
            return sb.ToString();
        }

        internal bool IsEqual(IdentifierFormat other) 
        {
            return this.IsEqual(other.bytes);
        }

        internal bool IsEqual(byte[] otherBytes)
        {
            return IsEqual(bytes, otherBytes);
        }

        /// <summary>
        /// Equal only when both have the same length and the same byte at every position.
        /// </summary>
        internal static bool IsEqual(byte[] bytes, byte[] otherBytes)
        {
            if(bytes.Length != otherBytes.Length)
                return false;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] != otherBytes[i])
                    return false; //Not equal
            }
            return true;
        }

        /// <summary>
        /// Raw bytes of the identifier as read, including its length and manufacturer bytes; filled
        /// by GetIOChannels.
        /// </summary>
        internal byte[] bytes = new byte[]{};

    }




    class ScanIOConfig
    {

        /// <summary>
        /// get io config as (list of configIdentifiers),(DPDataInfo) 
        /// </summary>
        /// <param name="cfg">ioconfig as response diagnosis</param> 
        /// <param name="extendedSIFenabled">enabled support of advanced dpv1 DPDataTypes</param> 
        /// <param name="invalidFormat">return last invalid format </param> 
        /// <returns></returns>
        internal static List<IdentifierFormat> GetIOChannels(byte[] cfg, bool extendedSIFenabled, out IdentifierFormat invalidFormat)
        {
            List<IdentifierFormat> configIdentifiers = new List<IdentifierFormat>();

            int i = 0;
            // Each pass consumes one identifier and all bytes that belong to it, so i always
            // points at the next identifier byte.
            while (i < cfg.Length)
            {
                byte identifier;

                int startIdx = i;
                IdentifierFormat io = new IdentifierFormat();

                try
                {


                    identifier = cfg[i++];
                    ConfigIdentifier identifierFormat = new ConfigIdentifier(identifier);
                    if (identifierFormat.IsSpecialIdentifierFormat)
                    {
                        SpecialConfigIdentifier special = new SpecialConfigIdentifier(identifier);
                        io.scfg = special;
                        // The output length octet comes before the input length octet in the
                        // buffer.
                        LengthOctet l2 = null;
                        if (special.HasOutputs)
                        {
                            byte lengthIdentifier = cfg[i++];
                            l2 = new LengthOctet(lengthIdentifier);
                            io.outputLen = l2;
                        }

                        LengthOctet l1 = null;
                        if (special.HasInputs)
                        {
                            byte lengthIdentifier1 = cfg[i++];
                            l1 = new LengthOctet(lengthIdentifier1);
                            io.inputLen = l1;
                        }
                        // Data types are read only when the caller enabled extended support and
                        // every length octet present is in valid extended format; otherwise all
                        // manufacturer-specific bytes stay raw.
                        bool isDp1V1 = (l2 == null || l2.IsValidExtendedFormat) && (l1 == null || l1.IsValidExtendedFormat);

                        if (extendedSIFenabled && isDp1V1)
                        {

                            uint l2len = 0;
                            uint l1len = 0;
                            List<byte> manufacturedData = new List<byte>();
                            List<byte> inputDataTypes = new List<byte>();
                            List<byte> outputDataTypes = new List<byte>();
                            // Each manufacturer-specific byte is first used as an output type
                            // until the types cover the output length, then as an input type until
                            // the input length is covered; the rest is manufacturer data. A string
                            // type takes all of the remaining length. Example: with output length
                            // 6, bytes Int16 and Int32 give 2 + 4 = 6, so the next byte goes to
                            // the inputs.
                            for (int j = 0; j < special.ManufacturerSpecificDataLength; j++)
                            {
                                if (special.HasOutputs && l2len < l2.Length)
                                {
                                    uint remainingLen = l2.Length - l2len;
                                    var dataTypeByte = cfg[i++];
                                    DPDataTypes dataType = (DPDataTypes)dataTypeByte;
                                    if (dataType == DPDataTypes.OctetString || dataType == DPDataTypes.VisibleString)
                                        l2len += remainingLen;
                                    else
                                        l2len += GetDataTypeLen(dataType);
                                    outputDataTypes.Add(dataTypeByte);
                                }
                                else if (special.HasInputs && l1len < l1.Length)
                                {
                                    uint remainingLen = l1.Length - l1len;
                                    var dataTypeByte = cfg[i++];
                                    DPDataTypes dataType = (DPDataTypes)dataTypeByte;
                                    if (dataType == DPDataTypes.OctetString || dataType == DPDataTypes.VisibleString)
                                        l1len += remainingLen;
                                    else
                                        l1len += GetDataTypeLen(dataType);
                                    inputDataTypes.Add(dataTypeByte);
                                }
                                else
                                {
                                    manufacturedData.Add(cfg[i++]);
                                }
                            }
                            io.inputDataTypes = inputDataTypes.ToArray();
                            io.outputDataTypes = outputDataTypes.ToArray();
                            io.manufacturedData = manufacturedData.ToArray();
                            // Copy's end is exclusive, so bytes holds exactly this identifier,
                            // from startIdx up to i.
                            io.bytes = Copy(cfg, startIdx, i);
                            configIdentifiers.Add(io);
                        }
                        else
                        {
                            List<byte> manufacturedData = new List<byte>();
                            for (int j = 0; j < special.ManufacturerSpecificDataLength; j++)
                            {
                                manufacturedData.Add(cfg[i++]);
                            }
                            io.manufacturedData = manufacturedData.ToArray();
                            io.bytes = Copy(cfg, startIdx, i);
                            configIdentifiers.Add(io);
                        }
                        
                    }
                    else
                    {
                        io.cfg = identifierFormat;
                        io.bytes = Copy(cfg, startIdx, i);
                        configIdentifiers.Add(io); 
                    }
                }
                catch
                {
                    // Reached when reading runs past the end of cfg or meets an unknown data type.
                    // Everything from this identifier's start to the end of the buffer becomes the
                    // invalid entry, and the entries before it are still returned.
                    io.bytes = Copy(cfg, startIdx, cfg.Length);
                    invalidFormat = io;
                    return configIdentifiers;
                }
            }
            // A buffer parsed to its end, an empty one included, has no invalid entry.
            invalidFormat = null;
            return configIdentifiers;
        }


        /// <summary>
        /// Copies the range from startByte up to but not including endByte.
        /// </summary>
        private static byte[] Copy(byte[] cfg, int startByte, int endByte)
        {
            int len = endByte - startByte;
            byte[] data = new byte[len];
            Array.Copy(cfg, startByte, data, 0, len);
            return data;
        }

        /// <summary>
        /// Byte size of a fixed-size type. The two string types return 0 because their size comes
        /// from the remaining length instead. Any other value throws, which GetIOChannels treats as
        /// an invalid format.
        /// </summary>
        private static uint GetDataTypeLen(DPDataTypes dataType)
        {
            switch (dataType)
            {
                case DPDataTypes.Boolean: return 1;
                case DPDataTypes.Int8:  return 1;
                case DPDataTypes.Int16: return 2;
                case DPDataTypes.Int32: return 4;
                case DPDataTypes.UInt8: return 1;
                case DPDataTypes.UInt16: return 2;
                case DPDataTypes.UInt32: return 4;
                case DPDataTypes.Float32: return 4;
                case DPDataTypes.VisibleString: return 0;
                case DPDataTypes.OctetString: return 0;
                case DPDataTypes.Float32UInt8: return 5;
                case DPDataTypes.UInt8UInt8: return 2;
                case DPDataTypes.F_MessageTrailer4Byte: return 4;
                default:
                    throw new Exception("unhandled dataytpe: " + dataType);
            }
        }
    }
}

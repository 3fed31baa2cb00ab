using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Struct to create the compact download header.
    /// </summary>
    internal class CompactDownloadHeader
    {
        #region private member variables

        /// <summary>
        /// code header
        /// </summary>
        private CodeHeader _header;
        /// <summary>
        /// Endianess
        /// </summary>
        private bool _bMotorola;
        /// <summary>
        /// the size of the header which contains the addtional information from the device header.xml configurations.
        /// </summary>
        private uint _uiDeviceHeaderSize;

        #endregion

        #region constructors

        /// <summary>
        /// CompactDownloadHeader default constructor
        /// </summary>
        /// <param name="bMotorola"> Endianess</param>
        public CompactDownloadHeader(bool bMotorola)
        {
            // Tag and header version are fixed at construction. Every other header field stays
            // zero, the struct default, until it is set through its property.
            _header.uiHeaderTag = 0x1234ABCD;
            _header.uiHeaderVersion = 0x00000002;
            _header.uiCrc = 0x00000000;
            _bMotorola = bMotorola;
        }
        #endregion 

        #region public member variables

        /// <summary>
        /// Gets the size of the device header.
        /// </summary>
        public uint DeviceHeaderSize
        {
            // This value is not part of CodeHeader, so Write never emits it and TotalSize does not
            // include it.
            get { return _uiDeviceHeaderSize; }
            set { _uiDeviceHeaderSize = value; }
        }

        /// <summary>
        /// HeaderTag
        /// </summary>
        public uint HeaderTag
        {
            get { return _header.uiHeaderTag; }
            set { _header.uiHeaderTag = value; }
        }
        /// <summary>
        /// HeaderVersion
        /// </summary>
        public uint HeaderVersion
        {
            get { return _header.uiHeaderVersion; }
            set { _header.uiHeaderVersion = value; }
        }
        /// <summary>
        /// HeaderSize
        /// </summary>
        public uint HeaderSize
        {
            // Marshal.SizeOf counts 25 uint fields and two ushort fields in sequential layout. The
            // two ushorts share one 4-byte slot, so the size is 25*4 + 2*2 = 104 bytes with no
            // padding. Write emits exactly 104 bytes as well. The header size that is written, and
            // OffsetCode, match the bytes in the stream only while CodeHeader and Write list the
            // same fields.
            get { return (uint)Marshal.SizeOf(typeof(CodeHeader)); }
        }
        /// <summary>
        /// TotalSize
        /// </summary>
        public uint TotalSize
        {
            get 
            {
                // This is recomputed on every read and also stored in the header field. The sum is
                // unchecked uint arithmetic, so sizes above uint.MaxValue wrap around. For
                // example, header 104 + code 200 + application info 40, with all others zero,
                // gives 344.
                _header.uiTotalSize = HeaderSize + SizeCode +
                                        SizeApplicationInfo +
                                        SizeAreaTable + 
                                        SizeFunctionTable +
                                        SizeExternalFunctionTable +
                                        SizeRegisterIecFunctionTable +
                                        SizeSourceCode;
                return _header.uiTotalSize;
            }
        }

        /// <summary>
        /// DeviceType
        /// </summary>
        public uint DeviceType
        {
            get { return _header.uiDeviceType; }
            set { _header.uiDeviceType = value; }
        }
        /// <summary>
        /// DeviceId
        /// </summary>
        public uint DeviceId
        {
            get { return _header.uiDeviceId; }
            set { _header.uiDeviceId = value; }
        }
        /// <summary>
        /// DeviceVersion
        /// </summary>
        public uint DeviceVersion
        {
            get { return _header.uiDeviceVersion; }
            set { _header.uiDeviceVersion = value; }

        }

        /// <summary>
        /// Flags
        /// </summary>
        public uint Flags
        {
            get { return _header.uiFlags; }
            set { _header.uiFlags = value; }
        }

        /// <summary>
        /// CompilerVersion
        /// </summary>
        public uint CompilerVersion
        {
            get { return _header.uiCompilerVersion; }
            set { _header.uiCompilerVersion = value; }
        }

        /// <summary>
        /// CodeAreaSize
        /// </summary>
        public uint CodeAreaSize
        {
            get { return _header.uiCodeAreaSize; }
            set { _header.uiCodeAreaSize = value; }
        }
        /// <summary>
        /// CodeAreaIndex
        /// </summary>
        public ushort CodeAreaIndex
        {
            get { return _header.usCodeAreaIndex; }
            set { _header.usCodeAreaIndex = value; }
        }

        /// <summary>
        /// CodeAreaFlags
        /// </summary>
        public ushort CodeAreaFlags
        {
            get { return _header.usCodeAreaFlags; }
            set { _header.usCodeAreaFlags = value; }
        }

        /// <summary>
        /// OffsetCode
        /// </summary>
        public uint OffsetCode
        {
            get { return _header.uiOffsetCode; }
            set { _header.uiOffsetCode = value; }
        }
        /// <summary>
        /// SizeCode
        /// </summary>
        public uint SizeCode
        {
            get { return _header.uiSizeCode; }
            set { _header.uiSizeCode = value; }
        }

        /// <summary>
        /// OffsetApplicationInfo
        /// </summary>
        public uint OffsetApplicationInfo
        {
            get { return _header.uiOffsetApplicationInfo; }
            set { _header.uiOffsetApplicationInfo = value; }
        }
        /// <summary>
        /// SizeApplicationInfo
        /// </summary>
        public uint SizeApplicationInfo
        {
            get { return _header.uiSizeApplicationInfo; }
            set { _header.uiSizeApplicationInfo = value; }
        }

        /// <summary>
        /// OffsetAreaTable
        /// </summary>
        public uint OffsetAreaTable
        {
            get { return _header.uiOffsetAreaTable; }
            set { _header.uiOffsetAreaTable = value; }
        }
        /// <summary>
        /// SizeAreaTable
        /// </summary>
        public uint SizeAreaTable
        {
            get { return _header.uiSizeAreaTable; }
            set { _header.uiSizeAreaTable = value; }
        }

        /// <summary>
        /// OffsetFunctionTable
        /// </summary>
        public uint OffsetFunctionTable
        {
            get { return _header.uiOffsetFunctionTable; }
            set { _header.uiOffsetFunctionTable = value; }
        }
        /// <summary>
        /// SizeFunctionTable
        /// </summary>
        public uint SizeFunctionTable
        {
            get { return _header.uiSizeFunctionTable; }
            set { _header.uiSizeFunctionTable = value; }
        }

        /// <summary>
        /// OffsetExternalFunctionTable
        /// </summary>
        public uint OffsetExternalFunctionTable
        {
            get { return _header.uiOffsetExternalFunctionTable; }
            set { _header.uiOffsetExternalFunctionTable = value; }
        }

        /// <summary>
        /// SizeExternalFunctionTable
        /// </summary>
        public uint SizeExternalFunctionTable
        {
            get { return _header.uiSizeExternalFunctionTable; }
            set { _header.uiSizeExternalFunctionTable = value; }
        }

        /// <summary>
        /// OffsetRegisterIecFunctionTable
        /// </summary>
        public uint OffsetRegisterIecFunctionTable
        {
            get { return _header.uiOffsetRegisterIecFunctionTable; }
            set { _header.uiOffsetRegisterIecFunctionTable = value; }
        }
        /// <summary>
        /// SizeRegisterIecFunctionTable
        /// </summary>
        public uint SizeRegisterIecFunctionTable
        {
            get { return _header.uiSizeRegisterIecFunctionTable; }
            set { _header.uiSizeRegisterIecFunctionTable = value; }
        }

        /// <summary>
        /// OffsetSourceCode
        /// </summary>
        public uint OffsetSourceCode
        {
            get { return _header.uiOffsetSourceCode; }
            set { _header.uiOffsetSourceCode = value; }
        }
        /// <summary>
        /// SizeSourceCode
        /// </summary>
        public uint SizeSourceCode
        {
            get { return _header.uiSizeSourceCode; }
            set { _header.uiSizeSourceCode = value; }
        }
        /// <summary>
        /// Crc
        /// </summary>
        public uint Crc
        {
            get { return _header.uiCrc; }
            set { _header.uiCrc = value; }
        }
	    #endregion

        #region public member functions

        /// <summary>
        /// Write the header struct to the filestream.
        /// </summary>
        /// <param name="writer">the binary writer to write the data to the filestream </param>
        public void Write(BinaryWriter writer)
        {
            ConvertHelper convert = new ConvertHelper(_bMotorola);

            // Offsets are derived from the sizes on every write, so any offset set through a
            // property before this is overwritten. All sizes must be final before Write is called.
            UpdateOffsets();

            // The header always goes to the start of the stream, even after the sections have been
            // written behind it. The stream must be seekable. The saved position is restored at
            // the end, so later writes continue where the caller left off.
            long lTempPos = writer.BaseStream.Position;

            writer.BaseStream.Position = 0;

            // The write order must follow the CodeHeader field order, because HeaderSize is taken
            // from the struct. Every value passes through ConvertHelper and lands in the device's
            // byte order.
            convert.WriteUint32(writer, HeaderTag);
            convert.WriteUint32(writer, HeaderVersion);
            convert.WriteUint32(writer, HeaderSize);
            convert.WriteUint32(writer, TotalSize);
            convert.WriteUint32(writer, DeviceType);
            convert.WriteUint32(writer, DeviceId);
            convert.WriteUint32(writer, DeviceVersion);
            convert.WriteUint32(writer, Flags);
            convert.WriteUint32(writer, CompilerVersion);
            convert.WriteUint32(writer, CodeAreaSize);
            
            // These two 16-bit fields together fill one 4-byte slot, so every field after them
            // stays on a 4-byte offset.
            convert.WriteUint16(writer, CodeAreaIndex);
            
            convert.WriteUint16(writer, CodeAreaFlags);
            
            convert.WriteUint32(writer, OffsetCode);
            convert.WriteUint32(writer, SizeCode);
            convert.WriteUint32(writer, OffsetApplicationInfo);
            convert.WriteUint32(writer, SizeApplicationInfo);
            convert.WriteUint32(writer, OffsetAreaTable);
            convert.WriteUint32(writer, SizeAreaTable);
            convert.WriteUint32(writer, OffsetFunctionTable);
            convert.WriteUint32(writer, SizeFunctionTable);
            convert.WriteUint32(writer, OffsetExternalFunctionTable);
            convert.WriteUint32(writer, SizeExternalFunctionTable);
            convert.WriteUint32(writer, OffsetRegisterIecFunctionTable);
            convert.WriteUint32(writer, SizeRegisterIecFunctionTable);
            convert.WriteUint32(writer, OffsetSourceCode);
            convert.WriteUint32(writer, SizeSourceCode);
            // The CRC is written as it stands. The constructor sets it to zero, and nothing in
            // this class computes it.
            convert.WriteUint32(writer, Crc);
            writer.BaseStream.Position = lTempPos;

        }
    
		
        /// <summary>
        /// Update the Offsets, please be sure that all sizes are set before.
        /// </summary>
        public void UpdateOffsets()
        {
            // Sections follow the header back to back in this fixed order: code, application info,
            // area table, function table, external function table, register IEC function table,
            // source code. For example, HeaderSize 104, SizeCode 200 and SizeApplicationInfo 40
            // give OffsetCode 104, OffsetApplicationInfo 304 and OffsetAreaTable 344. A section of
            // size zero shares its offset with the next one.
            OffsetCode= HeaderSize;
            OffsetApplicationInfo = OffsetCode + SizeCode;
            OffsetAreaTable = OffsetApplicationInfo + SizeApplicationInfo;
            OffsetFunctionTable = OffsetAreaTable + SizeAreaTable;
            OffsetExternalFunctionTable = OffsetFunctionTable + SizeFunctionTable;
            OffsetRegisterIecFunctionTable = OffsetExternalFunctionTable + SizeExternalFunctionTable;
            OffsetSourceCode = OffsetRegisterIecFunctionTable + SizeRegisterIecFunctionTable;
        }
    
        #endregion

        #region Structs
        /// <summary>
        /// struct with all informations of the codeheader.
        /// </summary>
        public struct CodeHeader
        {	
            /// <summary>
            /// the Headertag
            /// </summary>
            public uint uiHeaderTag;
            /// <summary>
            /// the Headerversion
            /// </summary>
            public uint uiHeaderVersion;
            /// <summary>
            /// the headersize of the header
            /// </summary>
            public uint uiHeaderSize;
            /// <summary>
            /// the totalsize of the CompactDownload File
            /// </summary>
            public uint uiTotalSize;
            /// <summary>
            /// the Devicetype
            /// </summary>
            public uint uiDeviceType;
            /// <summary>
            /// the deviceId
            /// </summary>
            public uint uiDeviceId;
            /// <summary>
            /// the Deviceversion
            /// </summary>
            public uint uiDeviceVersion;
            /// <summary>
            /// the flags
            /// </summary>
            public uint uiFlags;
            /// <summary>
            /// the compiler version
            /// </summary>
            public uint uiCompilerVersion;
            /// <summary>
            /// the size of the codearea
            /// </summary>
            public uint uiCodeAreaSize;
            /// <summary>
            /// the index of the codearea
            /// </summary>
            public ushort usCodeAreaIndex;
            /// <summary>
            /// the cpu flags
            /// </summary>
            public ushort usCodeAreaFlags;
            /// <summary>
            /// the offset to the code
            /// </summary>
            public uint uiOffsetCode;
            /// <summary>
            /// the size of the code
            /// </summary>
            public uint uiSizeCode;

            /// <summary>
            /// the offset to the applicationinfo
            /// </summary>
            public uint uiOffsetApplicationInfo;
            /// <summary>
            /// the size of the applicationinfo
            /// </summary>
            public uint uiSizeApplicationInfo;
            /// <summary>
            /// the offset to the areatable
            /// </summary>
            public uint uiOffsetAreaTable;
            /// <summary>
            /// the size of the areatable
            /// </summary>
            public uint uiSizeAreaTable;
            /// <summary>
            /// the offset to the functiontable
            /// </summary>
            public uint uiOffsetFunctionTable;
            /// <summary>
            /// the size of the functiontable
            /// </summary>
            public uint uiSizeFunctionTable;

            /// <summary>
            /// the offset to the externalfunctiontable
            /// </summary>
            public uint uiOffsetExternalFunctionTable;
            /// <summary>
            /// the size of the externalfunctiontable
            /// </summary>
            public uint uiSizeExternalFunctionTable;

            /// <summary>
            /// the offset to the registeriecfunctiontable
            /// </summary>
            public uint uiOffsetRegisterIecFunctionTable;
            /// <summary>
            /// the size of the registeriecfunctiontable
            /// </summary>
            public uint uiSizeRegisterIecFunctionTable;
            /// <summary>
            /// the offset to the sourcecode
            /// </summary>
            public uint uiOffsetSourceCode;
            /// <summary>
            /// the size of the sourcecode
            /// </summary>
            public uint uiSizeSourceCode;
            /// <summary>
            /// the crc
            /// </summary>
            public uint uiCrc;
        }

        #endregion

    }
}

/*
 * Builds a compact download image in a seekable stream that the caller supplies: a header, then
 * the code, then a chain of tables behind it. Generate fixes the call order. Open fills the shared
 * header from target settings, device identity and the code area. AddCode places code pieces at
 * their absolute offsets, and each later Add method appends its section, stores its size as the
 * stream position minus that section's header offset and calls UpdateOffsets, so the sections must
 * be appended in this order. Close writes the header, computes a CRC over the whole stream,
 * rewrites the header with it and returns the total size.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.OnlineManager
{
	internal class CompactDownloadStream
	{
		/// <summary>
		/// Converts integers, ids and version strings into bytes in the byte order chosen by the
		/// bMotorola flag in Open.
		/// </summary>
		protected ConvertHelper     _ch;
		/// <summary>
		/// Collects flags, device data, section sizes, offsets and the CRC; every Add method
		/// updates it and Close writes it into the stream.
		/// </summary>
		protected CompactDownloadHeader _header;
		protected BinaryWriter      _binwriter;
        /// <summary>
        /// Set in Open only when an application is passed; AddApplicationInfo reads its
        /// ApplicationGuid.
        /// </summary>
        protected IOnlineApplicationObject5 _oapplobj;

		/// <summary>
		/// Identifies the project info object read in GetProjectInfoObject.
		/// </summary>
		private static readonly Guid GUID_PROJECTINFOOBJECT         = new Guid( "{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}" );
		/// <summary>
		/// Identifies the application info property read in GetApplicationInfo.
		/// </summary>
		private static readonly Guid GUID_APPLICATIONINFOOBJECTPROPERTY = new Guid( "{86B3EDF4-9DCC-4f07-85B0-CCB2D559C8B0}" );
					
		/// <summary>
		/// The base stream must support seeking and reading, since AddCode sets Position directly
		/// and UpdateCrc reads the written bytes back.
		/// </summary>
		public CompactDownloadStream(BinaryWriter binwriter)
		{
			_binwriter = binwriter;
		}

		/// <summary>
		/// Must run before any Add method, as it creates the converter and the header they all use.
		/// </summary>
		public void Open( IOnlineApplicationObject5 oapplobj, Core.Device.IDeviceIdentification deviceIdentification, bool bMotorola, IDownloadInfo dli )
		{
			// Flag bits are OR-ed onto 0x2: 0x4 for a boot application on download, 0x20000 for
			// byte addressing, 0x40000 for bit-word addressing and 0x80000 for a child application
			// kept on parent online change; for example byte addressing plus a boot application
			// gives 0x20006.
			uint flags = 0x2u;
            if( oapplobj != null )
            {
                _oapplobj = oapplobj;
    			if( oapplobj.BootApplicationSettings.CreateBootApplicationOnDownload )
				    flags |= 0x4u;
            }
			_ch			= new ConvertHelper( bMotorola );
			_header		= new CompactDownloadHeader( bMotorola );
			
			// The device identification must resolve to target settings; the values read below
			// default to false or 0 when absent.
			ITargetSettings deviceTargetSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById( deviceIdentification );
            bool bByteAddressing = deviceTargetSettings.GetBoolValue( "memory-layout\\byte-addressing", false );
            if( bByteAddressing )
                flags = flags | 0x20000u;
            bool bWordAddressing = deviceTargetSettings.GetBoolValue( "memory-layout\\bit-word-addressing", false );
            if( bWordAddressing )
                flags = flags | 0x40000u;
            if( oapplobj is IChildOnlineApplicationObject 
                && ((IChildOnlineApplicationObject)oapplobj).KeepApplicationOnParentOnlineChange )
                flags = flags | 0x80000u;

			_header.DeviceHeaderSize = (uint)deviceTargetSettings.GetIntValue( "memory-layout\\code-segment-header-size", 0 );
			// A missing header-size setting reads as 0 and is rejected here like any value below
			// 104.
			if( _header.DeviceHeaderSize < 104 )
			{
				throw new Exception( string.Format( Strings.WrongTargetSetting, "memory-layout\\code-segment-header-size" ) );
			}
			_header.DeviceType    = (uint)deviceIdentification.Type;
		    _header.DeviceId      = _ch.ConvertIdToNumber( deviceIdentification.Id );				
		    _header.DeviceVersion = _ch.ConvertVersionToNumber( deviceIdentification.Version );
			_header.Flags		  = flags;

			// The compiler version in use is stored as a number next to the device version.
			ICompilerVersionManager compilerVersionMgr = (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance( typeof(ICompilerVersionManager).FullName );
			_header.CompilerVersion = _ch.ConvertVersionToNumber( compilerVersionMgr.CompilerVersionToUse().ToString() );

			// Only the first area with the code flag is taken; AddCode rejects pieces aimed at any
			// other area, and Close checks the image against this area's size.
			foreach( IArea a in dli.Areas )
			{
				if( ((int)a.Flags & (int)CodeAreaFlags.IsCodeArea) != 0 )
				{
					_header.CodeAreaSize  = (uint)a.Size;
					_header.CodeAreaIndex = (ushort)a.Index;
					_header.CodeAreaFlags = (ushort)a.Flags;
					break;
				}
			}
		}

        /// <summary>
        /// oapplobj must not be null here, since its ApplicationName is read directly;
        /// AddSourcecode is not part of this sequence.
        /// </summary>
        public uint Generate( IOnlineApplicationObject5 oapplobj, Core.Device.IDeviceIdentification deviceIdentification, bool bMotorola, IDownloadInfo dli )
        {
            Open( oapplobj, deviceIdentification, bMotorola, dli );
            AddCode( dli.CodePieces );
            AddApplicationInfo( oapplobj.ApplicationName, dli.CodeId, dli.DataId );
            AddAreaTable( dli.Areas );

            AddFunctionTable( dli );
            AddExternalFunctionTable( dli.ExternalReferences );
            AddRegisterIecFunctions( oapplobj );

            return Close();
        }

		/// <summary>
		/// Each piece is written at its own absolute stream offset, so offsets count from the start
		/// of the image, header included, and pieces may come in any order.
		/// </summary>
		public void AddCode( ICodePiece[] codePieces )
		{
			long maxpos = 0;
			long correspondingLength = 0;
			foreach( ICodePiece pce in codePieces )
			{
				
				// This test runs before the empty-code check, so even an empty piece aimed at
				// another area aborts the download; the message depends on whether the compiler is
				// older than 3.4.4.10.
				if( pce.Destination.Area != (int)_header.CodeAreaIndex )
				{
					// downloaded data has combined with codePlacement to several areas, 
					// but the target has started code or constants in own segments with index:     
					if( OnlineApplication.CompilerVersionManager.CompilerVersionToUse() < new Version(3,4,4,10) )
					{
						throw new Exception( string.Format( Strings.CompilerVersionUpdate, ">= V3.4.4.10" ) );
					}                                                                                                               
					throw new Exception( string.Format( Strings.TargetSettingMissing, "<memory-layout\\constants-in-own-segment>" ) );
				}
				if( pce.Code == null || pce.Code.Length == 0 )
					continue;
				// The end of code is taken from the piece with the highest offset plus that
				// piece's length; for example pieces at 104 (40 bytes) and 144 (20 bytes) give an
				// end of 164 and a SizeCode of 164 minus HeaderSize.
				if( maxpos < pce.Destination.Offset ) // special desining because of addresseable constants
				{
					maxpos = pce.Destination.Offset;
					correspondingLength = pce.Code.Length;;
				}
				_binwriter.BaseStream.Position = pce.Destination.Offset;
				_binwriter.Write( pce.Code );
			}
			// Leaves the stream at the end of code so the application info is appended right
			// behind it.
			_binwriter.BaseStream.Position = (maxpos + correspondingLength); 
			_header.SizeCode = (uint)(maxpos + correspondingLength - _header.HeaderSize);
			_header.UpdateOffsets();
		}

        /// <summary>
        /// Layout: code GUID and data GUID of 16 bytes each, the ASCII application name with a zero
        /// terminator, then project name, author, version, description and profile, each cut to 254
        /// bytes plus terminator, and the timestamp as a converted uint32, with padding to 4 bytes
        /// after every string.
        /// </summary>
        public void AddApplicationInfo( string appName, Guid guidCodeId, Guid guidDataId )
        {
            _binwriter.Write( guidCodeId.ToByteArray() );
            _binwriter.Write( guidDataId.ToByteArray() );
            // The application name is not truncated and lies outside the try block below, so only
            // the later fields can be dropped for lack of space.
            _binwriter.Write( System.Text.Encoding.ASCII.GetBytes( appName ) );
            _binwriter.Write( (byte)0 );
            // AlignContent pads by absolute stream position; a 5-character name gives 6 bytes and
            // then 2 zero bytes if the name started on a 4-byte boundary.
            AlignContent();
            string stProjectName, stVersion, stAuthor, stDescription, stProfile;
            uint nLastModification;
            // Reads the application stored in Open, so Open must have been called with a non-null
            // application.
            GetApplicationInfo( this._oapplobj.ApplicationGuid, out stProjectName, out stVersion, out stAuthor, out stDescription, out stProfile, out nLastModification );
            try
            {
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes( stProjectName );
                _binwriter.Write( bytes, 0, Math.Min( bytes.Length, 254 ) );
                _binwriter.Write( (byte)0 );
                AlignContent();
                bytes = System.Text.Encoding.ASCII.GetBytes( stAuthor );
                _binwriter.Write( bytes, 0, Math.Min( bytes.Length, 254 ) );
                _binwriter.Write( (byte)0 );
                AlignContent();
                bytes = System.Text.Encoding.ASCII.GetBytes( stVersion );
                _binwriter.Write( bytes, 0, Math.Min( bytes.Length, 254 ) );
                _binwriter.Write( (byte)0 );
                AlignContent();
                bytes = System.Text.Encoding.ASCII.GetBytes( stDescription );
                _binwriter.Write( bytes, 0, Math.Min( bytes.Length, 254 ) );
                _binwriter.Write( (byte)0 );
                AlignContent();
                bytes = System.Text.Encoding.ASCII.GetBytes( stProfile );
                _binwriter.Write( bytes, 0, Math.Min( bytes.Length, 254 ) );
                _binwriter.Write( (byte)0 );
                AlignContent();
                _binwriter.Write( _ch.ConvertUint32( nLastModification ) );
            }
            catch( EndOfBufferException )
            {
                //not enough space in PLC.
            }
            // When EndOfBufferException cuts the section short, the size still covers exactly the
            // bytes written so far.
            this._header.SizeApplicationInfo = (uint)_binwriter.BaseStream.Position - _header.OffsetApplicationInfo;
            _header.UpdateOffsets();
        }

		/// <summary>
		/// Each area takes 8 bytes: size as uint32, index and flags as uint16; three areas give a
		/// 24-byte table.
		/// </summary>
		public void AddAreaTable( IArea[] areas )
		{
			foreach( IArea a in areas )
			{
				_binwriter.Write( _ch.ConvertUint32((uint)a.Size) );
				_binwriter.Write( _ch.ConvertUint16((ushort)a.Index) );
				_binwriter.Write( _ch.ConvertUint16((ushort)a.Flags) );
			}
			_header.SizeAreaTable = (uint)_binwriter.BaseStream.Position - _header.OffsetAreaTable;
			_header.UpdateOffsets();
		}

		/// <summary>
		/// Each entry is 8 bytes: a leading uint16, the area as uint16 and the offset as uint32.
		/// The four fixed entries are always written, then the download POU pointer, then a target
		/// information entry only for IDownloadInfo2 and a segment info entry only for
		/// IDownloadInfo4, so the table is 40, 48 or 56 bytes.
		/// </summary>
		public void AddFunctionTable( IDownloadInfo dli )
		{
            ushort ushDummy = 0;
			_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
			_binwriter.Write( _ch.ConvertUint16( dli.CodeInitLocation.Area ) );
			_binwriter.Write( _ch.ConvertUint32( (uint)dli.CodeInitLocation.Offset ) );

			_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
			_binwriter.Write( _ch.ConvertUint16( dli.GlobalInitPointerLocation.Area ) );
			_binwriter.Write( _ch.ConvertUint32( (uint)dli.GlobalInitPointerLocation.Offset ) );

			_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
			_binwriter.Write( _ch.ConvertUint16( dli.GlobalExitPointerLocation.Area) );
			_binwriter.Write( _ch.ConvertUint32( (uint)dli.GlobalExitPointerLocation.Offset ) );

			_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
			_binwriter.Write( _ch.ConvertUint16( dli.RelocCodeLocation.Area ) );
			_binwriter.Write( _ch.ConvertUint32( (uint)dli.RelocCodeLocation.Offset ) );

			if( dli.DownloadPOUPointerLocation != null )
			{
				_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
				_binwriter.Write( _ch.ConvertUint16( dli.DownloadPOUPointerLocation.Area ) );
				_binwriter.Write( _ch.ConvertUint32( (uint)dli.DownloadPOUPointerLocation.Offset ) );
			}
			else
			{
				// An absent pointer is written as all-ones placeholder bytes so the entry keeps
				// its slot and size.
				uint uiDummy = 0xffffffff;
				ushDummy = 0xffff;
				_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
				_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
				_binwriter.Write( _ch.ConvertUint32( uiDummy ) );
			}
			if( dli is IDownloadInfo2 )
			{
				IDataLocation targetInformationAddress = (dli as IDownloadInfo2).TargetInformationLocation;
				if( targetInformationAddress != null )
				{
					_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
					_binwriter.Write( _ch.ConvertUint16( targetInformationAddress.Area ) );
					_binwriter.Write( _ch.ConvertUint32( (uint)targetInformationAddress.Offset  ) );
				}
				else
				{
					uint uiDummy = 0xffffffff;
					ushDummy = 0xffff;
					_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
					_binwriter.Write( _ch.ConvertUint16( ushDummy ) );
					_binwriter.Write( _ch.ConvertUint32( uiDummy ) );
				}
			}
            if( dli is IDownloadInfo4 )
            {
                IDataLocation segmentInfoAddress = (dli as IDownloadInfo4).SegmentInfoLocation;
                if( segmentInfoAddress != null )
                {
                    _binwriter.Write( _ch.ConvertUint16( ushDummy ) );
                    _binwriter.Write( _ch.ConvertUint16( segmentInfoAddress.Area ) );
                    _binwriter.Write( _ch.ConvertUint32( (uint)segmentInfoAddress.Offset ) );
                }
                else
                {
                    uint uiDummy = 0xffffffff;
                    ushDummy = 0xffff;
                    _binwriter.Write( _ch.ConvertUint16( ushDummy ) );
                    _binwriter.Write( _ch.ConvertUint16( ushDummy ) );
                    _binwriter.Write( _ch.ConvertUint32( uiDummy ) );
                }
            }
			_header.SizeFunctionTable = (uint)_binwriter.BaseStream.Position - _header.OffsetFunctionTable;
			_header.UpdateOffsets();
		}

		/// <summary>
		/// Each entry holds the CRC, the index of the reference in extRefs, the library version
		/// number, the pointer offset as uint32, the pointer area as uint16 and the name with a
		/// zero terminator, padded to 4 bytes; references that are not IExternalReference2 get zero
		/// for the first three.
		/// </summary>
		public void AddExternalFunctionTable( IExternalReference[] extRefs )
		{
			for( uint i = 0; i < extRefs.Length; i++ )
			{
				IExternalReference2 er2 = extRefs[i] as IExternalReference2;
				if( er2 != null )
				{
					uint crc = er2.CRC;
					_binwriter.Write( _ch.ConvertUint32(crc) );
					_binwriter.Write( _ch.ConvertUint32((uint)i) );
					
					uint versionAsNumber = 0;
					string name, version, versionAndTime;
					// Only the version part of the library display name is used.
					DownloadCommand.ParseDisplayName( er2.Signature.LibraryPath, out name, out version, out versionAndTime );
					if( version != null && version != "" )
					{
						Version v;
						try
						{
							v = new Version(version);
							byte major, minor, build, revision;
							major = (byte)v.Major;
							minor = (byte)v.Minor;
							build = (byte)v.Build;
							revision = (byte)v.Revision;
							versionAsNumber = (uint)((uint)major << 24) + (uint)((uint)minor << 16) + (uint)((uint)build << 8) + (uint)revision;
						}
						catch
						{
							// A version string that Version cannot parse yields 0 instead of
							// failing the download.
							versionAsNumber = 0;
						}
					}
					_binwriter.Write( _ch.ConvertUint32(versionAsNumber) );
				}
				else
				{
					uint uiZero = 0;
					_binwriter.Write( _ch.ConvertUint32(uiZero) );
					_binwriter.Write( _ch.ConvertUint32(uiZero) );
					_binwriter.Write( _ch.ConvertUint32(uiZero) );
				}
				_binwriter.Write( _ch.ConvertUint32( (uint)extRefs[i].PointerLocation.Offset) );
				_binwriter.Write( _ch.ConvertUint16( extRefs[i].PointerLocation.Area ) );
				// The chars go through the writer's own encoding, unlike the ASCII strings in
				// AddApplicationInfo, and the name is not truncated.
				_binwriter.Write( extRefs[i].Name.ToCharArray() );
				_binwriter.Write( (byte)0 );
				AlignContent();
			}
			_header.SizeExternalFunctionTable = (uint)_binwriter.BaseStream.Position - _header.OffsetExternalFunctionTable;
			_header.UpdateOffsets();
		}

        /// <summary>
        /// Writes one entry per signature of the application's compile context that carries the
        /// register_in_runtime attribute; signatures without it are skipped.
        /// </summary>
        public void AddRegisterIecFunctions( IOnlineApplicationObject5 oapplobj )
        {
            try
            {
                ICompileContext ccontext = SystemInstances.LanguageModelMgr.GetCompileContext( oapplobj.ApplicationGuid );
                ISignature[] sigs = ccontext.AllSignatures;
                uint reserved = 0;
                foreach( ISignature item in sigs )
                {
                    if( item.HasAttribute( "register_in_runtime" ) )
                    {
                        // Entry layout: a zero uint16, the function pointer's area as uint16, its
                        // offset as uint32, the signature CRC, a reserved zero, the packed library
                        // version and the name, zero-terminated and padded to 4 bytes.
                        _binwriter.Write( _ch.ConvertUint16(0) );
                        _binwriter.Write( _ch.ConvertUint16( item.FPDataLocation.Area ) );
                        _binwriter.Write( _ch.ConvertUint32( (uint)item.FPDataLocation.Offset ) );
                        
                        uint crc = 0;
                        try
                        {
                            // A missing or non-numeric CRC attribute leaves the CRC at 0.
                            crc = uint.Parse( item.GetAttributeValue( CompileAttributes.ATTRIBUTE_SIGNATURE_CRC ) );
                        }
                        catch( Exception )
                        {
                        }
                        _binwriter.Write( _ch.ConvertUint32(crc) );
                        _binwriter.Write( _ch.ConvertUint32(reserved) );
                        uint versionAsNumber = 0;
                        string name, version, versionAndTime;
                        DownloadCommand.ParseDisplayName( item.LibraryPath, out name, out version, out versionAndTime );
                        if( version != null && version != "" )
                        {
                            Version v;
                            try
                            {
                                v = new Version(version);
                                byte major, minor, build, revision;
                                major = (byte)v.Major;
                                minor = (byte)v.Minor;
                                build = (byte)v.Build;
                                revision = (byte)v.Revision;
                                versionAsNumber = (uint)((uint)major << 24) + (uint)((uint)minor << 16) + (uint)((uint)build << 8) + (uint)revision;
                            }
                            catch
                            {
                                versionAsNumber = 0;
                            }
                        }
                        _binwriter.Write( _ch.ConvertUint32(versionAsNumber) );
                        // Functions from a library are named LibraryPath.OrgName, others by
                        // OrgName alone.
                        if( string.IsNullOrEmpty( item.LibraryPath ) )
                        {
                            _binwriter.Write( item.OrgName.ToCharArray() );
                        }
                        else
                        {
                            string name2 = item.LibraryPath + "." + item.OrgName;
                            _binwriter.Write( name2.ToCharArray() );
                        }
                        _binwriter.Write( (byte)0 );
                        AlignContent();
                    }
                }
            }
            catch( EndOfBufferException )
            {
                //not enough space in PLC.
            }
            // Entries written before an EndOfBufferException are kept and counted in the size;
            // other exceptions propagate.
            _header.SizeRegisterIecFunctionTable = (uint)_binwriter.BaseStream.Position - _header.OffsetRegisterIecFunctionTable;
            _header.UpdateOffsets();
        }

		/// <summary>
		/// Not called by Generate; a caller has to append it after the register table so that its
		/// size, taken from OffsetSourceCode, matches.
		/// </summary>
		public void AddSourcecode( byte[] abySourceCode )
		{
			_binwriter.Write( abySourceCode );
			_header.SizeSourceCode = (uint)_binwriter.BaseStream.Position - _header.OffsetSourceCode;
			_header.UpdateOffsets();
		}

		/// <summary>
		/// The header is written first so the CRC covers its final sizes, then written again with
		/// the CRC in place; UpdateCrc requires the position after the first write to equal
		/// TotalSize.
		/// </summary>
		public uint Close()
		{
			_header.Write( _binwriter );
			UpdateCrc();
			_header.Write( _binwriter );

			_binwriter.Flush();
			_binwriter.BaseStream.Flush();
			// This check runs after the stream is flushed, so an oversized image is already
			// written when the exception is raised.
			if( _header.CodeAreaSize < _header.TotalSize )
				throw new Exception("Code area too short");
			return _header.TotalSize;
		}

		/// <summary>
		/// For a file stream the file is closed and deleted so no partial image stays on disk; any
		/// other stream is only closed through the writer.
		/// </summary>
		public void Error()
		{
			FileStream file = _binwriter.BaseStream as FileStream;
			if( file != null )
			{
				string name = file.Name;
				file.Close();
				if( File.Exists( name ) )
					File.Delete( name );
			}
			else
				_binwriter.Close();
		}

		/// <summary>
		/// This method fill the actuel stream to align the next objects to 4 byte spaces.
		/// </summary>
		private void AlignContent()
		{
			// Pads with zero bytes up to the next multiple of 4 of the absolute position; position
			// 37 gets 3 bytes and ends at 40, position 40 gets none.
			byte[] by = { 0 };
			long pos = _binwriter.BaseStream.Position;
			while( (pos % 4) != 0 )
			{
				_binwriter.Write(by[0]);
				pos = _binwriter.BaseStream.Position;
			}
		}

		/// <summary>
		/// This method calculates the aligned length in bytes of the given string.
		/// </summary>
		/// <param name="st">The string to calculate</param>
		/// <returns>a number in byte</returns>
		private long AlignedSize( string st )
		{
			// For example 5 bytes round up to 8, while 8 stays 8.
			long result = (long)System.Text.Encoding.ASCII.GetByteCount(st);
			if( result % 4 != 0) 
				return result + (4 - result % 4); 
			else 
				return result;
		}

		/// <summary>
		/// Reads the whole stream from position 0 in 256-byte blocks, feeding full blocks to
		/// CRC32Update and the remainder to CRC32Finish; a length of 1000 gives 3 full blocks and a
		/// remainder of 232 bytes.
		/// </summary>
		private void UpdateCrc()
		{
			CRCSum crc = new CRCSum();
			const int blocksize = 256;
			// Uses the stream length, not the current position, so every byte in the stream is
			// covered.
			int blocks = (int)_binwriter.BaseStream.Length / blocksize;
			int memblocksize = (int)_binwriter.BaseStream.Length - blocks * blocksize;
			byte[] aby = new byte[blocksize];
			long ulPos = _binwriter.BaseStream.Position;

			_binwriter.BaseStream.Position = 0;
			for( int j = 0; j < blocks; j++ )
			{
				_binwriter.BaseStream.Read( aby, 0, blocksize );
				crc.CRC32Update( aby, blocksize );
			}
			_binwriter.BaseStream.Read( aby, 0, memblocksize );
			_header.Crc = crc.CRC32Finish( aby, memblocksize );
			// The image must end exactly at the header's total size; a mismatch aborts before the
			// CRC is written.
			if( _header.TotalSize != ulPos )
				throw new Exception();
			// Restores the position saved before reading back the stream.
			_binwriter.BaseStream.Position = ulPos;
		}

        /// <summary>
        /// Without a primary project only the profile and timestamp are filled, and the other
        /// strings stay null.
        /// </summary>
        private void GetApplicationInfo( Guid guidApplication, out string stProjectName, out string stVersion, out string stAuthor, out string stDescription, out string stProfile, out uint nLastModification )
		{
			//Name
			stProjectName = null;
			stVersion = null;
			stAuthor = null;
			stDescription = null;
			stProfile = null;
			nLastModification = 0;
            if( SystemInstances.Engine.Projects.PrimaryProject != null )
            {
                stProjectName = System.IO.Path.GetFileNameWithoutExtension( SystemInstances.Engine.Projects.PrimaryProject.Path );
            //Version, Author, Description and LastModification
                IApplicationInfoObjectProperty apl = null;
                // The application info property is read only if the application object still
                // exists in the primary project.
                if( SystemInstances.ObjectMgr.ExistsObject( SystemInstances.Engine.Projects.PrimaryProject.Handle, guidApplication ) ) //application was deleted?
                    apl = SystemInstances.ObjectMgr.GetMetaObjectStub( SystemInstances.Engine.Projects.PrimaryProject.Handle, guidApplication ).GetProperty( GUID_APPLICATIONINFOOBJECTPROPERTY ) as IApplicationInfoObjectProperty;
                IProjectInfoObject prInfo = GetProjectInfoObject( SystemInstances.Engine.Projects.PrimaryProject.Handle );

                if( apl != null )
                {
                    if( apl.ContainsValue( "Version" ) )
                        stVersion = apl.GetValue( "Version" ) as string;
                    if( apl.ContainsValue( "Author" ) )
                        stAuthor = apl.GetValue( "Author" ) as string;
                    if( apl.ContainsValue( "Description" ) )
                        stDescription = apl.GetValue( "Description" ) as string;
                }
                // A project version that is an IVersion overrides any version from the application
                // info, while author and description from the project are used only as fallbacks.
                if( prInfo != null && prInfo.ContainsValue( "Version" ) )
                {
                    IVersion vers = prInfo.GetValue( "Version" ) as IVersion;
                    if( vers != null )
                        stVersion = vers.ToString();
                }
                if( stAuthor == null && prInfo != null && prInfo.ContainsValue( "Author" ) )
                    stAuthor = prInfo.GetValue( "Author" ) as string;
                if( stDescription == null && prInfo != null && prInfo.ContainsValue( "Description" ) )
                    stDescription = prInfo.GetValue( "Description" ) as string;
                // Missing values become empty strings before they reach the ASCII encoding in
                // AddApplicationInfo.
                if( stVersion == null )
                    stVersion = string.Empty;
                if( stAuthor == null )
                    stAuthor = string.Empty;
                if( stDescription == null )
                    stDescription = string.Empty;
                
            }
            //Profile
            stProfile = ComponentManager.Singleton.ActiveProfileName;
			//compute number of seconds since 1.1.1970
			DateTime dOneJan70 = new DateTime( 1970, 1, 1 );
			// Seconds since 1 January 1970 from the current UTC time, so the value is the moment
			// this image is built.
			TimeSpan tsDiff = DateTime.UtcNow - dOneJan70;
			nLastModification = (uint)tsDiff.TotalSeconds;
		}

		/// <summary>
		/// Returns null when reading fails for any reason or the object is not an
		/// IProjectInfoObject.
		/// </summary>
		private static IProjectInfoObject GetProjectInfoObject( int nProjectHandle )
		{
			IMetaObject metaObject = null;
			try
			{
				metaObject = SystemInstances.ObjectMgr.GetObjectToRead( nProjectHandle, GUID_PROJECTINFOOBJECT );
                System.Diagnostics.Debug.Assert( metaObject != null );
				return metaObject.Object as IProjectInfoObject;
			}
			catch
			{
				return null;
			}
		}
	}
}

/*
 * Parses a service reply packet made of a fixed header followed by a tree of tags.
 * ServiceReaderFactory builds a ServiceReader, whose constructor reads and checks the header and
 * moves the stream to the content; the reader then acts as its own enumerator over top-level tags.
 * Each ServiceTagReader reads its MBUI tag id and length from the shared stream; complex tags (bit
 * 0x80 of the id set) enumerate child tags the same way, while data tags offer typed reads bounded
 * by the tag's end. All readers share one stream position, so a tag is read before moving on, and
 * MoveNext skips whatever of the previous tag is left unread.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using System.IO;

namespace PELTELOR.ElreVia.OnlineManager
{
    #region ServiceReader

    [TypeGuid("{9b6d311b-a19a-4882-b618-c5cb0cf9cb8d}")]
    public class ServiceReaderFactory : IServiceReaderFactory
    {
        #region IServiceReaderFactory Members

        public IServiceReader Create(Stream data, TargetByteOrder byteOrder)
        {
            return new ServiceReader( data, byteOrder );
        }
        #endregion
    }

    /// <summary>
    /// Owns the reply stream; disposing it closes the stream unless the caller kept ownership, and
    /// makes every tag reader created from it throw ObjectDisposedException.
    /// </summary>
    public class ServiceReader : IServiceReader
    {
        public IServiceTagEnumerator GetEnumerator()
        {
            if( _bDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName );
            }
            // Returns itself, so enumeration state lives in _currentTag and a second enumeration
            // continues from the current stream position rather than restarting.
            return this;
        }

        public byte[] GetContent()
        {
            if( _bDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName );
            }
            // Takes every byte from the current position to the end of the stream; right after
            // construction that is the content onward.
            int nLength = (int) (_reply.Length - _reply.Position );
            byte[] content = new byte[ nLength ];
            _reply.Read( content, 0, nLength );
            return content;
        }

        /// <summary>
        /// Setting this does not rebuild _swapper, so integer reads keep the byte order given to
        /// the constructor.
        /// </summary>
        public TargetByteOrder ByteOrder
        {
            get { return _byteOrder; }
            set { _byteOrder = value; }
        }

		public IServiceHeader Header
		{
			get
			{
				if( _bDisposed )
				{
					throw new ObjectDisposedException( GetType().FullName );
				}
				return _header;
			}
		}

		public void Close()
		{
			((IDisposable)this).Dispose();
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	
		#region IServiceTagEnumerator Members

		public IServiceTagReader Current
		{
			get
			{
                if( _currentTag == null )
                {
                    throw new InvalidOperationException();
                }
				return _currentTag;
			}
		}

		/// <summary>
		/// Finishing the previous tag moves the stream to its end first, so unread content is
		/// skipped before the next tag header is read; top-level tags are bounded only by the reply
		/// length.
		/// </summary>
		public bool MoveNext()
		{
            try
            {
                if( _currentTag != null )
                {
                    _currentTag.Finish();
                }
                if( Position < _reply.Length )
                {
                    _currentTag = new ServiceTagReader( this, (int) _reply.Length );
                    return true;
                }
                return false;
            }
            catch( EndOfBufferException )
            {
                // A truncated or malformed tag is reported to the caller instead of ending the
                // enumeration as if the packet were complete.
                throw;
            }
		}

		#endregion

        internal ServiceReader( Stream reply, TargetByteOrder byteOrder )
            : this( reply, byteOrder, false )
        {
        }
        /// <summary>
        /// Scratch buffer reused by every integer read; 8 bytes fits the largest value, a UInt64.
        /// </summary>
        byte[] _byTemp = new byte[8];

        /// <summary>
        /// bDoNotCloseBaseStream leaves the stream with the caller, both when construction fails
        /// here and on Dispose.
        /// </summary>
        internal ServiceReader( Stream reply, TargetByteOrder byteOrder, bool bDoNotCloseBaseStream )
		{
			SERVICEHEADER serHeader = new SERVICEHEADER();
			// The marshaled size of the header struct is the minimum packet length accepted below.
			int nSizeHeader = Marshal.SizeOf( serHeader );
			
            _byteOrder = byteOrder;
            _reply = reply;
            _swapper = new Swapper( byteOrder == TargetByteOrder.LittleEndian );
			_bDoNotCloseBaseStream = bDoNotCloseBaseStream;
			try
			{
				if( _reply.Length < nSizeHeader )
				{
					throw new OnlineManagerException( Strings.PackageTooSmall );
				}

				// Fields are read in wire order: protocol id, header length, command group, sub
				// command, session id, content length.
				serHeader.usProtocolId = ReadUInt16();
				serHeader.usHeaderLength = ReadUInt16();
				serHeader.usCmdGroup = ReadUInt16();
				serHeader.usSubCmd = ReadUInt16();
				serHeader.uiSessionId = ReadUInt32();
				serHeader.uiContentLength = ReadUInt32();

				_header = new ServiceHeader( serHeader, _byteOrder );
				// ContentOffset is the header-length field plus 4, e.g. a field of 12 puts content
				// at byte 16; the stream must hold all of the declared content after that.
				if( reply.Length < _header.ContentOffset + _header.ContentLength )
				{
					throw new OnlineManagerException( Strings.InvalidResultPackage );
				}
				// Skips any header bytes beyond the fields read above, e.g. the 4 extra bytes of a
				// 16-length header.
				SkipTo( _header.ContentOffset );
			}
			catch( Exception e )
			{
				// Every failure, including the two checks above, ends up as the same
				// InvalidResultPackage exception, after closing the stream unless the caller kept
				// ownership.
				System.Diagnostics.Debug.WriteLine( e );
				if( !_bDoNotCloseBaseStream )
				{
					_reply.Close();
				}
				throw new OnlineManagerException( Strings.InvalidResultPackage );
			}
		}

        internal bool HasBeenDisposed
        {
            get { return _bDisposed; }
        }
        /// <summary>
        /// The stream is closed only on the explicit dispose path and only once; from the finalizer
        /// (bDisposing false) it is left alone, but the reader is still marked disposed.
        /// </summary>
        protected void Dispose( bool bDisposing )
        {
            if( bDisposing )
            {
                if( !_bDisposed )
                {
                    if( !_bDoNotCloseBaseStream )
                    {
                        _reply.Close();
                    }
                }
            }
            _bDisposed = true;
        }
        ~ServiceReader()
        {
            Dispose( false );
        }
        internal byte ReadByte()
        {
            ReadBytesToTemp( 1 );
            return (byte) _byTemp[0];
        }    
        internal ushort ReadUInt16()
        {
            ReadBytesToTemp( 2 );
            // Bytes are assembled least significant first, then passed through _swapper, which was
            // built from whether the target is little-endian.
            ushort usResult = (ushort) ( _byTemp[0] | (_byTemp[1] << 8) );
            return _swapper.Swap( usResult );
        }

		/// <summary>
		/// Signed reads reinterpret the unsigned bits, e.g. 0xFFFF becomes -1.
		/// </summary>
		internal short ReadInt16()
		{
			ushort v = ReadUInt16();
			return (short)v;
		}

        internal uint ReadUInt32()
        {
            ReadBytesToTemp( 4 );
            uint uiResult = (uint) ( _byTemp[0] | (_byTemp[1]<<8) | (_byTemp[2]<<16) | (_byTemp[3]<<24) );
            return _swapper.Swap( uiResult );
        }
        internal int ReadInt32()
        {
            uint v = ReadUInt32();
            return (int)v;
        }
        internal UInt64 ReadUInt64()
        {
            ReadBytesToTemp( 8 );
            ulong ulResult = (ulong) _byTemp[0] | ( (ulong) _byTemp[1] << 8) | ( (ulong) _byTemp[2] << 16) | ( (ulong) _byTemp[3] << 24) |
                ( (ulong) _byTemp[4] << 32) | ( (ulong) _byTemp[5] << 40) | ( (ulong) _byTemp[6] << 48) | ( (ulong) _byTemp[7] << 56);
            return _swapper.Swap( ulResult );
        }
        internal Int64 ReadInt64()
        {
            ulong v = ReadUInt64();
            return (long)v;
        }
        internal void ReadBytes( byte[] buffer )
        {
            int nCount = _reply.Read( buffer, 0, buffer.Length );
            
            // Throws EndOfBufferException when the stream returns fewer bytes than the buffer
            // length.
            if( nCount < buffer.Length )
            {
                throw new EndOfBufferException( "Cannot read beyond the end of the buffer" );
            }
        }
        /// <summary>
        /// nNewPosition is absolute from the start of the stream; a non-seekable stream is advanced
        /// by reading and discarding the gap, which needs the target at or after the current
        /// position.
        /// </summary>
        internal void SkipTo( int nNewPosition )
        {
            if( _reply.CanSeek )
            {
                _reply.Seek( nNewPosition, SeekOrigin.Begin );
            }
            else
            {
                int nSkipLength = nNewPosition - (int) _reply.Position;
                byte[] skipBuffer = new byte[nSkipLength];
                _reply.Read( skipBuffer, 0, nSkipLength );
            }
        }
		/// <summary>
		/// Tag end positions are int stream offsets compared against this value.
		/// </summary>
		internal int Position
        {
            get { return (int) _reply.Position; }
        }

        private void ReadBytesToTemp( int nCount )
        {
            int nActualCount = _reply.Read( _byTemp, 0, nCount );
            if( nActualCount < nCount )
            {
                throw new EndOfBufferException( "Cannot read beyond the end of the tag" );
            }
        }

        private bool _bDoNotCloseBaseStream;
        private bool _bDisposed = false;
        private TargetByteOrder _byteOrder;
        private Swapper _swapper;
        private ServiceHeader _header;
		private ServiceTagReader _currentTag;
        private Stream _reply;
    
    }

    #endregion
	
    #region ServiceHeader and Footer

	/// <summary>
	/// Read-only view of the parsed header fields as the reader produced them.
	/// </summary>
	public class ServiceHeader : IServiceHeader
	{
		private SERVICEHEADER _header;
		private Swapper _swapper;

		public int Command
		{
			get { return _header.usSubCmd; }
		}
		public int DeviceSessionId
		{
			get { return (int) _header.uiSessionId; }
		}
		public int Length
		{
			get { return _header.usHeaderLength; }
		}
		public int ContentLength
		{
			get { return (int)_header.uiContentLength; }
		}
		public long CommandGroup
		{
			get { return _header.usCmdGroup; }
		}
        public int HeaderTag
        {
            get { return _header.usProtocolId; }
        }
		internal ServiceHeader( SERVICEHEADER header, TargetByteOrder byteOrder )
		{
            _header = header;
            _swapper = new Swapper( byteOrder == TargetByteOrder.LittleEndian );
		}

		/// <summary>
		/// Adds 4 for the protocol id and header-length fields, which the header-length value does
		/// not count.
		/// </summary>
		internal int ContentOffset
		{
			get
			{
				return Length + sizeof(uint);
			}
		}
	}
    #endregion

    #region ServiceTagReader

    /// <summary>
    /// One tag of the reply; it holds no data of its own and reads straight from the root reader's
    /// stream between the current position and _nEndOfTag.
    /// </summary>
    public class ServiceTagReader : IServiceTagReader
    {
        #region IServiceTagEnumerator Members

		public IServiceTagEnumerator GetEnumerator()
		{
            if( _root.HasBeenDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, "This object may not be used after the servicereader that created this object has been disposed of" );
            }
            if( IsDataTag )
            {
                throw new TagTypeException( "Cannot enumerate subtags on a data tag", (int) _uiTagId );
            }
			return this;
		}
		
		public int TagId
		{
			get { return (int) _uiTagId; }
		}

        public byte[] ReadBytes( int nMaxBytes )
        {
            if( _root.HasBeenDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, "This object may not be used after the servicereader that created this object has been disposed of" );
            }
            if( IsDataTag == false )
            {
                throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
            }
            // Reads at most what remains in the tag, e.g. asking for 100 bytes with 10 left
            // returns 10.
            byte[] bytes = new byte[ Math.Min( nMaxBytes, _nEndOfTag - _root.Position ) ];
            _root.ReadBytes( bytes );
            return bytes;
        }
        public byte[] ReadBytes()
        {
            return ReadBytes( _nEndOfTag - _root.Position );
        }
		public bool IsDataTag
		{
			// A clear 0x80 bit marks a data tag with raw content; a set bit marks a complex tag
			// whose content is child tags.
			get { return ( _uiTagId & 0x80 ) == 0; }
		}
		public bool EndOfContent
		{
			get { return _root.Position >= _nEndOfTag; }
		}
        public UInt16 ReadUShort()
        {
            if( _root.HasBeenDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, "This object may not be used after the servicereader that created this object has been disposed of" );
            }
            if( IsDataTag == false )
            {
                throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
            }
            // Refuses a value that would run past the tag end into the next tag.
            if( _root.Position + sizeof( UInt16 ) > _nEndOfTag )
            {
                throw new EndOfBufferException( "Cannot read beyond the end of the tag" );
            }
            return _root.ReadUInt16();
        }
        public Int16 ReadShort()
        {
            if( _root.HasBeenDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, "This object may not be used after the servicereader that created this object has been disposed of" );
            }
            if( IsDataTag == false )
            {
                throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
            }
            if( _root.Position + sizeof( Int16 ) > _nEndOfTag )
            {
                throw new EndOfBufferException( "Cannot read beyond the end of the tag" );
            }
            return _root.ReadInt16();
        }
        public byte ReadByte()
        {
            if( _root.HasBeenDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, "This object may not be used after the servicereader that created this object has been disposed of" );
            }
            if( IsDataTag == false )
            {
                throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
            }
            if( _root.Position + 1 > _nEndOfTag )
            {
                throw new EndOfBufferException( "Cannot read beyond the end of the tag" );
            }
            return _root.ReadByte();
        }
        /// <summary>
        /// Decodes one byte at a time through a stateful Decoder, so characters spanning several
        /// bytes still decode; it reads to the tag end, and a decoded zero char is not appended.
        /// </summary>
        public string ReadString( System.Text.Encoding encoding )
        {
            Decoder decoder = encoding.GetDecoder();

            LStringBuilder result = new LStringBuilder();
            char[] chars = new char[1];
            byte[] bytes = new byte[1];
            int nLength;
            int nCount = 0;

            while( _root.Position < _nEndOfTag )
            {
                bytes[0] = ReadByte();
                nLength = decoder.GetCharCount( bytes, 0, 1 );
                if( nLength > chars.Length )
                {
                    chars = new char[ nLength ];
                }
                nLength = decoder.GetChars( bytes, 0, 1, chars, 0 );
                for( int n = 0; n < nLength; n++ )
                {
                    if( chars[ n ] == 0 )
                    {
                        break;
                    }
                    result.Append( chars[ n ] );
                }
                nCount++;
            }
            return result.ToString();
        }
        public UInt32 ReadUInt()
        {
            if( _root.HasBeenDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, "This object may not be used after the servicereader that created this object has been disposed of" );
            }
            if( IsDataTag == false )
            {
                throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
            }
            if( _root.Position + sizeof( UInt32 ) > _nEndOfTag )
            {
                throw new EndOfBufferException( "Cannot read beyond the end of the tag" );
            }
            return _root.ReadUInt32();
        }
        public Int32 ReadInt()
        {
            if( _root.HasBeenDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, "This object may not be used after the servicereader that created this object has been disposed of" );
            }
            if( IsDataTag == false )
            {
                throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
            }
            if( _root.Position + sizeof( Int32 ) > _nEndOfTag )
            {
                throw new EndOfBufferException( "Cannot read beyond the end of the tag" );
            }
            return _root.ReadInt32();
        }
        public Int64 ReadLong()
        {
            if( _root.HasBeenDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, "This object may not be used after the servicereader that created this object has been disposed of" );
            }
            if( IsDataTag == false )
            {
                throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
            }
            if( _root.Position + sizeof( Int64 ) > _nEndOfTag )
            {
                throw new EndOfBufferException( "Cannot read beyond the end of the tag" );
            }
            return _root.ReadInt64();
        }
        public UInt64 ReadULong()
        {
            if( _root.HasBeenDisposed )
            {
                throw new ObjectDisposedException( GetType().FullName, "This object may not be used after the servicereader that created this object has been disposed of" );
            }
            if( IsDataTag == false )
            {
                throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
            }
            if( _root.Position + sizeof( UInt64 ) > _nEndOfTag )
            {
                throw new EndOfBufferException( "Cannot read beyond the end of the tag" );
            }
            return _root.ReadUInt64();
        }

		/// <summary>
		/// Bytes left in this tag from the shared stream position; it drops as any read on the
		/// stream advances.
		/// </summary>
		public int UnreadContentSize
		{
			get 
			{
				if( IsDataTag == false )
				{
					throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
				}
				return _nEndOfTag - _root.Position;
			}
		}

		public int ContentSize
		{
			get 
			{
				if( IsDataTag == false )
				{
					throw new TagTypeException( "Cannot read from a complex tag", (int) _uiTagId );
				}
				// The declared length, unaffected by how much has been read.
				return _nContentLength;
			}
		}

		#endregion

		#region IServiceTagReader Members

		public IServiceTagReader Current
		{
			get
			{
                if( IsDataTag == true )
                {
                    throw new TagTypeException( "Cannot enumerate subtags on a data tag", (int) _uiTagId );
                }
                if( _currentTag == null )
                {
                    throw new InvalidOperationException();
                }
                return _currentTag;
			}
		}

		public bool MoveNext()
		{
            if( IsDataTag == true )
            {
                throw new TagTypeException( "Cannot enumerate subtags on a data tag", (int) _uiTagId );
            }
            if( _currentTag != null )
            {
                _currentTag.Finish();
            }
            // Clearing _currentTag here makes Current throw after the last child.
            if( _root.Position >= _nEndOfTag )
            {
                _currentTag = null; // make sure we give an error when Current is called
                return false;
            }
            // Children are bounded by this tag's end, not the reply's.
            _currentTag = new ServiceTagReader( _root, _nEndOfTag );
            return true;
		}

		#endregion

		/// <summary>
		/// Reads the tag id and content length as MBUIs, neither allowed past nEndPosition; the
		/// content must also fit inside the parent, else EndOfBufferException.
		/// </summary>
		internal ServiceTagReader( ServiceReader root, int nEndPosition )
		{
            _root = root;
            _uiTagId = ReadMbui( nEndPosition );
            _nContentLength = (int) ReadMbui( nEndPosition );
            _nEndOfTag = _root.Position + _nContentLength;
            if( _nEndOfTag > nEndPosition )
            {
                throw new EndOfBufferException( Strings.InvalidResultStructure );
            }
		}
        internal void Finish()
        {
            // Jumps to the tag end whether or not its content was read.
            _root.SkipTo( _nEndOfTag );
        }

        private const uint c_LengthBitmask = 127;
        private const uint c_ContinueMask = 128;

        /// <summary>
        /// Little-endian base-128: each byte adds its low 7 bits at the next 7-bit position and a
        /// set 0x80 bit means another byte follows, e.g. 0x85 0x01 gives 5 + (1 &lt;&lt; 7) = 133;
        /// padded forms like 0x85 0x80 0x00 still give 5.
        /// </summary>
        protected uint ReadMbui( int nEndPosition )
        {
            byte byRead;
            uint uiResult = 0;
            int nShift = 0;

            do
            {
                if( _root.Position >= nEndPosition )
                {
                    throw new EndOfBufferException( Strings.InvalidResultStructure );
                }
                byRead = _root.ReadByte();
                uiResult |= (uint) ( byRead & c_LengthBitmask ) << nShift;
                nShift += 7;
            } while( ( byRead & c_ContinueMask ) != 0 );

            return uiResult;
        }
        private ServiceTagReader _currentTag;
        private ServiceReader _root;
        private uint _uiTagId;
        private int _nContentLength;
        private int _nEndOfTag;
    }
    
    #endregion

}

/*
 * Builds the header and tag framing for outgoing service packets. ServiceHeaderWriter tracks the
 * content size and writes the header fields in the same order the reader parses them. TagHeader
 * computes each tag's MBUI id and length fields and pads the length field so content starts where
 * a ContentAlignment requires. Both track growing content through ChangeContentSize, where
 * TagHeader returns how much the whole tag grew, including any change in its length field, and
 * both report through AvailableContentBytes how much more fits.
 */
using System;
using PELTELOR.ElreVia.Core.Online;
using System.IO;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    // Header support
    internal class ServiceHeaderWriter
    {
        private int _nMaxServiceSize;
        private ushort _usProtocolId;
        private ushort _usCmdGroup;
        private ushort _usCmd;
        private ushort _usCustomerId;
        private uint _uiSessionId;
        private int _nContentSize;
        private TargetByteOrder _byteOrder;

        internal ServiceHeaderWriter( int nMaxServiceSize, ushort usProtocolId, TargetByteOrder byteOrder, ushort usCmdGroup, ushort usCmd, uint uiSessionId, ushort usCustomerId )
        {
            _nMaxServiceSize = nMaxServiceSize;
            _usProtocolId = usProtocolId;
            _byteOrder = byteOrder;
            _usCmdGroup = usCmdGroup;
            _usCmd = usCmd;
            _uiSessionId = uiSessionId;
            _usCustomerId = usCustomerId;
        }
        /// <summary>
        /// Value of the header-length field, which excludes the protocol id and this length field:
        /// 12 means a 16-byte header, and a customer id adds 4 more.
        /// </summary>
        internal int HeaderSize
        {
            get
            {
                if( _usCustomerId == 0 )
                {
                    return 12;
                }
                else
                {
                    return 16;
                }
            }
        }

        internal int ContentSize
        {
            get
            {
                return _nContentSize;
            }
        }

        internal int ServiceSize
        {
            get
            {
                // Adds 4 for the protocol id and header-length fields, e.g. 12 + 100 + 4 = 116
                // bytes for 100 bytes of content.
                return HeaderSize + ContentSize + sizeof( uint );
            }
        }

        internal TargetByteOrder ByteOrder
        {
            get 
            { 
                return _byteOrder;
            }
        }

        internal int MaxContentSize
        {
            get
            {
                // The size limit minus all header bytes, e.g. 12 + 4 bytes of header leave 1008 of
                // a 1024-byte limit.
                return _nMaxServiceSize - HeaderSize - sizeof( uint );
            }
        }
        
        internal int AvailableContentBytes
        {
            get
            {
                return _nMaxServiceSize - ServiceSize;
            }
        }
        
        internal void ChangeContentSize( int nDiff )
        {
            _nContentSize += nDiff;
        }
        
        internal void WriteTo( BinaryWriter writer )
        {
            // Each value goes through the Swapper before BinaryWriter, which itself writes
            // little-endian, mirroring how the reader assembles values.
            Swapper swapper = new Swapper( _byteOrder == TargetByteOrder.LittleEndian );
            writer.Write( swapper.Swap( _usProtocolId ) );
            writer.Write( swapper.Swap( (ushort) HeaderSize ) );
            writer.Write( swapper.Swap( _usCmdGroup ) );
            writer.Write( swapper.Swap( _usCmd ) );
            writer.Write( swapper.Swap( _uiSessionId ) );
            writer.Write( swapper.Swap( (uint) _nContentSize ) );
            // The customer id is followed by two zero bytes to fill the 4 extra header bytes.
            if( _usCustomerId != 0 )
            {
                writer.Write( swapper.Swap( _usCustomerId ) );
                writer.Write( swapper.Swap( (ushort) 0 ) );
            }
        }
    }
    internal class TagHeader
    {
        internal TagHeader( uint nTagId, ContentAlignment align )
        {
            _nTagId = nTagId;
            _align = align;

            _nLengthOfTagId = GetLengthAsMbui( nTagId );

            // Starts from the id plus a one-byte length field and pads the length field until (id
            // + length bytes) % Modulus equals Remainder; e.g. Modulus 4, Remainder 0 and a 1-byte
            // id give 2 % 4 = 2, so 2 bytes are added and the length field takes 3.
            int nTagWithSizeLength = _nLengthOfTagId + 1;
            int nRemainder = nTagWithSizeLength % align.Modulus;
            if( nRemainder < align.Remainder )
            {
                nTagWithSizeLength += ( align.Remainder - nRemainder );
            }
            else if( nRemainder > align.Remainder )
            {
                nTagWithSizeLength += ( align.Modulus - ( nRemainder - align.Remainder ) );
            }
            _nLengthOfContentSize = nTagWithSizeLength - _nLengthOfTagId;
        }
        internal int ChangeContentSize( int nDiff )
        {
            int nPaddingDiff = 0;
            _nContentSize += nDiff;
            // Growing past what the length field holds adds Modulus bytes to it, keeping
            // alignment, and the returned change includes them; the field shrinks by Modulus when
            // the smaller size still fits. E.g. a 1-byte field (bound 127) with Modulus 1: content
            // 120 + 10 = 130 > 127, so the field becomes 2 bytes and 11 is returned.
            if( _nContentSize > s_anLengthBounds[ _nLengthOfContentSize ] )
            {
                // we'll need 'modulus' bytes more when storing the lenght
                _nLengthOfContentSize += _align.Modulus;
                nPaddingDiff = nDiff + _align.Modulus;
            }
            else if( _nLengthOfContentSize > _align.Modulus && 
                     _nContentSize <= s_anLengthBounds[ _nLengthOfContentSize - _align.Modulus ] )
            {
                _nLengthOfContentSize -= _align.Modulus;
                nPaddingDiff = nDiff - _align.Modulus;
            }
            else
            {
                nPaddingDiff = nDiff;
            }

            return nPaddingDiff;
        }

        internal bool IsContentAligned
        {
            get
            {
                return ( _nContentSize + _align.Remainder ) % _align.Modulus == 0;
            }
        }

        /// <summary>
        /// Rounds the reachable size down to an aligned one, then takes off any bytes a longer
        /// length field would need. E.g. Modulus 2, Remainder 0, a 1-byte length field, content 100
        /// and 40 available: 140 is aligned, it exceeds 127 by 13 ≥ 2, so 38 is returned.
        /// </summary>
        internal int AvailableContentBytes( int nAvailableTagBytes )
        {
            // add any space left over by alignment
            int nTemp = _nContentSize + nAvailableTagBytes;
            nTemp -= ( nTemp + _align.Remainder ) % _align.Modulus;
            if( nTemp < 0 )
            {
                nTemp = 0;
                nAvailableTagBytes = 0;
            }
            else
            {
                nAvailableTagBytes = nTemp - _nContentSize;
            }

            // account for extra bytes needed to store a number of this size
            int nPotentialBytesForDataSize = nTemp - s_anLengthBounds[ _nLengthOfContentSize ];
            if( nPotentialBytesForDataSize <= 0 )
            {
                // no extra bytes needed to store a dataSize of this size
                return nAvailableTagBytes;
            }
            else if( nPotentialBytesForDataSize < _align.Modulus )
            {
                // not enough extra bytes to store a dataSize of this size => shorten it
                return nAvailableTagBytes - nPotentialBytesForDataSize;
            }
            else
            {
                // extra bytes available to store dataSize of current size
                return nAvailableTagBytes - _align.Modulus;
            }   
        }

        internal int TagSize
        {
            get { return _nLengthOfContentSize + _nLengthOfTagId + _nContentSize; }
        }

        internal int ContentSize
        {
            get { return _nContentSize; }
        }

        internal void WriteTo( BinaryWriter writer )
        {
            // Uses the stored field widths, so written bytes match TagSize even when the length
            // field is padded.
            WriteMbui( _nTagId, _nLengthOfTagId, writer );
            WriteMbui( (uint) _nContentSize, _nLengthOfContentSize, writer );
        }

        private int GetLengthAsMbui( uint uiValue )
        {
            int nLength = 0;
            do
            {
                uiValue = uiValue >> 7;
                nLength++;
            } while( uiValue > 0 );
            return nLength;
        }

        /// <summary>
        /// Writes exactly nLength bytes with 0x80 set on all but the last, so a small value can be
        /// padded: 5 in 3 bytes is 0x85 0x80 0x00. Throws if the value needs more bytes.
        /// </summary>
        private void WriteMbui( uint uiValue, int nLength, BinaryWriter writer )
        {
            if( nLength == 0 )
            {
                throw new ArgumentException( "Expected value greater then zero", "nLength" );
            }
            uint uiPart = uiValue;
            for( int n = 0; n < nLength-1; n++ )
            {
                writer.Write( (byte) ( ( uiPart & 0x7F ) | 0x80 ) );
                uiPart >>= 7;
            }
            writer.Write( (byte) ( uiPart & 0x7F ) );
            if( ( uiPart >> 7 ) != 0 )
            {
                throw new ArgumentException( String.Format( "0x{0:X} cannot be written as an MBUI with {1} bytes", uiValue, nLength ), "nLength" );
            }
        }

        /// <summary>
        /// Entry k is the largest value k MBUI bytes can hold, 2^(7k) - 1, capped at Int32.MaxValue
        /// from 5 bytes on.
        /// </summary>
        private static int[] s_anLengthBounds = new int[] {
            0, 0x7F, 0x3FFF, 0x1FFFFF, 0xFFFFFFF, Int32.MaxValue, Int32.MaxValue, Int32.MaxValue, Int32.MaxValue 
        };

        private int _nContentSize;
        private int _nLengthOfContentSize;
        private uint _nTagId;
        private int _nLengthOfTagId;
        private ContentAlignment _align;
   }
}

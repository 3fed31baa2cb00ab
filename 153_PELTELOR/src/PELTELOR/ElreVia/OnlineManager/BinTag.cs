/*
 * Builds, measures, writes and parses a tree of tag-length-value records in unmanaged memory. Bit
 * 0x80 of a tag id decides its kind: clear means a data tag whose raw bytes sit in a stream, set
 * means a container of child tags. Size recurses through HeaderSize and ContentSize, so a caller
 * sizes a buffer from the root's Size before WriteTo fills it; ReadFrom rebuilds the tree and
 * leaves each data tag read-only. Tag ids and content lengths are both stored as 7-bit groups,
 * lowest first, with 0x80 flagging that another byte follows.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using PELTELOR.ElreVia.Core.Online;
using System.Collections;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// General Binary Tag
	///
	internal class BinTag
	{
		/// <summary>
		/// The parameterless constructor leaves the id 0, the alignment null and neither reader nor
		/// writer set; ReadFrom uses it and then fills in the id and content.
		/// </summary>
		public BinTag()
		{
			_contentBuffer = new ChunkedMemoryStream();
			_contentWriter = null;
			_contentReader = null;
		}

		/// <summary>
		/// A tag made this way is for building: a writer is opened on the empty buffer and no
		/// reader exists.
		/// </summary>
		public BinTag(uint nTagId, PELTELOR.ElreVia.Core.Online.ContentAlignment alignment)
			: this()
		{
			_nTagId = nTagId;
			_alignment = alignment;

			// Open content writer
			_contentWriter = new BinaryWriter(_contentBuffer);
		}

                uint _nTagId = 0;

                LList<BinTag> _subTags = new LList<BinTag>();

		ChunkedMemoryStream _contentBuffer = null;
		BinaryWriter _contentWriter = null;
		BinaryReader _contentReader = null;

		/// required if numeric value cannot be converted to a byte array
		/// of the native word size of the runtime platform e.g. ARM
		ContentAlignment _alignment;

		public uint Size
		{
			// Recomputed on every call and recursive, because a container's ContentSize is the sum
			// of its children's Size.
			get { return HeaderSize + ContentSize; }
		}

		public uint TagId
		{
			get { return _nTagId; }
		}

		public void AddSubTag(BinTag tag)
		{
			// Only tags whose id has bit 0x80 set accept children.
			if ( IsDataTag )
				throw new InvalidOperationException( string.Format("Subtag 0x{0:x} is a data tag. It cannot contain subtags", _nTagId) );
			else
				_subTags.Add(tag);
		}


		public void RemoveSubTag(BinTag tag)
		{
			if (IsDataTag)
				throw new InvalidOperationException(string.Format("Tag 0x{0:x} is a data tag. It cannot contain subtags", _nTagId));
			else
				_subTags.Remove(tag);
		}
		public BinaryWriter ContentWriter
		{
			get
			{
				// A container never exposes raw content, and a tag built with an id has only a
				// writer while one filled by ReadFrom has only a reader, so the wrong accessor
				// throws.
				if (IsDataTag == false)
					throw new InvalidOperationException(string.Format("Tag 0x{0:x} must contain subtags but no raw content", _nTagId));
				else if (_contentWriter == null)
					throw new InvalidOperationException(string.Format("No contentwriter available for readonly tags."));
				else
					return _contentWriter;
			}
		}

		public BinaryReader ContentReader
		{
			get
			{
				if (IsDataTag == false)
					throw new InvalidOperationException(string.Format("Tag 0x{0:x} must contain subtags but no raw content", _nTagId));
				else if (_contentReader == null)
					throw new InvalidOperationException("No contentReader available for writable tag");
				else
					return _contentReader;
			}
		}
		/// Append content plus skip(alignment)
		///
		public void AppendContent(byte[] content, ContentAlignment align, byte dummy)
		{
			if (IsDataTag == false)
				throw new InvalidOperationException(string.Format("Tag 0x{0:x} must contain subtags but no raw content", _nTagId));
			else
			{
                                ContentWriter.Write(content);
                                // Padding is counted from content.Length alone, not from the
                                // buffer's total length. Example: 5 bytes with Modulus 4 and
                                // Remainder 0 runs a = 5, 6, 7, adding three dummy bytes for 8 in
                                // all.
                                for (int a = content.Length; a % align.Modulus != align.Remainder; a++)
					ContentWriter.Write(dummy);
			}
		}

		public void AppendAscii(string st, ContentAlignment align)
		{
                        byte[] abyCh = new byte[st.Length + 1];
			if (IsDataTag == false)
				throw new InvalidOperationException(string.Format("Tag 0x{0:x} must contain subtags but no raw content", _nTagId));
			else
			{
				// The array is one byte longer than the string so a zero terminator follows the
				// text; Encoding.ASCII turns characters outside ASCII into '?'.
				Encoding.ASCII.GetBytes(st, 0, st.Length, abyCh, 0);
				abyCh[st.Length] = (byte) 0;
				AppendContent( abyCh, align, 0);
			}
		}

		/// Returns an array of bytecontent of content
		///
		public byte[] Content
		{
			get
			{
				if (IsDataTag == false)
					throw new InvalidOperationException(string.Format("Tag 0x{0:x} is not a data tag, thus access to the raw content is not permitted.", _nTagId));
				else
				{
					// Flushing first makes bytes still held by the writer part of the copy.
					if (_contentWriter != null)
						_contentWriter.Flush();
                                        byte[] data = new byte[_contentBuffer.Length];
                                        Array.Copy(_contentBuffer.ToArray(), data, _contentBuffer.Length);
					return data;
				}
			}
		}
		/// returns list of subtags
		///
		public IList SubTags
		{
			get
			{
				if (IsDataTag)
					throw new InvalidOperationException(string.Format("Subtag 0x{0:x} is a data tag. It cannot contain subtags", _nTagId));
				else
					return _subTags;
			}
		}
		/// Write Data to nOffset of dest pointer
		///
		public int WriteTo(System.IntPtr dest, int nOffset)
		{
			// write the tag id...
			uint nNumBytes = GetLengthAsMBUI(_nTagId);
			// The id takes its minimal byte count and the length field gets every remaining header
			// byte, so alignment padding becomes extra zero groups flagged 0x80. Example: id 0x01,
			// 10 content bytes, Modulus 4, Remainder 0 gives the header 01 8A 80 00. The buffer
			// must hold Size bytes from nOffset; the return is the offset just past this tag.
			WriteMBUI(dest, nOffset, _nTagId, nNumBytes);
			nOffset += (int)nNumBytes;

			// ...write the contents length...
			nNumBytes = HeaderSize - nNumBytes;
			WriteMBUI(dest, nOffset, ContentSize, nNumBytes);
			nOffset += (int)nNumBytes;

			// ...and the contents
			if (IsDataTag)
			{
				byte[] abyData = Content;
				Marshal.Copy(abyData, 0, new IntPtr(dest.ToInt64() + nOffset), abyData.Length);
				nOffset += abyData.Length;
			}
			else
			{
				// Children are written back to back, each call returning the offset for the next.
				foreach (BinTag tag in _subTags)
					nOffset = tag.WriteTo(dest, nOffset);
			}
			return nOffset;
		}

                // Read entire Content
                ///
		public int ReadFrom(System.IntPtr src, int nOffset, int nSize)
		{
			// read tag id
			nOffset = ReadMBUI(src, nOffset, nSize, out _nTagId);

			// read length of content
			uint nConSize = 0;
			// nSize is an end offset into src, not a count from nOffset. Header padding is
			// absorbed here, since its zero groups carry the 0x80 continuation bit.
			nOffset = ReadMBUI(src, nOffset, nSize, out nConSize);

			// read the contents...
			if (IsDataTag)
			{
                                if (nOffset + nConSize > (uint)nSize)
					throw new Exception(string.Format("Invalid document: Unexpected end of document in tag {0:x}", _nTagId));

                                // The tag keeps its own copy of the bytes and from here on has a
                                // reader and no writer, so AppendContent and ContentWriter throw
                                // on it.
                                byte[] bydata = new byte[nConSize];
				Marshal.Copy(new IntPtr(src.ToInt64() + nOffset), bydata, 0, (int)nConSize);
                                _contentBuffer = new ChunkedMemoryStream( bydata);
                                _contentReader = new BinaryReader(_contentBuffer);
                                _contentWriter = null;
                                nOffset += (int)nConSize;

			}
			else // ...or the subtags
			{
                                if ((long)nOffset + nConSize > (long)nSize)
					throw new Exception(string.Format("Invalid document: Unexpected end of document in tag {0:x}", _nTagId));

                                // Children are parsed until the container's length is used up,
                                // each bounded by nEnd, so a child running past its parent throws.
                                int nEnd = nOffset + (int)nConSize;
                                while (nOffset < nEnd)
				{
                                        // Parsed children have no alignment, which reading does
                                        // not need.
                                        BinTag tag = new BinTag();
					nOffset = tag.ReadFrom(src, nOffset, nEnd);
					AddSubTag(tag);
				}
			}

			return nOffset;
		}

		/// TagId Bit In _nTagId
		///
		public bool IsDataTag
		{
			// Example: id 0x05 is a data tag, 0x81 a container.
			get { return (_nTagId & 0x80) == 0; }
		}
		/// content size....for calculating offset
		///
		internal uint ContentSize
		{
			get
			{
				uint nSize;
				if (IsDataTag)
                                        nSize = (uint)_contentBuffer.Length;
				else
				{
					nSize = 0;
					foreach (BinTag tag in _subTags)
                                                nSize += tag.Size;
				}
				return nSize;
			}
		}
		/// Headersize
		///
		internal uint HeaderSize
		{
			get
			{
				// Example: id 0x01 with 200 content bytes needs 1 + 2 = 3 bytes; with Modulus 4
				// and Remainder 0 the loop raises it to 4. Without an alignment the bare sum is
				// used.
				uint bytesForHeaderSize = GetLengthAsMBUI(_nTagId);
				bytesForHeaderSize += GetLengthAsMBUI(ContentSize); // number of bytes needed to save length of tag
				if (_alignment != null)
				{
					while ((bytesForHeaderSize % _alignment.Modulus) != _alignment.Remainder)
						bytesForHeaderSize++;
				}
				return bytesForHeaderSize;
			}
		}

		internal uint GetLengthAsMBUI(uint nValue)
		{
			uint nNumBytes = 0;

			// Counts 7-bit groups and returns at least one, so 0 needs one byte and 300 needs two
			// (300 >> 7 = 2, then 2 >> 7 = 0).
			do
			{
				nValue >>= 7;
				nNumBytes++;
			} while (nValue > 0);

			return nNumBytes;
		}

		internal void WriteMBUI(System.IntPtr ptr, int nOffset, uint nValue, uint nNumBytes)
		{
                        uint nKeepValue = nValue;
                        uint nKeepNumBytes = nNumBytes;

			while (nNumBytes > 0)
			{
				// Every byte but the last carries 0x80 and groups go out lowest first. Example:
				// 300 in two bytes is 0xAC, 0x02.
				if (nNumBytes > 1)
					Marshal.WriteByte(ptr, nOffset, (byte)((nValue & 0x7F) | 0x80));
				else
					Marshal.WriteByte(ptr, nOffset, (byte)(nValue & 0x7F));

				nValue >>= 7;
				nNumBytes--;
				nOffset++;
			}

			// The check runs after the bytes are written, so a value too large for nNumBytes
			// throws with its low groups already in memory.
			if (nValue != 0)
				throw new ArgumentException(string.Format("Cannot write the value {0} into {1} MBUI bytes", nKeepValue, nKeepNumBytes));
		}

		internal int ReadMBUI(System.IntPtr ptr, int nOffset, int nSize, out uint pnValue)
		{
			byte byVal;
			int i = 0;

			pnValue = 0;

			do
			{
				// Each byte's absolute offset is checked against nSize before it is read.
				if (nOffset + i >= nSize)
					throw new Exception("Invalid document: Unexpected end of document");

				byVal = Marshal.ReadByte(ptr, nOffset + i);
				// Each byte adds its low seven bits shifted by 7 * i, and reading stops at the
				// first byte without 0x80. Example: 0xAC, 0x02 gives 44 + 256 = 300.
				pnValue += (uint)((byVal & 0x7F) << i * 7);
				i++;
			} while ((byVal & 0x80) != 0);

			// Returns the offset just past the last byte consumed.
			return nOffset + i;
		}
	}

} // END Namespace

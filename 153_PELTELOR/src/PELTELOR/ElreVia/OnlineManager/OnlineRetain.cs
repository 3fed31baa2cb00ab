/*
 * Reads and writes a binary retain-dump package in unmanaged memory: a 16-byte header followed by
 * a sequence of top-level tags. To read, parse the header first, then repeatedly let each BinTag
 * read itself from the returned offset until the header's declared content is consumed. To write,
 * the document recomputes the content size from its tags, stores it in the header, and writes
 * header and tags back to back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// A BinTaggedDocument holds all information 
    /// that are serialized in a retain dump package to be exchanged
    /// with the device. Used to read and write the according structures.
    /// </summary>
    class BinTaggedDocument
    {
        DocumentHeader _header;
        LList<BinTag> _topLevelTags = new LList<BinTag>();

        public BinTaggedDocument(UInt16 usHeaderTag, UInt16 usCmdGroup, UInt16 usSubCmd, UInt32 SessionId)
        {
            _header = new DocumentHeader(usHeaderTag, usCmdGroup, usSubCmd, SessionId);
        }

        /// <summary>
        /// The nSize argument bounds every read; the header sits at offset 0 and tags follow it.
        /// </summary>
        public BinTaggedDocument(IntPtr src, int nSize)
        {
            _header = new DocumentHeader(src, 0, nSize);

            if (_header.Size > nSize)
                throw new Exception("Invalid document: header size exceeds size of the document");

            // Tags start after the header's declared size, not after a fixed 16 bytes. A stored
            // size of 20 gives Size 24, so the parser skips 8 bytes beyond the 16 it reads.
            int nOffset = (int)_header.Size;

            // The sum is computed in long so that a huge ContentSize cannot wrap around and slip
            // past the bound check.
            if ((long)nOffset + (long)_header.ContentSize > nSize)
                throw new Exception("Invalid document: ContentSize exceeds size of the document");

            while (nOffset < (_header.ContentSize + _header.Size)) // to be still compatible to ELREVIA V2 documents
            {
                BinTag tag = new BinTag();
                // ReadFrom returns the offset just past the tag it parsed, which becomes the start
                // of the next one.
                nOffset = tag.ReadFrom(src, nOffset, nSize);
                AddTopLevelTag(tag);
            }
        }

        public System.Collections.IList TopLevelTags
        {
            get { return _topLevelTags; }
        }

        public DocumentHeader Header
        {
            get { return _header; }
        }

        public uint Size
        {
            get { return _header.Size + ContentSize; }
        }

        /// <summary>
        /// Recomputed from the current tags on every call, so it stays right after AddTopLevelTag
        /// without any cached total.
        /// </summary>
        public uint ContentSize
        {
            get
            {
                uint dwResult = 0;
                foreach (BinTag tag in _topLevelTags)
                {
                    dwResult += tag.Size;
                }
                return dwResult;
            }
        }

        public int WriteTo(IntPtr dest)
        {
            // The header's ContentSize must be refreshed before the header is written. The method
            // returns the end offset, so dest needs at least Size bytes.
            _header.ContentSize = ContentSize;
            int nOffset = _header.WriteTo(dest, 0);

            foreach (BinTag tag in _topLevelTags)
            {
                nOffset = tag.WriteTo(dest, nOffset);
            }

            return nOffset;
        }

        public void AddTopLevelTag(BinTag tag)
        {
            _topLevelTags.Add(tag);
        }
    }

    /// <summary>
    /// Holds the header of the retain document.
    /// That means size of the structures placed after that header... 
    /// </summary>
    class DocumentHeader
    {
        UInt16 _usTagId;
        UInt16 _usCmdGroup;
        UInt16 _usSubCmd;
        UInt32 _dwSessionId;
        UInt32 _dwSize;
        UInt32 _dwContentSize;

        public DocumentHeader(UInt16 usTagId, UInt16 usCmdGroup, UInt16 usSubCmd, UInt32 dwSessionId)
        {
            _usTagId = usTagId;
            _usCmdGroup = usCmdGroup;
            _usSubCmd = usSubCmd;
            _dwSessionId = dwSessionId;
            // With 12, Size reports 16, which matches the 16 bytes WriteTo emits.
            _dwSize = 12; // leeres DokumentHeaderlumpen
        }

        public DocumentHeader(IntPtr src, int nOffset, int nSrcLen)
        {
            // All six fields span 16 bytes, so shorter input is rejected before any read.
            if (nSrcLen < nOffset + 16)
                    throw new Exception("Header doesn't fit into source package");

			// The size is only a 16-bit field on the wire, even though it is kept in a UInt32.
			// Values below 12 are refused.
			_dwSize = (ushort)Marshal.ReadInt16(src, nOffset + 2);

			if (_dwSize < 12)
                throw new Exception("Invalid content size " + _dwSize);

			_usTagId = (ushort)Marshal.ReadInt16(src, nOffset);
			_usCmdGroup = (ushort)Marshal.ReadInt16(src, nOffset + 4);
			_usSubCmd = (ushort)Marshal.ReadInt16(src, nOffset + 6);
			_dwSessionId = (uint)Marshal.ReadInt32(src, nOffset + 8);
			_dwContentSize = (uint)Marshal.ReadInt32(src, nOffset + 12);
        }

        public uint Size
        {
            // The stored size excludes the leading tag id and size fields, 2 bytes each, so 4 is
            // added back.
            get { return _dwSize + 4; }
        }

        public UInt16 TagId
        {
            get { return _usTagId; }
        }

        public UInt16 CmdGroup
        {
            get { return _usCmdGroup; }
        }

        public UInt16 SubCmd
        {
            get { return _usSubCmd; }
        }

        public UInt32 SessionId
        {
            get { return _dwSessionId; }
        }

        public UInt32 ContentSize
        {
            get { return _dwContentSize; }
            set { _dwContentSize = value; }
        }

		/// <summary>
		/// The layout is tag id at 0, size at 2, command group at 4, sub-command at 6, session id
		/// at 8 and content size at 12. The return value is the offset after the header.
		/// </summary>
		public int WriteTo(IntPtr dest, int nOffset)
		{
			Marshal.WriteInt16(dest, nOffset, (Int16)_usTagId);
			Marshal.WriteInt16(dest, nOffset + 2, (Int16)_dwSize);
			Marshal.WriteInt16(dest, nOffset + 4, (Int16)_usCmdGroup);
			Marshal.WriteInt16(dest, nOffset + 6, (Int16)_usSubCmd);
			Marshal.WriteInt32(dest, nOffset + 8, (Int32)_dwSessionId);
			Marshal.WriteInt32(dest, nOffset + 12, (Int32)_dwContentSize);
			return nOffset + 16;
		}
    }
}

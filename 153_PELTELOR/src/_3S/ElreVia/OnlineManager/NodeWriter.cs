using System;
using System.Text;
using System.Diagnostics;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// A node writer is either a complex node containig several child nodes or
	/// a simple node containing some data and a tag id.
	/// A service X an be either a complex node or a simple node containg no tag
	/// id.
	/// </summary>
	public abstract class NodeWriter : IServiceNodeWriter
	{
		/// <summary>
		/// Creates a new NodeWriter object
		/// </summary>
		/// <param name="parent">the parent node of this node</param>
		protected NodeWriter(ComplexNodeWriter parent, TargetByteOrder byteOrder)
		{
			this._parent = parent;
			this._byteOrder = byteOrder;
		}

		/// <summary>
		/// The parent of this node (can be null)
		/// </summary>
		public IComplexNodeWriter Parent
		{
			get { return _parent; }
		}

		/// <summary>
		/// the size of this node (tag header + content)
		/// </summary>
        public abstract int Size { get;}
		
		/// <summary>
		/// How many bytes can be written to this tag without causing an exception?
		/// -1 will return if this node has an infinite storage capacity.
		/// </summary>
        public abstract int AvailableBytes { get;}
		
		/// <summary>
		/// Write this node to the writer
		/// </summary>
		/// <param name="writer">the writer to write to</param>
        public abstract void WriteTo(BinaryWriter writer);

		/// <summary>
		/// The byte order of the target
		/// </summary>
		protected TargetByteOrder ByteOrder
		{
			get { return _byteOrder; }
		}

		/// <summary>
		/// Ensures that nNumBytes can be written to this node without causing an exception
		/// </summary>
		/// <param name="nNumBytes">byte count</param>
		protected void CheckAvailableBytes(int nNumBytes)
		{
			// Throws before any byte is written, so a failed single write leaves content and every
			// size unchanged.
			if (AvailableBytes < nNumBytes) 
			{
				// prepare exception message
				String	stException;

				stException =	"Failed to create online service." + Environment.NewLine; 
				stException +=	String.Format("Writing beyond the end of the buffer. " + "Available Bytes = {0}, Requested Bytes = {1}", 
													AvailableBytes.ToString(), nNumBytes.ToString());


				// add logging info, if available 
				StackTrace st = (new StackTrace(false));

				if (st != null)	// stack trace will not be available in release versions, catch anyway 
				{
					stException +=	Environment.NewLine + Environment.NewLine +"Please report stack trace to PELTELOR: ";
					stException +=	Environment.NewLine + st.ToString();
				}


				throw new EndOfBufferException(stException);
			}
		}

		private ComplexNodeWriter _parent;
		private TargetByteOrder _byteOrder;

		/// <summary>
		/// Must be called when this node is removed from the parent.
		/// </summary>
		internal void UnsetParent()
		{
			// Without a parent, a tag writer throws InvalidOperationException on AvailableBytes
			// and on every write.
			_parent = null;
		}
	}

	/// <summary>
	/// Base class for tags and services that contain binary data
	/// </summary>
	public abstract class DataNodeWriter : NodeWriter, IDataNodeWriter
	{		
		internal DataNodeWriter(ComplexNodeWriter parent, TargetByteOrder byteOrder) : base(parent, byteOrder) 
		{
			Reset();		
		}

		#region IDataNodeWriter Members
		/// <summary>
		/// Resets this node by deleting all content
		/// </summary>
		public void Reset()
		{
			// The old content length is reported as a negative diff so that parent sizes shrink.
			// When called from the constructor no writer exists yet and diff stays 0. SizeChanged
			// is then never invoked before a derived constructor has set its header.
			int diff = 0;
			if(_contentWriter!=null)
			{
				_contentWriter.Flush();
				diff =  (int)- _contentWriter.BaseStream.Length;
				_contentWriter.Close();
			}
			if(_contentBuffer != null)
			{
				_contentBuffer.Close();
			}
			_contentBuffer = new ChunkedMemoryStream();
			_contentWriter = new BinaryWriter(_contentBuffer);
			if(diff!=0)
			{
				this.SizeChanged(diff);
			}
		}

		/// <summary>
		/// Write all bytes to this node
		/// </summary>
		/// <param name="b">The bytes to write</param>
		public void Write(Byte[] b)
		{
			Write(b,0,b.Length);
		}

		/// <summary>
		/// Writes nLength bytes from the array b starting at position nIndex
		/// </summary>
		/// <param name="b">the array to write bytes from</param>
		/// <param name="nIndex">The position in the array to start writing at</param>
		/// <param name="nLength">the number of bytes to write</param>
		public void Write(Byte[] b, Int32 nIndex, Int32 nLength)
		{
			CheckAvailableBytes(nLength);
			_contentWriter.Write(b, nIndex, nLength);
			this.SizeChanged(nLength);
		}

		/// <summary>
		/// Writes the given string in the given encoding plus one zero terminator
		/// </summary>
		/// <param name="st">the string to write</param>
		/// <param name="encoding">The encoding to use.</param>
		public void Write(string st, System.Text.Encoding encoding)
		{
			int length;
			char[] term;

			term = new char[1] { '\0' };

			// The length includes the terminator, measured in the same encoding: ASCII "ls" counts
			// 3 bytes.
			length = encoding.GetByteCount(st) + encoding.GetByteCount(term);
			CheckAvailableBytes(length);
			_contentWriter.Write(encoding.GetBytes(st));
			_contentWriter.Write(encoding.GetBytes(term));
			SizeChanged(length);
		}

		/// <summary>
		/// Write an unsigned 32-bit integer. Will be changed into target byte order before writing.
		/// </summary>
		/// <param name="un">the unsigned 32-bit integer to write</param>
		public void Write(UInt32 un)
		{
			CheckAvailableBytes(4);

			// BinaryWriter always writes little-endian, so big-endian targets get the swapped
			// value.
			if (ByteOrder == TargetByteOrder.BigEndian)
			{
				_contentWriter.Write(Util.Swap(un));
			}
			else
			{
				_contentWriter.Write(un);
			}
			SizeChanged(4);
		}

		/// <summary>
		/// Write a signed 32-bit integer. Will be changed into target byte order before writing.
		/// </summary>
		/// <param name="n">the signed 32-bit integer to write</param>
		public void Write(Int32 n)
		{
			CheckAvailableBytes(4);

			if (ByteOrder == TargetByteOrder.BigEndian)
			{
				_contentWriter.Write(Util.Swap(n));
			}
			else
			{
				_contentWriter.Write(n);
			}

			SizeChanged(4);
		}

		/// <summary>
		/// Write a signed 64-bit integer. Will be changed into target byte order before writing.
		/// </summary>
		/// <param name="l">the signed 64-bit integer to write</param>
		public void Write(Int64 l)
		{
			CheckAvailableBytes(8);

			if (ByteOrder == TargetByteOrder.BigEndian)
			{
				_contentWriter.Write(Util.Swap(l));
			}
			else
			{
				_contentWriter.Write(l);
			}

			SizeChanged(8);
		}

		/// <summary>
		/// Write an unsigned 64-bit integer. Will be changed into target byte order before writing.
		/// </summary>
		/// <param name="ul">the unsigned 64-bit integer to write</param>
		public void Write(UInt64 ul)
		{
			CheckAvailableBytes(8);

			if (ByteOrder == TargetByteOrder.BigEndian)
			{
				_contentWriter.Write(Util.Swap(ul));
			}
			else
			{
				_contentWriter.Write(ul);
			}

			SizeChanged(8);
		}

		/// <summary>
		/// Write an unsigned 16-bit integer. Will be changed into target byte order before writing.
		/// </summary>
		/// <param name="us">the unsigned 16-bit integer to write</param>
		public void Write(UInt16 us)
		{
			CheckAvailableBytes(2);

			if (ByteOrder == TargetByteOrder.BigEndian)
			{
				_contentWriter.Write(Util.Swap(us));
			}
			else
			{
				_contentWriter.Write(us);
			}

			SizeChanged(2);
		}

		/// <summary>
		/// Write a signed 16-bit integer. Will be changed into target byte order before writing.
		/// </summary>
		/// <param name="s">the signed 16-bit integer to write</param>
		public void Write(Int16 s)
		{
			CheckAvailableBytes(2);
			if (ByteOrder == TargetByteOrder.BigEndian)
			{
				_contentWriter.Write(Util.Swap(s));
			}
			else
			{
				_contentWriter.Write(s);
			}
			SizeChanged(2);
		}

		/// <summary>
		/// Write a byte.
		/// </summary>
		/// <param name="b">the byte to write</param>
		public void Write(Byte b)
		{
			CheckAvailableBytes(1);
			_contentWriter.Write(b);
			SizeChanged(1);
		}

		/// <summary>
		/// Pads this tag with 'fillByte' bytes until the content size is a multiple
		/// of four
		/// </summary>
		/// <param name="b">the paddding byte</param>
		public abstract void AlignWithFillByte(Byte b);

		/// <summary>
		/// Write all bytes from source until there are no more bytes to be read from
		/// source.
		/// </summary>
		/// <param name="source">the source from which data will be written</param>
		public void Write(Stream source)
		{
			// Reads in 10000-byte chunks. Each chunk is checked before it is written, so an
			// overflow throws with the earlier chunks already stored.
			byte[] buffer = new byte[10000];
			int bytesAvailable = source.Read(buffer, 0, buffer.Length);

			while (bytesAvailable > 0)
			{
				CheckAvailableBytes(bytesAvailable);
				_contentWriter.Write(buffer, 0, bytesAvailable);
				SizeChanged(bytesAvailable);
				bytesAvailable = source.Read(buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Write at most length bytes from the source.
		/// </summary>
		/// <param name="source">the source from which data will be written</param>
		/// <param name="length">the number of bytes to write</param>
		public void Write(Stream source, long length)
		{
			byte[] buffer = new byte[10000];
			// Max(length, 0) makes a negative length read nothing, and Min caps each read at the
			// buffer size. With length 25000 the reads are 10000, 10000 and 5000, then 0 ends the
			// loop. The loop also stops early if the source ends.
			long bytesAvailable = source.Read(buffer, 0, (int)Math.Min(buffer.Length, Math.Max(length, 0)));

			while (bytesAvailable > 0)
			{
				CheckAvailableBytes((int)bytesAvailable);
				_contentWriter.Write(buffer, 0, (int)bytesAvailable);
				SizeChanged((int)bytesAvailable);
				length -= bytesAvailable;

				bytesAvailable = source.Read(buffer, 0, (int)Math.Min(buffer.Length, Math.Max(length, 0)));
			}
		}
		#endregion

		/// <summary>
		/// Writes the content of this node to the writer
		/// </summary>
		/// <param name="writer">the writer t write to</param>
		public void WriteContentTo(BinaryWriter writer)
		{
			_contentWriter.Flush();
            writer.Write(_contentBuffer.ToArray(), 0, (int)_contentBuffer.Length);
		}

		/// <summary>
		/// The size of the content
		/// </summary>
		public int ContentSize
		{
			get { return (int)_contentWriter.BaseStream.Length; }
		}

		/// <summary>
		/// Method that is calles whenever the size  of the content changes
		/// </summary>
		/// <param name="nDiffBytes"></param>
		protected abstract void SizeChanged(int nDiffBytes);

		private ChunkedMemoryStream _contentBuffer;
		private BinaryWriter _contentWriter;
	}

	/// <summary>
	/// Base clas for tags and services that can contain children
	/// </summary>
    public abstract class ComplexNodeWriter : NodeWriter, IComplexNodeWriter2, IComplexNodeWriter
	{
		/// <summary>
		/// Children are written in the order they were added.
		/// </summary>
		private LList<NodeWriter> _subTags = new LList<NodeWriter>();

		internal ComplexNodeWriter(ComplexNodeWriter parent, TargetByteOrder byteOrder): base(parent, byteOrder)
		{
		}

		#region IComplexNodeWriter Members
		/// <summary>
		/// returns the indexed child, is order is compient to the order the children were created or added
		/// </summary>
		public IServiceNodeWriter this[int nIndex]
		{
			get { return GetAt(nIndex); }
		}

		/// <summary>
		/// Remove child from this node
		/// </summary>
		/// <param name="nIndex">the index of the child to remove</param>
		public void RemoveAt(Int32 nIndex)
		{
			NodeWriter child;

			// The negative size is reported while the child is still attached and its Size is
			// valid. The parent link is cleared only after removal.
			child = GetAt(nIndex);
			SizeChanged(child, -child.Size);
			_subTags.RemoveAt(nIndex);
			child.UnsetParent();
		}
		/// <summary>
		/// Number of children
		/// </summary>
		public Int32 Count
		{
			get{ return _subTags.Count; }
		}

		/// <summary>
		/// Adds a new data tag to this node
		/// </summary>
		/// <param name="nTagId">The id of the tag</param>
		/// <param name="align">the ContentAlignment of the tag</param>
		/// <returns></returns>
		public IDataNodeWriter AddDataTag(int nTagId, ContentAlignment align)
		{
			DataTagWriter tag = new DataTagWriter((uint)nTagId, this, ByteOrder, align);
			AddSubTag(tag);
			return tag;
		}
		/// <summary>
		/// Adds a new complex tag to this node
		/// </summary>
		/// <param name="nTagId">the id of the tag</param>
		/// <returns></returns>
		public IComplexNodeWriter AddComplexTag(int nTagId)
		{
			ComplexTagWriter tag = new ComplexTagWriter((uint)nTagId, this, ByteOrder);
			AddSubTag(tag);
			return tag;
		}

		#endregion

        internal NodeWriter GetAt(int nIndex)
        {
			return _subTags[nIndex];
        }

		/// <summary>
		/// Write the content of all children to the writer
		/// </summary>
		/// <param name="writer"></param>
		protected void WriteContentTo(BinaryWriter writer)
		{
			foreach(NodeWriter child in _subTags)
			{
				child.WriteTo(writer);
			}
		}

		/// <summary>
		/// Method that is called whenever a child changes its size
		/// </summary>
		/// <param name="child">the child who changed</param>
		/// <param name="nDiffBytes">by how many bytes</param>
        internal abstract void SizeChanged(NodeWriter child, int nDiffBytes);

		/// <summary>
		/// Add a child to this node
		/// </summary>
		/// <param name="tag"></param>
		protected void AddSubTag(NodeWriter tag)
		{
			// The whole child, header included, must fit before it is attached.
			CheckAvailableBytes(tag.Size);
			_subTags.Add(tag);
			SizeChanged(tag, tag.Size);
		}

		/// <summary>
		/// The size of all children
		/// </summary>
		protected int ContentSize
		{
			get
			{
				int size = 0;
				foreach(NodeWriter tag in _subTags)
				{
					size += tag.Size;
				}
				return size;
			}
		}

		/// <summary>
		/// <see cref="IComplexNodeWriter2.ByteOrder"/>
		/// </summary>
		public TargetByteOrder ByteOrder
		{
			get { return base.ByteOrder; }
		}
	}

	/// <summary>
	/// A node representing a tag containing binary data
	/// </summary>
    public class DataTagWriter : DataNodeWriter
    {
        internal DataTagWriter(uint nTagId, ComplexNodeWriter parent, TargetByteOrder byteOrder, ContentAlignment align)
			: base(parent, byteOrder)
        {
            _header = new TagHeader(nTagId, align);
        }

		public override int AvailableBytes
		{
			get 
			{
				CheckParent();
				// Capacity derives from the parent's remaining bytes, so it reaches up to the
				// service's maximum size.
				return _header.AvailableContentBytes(Parent.AvailableBytes); 
			}
		}

		public override void WriteTo(BinaryWriter writer)
		{
			Debug.Assert(_header.ContentSize == ContentSize);
			// Each tag must end on a 4-byte boundary. Callers pad with AlignWithFillByte after
			// variable-length content such as strings.
			if (Size % 4 != 0)
			{
				throw new AlignmentException("The tag does not end on a 4 byte boundary");
			}
			
			_header.WriteTo(writer);
			WriteContentTo(writer);
		}

		public override void AlignWithFillByte(byte b)
		{
			// Each pad byte goes through Write, so capacity checks and parent sizes stay current.
			while (!_header.IsContentAligned)
			{
				Write(b);
			}
		}

		public override int Size
		{
			get { return _header.TagSize; }
		}
		
		/// <summary>
		/// The parent is told the tag's size change as ChangeContentSize returns it. The change
		/// then propagates up to the service header.
		/// </summary>
		protected override void SizeChanged(int diff)
		{
			CheckParent();
			if (diff != 0)
			{
				((ComplexNodeWriter)Parent).SizeChanged(this, _header.ChangeContentSize(diff));
			}
		}

		private void CheckParent()
		{
			if (Parent == null)
			{
				throw new InvalidOperationException("This child node has no parent");
			}
		}

        private TagHeader _header;
    }

	/// <summary>
	/// A node representing a tag consisting of tags
	/// </summary>
    public class ComplexTagWriter : ComplexNodeWriter
    {
        internal ComplexTagWriter(uint uiTagId, ComplexNodeWriter parent, TargetByteOrder byteOrder)
			: base(parent, byteOrder)
		{
			// Complex tags always use Align40.
			_header = new TagHeader(uiTagId, ContentAlignment.Align40);
		}

		public override int AvailableBytes
		{
			get 
			{ 
				CheckParent();
				return _header.AvailableContentBytes(Parent.AvailableBytes); 
			}
		}

		public override void WriteTo(BinaryWriter writer)
		{
			Debug.Assert(_header.ContentSize == ContentSize);
			
			_header.WriteTo(writer);
			WriteContentTo(writer);
		}

		public override int Size
		{
			get	{ return _header.TagSize; }	
		}
		
		internal override void SizeChanged(NodeWriter child, int diff)
		{
			CheckParent();
			if (diff != 0)
			{
				((ComplexNodeWriter)Parent).SizeChanged(this, _header.ChangeContentSize(diff));
			}
		}

		protected void CheckParent()
		{
			if (Parent == null)
			{
				throw new InvalidOperationException("This child node has no parent");
			}
		}

		private TagHeader _header;
    }

    public class TaggedServiceWriter : ComplexNodeWriter, ITaggedServiceWriter
    {
        internal TaggedServiceWriter(int maxServiceSize, ushort protocolId, TargetByteOrder byteOrder, Int64 lCmdGroup, UInt16 cmd,
            uint sessionId)
			: base(null, byteOrder)
        {
            // The group is split into two 16-bit halves and bits above 32 are dropped: 17 gives
            // low 17, high 0; 0x00120011 gives low 0x0011, high 0x0012.
            UInt16 usLowCmdGroup = (UInt16)(lCmdGroup & 0x00000000FFFF);
            UInt16 usHighCmdGroup = (UInt16)((lCmdGroup >> 16) & 0x00000000FFFF);
            _header = new ServiceHeaderWriter(maxServiceSize, protocolId, byteOrder, usLowCmdGroup, cmd, sessionId, usHighCmdGroup);
        }

		public int MaxContentSize
		{
			get { return _header.MaxContentSize; }
		}

		/// <summary>
		/// The root node has no parent, so capacity comes from the service header's limit.
		/// </summary>
		public override int AvailableBytes { 
			get { return _header.AvailableContentBytes; }
		}

		public override void WriteTo(BinaryWriter writer)
		{
			Debug.Assert(_header.ContentSize == ContentSize);

			_header.WriteTo(writer);
			WriteContentTo(writer);
		}

		public override int Size
		{
			get
			{
				return _header.ServiceSize;
			}
		}
		
		/// <summary>
		/// The root only updates its header; there is no parent to notify.
		/// </summary>
		internal override void SizeChanged(NodeWriter child, int nDiffBytes)
		{
			_header.ChangeContentSize(nDiffBytes);
		}

		private ServiceHeaderWriter _header;
    }

	class CustomServiceWriter : DataNodeWriter, ICustomServiceWriter
	{
		public CustomServiceWriter(int maxServiceSize, ushort protocolId, TargetByteOrder byteOrder, Int64 lCmdGroup, UInt16 cmd, uint sessionId)
			: base(null, byteOrder)
		{
			UInt16 usLowCmdGroup = (UInt16)(lCmdGroup & 0x00000000FFFF);
			UInt16 usHighCmdGroup = (UInt16)((lCmdGroup >> 16) & 0x00000000FFFF);
			_header = new ServiceHeaderWriter(maxServiceSize, protocolId, byteOrder, usLowCmdGroup, cmd, sessionId, usHighCmdGroup);
		}

		public int MaxContentSize
		{
			get { return _header.MaxContentSize; }
		}

		public override int AvailableBytes
		{
			get { return _header.AvailableContentBytes; }
		}

		/// <summary>
		/// Size here is the header's content size, so the content itself is padded to a multiple of
		/// 4.
		/// </summary>
		public override void AlignWithFillByte(byte b)
		{
			while (Size % 4 != 0)
			{
				Write(b);
			}
		}

		protected override void SizeChanged(int nDiffBytes)
		{
			_header.ChangeContentSize(nDiffBytes);
		}

		public override void WriteTo(BinaryWriter writer)
		{
			// Write custorm data
			_header.WriteTo(writer);
			WriteContentTo(writer);
		}

		public override int Size
		{
			// Unlike TaggedServiceWriter, this returns the content size, not the whole service
			// size.
			get { return _header.ContentSize; }
		}

		private ServiceHeaderWriter _header;
	}
}

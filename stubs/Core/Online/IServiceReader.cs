// Part of the stand-in for the platform: the reply of an online service as a tree of tags (complex tags
// hold tags, data tags hold values), read in the byte order of the target.
using System;
using System.Text;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum TargetByteOrder
    {
        LittleEndian = 0,
        /// <summary>Most significant byte first.</summary>
        MostSignificant = 1,
        BigEndian = MostSignificant,
        MotorolaBitOrder = MostSignificant,
        msbToLsb = MostSignificant,
        lsbToMsb = LittleEndian,
        /// <summary>The byte order of this machine.</summary>
        NativeByteOrder = 2,
        Undefined = 3
    }

    public interface IServiceTagEnumerator
    {
        IServiceTagReader Current { get; }

        bool MoveNext();
    }

    /// <summary>The header of a service reply.</summary>
    public interface IServiceHeader
    {
        long CommandGroup { get; }

        int Command { get; }
    }

    /// <summary>Makes the reader of a service reply.</summary>
    public interface IServiceReaderFactory
    {
    }

    /// <summary>A reply, which enumerates its top-level tags itself.</summary>
    public interface IServiceReader : IDisposable, IServiceTagEnumerator
    {
        IServiceHeader Header { get; }

        void Close();

        /// <summary>The top-level tags of the reply.</summary>
        IServiceTagEnumerator GetEnumerator();

        TargetByteOrder ByteOrder { get; }
    }

    /// <summary>A complex tag of a reply, whose tags are enumerated.</summary>
    public interface IComplexNodeReader
    {
        IServiceTagEnumerator GetEnumerator();
    }

    /// <summary>A tag of a reply; a complex tag enumerates its tags itself.</summary>
    public interface IServiceTagReader : IComplexNodeReader, IServiceTagEnumerator
    {
        /// <summary>The bytes of the tag's content.</summary>
        int ContentSize { get; }

        /// <summary>The bytes of the content not read yet.</summary>
        int UnreadContentSize { get; }

        /// <summary>The tags inside a complex tag.</summary>
        IServiceTagEnumerator GetEnumerator();

        int TagId { get; }

        bool IsDataTag { get; }

        /// <summary>The unread rest of the data tag.</summary>
        byte[] ReadBytes();

        /// <summary>The next nCount bytes of the data tag.</summary>
        byte[] ReadBytes(int nCount);

        byte ReadByte();

        ushort ReadUShort();

        short ReadShort();

        uint ReadUInt();

        int ReadInt();

        long ReadLong();

        ulong ReadULong();

        /// <summary>A zero-terminated string.</summary>
        string ReadString(Encoding encoding);
    }
}

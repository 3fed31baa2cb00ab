// Part of the stand-in for the platform: the reply of an online service as a tree of tags (complex tags
// hold tags, data tags hold values), read in the byte order of the target.
using System;
using System.Text;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum TargetByteOrder
    {
        LittleEndian,
        /// <summary>Most significant byte first.</summary>
        MostSignificant,
        BigEndian = MostSignificant,
        MotorolaBitOrder = MostSignificant,
        msbToLsb = MostSignificant,
        lsbToMsb = LittleEndian,
        /// <summary>The byte order of this machine.</summary>
        NativeByteOrder,
        Undefined
    }

    public interface IServiceTagEnumerator
    {
        IServiceTagReader Current { get; }

        bool MoveNext();
    }

    /// <summary>The header of a service reply.</summary>
    public interface IServiceHeader
    {
    }

    /// <summary>Makes the reader of a service reply.</summary>
    public interface IServiceReaderFactory
    {
    }

    public interface IServiceReader : IDisposable
    {
        /// <summary>The top-level tags of the reply.</summary>
        IServiceTagEnumerator GetEnumerator();

        TargetByteOrder ByteOrder { get; }
    }

    /// <summary>A complex tag of a reply, whose tags are enumerated.</summary>
    public interface IComplexNodeReader
    {
        IServiceTagEnumerator GetEnumerator();
    }

    public interface IServiceTagReader : IComplexNodeReader
    {
        /// <summary>The tags inside a complex tag.</summary>
        IServiceTagEnumerator GetEnumerator();

        int TagId { get; }

        bool IsDataTag { get; }

        /// <summary>The unread rest of the data tag.</summary>
        byte[] ReadBytes();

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

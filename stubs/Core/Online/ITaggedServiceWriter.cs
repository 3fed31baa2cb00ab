// Part of the stand-in for the platform: the request of an online service, written as a tree of tags
// (complex tags hold tags, data tags hold values whose content is aligned as the tag says).
using System;
using System.Text;

namespace PELTELOR.ElreVia.Core.Online
{
    /// <summary>Where the content of a data tag starts: at Remainder modulo Modulus bytes.</summary>
    public struct ContentAlignment
    {
        /// <summary>Content starts on a 4-byte boundary.</summary>
        public static readonly ContentAlignment Align40 = new ContentAlignment(4, 0);

        /// <summary>Content starts 2 bytes after a 4-byte boundary.</summary>
        public static readonly ContentAlignment Align42 = new ContentAlignment(4, 2);

        public ContentAlignment(int nModulus, int nRemainder)
        {
            Modulus = nModulus;
            Remainder = nRemainder;
        }

        public int Modulus { get; private set; }

        public int Remainder { get; private set; }
    }

    public interface IServiceWriter
    {
    }

    /// <summary>A tag of a service request.</summary>
    public interface IServiceNodeWriter
    {
    }

    public interface IDataNodeWriter
    {
        void Write(byte[] b);
        void Write(string st, Encoding encoding);
        void Write(uint un);
        void Write(int n);
        void Write(long l);
        void Write(ulong ul);
        void Write(ushort us);
        void Write(short s);
        void Write(byte b);

        /// <summary>Fills the content with the byte up to the tag's alignment.</summary>
        void AlignWithFillByte(byte b);
    }

    public interface IComplexNodeWriter
    {
        IDataNodeWriter AddDataTag(int nTagId, ContentAlignment align);

        IComplexNodeWriter AddComplexTag(int nTagId);
    }

    public interface IComplexNodeWriter2 : IComplexNodeWriter
    {
    }

    /// <summary>A service request whose content the caller writes as it wants.</summary>
    public interface ICustomServiceWriter : IServiceWriter, IDataNodeWriter
    {
    }

    /// <summary>A plug-in that adds tags of its own to a download.</summary>
    public interface ICustomDownloadTagProvider
    {
    }

    /// <summary>A service request (command group and command) with its tags.</summary>
    public interface ITaggedServiceWriter : IServiceWriter, IComplexNodeWriter
    {
    }
}

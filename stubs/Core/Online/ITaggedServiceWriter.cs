// Part of the stand-in for the platform: the request of an online service, written as a tree of tags
// (complex tags hold tags, data tags hold values whose content is aligned as the tag says).
using System;
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.Core.Online
{
    /// <summary>Where the content of a data tag starts: at Remainder modulo Modulus bytes.</summary>
    public class ContentAlignment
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

        public int Modulus { get; }

        public int Remainder { get; }
    }

    public interface IServiceWriter
    {
        /// <summary>Writes the request as it is sent.</summary>
        void WriteTo(BinaryWriter writer);
    }

    /// <summary>A tag of a service request.</summary>
    public interface IServiceNodeWriter
    {
        /// <summary>The bytes of the tag with its header.</summary>
        int Size { get; }

        /// <summary>The bytes that the request's buffer still holds for the tag's content.</summary>
        int AvailableBytes { get; }

        void WriteTo(BinaryWriter writer);
    }

    public interface IDataNodeWriter : IServiceNodeWriter
    {
        void Write(byte[] b);

        /// <summary>Writes nCount bytes of the array from nOffset on.</summary>
        void Write(byte[] b, int nOffset, int nCount);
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

    public interface IComplexNodeWriter : IServiceNodeWriter
    {
        /// <summary>The tags in the tag.</summary>
        int Count { get; }

        void RemoveAt(int nIndex);

        IDataNodeWriter AddDataTag(int nTagId, ContentAlignment align);

        IComplexNodeWriter AddComplexTag(int nTagId);
    }

    public interface IComplexNodeWriter2 : IComplexNodeWriter
    {
        TargetByteOrder ByteOrder { get; }
    }

    /// <summary>A service request whose content the caller writes as it wants.</summary>
    public interface ICustomServiceWriter : IServiceWriter, IDataNodeWriter
    {
    }

    /// <summary>A plug-in that adds tags of its own to a download.</summary>
    public interface ICustomDownloadTagProvider
    {
        /// <summary>The provider's id, in the high word of its tag.</summary>
        ushort VendorSpecificTagID { get; }

        /// <summary>Whether the provider wants the custom tags that the download already has.</summary>
        bool ExistingDownloadTagsRequested { get; }

        void SetExistingDownloadTags(BinaryWriter writer);

        /// <summary>Writes the provider's tags from the index on; bFinished where it wrote all.</summary>
        void GetCustomDownloadTag(IComplexNodeWriter writer, int nIndex, Guid applicationGuid, bool bOnlineChange, ref bool bFinished);

        void SetDownloadResult(ushort usDownloadError);
    }

    /// <summary>A service request (command group and command) with its tags.</summary>
    public interface ITaggedServiceWriter : IServiceWriter, IComplexNodeWriter
    {
        /// <summary>Writes the request as it is sent.</summary>
        new void WriteTo(BinaryWriter writer);

    }
}

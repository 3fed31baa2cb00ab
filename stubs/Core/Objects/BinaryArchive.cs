// Part of the stand-in for the platform: the binary archive writers and readers (the plain and the
// "new binary" one with a shared data storage). The stand-in writes and reads the archive through the
// XML archive writer/reader (created by their type GUIDs); the shared data storage keeps nothing, as
// every archive is written whole.
using System;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    public abstract class BinaryArchiveWriterBase : IArchiveWriter4
    {
        private static readonly Guid GUID_XMLARCHIVEWRITER = new Guid("{FAF50513-65D5-400a-9C60-0F93D2FE68A2}");

        private readonly IArchiveWriter4 _writer;

        protected BinaryArchiveWriterBase()
        {
            _writer = ComponentManager.Singleton.CreateInstance(GUID_XMLARCHIVEWRITER) as IArchiveWriter4;
            if (_writer == null)
                throw new InvalidOperationException("No archive writer {FAF50513-65D5-400a-9C60-0F93D2FE68A2} is loaded.");
        }

        public void Initialize(string stFileName, Encoding encoding) { _writer.Initialize(stFileName, encoding); }

        public void Initialize(Stream stream, Encoding encoding) { _writer.Initialize(stream, encoding); }

        public void Initialize(string stFileName, Encoding encoding, bool bOmitXMLDeclaration) { _writer.Initialize(stFileName, encoding, bOmitXMLDeclaration); }

        public void Initialize(Stream stream, Encoding encoding, bool bOmitXMLDeclaration) { _writer.Initialize(stream, encoding, bOmitXMLDeclaration); }

        public void Save(IArchivable rootObject) { _writer.Save(rootObject); }

        public void Save(IArchivable2 rootObject, Profile profile, IArchiveReporter reporter) { _writer.Save(rootObject, profile, reporter); }

        public void Save(IArchivable obj, ISharedDataStorage sds) { _writer.Save(obj); }

        public void Save(IArchivable2 obj, ISharedDataStorage sds, Profile profile, IArchiveReporter reporter) { _writer.Save(obj, profile, reporter); }

        public bool ForceNonGenericCollectionSerialization
        {
            get { return _writer.ForceNonGenericCollectionSerialization; }
            set { _writer.ForceNonGenericCollectionSerialization = value; }
        }
    }

    [TypeGuid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}")]
    public class BinaryArchiveWriter : BinaryArchiveWriterBase
    {
    }

    [TypeGuid("{0AC4FA61-B0F0-45ad-AC61-149FAA314427}")]
    public class NewBinaryArchiveWriter : BinaryArchiveWriterBase
    {
    }

    /// <summary>The writer of a compiled library's precompile context; the stand-in encrypts nothing.</summary>
    [TypeGuid("{7D5B0BC9-D106-49e3-8D91-3546E25CF0A7}")]
    public class NewEncryptedBinaryArchiveWriter : BinaryArchiveWriterBase
    {
    }

    public abstract class BinaryArchiveReaderBase : IArchiveReader3
    {
        private static readonly Guid GUID_XMLARCHIVEREADER = new Guid("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}");

        private readonly IArchiveReader _reader;

        protected BinaryArchiveReaderBase()
        {
            _reader = ComponentManager.Singleton.CreateInstance(GUID_XMLARCHIVEREADER) as IArchiveReader;
            if (_reader == null)
                throw new InvalidOperationException("No archive reader {0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB} is loaded.");
        }

        /// <summary>The stream given to Initialize; it is handed to the XML reader on the first Load or Fill,
        /// as a binary reader reads nothing before (its callers may still place the stream).</summary>
        private Stream _pendingStream;

        private IArchiveReader Reader
        {
            get
            {
                if (_pendingStream != null)
                {
                    _reader.Initialize(_pendingStream);
                    _pendingStream = null;
                }
                return _reader;
            }
        }

        public void Initialize(string stFileName) { _pendingStream = null; _reader.Initialize(stFileName); }

        public void Initialize(Stream stream) { _pendingStream = stream; }

        public IArchivable Load() { return Reader.Load(); }

        public void Fill(IArchivable obj) { Reader.Fill(obj); }

        public bool ThrowIfTypeIsMissing
        {
            get { return _reader.ThrowIfTypeIsMissing; }
            set { _reader.ThrowIfTypeIsMissing = value; }
        }

        public ISharedDataStorage CreateSharedDataStorage() { return new WholeArchiveSharedDataStorage(); }

        public IArchivable Load(ISharedDataStorage sds) { return Reader.Load(); }

        public void Fill(IArchivable obj, ISharedDataStorage sds) { Reader.Fill(obj); }

        public IArchivable Load(IArchiveReporter reporter) { return Reader.Load(); }

        public IArchivable Load(ISharedDataStorage sds, IArchiveReporter reporter) { return Reader.Load(); }
    }

    [TypeGuid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}")]
    public class BinaryArchiveReader : BinaryArchiveReaderBase
    {
    }

    [TypeGuid("{786C81E3-E4AF-43b8-A8E3-C458229C1E85}")]
    public class NewBinaryArchiveReader : BinaryArchiveReaderBase
    {
    }

    /// <summary>The reader of a compiled library's precompile context (written by NewEncryptedBinaryArchiveWriter).</summary>
    [TypeGuid("{970A32A2-504F-4ace-ADF0-9B92985B7CF7}")]
    public class NewEncryptedBinaryArchiveReader : BinaryArchiveReaderBase
    {
    }

    /// <summary>The shared data of archives that are written whole: there are no tables to keep.</summary>
    public class WholeArchiveSharedDataStorage : ISharedDataStorage2
    {
        public void Save(Stream stringTableStream, Stream schemaTableStream)
        {
        }

        public void Load(Stream stringTableStream, Stream schemaTableStream)
        {
        }

        public void GetStatistics(out int nTotalStringTableEntries, out int nTotalStringTableCharacters,
            out int nUnusedStringTableEntries, out int nUnusedStringTableCharacters,
            out int nTotalSchemaTableEntries, out int nUnusedSchemaTableEntries, out bool bCompacted)
        {
            nTotalStringTableEntries = nTotalStringTableCharacters = nUnusedStringTableEntries = nUnusedStringTableCharacters = 0;
            nTotalSchemaTableEntries = nUnusedSchemaTableEntries = 0;
            bCompacted = true;
        }

        public void CompactTables()
        {
        }
    }
}

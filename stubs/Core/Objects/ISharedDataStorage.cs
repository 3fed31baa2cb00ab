// Part of the stand-in for the platform: data (string and schema tables) that several archives of
// one project share.
using System.IO;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface ISharedDataStorage
    {
        void Save(Stream stringTableStream, Stream schemaTableStream);

        void Load(Stream stringTableStream, Stream schemaTableStream);
    }

    public interface ISharedDataStorage2 : ISharedDataStorage
    {
        void GetStatistics(out int nTotalStringTableEntries, out int nTotalStringTableCharacters,
            out int nUnusedStringTableEntries, out int nUnusedStringTableCharacters,
            out int nTotalSchemaTableEntries, out int nUnusedSchemaTableEntries, out bool bCompacted);

        /// <summary>Drops the entries that no archive uses any more.</summary>
        void CompactTables();
    }
}

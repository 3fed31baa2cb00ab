// Part of the stand-in for the platform: an object (or embedded object) whose texts find and replace
// search, as blocks of text whose line starts map back to positions of the object.
namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>A searched text: PositionIds[i] is the position id of the line that starts at
    /// PositionOffsets[i] in Text.</summary>
    public struct SearchableTextBlock
    {
        public string Text;

        public long[] PositionIds;

        public int[] PositionOffsets;
    }

    /// <summary>Its position texts and contents come with the object (IObject, IEmbeddedObject).</summary>
    public interface IFindReplace
    {
        SearchableTextBlock[] GetSearchableTextBlocks();

        void Replace(long nPosition, int nLength, string stReplacement);
    }

    public interface IFindReplace2 : IFindReplace
    {
        /// <summary>The blocks with only the text of the selection searchable.</summary>
        SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength);
    }

    public interface IFindReplace3 : IFindReplace2
    {
        /// <summary>Replaces as Replace does; a message where it couldn't (else null).</summary>
        PELTELOR.ElreVia.Core.Messages.IMessage Replace2(long nPosition, int nLength, string stReplacement);
    }
}

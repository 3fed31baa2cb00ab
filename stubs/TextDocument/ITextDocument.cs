// Part of the stand-in for the platform: a storable text with line ids and line tags (part 139
// TextDocument implements it).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TextDocument
{
    public interface ITextDocument : IGenericObject
    {
        /// <summary>The whole text; setting it replaces all lines (new lines get new ids).</summary>
        string Text { get; set; }

        int Length { get; }

        int LineCount { get; }

        /// <summary>Where new line ids come from; lines without an id get one now.</summary>
        void SetUniqueIdGenerator(IUniqueIdGenerator idGen);

        void Insert(int nOffset, string stText);

        void Remove(int nOffset, int nLength);

        string GetText(int nOffset, int nLength);

        /// <summary>The line's text without its line break.</summary>
        string GetLineText(int nLine);

        int GetLineStartOffset(int nLine);

        /// <summary>The offset just past the line's line break.</summary>
        int GetLineEndOffset(int nLine);

        /// <summary>The line's length without its line break.</summary>
        int GetLineLength(int nLine);

        int FindLineByOffset(int nOffset);

        /// <summary>The line with the id, -1 where there is none.</summary>
        int FindLineById(long nLineId);

        long GetLineId(int nLine);

        IArchivable GetLineTag(int nLine);

        void SetLineTag(int nLine, IArchivable value);
    }
}

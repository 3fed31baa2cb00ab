// Part of the stand-in for the platform: the text list objects and their rows (implemented by part
// 034), as far as the repository tool exports and imports the texts of visual elements.
using System.Collections;

namespace PELTELOR.ElreVia.TextList
{
    public interface ITextListObject
    {
        /// <summary>The languages of the list; index 0 is the default column.</summary>
        ArrayList Languages { get; }
        int Count { get; }
        ITextListRow GetTextListRowAt(int nRow);
        bool ContainsText(string stText, int nColumnIndex, out int nPos);
        /// <summary>The text of the row in the language's column (the default where the language has none).</summary>
        string GetTextFromID(string stID, string stLanguage);
    }

    public interface IGlobalTextListObject : ITextListObject
    {
    }

    public interface ITextListRow
    {
        string ID { get; }
        string Default { get; set; }
        /// <summary>The texts by language index; index 0 mirrors the default.</summary>
        ArrayList LanguageTexts { get; }
    }
}

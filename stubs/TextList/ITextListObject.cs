// Part of the stand-in for the platform: the text list objects and their rows (implemented by part
// 034), as far as the repository tool, the alarms and the text lists themselves use them.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TextList
{
    public interface ITextListObject : IObject
    {
        /// <summary>The languages of the list; index 0 is the default column.</summary>
        ArrayList Languages { get; }
        int Count { get; }
        ITextListRow GetTextListRowAt(int nRow);
        bool ContainsText(string stText, int nColumnIndex, out int nPos);
        /// <summary>The text of the row in the language's column (the default where the language has none).</summary>
        string GetTextFromID(string stID, string stLanguage);

        void AddEmptyRow();
        void RemoveRow(int nRow);
        void Clear();
        void InsertRow(ITextListRow row, int nRow);
        void AddRow(ITextListRow row);
        /// <summary>An ID that no row of the list has.</summary>
        string GetUniqueIDString();
        void AddLanguage(string stLanguage);
        void InsertLanguage(string stLanguage, int nColumn);
        void RemoveLanguage(string stLanguage);

        /// <summary>Writes the list as XML.</summary>
        void Dump(XmlWriter writer);
        /// <summary>Writes the list as separated text.</summary>
        void Dump(TextWriter textwriter);
        /// <summary>Writes the list as separated text: a header, then a line for each row.</summary>
        void Dump(TextWriter textwriter, IEnumerable<string> languagesToDump, bool bGlobalExport, bool bGlobalExportOnlyDiff, char cSeparator);
        /// <summary>Replaces the rows and languages by those of the text.</summary>
        void Import(string stText, TextListFileType fileType);
    }

    public interface IGlobalTextListObject : ITextListObject
    {
        /// <summary>Adds the text (if it is not in the list yet) and returns its ID.</summary>
        string AddText(string stText);
    }

    /// <summary>A text list whose rows report their changes to it.</summary>
    public interface ITextListObject2 : ITextListObject
    {
    }

    /// <summary>A row that reports its changes to the list that holds it.</summary>
    public interface ITextListRow2 : ITextListRow
    {
        ITextListObject2 OwningTextList { set; }
    }

    /// <summary>The kinds of text that a text list imports.</summary>
    public enum TextListFileType
    {
        Xml,
        Csv,
        /// <summary>The same as Csv: separated by the third character of the header.</summary>
        CSV = Csv,
        /// <summary>Tab separated.</summary>
        TAB,
        /// <summary>A .txt file of the editor's import: read as TAB (the list's import reads only CSV and TAB).</summary>
        Txt = TAB,
        /// <summary>Unicode or ASCII text file of the import of all lists: read as TAB.</summary>
        UCSASCII = TAB
    }

    /// <summary>The text list property of an object (whether the list is downloaded for visualizations).</summary>
    public interface ITextListObjectProperty : IObjectProperty
    {
        bool DownloadForVisu { get; }
    }

    public interface ITextListObjectProperty2 : ITextListObjectProperty
    {
        void SetDownloadForVisu(bool bDownloadForVisu);
    }

    public interface ITextListRow : IGenericObject
    {
        string ID { get; set; }
        string Default { get; set; }
        /// <summary>The texts by language index; index 0 mirrors the default.</summary>
        ArrayList LanguageTexts { get; set; }
        /// <summary>The number of language texts.</summary>
        int Count { get; }
    }
}

using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.STSnippetProvider;
using PELTELOR.ElreVia.TextDocument;
using Xunit;
using DefaultUniqueIdGenerator = PELTELOR.ElreVia.Utilities.DefaultUniqueIdGenerator;

namespace Program.Tests
{
    /// <summary>
    /// Part 103, the ST snippet provider: created by its type GUID, it gives the compiler's snippet of
    /// an ST text, a position pragma with the line id before each line where a statement starts, none
    /// on the lines that go on with a comment of the line before.
    /// </summary>
    public class Part103_STSnippetProvider
    {
        private static readonly Guid SnippetProviderGuid = new Guid("{A74FEBE2-C68C-48be-868E-A2DBD099AD27}");
        private static readonly Guid TextDocumentGuid = new Guid("{F3878285-8E4F-490b-BB1B-9ACBB7EB04DB}");

        private class IdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
        {
            void IUniqueIdGenerator.Reset() { Reset(); }
            long IUniqueIdGenerator.GetNext(bool b) { return GetNext(b); }
            void IUniqueIdGenerator.Use(long n) { Use(n); }
            bool IUniqueIdGenerator.IsUsed(long n) { return IsUsed(n); }
            void IUniqueIdGenerator.RestoreFromString(string s) { RestoreFromString(s); }
            string IUniqueIdGenerator.StoreToString() { return StoreToString(); }
        }

        [Fact]
        public void Snippet_HasAPositionPragmaAtEachStatementLine_NoneWhereACommentGoesOn()
        {
            Platform.Start();
            ITextDocument doc = (ITextDocument)ComponentManager.Singleton.CreateInstance(TextDocumentGuid);
            doc.SetUniqueIdGenerator(new IdGenerator());
            doc.Text = "x := 1; (* a comment\n  over two lines *) y := 2;\n\nz := 3; // to the end of the line";
            ISTSnippetProvider provider = (ISTSnippetProvider)ComponentManager.Singleton.CreateInstance(SnippetProviderGuid);

            string stSnippet = provider.GetLanguageModelSnippet(doc, SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, true, true, true, true));

            string n = Environment.NewLine;
            Assert.Equal(
                "{p " + doc.GetLineId(0) + "}x := 1; (* a comment" + n +
                "  over two lines *) y := 2;" + n +
                "{p " + doc.GetLineId(2) + "}" + n +
                "{p " + doc.GetLineId(3) + "}z := 3; // to the end of the line" + n, stSnippet);
            Assert.Throws<ArgumentNullException>(() => provider.GetLanguageModelSnippet(doc, null));
        }
    }
}

/*
 * Tests of a text document component created by its type GUID. The document is given an id
 * generator, because edits throw without one. AssertLines checks the whole text, the line count,
 * and each line's text, start offset, length and line-by-offset lookup, and is shared by the
 * tests. The tests cover mixed line breaks, line ids that survive edits and an archive round trip,
 * an empty line appended by reflection, range exceptions, and ids assigned once a generator is set
 * on content loaded without one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextDocument;
using DefaultUniqueIdGenerator = PELTELOR.ElreVia.Utilities.DefaultUniqueIdGenerator;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 139, the text document: created by its type GUID, edited by inserts and removals, it gives
    /// the lines, offsets and lengths of its text, keeps the ids of its lines, and reads back equal from
    /// the project's archive.
    /// </summary>
    public class Part139_TextDocument
    {
        private static readonly Guid TextDocumentGuid = new Guid("{F3878285-8E4F-490b-BB1B-9ACBB7EB04DB}");
        private static readonly Guid ArchiveWriterGuid = new Guid("{0AC4FA61-B0F0-45ad-AC61-149FAA314427}");
        private static readonly Guid ArchiveReaderGuid = new Guid("{786C81E3-E4AF-43b8-A8E3-C458229C1E85}");

        /// <summary>An object's id generator, as the parts derive theirs.</summary>
        private class IdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
        {
            /// <summary>
            /// Explicit members forward to the base class members of the same names, so the
            /// generator can be passed as IUniqueIdGenerator.
            /// </summary>
            void IUniqueIdGenerator.Reset() { Reset(); }
            long IUniqueIdGenerator.GetNext(bool b) { return GetNext(b); }
            void IUniqueIdGenerator.Use(long n) { Use(n); }
            bool IUniqueIdGenerator.IsUsed(long n) { return IsUsed(n); }
            void IUniqueIdGenerator.RestoreFromString(string s) { RestoreFromString(s); }
            string IUniqueIdGenerator.StoreToString() { return StoreToString(); }
        }

        private static ITextDocument NewDocument()
        {
            Platform.Start();
            ITextDocument doc = (ITextDocument)ComponentManager.Singleton.CreateInstance(TextDocumentGuid);
            // Without a generator, Insert throws InvalidOperationException, as the last test
            // shows.
            doc.SetUniqueIdGenerator(new IdGenerator());
            return doc;
        }

        private static void AssertLines(ITextDocument doc, params string[] lines)
        {
            // The text always uses "\n" between lines, so the "\r\n" and lone "\r" inserted in the
            // first test come back as "\n".
            Assert.Equal(string.Join("\n", lines), doc.Text);
            Assert.Equal(lines.Length, doc.LineCount);
            int nOffset = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                Assert.Equal(lines[i], doc.GetLineText(i));
                Assert.Equal(nOffset, doc.GetLineStartOffset(i));
                Assert.Equal(lines[i].Length, doc.GetLineLength(i));
                Assert.Equal(i, doc.FindLineByOffset(nOffset + lines[i].Length));
                // Each break counts as one character.
                nOffset += lines[i].Length + 1;
            }
        }

        [Fact]
        public void EditedDocument_GivesLinesOffsetsAndIds_AndReadsBackEqual()
        {
            ITextDocument doc = NewDocument();
            doc.Insert(0, "a := 1;\r\nb := 2;\rc := 3;");
            long idA = doc.GetLineId(0), idB = doc.GetLineId(1), idC = doc.GetLineId(2);
            Assert.Equal(3, new[] { idA, idB, idC }.Distinct().Count());

            doc.Insert(doc.GetLineStartOffset(1), "x := 0;\n");   // a new line before b
            doc.Remove(doc.GetLineStartOffset(2) + 2, 3);          // "b := 2;" -> "b 2;"
            doc.Insert(doc.Length, "\nEND");
            AssertLines(doc, "a := 1;", "x := 0;", "b 2;", "c := 3;", "END");
            // a line's id goes with its end: the break added after c gives "c := 3;" a new id
            Assert.Equal(new[] { idA, idB, idC }, new[] { 0, 2, 4 }.Select(doc.GetLineId));

            // the break between x and b is removed: the joined line keeps b's id, x's id is gone
            long idX = doc.GetLineId(1);
            doc.Remove(doc.GetLineEndOffset(1) - 1, 1);
            AssertLines(doc, "a := 1;", "x := 0;b 2;", "c := 3;", "END");
            Assert.Equal(1, doc.FindLineById(idB));
            Assert.Equal(-1, doc.FindLineById(idX));

            ITextDocument loaded = ReadBack(doc);
            AssertLines(loaded, "a := 1;", "x := 0;b 2;", "c := 3;", "END");
            // Line ids must survive the archive round trip as well as the text.
            Assert.Equal(Enumerable.Range(0, 4).Select(doc.GetLineId), Enumerable.Range(0, 4).Select(loaded.GetLineId));
        }

        [Fact]
        public void AppendedEmptyLine_GetsTheGivenId_AndTheLineBeforeKeepsItsIdAndTag()
        {
            ITextDocument doc = NewDocument();
            doc.Insert(0, "a\nb");
            long idB = doc.GetLineId(1);
            // A second document serves only as a tag object; Assert.Same checks that the tag is
            // the same reference.
            ITextDocument tag = NewDocument();
            doc.SetLineTag(1, tag);
            // AppendEmptyLine is a public method of the concrete type but not of ITextDocument, so
            // it is called by reflection with the id the new line must get.
            doc.GetType().GetMethod("AppendEmptyLine").Invoke(doc, new object[] { 1000L });
            AssertLines(doc, "a", "b", "");
            Assert.Equal(new[] { idB, 1000L }, new[] { 1, 2 }.Select(doc.GetLineId));
            Assert.Same(tag, doc.GetLineTag(1));
            Assert.Null(doc.GetLineTag(2));
        }

        private static ITextDocument ReadBack(ITextDocument doc)
        {
            // The reader gets its own stream over a copy of the written bytes, positioned at 0
            // whatever position the writer left.
            IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(ArchiveWriterGuid);
            using (MemoryStream stream = new MemoryStream())
            {
                writer.Initialize(stream, Encoding.UTF8);
                writer.Save(doc);
                IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(ArchiveReaderGuid);
                reader.Initialize(new MemoryStream(stream.ToArray()));
                return (ITextDocument)reader.Load();
            }
        }

        [Fact]
        public void LastLine_HasNoBreak_AndEmptyDocumentIsOneEmptyLine()
        {
            ITextDocument doc = NewDocument();
            // An empty document still has one empty line, at offset 0.
            AssertLines(doc, "");
            Assert.Equal(0, doc.FindLineByOffset(0));
            doc.Insert(0, "ab\n");
            AssertLines(doc, "ab", "");
            Assert.Equal(3, doc.GetLineEndOffset(0));
            Assert.Throws<ArgumentOutOfRangeException>(() => doc.GetLineText(2));
            // The document is 3 characters long, so removing 2 from offset 2 would run past the
            // end.
            Assert.Throws<ArgumentOutOfRangeException>(() => doc.Remove(2, 2));
        }

        [Fact]
        public void TextLoadedWithoutIds_GetsIdsWhenTheGeneratorIsSet()
        {
            Platform.Start();
            ITextDocument doc = (ITextDocument)ComponentManager.Singleton.CreateInstance(TextDocumentGuid);
            // Content set as a serializable value gets no ids, so reading works but Insert throws.
            doc.SetSerializableValue("Content", "one\ntwo\nthree");
            Assert.Throws<InvalidOperationException>(() => doc.Insert(0, "x\n"));
            AssertLines(doc, "one", "two", "three");
            IdGenerator gen = new IdGenerator();
            // Once the generator is set, each line receives a distinct non-negative id that the
            // generator marks as used.
            doc.SetUniqueIdGenerator(gen);
            long[] ids = Enumerable.Range(0, 3).Select(doc.GetLineId).ToArray();
            Assert.Equal(3, ids.Distinct().Count());
            Assert.All(ids, id => Assert.True(id >= 0 && gen.IsUsed(id)));
        }
    }
}

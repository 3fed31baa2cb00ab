using System;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PositionHelper = PELTELOR.ElreVia.Utilities.PositionHelper;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 144, the ST implementation: made by its factory's type GUID as the body of a POU (part 020),
    /// it gives the POU's language model its body with position pragmas, finds and replaces by line id and
    /// column, and keeps its text and line ids in the archive.
    /// </summary>
    public class Part144_STObject
    {
        private static readonly Guid PouFactoryGuid = new Guid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}");
        private static readonly Guid StFactoryGuid = new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}");
        private static readonly Guid ArchiveWriterGuid = new Guid("{0AC4FA61-B0F0-45ad-AC61-149FAA314427}");
        private static readonly Guid ArchiveReaderGuid = new Guid("{786C81E3-E4AF-43b8-A8E3-C458229C1E85}");

        /// <summary>
        /// Platform.Start runs on every call, so each test gets its own program and ST body.
        /// </summary>
        private static IPOUObject NewProgram()
        {
            Platform.Start();
            IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(PouFactoryGuid);
            // The declaration text and the ST factory GUID go in through the factory's string
            // arguments; the ST factory GUID is what makes the body an ISTImplementationObject.
            return (IPOUObject)factory.Create(new[] { Guid.Empty.ToString(), StFactoryGuid.ToString(), string.Empty,
                "PROGRAM P\nVAR x : INT; END_VAR", "0" });
        }

        /// <summary>
        /// Saves obj into an in-memory archive and loads a new object from those bytes, so the
        /// result is a separate instance rather than obj itself.
        /// </summary>
        private static IArchivable ReadBack(IArchivable obj)
        {
            IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(ArchiveWriterGuid);
            using (MemoryStream stream = new MemoryStream())
            {
                writer.Initialize(stream, Encoding.UTF8);
                writer.Save(obj);
                IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(ArchiveReaderGuid);
                // ToArray copies the written bytes into a fresh stream that starts at position 0,
                // so the reader does not depend on where the writer left the first stream.
                reader.Initialize(new MemoryStream(stream.ToArray()));
                return reader.Load();
            }
        }

        [Fact]
        public void BodyOfAPou_GivesItsSnippetWithPositionPragmas_AndIsKeptInTheArchive()
        {
            IPOUObject pou = NewProgram();
            Assert.Equal("Structured Text (ST)", ((IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(StFactoryGuid)).Name);
            ISTImplementationObject body = Assert.IsAssignableFrom<ISTImplementationObject>(pou.Implementation);
            Assert.Same(pou, body.OwnerObject);
            body.TextDocument.Text = "x := x + 1;\n(* count\n   up *)\nx := 0;";
            // Takes the ids of all four lines, 0 to 3.
            long[] ids = Enumerable.Range(0, 4).Select(body.TextDocument.GetLineId).ToArray();

            string n = Environment.NewLine;
            Assert.Equal("{ST_IMPLEMENTATION}\r\n{p " + ids[0] + "}x := x + 1;" + n + "{p " + ids[1] + "}(* count" + n +
                "   up *)" + n + "{p " + ids[3] + "}x := 0;" + n, body.GetImplementationSnippet());

            // read back into another POU: the ids are kept, and a line added then gets an id of its own
            ISTImplementationObject loadedBody = (ISTImplementationObject)ReadBack(body);
            Assert.Equal(body.TextDocument.Text, loadedBody.TextDocument.Text);
            // Gives the loaded body an owner before its line ids are compared.
            NewProgram().Implementation = loadedBody;
            Assert.Equal(ids, Enumerable.Range(0, 4).Select(loadedBody.TextDocument.GetLineId));
            // Inserting at offset 0 makes a new first line, and that line must get an id that none
            // of the old lines had.
            loadedBody.TextDocument.Insert(0, "x := 2;\n");
            Assert.DoesNotContain(loadedBody.TextDocument.GetLineId(0), ids);
        }

        [Fact]
        public void FindAndReplace_GoByLineIdAndColumn_AndMissLinesThatAreGone()
        {
            ISTImplementationObject body = (ISTImplementationObject)NewProgram().Implementation;
            body.TextDocument.Text = "a := 1;\nbb := 22;";
            long idB = body.TextDocument.GetLineId(1);
            // Column 6 counts from 0; on "bb := 22;" it points at "22".
            long position = PositionHelper.CombinePosition(idB, 6);

            Assert.Equal("Line 2, Column 7", body.GetPositionText(position));
            long nPosition = PositionHelper.CombinePosition(idB, 1);
            int nLength = 0;
            // Starting from column 1 inside "bb", the call widens the match to the whole word. It
            // moves nPosition back to column 0 and sets nLength to 2.
            Assert.Equal("bb", body.GetContentString(ref nPosition, ref nLength, true));
            Assert.Equal(PositionHelper.CombinePosition(idB, 0), nPosition);
            Assert.Equal(2, nLength);

            // Replaces the two characters "22" at column 6 with "3".
            body.Replace(position, 2, "3");
            Assert.Equal("a := 1;\nbb := 3;", body.TextDocument.Text);
            SearchableTextBlock block = body.GetSearchableTextBlocks().Single();
            Assert.Equal(new[] { body.TextDocument.GetLineId(0), idB }, block.PositionIds);
            // The offsets are character offsets into the whole text: "a := 1;\n" is 8 characters
            // long, so line idB starts at 8.
            Assert.Equal(new[] { 0, 8 }, block.PositionOffsets);

            // the first line removed: its id is gone (the id of a line goes with its end)
            long positionA = PositionHelper.CombinePosition(block.PositionIds[0], 0);
            // Removing 8 characters from offset 0 deletes the first line together with its
            // newline, so its id stops existing.
            body.TextDocument.Remove(0, 8);
            Assert.Null(body.GetPositionText(positionA));
            // A replace at a position whose line id is gone changes nothing.
            body.Replace(positionA, 1, "x");
            Assert.Equal("bb := 3;", body.TextDocument.Text);
        }
    }
}

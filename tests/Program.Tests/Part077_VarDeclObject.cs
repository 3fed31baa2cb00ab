/*
 * Tests the variable declaration object that a POU embeds, both inside a project and on its own.
 * In the project, a function block is added through the object manager, modified and written back,
 * and its declaration text is read again. Standalone objects are made by the component manager
 * with an id generator and a text, and Declare, CheckVarDeclaration, RemoveDeclaration and
 * ReplaceDeclaration are called on them directly. The constructor starts the platform and creates
 * a primary project in a fresh temporary folder. Dispose closes every open project and deletes
 * that folder. Refused inputs are expected to throw ApplicationException and leave the text
 * exactly as it was.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    // Part 077 VarDeclObject: the declaration embedded in a POU. A declaration added through it lands in its
    // VAR block (a new block where none fits), is checked first, can be removed and replaced; the header
    // follows a rename of the POU.
    public class Part077_VarDeclObject : IDisposable
    {
        /// <summary>
        /// Component ids given to ComponentManager.CreateInstance. The first is cast to
        /// IObjectFactory and the third to ITextVarDeclObject. STFactory only travels as a string
        /// argument of Create.
        /// </summary>
        static readonly Guid POUFactory = new Guid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}");
        static readonly Guid STFactory = new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}");
        static readonly Guid VarDecl = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");

        /// <summary>
        /// A new folder per test class instance. The "N" format gives 32 hex digits without
        /// hyphens, so repeated runs do not share a folder.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p077_" + Guid.NewGuid().ToString("N"));
        readonly IProject _project;

        public Part077_VarDeclObject()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Decl", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // Closes every project the engine has open, not only _project.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            // Recursive, so the project's files go with the folder.
            Directory.Delete(_stFolder, true);
        }

        /// <summary>
        /// A plain property bag handed to Declare. It defaults to a local INT, so a test sets only
        /// the properties it varies.
        /// </summary>
        class Declaration : IVarDeclaration3
        {
            public VarDeclarationScope Scope { get; set; } = VarDeclarationScope.Local;
            public string Name { get; set; }
            public string Type { get; set; } = "INT";
            public string InitValue { get; set; }
            public string Address { get; set; }
            public string Comment { get; set; }
            public VarDeclarationFlags Flags { get; set; }
            public string[] Pragmas { get; set; }
            public bool Implicit { get; set; }
            public bool InstancePath { get; set; }
        }

        /// <summary>A function block made by the POU factory in the POUs view, as Add Object makes it.</summary>
        Guid AddFunctionBlock(string stName, string stDeclaration)
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(POUFactory);
            // The language factory id goes in as a string, and the declaration text is the fourth
            // argument.
            IObject pou = factory.Create(Guid.Empty.ToString(), STFactory.ToString(), "", stDeclaration, "0");
            // Adds the POU at the project's top level (Guid.Empty parent) under a new object id,
            // with -1 as the index. The object's id is returned for the later reads.
            return SystemInstances.ObjectMgr.AddObject(_project.Handle, Guid.Empty, Guid.NewGuid(), pou, stName, -1);
        }

        string DeclarationText(Guid pou)
        {
            // Reads the object without modifying it. The text comes from the POU's embedded
            // declaration object.
            IPOUObject obj = (IPOUObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, pou).Object;
            return ((ITextVarDeclObject)obj.Interface).TextDocument.Text;
        }

        /// <summary>The line ids of a POU's texts.</summary>
        class IdGenerator : PELTELOR.ElreVia.Utilities.DefaultUniqueIdGenerator, IUniqueIdGenerator
        {
        }

        /// <summary>A declaration object as a POU embeds it (with the POU's id generator), with its text.</summary>
        static ITextVarDeclObject VarDeclObject(string stText)
        {
            ITextVarDeclObject decl = (ITextVarDeclObject)ComponentManager.Singleton.CreateInstance(VarDecl);
            // The id generator is set before the text is assigned.
            decl.TextDocument.SetUniqueIdGenerator(new IdGenerator());
            decl.TextDocument.Text = stText;
            return decl;
        }

        [Fact]
        public void CounterDeclaredThroughTheVarDeclObjectLandsInTheFunctionBlocksVarBlock()
        {
            Guid fb = AddFunctionBlock("FB1", "FUNCTION_BLOCK FB1\nVAR_INPUT\n\tx : BOOL;\nEND_VAR\nVAR\n\ta : BOOL;\nEND_VAR\n");

            // Declare acts on the object taken for modification. SetObject writes it back before
            // DeclarationText reads the POU again.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, fb);
            ((IPOUObject)mo.Object).Interface.Declare(new Declaration { Name = "counter", InitValue = "5" });
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // The counter lands in the plain VAR block after a, not in VAR_INPUT. It is written as
            // "counter: INT := 5;", with no space before the colon and a tab indent.
            Assert.Equal("FUNCTION_BLOCK FB1\nVAR_INPUT\n\tx : BOOL;\nEND_VAR\nVAR\n\ta : BOOL;\n\tcounter: INT := 5;\nEND_VAR\n", DeclarationText(fb));
        }

        [Fact]
        public void RenamingTheFunctionBlockRenamesItsHeader()
        {
            Guid fb = AddFunctionBlock("FB1", "(* the counter *)\nFUNCTION_BLOCK FB1 EXTENDS Base\nVAR\nEND_VAR\n");

            SystemInstances.ObjectMgr.RenameObject(_project.Handle, fb, "Counter");

            // Only the name in the header changes. The leading comment and the EXTENDS clause stay
            // as they were.
            Assert.Equal("(* the counter *)\nFUNCTION_BLOCK Counter EXTENDS Base\nVAR\nEND_VAR\n", DeclarationText(fb));
        }

        [Fact]
        public void InvalidDeclarationsAreRefusedAndLeaveTheTextAsItWas()
        {
            const string stText = "PROGRAM P\nVAR\nEND_VAR\n";
            ITextVarDeclObject decl = VarDeclObject(stText);

            // Each call breaks one rule: a leading digit, a type name, a double underscore, an
            // unknown scope, an address without %, Retain with an address, and Retain together
            // with Persistent.
            Assert.Equal("The name must be an identifier.", Assert.ThrowsAny<ApplicationException>(() => decl.Declare(new Declaration { Name = "1abc" })).Message);
            Assert.ThrowsAny<ApplicationException>(() => decl.Declare(new Declaration { Name = "INT" }));
            Assert.ThrowsAny<ApplicationException>(() => decl.Declare(new Declaration { Name = "a__b" }));
            Assert.ThrowsAny<ApplicationException>(() => decl.Declare(new Declaration { Name = "x", Scope = VarDeclarationScope.Unknown }));
            Assert.ThrowsAny<ApplicationException>(() => decl.Declare(new Declaration { Name = "x", Address = "IX0.0" }));
            Assert.ThrowsAny<ApplicationException>(() => decl.Declare(new Declaration { Name = "x", Address = "%IX0.0", Flags = VarDeclarationFlags.Retain }));
            Assert.ThrowsAny<ApplicationException>(() => decl.Declare(new Declaration { Name = "x", Flags = VarDeclarationFlags.Retain | VarDeclarationFlags.Persistent }));
            // After all seven refusals, the text is unchanged.
            Assert.Equal(stText, decl.TextDocument.Text);
        }

        [Fact]
        public void ChecksOfSinglePropertiesNameTheirError()
        {
            ITextVarDeclObject decl = VarDeclObject("PROGRAM P\n");

            // CheckVarDeclaration returns null when the named property passes and a message when
            // it fails. Here Persistent alone is reported, while Persistent with Retain passes.
            Assert.Null(decl.CheckVarDeclaration(new Declaration { Name = "x", Address = "%QW4" }, "Address"));
            Assert.NotNull(decl.CheckVarDeclaration(new Declaration { Name = "x", Flags = VarDeclarationFlags.Persistent }, "Flags"));
            Assert.Null(decl.CheckVarDeclaration(new Declaration { Name = "x", Flags = VarDeclarationFlags.Persistent | VarDeclarationFlags.Retain }, "Flags"));
            // Implicit variables may hold several underlines; instance paths are operands.
            Assert.Null(decl.CheckVarDeclaration(new Declaration { Name = "__x", Implicit = true }, "Name"));
            Assert.Null(decl.CheckVarDeclaration(new Declaration { Name = "inst.a[1]", InstancePath = true }, "Name"));
            Assert.NotNull(decl.CheckVarDeclaration(new Declaration { Name = "inst a", InstancePath = true }, "Name"));
            // A property name that the check does not know throws ArgumentException instead of
            // returning a message.
            Assert.Throws<ArgumentException>(() => decl.CheckVarDeclaration(new Declaration { Name = "x" }, "Object"));
        }

        [Fact]
        public void AnInputWithoutItsBlockGetsANewBlockAtTheEnd()
        {
            ITextVarDeclObject decl = VarDeclObject("METHOD M\nVAR\nEND_VAR\nVAR_INPUT CONSTANT\nEND_VAR\n");

            decl.Declare(new Declaration { Name = "x", Type = "BOOL", Scope = VarDeclarationScope.Input, Comment = "the input" });

            // The existing VAR_INPUT CONSTANT block does not take a plain input. A new block is
            // appended after a blank line, with the comment as a // line above the declaration and
            // no newline after END_VAR.
            Assert.Equal("METHOD M\nVAR\nEND_VAR\nVAR_INPUT CONSTANT\nEND_VAR\n\nVAR_INPUT\n\t// the input\n\tx: BOOL;\nEND_VAR", decl.TextDocument.Text);
        }

        [Fact]
        public void RemoveAndReplaceTakeTheDeclarationOut()
        {
            ITextVarDeclObject decl = VarDeclObject("FUNCTION_BLOCK FB\nVAR\n\ta, b : INT;\n\tcounter : INT := 5;\nEND_VAR\n");
            IVarDeclObject2 decl2 = (IVarDeclObject2)decl;

            // The lookup ignores case: "COUNTER" finds counter. The replacement line is written
            // without its line break, so END_VAR follows it directly.
            Assert.True(decl2.ReplaceDeclaration("COUNTER", new Declaration { Name = "total", Type = "DINT" }));
            Assert.True(decl2.RemoveDeclaration("a"));
            Assert.False(decl2.RemoveDeclaration("missing"));

            // Removing a from "a, b" leaves " b", with the space that followed the comma.
            Assert.Equal("FUNCTION_BLOCK FB\nVAR\n\t b : INT;\n\ttotal: DINT;END_VAR\n", decl.TextDocument.Text);
        }

        [Fact]
        public void RemovingTheLastOfSeveralNamesTakesTheCommaBeforeIt()
        {
            ITextVarDeclObject decl = VarDeclObject("PROGRAM P\nVAR\n\ta, b : INT;\nEND_VAR\n");

            Assert.True(((IVarDeclObject2)decl).RemoveDeclaration("b"));

            // Removing b, the last of the names, takes ", " before it, giving "a : INT;".
            Assert.Equal("PROGRAM P\nVAR\n\ta : INT;\nEND_VAR\n", decl.TextDocument.Text);
        }

        [Fact]
        public void ARefusedReplacementLeavesTheOldDeclaration()
        {
            const string stText = "PROGRAM P\nVAR\n\tx : INT;\nEND_VAR\n";
            ITextVarDeclObject decl = VarDeclObject(stText);

            Assert.ThrowsAny<ApplicationException>(() => ((IVarDeclObject2)decl).ReplaceDeclaration("x", new Declaration { Name = "1x" }));

            // The refused replacement neither removed x nor inserted anything.
            Assert.Equal(stText, decl.TextDocument.Text);
        }
    }
}

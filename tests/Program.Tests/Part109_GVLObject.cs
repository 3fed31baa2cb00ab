/*
 * Tests the global variable lists kept under an Application. They check that a list's declaration
 * text survives a reopen and appears in its language model. They check which list entries Add
 * Object offers, that a file link writes the list out when code is generated, and that a
 * persistent list can be emptied and its variables copied with their attributes. Each test works
 * on its own TaskProject in _p, which Dispose releases.
 */
using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    // Part 109 GVLObject: the global variable lists under an Application (plain, sender, persistent)
    // and the link of a list to a file.
    public class Part109_GVLObject : IDisposable
    {
        /// <summary>
        /// Factory type passed to _p.Add to create a plain global variable list under the
        /// Application.
        /// </summary>
        public static readonly Guid GvlFactory = new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}");
        public static readonly Guid SenderGvlFactory = new Guid("{E2F576A4-837B-4021-B589-038CB232960F}");

        /// <summary>
        /// xUnit makes a new instance of the class for every test, so each test starts from a fresh
        /// project, and Dispose runs after that test.
        /// </summary>
        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>Sets the declaration text of a list.</summary>
        public static void SetText(IProject project, Guid guid, string stText)
        {
            // Takes a modifiable copy of the list and writes the text into its declaration
            // document. The copy is then handed back with SetObject, so later reads through the
            // object manager see the new text.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, guid);
            ((ITextVarDeclObject)((IGVLObject)mo.Object).Interface).TextDocument.Text = stText;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        [Fact]
        public void GvlDeclarationsAreKeptAfterReopeningAndInItsLanguageModel()
        {
            Guid gvl = _p.Add(GvlFactory, _p.Application, "GVL");
            // Lines are separated by CRLF; the assertions only look for the middle line, so the
            // framing keywords and line breaks are not compared.
            SetText(_p.Project, gvl, "VAR_GLOBAL\r\n\tg_nCount : INT := 7;\r\nEND_VAR");

            // Reopening makes the checks below read the text from the stored project rather than
            // from the object still in memory.
            _p.Reopen();

            GVLObject gvlObject = _p.Read<GVLObject>(gvl);
            Assert.Contains("g_nCount : INT := 7;", ((ITextVarDeclObject)gvlObject.Interface).TextDocument.Text);
            // The language model is the list as the compiler sees it: a global-interface element
            // that still carries the declaration line.
            string stModel = gvlObject.GetLanguageModel();
            Assert.Contains("<global-interface", stModel);
            Assert.Contains("g_nCount : INT := 7;", stModel);
        }

        [Fact]
        public void AddObjectUnderAnApplicationOffersTheLists()
        {
            // The Application built by the NVL tests' helper is the one whose menu is inspected,
            // not _p.Application.
            Guid app = Part104_NVLObject.AddNetVarPlc(_p, "Sender");

            string[] entries = _p.AddObjectEntries(app);

            Assert.Contains("Global Variable List...", entries);
            Assert.Contains("Network Variable List (Sender)...", entries);
            Assert.Contains("Persistent Variables...", entries);
            // The default Application does not offer the sender entry, so that entry depends on
            // which kind of Application is selected.
            Assert.DoesNotContain("Network Variable List (Sender)...", _p.AddObjectEntries(_p.Application));
        }

        [Fact]
        public void GvlLinkedToAFileForWritingWritesItThereWhenTheApplicationIsCompiled()
        {
            Guid gvl = _p.Add(GvlFactory, _p.Application, "GVL");
            SetText(_p.Project, gvl, "VAR_GLOBAL\r\n\tg_bLinked : BOOL;\r\nEND_VAR");
            // The linked file goes into the project's folder.
            string stFile = Path.Combine(Path.GetDirectoryName(_p.Project.Path), "linked.gvl");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, gvl);
            // The link is stored as a property of the list and committed. The file must not exist
            // yet, so any file found later can only come from code generation.
            mo.AddProperty(new FileLink { FileName = stFile, Linkage = LinkType.WriteBeforeCompile });
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Assert.False(File.Exists(stFile));

            SystemInstances.LanguageModelMgr.GenerateCode(_p.Application, false, false);

            Assert.Contains("g_bLinked : BOOL;", File.ReadAllText(stFile));
        }

        [Fact]
        public void ClearListEmptiesThePersistentList()
        {
            // Single throws unless exactly one persistent-list factory is registered.
            IObjectFactory factory = SystemInstances.ObjectMgr.ObjectFactoryManager.Factories.OfType<VarPersistentObjectFactory>().Single();
            Guid guid = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, _p.Application, Guid.NewGuid(), factory.Create(), "PersistentVars", -1);
            // ObjectCreated is called after AddObject has given the object its guid.
            factory.ObjectCreated(_p.Project.Handle, guid);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, guid);
            VarPersistentObject pers = (VarPersistentObject)mo.Object;
            ((ITextVarDeclObject)pers.Interface).TextDocument.Text = "VAR_GLOBAL PERSISTENT RETAIN\r\n\tg_nKept : DINT;\r\nEND_VAR";
            // One entry matches the declaration and one does not. CleanList must still leave none.
            pers.MyPersistents.Add(new PersVariable { Name = "g_nKept", Type = "DINT" });
            pers.MyPersistents.Add(new PersVariable { Name = "g_nRemoved", Type = "INT" });

            pers.CleanList();

            Assert.Empty(pers.MyPersistents);
        }

        [Fact]
        public void APlaceholderForAStoredPersistentVariableKeepsItsAttributeValues()
        {
            // Attributes and AttributesValue run in parallel by index. The null value at index 1
            // checks that an attribute without a value is carried over as null.
            PersVariable stored = new PersVariable { Name = "g_nOld", Type = "INT", Attributes = new[] { "displaymode", "qualified_only" } };
            stored.AttributesValue.Add("hex");
            stored.AttributesValue.Add(null);

            PersVariable placeholder;
            // The placeholder gets a new name, and the assertions check that both attribute lists
            // come over in the same order.
            PersistentVariableManager.CopyVar2(stored, "g_nOld_0", out placeholder);

            Assert.Equal(new[] { "displaymode", "qualified_only" }, placeholder.Attributes);
            Assert.Equal(new[] { "hex", null }, placeholder.AttributesValue);
        }
    }
}

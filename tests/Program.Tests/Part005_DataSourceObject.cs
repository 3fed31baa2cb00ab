/*
 * Tests for the data server and its data sources, driven through the object manager, the editor
 * views in a MainFrame, and the build. Most tests begin with AddDataSourceOnSecondApplication. It
 * adds a second PLC with application and program Prg2, optionally compiles it, then puts a Data
 * Server under the first application and a data source reading PLC2. The GUI tests open the data
 * source's editor, reach its private controls through Field and walk its tree views with Node.
 * They click and save, then read the result back after _p.Reopen or from a build. Each test gets
 * its own TaskProject in _p, which Dispose releases after that test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourceObject;
using Xunit;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DataSourceEditor;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine;

namespace Program.Tests
{
    // Part 005 DataSourceObject: the data server of an application (one at most) and its data sources.
    public class Part005_DataSourceObject : IDisposable
    {
        public static readonly Guid DataServerFactory = new Guid("{DB30C58B-E0EC-4695-A283-200CFDFC465C}");
        public static readonly Guid DataSourceFactory = new Guid("{77CEACC8-0846-449f-9068-5D5859DC3AEF}");
        /// <summary>
        /// Text of the Add Object entry for the data server; the tests check whether
        /// AddObjectEntries lists it for an application.
        /// </summary>
        const string DataServerEntry = "Variable Manager...";

        static readonly Guid PouFactory = new Guid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}");
        static readonly Guid StFactory = new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}");
        static readonly Guid StandardPlcProvider = new Guid("{88BE0D5C-19D6-4463-9D1B-7DE80693D247}");

        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test starts with a
        /// fresh project and Dispose closes it afterwards.
        /// </summary>
        readonly TaskProject _p = new TaskProject();
        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>The node of the item path (names from the root), its ancestors expanded in the view.</summary>
        static ITreeTableNode Node(TreeTableView view, params string[] path)
        {
            // The walk starts at the model's invisible root, so the first name in the path must be
            // a top-level item such as "PLC2".
            ITreeTableNode node = view.Model.Sentinel;
            foreach (string stName in path)
            {
                // The sentinel may have no view node, hence the null check; every later node on
                // the path is expanded before its children are searched, which leaves the found
                // node's ancestors expanded in the view.
                TreeTableViewNode viewNode = view.GetViewNode(node);
                if (viewNode != null && !viewNode.Expanded)
                    viewNode.Expand();
                // Children are matched on the IDataSourceItem in column 0 by exact, case-sensitive
                // name; the first match wins, and the walk returns null at the first name not
                // found.
                node = Enumerable.Range(0, node.ChildCount).Select(node.GetChild)
                    .FirstOrDefault(c => ((IDataSourceItem)c.GetValue(0)).Name == stName);
                if (node == null)
                    return null;
            }
            return node;
        }

        static T Field<T>(object target, string stName)
        {
            // Reads a private instance field by name through reflection; a misspelt name makes
            // GetField return null, and the test then fails with a NullReferenceException instead
            // of a clear assertion.
            return (T)target.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// The second application PLC2.Application with the program Prg2 (nSpeed, bRun), its code generated and on the
        /// device (its context the reference for the addresses), the Data Server of the first application and a data
        /// source of it whose provider reads PLC2.Application, as the wizard's batch arguments give it (PLC2.Application
        /// not compiled where !bCompiled).
        /// </summary>
        Guid AddDataSourceOnSecondApplication(out Guid server, bool bCompiled = true, string stMoreVariables = "", params string[] typeDeclarations)
        {
            // The types are added to app2 before Prg2, so the variables Prg2 declares of them can
            // be resolved when app2's code is generated.
            Guid app2 = Part104_NVLObject.AddNetVarPlc(_p, "PLC2");
            foreach (string stType in typeDeclarations)
            {
                // a function block as a POU, a data type as a DUT
                bool bBlock = stType.StartsWith("FUNCTION_BLOCK");
                // A declaration starting with FUNCTION_BLOCK goes through the POU factory with its
                // five arguments; any other declaration goes through the other factory with the
                // declaration as its only argument.
                IObjectFactory2 typeFactory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(bBlock ? PouFactory : new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"));
                string[] typeArgs = bBlock ? new[] { Guid.Empty.ToString(), StFactory.ToString(), string.Empty, stType, "0" } : new[] { stType };
                // The object is named after the second token of the declaration: "TYPE ST_Point
                // :\n..." splits on space, colon and newline into "TYPE", "ST_Point", ... so index
                // 1 gives "ST_Point"; "FUNCTION_BLOCK FB_Cnt\n" gives "FB_Cnt".
                Guid type = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, app2, Guid.NewGuid(), typeFactory.Create(typeArgs), stType.Split(' ', ':', '\n')[1], -1);
                // ObjectCreated is called after AddObject with the same arguments, so the factory
                // finishes setting up the object that now exists in the project.
                typeFactory.ObjectCreated(_p.Project.Handle, type, typeArgs);
            }
            IObjectFactory2 pouFactory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(PouFactory);
            // Extra variables are spliced in before END_VAR, so Prg2 always holds nSpeed and bRun
            // followed by whatever the caller passes.
            string[] pouArgs = { Guid.Empty.ToString(), StFactory.ToString(), string.Empty, "PROGRAM Prg2\nVAR\n\tnSpeed : INT;\n\tbRun : BOOL;\n" + stMoreVariables + "END_VAR", "0" };
            Guid pou = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, app2, Guid.NewGuid(), pouFactory.Create(pouArgs), "Prg2", -1);
            pouFactory.ObjectCreated(_p.Project.Handle, pou, pouArgs);
            LanguageModelManager languageModelMgr = (LanguageModelManager)SystemInstances.LanguageModelMgr;
            if (bCompiled)
            {
                // Code generation must succeed before UpdateDownloadContext, which records app2's
                // download context; the data source's addresses are taken against that context.
                Assert.True(languageModelMgr.GenerateCode(app2, false, false));
                languageModelMgr.UpdateDownloadContext(app2);
            }

            // The server sits under the first application, while the data source reads app2, so
            // data travels across applications.
            server = _p.Add(DataServerFactory, _p.Application, "Data Server");
            IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(DataSourceFactory);
            // The provider's class id in braces format, then "-1", then the id of app2 as the
            // application to read, in the form the wizard's batch arguments use.
            string[] args = { StandardPlcProvider.ToString("B"), "-1", app2.ToString("B") };
            Guid source = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, server, Guid.NewGuid(), factory.Create(args), "DataSource", -1);
            factory.ObjectCreated(_p.Project.Handle, source, args);
            return source;
        }

        [Fact]
        public void EditorOfADataSourceOnASecondApplicationTakesAVariableWithWriteAccessIntoTheDataServersLanguageModel()
        {
            Guid server;
            Guid source = AddDataSourceOnSecondApplication(out server);
            // The recorder is installed before the editor opens, so any error the editor reports
            // while loading or saving ends up in messages.Errors.
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            MainFrame frame = new MainFrame();
            // Setting the engine's frame lets OpenEditorView host the editor in this frame; the
            // finally block clears it again before the frame is disposed.
            SystemInstances.Engine.Frame = frame;
            IEditorView view = null;
            try
            {
                frame.Show();
                view = frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, source), Guid.Empty, null);
                // Pump processes pending window messages, so the editor has built its provider
                // tree before the test reads it.
                EditorFrame.Pump();
                DataSourceItemEditor editor = Field<DataSourceItemEditor>(view, "_itemEditor");
                TreeTableView providerView = Field<TreeTableView>(editor, "_providerView");
                // bRun must be offered by the provider, which makes its absence from the generated
                // model below a result of it not being added.
                Assert.NotNull(Node(providerView, "PLC2", "Application", "Prg2", "bRun"));
                providerView.GetViewNode(Node(providerView, "PLC2", "Application", "Prg2", "nSpeed")).Selected = true;
                // Clicking Add copies the selected provider variable into the data source view
                // under the same path.
                Field<Button>(editor, "_btnAdd").PerformClick();
                // Column 1 of the data source view holds the access right; setting it to ReadWrite
                // here is what gives _accessRights := 3 in the model checked below.
                Node(Field<TreeTableView>(editor, "_dataSourceView"), "PLC2", "Application", "Prg2", "nSpeed").SetValue(1, DataSourceAccessRights.ReadWrite);
                ((IEditor)view).Save(true);
            }
            finally
            {
                if (view != null)
                    frame.CloseView(view);
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
                ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            }
            Assert.Empty(messages.Errors);

            // Reopening makes the checks below read the saved project rather than objects still
            // held in memory.
            _p.Reopen();
            IDataSourceObject dso = _p.Read<IDataSourceObject>(source);
            IVariableDataSourceItem item = (IVariableDataSourceItem)dso.Selection.FindItemByPath("PLC2.Application.Prg2.nSpeed");
            Assert.Equal(DataSourceAccessRights.ReadWrite, item.AccessRight);
            string stServerModel = ((ILanguageModelProvider)_p.Read<IObject>(server)).GetLanguageModel();
            Assert.Contains("name=\"PLC2\"", stServerModel);
            // The server's language model declares Application with a type generated from the
            // server's and data source's names.
            Assert.Contains("Application : __DataServer_DataSource_Application;", stServerModel);
            string stSourceModel = dso.GetLanguageModel();
            // Only nSpeed was added, so the source model holds one entry (index 0) for Prg2 of
            // PLC2 and has no bRun.
            Assert.Contains("____PLC2_0_Prg2[0]._pstName := ADR('nSpeed');", stSourceModel);
            Assert.Contains("____PLC2_0_Prg2[0]._accessRights := 3;", stSourceModel);
            Assert.DoesNotContain("bRun", stSourceModel);
        }

        /// <summary>The provider's list left out the variables of user-defined types (their types' signatures were not found).</summary>
        [Fact]
        public void TheItemListHoldsTheVariablesOfUserDefinedTypes()
        {
            Guid server;
            // Four variables, one of each kind of user-defined type: structure, enumeration, alias
            // of DINT and function block; their types are declared in the same call.
            Guid source = AddDataSourceOnSecondApplication(out server, true, "\tstPt : ST_Point;\n\teCol : E_Color;\n\tcnt : T_Count;\n\tfb : FB_Cnt;\n",
                "TYPE ST_Point :\nSTRUCT\n\tx : INT;\nEND_STRUCT\nEND_TYPE\n", "TYPE E_Color :\n(Red, Green);\nEND_TYPE\n", "TYPE T_Count : DINT;\nEND_TYPE\n",
                "FUNCTION_BLOCK FB_Cnt\nVAR_OUTPUT\n\tq : INT;\nEND_VAR\n");

            // GetItems(true) returns one item, the device PLC2, whose children include Application
            // and DataTypes.
            IDataSourceItem device = _p.Read<IDataSourceObject>(source).Provider.GetItems(true).Single();
            // Children are matched ignoring case, so the lookup still finds a name the provider
            // returns in another case.
            Func<IDataSourceItem, string, IDataSourceItem> child = (item, stName) => item.GetItems().Single(i => string.Equals(i.Name, stName, StringComparison.OrdinalIgnoreCase));
            // The names are sorted ordinally before comparing; all start in lower case, so the
            // order is b, c, e, f, n, s.
            Assert.Equal(new[] { "bRun", "cnt", "eCol", "fb", "nSpeed", "stPt" },
                child(child(device, "Application"), "Prg2").GetItems().Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));
            // the structure's members under the DataTypes node
            Assert.Equal("x", child(child(device, "DataTypes"), "ST_Point").GetItems().Single().Name);
        }

        /// <summary>The item list holds an array of a type whose name is one letter long (deriving its type hung).</summary>
        [Fact]
        public void TheItemListHoldsAnArrayOfATypeWithAOneLetterName()
        {
            Guid server;
            Guid source = AddDataSourceOnSecondApplication(out server, true, "\tap : ARRAY[0..1] OF P;\n", "TYPE P :\nSTRUCT\n\tx : INT;\nEND_STRUCT\nEND_TYPE\n");
            IDataSourceProvider provider = _p.Read<IDataSourceObject>(source).Provider;
            // GetItems runs on a pool thread so a hang fails the test after 60 s instead of
            // blocking the whole run.
            System.Threading.Tasks.Task<IDataSourceItem[]> items = System.Threading.Tasks.Task.Run(() => provider.GetItems(true));
            Assert.True(items.Wait(60000), "GetItems does not return");
            // Result is read only after Wait returned true, so it does not block at this point.
            IDataSourceItem application = items.Result.Single().GetItems().Single(i => i.Name == "Application");
            Assert.Contains("ap", application.GetItems().Single(i => i.Name == "Prg2").GetItems().Select(i => i.Name));
        }

        /// <summary>A data source of a variable of an alias of a structure and one of the structure builds (the alias was
        /// compiled under its own name, so the DataTypes node listed the structure twice: "Duplicate items encountered: ST_POINT").</summary>
        [Fact]
        public void ADataSourceOfAnAliasOfAStructureAndOfTheStructureBuilds()
        {
            Guid server;
            // T_Pt is an alias of ST_Point, so the two variables tp and pt reach the same
            // structure by two type names.
            Guid source = AddDataSourceOnSecondApplication(out server, true, "\ttp : T_Pt;\n\tpt : ST_Point;\n",
                "TYPE ST_Point :\nSTRUCT\n\tx : INT;\n\ty : INT;\nEND_STRUCT\nEND_TYPE\n", "TYPE T_Pt : ST_Point;\nEND_TYPE\n");
            ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            MainFrame frame = new MainFrame();
            SystemInstances.Engine.Frame = frame;
            IEditorView view = null;
            try
            {
                frame.Show();
                view = frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, source), Guid.Empty, null);
                EditorFrame.Pump();
                DataSourceItemEditor editor = Field<DataSourceItemEditor>(view, "_itemEditor");
                TreeTableView providerView = Field<TreeTableView>(editor, "_providerView");
                // Both variables are selected and added one after the other, so the data source
                // holds items of the alias and of the structure together.
                foreach (string stVariable in new[] { "pt", "tp" })
                {
                    providerView.GetViewNode(Node(providerView, "PLC2", "Application", "Prg2", stVariable)).Selected = true;
                    Field<Button>(editor, "_btnAdd").PerformClick();
                }
                ((IEditor)view).Save(true);
            }
            finally
            {
                if (view != null)
                    frame.CloseView(view);
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
            }
            LanguageModelManager languageModelMgr = (LanguageModelManager)SystemInstances.LanguageModelMgr;
            // The first application, which holds the data server, is built; its result is not
            // asserted, only the messages below.
            languageModelMgr.GenerateCode(_p.Application, false, false);
            // Messages come from both the build category and the compiler's messages for the
            // application, so an error reported in either place fails the test.
            string[] texts = SystemInstances.MessageStorage.GetMessages(new BuildMessageCategory()).Concat(languageModelMgr.GetCompilerMessages(_p.Application)).Select(m => m.Text).ToArray();
            Assert.DoesNotContain(texts, t => t.StartsWith("Duplicate items") || t.Contains("Object reference"));
            // The item for tp was saved, so the alias variable stays part of the data source after
            // the build.
            Assert.NotNull(_p.Read<IDataSourceObject>(source).Selection.FindItemByPath("PLC2.Application.Prg2.tp"));
        }

        [Fact]
        public void AClickOnAVariablesAccessCellMakesItReadOnly()
        {
            Guid server;
            Guid source = AddDataSourceOnSecondApplication(out server);
            ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            MainFrame frame = new MainFrame();
            SystemInstances.Engine.Frame = frame;
            IEditorView view = null;
            try
            {
                frame.Show();
                view = frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, source), Guid.Empty, null);
                EditorFrame.Pump();
                DataSourceItemEditor editor = Field<DataSourceItemEditor>(view, "_itemEditor");
                TreeTableView providerView = Field<TreeTableView>(editor, "_providerView");
                providerView.GetViewNode(Node(providerView, "PLC2", "Application", "Prg2", "nSpeed")).Selected = true;
                Field<Button>(editor, "_btnAdd").PerformClick();
                TreeTableView dataSourceView = Field<TreeTableView>(editor, "_dataSourceView");
                ITreeTableNode variable = Node(dataSourceView, "PLC2", "Application", "Prg2", "nSpeed");
                EditorFrame.Pump();
                // An added variable starts as ReadWrite, after Pump has let the editor settle.
                Assert.Equal(DataSourceAccessRights.ReadWrite, variable.GetValue(1));
                // One click on column 1 of the variable's row switches the access right; the saved
                // project then shows Read.
                TreeTableCells.Click(dataSourceView, dataSourceView.GetViewNode(variable), 1);
                ((IEditor)view).Save(true);
            }
            finally
            {
                if (view != null)
                    frame.CloseView(view);
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
            }

            _p.Reopen();
            IVariableDataSourceItem item = (IVariableDataSourceItem)_p.Read<IDataSourceObject>(source).Selection.FindItemByPath("PLC2.Application.Prg2.nSpeed");
            Assert.Equal(DataSourceAccessRights.Read, item.AccessRight);

            // Opened again after reopening, the editor shows its login type (the list index of its value) and the variable.
            frame = new MainFrame();
            SystemInstances.Engine.Frame = frame;
            try
            {
                frame.Show();
                // view is reassigned here, so the second finally closes this second editor.
                view = frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, source), Guid.Empty, null);
                EditorFrame.Pump();
                DataSourceItemEditor editor = Field<DataSourceItemEditor>(view, "_itemEditor");
                TreeTableView dataSourceView = Field<TreeTableView>(editor, "_dataSourceView");
                ITreeTableNode variable = Node(dataSourceView, "PLC2", "Application", "Prg2", "nSpeed");
                // The reopened editor shows the stored Read value in column 1, not the ReadWrite
                // default of a newly added variable.
                Assert.Equal(DataSourceAccessRights.Read, variable.GetValue(1));
            }
            finally
            {
                frame.CloseView(view);
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
            }
        }

        /// <summary>
        /// Fixed address values, used as the base of BitAddress; its BitOffset of 255 differs from
        /// BitAddress's 3, so the test can tell which of the two the stored address kept.
        /// </summary>
        class AbsoluteAddress : IAbsoluteAddressInfo
        {
            public int Size { get { return 2; } }
            public int Area { get { return 1; } }
            public int Offset { get { return 8; } }
            public byte BitOffset { get { return 255; } }
        }

        class BitAddress : IBitAddressInfo
        {
            public int Size { get { return 1; } }
            /// <summary>
            /// Each read builds a new AbsoluteAddress; its values are constants, so every instance
            /// reads the same.
            /// </summary>
            public IAddressInfo Base { get { return new AbsoluteAddress(); } }
            public int BitOffset { get { return 3; } }
        }

        /// <summary>The address of a bit, as a variable of a data source stores it, keeps its area, offset and bit.</summary>
        [Fact]
        public void TheStoredAddressOfABitKeepsItsBitOffset()
        {
            // The factory is looked up by its full name in the assembly that defines Credentials;
            // its Singleton and Create are then called through reflection.
            Type factoryType = typeof(Credentials).Assembly.GetType("PELTELOR.ElreVia.DataSourceObject.SerializableAddressInfoFactory");
            object factory = factoryType.GetProperty("Singleton").GetValue(null, null);
            IAbsoluteAddressInfo stored = Assert.IsAssignableFrom<IAbsoluteAddressInfo>(factoryType.GetMethod("Create").Invoke(factory, new object[] { new BitAddress() }));
            // Area 1 and offset 8 come from the base address; bit offset 3 comes from the bit
            // address, not the base's 255.
            Assert.Equal(1, stored.Area);
            Assert.Equal(8, stored.Offset);
            Assert.Equal(3, stored.BitOffset);
        }

        [Fact]
        public void DataSourcesAreOfferedUnderTheDataServerOnly()
        {
            Guid app2 = Part104_NVLObject.AddNetVarPlc(_p, "PLC2");
            // Here the server sits under app2 itself, so app2 is the server's parent when the
            // entries are compared.
            Guid server = _p.Add(DataServerFactory, app2, "Data Server");

            // The data source's wizard page shows the devices with their icons in the frame.
            using (MainFrame frame = new MainFrame())
            {
                SystemInstances.Engine.Frame = frame;
                try
                {
                    // The data source entry is offered beneath the server but not beneath the
                    // application that contains the server.
                    Assert.Contains("Datasource...", _p.AddObjectEntries(server));
                    Assert.DoesNotContain("Datasource...", _p.AddObjectEntries(app2));
                }
                finally
                {
                    SystemInstances.Engine.Frame = null;
                }
            }
        }

        [Fact]
        public void WizardWithNoSourceChosenTellsTheUserAndCreatesNothing()
        {
            Guid server = _p.Add(DataServerFactory, _p.Application, "Data Server");
            IObjectFactory3 factory = (IObjectFactory3)ComponentManager.Singleton.CreateInstance(DataSourceFactory);
            // The wizard page is made for the server as the parent; it is disposed at the end of
            // the using block.
            using (Control page = factory.GetWizardPage(_p.Project.Handle, server))
            {
                string stMessage = null;
                Control failed = null;

                // With nothing chosen, Validate returns false, fills the message and names the
                // failing control, which is the page's TreeView.
                Assert.False(((IValidateableControl)page).Validate(ref stMessage, ref failed));
                Assert.False(string.IsNullOrEmpty(stMessage));
                Assert.IsType<TreeView>(failed);
            }
        }

        [Fact]
        public void AddObjectOffersOneDataServerPerApplicationWhichIsFoundAfterReopening()
        {
            // Before a server exists the application offers the entry.
            Assert.Contains(DataServerEntry, _p.AddObjectEntries(_p.Application));

            _p.Add(DataServerFactory, _p.Application, "Data Server");

            // After one server is added the entry disappears, which limits an application to one
            // data server.
            Assert.DoesNotContain(DataServerEntry, _p.AddObjectEntries(_p.Application));
            _p.Reopen();
            Guid server = _p.Child(_p.Application, "Data Server");
            // After reopening, the child named "Data Server" is still found and loads as a
            // DataServerObject, and the entry stays hidden.
            Assert.Equal("DataServerObject", SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, server).ObjectType.Name);
            Assert.DoesNotContain(DataServerEntry, _p.AddObjectEntries(_p.Application));
        }

        [Fact]
        public void AnApplicationWithADataServerGeneratesItsCodeAndFindsItsLibraryAfterReopening()
        {
            // The stand-in libraries (bin/Data/Libraries/Libraries.py) in a library repository "Part005" of its own.
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            // The script receives the project's folder as "target" and "Part005" as "name"; the
            // finally block removes the repository of that name.
            executor.LoadDrivers();
            executor.ProvideObjectForScript("target", Path.GetDirectoryName(_p.Project.Path));
            executor.ProvideObjectForScript("name", "Part005");
            executor.ExecuteFile(Path.Combine(Platform.BinFolder, "Data", "Libraries", "Libraries.py"));
            try
            {
                // The data server puts the placeholder DataServer into the application's library manager, its task calls
                // DataServer_PRG, whose __DSToCall the generated code sets.
                _p.Add(DataServerFactory, _p.Application, "Data Server");
                // Reopening resolves the library references again; no message from the library
                // manager's category means the library was found.
                _p.Reopen();

                IMessageCategory category = SystemInstances.MessageStorage.Categories.SingleOrDefault(c => c is LibManObjectMessageCategory);
                // The library manager's category may not exist at all, so an empty list stands in
                // for its messages.
                Assert.Empty((category == null ? new IMessage[0] : SystemInstances.MessageStorage.GetMessages(category)).Select(m => m.Text));
                LanguageModelManager languageModelMgr = (LanguageModelManager)SystemInstances.LanguageModelMgr;
                // On failure the compiler messages are joined into the assertion text, so the
                // cause shows in the test output.
                Assert.True(languageModelMgr.GenerateCode(_p.Application, false, false),
                    string.Join("\n", languageModelMgr.GetCompilerMessages(_p.Application).Select(m => m.Text)));
            }
            finally
            {
                // The repository named Part005 is removed whether the test passed or not, so later
                // tests do not see it.
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part005':\n        librarymanager.remove_repository(r, False)\n");
            }
        }

        [Fact]
        public void ADataSourceMadeFromBatchArgumentsBringsItsDriverLibraryAndBuildsAfterReopening()
        {
            // The stand-in libraries, as in AnApplicationWithADataServerGeneratesItsCodeAndFindsItsLibraryAfterReopening.
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            executor.ProvideObjectForScript("target", Path.GetDirectoryName(_p.Project.Path));
            executor.ProvideObjectForScript("name", "Part005");
            executor.ExecuteFile(Path.Combine(Platform.BinFolder, "Data", "Libraries", "Libraries.py"));
            try
            {
                // The provider puts the driver library's placeholder StandardMonitoringDataServer into the application's
                // library manager and takes the target's default address type (a network scan: no address needed), which
                // the build stores with the data source.
                Guid server;
                AddDataSourceOnSecondApplication(out server);
                LanguageModelManager languageModelMgr = (LanguageModelManager)SystemInstances.LanguageModelMgr;
                // The first build stores the address type with the data source; building again
                // after the reopen checks that the stored data and the library reference load from
                // disk.
                Assert.True(languageModelMgr.GenerateCode(_p.Application, false, false),
                    string.Join("\n", languageModelMgr.GetCompilerMessages(_p.Application).Select(m => m.Text)));
                _p.Reopen();

                IMessageCategory category = SystemInstances.MessageStorage.Categories.SingleOrDefault(c => c is LibManObjectMessageCategory);
                Assert.Empty((category == null ? new IMessage[0] : SystemInstances.MessageStorage.GetMessages(category)).Select(m => m.Text));
                Assert.True(languageModelMgr.GenerateCode(_p.Application, false, false),
                    string.Join("\n", languageModelMgr.GetCompilerMessages(_p.Application).Select(m => m.Text)));
            }
            finally
            {
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part005':\n        librarymanager.remove_repository(r, False)\n");
            }
        }
        [Fact]
        public void BuildAfterTheConnectedApplicationIsCompiledAgainSaysWhatChanged()
        {
            Guid server;
            AddDataSourceOnSecondApplication(out server);
            // The second application is found by name, under the PLC2 object and its "Plc Logic"
            // child.
            Guid app2 = _p.Child(_p.Child(SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, "PLC2").Single(), "Plc Logic"), "Application");
            // A new global variable makes app2's compiled code differ from the state recorded when
            // the data source was created.
            Part109_GVLObject.SetText(_p.Project, _p.Add(Part109_GVLObject.GvlFactory, app2, "GVL"), "VAR_GLOBAL\r\n\tg_n : INT;\r\nEND_VAR");
            LanguageModelManager languageModelMgr = (LanguageModelManager)SystemInstances.LanguageModelMgr;
            Assert.True(languageModelMgr.GenerateCode(app2, false, false));
            System.Collections.Generic.List<string> added = new System.Collections.Generic.List<string>();
            // The handler collects message texts only while it is attached, that is, during the
            // build of the first application on the next lines.
            MessageEventHandler record = (category, message) => added.Add(message.Text);
            SystemInstances.MessageStorage.MessageAdded += record;
            languageModelMgr.GenerateCode(_p.Application, false, false);
            SystemInstances.MessageStorage.MessageAdded -= record;
            // The data source is updated to app2's new code and data ids, and the message names
            // what changed.
            Assert.Contains("The data source DataSource is updated; changed: the code and data ids of the application.", added);
            // The Messages view keeps them (the build cleared its category before the data sources were updated).
            Assert.Contains("Updating datasources", SystemInstances.MessageStorage.GetMessages(new BuildMessageCategory()).Select(m => m.Text));
        }

        /// <summary>A data source whose address is the device's (Automatic) builds with no update where nothing changed, and
        /// says without a placeholder that the device has no address.</summary>
        [Fact]
        public void BuildOfADataSourceWithTheDevicesAddressSaysItIsMissingAndUpdatesNothing()
        {
            Guid server;
            Guid source = AddDataSourceOnSecondApplication(out server);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, source);
            ((StandardPLCDataSourceProviderBase)((IDataSourceObject)mo.Object).Provider)._Communication.AddressDerivationType = PlcCommAddressDerivation.Automatic;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            LanguageModelManager languageModelMgr = (LanguageModelManager)SystemInstances.LanguageModelMgr;
            languageModelMgr.GenerateCode(_p.Application, false, false);
            // The second build follows one with no change in between, so an update message would
            // mean an update where nothing changed.
            languageModelMgr.GenerateCode(_p.Application, false, false);
            string[] texts = SystemInstances.MessageStorage.GetMessages(new BuildMessageCategory()).Select(m => m.Text).ToArray();
            Assert.Contains("Communication address of the datasource not available. Datasource must be recreated..", texts);
            Assert.DoesNotContain(texts, t => t.StartsWith("The data source DataSource is updated"));
        }

        /// <summary>Build of an application whose data source reads an application not compiled says so (with a raw
        /// "'{0}'" for the application's name, which the message is given no value for), and without the Data Server
        /// library that the library is missing or too old (with raw "{0}" and "{1}" for versions it is given none of).</summary>
        [Fact]
        public void BuildWithADataSourceOnAnApplicationNotCompiledSaysSo()
        {
            Guid server;
            // bCompiled false skips both GenerateCode and UpdateDownloadContext for app2, so the
            // first application's build finds the data source's source application uncompiled.
            AddDataSourceOnSecondApplication(out server, false);
            LanguageModelManager languageModelMgr = (LanguageModelManager)SystemInstances.LanguageModelMgr;
            languageModelMgr.GenerateCode(_p.Application, false, false);
            Assert.Contains("The connected application is not compiled, but at least one data source is connected to it..",
                languageModelMgr.GetCompilerMessages(_p.Application).Select(m => m.Text));
            Assert.Contains("The Data Server library is missing or its version is too old..",
                languageModelMgr.GetCompilerMessages(_p.Application).Select(m => m.Text));
        }
    }
}

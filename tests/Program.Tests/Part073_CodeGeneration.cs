/*
 * Builds projects that contain a visualization and checks the code that a build produces for it.
 * Most tests add the visualization through its factory, fetch objects for modification and store
 * them back with SetObject, compile the application, and search the language model text of the
 * visualization or of its manager for exact lines or compiler messages. Tests that use elements
 * first install element libraries into a temporary repository and activate the matching
 * visualization profile. They remove that repository in finally, so later tests do not see it. The
 * last test drives ConversionUtility directly: it writes a model and reads it back in.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualObject.VisualUserManagement;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 073 VisualObject, its code generation: a visualization under an Application, as Add Object adds
    /// it, and the build of the application with the stand-in compiler, which takes the visualization's
    /// language model (its function block Name__vis) into the application; the code that the visualization
    /// manager generates for the user groups of its user management; with an element profile active, a rectangle whose fill
    /// colour is a GVL variable gets that variable in the function block's code.
    /// </summary>
    public class Part073_CodeGeneration : IDisposable
    {
        /// <summary>
        /// Factory id for visualization objects, used both through _p.Add and directly through
        /// ComponentManager.
        /// </summary>
        static readonly Guid VisualObjectFactory = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");

        /// <summary>
        /// Project with an Application, disposed after each test.
        /// </summary>
        readonly TaskProject _p = new TaskProject();

        /// <summary>
        /// A new Guid makes the folder unique for every test, so library and element files from
        /// earlier runs do not collide; Dispose deletes it recursively.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part073_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _p.Dispose();
            // The folder exists only for tests that installed something into it.
            if (Directory.Exists(_stFolder))
                Directory.Delete(_stFolder, true);
        }

        /// <summary>A library project (title, company ACME, version 3.5.0.0, the script lines given for it) with the POUs given, installed in the repository 'Part073Libs'.</summary>
        void InstallLibrary(string stTitle, string stScript, params string[] pous)
        {
            // The file name is the title, so a title must be valid in a file name.
            string stPath = Path.Combine(_stFolder, stTitle + ".library");
            // The script sets the project info and then runs the caller's lines before lib.save();
            // a non-empty stScript must end with a newline, or its last line runs into the save
            // call.
            Part018_ScriptDriverLibMan.RunScript("lib = projects.create(r'" + stPath + "', False)\npi = lib.get_project_info()\n" +
                "pi.title = '" + stTitle + "'\npi.company = 'ACME'\npi.version = System.Version('3.5.0.0')\n" + stScript + "lib.save()\nlib.close()\n");
            // Opened again through the engine to add the POUs that the script did not create.
            IProject lib = SystemInstances.Engine.Projects.OpenProject(stPath);
            // pous alternates name and source: entry i is the object name and entry i+1 its text;
            // 10 entries give 5 POUs, and an odd count throws on the last name.
            for (int i = 0; i < pous.Length; i += 2)
            {
                // A source that starts with INTERFACE selects the interface factory and its
                // two-argument form; any other source uses the POU factory with
                // LanguageObjectProject.StFactory.
                bool bInterface = pous[i + 1].StartsWith("INTERFACE");
                string[] args = bInterface ? new[] { Guid.Empty.ToString(), pous[i + 1] } : new[] { Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, pous[i + 1], "0" };
                IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(bInterface ? new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}") : LanguageObjectProject.PouFactory);
                // Each object is added at the library root under a new Guid, and its factory is
                // then told about the creation with the same args.
                factory.ObjectCreated(lib.Handle, SystemInstances.ObjectMgr.AddObject(lib.Handle, Guid.Empty, Guid.NewGuid(), factory.Create(args), pous[i], -1), args);
            }
            lib.Save();
            lib.Close();
            // Installs the saved file into the repository named Part073Libs; the [0] fails if that
            // repository was not inserted first.
            Part018_ScriptDriverLibMan.RunScript("librarymanager.install_library(r'" + stPath + "', [r for r in librarymanager.repositories if r.name == 'Part073Libs'][0], True)\n");
        }

        [Fact]
        public void BuildWithARectangleGivesItsColourTheGvlVariable()
        {
            // Both folders lie under the test folder, so Dispose removes them.
            Directory.CreateDirectory(Path.Combine(_stFolder, "libraries"));
            Directory.CreateDirectory(Path.Combine(_stFolder, "elements"));
            ((PELTELOR.ElreVia.DeviceObject.IDeviceRepository)SystemInstances.Get(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceRepository).FullName)).ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "ConverterDevice.devdesc.xml"), null);
            // Inserts Part073Libs, the repository InstallLibrary installs into; the finally block
            // removes it again.
            Part018_ScriptDriverLibMan.RunScript("librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "libraries") + "', 'Part073Libs', -1)\n");
            IVisualElementRepository repository = (IVisualElementRepository)SystemInstances.Get(typeof(IVisualElementRepository).FullName);
            // Stays null until the source is added, so finally removes the source only if it was
            // created.
            IRepositorySource elements = null;
            try
            {
                // The base library is installed first, because the element library's script adds
                // it as a reference by name, version and company.
                InstallLibrary("VisuElemBase", string.Empty, "Visu_ElementInterface",
                    "{attribute 'VisuElementInterface'}\n{attribute 'comment' := 'Version:1.0$NMaxUppercaseObfuscatingIdentifier:A$NMaxLowercaseObfuscatingIdentifier:a$N'}\nPROGRAM Visu_ElementInterface\n");
                InstallLibrary("Part073Elems", "pi.values['VisuBaseLibrariesAsUsed'] = ''\npi.values['VisuDoIecCodeConversion'] = True\nlib.get_library_manager().add_library('VisuElemBase, 3.5.0.0 (ACME)')\n",
                    "IVisualElement", "INTERFACE IVisualElement\n",
                    "VisuFbColorPair", "FUNCTION_BLOCK VisuFbColorPair\nVAR_INPUT\n\t{attribute 'Animation'}\n\tdwFillColor : DWORD;\nEND_VAR\n",
                    "VisuFbColors", "FUNCTION_BLOCK VisuFbColors\nVAR_INPUT\n\tNormalColors : VisuFbColorPair;\nEND_VAR\n",
                    "VisuFbColorVariables", "FUNCTION_BLOCK VisuFbColorVariables\nVAR_INPUT\n\tColorVars : VisuFbColors;\nEND_VAR\n",
                    "VisuFbElemSimple", "{attribute 'VisualElement'}\nFUNCTION_BLOCK VisuFbElemSimple IMPLEMENTS IVisualElement\nVAR_INPUT\n\t{attribute 'Animation'}\n\tm_pColorVariables : POINTER TO VisuFbColorVariables;\nEND_VAR\n");
                // The source name Part073 is the profile name selected below.
                elements = repository.Sources.AddRepositorySource("Part073", Path.Combine(_stFolder, "elements"), false);
                repository.InstallElement(elements, "Part073", "Part073Elems, 3.5.0.0 (ACME)", "Part073Elems, 3.5.0.0 (ACME)", "VisuFbElemSimple");
                Guid visu = _p.Add(VisualObjectFactory, _p.Application, "Visu1");
                VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
                // Single throws unless exactly one profile has that name.
                profiles.ActiveProfile = profiles.AvailableProfiles.Single(p => p.Name == "Part073");
                Guid gvl = _p.Add(new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}"), _p.Application, "GVL");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, gvl);
                ((ITextVarDeclObject)mo.Object.GetType().GetProperty("Interface").GetValue(mo.Object, null)).TextDocument.Text = "VAR_GLOBAL\n\tdwFill : DWORD;\nEND_VAR\n";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                IVisualElemCreator creator = ((IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}"))).CreateInstance("VisuFbElemSimple");
                // The colour expression is set on the creator before the rectangle is created from
                // it.
                creator.GetType().GetProperty("ColorExpression").SetValue(creator, "GVL.dwFill", null);
                mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, visu);
                ((IVisualObject)mo.Object).VisualElemList.Add(creator.CreateVisualElement("Rectangle"));
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                // The build fills the visualization's language model, which is read below.
                SystemInstances.LanguageModelMgr.Compile(_p.Application);

                // The update of the rectangle's instance in the visualization's function block sets its fill colour from the variable.
                string stModel = _p.Read<ILanguageModelProvider>(visu).GetLanguageModel();
                // Index 0 is the only rectangle; the path follows the installed blocks'
                // declarations: m_pColorVariables, then ColorVars, then NormalColors, then
                // dwFillColor.
                Assert.Contains("_visufbelemsimple[0].m_pColorVariables^.ColorVars.NormalColors.dwFillColor := GVL.dwFill;", stModel);
            }
            finally
            {
                // Runs even when an assertion fails, so that the element source and the library
                // repository do not carry over into other tests.
                if (elements != null)
                    repository.Sources.RemoveRepositorySource(elements, false);
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part073Libs':\n        librarymanager.remove_repository(r, False)\n");
            }
        }

        /// <summary>Instance names are identifiers, in which case does not count (as the editor's paste takes them): two
        /// rectangles named "Lamp" and "lamp" share a name.</summary>
        [Fact]
        public void TwoElementsWhoseNamesDifferOnlyInCaseAreADuplicateName()
        {
            // Installs the elements under profile Part073C; Uninstall in finally uses the same
            // folder and name.
            IRepositorySource elements = Part137_VisualEditor.Elements.Install(_stFolder, "Part073C", "VisuFbElemSimple");
            try
            {
                VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
                profiles.ActiveProfile = profiles.AvailableProfiles.Single(p => p.Name == "Part073C");
                // A separate project is used here instead of _p and is disposed at the end of the
                // block.
                using (LanguageObjectProject p = new LanguageObjectProject())
                {
                    IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(VisualObjectFactory);
                    // The object is added directly, and ObjectCreated is run afterwards with the
                    // new Guid.
                    Guid visu = SystemInstances.ObjectMgr.AddObject(p.Project.Handle, p.Application, Guid.NewGuid(), factory.Create(), "Visu1", -1);
                    factory.ObjectCreated(p.Project.Handle, visu);
                    IVisualElemCreator creator = ((IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}"))).CreateInstance("VisuFbElemSimple");
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, visu);
                    // Lamp becomes element 0 and lamp element 1.
                    foreach (string stName in new[] { "Lamp", "lamp" })
                    {
                        IVisualElem rectangle = creator.CreateVisualElement("Rectangle");
                        rectangle.InstanceName = stName;
                        ((IVisualObject)mo.Object).VisualElemList.Add(rectangle);
                    }
                    SystemInstances.ObjectMgr.SetObject(mo, true, null);

                    // No compile runs here; GetLanguageModel produces the model text itself, and
                    // that text already names the duplicate.
                    string stModel = ((ILanguageModelProvider)SystemInstances.ObjectMgr.GetObjectToRead(p.Project.Handle, visu).Object).GetLanguageModel();

                    // The second one gets no slot of its own; its Initialize names the duplicate.
                    Assert.Contains("The instance name lamp is already used by element 0.", stModel);
                }
            }
            finally
            {
                Part137_VisualEditor.Elements.Uninstall(_stFolder, "Part073C", elements);
            }
        }

        /// <summary>With the sample elements installed as the README does (the profile's main library the stand-in VisuElems), a
        /// visualization with a rectangle on the Test PLC builds with no error: the manager's instance of its start visualization
        /// (in the global variable list of the model it puts before the compile) is declared, and the PLC's several tasks give
        /// the visualization its VISU_TASK.</summary>
        [Fact]
        public void AVisualizationWithARectangleOnTheTestPlcBuildsWithNoError()
        {
            IRepositorySource elements = Part137_VisualEditor.Elements.Install(_stFolder, "Part073V", "VisuFbElemSimple");
            try
            {
                VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
                profiles.ActiveProfile = profiles.AvailableProfiles.Single(p => p.Name == "Part073V");
                using (LanguageObjectProject p = new LanguageObjectProject())
                {
                    IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(VisualObjectFactory);
                    Guid visu = SystemInstances.ObjectMgr.AddObject(p.Project.Handle, p.Application, Guid.NewGuid(), factory.Create(), "Visu1", -1);
                    factory.ObjectCreated(p.Project.Handle, visu);
                    IVisualElemCreator creator = ((IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}"))).CreateInstance("VisuFbElemSimple");
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, visu);
                    ((IVisualObject)mo.Object).VisualElemList.Add(creator.CreateVisualElement("Rectangle"));
                    SystemInstances.ObjectMgr.SetObject(mo, true, null);

                    SystemInstances.LanguageModelMgr.Compile(p.Application);

                    // Only messages of Error severity count; warnings may remain.
                    Assert.Empty(SystemInstances.LanguageModelMgr.GetCompilerMessages(p.Application).Where(m => m.Severity == PELTELOR.ElreVia.Core.Messages.Severity.Error).Select(m => m.Text));
                    // The task configuration has exactly one child, VISU_TASK.
                    Assert.Equal(new[] { "VISU_TASK" }, p.Children(p.Child(p.Application, "Task configuration")));
                }
            }
            finally
            {
                Part137_VisualEditor.Elements.Uninstall(_stFolder, "Part073V", elements);
            }
        }

        [Fact]
        public void ARectanglesColourVariableThatDoesNotExistIsABuildError()
        {
            IRepositorySource elements = Part137_VisualEditor.Elements.Install(_stFolder, "Part073N", "VisuFbElemSimple");
            try
            {
                VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
                profiles.ActiveProfile = profiles.AvailableProfiles.Single(p => p.Name == "Part073N");
                using (LanguageObjectProject p = new LanguageObjectProject())
                {
                    IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(VisualObjectFactory);
                    Guid visu = SystemInstances.ObjectMgr.AddObject(p.Project.Handle, p.Application, Guid.NewGuid(), factory.Create(), "Visu1", -1);
                    factory.ObjectCreated(p.Project.Handle, visu);
                    IVisualElemCreator creator = ((IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}"))).CreateInstance("VisuFbElemSimple");
                    // The GVL declares only dwFill, so GVL.iNoSuch does not resolve.
                    Part109_GVLObject.SetText(p.Project, Part133_SymbolConfig.AddObject(p.Project, Part109_GVLObject.GvlFactory, p.Application, "GVL"), "VAR_GLOBAL\r\n\tdwFill : DWORD;\r\nEND_VAR");
                    creator.GetType().GetProperty("ColorExpression").SetValue(creator, "GVL.iNoSuch", null);
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, visu);
                    ((IVisualObject)mo.Object).VisualElemList.Add(creator.CreateVisualElement("Rectangle"));
                    SystemInstances.ObjectMgr.SetObject(mo, true, null);

                    // Compile returns false when the build has errors.
                    Assert.False(SystemInstances.LanguageModelMgr.Compile(p.Application));
                    // Exactly one error, naming the expression as it was written.
                    Assert.Equal(new[] { "Identifier 'GVL.iNoSuch' not defined" }, SystemInstances.LanguageModelMgr.GetCompilerMessages(p.Application).Where(m => m.Severity == PELTELOR.ElreVia.Core.Messages.Severity.Error).Select(m => m.Text));
                }
            }
            finally
            {
                Part137_VisualEditor.Elements.Uninstall(_stFolder, "Part073N", elements);
            }
        }

        [Fact]
        public void ADeletedVisualizationManagerLeavesNoErrorBehind()
        {
            // The Application's children before the visualization is added; the difference
            // afterwards is what the add created.
            Guid[] before = SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, _p.Application).SubObjectGuids;
            _p.Add(VisualObjectFactory, _p.Application, "Visu1");
            // With no element libraries installed, this compile reports the profile message
            // checked below.
            SystemInstances.LanguageModelMgr.Compile(_p.Application);
            // Without the visual element libraries the manager's code reports the profile.
            Assert.Contains("The visualization profile is too old or the compiler version is too new.", SystemInstances.LanguageModelMgr.GetCompilerMessages(_p.Application).Select(m => m.Text));

            // The objects that Add Object > Visualization added (the visualization, its manager, the task configuration, the style) deleted.
            foreach (Guid added in SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, _p.Application).SubObjectGuids.Except(before))
                SystemInstances.ObjectMgr.RemoveObject(_p.Project.Handle, added);
            // The messages checked below come from this second compile, run after the removals.
            SystemInstances.LanguageModelMgr.Compile(_p.Application);

            Assert.Empty(SystemInstances.LanguageModelMgr.GetCompilerMessages(_p.Application).Where(m => m.Severity == PELTELOR.ElreVia.Core.Messages.Severity.Error).Select(m => m.Text));
        }

        [Fact]
        public void BuildTakesTheVisualizationsFunctionBlockIntoTheApplication()
        {
            Guid visu = _p.Add(VisualObjectFactory, _p.Application, "Visu1");

            SystemInstances.LanguageModelMgr.Compile(_p.Application);

            // The model is XML whose root carries the application id and one pou element for each
            // POU.
            XElement model = XElement.Parse(_p.Read<ILanguageModelProvider>(visu).GetLanguageModel());
            Assert.Equal(_p.Application, new Guid(model.Attribute("application-id").Value));
            // Single: exactly one pou named Visu1__vis.
            XElement pou = model.Elements("pou").Single(e => e.Attribute("name").Value == "Visu1__vis");
            Assert.Contains("FUNCTION_BLOCK Visu1__vis", pou.Element("interface").Value);
            // The pou's id is looked up in the precompile context, which shows that the block was
            // taken into the application.
            ISignature signature = SystemInstances.LanguageModelMgr.GetPrecompileContext(_p.Application).GetSignature(new Guid(pou.Attribute("id").Value));
            Assert.Equal("Visu1__vis", signature.OrgName);
        }

        [Fact]
        public void ManagersStartupLanguageWithAQuoteIsOneStringInItsCode()
        {
            _p.Add(VisualObjectFactory, _p.Application, "Visu1");
            // The manager was created by the add of Visu1 and is found by its name.
            Guid manager = _p.Child(_p.Application, "Visualization Manager");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, manager);
            ((VisualManagerViewSettings)((VisualManagerObject)mo.Object).ViewSettings).Language = "Children's";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            string stModel = _p.Read<ILanguageModelProvider>(manager).GetLanguageModel();

            // IEC string literals escape a quote as $', so Children's becomes the single literal
            // 'Children$'s'.
            Assert.Contains("GetStringValue := 'Children$'s';", stModel);
        }

        [Fact]
        public void ManagersCodeLogsUserGroupsOffAfterTheirTimeInTheirUnit()
        {
            _p.Add(VisualObjectFactory, _p.Application, "Visu1");
            Guid manager = _p.Child(_p.Application, "Visualization Manager");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, manager);
            IVisuUserManagement userMgmt = ((VisualManagerObject)mo.Object).CreateVisuUserManagement();
            VisuGroupList groups = (VisuGroupList)userMgmt.GetGroups();
            // Operators gets 5 in unit Hour, and Service gets 2 in unit Day; -1 appends each group
            // at the end.
            groups.AddGroupToObject(groups.Create("Operators", true, 5, TimeUnit.Hour, false, string.Empty), -1, userMgmt);
            groups.AddGroupToObject(groups.Create("Service", true, 2, TimeUnit.Day, false, string.Empty), -1, userMgmt);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            string stModel = _p.Read<ILanguageModelProvider>(manager).GetLanguageModel();

            // Groups are indexed from 0 in the order they were added: 5 Hour gives T#5H and 2 Day
            // gives T#2D.
            Assert.Contains("UserGroups[0].tAutoLogout := T#5H;", stModel);
            Assert.Contains("UserGroups[1].tAutoLogout := T#2D;", stModel);
        }

        [Fact]
        public void ALanguageModelWrittenByAConversionIsConvertedAgainWithItsPou()
        {
            GeneratedLanguageModelEntriesData entries = new GeneratedLanguageModelEntriesData(true);
            // The block name that both conversions work on.
            entries.VisuFbDescription.FbName = "Visu1__vis";
            // Starts from XML that holds a single pou with an empty body.
            ConversionUtility first = new ConversionUtility("<pou id=\"" + Guid.NewGuid() + "\" name=\"Visu1__vis\"><interface>FUNCTION_BLOCK Visu1__vis</interface><body>;</body></pou>");
            first.Prepare(entries);
            first.AddEmptyMethod("Visu1__vis", "Paint", "METHOD Paint");

            // The XML written by the first pass is joined into one string and read as new input,
            // as a later conversion would see it.
            ConversionUtility second = new ConversionUtility(string.Concat(first.WriteXml(1).Cast<XmlNode>().Select(n => n.OuterXml)));
            second.Prepare(entries);
            // The Paint method added by the first pass is found after the text is read again.
            Assert.True(second.HasMethod("Visu1__vis", "Paint"));
            second.RemoveMethod("Visu1__vis", "Paint");

            string stLm = string.Concat(second.WriteXml(2).Cast<XmlNode>().Select(n => n.OuterXml));
            // Splitting on <language-model and skipping the first piece counts the start tags:
            // exactly one, so the second pass adds no second wrapper.
            Assert.Single(stLm.Split(new[] { "<language-model" }, StringSplitOptions.None).Skip(1));
            Assert.Contains("name=\"Visu1__vis\"", stLm);
            // The removed method leaves no trace in the output.
            Assert.DoesNotContain("Paint", stLm);
        }
    }
}

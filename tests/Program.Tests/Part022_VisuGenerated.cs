using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 022 VisuGenerated: its type-node collector ({A7420CE9}, the one a generated visualization's code asks
    /// for) turns the description trees of a visualization's elements into the assignments that the generated
    /// element calls get: the rectangle's fill colour, animated from a GVL variable, as an update assignment
    /// naming the variable, and the text element's text as an initialize assignment. No part generates
    /// visualization code, so GeneratedVisu below does what that code does: it hands 022 the visualization's
    /// create arguments and instance (with 022's visualization data) and collects; the variable is one of a GVL
    /// of the application, whose code is generated (stand-in compiler), so 022's online expression resolves it.
    /// The elements are made by 064's element creators ({C089B9CC}) from element types installed in 122's
    /// repository (a small element library of this test), and put into the visualization.
    /// </summary>
    public class Part022_VisuGenerated : IDisposable
    {
        static readonly Guid VisualObjectFactory = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");
        static readonly Guid TypeNodeCollector = new Guid("{A7420CE9-92D6-4820-9FFB-7546130B34A7}");
        static readonly Guid DynamicArrayProcessor = new Guid("{E8C08507-531D-4659-96E6-BB46C8E8AD81}");
        static readonly Guid VisualizationNodeProcessor = new Guid("{FA678BD1-F67D-4017-91E2-E656A584EC72}");
        static readonly Guid VisualizationData = new Guid("{E5935BCE-6235-4547-B20C-888FB52A8F24}");
        static readonly Guid OnlineVarRefCreateArgumentsFactory = new Guid("{1E9011EE-880F-4362-81A5-3A06F7AF69B4}");
        static readonly Guid GvlFactory = new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}");

        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            if (_elements != null)
                Repository.Sources.RemoveRepositorySource(_elements, false);
            Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part022Libs':\n        librarymanager.remove_repository(r, False)\n");
            _p.Dispose();
            if (Directory.Exists(_stFolder))
                Directory.Delete(_stFolder, true);
        }

        /// <summary>A GVL under the application declaring the variables.</summary>
        void AddGvl(string stDeclaration)
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(GvlFactory);
            Guid gvl = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, _p.Application, Guid.NewGuid(), factory.Create(), "GVL", -1);
            factory.ObjectCreated(_p.Project.Handle, gvl);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, gvl);
            ((ITextVarDeclObject)mo.Object.GetType().GetProperty("Interface").GetValue(mo.Object, null)).TextDocument.Text = stDeclaration;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        static readonly Guid InterfaceFactory = new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}");
        static readonly Guid VisualElemCreatorFactory = new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}");
        const string ElementLibrary = "Part022Elems, 3.5.0.0 (ACME)";

        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part022_" + Guid.NewGuid().ToString("N"));
        IRepositorySource _elements;

        static IVisualElementRepository Repository
        {
            get { return (IVisualElementRepository)SystemInstances.Get(typeof(IVisualElementRepository).FullName); }
        }

        /// <summary>A library project at the path (title, company, version 3.5.0.0, the script lines given for it) with the POUs given.</summary>
        static void Library(string stPath, string stTitle, string stCompany, string stScript, params string[] pous)
        {
            Part018_ScriptDriverLibMan.RunScript("lib = projects.create(r'" + stPath + "', False)\n" +
                "pi = lib.get_project_info()\n" +
                "pi.title = '" + stTitle + "'\npi.company = '" + stCompany + "'\npi.version = System.Version('3.5.0.0')\n" +
                stScript + "lib.save()\nlib.close()\n");
            IProject lib = SystemInstances.Engine.Projects.OpenProject(stPath);
            for (int i = 0; i < pous.Length; i += 2)
            {
                bool bInterface = pous[i + 1].StartsWith("INTERFACE");
                string[] args = bInterface ? new[] { Guid.Empty.ToString(), pous[i + 1] } : new[] { Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, pous[i + 1], "0" };
                IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(bInterface ? InterfaceFactory : LanguageObjectProject.PouFactory);
                Guid guid = SystemInstances.ObjectMgr.AddObject(lib.Handle, Guid.Empty, Guid.NewGuid(), factory.Create(args), pous[i], -1);
                factory.ObjectCreated(lib.Handle, guid, args);
            }
            lib.Save();
            lib.Close();
        }

        /// <summary>
        /// Installs the rectangle (VisuFbElemSimple, its fill colour animated through a pointer to the colour variables)
        /// and the text element (VisuFbElemTextfield, its static text) from a small element library on the visual element
        /// base library, both in a library repository of this process, into a location of the element repository whose
        /// profile is made active (as part 122's test installs them with the repository tool).
        /// </summary>
        void InstallElements()
        {
            Directory.CreateDirectory(Path.Combine(_stFolder, "libraries"));
            Directory.CreateDirectory(Path.Combine(_stFolder, "elements"));
            ((PELTELOR.ElreVia.DeviceObject.IDeviceRepository)SystemInstances.Get(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceRepository).FullName)).ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "ConverterDevice.devdesc.xml"), null);
            string stBase = Path.Combine(_stFolder, "VisuElemBase.library");
            Library(stBase, "VisuElemBase", "System", string.Empty,
                "Visu_ElementInterface", "{attribute 'VisuElementInterface'}\n{attribute 'comment' := 'Version:1.0$NMaxUppercaseObfuscatingIdentifier:A$NMaxLowercaseObfuscatingIdentifier:a$N'}\nPROGRAM Visu_ElementInterface\n");
            Part018_ScriptDriverLibMan.RunScript("repo = librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "libraries") + "', 'Part022Libs', -1)\n" +
                "librarymanager.install_library(r'" + stBase + "', repo, True)\n");
            string stElements = Path.Combine(_stFolder, "Part022Elems.library");
            Library(stElements, "Part022Elems", "ACME",
                "pi.values['VisuBaseLibrariesAsUsed'] = ''\npi.values['VisuDoIecCodeConversion'] = True\n" +
                "lib.get_library_manager().add_library('VisuElemBase, 3.5.0.0 (System)')\n",
                "IVisualElement", "INTERFACE IVisualElement\n",
                "VisuFbColorPair", "FUNCTION_BLOCK VisuFbColorPair\nVAR_INPUT\n\t{attribute 'Animation'}\n\tdwFillColor : DWORD;\nEND_VAR\n",
                "VisuFbColors", "FUNCTION_BLOCK VisuFbColors\nVAR_INPUT\n\tNormalColors : VisuFbColorPair;\nEND_VAR\n",
                "VisuFbColorVariables", "FUNCTION_BLOCK VisuFbColorVariables\nVAR_INPUT\n\tColorVars : VisuFbColors;\nEND_VAR\n",
                "VisuFbStaticTexts", "FUNCTION_BLOCK VisuFbStaticTexts\nVAR_INPUT\n\tpstText : STRING;\nEND_VAR\n",
                "VisuFbElemSimple", "{attribute 'VisualElement'}\nFUNCTION_BLOCK VisuFbElemSimple IMPLEMENTS IVisualElement\nVAR_INPUT\n\t{attribute 'Animation'}\n\tm_pColorVariables : POINTER TO VisuFbColorVariables;\nEND_VAR\n",
                "VisuFbElemTextfield", "{attribute 'VisualElement'}\nFUNCTION_BLOCK VisuFbElemTextfield IMPLEMENTS IVisualElement\nVAR_INPUT\n\tm_StaticTexts : VisuFbStaticTexts;\nEND_VAR\n");
            Part018_ScriptDriverLibMan.RunScript("repo = [r for r in librarymanager.repositories if r.name == 'Part022Libs'][0]\n" +
                "librarymanager.install_library(r'" + stElements + "', repo, True)\n");

            _elements = Repository.Sources.AddRepositorySource("Part022", Path.Combine(_stFolder, "elements"), false);
            Repository.BeginUpdate();
            Repository.InstallElement(_elements, "Part022", ElementLibrary, ElementLibrary, "VisuFbElemSimple");
            Repository.InstallElement(_elements, "Part022", ElementLibrary, ElementLibrary, "VisuFbElemTextfield");
            Repository.EndUpdate();
            VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
            profiles.ActiveProfile = profiles.AvailableProfiles.Single(p => p.Name == "Part022");
        }

        /// <summary>An element made by part 064's creator of the type, with the creator's properties set as given.</summary>
        static IVisualElem Create(string stType, string stInstance, string stProperty, string stValue)
        {
            IVisualElemCreator creator = ((IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(VisualElemCreatorFactory)).CreateInstance(stType);
            creator.GetType().GetProperty(stProperty).SetValue(creator, stValue, null);
            return creator.CreateVisualElement(stInstance);
        }

        /// <summary>The visualization with the rectangle (fill colour variable) and the text element, as stored.</summary>
        IVisualElem[] Visualization(string stColorVariable, out Guid visu)
        {
            InstallElements();
            visu = _p.Add(VisualObjectFactory, _p.Application, "Visualization");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, visu);
            ((IVisualObject)mo.Object).VisualElemList.Add(Create("VisuFbElemSimple", "Rectangle", "ColorExpression", stColorVariable));
            ((IVisualObject)mo.Object).VisualElemList.Add(Create("VisuFbElemTextfield", "Text", "Text", "Hello"));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return ((IVisualObject)SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, visu).Object).VisualElemList.Cast<IVisualElem>().ToArray();
        }

        /// <summary>
        /// The example of generated visualization code: the create arguments and the visualization instance it
        /// passes to 022 (022's visualization data, the messages kept here), and its collection of an element's
        /// assignments.
        /// </summary>
        class GeneratedVisu : IVisualisationFactoryCreateArguments, IGeneratedVisualizationInstance, IVisuMessageManager
        {
            public readonly List<string> Errors = new List<string>();

            public GeneratedVisu(TaskProject p, Guid visu)
            {
                OnlineApplicationProjectHandle = VisuContainingProjectHandle = p.Project.Handle;
                VisualObject = visu;
                OnlineApplication = VisuSearchApplication = p.Application;
                IOnlineVarRefCreateArgumentsFactory factory = (IOnlineVarRefCreateArgumentsFactory)ComponentManager.Singleton.CreateInstance(OnlineVarRefCreateArgumentsFactory);
                factory.Initialize(p.Application);
                IVisualizationData data = (IVisualizationData)ComponentManager.Singleton.CreateInstance(Part022_VisuGenerated.VisualizationData);
                ((IVisualizationData5)data).SetOnlineVarRefCreateArgumentsFactory(factory);
                VisualizationData = data;
            }

            public void Collect(ITypeNodeTree element, int iPosition, out IAssignment[] init, out IUpdateAssignment[] update)
            {
                ITypeNodeCollector2 collector = (ITypeNodeCollector2)ComponentManager.Singleton.CreateInstance(TypeNodeCollector);
                IDynamicArrayProcessorDelegate arrays = (IDynamicArrayProcessorDelegate)ComponentManager.Singleton.CreateInstance(DynamicArrayProcessor);
                arrays.Initialize(this);
                IVisualizationNodeProcessorDelegate frames = (IVisualizationNodeProcessorDelegate)ComponentManager.Singleton.CreateInstance(VisualizationNodeProcessor);
                collector.Initialize(this, null, null, arrays, frames, null);
                collector.CollectAssignments(element, iPosition, out init, out update);
            }

            public int OnlineApplicationProjectHandle { get; private set; }
            public int VisuContainingProjectHandle { get; private set; }
            public Guid VisualObject { get; private set; }
            public Guid OnlineApplication { get; private set; }
            public Guid VisuSearchApplication { get; private set; }
            public IGeneratedVisualizationInstance VisualizationInstance { get { return this; } }
            public IGeneratedElementObjectFactory ElementObjectFactory { get { return null; } }
            public IGeneratedAssemblyObjectFactory AssemblyObjectFactory { get { return null; } }
            public IEnumValueLookup EnumValueLookup { get { return null; } }
            public IGlobalContext GlobalContext { get { return null; } }
            public IVisuOnlineManager VisuOnlineManager { get { return null; } }
            public IVisuMessageManager VisuMessageManager { get { return this; } }

            public IEventQueue EventQueue { get { return null; } }
            public IRequiredExternalMethods ExternalMethods { get { return null; } }
            public IVisuManagerBase VisuManager { get { return null; } }
            public IGeneratedPaintResult PaintResult { get { return null; } }
            public IVisualizationData VisualizationData { get; set; }
            public uint ClientId { get { return 0; } }
            public void CyclicCall() { }
            public event LogMessageEventHandler LoggedMessage { add { } remove { } }

            public void Initialize(int iProjectHandle, Guid gdVisualObject) { }
            public void SetCurrentVisualization(IVisualisationIEC visualization) { }
            public void RemoveCurrentVisualization() { }
            public void AddError(string stErrMsg, long lSourcePosition) { Errors.Add(stErrMsg); }
            public void AddWarning(string stMsg, long lSourcePosition) { }
            public bool Filter { set { } }
        }

        [Fact]
        public void CollectorsGiveTheRectanglesUpdateAssignmentAndTheTextElementsText()
        {
            AddGvl("VAR_GLOBAL\n\tdwFillColor : DWORD;\nEND_VAR\n");
            Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(_p.Application, false, false));
            Guid visu;
            IVisualElem[] elements = Visualization("GVL.dwFillColor", out visu);
            Assert.Equal(new[] { "VisuFbElemSimple", "VisuFbElemTextfield" }, elements.Select(e => e.TypeName).ToArray());
            GeneratedVisu generated = new GeneratedVisu(_p, visu);

            IAssignment[] init;
            IUpdateAssignment[] update;
            generated.Collect(elements[0].DescriptionTree, 0, out init, out update);
            IUpdateAssignment color = Assert.Single(update);
            Assert.Equal("m_pColorVariables..ColorVars.NormalColors.dwFillColor", color.CompletePath);
            Assert.Equal("GVL.dwFillColor", color.Value);
            Assert.Empty(init);
            Assert.Empty(generated.Errors);

            generated.Collect(elements[1].DescriptionTree, 1, out init, out update);
            IAssignment text = Assert.Single(init);
            Assert.Equal("m_StaticTexts.pstText", text.CompletePath);
            Assert.Equal("Hello", text.Value);
            Assert.Empty(update);
        }

        [Fact]
        public void AnUndeclaredColorVariableIsReported()
        {
            AddGvl("VAR_GLOBAL\n\tdwFillColor : DWORD;\nEND_VAR\n");
            Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(_p.Application, false, false));
            Guid visu;
            IVisualElem[] elements = Visualization("GVL.dwLineColor", out visu);
            GeneratedVisu generated = new GeneratedVisu(_p, visu);

            IAssignment[] init;
            IUpdateAssignment[] update;
            generated.Collect(elements[0].DescriptionTree, 0, out init, out update);

            Assert.Equal("GVL.dwLineColor", Assert.Single(update).Value);
            Assert.Contains("GVL.dwLineColor", Assert.Single(generated.Errors));
        }
    }
}

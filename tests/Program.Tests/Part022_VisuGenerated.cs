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
    /// repository (the sample element library of bin/Data/VisualElements), and put into the visualization.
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
            _p.Dispose();
            Part137_VisualEditor.Elements.Uninstall(_stFolder, "Part022", _elements);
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

        static readonly Guid VisualElemCreatorFactory = new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}");

        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part022_" + Guid.NewGuid().ToString("N"));
        IRepositorySource _elements;

        /// <summary>
        /// Installs the rectangle (VisuFbElemSimple, its fill colour animated through a pointer to the colour variables)
        /// and the text element (VisuFbElemTextfield, its static text) of the sample element library into a location of
        /// the element repository whose profile is made active.
        /// </summary>
        void InstallElements()
        {
            _elements = Part137_VisualEditor.Elements.Install(_stFolder, "Part022", "VisuFbElemSimple", "VisuFbElemTextfield");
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

            public ITypeNodeCollector3 Collector()
            {
                ITypeNodeCollector3 collector = (ITypeNodeCollector3)ComponentManager.Singleton.CreateInstance(TypeNodeCollector);
                IDynamicArrayProcessorDelegate arrays = (IDynamicArrayProcessorDelegate)ComponentManager.Singleton.CreateInstance(DynamicArrayProcessor);
                arrays.Initialize(this);
                IVisualizationNodeProcessorDelegate frames = (IVisualizationNodeProcessorDelegate)ComponentManager.Singleton.CreateInstance(VisualizationNodeProcessor);
                collector.Initialize(this, null, null, arrays, frames, null);
                return collector;
            }

            public void Collect(ITypeNodeTree element, int iPosition, out IAssignment[] init, out IUpdateAssignment[] update)
            {
                Collector().CollectAssignments(element, iPosition, out init, out update);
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
            // The rectangle's static position and colours are initialized.
            Assert.All(init, assignment => Assert.StartsWith("m_Static", assignment.CompletePath));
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

        /// <summary>Collected without a cache of the visualization's elements, the text element's text made an attached
        /// element instance is skipped, not reported as an instance not found.</summary>
        [Fact]
        public void WithoutACacheAnAttachedElementInstanceIsSkipped()
        {
            Guid visu;
            IVisualElem text = Visualization("GVL.dwFillColor", out visu)[1];
            GeneratedVisu generated = new GeneratedVisu(_p, visu);
            ITypeNodeCollector3 collector = generated.Collector();
            Type type = collector.GetType().Assembly.GetType("PELTELOR.ElreVia.VisuGenerated.VisualElement.VisualElement");
            IVisualisationElement element = (IVisualisationElement)Activator.CreateInstance(type, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { text }, null);
            ITypeNode texts = ((ITypeNodeTree)type.GetProperty("DescriptionTree", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(element)).TypeNodes.Single(n => n.Name == "m_StaticTexts");
            var attributes = (PELTELOR.ElreVia.VisualElem.TypeNodeAttributes)Enumerable.Range(0, texts.ChildCount).Select(texts.GetChild).Single(n => n.Name == "pstText").Attributes;
            attributes.AddAttribute("AttachedInstanceType", "VisuFbElemSimple");
            attributes.AddAttribute("AttachedInstanceVariable", "pstText");
            attributes.AddAttribute("EditorType", "AttachedElementInstance");

            collector.CollectAssignments(element, null, null);

            Assert.Empty(generated.Errors);
        }

        [Fact]
        public void ALocalVariableWrittenWithTheValueItHoldsTellsNoChange()
        {
            // a visualization's local variable (an INT parameter of a dialog) set to 5 twice: one change
            object variable = ComponentManager.Singleton.CreateInstance(new Guid("{D6BC57C4-08CE-4564-A14B-9E23C2C325C8}"));
            ((ILocalVisualizationVariable)variable).Initialize("x", TypeClass.Int);
            int nChanges = 0;
            variable.GetType().GetEvent("Changed").AddEventHandler(variable, (EventHandler)((s, e) => nChanges++));
            ((IVisuOnlineVariable)variable).WriteValue((short)5, null);
            ((IVisuOnlineVariable)variable).WriteValue((short)5, null);
            Assert.Equal(1, nChanges);
        }
    }
}

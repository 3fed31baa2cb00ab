using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ApplicationComposerDeviceDiagnosis;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;
using Xunit;
using IRepositorySource = PELTELOR.ElreVia.VisualElemRepository.IRepositorySource;

namespace Program.Tests
{
    /// <summary>
    /// Part 053, the device diagnosis generator of the application composer: the composer's generate run
    /// (stand-in in stubs/Composer) runs it with the settings its editor saved; for a module instance of
    /// "DeviceDiagnosis" each device gets a copy of the template the settings name for it, and the
    /// instance's page (a copy of the page template) shows them in frames linked by lines.
    /// </summary>
    public class Part053_DeviceDiagnosis : IDisposable
    {
        static readonly Guid VisualObjectFactory = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");
        static readonly Guid Generate = new Guid("{7E3C1F4A-9B52-4D8E-A0C6-3F1B2D5E8A71}");
        static readonly Guid ReadModuleDecls = new Guid("{32B0EB92-CE70-43b8-83D8-1AEACD8181E2}");
        static readonly Guid InsertDevice = new Guid("{99c26731-71f6-42cd-8184-434991a5bbc2}");
        static readonly Guid ElemFactory = new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}");

        readonly TaskProject _p = new TaskProject();
        readonly string _stModules = Path.Combine(Path.GetTempPath(), "part053_" + Guid.NewGuid().ToString("N"));
        readonly IModuleInstance _instance;

        public Part053_DeviceDiagnosis()
        {
            Directory.CreateDirectory(_stModules);
            File.WriteAllText(Path.Combine(_stModules, "DeviceDiagnosis.module"),
                "MODULE DeviceDiagnosis IMPLEMENTED_BY FB_DeviceDiagnosis\r\nSEC Toplevel\r\n    GVLName := 'GVL_DDG';\r\nEND_SEC\r\n");
            Run(ReadModuleDecls, _stModules);
            foreach (string stDevice in new[] { "TestModbusTcpMaster", "TestModbusTcpSlave" })
                ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stDevice + ".devdesc.xml"), null);
            Run(InsertDevice, _p.Project.Handle.ToString(), Find("PLC").ToString(), "0", "88", "0000 0088", "1.0.0.0", "Master");
            Run(InsertDevice, _p.Project.Handle.ToString(), Find("Master").ToString(), "0", "115", "0000 0073", "3.5.1.0", "Slave");
            Guid gdInstance = ((IModuleHelpers2)new ComposerHelper()).AddToplevelModule("Diag", ComposerHelper.Repository.Find("DeviceDiagnosis"));
            _instance = _p.Read<IModuleInstance>(gdInstance);
        }

        public void Dispose()
        {
            _p.Dispose();
            Directory.Delete(_stModules, true);
        }

        static void Run(Guid command, params string[] arguments)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(command, arguments);
        }

        Guid Find(string stName)
        {
            return SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, stName).Single();
        }

        /// <summary>A visualization under the Application with the background colour given.</summary>
        void AddTemplate(string stName, int nBackgroundColor)
        {
            Guid visu = _p.Add(VisualObjectFactory, _p.Application, stName);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, visu);
            ((IVisualElemList3)((IVisualObject)mo.Object).VisualElemList).Background.BackgroundColor = nBackgroundColor;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        int BackgroundOf(string stVisu)
        {
            return ((IVisualElemList3)_p.Read<IVisualObject>(Find(stVisu)).VisualElemList).Background.BackgroundColor;
        }

        /// <summary>Picks the template in the editor's box from the visualizations it offers (the input assistant's
        /// categories); one not offered leaves the box as it was.</summary>
        static void Choose(IGeneratorSettingsEditor editor, string stBox, string stVisu)
        {
            ComboBox cb = (ComboBox)editor.Control.Controls.Find(stBox, true).Single();
            cb.SelectedIndex = cb.Items.IndexOf(stVisu);
        }

        Generator GenerateWith(string stPageTemplate)
        {
            GeneratorFactory factory = ComposerHelper.Extensions.SelectMany(e => e.GeneratorFactories).OfType<GeneratorFactory>().Single();
            IGeneratorSettingsEditor editor = factory.CreateSettingsEditor();
            // The composer's settings dialog follows the editor's validity.
            editor.OnValidityChanged += (sender, e) => { };
            editor.Initialize(GenerateCommand.GetGeneratorSettings(_p.Project.Handle, factory));
            Choose(editor, "m_cbDDGVisu", stPageTemplate);
            Choose(editor, "m_cbPLCTemp", "PlcDiag");
            Choose(editor, "m_cbParentDevTemp", "ParentDiag");
            Choose(editor, "m_cbChildDevTemp", "SlaveDiag");
            GenerateCommand.SetGeneratorSettings(_p.Project.Handle, factory, editor.Save());
            Run(Generate);
            return GenerateCommand.LastGenerators.OfType<Generator>().Single();
        }

        /// <summary>
        /// Installs the element types the page needs, the frame and the line, of the sample element library; this
        /// process then uses its location with its profile active.
        /// </summary>
        IRepositorySource InstallElements()
        {
            IRepositorySource source = Part137_VisualEditor.Elements.Install(Path.Combine(_stModules, "visu"), "Part053", "VisuFbFrame", "VisuFbElemLine");
            VisualProfileManager profiles = (VisualProfileManager)SystemInstances.Get(typeof(IVisualizationProfileManager).FullName);
            profiles.ActiveProfile = profiles.AvailableProfiles.Single(p => p.Name == "Part053");
            return source;
        }

        [Fact]
        public void GeneratingForDevicesOnThreeLevelsCreatesTheirDiagnosisVisualizationsFromTheTemplatesTheSettingsName()
        {
            _p.Project.ActiveApplication = _p.Application;
            AddTemplate("DDGPage", 0x0000FF);
            AddTemplate("PlcDiag", 0xFF0000);
            AddTemplate("ParentDiag", 0xFFFF00);
            AddTemplate("SlaveDiag", 0x00FF00);
            IRepositorySource source = InstallElements();
            try
            {
                // The page template's line, which links a device's frame to its parent's.
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, Find("DDGPage"));
                IVisualElemCreatorFactory elements = (IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(ElemFactory);
                ((IVisualObject)mo.Object).VisualElemList.Add(elements.CreateInstance("VisuFbElemLine").CreateVisualElement("DDGLine"));
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                Generator generator = GenerateWith("DDGPage");

                Assert.Empty(generator.Messages);
                Assert.Equal(0xFF0000, BackgroundOf("PLC_DDG"));
                Assert.Equal(0xFFFF00, BackgroundOf("Master_DDG"));
                Assert.Equal(0x00FF00, BackgroundOf("Slave_DDG"));
                // The instance's page: a copy of the page template with a frame for each device and a line to its parent's, each in its place.
                IVisualObject page;
                bool bResize;
                Assert.True(new VisuExtender().GetPageVisuForInstance(_instance, out page, out bResize));
                Assert.Equal(0x0000FF, ((IVisualElemList3)page.VisualElemList).Background.BackgroundColor);
                Assert.Equal(new[] { "PLC:VisuFbFrame", "Master:VisuFbFrame", "Line:VisuFbElemLine", "Slave:VisuFbFrame", "Line_1:VisuFbElemLine" }, page.VisualElemList.Cast<IVisualElem>().Select(e => e.InstanceName + ":" + e.TypeName).ToArray());
                System.Drawing.Rectangle[] lines = page.VisualElemList.Cast<IVisualElem>().Where(e => e.TypeName == "VisuFbElemLine")
                    .Select(e => { System.Drawing.Rectangle r = System.Drawing.Rectangle.Empty; e.GetRect(ref r, false, true); return r; }).ToArray();
                Assert.NotEqual(lines[0], lines[1]);
            }
            finally
            {
                Part137_VisualEditor.Elements.Uninstall(Path.Combine(_stModules, "visu"), "Part053", source);
            }
        }

        [Fact]
        public void MissingTemplateIsReportedAndNothingIsGenerated()
        {
            _p.Project.ActiveApplication = _p.Application;
            AddTemplate("PlcDiag", 0xFF0000);
            AddTemplate("ParentDiag", 0xFFFF00);
            AddTemplate("SlaveDiag", 0x00FF00);

            Generator generator = GenerateWith("DDGPage");

            Assert.Equal(new[] { "The templates were not found: AC_DD.DDGVisuTemp" }, generator.Messages.ToArray());
            Assert.Empty(SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, "PLC_DDG"));
        }
    }
}

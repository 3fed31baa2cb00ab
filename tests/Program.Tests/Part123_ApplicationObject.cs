/*
 * Tests for the Application object under a PLC's Plc Logic. Each test starts the platform, imports
 * two device descriptions and creates a primary project in its own temporary folder; Dispose
 * closes every open project and deletes that folder. The tests add PLCs through the Add Device
 * command and find objects by name among a parent's sub-objects. They check which entries Add
 * Object offers for a selected node, or edit the Properties dialog, save, reopen the project and
 * read the stored settings back.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

namespace Program.Tests
{
    // Part 123 ApplicationObject: the Application under a PLC's Plc Logic, offered by Add Object as far
    // as the target allows, and its property pages in the platform's Properties dialog.
    public class Part123_ApplicationObject : IDisposable
    {
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        static readonly Guid AddObjectList = new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}");
        static readonly Guid DevicesView = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");

        /// <summary>
        /// Each test instance gets a fresh folder named with 32 hex digits, so projects of
        /// different tests never share a path.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p123_" + Guid.NewGuid().ToString("N"));
        readonly IProject _project;

        public Part123_ApplicationObject()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            // Both descriptions are imported before the project exists, because AddPlc refers to
            // them by the ids "1000 0001" and "1000 0002".
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            foreach (string stFile in new[] { "TestPlc", "TestPlcSingleApp" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Applications", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // This includes the project reopened by the properties test, which closes _project
            // itself; the folder is then deleted recursively.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>Adds a PLC of the test description as Add Device does; its Plc Logic.</summary>
        Guid AddPlc(string stName, string stId)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", stId, "1.0.0.0", stName);
            // Single throws if no object or more than one carries the name, so each test gives its
            // PLCs distinct names.
            return Child(SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single(), "Plc Logic");
        }

        Guid Child(Guid parent, string stName)
        {
            // Matches by the stub's Name among direct sub-objects only; zero or duplicate matches
            // throw.
            return SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, parent).SubObjectGuids
                .Single(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, g).Name == stName);
        }

        /// <summary>The entries of Add Object with the node selected, as its menu lists them.</summary>
        string[] AddObjectEntries(Guid selected)
        {
            // The selection is set before the list command is created, because the entries are
            // expected to follow the selected node.
            _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, DevicesView).GetNode(selected) };
            return ((IListCommand)ComponentManager.Singleton.CreateInstance(AddObjectList)).Subcommands;
        }

        [Fact]
        public void AddObjectUnderPlcLogicOffersApplicationUpToTheTargetsNumberOfApps()
        {
            Guid plcLogic = AddPlc("PLC", "1000 0001");
            Guid singleAppLogic = AddPlc("Single", "1000 0002");

            // AddPlc already leaves one Application under Plc Logic (see the properties test), so
            // this target must still have room for another.
            Assert.Contains("Application...", AddObjectEntries(plcLogic));
            // The single-application target's only slot is already filled by the Application that
            // comes with the PLC.
            Assert.DoesNotContain("Application...", AddObjectEntries(singleAppLogic));
        }

        [Fact]
        public void ApplicationAddedByItsFactoryFillsTheTargetAndTakesTheTargetsDefaults()
        {
            Guid plcLogic = AddPlc("PLC", "1000 0001");
            IObjectFactory factory = SystemInstances.ObjectMgr.ObjectFactoryManager.Factories.OfType<ApplicationObjectFactory>().Single();

            // as Add Object adds it: create, add under the selected node, tell the factory
            Guid app2 = SystemInstances.ObjectMgr.AddObject(_project.Handle, plcLogic, Guid.NewGuid(), factory.Create(), "App2", -1);
            // Called after AddObject, in the order Add Object uses, so the factory can apply the
            // target's defaults to the stored object.
            factory.ObjectCreated(_project.Handle, app2);

            ApplicationObject application = (ApplicationObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, app2).Object;
            Assert.True(application.DownloadApplicationContent);
            Assert.Equal(plcLogic, SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, app2).ParentObjectGuid);
            // With App2 added, the PLC target has no room left, so the entry disappears.
            Assert.DoesNotContain("Application...", AddObjectEntries(plcLogic));
        }

        static T Find<T>(Control page, string stName) where T : Control
        {
            // The search descends into nested containers, and exactly one control may have the
            // name.
            return (T)page.Controls.Find(stName, true).Single();
        }

        [Fact]
        public void BootApplicationAndHeapSizeSetInPropertiesStayAfterReopening()
        {
            Guid app = Child(AddPlc("PLC", "1000 0001"), "Application");

            using (PropertiesDialog dialog = new PropertiesDialog(_project.Handle, app))
            {
                dialog.Show();
                Control boot = dialog.Pages.OfType<BootProjectProperties>().Single();
                Control build = dialog.Pages.OfType<DynamicMemorySettings>().Single();
                // CreateBootApplicationOnDownload is never set here, so the assertion at 122
                // expects it to be on by default.
                Find<CheckBox>(boot, "_checkOnOnlineChange").Checked = true;
                Find<CheckBox>(boot, "_checkReminder").Checked = false;
                Find<CheckBox>(build, "_cbSupport").Checked = true;
                // 131072 is 128 × 1024 and is read back as an integer at 125.
                Find<TextBox>(build, "_tbSize").Text = "131072";
                ((Button)dialog.AcceptButton).PerformClick();
                // An OK result shows the accept path ran, which is what writes the page values to
                // the object.
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            // The path is read before Close so the project can be reopened from it afterwards.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();

            // The reopened project has its own handle, but the object Guid survives saving, so app
            // still identifies the Application.
            IProject reopened = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            ApplicationObject application = (ApplicationObject)SystemInstances.ObjectMgr.GetObjectToRead(reopened.Handle, app).Object;
            IBootApplicationSettings boot2 = application.BootApplicationSettings;
            Assert.True(boot2.CreateBootApplicationOnDownload);
            Assert.True(boot2.CreateBootApplicationOnOnlineChange);
            Assert.False(boot2.RemindBootApplicationOnProjectClose);
            Assert.Equal(131072, application.SizeForDynamicMemory);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests
{
    public class ThrowAway78
    {
        readonly ITestOutputHelper _out;
        public ThrowAway78(ITestOutputHelper o) { _out = o; }
        [Fact]
        public void Repro()
        {
            Platform.Start();
            string stFolder = Path.Combine(Path.GetTempPath(), "ta78_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestMotionPlc.devdesc.xml"), null);
            IProject project = SystemInstances.Engine.Projects.CreateProject(stFolder, "Cams", ProjectAttributes.Primary);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}"),
                project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4102", "1006 0001", "1.0.0.0", "Motion");
            Guid app = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "Application").Single();
            MessageRecorder rec = (MessageRecorder)SystemInstances.Engine.MessageService;
            rec.Errors.Clear();
            MainFrame frame = new MainFrame();
            SystemInstances.Engine.Frame = frame;
            frame.Show();
            project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(project.Handle, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")).GetNode(app) };
            string[] subs = ((PELTELOR.ElreVia.Core.Commands.IListCommand)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}"))).Subcommands;
            _out.WriteLine("subs " + string.Join(",", subs));
            EditorFrame.Pump();
            _out.WriteLine("errs after menu: " + string.Join("|", rec.Errors));
            IObjectFactory factory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{9EA20181-797F-4230-BF5B-53D2E2B7932E}"));
            Guid cam = SystemInstances.ObjectMgr.AddObject(project.Handle, app, Guid.NewGuid(), factory.Create(), "Cam1", -1);
            factory.ObjectCreated(project.Handle, cam);
            _out.WriteLine("errs after create: " + string.Join("|", rec.Errors));
            try {
            IEditorView view = frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, cam), Guid.Empty, null);
            EditorFrame.Pump();
            _out.WriteLine("view " + view);
            } catch (Exception e) { _out.WriteLine("EXC open " + e); }
            _out.WriteLine("errs after open: " + string.Join("|", rec.Errors));
            ApplicationObject ao = (ApplicationObject)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, app).Object;
            _out.WriteLine("size " + ao.SizeForDynamicMemory);
            try { ao.GetLanguageModel(); } catch (Exception e) { _out.WriteLine("EXC " + e); }
            foreach (string s in rec.Errors) _out.WriteLine("ERR " + s);
            SystemInstances.Engine.Frame = null; frame.Dispose(); project.Close();
            Assert.True(false, "size " + ao.SizeForDynamicMemory + " errs: " + string.Join("|", rec.Errors));
        }
    }
}

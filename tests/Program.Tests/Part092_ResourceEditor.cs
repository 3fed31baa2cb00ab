/*
 * Checks that the resource object editor, created through the view factory chosen for resource
 * objects, scans a gateway and keeps a device listed after its address changes. Each test gets its
 * own temporary project folder, and the constructor swaps a message recorder in for the engine's
 * message service. Dispose closes the open projects, puts the earlier service back and deletes the
 * folder. The scan test needs a shown main frame and a message pump after the click before the
 * network model holds the result. The form's private members are read by reflection through
 * Member.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ResourceEditor;
using PELTELOR.ElreVia.ResourceObject;
using Xunit;

namespace Program.Tests
{
    // Part 092 ResourceEditor: the editor of resource objects (030), opened as the program opens it (the
    // default editor view factory of the object's type, a modal view); its Scan Network button scans the
    // selected gateway of the stand-in GWClient library (stubs/native/GWClient.c).
    public class Part092_ResourceEditor : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so every test instance gets a fresh
        /// folder name; Dispose deletes it recursively.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p092_" + Guid.NewGuid().ToString("N"));
        readonly MessageRecorder _messages = new MessageRecorder();
        /// <summary>
        /// Kept so Dispose can restore it; otherwise later tests would keep reporting into this
        /// recorder.
        /// </summary>
        readonly IMessageService _original;

        public Part092_ResourceEditor()
        {
            // The platform is started before SystemInstances.Engine is read.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            _original = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
        }

        public void Dispose()
        {
            // Projects are closed first because CreateProject placed them inside the folder
            // deleted below.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            ((IEngine2)SystemInstances.Engine).SetMessageService(_original);
            Directory.Delete(_stFolder, true);
        }

        /// <summary>
        /// Looks for a field of the object's runtime type first and falls back to a property; both
        /// public and non-public instance members are searched.
        /// </summary>
        static object Member(object target, string stName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo field = target.GetType().GetField(stName, flags);
            return field != null ? field.GetValue(target) : target.GetType().GetProperty(stName, flags).GetValue(target, null);
        }

        [Fact]
        public void ScanNetworkFindsTheStandInDeviceAndMakesTheResourcesPathActive()
        {
            // This test never removes its gateway, so it is added only when missing; a second run
            // in the same process finds it already there.
            IGatewayDriver driver = SystemInstances.OnlineMgr.GetGatewayDrivers()[0];
            if (SystemInstances.OnlineMgr.GetGateway("Gateway-092") == null)
                SystemInstances.OnlineMgr.AddGateway("Gateway-092", driver.DriverGuid, driver.CreateParams());

            // A resource whose stored network path names the stand-in device behind that gateway.
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Res");
            Guid guid = SystemInstances.ObjectMgr.AddObject(project.Handle, Guid.Empty, Guid.NewGuid(),
                (IObject)ComponentManager.Singleton.CreateInstance(PELTELOR.ElreVia.ResourceObject.ResourceObject.TypeGuid), "Resource", -1);
            // The object is taken for modification, its network path is set, and SetObject stores
            // the change.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, guid);
            ((PELTELOR.ElreVia.ResourceObject.ResourceObject)mo.Object).SetNetworkPath("Gateway-092", "0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // The main window: the online manager hands the gateway's results to its primary thread.
            MainFrame frame = new MainFrame();
            // Reset to null in the finally block so no later test sees a disposed frame.
            SystemInstances.Engine.Frame = frame;
            frame.Show();
            try
            {
            // An empty type array asks for the default editor factory of the resource object type
            // alone.
            Guid factoryGuid = frame.ViewFactoryManager.GetDefaultEditorViewFactory(typeof(PELTELOR.ElreVia.ResourceObject.ResourceObject), new Type[0]);
            IModalEditorViewFactory factory = Assert.IsType<ResourceEditorFactory>(ComponentManager.Singleton.CreateInstance(factoryGuid));
            using (ResourceEditorForm form = Assert.IsType<ResourceEditorForm>(factory.Create()))
            {
                // SetObject has to come before Reload, which fills the network model from the
                // object.
                form.SetObject(project.Handle, guid);
                form.Reload();
                form.Show();
                NetworkModel model = (NetworkModel)Member(form, "_networkModel");
                GatewayNetworkNode gateway = model.FindGateway("Gateway-092");
                Assert.NotNull(gateway);
                // The stored path names device 0001, yet no device node exists until the scan.
                Assert.Null(model.ActiveDeviceNode);

                // The selection is set through the non-public property so that the scan targets
                // this gateway.
                form.GetType().GetProperty("SelectedNetworkNode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, gateway, null);
                Button scan = (Button)Member(form, "_scanNetworkButton");
                Assert.True(scan.Enabled);
                // Under Mono too (its default font scales the form) the buttons stay inside their page.
                Assert.True(scan.Parent.ClientRectangle.Contains(scan.Bounds), scan.Bounds + " outside " + scan.Parent.ClientRectangle);
                scan.PerformClick();
                // Without the pump, the gateway's results would still sit in the queue when the
                // asserts run.
                EditorFrame.Pump();

                Assert.True(_messages.Errors.Count == 0, string.Join("\n", _messages.Errors));
                DeviceNetworkNode device = Assert.IsType<DeviceNetworkNode>(Assert.Single(gateway.Children));
                Assert.Equal("0001", device.DeviceAddress.ToString());
                // The scanned device matches the stored path "0001", so it becomes the active
                // node.
                Assert.Same(device, model.ActiveDeviceNode);
            }
            }
            finally
            {
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
            }
        }

        [Fact]
        public void ADeviceGivenANewAddressIsStillListedWhenTheEditorIsFilledAgain()
        {
            IGatewayDriver driver = SystemInstances.OnlineMgr.GetGatewayDrivers()[0];
            // Added unconditionally and removed in finally, so the name is free again on the next
            // run.
            SystemInstances.OnlineMgr.AddGateway("Gateway-092-Edit", driver.DriverGuid, driver.CreateParams());
            try
            {
                IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Res");
                Guid guid = SystemInstances.ObjectMgr.AddObject(project.Handle, Guid.Empty, Guid.NewGuid(),
                    (IObject)ComponentManager.Singleton.CreateInstance(PELTELOR.ElreVia.ResourceObject.ResourceObject.TypeGuid), "Resource", -1);
                // The factory is built directly and no main frame is shown, because only the
                // network model is used.
                using (ResourceEditorForm form = Assert.IsType<ResourceEditorForm>(new ResourceEditorFactory().Create()))
                {
                    form.SetObject(project.Handle, guid);
                    form.Reload();
                    NetworkModel model = (NetworkModel)Member(form, "_networkModel");
                    GatewayNetworkNode gateway = model.FindGateway("Gateway-092-Edit");
                    DeviceNetworkNode device = model.AddDevice(gateway, "0002", "Drive");

                    // What the Edit Device dialog's OK does with a new address.
                    model.ChangeDeviceDescription(device, SystemInstances.OnlineMgr.CreateTargetDescription(
                        driver.CreateDeviceAddress("0003"), driver.CreateDeviceAddress(""), "Drive"));
                    // Rebuild refills the model; the device must still be the gateway's single
                    // child, now at address 0003 rather than 0002.
                    model.Rebuild();

                    DeviceNetworkNode listed = Assert.IsType<DeviceNetworkNode>(Assert.Single(model.FindGateway("Gateway-092-Edit").Children));
                    Assert.Equal("0003", listed.DeviceAddress.ToString());
                }
            }
            finally
            {
                SystemInstances.OnlineMgr.RemoveGateway("Gateway-092-Edit");
            }
        }
    }
}

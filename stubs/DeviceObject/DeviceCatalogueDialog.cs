// Part of the stand-in for the platform: the dialog of the device commands (Add, Insert, Plug and Update
// Device): the device catalogue of the device repository (IDeviceCatalogue of part 154, created by its
// TypeGuid), filtered for the place of the device, and the name of the new device.
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public class DeviceCatalogueDialog : Form
    {
        private static readonly Guid GUID_DEVICECATALOGUE = new Guid("{4BB6CA9B-E6CF-4e9e-A78F-FABEA0310516}");

        private readonly IDeviceCatalogue _catalogue;
        private readonly TextBox _name = new TextBox();

        /// <summary>interfaces: only the devices with a child connector of one of them (null: the
        /// controllers); bWithName: the new device's name is asked too.</summary>
        public DeviceCatalogueDialog(string stTitle, AddDeviceContext context, string[] interfaces, bool bWithName)
        {
            _catalogue = ComponentManager.Singleton.GetPlugInType(GUID_DEVICECATALOGUE) == null ? null
                : ComponentManager.Singleton.CreateInstance(GUID_DEVICECATALOGUE) as IDeviceCatalogue;
            if (_catalogue == null)
                throw new InvalidOperationException("No device catalogue is loaded.");
            Text = stTitle;
            Width = 640;
            Height = 520;
            StartPosition = FormStartPosition.CenterParent;
            if (_catalogue is IDeviceCatalogue6)
                ((IDeviceCatalogue6)_catalogue).AddDeviceContext = context;
            _catalogue.Filter = interfaces == null ? _catalogue.CreatePLCFilter() : _catalogue.CreateChildConnectorFilter(interfaces);
            _catalogue.SelectionChanged += OnSelectionChanged;

            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // OK carries no DialogResult (Mono closes a modal form as soon as a button sets it): a name that the
            // device's own rule refuses, or that a device of the parent's PLC has, is told and the dialog stays open, as Add
            // Object does.
            Button ok = new Button { Text = stTitle, Width = 120 };
            ok.Click += (s, e) =>
            {
                if (bWithName && SelectedDevice != null && !new DeviceObject(SelectedDevice.DeviceIdentification).CheckName(DeviceName))
                    SystemInstances.Engine.MessageService.Error(new ObjectNameInvalidException(0, Guid.Empty, DeviceName).Message);
                else if (bWithName && SelectedDevice != null && IsNameTaken())
                    SystemInstances.Engine.MessageService.Error(new ObjectNameNotUniqueException(0, Guid.Empty, DeviceName).Message);
                else
                    DialogResult = DialogResult.OK;
            };
            bottom.Controls.Add(cancel);
            bottom.Controls.Add(ok);
            _name.Width = 260;
            _name.Visible = bWithName;
            bottom.Controls.Add(_name);
            bottom.Controls.Add(new Label { Text = "Name:", AutoSize = true, Visible = bWithName, Padding = new Padding(0, 6, 0, 0) });
            Controls.Add(_catalogue.Control);
            _catalogue.Control.Dock = DockStyle.Fill;
            Controls.Add(bottom);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Where set, the parent (Guid.Empty: the top) under which the proposed name is made unique.</summary>
        internal Guid? NameParentGuid { get; set; }

        /// <summary>The selected device's name as an identifier becomes the new device's name (with a number
        /// where a device under the parent has it).</summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            IDeviceDescription device = _catalogue.SelectedDevice;
            if (device == null)
                return;
            string stName = Regex.Replace(device.DeviceInfo.Name, "[^A-Za-z0-9_]+", "_");
            Guid conflicting;
            if (NameParentGuid.HasValue && SystemInstances.Engine.Projects.PrimaryProject != null)
                stName = SystemInstances.ObjectMgr.GetUniqueName(SystemInstances.Engine.Projects.PrimaryProject.Handle, NameParentGuid.Value,
                    new DeviceObject(device.DeviceIdentification).Namespace, stName, out conflicting);
            _name.Text = stName;
        }

        /// <summary>A device of the parent's PLC has the name already (as the object manager refuses it).</summary>
        private bool IsNameTaken()
        {
            Guid conflicting;
            return NameParentGuid.HasValue && SystemInstances.Engine.Projects.PrimaryProject != null
                && SystemInstances.ObjectMgr.GetUniqueName(SystemInstances.Engine.Projects.PrimaryProject.Handle, NameParentGuid.Value,
                    new DeviceObject(SelectedDevice.DeviceIdentification).Namespace, DeviceName, out conflicting) != DeviceName;
        }

        public IDeviceDescription SelectedDevice
        {
            get { return _catalogue.SelectedDevice; }
        }

        public string DeviceName
        {
            get { return _name.Text.Trim(); }
        }
    }
}

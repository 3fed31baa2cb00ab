// Part of the stand-in for the platform: the create-device dialog of the device catalogue (IDeviceManager2),
// which a scan dialog shows beside it: the catalogue's devices that fit below the target and that the caller's
// filter passes; Add Device adds the selected one below the target and tells so (DeviceCreated).
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public class CreateDeviceDialog : Form, ICreateDeviceDialog
    {
        private static readonly Guid GUID_DEVICECATALOGUE = new Guid("{4BB6CA9B-E6CF-4e9e-A78F-FABEA0310516}");

        private readonly IDeviceCatalogue _catalogue;
        private readonly IDeviceCatalogueFilter _filter;
        private readonly TextBox _name = new TextBox { Name = "_name", Width = 260 };
        private IMetaObject _target;

        public CreateDeviceDialog(IMetaObject target, IDeviceCatalogueFilter filter)
        {
            _catalogue = ComponentManager.Singleton.GetPlugInType(GUID_DEVICECATALOGUE) == null ? null
                : ComponentManager.Singleton.CreateInstance(GUID_DEVICECATALOGUE) as IDeviceCatalogue;
            if (_catalogue == null)
                throw new InvalidOperationException("No device catalogue is loaded.");
            _filter = filter;
            Text = "Add Device";
            Width = 640;
            Height = 520;
            StartPosition = FormStartPosition.CenterParent;
            _catalogue.SelectionChanged += OnSelectionChanged;

            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button close = new Button { Name = "_btClose", Text = "Close" };
            close.Click += (sender, e) => Close();
            Button add = new Button { Name = "_btAdd", Text = "Add Device", Width = 120 };
            add.Click += OnAdd;
            bottom.Controls.Add(close);
            bottom.Controls.Add(add);
            bottom.Controls.Add(_name);
            bottom.Controls.Add(new Label { Text = "Name:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            Controls.Add(_catalogue.Control);
            _catalogue.Control.Dock = DockStyle.Fill;
            Controls.Add(bottom);
            CancelButton = close;
            ChangeTarget(target);
        }

        public event EventHandler DeviceCreated;

        public Guid CreatedDevice { get; private set; }

        /// <summary>The catalogue offers what fits a free connector of the target (nothing without a target).</summary>
        public void ChangeTarget(IMetaObject target)
        {
            _target = target;
            object parent = target == null ? null : target.Object;
            string[] interfaces = parent is IDeviceObject ? ((IDeviceObject)parent).GetPossibleInterfacesForInsert(-1)
                : parent is IExplicitConnector ? ((IExplicitConnector)parent).GetPossibleInterfacesForInsert(-1) : new string[0];
            _catalogue.Filter = new BothFilters(_catalogue.CreateChildConnectorFilter(interfaces), _filter);
        }

        /// <summary>The selected device's name as an identifier becomes the new device's name.</summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            IDeviceDescription device = _catalogue.SelectedDevice;
            if (device != null)
                _name.Text = Regex.Replace(device.DeviceInfo.Name, "[^A-Za-z0-9_]+", "_");
        }

        private void OnAdd(object sender, EventArgs e)
        {
            IDeviceDescription device = _catalogue.SelectedDevice;
            if (device == null || _target == null || _name.Text.Trim().Length == 0)
                return;
            try
            {
                CreatedDevice = DeviceCommand.AddDevice(_target.ProjectHandle, _target.ObjectGuid, -1, device.DeviceIdentification, _name.Text.Trim());
            }
            catch (ObjectNameInvalidException ex)
            {
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(ex.Message);
                return;
            }
            if (DeviceCreated != null)
                DeviceCreated(this, EventArgs.Empty);
        }

        /// <summary>Passes the devices that both filters pass (a null filter passes all).</summary>
        private class BothFilters : IDeviceCatalogueFilter
        {
            private readonly IDeviceCatalogueFilter _first;
            private readonly IDeviceCatalogueFilter _second;

            internal BothFilters(IDeviceCatalogueFilter first, IDeviceCatalogueFilter second)
            {
                _first = first;
                _second = second;
            }

            public bool Match(IDeviceDescription device)
            {
                return (_first == null || _first.Match(device)) && (_second == null || _second.Match(device));
            }
        }
    }
}

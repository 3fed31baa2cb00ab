// Part of the stand-in for the platform: the device editor's I/O mapping page ("IoMappingEditor"), shown for a
// connector whose description names it (ShowEditor). It lists the connector's I/O channels, the host parameters
// that are inputs or outputs, with their name, direction, type and IEC address.
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public class IoMappingEditorPage : UserControl, IEditorPage
    {
        private readonly ListView _channels = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly IConnectorEditorFrame _frame;
        private readonly int _nConnectorId;

        public IoMappingEditorPage(IConnectorEditorFrame frame, int nConnectorId)
        {
            _frame = frame;
            _nConnectorId = nConnectorId;
            _channels.Columns.Add("Channel", 240);
            _channels.Columns.Add("Direction", 90);
            _channels.Columns.Add("Type", 100);
            _channels.Columns.Add("Address", 100);
            Controls.Add(_channels);
        }

        public string PageName
        {
            get { return "I/O Mapping"; }
        }

        public Icon Icon
        {
            get { return null; }
        }

        public Control Control
        {
            get { return this; }
        }

        public void Reload()
        {
            _channels.Items.Clear();
            IConnector connector = _frame.GetConnector(_nConnectorId, false);
            if (connector == null)
                return;
            foreach (IParameter parameter in connector.HostParameterSet)
            {
                if (parameter.ChannelType != ChannelType.Input && parameter.ChannelType != ChannelType.Output && parameter.ChannelType != ChannelType.OutputReadOnly)
                    continue;
                string stType = parameter.GetTypeString();
                _channels.Items.Add(new ListViewItem(new[] { parameter.VisibleName, parameter.ChannelType == ChannelType.Input ? "Input" : "Output",
                    stType.Substring(stType.IndexOf(':') + 1), parameter.IoMapping.IecAddress }));
            }
        }
    }
}

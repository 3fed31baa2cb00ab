// Part of the stand-in for the platform: the device editor's I/O mapping page ("IoMappingEditor"), shown for a
// connector whose description names it (ShowEditor). It lists the connector's I/O channels, the host parameters
// that are inputs or outputs, with their name, direction, type and IEC address, and the variable mapped to each
// (the user types a name: a new variable is mapped to the channel; an empty name removes the mapping).
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public class IoMappingEditorPage : UserControl, IEditorPage
    {
        private readonly DataGridView _channels = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly IConnectorEditorFrame _frame;
        private readonly int _nConnectorId;

        public IoMappingEditorPage(IConnectorEditorFrame frame, int nConnectorId)
        {
            _frame = frame;
            _nConnectorId = nConnectorId;
            _channels.Columns.Add("Variable", "Variable");
            _channels.Columns.Add("Channel", "Channel");
            _channels.Columns.Add("Direction", "Direction");
            _channels.Columns.Add("Type", "Type");
            _channels.Columns.Add("Address", "Address");
            _channels.Columns[0].Width = 150;
            _channels.Columns[1].Width = 150;
            for (int i = 1; i < _channels.Columns.Count; i++)
                _channels.Columns[i].ReadOnly = true;
            _channels.CellEndEdit += (sender, e) => SetVariable(e.RowIndex, (string)_channels.Rows[e.RowIndex].Cells[0].Value);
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
            _channels.Rows.Clear();
            IConnector connector = _frame.GetConnector(_nConnectorId, false);
            if (connector == null)
                return;
            foreach (IParameter parameter in connector.HostParameterSet)
            {
                if (parameter.ChannelType != ChannelType.Input && parameter.ChannelType != ChannelType.Output && parameter.ChannelType != ChannelType.OutputReadOnly)
                    continue;
                string stType = parameter.GetTypeString();
                IVariableMapping mapping = parameter.IoMapping.VariableMappings.Cast<IVariableMapping>().FirstOrDefault();
                int nRow = _channels.Rows.Add(mapping == null ? "" : mapping.Variable, parameter.VisibleName, parameter.ChannelType == ChannelType.Input ? "Input" : "Output",
                    stType.Substring(stType.IndexOf(':') + 1), parameter.IoMapping.IecAddress);
                _channels.Rows[nRow].Tag = parameter.Id;
            }
        }

        /// <summary>The variable typed for the channel of the row, in the device taken for change (stored on save).</summary>
        private void SetVariable(int nRow, string stVariable)
        {
            IConnector connector = _frame.GetConnector(_nConnectorId, true);
            IParameter parameter = connector == null ? null : connector.HostParameterSet.GetParameter((long)_channels.Rows[nRow].Tag);
            if (parameter == null)
                return;
            stVariable = (stVariable ?? "").Trim();
            IVariableMappingCollection mappings = parameter.IoMapping.VariableMappings;
            if (mappings.Count > 0 && stVariable.Length == 0)
                mappings.RemoveAt(0);
            else if (mappings.Count > 0)
                mappings[0].Variable = stVariable;
            else if (stVariable.Length > 0)
                mappings.AddMapping(stVariable, true);
        }
    }
}

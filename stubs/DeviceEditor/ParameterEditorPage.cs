// Part of the stand-in for the platform: the device editor's generic parameter page ("ParameterEditor"), shown for a
// connector whose description names it (ShowEditor) where no connector editor of the connector hides the generic
// editor. It lists the connector's host parameters that are no I/O channels, with their name, value, type and
// default; the value of one that may be written offline is edited in place (kept in the device object).
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public class ParameterEditorPage : UserControl, IEditorPage
    {
        private readonly DataGridView _parameters = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly IConnectorEditorFrame _frame;
        private readonly int _nConnectorId;

        public ParameterEditorPage(IConnectorEditorFrame frame, int nConnectorId)
        {
            _frame = frame;
            _nConnectorId = nConnectorId;
            _parameters.Columns.Add("Parameter", "Parameter");
            _parameters.Columns.Add("Value", "Value");
            _parameters.Columns.Add("Type", "Type");
            _parameters.Columns.Add("Default", "Default value");
            _parameters.Columns[0].Width = 200;
            _parameters.Columns[1].Width = 150;
            _parameters.Columns[3].Width = 150;
            _parameters.CellEndEdit += (sender, e) => SetValue(e.RowIndex, (string)_parameters.Rows[e.RowIndex].Cells[1].Value);
            Controls.Add(_parameters);
        }

        public string PageName
        {
            get { return "Parameters"; }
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
            _parameters.Rows.Clear();
            IConnector connector = _frame.GetConnector(_nConnectorId, false);
            if (connector == null)
                return;
            foreach (IParameter parameter in connector.HostParameterSet)
            {
                if (parameter.ChannelType != ChannelType.None)
                    continue;
                string stType = parameter.GetTypeString();
                int nRow = _parameters.Rows.Add(parameter.VisibleName, parameter.Value, stType.Substring(stType.IndexOf(':') + 1), parameter.DefaultValue);
                _parameters.Rows[nRow].Tag = parameter.Id;
                foreach (DataGridViewCell cell in _parameters.Rows[nRow].Cells)
                    cell.ReadOnly = cell.ColumnIndex != 1 || (parameter.GetAccessRight(false) & AccessRight.Write) == 0;
            }
        }

        /// <summary>The value typed for the parameter of the row, in the device taken for change (stored on save).</summary>
        private void SetValue(int nRow, string stValue)
        {
            IConnector connector = _frame.GetConnector(_nConnectorId, true);
            IParameter parameter = connector == null ? null : connector.HostParameterSet.GetParameter((long)_parameters.Rows[nRow].Tag);
            if (parameter != null && (stValue ?? "").Trim().Length > 0)
                parameter.Value = stValue.Trim();
        }
    }
}

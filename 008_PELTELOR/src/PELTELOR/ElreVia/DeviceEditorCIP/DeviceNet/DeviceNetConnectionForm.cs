using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
	/// <summary>
	/// Picks a connection type of the device's EDS file that the device has no connection of yet
	/// and sets its rate. In edit mode the given connection is shown and only its rate changes.
	/// GetForm returns a new connection with the choice.
	/// </summary>
	public class DeviceNetConnectionForm : Form
	{
		private static readonly DeviceNetConnection.ConnectionType[] Types = new DeviceNetConnection.ConnectionType[] {
			DeviceNetConnection.ConnectionType.POLLED, DeviceNetConnection.ConnectionType.STROBED,
			DeviceNetConnection.ConnectionType.COS, DeviceNetConnection.ConnectionType.CYCLIC,
			DeviceNetConnection.ConnectionType.MULTICAST_POLL };

		private readonly ListBox _lbConnections = new ListBox();
		private readonly NumericUpDown _numRPI = new NumericUpDown();
		private readonly Button _btOK = new Button();
		private readonly Button _btCancel = new Button();
		private readonly List<DeviceNetConnection> _available = new List<DeviceNetConnection>();

		public DeviceNetConnectionForm()
		{
			_lbConnections.SetBounds(8, 8, 300, 120);
			_lbConnections.Name = "_lbConnections";
			_numRPI.SetBounds(8, 136, 120, 20);
			_numRPI.Name = "_numRPI";
			_numRPI.Minimum = 0;
			_numRPI.Maximum = uint.MaxValue;
			_btOK.SetBounds(152, 168, 75, 23);
			_btOK.Text = "OK";
			_btOK.DialogResult = DialogResult.OK;
			_btCancel.SetBounds(233, 168, 75, 23);
			_btCancel.Text = "Cancel";
			_btCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { _lbConnections, _numRPI, _btOK, _btCancel });
			AcceptButton = _btOK;
			CancelButton = _btCancel;
			ClientSize = new System.Drawing.Size(316, 199);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Name = "DeviceNetConnectionForm";
			Text = Strings.ConnectionPageName;
		}

		/// <summary>The connections of the EDS file whose type none of the given connections has.</summary>
		private static List<DeviceNetConnection> GetAvailableConnections(CIPTargetEditorBase editor, List<DeviceNetConnection> connections)
		{
			List<DeviceNetConnection> available = new List<DeviceNetConnection>();
			if (editor.device == null || editor.device.EDSFile == null || editor.device.EDSFile.IOInfo == null)
				return available;
			foreach (DeviceNetConnection.ConnectionType type in Types)
			{
				DeviceNetConnection connection = editor.device.EDSFile.IOInfo.GetConnectionByType(type);
				if (connection != null && !connections.Exists(c => c.Type == type))
					available.Add(connection);
			}
			return available;
		}

		public static int GetNumberOfAvailableConnections(CIPTargetEditorBase editor, List<DeviceNetConnection> connections)
		{
			return GetAvailableConnections(editor, connections).Count;
		}

		public void SetForm(DeviceNetConnection connection, CIPTargetEditorBase editor, List<DeviceNetConnection> connections, long busCycleTime)
		{
			_available.Clear();
			_lbConnections.Items.Clear();
			if (connection != null)
				_available.Add(connection);
			else
				_available.AddRange(GetAvailableConnections(editor, connections));
			foreach (DeviceNetConnection available in _available)
				_lbConnections.Items.Add(available.Type.ToString());
			if (_available.Count > 0)
			{
				_lbConnections.SelectedIndex = 0;
				_numRPI.Value = _available[0].uiRPI;
			}
			_btOK.Enabled = _available.Count > 0;
		}

		public DeviceNetConnection GetForm()
		{
			if (_lbConnections.SelectedIndex < 0)
				return null;
			DeviceNetConnection result = new DeviceNetConnection();
			result.Clone(_available[_lbConnections.SelectedIndex]);
			result.uiRPI = (uint)_numRPI.Value;
			return result;
		}
	}
}

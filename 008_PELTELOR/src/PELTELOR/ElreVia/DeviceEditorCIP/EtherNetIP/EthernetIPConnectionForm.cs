using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
	/// <summary>
	/// Picks a connection of the device's EDS file (or the generic connection of a device without
	/// one) and sets its RPI. In edit mode the given connection is shown and only its RPI changes.
	/// GetForm returns a new connection with the choice.
	/// </summary>
	public class EthernetIPConnectionForm : Form
	{
		private readonly ListBox _lbConnections = new ListBox();
		private readonly NumericUpDown _numRPI = new NumericUpDown();
		private readonly Button _btOK = new Button();
		private readonly Button _btCancel = new Button();
		private readonly List<EthernetIPConnection> _available = new List<EthernetIPConnection>();

		public EthernetIPConnectionForm()
		{
			_lbConnections.SetBounds(8, 8, 300, 120);
			_lbConnections.Name = "_lbConnections";
			_numRPI.SetBounds(8, 136, 120, 20);
			_numRPI.Name = "_numRPI";
			_numRPI.Minimum = 1;
			_numRPI.Maximum = EthernetIPConnection.MAXRPI;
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
			Name = "EthernetIPConnectionForm";
			Text = Strings.ConnectionPageName;
		}

		public void SetForm(EthernetIPConnection connection, CIPTargetEditorBase editor, List<EthernetIPConnection> connections)
		{
			_available.Clear();
			_lbConnections.Items.Clear();
			if (connection != null)
			{
				_available.Add(connection);
			}
			else if (editor.device.IsGenericDevice || editor.device.EDSFile.ConnectionManager == null)
			{
				EthernetIPConnection generic = new EthernetIPConnection();
				generic.GenericConnection();
				_available.Add(generic);
			}
			else
			{
				_available.AddRange(editor.device.EDSFile.ConnectionManager.GetAllConnections);
			}
			foreach (EthernetIPConnection available in _available)
				_lbConnections.Items.Add(available.stConnectionName);
			if (_available.Count > 0)
			{
				_lbConnections.SelectedIndex = 0;
				_numRPI.Value = Math.Max(_numRPI.Minimum, Math.Min(_numRPI.Maximum, _available[0].uiRPI));
			}
			_btOK.Enabled = _available.Count > 0;
		}

		public EthernetIPConnection GetForm()
		{
			if (_lbConnections.SelectedIndex < 0)
				return null;
			EthernetIPConnection result = new EthernetIPConnection();
			result.Clone(_available[_lbConnections.SelectedIndex]);
			result.uiRPI = (uint)_numRPI.Value;
			return result;
		}
	}
}

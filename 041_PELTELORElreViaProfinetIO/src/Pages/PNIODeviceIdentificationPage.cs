/*
 * Shows a station's name, IP address and subnet mask in three label and text box rows, which are
 * built in code. register binds a connector editor. Reload reads the connector without modifying
 * it and fills the boxes, disabling any box whose parameter is missing. Save asks for the
 * connector for modification and writes back only the enabled boxes. Because of this, Save depends
 * on the enabled state left by the last Reload.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ProfinetIO
{
	/// <summary>
	/// The station name, IP address and subnet mask of a PROFINET IO station (SlaveParams), as kept in
	/// its connector's parameters. A value the connector has no parameter for is shown disabled.
	/// </summary>
	internal class PNIODeviceIdentificationPage : UserControl, IEditorPage, IEditorPageAppearance
	{
		private IConnectorEditor _editor;
		private TextBox stationNameTextBox;
		private TextBox ipAddressTextBox;
		private TextBox subnetMaskTextBox;

		public PNIODeviceIdentificationPage()
		{
			stationNameTextBox = AddRow("stationNameTextBox", "Station name:", 0);
			ipAddressTextBox = AddRow("ipAddressTextBox", "IP address:", 1);
			subnetMaskTextBox = AddRow("subnetMaskTextBox", "Subnet mask:", 2);
		}

		/// <summary>
		/// Rows are 28 pixels apart, and each label sits 4 pixels below its box. For row 2 the
		/// label is at y=68 and the box at y=64.
		/// </summary>
		private TextBox AddRow(string stName, string stLabel, int nRow)
		{
			Label label = new Label();
			label.Text = stLabel;
			label.Location = new Point(8, 12 + 28 * nRow);
			label.AutoSize = true;
			TextBox box = new TextBox();
			box.Name = stName;
			box.Location = new Point(120, 8 + 28 * nRow);
			box.Width = 200;
			Controls.Add(label);
			Controls.Add(box);
			return box;
		}

		public string PageName
		{
			get { return "PNIO Identification"; }
		}

		public string PageIdentifier
		{
			get { return "PNIODeviceIdentificationPage"; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public Control Control
		{
			get { return this; }
		}

		internal void register(IConnectorEditor editor)
		{
			_editor = editor;
		}

		/// <summary>
		/// Clears the binding only for the editor that is bound, so unregistering any other editor
		/// leaves the page as it is.
		/// </summary>
		internal void unregister(IConnectorEditor editor)
		{
			if (_editor == editor)
				_editor = null;
		}

		/// <summary>
		/// bToModify is passed on to GetConnector. The result is null when there is no editor,
		/// frame or connector, or when the parameter set is not an IParameterSet2; both callers
		/// then show nothing or write nothing.
		/// </summary>
		private ParameterSetAdapter GetParameters(bool bToModify)
		{
			if (_editor == null || _editor.ConnectorEditorFrame == null)
				return null;
			IConnector connector = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, bToModify);
			IParameterSet2 paramSet = connector == null ? null : connector.HostParameterSet as IParameterSet2;
			return paramSet == null ? null : new ParameterSetAdapter(paramSet);
		}

		public void Reload()
		{
			ParameterSetAdapter parameters = GetParameters(false);
			StringParameter stationName = parameters == null ? null : parameters.readString(SlaveParams.StationName.Id);
			stationNameTextBox.Enabled = stationName != null && stationName.Exists;
			// Quotes are trimmed at both ends, so "'plc-1'" shows as "plc-1". Save writes the text
			// back without the quotes.
			stationNameTextBox.Text = stationNameTextBox.Enabled ? stationName.Value.Trim('\'') : string.Empty;
			ReloadIP(parameters, SlaveParams.IPAddress.Id, ipAddressTextBox);
			ReloadIP(parameters, SlaveParams.SubnetMask.Id, subnetMaskTextBox);
		}

		private static void ReloadIP(ParameterSetAdapter parameters, long lParamId, TextBox box)
		{
			IPAddressParameter address = parameters == null ? null : parameters.readIP(lParamId);
			box.Enabled = address != null && address.Exists && address.AddressBytes != null;
			box.Text = box.Enabled ? string.Join(".", Array.ConvertAll(address.AddressBytes, b => b.ToString())) : string.Empty;
		}

		public void Save(bool bCommit)
		{
			ParameterSetAdapter parameters = GetParameters(true);
			if (parameters == null)
				return;
			// A disabled box means the last Reload found no parameter, so nothing is written for
			// it.
			if (stationNameTextBox.Enabled)
				parameters.write(SlaveParams.StationName.Id, stationNameTextBox.Text);
			SaveIP(parameters, SlaveParams.IPAddress.Id, ipAddressTextBox);
			SaveIP(parameters, SlaveParams.SubnetMask.Id, subnetMaskTextBox);
		}

		private static void SaveIP(ParameterSetAdapter parameters, long lParamId, TextBox box)
		{
			System.Net.IPAddress address;
			// Text that does not parse leaves the parameter as it was, and no message is shown.
			// TryParse also accepts short forms, so "10.1" is written as 10.0.0.1.
			if (box.Enabled && System.Net.IPAddress.TryParse(box.Text, out address))
				parameters.write(lParamId, address.GetAddressBytes());
		}
	}
}

/*
 * Combo-box editor built from a dictionary of description keys to display labels. BeginEdit lists
 * the labels in dictionary order and preselects the cell's current text. AcceptEdit returns the
 * selected index rather than the text, and DeviceScanNode.SetValue uses that index to choose the
 * device description.
 */
namespace PELTELOR.ElreVia.DeviceScan {
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Utilities;

class MultipleDeviceTreeTableViewEditor : ITreeTableViewEditor {
	private LDictionary<string, string> _dictDevices = new LDictionary<string, string>(); // key = Device Id and version, value = device name 
	public MultipleDeviceTreeTableViewEditor(LDictionary<string, string> dictDevices)
	{
		_dictDevices = dictDevices;
	}	

	#region ITreeTableViewEditor Members

	public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete) 
	{
		if (node == null)
			throw new ArgumentNullException("node");
		TreeTableView view = node.View;
		if (view == null)
			throw new ArgumentException("The node is not associated with a view.");
		// For the type column this is the "Name (Version)" text from GetValue, which matches one
		// of the labels. If no label matches, nothing is selected and AcceptEdit returns -1.
		object objOldValue = node.CellValues[nColumnIndex];

		ComboBox lblItem = new ComboBox();
		lblItem.BackColor = view.BackColor;
		lblItem.Bounds = node.GetBounds( nColumnIndex, CellBoundsPortion.EditControl );

		// DropDownList lets the user pick only listed entries, never type free text.
		lblItem.DropDownStyle = ComboBoxStyle.DropDownList;
		lblItem.Font = view.Font;
		lblItem.ForeColor = view.ForeColor;
		lblItem.IntegralHeight = true;
		// Sorting is off so item positions stay aligned with the dictionary order, which the
		// returned index relies on.
		lblItem.Sorted = false;
		foreach (KeyValuePair<string, string> kv in _dictDevices)
			lblItem.Items.Add(kv.Value);
		lblItem.SelectedItem = objOldValue;

		return lblItem;
	}

	public object AcceptEdit(TreeTableViewNode node, Control control)
	{
		return ((ComboBox)control).SelectedIndex;
	}

	public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
	{
		// Editing needs a normal edit start, not a single click.
		return false;
	}

	#endregion
}
}

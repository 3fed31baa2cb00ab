/*
 * Shows a target's user parameters as a flat table of name and value, lets the user edit values
 * and append parameters through the selection dialog, and passes the list back to the device for
 * the connector. Reload replaces both the list and the table rows from the device's config. Each
 * ParameterNode writes edits straight into its CIPParameter and sets the page's changed flag, so
 * Save passes those same objects on. Editor and ConnectorEditorFrame must be set before Reload or
 * Save, which use them without a null check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	/// <summary>
	/// The user parameter page of a target: the parameters the user picked from the EDS file, with
	/// their values, read from and saved to the connector by the device.
	/// </summary>
	public class ParameterEditorPage : UserControl, IEditorPage
	{
		private IConnectorEditorFrame _ParentFrame;
		private int _ConnectorId;
		private CIPTargetEditorBase _editor;
		/// <summary>
		/// Set by a value edit or by an add that added something; cleared only by a committing Save
		/// while the editor has a device.
		/// </summary>
		private bool _bChanged;
		/// <summary>
		/// Kept in the same order as the table's root nodes: Reload replaces both, and the add
		/// button appends to both.
		/// </summary>
		private List<CIPParameter> _parameters = new List<CIPParameter>();
		private readonly ExtendedTreeTableView _parametersTree = new ExtendedTreeTableView();
		private readonly DefaultTreeTableModel _model = new DefaultTreeTableModel();
		private readonly Button _btAdd = new Button();

		public ParameterEditorPage()
		{
			_btAdd.Name = "_btAdd";
			_btAdd.Text = "Add...";
			_btAdd.Dock = DockStyle.Top;
			_btAdd.Click += new EventHandler(_btAdd_Click);
			_model.AddColumn(Strings.TreetableColumnConnectionName, HorizontalAlignment.Left, null, null, false);
			_model.AddColumn(Strings.TreeTableDataColumn, HorizontalAlignment.Left, null, null, true);
			_parametersTree.Dock = DockStyle.Fill;
			_parametersTree.Name = "_parametersTree";
			_parametersTree.Model = _model;
			// The button is added after the tree, so docking gives it the top strip first and the
			// filling tree gets what remains; swapping the two adds would let the tree cover the
			// button.
			Controls.Add(_parametersTree);
			Controls.Add(_btAdd);
			Name = "ParameterEditorPage";
		}

		public Control Control
		{
			get { return this; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public string PageName
		{
			get { return Strings.ParameterPageName; }
		}

		public CIPTargetEditorBase Editor
		{
			get { return _editor; }
			set { _editor = value; }
		}

		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get { return _ParentFrame; }
			set { _ParentFrame = value; }
		}

		public int ConnectorId
		{
			get { return _ConnectorId; }
			set { _ConnectorId = value; }
		}

		public void Reload()
		{
			IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
			_model.ClearRootNodes();
			// Without a device or a connector the list is empty and the table stays cleared.
			_parameters = (_editor.device != null && connector != null) ? _editor.device.ReadAllUserParameterFromConfig(connector, true) : new List<CIPParameter>();
			foreach (CIPParameter parameter in _parameters)
				_model.AddRootNode(new ParameterNode(this, parameter));
		}

		public void Save(bool bCommit)
		{
			// Save(false), an unchanged page or a missing device writes nothing, and the flag is
			// kept for a later committing Save.
			if (bCommit && _bChanged && _editor.device != null)
			{
				_bChanged = false;
				// The flag is already cleared here, so when no connector comes back the edits are
				// not written and no longer count as changed.
				IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
				if (connector != null)
					_editor.device.SaveAllUserParameterToConfig(connector, _parameters);
			}
		}

		/// <summary>
		/// Adds the parameters picked in the parameter selection (or the generic parameter defined
		/// there) to the user parameters.
		/// </summary>
		private void _btAdd_Click(object sender, EventArgs e)
		{
			using (ParamSelect dialog = new ParamSelect())
			{
				dialog.SetFormData(null, _editor);
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return;
				List<CIPParameter> added = new List<CIPParameter>();
				// With several picks the dialog's array is taken without its null entries, e.g.
				// {a, null, b} adds a and b; otherwise the single GetFormData result is added.
				if (dialog.GetNumberSelected() > 1)
					added.AddRange(Array.FindAll(dialog.GetFormDataArray, p => p != null));
				else
					added.Add(dialog.GetFormData);
				foreach (CIPParameter parameter in added)
				{
					_parameters.Add(parameter);
					_model.AddRootNode(new ParameterNode(this, parameter));
				}
				// This only turns the flag on; an add of nothing leaves it as it was.
				_bChanged = added.Count > 0 || _bChanged;
			}
		}

		/// <summary>
		/// One flat row per parameter with no parent and no children; column 0 shows the name and
		/// column 1 the value.
		/// </summary>
		private class ParameterNode : ITreeTableNode
		{
			private readonly ParameterEditorPage _page;
			private readonly CIPParameter _parameter;

			internal ParameterNode(ParameterEditorPage page, CIPParameter parameter)
			{
				_page = page;
				_parameter = parameter;
			}

			public int ChildCount { get { return 0; } }
			public bool HasChildren { get { return false; } }
			public ITreeTableNode Parent { get { return null; } }
			public ITreeTableNode GetChild(int nIndex) { return null; }
			public int GetIndex(ITreeTableNode node) { return -1; }
			public void SwapChildren(int nIndex1, int nIndex2) { }

			public object GetValue(int nColumnIndex)
			{
				return nColumnIndex == 0 ? _parameter.stParameterName : _parameter.stValue;
			}

			public bool IsEditable(int nColumnIndex)
			{
				// Only the value column is editable, and only for parameters not marked read-only.
				return nColumnIndex == 1 && !_parameter.bReadOnly;
			}

			public void SetValue(int nColumnIndex, object value)
			{
				if (!IsEditable(nColumnIndex))
					return;
				// A null value is stored as an empty string, and the page's flag is set even when
				// the text did not change.
				_parameter.stValue = value == null ? string.Empty : value.ToString();
				_page._bChanged = true;
			}
		}
	}
}

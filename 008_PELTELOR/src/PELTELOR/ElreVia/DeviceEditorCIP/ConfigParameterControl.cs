using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	/// <summary>
	/// Shows the configuration parameters of a target's connections (or of its configuration
	/// assembly) with their values. An edited value is written to the parameter and sets Change.
	/// </summary>
	public class ConfigParameterControl : UserControl
	{
		private readonly ExtendedTreeTableView _parametersTree = new ExtendedTreeTableView();
		private readonly DefaultTreeTableModel _model = new DefaultTreeTableModel();
		private CIPTargetEditorBase _editor;
		private bool _bChange;

		public ConfigParameterControl()
		{
			_model.AddColumn(Strings.TreetableColumnConnectionName, HorizontalAlignment.Left, null, null, false);
			_model.AddColumn(Strings.TreeTableDataColumn, HorizontalAlignment.Left, null, null, true);
			_parametersTree.Dock = DockStyle.Fill;
			_parametersTree.Model = _model;
			Controls.Add(_parametersTree);
		}

		public CIPTargetEditorBase Editor
		{
			get { return _editor; }
			set { _editor = value; }
		}

		/// <summary>Set when a value was edited; the connection page clears it after saving.</summary>
		public bool Change
		{
			get { return _bChange; }
			set { _bChange = value; }
		}

		public TreeTableView ParameterTreeTableView
		{
			get { return _parametersTree; }
		}

		/// <summary>Lists the configuration parameters of each connection.</summary>
		public void Reload(List<EthernetIPConnection> connections)
		{
			_model.ClearRootNodes();
			foreach (EthernetIPConnection connection in connections)
			{
				AddParameter(connection.config1Parameter);
				AddParameter(connection.config2Parameter);
				if (connection.config1Assembly != null)
					Reload(connection.config1Assembly, false);
			}
		}

		/// <summary>Lists the parameters of a configuration assembly.</summary>
		public void Reload(CIPAssembly assembly)
		{
			_model.ClearRootNodes();
			Reload(assembly, false);
		}

		private void Reload(CIPAssembly assembly, bool bClear)
		{
			if (assembly.AssemblyParameters == null)
				return;
			foreach (CIPParameter parameter in assembly.AssemblyParameters)
				AddParameter(parameter);
		}

		private void AddParameter(CIPParameter parameter)
		{
			if (parameter != null)
				_model.AddRootNode(new ParameterNode(this, parameter));
		}

		private class ParameterNode : ITreeTableNode
		{
			private readonly ConfigParameterControl _control;
			private readonly CIPParameter _parameter;

			internal ParameterNode(ConfigParameterControl control, CIPParameter parameter)
			{
				_control = control;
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
				return nColumnIndex == 1 && !_parameter.bReadOnly;
			}

			public void SetValue(int nColumnIndex, object value)
			{
				if (!IsEditable(nColumnIndex))
					return;
				_parameter.stValue = value == null ? string.Empty : value.ToString();
				_control._bChange = true;
			}
		}
	}
}

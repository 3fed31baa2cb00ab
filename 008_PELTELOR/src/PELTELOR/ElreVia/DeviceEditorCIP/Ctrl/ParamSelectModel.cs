using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCIP.Ctrl
{
	/// <summary>
	/// The model of the parameter selection tree: parameter groups of the EDS file with their
	/// parameters below, and single parameters, each with its name, default and help text.
	/// </summary>
	public class ParamSelectModel : AbstractTreeTableModel
	{
		private readonly TreeTableView _view;

		public ParamSelectModel(TreeTableView view)
		{
			_view = view;
			UnderlyingModel.AddColumn(Strings.TreetableColumnParameterName, HorizontalAlignment.Left, null, null, false);
			UnderlyingModel.AddColumn(Strings.TreetableColumnDefault, HorizontalAlignment.Left, null, null, false);
			UnderlyingModel.AddColumn(Strings.TreetableColumnHelp, HorizontalAlignment.Left, null, null, false);
		}

		public ParamSelectNode AddParameterGroup(CIPParameterGroup group, List<CIPParameter> parameters)
		{
			ParamSelectNode node = new ParamSelectNode(null, group, null);
			foreach (CIPParameter parameter in parameters)
				node.AddChild(new ParamSelectNode(node, null, parameter));
			Add(node);
			return node;
		}

		public ParamSelectNode AddParameterNode(CIPParameter parameter)
		{
			ParamSelectNode node = new ParamSelectNode(null, null, parameter);
			Add(node);
			return node;
		}

		private void Add(ParamSelectNode node)
		{
			try
			{
				_view.BeginUpdate();
				UnderlyingModel.AddRootNode(node);
			}
			finally
			{
				_view.EndUpdate();
			}
		}
	}

	/// <summary>
	/// A row of the parameter selection tree: a parameter group (IsParamGroup) or a parameter
	/// (ParamData).
	/// </summary>
	public class ParamSelectNode : ITreeTableNode
	{
		private readonly ParamSelectNode _parent;
		private readonly CIPParameterGroup _group;
		private readonly CIPParameter _parameter;
		private readonly List<ParamSelectNode> _children = new List<ParamSelectNode>();

		internal ParamSelectNode(ParamSelectNode parent, CIPParameterGroup group, CIPParameter parameter)
		{
			_parent = parent;
			_group = group;
			_parameter = parameter;
		}

		internal void AddChild(ParamSelectNode child)
		{
			_children.Add(child);
		}

		public bool IsParamGroup
		{
			get { return _group != null; }
		}

		public bool IsParameter
		{
			get { return _parameter != null; }
		}

		public CIPParameter ParamData
		{
			get { return _parameter; }
		}

		public int ChildCount { get { return _children.Count; } }
		public bool HasChildren { get { return _children.Count > 0; } }
		public ITreeTableNode Parent { get { return _parent; } }
		public ITreeTableNode GetChild(int nIndex) { return _children[nIndex]; }
		public int GetIndex(ITreeTableNode node) { return _children.IndexOf(node as ParamSelectNode); }
		public bool IsEditable(int nColumnIndex) { return false; }
		public void SetValue(int nColumnIndex, object value) { }

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			ParamSelectNode node = _children[nIndex1];
			_children[nIndex1] = _children[nIndex2];
			_children[nIndex2] = node;
		}

		public object GetValue(int nColumnIndex)
		{
			if (_group != null)
				return nColumnIndex == 0 ? _group.stGroupName : string.Empty;
			switch (nColumnIndex)
			{
				case 0: return _parameter.stParameterName;
				case 1: return _parameter.stDefault;
				default: return _parameter.stHelpString;
			}
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ProfinetIO
{
	/// <summary>
	/// A page listing the parameters of the edited connector (name and value), as its
	/// device description gives them. The list only shows them; it writes nothing.
	/// </summary>
	internal abstract class PNIOParameterListPage : UserControl, IEditorPage, IEditorPageAppearance
	{
		private IConnectorEditor _editor;
		private ListView _list;

		protected PNIOParameterListPage()
		{
			_list = new ListView();
			_list.Name = "parameterListView";
			_list.View = View.Details;
			_list.FullRowSelect = true;
			_list.Dock = DockStyle.Fill;
			_list.Columns.Add("Parameter", 200);
			_list.Columns.Add("Value", 200);
			Controls.Add(_list);
		}

		public abstract string PageName { get; }

		public string PageIdentifier
		{
			get { return GetType().Name; }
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

		internal void unregister(IConnectorEditor editor)
		{
			if (_editor == editor)
				_editor = null;
		}

		public void Reload()
		{
			_list.Items.Clear();
			if (_editor == null || _editor.ConnectorEditorFrame == null)
				return;
			IConnector connector = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, false);
			if (connector == null || connector.HostParameterSet == null)
				return;
			HideParameterDelegate filter = _editor.GetParameterFilter();
			foreach (IParameter param in connector.HostParameterSet)
			{
				if (filter != null && filter((int)param.Id, null))
					continue;
				ListViewItem item = new ListViewItem(string.IsNullOrEmpty(param.VisibleName) ? param.Identifier : param.VisibleName);
				item.SubItems.Add(param.Value);
				item.Tag = param.Id;
				_list.Items.Add(item);
			}
		}

		public void Save(bool bCommit)
		{
		}
	}

	/// <summary>The parameters of a PROFINET IO device (slave).</summary>
	internal class PNIOSlaveParametersPage : PNIOParameterListPage
	{
		public override string PageName
		{
			get { return "PNIO Parameters"; }
		}
	}

	/// <summary>The parameters of a PROFINET IO module.</summary>
	internal class PNIOModuleParametersPage : PNIOParameterListPage
	{
		public override string PageName
		{
			get { return "PNIO Module Parameters"; }
		}
	}

	/// <summary>The parameters of a PROFINET IO submodule.</summary>
	internal class PNIOSubmoduleParametersPage : PNIOParameterListPage
	{
		public override string PageName
		{
			get { return "PNIO Submodule Parameters"; }
		}
	}

	/// <summary>The information of a module of the controller as PROFINET IO device.</summary>
	internal class PNIOModuleInfoControl : PNIOParameterListPage
	{
		public override string PageName
		{
			get { return "PNIO Module Information"; }
		}
	}
}

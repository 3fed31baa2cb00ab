using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// The user parameters of a slave or module: the GSD's extended user parameters by name where the
	/// GSD describes them (symbolic where asked), else the bytes of the data image one by one.
	/// </summary>
	internal class UserParameterControl : UserControl
	{
		private TreeTableView _tree;
		private CheckBox _symbolic;
		private Button _defaults;
		private bool _bInInit;

		public UserParameterControl()
		{
			_tree = new TreeTableView();
			_tree.Dock = DockStyle.Fill;
			_tree.GridLines = true;
			_tree.ImmediateEdit = true;
			_tree.OpenEditOnDblClk = true;
			_symbolic = new CheckBox();
			_symbolic.Text = Strings.DPSlaveUsrPrm_Symbolic;
			_symbolic.Dock = DockStyle.Left;
			_symbolic.AutoSize = true;
			_symbolic.CheckedChanged += new EventHandler(OnSymbolicChanged);
			_defaults = new Button();
			_defaults.Text = Strings.DPSlaveUsrPrm_Defaults;
			_defaults.Dock = DockStyle.Right;
			_defaults.AutoSize = true;
			_defaults.Click += new EventHandler(OnDefaultsClick);
			Panel bar = new Panel();
			bar.Dock = DockStyle.Top;
			bar.Height = 28;
			bar.Controls.Add(_symbolic);
			bar.Controls.Add(_defaults);
			Controls.Add(_tree);
			Controls.Add(bar);
		}

		/// <summary>The factory of the GSD's user parameter descriptions.</summary>
		public IUsrPrmFactory Factory { get; set; }

		/// <summary>The data image that the rows show and change.</summary>
		public IUsrPrmContainer UsrPrmContainer { get; set; }

		internal BaseDPUsrPrmTreeModel Model
		{
			get { return _tree.Model as BaseDPUsrPrmTreeModel; }
		}

		/// <summary>Makes the rows anew (the GSD and the data image may have changed).</summary>
		public void Reload()
		{
			if (UsrPrmContainer == null)
				return;
			IExtUsrPrmDataProvider provider = Factory != null ? Factory.CreateProvider(false) : null;
			bool bSymbolic = false;
			if (UsrPrmContainer is SlaveConfigModel)
				bSymbolic = ((SlaveConfigModel)UsrPrmContainer).Symbolic;
			else if (provider != null && provider.HasData && Factory.CreateContainer(false) is UsrPrmContainer)
				bSymbolic = ((UsrPrmContainer)Factory.CreateContainer(false)).Symbolic;
			BaseDPUsrPrmTreeModel model;
			if (provider != null && provider.HasData)
				model = new DPSlaveExtUsrPrmTreeModel(UsrPrmContainer, provider, bSymbolic);
			else
				model = new DPSlaveUsrPrmTreeModel(UsrPrmContainer);
			_bInInit = true;
			_symbolic.Enabled = model.SupportsSymbolic;
			_symbolic.Checked = model.SupportsSymbolic && model.Symbolic;
			_bInInit = false;
			_tree.BeginUpdate();
			try
			{
				_tree.Model = model;
				_tree.FitToControl(true, false);
			}
			finally
			{
				_tree.EndUpdate();
			}
		}

		/// <summary>Shows the values of the container again.</summary>
		public void RefreshDisplay(IUsrPrmContainer container)
		{
			if (Model == null || container != UsrPrmContainer)
				return;
			Model.Invalidate();
		}

		/// <summary>Ends an open cell edit, taking or dropping its text.</summary>
		public void EndEdit(bool bCancel)
		{
			TreeViewHelper.EndEdit(_tree, bCancel);
		}

		private void OnSymbolicChanged(object sender, EventArgs e)
		{
			if (_bInInit || Model == null || !Model.SupportsSymbolic)
				return;
			Model.Symbolic = _symbolic.Checked;
			Model.Invalidate();
		}

		private void OnDefaultsClick(object sender, EventArgs e)
		{
			if (UsrPrmContainer == null)
				return;
			UsrPrmContainer.SetToDefault();
			if (Model != null)
				Model.Invalidate();
		}
	}
}

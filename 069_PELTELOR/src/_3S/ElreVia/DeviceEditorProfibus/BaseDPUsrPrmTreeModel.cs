namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	using System;

	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;

	/// <summary>
	/// Our own TreeModel to dispaly a ISlaveUsrPrm
	/// </summary>
	abstract class BaseDPUsrPrmTreeModel : AbstractTreeTableModel
	{
		/// <summary>
		/// Column indices. They must match the order in which the subclasses call AddColumn.
		/// </summary>
		public const int COLIDX_PARAMETER = 0;
		public const int COLIDX_VALUE = 1;
		public const int COLIDX_VALUERANGE = 2;

		protected IUsrPrmContainer _usrprm;

		/// <summary>
		/// Creates a new BaseDPUsrPrmTreeModel
		/// </summary>		
		public BaseDPUsrPrmTreeModel(IUsrPrmContainer usrprm)
		{
			_usrprm = usrprm;
		}

		/// <summary>
		/// Gets the slave user parameters which content is displayed by the model.
		/// </summary>
		public IUsrPrmContainer UsrPrm
		{
			get
			{
				return _usrprm;
			}
			set
			{
				_usrprm = value;
			}
		}

		public abstract bool SupportsSymbolic { get; }
		public abstract bool Symbolic { get; set; }

		/// <summary>
		/// Signals to the model that the given node has been changed.
		/// </summary>
		/// <param name="node">The node which has changed.</param>
		public void RaiseChanged(ITreeTableNode node)
		{
			if(node == null)
			{
				throw new ArgumentNullException("node");
			}

			// Nodes of these models always report a null Parent, so the index is normally looked
			// up among the sentinel's children.
			this.RaiseChanged(new TreeTableModelEventArgs(node, 
				(node.Parent != null) ? node.Parent.GetIndex(node) : this.UnderlyingModel.Sentinel.GetIndex(node),
				node));
		}

		/// <summary>
		/// Signals to the model, that it should be completely invalidated
		/// </summary>
		public void Invalidate()
		{
			// With no rows there is nothing to invalidate. Otherwise only the first root is
			// reported as structurally changed.
			if(this.UnderlyingModel.Sentinel.ChildCount > 0)
			{
				ITreeTableNode oldroot = this.UnderlyingModel.Sentinel.GetChild(0);
				int idx = (oldroot.Parent != null) ? oldroot.Parent.GetIndex(oldroot) : this.UnderlyingModel.Sentinel.GetIndex(oldroot);
				this.RaiseStructureChanged(new TreeTableModelEventArgs(null, idx, oldroot));
			}
		}

		/// <summary>
		/// Sets a new UsrPrmContainer.
		/// </summary>
		/// <param name="container">The new UsrPrmContainer</param>
		public virtual void Update(IUsrPrmContainer container)
		{
			// The container is replaced before invalidating so that the view re-reads its values
			// from the new data.
			UsrPrm = container;
			Invalidate();
		}
	}
}

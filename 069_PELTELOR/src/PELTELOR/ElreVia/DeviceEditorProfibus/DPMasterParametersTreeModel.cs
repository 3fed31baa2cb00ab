using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// The bus parameters of the master's parameter set that the page has no control for (slot
	/// time, TSDR, ...), one row each: name, value and unit. While the defaults are used, the values
	/// are computed from the baud rate and can't be edited.
	/// </summary>
	internal class DPMasterParametersTreeModel : AbstractTreeTableModel
	{
		public const int COLIDX_PARAMETER = 0;
		public const int COLIDX_VALUE = 1;
		public const int COLIDX_UNIT = 2;

		private IParameterProvider _provider;
		private bool _bDefaults;

		public DPMasterParametersTreeModel(IParameterProvider provider, bool bDefaults)
		{
			_provider = provider;
			_bDefaults = bDefaults;
			this.UnderlyingModel.AddColumn(Strings.DPSlaveUsrPrm_ParameterColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(Strings.DPSlaveUsrPrm_ValueColumn, HorizontalAlignment.Right, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
			this.UnderlyingModel.AddColumn(Strings.DPMasterPrm_UnitColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			IParameter param = provider.GetParameter(false);
			IDataElement element = param as IDataElement;
			if (element != null && element.HasSubElements)
			{
				foreach (IDataElement sub in element.SubElements)
				{
					// These four have their own controls on the page.
					if (sub.Identifier == MasterPrmComponents.fdlAdd.Name || sub.Identifier == MasterPrmComponents.hsa.Name
						|| sub.Identifier == MasterPrmComponents.baudrate.Name || sub.Identifier == MasterPrmComponents.bpFlag.Name)
						continue;
					this.UnderlyingModel.AddRootNode(new DPMasterParameterNode(this, sub.Identifier));
				}
			}
		}

		/// <summary>Whether the values are the defaults of the baud rate (then they are read only).</summary>
		public bool Defaults
		{
			get { return _bDefaults; }
			set
			{
				_bDefaults = value;
				Invalidate();
			}
		}

		internal IParameterProvider Provider
		{
			get { return _provider; }
		}

		/// <summary>Shows the changed value of the element's row.</summary>
		public void UpdateNode(IDataElement dataelement)
		{
			if (dataelement == null)
				return;
			for (int i = 0; i < this.UnderlyingModel.Sentinel.ChildCount; i++)
			{
				DPMasterParameterNode node = this.UnderlyingModel.Sentinel.GetChild(i) as DPMasterParameterNode;
				if (node != null && node.Identifier == dataelement.Identifier)
					this.RaiseChanged(new TreeTableModelEventArgs(null, i, node));
			}
		}

		/// <summary>Shows all values again.</summary>
		public void Invalidate()
		{
			if (this.UnderlyingModel.Sentinel.ChildCount > 0)
			{
				ITreeTableNode oldroot = this.UnderlyingModel.Sentinel.GetChild(0);
				this.RaiseStructureChanged(new TreeTableModelEventArgs(null, 0, oldroot));
			}
		}
	}

	/// <summary>A row of the master's bus parameters: the sub-element of that identifier.</summary>
	internal class DPMasterParameterNode : ITreeTableNode
	{
		private DPMasterParametersTreeModel _model;

		internal DPMasterParameterNode(DPMasterParametersTreeModel model, string stIdentifier)
		{
			_model = model;
			Identifier = stIdentifier;
		}

		internal string Identifier { get; private set; }

		private IDataElement GetElement(bool bToModify)
		{
			IDataElement param = _model.Provider.GetParameter(bToModify) as IDataElement;
			return param != null && param.HasSubElements ? param.SubElements[Identifier] : null;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return nColumnIndex == DPMasterParametersTreeModel.COLIDX_VALUE && !_model.Defaults;
		}

		public object GetValue(int nColumnIndex)
		{
			IDataElement element = GetElement(false);
			if (element == null)
				return string.Empty;
			switch (nColumnIndex)
			{
				case DPMasterParametersTreeModel.COLIDX_PARAMETER:
					return string.IsNullOrEmpty(element.VisibleName) ? element.Identifier : element.VisibleName;
				case DPMasterParametersTreeModel.COLIDX_VALUE:
					return element.Value;
				case DPMasterParametersTreeModel.COLIDX_UNIT:
					return element.Unit ?? string.Empty;
				default:
					return string.Empty;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			if (nColumnIndex != DPMasterParametersTreeModel.COLIDX_VALUE || value == null)
				return;
			IDataElement element = GetElement(true);
			if (element == null)
				return;
			try
			{
				// The value is kept as the number the text gives (16#.. and 2#.. too).
				element.Value = ParameterUtil.GetNumeric(value.ToString()).ToString();
			}
			catch (Exception e)
			{
				PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(e.Message);
			}
			_model.UpdateNode(element);
		}

		public bool HasChildren
		{
			get { return false; }
		}

		public int ChildCount
		{
			get { return 0; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new InvalidOperationException("No childs are defined for this kind of node");
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new InvalidOperationException("No childs are defined for this kind of node");
		}
	}
}

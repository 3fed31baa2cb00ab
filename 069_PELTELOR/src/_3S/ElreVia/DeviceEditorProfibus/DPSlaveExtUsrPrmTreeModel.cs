/*
 * Builds a flat three-column table of GSD extended user parameters, with one root row for each
 * data reference whose definition is found, visible and inside a range the provider reports as
 * public. The value column uses the generic cell renderer and editor so that rows can return
 * choice or range cell data. Each ExtUsrPrmNode reads the local symbolic flag when it decides
 * whether to show numbers or texts.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	using System;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;

	/// <summary>
	/// Our own TreeModel to dispaly a ISlaveExtUsrPrm
	/// </summary>
	class DPSlaveExtUsrPrmTreeModel : BaseDPUsrPrmTreeModel
	{
		private bool _symbolic;

		/// <summary>
		/// Creates a new DPSlaveExtUsrPrmTreeModel
		/// </summary>
		/// <param name="usrprm">Interface to user parameter data</param>
		/// <param name="provider">Interface to extuserprmdata</param>
		/// <param name="symbolic">Shall symbolic <paramref name="provider"/>s be displayed</param>
		public DPSlaveExtUsrPrmTreeModel(IUsrPrmContainer usrprm, IExtUsrPrmDataProvider provider, bool symbolic)
			: base(usrprm)
		{
			_symbolic = symbolic;

			// Create header
			this.UnderlyingModel.AddColumn(Strings.DPSlaveUsrPrm_ParameterColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(Strings.DPSlaveUsrPrm_ValueColumn, HorizontalAlignment.Right, GenericCellTreeTableViewRenderer.Generic, GenericCellTreeTableViewEditor.Silent, true);
			this.UnderlyingModel.AddColumn(Strings.DPSlaveUsrPrm_ValueRangeColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			Refill(provider);
		}

		public override bool SupportsSymbolic
		{
			get
			{
				return true; // always
			}
		}

		public override bool Symbolic
		{
			get
			{
				return _symbolic;
			}
			set
			{
				_symbolic = value;
			}
		}

		private void Refill(IExtUsrPrmDataProvider provider)
		{
			this.UnderlyingModel.ClearRootNodes();

			// A provider without data makes the constructor throw, while a null data image just
			// leaves the table empty.
			if(provider.HasData)
			{
				byte[] dataImage = _usrprm.DataImage;
				if(dataImage != null)
				{
					foreach(ExtUserPrmDataRef dataref in provider.DataRef)
					{
						ExtUserPrmData data = null;
						// References whose number has no definition in the provider are skipped.
						if(provider.Data.TryGetValue((ushort)dataref.lRefNumber, out data))
						{
							// A bitfield sits inside one byte, so one byte is checked; other types
							// pass their full size, e.g. a size-2 value at offset 4 asks about
							// offset 4 with size 2.
							long lSize = 1;							
							if(data != null && !data.DataType.IsBitfield)
							{
								lSize = data.DataType.Size;
							}

							if(data != null && data.Visible && provider.RangeIsPublic(dataref.lOffset, lSize))						
							{								
								AddNode(dataref, data, provider);
							}
						}
					}
				}
			}
			else
			{
				throw new ArgumentException("The GSD does not contain ExtUsrPrmData");
			}
		}

		private void AddNode(ExtUserPrmDataRef dataref, ExtUserPrmData data, IExtUsrPrmDataProvider provider)
		{
			ExtUsrPrmNode node = new ExtUsrPrmNode(this, dataref, data, provider);
			this.UnderlyingModel.AddRootNode(node);
		}
	}
}

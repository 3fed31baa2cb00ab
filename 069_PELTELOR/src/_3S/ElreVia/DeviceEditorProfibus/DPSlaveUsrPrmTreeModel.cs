/*
 * Shows the user parameter data as raw bytes, with one editable root row for each byte of the
 * container's data image, plain text columns and no symbolic mode.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	using System;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;

	/// <summary>
	/// Our own TreeModel to dispaly a ISlaveUsrPrm
	/// </summary>
	class DPSlaveUsrPrmTreeModel : BaseDPUsrPrmTreeModel
	{
		/// <summary>
		/// Creates a new DPSlaveUsrPrmTreeModel
		/// </summary>		
		public DPSlaveUsrPrmTreeModel(IUsrPrmContainer usrprm)
			: base(usrprm)
		{
			// Create header
			this.UnderlyingModel.AddColumn(Strings.DPSlaveUsrPrm_ParameterColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(Strings.DPSlaveUsrPrm_ValueColumn, HorizontalAlignment.Right, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
			this.UnderlyingModel.AddColumn(Strings.DPSlaveUsrPrm_ValueRangeColumn, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			Refill();
		}

		public override bool SupportsSymbolic
		{
			get
			{
				return false; // Never
			}
		}

		public override bool Symbolic
		{
			get
			{
				return false; // Never
			}
			set
			{
				// Only switching symbolic on is rejected; assigning false is accepted and has no
				// effect.
				if(value)
				{
					throw new InvalidOperationException("UsrPrmTreeModel is never symbolic");
				}
			}
		}

		private void Refill()
		{
			this.UnderlyingModel.ClearRootNodes();

			// Rows hold only their byte index, so values are read from the image on demand, but
			// the row count comes from the image length here, e.g. a 5-byte image gives rows 0 to
			// 4 and a null image gives none.
			byte[] dataImage = _usrprm.DataImage;
			if(dataImage != null)
			{
				for(int i=0; i < dataImage.Length; i++)
				{
					this.AddNode(i);
				}
			}			
		}

		private void AddNode(int idx)
		{
			UsrPrmNode node = new UsrPrmNode(this, idx);
			this.UnderlyingModel.AddRootNode(node);
		}	
	}
}

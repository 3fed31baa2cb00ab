namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	using System;

	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;

	/// <summary>
	/// A node for a tree in the corresponding TreeModel.
	/// </summary>
	class UsrPrmNode : BaseUsrPrmNode
	{
		/// <summary>
		/// Position of the shown byte in the data image.
		/// </summary>
		private int _idx;

		/// <summary>
		/// Creates a new node.
		/// </summary>
		/// <param name="model">The model, the node belongs to.</param>
		/// <param name="idx">The index, the node represents.</param>
		public UsrPrmNode(BaseDPUsrPrmTreeModel model, int idx)
			: base(model)
		{
			_idx = idx;
		}

		public override bool IsEditable(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
				case BaseDPUsrPrmTreeModel.COLIDX_PARAMETER:
					return false;

				case BaseDPUsrPrmTreeModel.COLIDX_VALUE:
					return true;

				case BaseDPUsrPrmTreeModel.COLIDX_VALUERANGE:
					return false;

				default:
					return false;
			}
		}

		public override Object GetValue(int nColumnIndex)
		{   
			switch(nColumnIndex)
			{
				case BaseDPUsrPrmTreeModel.COLIDX_PARAMETER:
					return String.Format("{0} {1:D}", Strings.DPSlaveUsrPrm_Byte, _idx);

				case BaseDPUsrPrmTreeModel.COLIDX_VALUE:    
					// The byte is read on every call, so the cell follows changes made elsewhere.
					// The index must stay below the image length.
					return String.Format("16#{0:X2}", _model.UsrPrm.DataImage[_idx] );

				case BaseDPUsrPrmTreeModel.COLIDX_VALUERANGE:
					return " " + Strings.DPSlaveUsrPrm_ValueRangeByte;

				default:
					return String.Empty;
			}
		}


		public override void SetValue(int nColumnIndex, Object value)
		{   
			bool bChanged = false;

			switch(nColumnIndex)
			{
				case BaseDPUsrPrmTreeModel.COLIDX_VALUE:
					// The number is narrowed to one byte. A value outside 0..255 raises an
					// OverflowException instead of being stored.
					byte nNewValue = checked((byte)ParameterUtil.GetNumeric(value.ToString()));
					byte[] byteData = _model.UsrPrm.DataImage;
					byteData[_idx] = nNewValue;
					// The write back through the setter is required: UsrPrmContainer returns a
					// fresh array on every read, so changing only the array would store nothing.
					_model.UsrPrm.DataImage = byteData; //reassign
					bChanged = true;
					break;
			}

			if(bChanged)
			{
				_model.RaiseChanged(this);
			}
		}

	}
}

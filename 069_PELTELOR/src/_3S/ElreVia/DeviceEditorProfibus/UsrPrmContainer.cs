namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	using System;

	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.DeviceObject;

	class UsrPrmContainer : IUsrPrmContainer
	{
		private IDataElement _usrprmdata;
		protected IParameter _symbolic;

		/// <summary>
		/// Create a new UsrPrmContainer, which provides the user parameter data as a byte array
		/// </summary>
		/// <param name="usrprmdata">The data element holding the user parameter data.</param>
		/// <param name="symbolic">The parameter holding the symbolic flag.</param>
		public UsrPrmContainer(IDataElement usrprmdata, IParameter symbolic)
		{
			_usrprmdata = usrprmdata;
			_symbolic = symbolic;
		}

		public byte[] DataImage
		{
			get
			{
				if(_usrprmdata != null)
				{
					// Each read returns a new array sized from the element's bit size, so changes
					// must be written back through the setter. Without a data element the image is
					// null.
					byte[] array = new byte[ParameterUtil.ByteSizeFromBitSize(_usrprmdata.GetBitSize())];
					return ParameterUtil.FillByteArray(array, _usrprmdata.Value);
				}
				return null;				
			}
			set
			{
				if(_usrprmdata != null)
				{
					_usrprmdata.Value = ParameterUtil.ByteArrayToByteString(value);
				}
				else
				{
					// Writing is rejected when there is no data element.
					throw new InvalidOperationException("No data element set");
				}
			}
		}

		public void SetToDefault()
		{
			if(_usrprmdata != null)
			{
				_usrprmdata.Value = _usrprmdata.DefaultValue;
			}
		}

		public bool Symbolic
		{
			get
			{
				return ParameterUtil.GetBool(_symbolic.Value);
			}
			set
			{
				// The flag is stored as "TRUE" or "FALSE".
				_symbolic.Value = value.ToString().ToUpperInvariant();
			}
		}			
	}
}

using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorJ1939.Controls.PropertyGridHelper;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
	/// <summary>
	/// Grid model for several selected signals at once, offering only the enable-conversion switch.
	/// ENABLECONV_ID must stay equal to ConfigSignal.ENABLECONV_ID because it indexes each signal's
	/// own grid.
	/// </summary>
	public class SignalMultiSelectGroup
	{
		#region ID Definition
		/// <summary>
		/// PropertyID of the Parameter Enable Conversion
		/// </summary>
		public const uint ENABLECONV_ID = 9;
		#endregion

		private PropertyContainer _PropertyList = null;
		private List<ConfigSignal> SignalList = null;

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="Signals">List of selected signals</param>
		public SignalMultiSelectGroup(List<ConfigSignal> Signals)
		{
			this.SignalList = Signals;
		}
        /// <summary>
        /// Gets the property grid containing One or multiple signals.
        /// </summary>
        public PropertyContainer PropertyList
		{
			get
			{
				if (_PropertyList == null)
					InitializeProperties();

				return _PropertyList;
			}
		}

        /// <summary>
        /// Initializes the property grid with the csorresponding selected signal parameters.
        /// </summary>
		private void InitializeProperties()
		{
			_PropertyList = new PropertyContainer();
			this._PropertyList.PropertyValueChanged += new PropertyValueChangedHandler(PropertyList_PropertyValueChanged);

			//Conversion Property
			StringCustomProperty prop2 = null;
			bool bValue = false;
			bool bValueEqual = true;
			// An empty selection shows "False", since bValue stays false and counts as equal.
			if (SignalList.Count > 0)
				bValue = SignalList[0].bEnableConversion;
			foreach(ConfigSignal Signal in SignalList)
			{
				if(bValue != Signal.bEnableConversion)
				{
					bValueEqual = false;
					break;
				}
			}
			// Differing values across the selection are shown as an empty entry rather than True
			// or False.
			prop2 = new StringCustomProperty(ENABLECONV_ID, Strings.EnableConv, Strings.EnableConvDescription, Strings.ConversionCategory, bValueEqual ? bValue.ToString() : "");
			prop2.SetDropDownStyle(new string[2] { "True", "False" }, false);
			this._PropertyList.Add(prop2);
		}
        /// <summary>
        /// Provides the functionality to enable conversion for multiple selected signals.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void PropertyList_PropertyValueChanged(object sender, PropertyValueChangedArgs e)
		{
			CustomProperty p = e.ChangedProperty;
			switch (p.Key)
			{
				case ENABLECONV_ID:
					foreach (ConfigSignal Signal in SignalList)
                    {
						// Signals whose entry is read-only (more than 64 bits) are skipped and
						// keep conversion off. Reading PropertyList here builds a signal's grid if
						// it does not exist yet.
						if (!Signal.PropertyList[ENABLECONV_ID].IsReadOnly)
							Signal.PropertyList[ENABLECONV_ID].Value = p.Value;
                    }
					break;
			}
		}
	}
}

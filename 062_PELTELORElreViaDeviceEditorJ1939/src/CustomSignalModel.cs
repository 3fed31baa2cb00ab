/*
 * Wraps one ConfigSignal in a bindable editor model and exposes its fields as properties. Each
 * setter writes straight into the signal and raises PropertyChanged. Scaling and offset are the
 * exception: they are kept as text so the user can type input that is not yet valid. A number only
 * reaches the signal when the IDataErrorInfo indexer validates that column. Two lazily built
 * key/label lists feed the byte order and data type selectors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
	public class CustomSignalModel : INotifyPropertyChanged, IDataErrorInfo
	{
		/// <summary> Contains the custom signal and is not visible/editable in the message columns. </summary>
		private ConfigSignal _Signal = null;

		public CustomSignalModel()
		{
			// Running the defaults here means Signal and the text fields are never null after
			// construction.
			SetDefaultValues();
		}
		/// <summary> Sets default values to the items. </summary>
		public void SetDefaultValues()
		{
			// Replaces the whole object, so a reference taken earlier from Signal keeps the old
			// values. The text fields are reset to match the new numbers, "1" and "0", so text and
			// number agree again.
			_Signal = new ConfigSignal();
			_Signal.sName = "Signal";
			_Signal.eDatatype = J1939Datatype.UNSIGNED;
			_Signal.usBitSize = 1;
			_Signal.dScaling = 1;
			_sScaling = _Signal.dScaling.ToString();
			_Signal.dOffset = 0;
			_sOffset = _Signal.dOffset.ToString();
		}

		/// <summary>Gets the configuration signal.</summary>
		public ConfigSignal Signal
		{
			get
			{
				return _Signal;
			}
		}

		/// <summary>Notify changed values.</summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>Notify changed values.</summary>
		protected void NotifyPropertyChanged(string info)
		{
			if (null != this.PropertyChanged)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		#region data binding items
		/// <summary>Gets then SPN.</summary>
		public uint SPN
		{
			get
			{
				return _Signal.uiSPN;
			}
			set
			{
				_Signal.uiSPN = value;
				this.NotifyPropertyChanged("SPN");
			}
		}
		/// <summary>Gets then name.</summary>
		public string Name
		{
			get
			{
				return _Signal.sName;
			}
			set
			{
				_Signal.sName = value;
				this.NotifyPropertyChanged("Name");
			}
		}
		/// <summary>Gets then bit size.</summary>
		public ushort BitSize
		{
			get
			{
				return _Signal.usBitSize;
			}
			set
			{
				_Signal.usBitSize = value;
				this.NotifyPropertyChanged("BitSize");
			}
		}
		/// <summary>Gets then description.</summary>
		public string Description
		{
			get
			{
				return _Signal.sDescription;
			}
			set
			{
				_Signal.sDescription = value;
				this.NotifyPropertyChanged("Description");
			}
		}
		/// <summary>Gets then enable conversion.</summary>
		public bool Conversion
		{
			get
			{
				return _Signal.bEnableConversion;
			}
			set
			{
				_Signal.bEnableConversion = value;
				this.NotifyPropertyChanged("Conversion");
			}
		}
		/// <summary>Gets then unit.</summary>
		public string Unit
		{
			get
			{
				return _Signal.sUnit;
			}
			set
			{
				_Signal.sUnit = value;
				this.NotifyPropertyChanged("Unit");
			}
		}
		/// <summary>Gets then scaling.</summary>
		private string _sScaling = "1";
		/// <summary>
		/// A setter stores only the text. Signal.dScaling changes when the indexer is asked for
		/// "Scaling", for example through Error.
		/// </summary>
		public string Scaling
		{
			get
			{
				return _sScaling;
			}
			set
			{
				_sScaling = value;
				this.NotifyPropertyChanged("Scaling");
			}
		}
		/// <summary>Gets then offset.</summary>
		private string _sOffset = "0";
		/// <summary>
		/// Same text-first handling as Scaling. Signal.dOffset is updated only when the indexer
		/// validates "Offset".
		/// </summary>
		public string Offset
		{
			get
			{
				return _sOffset;
			}
			set
			{
				_sOffset = value;
				this.NotifyPropertyChanged("Offset");
			}
		}
		/// <summary>Gets then byte order.</summary>
		public bool BigEndian
		{
			get
			{
				return _Signal.bBigEndian;
			}
			set
			{
				_Signal.bBigEndian = value;
				this.NotifyPropertyChanged("BigEndian");
			}
		}
		/// <summary>Gets then data type.</summary>
		public J1939Datatype DataType
		{
			get
			{
				return _Signal.eDatatype;
			}
			set
			{
				_Signal.eDatatype = value;
				this.NotifyPropertyChanged("DataType");
			}
		}
		#endregion

		#region data binding for some controls
		private List<KeyValuePair<bool, string>> _ByteOrderList = null;
		/// <summary>Gets then byte order items for data binding.</summary>
		public List<KeyValuePair<bool, string>> ByteOrderList
		{
			get
			{
				// Built on the first read and cached, so every later read returns the same list.
				// The false key pairs with little-endian to match the BigEndian flag.
				if (null == _ByteOrderList)
				{
					_ByteOrderList = new List<KeyValuePair<bool, string>>();
					_ByteOrderList.Add(new KeyValuePair<bool, string>(false, Strings.ByteOrderLittleEnd));
					_ByteOrderList.Add(new KeyValuePair<bool, string>(true, Strings.ByteOrderBigEnd));
				}
				return _ByteOrderList;
			}
		}
		/// <summary>Gets then data type items for data binding.</summary>
		private List<KeyValuePair<J1939Datatype, string>> _DataTypeList = null;
		public List<KeyValuePair<J1939Datatype, string>> DataTypeList
		{
			get
			{
				// Built once on first read. The keys are the enum values that DataType accepts.
				if (null == _DataTypeList)
				{
					_DataTypeList = new List<KeyValuePair<J1939Datatype, string>>();
					_DataTypeList.Add(new KeyValuePair<J1939Datatype, string>(J1939Datatype.UNSIGNED, Strings.Unsigned));
					_DataTypeList.Add(new KeyValuePair<J1939Datatype, string>(J1939Datatype.SIGNED, Strings.Signed));
					_DataTypeList.Add(new KeyValuePair<J1939Datatype, string>(J1939Datatype.FLOAT, Strings.Float));
					_DataTypeList.Add(new KeyValuePair<J1939Datatype, string>(J1939Datatype.DOUBLE, Strings.Double));
				}
				return _DataTypeList;
			}
		}

		#endregion

		#region IDataErrorInfo
		public string Error
		{
			get
			{
				// Concatenates the three column checks, so the result is empty only when all pass.
				// Calling it also copies valid scaling and offset text into Signal.
				return (this["Scaling"] + this["Offset"] + this["Name"]);
			}
		}
		public string this[string columnName]
		{
			get
			{
				// Returns an error text, or an empty string when the column is valid or not
				// checked. For valid numbers it also writes the parsed value into Signal as a side
				// effect.
				if(columnName == "Scaling")
				{
					double dScaling = 0;
					// Parses with the current culture. "0.5" sets dScaling to 0.5 and returns
					// empty, while "abc" returns the error and leaves the previous dScaling
					// unchanged.
					if (!double.TryParse(_sScaling, out dScaling))
						return Strings.ErrorNoDoubleValue;
					else
						this.Signal.dScaling = dScaling;
				}
				else if(columnName == "Offset")
				{
					double dOffset = 0;
					if (!double.TryParse(_sOffset, out dOffset))
						return Strings.ErrorNoDoubleValue;
					else
						this.Signal.dOffset = dOffset;
				}
				else if (columnName == "Name")
				{
					// Checks the signal's stored name directly, because Name has no separate text
					// field.
					if (string.IsNullOrEmpty(Signal.sName))
						return Strings.ErrorEmptyText;
				}
				return String.Empty;
			}
		}
		#endregion
	}
}

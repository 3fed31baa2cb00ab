/*
 * Presents one GSD extended user parameter as a table row, reading its value from the model's data
 * image at the reference offset with the parameter's data type. The constructor builds the cell
 * data once: a numeric choice list, plus an optional parallel text list, when texts or allowed
 * values exist; otherwise a range cell. GetValue rereads the image on every call and rebuilds
 * these cells around the current value. SetValue writes an edit back through PrmDataUtil and the
 * container's DataImage setter, then notifies the model.
 */
using System.Diagnostics;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;

	/// <summary>
	/// A node for a tree in the corresponding TreeModel.
	/// </summary>
	class ExtUsrPrmNode : BaseUsrPrmNode
	{
		private string _name;
		private string _valuerange;
		private bool _editable;
		private long _offset;
		private DataType _datatype;
		
		/// <summary>
		/// Choice cell over the numeric values, whose selection is the index of the current value.
		/// </summary>
		private FixedChoiceCellTreeTableViewCellData _data;
		/// <summary>
		/// Text list in the same order as _data, so one index selects in both; null when the GSD
		/// gives no texts.
		/// </summary>
		private FixedChoiceCellTreeTableViewCellData _dataSymbolic;
		/// <summary>
		/// Range cell, set only when neither texts nor a value list exist; CreateCellData sets
		/// either this or _data, never both.
		/// </summary>
		private Range32CellTreeTableViewCellData _datarange;

		/// <summary>
		/// Creates a new node.
		/// </summary>
		/// <param name="model">The model, the node belongs to.</param>
		/// <param name="dataref">The IExtUsrPrmDataRef reference for that uprm data element</param>		
		/// <param name="data">The IExtUsrPrmData for that uprm data element</param>
		/// <param name="provider">The provider of IExtUsrPrmData</param>
		public ExtUsrPrmNode(BaseDPUsrPrmTreeModel model, ExtUserPrmDataRef dataref, ExtUserPrmData data, IExtUsrPrmDataProvider provider)
			:base(model)
		{
			_name = data.Name;
			_valuerange = data.ValueRange;
			_editable = data.Changeable;
			_offset = dataref.lOffset;
			_datatype = data.DataType.Duplicate();
			// Must run after _offset and _datatype are set, because it reads the current value
			// from the image with them.
			CreateCellData(provider, data);
		}

		public override bool IsEditable(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
				case BaseDPUsrPrmTreeModel.COLIDX_PARAMETER:
					return false;

				case BaseDPUsrPrmTreeModel.COLIDX_VALUE:
					return _editable; //depending on data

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
					return _name;		
		
				case BaseDPUsrPrmTreeModel.COLIDX_VALUE:
					// Read fresh on each call, so a change made through another row or the
					// container shows up at once.
					long lValue = PrmDataUtil.GetValue(_model.UsrPrm.DataImage, _offset, _datatype);

					if(_datarange != null)
					{
						// Formatting follows the type's width and sign, e.g. a signed one-byte
						// value read as 255 is shown as -1.
						string strValue = this.GetNumericText(_datatype, lValue);
						this._datarange = new Range32CellTreeTableViewCellData(strValue, _datarange.Min, _datarange.Max, _datarange.Signed, _datarange.Converter);
						return this._datarange;
					}

					int idx = _data.Items.IndexOf(lValue.ToString());
					// Both choice cells get the same index so they stay in step; the model's
					// Symbolic flag then picks which one the view receives, falling back to the
					// numeric list when there are no texts.
					if(_dataSymbolic != null)
					{
						_dataSymbolic = new FixedChoiceCellTreeTableViewCellData(idx, _dataSymbolic.Items);
					}
					this._data = new FixedChoiceCellTreeTableViewCellData(idx, _data.Items);
					
					if (_model.Symbolic && _dataSymbolic != null)
					{
						return _dataSymbolic;
					}
					else
					{
						return _data;
					}

				case BaseDPUsrPrmTreeModel.COLIDX_VALUERANGE:
					return " " + _valuerange;

				default:
					return String.Empty;
			}
		}


		public override void SetValue(int nColumnIndex, Object value)
		{
			try
			{
				bool bChanged = false;
				GenericCellTreeTableViewCellData gdata = value as GenericCellTreeTableViewCellData;
				// Only generic cell data is accepted; anything else is ignored without writing.
				if(gdata == null)
				{
					return;
				}

				switch(nColumnIndex)
				{
					case BaseDPUsrPrmTreeModel.COLIDX_VALUE:
						long lValue = 0;
						if(gdata.Type == GenericCellDataType.Range)
						{
							Range32CellTreeTableViewCellData rdata = gdata as Range32CellTreeTableViewCellData;
							// The edited text is parsed with the cell's signedness, and the range
							// cache is replaced so the next read starts from it.
							lValue = ParameterUtil.GetNumeric(rdata.Value, rdata.Signed);
							this._datarange = new Range32CellTreeTableViewCellData(rdata.Value, rdata.Min, rdata.Max, rdata.Signed, rdata.Converter);
						}
						else if(gdata.Type == GenericCellDataType.FixedChoice)
						{
							FixedChoiceCellTreeTableViewCellData fdata = gdata as FixedChoiceCellTreeTableViewCellData;
							if(_dataSymbolic != null)
							{
								_dataSymbolic = new FixedChoiceCellTreeTableViewCellData(fdata.Selection, _dataSymbolic.Items);
							}
							this._data = new FixedChoiceCellTreeTableViewCellData(fdata.Selection, _data.Items);
							// An out-of-range selection leaves the switch before any write, so the
							// image stays unchanged and no change is raised.
							if(fdata.Selection < 0 || fdata.Selection >= fdata.Items.Count)
							{
								break;
							}
							// The numeric list supplies the value even when the user picked from
							// the text list, because the two lists share indices.
							lValue = Convert.ToInt64(_data.Items[fdata.Selection]);
						}
						// The value is written most significant byte first, e.g. 0x1234 in a
						// two-byte parameter at offset 3 sets byte 3 to 0x12 and byte 4 to 0x34.
						// The returned array is assigned back so that the container stores it.
						_model.UsrPrm.DataImage = PrmDataUtil.SetValue(_model.UsrPrm.DataImage, _offset, _datatype, (int)lValue);

						bChanged = true;
						break;
					default:
						break;
				}

				if(bChanged)
				{
					_model.RaiseChanged(this);
				}
			}
			catch(Exception e)
			{
				// Any failure, such as an offset past the end of the image, is shown as an error
				// message and the model is not notified.
				SystemInstances.Engine.MessageService.Error("Error updating userParameter: " + e.Message); //$NON-NLS$
			}
		}

		private void CreateCellData(IExtUsrPrmDataProvider provider, ExtUserPrmData data)
		{
			// The cell kind is chosen in order: a text reference gives numbers plus texts, else a
			// value list gives numbers only, else a numeric range.
			PrmText prmtext = provider.GetPrmText((ushort)data.TextRef);
			if(prmtext != null)
			{
				ArrayList textvalues = new ArrayList();
				ArrayList texts = new ArrayList();
				foreach(KeyValuePair<long, string> kvp in prmtext.Values)
				{
					textvalues.Add(kvp.Key);
					texts.Add(kvp.Value);
				}
				long lValue = PrmDataUtil.GetValue(_model.UsrPrm.DataImage, _offset, _datatype);
				// IndexOf gives -1 when the current value is not in the list, so the selection
				// index is then -1.
				int idx = textvalues.IndexOf(lValue);

				this._data = new FixedChoiceCellTreeTableViewCellData(idx, textvalues);
				this._dataSymbolic = new FixedChoiceCellTreeTableViewCellData(idx, texts);
			}
			else if(data.Values != null)
			{
				ArrayList values = new ArrayList();
				foreach(long lItem in data.Values)
				{
					values.Add(lItem);
				}
				long lValue = PrmDataUtil.GetValue(_model.UsrPrm.DataImage, _offset, _datatype);
				int idx = values.IndexOf(lValue);
				this._data = new FixedChoiceCellTreeTableViewCellData(idx, values);
			}
			else 
			{
				long lValue = PrmDataUtil.GetValue(_model.UsrPrm.DataImage, _offset, _datatype);

				long lMin = 0;
				long lMax = UInt32.MaxValue;
				GetMinMax(data, out lMin, out lMax);
				
				string strValue = this.GetNumericText(data.DataType, lValue);
				this._datarange = new Range32CellTreeTableViewCellData(strValue, lMin, lMax, _datatype.IsSigned, new Range32CellTreeTableViewCellData.Range32ValueConverter(ParameterUtil.GetNumeric));
			}
		}

		/// <summary>
		/// Bitfields show their low byte as unsigned; other types are cast to their width and sign,
		/// and sizes other than 1, 2 or 4 assert and give an empty string.
		/// </summary>
		private string GetNumericText(DataType dataType, long lValue)
		{
			if(dataType.IsBitfield)
			{
				byte bTest = (byte)lValue;
				return bTest.ToString();
			}
			else if(dataType.IsSigned)
			{
				switch(dataType.Size)
				{
					case 1:
						return ((SByte)lValue).ToString();

					case 2:
						return ((Int16)lValue).ToString();

					case 4:
						Int32 nTest = (Int32)lValue;
						return nTest.ToString();

					default:
						Debug.Assert(false, "Invalid datatype size");
						break;
				}
			}
			else 
			{
				switch(dataType.Size)
				{
					case 1:
						return ((byte)lValue).ToString();

					case 2:
						return ((UInt16)lValue).ToString();

					case 4:
						return ((UInt32)lValue).ToString();

					default:
						Debug.Assert(false, "Invalid datatype size");
						break;
				}
			}
			
			return String.Empty;
		}

		private void GetMinMax(ExtUserPrmData data, out long lMin, out long lMax)
		{
			lMin = 0;
			lMax = 0;

			// An explicit GSD range is reinterpreted at the parameter's width and sign; without
			// one, the full range of that type is used.
			if(data.Range != null)
			{
				if(_datatype.IsBitfield)
				{
					lMin = (byte)data.Range.Min;
					lMax = (byte)data.Range.Max;
				}
				else
				{
					if(_datatype.IsSigned)
					{
						switch(_datatype.Size)
						{
							case 1:
								lMin = (SByte)data.Range.Min;
								lMax = (SByte)data.Range.Max;
								break;

							case 2:
								lMin = (Int16)data.Range.Min;
								lMax = (Int16)data.Range.Max;
								break;

							case 4:
								lMin = (Int32)data.Range.Min;
								lMax = (Int32)data.Range.Max;
								break;

							// Unknown sizes leave both bounds at zero after the assert.
							default:
								Debug.Assert(false, "Invalid datatype size");
								break;
						}
					}
					else
					{
						switch(_datatype.Size)
						{
							case 1:
								lMin = (byte)data.Range.Min;
								lMax = (byte)data.Range.Max;
								break;

							case 2:
								lMin = (UInt16)data.Range.Min;
								lMax = (UInt16)data.Range.Max;
								break;

							case 4:
								lMin = (UInt32)data.Range.Min;
								lMax = (UInt32)data.Range.Max;
								break;

							default:
								Debug.Assert(false, "Invalid datatype size");
								break;
						}
					}
				}
			}
			else
			{
				if(_datatype.IsBitfield)
				{
					lMin = 0;
					// A bitfield from bit 2 to bit 4 is 3 bits wide, so its maximum is (1 << 3) -
					// 1 = 7.
					lMax = (1L << (_datatype.LastBit - _datatype.FirstBit + 1)) - 1;
				}
				else
				{
					if(_datatype.IsSigned)
					{
						switch(_datatype.Size)
						{
							case 1:
								lMin = SByte.MinValue;
								lMax = SByte.MaxValue;
								break;

							case 2:
								lMin = Int16.MinValue;
								lMax = Int16.MaxValue;
								break;
							
							case 4:
								lMin = Int32.MinValue;
								lMax = Int32.MaxValue;
								break;

							default:
								Debug.Assert(false, "Invalid datatype size");
								break;
						}
					}
					else 
					{
						switch(_datatype.Size)
						{
							case 1:
								lMin = byte.MinValue;
								lMax = byte.MaxValue;
								break;

							case 2:
								lMin = UInt16.MinValue;
								lMax = UInt16.MaxValue;
								break;

							case 4:
								lMin = UInt32.MinValue;
								lMax = UInt32.MaxValue;
								break;

							default:
								Debug.Assert(false, "Invalid datatype size");
								break;
						}
					}
				}
			}
		}
	}
}

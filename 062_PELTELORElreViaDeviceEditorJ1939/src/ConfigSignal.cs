/*
 * Extends Signal with a lazily built property-grid container and keeps the two in step in both
 * directions: the overridden setters push new values into existing grid entries, while the grid's
 * change handler writes edits straight into the backing fields. Whether conversion is enabled
 * decides which grid entries are editable and drives IOChannelDataType. IOChannelDataType derives
 * an IEC type name from bit size, datatype, scaling and offset; the text after its colon is shown
 * as a read-only entry and parsed into IOChannelTypeClass. ReadCurrentMapping separately copies
 * the variable mappings of the matching IO channel parameter from a connector into Mappings or
 * SubMappings.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorJ1939.Controls.PropertyGridHelper;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Globalization;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorJ1939{
    /// <summary>
    /// Configuration class for a signal which provides the data to display in the PropertyGrid
    /// </summary>
	[Serializable()]
	public class ConfigSignal : Signal
	{
		#region ID Definition
		/// <summary>
		/// PropertyID of the Parameter SPN
		/// </summary>
		public const uint SPN_ID = 0;
		/// <summary>
		/// PropertyID of the Parameter name
		/// </summary>
		public const uint NAME_ID = 1;
		/// <summary>
		/// PropertyID of the Parameter size
		/// </summary>
		public const uint BITSIZE_ID = 2;
		/// <summary>
		/// PropertyID of the Parameter link bit position
		/// </summary>
		public const uint BITPOSITION_ID = 3;
		/// <summary>
		/// PropertyID of the Parameter link byte position
		/// </summary>
		public const uint BYTEPOSITION_ID = 4;
		/// <summary>
		/// PropertyID of the Parameter BigEndian
		/// </summary>
		public const uint BYTEORDER_ID = 5;
		/// <summary>
		/// PropertyID of the Parameter Unit
		/// </summary>
		public const uint UNIT_ID = 6;
		/// <summary>
		/// PropertyID of the Parameter Scaling
		/// </summary>
		public const uint SCALING_ID = 7;
		/// <summary>
		/// PropertyID of the Parameter Offset
		/// </summary>
		public const uint OFFSET_ID = 8;
		/// <summary>
		/// PropertyID of the Parameter Enable Conversion
		/// </summary>
		public const uint ENABLECONV_ID = 9;
		/// <summary>
		/// PropertyID of the Parameter Min
		/// </summary>
		public const uint MINVAL_ID = 10;
		/// <summary>
		/// PropertyID of the Parameter Max
		/// </summary>
		public const uint MAXVAL_ID = 11;
		/// <summary>
		/// PropertyID of the Parameter description
		/// </summary>
		public const uint DESCRIPTION_ID = 12;
		/// <summary>
		/// PropertyID of the Parameter datatype
		/// </summary>
		public const uint DATATYPE_ID = 13;
		/// <summary>
		/// PropertyID of the Parameter IEC datatype
		/// </summary>
		public const uint IECTYPE_ID = 14;
		#endregion
		
		/// <summary>
		/// Stays null until PropertyList is first read; the overridden setters test it, so changes
		/// made before then only reach the base fields, and InitializeProperties later picks them
		/// up.
		/// </summary>
		private PropertyContainer _PropertyList = null;

		/// <summary>
		/// If the value conversion is enabled for this signal
		/// </summary>
		public bool bEnableConversion = false;
		/// <summary>
		/// Parameter ID of the corresponding IOChannel of the Signal
		/// </summary>
		public long lCurIOChannelID = 0;
		/// <summary>
		/// Variable mappings of the corresponding IOChannel
		/// </summary>
		public List<VariableMapping> Mappings;
		/// <summary>
		/// Variable mappings of the sub elements of the corresponding IOChannel
		/// </summary>
		public SortedList<uint, List<VariableMapping>> SubMappings;

		/// <summary>
		/// Property grid entries of this signal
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
        /// Standard constructor
        /// </summary>
		public ConfigSignal():base()
		{
		}

        /// <summary>
        /// Constructor with existing signal
        /// </summary>
        /// <param name="signal"></param>
		public ConfigSignal(Signal signal):base()
		{
			// The grid does not exist yet during construction, so these assignments reach only the
			// base fields; bEnableConversion is not copied and stays false.
			uiSPN = signal.uiSPN;
			sName = signal.sName;
			usBitSize = signal.usBitSize;
			Link = signal.Link;
			bBigEndian = signal.bBigEndian;
			eDatatype = signal.eDatatype;
			sDescription = signal.sDescription;
			dMax = signal.dMax;
			dMin = signal.dMin;
			dOffset = signal.dOffset;
			dScaling = signal.dScaling;
			sUnit = signal.sUnit;
		}

        /// <summary>
        /// Initializes the property list with the corresponding values.
        /// </summary>
		private void InitializeProperties()
		{
			_PropertyList = new PropertyContainer();
			// The handler is attached before entries are added, and every entry's key is one of
			// the ID constants, which the handler switches on.
			this._PropertyList.PropertyValueChanged += new PropertyValueChangedHandler(PropertyList_PropertyValueChanged);
			GenericCustomProperty prop = new GenericCustomProperty(SPN_ID, Strings.SPN, Strings.SPNDescription, Strings.GeneralCategory, this.uiSPN, typeof(uint));
			prop.SetRange(0, int.MaxValue);
			this._PropertyList.Add(prop);
			StringCustomProperty prop2 = new StringCustomProperty(NAME_ID, Strings.Name, Strings.SignalNameDescription, Strings.GeneralCategory, this.sName);
			this._PropertyList.Add(prop2);
			prop2 = new StringCustomProperty(DESCRIPTION_ID, Strings.Description, Strings.DescriptionDescription, Strings.GeneralCategory, this.sDescription);
			prop2.MultLineEditor = true;
			this._PropertyList.Add(prop2);
			prop = new GenericCustomProperty(BITSIZE_ID, Strings.LengthBits, Strings.BitSizeDescription, Strings.GeneralCategory, this.usBitSize, typeof(ushort));
			// Bit size is limited to 1 through 1785 × 8 = 14280 bits, and the byte position below
			// to 0 through 1784, the index of the last of 1785 bytes.
			prop.SetRange(1, 1785 * 8);
			this._PropertyList.Add(prop);
			prop = new GenericCustomProperty(BYTEPOSITION_ID, Strings.BytePosition, Strings.BytePositionDescription, Strings.GeneralCategory, this.BytePosition, typeof(uint));
			prop.SetRange(0, 1784);
			this._PropertyList.Add(prop);
			prop = new GenericCustomProperty(BITPOSITION_ID, Strings.BitPosition, Strings.BitPositionDescription, Strings.GeneralCategory, this.BitPosition, typeof(byte));
			// Bit and byte position are both views of the single absolute offset Link.usBitPos;
			// see BitPosition and BytePosition.
			prop.SetRange(0, 7);
			this._PropertyList.Add(prop);

			//Conversion Property
			prop2 = new StringCustomProperty(ENABLECONV_ID, Strings.EnableConv, Strings.EnableConvDescription, Strings.ConversionCategory, this.bEnableConversion.ToString());
			prop2.SetDropDownStyle(new string[2] { "True", "False" }, false);
			// Conversion cannot be switched on for signals wider than 64 bits; the change handler
			// applies the same rule when the bit size is edited.
			if (this._usBitSize > 64)
				prop2.IsReadOnly = true;
			
			this._PropertyList.Add(prop2);

			string sDatatype = String.Empty;
			// A datatype outside the four handled values shows as an empty string.
			switch (this.eDatatype)
			{
				case J1939Datatype.UNSIGNED:
					sDatatype = Strings.Unsigned;
					break;
				case J1939Datatype.SIGNED:
					sDatatype = Strings.Signed;
					break;
				case J1939Datatype.FLOAT:
					sDatatype = Strings.Float;
					break;
				case J1939Datatype.DOUBLE:
					sDatatype = Strings.Double;
					break;
			}
			prop2 = new StringCustomProperty(DATATYPE_ID, Strings.DataType, Strings.DataTypeDecription, Strings.ConversionCategory, sDatatype);
			prop2.SetDropDownStyle(new string[4] { Strings.Unsigned, Strings.Signed, Strings.Float, Strings.Double }, false);
			// The datatype, byte order, scaling, offset, min, max and unit entries start read-only
			// unless conversion is enabled; the ENABLECONV_ID case of the handler toggles them
			// later.
			prop2.IsReadOnly = !this.bEnableConversion;
			this._PropertyList.Add(prop2);

			prop2 = new StringCustomProperty(BYTEORDER_ID, Strings.ByteOrder, Strings.ByteOrderDescription, Strings.ConversionCategory, this.bBigEndian ? Strings.ByteOrderBigEnd : Strings.ByteOrderLittleEnd);
			prop2.SetDropDownStyle(new string[] { Strings.ByteOrderLittleEnd, Strings.ByteOrderBigEnd }, false);
			prop2.IsReadOnly = !this.bEnableConversion;
			this._PropertyList.Add(prop2);
			prop = new GenericCustomProperty(SCALING_ID, Strings.Scaling, Strings.ScalingDescription, Strings.ConversionCategory, this.dScaling, typeof(double));
			prop.IsReadOnly = !this.bEnableConversion;
			this._PropertyList.Add(prop);
			prop = new GenericCustomProperty(OFFSET_ID, Strings.Offset, Strings.OffsetDescription, Strings.ConversionCategory, this.dOffset, typeof(double));
			prop.IsReadOnly = !this.bEnableConversion;
			this._PropertyList.Add(prop);
			prop = new GenericCustomProperty(MINVAL_ID, Strings.MinValue, Strings.MinValueDescription, Strings.ConversionCategory, this.dMin, typeof(double));
			prop.IsReadOnly = !this.bEnableConversion;
			this._PropertyList.Add(prop);
			prop = new GenericCustomProperty(MAXVAL_ID, Strings.MaxValue, Strings.MaxValueDescription, Strings.ConversionCategory, this.dMax, typeof(double));
			prop.IsReadOnly = !this.bEnableConversion;
			this._PropertyList.Add(prop);
			prop2 = new StringCustomProperty(UNIT_ID, Strings.Unit, Strings.UnitDescription, Strings.ConversionCategory, this.sUnit);
			prop2.IsReadOnly = !this.bEnableConversion;
			this._PropertyList.Add(prop2);
			//Informations
			prop2 = new StringCustomProperty(IECTYPE_ID, Strings.IECDataType, Strings.IECDataTypeDescription, Strings.ConversionCategory, IECDatatypeDisplayString);
			// The IEC entry is derived, never edited directly, and is refreshed through
			// UpdateIECDatatypeProperty.
			prop2.IsReadOnly = true;
			this._PropertyList.Add(prop2);
		}

        #region GETTERS AND SETTERS FOR Signal (to set the property in the grid)
        ///<inheritdoc cref="Signal.uiSPN"/>
		public override uint uiSPN
		{
			get { return base.uiSPN; }
			set 
			{
				// Same pattern in each setter below: mirror the value into the grid entry only
				// once the container exists, then store it in the base class.
				if (this._PropertyList != null)
					this._PropertyList[SPN_ID].Value = value;

				base.uiSPN = value;
			}
		}

        ///<inheritdoc cref="Signal.sName"/>
		public override string sName
		{
			get { return base.sName; }
			set
			{
				if (this._PropertyList != null)
					this._PropertyList[NAME_ID].Value = value;
				
				base.sName = value;
			}
		}

        ///<inheritdoc cref="Signal.sDescription"/>
		public override string sDescription
		{
			get { return base.sDescription; }
			set
			{
				if (this._PropertyList != null)
					this._PropertyList[DESCRIPTION_ID].Value = value;

				base.sDescription = value;
			}
		}

        ///<inheritdoc cref="Signal.sUnit"/>
		public override string sUnit
		{
			get { return base.sUnit; }
			set
			{
				if (this._PropertyList != null)
					this._PropertyList[UNIT_ID].Value = value;

				base.sUnit = value;
			}
		}

        ///<inheritdoc cref="Signal.dMin"/>
		public override double dMin
		{
			get { return base.dMin; }
			set
			{
				if (this._PropertyList != null)
					this._PropertyList[MINVAL_ID].Value = value;

				base.dMin = value;
			}
		}

        ///<inheritdoc cref="Signal.dMax"/>
		public override double dMax
		{
			get { return base.dMax; }
			set
			{
				if (this._PropertyList != null)
					this._PropertyList[MAXVAL_ID].Value = value;

				base.dMax = value;
			}
		}

        ///<inheritdoc cref="Signal.usBitSize"/>
		public override ushort usBitSize
		{
			get { return base.usBitSize; }
			set
			{
				if (this._PropertyList != null)
					this._PropertyList[BITSIZE_ID].Value = value;

				base.usBitSize = value;
			}
		}

        ///<inheritdoc cref="Signal.dOffset"/>
		public override double dOffset
		{
			get { return base.dOffset; }
			set
			{
				if (this._PropertyList != null)
					this._PropertyList[OFFSET_ID].Value = value;

				base.dOffset = value;
			}
		}

        ///<inheritdoc cref="Signal.dScaling"/>
		public override double dScaling
		{
			get { return base.dScaling; }
			set
			{
				if (this._PropertyList != null)
					this._PropertyList[SCALING_ID].Value = value;

				base.dScaling = value;
			}
		}

        ///<inheritdoc cref="Signal.eDatatype"/>
		public override J1939Datatype eDatatype
		{
			get { return base.eDatatype; }
			set
			{
				// The grid shows the localized label that the datatype dropdown offers, so the
				// enum is translated here; any other value shows as an empty string.
				if (this._PropertyList != null)
					this._PropertyList[DATATYPE_ID].Value = value == J1939Datatype.UNSIGNED ? Strings.Unsigned : value == J1939Datatype.SIGNED ? Strings.Signed : value == J1939Datatype.FLOAT ? Strings.Float : value == J1939Datatype.DOUBLE ? Strings.Double : String.Empty;

				base.eDatatype = value;
			}
		}

        ///<inheritdoc cref="Signal.bBigEndian"/>
		public override bool bBigEndian
		{
			get { return base.bBigEndian; }
			set
			{
				if (this._PropertyList != null)
					this._PropertyList[BYTEORDER_ID].Value = value ? Strings.ByteOrderBigEnd : Strings.ByteOrderLittleEnd;

				base.bBigEndian = value;
			}
		}

        /// <summary>
        /// Gets the BitPostion, which range is 0 to 7.
        /// </summary>
		public byte BitPosition
		{
			// Link.usBitPos is an absolute bit offset; for example 21 gives bit 5 here and byte 2
			// from BytePosition.
			get { return (byte)(Link.usBitPos % 8); }
            // Keeps the byte part and replaces the bit part: with usBitPos 21, setting 3 gives 16
            // + 3 = 19.
            set { Link.usBitPos = (ushort)((Link.usBitPos / 8) * 8 + value); }
		}

        /// <summary>
        /// Gets the BytePosition, which is in one  range with the BitPosition. The number of bits between this two Paramter need to be smaller than the bitsize.
        /// </summary>
        public uint BytePosition
        {
			get { return (uint)(Link.usBitPos / 8); }     
            // Keeps the bit part and replaces the byte part: with usBitPos 21, setting 4 gives 5 +
            // 32 = 37.
            set { Link.usBitPos = (ushort)((Link.usBitPos % 8) + (value * 8)); }
        }
		#endregion
		
        private void PropertyList_PropertyValueChanged(object sender, PropertyValueChangedArgs e)
		{
			CustomProperty p = e.ChangedProperty;
			// Edits go to the protected backing fields rather than the overridden setters, which
			// would write the value back into the grid entry it came from; the casts rely on each
			// entry holding the type it was created with.
			switch (p.Key)
			{
				case SPN_ID:
					this._uiSPN = (uint)p.Value;
					break;
				case NAME_ID:
					this._sName = (string)p.Value;
					break;
				case DESCRIPTION_ID:
					this._sDescription = (string)p.Value;
					break;
				case BITSIZE_ID:
					// Crossing 64 bits locks the conversion entry and resets its shown value to
					// False; at or below 64 it becomes editable again without changing its value.
					this._usBitSize = (ushort)p.Value;
					if (this._usBitSize > 64)
					{
						this._PropertyList[ENABLECONV_ID].IsReadOnly = true;
						this._PropertyList[ENABLECONV_ID].Value = "False";
					}
					else
						this._PropertyList[ENABLECONV_ID].IsReadOnly = false;

					this.UpdateIECDatatypeProperty();
					break;
				case BITPOSITION_ID:
					// Position edits go through the properties so only the matching part of
					// Link.usBitPos changes.
					this.BitPosition = (byte)p.Value;									
					break;
				case BYTEPOSITION_ID:
					this.BytePosition = (uint)p.Value;					
					break;
				case BYTEORDER_ID:
					// Any label other than the big-endian one means little-endian.
					this._bBigEndian = ((string)p.Value).Equals(Strings.ByteOrderBigEnd);
					break;
				case UNIT_ID:
					this._sUnit = (string)p.Value;
					break;
				case SCALING_ID:
					this._dScaling = (double)p.Value;
					this.UpdateIECDatatypeProperty();
					break;
				case OFFSET_ID:
					this._dOffset = (double)p.Value;
					this.UpdateIECDatatypeProperty();
					break;
				case ENABLECONV_ID:
					// The dropdown holds the texts True and False, which bool.Parse accepts; the
					// seven conversion entries then follow the flag, and the IEC entry is
					// refreshed because it is empty without conversion.
					this.bEnableConversion = bool.Parse((string)p.Value);
					this._PropertyList[UNIT_ID].IsReadOnly = !this.bEnableConversion;
					this._PropertyList[SCALING_ID].IsReadOnly = !this.bEnableConversion;
					this._PropertyList[OFFSET_ID].IsReadOnly = !this.bEnableConversion;
					this._PropertyList[MINVAL_ID].IsReadOnly = !this.bEnableConversion;
					this._PropertyList[MAXVAL_ID].IsReadOnly = !this.bEnableConversion;
					this._PropertyList[DATATYPE_ID].IsReadOnly = !this.bEnableConversion;
					this._PropertyList[BYTEORDER_ID].IsReadOnly = !this.bEnableConversion;

					this.UpdateIECDatatypeProperty();
					break;
				case MINVAL_ID:
					this._dMin = (double)p.Value;
					break;
				case MAXVAL_ID:
					this._dMax = (double)p.Value;
					break;
				case DATATYPE_ID:
					string sType = (string)p.Value;
					// A label matching none of the four leaves the previous datatype in place.
					if (sType.Equals(Strings.Unsigned))
						this._eDatatype = J1939Datatype.UNSIGNED;
					else if (sType.Equals(Strings.Signed))
						this._eDatatype = J1939Datatype.SIGNED;
					else if (sType.Equals(Strings.Float))
						this._eDatatype = J1939Datatype.FLOAT;
					else if (sType.Equals(Strings.Double))
						this._eDatatype = J1939Datatype.DOUBLE;
					this.UpdateIECDatatypeProperty();
					break;
			}
		}

        /// <summary>
        /// Updates the Property Diplay string of the IEC Datatype in the PropertyGrid
        /// </summary>
        private void UpdateIECDatatypeProperty()
        {
            // Called only after edits that feed IOChannelDataType (bit size, scaling, offset,
            // conversion flag, datatype); name, unit, min, max, byte order and positions leave it
            // unchanged.
            this._PropertyList[IECTYPE_ID].Value = IECDatatypeDisplayString;
        }

        /// <summary>
        /// Returns the number of fractional digits of the value, also for exponent notation
        /// </summary>
        private static int FractionDigits(double value)
        {
            // Invariant culture guarantees '.' as separator and 'E' for exponents; for example
            // 1.5E-05 splits into mantissa 1.5 with one digit, then subtracting exponent -5 gives
            // 6.
            string[] parts = value.ToString(CultureInfo.InvariantCulture).Split('E');
            string[] mantissa = parts[0].Split('.');
            int count = mantissa.Length > 1 ? mantissa[1].Length : 0;
            if (parts.Length > 1)
                count -= int.Parse(parts[1], CultureInfo.InvariantCulture);
            // Large exponents can push the count negative, for example 1E+20 gives 0 - 20, so it
            // is clamped to zero.
            return Math.Max(count, 0);
        }

        /// <summary>
        /// Returns the IEC display string
        /// </summary>
		private string IECDatatypeDisplayString
		{
			get
			{
				// Without conversion the IEC entry is empty, even though IOChannelDataType still
				// returns a raw type then.
				if (this.bEnableConversion)
				{
					string sIOChannelDataType = IOChannelDataType;
					if (!String.IsNullOrEmpty(sIOChannelDataType))
					{
						// Drops the namespace prefix, for example std:UINT becomes UINT.
						return sIOChannelDataType.Split(':')[1];
					}
					else
					{
						return String.Empty;
					}
				}
				else
				{
					return String.Empty;
				}
			}
		}

        /// <summary>
        /// Typeclass of the current datatype
        /// </summary>
		public TypeClass IOChannelTypeClass
		{
			get
			{
				string sDatatype = this.IECDatatypeDisplayString;
				if (String.IsNullOrEmpty(sDatatype))
					return TypeClass.unknown;

				// Parsed case-insensitively into TypeClass; Enum.Parse throws ArgumentException
				// for text that names no member.
				return (TypeClass)Enum.Parse(typeof(TypeClass), sDatatype, true);
			}
		}

        /// <summary>
        /// IO channel data type of the corresponding IOChannel
        /// </summary>
        public string IOChannelDataType
        {
            get
            {
                // Zero bits has no type, and conversion is not supported above 64 bits, matching
                // the read-only rule in the grid; without conversion, wider signals still get a
                // byte array type below.
                if (usBitSize == 0 || this.bEnableConversion && usBitSize > 64)
                    return String.Empty;

                #region Calculate Type with scaling and conversion
                if (this.bEnableConversion)
                {
                    // A one-bit signal with identity conversion is BOOL whatever its datatype.
                    if (dScaling == 1 && dOffset == 0 && usBitSize == 1)
                        return "std:BOOL";

                    #region calculate minimal and maximal bitsize
                    decimal minBitsizeInt = 0;
                    decimal maxBitsizeInt = 0;

                    if (eDatatype == J1939Datatype.UNSIGNED)
                    {
                        minBitsizeInt = 0;
                        // Raw integer range of the bit field, for example 16 bits unsigned gives 0
                        // to 65535.
                        maxBitsizeInt = (decimal)Math.Pow(2, usBitSize) - 1;
                    }
                    else if (eDatatype == J1939Datatype.SIGNED)
                    {
                        decimal minMaxBitsize = (decimal)Math.Pow(2, usBitSize) / 2;
                        minBitsizeInt = -1 * minMaxBitsize;
                        // Prefix decrement turns the half range into the upper bound: 8 bits gives
                        // 128, so -128 to 127.
                        maxBitsizeInt = --minMaxBitsize;
                    }
                    else if (eDatatype == J1939Datatype.FLOAT)
                        return "std:REAL";
                    else if (eDatatype == J1939Datatype.DOUBLE)
                        return "std:LREAL";
                    #endregion

                    #region calculate which data types are needed
					//Check if minimal or maximal value will be a integer number after conversion
					bool bScalingInteger = Math.Abs(dScaling - Math.Round(dScaling)) < Double.Epsilon;
					// Comparing with Double.Epsilon amounts to exact equality with the rounded
					// value, so 2.0 counts as whole and 0.5 does not.
					bool bOffsetInteger = Math.Abs(dOffset - Math.Round(dOffset)) < Double.Epsilon;
					//conversion needed to long or ulong, because it doesnt do it automatically
					if (dOffset > 0)
					{
						// This check can only set the flag: 40.0 truncates to 40 with no
						// remainder, while -2.5 truncates to -2 and leaves the flag as computed
						// above.
						UInt64 truncatedOffset = (UInt64)dOffset;

						if (this.dOffset - truncatedOffset == 0)
							bOffsetInteger = true;
					}
					else
					{
                        long truncatedOffset = (long)dOffset;

                        if (this.dOffset - truncatedOffset == 0)
                            bOffsetInteger = true;

                    }
                    double min;
					double max;
					double buffer;
					// Any fractional scaling or offset leads to REAL or LREAL; only whole-number
					// conversions reach the integer types below.
					if (!bScalingInteger || !bOffsetInteger)
					{
						min = 0;
						max = 0;
						
						//Calc min/max => same on float & double
						if (this.eDatatype == J1939Datatype.UNSIGNED)
						{
							// If the datatype is neither UNSIGNED nor SIGNED, min and max stay 0.
							min = (UInt64)minBitsizeInt * dScaling + dOffset;
							max = (UInt64)maxBitsizeInt * dScaling + dOffset;
						}
						else if (this.eDatatype == J1939Datatype.SIGNED)
						{
							min = (Int64)minBitsizeInt * dScaling + dOffset;
							max = (Int64)maxBitsizeInt * dScaling + dOffset;
						}

						//Swap
						if (min > max)
						{
							// A negative scaling reverses the bounds, for example 8 bits unsigned
							// with scaling -0.5 yields 0 and -127.5, swapped to -127.5 and 0.
							buffer = max;
							max = min;
							min = buffer;
						}

						//Calc either Float or Double
						if (min >= float.MinValue && max <= float.MaxValue)
						{
							//Check digits
							if (!bScalingInteger)
							{
								// The fractional digits are counted from the invariant text form,
								// including exponent notation. For example, 0.125 has
								// 3 digits and stays REAL, while 0.00390625 has 8 and needs LREAL.
								if (FractionDigits(dScaling) > 7)
									return "std:LREAL";
							}
							if (!bOffsetInteger)
							{
								if (FractionDigits(dOffset) > 7)
									return "std:LREAL";
							}

							// For example 8 bits unsigned, scaling 0.5, offset -40 spans -40 to
							// 87.5, within float range, and 0.5 has one fractional digit, so REAL.
							return "std:REAL";
						}
						else
							return "std:LREAL";
					}					
					
					decimal floatMin = 0;
					decimal floatMax = 0;
					// Decimal keeps the whole-number bounds exact, for example 16 bits unsigned
					// with offset -1000 spans -1000 to 64535.
					floatMin = minBitsizeInt * (decimal)dScaling + (decimal)dOffset;
					floatMax = maxBitsizeInt * (decimal)dScaling + (decimal)dOffset;
					decimal decimalbuffer;
					//Swap
					if (floatMin > floatMax)
					{
						decimalbuffer = floatMax;
						floatMax = floatMin;
						floatMin = decimalbuffer;
					}

					// A negative lower bound selects the signed types; otherwise only the upper
					// bound decides among the unsigned ones.
					bool minSmallerZero = floatMin < 0;
					if (minSmallerZero)
					{
						try
						{
							// Decimal.ToInt64 throws OverflowException outside the long range,
							// which the catch maps to LINT.
							Int64 lMin = Decimal.ToInt64(floatMin);
							Int64 lMax = Decimal.ToInt64(floatMax);
							// The smallest fitting type wins: -1000 to 64535 exceeds the short
							// range and becomes DINT.
							if (lMin >= SByte.MinValue && lMax <= SByte.MaxValue)
								return "std:SINT";
							else if (lMin >= short.MinValue && lMax <= short.MaxValue)
								return "std:INT";
							else if (lMin >= Int32.MinValue && lMax <= Int32.MaxValue)
								return "std:DINT";
							else if (lMin >= Int64.MinValue && lMax <= Int64.MaxValue)
								return "std:LINT";
						}
						catch (Exception)
						{
							return "std:LINT";
						}                        
					}
					else
                    {
						try
						{
							// For example 10 bits unsigned with scaling 2 reaches 2046, above byte
							// but within UInt16, giving UINT; values beyond ulong throw and end in
							// ULINT.
							UInt64 ulMax = Decimal.ToUInt64(floatMax);
							if (ulMax <= byte.MaxValue)
								return "std:USINT";
							else if (ulMax <= UInt16.MaxValue)
								return "std:UINT";
							else if (ulMax <= UInt32.MaxValue)
								return "std:UDINT";
							else if (ulMax <= UInt64.MaxValue)
								return "std:ULINT";
						}
						catch (Exception)
						{
							return "std:ULINT";
						}
                    }
                #endregion
                }
                #endregion

                #region RAW DATA
				else
				{
					// Raw types depend only on bit size: 1 bit is BIT, 2 to 8 bits a bit-field
					// type named with the bit count, 9 to 64 bits a byte array type named with the
					// byte count (12 bits gives 2), and wider signals an ARRAY of BYTE, for
					// example 100 bits gives 13 bytes and [0..12].
					if (usBitSize == 1)
						return "std:BIT";
					else if (usBitSize > 1 && usBitSize <= 8)
						return J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.BITFIELD_TYPE_PREFIX + usBitSize;
					else if (usBitSize > 8 && usBitSize <= 64)
						return J1939Constants.TYPE_NAMESPACE + ":" + J1939Constants.BYTEARRAY_TYPE_PREFIX + (ushort)((usBitSize + 7) / 8);
					else
						return "std:ARRAY [0.." + ((ushort)((usBitSize + 7) / 8) - 1) + "] OF BYTE";
				}
                #endregion

                return String.Empty;
            }
        }

		/// <summary>
		/// Reads all current mappings of the corresponding iochannels.
		/// </summary>
		/// <param name="con">Connector which belongs to the inspected device</param>
		/// <returns>returns true when the ioChannel parameter was found</returns>
		public bool ReadCurrentMapping(IConnector con)
		{
			// Nothing is read, and Mappings and SubMappings stay untouched, unless an IO channel
			// ID is set and the connector's host parameter set contains it.
			if (this.lCurIOChannelID != 0 && con != null && con.HostParameterSet != null && con.HostParameterSet.Contains(this.lCurIOChannelID))
			{
				IParameter param = con.HostParameterSet.GetParameter(this.lCurIOChannelID);
				if (param != null)
				{
					// Mappings is replaced before the branches, so a parameter with neither
					// variable mappings nor sub-elements ends with an empty list and a false
					// result.
					this.Mappings = new List<VariableMapping>();

					//----Read Variables for ParameterHead,which will also be found in Mappings----
					if (param.IoMapping != null && param.IoMapping.VariableMappings != null && param.IoMapping.VariableMappings.Count > 0)
					{
						// Only the variable name and the create-variable flag are copied from each
						// mapping; SubMappings is left as it was on this path.
						foreach (IVariableMapping varMap in param.IoMapping.VariableMappings)
						{
							VariableMapping map = new VariableMapping();
							map.sVarName = varMap.Variable;
							map.bCreateNewVariable = varMap.CreateVariable;							
							this.Mappings.Add(map);
						}
						return true;
					}
					else
					{
						//----Read Variables for sub-Parameters ONLY in PDO bitmapping----
						if (param.HasSubElements)
						{
							// Sub-elements are read only when the parameter itself has no variable
							// mappings; Mappings is cleared on this path.
							this.Mappings = null;
							this.SubMappings = new SortedList<uint, List<VariableMapping>>();
							// Keys are sub-element indices, and elements without mappings are
							// skipped, so keys can have gaps, for example 0 and 2.
							for (int i = 0; i < param.SubElements.Count; i++)
							{
								IDataElement dataElement = param.SubElements[i];
								if (dataElement.IoMapping != null && dataElement.IoMapping.VariableMappings != null && dataElement.IoMapping.VariableMappings.Count > 0)
								{
									//Create MappingList
									List<VariableMapping> tempList = new List<VariableMapping>();						
									foreach (IVariableMapping varMap in dataElement.IoMapping.VariableMappings)
									{
										//Create  Mapping
										VariableMapping map = new VariableMapping();
										map.sVarName = varMap.Variable;
										map.bCreateNewVariable = varMap.CreateVariable;

										//Add 
										tempList.Add(map);
									}
									//Add sub mapping
									this.SubMappings.Add((uint)i, tempList);
								}
							}
							// True even if no sub-element had mappings and SubMappings is empty.
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}

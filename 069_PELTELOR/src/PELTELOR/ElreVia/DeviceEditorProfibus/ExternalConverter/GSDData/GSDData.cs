/*
 * Plain data holders for a converted device description: other code in the same assembly fills
 * their internal fields, and callers read them back only through getter interfaces. GSDData is the
 * root. It always owns one IOChannelInfo, which holds input and output channel lists whose entries
 * can nest sub-channels. It also holds two optional ParameterInfo objects that exist only after
 * their Add method runs. Each ParameterInfo lists constant byte blocks and referenced parameters,
 * and a referenced parameter can point to bit-field, integer, range and enum-value descriptors.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ExternalConverter.GSDData
{
	class GSDData :  IGSDData
	{
		/// <summary>
		/// Created with the object, so GetIOChannnelInfo returns a usable instance even when
		/// nothing has been filled in.
		/// </summary>
		internal IOChannelInfo ioChannelInfo = new IOChannelInfo();

		/// <summary>
		/// Both parameter infos stay null until AddUParameterInfo or AddFParameterInfo runs, so
		/// their getters return null before that.
		/// </summary>
		internal ParameterInfo UParameterInfo;
		internal ParameterInfo FParameterInfo;

		public IIOChannelInfo GetIOChannnelInfo() 
		{ 
			return ioChannelInfo; 
		}

		public IParameterInfo GetUParameterInfo() 
		{ 
			return UParameterInfo; 
		}

		public IParameterInfo GetFParameterInfo() 
		{ 
			return FParameterInfo; 
		}

		/// <summary>
		/// Calling this again keeps the existing instance and the lists already filled into it.
		/// </summary>
		public void AddUParameterInfo()
		{
			if (UParameterInfo == null)
				UParameterInfo = new ParameterInfo();
		}

		public void AddFParameterInfo()
		{
			if (FParameterInfo == null)
				FParameterInfo = new ParameterInfo();
		}
	}

	class IOChannelInfo : IIOChannelInfo2, IIOChannelInfo
	{
		/// <summary>
		/// Held as 32 bits. GetIOStructureDescCRC casts to ushort and keeps only the low 16 bits,
		/// so 0x12345678 reads back as 0x5678, while GetIOStructureDescCRC32 returns the full
		/// value.
		/// </summary>
		internal uint ioStructureDescCRC;
		internal uint version;
		internal uint inputBitLength;
		internal uint outputBitLength;
		internal List<IChannelData> inChannels = new List<IChannelData>();
		internal List<IChannelData> outChannels = new List<IChannelData>();

		public ushort GetIOStructureDescCRC() { return (ushort) ioStructureDescCRC; }
		public uint GetVersion() { return version; }
		public uint GetInputLength() { return inputBitLength; }
		public uint GetOutputLength() { return outputBitLength; }
		/// <summary>
		/// Both list getters return the stored list itself, so a caller that adds to it changes
		/// this object's contents.
		/// </summary>
		public List<IChannelData> GetInChannels() { return inChannels; }
		public List<IChannelData> GetOutChannels() { return outChannels; }
		public ushort GetIOStructureDescCRC16() { return GetIOStructureDescCRC(); }
		public uint GetIOStructureDescCRC32() { return ioStructureDescCRC; }
	}

	class ParameterInfo : IParameterInfo
	{
		internal ushort parameterDescCRC;
		internal uint parameterLength;

		internal List<IConstData> constParameters = new List<IConstData>();
		internal List<IRefData> refParameters = new List<IRefData>();


		public ushort GetParameterDescCRC() { return parameterDescCRC; }
		public uint GetParameterLength() { return parameterLength; }
		public List<IConstData> GetConstParameters() { return constParameters; }
		public List<IRefData> GetRefParameters() { return refParameters; }
	}

	class ChannelData : IChannelData
	{
		internal ChannelType channelType;
		internal uint bitOffset;
		internal uint bitLength;
		/// <summary>
		/// Entries use the same channel type, so channels can nest to any depth. The list is empty,
		/// not null, when there are no children.
		/// </summary>
		internal List<IChannelData> subChannels = new List<IChannelData>();

		public ChannelType GetChannelType() { return channelType; }
		public uint GetOffset() { return bitOffset; }
		public uint GetLength() { return bitLength; }
		public List<IChannelData> GetSubChannels() { return subChannels; }
	}

	class ConstData : IConstData
	{
		internal uint byteOffset;
		/// <summary>
		/// Stays null until set; GetData returns this same array, not a copy.
		/// </summary>
		internal byte[] data;

		public uint GetOffset() { return byteOffset; }
		public byte[] GetData() { return data; }

	}

	class RefData : IRefData
	{
		internal uint byteOffset;
		internal string name;
		internal bool isEditable;
		internal bool isVisible;
		/// <summary>
		/// The descriptor references and the two arrays below default to null and are returned as
		/// they are, so readers must test them before use.
		/// </summary>
		internal IBitField bitField;
		internal IInteger integer;
		internal IRange range;
		internal long defaultValue;
		internal long[] values;
		internal IEnumValue[] enumValues;
		internal string rangeText;

		public uint GetOffset() { return byteOffset; }
		public string GetName() { return name; }
		public bool IsEditable() { return isEditable; }
		public bool IsVisible() { return isVisible; }
		public IBitField GetBitField() { return bitField; }
		public IInteger GetInteger() { return integer; }
		public IRange GetRange() { return range; }
		public long GetDefault() { return defaultValue; }
		public long[] GetValues() { return values; }
		public IEnumValue[] GetEnumValues() { return enumValues; }
		public string GetRangeText() { return rangeText; }

	}

	class BitFieldData : IBitField
	{
		internal uint first;
		internal uint last;

		public uint GetFirst() { return first; }
		public uint GetLast() { return last; }
	}

	class IntegerData : IInteger
	{
		internal bool isSigned;
		internal uint byteSize;

		public bool IsSigned() { return isSigned; }
		public uint GetSize() { return byteSize; }

	}

	class RangeData : IRange
	{
		internal long min;
		internal long max;

		public long GetMin() { return min; }
		public long GetMax() { return max; }

	}

	class EnumValue : IEnumValue
	{
		internal string symbol;
		internal long value;

		/// <summary>
		/// Symbol and value can only be set here, at construction.
		/// </summary>
		internal EnumValue(string symbol, long value)
		{
			this.symbol = symbol;
			this.value = value;
		}

		public string GetSymbol() { return symbol; }
		public long GetValue() { return value; }
	}
}

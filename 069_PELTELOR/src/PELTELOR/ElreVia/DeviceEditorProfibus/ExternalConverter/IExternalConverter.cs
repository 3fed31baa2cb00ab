using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ExternalConverter
{
	/// <summary>
	/// A plug-in that makes further files (e.g. a logical I/O description) for a module of an imported
	/// GSD file, from the module's data. files maps a file id to a file path; all converters share it.
	/// </summary>
	public interface IExternalConverter
	{
		void GenerateDevice(string stGsdFileName, string stModuleName, string stModuleId, IGSDData data, ref Dictionary<string, string> files);

		void CleanUp();
	}

	/// <summary>The data of a GSD module: its I/O channels, its user and F parameters.</summary>
	public interface IGSDData
	{
		IIOChannelInfo GetIOChannnelInfo();

		IParameterInfo GetUParameterInfo();

		IParameterInfo GetFParameterInfo();
	}

	/// <summary>Input and output lengths (bits) and channels of a module.</summary>
	public interface IIOChannelInfo
	{
		ushort GetIOStructureDescCRC();

		uint GetVersion();

		uint GetInputLength();

		uint GetOutputLength();

		List<IChannelData> GetInChannels();

		List<IChannelData> GetOutChannels();
	}

	public interface IIOChannelInfo2 : IIOChannelInfo
	{
		ushort GetIOStructureDescCRC16();

		uint GetIOStructureDescCRC32();
	}

	/// <summary>A channel (offset and length in bits) with its sub channels.</summary>
	public interface IChannelData
	{
		ChannelType GetChannelType();

		uint GetOffset();

		uint GetLength();

		List<IChannelData> GetSubChannels();
	}

	/// <summary>The parameter bytes of a module: their constant parts and their referenced (editable) values.</summary>
	public interface IParameterInfo
	{
		ushort GetParameterDescCRC();

		uint GetParameterLength();

		List<IConstData> GetConstParameters();

		List<IRefData> GetRefParameters();
	}

	public interface IConstData
	{
		uint GetOffset();

		byte[] GetData();
	}

	public interface IRefData
	{
		uint GetOffset();

		string GetName();

		bool IsEditable();

		bool IsVisible();

		IBitField GetBitField();

		IInteger GetInteger();

		IRange GetRange();

		long GetDefault();

		long[] GetValues();

		IEnumValue[] GetEnumValues();

		string GetRangeText();
	}

	public interface IBitField
	{
		uint GetFirst();

		uint GetLast();
	}

	public interface IInteger
	{
		bool IsSigned();

		uint GetSize();
	}

	public interface IRange
	{
		long GetMin();

		long GetMax();
	}

	public interface IEnumValue
	{
		string GetSymbol();

		long GetValue();
	}
}

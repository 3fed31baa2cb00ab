/*
 * Parses a diagnosis block from a ByteData buffer into typed records. DiagnosisData.Read reads the
 * block header, an optional API field and a length-clamped body. The body is read big-endian as
 * slot, subslot, channel number, channel properties and USI, and the USI decides which one of four
 * result fields gets filled. The per-entry Read methods return null once too few bytes remain,
 * which ends each entry loop.
 */
namespace PELTELOR.ElreVia.ProfinetIO.PNStructures
{
	using System.Collections.Generic;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.ProfinetIO.Scan;

	internal class DiagnosisData
	{
		internal BlockHeader blockHeader;
		internal uint api;
		internal ChannelDiagnosis channelDiag;
		internal ExtChannelDiagnosis extChannelDiag;
		internal QualifiedChannelDiagnosis qualifiedChannelDiag;
		internal ManufacturerSpecificDiagnosis manfacturerDiag;
		/// <summary>
		/// Body length is BlockLength minus 2, minus 4 more when BlockVersionLow is 1 and an API
		/// field is read, floored at 0 and then capped at the bytes left in the buffer. For
		/// example, BlockLength 30 with version low 1 gives 24, and with only 20 bytes left, 20 are
		/// read.
		/// </summary>
		internal static DiagnosisData Read(ByteData bytes)
		{
			DiagnosisData diagData = new DiagnosisData();
			diagData.blockHeader = BlockHeader.Read(bytes);
			uint length = diagData.blockHeader.BlockLength;
			length = length >= 2 ? length - 2 : 0;
			if (diagData.blockHeader.BlockVersionLow == 1)
			{
				diagData.api = bytes.ReadUInt32();
				length = length >= 4 ? length - 4 : 0;
			}
			uint remaining = bytes.Pos < bytes.Bytes.Length ? (uint)(bytes.Bytes.Length - bytes.Pos) : 0;
			if (length > remaining)
				length = remaining;
			byte[] diagbyte = bytes.ReadBytes(length);
			// The sub-buffer is read big-endian whatever byte order the outer buffer uses, and its
			// position starts at the body.
			ByteData data = new ByteData(diagbyte, TargetByteOrder.BigEndian);
			ushort usSlot = data.ReadUInt16();
			ushort usSubslot = data.ReadUInt16();
			ushort usChannelNumber = data.ReadUInt16();
			ushort usChannelProperties = data.ReadUInt16();
			ushort usUSI = data.ReadUInt16();
			// USI 0x8000, 0x8002 and 0x8003 each select a list of fixed-size entries, and values
			// below 0x8000 keep the rest of the body as raw bytes. Any other value, such as
			// 0x8001, leaves all four result fields null.
			if (usUSI == 0x8000)
			{
				ChannelDiagnosis diag = new ChannelDiagnosis(usSlot, usSubslot, usChannelNumber, usChannelProperties, usUSI);
				ChannelDiagnosisData chDiag = ChannelDiagnosisData.Read(data);
				while (chDiag != null)
				{
					diag.diagData.Add(chDiag);
					chDiag = ChannelDiagnosisData.Read(data);
				}
				diagData.channelDiag = diag;
			}
			else if (usUSI == 0x8002)
			{
				ExtChannelDiagnosis diag = new ExtChannelDiagnosis(usSlot, usSubslot, usChannelNumber, usChannelProperties, usUSI);
				ExtChannelDiagnosisData chDiag = ExtChannelDiagnosisData.Read(data);
				while (chDiag != null)
				{
					diag.diagData.Add(chDiag);
					chDiag = ExtChannelDiagnosisData.Read(data);
				}
				diagData.extChannelDiag = diag;
			}
			else if (usUSI == 0x8003)
			{
				QualifiedChannelDiagnosis diag = new QualifiedChannelDiagnosis(usSlot, usSubslot, usChannelNumber, usChannelProperties, usUSI);
				QualifiedChannelDiagnosisData chDiag = QualifiedChannelDiagnosisData.Read(data);
				while (chDiag != null)
				{
					diag.diagData.Add(chDiag);
					chDiag = QualifiedChannelDiagnosisData.Read(data);
				}
				diagData.qualifiedChannelDiag = diag;
			}
			else if (usUSI < 0x8000)
			{
				ManufacturerSpecificDiagnosis diag = new ManufacturerSpecificDiagnosis(usSlot, usSubslot, usChannelNumber, usChannelProperties, usUSI);
				diag.ReadData(data);
				diagData.manfacturerDiag = diag;
			}
			return diagData;
		}
	}

	/// <summary>
	/// Common header fields read before the USI-specific part; each derived class adds the entries
	/// that its USI selects.
	/// </summary>
	internal class Diagnosis
	{
		internal ushort slot;
		internal ushort sublsot;
		internal ushort channelNumber;
		internal ushort channelProperties;
		internal ushort usi;
		internal Diagnosis(ushort slot, ushort sublsot, ushort channelNumber, ushort channelProperties, ushort usi)
		{
			this.slot = slot;
			this.sublsot = sublsot;
			this.channelNumber = channelNumber;
			this.channelProperties = channelProperties;
			this.usi = usi;
		}
	}
	internal class ChannelDiagnosis : Diagnosis
	{
		internal List<ChannelDiagnosisData> diagData = new List<ChannelDiagnosisData>();
		internal ChannelDiagnosis(ushort slot, ushort sublsot, ushort channelNumber, ushort channelProperties, ushort usi)
			: base(slot, sublsot, channelNumber, channelProperties, usi)
		{
		}
	}

	internal class ExtChannelDiagnosis : Diagnosis
	{
		internal List<ExtChannelDiagnosisData> diagData = new List<ExtChannelDiagnosisData>();

		internal ExtChannelDiagnosis(ushort slot, ushort sublsot, ushort channelNumber, ushort channelProperties, ushort usi)
			: base(slot, sublsot, channelNumber, channelProperties, usi)
		{
		}
	}

	internal class QualifiedChannelDiagnosis : Diagnosis
	{
		internal List<QualifiedChannelDiagnosisData> diagData = new List<QualifiedChannelDiagnosisData>();

		internal QualifiedChannelDiagnosis(ushort slot, ushort sublsot, ushort channelNumber, ushort channelProperties,
			ushort usi)
			: base(slot, sublsot, channelNumber, channelProperties, usi)
		{
		}
	}

	internal class ManufacturerSpecificDiagnosis : Diagnosis
	{
		internal byte[] data;
		internal ManufacturerSpecificDiagnosis(ushort slot, ushort sublsot, ushort channelNumber, ushort channelProperties, ushort usi) :
			base(slot, sublsot, channelNumber, channelProperties, usi)
		{
		}
		/// <summary>
		/// Takes every byte from the current position to the end, so the ten header bytes already
		/// read are not included.
		/// </summary>
		internal void ReadData(ByteData byteData)
		{
			// Length of the User data area in bytes. calculated as follows: 
			// Length of the substituted value = Difference between the block length and the block header 
			// length plus the difference between the total length and the length of the user data area.
			// UserData = datalengh - (slot(2)+supslot(2)+ChannelNumber(2)+ChannelProperties(2)+USI(2))
			data = byteData.ReadBytes((uint) (byteData.Bytes.Length - byteData.Pos));
		}
	}

	internal class ChannelDiagnosisData
	{
		internal ushort channelNumber;
		internal ushort channelProperties;
		internal ushort channelErrorType;
		internal static ChannelDiagnosisData Read(ByteData byteData)
		{
			// Needs 6 bytes left; returning null ends the loop in DiagnosisData.Read, and any
			// shorter tail is ignored.
			if (byteData.Pos + 0x0006 <= byteData.Bytes.Length)
			{
				return new ChannelDiagnosisData()
{
					channelNumber = byteData.ReadUInt16(),
					channelProperties = byteData.ReadUInt16(),
					channelErrorType = byteData.ReadUInt16()
				};
			}
			return null;
		}
	}

	internal class ExtChannelDiagnosisData
	{
		internal ushort channelNumber;
		internal ushort channelProperties;
		internal ushort channelErrorType;
		internal ushort extChannelErrorType;
		internal uint extChannelAddValue;
		internal static ExtChannelDiagnosisData Read(ByteData byteData)
		{
			// Each entry is 12 bytes. A 24-byte body leaves 14 bytes after the 10-byte header, so
			// one entry is read and the last 2 bytes are ignored.
			if (byteData.Pos + 0x000C <= byteData.Bytes.Length)
			{
				return new ExtChannelDiagnosisData()
				{
					channelNumber = byteData.ReadUInt16(),
					channelProperties = byteData.ReadUInt16(),
					channelErrorType = byteData.ReadUInt16(),
					extChannelErrorType = byteData.ReadUInt16(),
					extChannelAddValue = byteData.ReadUInt32()
				};
			}
			return null;
		}
	}

	internal class QualifiedChannelDiagnosisData
	{
		internal ushort channelNumber;
		internal ushort channelProperties;
		internal ushort channelErrorType;
		internal ushort extChannelErrorType;
		internal uint extChannelAddValue;
		internal uint qualifiedChannelQualifier;
		internal static QualifiedChannelDiagnosisData Read(ByteData byteData)
		{
			// Entries are 16 bytes; a shorter tail returns null and is skipped.
			if (byteData.Pos + 0x0010 <= byteData.Bytes.Length)
			{
				return new QualifiedChannelDiagnosisData()
{
					channelNumber = byteData.ReadUInt16(),
					channelProperties = byteData.ReadUInt16(),
					channelErrorType = byteData.ReadUInt16(),
					extChannelErrorType = byteData.ReadUInt16(),
					extChannelAddValue = byteData.ReadUInt32(),
					qualifiedChannelQualifier = byteData.ReadUInt32()
				};
			}
			return null;
		}
	}
}

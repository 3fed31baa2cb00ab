/*
 * Turns PROFINET diagnosis data and alarm notifications into readable text. GetDiagMessages walks
 * a DiagnosisData object section by section, while GetErrorMessage decodes one alarm's payload
 * according to its user structure identifier. Both paths end in the private GetDiagMessage
 * overloads. For error types from 0x000F to 0x7FFF, these overloads first try the GSD profile
 * given to the constructor, expanding extended texts and their placeholders. Otherwise they fall
 * back to a fixed English table, prefixed with the channel number.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Util;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ProfinetIO.GSDML;
using PELTELOR.ElreVia.ProfinetIO.PNStructures;
using System.Windows.Forms;
using PELTELOR.ElreVia.ProfinetIO.RecordDataEditor;
using PELTELOR.ElreVia.ProfinetIO.OnlineStatus;
using PELTELOR.ElreVia.ProfinetIO.Scan;
using PELTELOR.ElreVia.ProfinetIO.Util;
using PELTELOR.ElreVia.ProfinetIO.Diagnose;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	class DiagMessageFactory
	{
		/// <summary>
		/// The profile may be null, and then every channel message comes from the fixed table.
		/// </summary>
		ISO15745Profile gsd;

		internal DiagMessageFactory(ISO15745Profile gsd)
		{
			this.gsd = gsd;
		}

		/// <summary>
		/// Sections are output in this order: channel, extended channel, qualified channel, then
		/// manufacturer data. Each section that is present adds a "Slot s, Subslot n:" header
		/// followed by one line per entry, indented with "   - ". If every section is null, the
		/// list is empty.
		/// </summary>
		internal List<string> GetDiagMessages(DiagnosisData diagData)
		{
			List<string> diagMessages = new List<string>();

			if (diagData.channelDiag != null)
			{
				diagMessages.Add(GetDiagHeader(diagData.channelDiag));
				foreach (ChannelDiagnosisData channelDiag in diagData.channelDiag.diagData)
				{
					string channelErrorMessage = GetDiagMessage(channelDiag);
					diagMessages.Add("   - " + channelErrorMessage);
				}
			}

			if (diagData.extChannelDiag != null)
			{
				diagMessages.Add(GetDiagHeader(diagData.extChannelDiag));
				foreach (ExtChannelDiagnosisData extChannelDiag in diagData.extChannelDiag.diagData)
				{
					string extChannelErrorMessage = GetDiagMessage(extChannelDiag);
					diagMessages.Add("   - " + extChannelErrorMessage);
				}
			}

			if (diagData.qualifiedChannelDiag != null)
			{
				diagMessages.Add(GetDiagHeader(diagData.qualifiedChannelDiag));
				foreach (QualifiedChannelDiagnosisData qChannelDiag in diagData.qualifiedChannelDiag.diagData)
				{
					string qChannelErrorMessage = GetDiagMessage(qChannelDiag);
					diagMessages.Add("   - " + qChannelErrorMessage);
				}
			}

			if (diagData.manfacturerDiag != null)
			{
				diagMessages.Add(GetDiagHeader(diagData.manfacturerDiag));
				// Manufacturer data is raw bytes, so it is shown as an IEC-style hex array rather
				// than as resolved text.
				string manDiagMessage = "Manufacturer Diag: " + FormatUtil.CreateIECArrayHex(diagData.manfacturerDiag.data);
				diagMessages.Add("   - " + manDiagMessage);
			}
			return diagMessages;
		}

		private string GetDiagMessage(QualifiedChannelDiagnosisData qChannelDiag)
		{
			string qChannelErrorText = string.Empty;

			// Error types outside 0x000F to 0x7FFF skip the GSD lookup and go straight to the
			// fixed table. A GSD text carries no channel prefix, unlike the fallback.
			if (qChannelDiag.channelErrorType >= 0x000F && qChannelDiag.channelErrorType <= 0x7FFF)
			{
				if (gsd != null)
				{
					ChannelDiagItemT channelDiagItem = gsd.GetChannelDiagItem(qChannelDiag.channelErrorType);
					if (channelDiagItem != null)
					{
						qChannelErrorText = GetChannelErrorMessage(qChannelDiag.extChannelErrorType, qChannelDiag.extChannelAddValue, channelDiagItem);
					}
				}
			}

			// An empty result here covers a missing GSD, a type with no GSD entry and an empty GSD
			// text. For example, channel 3 with type 0x0006 gives "Channel 3: Line Break".
			if (String.IsNullOrEmpty(qChannelErrorText))
			{
				string channelErrorText = GetChannelErrorText(qChannelDiag.channelErrorType);
				qChannelErrorText = String.Format("Channel {0}: {1}", qChannelDiag.channelNumber, channelErrorText);
			}
			return qChannelErrorText;
		}

		private string GetDiagMessage(ExtChannelDiagnosisData extChannelDiag)
		{
			String extChannelErrorText = string.Empty;

			// Follows the same GSD-then-table rule as the qualified overload, including the
			// extended text selected by extChannelErrorType.
			if (extChannelDiag.channelErrorType >= 0x000F && extChannelDiag.channelErrorType <= 0x7FFF)
			{
				if (gsd != null)
				{
					ChannelDiagItemT channelDiagItem = gsd.GetChannelDiagItem(extChannelDiag.channelErrorType);
					if (channelDiagItem != null)
					{
						extChannelErrorText = GetChannelErrorMessage(extChannelDiag.extChannelErrorType, extChannelDiag.extChannelAddValue, channelDiagItem);
					}
				}
			}

			if (String.IsNullOrEmpty(extChannelErrorText))
			{
				string channelErrorText = GetChannelErrorText(extChannelDiag.channelErrorType);
				extChannelErrorText = String.Format("Channel {0}: {1}", extChannelDiag.channelNumber, channelErrorText);
			}
			return extChannelErrorText;
		}

		private string GetDiagMessage(ChannelDiagnosisData channelDiag)
		{
			String channelErrorText = string.Empty;

			// Plain channel diagnosis has no extended type, so only the GSD name text is used
			// here, without placeholder expansion.
			if (channelDiag.channelErrorType >= 0x000F && channelDiag.channelErrorType <= 0x7FFF)
			{
				if (gsd != null)
				{
					ChannelDiagItemT channelDiagItem = gsd.GetChannelDiagItem(channelDiag.channelErrorType);
					if (channelDiagItem != null)
					{
						channelErrorText = gsd.GetExternalText(channelDiagItem.Name.TextId);
					}
				}
			}

			if (String.IsNullOrEmpty(channelErrorText))
			{
				string predefinedChannelErrorText = GetChannelErrorText(channelDiag.channelErrorType);
				channelErrorText = String.Format("Channel {0}: {1}", channelDiag.channelNumber, predefinedChannelErrorText);
			}
			return channelErrorText;
		}

		private string GetDiagHeader(Diagnosis diagnosis)
		{
			if (diagnosis != null)
			{
				return String.Format("Slot {0}, Subslot {1}:", diagnosis.slot, diagnosis.sublsot);
			}
			return string.Empty;
		}

		internal string GetErrorMessage(AlarmNotification alarm)
		{
			// An upload and retrieval alarm carrying a 0x0F02 block is reported as an iPar
			// notification and never reaches the USI decoding below. Other blocks of this alarm
			// type fall through to that decoding.
			if(alarm.AlarmType == PNAlarmType.UPLOAD_RETRIEVAL)
			{
				ByteData byteData = new ByteData(alarm.AlarmData, TargetByteOrder.BigEndian);
				BlockHeader blockHeader = BlockHeader.Read(byteData);
				if(blockHeader.BlockType == 0x0F02)
				{
					// After the 6-byte block header, two bytes are skipped and one UInt32 is kept.
					// The three UInt32 values after it are read but not used.
					byteData.ReadByte();
					byteData.ReadByte();
					uint cancelSeqNr = byteData.ReadUInt32();
					byteData.ReadUInt32();
					byteData.ReadUInt32();
					byteData.ReadUInt32();
					uint cmndType = cancelSeqNr;
					string notificationCmdMessage = "";
					// The low two bits pick the command: 01 gives "Save", 11 gives "Restore", and
					// 00 or 10 leave the text empty. For example, 0x00000005 yields "iPar
					// Notification: Save".
					if((cmndType & 0x00000003) == 0x00000001)
					{
						notificationCmdMessage = "Save";
					}
					else if((cmndType & 0x00000003) == 0x00000003)
					{
						notificationCmdMessage = "Restore";
					}
					return "iPar Notification: " + notificationCmdMessage;
				}
			}

			// Without a user structure identifier the payload is not interpreted, so an empty
			// string is returned.
			if(alarm.hasUSI == false) return string.Empty;
			// This new reader starts at byte 0 of AlarmData, independent of the reader used above.
			ByteData data = new ByteData(alarm.AlarmData, TargetByteOrder.BigEndian);
			ushort userStructIdentifier = alarm.UserStructIdentifier;
			// The values 0x8000, 0x8002 and 0x8003 select the channel, extended channel and
			// qualified channel layouts. Each one becomes a single message line without the slot
			// header.
			if ((userStructIdentifier) == 0x8000)
			{
				ChannelDiagnosisData channelDiag = ChannelDiagnosisData.Read(data);
				return GetDiagMessage(channelDiag);
			}
			else if ((userStructIdentifier) == 0x8002)
			{
				ExtChannelDiagnosisData extChannelDiag = ExtChannelDiagnosisData.Read(data);
				return GetDiagMessage(extChannelDiag);
			}
			else if ((userStructIdentifier) == 0x8003)
			{
				QualifiedChannelDiagnosisData qChannelDiag = QualifiedChannelDiagnosisData.Read(data);
				return GetDiagMessage(qChannelDiag);
			}
			else if ((userStructIdentifier) <= 0x7FFF)
			{
				byte[] diagData = data.ReadBytes((uint)(data.Bytes.Length - data.Pos));
				string manDiagMessage = "Manufacturer Diag: " + FormatUtil.CreateIECArrayHex(diagData);
				return manDiagMessage;
			}
			return "Unknown Error";
		}

		/// <summary>
		/// Starts with the GSD name of the error type. It then appends, separated by a space, the
		/// text of each extended entry whose ErrorType matches. If several entries match, each is
		/// appended in list order.
		/// </summary>
		private string GetChannelErrorMessage(UInt16 extChannelErrorType, UInt32 extChannelAddValue, ChannelDiagItemT diag)
		{
			string diagMessage;

			// Message
			diagMessage = gsd.GetExternalText(diag.Name.TextId);

			// Extended Message
			if (diag.ExtChannelDiagList != null)
			{
				foreach (ExtChannelDiagItemT extDiag in diag.ExtChannelDiagList)
				{
					if ((extDiag.ErrorType == extChannelErrorType))
					{
						string extMessage = gsd.GetExternalText(extDiag.Name.TextId);
						string resolvedMessage = null;						
						// If the placeholders cannot be filled, the raw extended text is appended
						// instead, so that text still appears.
						if (TryResolvePlaceHolders(extDiag, extMessage, extChannelAddValue, out resolvedMessage))
						{
							diagMessage = diagMessage + " " + resolvedMessage;
						}
						else
						{
							diagMessage = diagMessage + " " + extMessage;
						}
					}
				}
			}
			return diagMessage;
		}

		/// <summary>
		/// Splits the 32-bit additional value into fields and fills the {Id} placeholders of
		/// extMessage. The value is made big-endian first, so 0x12340000 becomes the bytes 12 34 00
		/// 00, and two Unsigned8 items are read at offsets 0 and 1. Fields are read in declaration
		/// order, and each one advances the offset by its type's length. Any exception, such as a
		/// duplicate Id in Dictionary.Add or a format error, makes the method return false with a
		/// null result.
		/// </summary>
		private bool TryResolvePlaceHolders(ExtChannelDiagItemT extDiag, string extMessage, UInt32 extChannelAddValue, out string resolvedMessage)
		{
			if (extDiag.ExtChannelAddValue != null)
			{
				try
				{
					byte[] bytes = BitConverter.GetBytes(extChannelAddValue);
					if (BitConverter.IsLittleEndian) Array.Reverse(bytes);

					ValueEncoder encoder = new ValueEncoder(bytes);
					Dictionary<byte, object> values = new Dictionary<byte, object>();
					int byteOffset = 0;
					foreach (ExtChannelAddValueItemT valueItem in extDiag.ExtChannelAddValue)
					{
						TypeCode typeCode = GetTypeCode(valueItem.DataType);
						int length = DataRef.GetByteLength(typeCode);
						IConvertible value = encoder.ReadNumber(typeCode, byteOffset);
						byteOffset += length;

						values.Add(valueItem.Id, value);
					}

					// Placing each value at the index equal to its Id lets String.Format resolve
					// {0}, {1} and so on by Id, whatever the declaration order. Unused entries
					// stay null.
					object[] sortedList = new object[255];
					foreach (KeyValuePair<byte, object> entry in values)
					{
						sortedList[entry.Key] = entry.Value;
					}

					resolvedMessage = String.Format(extMessage, sortedList);
					return true;
				}
				catch (Exception)
				{
				}
			}
			resolvedMessage = null;
			return false;
		}

		/// <summary>
		/// Maps GSD data types to the TypeCodes used for the field length and the read. Any
		/// unlisted type becomes TypeCode.Object.
		/// </summary>
		private TypeCode GetTypeCode(ExtChannelAddValueDataItemTypeEnumT dataType)
		{
			switch(dataType)
			{
				case ExtChannelAddValueDataItemTypeEnumT.Integer8: return TypeCode.SByte; 
				case ExtChannelAddValueDataItemTypeEnumT.Unsigned8: return TypeCode.Byte;
				case ExtChannelAddValueDataItemTypeEnumT.Integer16: return TypeCode.Int16;
				case ExtChannelAddValueDataItemTypeEnumT.Unsigned16: return TypeCode.UInt16;
				case ExtChannelAddValueDataItemTypeEnumT.Integer32: return TypeCode.Int32;
				case ExtChannelAddValueDataItemTypeEnumT.Unsigned32: return TypeCode.UInt32;
				case ExtChannelAddValueDataItemTypeEnumT.Float32: return TypeCode.Single;
				default: return  TypeCode.Object; 
			}
		}

		/// <summary>
		/// Fixed texts cover 0x0001 to 0x000A and 0x0040 to 0x004F. Any other type is shown as its
		/// hex code, so 0x0100 gives "Error Code = 100".
		/// </summary>
		private string GetChannelErrorText(UInt16 channelErrorType)
		{
			switch (channelErrorType)
			{
				case 0x0001: return "Short circuit";
				case 0x0002: return "Undervoltage";
				case 0x0003: return "Overvoltage";
				case 0x0004: return "Overload";
				case 0x0005: return "Overtemperature";
				case 0x0006: return "Line Break";
				case 0x0007: return "Upper limit value exceeded";
				case 0x0008: return "Lower limit value exceeded";
				case 0x0009: return "Error";
				case 0x000A: return "Simulation active";
				case 0x0040: return "Mismatch of safety destination address (F_Dest_Add)";
				case 0x0041: return "Safety destination address not valid (F_Dest_Add)";
				case 0x0042: return "Safety source address not valid or mismatch (F_Source_Add)";
				case 0x0043: return "Safety watchdog time value is 0 ms (F_WD_Time, F_WD_Time_2)";
				case 0x0044: return "Parameter \"F_SIL\" exceeds SIL from specific device application";
				case 0x0045: return "Parameter \"F_CRC_Length\" does not match the generated values";
				case 0x0046: return "Version of F-Parameter set incorrect";
				case 0x0047: return "Data inconsistent in received F-Parameter block (CRC1 error)";
				case 0x0048: return "Device specific or unspecified diagnosis information, see manual";
				case 0x0049: return "Save iParameter watchdog time exceeded";
				case 0x004A: return "Restore iParameter watchdog time exceeded";
				case 0x004B: return "Inconsistent iParameters (iParCRC error)";
				case 0x004C: return "F_Block_ID not supported";
				case 0x004D: return "Transmission error: data inconsistent (CRC2 error)";
				case 0x004E: return "Transmission error: timeout (F_WD_Time or F_WD_Time_2 elapsed)";
				case 0x004F: return "Reserved: do not use numbers, do not evaluate numbers";
				default: return String.Format("Error Code = {0:X}", channelErrorType);
			}
		}
	}
}

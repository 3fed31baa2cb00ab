/*
 * Turns GSDML module and device access point descriptions into GsdSubmodule objects, each carrying
 * the record data it describes with default bytes already built. GetModuleConfig and GetDAPConfig
 * walk the virtual and system-defined submodule lists. They create one GsdSubmodule per fixed
 * subslot, using subslot 1 when none is listed, through GetSubmodule, which attaches the parameter
 * and F-parameter records. CreateRecordData builds a record's default bytes by writing the Const
 * byte lists first and then the default of every Ref entry, and IsEqual compares two such byte
 * arrays.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.ProfinetIO.GSDML;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.Import;

namespace PELTELOR.ElreVia.ProfinetIO.RecordDataEditor
{
	internal class GsdSubmodule : Submodule
	{
		public SubmoduleItemBaseT submoduleItem;
		public PortSubmoduleItemBaseT portSubmoduleItem;
		public InterfaceSubmoduleItemT interfaceSubmoduleItem;

		public bool PROFIsafeSupported;
		public GsdFRecordData fRecordData;
		/// <summary>
		/// Bit 0x01 marks input data and bit 0x02 output data; a submodule with both gets 3.
		/// </summary>
		public uint submoduleprop;
		/// <summary>
		/// Both default to 1 and are replaced by the IOData lengths when the description has
		/// IOData.
		/// </summary>
		public uint uiIOPS = 1;
		public uint uiIOCS = 1;

		/// <summary>
		/// Only this constructor fills the IO flags, PROFIsafe support and API; subslotNumber is
		/// left for GetSubmodule to set.
		/// </summary>
		internal GsdSubmodule(SubmoduleItemBaseT virtualSubmodule)
		{
			this.submoduleItem = virtualSubmodule;

			this.identNr = Primitives.ReadIdentNr(virtualSubmodule.SubmoduleIdentNumber);

			if (virtualSubmodule.IOData != null && virtualSubmodule.IOData.Input != null && virtualSubmodule.IOData.Input.DataItem != null)
			{
				submoduleprop |= (0x01);
			}
			
			if (virtualSubmodule.IOData != null && virtualSubmodule.IOData.Output != null && virtualSubmodule.IOData.Output.DataItem != null)
			{
				submoduleprop |= (0x02);
			}
			
			if (virtualSubmodule.IOData != null)
			{
				uiIOPS = virtualSubmodule.IOData.IOPS_Length;
				uiIOCS = virtualSubmodule.IOData.IOCS_Length;
			}

			this.PROFIsafeSupported = virtualSubmodule.PROFIsafeSupported;
			this.api = virtualSubmodule.API;
		}

		/// <summary>
		/// Sets only the description and ident number; GetSubmodule assigns the subslot.
		/// </summary>
		internal GsdSubmodule(PortSubmoduleItemBaseT portSubmoduleItem)
		{
			this.portSubmoduleItem = portSubmoduleItem;

			this.identNr = Primitives.ReadIdentNr(portSubmoduleItem.SubmoduleIdentNumber);
		}

		internal GsdSubmodule(InterfaceSubmoduleItemT interfaceSubmoduleItem)
		{
			this.interfaceSubmoduleItem = interfaceSubmoduleItem;
			
			this.subslotNumber = interfaceSubmoduleItem.SubslotNumber;
			this.identNr =	Primitives.ReadIdentNr(interfaceSubmoduleItem.SubmoduleIdentNumber);
		}
	}

	internal class GsdRecordData : RecordData
	{
		public ParameterRecordDataT recordDataItem;

		/// <summary>
		/// The record's default bytes are built here once, from the description's Const and Ref
		/// entries.
		/// </summary>
		internal GsdRecordData(ParameterRecordDataT recordDataItem)
		{
			this.recordDataItem = recordDataItem;

			this.index = recordDataItem.Index;
			this.length = recordDataItem.Length;
			this.transferSequence = recordDataItem.TransferSequence;
			this.data = RecordDataFactory.CreateRecordData(recordDataItem);
		}
	}

	internal class GsdFRecordData : RecordData
	{
		public F_ParameterRecordDataT fRecordDataItem;
		public UInt16 f_ParamDescCRC;

		internal GsdFRecordData(F_ParameterRecordDataT fRecordDataItem)
		{
			this.fRecordDataItem = fRecordDataItem;

			this.f_ParamDescCRC = fRecordDataItem.F_ParamDescCRC;
			this.index = fRecordDataItem.Index;
			// F-parameter records get a fixed 16-byte length and a zero-filled buffer instead of
			// bytes built from description defaults.
			this.length = 16;
			this.transferSequence = fRecordDataItem.TransferSequence;
			this.data = new byte[16];
		}
	}

	internal class RecordDataFactory
	{
		internal static List<GsdSubmodule> GetModuleConfig(ModuleItemT moduleItem)
		{
			List<GsdSubmodule> gsdSubmodules = new List<GsdSubmodule>();
			
			if (moduleItem.VirtualSubmoduleList != null)
			{
				foreach (BuiltInSubmoduleItemT virtualSubmoduleItem in moduleItem.VirtualSubmoduleList)
				{
					// Without FixedInSubslots the submodule is placed in subslot 1; a list such as
					// 1 and 2 yields two separate GsdSubmodule objects, each with its own record
					// data.
					UInt16[] subslots = new UInt16[]{1}; 
					if (virtualSubmoduleItem.FixedInSubslots != null)
					{
						subslots = Primitives.ReadValueList(virtualSubmoduleItem.FixedInSubslots);
					}
					
					foreach (UInt16 subslot in subslots)
					{
						GsdSubmodule submodule = RecordDataFactory.GetSubmodule(virtualSubmoduleItem, subslot);
						gsdSubmodules.Add(submodule);
					}
				}
			}
			
			if (moduleItem.SystemDefinedSubmoduleList != null)
			{
				foreach (BuiltInPortSubmoduleItemT portSubmoduleItem in moduleItem.SystemDefinedSubmoduleList)
				{
					GsdSubmodule submodule = RecordDataFactory.GetSubmodule(portSubmoduleItem);
					gsdSubmodules.Add(submodule);
				}
			}

			return gsdSubmodules;
		}

		internal static List<GsdSubmodule> GetDAPConfig(DeviceAccessPointItemT dapItem)
		{
			List<GsdSubmodule> gsdSubmodules = new List<GsdSubmodule>();

			if (dapItem.VirtualSubmoduleList != null)
			{
				foreach (BuiltInSubmoduleItemT virtualSubmoduleItem in dapItem.VirtualSubmoduleList)
				{
					UInt16[] subslots = new UInt16[]{1}; 
					if (virtualSubmoduleItem.FixedInSubslots != null)
					{
						subslots = Primitives.ReadValueList(virtualSubmoduleItem.FixedInSubslots);
					}
					
					foreach (UInt16 subslot in subslots)
					{
						GsdSubmodule submodule = RecordDataFactory.GetSubmodule(virtualSubmoduleItem, subslot);
						gsdSubmodules.Add(submodule);
					}
				}
			}
			
			if (dapItem.SystemDefinedSubmoduleList != null)
			{
				// The interface submodule is added before the ports, so it comes first in the
				// returned list.
				InterfaceSubmoduleItemT interfaceItem = dapItem.SystemDefinedSubmoduleList.InterfaceSubmoduleItem;
				if (interfaceItem != null)
				{
					GsdSubmodule submodule = RecordDataFactory.GetSubmodule(interfaceItem);
					gsdSubmodules.Add(submodule);
				}
				if (dapItem.SystemDefinedSubmoduleList.PortSubmoduleItem != null)
				{
					foreach (BuiltInPortSubmoduleItemT portItem in dapItem.SystemDefinedSubmoduleList.PortSubmoduleItem)
					{
						GsdSubmodule submodule = RecordDataFactory.GetSubmodule(portItem);
						gsdSubmodules.Add(submodule);
					}
				}
			}

			return gsdSubmodules;
		}

		internal static GsdSubmodule GetSubmodule(SubmoduleItemBaseT submoduleItem, UInt16 subslot)
		{
			GsdSubmodule submodule = new GsdSubmodule(submoduleItem);
			submodule.subslotNumber = subslot;
			
			// Parameter records and the optional F-parameter record are attached independently,
			// and either may be absent.
			if (submoduleItem.RecordDataList != null &&
				submoduleItem.RecordDataList.ParameterRecordDataItem != null)
			{
				RecordDataFactory.AddRecordData(submodule, submoduleItem.RecordDataList.ParameterRecordDataItem);
			}

			if (submoduleItem.RecordDataList != null &&
				submoduleItem.RecordDataList.F_ParameterRecordDataItem != null)
			{
				RecordDataFactory.AddFRecordData(submodule, submoduleItem.RecordDataList.F_ParameterRecordDataItem);
			}
			
			return submodule;
		}

		private static GsdSubmodule GetSubmodule(BuiltInPortSubmoduleItemT portSubmodule)
		{
			GsdSubmodule submodule = new GsdSubmodule(portSubmodule);
			submodule.subslotNumber = portSubmodule.SubslotNumber;
			
			RecordDataFactory.AddRecordData(submodule, portSubmodule.RecordDataList);
			
			return submodule;
		}

		private static GsdSubmodule GetSubmodule(InterfaceSubmoduleItemT interfaceSubmodule)
		{
			GsdSubmodule submodule = new GsdSubmodule(interfaceSubmodule);
			submodule.subslotNumber = interfaceSubmodule.SubslotNumber;
			
			RecordDataFactory.AddRecordData(submodule, interfaceSubmodule.RecordDataList);
			
			return submodule;
		}

		private static void AddRecordData(GsdSubmodule submodule, ParameterRecordDataT[] recordDataList)
		{
			if (recordDataList != null)
			{
				foreach (ParameterRecordDataT recordData in recordDataList)
				{
					GsdRecordData recordDataItem = new GsdRecordData(recordData);
					submodule.recordData.Add(recordDataItem);
				}

				// The count is updated only when a list was given, and it is cast to ushort.
				submodule.recordDataCount = (ushort) submodule.recordData.Count;
			}
		}

		private static void AddFRecordData(GsdSubmodule submodule, F_ParameterRecordDataT f_ParameterRecordData)
		{
			submodule.fRecordData = new GsdFRecordData(f_ParameterRecordData);
		}

		internal static byte[] CreateRecordData(ParameterRecordDataT recordData)
		{
			// The array starts zero-filled at the described length, and bytes that no Const or Ref
			// entry touches stay zero.
			byte[] bytes = new byte[recordData.Length];
			ValueEncoder encoder = new ValueEncoder(bytes);
			
			if (recordData.Const != null)
			{
				foreach (RecordDataConstT constItem in recordData.Const)
				{
					uint byteOffset = constItem.ByteOffset;
					// Items are not trimmed, so only items beginning exactly with 0x are parsed as
					// hex, and every item advances the offset whether it is written or not. For
					// example, ByteOffset 2 with Data 0x0A,0x0B writes 10 at index 2 and 11 at
					// index 3.
					string[] data = constItem.Data.Split(new char[] { ',' });
					foreach(string expr in data)
					{
						byte value = 0;
						if (expr.StartsWith("0x"))
						{
							// Values that do not fit in a byte fail to parse and are skipped, as
							// are offsets past the end of the array.
							bool parsed = byte.TryParse(expr.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out value);
							if (parsed &&
								byteOffset < bytes.Length)
							{
								bytes[byteOffset] = value;
							}
						}

						byteOffset++;
					}
				}
			}
			
			// Ref defaults are written after the Const bytes, through the encoder built over the
			// same array.
			if (recordData.Ref != null)
			{
				foreach (RecordDataRefT refItem in recordData.Ref)
				{
					DataRef dataRef = DataRef.Create(refItem);
					GSDMLValue value = new GSDMLValue(dataRef.DataType);
					
					string defaultValue = refItem.DefaultValue;
					
					if (dataRef.IsNumeric)
					{
						IConvertible number = null;
						// A default that does not convert leaves the bytes at that position
						// unchanged.
						bool converted = value.TryConvertNumber(defaultValue, out number);
						if (converted)
						{
							encoder.WriteNumber(dataRef, number);
						}
					}	
					else if (dataRef.IsString)
					{
						// Strings other than visible strings are read as octet strings and written
						// as raw bytes.
						if (dataRef.IsVisibleString)
						{
							encoder.WriteVisibleString(dataRef, defaultValue);
						}
						else
						{
							byte[] octetString = value.ReadOctetString(defaultValue);
							encoder.WriteBytes(dataRef, octetString);
						}
					}
					else if (dataRef.IsDate)
					{
						DateTime date = value.ReadDate(defaultValue);
						encoder.WriteDate(dataRef, date);
					}
					else if (dataRef.IsTimeSpan)
					{
						TimeSpan timespan = value.ReadTimeSpan(defaultValue);
						encoder.WriteTimeSpan(dataRef, timespan);
					}
				}
			}
			
			return bytes;
		}


		/// <summary>
		/// Both arrays must be non-null; arrays of different lengths are unequal without their
		/// contents being compared.
		/// </summary>
		internal static bool IsEqual(byte[] bytes, byte[] otherBytes)
		{
			if (bytes.Length != otherBytes.Length)
			{
				return false;
			}
			
			for (int i = 0; i < bytes.Length; i++)
			{
				if (bytes[i] != otherBytes[i])
				{
					return false;
				}
			}
			
			return true;
		}
	}
}

using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Class for writing address infos of the type IFunctionAddressInfo
	/// </summary>
	internal class FunctionAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
	{
		#region IAddressInfoWriter Members
		/// <summary>
		/// Writes the passed IAddressInfo to a tagList
		/// </summary>
		/// <param name="tagList">List to which the tags are added</param>
		/// <param name="bByteSupport">This parameter indicates, if the target supports bytes natively</param>
		/// <param name="addrInfo">The AddressInfo to be written. The type of the AddressInfo must fit the return type of SupportedAddressInfoType</param>
		/// <param name="nVarId">VarId of the entry</param>
		/// <param name="rawDataToWrite">This paramater supports partially updates</param>
		/// <param name="usForceFlags">This paramater supports force values</param>
		/// <param name="stErrorMsg">Contains an error message in case of failure</param>
		/// <returns>true if successful</returns>
		public bool WriteAddressInfo(IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg)
		{
			// The byte order is only available through IComplexNodeWriter2, so any other writer is
			// rejected before a tag is added to tagList.
			if (!(tagList is IComplexNodeWriter2))
			{
				stErrorMsg = "FunctionAddressInfoWriter: Internal error, expected IComplexNodeWriter2";
				return false;
			}

			Swapper swapper = new Swapper(true);
			TargetByteOrder byteOrder;
			byteOrder = (tagList as IComplexNodeWriter2).ByteOrder;
			IFunctionAddressInfo funcAddrInfo = (IFunctionAddressInfo) addrInfo;

			IComplexNodeWriter ciRef = tagList.AddComplexTag(137);

			// This data tag gets the function pointer and header fields now, and the signature
			// bytes are appended to it after the parameter loop, because constant parameters must
			// first be gathered into localBuffer.
			IDataNodeWriter w = ciRef.AddDataTag(40, ContentAlignment.Align40);
			w.Write(funcAddrInfo.FunctionPointerArea); // pointer to FP - Area
			w.Write(funcAddrInfo.FunctionPointerOffset); // pointer to FP - Offset
			
			w.Write(funcAddrInfo.ImplementationStyle);
			w.Write(funcAddrInfo.InputParameterCount);
			w.Write(funcAddrInfo.ResultOffset);
			w.Write((short) funcAddrInfo.ResultSize);
			w.Write((short) nVarId);
			w.Write(funcAddrInfo.SignatureSize);
			
			int resultOffset = funcAddrInfo.ResultOffset;
			// the local buffer is used to arrange the writing access of different parameters in the target buffer - it may also help to avoid corern cases 
			byte[] localBuffer = new byte[resultOffset];
			for (int i = 0; i < funcAddrInfo.InputParameterCount; i++)
			{
				if (funcAddrInfo.InputParameterAddressInfos[i] is ISignedConstantAddressInfo)
				{
					int size = 0;
					ISignedConstantAddressInfo constAddrInfo = funcAddrInfo.InputParameterAddressInfos[i] as ISignedConstantAddressInfo;
					Int64Union info = new Int64Union();
					// A constant's size is the gap to the next parameter offset, or to
					// ResultOffset for the last one. Example: offsets {0, 4, 6} with ResultOffset
					// 8 give sizes 4, 2 and 2.
					if( i == 0)
					{
						if (funcAddrInfo.InputParameterCount == 1)
							size = funcAddrInfo.ResultOffset;
						else
							size = funcAddrInfo.InputParameterOffsets[1];
					}
					else if (i < funcAddrInfo.InputParameterCount - 1)
					{
						size = funcAddrInfo.InputParameterOffsets[i + 1] - funcAddrInfo.InputParameterOffsets[i];
					}
					else
					{
						size = funcAddrInfo.ResultOffset - funcAddrInfo.InputParameterOffsets[i];
					}

					// convert to target native byte order
					if (byteOrder == TargetByteOrder.MotorolaBitOrder)
					{
						if (size == 4) info.m_int0 = swapper.Swap((int)constAddrInfo.Value);
						else if (size == 2) info.m_short0 = swapper.Swap((short)constAddrInfo.Value);
						else if (size == 1) info.m_byte0 = (byte)constAddrInfo.Value;
					}
					else
						info.m_long = constAddrInfo.Value;
					
					// fill local buffer
					localBuffer[funcAddrInfo.InputParameterOffsets[i]] = info.m_byte0;
					// At most four bytes are copied, so a constant never fills more than offset+3.
					if (size > 1)
						localBuffer[funcAddrInfo.InputParameterOffsets[i] + 1] = info.m_byte1;
					
					if (size > 2)
						localBuffer[funcAddrInfo.InputParameterOffsets[i] + 2] = info.m_byte2;
					if (size > 3)
						localBuffer[funcAddrInfo.InputParameterOffsets[i] + 3] = info.m_byte3;

					// A constant parameter gets only its offset in a type 36 data tag. Its value
					// travels in the signature bytes written below.
					IComplexNodeWriter ciorParam = ciRef.AddComplexTag(138);

					IDataNodeWriter dtm = ciorParam.AddDataTag(36, ContentAlignment.Align40);
					dtm.Write(funcAddrInfo.InputParameterOffsets[i]);
				}
				else
				{
					// A non-constant parameter gets its offset in a type 41 data tag, followed by
					// its own address info nested in the same tag 138.
					IComplexNodeWriter ciorParam = ciRef.AddComplexTag(138);

					IDataNodeWriter dtm = ciorParam.AddDataTag(41, ContentAlignment.Align40);
					dtm.Write(funcAddrInfo.InputParameterOffsets[i]);
				
					// On failure the tags added so far stay in tagList, and stErrorMsg comes from
					// the nested writer.
					if (!AddAddressInfo(ciorParam, bByteSupport, funcAddrInfo.InputParameterAddressInfos[i], (int) nVarId, out stErrorMsg))
						return false;
				}
			}

			// write complete signature to the tag
			for (int i = 0; i < funcAddrInfo.SignatureSize; i++)
			{
				// Bytes from ResultOffset up to SignatureSize are the result slot and are sent as
				// zeros.
				if (i < resultOffset)
					w.Write(localBuffer[i]);	// Parameter
				else
					w.Write((byte)0);							// returnvalue
			}
			
			stErrorMsg = "";
			return true;
		}

		/// <summary>
		/// Returns, wether rawData to write can be handled. if false the register value command have to build on top
		/// </summary>
		public bool CanWrite
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns, wether monitoring mode 3 is required
		/// </summary>
		public override bool RequiresComplexMonitoringSupport
		{
			get
			{
				return true;
			}
		}
		#endregion
		#region AddressInfoWriterBase Members
		/// <summary>
		/// A non empty array can be returned and the writing is done in the base class
		/// </summary>
		/// <param name="addrInfoOuter">Outer address info</param>
		/// <returns>AddressInfos of the members</returns>
		protected override IAddressInfo[] GetReferencedAddressInfos(IAddressInfo addrInfoOuter)
		{
			// this is not uses here. There are no radical addr infos involved for writing
			return null;
		}
		#endregion
	}
	/// <summary>
	/// Class for writing address infos of the type IParameterAddressInfo
	/// </summary>
	internal class ParameterAddressInfoWriter : AddressInfoWriterBase, IAddressInfoWriter
	{
		#region IAddressInfoWriter Members
		/// <summary>
		/// Writes one type 22 data tag: module type, instance, parameter id and byte offset. A
		/// write adds the length and the data, and a read adds the byte length and the var id.
		/// </summary>
		public bool WriteAddressInfo(IComplexNodeWriter tagList, bool bByteSupport, IAddressInfo addrInfo, int? nVarId, byte[] rawDataToWrite, ushort? usForceFlags, out string stErrorMsg)
		{
			IParameterAddressInfo parAddrInfo = (IParameterAddressInfo)addrInfo;

			if (parAddrInfo.BitSize <= 0)
			{
				stErrorMsg = "ParameterAddressInfoWriter: bit size is not positive";
				return false;
			}

			// Data is written whole bytes at a time, so a value under 8 bits cannot be written.
			// Reading it is still allowed and rounds up to one byte.
			if ((rawDataToWrite != null) && (parAddrInfo.BitSize <= 7))
			{
				stErrorMsg = "ParameterAddressInfoWriter: cannot write less than 8 bit";
				return false;
			}

			IDataNodeWriter w = tagList.AddDataTag(22, ContentAlignment.Align40);

			w.Write((uint)parAddrInfo.ModuleType);

			w.Write((uint)parAddrInfo.ModuleInstance);
			w.Write((uint)parAddrInfo.ParameterId);
			// The bit offset is truncated to whole bytes. For example, bit offset 13 becomes byte
			// 1.
			w.Write((uint)(parAddrInfo.BitOffset / 8));
			if (rawDataToWrite != null)
			{
				w.Write((ushort)rawDataToWrite.Length);
				w.Write(rawDataToWrite);
				// Pads the variable-length data with zero bytes up to the tag's alignment.
				w.AlignWithFillByte(0);
			}
			else
			{
				// Rounds the bit size up to bytes: 1 to 8 bits give 1, and 9 bits give 2.
				w.Write((ushort)((parAddrInfo.BitSize + 7) / 8));
				w.Write((ushort) nVarId);
			}
			stErrorMsg = "";
			return true;
		}

		public bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override int GetNecessaryWriteSize(bool bByteSupport, IAddressInfo addrInfo)
		{
			IParameterAddressInfo parAddrInfo = (IParameterAddressInfo)addrInfo;
			// This uses the same rounding as the read length, so the write size matches the read
			// size.
			return (parAddrInfo.BitSize + 7) / 8;
		}
		#endregion
	}
}

/*
 * Reads a block header followed by the API, slot and subslot it addresses.
 */
using System;
using PELTELOR.ElreVia.ProfinetIO.Scan;

namespace PELTELOR.ElreVia.ProfinetIO.PNStructures
{
	class MultipleBlockHeader
	{
		internal BlockHeader blockHeader;
		internal UInt32 api;
		internal UInt16 slot;
		internal UInt16 subslot;

		internal static MultipleBlockHeader Read(ByteData byteData)
		{
			MultipleBlockHeader multipleBlockHeader = new MultipleBlockHeader();
			multipleBlockHeader.blockHeader = BlockHeader.Read(byteData);
			// Two bytes between the block header and the API are skipped, so the whole header
			// takes 16 bytes.
			byteData.ReadBytes(2);
			multipleBlockHeader.api = byteData.ReadUInt32();
			multipleBlockHeader.slot = byteData.ReadUInt16();
			multipleBlockHeader.subslot = byteData.ReadUInt16();
			return multipleBlockHeader;
		}
	}
}

/*
 * Holds the common header at the start of PROFINET blocks and reads it from a ByteData stream.
 */
using System;
using PELTELOR.ElreVia.ProfinetIO.Scan;

namespace PELTELOR.ElreVia.ProfinetIO.PNStructures
{
	class BlockHeader
	{       
		private UInt16 _BlockType;
		private UInt16 _BlockLength;
		private byte _BlockVersionHigh;
		private byte _BlockVersionLow;

		public UInt16 BlockType
		{
			get { return this._BlockType; }
			set { this._BlockType = value; }
		}

		public UInt16 BlockLength
		{
			get { return this._BlockLength; }
			set { this._BlockLength = value; }
		}

		public byte BlockVersionHigh
		{
			get { return this._BlockVersionHigh; }
			set { this._BlockVersionHigh = value; }
		}

		public byte BlockVersionLow
		{
			get { return this._BlockVersionLow; }
			set { this._BlockVersionLow = value; }
		}

		#region SearchHelp

		/// <summary>
		/// Consumes 6 bytes: the type and length as UInt16 values, then the high and low version
		/// bytes. The reader's byte order decides how the UInt16 values are assembled, and
		/// DiagMessageFactory uses big-endian.
		/// </summary>
		internal static BlockHeader Read(ByteData byteData)
        {
			BlockHeader header = new BlockHeader();
            header._BlockType = byteData.ReadUInt16();
			header._BlockLength = byteData.ReadUInt16();
			header._BlockVersionHigh = byteData.ReadByte();
			header._BlockVersionLow = byteData.ReadByte();
			return header;
		}

		#endregion
	}
}

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	using System;
	using System.Diagnostics;

	abstract class PrmDataUtil
	{
		/// <summary>
		/// Gets the value of a user parameter
		/// </summary>
		/// <param name="data">The complete byte array</param>
		/// <param name="lOffset">The offset to the start of this parameter</param>
		/// <param name="type">The type of this parameter</param>
		/// <returns>The parameter value</returns>
		public static long GetValue(byte[] data, long lOffset, DataType type)
		{
			// A bitfield lives in the single byte at lOffset, and an offset past the end reads as
			// 0. Example: byte 0xB4 with bits 2..4 gives mask 0x1C, 0xB4 & 0x1C = 0x14, and
			// shifting right by 2 gives 5.
			if(type.IsBitfield)
			{
				int iBuf = 0;
				int iMask = 0;

				if(lOffset >= data.Length)
				{
					return 0;
				}

				iBuf = (int)data[lOffset];

				iMask = CreateBitMask(type.FirstBit, type.LastBit);

				iBuf &= iMask;

				return (byte)(iBuf >> type.FirstBit);				
			}
			else
			{				
				long lValue = 0;

				// Multi-byte values are big-endian: bytes 0x12, 0x34 at the offset give 0x1234 for
				// size 2.
				for(int i = 0; i < type.Size; i++)
				{
					long lBuf = (long)data[lOffset + (type.Size - i - 1)] << (i*8);
					lValue |= lBuf;
				}

				return lValue;
			}
		}


		/// <summary>
		/// Sets the value of a user parameter
		/// </summary>
		/// <param name="data">The complete byte array of GSD ExtUserPrmData</param>
		/// <param name="lOffset">The offset to the start of this parameter</param>
		/// <param name="type">The type of this parameter</param>
		/// <param name="nValue">The value, the parameter shall be set to</param>
		/// <returns>The array containing the data.</returns>
		public static byte[] SetValue(byte[] data, long lOffset, DataType type, Int64 nValue)
		{
			if(type.IsBitfield)
			{
				int iBuf = 0;
				int iMask = 0;

				// Only the low byte of the value is used for a bitfield, and bits outside the
				// field are dropped by the & iMask below.
				int iValue = (byte)nValue;

				if(lOffset >= data.Length)
				{
					throw new ArgumentOutOfRangeException("lOffset", lOffset, "Offset has to be smaller than size of data");
				}
						
				iBuf = (int)data[lOffset];

				iMask = CreateBitMask(type.FirstBit, type.LastBit);

				// Clearing the field first keeps the other bits of the shared byte unchanged.
				iBuf &= ~iMask;

				iBuf |= (iValue << type.FirstBit) & iMask;

				Debug.Assert((iBuf <= byte.MaxValue));

				data[lOffset] = (byte)iBuf;
			}
			else
			{
				if(lOffset+type.Size > data.Length)
				{
					throw new ArgumentOutOfRangeException("lOffset", lOffset, "Offset + size has to be smaller than size of data");
				}

				Int64 buffer = nValue;
				// The least significant byte goes to the highest offset, so 0x1234 with size 2 is
				// stored as 0x12, 0x34.
				for(int i = (type.Size - 1); i >= 0; i--)
				{
					data[lOffset + i] = (byte)(buffer & 0x00000000000000FF);
					buffer >>= 8;
				}
			}

			return data;
		}

		/// <summary>
		/// Builds a mask of bits nFirstBit to nLastBit inclusive. For (2, 4): (1 &lt;&lt; 3) - 1 =
		/// 7, and shifting by 2 gives 0x1C.
		/// </summary>
		public static int CreateBitMask(int nFirstBit, int nLastBit)
		{
			int iBits = 1 << ((nLastBit - nFirstBit)+1);
			iBits--; //now we have only 1s
			return iBits << nFirstBit;
		}
	}
}

using System;

namespace PELTELOR.ElreVia.GVLObject
{
	/// <summary>
	/// Each instance computes one CRC-32 with preset 0xffffffff and a final XOR with 0xffffffff;
	/// "123456789" gives 0xCBF43926.
	/// </summary>
	class CRCSum
	{
		#region Member

		private static CRCTable _crcTable = new CRCTable();
		private uint uiCRCSum = 0xffffffff;			// preset for CRC32 

		#endregion // Member

		#region Construction

		/// <summary>
		/// Initial value for CRC is 0xffffffff
		/// </summary>
		public CRCSum()
		{
		}

		#endregion // Construction

		#region Methods

		/// <summary>
		/// Finish and return CRC32 Checksum
		/// </summary>
		/// <returns>CRC32 cheksum</returns>
		public uint CRC32Finish(byte[] bBuffer, int iSize)
		{
			CRC32Update(bBuffer, iSize);
			// The running value is inverted in place, so an instance must not be updated or
			// finished again afterwards.
			uiCRCSum = uiCRCSum ^ 0xffffffff;
			return uiCRCSum;
		}

		/// <summary>
		/// Upate the current cheksum.
		/// </summary>
		/// <param name="bBuffer">buffer to update the current CRC.</param>
		/// <param name="iSize">Size of buffer.</param>
		public void CRC32Update(byte[] bBuffer, int iSize)
		{
			int j = 0;
			// iSize must not exceed bBuffer.Length; zero or a negative size leaves the sum
			// unchanged.
			while(iSize-- > 0)
			{
				uiCRCSum = (uiCRCSum >> 8) ^ _crcTable[(uiCRCSum & 0xff) ^ bBuffer[j]];
				j++;
			}
		}



		/// <summary>
		/// IDAInterpreter dependent byte swapping.
		/// </summary>
		/// <param name="uiValue">value to byte swap</param>
		/// <returns>Byte swapped value</returns>
		private uint SWAP32u(uint uiValue)
		{
			return ((uiValue & 0xff000000) >> 24)
			     | ((uiValue & 0x00ff0000) >> 8)
			     | ((uiValue & 0x0000ff00) << 8)
			     | ((uiValue & 0x000000ff) << 24);
		}

		#endregion // Methods
	}
}

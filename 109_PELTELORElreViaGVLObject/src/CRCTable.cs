using System;

namespace PELTELOR.ElreVia.GVLObject
{
	/// <summary>
	/// Lookup table for the reflected CRC-32 form of polynomial 0x04C11DB7; entry 128, for example,
	/// is 0xEDB88320.
	/// </summary>
	class CRCTable
	{
		#region Construction

		internal CRCTable()
		{
			CRC32Init();
		}

		#endregion // Construction

		#region Helper

		/// <summary>
		/// CRC32 Initial
		/// </summary>
		private void CRC32Init()
		{
			uint uiPolynom = 0x04c11db7;	// CRC-32 Polynom      
			for(uint i=0; i<256; i++)
			{
				// Reversing the index going in and the result coming out turns this MSB-first loop
				// into the LSB-first table that CRCSum shifts right with.
				uint uivalue = Reverse(i, 8) << 24;
				for(int j=0; j < 8; j++)
				{
					if((uivalue & 0x80000000u) != 0)	// Shift the value                   
						uivalue = (uivalue << 1) ^ uiPolynom;
					else
						uivalue <<= 1;
				}
				CRCTab[i] = Reverse(uivalue, 32);
			}
		}


		/// <summary>
		/// This function returns the reversed value of uiValue
		/// </summary>
		/// <param name="uiValue">Value to reverse</param>
		/// <param name="iBits">Bit length of the value</param>
		/// <returns>The Value bit reversed.</returns>
		static private uint Reverse(uint uiValue, int iBits)
		{
			uint uiResult = 0;
			for(int i=0; i < iBits; i++)
			{
				// Reverses the low iBits bits; Reverse(1, 8) gives 0x80.
				uiResult = (uiResult << 1) | ((uiValue >> i) & 1);
			}
			return uiResult;
		}

		#endregion // Helper

		#region Member

		/// <summary>
		/// Get or sets the CRC table entry.
		/// </summary>
		/// <value><c>i</c> must be smaller256</value>
		public uint this[uint i]
		{
			get { return CRCTab[i]; }
			set { CRCTab[i] = value; }
		}

		#endregion // Member

		#region Attribute

		/// <summary>
		/// Holds the precalculated CRC table.
		/// </summary>
		static private uint[] CRCTab = new uint[256];

		#endregion // Attribute
	}
}

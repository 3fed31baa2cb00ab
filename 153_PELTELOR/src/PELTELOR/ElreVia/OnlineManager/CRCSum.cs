/*
 * Computes the standard reflected CRC-32 with polynomial 0x04C11DB7, as used by zip and Ethernet:
 * CRCTable fills a 256-entry lookup table held in a static field, and CRCSum starts at 0xFFFFFFFF,
 * folds bytes in with CRC32Update and inverts the sum in CRC32Finish.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
    class CRCTable
    {
        static uint[] CRCTab = new uint[256];

        internal CRCTable()
        {
            CRC32Init();
        }

        private void CRC32Init()
        {
            const uint crcpoly = 0x04C11DB7;
            uint rem;
            int i, j;

	       for (i = 0; i < 256; i++)
		   {
			  // Reversing the index, shifting most significant bit first and reversing the
			  // remainder yields the bit-reflected entries that the right-shifting update needs.
			  rem = Reverse((uint)i, 8) << 24;
			  for(j = 0; j < 8; j++)
			  {
				  if ((rem & 0x80000000) != 0)
					 rem = (rem << 1) ^ crcpoly;
				  else
					 rem = (rem << 1);
			  }
			  CRCTab[i] = Reverse(rem,32);
           }
        }

        static uint Reverse(uint uiValue, int iBits)
   	{
		   uint result = 0;
   		for (int i = 0; i < iBits; i++)
   		{
        		result = (result << 1) | ((uiValue >> i) & 1);
		   }
   		return result;
          }

        #region Properties

        public uint this[uint i]
        {
            get
            {
                return CRCTab[i];
            }
            set
            {
                CRCTab[i] = value;
            }
        }

        #endregion
    }

    public class CRCSum
    {
        /// <summary>calculated CRC32 value</summary>
        private uint uiCRCSum = 0xFFFFFFFF;

        private static CRCTable _crcTable = new CRCTable();

        /// <summary>CTOR</summary>
        public CRCSum()
        {

        }

        public uint CRC32Finish( byte[] bBuffer, int iSize)
        {
            CRC32Update( bBuffer, iSize);
            // The inverted value stays in the field, so one instance serves one checksum; for the
            // ASCII bytes of 123456789 the result is 0xCBF43926.
            uiCRCSum ^= 0xFFFFFFFF;
            return uiCRCSum;
        }

        public void CRC32Update( byte[] bBuffer, int iSize)
        {
            int i = 0;
            while (iSize-- > 0)
            {
                // Bytes are read from index 0 up to iSize; the low byte of the sum XOR the input
                // byte picks the table entry.
                uiCRCSum = (uiCRCSum >> 8) ^ _crcTable[(uiCRCSum & 0xFF) ^ bBuffer[i]];
                i++;
        }
    }

    private uint SWAP32u(uint uiValue)
    {
        return ((uiValue & 0xFF000000) >> 24) |
            ((uiValue & 0x00FF0000) >> 8) |
            ((uiValue & 0x0000FF00) << 8) |
            ((uiValue & 0x000000FF) << 24);
        }
    }
}

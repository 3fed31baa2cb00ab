using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Helper class to access data-bytes in an array
	/// </summary>
	public class ReadHelper
	{
		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="data">data-bytes</param>
        /// <param name="bIntelByteOrder">Is data in intel- or motorola-byteorder</param>
        /// <param name="dwLen">Length of the whole data-buffer</param>
		public ReadHelper(byte[] data, bool bIntelByteOrder, uint dwLen) : this(data, 0, bIntelByteOrder, dwLen)
		{
		}

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="data">data-bytes</param>
		/// <param name="iStartIndex">index where to start reading</param>
        /// <param name="bIntelByteOrder">Is data in intel- or motorola-byteorder</param>
        /// <param name="dwLen">Length of the whole data-buffer</param>
        public ReadHelper(byte[] data, int iStartIndex, bool bIntelByteOrder, uint dwLen)
		{
			m_Data = data;
			m_iReadIndex = iStartIndex;
            _bIntelByteOrder = bIntelByteOrder;
            _dwLen = dwLen;
		}

		/// <summary>
		/// Read a word from the data-buffer
		/// </summary>
		/// <returns>read word</returns>
		public ushort ReadWord()
		{
			AlignCorrectly(Marshal.SizeOf(typeof(ushort)));
			ushort nReturn = (ushort) (m_Data[m_iReadIndex + 1] << 8 | m_Data[m_iReadIndex]);
            if (!_bIntelByteOrder)
                BitHelper.Swap(ref nReturn);
			m_iReadIndex += 2;
			return nReturn;
		}

		/// <summary>
		/// Read a short from the data-buffer
		/// </summary>
		/// <returns>read short</returns>
		public short ReadShort()
		{
			return (short) ReadWord();
		}

		/// <summary>
		/// Read a int from the data-buffer
		/// </summary>
		/// <returns>read int</returns>
		public int ReadInt()
		{
			return (int) ReadDWord();
		}

		/// <summary>
		/// Read a byte from the data-buffer
		/// </summary>
		/// <returns>read byte</returns>
		public byte ReadByte()
		{
			byte nReturn = m_Data[m_iReadIndex];
			m_iReadIndex += 1;
			return nReturn;
		}

		/// <summary>
		/// Read a uint from the data-buffer
		/// </summary>
		/// <returns>read uint</returns>
		public uint ReadDWord()
		{
            AlignCorrectly(Marshal.SizeOf(typeof(uint)));

            // Convert from MSB- to LSB
            uint nReturn = ((uint)m_Data[m_iReadIndex + 3] << 24) | ((uint)m_Data[m_iReadIndex + 2] << 16) | ((uint)m_Data[m_iReadIndex + 1] << 8) | (uint)m_Data[m_iReadIndex];

            // If Data in MSB(motorola) convert to LSB
            if (!_bIntelByteOrder)
                BitHelper.Swap(ref nReturn);
    		
			m_iReadIndex += 4;
			return nReturn;
		}

		/// <summary>
		/// Read an unsigned long from the databuffer
		/// </summary>
		/// <returns>read unsigned long</returns>
		public ulong ReadLWord()
		{
			AlignCorrectly(Marshal.SizeOf(typeof(ulong)));

            ulong nReturn = BitConverter.ToUInt64(m_Data, m_iReadIndex);

            // If Data in MSB(motorola) convert to LSB
            if (!_bIntelByteOrder)
                BitHelper.Swap(ref nReturn);

			m_iReadIndex += 8;
			return nReturn;
		}

		/// <summary>
		/// Read a float from the data-buffer
		/// </summary>
		/// <returns>read float</returns>
		public float ReadReal()
		{
            AlignCorrectly(Marshal.SizeOf(typeof(uint)));

            uint nIntValue = BitConverter.ToUInt32(m_Data, m_iReadIndex);

            // If Data in MSB(motorola) convert to LSB
            if (!_bIntelByteOrder)
                BitHelper.Swap(ref nIntValue);

            float fReturn = BitConverter.ToSingle(BitConverter.GetBytes(nIntValue), 0);

			m_iReadIndex += 4;
			return fReturn;
		}

		/// <summary>
		/// Read a double from the data-buffer
		/// </summary>
		/// <returns>read double</returns>
		public double ReadLReal()
		{
			AlignCorrectly(Marshal.SizeOf(typeof(ulong)));

            ulong nLongValue = BitConverter.ToUInt64(m_Data, m_iReadIndex);

            // If Data in MSB(motorola) convert to LSB
            if (!_bIntelByteOrder)
                BitHelper.Swap(ref nLongValue);

            double fReturn = BitConverter.ToDouble(BitConverter.GetBytes(nLongValue), 0);

			m_iReadIndex += 8;
			return fReturn;
		}

		/// <summary>
		/// Read an ASCII encoded string from the data-buffer
		/// </summary>
		/// <param name="dwSize">string length</param>
		/// <param name="enc">encoding</param>
		/// <returns>read string</returns>
		public string ReadString(int dwSize, Encoding enc)
		{
			string stReturn = enc.GetString(m_Data, m_iReadIndex, dwSize);
			m_iReadIndex += dwSize;
			return stReturn;
		}

		/// <summary>
		/// Read an WIDECHAR encoded string from the data-buffer
		/// </summary>
		/// <param name="dwSize">string length</param>
		/// <param name="enc">encoding</param>
		/// <returns>read string</returns>
		public string ReadWString(int dwSize, Encoding enc)
		{
			string stReturn = enc.GetString(m_Data, m_iReadIndex, dwSize*2);
			m_iReadIndex += dwSize*2;
			return stReturn;
		}

		/// <summary>
		/// Ignore words in the data-buffer stream
		/// </summary>
		/// <param name="iCount">number of words to ignore</param>
		public void IgnoreWords(int iCount)
		{
			IgnoreBytes(iCount * 2);
		}

		/// <summary>
		/// Ignore bytes in the data-buffer stream
		/// </summary>
		/// <param name="iCount">number of bytes to ignore</param>
		public void IgnoreBytes(int iCount)
		{
			m_iReadIndex += iCount;
		}

		/// <summary>
		/// Ignore dwords in the data-buffer stream
		/// </summary>
		/// <param name="iCount">number of dwords to ignore</param>
		public void IgnoreDWords(int iCount)
		{
			IgnoreBytes(iCount * 4);
		}

        /// <summary>
        /// The byteorder of the paintcommand (Do we have to convert it?)
        /// </summary>
        public bool IntelByteOrder
        {
            get
            {
                return _bIntelByteOrder;
            }
        }

        /// <summary>
        /// Length of the whole data-array
        /// </summary>
        public uint CommandLen
        {
            get
            {
                return _dwLen;
            }
        }

		/// <summary>
		/// current read position
		/// </summary>
		public int ReadIndex
		{
			get
			{
				return m_iReadIndex;
			}
		}

		private void AlignCorrectly(int iAccessSize)
		{
			if ((iAccessSize!=8) && (iAccessSize!=4)&&(iAccessSize!=2))
				return;		// nichts zu tun

			if (m_iReadIndex % iAccessSize == 0)
				return ;	// already aligned

			m_iReadIndex += iAccessSize - m_iReadIndex % iAccessSize;

			Debug.Assert(m_iReadIndex % iAccessSize == 0);
			return;
		}

		/// <summary>
		/// (converts the alpha from the flag to the alpha needed from Color)
		/// </summary>
		/// <param name="dwColor">Color to convert</param>
		/// <returns>Converted color</returns>
		public static System.Drawing.Color FromDWord(uint dwColor)
		{
			return System.Drawing.Color.FromArgb((int)dwColor);
		}
		
		private int m_iReadIndex;
		private byte[] m_Data;
        private bool _bIntelByteOrder;
        private uint _dwLen;
	}
}

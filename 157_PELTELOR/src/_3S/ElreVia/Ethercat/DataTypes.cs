/*
 * Small data holders plus a table-driven 16-bit checksum and an IAsyncResult that is finished as
 * soon as it is built. Crc16Ccitt fills its 256-entry table from its polynomial once in the
 * constructor, then feeds each byte through that table.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.Ethercat
{
	/// <summary>
	/// Always reports synchronous completion and has no wait handle, so callers read AsyncState
	/// instead of waiting on AsyncWaitHandle.
	/// </summary>
	public class HistoryAsyncHandler : IAsyncResult
	{
		private object _objectdata;
		
		public HistoryAsyncHandler(object data)
		{
			_objectdata = data;
		}
		#region IAsyncResult Members
		
		public object AsyncState
		{
			get { return _objectdata; }
		}
		
		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get { return null; }
		}
		
		
		public bool CompletedSynchronously
		{
			get { return true; }
		}
		
		
		public bool IsCompleted
		{
			get{return true;}
		}
	
		#endregion
	}

    public class VersionHistoryData
    {
        public VersionHistoryData()
        {        }

        public string stUserName;
        public DateTime Timestamp;
        public UInt16 uiVersion;
        public UInt16 uiCRC;
    }

    public class Crc16Ccitt
    {
        ushort[] _usTable = new ushort[256];
        const ushort _usPoly = 0x4EAB;
        ushort _usInitialValue = 0;

        public Crc16Ccitt(ushort usInitialValue)
        {
            _usInitialValue = usInitialValue;

            ushort temp, a;
            // Entry i is i placed in the high byte and shifted out bit by bit; whenever the top
            // bit is set, the polynomial is XORed in after the shift.
            for (int i = 0; i < _usTable.Length; i++)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                        temp = (ushort)((temp << 1) ^ _usPoly);
                    else
                        temp <<= 1;
                    a <<= 1;
                }
                _usTable[i] = temp;
            }
        }

        public ushort ComputeChecksum(byte[] bytes, ushort usLength)
        {
            ushort crc = _usInitialValue;
            for (int i = 0; i < usLength; ++i)
            {
                // The top byte of the running value, XORed with the next data byte, selects the
                // table entry that is XORed with the value shifted up one byte; only the first
                // usLength bytes are read.
                crc = (ushort)((crc << 8) ^ _usTable[(crc >> 8) ^ (0xff & bytes[i])]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes, ushort usLength)
        {
            ushort crc = ComputeChecksum(bytes, usLength);
            // The two bytes come out in the platform's byte order.
            return BitConverter.GetBytes(crc);
        }
    }

    class TwinCATSafetyData
    {
        public TwinCATSafetyData()
        { }
        public UInt16 usIndex;
        public byte bySubIndex;
        public byte[] byData;
    }
}

using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ProfinetIO.Scan
{
	/// <summary>
	/// Reads the fields of a PROFINET block (service reply) one after the other from a byte array, in the
	/// given byte order; Pos is the position of the next field.
	/// </summary>
	internal class ByteData
	{
		private readonly byte[] _bytes;
		private readonly bool _bigEndian;
		private uint _pos;

		internal ByteData(byte[] bytes, TargetByteOrder byteOrder)
		{
			_bytes = bytes;
			_bigEndian = byteOrder == TargetByteOrder.BigEndian;
		}

		internal byte[] Bytes
		{
			get { return _bytes; }
		}

		internal uint Pos
		{
			get { return _pos; }
			set { _pos = value; }
		}

		internal byte[] ReadBytes(uint nCount)
		{
			byte[] result = new byte[nCount];
			Array.Copy(_bytes, _pos, result, 0, nCount);
			_pos += nCount;
			return result;
		}

		internal byte ReadByte()
		{
			return _bytes[_pos++];
		}

		internal ushort ReadUInt16()
		{
			return (ushort)ReadNumber(2);
		}

		internal uint ReadUInt32()
		{
			return (uint)ReadNumber(4);
		}

		private ulong ReadNumber(int nSize)
		{
			byte[] field = ReadBytes((uint)nSize);
			ulong value = 0;
			for (int i = 0; i < nSize; i++)
				value |= (ulong)field[_bigEndian ? i : nSize - 1 - i] << (8 * (nSize - 1 - i));
			return value;
		}
	}
}

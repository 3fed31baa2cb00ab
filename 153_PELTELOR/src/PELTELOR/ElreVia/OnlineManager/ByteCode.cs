using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Collects the byte code of one monitoring expression for the target: operand values are
	/// written in the target's byte order, addresses in its address units (8 or 16 bits).
	/// </summary>
	internal class ByteCmdCreator
	{
		internal const byte OP_ADDRESS = 0x01;	// area (2 bytes), offset (4 bytes): push the address
		internal const byte OP_BIT = 0x02;		// bit number (1 byte): the bit at the address
		internal const byte OP_READ = 0x10;		// size (4 bytes): read the value at the address
		internal const byte OP_WRITE = 0x11;	// size (4 bytes): write the prepared value
		internal const byte OP_FORCE = 0x12;	// size (4 bytes): force the prepared value
		internal const byte OP_CONSTANT = 0x03;	// value (4 bytes, signed): push the value
		internal const byte OP_PARAMETER = 0x04;	// module type, instance, parameter id, byte offset (4 bytes each): the device parameter
		internal const byte OP_OPERATOR = 0x20;	// operator (2 bytes, Operator): apply it to the values pushed before

		private readonly List<byte> _byteCode = new List<byte>();
		private readonly int _nAddressUnitBits;
		private readonly int _nPointerSizeBytes;
		private readonly Version _vRuntime;
		private readonly ByteOrder _byteOrder;

		internal ByteCmdCreator(int nAddressUnitBits, int nPointerSizeBytes, Version vRuntime, ByteOrder byteOrder)
		{
			_nAddressUnitBits = nAddressUnitBits;
			_nPointerSizeBytes = nPointerSizeBytes;
			_vRuntime = vRuntime;
			_byteOrder = byteOrder;
		}

		/// <summary>The byte code written so far.</summary>
		internal List<byte> ByteCode
		{
			get { return _byteCode; }
		}

		internal int PointerSizeBytes
		{
			get { return _nPointerSizeBytes; }
		}

		internal void AddAddress(int nArea, int nOffsetBytes)
		{
			_byteCode.Add(OP_ADDRESS);
			AddValue((ushort)nArea, 2);
			AddValue((uint)(nOffsetBytes * 8 / _nAddressUnitBits), 4);
		}

		internal void AddParameter(int nModuleType, int nInstance, long lParameterId, int nOffsetBytes)
		{
			_byteCode.Add(OP_PARAMETER);
			AddValue((uint)nModuleType, 4);
			AddValue((uint)nInstance, 4);
			AddValue((uint)lParameterId, 4);
			AddValue((uint)nOffsetBytes, 4);
		}

		internal void AddBit(byte byBitNr)
		{
			_byteCode.Add(OP_BIT);
			_byteCode.Add(byBitNr);
		}

		internal void AddAccess(byte byOperation, int nSize)
		{
			_byteCode.Add(byOperation);
			AddValue((uint)nSize, 4);
		}

		internal void AddConstant(long lValue)
		{
			_byteCode.Add(OP_CONSTANT);
			AddValue((uint)(int)lValue, 4);
		}

		internal void AddOperator(Operator op)
		{
			_byteCode.Add(OP_OPERATOR);
			AddValue((ushort)op, 2);
		}

		private void AddValue(uint uiValue, int nBytes)
		{
			for (int i = 0; i < nBytes; i++)
			{
				int nShift = _byteOrder == ByteOrder.BigEndian ? 8 * (nBytes - 1 - i) : 8 * i;
				_byteCode.Add((byte)(uiValue >> nShift));
			}
		}
	}

	/// <summary>
	/// Writes the byte code that reads, writes or forces a variable at its address info. The
	/// target reaches absolute addresses (a bit of one where the address names a bit), device parameters and reads
	/// operators on such values and constants (a breakpoint's condition); other kinds of address
	/// give no byte code.
	/// </summary>
	internal static class ByteCode
	{
		internal static bool CreateReadByteCode(ByteCmdCreator bcc, IAddressInfo ai, out string stErrorMsg)
		{
			return Create(bcc, ai, ByteCmdCreator.OP_READ, out stErrorMsg);
		}

		internal static bool CreateWriteByteCode(ByteCmdCreator bcc, IAddressInfo ai, out string stErrorMsg)
		{
			return Create(bcc, ai, ByteCmdCreator.OP_WRITE, out stErrorMsg);
		}

		internal static bool CreateForceByteCode(ByteCmdCreator bcc, IAddressInfo ai, out string stErrorMsg)
		{
			return Create(bcc, ai, ByteCmdCreator.OP_FORCE, out stErrorMsg);
		}

		private static bool Create(ByteCmdCreator bcc, IAddressInfo ai, byte byOperation, out string stErrorMsg)
		{
			stErrorMsg = null;
			if (byOperation == ByteCmdCreator.OP_READ && (ai is IOperatorAddressInfo || ai is ISignedConstantAddressInfo))
				return AddValueOf(bcc, ai, out stErrorMsg);
			if (!AddAddress(bcc, ai, out stErrorMsg))
				return false;
			bcc.AddAccess(byOperation, ai.Size);
			return true;
		}

		/// <summary>The code that pushes the value: operands first, then their operator.</summary>
		private static bool AddValueOf(ByteCmdCreator bcc, IAddressInfo ai, out string stErrorMsg)
		{
			stErrorMsg = null;
			ISignedConstantAddressInfo constant = ai as ISignedConstantAddressInfo;
			if (constant != null)
			{
				bcc.AddConstant(constant.Value);
				return true;
			}
			IOperatorAddressInfo op = ai as IOperatorAddressInfo;
			if (op == null)
				return Create(bcc, ai, ByteCmdCreator.OP_READ, out stErrorMsg);
			foreach (IAddressInfo operand in op.Operands)
				if (!AddValueOf(bcc, operand, out stErrorMsg))
					return false;
			bcc.AddOperator(op.Operator);
			return true;
		}

		private static bool AddAddress(ByteCmdCreator bcc, IAddressInfo ai, out string stErrorMsg)
		{
			stErrorMsg = null;
			IAbsoluteAddressInfo absolute = ai as IAbsoluteAddressInfo;
			if (absolute != null)
			{
				bcc.AddAddress(absolute.Area, absolute.Offset);
				if (absolute.BitOffset != 255)
					bcc.AddBit(absolute.BitOffset);
				return true;
			}
			IParameterAddressInfo parameter = ai as IParameterAddressInfo;
			if (parameter != null)
			{
				bcc.AddParameter(parameter.ModuleType, parameter.ModuleInstance, parameter.ParameterId, parameter.BitOffset / 8);
				return true;
			}
			IBitAddressInfo bit = ai as IBitAddressInfo;
			if (bit != null)
			{
				if (!AddAddress(bcc, bit.Base, out stErrorMsg))
					return false;
				bcc.AddBit((byte)bit.BitOffset);
				return true;
			}
			stErrorMsg = Strings.ErrNotSupported;
			return false;
		}
	}
}

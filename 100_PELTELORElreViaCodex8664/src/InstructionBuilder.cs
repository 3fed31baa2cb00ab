/// File:          InstructionBuilder.cs
/// Creation Date:             25.06.2007
///
/// Description:   Helper class that builds instructions. 
///                Instructions may be composed of a OpCode and up to two operands
///                that can be of any operand type detailed for x86 code execution 
///                (see Intel 64 and IA-32 Architectures Software Developer's Manual / Volume 2A).
///                The instruction builder class handles all REX prefixed codes for 64 bit instructions.



using System.IO;

namespace PELTELOR.ElreVia.Codex86_64
{
	#region class 'InstructionBuilder'
	/// <summary>
	/// Builds instructions by adding bytes and nested structures of bytes according to the x86 addressing modes specification.
	/// </summary>
	public class InstructionBuilder
	{
		#region constructor
		/// <summary>
		/// Create a new object used to build instructions.
		/// Byte order is litte endian.
		/// </summary>
		/// <param name="cpu">The cpu the instructions are built for.</param>
		public InstructionBuilder(CPUx86_64 cpu)
		{
			// The stream holds the bytes of one instruction at a time. BinaryWriter writes
			// multi-byte values little endian, so AddUInt(0x12345678) emits 78 56 34 12.
			m_ms = new MemoryStream();
			m_bw = new BinaryWriter(m_ms);
			m_cpu = cpu;
		}
		#endregion

		#region public methods
		/// <summary>
		/// Reset the memory stream.
		/// </summary>
		public void Init()
		{
			// A non-empty stream here means the previous instruction was neither taken by ToArray
			// nor discarded by XReset.
			if (m_ms.Length != 0)
			{
				m_cpu.Assert(false, "IB state");
			}
			m_ms.SetLength(0);
		}
		/// <summary>
		/// Reset the memory stream.
		/// </summary>
		public void XReset()
		{
			// Discards any partial instruction without the emptiness check that Init makes.
			m_ms.SetLength(0);
		}
		
		/// <summary>
		/// Convert the memory stream into a byte[].
		/// </summary>
		/// <returns>The bytes of the instruction.</returns>
		public byte[] ToArray()
		{
			// Flush so every byte written through the BinaryWriter is in the stream before it is
			// copied.
			m_bw.Flush();
			m_ms.Flush();
			byte[] by = m_ms.ToArray();
			// Emptying the stream leaves the builder ready for the next instruction, so the check
			// in Init passes.
			m_ms.SetLength(0);
			return by;
		}

		/// <summary>
		/// Add a single byte to the instruction.
		/// </summary>
		/// <param name="by">Byte to add.</param>
		public void AddByte(byte by)
		{
			m_bw.Write(by);
		}
		/// <summary>
		/// Add byte array to the instruction.
		/// </summary>
		/// <param name="bytes">The byte array to add.</param>
		public void AddBytes(params byte [] bytes)
		{
			foreach (byte by in bytes)
			{
				m_bw.Write(by);
			}
		}
		/// <summary>
		/// Add an unsigned integer to the stream.
		/// </summary>
		/// <param name="ui">Value to add.</param>
		public void AddUInt(uint ui)
		{
			m_bw.Write(ui);
		}
		/// <summary>
		/// Add an unsigned long to the stream.
		/// </summary>
		/// <param name="ul">Value to add.</param>
		public void AddULong(ulong ul)
		{
			m_bw.Write(ul);
		}

		/// <summary>
		/// Add a ModRegRM structure to the instruction.
		/// </summary>
		/// <param name="b16BitOpCode">The opcode is a 16 bit opcode.</param>
		public bool AddModRegRm(bool b16BitOpCode, Register RegBase, Register RegIndex, int nOffset, bool bRegOpREX, byte byRegOperand, int nScale, bool b64BitOperand, params byte [] byOpCode )
		{
			// With no index register, the base-only form is used, which needs a SIB byte only for
			// an RSP or R12 base.
			if (null == RegIndex)
			{
				return AddModRegRm(b16BitOpCode, RegBase, nOffset, bRegOpREX, byRegOperand, b64BitOperand, byOpCode);
			}

			//RSP cannot be used as index register.
			if (RegIndex.Name == Registername.RSP) return false;

			//The REX bytes must be emitted immediatly before the opcode.
			byte byREX = 0X0;
			if(RegBase.NeedsREX) byREX = CPUx86_64.byREXB_rm;
			if(RegIndex.NeedsREX) byREX |= CPUx86_64.byREXX_SIB;
			if(bRegOpREX) byREX |= CPUx86_64.byREXR_reg;
			if (b64BitOperand) byREX |= CPUx86_64.byREXW_OperandSize;
			// When no extension bit is set, no prefix byte is emitted at all.
			if(byREX!=0)AddByte(byREX);

			// The 0x0F escape follows any REX prefix and precedes the opcode bytes.
			if(b16BitOpCode)AddByte(0X0F);

			foreach(byte byOpCodePart in byOpCode)
			{
				AddByte(byOpCodePart);
			}
			byte byMOD		= GetMOD(RegBase, (uint)nOffset);
			byte byREG		= byRegOperand;					// Register operand
			// An r/m value of 100 tells the CPU that a SIB byte follows the ModRM byte.
			byte byRM		= 0X4;

			byte byModRegRm = GetModRegRm(byMOD, byREG, byRM);
			AddByte(byModRegRm);

			// A scale of 0 or below passes this check and is encoded as factor 1.
			if (nScale > 0 && nScale != 1 && nScale != 2 && nScale != 4 && nScale != 8) return false;

			byte bySIB = GetSIB(RegBase, RegIndex, nScale);
			AddByte(bySIB);

			switch(byMOD)
			{
				case 0X00://[REG] No offset given in modrm, could be necessary in SIB byte
					//OK
					break;
				case 0X01://[REG+disp8]
					// Only the low 8 bits are written. GetMOD chose mod 01 for a zero offset on an
					// RBP or R13 base, or for an offset judged to fit in 8 bits.
					AddByte((byte)nOffset);
					break;
				case 0X02://[REG+disp32]
					AddUInt((uint)nOffset);
					break;
				default:
					break;
			}
			return true;
		}
		#endregion

		#region private methods
		private bool AddModRegRm(bool b16BitOpCode, Register RegBase,  int nOffset, bool bRegOpREX, byte byRegOperand, bool b64BitOperand, params byte [] byOpCode )
		{
			//Offset [r64+],r64
			//The REX prefix must be emitted immediatly before the opcode: see Intel 64 and IA-32 Architectures Software Developer’s Manual / Volume 2A / Page 2-5
			byte byREX = 0X0;
			if(RegBase.NeedsREX) byREX = CPUx86_64.byREXB_rm;
			if(bRegOpREX) byREX |= CPUx86_64.byREXR_reg;
			if (b64BitOperand) byREX |= CPUx86_64.byREXW_OperandSize;
			if(byREX!=0)AddByte(byREX);

			if(b16BitOpCode)AddByte(0X0F);

			foreach(byte byOpCodePart in byOpCode)
			{
				AddByte(byOpCodePart);
			}
			byte byMOD		= GetMOD(RegBase, (uint)nOffset);
			byte byREG		= byRegOperand;					// Register operand
			// Num keeps only the low three bits. The fourth bit of R8 to R15 goes into REX.B
			// above.
			byte byRM		= RegBase.Num;
			byte byModRegRm = GetModRegRm(byMOD, byREG, byRM);
			AddByte(byModRegRm);
			// Because r/m 100 means a SIB byte follows, an RSP or R12 base needs SIB 0x24 (scale
			// 1, no index, base 100). Example: [RSP+8] with reg 0 gives ModRM 0x44, SIB 0x24,
			// disp8 0x08.
			if(RegBase.Num == 0X4)AddByte(0X24);//24h is the ESCAPE constant for byte 'SIB'

			switch(byMOD)
			{
				case 0X00://[REG] No offset given in modrm, could be necessary in SIB byte
					//OK
					break;				
				case 0X01://[REG+disp8]
					AddByte((byte)nOffset);
					break;
				case 0X02://[REG+disp32]
					AddUInt((uint)nOffset);
					break;
				default:
					break;
			}
			return true;
		}


		/// <summary>
		/// Packs scale, index and base as ss:iii:bbb. Example: scale 4, index RCX and base RAX give
		/// 0x80 | 0x08 | 0x00 = 0x88. Any scale other than 2, 4 or 8 encodes as 1.
		/// </summary>
		private byte GetSIB(Register RegBase, Register RegIndex, int nScale)
		{
			byte bySIB = 0X0;
			byte bySS = 0X0;
			if (nScale > 1)
			{ 
				if (nScale == 2) bySS = 0X1;
				else
				if (nScale == 4) bySS = 0X2;
				else
				if (nScale == 8) bySS = 0X3;
			}

			bySIB = (byte)(bySS << 6);	//scale
			
			// Only the low three bits of the index fit here; REX.X carries the fourth.
			bySIB |= (byte)(RegIndex.Num << 3);
			bySIB |= RegBase.Num;
			return bySIB;
		}


		/// <summary>
		/// GetMOD returns the byte value for MOD key for ModRegRM structures (see Intel 64 and IA-32 Architectures Software Developer’s Manual / Volume 2A / Pages 2-4 - 2-5)
		/// </summary>
		private byte GetMOD(Register RegBase, uint uiOffset)
		{
			// The 0xFF start value is always overwritten below.
			byte byMOD = 0XFF;

			// Negative offsets arrive as their two's complement, e.g. -8 as 0xFFFFFFF8.
			if (0 == uiOffset)
			{
				byMOD = (byte)0;
				// With mod 00, r/m 101 means RIP-relative disp32 (or no base in a SIB byte). So
				// RBP and R13 get mod 01 and an explicit zero disp8.
				if (RegBase.Num == 5) byMOD = (byte)1;
			}
			else
			{
				//8 Bit Displacement
				if (CPUx86_64.FitsIn8BitsSigned(uiOffset))
				{
					byMOD = (byte)1;
				}
				else
				{
					byMOD = (byte)2;
				}
			}
			return byMOD;
		}

		/// <summary>
		/// GetModRegRm put together the fields for MOD, REG and RM as a byte. The resulting byte is then then used for constructing an instruction byte.
		/// </summary>
		private byte GetModRegRm(byte byMOD, byte byREG, byte byRM)
		{
			// Example: mod 1, reg 2 and r/m 3 give 0x40 | 0x10 | 0x03 = 0x53. The fields are not
			// masked, so reg and r/m must already be below 8.
			byte byModRegRm = (byte)(byMOD << 6);
			byModRegRm |= (byte)(byREG << 3);
			byModRegRm |= byRM;
			return byModRegRm;

		}

		#endregion

		#region variables
		private MemoryStream m_ms;
		private BinaryWriter m_bw;

		private CPUx86_64 m_cpu;


		#endregion
	}
	#endregion
}

using System.Text;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Codex86_64
{
	/// <summary>
	/// The x86-64 CPU of the code generator: the encoding constants, the jump encoding, the
	/// pushes and pops of the register manager, and the code the instructions go into. Internal
	/// errors (Assert) become error entries of that code.
	/// </summary>
	public class CPUx86_64
	{
		#region REX prefix
		/// <summary>REX.W: 64-bit operand size.</summary>
		public const byte byREXW_OperandSize = 0x48;
		/// <summary>REX.R: extends the reg field of ModRM.</summary>
		public const byte byREXR_reg = 0x44;
		/// <summary>REX.X: extends the index field of SIB.</summary>
		public const byte byREXX_SIB = 0x42;
		/// <summary>REX.B: extends the r/m field of ModRM (or the register of the opcode).</summary>
		public const byte byREXB_rm = 0x41;
		#endregion

		/// <summary>
		/// The bytes that a breakpoint position covers at least: the runtime writes a near call
		/// (E8 rel32) over it.
		/// </summary>
		public static readonly int s_nBPLENGTH = 5;

		private CompiledCode m_code;
		private InstructionBuilder m_ib;

		public CPUx86_64()
		{
			m_code = new CompiledCode(this);
			m_ib = new InstructionBuilder(this);
		}

		/// <summary>The code that the instructions of the CPU go into.</summary>
		public CompiledCode CompiledCode
		{
			get { return m_code; }
		}

		/// <summary>Whether the value, taken as a signed 32-bit number, fits into a signed byte.</summary>
		public static bool FitsIn8BitsSigned(uint uiValue)
		{
			int nValue = (int)uiValue;
			return nValue >= sbyte.MinValue && nValue <= sbyte.MaxValue;
		}

		/// <summary>A failed assertion is an internal error of the code, reported when it is generated.</summary>
		public void Assert(bool bAssert, string stMessage)
		{
			if (!bAssert)
				m_code.AppendError("Internal Error (Codex86_64): " + stMessage);
		}

		/// <summary>
		/// The jump over nDistance bytes (counted from the end of the jump): JMP/Jcc rel8 where
		/// the distance fits and no breakpoint lies on the jump, else JMP rel32 (E9) or Jcc rel32
		/// (0F 8x).
		/// </summary>
		public byte[] MakeJump(Condition condition, int nDistance, bool bBreakpoint)
		{
			bool bUnconditional = condition == Condition.UNCONDITIONAL;
			if (!bBreakpoint && FitsIn8BitsSigned((uint)nDistance))
			{
				byte byOpcode = bUnconditional ? (byte)0xEB : (byte)(0x70 | (byte)condition);
				return new byte[] { byOpcode, (byte)nDistance };
			}
			m_ib.Init();
			if (bUnconditional)
				m_ib.AddByte(0xE9);
			else
				m_ib.AddBytes(0x0F, (byte)(0x80 | (byte)condition));
			m_ib.AddUInt((uint)nDistance);
			return m_ib.ToArray();
		}

		/// <summary>PUSH r64 (50+r, REX.B for R8 to R15).</summary>
		public void CodePush(Register reg)
		{
			CodePushPop(0x50, reg);
		}

		/// <summary>POP r64 (58+r, REX.B for R8 to R15).</summary>
		public void CodePop(Register reg)
		{
			CodePushPop(0x58, reg);
		}

		private void CodePushPop(byte byOpcode, Register reg)
		{
			m_ib.Init();
			if (reg.NeedsREX)
				m_ib.AddByte(byREXB_rm);
			m_ib.AddByte((byte)(byOpcode + reg.Num));
			Code(m_ib.ToArray());
		}

		/// <summary>Appends an instruction.</summary>
		public void Code(byte[] byInstruction)
		{
			m_code.AppendEntry(new InstructionEntry(byInstruction));
		}

		/// <summary>Appends an instruction that holds an address of the data area iArea (relocated).</summary>
		public void Code(byte[] byInstruction, sbyte iArea)
		{
			InstructionEntry entry = new InstructionEntry(byInstruction);
			entry.Area = iArea;
			m_code.AppendEntry(entry);
		}

		/// <summary>Appends a jump to the label; its size is chosen when the code is generated.</summary>
		public void CodeJump(Condition condition, string stLabel)
		{
			m_code.AppendEntry(new JumpInstructionEntry(condition));
			m_code.UseLabel(stLabel);
		}
	}
}

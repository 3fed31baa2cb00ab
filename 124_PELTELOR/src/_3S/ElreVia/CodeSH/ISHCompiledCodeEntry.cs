using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeSH
{
	public enum InstructionType : byte
	{
		SH_NORMALINSTRUCTION = 0,
		SH_32BITINSTRUCTION,
		SH_MULTIPLEINSTRUCTION,
		SH_JUMPTABLE,
		SH_LOADCONSTANTINSTRUCTION,
		SH_CONSTANTTABLE,
		SH_BRANCHINSTRUCTION,
		SH_STRINGCONSTANT,
		SH_TEXT
	}

	/// <summary>
	/// Each value equals the constant's size in bytes. Unknown is 0.
	/// </summary>
	public enum SHConstantType : byte
	{
		SH_Unknown = 0,
		SH_16Bit = 2,
		SH_32Bit = 4,
		SHT_INTEGER16 = SH_16Bit,
		SHT_INTEGER32 = SH_32Bit
	}

	public interface ISHCompiledCodeEntry : IRiscCompiledCodeEntry
	{
		/// <summary>
		/// Gets the type of the instruction
		/// </summary>
		InstructionType InstrType
		{
			get;
		}

		/// <summary>
		/// sets the constant table entry
		/// </summary>
		/// <param name="cte"></param>
		void SetConstantTableEntry(ConstantTableEntry cte);

		/// <summary>
		/// align the code if the offset isn't aligned
		/// </summary>
		/// <param name="uiOffset">Offset to align </param>
		void Align(uint uiOffset);

		/// <summary>
		/// Tests wether a given instruction is a branch instruction (direct branch or subroutine call)
		/// </summary>
		/// <returns></returns>
		bool IsBranch();

		/// <summary>
		/// Write-only: callers can set it but cannot read it back through this interface.
		/// </summary>
		bool NeedsNop
		{
			set;
		}
	}
}

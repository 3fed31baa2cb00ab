/// File:          Instructions.cs
/// Creation Date:             25.06.2007
///
/// Description:  Buildin instructions.








using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Codex86_64
{
	#region interface 'ICompiledCodeEntry'

	/// <summary>
	/// An entry of compiled code, e.g. an instruction.
	/// </summary>
	public interface ICompiledCodeEntry
	{ 
		/// <summary>
		/// Size in bytes of the entry's code.
		/// </summary>
		uint CodeSize
		{
			get;
		}

		void WriteCode(BinaryWriter bw);

		bool Disassemble(uint uiStartAddress, StringBuilder sb);

		void AddRelocations(RelocationList rl, int nCurrentOffset);

		void AddBreakpointSuccessors(int nCurrentOffset, int nSuccessorOffset, CompiledCode cc);

		/// <summary>
		/// Not every entry is an instruction; this tells instructions apart from other entries.
		/// </summary>
		bool IsInstruction();

		bool IsBranch();

		IBreakpoint Breakpoint
		{
			get;
			set;
		}
	}
	#endregion
}

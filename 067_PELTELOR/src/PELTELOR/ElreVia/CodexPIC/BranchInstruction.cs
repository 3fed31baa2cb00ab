using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// A jump to a label under a condition; the word offset (24 bits, counted from the jump
	/// itself) is set when the label is resolved.
	/// </summary>
	public class BranchInstruction : InstructionEntry
	{
		private CONDITION_FLAG m_cf;
		private int m_nDistance;

		public BranchInstruction(CONDITION_FLAG cf) : base(0)
		{
			m_cf = cf;
		}

		public override bool IsBranch()
		{
			return true;
		}

		/// <summary>
		/// MakeJump reports a distance beyond its 24 bits itself.
		/// </summary>
		public override bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			// nDistance counts from the end of the jump, the offset from its start.
			m_nDistance = nDistance + (int)CodeSize;
			uiInstruction = ((CodexPIC)BackEnd).MakeJump(m_cf, m_nDistance);
			return true;
		}

		/// <summary>
		/// A taken jump goes on at its target, one not taken (a condition) after it.
		/// </summary>
		public override void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + m_nDistance);
			if (m_cf != CONDITION_FLAG.always)
				Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
		}
	}
}

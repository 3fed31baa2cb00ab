namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// A PC-relative load of a constant from a constant table; its offset is set when the table's
	/// place is known (ResolveConstantLoads).
	/// </summary>
	public class LoadConstantInstructionEntry : InstructionEntry
	{
		private ConstantTableEntry m_cte;

		public LoadConstantInstructionEntry(uint uiInstruction) : base(uiInstruction)
		{
		}

		public ConstantTableEntry Constant
		{
			get { return m_cte; }
			set { m_cte = value; }
		}
	}
}

/// File:          Label.cs
/// Creation Date:             2.07.2007
///
/// Description:  A label is defined on a instruction. It may either be used to implement jump statements or for implementation of hooks.


namespace PELTELOR.ElreVia.Codex86_64
{
	public class Label
	{
		#region constructor
		/// <summary>
		/// A label can be created before its instruction is known. InstructionIndex and Defined can
		/// be updated later through their setters.
		/// </summary>
		public Label(string stLabel, int iInstructionIndex, bool bDefined)
		{
			m_stLabelString = stLabel;
			m_iInstructionIndex = iInstructionIndex;
			m_bDefined = bDefined;
		}
		#endregion
		#region interfaces
		public int InstructionIndex
		{
			get { return m_iInstructionIndex;}
			set { m_iInstructionIndex = value;}
		}
		public bool Defined
		{
			get { return m_bDefined;}
			set { m_bDefined = value;}
		}
		public string LabelString
		{
			get { return m_stLabelString;}
		}
		/// <summary>
		/// Add a label usage for final adress calculations.
		/// </summary>
		public void AddUsage(int iInstructionIndex)
		{
			// Every referencing instruction index is kept, duplicates included, so each use can be
			// patched when the address is final.
			m_alUsages.Add(iInstructionIndex);
		}
		public System.Collections.Generic.List<int> Usages
		{
			get { return m_alUsages;}
		}

		#endregion
		#region variables
		private string m_stLabelString;
		private bool m_bDefined;
		private int m_iInstructionIndex;
		private System.Collections.Generic.List<int> m_alUsages = new System.Collections.Generic.List<int>();
		#endregion
	}
}

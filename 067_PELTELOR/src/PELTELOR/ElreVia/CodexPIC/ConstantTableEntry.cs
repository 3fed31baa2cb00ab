namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// One word of a constant table: a constant, or the address of a data area (Area >= 0), which
	/// is relocated.
	/// </summary>
	public class ConstantTableEntry
	{
		private ConstantTable m_ct;
		private uint m_uiConstant;
		private int m_iArea;
		private uint m_uiTableOffset;

		public ConstantTableEntry(ConstantTable ct, uint uiConstant, int iArea, uint uiTableOffset)
		{
			m_ct = ct;
			m_uiConstant = uiConstant;
			m_iArea = iArea;
			m_uiTableOffset = uiTableOffset;
		}

		public ConstantTable Table
		{
			get { return m_ct; }
		}

		public uint Constant
		{
			get { return m_uiConstant; }
		}

		public int Area
		{
			get { return m_iArea; }
		}

		/// <summary>
		/// The offset of the word from the start of its table.
		/// </summary>
		public uint TableOffset
		{
			get { return m_uiTableOffset; }
		}
	}
}

namespace PELTELOR.ElreVia.CodeSH
{
	/// <summary>
	/// What the back end knows of its global data pointer R_GP: the area and the address it was
	/// last loaded with.
	/// </summary>
	internal class GlobalDataInfo
	{
		private int m_nCurrentLoadedAddress = -1;
		private int m_nCurrentLoadedArea = -1;

		/// <summary>
		/// Forgets what R_GP holds, so IsAreaValid fails until the next SetCurrent.
		/// </summary>
		public void Invalidate()
		{
			m_nCurrentLoadedAddress = -1;
			m_nCurrentLoadedArea = -1;
		}

		public void SetCurrent(int nAddress, int nArea)
		{
			m_nCurrentLoadedAddress = nAddress;
			m_nCurrentLoadedArea = nArea;
		}

		public bool IsAreaValid(int nArea)
		{
			if(m_nCurrentLoadedArea == -1)
				return false;
			return nArea == m_nCurrentLoadedArea;
		}

		public int CurrentLoadedAddress
		{
			get
			{
				return m_nCurrentLoadedAddress;
			}
		}
	}
}

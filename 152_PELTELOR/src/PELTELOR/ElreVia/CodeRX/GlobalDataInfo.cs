namespace PELTELOR.ElreVia.CodeRX
{
	/// <summary>
	/// What the back end knows of its global data pointers: the area that R_GP_FIX holds for
	/// the whole POU, and the address of the area that R_GP_FLOAT was last loaded with.
	/// </summary>
	internal class GlobalDataInfo
	{
		public int AreaFix
		{
			get { return m_nAreaFix; }
			set { m_nAreaFix = value; }
		}

		/// <summary>
		/// Forgets what R_GP_FLOAT holds, so IsAreaValid fails until the next SetCurrent.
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
			if (m_nCurrentLoadedAddress == -1 || m_nCurrentLoadedArea == -1)
				return false;
			return nArea == m_nCurrentLoadedArea;
		}

		public int CurrentLoadedAddress
		{
			get { return m_nCurrentLoadedAddress; }
		}

		private int m_nAreaFix = -1;
		private int m_nCurrentLoadedAddress = -1;
		private int m_nCurrentLoadedArea = -1;
	}
}

namespace PELTELOR.ElreVia.CodeTriCore
{
	/// <summary>
	/// What the back end knows of its global data pointers: the area that R_GP_FIX points to,
	/// and the address (and area) that R_GP_FLOATING was last loaded with. -1 stands for none.
	/// </summary>
	internal class GlobalDataInfo
	{
		public int Area
		{
			get { return m_nArea; }
			set { m_nArea = value; }
		}

		public void Invalidate()
		{
			m_nCurrentLoadedAddress = -1;
			m_nCurrentLoadedArea = -1;
		}

		/// <summary>
		/// Forgets the loaded address but keeps its area.
		/// </summary>
		public void InvalidateOnlyAddress()
		{
			m_nCurrentLoadedAddress = -1;
		}

		public void SetCurrent(int nAddress, int nArea)
		{
			m_nCurrentLoadedAddress = nAddress;
			m_nCurrentLoadedArea = nArea;
		}

		/// <summary>
		/// Records the address alone; the area it was loaded for is not kept.
		/// </summary>
		public void SetOnlyCurrentAddress(int nAddress, int nArea)
		{
			m_nCurrentLoadedAddress = nAddress;
		}

		public bool IsLoadedAddressValid()
		{
			return m_nCurrentLoadedAddress != -1;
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

		public int CurrentLoadedArea
		{
			get { return m_nCurrentLoadedArea; }
		}

		private int m_nArea = -1;
		private int m_nCurrentLoadedAddress = -1;
		private int m_nCurrentLoadedArea = -1;
	}
}

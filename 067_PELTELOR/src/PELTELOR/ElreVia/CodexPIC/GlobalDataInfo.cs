namespace PELTELOR.ElreVia.CodexPIC
{
	/// <summary>
	/// The base address that GP was last loaded with, and its area; -1 where GP holds none that
	/// can be relied on.
	/// </summary>
	internal class GlobalDataInfo
	{
		private int m_nCurrentLoadedAddress = -1;
		private int m_nCurrentLoadedArea = -1;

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
			return m_nCurrentLoadedArea != -1 && m_nCurrentLoadedArea == nArea;
		}

		public int CurrentLoadedAddress
		{
			get { return m_nCurrentLoadedAddress; }
		}
	}
}

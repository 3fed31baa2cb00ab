/*
 * Keeps two area numbers and one loaded address and area pair, each using -1 for unset; Invalidate
 * clears the pair, SetCurrent fills it, and IsAreaValid checks against it.
 */
namespace PELTELOR.ElreVia.CodePPC
{
	internal class GlobalDataInfo
	{
		public int AreaGP1
		{
			get { return m_nAreaGP1; }
			set { m_nAreaGP1 = value; }
		}

		public int AreaGP2
		{
			get { return m_nAreaGP2; }
			set { m_nAreaGP2 = value; }
		}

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
			// If either half is -1 nothing counts as loaded, so even nArea == -1 returns false.
			if (m_nCurrentLoadedAddress == -1 || m_nCurrentLoadedArea == -1)
				return false;

			if (nArea == m_nCurrentLoadedArea)
				return true;

			return false;
		}

		public int CurrentLoadedAddress
		{
			get { return m_nCurrentLoadedAddress; }
		}
		private int m_nAreaGP1 = -1;
		private int m_nAreaGP2 = -1;
		private int m_nCurrentLoadedAddress = -1;
		private int m_nCurrentLoadedArea = -1;
	}
}

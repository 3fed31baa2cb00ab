/*
 * Tracks the currently loaded address and area, where -1 means nothing is loaded; SetCurrent
 * records a pair, Invalidate clears it, and IsAreaValid accepts only the recorded area.
 */
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeARM
{	
    internal class GlobalDataInfo
    {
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
			// Either value at -1 counts as unloaded, so SetCurrent(5, -1) followed by
			// IsAreaValid(-1) returns false.
			if (m_nCurrentLoadedAddress == -1 || m_nCurrentLoadedArea == -1) return false;

			if (nArea == m_nCurrentLoadedArea)
				return true;		
		
			return false;
		}

		// ----- accessor methods -----

		public int CurrentLoadedAddress
		{
			get { return m_nCurrentLoadedAddress; }
		}

		// member variable
		private int m_nCurrentLoadedAddress = -1;
		private int m_nCurrentLoadedArea = -1;
    }
}

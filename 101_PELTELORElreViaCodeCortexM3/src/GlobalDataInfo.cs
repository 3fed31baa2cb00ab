/*
 * Records which address and area were last loaded, with -1 in either field meaning that nothing is
 * known.
 */
namespace PELTELOR.ElreVia.CodeCortexM3
{
    internal class GlobalDataInfo
    {
        private int m_nCurrentLoadedAddress = -1;
        private int m_nCurrentLoadedArea = -1;

        public void Invalidate()
        {
            this.m_nCurrentLoadedAddress = -1;
            this.m_nCurrentLoadedArea = -1;
        }

        public void SetCurrent(int nAddress, int nArea)
        {
            this.m_nCurrentLoadedAddress = nAddress;
            this.m_nCurrentLoadedArea = nArea;
        }

        /// <summary>
        /// Returns true only when both fields are set and nArea matches. After Invalidate, or when
        /// SetCurrent received -1, it returns false for every area.
        /// </summary>
        public bool IsAreaValid(int nArea)
        {
            if (this.m_nCurrentLoadedAddress == -1 || this.m_nCurrentLoadedArea == -1)
            {
                return false;
            }

            if (nArea == this.m_nCurrentLoadedArea)
            {
                return true;
            }

            return false;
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

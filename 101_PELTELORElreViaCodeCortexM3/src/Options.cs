/*
 * Holds the RISC back-end options for this target: a byte order flag and a list of reserved
 * register numbers.
 */
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeCortexM3
{
    public class Options : IRiscOptions
    {
        #region IRiscOptions Members

        public bool MotorolaByteOrder
        {
            get
            {
                return this.m_bMotorolaByteOrder;
            }
            set
            {
                this.m_bMotorolaByteOrder = value;
            }
        }

        /// <summary>
        /// Write-only; the array reference is kept, so later changes to the caller's array show up
        /// in IsReservedRegister.
        /// </summary>
        public uint[] ReservedRegisters
        {
            set
            {
                this.m_arReservedRegisters = value;
            }
        }

        /// <summary>
        /// A linear scan over the stored numbers; with no list set, it returns false for every
        /// register.
        /// </summary>
        public bool IsReservedRegister(uint uiRegister)
        {
            if (this.m_arReservedRegisters == null)
            {
                return false;
            }
            foreach (uint ui in this.m_arReservedRegisters)
            {
                if (ui == uiRegister)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        private bool m_bMotorolaByteOrder;
        private uint[] m_arReservedRegisters;
    }
}

/*
 * Hands out eight XMM registers, numbered 0 to 7, to the code generator and takes them back.
 * AllocateRegister marks the first unused register as allocated, and FreeRegister releases it
 * again. CheckState is true only when every register's Usage is zero, while Reset clears all
 * eight.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Code386
{
    internal class SSE2Registermanager
    {
        private Code386 m_codegenerator;
        private List<XMMRegister> m_alRegisters = new List<XMMRegister>();

        public SSE2Registermanager(Code386 codegenerator)
        {
            m_codegenerator = codegenerator;
            // Each register gets its own index, from 0 to 7, as a byte.
            for (int i = 0, len = 8; i < len; i++)
                m_alRegisters.Add(new XMMRegister((byte)i));
        }

        public void Reset()
        {
            foreach (XMMRegister reg in m_alRegisters)
                reg.Reset();
        }

        public bool CheckState()
        {
            foreach(XMMRegister reg in m_alRegisters)
                if (reg.Usage != 0)
                    return false;
            return true;
        }

        /// <summary>
        /// Allocate a XMM register
        /// <para>The first free register is allocated</para>
        /// </summary>
        /// <returns></returns>
        public XMMRegister AllocateRegister()
        {
            foreach (XMMRegister reg in m_alRegisters)
            {
                if (!reg.Used)
                {
                    reg.Allocate();
                    return reg;
                }
            }

            // Every register is in use, so the generator raises a debug assertion.
            m_codegenerator.DebugAssert(false, "Expression too complex: Use temporary results!");
            // Register 0 is returned without calling Allocate on it.
            return m_alRegisters[0];
        }

        /// <summary>
        /// Free a XMM register
        /// </summary>
        /// <param name="Reg">The register to be freed</param>
        public void FreeRegister(XMMRegister Reg)
        {
            Reg.Free();
            // Confirms that Free really cleared the Used state.
            m_codegenerator.DebugAssert(!Reg.Used, "Internal error: Register not freed");
        }

        /// <summary>
        /// Get the list of registers
        /// </summary>
        public List<XMMRegister> Registers
        {
            // Returns the manager's own list, so changes made through it affect the manager.
            get { return m_alRegisters; }
        }

        public int UsedRegisterCount
        {
            get
            {
                int nCount = 0;
                foreach (XMMRegister xr in m_alRegisters)
                    if (xr.Used)
                        nCount++;
                return nCount;
            }
        }
    }
}

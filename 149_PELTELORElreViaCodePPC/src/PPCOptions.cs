/*
 * Holds option switches for IRiscOptions along with a write-only reserved register list, which is
 * queried one register at a time.
 */
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodePPC
{
	class PPCOptions : IRiscOptions
	{

		public bool MotorolaByteOrder
		{
			set { m_bMotorola = value; }
			get { return m_bMotorola; }
		}

		public bool MisalignedAccess
		{
			get { return m_bMisalignedAccess; }
			set { m_bMisalignedAccess = value; }
		}

		public bool VectorUnit
		{
			get { return m_bVectorUnit; }
			set { m_bVectorUnit = value; }
		}

		public bool SingleAPU
		{
			set { m_bAPUSinglePrecision = value; }
			get { return m_bAPUSinglePrecision; }
		}

		public bool DoubleAPU
		{
			set { m_bAPUDoublePrecision = value; }
			get { return m_bAPUDoublePrecision; }
		}

		public bool FPU64
		{
			get { return m_bFPU64; }
			set { m_bFPU64 = value; }
		}

		public bool FPU32
		{
			set { m_bFPU32 = value; }
			get { return m_bFPU32; }
		}

		/// <summary>
		/// The array reference is stored as given, so later changes to its elements show up in
		/// IsReservedRegister.
		/// </summary>
		public int[] ReservedRegisters
		{
			set { m_anReservedRegisters = value; }
		}

		/// <summary>
		/// Linear scan: with {1, 13}, 13 gives true and 2 gives false; a null list reserves
		/// nothing.
		/// </summary>
		public bool IsReservedRegister(int nRegister)
		{
			if (m_anReservedRegisters == null)
				return false;

			foreach (int nReg in m_anReservedRegisters)
				if (nReg == nRegister)
					return true;

			return false;
		}

		/// <summary>
		/// Defaults: Motorola order, 64-bit FPU and misaligned access on; the rest off.
		/// </summary>
		private bool m_bMotorola = true;
		private bool m_bFPU64 = true;
		private bool m_bVectorUnit = false;
		private bool m_bFPU32 = false;
		private bool m_bAPUSinglePrecision = false;
		private bool m_bAPUDoublePrecision = false;
		private bool m_bMisalignedAccess = true;
		private int[] m_anReservedRegisters = null;
	}

}

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeTriCore
{
	/// <summary>
	/// The make options of the TriCore code generator. TriCore stores little-endian.
	/// </summary>
	public class Options : IRiscOptions
	{
		private bool m_bMotorolaByteOrder;
		private bool m_bFPU;

		public bool MotorolaByteOrder
		{
			get { return m_bMotorolaByteOrder; }
			set { m_bMotorolaByteOrder = value; }
		}

		/// <summary>
		/// Whether the target has the floating point unit.
		/// </summary>
		public bool FPU
		{
			get { return m_bFPU; }
			set { m_bFPU = value; }
		}
	}
}

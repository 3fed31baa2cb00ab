using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeSH
{
	/// <summary>
	/// The options of the SH back end, set from the target settings in Setup.
	/// </summary>
	public class SHOptions : IRiscOptions
	{
		private bool m_bMotorolaByteOrder = false;

		public bool MotorolaByteOrder
		{
			get
			{
				return m_bMotorolaByteOrder;
			}
			set
			{
				m_bMotorolaByteOrder = value;
			}
		}
	}
}

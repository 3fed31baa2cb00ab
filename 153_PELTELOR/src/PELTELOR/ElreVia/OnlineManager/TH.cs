using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Helpers on the data types of traced variables.
	/// </summary>
	internal static class TH
	{
		/// <summary>
		/// Whether values of the type class are signed integers (SINT, INT, DINT, LINT).
		/// </summary>
		internal static bool IsSignedInteger(TypeClass tc)
		{
			switch (tc)
			{
				case TypeClass.SINT:
				case TypeClass.INT:
				case TypeClass.DINT:
				case TypeClass.LINT:
					return true;
				default:
					return false;
			}
		}
	}
}

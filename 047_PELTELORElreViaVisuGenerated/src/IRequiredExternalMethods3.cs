using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// pValue is an object, so lTypeClass is the only type information the formatter receives.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._8800)]
	public interface IRequiredExternalMethods3 : IRequiredExternalMethods2 {

		/// <summary>
		/// Like DintInt.Printf(), but the parameter pValue points to the variable to be printed, and lTypeClass specifies its type.
		/// </summary>
		bool Printf(char[] pResult, char[] pFormat, object pValue, long lTypeClass);
	}
}

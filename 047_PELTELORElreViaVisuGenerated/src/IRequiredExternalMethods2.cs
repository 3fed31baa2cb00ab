using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// Adds only a getter; the language is still changed through DynamicTextChangeLanguage.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._8000)]
	public interface IRequiredExternalMethods2 : IRequiredExternalMethods {

		/// <summary>
		/// Get the current language of the dynamic text service.
		/// </summary>
		string DynamicTextGetCurrentLanguage();
	}
}

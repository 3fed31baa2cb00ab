using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {

	/// <summary>
	/// This interface must be implemented by the generated code to get the current language.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._8100)]
	public interface ILanguageManager2 : ILanguageManager {

		/// <summary>
		/// Get the language which is currently selected by the visualization.
		/// </summary>
		string GetLanguage();
	}
}

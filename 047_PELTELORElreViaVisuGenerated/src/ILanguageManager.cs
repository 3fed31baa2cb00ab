using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// Language manager class is used as a connection between visualization and project text list to translate text parameters from FunctionBlock DynamicText.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._5500)]
	public interface ILanguageManager {

		/// <summary>
		/// Sets language name which is used to get the translation text from.
		/// </summary>
		/// <param name="stLanguage">Language name.</param>
		void SetLanguage(string stLanguage);

		/// <summary>
		/// Gets text from a text list with the given language.
		/// </summary>
		/// <param name="stTextList">Name of text list from which to get text.</param>
		/// <param name="stTextIndex">The index of the text as string.</param>
		/// <returns>The translation text.</returns>
		string GetText(string stTextList, string stTextIndex);

		/// <summary>
		/// Gets text from a text list with visu profile.
		/// </summary>
		/// <param name="stTextList">Name of text list from which to get text.</param>
		/// <param name="stTextIndex">The index of the text as string.</param>
		/// <returns>The translation text.</returns>
		string GetDefaultText(string stTextList, string stTextIndex);
	}
}

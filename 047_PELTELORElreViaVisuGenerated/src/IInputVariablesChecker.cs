using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// Interface for checking validity of visualization input variables.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IInputVariablesChecker {

		/// <summary>
		/// Registers all IInputVariables of all visualization elements.
		/// </summary>
		/// <param name="allVisualElements">All visualization elements.</param>
		/// <param name="variablePreprocessor">The variable preprocessor.</param>
		/// <returns>The registered IInputVariables.</returns>
		IInputVariables RegisterInputVariables(IVisualisationElement[] allVisualElements, IVariablePreprocessor variablePreprocessor);
	}
}

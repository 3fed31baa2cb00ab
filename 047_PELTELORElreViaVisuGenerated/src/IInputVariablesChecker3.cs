/*
 * Adds a ProcessVariable overload that also takes input variable flags; it overloads rather than
 * replaces the inherited one, so implementers must provide both.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {

	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IInputVariablesChecker3 : IInputVariablesChecker2 {
		void ProcessVariable(IInputVariable variable, string stExpressionOrg, InputVariableFlags flags, IInputVariableType expectedType, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr, IVariablePreprocessor variablePreprocessor);
	}
}

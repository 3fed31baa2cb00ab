/*
 * Extends variable registration with per-variable processing and two factories for expected types.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {

	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IInputVariablesChecker2 : IInputVariablesChecker {
		/// <summary>
		/// Besides the variable and expected type, takes the original expression text and the
		/// element together with its input event and action numbers.
		/// </summary>
		void ProcessVariable(IInputVariable variable, string stExpressionOrg, IInputVariableType expectedType, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr, IVariablePreprocessor variablePreprocessor);
		IInputVariableType CreateInstance(TypeClass typeClass);
		IInputVariableType CreateInstance(ICompiledType type);
	}
}
